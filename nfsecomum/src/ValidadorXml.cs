using System;
using System.Xml;
using System.Xml.Schema;

namespace nfsecomum
{
	public class ValidadorXml
	{
		/// <summary>
		/// These fields are reset at the start of each call and shared by all callers, so
		/// validations must not overlap.
		/// </summary>
		static bool valido;
		static string erros;

		public static void ValidaXML( string xsdNamespace, string xsdFilename, XmlDocument xml )
		{
			XmlValidatingReader validatingReader;
			XmlSchemaCollection schemaCollection;
			
			valido = true;
			erros = "";

			validatingReader = new XmlValidatingReader( xml.OuterXml, XmlNodeType.Document, null );
			// A resolver that fetches nothing: external references in the document are never
			// fetched. A null resolver would also make Mono's validator skip the schema below.
			validatingReader.XmlResolver = new ResolvedorSemAcesso();
			schemaCollection = new XmlSchemaCollection();
			schemaCollection.Add( xsdNamespace, xsdFilename );
			
			validatingReader.ValidationType = ValidationType.Auto;  
			validatingReader.Schemas.Add( schemaCollection );
			validatingReader.ValidationEventHandler += new ValidationEventHandler( ValidationEventHandler );
			
			// Valida XML usando o XSD
			while( validatingReader.Read() ) {};
			validatingReader.Close();
			
			if( !valido )
				throw new Exception( "Erro na validacao do XML\r\n" + erros );
		}

		class ResolvedorSemAcesso : XmlUrlResolver
		{
			public override object GetEntity( Uri absoluteUri, string role, Type ofObjectToReturn )
			{
				throw new XmlException( "Referencia externa nao permitida: " + absoluteUri );
			}
		}

		private static void ValidationEventHandler( object sender, ValidationEventArgs args )
		{
			valido = false;
			erros += args.Message + "\r\n";
		}
	}
}
