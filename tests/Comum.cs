using System;
using System.IO;
using System.Xml;
using Xunit;

// The code under test changes the process's working folder and shares one static log.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace nfse.Tests
{
    static class Comum
    {
        public const string Cnpj = "11222333000181";

        /// <summary>The test output folder, where the build lays nfsews.dll and its files.</summary>
        public static string Pasta
        {
            get { return AppDomain.CurrentDomain.BaseDirectory; }
        }

        static prefeitura.Servidor prefeitura;

        /// <summary>
        /// IntegradorNFSe as the host creates it, with the city stand-in started once for the run
        /// on the port of the sample configuration.
        /// </summary>
        public static nfsews.IntegradorNFSe Servico()
        {
            if (prefeitura == null)
                prefeitura = new prefeitura.Servidor(8095);
            return new nfsews.IntegradorNFSe();
        }

        public static XmlDocument Xml(string xml)
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(xml);
            return doc;
        }

        /// <summary>The text of the first element of that name, or null.</summary>
        public static string Texto(string xml, string nome)
        {
            XmlNodeList lista = Xml(xml).GetElementsByTagName(nome, "*");
            return lista.Count == 0 ? null : lista[0].InnerText;
        }

        public static string Exemplo(string nome)
        {
            return File.ReadAllText(Path.Combine(Pasta, "exemplos", nome));
        }

        /// <summary>A new empty folder, made the working folder.</summary>
        public static string PastaTemporaria()
        {
            string pasta = Path.Combine(Path.GetTempPath(), "nfse_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(pasta);
            Directory.SetCurrentDirectory(pasta);
            return pasta;
        }
    }
}
