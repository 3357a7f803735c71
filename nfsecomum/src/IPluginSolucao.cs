/*
 * Declares the contract a solution plugin meets for the Beltaro operations: send a batch (plain or
 * with retries), query a batch, cancel, query a note and query a note by RPS. Each call takes a
 * typed request, the endpoint URL and the client certificate and hands the reply back through the
 * ref string.
 */
using System;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using nfsetipos;

namespace nfsecomum
{
    public interface IPluginSolucao
    {
        void BeltaroEnviarLoteRps(BeltaroEnviarLoteRpsEnvio envio, String url, X509Certificate2 certificado, ref String resposta);
        /// <summary>
        /// The synchronous send also takes a retry count and an interval between tries.
        /// </summary>
        void BeltaroEnviarLoteRpsSincrono(BeltaroEnviarLoteRpsEnvio envio, String url, X509Certificate2 certificado, Int32 tentativas, Int32 intervalo, ref String resposta);
        void BeltaroConsultarLoteRps(BeltaroConsultarLoteRpsEnvio envio, String url, X509Certificate2 certificado, ref String resposta);
        void BeltaroCancelarNfse(BeltaroCancelarNfseEnvio envio, String url, X509Certificate2 certificado, ref String resposta);
        void BeltaroConsultarNfse(BeltaroConsultarNfseEnvio envio, String url, X509Certificate2 certificado, ref String resposta);
        void BeltaroConsultarNfseRps(BeltaroConsultarNfseRpsEnvio envio, String url, X509Certificate2 certificado, ref String resposta);
    }
}
