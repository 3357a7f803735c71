/*
 * Accepts a lot-of-RPS XML string, checks it against the nfse_beltaro.xsd schema, deserializes it
 * into BeltaroEnviarLoteRpsEnvio and loads the issuer's settings through Parametros using the
 * lot's CpfCnpj. It then appends the configured key as a "ChaveConfigurador" complement. Next it
 * loads plugin_<name>.dll from the working directory and passes the lot, URL and certificate to
 * that plugin's BeltaroEnviarLoteRps method, whose reply string becomes the result. Afterwards it
 * logs the plugin's version. When the reply carries a Protocolo and the lot asks for it, it
 * forwards the lot to EnvioDataLake, and failures in that last step are only logged.
 */
using System;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using nfsetipos;
using nfsecomum;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;
using System.IO;
using System.Web.Security;
using System.Xml.Xsl;
using System.Linq;

namespace nfsews
{
    public class BeltaroEnviarLoteRpsImpl
    {
        public string executa(string envio)
        {

            // Returned unchanged when no type in the plugin assembly has the expected full name,
            // because only the reflection call below overwrites it.
            string retorno = "Plugin nao encontrado";

            XmlDocument arquivoEnvio = new XmlDocument();
            // With no resolver, LoadXml does not fetch external DTDs or entities referenced by the
            // incoming text.
            arquivoEnvio.XmlResolver = null;
            arquivoEnvio.LoadXml(envio);

            Log.WriteLine("Validando o XML...");
            ValidadorXml.ValidaXML("http://www.beltaro.com.br/nfse_beltaro.xsd", "nfse_beltaro.xsd", arquivoEnvio);

            Log.WriteLine("Deserializando o XML...");
            // The XML is written out as UTF-8 bytes and rewound to position 0 so the XmlSerializer
            // reads from the start; 512000 is only the stream's initial capacity, which grows as
            // needed.
            Stream stream = new MemoryStream(512000);
            byte[] byteArray = UTF8Encoding.UTF8.GetBytes(arquivoEnvio.OuterXml);
            stream.Write(byteArray, 0, byteArray.Length);
            stream.Seek(0, SeekOrigin.Begin);
            XmlSerializer mySerializer = new XmlSerializer(typeof(BeltaroEnviarLoteRpsEnvio));
            BeltaroEnviarLoteRpsEnvio beltaroEnvio = (BeltaroEnviarLoteRpsEnvio)mySerializer.Deserialize(stream);

            Log.WriteLine("Carregando parametros integrador_nfse.xml...");
            string cpfcnpj = beltaroEnvio.EnviarLoteRpsEnvio.LoteRps.CpfCnpj.Item;
            Parametros param = new Parametros();
            // carrega returns the effective environment, so storing it back on the lot lets the
            // plugin see the same choice that picked param.url.
            beltaroEnvio.Ambiente = param.carrega(cpfcnpj,beltaroEnvio.Ambiente);

            Log.WriteLine("Parametros carregados: ");
            Log.WriteLine("plugin: " + param.plugin);
            Log.WriteLine("url: " + param.url);
            Log.WriteLine("certificado: " + param.serial);
            Log.WriteLine("chave: " + (string.IsNullOrEmpty(param.chave) ? "" : "****"));
            Log.WriteLine("criptografia: " + param.criptografia.ToString());
            Log.WriteLine("beltaro: " + param.urlBeltaro);

            X509Certificate2 certificado = AssinadorXml.CarregaCertificado(cpfcnpj, param.senha, param.serial);



            //incluindo a chave no XML
            int total = 0;
            // total ends as the index of the key's slot. With no complements the array gets one
            // slot and the key goes at 0. With 2 existing complements, total is 2, a 3-slot array
            // is built, indices 0 and 1 are copied and the key goes into index 2.
            if(beltaroEnvio.ComplementoLote.Complemento == null)
            {
                beltaroEnvio.ComplementoLote.Complemento = new tcComplemento[total + 1];
            }
            else
            {
                // The old array is kept in a temporary holder before the property is replaced by
                // the larger array.
                tcComplementoLote complemento = new tcComplementoLote();
                complemento.Complemento = beltaroEnvio.ComplementoLote.Complemento;
                total = beltaroEnvio.ComplementoLote.Complemento.Length;
                beltaroEnvio.ComplementoLote.Complemento = new tcComplemento[total + 1];
                for (int i = 0; i < complemento.Complemento.Length; i++)
                {
                    beltaroEnvio.ComplementoLote.Complemento[i] = new tcComplemento();

                    //excluindo entradas duplicadas
                    if (complemento.Complemento[i].Nome == "ChaveConfigurador")
                    {
                        // A prior ChaveConfigurador entry is not copied, so its slot stays an
                        // empty tcComplemento with null Nome and Valor. The DataLake scan below
                        // passes over such slots through its Nome null check.
                        continue;
                    }
                    beltaroEnvio.ComplementoLote.Complemento[i].Nome = complemento.Complemento[i].Nome;
                    beltaroEnvio.ComplementoLote.Complemento[i].Valor = complemento.Complemento[i].Valor;
                }
            }

            beltaroEnvio.ComplementoLote.Complemento[total] = new tcComplemento();
            beltaroEnvio.ComplementoLote.Complemento[total].Nome = "ChaveConfigurador";
            // param.chave is "" when the configuration entry has no key element, so the complement
            // is still added, with an empty value.
            beltaroEnvio.ComplementoLote.Complemento[total].Valor = param.chave;



            // The configured plugin name picks both the DLL, relative to the working directory,
            // and the type, which must be named plugins.plugin_<name>.
            string plugin = ".\\plugin_" + param.plugin + ".dll";
            Assembly myDLL;
            myDLL = System.Reflection.Assembly.LoadFrom(plugin);
            Log.WriteLine("Procurando plugin " + plugin + "...");
            Type[] types = myDLL.GetTypes();

            for (int i = 0; i < types.Length; i++)
            {
                Type myType = types[i];
                if (myType.FullName.Equals("plugins.plugin_" + param.plugin))
                {
                    Object obj = myDLL.CreateInstance(myType.FullName);
                    Object[] args = new Object[4] { beltaroEnvio, param.url, certificado, retorno };

                    Log.WriteLine("Invocando BeltaroEnviarLoteRps...");

                    // retorno goes in as the fourth argument. Reflection writes by-ref parameter
                    // values back into the args array, so args[3] then holds the plugin's reply;
                    // an ordinary parameter leaves the original text there.
                    myType.InvokeMember("BeltaroEnviarLoteRps", BindingFlags.InvokeMethod, null, obj, args);
                    retorno = (string)args[3];

                    break;
                }
            }

            Log.WriteLine("Verificando versao " + plugin + "...");
            // A second scan with the same full-name match creates a fresh instance only to ask for
            // its version.
            types = myDLL.GetTypes();
            for (int i = 0; i < types.Length; i++)
            {
                Type myType = types[i];
                if (myType.FullName.Equals("plugins.plugin_" + param.plugin))
                {
                    Object obj = myDLL.CreateInstance(myType.FullName);
                    string VersaoPlugin = "0";

                    Object[] args = new Object[1] { VersaoPlugin };

                    try
                    {
                        // Versao returns the version through its single argument. Any exception,
                        // including a plugin without that method, is swallowed and "0" is logged.
                        myType.InvokeMember("Versao", BindingFlags.InvokeMethod, null, obj, args);
                        VersaoPlugin = (string)args[0];
                    }
                    catch { }

                    Log.WriteLine("versao plugin:" + VersaoPlugin);
                    break;
                }
            }

            try
            {
                string Protocolo = "";

                // The Contains check skips parsing replies that cannot hold a protocol, such as
                // the default text. A reply that mentions Protocolo but is not well-formed XML
                // throws into the catch below, where it is logged as a DataLake error and the
                // returned reply stays unchanged.
                if (retorno.Contains("Protocolo"))
                {
                    XmlDocument retornoXML = new XmlDocument();
                    retornoXML.LoadXml(retorno);
                    // The "*" namespace matches Protocolo elements in any namespace; only the
                    // first one's text is used.
                    XmlNodeList lista = retornoXML.GetElementsByTagName("Protocolo", "*");
                    Protocolo = lista[0].InnerText;
                }

                if (Protocolo != "")
                {

                    //inclusão para envio das informações do XML para o BD DataLake.
                    bool IncluiDataLake = false;
                    if (beltaroEnvio.ComplementoLote.Complemento != null)
                    {
                        for (int i = 0; i < beltaroEnvio.ComplementoLote.Complemento.Length; i++)
                        {
                            // Name and value are compared case-insensitively, e.g. Nome "DataLake"
                            // with Valor "TRUE" qualifies.
                            if (beltaroEnvio.ComplementoLote.Complemento[i].Nome != null &&
                                beltaroEnvio.ComplementoLote.Complemento[i].Nome.ToLower() == "datalake" &&
                                beltaroEnvio.ComplementoLote.Complemento[i].Valor.ToLower() == "true")
                            {
                                IncluiDataLake = true;
                                break;
                            }
                        }
                    }

                    if (IncluiDataLake)
                    {
                        Log.WriteLine("Executa datalake_json.MontaJsonProductsSoldItems - cnpj: " + cpfcnpj + ";   " + param.plugin  + ";   protocolo: " + Protocolo);
                        Object[] argsDatalake = new Object[2] { beltaroEnvio, Protocolo };
                        EnvioDataLake.ExecutaDatalake_jsonDll("MontaJsonProductsSoldItems", argsDatalake);
                    }
                }
            }
            catch(Exception Ex2)
            {
                Log.WriteLine("ERRO DataLake: " + Ex2.ToString());
            }

            // The plugin's reply is returned whatever happened in the version check or the
            // DataLake step.
            return retorno;
        }
    }
}
