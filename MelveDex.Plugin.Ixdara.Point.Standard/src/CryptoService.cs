using System;
using System.Security.Cryptography;
using System.Text;

namespace MelveDex.Plugin.Ixdara.Point.Standard
{
    /// <summary>
    /// AES-CBC with a Base64 key, the random IV put before the cipher text; an RSA key pair whose public
    /// key (Base64 DER) the terminal encrypts to; SHA-1 and the Base64 conversions.
    /// </summary>
    internal class CryptoService : ICryptoService
    {
        private RSA rsa;

        public string EncryptSymmetric(string keyBase64, string plainText)
        {
            using (var aes = Aes.Create())
            {
                aes.Key = Convert.FromBase64String(keyBase64);
                var cipher = aes.EncryptCbc(Encoding.UTF8.GetBytes(plainText), aes.IV);
                var message = new byte[aes.IV.Length + cipher.Length];
                aes.IV.CopyTo(message, 0);
                cipher.CopyTo(message, aes.IV.Length);
                return Convert.ToBase64String(message);
            }
        }

        /// <summary>Returns the plain text in Base64.</summary>
        public string DecryptSymmetric(string keyBase64, string cipherTextBase64)
        {
            using (var aes = Aes.Create())
            {
                aes.Key = Convert.FromBase64String(keyBase64);
                var message = Convert.FromBase64String(cipherTextBase64);
                return Convert.ToBase64String(aes.DecryptCbc(message.AsSpan(16), message.AsSpan(0, 16)));
            }
        }

        /// <summary>Decrypts with the private key of GenerateKeysAndReturnPublicKey; returns Base64.</summary>
        public string DecryptAsymmetric(string cipherTextBase64)
        {
            return Convert.ToBase64String(rsa.Decrypt(Convert.FromBase64String(cipherTextBase64), RSAEncryptionPadding.Pkcs1));
        }

        public string GenerateKeysAndReturnPublicKey()
        {
            rsa = RSA.Create(2048);
            return Convert.ToBase64String(rsa.ExportSubjectPublicKeyInfo());
        }

        public string CalculateSha1Hash(string inputBase64)
        {
            return Convert.ToBase64String(SHA1.HashData(Convert.FromBase64String(inputBase64)));
        }

        public string ConvertBase64StringToHex(string inputBase64)
        {
            return Convert.ToHexString(Convert.FromBase64String(inputBase64));
        }

        public string ConvertBase64StringToUtf8(string inputBase64)
        {
            return Encoding.UTF8.GetString(Convert.FromBase64String(inputBase64));
        }
    }
}
