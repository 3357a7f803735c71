/*
 * Saves the XML returned by the city hall to disk after a query or a cancellation, but only when
 * the configurator holds a directory for that CNPJ under the matching tag. Both public methods
 * delegate to one private routine that checks its inputs, reads the directory setting, creates the
 * folder if needed and writes the file, logging each step. Every failure is logged and reported as
 * false, never thrown.
 */
using System;
using System.IO;
using Funcoes;

namespace nfsecomum
{
    public static class GravaXmlPrefeitura
    {
        public static Boolean GravaXmlPrefeituraConsulta(String psCnpj, String psNumeroNota, String psXml)
        {
            //Verifica se salva o XML da Prefeitura na consulta da NF-e
            return GravaXmlPrefeituraDir(psCnpj, psNumeroNota, psXml, "DirXmlPrefeituraConsulta");
        }

        /// <summary>
        /// The "_canc" suffix keeps the cancellation file apart from the query file of the same
        /// note, e.g. CNPJ "123" and note "45" become "123_45_canc.xml".
        /// </summary>
        public static Boolean GravaXmlPrefeituraCancelamento(String psCnpj, String psNumeroNota, String psXml)
        {
            //Verifica se salva o XML da Prefeitura no cancelamento da NF-e
            return GravaXmlPrefeituraDir(psCnpj, psNumeroNota + "_canc", psXml, "DirXmlPrefeituraCancelamento");
        }

        private static Boolean GravaXmlPrefeituraDir(String psCnpj, String psNumeroNota, String psXml, String psTag)
        {
            String sDirBase;

            Log.WriteLine("Verificando gravacao XML da prefeitura...");
            // A null argument throws here instead of returning false, since Trim is called on it.
            if (psCnpj.Trim() == "" || psNumeroNota.Trim() == "" || psXml.Trim() == "")
            {
                Log.WriteLine("Erro na gravacao do XML da Prefeitura: parametro de entrada invalido.");
                return false;
            }

            //Verifica se salva o XML da Prefeitura na consulta da NF-e
            sDirBase = "";
            try
            {
                // The setting is read per CNPJ, so each issuer can have its own directory or none.
                sDirBase = FunGenericas.CarregaTagIntegrador_nfse(psCnpj, psTag).Trim();
            }
            catch (Exception ex)
            {
                Log.WriteLine("Erro na gravacao do XML da Prefeitura: erro na selecao do parametro do xml do Configurador: " + psTag + " - " + ex.Message);
                return false;
            }
            // An empty setting means saving is off for this tag, so it returns false without
            // logging an error.
            if (sDirBase == "")
                return false;

            //Salva o XML da prefeitura com a nota fiscal
            Log.WriteLine("Gravando XML da prefeitura...");
            if (!Directory.Exists(sDirBase))
            {
                try
                {
                    Directory.CreateDirectory(sDirBase);
                }
                catch (Exception ex)
                {
                    Log.WriteLine("Erro na gravacao do XML da Prefeitura: Erro na criacao do diretorio \"" + sDirBase + "\": " + ex.Message);
                    return false;
                }
            }

            String sArqXmlNfse;
            StreamWriter arqXml;

            // The backslash separator is fixed, e.g. base "C:\xml", CNPJ "123", note "45" gives
            // "C:\xml\123_45.xml"; an existing file of that name is overwritten.
            sArqXmlNfse = sDirBase + @"\" + psCnpj + "_" + psNumeroNota + ".xml";
            try
            {
                using (arqXml = new StreamWriter(sArqXmlNfse))
                {
                    arqXml.Write(psXml);
                    arqXml.Close();
                }
            }
            catch (Exception ex)
            {
                Log.WriteLine("Erro na gravacao do XML da Prefeitura! Arquivo: \"" + sArqXmlNfse + "\"  -  " + ex.Message);
                return false;
            }
            Log.WriteLine("XML da prefeitura salvo com sucesso: " + sArqXmlNfse);

            return true;
        }
    }
}
