/*
 * Looks up one issuer's settings in integrador_nfse.xml in the working directory and keeps them in
 * public fields for the caller. carrega must run before the fields are read. It fills them by
 * walking the matching entry's child elements strictly by position, decrypts the password when the
 * entry says so, and returns the environment that decided which URL was taken.
 */
using System;
using System.Xml;
using System.Xml.Serialization;
using System.Security.Cryptography.X509Certificates;
using System.Web.Security;
using System.Xml.Xsl;
using nfsetipos;
using nfsecomum;

namespace nfsews
{
    public class Parametros
    {

        public string plugin;
        public string url;
        public string serial;
        public string senha;
        public int tentativas;
        public int intervalo;
        public string chave;
        public string urlBeltaro;
        public Boolean criptografia;

        public string carrega(string cnpj, string AmbienteExecucao)
        {
            string ambiente = AmbienteExecucao;

            XmlDocument plg = new XmlDocument();
            plg.Load("integrador_nfse.xml");
            // The second top-level node holds the entries, and each entry's first child is
            // compared with cnpj. The rest are read in a fixed order: plugin; then either
            // ambiente, production URL and homologation URL, or a single URL; then serial, senha,
            // tentativas and intervalo. Optionally chave, one element that is not read, urlBeltaro
            // and the encryption flag follow.
            XmlNode nodes = plg.FirstChild.NextSibling;

            // The "?" markers let the check after the loop detect that no entry matched; the loop
            // stops at the first match.
            this.plugin = "?";
            this.url = "?";
            this.serial = "?";
            this.chave = "?";
            foreach (XmlNode node in nodes)
            {
                XmlNode child = node.FirstChild;
                if (child.InnerText.Equals(cnpj))
                {
                    child = child.NextSibling;
                    this.plugin = child.InnerText;
                    Log.WriteLine("Carrega:" + this.plugin);
                    Log.WriteLine("Ambiente Execucao:" + AmbienteExecucao);

                    child = child.NextSibling;
                    if (child.LocalName.Equals("ambiente"))
                    {
                        ambiente = child.InnerText;
                        Log.WriteLine("Ambiente Configuracao:" + ambiente);

                        child = child.NextSibling;
                        string url_PROD = child.InnerText;
                        child = child.NextSibling;
                        string url_HOMOLOG = child.InnerText;
                        // A non-null caller value overrides the configured environment. Only "h",
                        // after trimming, picks the homologation URL; any other value picks
                        // production.
                        if (AmbienteExecucao != null) ambiente = AmbienteExecucao;

                        Log.WriteLine("Ambiente Final:" + ambiente);
                        if (ambiente.Trim().Equals("h"))
                            this.url = url_HOMOLOG;
                        else
                            this.url = url_PROD;

                        Log.WriteLine("url Final:" + this.url);
                    }
                    else
                    {
                        this.url = child.InnerText;
                    }
                    child = child.NextSibling;
                    this.serial = child.InnerText;
                    child = child.NextSibling;
                    this.senha = child.InnerText;
                    child = child.NextSibling;
                    // int.Parse throws if these elements do not hold integers.
                    this.tentativas = int.Parse(child.InnerText);
                    child = child.NextSibling;
                    this.intervalo = int.Parse(child.InnerText);

                    // These defaults remain for entries that end after intervalo.
                    this.chave = "";
                    this.urlBeltaro = "";
                    this.criptografia = false;

                    if (child.NextSibling != null)
                    {
                        child = child.NextSibling;
                        this.chave = child.InnerText;

                        if (child.NextSibling != null)
                        {
                            child = child.NextSibling;

                            if (child.NextSibling != null)
                            {
                                child = child.NextSibling;
                                this.urlBeltaro = child.InnerText;

                                if (child.NextSibling != null)
                                {
                                    child = child.NextSibling;
                                    string criptografado = child.InnerText;
                                    // Only the exact value "s" turns decryption on.
                                    this.criptografia = criptografado != null && criptografado.Equals("s");
                                }
                            }
                        }
                    }

                    if (this.criptografia)
                    {
                        Criptografia oCriptografia = new Criptografia();
                        this.senha = oCriptografia.Decrypt(this.senha);
                    }

                    break;
                }
            }

            if (plugin.Equals("?"))
            {
                throw new Exception("Parametros de configuracao nao encontrados para a filial");
            }

            // Returns the caller's value when given, otherwise the configured ambiente. For
            // entries without ambiente it is the caller's value, possibly null.
            return ambiente;
        }
    }
}
