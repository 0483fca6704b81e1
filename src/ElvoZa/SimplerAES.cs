/*
 * Text is UTF-8 encoded, encrypted and base64 encoded, and Decrypt runs those steps in reverse.
 * Each call creates and disposes its own Aes object, so the lazily made shared instance holds no
 * state between calls.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace ElvoZa
{
    /// <summary>
    /// AES (CBC, PKCS7) with the app's own key; the cipher text is base64.
    /// </summary>
    public class SimplerAES
    {
        /// <summary>
        /// 32 ASCII bytes, so AES-256; the IV is 16 bytes, one AES block.
        /// </summary>
        private static readonly byte[] Key = Encoding.ASCII.GetBytes("DrawShape#ElvoZa.Key-2018!Secure");
        private static readonly byte[] IV = Encoding.ASCII.GetBytes("ElvoZa:DrawShpIV");

        private static SimplerAES sharedInstance;

        public static SimplerAES SharedInstance
        {
            get
            {
                if (sharedInstance == null)
                {
                    sharedInstance = new SimplerAES();
                }
                return sharedInstance;
            }
        }

        public string Encrypt(string text)
        {
            using (Aes aes = Aes.Create())
            {
                aes.Key = Key;
                byte[] data = Encoding.UTF8.GetBytes(text);
                return Convert.ToBase64String(aes.EncryptCbc(data, IV));
            }
        }

        public string Decrypt(string encrypted)
        {
            using (Aes aes = Aes.Create())
            {
                aes.Key = Key;
                // Text that isn't base64 throws FormatException; a wrong key or broken padding
                // throws CryptographicException.
                byte[] data = Convert.FromBase64String(encrypted);
                return Encoding.UTF8.GetString(aes.DecryptCbc(data, IV));
            }
        }
    }
}
