/*
 * Encrypts and decrypts strings with AES under a per-salt key that PBKDF2 derives from one
 * process-wide secret. Encrypt draws a fresh IV, puts it in front of the ciphertext and returns
 * the Base64 of both. Decrypt splits that IV off again, so a value decrypts only with the same
 * secret and salt it was encrypted with. SetEncryptionKey must be called first, or both methods
 * throw InvalidOperationException.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace Ralvivia.PEXIP.Api.Security
{
    /// <summary>
    /// AES encryption of stored fields. The key lives in the running process only and is set
    /// through the management API; each value's AES key is derived from that key and a salt.
    /// </summary>
    public static class Encryption
    {
        private const int KeyDerivationIterations = 1000;

        private static string encryptionKey;

        public static void SetEncryptionKey(string key)
        {
            encryptionKey = key;
        }

        public static string Encrypt(string plainText, string salt)
        {
            // Null passes through unchanged, in both directions.
            if (plainText == null)
                return null;
            using (var aes = CreateAes(salt))
            {
                aes.GenerateIV();
                using (var output = new MemoryStream())
                {
                    // The 16-byte IV is written first, unencrypted. For example, "abc" is 3 bytes
                    // padded to one 16-byte block, giving 32 bytes in all, or 44 Base64
                    // characters.
                    output.Write(aes.IV, 0, aes.IV.Length);
                    using (var crypto = new CryptoStream(output, aes.CreateEncryptor(), CryptoStreamMode.Write))
                    {
                        byte[] plain = Encoding.UTF8.GetBytes(plainText);
                        crypto.Write(plain, 0, plain.Length);
                    }
                    return Convert.ToBase64String(output.ToArray());
                }
            }
        }

        public static string Decrypt(string cipherText, string salt)
        {
            if (cipherText == null)
                return null;
            using (var aes = CreateAes(salt))
            {
                byte[] data = Convert.FromBase64String(cipherText);
                // BlockSize is 128 bits, so the first 16 bytes are the IV and the rest is
                // ciphertext.
                byte[] iv = new byte[aes.BlockSize / 8];
                Array.Copy(data, iv, iv.Length);
                aes.IV = iv;
                using (var decryptor = aes.CreateDecryptor())
                {
                    byte[] plain = decryptor.TransformFinalBlock(data, iv.Length, data.Length - iv.Length);
                    return Encoding.UTF8.GetString(plain);
                }
            }
        }

        private static Aes CreateAes(string salt)
        {
            string key = encryptionKey;
            if (string.IsNullOrEmpty(key))
                throw new InvalidOperationException("The encryption key has not been set.");
            var aes = Aes.Create();
            // Rfc2898DeriveBytes requires a salt of at least 8 bytes; the same secret and salt
            // always give the same 32-byte AES-256 key.
            using (var derive = new Rfc2898DeriveBytes(key, Encoding.UTF8.GetBytes(salt), KeyDerivationIterations))
            {
                aes.Key = derive.GetBytes(32);
            }
            return aes;
        }
    }
}
