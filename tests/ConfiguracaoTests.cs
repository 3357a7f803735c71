/*
 * Checks the configuration side of the service directly, without going through the web methods.
 * Parametros.carrega reads a branch from the sample integrador_nfse.xml in the output folder,
 * ValidadorXml checks each sample request against the bundled schema, and GravaXmlPrefeitura
 * writes the city's XML to the folder the configuration names. The tests rely on relative paths
 * resolving against the working folder, which the constructor resets before each test. The last
 * test moves to a fresh temporary folder with its own edited configuration, so nothing it writes
 * touches the shared sample.
 */
using System;
using System.IO;
using System.Xml;
using nfsecomum;
using nfsews;
using Xunit;

namespace nfse.Tests
{
    public class ConfiguracaoTests
    {
        /// <summary>
        /// xUnit builds a new instance for every test, so this runs before each one and undoes any
        /// working folder left behind by PastaTemporaria.
        /// </summary>
        public ConfiguracaoTests()
        {
            Directory.SetCurrentDirectory(Comum.Pasta);
        }

        [Fact]
        public void CarregaFilialDaConfiguracaoDeExemplo()
        {
            Parametros pm = new Parametros();
            // With null as the requested environment, carrega returns the environment configured
            // for the branch, and the URL below is the one that goes with it.
            string ambiente = pm.carrega(Comum.Cnpj, null);

            Assert.Equal("h", ambiente);
            Assert.Equal("simulador", pm.plugin);
            Assert.Equal("http://127.0.0.1:8095/homologacao", pm.url);
            Assert.Equal(Comum.Cnpj + ".pfx", pm.serial);
            Assert.Equal("1234", pm.senha);
            Assert.True(pm.criptografia);
            Assert.Equal(5, pm.tentativas);
            Assert.Equal("CHAVE-" + Comum.Cnpj, pm.chave);
        }

        [Fact]
        public void AmbienteDoPedidoPrevaleceSobreOConfigurado()
        {
            Parametros pm = new Parametros();
            // Passing "p" overrides the configured "h": both the returned code and the URL change,
            // so carrega chooses the URL by the requested environment.
            Assert.Equal("p", pm.carrega(Comum.Cnpj, "p"));
            Assert.Equal("http://127.0.0.1:8095/producao", pm.url);
        }

        [Fact]
        public void CnpjSemFilialLancaExcecao()
        {
            // Assert.Throws matches the exact type, so carrega must raise a plain Exception, not a
            // subclass, when the CNPJ has no branch.
            Exception ex = Assert.Throws<Exception>(() => new Parametros().carrega("99999999000199", null));
            Assert.Contains("nao encontrados", ex.Message);
        }

        [Theory]
        [InlineData("enviar_lote.xml")]
        [InlineData("consultar_lote.xml")]
        [InlineData("cancelar_nfse.xml")]
        [InlineData("consultar_nfse.xml")]
        [InlineData("consultar_nfse_rps.xml")]
        public void ExemploDeCadaPedidoPassaNoSchema(string arquivo)
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(Comum.Exemplo(arquivo));
            // ValidaXML reports a failure only by throwing, so reaching the end of the test counts
            // as a pass.
            ValidadorXml.ValidaXML("http://www.beltaro.com.br/nfse_beltaro.xsd", "nfse_beltaro.xsd", doc);
        }

        [Theory]
        [InlineData("enviar_lote.xml")]
        [InlineData("cancelar_nfse.xml")]
        public void PedidoSemCnpjFalhaNoSchema(string arquivo)
        {
            XmlDocument doc = new XmlDocument();
            // Removing the whole Cnpj element, tags included, should make the schema reject the
            // request with a message that names CpfCnpj.
            doc.LoadXml(Comum.Exemplo(arquivo).Replace("<Cnpj>" + Comum.Cnpj + "</Cnpj>", ""));
            Exception ex = Assert.Throws<Exception>(() => ValidadorXml.ValidaXML("http://www.beltaro.com.br/nfse_beltaro.xsd", "nfse_beltaro.xsd", doc));
            Assert.Contains("CpfCnpj", ex.Message);
        }

        [Fact]
        public void GravaXmlDaPrefeituraOndeAConfiguracaoAponta()
        {
            // With a folder configured, the file name is the CNPJ, an underscore and the number
            // passed, plus .xml. For example, "7" gives 11222333000181_7.xml under
            // XmlPrefeitura/Consulta.
            Assert.True(GravaXmlPrefeitura.GravaXmlPrefeituraConsulta(Comum.Cnpj, "7", "<Nfse/>"));
            Assert.Equal("<Nfse/>", File.ReadAllText(Path.Combine(Comum.Pasta, "XmlPrefeitura", "Consulta", Comum.Cnpj + "_7.xml")));
        }

        [Fact]
        public void GravacaoDesligadaComTagVazia()
        {
            // Configuration written next lands in this temporary folder, now the working folder,
            // so it is the copy GravaXmlPrefeitura reads.
            string pasta = Comum.PastaTemporaria();
            // Only the consultation folder tag is emptied, so the branch is still found.
            File.WriteAllText("integrador_nfse.xml", File.ReadAllText(Path.Combine(Comum.Pasta, "integrador_nfse.xml"))
                .Replace("<DirXmlPrefeituraConsulta>XmlPrefeitura/Consulta</DirXmlPrefeituraConsulta>", "<DirXmlPrefeituraConsulta></DirXmlPrefeituraConsulta>"));

            Assert.False(GravaXmlPrefeitura.GravaXmlPrefeituraConsulta(Comum.Cnpj, "7", "<Nfse/>"));
            // The configuration file is the folder's only entry, so an empty tag creates no folder
            // and writes no file in the working folder.
            Assert.Equal(new[] { Path.Combine(pasta, "integrador_nfse.xml") }, Directory.GetFileSystemEntries(pasta));
        }
    }
}
