using System;
using System.Security.Cryptography;
using System.Text;

namespace Crypto.Crypto
{
    /// <summary>
    /// Decrypts the passwords kept in App.config: AES-256-CBC with PKCS7 padding under this class's
    /// own key and IV, base64 text in, UTF-8 text out.
    /// </summary>
    public class SimpleAES
    {
        private static readonly byte[] Key = { 0x5C, 0x67, 0x61, 0x3B, 0x34, 0xC0, 0x49, 0x12, 0x98, 0x84, 0x70, 0xC2, 0x86, 0x5F, 0x5E, 0xF9,
            0x49, 0x48, 0x28, 0x6E, 0x07, 0xAC, 0x87, 0xDF, 0xD8, 0x87, 0x5D, 0x90, 0xE9, 0x5C, 0x6A, 0xDC };
        private static readonly byte[] Vector = { 0x38, 0xA1, 0xB3, 0x82, 0x7F, 0x2A, 0x7E, 0x9F, 0x2E, 0x62, 0xD6, 0xF7, 0xED, 0xAC, 0x38, 0x98 };

        public string DecryptString(string encrypted)
        {
            using (Aes aes = Aes.Create())
            using (ICryptoTransform decryptor = aes.CreateDecryptor(Key, Vector))
            {
                byte[] cipher = Convert.FromBase64String(encrypted);
                return Encoding.UTF8.GetString(decryptor.TransformFinalBlock(cipher, 0, cipher.Length));
            }
        }
    }
}
