using System.Collections.Generic;
using System.Security.Cryptography;

namespace RegServerControl
{
    /// <summary>
    /// RSA密钥对
    /// </summary>
    public class RSASample
    {
        /// <summary>
        /// 生成密钥对: Key = public key, Value = private key (XML)
        /// </summary>
        public KeyValuePair<string, string> GetKeyPair1()
        {
            using (RSACryptoServiceProvider rsa = new RSACryptoServiceProvider())
            {
                return new KeyValuePair<string, string>(rsa.ToXmlString(false), rsa.ToXmlString(true));
            }
        }
    }
}
