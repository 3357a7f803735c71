/*
 * Removes leftover files from the current directory: the zip of the given plugin, all *.tmp files
 * and all *.PendingOverwrite files. Each pattern is deleted in turn, and the first group that
 * fails stops the rest and makes the result false, with the error logged.
 */
using System;
using System.IO;
using System.Xml.Schema;
using System.Security.Cryptography.X509Certificates;
using System.Web.Services ;
using System.Xml.Serialization;
using System.Web.Services.Protocols;
using System.Net.Security;
using nfsecomum;
using Funcoes ;

namespace nfsews
{
	public class ComunicacaoBeltaro 
	{
		/// <summary>
		/// Groups are processed in order: zip, tmp, then PendingOverwrite. Files removed before a
		/// failure stay removed.
		/// </summary>
		static bool ExcluiArquivos( string plugin )
		{
			string diretorioNfse = System.Environment.CurrentDirectory ;

			try
			{
				if ( ! ExcluiArquivo ( System.IO.Directory.GetFiles(diretorioNfse, "plugin_"+plugin+".zip") ) )
					return false ;

				if ( ! ExcluiArquivo ( System.IO.Directory.GetFiles(diretorioNfse, "*.tmp") ) )
					return false ;

				if ( ! ExcluiArquivo ( System.IO.Directory.GetFiles(diretorioNfse, "*.PendingOverwrite") ) )
					return false ;

				return true ;
			}
			catch ( Exception e )
			{
				// A failure listing the directory lands here and is logged as false.
				Log.WriteLine("ERRO exclusão arquivo ExcluiArquivos(): "+e.ToString() ) ;

				return false ;
			}
		}

		/// <summary>
		/// Deletes the given paths one by one. On the first exception it logs the failing path and
		/// returns false, leaving later paths untouched. An empty array returns true.
		/// </summary>
		static bool ExcluiArquivo (string[] arqList )
		{
			string arq = "" ;
			try
			{
				foreach ( string x in arqList )
				{
					// arq is kept outside the loop so the catch can report which file failed.
					arq = x ;
					File.Delete( arq ) ;
				}

				return true ;
			}
			catch ( Exception e )
			{
				Log.WriteLine("ERRO exclusão arquivo ExcluiArquivo(): "+arq+"\n" + e.ToString() ) ;
				return false ;
			}		
		}
	}
}
