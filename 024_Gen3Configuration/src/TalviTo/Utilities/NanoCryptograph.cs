using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace TalviTo.Utilities
{
    // Encrypts the passwords the configuration keeps (registry, config files) and the
    // vector file (ConfigVectorFile) with the key and IV it is given.
    public static class NanoCryptograph
    {
        private static readonly byte[] Salt = Encoding.ASCII.GetBytes("TalviTo.Utilities.NanoCryptograph");

        /// <summary>
        /// A null input is encrypted as the empty string, so decrypting the result gives "" rather
        /// than null.
        /// </summary>
        public static string Encrypt(string plainText)
        {
            byte[] key, iv;
            DefaultKey(out key, out iv);
            return EncryptAES(plainText, key, iv);
        }

        public static string Decrypt(string cipherText)
        {
            // Null or empty input is returned unchanged, and no key is derived for it.
            if (string.IsNullOrEmpty(cipherText)) return cipherText;
            byte[] key, iv;
            DefaultKey(out key, out iv);
            return DecryptAES(cipherText, key, iv);
        }

        /// <summary>
        /// Uses the Aes defaults (CBC, PKCS7); the output is the Base64 text of the whole
        /// ciphertext.
        /// </summary>
        public static string EncryptAES(string plainText, byte[] key, byte[] iv)
        {
            using (Aes aes = Aes.Create())
            using (ICryptoTransform enc = aes.CreateEncryptor(key, iv))
            {
                byte[] data = Encoding.UTF8.GetBytes(plainText ?? string.Empty);
                return Convert.ToBase64String(enc.TransformFinalBlock(data, 0, data.Length));
            }
        }

        public static string DecryptAES(string cipherText, byte[] key, byte[] iv)
        {
            using (Aes aes = Aes.Create())
            using (ICryptoTransform dec = aes.CreateDecryptor(key, iv))
            {
                byte[] data = Convert.FromBase64String(cipherText);
                return Encoding.UTF8.GetString(dec.TransformFinalBlock(data, 0, data.Length));
            }
        }

        private static void DefaultKey(out byte[] key, out byte[] iv)
        {
            // The 32-byte key and the 16-byte IV come from one derived stream in that order;
            // swapping the two calls changes both values.
            using (var derive = new Rfc2898DeriveBytes("TalviTo", Salt, 1000))
            {
                key = derive.GetBytes(32);
                iv = derive.GetBytes(16);
            }
        }
    }
}
