/*
 * Encrypts and decrypts with DES in the provider's default CBC mode with PKCS7 padding, using one
 * 8-byte value as both key and IV. The string methods wrap Transform with UTF-8 and Base64, and
 * DESFileClass calls Transform for whole files.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace RegServerControl
{
    /// <summary>
    /// DES helper: key and IV are the first 8 bytes of the key string as written; UTF-8 text, Base64 cipher text.
    /// </summary>
    public static class ClassDesPwd
    {
        public static byte[] Key8(string key)
        {
            // Key strings shorter than 8 UTF-8 bytes are padded with zero bytes and longer ones
            // are cut. For example, "abc" gives 61 62 63 followed by five zero bytes.
            byte[] k = new byte[8];
            byte[] b = Encoding.UTF8.GetBytes(key);
            Array.Copy(b, k, Math.Min(8, b.Length));
            return k;
        }

        public static byte[] Transform(byte[] data, string key, bool encrypt)
        {
            using (DESCryptoServiceProvider des = new DESCryptoServiceProvider())
            using (MemoryStream ms = new MemoryStream())
            {
                byte[] k = Key8(key);
                // Passing explicit bytes means the provider's own random key and IV are not used,
                // so both sides must use the same key string.
                ICryptoTransform t = encrypt ? des.CreateEncryptor(k, k) : des.CreateDecryptor(k, k);
                using (CryptoStream cs = new CryptoStream(ms, t, CryptoStreamMode.Write))
                {
                    cs.Write(data, 0, data.Length);
                    // FlushFinalBlock writes the padded last block when encrypting, or checks and
                    // strips the padding when decrypting. For example, 5 plain bytes encrypt to 8
                    // and 8 bytes encrypt to 16. Decrypting with a different key typically fails
                    // here with a CryptographicException.
                    cs.FlushFinalBlock();
                }
                // The CryptoStream has already closed the MemoryStream, and ToArray still returns
                // its contents.
                return ms.ToArray();
            }
        }

        public static string DesEncrypt(string plain, string key)
        {
            return Convert.ToBase64String(Transform(Encoding.UTF8.GetBytes(plain), key, true));
        }

        public static string DesDecrypt(string cipher, string key)
        {
            return Encoding.UTF8.GetString(Transform(Convert.FromBase64String(cipher), key, false));
        }
    }
}
