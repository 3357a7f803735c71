/*
 * Handles a cancellation request from start to finish. It parses and schema-checks the XML,
 * deserializes it into BeltaroCancelarNfseEnvio, and loads parameters and the certificate for the
 * CpfCnpj found in the request. It then hands the object to the configured plugin DLL through
 * reflection and returns the plugin's answer unchanged. A second pass over the plugin types only
 * logs the plugin version. When the answer carries a note number and the data lake is enabled for
 * that CpfCnpj, the cancellation is also forwarded to datalake_json.
 */
using System;
using System.IO;
using System.Xml;
using System.Reflection;
using System.Xml.Serialization;
using nfsecomum;
using nfsetipos;
using System.Security.Cryptography.X509Certificates ;
using Funcoes;

namespace nfsews
{
	public class BeltaroCancelarNfseImpl
	{
		public string executa( string envio )
		{
			string NfseRetorno = "Plugin nao encontrado";

			// verificar schema
			XmlDocument doc = new XmlDocument() ;
			// With no resolver, loading the incoming text does not fetch external DTDs or entities
			// it references.
			doc.XmlResolver = null ;
			doc.LoadXml( envio ) ;

			Log.WriteLine("Validando o XML...");
			ValidadorXml.ValidaXML("http://www.beltaro.com.br/nfse_beltaro.xsd", "nfse_beltaro.xsd", doc);

			// convertendo XML em objetos
			Log.WriteLine("Deserializando o XML...");

			// 512000 is only the initial capacity, and the stream grows if the serialized text is
			// larger.
			Stream reader = new MemoryStream(512000);

			Byte[] bytes = System.Text.Encoding.UTF8.GetBytes(doc.OuterXml) ;			
			reader.Write( bytes, 0, bytes.Length ) ;
			// The rewind is required: after Write the position is at the end, so Deserialize would
			// read nothing.
			reader.Seek( 0, SeekOrigin.Begin );  

			XmlSerializer serializer = new XmlSerializer(typeof(BeltaroCancelarNfseEnvio));
			BeltaroCancelarNfseEnvio obj = (BeltaroCancelarNfseEnvio)serializer.Deserialize(reader);

			// carregar parametros
			Log.WriteLine("Carregando parametros integrador_nfse.xml...");

			// If any element on this path is missing, this line throws NullReferenceException
			// before any parameters are loaded.
			string cnpj = obj.CancelarNfseEnvio.Pedido.InfPedidoCancelamento.IdentificacaoNfse.CpfCnpj.Item ;
			
			Parametros pm = new Parametros();
			// The environment returned by carrega is used only when the request left Ambiente
			// null, so a value sent in the request wins.
			string xAmbiente = pm.carrega( cnpj, obj.Ambiente ) ;

			if (obj.Ambiente == null )
				obj.Ambiente = xAmbiente ;

			Log.WriteLine("Parametros carregados:");
			Log.WriteLine("plugin: " + pm.plugin);
			Log.WriteLine("url: " + pm.url);
			Log.WriteLine("certificado: " + pm.serial);

			// carregando certificado
			X509Certificate2 cert = AssinadorXml.CarregaCertificado ( cnpj, pm.senha, pm.serial );

			// loading plugin
			string nomePluginDll = ".\\plugin_" + pm.plugin + ".dll";
			Assembly assembly = Assembly.LoadFrom(nomePluginDll);
			Log.WriteLine("Procurando plugin " + nomePluginDll + "...");
			
			foreach (Type type in assembly.GetTypes())
			{
				// Only the type named plugins.plugin_<plugin> is used. If none matches,
				// NfseRetorno keeps the "Plugin nao encontrado" text.
				if ("plugins.plugin_" + pm.plugin == type.FullName)
				{
					object obj2 = assembly.CreateInstance(type.FullName);
					object[] args2 = {obj, pm.url, cert, NfseRetorno};						
					Log.WriteLine("Invocando BeltaroCancelarNfse...");
					type.InvokeMember("BeltaroCancelarNfse", BindingFlags.InvokeMethod, null, obj2, args2);
					// Reflection copies by-ref arguments back into args2, so the plugin's response
					// is read from slot 3. If the plugin never sets it, the initial text is
					// returned.
					NfseRetorno = (string)args2[3];
					break;
				}
			}


			// loading plugin
			Log.WriteLine("Verificando versao " + nomePluginDll + "...");
			foreach (Type type in assembly.GetTypes())
			{
				if ("plugins.plugin_" + pm.plugin == type.FullName)
				{
					object obj2 = assembly.CreateInstance(type.FullName);	
					string ver = "0";
					object[] args2 = {ver};						
					// A plugin without Versao, or one whose Versao throws, is tolerated, and the
					// log shows version 0.
					try
					{
						type.InvokeMember("Versao", BindingFlags.InvokeMethod, null, obj2, args2);
						ver = (string)args2[0];
					}
					catch
					{
					}
					Log.WriteLine("versao plugin:"+ver);
					break;
				}
			}

			// Any failure in the data lake step is only logged and does not change the response
			// returned below.
			try
			{
				string lsNumeroNota = "";
				if ( NfseRetorno.Contains("<Numero>") )
				{		
					// retorna tag: <numero>0002019</numero>
					XmlDocument nfseRetornoXml = new XmlDocument() ;
					nfseRetornoXml.XmlResolver = null ;
					nfseRetornoXml.LoadXml( NfseRetorno ) ;
					XmlNodeList nodes = nfseRetornoXml.GetElementsByTagName ("Numero", "*") ;
					// Only the first element named Numero, in any namespace, is taken.
					lsNumeroNota = nodes[0].InnerText;
				}

				// An empty number means the response had no Numero tag, so nothing is sent.
				if (lsNumeroNota != "")
				{
					// Sending is allowed only when the per-CpfCnpj metadata file exists.
					if (EnvioDataLake.EnvioDataLakeAutorizado(cnpj))
					{											
						lsNumeroNota = Funcoes.FunGenericas.NumeroNotaPadraoAbrasf(lsNumeroNota);

						Log.WriteLine("Executa datalake_json.EnviaJsonSoldItemsCancelado - cnpj: " + cnpj +
							";   " + pm.plugin + ";   NumeroNota: " + lsNumeroNota);

						object[] args3 = { obj, lsNumeroNota };
						EnvioDataLake.ExecutaDatalake_jsonDll("EnviaJsonSoldItemsCancelado", args3);
					}
				}
			}
			catch (Exception ex)
			{ Log.WriteLine("ERRO DataLake: " + ex.ToString()); }

			return NfseRetorno;
		}
	}
}
