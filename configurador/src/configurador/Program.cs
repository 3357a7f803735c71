using System;
using System.Windows.Forms;

namespace configurador
{
	/// <summary>
	/// Start of the configurador: configurador.exe &lt;arquivo rps&gt; &lt;arquivo nfse&gt; opens the
	/// variables dialog with the tags of both files.
	/// </summary>
	public static class Program
	{
		[STAThread]
		static void Main( string[] args )
		{
			Application.Run( AbreVariaveis( args[0], args[1] ) ) ;
		}

		public static fVariaveis AbreVariaveis( string ArqRps, string ArqNfse )
		{
			VariaveisFormatacao variaveis = new VariaveisFormatacao() ;
			variaveis.Carrega( ArqRps, ArqNfse ) ;

			fVariaveis form = new fVariaveis() ;
			form.cbRPS.Items.AddRange( variaveis.VariaveisRps.ToArray() ) ;
			form.cbNFSe.Items.AddRange( variaveis.VariaveisNfse.ToArray() ) ;
			return form ;
		}
	}
}
