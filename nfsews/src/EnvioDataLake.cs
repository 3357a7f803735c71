/*
 * Decides whether the data lake is enabled for a CpfCnpj and runs operations in datalake_json.dll.
 * Enablement is just the presence of a metadata file. For example, "123" is enabled when <current
 * dir>\DataLake\DataLake_123\DataLake_123.json exists. Operations are invoked by name on a new
 * DataLakeJson instance created for each call.
 */
using System;
using System.Reflection;
using System.IO;
using Funcoes;

namespace nfsews
{
	public static class EnvioDataLake
	{
		public static string NomePastaCnpj(string psCnpj)
		{
			// The folder is built from the current directory, so the result depends on the
			// directory at call time.
			return Directory.GetCurrentDirectory() + @"\DataLake\DataLake_" + psCnpj;
		}

		public static string ArquivoMetadados(string psCnpj)
		{
			return "DataLake_" + psCnpj + ".json";
		}

		public static Boolean EnvioDataLakeAutorizado(string psCnpj)
		{
			string lsPastaCnpj = NomePastaCnpj(psCnpj);
			string lsArquivoMetaDados = ArquivoMetadados(psCnpj);
			string lsCaminhoArquivoMetaDados = lsPastaCnpj + @"\" + lsArquivoMetaDados;

			// Only existence is checked, and the file's contents are not read here.
			return File.Exists(lsCaminhoArquivoMetaDados);
		}
		
		public static void ExecutaDatalake_jsonDll(string psOperacao, object[] plstParam)
		{
			// The relative path is resolved against the current directory.
			string lstCaminhoDll = @".\datalake_json.dll";
			Assembly oAssembly = Assembly.LoadFrom( lstCaminhoDll );

			foreach (Type type in oAssembly.GetTypes())
			{
				// If the DLL has no datalake_json.DataLakeJson type, the call does nothing.
				if ("datalake_json.DataLakeJson".Equals(type.FullName))
				{
					object o = oAssembly.CreateInstance(type.FullName);
					// psOperacao must name a method of DataLakeJson whose parameters match
					// plstParam. Exceptions from it propagate to the caller.
					type.InvokeMember(psOperacao, BindingFlags.InvokeMethod, null, o, plstParam);
					break;
				}
			}
		}
	}
}
