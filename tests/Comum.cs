using System;
using System.IO;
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
