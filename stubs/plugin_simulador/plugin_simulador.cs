// STAND-IN: the city plugin. The real plugin_<city>.dll is outside code, one per city; this one
// speaks plain ABRASF 2.02 over SOAP 1.1 to the city stand-in (stubs/prefeitura), with the calls
// of nfsecomum that a plugin uses.
using System;
using System.IO;
using System.Threading;
using System.Xml;
using System.Xml.Serialization;
using System.Security.Cryptography.X509Certificates;
using nfsecomum;
using nfsetipos;

namespace plugins
{
    /// <summary>
    /// Each Beltaro call serializes its ABRASF part with the namespace swapped, signs it when a
    /// certificate is given and posts it in a SOAP 1.1 envelope through nfsews.Transmissor. It
    /// returns the first element of the reply's body, and it also saves query and cancellation
    /// replies through GravaXmlPrefeitura. The synchronous send takes the Protocolo from the send
    /// reply and polls ConsultarLoteRps. It stops on a reply with no Situacao or with Situacao 4;
    /// otherwise it answers Rotinas.LoteNaoProcessado.
    /// </summary>
    public class plugin_simulador : IPluginSolucao
    {
        const string NS_BELTARO = "http://www.beltaro.com.br/nfse_beltaro.xsd";
        const string NS_ABRASF = "http://www.abrasf.org.br/nfse.xsd";

        public void Versao(ref String versao)
        {
            versao = "simulador 1.0";
        }

        public void BeltaroEnviarLoteRps(BeltaroEnviarLoteRpsEnvio envio, String url, X509Certificate2 certificado, ref String resposta)
        {
            String complementos = "";
            foreach (tcComplemento complemento in envio.ComplementoLote.Complemento)
                complementos += " " + complemento.Nome;
            Log.WriteLine("Complementos do lote:" + complementos);

            XmlDocument doc = MensagemAbrasf(envio.EnviarLoteRpsEnvio, "EnviarLoteRpsEnvio");
            if (certificado != null)
            {
                AssinadorXml.AssinaXML(certificado, "InfDeclaracaoPrestacaoServico", "Id", null, ref doc);
                AssinadorXml.AssinaXML(certificado, "LoteRps", "Id", null, ref doc);
            }
            resposta = Envia(url, certificado, "RecepcionarLoteRps", doc);
        }

        /// <summary>
        /// Sends the lote, then asks for it up to tentativas times, intervalo seconds apart.
        /// </summary>
        public void BeltaroEnviarLoteRpsSincrono(BeltaroEnviarLoteRpsEnvio envio, String url, X509Certificate2 certificado, Int32 tentativas, Int32 intervalo, ref String resposta)
        {
            BeltaroEnviarLoteRps(envio, url, certificado, ref resposta);
            XmlNodeList protocolo = Carrega(resposta).GetElementsByTagName("Protocolo", "*");
            if (protocolo.Count == 0)
                return;

            tcCpfCnpj cpfCnpj = envio.EnviarLoteRpsEnvio.LoteRps.CpfCnpj;
            XmlDocument consulta = Carrega("<ConsultarLoteRpsEnvio xmlns=\"" + NS_ABRASF + "\"><Prestador><CpfCnpj><" + cpfCnpj.ItemElementName + ">" + cpfCnpj.Item + "</" + cpfCnpj.ItemElementName + "></CpfCnpj></Prestador><Protocolo>" + protocolo[0].InnerText + "</Protocolo></ConsultarLoteRpsEnvio>");
            for (int i = 0; i < tentativas; i++)
            {
                Thread.Sleep(intervalo * 1000);
                String retorno = Envia(url, certificado, "ConsultarLoteRps", consulta);
                XmlDocument docRetorno = Carrega(retorno);
                XmlNodeList situacao = docRetorno.GetElementsByTagName("Situacao", "*");
                if (situacao.Count == 0 || situacao[0].InnerText == "4")
                {
                    GravaNfse(cpfCnpj.Item, docRetorno);
                    resposta = retorno;
                    return;
                }
            }
            resposta = Rotinas.LoteNaoProcessado();
        }

        public void BeltaroConsultarLoteRps(BeltaroConsultarLoteRpsEnvio envio, String url, X509Certificate2 certificado, ref String resposta)
        {
            resposta = Consulta(MensagemAbrasf(envio.ConsultarLoteRpsEnvio, "ConsultarLoteRpsEnvio"), url, certificado, "ConsultarLoteRps", envio.ConsultarLoteRpsEnvio.Prestador.CpfCnpj.Item);
        }

        public void BeltaroCancelarNfse(BeltaroCancelarNfseEnvio envio, String url, X509Certificate2 certificado, ref String resposta)
        {
            XmlDocument doc = MensagemAbrasf(envio.CancelarNfseEnvio, "CancelarNfseEnvio");
            if (certificado != null)
                AssinadorXml.AssinaXML2(certificado, "InfPedidoCancelamento", "Id", null, ref doc);
            resposta = Envia(url, certificado, "CancelarNfse", doc);

            XmlNodeList numero = Carrega(resposta).GetElementsByTagName("Numero", "*");
            if (numero.Count > 0)
                GravaXmlPrefeitura.GravaXmlPrefeituraCancelamento(envio.CancelarNfseEnvio.Pedido.InfPedidoCancelamento.IdentificacaoNfse.CpfCnpj.Item, numero[0].InnerText, resposta);
        }

        public void BeltaroConsultarNfse(BeltaroConsultarNfseEnvio envio, String url, X509Certificate2 certificado, ref String resposta)
        {
            resposta = Consulta(MensagemAbrasf(envio.ConsultarNfseFaixaEnvio, "ConsultarNfseFaixaEnvio"), url, certificado, "ConsultarNfsePorFaixa", envio.ConsultarNfseFaixaEnvio.Prestador.CpfCnpj.Item);
        }

        public void BeltaroConsultarNfseRps(BeltaroConsultarNfseRpsEnvio envio, String url, X509Certificate2 certificado, ref String resposta)
        {
            resposta = Consulta(MensagemAbrasf(envio.ConsultarNfseRpsEnvio, "ConsultarNfseRpsEnvio"), url, certificado, "ConsultarNfsePorRps", envio.ConsultarNfseRpsEnvio.Prestador.CpfCnpj.Item);
        }

        static String Consulta(XmlDocument doc, String url, X509Certificate2 certificado, String operacao, String cnpj)
        {
            String resposta = Envia(url, certificado, operacao, doc);
            GravaNfse(cnpj, Carrega(resposta));
            return resposta;
        }

        /// <summary>Saves each NFS-e of a query reply where DirXmlPrefeituraConsulta says.</summary>
        static void GravaNfse(String cnpj, XmlDocument resposta)
        {
            foreach (XmlElement comp in resposta.GetElementsByTagName("CompNfse", "*"))
            {
                XmlNodeList numero = comp.GetElementsByTagName("Numero", "*");
                GravaXmlPrefeitura.GravaXmlPrefeituraConsulta(cnpj, numero[0].InnerText, comp.OuterXml);
            }
        }

        /// <summary>
        /// The ABRASF message the request holds: the request's part written out under its ABRASF
        /// name and namespace, with every element that was kept on reading.
        /// </summary>
        static XmlDocument MensagemAbrasf(Object conteudo, String raiz)
        {
            XmlRootAttribute atributo = new XmlRootAttribute(raiz);
            atributo.Namespace = NS_BELTARO;
            XmlSerializer serializer = new XmlSerializer(conteudo.GetType(), atributo);
            StringWriter sw = new StringWriter();
            serializer.Serialize(sw, conteudo);
            return Carrega(sw.ToString().Replace(NS_BELTARO, NS_ABRASF));
        }

        /// <summary>Posts the message in a SOAP 1.1 envelope and returns the body's content.</summary>
        static String Envia(String url, X509Certificate2 certificado, String operacao, XmlDocument mensagem)
        {
            String soap = "<?xml version=\"1.0\" encoding=\"utf-8\"?><soap:Envelope xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\"><soap:Body>"
                + mensagem.DocumentElement.OuterXml + "</soap:Body></soap:Envelope>";
            Log.WriteLine("Enviando " + operacao + " para " + url + "\r\n" + soap);
            String retorno = nfsews.Transmissor.transmite(url, certificado, NS_ABRASF + "/" + operacao, soap);
            Log.WriteLine("Retorno " + operacao + "\r\n" + retorno);

            XmlDocument envelope = Carrega(retorno);
            XmlNodeList corpo = envelope.GetElementsByTagName("Body", "http://schemas.xmlsoap.org/soap/envelope/");
            return ((XmlElement)corpo[0]).FirstChild.OuterXml;
        }

        static XmlDocument Carrega(String xml)
        {
            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;
            doc.LoadXml(xml);
            return doc;
        }
    }
}
