/*
 * Exposes eight SOAP operations. Each takes an XML request string, passes it unchanged to a
 * matching Beltaro…Impl class, and returns that class's reply string. Every operation runs the
 * same sequence under one static lock. It points the process's current directory at the assembly's
 * folder and opens a log named after the first Cnpj element's text, or a default log when that
 * fails. It then logs the request, calls executa, turns any exception into a reply through
 * Rotinas.RetornaExcecao, logs the reply and closes the log. The current directory is process-wide
 * and Log is used only through static calls, so the lock keeps one call's open-write-close
 * sequence from interleaving with another's.
 */
using System;
using System.Xml;
using System.IO;
using System.Reflection;
using System.Web.Services;
using nfsecomum;
using nfsetipos;

namespace nfsews
{
    /// <summary>
    /// Each public method marked WebMethod becomes a SOAP operation that takes and returns XML as
    /// plain text. The class keeps no instance fields, so everything shared between requests lives
    /// in the static members below.
    /// </summary>
    [WebService]
    public class IntegradorNFSe : System.Web.Services.WebService
    {

        /// <summary>
        /// The web service framework creates the class through this parameterless constructor.
        /// There is nothing to set up because all state is static.
        /// </summary>
        public IntegradorNFSe()
        {
        }

        /// <summary>
        /// Static, so the single lock is shared by every instance the framework creates. At most
        /// one operation of this class runs its body at a time, across all concurrent requests.
        /// </summary>
        private static readonly object objLock = new object();

        /// <summary>
        /// Appended only to the first log line of each call, so every logged request records which
        /// build handled it.
        /// </summary>
        private const string VERSAO = " v1.19  21/05/2025";

        /// <summary>
        /// Decides whether the Cnpj text may be used as a log file name. It must be non-null,
        /// contain no character the platform forbids in file names (path separators included), and
        /// not be "." or "..". For example, 12345678000195 is accepted, while a/b fails on the
        /// slash and falls back to the default log.
        /// </summary>
        private static bool NomeArquivoValido(string nome)
        {
            return nome != null
                && nome.IndexOfAny(Path.GetInvalidFileNameChars()) < 0
                && nome != "." && nome != "..";
        }

        [WebMethod]
        public string BeltaroEnviarLoteRps(string envio)
        {
            string resp = "Metodo nao implementado";
            lock (objLock)
            {
                // CodeBase is a file URI, not a plain path. Reading the Uri's LocalPath turns it
                // into a filesystem path before its directory is taken, so SetCurrentDirectory
                // accepts it on any platform.
                string path = Path.GetDirectoryName(new Uri(Assembly.GetExecutingAssembly().GetName().CodeBase).LocalPath);
                // Holds the Cnpj text only long enough to choose the log name. Nothing else in the
                // method reads it.
                string cnpjEmpresa = "";

                // Runs before any log is open and outside the try blocks. If it throws, the
                // exception leaves the method as a SOAP fault, and the lock statement still
                // releases the lock. Any relative path opened later in this call resolves against
                // the assembly's folder.
                System.IO.Directory.SetCurrentDirectory(path);
                try
                {
                    XmlDocument doc = new XmlDocument();
                    // Clearing the resolver stops the parser from fetching DTDs or external
                    // entities that the incoming XML may reference.
                    doc.XmlResolver = null;
                    // This parse exists only to find the log name. The Impl class below receives
                    // the original string, not this document.
                    doc.LoadXml(envio);
                    // Matches elements by qualified name anywhere in the document, in document
                    // order. An element written with a namespace prefix, such as ns:Cnpj, is
                    // therefore not found.
                    XmlNodeList lista = doc.GetElementsByTagName("Cnpj");
                    // With no Cnpj element, the indexer returns null and InnerText throws.
                    // Malformed XML has already thrown in LoadXml. Either way control reaches the
                    // catch below.
                    cnpjEmpresa = lista[0].InnerText;
                    if (NomeArquivoValido(cnpjEmpresa))
                        nfsecomum.Log.Open(cnpjEmpresa);
                    else
                        nfsecomum.Log.Open();
                }
                catch
                {
                    // The bare catch ensures a log is always open before the WriteLine calls that
                    // follow, whatever went wrong while reading the request.
                    nfsecomum.Log.Open();
                }
                // The request is written before processing, so it is on record even if executa
                // throws or never returns.
                Log.WriteLine("INTEGRADOR_NFSE" + VERSAO + " BeltaroEnviarLoteRps ENVIO\r\n" + envio);

                try
                {
                    // A fresh Impl object is created per call, and its executa result becomes the
                    // reply as is.
                    BeltaroEnviarLoteRpsImpl interop = new BeltaroEnviarLoteRpsImpl();
                    resp = interop.executa(envio);
                }
                catch (Exception ex)
                {
                    // The exception becomes an ordinary reply string built from the operation
                    // label and the full ex.ToString() text, stack trace included. The caller gets
                    // a normal response instead of a SOAP fault. The same text is also logged.
                    resp = Rotinas.RetornaExcecao("EnviarLoteRps", ex.ToString());
                    Log.WriteLine(ex.ToString());
                }
                Log.WriteLine("INTEGRADOR_NFSE BeltaroEnviarLoteRps RESPOSTA\r\n" + resp);
                // The empty line separates this call's entries from the next call's in the log.
                Log.WriteLine("");
                // Closing inside the lock means the next call's Open always starts from a closed
                // log.
                Log.Close();
            }
            // Returned after the lock is released. It holds either the Impl's reply or the
            // formatted exception text.
            return resp;
        }

        /// <summary>
        /// Follows the same sequence as BeltaroEnviarLoteRps. It queries a previously sent batch.
        /// </summary>
        [WebMethod]
        public string BeltaroConsultarLoteRps(string envio)
        {
            string resp = "Metodo nao implementado";
            lock (objLock)
            {
                string path = Path.GetDirectoryName(new Uri(Assembly.GetExecutingAssembly().GetName().CodeBase).LocalPath);
                string cnpjEmpresa = "";

                System.IO.Directory.SetCurrentDirectory(path);
                try
                {
                    XmlDocument doc = new XmlDocument();
                    doc.XmlResolver = null;
                    doc.LoadXml(envio);
                    XmlNodeList lista = doc.GetElementsByTagName("Cnpj");
                    // Same lookup as in BeltaroEnviarLoteRps: only the first Cnpj element decides
                    // which log this query is written to.
                    cnpjEmpresa = lista[0].InnerText;
                    if (NomeArquivoValido(cnpjEmpresa))
                        nfsecomum.Log.Open(cnpjEmpresa);
                    else
                        nfsecomum.Log.Open();
                }
                catch
                {
                    nfsecomum.Log.Open();
                }
                Log.WriteLine("INTEGRADOR_NFSE" + VERSAO + " BeltaroConsultarLoteRps ENVIO\r\n" + envio);

                try
                {
                    // The query XML goes to BeltaroConsultarLoteRpsImpl unchanged, and its reply
                    // string is returned without further processing.
                    BeltaroConsultarLoteRpsImpl interop = new BeltaroConsultarLoteRpsImpl();
                    resp = interop.executa(envio);
                }
                catch (Exception ex)
                {
                    // ConsultarLoteRps is the label placed in the error reply built from the
                    // exception text.
                    resp = Rotinas.RetornaExcecao("ConsultarLoteRps", ex.ToString());
                    Log.WriteLine(ex.ToString());
                }
                Log.WriteLine("INTEGRADOR_NFSE BeltaroConsultarLoteRps RESPOSTA\r\n" + resp);
                Log.WriteLine("");
                Log.Close();
            }
            return resp;
        }

        /// <summary>
        /// Follows the same sequence as BeltaroEnviarLoteRps, but sends the batch for immediate
        /// processing.
        /// </summary>
        [WebMethod]
        public string BeltaroEnviarLoteRpsSincrono(string envio)
        {
            string resp = "Metodo nao implementado";
            lock (objLock)
            {
                string path = Path.GetDirectoryName(new Uri(Assembly.GetExecutingAssembly().GetName().CodeBase).LocalPath);
                string cnpjEmpresa = "";

                System.IO.Directory.SetCurrentDirectory(path);
                try
                {
                    XmlDocument doc = new XmlDocument();
                    doc.XmlResolver = null;
                    doc.LoadXml(envio);
                    XmlNodeList lista = doc.GetElementsByTagName("Cnpj");
                    cnpjEmpresa = lista[0].InnerText;
                    if (NomeArquivoValido(cnpjEmpresa))
                        nfsecomum.Log.Open(cnpjEmpresa);
                    else
                        nfsecomum.Log.Open();
                }
                catch
                {
                    nfsecomum.Log.Open();
                }
                Log.WriteLine("INTEGRADOR_NFSE" + VERSAO + " BeltaroEnviarLoteRpsSincrono ENVIO\r\n" + envio);

                try
                {
                    // The batch XML goes to BeltaroEnviarLoteRpsSincronoImpl unchanged, and its
                    // reply string is returned as is.
                    BeltaroEnviarLoteRpsSincronoImpl interop = new BeltaroEnviarLoteRpsSincronoImpl();
                    resp = interop.executa(envio);
                }
                catch (Exception ex)
                {
                    resp = Rotinas.RetornaExcecao("ConsultarLoteRps", ex.ToString());
                    Log.WriteLine(ex.ToString());
                }
                Log.WriteLine("INTEGRADOR_NFSE BeltaroEnviarLoteRpsSincrono RESPOSTA\r\n" + resp);
                Log.WriteLine("");
                // As in the other operations, the log closes before the lock is released.
                Log.Close();
            }
            return resp;
        }

        /// <summary>
        /// Follows the same sequence as BeltaroEnviarLoteRps. It cancels an issued invoice.
        /// </summary>
        [WebMethod]
        public string BeltaroCancelarNfse(string envio)
        {
            string resp = "Metodo nao implementado";
            lock (objLock)
            {
                string path = Path.GetDirectoryName(new Uri(Assembly.GetExecutingAssembly().GetName().CodeBase).LocalPath);
                string cnpjEmpresa = "";

                System.IO.Directory.SetCurrentDirectory(path);
                try
                {
                    XmlDocument doc = new XmlDocument();
                    doc.XmlResolver = null;
                    doc.LoadXml(envio);
                    XmlNodeList lista = doc.GetElementsByTagName("Cnpj");
                    cnpjEmpresa = lista[0].InnerText;
                    if (NomeArquivoValido(cnpjEmpresa))
                        nfsecomum.Log.Open(cnpjEmpresa);
                    else
                        nfsecomum.Log.Open();
                }
                catch
                {
                    nfsecomum.Log.Open();
                }
                Log.WriteLine("INTEGRADOR_NFSE" + VERSAO + " BeltaroCancelarNfse ENVIO\r\n" + envio);

                try
                {
                    // The cancellation request goes to BeltaroCancelarNfseImpl unchanged, and its
                    // reply becomes the response.
                    BeltaroCancelarNfseImpl interop = new BeltaroCancelarNfseImpl();
                    resp = interop.executa(envio);
                }
                catch (Exception ex)
                {
                    // CancelarNfse is the label placed in the error reply when the cancellation
                    // throws.
                    resp = Rotinas.RetornaExcecao("CancelarNfse", ex.ToString());
                    Log.WriteLine(ex.ToString());
                }
                Log.WriteLine("INTEGRADOR_NFSE BeltaroCancelarNfse RESPOSTA\r\n" + resp);
                Log.WriteLine("");
                Log.Close();
            }
            return resp;
        }

        /// <summary>
        /// Follows the same sequence as BeltaroEnviarLoteRps. It queries an invoice by its receipt.
        /// </summary>
        [WebMethod]
        public string BeltaroConsultarNfseRps(string envio)
        {
            string resp = "Metodo nao implementado";
            lock (objLock)
            {
                string path = Path.GetDirectoryName(new Uri(Assembly.GetExecutingAssembly().GetName().CodeBase).LocalPath);
                string cnpjEmpresa = "";

                System.IO.Directory.SetCurrentDirectory(path);
                try
                {
                    XmlDocument doc = new XmlDocument();
                    doc.XmlResolver = null;
                    doc.LoadXml(envio);
                    XmlNodeList lista = doc.GetElementsByTagName("Cnpj");
                    cnpjEmpresa = lista[0].InnerText;
                    if (NomeArquivoValido(cnpjEmpresa))
                        nfsecomum.Log.Open(cnpjEmpresa);
                    else
                        nfsecomum.Log.Open();
                }
                catch
                {
                    nfsecomum.Log.Open();
                }
                Log.WriteLine("INTEGRADOR_NFSE" + VERSAO + " BeltaroConsultarNfseRps ENVIO\r\n" + envio);

                try
                {
                    // The receipt-based query goes to BeltaroConsultarNfseRpsImpl unchanged, and
                    // its reply becomes the response.
                    BeltaroConsultarNfseRpsImpl interop = new BeltaroConsultarNfseRpsImpl();
                    resp = interop.executa(envio);
                }
                catch (Exception ex)
                {
                    // ConsultarNfseRps is the label placed in the error reply when this query
                    // throws.
                    resp = Rotinas.RetornaExcecao("ConsultarNfseRps", ex.ToString());
                    Log.WriteLine(ex.ToString());
                }
                Log.WriteLine("INTEGRADOR_NFSE BeltaroConsultarNfseRps RESPOSTA\r\n" + resp);
                Log.WriteLine("");
                Log.Close();
            }
            return resp;
        }

        /// <summary>
        /// Follows the same sequence as BeltaroEnviarLoteRps. It queries invoices.
        /// </summary>
        [WebMethod]
        public string BeltaroConsultarNfse(string envio)
        {
            string resp = "Metodo nao implementado";
            lock (objLock)
            {
                string path = Path.GetDirectoryName(new Uri(Assembly.GetExecutingAssembly().GetName().CodeBase).LocalPath);
                string cnpjEmpresa = "";

                System.IO.Directory.SetCurrentDirectory(path);
                try
                {
                    XmlDocument doc = new XmlDocument();
                    doc.XmlResolver = null;
                    doc.LoadXml(envio);
                    XmlNodeList lista = doc.GetElementsByTagName("Cnpj");
                    cnpjEmpresa = lista[0].InnerText;
                    if (NomeArquivoValido(cnpjEmpresa))
                        nfsecomum.Log.Open(cnpjEmpresa);
                    else
                        nfsecomum.Log.Open();
                }
                catch
                {
                    nfsecomum.Log.Open();
                }
                Log.WriteLine("INTEGRADOR_NFSE" + VERSAO + " BeltaroConsultarNfse ENVIO\r\n" + envio);

                try
                {
                    // The invoice query goes to BeltaroConsultarNfseImpl unchanged, and its reply
                    // becomes the response.
                    BeltaroConsultarNfseImpl interop = new BeltaroConsultarNfseImpl();
                    resp = interop.executa(envio);
                }
                catch (Exception ex)
                {
                    resp = Rotinas.RetornaExcecao("ConsultarNfseFaixa", ex.ToString());
                    Log.WriteLine(ex.ToString());
                }
                Log.WriteLine("INTEGRADOR_NFSE BeltaroConsultarNfse RESPOSTA\r\n" + resp);
                Log.WriteLine("");
                Log.Close();
            }
            return resp;
        }

        /// <summary>
        /// Follows the same sequence as BeltaroEnviarLoteRps. It produces the printout of a
        /// receipt.
        /// </summary>
        [WebMethod]
        public string BeltaroImprimeRps(string envio)
        {
            string resp = "Metodo nao implementado";
            lock (objLock)
            {
                string path = Path.GetDirectoryName(new Uri(Assembly.GetExecutingAssembly().GetName().CodeBase).LocalPath);
                string cnpjEmpresa = "";

                System.IO.Directory.SetCurrentDirectory(path);
                try
                {
                    XmlDocument doc = new XmlDocument();
                    doc.XmlResolver = null;
                    doc.LoadXml(envio);
                    XmlNodeList lista = doc.GetElementsByTagName("Cnpj");
                    cnpjEmpresa = lista[0].InnerText;
                    if (NomeArquivoValido(cnpjEmpresa))
                        nfsecomum.Log.Open(cnpjEmpresa);
                    else
                        nfsecomum.Log.Open();
                }
                catch
                {
                    nfsecomum.Log.Open();
                }
                Log.WriteLine("INTEGRADOR_NFSE" + VERSAO + " BeltaroImprimeRps ENVIO\r\n" + envio);

                try
                {
                    // The receipt XML goes to BeltaroImprimeRpsImpl unchanged, and whatever
                    // printout text it returns is passed back as the response.
                    BeltaroImprimeRpsImpl interop = new BeltaroImprimeRpsImpl();
                    resp = interop.executa(envio);
                }
                catch (Exception ex)
                {
                    // ImprimeRps is the label placed in the error reply when producing the
                    // printout throws.
                    resp = Rotinas.RetornaExcecao("ImprimeRps", ex.ToString());
                    Log.WriteLine(ex.ToString());
                }
                Log.WriteLine("INTEGRADOR_NFSE BeltaroImprimeRps RESPOSTA\r\n" + resp);
                Log.WriteLine("");
                Log.Close();
            }
            return resp;
        }

        /// <summary>
        /// Follows the same sequence as BeltaroEnviarLoteRps. It produces the printout of an
        /// invoice.
        /// </summary>
        [WebMethod]
        public string BeltaroImprimeNfse(string envio)
        {
            string resp = "Metodo nao implementado";
            lock (objLock)
            {
                string path = Path.GetDirectoryName(new Uri(Assembly.GetExecutingAssembly().GetName().CodeBase).LocalPath);
                string cnpjEmpresa = "";

                System.IO.Directory.SetCurrentDirectory(path);
                try
                {
                    XmlDocument doc = new XmlDocument();
                    doc.XmlResolver = null;
                    doc.LoadXml(envio);
                    XmlNodeList lista = doc.GetElementsByTagName("Cnpj");
                    cnpjEmpresa = lista[0].InnerText;
                    if (NomeArquivoValido(cnpjEmpresa))
                        nfsecomum.Log.Open(cnpjEmpresa);
                    else
                        nfsecomum.Log.Open();
                }
                catch
                {
                    nfsecomum.Log.Open();
                }
                Log.WriteLine("INTEGRADOR_NFSE" + VERSAO + " BeltaroImprimeNfse ENVIO\r\n" + envio);

                try
                {
                    // The invoice XML goes to BeltaroImprimeNfseImpl unchanged, and its printout
                    // text is returned as the response.
                    BeltaroImprimeNfseImpl interop = new BeltaroImprimeNfseImpl();
                    resp = interop.executa(envio);
                }
                catch (Exception ex)
                {
                    // ImprimeNfse is the label placed in the error reply when producing the
                    // printout throws.
                    resp = Rotinas.RetornaExcecao("ImprimeNfse", ex.ToString());
                    Log.WriteLine(ex.ToString());
                }
                Log.WriteLine("INTEGRADOR_NFSE BeltaroImprimeNfse RESPOSTA\r\n" + resp);
                Log.WriteLine("");
                // Closing here, still inside the lock, leaves the log closed for whichever
                // operation runs next.
                Log.Close();
            }
            return resp;
        }
    }
}
