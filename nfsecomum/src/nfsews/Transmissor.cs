/*
 * Sends a SOAP envelope by HTTP POST and returns the server's reply body as text.
 */
using System;
using System.Text;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using System.IO;

namespace nfsews
{
	/// <summary>
	/// Caixa-preta para transmissão e recebimento de mensagens SOAP.
	/// </summary>
	public class Transmissor
	{
        public static String transmite(String url, X509Certificate2 certificado, String soapAction, String soap)
		{
			HttpWebRequest req;

			req = (HttpWebRequest)WebRequest.Create( url );
            // The client certificate is attached only when the URL begins with "https", in any
            // letter case.
            if (url.ToLower().StartsWith("https"))
            {
                req.ClientCertificates.Add(certificado);
            }
			req.Method = "POST";
			req.ContentType = "text/xml; charset=utf-8";
    		// The SOAPAction value is wrapped in double quotes.
    		req.Headers.Add("SOAPAction", "\""+soapAction+"\"");
			
			UTF8Encoding enc = new UTF8Encoding();
			byte[] buffer = enc.GetBytes( soap );
			
			// The length is set from the UTF-8 byte count, which for accented text is more than
			// the character count.
			req.ContentLength = buffer.Length;
			Stream stream = req.GetRequestStream();
			stream.Write( buffer, 0, buffer.Length );
			stream.Close();
			
			// Recebe resposta
			WebResponse webResponse = req.GetResponse();
            StreamReader sr = new StreamReader(webResponse.GetResponseStream());
			String retorno = sr.ReadToEnd();
			sr.Close();

			return retorno;
		}
	}
}
