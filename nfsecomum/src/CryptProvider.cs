/*
 * Names four symmetric cipher choices as a public enum.
 */
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using nfsetipos;

namespace nfsecomum
{
    public enum CryptProvider
    {
        Rijndael,
        RC2,
        DES,
        TripleDES
    }
}
