/*
 * Keeps one shared, static log writer that appends timestamped lines to a daily file, either in
 * the working folder or in a per-CNPJ "log_" folder. Open must be called before WriteLine, which
 * silently does nothing while no writer is open; Close releases it and resets the field. Both Open
 * overloads also rewrite the date inside the System.Net trace file name in the parent folder's
 * Web.config, so network tracing moves to a file for the current day.
 */
using System;
using System.Text.RegularExpressions;
using System.IO;

namespace nfsecomum
{
	public class Log
	{
		static StreamWriter log = null;

		public static void Open()
		{
			// The date in the name starts a new file each day; Append mode keeps earlier runs of
			// the same day.
			log = new StreamWriter( new FileStream( "integrador_nfse_" + DateTime.Now.ToString("yyyyMMdd") + ".log", FileMode.Append, FileAccess.Write, FileShare.Write ) );
			if( log != null )
				log.AutoFlush = true;

            //Muda o nome do arquivo log_trace (NECESSARIO PARA TRAZER TODAS AS REQUISICOES)
            String sArqTrace = @"..\System.Net.trace." + DateTime.Now.ToString("yyyyMMdd") + ".log";

            // Web.config is rewritten only when today's trace file does not exist yet, so the edit
            // happens once a day.
            if (!File.Exists(sArqTrace))
            {
                try
                {
                    StreamReader sr;
                    String webconfig;
                    sr = new StreamReader(@"..\Web.config");
                    webconfig = sr.ReadToEnd();

                    // The pattern takes "System.Net.trace." plus any eight characters plus ".log",
                    // the length of a yyyyMMdd date, and puts in today's date.
                    webconfig = Regex.Replace(webconfig, "System.Net.trace\\.........\\.log", "System.Net.trace." + DateTime.Now.ToString("yyyyMMdd") + ".log");

                    sr.Close();

                    StreamWriter sw;
                    sw = new StreamWriter(@"..\Web.config");
                    sw.Write(webconfig);
                    sw.Close();
                }
                catch (Exception ex)
                {
                    // A failure to edit Web.config is only printed to the console; the log stays
                    // open.
                    System.Console.WriteLine(ex.Message);
                }
            }
		}

        public static void Open(String cnpj)
        {
            String sDir;

            // The folder is relative to the working directory, e.g. CNPJ "123" logs to
            // "log_123\integrador_nfse_123_<date>.log".
            sDir = "log_" + cnpj;
            if( !Directory.Exists( sDir ))
            {
                Directory.CreateDirectory( sDir );
            }
            log = new StreamWriter( new FileStream( sDir + @"\integrador_nfse_" + cnpj + "_" + DateTime.Now.ToString("yyyyMMdd") + ".log", FileMode.Append, FileAccess.Write, FileShare.Write ) );
            if( log != null )
                log.AutoFlush = true;

            //Muda o nome do arquivo log_trace (NECESSARIO PARA TRAZER TODAS AS REQUISICOES)
            String sArqTrace = @"..\System.Net.trace." + DateTime.Now.ToString("yyyyMMdd") + ".log";

            if (!File.Exists(sArqTrace))
            {
                try
                {
                    StreamReader sr;
                    String webconfig;
                    sr = new StreamReader(@"..\Web.config");
                    webconfig = sr.ReadToEnd();

                    webconfig = Regex.Replace(webconfig, "System.Net.trace\\.........\\.log", "System.Net.trace." + DateTime.Now.ToString("yyyyMMdd") + ".log");

                    sr.Close();

                    StreamWriter sw;
                    sw = new StreamWriter(@"..\Web.config");
                    sw.Write(webconfig);
                    sw.Close();
                }
                catch (Exception ex)
                {
                    System.Console.WriteLine(ex.Message);
                }
            }
        }
		
		public static void WriteLine( string msg )
		{
			if( log == null )
				return;

			// A blank message writes an empty line as a separator; a null message throws on Trim.
			if( msg.Trim() == "" ) {
				log.WriteLine( "" );
			} else {
				log.WriteLine( "=========="+DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss")+" "+msg );
			}
		}

		public static void Close()
		{
			if( log == null )
				return;

			log.Close();
			log = null;
		}
	}
}
