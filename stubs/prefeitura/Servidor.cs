// STAND-IN: the city's NFS-e web service. A small HTTP listener on 127.0.0.1 that answers the five
// ABRASF 2.02 requests (SOAP 1.1, the message in the body) from their content and keeps the lotes
// and NFS-e it issued in memory for the run. Start: mono prefeitura.exe <porta>
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using System.Xml;

namespace prefeitura
{
    /// <summary>
    /// Each request is read from the SOAP body and dispatched by its element's local name under a
    /// lock on the instance, and the answer goes back in a new envelope. Any exception while
    /// handling a request becomes an E160 error reply. Protocolos and NFS-e numbers count up from 1
    /// across all CNPJs, and the queries share the two in-memory lists of lotes and notes.
    /// </summary>
    public class Servidor
    {
        const string NS = "http://www.abrasf.org.br/nfse.xsd";

        class Nota
        {
            public int Numero;
            public string CodigoVerificacao;
            public DateTime DataEmissao;
            public string Cnpj;
            public string Rps;
            public XmlElement Declaracao;
            public string Cancelamento;
        }

        class Lote
        {
            public string Protocolo;
            public string Cnpj;
            public List<Nota> Notas = new List<Nota>();
        }

        readonly HttpListener listener = new HttpListener();
        readonly List<Lote> lotes = new List<Lote>();
        readonly List<Nota> notas = new List<Nota>();

        public static void Main(string[] args)
        {
            Servidor servidor = new Servidor(int.Parse(args[0]));
            Console.WriteLine("prefeitura: http://127.0.0.1:" + args[0] + "/");
            Thread.Sleep(Timeout.Infinite);
        }

        public Servidor(int porta)
        {
            listener.Prefixes.Add("http://127.0.0.1:" + porta + "/");
            listener.Start();
            Thread escuta = new Thread(Escuta);
            escuta.IsBackground = true;
            escuta.Start();
        }

        public void Para()
        {
            listener.Close();
        }

        void Escuta()
        {
            while (true)
            {
                HttpListenerContext contexto;
                try { contexto = listener.GetContext(); }
                catch { return; }

                string corpo = new StreamReader(contexto.Request.InputStream, Encoding.UTF8).ReadToEnd();
                string resposta;
                try
                {
                    XmlDocument envelope = new XmlDocument();
                    envelope.LoadXml(corpo);
                    // Nothing here checks the Signature elements, the schema or a client
                    // certificate, whereas a real ABRASF service validates the signed message
                    // before it answers.
                    XmlElement pedido = (XmlElement)envelope.GetElementsByTagName("Body", "http://schemas.xmlsoap.org/soap/envelope/")[0].FirstChild;
                    lock (this)
                        resposta = Responde(pedido);
                }
                catch (Exception ex)
                {
                    resposta = Erro("Pedido", "E160", "Pedido invalido: " + ex.Message);
                }

                byte[] bytes = Encoding.UTF8.GetBytes("<?xml version=\"1.0\" encoding=\"utf-8\"?><soap:Envelope xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\"><soap:Body>" + resposta + "</soap:Body></soap:Envelope>");
                contexto.Response.ContentType = "text/xml; charset=utf-8";
                contexto.Response.ContentLength64 = bytes.Length;
                contexto.Response.OutputStream.Write(bytes, 0, bytes.Length);
                contexto.Response.Close();
            }
        }

        string Responde(XmlElement pedido)
        {
            switch (pedido.LocalName)
            {
                case "EnviarLoteRpsEnvio": return RecebeLote(pedido);
                case "ConsultarLoteRpsEnvio": return ConsultaLote(pedido);
                case "ConsultarNfseFaixaEnvio": return ConsultaFaixa(pedido);
                case "ConsultarNfseRpsEnvio": return ConsultaRps(pedido);
                case "CancelarNfseEnvio": return Cancela(pedido);
            }
            return Erro(pedido.LocalName.Replace("Envio", ""), "E160", "Pedido desconhecido: " + pedido.LocalName);
        }

        /// <summary>Each lote gets a Protocolo, and each of its Rps an NFS-e Numero, in sequence.</summary>
        string RecebeLote(XmlElement pedido)
        {
            XmlElement loteRps = Filho(pedido, "LoteRps");
            Lote lote = new Lote();
            lote.Protocolo = (lotes.Count + 1).ToString();
            lote.Cnpj = CpfCnpj(loteRps);

            foreach (XmlElement declaracao in loteRps.GetElementsByTagName("InfDeclaracaoPrestacaoServico", NS))
            {
                Nota nota = new Nota();
                nota.Numero = notas.Count + 1;
                nota.CodigoVerificacao = Guid.NewGuid().ToString("N").Substring(0, 8).ToUpper();
                nota.DataEmissao = DateTime.Now;
                nota.Cnpj = lote.Cnpj;
                nota.Rps = IdentificacaoRps(Filho(declaracao, "IdentificacaoRps"));
                nota.Declaracao = declaracao;
                notas.Add(nota);
                lote.Notas.Add(nota);
            }
            lotes.Add(lote);

            return "<EnviarLoteRpsResposta xmlns=\"" + NS + "\"><NumeroLote>" + Texto(loteRps, "NumeroLote") + "</NumeroLote><DataRecebimento>"
                + DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss") + "</DataRecebimento><Protocolo>" + lote.Protocolo + "</Protocolo></EnviarLoteRpsResposta>";
        }

        string ConsultaLote(XmlElement pedido)
        {
            string cnpj = CpfCnpj(pedido);
            string protocolo = Texto(pedido, "Protocolo");
            Lote lote = lotes.Find(l => l.Protocolo == protocolo && l.Cnpj == cnpj);
            if (lote == null)
                return Erro("ConsultarLoteRps", "E86", "Protocolo " + protocolo + " nao encontrado");

            // The stub always answers Situacao 4 with every note of the lote at once; a real
            // service can still be processing a lote and then answers another Situacao with no
            // notes.
            return "<ConsultarLoteRpsResposta xmlns=\"" + NS + "\"><Situacao>4</Situacao><ListaNfse>" + CompNfse(lote.Notas) + "</ListaNfse></ConsultarLoteRpsResposta>";
        }

        string ConsultaFaixa(XmlElement pedido)
        {
            string cnpj = CpfCnpj(pedido);
            int inicial = int.Parse(Texto(pedido, "NumeroNfseInicial"));
            string final = Texto(pedido, "NumeroNfseFinal");
            int ultimo = final == "" ? inicial : int.Parse(final);
            List<Nota> faixa = notas.FindAll(n => n.Cnpj == cnpj && n.Numero >= inicial && n.Numero <= ultimo);
            if (faixa.Count == 0)
                return Erro("ConsultarNfseFaixa", "E78", "Nenhuma NFS-e encontrada de " + inicial + " a " + ultimo);

            return "<ConsultarNfseFaixaResposta xmlns=\"" + NS + "\"><ListaNfse>" + CompNfse(faixa) + "</ListaNfse></ConsultarNfseFaixaResposta>";
        }

        /// <summary>An Rps sent more than once answers with its newest NFS-e.</summary>
        string ConsultaRps(XmlElement pedido)
        {
            string cnpj = CpfCnpj(pedido);
            string rps = IdentificacaoRps(Filho(pedido, "IdentificacaoRps"));
            Nota nota = notas.FindLast(n => n.Cnpj == cnpj && n.Rps == rps);
            if (nota == null)
                return Erro("ConsultarNfseRps", "E10", "RPS " + rps + " nao encontrado");

            return "<ConsultarNfseRpsResposta xmlns=\"" + NS + "\">" + CompNfse(new List<Nota> { nota }) + "</ConsultarNfseRpsResposta>";
        }

        string Cancela(XmlElement pedido)
        {
            XmlElement infPedido = Filho(pedido, "InfPedidoCancelamento");
            XmlElement identificacao = Filho(infPedido, "IdentificacaoNfse");
            string cnpj = CpfCnpj(identificacao);
            string numero = Texto(identificacao, "Numero");
            Nota nota = notas.Find(n => n.Cnpj == cnpj && n.Numero.ToString() == numero);
            if (nota == null)
                return Erro("CancelarNfse", "E78", "NFS-e " + numero + " nao encontrada");

            nota.Cancelamento = "<NfseCancelamento><Confirmacao><Pedido>" + infPedido.OuterXml + "</Pedido><DataHora>"
                + DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss") + "</DataHora></Confirmacao></NfseCancelamento>";
            return "<CancelarNfseResposta xmlns=\"" + NS + "\"><RetCancelamento>" + nota.Cancelamento + "</RetCancelamento></CancelarNfseResposta>";
        }

        static string CompNfse(List<Nota> lista)
        {
            StringBuilder sb = new StringBuilder();
            foreach (Nota nota in lista)
            {
                string valorServicos = Texto(nota.Declaracao, "ValorServicos");
                sb.Append("<CompNfse><Nfse versao=\"2.02\"><InfNfse Id=\"nfse" + nota.Numero + "\"><Numero>" + nota.Numero + "</Numero><CodigoVerificacao>"
                    + nota.CodigoVerificacao + "</CodigoVerificacao><DataEmissao>" + nota.DataEmissao.ToString("yyyy-MM-ddTHH:mm:ss") + "</DataEmissao>"
                    + "<ValoresNfse><BaseCalculo>" + valorServicos + "</BaseCalculo><Aliquota>" + Texto(nota.Declaracao, "Aliquota") + "</Aliquota><ValorIss>"
                    + Texto(nota.Declaracao, "ValorIss") + "</ValorIss><ValorLiquidoNfse>" + valorServicos + "</ValorLiquidoNfse></ValoresNfse>"
                    + "<PrestadorServico><IdentificacaoPrestador><CpfCnpj><Cnpj>" + nota.Cnpj + "</Cnpj></CpfCnpj></IdentificacaoPrestador></PrestadorServico>"
                    + "<DeclaracaoPrestacaoServico>" + nota.Declaracao.OuterXml + "</DeclaracaoPrestacaoServico></InfNfse></Nfse>"
                    + nota.Cancelamento + "</CompNfse>");
            }
            return sb.ToString();
        }

        static string Erro(string operacao, string codigo, string mensagem)
        {
            return "<" + operacao + "Resposta xmlns=\"" + NS + "\"><ListaMensagemRetorno><MensagemRetorno><Codigo>" + codigo + "</Codigo><Mensagem>"
                + System.Security.SecurityElement.Escape(mensagem) + "</Mensagem><Correcao>Verifique o pedido</Correcao></MensagemRetorno></ListaMensagemRetorno></" + operacao + "Resposta>";
        }

        static XmlElement Filho(XmlElement pai, string nome)
        {
            return (XmlElement)pai.GetElementsByTagName(nome, NS)[0];
        }

        static string Texto(XmlElement pai, string nome)
        {
            XmlNodeList lista = pai.GetElementsByTagName(nome, NS);
            return lista.Count == 0 ? "" : lista[0].InnerText.Trim();
        }

        /// <summary>The first CpfCnpj under the element: the prestador's, in every request.</summary>
        static string CpfCnpj(XmlElement pai)
        {
            return Filho(pai, "CpfCnpj").InnerText.Trim();
        }

        static string IdentificacaoRps(XmlElement identificacao)
        {
            return Texto(identificacao, "Numero") + "/" + Texto(identificacao, "Serie") + "/" + Texto(identificacao, "Tipo");
        }
    }
}
