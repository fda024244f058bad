using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace MySecurity
{
    /// <summary>
    /// Deterministic symmetric encryption used for licence keys: the same text and passphrase
    /// always give the same key.
    /// </summary>
    public class Encryption
    {
        private static readonly byte[] salt = Encoding.ASCII.GetBytes("iTFW.salt");

        /// <summary>
        /// Encrypts the text with AES, keyed and initialised from the passphrase (which may be
        /// empty), and returns the result as Base64.
        /// </summary>
        public static string Encrypt(string text, string passphrase)
        {
            byte[] derived = new Rfc2898DeriveBytes(Encoding.UTF8.GetBytes(passphrase), salt, 1000).GetBytes(48);
            using (Rijndael cipher = Rijndael.Create())
            {
                cipher.Key = CopyBytes(derived, 0, 32);
                cipher.IV = CopyBytes(derived, 32, 16);
                using (MemoryStream output = new MemoryStream())
                {
                    using (CryptoStream crypto = new CryptoStream(output, cipher.CreateEncryptor(), CryptoStreamMode.Write))
                    {
                        byte[] plain = Encoding.UTF8.GetBytes(text);
                        crypto.Write(plain, 0, plain.Length);
                    }
                    return Convert.ToBase64String(output.ToArray());
                }
            }
        }

        private static byte[] CopyBytes(byte[] source, int start, int length)
        {
            byte[] part = new byte[length];
            Array.Copy(source, start, part, 0, length);
            return part;
        }
    }
}
