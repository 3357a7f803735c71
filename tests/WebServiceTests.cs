/*
 * Runs each web method of IntegradorNFSe end to end against the city server that Comum.Servico
 * starts, using the sample requests. Later steps depend on earlier ones: a consultation needs the
 * protocol a send just returned, and a cancellation needs a note number that a consultation
 * returned. The helpers therefore chain these calls inside each test. Besides the replies, tests
 * read the daily log kept for each CNPJ and the XML files the service saves under the output
 * folder.
 */
using System;
using System.IO;
using Xunit;

namespace nfse.Tests
{
    public class WebServiceTests
    {
        readonly nfsews.IntegradorNFSe servico = Comum.Servico();

        string Log()
        {
            // The log sits in a folder for each CNPJ, and its file name carries today's local date
            // as yyyyMMdd.
            return File.ReadAllText(Path.Combine(Comum.Pasta, "log_" + Comum.Cnpj, "integrador_nfse_" + Comum.Cnpj + "_" + DateTime.Now.ToString("yyyyMMdd") + ".log"));
        }

        string EnviaLote()
        {
            string resposta = servico.BeltaroEnviarLoteRps(Comum.Exemplo("enviar_lote.xml"));
            Assert.Contains("<EnviarLoteRpsResposta", resposta);
            // The protocol comes from the city server's reply and is what ConsultaLote expects.
            return Comum.Texto(resposta, "Protocolo");
        }

        string ConsultaLote(string protocolo)
        {
            // The sample's fixed protocol 1 is replaced because the server answers an unknown
            // protocol with an error, as the test further down shows.
            return servico.BeltaroConsultarLoteRps(Comum.Exemplo("consultar_lote.xml").Replace("<Protocolo>1</Protocolo>", "<Protocolo>" + protocolo + "</Protocolo>"));
        }

        [Fact]
        public void EnviarLoteRpsDevolveProtocoloDaPrefeitura()
        {
            string protocolo = EnviaLote();

            Assert.False(string.IsNullOrEmpty(protocolo));
            string log = Log();
            // The log records the lot's complement names, the plugin name and version, and the
            // signed XML, which is where the Signature element comes from.
            Assert.Contains("Complementos do lote: datalake ChaveConfigurador", log);
            Assert.Contains("versao plugin:simulador 1.0", log);
            Assert.Contains("<Signature", log);
        }

        [Fact]
        public void EnviarLoteRpsSincronoDevolveAsDuasNfse()
        {
            string resposta = servico.BeltaroEnviarLoteRpsSincrono(Comum.Exemplo("enviar_lote.xml"));

            Assert.Contains("<Situacao>4</Situacao>", resposta);
            // A single synchronous call returns the notes directly: two CompNfse for the sample
            // lot, with no separate consultation.
            Assert.Equal(2, Comum.Xml(resposta).GetElementsByTagName("CompNfse", "*").Count);
        }

        [Fact]
        public void ConsultarLoteRpsDevolveAsNfseDoLoteEGuardaOXml()
        {
            string resposta = ConsultaLote(EnviaLote());

            Assert.Contains("<Situacao>4</Situacao>", resposta);
            Assert.Equal(2, Comum.Xml(resposta).GetElementsByTagName("CompNfse", "*").Count);
            Assert.Equal("Maria da Silva", Comum.Texto(resposta, "RazaoSocial"));
            string numero = Comum.Texto(resposta, "Numero");
            // Each returned note is saved as CNPJ_number.xml under XmlPrefeitura/Consulta, the
            // folder given in the sample configuration; only the first number is checked.
            Assert.True(File.Exists(Path.Combine(Comum.Pasta, "XmlPrefeitura", "Consulta", Comum.Cnpj + "_" + numero + ".xml")));
        }

        [Fact]
        public void CancelarNfseDevolveONumeroEGuardaOXml()
        {
            string numero = Comum.Texto(ConsultaLote(EnviaLote()), "Numero");

            // The cancellation targets the number obtained above. The reply echoes that number,
            // and the city's XML is kept with a _canc suffix under XmlPrefeitura/Cancelamento.
            string resposta = servico.BeltaroCancelarNfse(Comum.Exemplo("cancelar_nfse.xml").Replace("<Numero>1</Numero>", "<Numero>" + numero + "</Numero>"));

            Assert.Contains("<NfseCancelamento>", resposta);
            Assert.Equal(numero, Comum.Texto(resposta, "Numero"));
            Assert.True(File.Exists(Path.Combine(Comum.Pasta, "XmlPrefeitura", "Cancelamento", Comum.Cnpj + "_" + numero + "_canc.xml")));
            Assert.Contains("<Signature", Log());
        }

        [Fact]
        public void ConsultarNfsePorFaixaEPorRps()
        {
            EnviaLote();

            // The lot just sent provides the notes that the range query in the consultar_nfse
            // sample finds.
            string faixa = servico.BeltaroConsultarNfse(Comum.Exemplo("consultar_nfse.xml"));
            Assert.Contains("<ConsultarNfseFaixaResposta", faixa);
            Assert.Equal(2, Comum.Xml(faixa).GetElementsByTagName("CompNfse", "*").Count);

            string rps = servico.BeltaroConsultarNfseRps(Comum.Exemplo("consultar_nfse_rps.xml"));
            Assert.Contains("<ConsultarNfseRpsResposta", rps);
            Assert.Equal("Empresa Cliente Ltda", Comum.Texto(rps, "RazaoSocial"));
        }

        [Fact]
        public void PrefeituraRespondeErroParaProtocoloDesconhecido()
        {
            string resposta = ConsultaLote("999999");

            Assert.Contains("<ListaMensagemRetorno>", resposta);
            // An unknown protocol brings back the city's message list and no Situacao, and the
            // service returns that reply instead of throwing.
            Assert.Null(Comum.Texto(resposta, "Situacao"));
        }

        [Fact]
        public void CnpjSemFilialRecebeE98()
        {
            // Replacing the CNPJ everywhere leaves one with no branch. The service turns the
            // configuration exception into an E98 reply that carries its message.
            string resposta = servico.BeltaroConsultarLoteRps(Comum.Exemplo("consultar_lote.xml").Replace(Comum.Cnpj, "99888777000100"));

            Assert.Equal("E98", Comum.Texto(resposta, "Codigo"));
            Assert.Contains("Parametros de configuracao nao encontrados", resposta);
        }

        [Fact]
        public void PedidoForaDoSchemaRecebeE98()
        {
            // An extra element before ComplementoLote breaks the schema, and the validation
            // failure comes back as E98 inside the send reply.
            string resposta = servico.BeltaroEnviarLoteRps(Comum.Exemplo("enviar_lote.xml").Replace("<ComplementoLote>", "<Outro/><ComplementoLote>"));

            Assert.Equal("E98", Comum.Texto(resposta, "Codigo"));
            Assert.Contains("Erro na validacao do XML", resposta);
            Assert.Contains("<EnviarLoteRpsResposta", resposta);
        }
    }
}
