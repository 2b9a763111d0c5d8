/*
 * Makes a new random salt and IV on each call, so the same text and secret give a different result
 * every time. A reader must split off the first 16 bytes as salt and the next IV-length bytes
 * before the cipher text.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace KursOrganizer.classes
{
    /// <summary>
    /// AES encryption of texts with a shared secret. The key comes from the secret and a random
    /// salt (PBKDF2); the result is Base64 of salt, IV and cipher text.
    /// </summary>
    public static class Crypto
    {
        private const int SaltLength = 16;
        private const int Iterations = 10000;

        public static string EncryptStringAES(string plainText, string sharedSecret)
        {
            // An empty string counts as missing too: "" throws ArgumentNullException like null,
            // for both the text and the secret.
            if (string.IsNullOrEmpty(plainText)) throw new ArgumentNullException(nameof(plainText));
            if (string.IsNullOrEmpty(sharedSecret)) throw new ArgumentNullException(nameof(sharedSecret));

            byte[] salt = new byte[SaltLength];
            using (RandomNumberGenerator rng = RandomNumberGenerator.Create())
                rng.GetBytes(salt);

            using (Aes aes = Aes.Create())
            using (Rfc2898DeriveBytes key = new Rfc2898DeriveBytes(sharedSecret, salt, Iterations))
            {
                // KeySize is in bits, so dividing by 8 gives the byte count. Aes.Create defaults
                // to 256 bits, which means a 32-byte key.
                aes.Key = key.GetBytes(aes.KeySize / 8);
                aes.GenerateIV();
                using (MemoryStream output = new MemoryStream())
                {
                    output.Write(salt, 0, salt.Length);
                    output.Write(aes.IV, 0, aes.IV.Length);
                    // Disposing the CryptoStream writes the final padded block, so ToArray comes
                    // after this using; the closed MemoryStream still returns its bytes.
                    using (CryptoStream crypto = new CryptoStream(output, aes.CreateEncryptor(), CryptoStreamMode.Write))
                    {
                        byte[] data = Encoding.UTF8.GetBytes(plainText);
                        crypto.Write(data, 0, data.Length);
                    }
                    return Convert.ToBase64String(output.ToArray());
                }
            }
        }
    }
}
