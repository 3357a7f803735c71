/*
 * Checks the RTF printouts, which both come back inside an RTF element. BeltaroImprimeRps fills
 * the RPS template from the request itself, and BeltaroImprimeNfse fills the NFS-e template from
 * the note held by the city. Templates are files in the output folder named after the plugin and
 * the CNPJ, and a missing one turns into an E98 error reply. The last test pins down
 * VariaveisFormatacao.SetaValor, which the NFS-e test also uses to build its expected date.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;
using configurador;
using Xunit;

namespace nfse.Tests
{
    public class ImpressaoTests
    {
        readonly nfsews.IntegradorNFSe servico = Comum.Servico();

        [Fact]
        public void ImprimeRpsPreencheOModeloComOPedido()
        {
            string rtf = Comum.Texto(servico.BeltaroImprimeRps(Comum.Exemplo("enviar_lote.xml")), "RTF");

            Assert.StartsWith("{\\rtf1", rtf);
            // Values are padded to fixed widths, so the exact spacing is part of what is checked.
            Assert.Contains("RPS 1        serie A      \\b0  - emissao 14/12/2026   \\par", rtf);
            Assert.Contains("Tomador: Maria da Silva       12345678909     \\par", rtf);
            Assert.Contains("Vendedor: Joao          Pedido: PED-1      \\par", rtf);
            // Each service item becomes its own RTF group, in request order, with CRLF between the
            // groups.
            Assert.Contains("{S01          Analise         60.00      \\par}\r\n{S02          Programacao     40.00      \\par}", rtf);
            // No angle bracket may remain, so every placeholder in the template must have been
            // replaced.
            Assert.DoesNotContain("<", rtf);
        }

        [Fact]
        public void ImprimeRpsSemTomadorNemComplementoRpsEComEComercial()
        {
            // Singleline lets .*? cross line breaks, so each whole block goes, and the lazy match
            // stops at the first closing tag.
            string envio = Regex.Replace(Comum.Exemplo("enviar_lote.xml"),
                "<Tomador>.*?</Tomador>|<ComplementoRps>.*?</ComplementoRps>", "", RegexOptions.Singleline);
            string rtf = Comum.Texto(servico.BeltaroImprimeRps(envio), "RTF");
            // Missing sections leave their labels with blank values instead of causing an error.
            Assert.Contains("{Tomador:  \\par}", rtf);
            Assert.Contains("{Vendedor:  Pedido: \\par}", rtf);

            // The RTF travels inside the XML reply, so reading it back through Texto decodes the
            // entity, and the test sees a bare &.
            envio = Comum.Exemplo("enviar_lote.xml").Replace("Maria da Silva", "Silva &amp; Filhos");
            rtf = Comum.Texto(servico.BeltaroImprimeRps(envio), "RTF");
            Assert.Contains("Tomador: Silva & Filhos", rtf);
        }

        [Fact]
        public void ImprimeNfsePreencheOModeloComANotaDaPrefeitura()
        {
            // A note must exist at the city before it can be printed, so a lot is sent first, and
            // the query supplies the expected verification code and date.
            servico.BeltaroEnviarLoteRps(Comum.Exemplo("enviar_lote.xml"));
            string nota = servico.BeltaroConsultarNfse(Comum.Exemplo("consultar_nfse.xml"));

            string rtf = Comum.Texto(servico.BeltaroImprimeNfse(Comum.Exemplo("consultar_nfse.xml")), "RTF");

            Assert.Contains("NFS-e 1           \\b0  - codigo de verificacao " + Comum.Texto(nota, "CodigoVerificacao"), rtf);
            Assert.Contains("Emissao: " + VariaveisFormatacao.SetaValor("Data", Comum.Texto(nota, "DataEmissao"), "") + "\\par", rtf);
            Assert.Contains("Prestador: " + Comum.Cnpj + "\\par", rtf);
            Assert.Contains("Tomador: Maria da Silva      \\par", rtf);
            Assert.Contains("Valor liquido: 100.00            \\par", rtf);
        }

        [Fact]
        public void ModeloAusenteRecebeE98()
        {
            // The template name is plugin_CNPJ_rps.rtf. It is moved aside, and the finally block
            // restores it so later tests still find it.
            string modelo = Path.Combine(Comum.Pasta, "simulador_" + Comum.Cnpj + "_rps.rtf");
            File.Move(modelo, modelo + ".bak");
            try
            {
                string resposta = servico.BeltaroImprimeRps(Comum.Exemplo("enviar_lote.xml"));
                Assert.Equal("E98", Comum.Texto(resposta, "Codigo"));
                // The error still comes wrapped in the operation's own reply element.
                Assert.Contains("<ImprimeRpsResposta", resposta);
            }
            finally
            {
                File.Move(modelo + ".bak", modelo);
            }
        }

        [Fact]
        public void SetaValorFormataDatasEPreencheATag()
        {
            // DataEmissao turns an ISO date into dd/MM/yyyy, adding the time when one is given.
            // The result is right-padded with spaces to the length of the tag in angle brackets:
            // "<DataEmissao>" has 13 characters, so "05/03/2024" gets 3 spaces, while the
            // 19-character date-time is longer and stays as is.
            Assert.Equal("05/03/2024 14:30:00", VariaveisFormatacao.SetaValor("DataEmissao", "2024-03-05T14:30:00", "DataEmissao"));
            Assert.Equal("05/03/2024   ", VariaveisFormatacao.SetaValor("DataEmissao", "2024-03-05", "DataEmissao"));
            // Competencia keeps its ISO text and is only padded to the 13 characters of
            // "<Competencia>".
            Assert.Equal("2024-03-05   ", VariaveisFormatacao.SetaValor("Competencia", "2024-03-05", "Competencia"));
            // "<Valor>" has 7 characters, so "12" gets 5 spaces. A value longer than its tag, as
            // in the next line, is left unpadded.
            Assert.Equal("12     ", VariaveisFormatacao.SetaValor("Valor", "12", "Valor"));
            Assert.Equal("Maria da Silva", VariaveisFormatacao.SetaValor("RazaoSocial", "Maria da Silva", "Tag"));
            // A null value yields empty text, with no padding.
            Assert.Equal("", VariaveisFormatacao.SetaValor("Valor", null, "Valor"));
        }
    }
}
