/*
 * Builds lists of the field names used in two sample XML files, one for RPS batches and one for
 * notes, and pads values for display. Carrega walks the first BeltaroEnviarLoteRpsEnvio element,
 * then the first Nfse element. Each element holding non-blank text contributes "<name>", first to
 * VariaveisRps and then, after the rps flag switches, to VariaveisNfse. SetaValor formats a single
 * value against its tag.
 */
using System;
using System.Collections;
using System.Xml;

namespace configurador
{
	public class VariaveisFormatacao
	{
		public ArrayList VariaveisRps ;
		public ArrayList VariaveisNfse ;

		private int seq = 0 ;
		/// <summary>
		/// rps selects the target list and is switched to false by Carrega, which never sets it
		/// back. A second Carrega on the same instance therefore adds the RPS names to
		/// VariaveisNfse.
		/// </summary>
		private bool rps = true ;


		public VariaveisFormatacao()
		{
			VariaveisRps = new ArrayList() ;
			VariaveisNfse = new ArrayList() ;
		}

		void ImprimeNo ( string nome )
		{
			seq ++;
			string item = "<"+nome+">";

			if ( rps )
				VariaveisRps.Add( item ) ;
			else
				VariaveisNfse.Add( item ) ;

		}


		/// <summary>
		/// Depth-first walk. Elements with children are descended into, and a non-blank text leaf
		/// records its parent's local name. For
		/// &lt;Valores&gt;&lt;ValorServicos&gt;100&lt;/ValorServicos&gt;&lt;/Valores&gt; the result
		/// is "&lt;ValorServicos&gt;". Repeated elements are recorded once per occurrence.
		/// </summary>
		void ListaFilhos ( XmlNode pai )
		{
			foreach ( XmlNode filho in pai.ChildNodes )
			{
				if ( filho.HasChildNodes )
					ListaFilhos ( filho ) ;
				else
				{
					if ( filho.LocalName.Equals("#text") && filho.InnerText.Trim().Length > 0 )					
						ImprimeNo ( filho.ParentNode.LocalName ) ;
				}
			}

			if ( pai.LocalName.Equals("#text") && pai.InnerText.Trim().Length > 0 )					
				ImprimeNo ( pai.ParentNode.LocalName ) ;
		}


		public void Carrega ( string ArqRps, string ArqNfse )
		{
			XmlDocument ArquivoXml = new XmlDocument() ;
			// Load throws if either file is missing or is not well-formed XML.
			ArquivoXml.Load( ArqRps ) ;

			XmlNodeList nodes = ArquivoXml.GetElementsByTagName ("BeltaroEnviarLoteRpsEnvio", "*") ;	

			// If the root element is absent, the list simply stays empty.
			if ( nodes != null && nodes.Count > 0 )
			{
				ListaFilhos ( nodes[0] ) ;
			}

			seq = 0 ;
			rps = false ;

			ArquivoXml = new XmlDocument() ;
			ArquivoXml.Load( ArqNfse ) ;
			XmlNodeList nodesNfse = ArquivoXml.GetElementsByTagName ("Nfse", "*") ;	

			if ( nodesNfse != null && nodesNfse.Count > 0 )
			{
				ListaFilhos ( nodesNfse[0] ) ;
			}
		}


		/// <summary>
		/// Returns "" for null text. For names starting with Data, yyyy-MM-ddTHH:mm:ss becomes
		/// dd/MM/yyyy HH:mm:ss and yyyy-MM-dd becomes dd/MM/yyyy.
		/// </summary>
		public static string SetaValor ( string nome, string texto, string tag )
		{
			if ( texto == null )
				return "" ;

			if ( nome.StartsWith ("Data") )
			{
				if ( texto.Trim().Length == 19 && texto.Substring(4,1).Equals("-")  )
				{
					texto = texto.Substring(8,2) + "/"+texto.Substring(5,2)+"/"+texto.Substring(0,4) + " "+texto.Substring(11,8);
				}

				// Text already converted by the block above has '/' at index 2, so this branch
				// does not apply to it.
				if ( texto.Trim().Length == 10 && texto.Substring(4,1).Equals("-")  )
				{
					texto = texto.Substring(8,2) + "/"+texto.Substring(5,2)+"/"+texto.Substring(0,4);
				}
			}

			// Values are padded with spaces to at least the tag length plus 2 and are never cut.
			// For example, tag "<Numero>" (8 chars) turns "12" into "12" followed by 8 spaces.
			if ( texto.Length >= (tag.Length+2) )
				return texto ;
			else
				return texto.PadRight( tag.Length+2 ) ;
		}

	}
}
