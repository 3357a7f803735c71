/*
 * Checks the data-lake log that the web methods append to, kept under DataLake/DataLake_<CNPJ> in
 * the output folder. Sending a lot records its protocol only when the request's Valor reads true.
 * Consulting a lot or cancelling a note records the note only when the company's JSON file exists
 * in that folder. The constructor deletes the folder so each test starts with no log and no JSON,
 * and tests delete it again partway through to keep setup calls apart from the ones being checked.
 */
using System;
using System.IO;
using Funcoes;
using Xunit;

namespace nfse.Tests
{
    public class DataLakeTests
    {
        /// <summary>
        /// Creating the service also starts the city server, once for the whole run.
        /// </summary>
        readonly nfsews.IntegradorNFSe servico = Comum.Servico();
        readonly string pasta = Path.Combine(Comum.Pasta, "DataLake", "DataLake_" + Comum.Cnpj);

        public DataLakeTests()
        {
            if (Directory.Exists(pasta))
                Directory.Delete(pasta, true);
        }

        string Registro()
        {
            string arquivo = Path.Combine(pasta, "datalake_json.log");
            // A missing log counts as empty text, so "nothing recorded" checks can compare against
            // "".
            return File.Exists(arquivo) ? File.ReadAllText(arquivo) : "";
        }

        [Fact]
        public void EnviarLoteRpsRegistraOProtocoloSoComDatalakeTrue()
        {
            string protocolo = Comum.Texto(servico.BeltaroEnviarLoteRps(Comum.Exemplo("enviar_lote.xml")), "Protocolo");
            Assert.Contains("MontaJsonProductsSoldItems;" + Comum.Cnpj + ";protocolo " + protocolo, Registro());

            // Clearing the folder drops the first entry, so any record written by the second send
            // would be visible.
            Directory.Delete(pasta, true);
            servico.BeltaroEnviarLoteRps(Comum.Exemplo("enviar_lote.xml").Replace("<Valor>true</Valor>", "<Valor>false</Valor>"));
            Assert.Equal("", Registro());
        }

        [Fact]
        public void ConsultarLoteRpsECancelarNfseRegistramANotaSoComOJsonDaEmpresa()
        {
            string protocolo = Comum.Texto(servico.BeltaroEnviarLoteRps(Comum.Exemplo("enviar_lote.xml")), "Protocolo");
            // The sample's protocol 1 is swapped for the one just returned, so the query reaches
            // the lot sent above.
            string consulta = Comum.Exemplo("consultar_lote.xml").Replace("<Protocolo>1</Protocolo>", "<Protocolo>" + protocolo + "</Protocolo>");
            // Deleted after sending so that the send's own protocol entry cannot hide whether the
            // later calls write anything.
            Directory.Delete(pasta, true);

            string numero = Comum.Texto(servico.BeltaroConsultarLoteRps(consulta), "Numero");
            string cancelamento = Comum.Exemplo("cancelar_nfse.xml").Replace("<Numero>1</Numero>", "<Numero>" + numero + "</Numero>");
            Assert.Contains("<Numero>" + numero + "</Numero>", servico.BeltaroCancelarNfse(cancelamento));
            // Without the company JSON, neither consulting nor cancelling writes a record, even
            // though both calls succeed.
            Assert.Equal("", Registro());

            Directory.CreateDirectory(pasta);
            // Only the file DataLake_<CNPJ>.json is needed to turn the records on; an empty JSON
            // object is enough in this test.
            File.WriteAllText(Path.Combine(pasta, "DataLake_" + Comum.Cnpj + ".json"), "{}");
            servico.BeltaroConsultarLoteRps(consulta);
            servico.BeltaroCancelarNfse(cancelamento);

            Assert.Contains("EnviaJsonProductsSoldItems;" + Comum.Cnpj + ";nota " + numero, Registro());
            Assert.Contains("EnviaJsonSoldItemsCancelado;" + Comum.Cnpj + ";nota " + numero, Registro());
        }

        [Fact]
        public void NumeroDaNotaNoPadraoAbrasf()
        {
            // Leading zeros and surrounding spaces are dropped, "000" becomes "0", and a non-digit
            // raises FormatException.
            Assert.Equal("2019", FunGenericas.NumeroNotaPadraoAbrasf("0002019"));
            Assert.Equal("2019", FunGenericas.NumeroNotaPadraoAbrasf(" 2019 "));
            Assert.Equal("0", FunGenericas.NumeroNotaPadraoAbrasf("000"));
            Assert.Throws<FormatException>(() => FunGenericas.NumeroNotaPadraoAbrasf("A12"));
        }
    }
}
