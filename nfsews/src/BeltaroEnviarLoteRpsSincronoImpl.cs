/*
 * Sends an RPS batch and waits for the result. The validated request is deserialized into
 * BeltaroEnviarLoteRpsEnvio, and its Ambiente is always replaced by what carrega returns for the
 * batch's CpfCnpj. Before the call, the complement list gets one ChaveConfigurador entry carrying
 * the configured key, and any ChaveConfigurador entry sent by the caller is blanked. The plugin
 * also receives the configured retry count and interval, and returns its response through the
 * sixth argument slot.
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
	public class BeltaroEnviarLoteRpsSincronoImpl
	{
		public string executa( string envio )
		{
			string NfseRetorno = "Plugin nao encontrado";

			// verificar schema
			XmlDocument doc = new XmlDocument() ;
			// With the resolver null, external references in the request are not fetched.
			doc.XmlResolver = null ;
			doc.LoadXml( envio ) ;

			Log.WriteLine("Validando o XML...");
			ValidadorXml.ValidaXML("http://www.beltaro.com.br/nfse_beltaro.xsd", "nfse_beltaro.xsd", doc);

			// convertendo XML em objetos
			Log.WriteLine("Deserializando o XML...");

			Stream reader = new MemoryStream(512000);

			Byte[] bytes = System.Text.Encoding.UTF8.GetBytes(doc.OuterXml) ;			
			reader.Write( bytes, 0, bytes.Length ) ;
			// Rewinding lets the serializer read from the start of what was written.
			reader.Seek( 0, SeekOrigin.Begin );  

			XmlSerializer serializer = new XmlSerializer(typeof(BeltaroEnviarLoteRpsEnvio));
			BeltaroEnviarLoteRpsEnvio obj = (BeltaroEnviarLoteRpsEnvio)serializer.Deserialize(reader);

			// carregar parametros
			Log.WriteLine("Carregando parametros integrador_nfse.xml...");
			
			string cnpj = obj.EnviarLoteRpsEnvio.LoteRps.CpfCnpj.Item ;
			
			Parametros pm = new Parametros();
			// Here the result of carrega is always assigned, unlike the other handlers, which keep
			// a value sent in the request.
			obj.Ambiente = pm.carrega( cnpj, obj.Ambiente ) ;

			Log.WriteLine("Parametros carregados:");
			Log.WriteLine("plugin: " + pm.plugin);
			Log.WriteLine("url: " + pm.url);
			Log.WriteLine("certificado: " + pm.serial);
			Log.WriteLine("criptografia: " + pm.criptografia.ToString() );
			Log.WriteLine("beltaro: " + pm.urlBeltaro);

			// carregando certificado
			X509Certificate2 cert = AssinadorXml.CarregaCertificado ( cnpj, pm.senha, pm.serial );

			// nLenComplemento ends up as the index where ChaveConfigurador is placed: 0 for no
			// complements, or the old length.
			int nLenComplemento = 0 ;

			// Inclui Complemento ChaveConfigurador
			if ( obj.ComplementoLote.Complemento == null )
				obj.ComplementoLote.Complemento = new tcComplemento [nLenComplemento + 1];
			else
			{
				tcComplementoLote objAux = new tcComplementoLote () ;
				objAux.Complemento = obj.ComplementoLote.Complemento ;
				
				nLenComplemento = obj.ComplementoLote.Complemento.Length ;
				// The new array is one slot longer than the old one, for example 2 old entries
				// give length 3 with the key at index 2.
				obj.ComplementoLote.Complemento = new tcComplemento [nLenComplemento + 1];

				for (int k = 0 ; k < objAux.Complemento.Length ; k++ )
				{
					obj.ComplementoLote.Complemento[k] = new tcComplemento () ;

					// Every old slot gets a new object, but a caller-sent ChaveConfigurador is
					// left without name or value, so the only key carrying a value is the one
					// appended below. For example, {A, ChaveConfigurador} becomes {A, empty,
					// ChaveConfigurador}.
					if ( objAux.Complemento[k].Nome != "ChaveConfigurador" )
					{
						obj.ComplementoLote.Complemento[k].Nome = objAux.Complemento[k].Nome ;
						obj.ComplementoLote.Complemento[k].Valor = objAux.Complemento[k].Valor ;
					}
				}
			}

			obj.ComplementoLote.Complemento[nLenComplemento] = new tcComplemento () ;
			obj.ComplementoLote.Complemento[nLenComplemento].Nome = "ChaveConfigurador" ;
			// The appended entry carries the key from the configuration, not any value sent in the
			// request.
			obj.ComplementoLote.Complemento[nLenComplemento].Valor = pm.chave ;

			// loading plugin
			string nomePluginDll = ".\\plugin_" + pm.plugin + ".dll";
			Assembly assembly = Assembly.LoadFrom(nomePluginDll);
			Log.WriteLine("Procurando plugin " + nomePluginDll + "...");
			foreach (Type type in assembly.GetTypes())
			{
				if ("plugins.plugin_" + pm.plugin == type.FullName)
				{
					object obj2 = assembly.CreateInstance(type.FullName);
					// The argument order must match the plugin method signature. tentativas and
					// intervalo are passed through unchanged.
					object[] args = {obj, pm.url, cert, pm.tentativas, pm.intervalo, NfseRetorno};						
					Log.WriteLine("Invocando BeltaroEnviarLoteRpsSincrono...");
					type.InvokeMember("BeltaroEnviarLoteRpsSincrono", BindingFlags.InvokeMethod, null, obj2, args);
					// The response is read from by-ref slot 5. Without a matching type it stays
					// "Plugin nao encontrado".
					NfseRetorno = (string)args[5];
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
					// Version lookup failures are ignored and logged as 0.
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
