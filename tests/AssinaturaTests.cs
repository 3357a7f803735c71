/*
 * These tests exercise the shared nfsecomum helpers with a fixed company certificate: AssinadorXml
 * loading a certificate by file or by serial and signing one or every matching element,
 * Criptografia round trips with each algorithm, and the standard replies that Rotinas builds. Each
 * AssinaturaTests instance first moves the working directory to Comum.Pasta, so the pfx is found
 * by its bare file name. Signatures are checked with SignedXml against that same certificate.
 */
using System;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.Xml;
using nfsecomum;
using Xunit;

namespace nfse.Tests
{
    public class AssinaturaTests
    {
        /// <summary>
        /// Two InfDeclaracaoPrestacaoServico elements, each with its own Id, inside one LoteRps
        /// that also has an Id; this is enough to tell one signature per match from one per
        /// document.
        /// </summary>
        const string Lote = "<EnviarLoteRpsEnvio xmlns=\"http://www.abrasf.org.br/nfse.xsd\"><LoteRps Id=\"lote1\"><ListaRps>"
            + "<Rps><InfDeclaracaoPrestacaoServico Id=\"rps1\"><Valor>1</Valor></InfDeclaracaoPrestacaoServico></Rps>"
            + "<Rps><InfDeclaracaoPrestacaoServico Id=\"rps2\"><Valor>2</Valor></InfDeclaracaoPrestacaoServico></Rps>"
            + "</ListaRps></LoteRps></EnviarLoteRpsEnvio>";

        public AssinaturaTests()
        {
            // xUnit creates a new instance for every test, so this runs before each one, and the
            // relative certificate paths below depend on it.
            Directory.SetCurrentDirectory(Comum.Pasta);
        }

        static X509Certificate2 Certificado()
        {
            // The second argument is the password; the third is either a pfx file name or a serial
            // number, as the tests below show.
            return AssinadorXml.CarregaCertificado(Comum.Cnpj, "1234", Comum.Cnpj + ".pfx");
        }

        static bool Confere(XmlElement assinatura)
        {
            SignedXml signed = new SignedXml(assinatura.OwnerDocument);
            signed.LoadXml(assinatura);
            // Passing true verifies only the signature value and its references, not the
            // certificate's chain or validity, so the test certificate passes.
            return signed.CheckSignature(Certificado(), true);
        }

        [Fact]
        public void CarregaPorArquivoOCertificadoDaEmpresaEPorSerial()
        {
            X509Certificate2 porArquivo = Certificado();
            Assert.Contains(Comum.Cnpj, porArquivo.Subject);
            Assert.True(porArquivo.HasPrivateKey);

            // A lowercase serial still finds the same certificate, which the equal thumbprints
            // prove, so serial matching ignores case.
            X509Certificate2 porSerial = AssinadorXml.CarregaCertificado(Comum.Cnpj, "1234", porArquivo.SerialNumber.ToLower());
            Assert.Equal(porArquivo.Thumbprint, porSerial.Thumbprint);
        }

        [Fact]
        public void SerialDesconhecidoLancaESenhaVaziaNaoCarrega()
        {
            // Assert.Throws demands exactly System.Exception, not a subclass, so an unknown serial
            // must raise that base type; a blank password gives null instead of an exception.
            Assert.Throws<Exception>(() => AssinadorXml.CarregaCertificado(Comum.Cnpj, "1234", "ABCDEF"));
            Assert.Null(AssinadorXml.CarregaCertificado(Comum.Cnpj, " ", Comum.Cnpj + ".pfx"));
        }

        [Fact]
        public void AssinaUmElementoEAAssinaturaConfere()
        {
            XmlDocument doc = Comum.Xml(Lote);
            AssinadorXml.AssinaXML2(Certificado(), "LoteRps", "Id", null, ref doc);

            XmlNodeList assinaturas = doc.GetElementsByTagName("Signature", SignedXml.XmlDsigNamespaceUrl);
            Assert.Equal(1, assinaturas.Count);
            // AssinaXML2 places its single Signature beside LoteRps, under the root, rather than
            // inside the element it signs.
            Assert.Equal("EnviarLoteRpsEnvio", assinaturas[0].ParentNode.LocalName);
            Assert.True(Confere((XmlElement)assinaturas[0]));

            // Index 1 is rps2's Valor, which lies inside the signed LoteRps, so changing it from 2
            // to 3 must make the check fail.
            doc.GetElementsByTagName("Valor", "*")[1].InnerText = "3";
            Assert.False(Confere((XmlElement)assinaturas[0]));
        }

        [Fact]
        public void AssinaCadaRpsPeloAssinaXmlN()
        {
            XmlDocument doc = Comum.Xml(Lote);
            // AssinaXML signs each InfDeclaracaoPrestacaoServico separately and puts each
            // Signature in that element's Rps, referring to it by #Id.
            AssinadorXml.AssinaXML(Certificado(), "InfDeclaracaoPrestacaoServico", "Id", null, ref doc);

            XmlNodeList assinaturas = doc.GetElementsByTagName("Signature", SignedXml.XmlDsigNamespaceUrl);
            Assert.Equal(2, assinaturas.Count);
            for (int i = 0; i < 2; i++)
            {
                Assert.Equal("Rps", assinaturas[i].ParentNode.LocalName);
                Assert.Equal("#rps" + (i + 1), assinaturas[i]["SignedInfo"]["Reference"].GetAttribute("URI"));
                Assert.True(Confere((XmlElement)assinaturas[i]));
            }

            // Once the second element's Id is removed, its signature has nothing to refer to, and
            // ThrowsAny accepts any exception type.
            doc = Comum.Xml(Lote.Replace(" Id=\"rps2\"", ""));
            Assert.ThrowsAny<Exception>(() => AssinadorXml.AssinaXML(Certificado(), "InfDeclaracaoPrestacaoServico", "Id", null, ref doc));
        }
    }

    public class CriptografiaTests
    {
        [Theory]
        [InlineData(CryptProvider.Rijndael)]
        [InlineData(CryptProvider.RC2)]
        [InlineData(CryptProvider.DES)]
        [InlineData(CryptProvider.TripleDES)]
        public void CifraEDecifraComCadaAlgoritmo(CryptProvider algoritmo)
        {
            Criptografia cifra = new Criptografia(algoritmo);
            // The encryptor and the decryptor are separate objects that share only the key text,
            // so the round trip depends on nothing else.
            cifra.Key = "chave";
            string cifrado = cifra.Encrypt("senha do certificado");
            Assert.NotEqual("senha do certificado", cifrado);

            Criptografia decifra = new Criptografia(algoritmo);
            decifra.Key = "chave";
            Assert.Equal("senha do certificado", decifra.Decrypt(cifrado));
        }

        [Fact]
        public void SenhaDaConfiguracaoDecifraSemChave()
        {
            // Without a key, both objects use the same default, so the round trip still works; an
            // empty input stays empty instead of becoming ciphertext.
            Assert.Equal("1234", new Criptografia().Decrypt(new Criptografia().Encrypt("1234")));
            Assert.Equal("", new Criptografia().Encrypt(""));
        }
    }

    public class RotinasTests
    {
        [Fact]
        public void RespostasPadraoSaoXmlComSeusCodigos()
        {
            // The message holds < and &, and reading it back unchanged through InnerText shows
            // that RetornaExcecao escapes it into valid XML.
            XmlDocument excecao = Comum.Xml(Rotinas.RetornaExcecao("CancelarNfse", "falha <x> & y"));
            Assert.Equal("CancelarNfseResposta", excecao.DocumentElement.LocalName);
            Assert.Equal("E98", excecao.GetElementsByTagName("Codigo", "*")[0].InnerText);
            Assert.Equal("falha <x> & y", excecao.GetElementsByTagName("Mensagem", "*")[0].InnerText);

            // For ConsultarLoteRps the not-implemented reply carries Situacao 2; the CancelarNfse
            // reply has none, so Comum.Texto gives null there and the reply carries Codigo E97
            // instead.
            Assert.Equal("2", Comum.Texto(Rotinas.OperacaoNaoImplementada("ConsultarLoteRps"), "Situacao"));
            Assert.Null(Comum.Texto(Rotinas.OperacaoNaoImplementada("CancelarNfse"), "Situacao"));
            Assert.Equal("E97", Comum.Texto(Rotinas.OperacaoNaoImplementada("CancelarNfse"), "Codigo"));

            // This is the reply plugin_simulador gives when its polling runs out of tries.
            Assert.Equal("E99", Comum.Texto(Rotinas.LoteNaoProcessado(), "Codigo"));
        }
    }
}
