using System;
using System.Text;

namespace RegServerControl
{
    /// <summary>
    /// Storage encoding of the INI database password (Base64 of UTF-8)
    /// </summary>
    public static class EncryptionDecryption
    {
        public static string encode(string str)
        {
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(str));
        }

        public static string decode(string str)
        {
            return Encoding.UTF8.GetString(Convert.FromBase64String(str));
        }
    }
}
