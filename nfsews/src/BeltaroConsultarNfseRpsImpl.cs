/*
 * Looks up the note that corresponds to an RPS. It follows the same steps as the other query
 * handlers: schema check, deserialization into BeltaroConsultarNfseRpsEnvio, and parameters and
 * certificate chosen by the provider's CpfCnpj. It then calls the plugin's
 * BeltaroConsultarNfseRps, with its answer written back into the argument array. The plugin
 * version is logged afterwards, and the answer is returned without inspection or data lake
 * forwarding.
 */
using System;
using System.IO;
using System.Xml;
using System.Reflection;
using System.Xml.Serialization;
using nfsecomum;
using nfsetipos;
using System.Security.Cryptography.X509Certificates ;

namespace nfsews
{
	public class BeltaroConsultarNfseRpsImpl
	{
		public string executa( string envio )
		{
			string NfseRetorno = "Plugin nao encontrado";

			// verificar schema
			XmlDocument doc = new XmlDocument() ;
			// Leaving the resolver null prevents external DTD or entity resolution while parsing.
			doc.XmlResolver = null ;
			doc.LoadXml( envio ) ;

			Log.WriteLine("Validando o XML...");
			ValidadorXml.ValidaXML("http://www.beltaro.com.br/nfse_beltaro.xsd", "nfse_beltaro.xsd", doc);

			// convertendo XML em objetos
			Log.WriteLine("Deserializando o XML...");

			Stream reader = new MemoryStream(512000);

			Byte[] bytes = System.Text.Encoding.UTF8.GetBytes(doc.OuterXml) ;			
			reader.Write( bytes, 0, bytes.Length ) ;
			// Rewinding makes the written bytes readable by the serializer.
			reader.Seek( 0, SeekOrigin.Begin );  

			XmlSerializer serializer = new XmlSerializer(typeof(BeltaroConsultarNfseRpsEnvio));
			BeltaroConsultarNfseRpsEnvio obj = (BeltaroConsultarNfseRpsEnvio)serializer.Deserialize(reader);

			// carregar parametros
			Log.WriteLine("Carregando parametros integrador_nfse.xml...");

			// The provider's CpfCnpj selects which parameters and certificate are loaded.
			string cnpj = obj.ConsultarNfseRpsEnvio.Prestador.CpfCnpj.Item ;
			
			Parametros pm = new Parametros();
			string xAmbiente = pm.carrega( cnpj, obj.Ambiente ) ;

			// An Ambiente already present in the request is kept.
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
			Log.WriteLine("Procurando plugin " + nomePluginDll + "...");
			Assembly assembly = Assembly.LoadFrom(nomePluginDll);
			
			foreach (Type type in assembly.GetTypes())
			{
				// Only plugins.plugin_<plugin> qualifies, and other types in the DLL are ignored.
				if ("plugins.plugin_" + pm.plugin == type.FullName)
				{
					object obj2 = assembly.CreateInstance(type.FullName);
					object[] args2 = {obj, pm.url, cert, NfseRetorno};						
					Log.WriteLine("Invocando BeltaroConsultarNfseRps...");
					type.InvokeMember("BeltaroConsultarNfseRps", BindingFlags.InvokeMethod, null, obj2, args2);
					// The plugin writes its response into by-ref slot 3. The default text remains
					// if nothing matched.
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
					// Missing or failing Versao calls are ignored and logged as version 0.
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

			return NfseRetorno;
		}
	}
}
