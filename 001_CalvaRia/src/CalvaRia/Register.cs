/*
 * Asks a registration server over TCP whether a named module is registered. GetRegJPS and
 * GetRegDPS pass their module name to GetReg, which sends one request, reads one reply and
 * decrypts it with ClassDesPwd.DesDecrypt. IP and Port must be set first, and any failure returns
 * false instead of throwing.
 */
using RegServerControl;
using System;
using System.Net.Sockets;
using System.Text;

namespace CalvaRia
{
    /// <summary>
    /// 注册检测：向注册服务器(GetRegStr 服务)查询拣货(JPS)/播种(DPS)模块是否已注册。
    /// </summary>
    public class Register
    {
        private string firstKey = @"<FIRST_DES_KEY>";
        private string secondKey = "<SECOND_DES_KEY>";

        public string IP { get; set; }
        public string Port { get; set; }

        public bool GetRegJPS()
        {
            return GetReg("JPS");
        }

        public bool GetRegDPS()
        {
            return GetReg("DPS");
        }

        /// <summary>
        /// 应答为 DES 加密的 "regDate|endDate|isRegForever|Msg|days|dwmch|isOk"，先用新密钥再用旧密钥解密；
        /// 地址为空、超时、连接失败或无法解密均视为未注册。
        /// </summary>
        private bool GetReg(string module)
        {
            if (string.IsNullOrEmpty(IP) || string.IsNullOrEmpty(Port))
            {
                return false;
            }
            string reply;
            try
            {
                using (TcpClient client = new TcpClient())
                {
                    // Connecting asynchronously caps the wait at 5 seconds. A non-numeric Port
                    // makes the parse throw, which is caught and returns false.
                    var ar = client.BeginConnect(IP, int.Parse(Port), null, null);
                    if (!ar.AsyncWaitHandle.WaitOne(5000))
                    {
                        return false;
                    }
                    client.EndConnect(ar);
                    client.ReceiveTimeout = 5000;
                    client.SendTimeout = 5000;
                    var stream = client.GetStream();
                    // The request is UTF-16 text. For example, module DPS gives "GetRegStr|" plus
                    // today's date as yyyy-MM-dd plus "||DPS".
                    byte[] send = Encoding.Unicode.GetBytes("GetRegStr|" + DateTime.Now.ToString("yyyy-MM-dd") + "||" + module);
                    stream.Write(send, 0, send.Length);
                    byte[] buf = new byte[4096];
                    // A single Read of up to 4096 bytes is taken as the whole reply. Null
                    // characters are then stripped.
                    int len = stream.Read(buf, 0, buf.Length);
                    reply = Encoding.Unicode.GetString(buf, 0, len).Replace("\0", "");
                }
            }
            catch
            {
                return false;
            }
            // secondKey is tried before firstKey. A key that throws, or that yields fewer than
            // seven fields, falls through to the next key.
            foreach (var key in new[] { secondKey, firstKey })
            {
                try
                {
                    var info = ClassDesPwd.DesDecrypt(reply, key).Split('|');
                    if (info.Length >= 7)
                    {
                        // The seventh field decides the result. It must equal "True" exactly, so
                        // "true" counts as not registered.
                        return info[6] == "True";
                    }
                }
                catch
                {
                }
            }
            return false;
        }
    }
}
