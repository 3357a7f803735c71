/*
 * Builds a printable RTF for an RPS from the lot XML itself. The request is validated and
 * deserialized as for a lot submission, but only to find the CpfCnpj and load its Parametros. The
 * template <plugin>_<cpfcnpj>_rps.rtf is then filled placeholder by placeholder from the raw
 * request XML. Item placeholders walk the ComplementoServicos elements in order, using rec_pos,
 * preenchidos and numerado as state shared across all template lines. The result is returned
 * XML-escaped inside ImprimeRpsResposta/RTF.
 */
using System;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using nfsetipos;
using nfsecomum;
using System.Collections;
using System.Security.Cryptography.X509Certificates;
using System.IO;
using System.Web.Security;
using System.Xml.Xsl;
using System.Linq;

namespace nfsews
{
    public class BeltaroImprimeRpsImpl
    {
        public string executa(string envio)
        {

            string retorno = "";

            XmlDocument arquivoEnvio = new XmlDocument();
            arquivoEnvio.XmlResolver = null;
            arquivoEnvio.LoadXml(envio);

            Log.WriteLine("Validando o XML...");
            ValidadorXml.ValidaXML("http://www.beltaro.com.br/nfse_beltaro.xsd", "nfse_beltaro.xsd", arquivoEnvio);

            Log.WriteLine("Deserializando o XML...");
            Stream stream = new MemoryStream(512000);
            byte[] byteArray = UTF8Encoding.UTF8.GetBytes(arquivoEnvio.OuterXml);
            stream.Write(byteArray, 0, byteArray.Length);
            stream.Seek(0, SeekOrigin.Begin);
            XmlSerializer mySerializer = new XmlSerializer(typeof(BeltaroEnviarLoteRpsEnvio));
            BeltaroEnviarLoteRpsEnvio beltaroEnvio = (BeltaroEnviarLoteRpsEnvio)mySerializer.Deserialize(stream);

            Log.WriteLine("Carregando parametros integrador_nfse.xml...");
            string cpfcnpj = beltaroEnvio.EnviarLoteRpsEnvio.LoteRps.CpfCnpj.Item;
            Parametros param = new Parametros();
            // The returned environment is not needed here; plugin names the template, and serial
            // and senha are used to load the certificate.
            param.carrega(cpfcnpj,beltaroEnvio.Ambiente);

            Log.WriteLine("Parametros carregados:");
            Log.WriteLine("plugin: " + param.plugin);
            Log.WriteLine("url: " + param.url);
            Log.WriteLine("certificado: " + param.serial);

            X509Certificate2 certificado = AssinadorXml.CarregaCertificado(cpfcnpj, param.senha, param.serial);

            // The lookups below run on a fresh parse of the original request, not on the
            // deserialized object.
            arquivoEnvio = new XmlDocument();
            arquivoEnvio.XmlResolver = null;
            arquivoEnvio.LoadXml(envio);

            StreamReader extrato = new StreamReader(param.plugin + "_" + cpfcnpj + "_rps.rtf");
            string linha;

            // rec_pos indexes the current ComplementoServicos and preenchidos holds the Item tags
            // already filled for it. Once numerado is set, it stays set for the rest of the
            // template.
            int rec_pos = 0;
            bool numera = false;
            bool numerado = false;

            ArrayList preenchidos = new ArrayList();

            using (extrato)
            while ((linha = extrato.ReadLine()) != null)
            {
                // Each pass handles the first remaining "<" on the line, and the loop ends only
                // when none is left. Every path must therefore remove the placeholder it handled.
                while (true)
                {
                    Log.WriteLine("Linha: " + linha);

                    int inicioTag = linha.IndexOf("<");
                    if (inicioTag < 0)
                        break;

                    int fim = linha.IndexOf(">");

                    string tag = linha.Substring(inicioTag + 1, fim - inicioTag - 1);

                    string tag_original = tag;
                    numera = false;
                    Log.WriteLine("Tag: " + tag);

                    XmlNodeList recebe = null;

                    XmlDocument atual = arquivoEnvio;
                    string texto = "";

                    if (tag.EndsWith("Tomador"))
                    {
                        recebe = arquivoEnvio.GetElementsByTagName("Tomador", "*");
                        // Without a Tomador element the placeholder is simply removed and the next
                        // one handled.
                        if(recebe.Count == 0)
                        {
                            linha = linha.Replace("<" + tag_original + ">", "");
                            continue;
                        }

                        atual = new XmlDocument();
                        atual.LoadXml(recebe[0].OuterXml);
                        tag = tag.Substring(0, tag.Length - 7);
                    }

                    // QuantidadeRps is excluded, so it is looked up as-is instead of as Quantidade
                    // inside ComplementoRps. Other names, such as NumeroRps, become Numero
                    // searched there.
                    if (tag.EndsWith("Rps") && !tag.EndsWith("QuantidadeRps"))
                    {
                        recebe = arquivoEnvio.GetElementsByTagName("ComplementoRps", "*");
                        if (recebe.Count == 0)
                        {
                            linha = linha.Replace("<" + tag_original + ">", "");
                            continue;
                        }

                        atual = new XmlDocument();
                        atual.LoadXml(recebe[0].OuterXml);
                        tag = tag.Substring(0, tag.Length - 3);
                    }

                    if (tag.EndsWith("Item"))
                    {
                        bool existe = false;
                        foreach (string preenchido in preenchidos)
                        {
                            if (preenchido.Equals(tag))
                            {
                                existe = true;
                                break;
                            }
                        }

                        // An Item tag already in the list marks a new template row. rec_pos moves
                        // to the next ComplementoServicos and the list is emptied, and the
                        // repeated tag itself is not added back.
                        if (existe)
                        {
                            rec_pos++;
                            preenchidos.Clear();
                        }
                        else
                        {
                            preenchidos.Add(tag);
                        }

                        recebe = arquivoEnvio.GetElementsByTagName("ComplementoServicos", "*");

                        // When rec_pos runs past the available ComplementoServicos, numerado is
                        // set and the tag keeps its suffix. From then on every Item placeholder is
                        // replaced with empty text.
                        if (recebe == null || rec_pos >= recebe.Count)
                        {
                            numerado = true;
                        }
                        else
                        {

                            atual = new XmlDocument();
                            atual.LoadXml(recebe[rec_pos].OuterXml);
                            tag = tag.Substring(0, tag.Length - 4);
                        }
                        numera = true;
                    }

                    XmlNodeList lista = atual.GetElementsByTagName(tag, "*");

                    // For Endereco the second match is used, which needs at least two matching
                    // elements.
                    bool pular = tag.Equals("Endereco");

                    if (lista != null && lista.Count > 0)
                    {
                        if (numera)
                        {
                            if (numerado)
                            {
                                texto = "";
                            }
                            else
                            {
                                texto = configurador.VariaveisFormatacao.SetaValor(tag, lista[0].InnerText, tag_original);
                            }
                        }
                        else
                        {

                            if (tag.Equals("CpfCnpj"))
                            {
                                // More than 11 characters selects CNPJ formatting, otherwise CPF.
                                tag = lista[pular ? 1 : 0].InnerText.Length > 11 ? "Cnpj" : "Cpf";
                            }

                            texto = configurador.VariaveisFormatacao.SetaValor(tag, lista[pular ? 1 : 0].InnerText, tag_original);
                        }
                    }

                    Log.WriteLine("REPLACE [" + tag_original + "] [" + texto + "] [" + linha + "]");
                    // Every occurrence is replaced, and an unmatched placeholder becomes empty
                    // text.
                    linha = linha.Replace("<" + tag_original + ">", texto);

                    Log.WriteLine("REPLACE [" + tag_original + "] [" + texto + "] [" + linha + "]");
                }

                retorno += linha + "\r\n";
            }

            extrato.Close();


            // & is escaped first so that the entities from the later replacements are not escaped
            // twice.
            return "<ImprimeRpsResposta><RTF>" + retorno.Replace("&", "&amp;").Replace("<", "&lt;").Replace(">", "&gt;") + "</RTF></ImprimeRpsResposta>";
        }
    }
}
