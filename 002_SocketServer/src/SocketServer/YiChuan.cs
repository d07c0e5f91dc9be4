/*
 * Drives a light controller through JSON commands posted over HTTP, and takes the controller's
 * callbacks on a TCP listener. Each command method builds a YcModel, serializes it with
 * ToJsonString and posts it through the one HttpHelper. A reply Status of "ok" becomes true; any
 * other reply becomes false with a message. DisplayJob builds its parameter from the ledColor and
 * ledFlicker fields, so SetColor must run after Color is set for a new color to apply. StartListen
 * accepts connections on IP and Port and raises Mie with each callback's Address. Close stops the
 * listener and then sends STOP_POLLING.
 */
using LEDControlDao;
using Newtonsoft.Json;
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;

namespace SocketServer
{
    /// <summary>
    /// 亿川控制灯核心类
    /// </summary>
    public class YiChuan
    {
        /// <summary>
        /// Listening socket created by StartListen and shut down and cleared by Close; it is null
        /// before the first StartListen and after Close.
        /// </summary>
        private Socket serverSocket;
        private HttpHelper http;
        /// <summary>
        /// Background thread running the accept loop; it ends once Accept throws after Close has
        /// set the cancellation token.
        /// </summary>
        private Thread svrThread;

        /// <summary>
        /// Sent to the controller in CONNECT and also bound by StartListen as the local endpoint,
        /// so it must be IPv4 address text for listening to work.
        /// </summary>
        public string IP { get; set; }
        /// <summary>
        /// Kept as text; int.Parse in StartListen throws on anything that is not a number.
        /// </summary>
        public string Port { get; set; }
        /// <summary>
        /// Read only by SetColor; values other than "0", "1" and "2" leave ledColor unchanged.
        /// </summary>
        public string Color { get; set; }
        public string Flicker { get; set; }

        /// <summary>
        /// Forwards to a static member of HttpHelper, so setting it changes the URL for every
        /// HttpHelper user, not just this instance.
        /// </summary>
        public string Url
        {
            get { return HttpHelper.Url; }
            set { HttpHelper.Url = value; }
        }

        /// <summary>
        /// Raised with the Address field of each JSON callback the listener receives; it runs on a
        /// task thread, so handlers that touch controls need to marshal to the UI thread.
        /// </summary>
        public event Action<string> Mie;

        /// <summary>
        /// Color segment of the DISPLAY_JOB parameter; it starts as the value SetColor uses for
        /// "0".
        /// </summary>
        string ledColor = "010000";
        /// <summary>
        /// Flicker segment, appended after the color in DISPLAY_JOB.
        /// </summary>
        string ledFlicker = "000";

        /// <summary>
        /// Checked by the accept loop and set by Close.
        /// </summary>
        CancellationTokenSource cancellation = new CancellationTokenSource();
        public YiChuan()
        {
            http = new HttpHelper();
            // Every command posts through this one HttpHelper with this action path.
            http.ActionMethod = "cgi-bin/rpc.cgi";
            cancellation = new CancellationTokenSource();
        }

        /// <summary>
        /// Indented JSON with null properties dropped, so request fields left unset, such as
        /// Status, are not sent.
        /// </summary>
        private string ToJsonString(YcModel model)
        {
            JsonSerializerSettings settings = new JsonSerializerSettings();
            settings.NullValueHandling = NullValueHandling.Ignore;
            return JsonConvert.SerializeObject(model, Formatting.Indented, settings);
        }

        /// <summary>
        /// 链接控制器
        /// </summary>
        public bool ContenctController(out string msg)
        {
            // Asks the controller, at the fixed address 9999, to connect back to IP:Port, which is
            // the same endpoint StartListen binds. A reply with no Status throws on ToLower and
            // lands in the catch, giving false.
            try
            {
                msg = "";
                YcModel model = new YcModel
                {
                    Command = "CONNECT",
                    Address = "9999",
                    Parameter = IP + ":" + Port,
                    Timeout = "0.01"
                };
                string result = http.Post(ToJsonString(model));
                //反序列化
                YcModel ym = JsonConvert.DeserializeObject<YcModel>(result);
                // The check ignores case, so "OK" also counts as success; any other Status returns
                // false with the reply's Parameter appended to the message.
                if (ym.Status.ToLower() == "ok")
                {
                    return true;
                }
                else
                {
                    msg = "链接控制器失败！" + ym.Parameter;
                    return false;
                }
            }
            catch (Exception ex)
            {
                msg = "链接控制器发生异常：" + ex.Message;
                return false;
            }
        }

        /// <summary>
        /// 关闭轮询
        /// </summary>
        public bool StopPolling(out string msg)
        {
            // Same request and reply pattern as ContenctController, with Parameter "job"; Close
            // also calls this and discards the result.
            try
            {
                msg = "";
                YcModel model = new YcModel
                {
                    Command = "STOP_POLLING",
                    Address = "9999",
                    Parameter = "job",
                    Timeout = "0"
                };
                string result = http.Post(ToJsonString(model));
                //反序列化
                YcModel ym = JsonConvert.DeserializeObject<YcModel>(result);
                if (ym.Status.ToLower() == "ok")
                {
                    return true;
                }
                else
                {
                    msg = "轮询关闭失败！" + ym.Parameter;
                    return false;
                }
            }
            catch (Exception ex)
            {
                msg = "轮询关闭发生异常：" + ex.Message;
                return false;
            }
        }

        /// <summary>
        /// 重新打开轮询
        /// </summary>    
        public bool StartPolling(out string msg)
        {
            // Counterpart to StopPolling that differs only in the Command.
            try
            {
                msg = "";
                YcModel model = new YcModel
                {
                    Command = "START_POLLING",
                    Address = "9999",
                    Parameter = "job",
                    Timeout = "0"
                };
                string result = http.Post(ToJsonString(model));
                //反序列化
                YcModel ym = JsonConvert.DeserializeObject<YcModel>(result);
                if (ym.Status.ToLower() == "ok")
                {
                    return true;
                }
                else
                {
                    msg = "轮询开启失败！" + ym.Parameter;
                    return false;
                }
            }
            catch (Exception ex)
            {
                msg = "轮询开启发生异常：" + ex.Message;
                return false;
            }
        }

        /// <summary>
        /// 点亮灯
        /// </summary>
        public bool DisplayJob(string address, string shl, out string msg)
        {
            msg = "";
            try
            {
                WriteLog.Write("开始发送displayjob信号", "YcLog");
                // shl is read as a decimal integer and written as uppercase hex, e.g. "255"
                // becomes "FF" and "10" becomes "A"; non-numeric text throws and ends up in the
                // catch message.
                string nums = Convert.ToString(int.Parse(shl), 16).ToUpper();
                // With the default color and flicker and shl "255", the parameter is "01" +
                // "010000" + "000" + "NQ\n" + "FF", that is 01010000000NQ\nFF.
                YcModel model = new YcModel
                {
                    Command = "DISPLAY_JOB",
                    Address = address,
                    Parameter = "01" + ledColor + ledFlicker + "NQ\n" + nums,
                    Timeout = "0.01"
                };
                string result = http.Post(ToJsonString(model));
                WriteLog.Write("收到displayjob反馈", "YcLog");
                //反序列化
                YcModel ym = JsonConvert.DeserializeObject<YcModel>(result);
                if (ym.Status.ToLower() == "ok")
                {
                    return true;
                }
                else
                {
                    msg = "点亮灯失败！" + ym.Parameter;
                    return false;
                }
            }
            catch (Exception ex)
            {
                msg = "点亮灯发生异常：" + ex.Message;
                return false;
            }

        }

        /// <summary>
        /// 关闭灯
        /// </summary>     
        public bool RemoveJob(string address, out string msg)
        {
            try
            {
                msg = "";
                // Clears the job at one address and waits longer than DisplayJob, with a timeout
                // of "0.05".
                YcModel model = new YcModel
                {
                    Command = "REMOVE_JOB",
                    Address = address,
                    Parameter = "01",
                    Timeout = "0.05"
                };
                string result = http.Post(ToJsonString(model));
                //反序列化
                YcModel ym = JsonConvert.DeserializeObject<YcModel>(result);
                if (ym.Status.ToLower() == "ok")
                {
                    return true;
                }
                else
                {
                    msg = "灭灯失败！" + ym.Parameter;
                    return false;
                }
            }
            catch (Exception ex)
            {
                msg = "灭灯发生异常：" + ex.Message;
                return false;
            }
        }

        /// <summary>
        /// 设置灯颜色
        /// </summary>     
        public void SetColor()
        {
            // Changes only the stored segment used by later DisplayJob calls; nothing is sent to
            // the controller here.
            switch (Color)
            {
                case "0":
                    ledColor = "010000";
                    break;
                case "1":
                    ledColor = "000100";
                    break;
                case "2":
                    ledColor = "010100";
                    break;
            }
        }

        /// <summary>
        /// 删除所有任务
        /// </summary>        
        public bool RemoveAllJob(out string msg)
        {
            try
            {
                msg = "";
                // Sent to the fixed address 9999 with an empty parameter; the serializer keeps the
                // empty string because it drops only nulls.
                YcModel model = new YcModel
                {
                    Command = "FORMAT_JOB_DATA",
                    Address = "9999",
                    Parameter = "",
                    Timeout = "0.05"
                };
                string result = http.Post(ToJsonString(model));
                //反序列化
                YcModel ym = JsonConvert.DeserializeObject<YcModel>(result);
                if (ym.Status.ToLower() == "ok")
                {
                    return true;
                }
                else
                {
                    msg = "删除任务失败！" + ym.Parameter;
                    return false;
                }
            }
            catch (Exception ex)
            {
                msg = "删除任务发生异常：" + ex.Message;
                return false;
            }
        }

        //开启监听
        public void StartListen()
        {
            // IPAddress.Parse and int.Parse throw here on bad IP or Port text before any socket
            // exists, and Bind throws if the endpoint is already in use.
            IPEndPoint ipe = new IPEndPoint(IPAddress.Parse(IP), int.Parse(Port));
            serverSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);//创建Socket
            serverSocket.Bind(ipe);
            // Up to 10 pending connections can queue while the loop hands earlier ones to tasks.
            serverSocket.Listen(10);

            svrThread = new Thread(new ThreadStart(() =>
            {
                // After Close the token is set, so when the closed socket makes Accept throw, the
                // catch logs it and the loop exits at the next check.
                while (!cancellation.IsCancellationRequested)
                {
                    try
                    {
                        // Each accepted connection goes to its own task, so a slow sender does not
                        // block further Accept calls; that task owns the socket and closes it.
                        Socket clientSocket = serverSocket.Accept();
                        WriteLog.Write("接收信号Accept", "YcLog");
                        //开启任务
                        Task.Factory.StartNew(() =>
                        {
                            ReceiveMessage(clientSocket);
                        });
                    }
                    catch (Exception ex)
                    {
                        WriteLog.Write("接收信号" + ex.Message, "YcLog");
                    }
                }
            }));
            // Marked as background so this loop does not keep the process alive after the forms
            // close.
            svrThread.IsBackground = true;
            svrThread.Start();
        }
        //接收亿川回复的数据
        private void ReceiveMessage(Socket socket)
        {
            try
            {
                //2.接收数据 
                byte[] buffer = new byte[1024 * 64];
                // Headers and body may come in separate reads, so reading goes on while a declared
                // Content-Length is not yet in after the blank line (up to 64 KB in all).
                int size = socket.Receive(buffer);//返回到buffer数组中的字节数
                // ASCII is enough to find the Content-Length header and the blank line that ends
                // the headers.
                string head = Encoding.ASCII.GetString(buffer, 0, size);
                Match length = Regex.Match(head, @"Content-Length:\s*(\d+)", RegexOptions.IgnoreCase);
                // IndexOf returns -1 while the blank line is still missing, which makes body 3;
                // the loop treats body < 4 as headers not yet complete.
                int body = head.IndexOf("\r\n\r\n") + 4;
                // Example: the first read gets 200 bytes, the blank line is at 150 so body is 154,
                // and Content-Length is 40. Reading then goes on until size reaches 194, the
                // buffer fills or the peer sends nothing more. With no Content-Length header there
                // is no second read.
                while (length.Success && size < buffer.Length && (body < 4 || size - body < int.Parse(length.Groups[1].Value)))
                {
                    int n = socket.Receive(buffer, size, buffer.Length - size, SocketFlags.None);
                    if (n <= 0) break;
                    size += n;
                    body = Encoding.ASCII.GetString(buffer, 0, size).IndexOf("\r\n\r\n") + 4;
                }

                // Decodes the whole 64 KB buffer; its unused tail is zero bytes, which the Replace
                // below removes.
                string reciveHttpStr = System.Text.Encoding.UTF8.GetString(buffer);
                reciveHttpStr = reciveHttpStr.Replace("\0", "");
                string json = "";
                string[] list = reciveHttpStr.Split(new string[] { "\r\n" }, StringSplitOptions.None);
                if (list.Length > 0)
                {
                    // The JSON is taken as the text after the last CRLF, which fits a one-line
                    // body with no trailing CRLF; a body that ends in CRLF leaves an empty string,
                    // which deserializes to null, so no event fires.
                    json = list[list.Length - 1];
                }
                // Parse failures and empty bodies are swallowed so that the HTTP reply below is
                // still sent.
                try
                {
                    YcModel ym = JsonConvert.DeserializeObject<YcModel>(json);
                    Mie?.Invoke(ym.Address);
                }
                catch (Exception)
                {
                }

                #region 回复                
                //返回数据给客户端
                string httpHead = "HTTP/1.1 200 OK\r\n";
                byte[] httpHeadByte = System.Text.Encoding.UTF8.GetBytes(httpHead);

                string httpBody = "";
                byte[] httpBodyByte = System.Text.Encoding.UTF8.GetBytes(httpBody);

                // Content-Length is 0 because the body is empty; Connection:close matches the
                // socket being closed right after sending.
                string resultHeader = string.Format("Content-Type:text/html;charset=UTF-8\r\nConnection:close\r\nContent-Length:{0}\r\n", httpBodyByte.Length);
                byte[] resultHeaderByte = System.Text.Encoding.UTF8.GetBytes(resultHeader);

                socket.Send(httpHeadByte);
                socket.Send(resultHeaderByte);
                // Bare CRLF that ends the header block.
                socket.Send(new byte[2] { 13, 10 });
                socket.Send(httpBodyByte);
                #endregion

                socket.Close();
            }
            catch (Exception ex)
            {
                WriteLog.Write("处理信号" + ex.Message, "YcLog");
                socket.Close();
            }
        }

        public void Close()
        {
            // Cancel comes first so the accept loop sees the token once closing the socket makes
            // Accept throw.
            cancellation.Cancel();
            if (serverSocket != null)
            {
                try
                {
                    // Shutdown on a listening socket that has no connection can throw; the error
                    // is ignored so that Close and Dispose still run.
                    serverSocket.Shutdown(SocketShutdown.Both);
                }
                catch
                {
                }
                serverSocket.Close();
                serverSocket.Dispose();
                serverSocket = null;
            }
            string msg = "";
            // Tells the controller to stop polling even if no listener was started; the outcome is
            // discarded.
            StopPolling(out msg);
        }
    }
}
