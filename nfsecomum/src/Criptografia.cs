/*
 * Encrypts strings to Base64 and back with a symmetric algorithm whose key is derived from the Key
 * text. A constructor picks the algorithm, Rijndael by default, and sets CBC mode. Encrypt and
 * Decrypt each call GetKey to size and derive the key bytes, then SetIV, before building the
 * transform. Key must be set first, and text only decrypts with the same Key and provider it was
 * encrypted with.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using System.IO;

namespace nfsecomum
{
    public class Criptografia
    {
        #region Variaveis local
        private string _key = string.Empty;
        private CryptProvider _cryptProvider;
        private SymmetricAlgorithm _algorithm = null;
        #endregion

        #region metodos private
        /// <summary>
        /// Sets a fixed IV whose length matches the block size: 16 bytes for Rijndael's 128-bit
        /// block, 8 bytes for the 64-bit blocks of RC2, DES and TripleDES.
        /// </summary>
        private void SetIV()
        {
            switch (_cryptProvider)
            {
                case CryptProvider.Rijndael:
                    this._algorithm.IV = new byte[] { 15, 111, 19, 46, 53, 194, 205, 249, 5, 70, 156, 234, 168, 75, 115, 204 };
                    break;
                default:
                    this._algorithm.IV = new byte[] { 15, 111, 19, 46, 53, 194, 205, 249 };
                    break;
            }
        }
        #endregion

        #region Public properties
        public string Key
        {
            get { return _key; }
            set { _key = value; }
        }
        #endregion

        #region construtores
        public Criptografia()
        {
            this._algorithm = new RijndaelManaged();
            this._algorithm.Mode = CipherMode.CBC;
            this._cryptProvider = CryptProvider.Rijndael;
        }

        public Criptografia(CryptProvider cryptProvider)
        {
            switch (cryptProvider)
            {
                case CryptProvider.Rijndael:
                    this._algorithm = new RijndaelManaged();
                    this._cryptProvider = CryptProvider.Rijndael;
                    break;
                case CryptProvider.RC2:
                    this._algorithm = new RC2CryptoServiceProvider();
                    this._cryptProvider = CryptProvider.RC2;
                    break;
                case CryptProvider.DES:
                    this._algorithm = new DESCryptoServiceProvider();
                    this._cryptProvider = CryptProvider.DES;
                    break;
                case CryptProvider.TripleDES:
                    this._algorithm = new TripleDESCryptoServiceProvider();
                    this._cryptProvider = CryptProvider.TripleDES;
                    break;
            }
            this._algorithm.Mode = CipherMode.CBC;
        }
        #endregion

        #region Métodos Públicos
        /// <summary>
        /// Fits the Key text to a legal key size of the algorithm, then derives that many bytes
        /// from it. This rewrites _key, so Key afterwards returns the padded or truncated text.
        /// </summary>
        public virtual byte[] GetKey()
        {
            string s_saltValue = string.Empty;
            int indexKey, minSizeKey, maxSizeKey, skipSizeKey;

            if (this._algorithm.LegalKeySizes.Length > 0)
            {
                int KeySize = this._key.Length * 8;

                minSizeKey = this._algorithm.LegalKeySizes[0].MinSize;
                maxSizeKey = this._algorithm.LegalKeySizes[0].MaxSize;
                skipSizeKey = this._algorithm.LegalKeySizes[0].SkipSize;

                // A 40-character key is 320 bits, over Rijndael's 256-bit maximum, so only its
                // first 32 characters are kept.
                if (KeySize > maxSizeKey)
                {
                    this._key = this._key.Substring(0, maxSizeKey / 8);
                }
                else if (KeySize < maxSizeKey)
                {
                    // A key shorter than the minimum is padded up to the minimum. Otherwise it is
                    // rounded up past the next step: a 20-character key is 160 bits, and 160 - 160
                    // % 64 + 64 gives 192, so it is padded with '*' to 24 characters.
                    if (KeySize <= minSizeKey)
                        indexKey = minSizeKey;
                    else
                        indexKey = KeySize - KeySize % skipSizeKey + skipSizeKey;
                    if (KeySize < indexKey)
                    {
                        this._key = this._key.PadRight(indexKey / 8, '*');
                    }
                }
            }
            PasswordDeriveBytes passwordHash = new PasswordDeriveBytes(this._key, ASCIIEncoding.ASCII.GetBytes(s_saltValue));
            // One derived byte per key character, so the key length in bits matches the size
            // chosen above.
            return passwordHash.GetBytes(_key.Length);

        }

        public virtual string Encrypt(string texto)
        {
            // Null, empty or whitespace-only input is returned as is, without encrypting.
            if (texto == null || texto.Trim().Equals(""))
                return texto;

            byte[] bytMessage = UTF8Encoding.UTF8.GetBytes(texto);
            byte[] key = this.GetKey();

            // The key must be assigned before the IV and transform are created, because
            // CreateEncryptor uses the current Key and IV.
            this._algorithm.Key = key;
            this.SetIV();

            ICryptoTransform transform = this._algorithm.CreateEncryptor();

            MemoryStream ms = new MemoryStream();
            CryptoStream cs = new CryptoStream(ms, transform, CryptoStreamMode.Write);

            cs.Write(bytMessage, 0, bytMessage.Length);
            // Writes the final padded block. Without this call, ToArray would miss the last block.
            cs.FlushFinalBlock();
            byte[] arrIn = ms.ToArray();

            return System.Convert.ToBase64String(arrIn, 0, arrIn.GetLength(0));
        }
        public virtual string Decrypt(string textoCriptografado)
        {
            if (textoCriptografado == null || textoCriptografado.Trim().Equals(""))
                return textoCriptografado;

            // Input that is not valid Base64 throws here, outside the try below.
            byte[] bytMessage = System.Convert.FromBase64String(textoCriptografado);
            byte[] key = this.GetKey();

            this._algorithm.Key = key;
            this.SetIV();

            ICryptoTransform transform = this._algorithm.CreateDecryptor();
            
            try
            {
                MemoryStream ms = new MemoryStream(bytMessage, 0, bytMessage.Length);
                CryptoStream cs = new CryptoStream(ms, transform, CryptoStreamMode.Read);
                StreamReader sr = new StreamReader(cs);
                return sr.ReadToEnd();
            }
            catch { return null; }
        }
        #endregion
    }
}
