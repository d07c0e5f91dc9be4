/*
 * Runs a TCP server window that passes tag display codes from network clients to an
 * electronic-label controller and sends each button signal back to the client that set that code.
 * svrThread accepts clients, and each client's receive loop feeds SetLedNum, which drives ledCon
 * or a YiChuan instance depending on Verson and records in IPTable which client IP last sent which
 * code. A 20 ms UI timer polls for button signals, and SendSocketClient delivers each one over a
 * new connection to ClientPort. FrmMain_Load must run before start, because it reads ports, mode
 * and flags from the INI file.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using LEDControlDao;
using System.Reflection;

namespace SocketServer
{
    public partial class FrmMain : Form
    {
        /// <summary>
        /// Thread running ListenClientConnect; start checks IsAlive, so clicking start again while
        /// it runs does not open a second socket.
        /// </summary>
        private Thread svrThread;
        /// <summary>
        /// Bound in tsButBegin_Click and disposed in tsButStop_Click; disposing it makes the
        /// blocked Accept in ListenClientConnect throw.
        /// </summary>
        private Socket serverSocket;
        /// <summary>
        /// Static, so every FrmMain shares one driver object; it is opened in FrmMain_Load and
        /// closed in FrmMain_FormClosed, in the ledCon mode only.
        /// </summary>
        internal static LEDControl ledCon = new LEDControl();
        /// <summary>
        /// Maps each client IP to the last tag code it sent, overwriting older codes. Client
        /// receive threads write it and SendSocketClient reads it from a task, so it must stay
        /// concurrent.
        /// </summary>
        private ConcurrentDictionary<IPAddress, string> IPTable = new ConcurrentDictionary<IPAddress, string>();
        /// <summary>
        /// Addresses raised by YiChuan's Mie event on its own thread; the UI timer removes at most
        /// one per tick.
        /// </summary>
        readonly ConcurrentQueue<string> YiChuanAddress = new ConcurrentQueue<string>();
        /// <summary>
        /// Defaults that FrmMain_Load replaces from the INI. ServerPort is where clients connect
        /// in, ClientPort is where clients listen for button signals, and HttpPort is handed to
        /// YiChuan.
        /// </summary>
        int ServerPort = 6000;
        int ClientPort = 6001;
        string HttpPort = "6003";
        /// <summary>
        /// Selects the backend; the code compares it with two literals, the initial value for
        /// ledCon and another for YiChuan.
        /// </summary>
        string Verson = "上尚";
        string ServerIP = "127.0.0.1";
        /// <summary>
        /// Turns on extra log lines; set from the INI in FrmMain_Load.
        /// </summary>
        bool debug = false;
        /// <summary>
        /// Built fresh on each start in the YiChuan mode, then closed and set back to null on stop.
        /// </summary>
        YiChuan yiChuan = null;
        /// <summary>
        /// INI file beside the executable holding ports, server IP, mode, flags and controller
        /// settings; start writes the chosen IP back into it.
        /// </summary>
        private IniReadorWrite ini = new IniReadorWrite(Application.StartupPath + "/LedAPI.INI");
        public FrmMain()
        {
            InitializeComponent();
        }

        private void tsButBegin_Click(object sender, EventArgs e)
        {
            try
            {
                // Registration is checked on every start, not only at load; reginfo.out_Msg
                // carries the reason for a failure.
                if (!CheckReg())
                {
                    this.AddRunningInfo(string.Format("注册错误:\r\n{0}", reginfo.out_Msg));
                    return;
                }
                // A new listener is built only when none is running, so a repeated start just
                // refreshes the buttons and the YiChuan setup.
                if (svrThread == null || !svrThread.IsAlive)
                {
                    // Saving the IP lets FrmMain_Load reselect it next run; IPAddress.Parse throws
                    // on text that is not an address, and the outer catch logs it.
                    ServerIP = tsCobIP.Text;
                    ini.WriteValue("服务器设置", "服务器IP", ServerIP);
                    IPEndPoint ipe = new IPEndPoint(IPAddress.Parse(ServerIP), ServerPort);
                    serverSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                    // If Bind fails, for example because the port is in use, the socket is closed
                    // before rethrowing. Then SetUIBut is never reached and the buttons stay in
                    // the stopped state.
                    try { serverSocket.Bind(ipe); } catch { serverSocket.Close(); throw; }
                    serverSocket.Listen(10);
                    svrThread = new Thread(new ThreadStart(ListenClientConnect));
                    svrThread.Start();
                    AddRunningInfo("服务监听已启动[" + ipe.ToString() + "]发送端口[" + ClientPort.ToString() + "]");
                }
                // Enables Stop and the 20 ms poll timer, and locks the IP box against changes
                // while running.
                SetUIBut(true);
                if (Verson == "驿传")
                {
                    string ip = ini.ReadValue("控制器设置", "IP", "192.168.0.15");
                    string port = ini.ReadValue("控制器设置", "Port", "81");
                    string reip= ini.ReadValue("控制器设置", "ReIP", "192.168.0.123");
                    string color = ini.ReadValue("控制器设置", "灯颜色", "000100");
                    // Settings come from the INI, and the default after each key applies when the
                    // key is missing.
                    yiChuan = new YiChuan
                    {
                        IP=reip,
                        Url = "http://" + ip + ":" + port,
                        Color=color,

                        Port    =HttpPort
                    };
                    yiChuan.StartListen();
                    yiChuan.SetColor();
                    // The handler only enqueues, so YiChuan's thread never touches controls; the
                    // timer does the logging and sending.
                    yiChuan.Mie += YiChuan_Mie;

                    string str = "";
                    // A failed step shows its message from str, but the next step still runs and
                    // the service stays in the started state.
                    if (!yiChuan.ContenctController(out str))
                    {
                        MessageBox.Show(str);
                    }
                    if (!yiChuan.StartPolling(out str))
                    {
                        MessageBox.Show(str);
                    }
                    if (!yiChuan.RemoveAllJob(out str))
                    {
                        MessageBox.Show(str);
                    }
                }
            }
            catch (Exception ex)
            {
                this.AddRunningInfo("tsButBegin_Click:" + ex.Message);
            }
        }

        private void YiChuan_Mie(string obj)
        {
            // Runs on whatever thread raises Mie; the concurrent queue passes the value to
            // timeListenLEDBut_Tick.
            this.YiChuanAddress.Enqueue(obj);
        }

        /// <summary>
        /// One flag sets both states: the Stop controls and the timer follow it, while Start and
        /// the IP box take the opposite. FrmMain_FormClosing reads tsButStop.Enabled as the running
        /// flag.
        /// </summary>
        private void SetUIBut(bool bType)
        {
            this.timeListenLEDBut.Enabled = bType;
            tsButStop.Enabled = bType;
            停止ToolStripMenuItem.Enabled = bType;
            tsButBegin.Enabled = !bType;
            tsCobIP.Enabled = !bType;
            开始ToolStripMenuItem.Enabled = !bType;
        }

        /// <summary>
        /// Loops on svrThread with no exit of its own; each client's receive loop runs through
        /// delegate BeginInvoke on a pool thread, so Accept resumes at once. Errors are logged and
        /// the loop continues.
        /// </summary>
        private void ListenClientConnect()
        {

            while (true)
            {
                try
                {
                    Socket clientSocket = serverSocket.Accept();
                    // All text on these sockets is UTF-16 (Encoding.Unicode), so clients must
                    // decode it the same way.
                    clientSocket.Send(Encoding.Unicode.GetBytes("Server Say Hello"));
                    new Action(() => { ReceiveMessage(clientSocket); }).BeginInvoke(null, null);
                    AddRunningInfo("客户连接[" + clientSocket.RemoteEndPoint.ToString() + "]");

                }
                catch (Exception ex)
                {
                    AddRunningInfo("ListenClientConnect:" + ex.Message);
                }
            }
        }
        /// <summary>
        /// Serves one client until it disconnects or any Receive or Send fails, and answers each
        /// message with a fixed reply after SetLedNum runs.
        /// </summary>
        private void ReceiveMessage(object clientSocket)
        {
            Socket myClientSocket = (Socket)clientSocket;
            while (true)
            {
                try
                {
                    // A fresh 1024-byte buffer per read holds at most 512 UTF-16 characters.
                    byte[] result = new byte[1024];
                    int receiveNumber = myClientSocket.Receive(result);
                    // Zero bytes means the peer closed its side.
                    if (receiveNumber == 0)
                    {
                        AddRunningInfo("ReceiveMessage:客户端断开链接");
                        myClientSocket.Close();
                        return;
                    }

                    // The whole buffer is decoded, so unused zero bytes become '\0' characters
                    // that the next line strips. For example, 10 bytes for "12_AB" decode to
                    // "12_AB" followed by 507 nulls.
                    string recStr = Encoding.Unicode.GetString(result);
                    //去空
                    recStr = recStr.Replace("\0", "");

                    IPEndPoint endPoint = myClientSocket.RemoteEndPoint as IPEndPoint;

                    if(debug)   AddRunningInfo(string.Format("接收客户端{0}消息{1}", endPoint, recStr));
                    // The sender's address goes along so SetLedNum can record which IP owns the
                    // code.
                    SetLedNum(recStr, endPoint.Address);
                    myClientSocket.Send(Encoding.Unicode.GetBytes("Server Say Yes"));

                }
                catch (Exception ex)
                {
                    // Any failure here ends this client's thread after closing its socket;
                    // SetLedNum catches its own errors, so they do not reach this point.
                    if (debug) AddRunningInfo("ReceiveMessage:" + ex.Message);
                    AddRunningInfo("ReceiveMessage:客户端断开链接");
                    myClientSocket.Close();
                    return;
                }

            }
        }
        /// <summary>
        /// Messages starting ":led" are control commands (":ledreset", ":ledon", ":ledoff",
        /// ":led&amp;N"), and anything else must be "code_text". A ":led" message matching none of
        /// these does nothing.
        /// </summary>
        private void SetLedNum(string recStr,IPAddress ip)
        {
            try
            {
                string str = "";
                if (recStr.StartsWith(":led"))
                {
                    if (recStr == ":ledreset")
                    {
                        if(Verson=="上尚")  ledCon.Tag_Reset(0);
                        else if (Verson == "驿传") yiChuan.RemoveAllJob(out str);
                    }
                    else if (recStr == ":ledon")
                    {
                        if (Verson == "上尚") ledCon.Tag_GetAddr(0);
                        else if (Verson == "驿传") { }
                    }
                    else if (recStr == ":ledoff")
                    {
                        ledCon.Tag_Clear(0);
                        if (Verson == "上尚") ledCon.Tag_Clear(0);
                        else if (Verson == "驿传") yiChuan.RemoveAllJob(out str);
                    }
                    else if(recStr.StartsWith(":led&"))
                    {
                        // Takes the text after the first '&': ":led&7" gives "7" and code 7.
                        // Int16.Parse throws on non-numbers or on values outside -32768..32767,
                        // and the catch below logs it.
                        var str1=recStr.Split('&')[1];
                        var code = Int16.Parse(str1);
                        ledCon.Tag_Clear(code);
                        if (Verson == "上尚") ledCon.Tag_Clear(code);
                        else if (Verson == "驿传") yiChuan.RemoveJob(str1, out str);
                    }
                }
                else
                {
                    // "12_ABC" gives recCode "12" and codeEnd "ABC"; "12_A_B" keeps only "A". Text
                    // without '_' makes index [1] throw, and the catch logs it.
                    string recCode = recStr.Split('_')[0];
                    string codeEnd = recStr.Split('_')[1];

                    // The code is stored before it is parsed, so a non-numeric code still lands in
                    // IPTable even though the parse exception skips the display call.
                    if (!IPTable.ContainsKey(ip))
                    {
                        IPTable.TryAdd(ip, recCode);
                    }
                    else
                    {
                        IPTable[ip] = recCode;
                    }
                    Int16 iRecCode = Int16.Parse(recCode); //设置灯条编号
                    if (Verson == "上尚") ledCon.Tag_SetStr(iRecCode, codeEnd);
                    else if(Verson == "驿传") yiChuan.DisplayJob(recCode,codeEnd,out str);
                }
                // Only the YiChuan calls fill str through their out parameter, so in the ledCon
                // mode this line never logs.
                if (!string.IsNullOrWhiteSpace(str))
                {
                    AddRunningInfo(string.Format("传送LED控制命令{0}|{1}", str, ip.ToString()));
                }
                if (debug) AddRunningInfo(string.Format("传送LED控制命令{0}|{1}", recStr, ip.ToString()));
        }
            catch (Exception ex)
            {
                AddRunningInfo("SetLedNum:" + ex.Message);
            }
        }


        /// <summary>
        /// Delegate used to call AddRunningInfo again on the UI thread.
        /// </summary>
        private delegate void AddRunInfo(string message);
        /// <summary>
        /// Callable from any thread: off the UI thread it uses the synchronous Invoke, so the
        /// calling thread waits until the line is added.
        /// </summary>
        private void AddRunningInfo(string message)
        {
            if (this.lstRunningInfo.InvokeRequired)
            {
                this.Invoke(new AddRunInfo(AddRunningInfo), new object[] { message });
            }
            else
            {
                message = DateTime.Now.ToString() + "\t" + message;
                this.lstRunningInfo.BeginUpdate();
                // Newest entries go first; when the 101st entry is inserted, the oldest sits at
                // index 100 and is removed, which keeps 100 lines.
                this.lstRunningInfo.Items.Insert(0, message);
                if (this.lstRunningInfo.Items.Count > 100)
                {
                    this.lstRunningInfo.Items.RemoveAt(100);
                }
                this.lstRunningInfo.EndUpdate();
            }
        }

        private void FrmMain_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Stop is enabled only while the service runs. The tray Exit item calls Close, so the
            // same check applies to it.
            if (tsButStop.Enabled)
            {
                ShowMsgbox.Show("服务开启时不允许退出程序！", "提示", MessageBoxButtons.OK, MessageBoxIcon.Error, true);
                e.Cancel = true;
            }
        }
        /// <summary>
        /// Also called from FrmMain_FormClosed and from the tray Stop item.
        /// </summary>
        private void tsButStop_Click(object sender, EventArgs e)
        {
            try
            {
                if (svrThread != null && svrThread.IsAlive)
                {
                    try
                    {
                        // Shutdown throws on a listening socket that has no connection; the empty
                        // catch lets Dispose still run, and Dispose makes the thread's Accept fail
                        // before Abort.
                        serverSocket.Shutdown(SocketShutdown.Both);

                    }
                    catch { }
                    serverSocket.Dispose();
                    svrThread.Abort();
                    svrThread = null;
                }
                if (Verson == "驿传" && yiChuan != null)
                {
                    yiChuan.Close();
                    yiChuan = null;
                }
                // Runs even when nothing was running, so stop always returns the UI to the stopped
                // state.
                SetUIBut(false);
                AddRunningInfo("服务已停止");
            }
            catch (Exception ex)
            {
                AddRunningInfo("tsButStop_Click:" + ex.Message);
            }
        }

        /// <summary>
        /// Runs every 20 ms on the UI thread and takes at most one button signal from the active
        /// backend. It hands the signal to SendSocketClient on a pool task, so the network wait
        /// does not freeze the form.
        /// </summary>
        private void timeListenLEDBut_Tick(object sender, EventArgs e)
        {
            try
            {
                String rData ="";
                if (Verson == "上尚")
                {
                    // A result of zero or less means no signal this tick.
                    if (ledCon.Tag_RcvDate(0, ref rData) <= 0)
                    {
                        return;
                    }
                }
                else if (Verson == "驿传")
                {
                    
                    // On an empty queue TryDequeue sets rData to null, and the check below
                    // returns.
                    YiChuanAddress.TryDequeue(out rData);
                    if (string.IsNullOrWhiteSpace(rData))
                    {
                        return;
                    }
                }
                else
                {
                    return;
                }
                AddRunningInfo(string.Format("灭灯{0}|{1}", rData, "收到信号"));
                Task.Factory.StartNew(() =>
                {
                    SendSocketClient(rData);
                });
            }
            catch (Exception ex)
            {

                AddRunningInfo("timeListenLEDBut_Tick:" + ex.Message);
            }

        }
        /// <summary>
        /// Finds the client that last sent this code and logs any code held by more than one IP. It
        /// then connects to that IP on ClientPort, sends the code, reads one reply and closes.
        /// </summary>
        private void SendSocketClient(string rData)
        {


            IPAddress selectedIp = null;
            Socket socketClient = null;
            try
            {
                //根据按键,找到对应的IPAddress地址
                foreach (var kv in IPTable)
                {
                    // The first match wins; ConcurrentDictionary gives no defined order, so when
                    // several IPs hold the code, any one of them may be chosen.
                    if (kv.Value == rData)
                    {
                        selectedIp = kv.Key;
                        break;
                    }
                }
                // Example: IPTable {A:"3", B:"3", C:"4"} gives productList ["3","4"] and dicCLear
                // {"3":2}, logged once with A and B appended to t one after the other.
                List<string> CollectionList = IPTable.Values.ToList();
                List<string> productList = CollectionList.GroupBy(d => d).Select(d => d.Key).ToList();
                Dictionary<string, int> dicCLear = new Dictionary<string, int>();
                foreach (var item in productList)
                {
                    var i = CollectionList.Count(d => d == item);
                    if (i > 1)
                        dicCLear.Add(item, i);
                }
                if (dicCLear.Count > 0)
                {
                    foreach (var item in dicCLear)
                    {
                        string t = "";

                        foreach (var iptableitem in IPTable)
                        {
                            if (iptableitem.Value == item.Key)
                            {
                                t += iptableitem.Key.ToString();
                            }
                        }
                        AddRunningInfo(string.Format("地址为{0}的电子标签具有{1}个,地址分别是{2}", item.Key, item.Value, t));
                    }
                }

                // With no match selectedIp is still null; the IPEndPoint constructor throws and
                // the general catch logs the error.
                IPEndPoint point = new IPEndPoint(selectedIp, ClientPort);
                socketClient = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                socketClient.Connect(point);
                if (socketClient.Connected)
                {
                    byte[] buffu = Encoding.Unicode.GetBytes(rData);
                    if (socketClient != null)
                    {
                        socketClient.Send(buffu);
                        if (debug) AddRunningInfo(string.Format("发送【{0}】按键:【{1}】", point.Address.ToString(), rData));
                    }
                    byte[] beiff = new byte[1024];
                    // A single Receive reads up to 1024 bytes of reply, which are decoded and
                    // stripped the same way as incoming messages.
                    socketClient.Receive(beiff);
                    string recStr = Encoding.Unicode.GetString(beiff);
                    recStr = recStr.Replace("\0", "");
                    if (debug) AddRunningInfo(string.Format("接收【{0}】回复:【{1}】", socketClient.RemoteEndPoint.ToString(), recStr));
                    socketClient.Close();
                }

            }
            catch (SocketException ex)
            {
                this.AddRunningInfo("SendSocketClient：" + ex.Message + " IP:" + selectedIp.ToString());
            }
            catch (Exception ex)
            {

                AddRunningInfo("SendSocketClient：" + ex.Message);
            }
            finally
            {
                // Closes the socket on paths where an exception skipped the Close above.
                socketClient?.Close();
            }
        }

        /// <summary>
        /// The order matters: registration sets the title, then the INI settings, IP list, driver
        /// and tray icon are prepared before the optional auto start, which needs all of them.
        /// </summary>
        private void FrmMain_Load(object sender, EventArgs e)
        {
            try
            {
                string v = Assembly.GetExecutingAssembly().GetName().Version.ToString();
                tsslVerson.Text = "版本:" + v;
                if (CheckReg())
                {
                    if (reginfo.out_isRegForever)
                    {
                        this.Text = string.Format("{0} 【正式注册】 - {1}", this.Text, reginfo.in_dwmch);
                    }
                    else
                    {
                        this.Text = string.Format("{0} 【试用注册 截止日期{1}】", this.Text, reginfo.out_endDate);
                        // A trial registration with 5 or fewer days left shows a warning.
                        if (reginfo.out_days <= 5)
                        {
                            ShowMsgbox.Show(string.Format("软件还有{0}天到期，请尽快联系注册!", reginfo.out_days.ToString()),
                                "警告", MessageBoxButtons.OK, MessageBoxIcon.Information, true);
                        }
                    }
                }
                else
                {
                    this.Text = string.Format("{0} 【系统未注册】", this.Text);
                    ShowMsgbox.Show(reginfo.out_Msg, "注册提示", MessageBoxButtons.OK, MessageBoxIcon.Information, true);
                    tsButBegin.Enabled = false;
                    tsButStop.Enabled = false;
                }

                // int.Parse throws on a non-numeric INI value; the catch logs it and the rest of
                // loading, including SetUIBut and auto start, is skipped.
                ServerPort = int.Parse(ini.ReadValue("服务器设置", "服务器接收端口", "6000"));
                ClientPort = int.Parse(ini.ReadValue("服务器设置", "发送客户端端口", "6001"));
                HttpPort = ini.ReadValue("服务器设置", "驿传接收端口", "6003");
                Verson = ini.ReadValue("标签版本", "版本", "上尚");
                ServerIP = ini.ReadValue("服务器设置", "服务器IP", "");
                string name = Dns.GetHostName();
                IPHostEntry ipHost = Dns.GetHostEntry(name);
                string[] IP = new string[ipHost.AddressList.Length];
                int i = 0;
                tsCobIP.Items.Clear();
                foreach (IPAddress ip in ipHost.AddressList)
                {
                    // Only IPv4 addresses are listed, matching the InterNetwork listener socket.
                    if (ip.AddressFamily == AddressFamily.InterNetwork)
                    {
                        tsCobIP.Items.Add(ip.ToString());
                        i++;
                    }
                }
                // An empty saved IP selects the first listed address; if there is no IPv4 address,
                // SelectedIndex 0 throws and the rest of loading is skipped.
                if ("" == ServerIP)
                {
                    tsCobIP.SelectedIndex = 0;
                    ServerIP = this.tsCobIP.Text;
                }
                else
                {
                    tsCobIP.Text = ServerIP;
                }

               // Only the ledCon mode opens the driver; a result of zero or less is reported, but
               // loading continues.
               if(Verson == "上尚") if ((ledCon.Dap_Open() <= 0))
                {
                    ShowMsgbox.Show("控制器打开失败！");
                }
                ntfIconMain.Text = this.Text;
                ntfIconMain.Icon = this.Icon;
                ntfIconMain.Visible = true;
                SetUIBut(false);
                // Only the value "1" turns a flag on.
                debug = ini.ReadValue("服务器设置", "调试", "0") == "1" ? true : false;
                bool autoStart = ini.ReadValue("服务器设置", "自动运行", "0") == "1" ? true : false;
                tsTxtCommand.Visible = debug;
                if (debug)
                {
                    ini.WriteValue("服务器设置", "调试", "off");
                }
                if (autoStart)
                {
                    ntfIconMain.BalloonTipIcon = ToolTipIcon.Info;
                    ntfIconMain.BalloonTipText = this.Text +" 自动运行在右下角！";
                    ntfIconMain.BalloonTipTitle = "提示";
                    ntfIconMain.ShowBalloonTip(2000);
                    tsButBegin_Click(null, null);
                    // Minimizing fires FrmMain_Resize, which hides the window to the tray.
                    WindowState = FormWindowState.Minimized;
                    ShowInTaskbar = false;
                }
            }
            catch (Exception ex)
            {
                AddRunningInfo(ex.Message);
            }
        }
        /// <summary>
        /// CheckReg fills it; later code reads its message, its permanent-or-trial flag, the end
        /// date, the days left and the registered name.
        /// </summary>
        private SKControlDll.regStrInfo reginfo = new SKControlDll.regStrInfo();
        /// <summary>
        /// Sets the two input fields and lets the library fill the rest; any exception counts as
        /// unregistered.
        /// </summary>
        private bool CheckReg()
        {
            try
            {
                //in_chanph 为软件版本，in_mid为开发人员代码
                reginfo.in_chanph = "2.0";
                reginfo.in_mid = "DPS";
                if (SKControlDll.Reg.CheckReg(ref reginfo))
                {
                    return true;
                }
                return false;
            }
            catch (Exception ex)
            {
                ShowMsgbox.Show(ex.Message);
                return false;
            }
        }

        private void tsButClear_Click(object sender, EventArgs e)
        {
            lstRunningInfo.Items.Clear();
        }

        private void tsTxtCommand_KeyDown(object sender, KeyEventArgs e)
        {
            // Enter sends the text down the same path as a network message, as if it came from
            // ServerIP, so IPTable records that address.
            if (e.KeyCode == Keys.Enter)
            {
                SetLedNum(tsTxtCommand.Text, IPAddress.Parse(ServerIP));
            }
        }

        private void ntfIconMain_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            // Brings the window back from the tray; the Show menu item reuses this handler.
            Show();
            WindowState = FormWindowState.Normal;
            ShowInTaskbar = true;
        }

        private void FrmMain_Resize(object sender, EventArgs e)
        {
            // Hiding leaves the tray icon as the only way back to the window.
            if (WindowState == FormWindowState.Minimized)
            {
                ntfIconMain.Visible = true;
                this.Hide();
            }
        }

        private void 显示ToolStripMenuItem_Click(object sender, EventArgs e)
        {
            ntfIconMain_MouseDoubleClick(null, null);
        }

        private void 开始ToolStripMenuItem_Click(object sender, EventArgs e)
        {
            tsButBegin_Click(null, null);
        }

        private void 停止ToolStripMenuItem_Click(object sender, EventArgs e)
        {
            tsButStop_Click(null, null);
        }

        private void 退出程序ToolStripMenuItem_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        private void 关于ToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Builds the text from the window title, the assembly version and the product version.
            string str = "";
            str += this.Text + "\t设计：WZQ QQ10000001\r\n";
            str += "程序集版本：" + Assembly.GetExecutingAssembly().GetName().Version.ToString() + "\n";
            str += "文件版本：" + Application.ProductVersion + "\n";

            MessageBox.Show(null, str, "提示", MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        private void FrmMain_FormClosed(object sender, FormClosedEventArgs e)
        {
            try
            {
                // Stops the service, the timer and the driver, and hides the tray icon. Cleanup
                // errors are ignored, so Environment.Exit always runs and ends the process with
                // its remaining threads.
                tsButStop_Click(null, null);
                this.timeListenLEDBut.Stop();
                if(Verson == "上尚") ledCon.Dap_Close();
                ntfIconMain.Visible = false;
            }
            catch { }
            Environment.Exit(0);
        }
    }
}
