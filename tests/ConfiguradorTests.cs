/*
 * Drives the configurator's variable dialog through Program.AbreVariaveis, which loads one RPS
 * sample and one NFS-e sample. It fills the two combo boxes with the element names found in each
 * file, written as <Tag>. The extern alias reaches the configurador namespace of the assembly
 * referenced under that alias.
 */
extern alias configuradorexe;

using System.IO;
using System.Linq;
using System.Windows.Forms;
using configuradorexe::configurador;
using Xunit;

namespace nfse.Tests
{
    public class ConfiguradorTests
    {
        static string Arquivo(string nome)
        {
            return Path.Combine(Comum.Pasta, "exemplos", nome);
        }

        [Fact]
        public void DialogoListaAsTagsDoRpsEDaNfseEFechaNoBotao()
        {
            fVariaveis form = Program.AbreVariaveis(Arquivo("enviar_lote.xml"), Arquivo("nfse.xml"));

            string[] rps = form.cbRPS.Items.Cast<string>().ToArray();
            // Names follow document order, so the lot header tags come first and the complement's
            // Nome and Valor come last.
            Assert.Equal(new[] { "<NumeroLote>", "<Cnpj>", "<InscricaoMunicipal>", "<QuantidadeRps>", "<Numero>" }, rps.Take(5));
            Assert.Equal(new[] { "<Nome>", "<Valor>" }, rps.Skip(rps.Length - 2));
            Assert.Contains("<Vendedor>", rps);
            string[] nfse = form.cbNFSe.Items.Cast<string>().ToArray();
            Assert.Equal(new[] { "<Numero>", "<CodigoVerificacao>", "<DataEmissao>", "<BaseCalculo>" }, nfse.Take(4));
            Assert.Equal("<RazaoSocial>", nfse.Last());

            // PerformClick does nothing on a control that cannot be selected, so the form is shown
            // before the click that should close and dispose it.
            form.Show();
            ((Button)form.Controls["btFecha"]).PerformClick();
            Assert.True(form.IsDisposed);
        }

        [Fact]
        public void ArquivoSemARaizDaListaVazia()
        {
            // With the files swapped, neither sample has the root its list expects, so both lists
            // stay empty and no error is raised.
            fVariaveis form = Program.AbreVariaveis(Arquivo("nfse.xml"), Arquivo("enviar_lote.xml"));

            Assert.Empty(form.cbRPS.Items);
            Assert.Empty(form.cbNFSe.Items);
            // Disposed here because this form is never shown or closed.
            form.Dispose();
        }
    }
}
