/*
 * Builds a printable RTF for an issued NFS-e. It takes the first Cnpj from the request and runs
 * the same request through BeltaroConsultarNfseImpl to get the note XML. It then fills the
 * template file <plugin>_<cnpj>_nfse.rtf line by line. Each <Tag> placeholder is resolved by
 * suffix rules to an element of the note and formatted by
 * configurador.VariaveisFormatacao.SetaValor. The finished text is returned XML-escaped inside
 * ImprimeNfseResposta/RTF.
 */
using System;
using System.Xml;
using System.Xml.Serialization;
using nfsetipos;
using nfsecomum;
using System.Security.Cryptography.X509Certificates;
using System.IO;
using System.Web.Security;
using System.Xml.Xsl;

namespace nfsews
{
    public class BeltaroImprimeNfseImpl
    {
        public string executa(string envio)
        {
            int inicio = envio.IndexOf("<Cnpj>");
            int fim = envio.IndexOf("</Cnpj>");
            // 6 is the length of "<Cnpj>", so this takes the text between the first opening and
            // closing Cnpj tags. If either tag is missing, the length comes out negative and
            // Substring throws.
            string cnpj = envio.Substring(inicio + 6, fim - inicio - 6);

            BeltaroConsultarNfseImpl op = new BeltaroConsultarNfseImpl();
            string nfse  = op.executa(envio);

            XmlDocument doc = new XmlDocument();
            doc.LoadXml(nfse);

            Parametros param = new Parametros();
            // Only plugin is used here; the environment argument is null, so carrega's URL choice
            // does not matter.
            param.carrega(cnpj, null);
            string arquivoModelo = param.plugin + "_" + cnpj + "_nfse.rtf";
            // The name must be a bare file name in the working directory. Characters invalid in
            // file names, or any directory part, make it fail.
            if (arquivoModelo.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0 ||
                !arquivoModelo.Equals(Path.GetFileName(arquivoModelo)))
            {
                throw new Exception("Nome de arquivo de modelo invalido");
            }
            StreamReader extrato = new StreamReader(arquivoModelo);
            string linha;

            string retorno = "";

            using (extrato)
            while ((linha = extrato.ReadLine()) != null)
            {
                Log.WriteLine("Linha:" + linha);

                int inicioTag = linha.IndexOf("<");
                while (inicioTag >= 0)
                {

                    // fim is the first ">" anywhere on the line, so the placeholder runs from the
                    // first "<" up to that point.
                    fim = linha.IndexOf(">");

                    string tag = linha.Substring(inicioTag + 1, fim - inicioTag - 1);

                    string tag_original = tag;
                    XmlNodeList recebe = null;

                    XmlDocument atual = doc;
                    string texto = "";

                    // Names ending in Tomador are looked up inside the first Tomador element, or
                    // TomadorServico if there is none, with the 7-character suffix removed; e.g.
                    // RazaoSocialTomador becomes RazaoSocial. When neither element exists, the
                    // full name is searched in the whole note.
                    if (tag.EndsWith("Tomador"))
                    {
                        recebe = doc.GetElementsByTagName("Tomador", "*");
                        if (recebe != null && recebe.Count > 0)
                        {
                            atual = new XmlDocument();
                            atual.LoadXml(recebe[0].OuterXml);
                            tag = tag.Substring(0, tag.Length - 7);

                        }
                        else
                        {
                            recebe = doc.GetElementsByTagName("TomadorServico", "*");
                            if (recebe != null && recebe.Count > 0)
                            {
                                atual = new XmlDocument();
                                atual.LoadXml(recebe[0].OuterXml);
                                tag = tag.Substring(0, tag.Length - 7);
                            }
                        }
                    }

                    // Likewise NumeroRps becomes Numero, searched inside IdentificacaoRps.
                    if (tag.EndsWith("Rps"))
                    {
                        recebe = doc.GetElementsByTagName("IdentificacaoRps", "*");
                        if (recebe != null && recebe.Count > 0)
                        {
                            atual = new XmlDocument();
                            atual.LoadXml(recebe[0].OuterXml);
                            tag = tag.Substring(0, tag.Length - 3);
                        }
                    }

                    // The net effect for Nfse names is as follows. NumeroNfse,
                    // CodigoVerificacaoNfse, DataEmissaoNfse and OutrasInformacoesNfse lose the
                    // suffix and are searched in the whole note. ValorLiquidoNfse keeps its name
                    // and is searched inside ValoresNfse. Any other name, e.g. ValorServicosNfse,
                    // gets four padding characters that the strip below removes again, so it too
                    // keeps its full name inside ValoresNfse.
                    if (tag.EndsWith("Nfse"))
                    {
                        if (!tag.Equals("NumeroNfse") && !tag.Equals("CodigoVerificacaoNfse") &&
                            !tag.Equals("DataEmissaoNfse") && !tag.Equals("OutrasInformacoesNfse"))
                        {
                            recebe = doc.GetElementsByTagName("ValoresNfse", "*");
                            if (recebe != null && recebe.Count > 0)
                            {
                                atual = new XmlDocument();
                                atual.LoadXml(recebe[0].OuterXml);
                            }

                            if (!tag.Equals("ValorLiquidoNfse"))
                                tag += "====";

                        }

                        if (!tag.Equals("ValorLiquidoNfse"))
                            tag = tag.Substring(0, tag.Length - 4);

                    }

                    XmlNodeList lista = atual.GetElementsByTagName(tag, "*");
                    if (lista != null)
                    {
                        if (lista.Count > 0)
                        {
                            int pos = 0;
                            if (tag_original.Equals("NumeroNfse"))
                            {
                                // Para no caso da NotaSaida ter sido cancelada, pegar os dados corretos
                                for (int i = 0; i < lista.Count; i++)
                                {
                                    if (lista[i].ParentNode.LocalName.Equals("InfNfse"))
                                    {
                                        pos = i;
                                        break;
                                    }
                                }
                            }

                            if (tag.Equals("CpfCnpj"))
	                        {
                                // More than 11 characters selects CNPJ formatting, otherwise CPF,
                                // so the formatter gets the specific document kind.
                                tag = lista[pos].InnerText.Length > 11 ? "Cnpj" : "Cpf";
	                        }

                            texto = configurador.VariaveisFormatacao.SetaValor(tag, lista[pos].InnerText, tag_original);
                        }
                    }

                    Log.WriteLine("REPLACE [" + tag_original + "] [" + texto + "] [" + linha + "]");
                    // Every occurrence is replaced, and an unresolved placeholder becomes empty
                    // text. Each pass therefore removes the tag it handled before the next "<" is
                    // searched.
                    linha = linha.Replace("<" + tag_original + ">", texto);

                    Log.WriteLine("REPLACE [" + tag_original + "] [" + texto + "] [" + linha + "]");
                    inicioTag = linha.IndexOf("<");
                }

                retorno += linha + "\r\n";
            }

            extrato.Close();

            // & is escaped first so that the entities produced by the later replacements are not
            // escaped again.
            return "<ImprimeNfseResposta><RTF>" + retorno.Replace("&", "&amp;").Replace("<", "&lt;").Replace(">", "&gt;") + "</RTF></ImprimeNfseResposta>";
        }
    }
}
