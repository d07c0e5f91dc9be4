/*
 * Runs a registration service console. On load it builds a machine ID and reads the encrypted
 * local registration file; if that fails, it builds fresh registration info from the database. It
 * then checks that info online against a remote registration server and opens a TCP listener that
 * answers client queries about module registration. The static rsInfo is the shared registration
 * state: GetRegInfo and CreateDesFile move it to and from a DES-encrypted file through a temporary
 * file named "Tmp", and CheckWebReg replaces it when the server replies Success. A one-second
 * timer calls SetTaskBar, which re-checks registration through ClassCkReg.CheckReg and triggers
 * the stop button when the check fails. Each accepted client gets its own ReceiveMessage loop,
 * which encrypts its reply with a per-module key taken from keyOldNew.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Newtonsoft.Json;
using GarbeLia.MDIFrom;
using RegServerControl;
using LEDControlDao;
using SocketServer;

namespace GarbeLia
{
    public partial class FrmMdiMain : Form
    {
        #region 变量
        /// <summary>
        /// Runs ListenClientConnect. Null or not alive means no listener is running, which
        /// tsButBegin_Click checks so it does not start a second one; tsButStop_Click aborts it and
        /// sets it back to null.
        /// </summary>
        private Thread svrThread;              //TCP服务线程
        /// <summary>
        /// Listening socket bound in tsButBegin_Click. Closing it in tsButStop_Click makes the
        /// blocked Accept in the listener thread throw, so the thread leaves its loop.
        /// </summary>
        private Socket serverSocket;
        /// <summary>
        /// Set in FrmMdiMain_Load from Computer.CreateSysID. It is copied back into rsInfo.In_mid
        /// after each Success reply, because that reply replaces rsInfo as a whole.
        /// </summary>
        public static string sysID = "";            //系统编号
        /// <summary>
        /// Read and written on the UI thread and read by client threads; ReceiveMessage works on
        /// the result of TransClass.Trans(rsInfo) instead of editing this object directly.
        /// </summary>
        public static RegStrInfo rsInfo = null;          //系统注册信息类
        /// <summary>
        /// The initial 6006 is overwritten by GetServerIP from the INI port key (default 6000), and
        /// again after the settings dialog closes.
        /// </summary>
        private int ServerPort = 6006;    //当前端口
        private string ServerIP = "127.0.0.1";   //服务器IP
        public static string regName = "SKWmsInfo.Dll";
        /// <summary>
        /// Static INI accessor in the startup folder, so the static methods and the instance
        /// handlers share one settings file.
        /// </summary>
        public static IniReadorWrite ini = new IniReadorWrite(Application.StartupPath + "/WmsRegServerSet.INI");
        /// <summary>
        /// Two DES keys chosen per module: a NewOld flag of true selects secondKey, false selects
        /// firstKey (see keyOldNew).
        /// </summary>
        private string firstKey = @"<FIRST_DES_KEY>";
        private string secondKey = "<SECOND_DES_KEY>";
        /// <summary>
        /// Per-module-code (Mkbh) key flags. They are persisted as JSON under section DESKey, key
        /// Key, loaded in FrmMdiMain_Load and edited in tsmNewKey_Click.
        /// </summary>
        private static List<NewOrOld> NewOrOld = new List<NewOrOld>();
        /// <summary>
        /// Maps a module remark to its DES key. ReceiveMessage indexes it with the remark sent by
        /// the client; a remark not in the map throws, and the client gets the fixed fallback
        /// reply.
        /// </summary>
        private static Dictionary<string, string> keyOldNew = new Dictionary<string, string>();
        /// <summary>
        /// Read once at construction; used as rsInfo.IP only when FrmMdiMain_Load has to build
        /// rsInfo from scratch.
        /// </summary>
        private string sendIP = ini.ReadValue("系统设置", "注册服务器IP", "203.0.113.10");
        private static string publicKey = @"BgIAAACkAABSU0ExAAQAAAEAAQBJUmCqiSSIqpTq3Os26mHV7AyvWC53lH8D0XdVthKSYU3ex48v7WtiCIXPGZk60JPtWQlWsF5AocOiBUi/eLsLBCTDhZeAIVIx1EUrRVEYkCZHLi06704XL8O+hUefpWRW5GxL4zRuJo7TyfhDH/oKk9ngBSd3MG+K+orL3PV5wQ==";
        /// <summary>
        /// Stamp written when the registration dialog closes and restored in FrmMdiMain_Load;
        /// SetTaskBar runs its per-minute online check only when this parses as a date.
        /// </summary>
        private string firstRegDate = "";
        /// <summary>
        /// Starts at 2 * 7 = 14 and is replaced by rsInfo.Interval whenever GetRegInfo loads the
        /// local file.
        /// </summary>
        private static int sendInterval = 2 * 7;
        /// <summary>
        /// Signaled by the BeginConnect callback in SendReg. Being static, it is shared by every
        /// SendReg call, which is why each call resets it first.
        /// </summary>
        private static readonly ManualResetEvent TimeoutObject = new ManualResetEvent(false);
        #endregion

        #region 方法
        /// <summary>
        /// 加密连接
        /// </summary>
        /// <param name="info"></param>
        /// <returns></returns>
        public static RegStrInfo SendReg(RegStrInfo info)
        {
            // The registration server port is fixed at 6007 and does not depend on ServerPort.
            // info.IP must parse as an IP literal, otherwise IPAddress.Parse throws before the try
            // block is entered.
            IPEndPoint serverEndPoint = new IPEndPoint(IPAddress.Parse(info.IP), 6007);
            // The whole RegStrInfo, module list included, is sent as JSON.
            string context = JsonConvert.SerializeObject(info);
            try
            {
                // Reset so the wait below can only be satisfied by this attempt's callback and not
                // by one left over from an earlier call.
                TimeoutObject.Reset();
                Socket clientSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                // The callback runs whether the connect succeeded or failed and only sets the
                // event, so success is decided by clientSocket.Connected afterwards.
                clientSocket.BeginConnect(serverEndPoint, delegate (IAsyncResult result)
                {
                    TimeoutObject.Set();
                }, clientSocket);
                // Waits at most 5000 ms. A timeout or a failed connect falls through to return
                // null, which both callers treat as a network timeout.
                if (TimeoutObject.WaitOne(5000, false))
                {
                    if (clientSocket.Connected)
                    {
                        // Encoding.Unicode (UTF-16) is used in both directions, so the server must
                        // send and expect the same encoding.
                        byte[] stringToSend = System.Text.Encoding.Unicode.GetBytes(context);
                        if (clientSocket != null)
                        {
                            clientSocket.Send(stringToSend);
                        }
                        // A single Receive into a 10240-byte buffer, so the reply has to arrive in
                        // one read and fit in 5120 UTF-16 characters. Unfilled bytes stay zero and
                        // decode to '\0' characters, which are stripped on the next lines.
                        byte[] receiveBuffer = new byte[1024 * 10];
                        clientSocket.Receive(receiveBuffer);
                        var receiveString = System.Text.Encoding.Unicode.GetString(receiveBuffer);
                        receiveString = receiveString.Replace("\0", "");
                        clientSocket.Close();
                        // An empty or whitespace reply becomes null, the same result callers get
                        // for a timeout.
                        if (string.IsNullOrWhiteSpace(receiveString))
                            info = null;
                        else
                            info = JsonConvert.DeserializeObject<RegStrInfo>(receiveString);
                        return info;
                    }
                }
                return null;
            }
            catch (Exception ex)
            {
                // Exceptions reach the caller; CheckWebReg and tsmCheckRegister_Click catch them
                // and show a message box.
                throw ex;
            }
        }
        /// <summary>
        /// Connection string built in FrmMdiMain_Load. It is used to read module data and is also
        /// returned to SKWMS clients in ReceiveMessage.
        /// </summary>
        public static string strDb = "";
        /// <summary>
        /// 创建DES本地文件
        /// </summary>
        /// <param name="outFile">输出文件名</param>
        public static void CreateDesFile(string outFile)
        {
            try
            {
                // Writes rsInfo as plain JSON to "Tmp" in the current directory, overwriting any
                // existing file, and then encrypts it into outFile. GetRegInfo decrypts with the
                // same file name and key, so the two methods must keep key and format matched.
                using (StreamWriter writer = new StreamWriter("Tmp", false, Encoding.UTF8))
                {
                    //存储 
                    writer.Write(JsonConvert.SerializeObject(rsInfo));
                }
                DESFileClass.EncryptFile("Tmp", outFile, "<DES_FILE_KEY>");
            }
            catch (Exception err)
            {
                // The "DesFile:" prefix marks where the message came from when callers show it.
                throw new Exception("DesFile:" + err.Message);
            }
            finally
            {
                // Runs whether or not encryption succeeded, so the plaintext copy does not stay on
                // disk; FileInfo.Delete does nothing if the file is missing.
                FileInfo tmpFile = new FileInfo("Tmp");

                tmpFile.Delete();
            }
        }
        public FrmMdiMain()
        {
            InitializeComponent();
            // These sizes override the 685 x 306 client size set by the designer.
            this.Width = 900;
            this.Height = 500;
            this.WindowState = FormWindowState.Normal;      // 窗体显示方式为普通窗体
            this.StartPosition = FormStartPosition.CenterScreen;  // 窗体位置为居中
        }

        private void SetText()
        {
            // Resets the base title before appending, so repeated calls do not stack the unit
            // name. It reads rsInfo.In_dwmch, so rsInfo must be set first.
            this.Text = "示例注册服务控制台";
            this.Text = string.Format("{0} 【{1}】", this.Text, rsInfo.In_dwmch);
        }
        /// <summary>
        /// 工具栏选择改变时触发的事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ToolBarToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // With CheckOnClick, Checked has already flipped when Click fires, so visibility
            // follows the new state.
            this.toolStrip.Visible = this.toolBarToolStripMenuItem.Checked;
        }

        /// <summary>
        /// 状态栏选择改变时触发的事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void StatusBarToolStripMenuItem_Click(object sender, EventArgs e)
        {
            this.statusStripMain.Visible = this.statusBarToolStripMenuItem.Checked;
        }


        /// <summary>
        /// 层叠窗口事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CascadeToolStripMenuItem_Click(object sender, EventArgs e)
        {
            this.LayoutMdi(MdiLayout.Cascade);
        }

        /// <summary>
        /// 将子窗口垂直平铺
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TileVerticalToolStripMenuItem_Click(object sender, EventArgs e)
        {
            this.LayoutMdi(MdiLayout.TileVertical);
        }

        /// <summary>
        /// 将子窗口水平平铺
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TileHorizontalToolStripMenuItem_Click(object sender, EventArgs e)
        {
            this.LayoutMdi(MdiLayout.TileHorizontal);
        }

        /// <summary>
        /// 关闭所有子窗口
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CloseAllToolStripMenuItem_Click(object sender, EventArgs e)
        {
            foreach (Form childForm in MdiChildren)
            {
                childForm.Close();
            }
        }

        /// <summary>
        /// 排列图标
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ArrangeIconsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            LayoutMdi(MdiLayout.ArrangeIcons);
        }

        private void 设置ToolStripMenuItem_Click(object sender, EventArgs e)
        {
            FrmSysSet frmSet = new FrmSysSet()
            {
                AutoSizeMode = AutoSizeMode.GrowAndShrink,
                Icon = this.Icon,
                MaximizeBox = false,
                MinimizeBox = false,
                FormBorderStyle = FormBorderStyle.FixedSingle,
                ShowInTaskbar = false,
                StartPosition = FormStartPosition.CenterScreen
            };
            frmSet.ShowDialog();
            // Re-reads the port however the dialog was closed; a non-numeric value throws
            // FormatException. A listener that is already running stays bound to the old port
            // until it is stopped and started again.
            this.ServerPort = int.Parse(ini.ReadValue("系统设置", "端口", "6000"));
        }

        private void 产品注册ToolStripMenuItem_Click(object sender, EventArgs e)
        {
            try
            {
                FrmReg frmReg = new FrmReg()
                {
                    AutoSizeMode = AutoSizeMode.GrowAndShrink,
                    FormBorderStyle = FormBorderStyle.FixedSingle,
                    Icon = this.Icon,
                    MaximizeBox = false,
                    MinimizeBox = false,
                    ShowInTaskbar = false,
                    StartPosition =  FormStartPosition.CenterScreen
                };
                frmReg.ShowDialog();
                // Stamped whenever the dialog closes, cancelled or not. A parseable stamp turns on
                // the per-minute online check in SetTaskBar.
                firstRegDate = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                ini.WriteValue("RegDate", "Date", firstRegDate);
                SetText();
                // Refreshes the title and the product list from the current rsInfo.
                BindRegProduct();
            }
            catch (Exception ex)
            {
                ShowMsgbox.Show(ex.Message);
            }
        }

        /// <summary>
        /// 窗体载入时执行，这里用于启动服务
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void FrmMdiMain_Load(object sender, EventArgs e)
        {
            try
            {
                try
                {
                    // An empty ID or an exception requests Close, after which the rest of Load
                    // still runs in this handler.
                    sysID = Computer.CreateSysID();
                    if (string.IsNullOrEmpty(sysID))
                    {
                        ShowMsgbox.Show("系统环境有故障，无法启动程序，请联系管理员解决QQ10000000！");
                        Close();
                    }
                }
                catch (Exception err)
                {
                    ShowMsgbox.Show(err.Message);
                    Close();
                }
                try
                {
                    // Builds the SQL connection string from the INI setting section, decoding the
                    // stored password with EncryptionDecryption.decode. Any failure is swallowed
                    // and strDb keeps its previous value, initially empty.
                    strDb = "Data Source=" + ini.ReadValue("setting", "ip", ".") + ";Initial Catalog=" + ini.ReadValue("setting", "database", ".") +
                        ";Persist Security Info=True;User ID=" + ini.ReadValue("setting", "userid", ".") + ";Password=" + EncryptionDecryption.decode(ini.ReadValue("setting", "pwd", ".")) +
                        ";Min Pool Size=1;";
                }
                catch { }

                // Fallback when the local file is missing or cannot be decrypted or parsed: rsInfo
                // gets its module list from the database. If the database fails too, rsInfo is
                // built without a module list, which BindRegProduct treats as empty.
                if (!GetRegInfo(regName))
                {
                    try
                    {
                        rsInfo = new RegStrInfo
                        {
                            In_mid = sysID,
                            DtRegInfo = RegStrInfo.GetDataInfo(strDb),
                            IP = sendIP
                        };
                    }
                    catch (Exception err)
                    {
                        MessageBox.Show("数据库连接异常" + err.Message);
                        rsInfo = new RegStrInfo
                        {
                            In_mid = sysID,
                            IP = sendIP
                        };
                    }
                }

                // Order matters here. SetText needs rsInfo, CheckWebReg may replace rsInfo, and
                // SetTaskBar draws the first status update now rather than at the first timer
                // tick.
                SetText();

                CheckWebReg();

                SetTaskBar();

                SetNtficonMain();

                this.BackColor = Color.FromArgb(255, 255, 250);
                lstRunningInfo.BackColor = BackColor;
                lstRunningInfo.Dock = DockStyle.Fill;
                BindRegProduct();
                SetMdiColor();
                // An empty stored value seeds one entry per database module with NewOld true,
                // which selects secondKey. Otherwise the stored JSON is parsed. A remark or module
                // code that appears twice makes Dictionary.Add throw.
                var oldNewKey = ini.ReadValue("DESKey", "Key", "New");
                if (string.IsNullOrWhiteSpace(oldNewKey))
                {
                    try
                    {
                        List<DataInfo> dataInfos = RegStrInfo.GetDataInfo(strDb);
                        dataInfos.ForEach(delegate (DataInfo d)
                        {
                            NewOrOld.Add(new NewOrOld() { Mkbh = d.Remark, NewOld = true });
                            keyOldNew.Add(d.Remark, secondKey);
                        });
                    }
                    catch (Exception err)
                    {
                        MessageBox.Show("数据库连接异常" + err.Message);
                    }
                }
                else
                {
                    NewOrOld = JsonConvert.DeserializeObject<List<NewOrOld>>(oldNewKey);
                    NewOrOld.ForEach(delegate (NewOrOld d)
                    {
                        keyOldNew.Add(d.Mkbh, d.NewOld ? secondKey : firstKey);
                    });
                }
                // Restores the registration stamp that 产品注册ToolStripMenuItem_Click saved.
                firstRegDate = ini.ReadValue("RegDate", "Date", "");
                GetServerIP();
                // Starts the service automatically. Any exception earlier in Load goes to the
                // outer catch and skips this step.
                tsButBegin_Click(null, null);
            }
            catch (Exception err)
            {
                ShowMsgbox.Show(err.Message);
            }
        }

        /// <summary>
        /// 获取服务器ip
        /// </summary>
        private void GetServerIP()
        {
            // The port must be numeric, or int.Parse throws.
            ServerPort = int.Parse(ini.ReadValue("系统设置", "端口", "6000"));
            ServerIP = ini.ReadValue("系统设置", "服务器IP", "");
            // Resolves this host's addresses; only IPv4 entries are offered in the combo box
            // because the listener socket is InterNetwork.
            string hostname = Dns.GetHostName();	//获取主机名称
            IPHostEntry localhost = Dns.GetHostEntry(hostname);		//解析主机IP地址
            string[] aryLocalAddr = new string[localhost.AddressList.Length];
            var ipCount = 0;
            tsCobIP.Items.Clear();
            foreach (IPAddress addr in localhost.AddressList)
            {
                if (addr.AddressFamily == AddressFamily.InterNetwork)
                {
                    tsCobIP.Items.Add(addr.ToString());
                    ipCount++;
                }
            }
            // With no saved IP the first IPv4 address is selected, and SelectedIndex = 0 throws if
            // there is none. A saved IP is shown as text even when it is not in the list.
            if ("" == ServerIP)
            {
                tsCobIP.SelectedIndex = 0;
                ServerIP = tsCobIP.Text;
            }
            else
                tsCobIP.Text = ServerIP;
        }

        /// <summary>
        /// Delegate used to re-enter AddRunningInfo on the UI thread.
        /// </summary>
        private delegate void AddRunInfo(string message);
        /// <summary>
        /// 在运行信息列表中追加一条信息提示
        /// </summary>
        /// <param name="message"></param>
        private void AddRunningInfo(string message)
        {
            // Listener and client threads call this method; Invoke is synchronous, so the calling
            // thread waits until the UI thread has added the line.
            if (lstRunningInfo.InvokeRequired)
            {
                AddRunInfo addInfo = AddRunningInfo;
                this.Invoke(addInfo, message);
            }
            else
            {
                // The log file gets the message before the timestamp is prefixed.
                WriteLog.Write(message);
                message = DateTime.Now.ToString() + "\t" + message;
                lstRunningInfo.BeginUpdate();
                // Newest entries go to the top and the list is capped at 100: inserting the 101st
                // entry removes index 100, the oldest.
                lstRunningInfo.Items.Insert(0, message);
                if (lstRunningInfo.Items.Count > 100)
                {
                    lstRunningInfo.Items.RemoveAt(100);
                }
                lstRunningInfo.EndUpdate();
            }
        }

        /// <summary>
        /// 托盘最小化
        /// </summary>
        private void SetNtficonMain()
        {
            ntfIconMain.Text = this.Text;
            ntfIconMain.Icon = this.Icon;
            ntfIconMain.Visible = true;
            ntfIconMain.BalloonTipIcon = ToolTipIcon.Info;
            ntfIconMain.BalloonTipText = this.Text + " 自动运行在右下角！";
            ntfIconMain.BalloonTipTitle = "提示";
            // An INI value of "1" starts the form minimized and hidden from the taskbar, and shows
            // the balloon for 2000 ms.
            var autoRun = ini.ReadValue("系统设置", "自动运行", "0") == "1";
            if (autoRun)
            {
                WindowState = FormWindowState.Minimized;
                ShowInTaskbar = false;
                ntfIconMain.ShowBalloonTip(2000);
            }
        }

        /// <summary>
        /// 设置MDI父窗体背景色
        /// </summary>
        private void SetMdiColor()
        {
            foreach (Control control in this.Controls)
            {
                // The as cast yields null for every control that is not an MdiClient, and the
                // resulting exception is swallowed, so only the MDI client area gets the color.
                MdiClient mdi = control as MdiClient;
                try
                {
                    mdi.BackColor = this.BackColor;
                }
                catch { }
            }
        }
        /// <summary>
        /// 绑定注册产品信息
        /// </summary>
        private void BindRegProduct()
        {
            lstProduct.Items.Clear();
            // A null rsInfo or module list leaves the list empty.
            if (rsInfo?.DtRegInfo == null)
            {
                return;
            }
            // Only modules whose State is "已购买" are shown.
            List<DataInfo> infos = rsInfo.DtRegInfo.Where(d => d.State == "已购买").ToList();
            if (infos.Count == 0)
            {
                return;
            }
            lstProduct.BeginUpdate();
            foreach (var info in infos)
            {
                // Subitem 0 is the item text, so the added strings land at indexes 1 (registration
                // date text), 2 (permanent flag or end date text) and 3 (days).
                // lstProduct_DrawItem reads them by these indexes, so the order must stay the
                // same.
                var item = new ListViewItem();
                item.Text = info.Mkmch;
                item.SubItems.AddRange(new string[] { "注册日期：" + info.Out_regDate, info.Out_isRegForever ? "正式注册" : "到期日期：" + info.Out_endDate, info.Out_days.ToString() });
                lstProduct.Items.Add(item);
            }
            lstProduct.EndUpdate();
        }
        /// <summary>
        /// 断网时
        /// </summary>
        private void UpdateDaysWhenDuanW()
        {
            foreach (var info in rsInfo.DtRegInfo)
            {
                // Offline grace period for purchased modules. One with 30 days left becomes 7
                // days, with an end date seven days from today; one with 5 days left is unchanged.
                // DtRegInfo must not be null here.
                if (info.Out_days > 7 && info.State == "已购买")
                {
                    info.Out_endDate = DateTime.Now.AddDays(7).ToString("yyyy-MM-dd");
                    info.Out_days = 7;
                }
            }
            // Saves the clamped values to the local file so they survive a restart.
            CreateDesFile(regName);
        }
        /// <summary>
        /// 网络登录注册
        /// </summary>
        private void CheckWebReg()
        {
            try
            {

                RegStrInfo richInfo = SendReg(rsInfo);
                if (richInfo == null)
                {
                    // No reply: rsInfo is checked against today's date, the offline clamp is
                    // applied and the result is saved.
                    AddRunningInfo("请求注册，网络链接超时，请重试！");
                    tslState.Text = "请求注册，网络链接超时，请重试！";
                    rsInfo.In_serverDate = DateTime.Now.ToString("yyyy-MM-dd");
                    ClassCkReg.CheckReg(ref rsInfo);
                    UpdateDaysWhenDuanW();
                    return;
                }
                if (richInfo.RetType == "Success")
                {
                    // The server reply replaces rsInfo as a whole; In_mid is restored and the
                    // local file is rewritten.
                    rsInfo = richInfo;
                    rsInfo.In_mid = sysID;
                    CreateDesFile(regName);
                    tslState.Text = "";
                }
                else if (richInfo.RetType == "Retry")
                {
                    // Retry only reports the message and keeps the current state.
                    AddRunningInfo(richInfo.Out_Msg);
                    tslState.Text = (richInfo.Out_Msg);
                }
                else if (richInfo.RetType == "Error")
                {
                    AddRunningInfo(richInfo.Out_Msg);
                    tslState.Text = (richInfo.Out_Msg);
                    // Sets every module's end date to yesterday, in memory only, because no file
                    // is written on this path.
                    rsInfo.DtRegInfo.ForEach(delegate (DataInfo d)
                    {
                        d.Out_endDate = DateTime.Now.AddDays(-1).ToString("yyyy-MM-dd");
                    });
                }
                else
                {
                    // Any other RetType is reported as waiting for approval.
                    AddRunningInfo("请求注册，等待审批中！");
                }
            }
            catch (Exception err)
            {
                // Because SetTaskBar calls this from the timer, a failure here shows a modal
                // message box from the timer handler.
                MessageBox.Show(err.Message);
            }
        }
        /// <summary>
        /// 设置状态栏
        /// </summary>
        private void SetTaskBar()
        {
            try
            {
                //注册判断
                if (DateTime.Now.Minute == 0)
                {
                    GetRegInfo(regName);
                    BindRegProduct();
                }
                DateTime outDate;
                // Only after the registration dialog has been used: on ticks whose second is 0,
                // roughly once a minute, it re-queries the server and re-checks locally.
                var okDate = DateTime.TryParse(firstRegDate, out outDate);
                if (okDate)
                {
                    if (DateTime.Now.Second == 0)
                    {
                        CheckWebReg();
                        rsInfo.In_serverDate = DateTime.Now.ToString("yyyy-MM-dd");
                        ClassCkReg.CheckReg(ref rsInfo);
                        BindRegProduct();
                    }
                }
                // flag stays false when rsInfo is null or the check fails; that triggers the stop
                // button and shuts the listener down.
                bool flag = false;
                if (rsInfo != null)
                {
                    rsInfo.In_serverDate = DateTime.Now.ToString("yyyy-MM-dd");
                    flag = ClassCkReg.CheckReg(ref rsInfo);
                }
                if (!flag)
                {
                    this.TsButStop.PerformClick();
                }
                // TsButBegin is enabled only while stopped (see SetUIBut), so its state decides
                // the status text.
                var sState = TsButBegin.Enabled ? "服务停止" : "服务运行中";
                tsLbl1.Text = string.Format("{0}【{1}:{2}】", sState, ServerIP, ServerPort);
                tsLbl4.Text = "运行版本：" + Application.ProductVersion + " " + DateTime.Now.ToString("MM-dd HH:mm:ss");
                tsLbl4.BorderSides = ToolStripStatusLabelBorderSides.Left;
            }
            catch (Exception err)
            {
                // Any error shows a message and turns the timer off, which stops status updates
                // and periodic checks until the program restarts.
                ShowMsgbox.Show(err.Message);
                timerBar.Enabled = false;
            }
        }
        /// <summary>
        /// 获取注册信息
        /// </summary>
        /// <param name="filename"></param>
        /// <returns></returns>
        public static bool GetRegInfo(string filename)
        {
            // A missing file returns false and leaves rsInfo unchanged.
            if (File.Exists(filename) == false)
            {
                return false;
            }

            try
            {
                // Same temporary name and key as CreateDesFile.
                DESFileClass.DecryptFile(filename, "Tmp", "<DES_FILE_KEY>");
                RegStrInfo regInfo;
                using (StreamReader reader = new StreamReader("Tmp", Encoding.UTF8))
                {
                    //读取对象
                    regInfo = JsonConvert.DeserializeObject<RegStrInfo>(reader.ReadToEnd());
                    // The check date is set to today and not kept from the file.
                    regInfo.In_serverDate = DateTime.Now.ToString("yyyy-MM-dd");
                }
                // Shared state is replaced only after a successful parse. Any failure, including a
                // null result from empty content, returns false and keeps the old rsInfo.
                rsInfo = regInfo;
                sendInterval = rsInfo.Interval;
                return true;
            }
            catch
            {
                return false;
            }
            finally
            {
                // Deletes the plaintext temporary file in every case.
                FileInfo tmpFile = new FileInfo("Tmp");

                tmpFile.Delete();
            }
        }

        /// <summary>
        /// 定时器，用于状态条中时间的执行
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TimerBar_Tick(object sender, EventArgs e)
        {
            // The designer enables this timer at 1000 ms, so SetTaskBar runs on the UI thread
            // about once a second.
            SetTaskBar();
        }
        #endregion

        #region 托盘事件处理

        private void NtfIconMain_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            // Brings the form back from the hidden state that FrmMain_Resize set.
            this.Show();
            this.WindowState = FormWindowState.Normal;
            this.ShowInTaskbar = true;
        }

        private void FrmMain_Resize(object sender, EventArgs e)
        {
            // Minimizing hides the form and leaves only the tray icon.
            if (WindowState == FormWindowState.Minimized)
            {
                ntfIconMain.Visible = true;
                this.Hide();
            }
        }

        private void 显示ToolStripMenuItem_Click(object sender, EventArgs e)
        {
            NtfIconMain_MouseDoubleClick(null, null);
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
            AboutToolStripMenuItem_Click(sender, e);
        }

        #endregion

        #region TCP协议方法

        /// <summary>
        /// 启动TCP服务监听
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void tsButBegin_Click(object sender, EventArgs e)
        {
            try
            {
                // Registration is re-checked before each start; on failure the start controls stay
                // enabled and nothing is bound. A null rsInfo throws here and is logged by the
                // catch.
                rsInfo.In_serverDate = DateTime.Now.ToString("yyyy-MM-dd");
                if (!ClassCkReg.CheckReg(ref rsInfo))
                {
                    AddRunningInfo("请正常注册后再启动服务！");
                    SetUIBut(false);
                    return;
                }
                // Guards against binding a second listener while the thread is alive.
                if (svrThread == null || !(svrThread.IsAlive))
                {
                    //获取用户输入的服务器信息 
                    ServerIP = tsCobIP.Text;
                    // Saves the chosen address so GetServerIP selects it next time. The combo text
                    // must be an IPv4 literal or IPAddress.Parse throws.
                    ini.WriteValue("系统设置", "服务器IP", ServerIP);
                    //根据IP和port构造出一个网络节点
                    //服务器只要根据这个网络节点进行监听即可
                    IPEndPoint point = new IPEndPoint(IPAddress.Parse(ServerIP), ServerPort);
                    //创建Socket对象
                    serverSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                    //绑定网络节点
                    serverSocket.Bind(point);
                    //开始监听
                    serverSocket.Listen(0);

                    //负责监听客户端的线程:创建一个监听线程 
                    svrThread = new Thread(ListenClientConnect);
                    //启动线程   
                    svrThread.Start();

                    AddRunningInfo("服务监听已启动[" + point.ToString() + "]");
                }
                // The UI is switched to the running state even when a listener was already
                // running.
                SetUIBut(true);
            }
            catch (Exception err)
            {
                AddRunningInfo("tsButBegin_Click:" + err.Message);
            }
        }

        /// <summary>
        /// 监听客户端的连接
        /// </summary>
        private void ListenClientConnect()
        {
            // Loops until Accept throws; closing serverSocket in tsButStop_Click produces that
            // exception.
            while (true)
            {
                try
                {
                    //开始监听 
                    Socket ListenSocket = serverSocket.Accept();
                    //客户端连接之后，将连接对象传入监听方法   
                    Action receive = () => ReceiveMessage(ListenSocket);
                    // Each client is handled on a thread-pool thread through the delegate's
                    // BeginInvoke, so the next Accept does not wait for it.
                    receive.BeginInvoke(null, null);
                    AddRunningInfo("客户端连接[" + ListenSocket.RemoteEndPoint.ToString() + "]");
                }
                catch (SocketException err)
                {
                    // 10054 is the Winsock connection-reset code and is not logged; any socket
                    // error still ends the listener.
                    if (err.ErrorCode != 10054)
                        AddRunningInfo("ListenClientConnectSocketException:" + err.Message);
                    return;
                }
                catch (Exception ex)
                {
                    //线程终止异常，不发送
                    if (ex.Message != "正在中止线程。")
                    {
                        AddRunningInfo("ListenClientConnect:" + ex.Message);
                    }
                    return;
                }
            }
        }

        /// <summary>
        /// 接收并应答客户端的消息
        /// </summary>
        private void ReceiveMessage(object clientSocket)
        {
            Socket ListenSocket = (Socket)clientSocket;
            
            while (true)
            {
                try
                {
                    // Each read takes up to 1024 bytes (512 UTF-16 characters), and a longer
                    // request is answered fragment by fragment. The whole buffer is decoded and
                    // the '\0' padding is stripped.
                    byte[] buffer = new byte[1024];
                    int receiveLengt = ListenSocket.Receive(buffer);
                    string receiveString = System.Text.Encoding.Unicode.GetString(buffer);
                    receiveString = receiveString.Replace("\0", "");
                    IPEndPoint point = (IPEndPoint)ListenSocket.RemoteEndPoint;
                    try
                    {
                        // Per-request edits such as In_serverDate are made on the result of
                        // TransClass.Trans(rsInfo).
                        RegStrInfo info = TransClass<RegStrInfo, RegStrInfo>.Trans(rsInfo);
                        // Expected request form is GetRegStr|client date|any|module remark. Field
                        // 1 becomes the check date and field 3 selects the module. Fewer than four
                        // fields throws, and the fixed fallback reply is sent.
                        String[] ss = receiveString.Split('|');
                        if (ss[0] == "GetRegStr")
                        {
                            info.In_serverDate = ss[1];
                            var remark = ss[3];
                            var isOk = ClassCkReg.CheckReg(ref info, remark);
                            var thisInfo = info.DtRegInfo.FirstOrDefault(d => d.Remark == remark);
                            // The reply fields are registration date, end date, permanent flag
                            // ("false" when the module is not found), message, days, unit name and
                            // check result. The SKWMS module also gets strDb as an eighth field.
                            if (remark == "SKWMS")
                            {
                                receiveString = string.Format("{0}|{1}|{2}|{3}|{4}|{5}|{6}|{7}", (thisInfo?.Out_regDate), (thisInfo?.Out_endDate), (thisInfo?.Out_isRegForever.ToString() ?? "false"),
                                info.Out_Msg, (thisInfo?.Out_days), (info.In_dwmch), (isOk.ToString()), strDb);
                            }
                            else
                            {
                                receiveString = string.Format("{0}|{1}|{2}|{3}|{4}|{5}|{6}", (thisInfo?.Out_regDate), (thisInfo?.Out_endDate), (thisInfo?.Out_isRegForever.ToString() ?? "false"),
                            info.Out_Msg, (thisInfo?.Out_days), (info.In_dwmch), (isOk.ToString()));
                            }
                            // Encrypted with the module's key from keyOldNew, so the client must
                            // use the key matching its NewOld flag.
                            receiveString = ClassDesPwd.DesEncrypt(receiveString, keyOldNew[remark]);
                        }
                        else
                        {
                            receiveString = "Server Say 66009393";
                        }
                    }
                    catch
                    {
                        receiveString = "Server Say 66009393";
                    }
                    // The reply is sent as UTF-16 to match the client's encoding.
                    ListenSocket.Send(Encoding.Unicode.GetBytes(receiveString));
                }
                catch (SocketException ex)
                {
                    if ((ex.ErrorCode > 10055) && (ex.ErrorCode < 10000))
                    {
                        AddRunningInfo("ReceiveMessageSocketException:" + ex.Message);
                    }
                    // Socket errors end this client's loop.
                    return;
                }
                catch (Exception ex)
                {
                    AddRunningInfo("ReceiveMessage:" + ex.Message);
                    // Other errors close the connection before leaving.
                    ListenSocket.Close();
                    return;
                }
            }
        }

        /// <summary>
        /// 设置服务启动或停止时相关按键的状态
        /// </summary>
        /// <param name="bType">true:监听中 false:监听关闭</param>
        private void SetUIBut(bool bType)
        {
            // true means running: stop controls enabled, and start controls and the IP combo
            // disabled. FormClosing and SetTaskBar read these Enabled flags as the running state.
            TsButStop.Enabled = bType;
            停止ToolStripMenuItem.Enabled = bType;
            TsButBegin.Enabled = !bType;
            tsCobIP.Enabled = !bType;
            开始ToolStripMenuItem.Enabled = !bType;
        }

        /// <summary>
        /// 停止TCP服务监听
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void tsButStop_Click(object sender, EventArgs e)
        {
            try
            {
                // The socket is closed first so the blocked Accept returns; then the thread is
                // aborted and set to null so the next start creates a fresh listener.
                if (svrThread != null && svrThread.IsAlive)
                {
                    try
                    {
                        serverSocket.Close();
                    }
                    catch { }
                    svrThread.Abort();
                    svrThread = null;
                }
                // Runs even when nothing was running, so the UI is reset and "stopped" is logged
                // each time.
                SetUIBut(false);
                AddRunningInfo("服务已停止");
            }
            catch (Exception ex)
            {
                AddRunningInfo("tsButStop_Click:" + ex.Message);
            }
        }

        #endregion

        #region 菜单事件处理

        /// <summary>
        /// 关于（展示帮助信息）
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void AboutToolStripMenuItem_Click(object sender, EventArgs e)
        {
            string aboutString = "";
            // Built from the window title, the assembly version and the product version.
            aboutString += this.Text + "\t设计：示例科技有限公司\r\n";
            aboutString = aboutString + "程序集版本：" + Assembly.GetExecutingAssembly().GetName().Version.ToString() + "\n";
            aboutString = aboutString + "文件版本：" + Application.ProductVersion + "\n";
            MessageBox.Show(null, aboutString, "提示", MessageBoxButtons.OK, MessageBoxIcon.Information, MessageBoxDefaultButton.Button1, 0);
        }

        #endregion


        #region 工具栏事件处理

        private void tsSetup_Click(object sender, EventArgs e)
        {
            设置ToolStripMenuItem_Click(sender, e);
        }

        private void tsReg_Click(object sender, EventArgs e)
        {
            产品注册ToolStripMenuItem_Click(sender, e);
        }

        private void FrmMdiMain_FormClosed(object sender, FormClosedEventArgs e)
        {
            try
            {
                // Stops the listener and hides the tray icon, then ends the process with
                // Environment.Exit, which also ends any client threads still running.
                tsButStop_Click(null, null);
                this.ntfIconMain.Visible = false;
            }
            catch { }
            Environment.Exit(0);
        }

        private void FrmMdiMain_FormClosing(object sender, FormClosingEventArgs e)
        {
            // While the service runs, every close request is cancelled, including the tray menu's
            // exit.
            if (TsButStop.Enabled)
            {
                ShowMsgbox.Show("服务开启时不允许退出程序！", "提示", MessageBoxButtons.OK, MessageBoxIcon.Stop, true);
                e.Cancel = true;
            }
        }

        private void 退出ToolStripMenuItem_Click(object sender, EventArgs e)
        {
            this.Close();
        }
        /// <summary>
        /// 清屏
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void tsClPrint_Click(object sender, EventArgs e)
        {
            // Clears only the on-screen list; WriteLog has already written each line.
            lstRunningInfo.Items.Clear();
        }

        private void 数据库设置SToolStripMenuItem_Click(object sender, EventArgs e)
        {
            FrmDataBaseIni frmIni = new FrmDataBaseIni();
            frmIni.ShowDialog();
        }

        private void tsmNewKey_Click(object sender, EventArgs e)
        {
            // The dialog gets a copy keyed by module code; a module code that appears twice would
            // make ToDictionary throw.
            FrmKeySet frmKeySet = new FrmKeySet { NewOrOld = NewOrOld.ToDictionary(d => d.Mkbh, d => d.NewOld) };
            frmKeySet.ShowDialog();

            if (frmKeySet.DialogResult == DialogResult.OK)
            {
                // Only codes already in NewOrOld are updated; other keys returned by the dialog
                // are ignored.
                foreach (var item in frmKeySet.NewOrOld)
                {
                    var f = NewOrOld.FirstOrDefault(d => d.Mkbh == item.Key);
                    if (f != null)
                        f.NewOld = item.Value;
                }
                // The indexer adds or replaces entries, so keyOldNew follows the edited flags at
                // once for later client requests.
                NewOrOld.ForEach(delegate (NewOrOld d)
                {
                    keyOldNew[d.Mkbh] = d.NewOld ? secondKey : firstKey;
                });
                // Persisted as JSON and read back by FrmMdiMain_Load on the next start.
                ini.WriteValue("DESKey", "Key", JsonConvert.SerializeObject(NewOrOld));
            }
        }
        /// <summary>
        /// 注册检查
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void tsmCheckRegister_Click(object sender, EventArgs e)
        {
            try
            {
                // RegType "Check" is set on the shared rsInfo and stays set for later CheckWebReg
                // calls unless a Success reply replaces rsInfo.
                rsInfo.RegType = "Check";
                RegStrInfo richInfo = SendReg(rsInfo);
                if (richInfo == null)
                {
                    // Offline handling like CheckWebReg, but the clamp is applied without a
                    // CheckReg call first, and the list is refreshed.
                    MessageBox.Show("请求注册，网络链接超时，请重试！");
                    UpdateDaysWhenDuanW();
                    BindRegProduct();
                    tslState.Text = "请求注册，网络链接超时，请重试！";
                    return;
                }
                if (richInfo.RetType == "Success")
                {
                    // Like the Success path in CheckWebReg, plus an immediate local check and a
                    // list refresh.
                    rsInfo = richInfo;
                    rsInfo.In_mid = sysID;
                    CreateDesFile(regName);
                    rsInfo.In_serverDate = DateTime.Now.ToString("yyyy-MM-dd");
                    ClassCkReg.CheckReg(ref rsInfo);
                    BindRegProduct();
                    tslState.Text = "";
                }
                else if (richInfo.RetType == "Retry")
                {
                    MessageBox.Show(richInfo.Out_Msg);
                    tslState.Text = (richInfo.Out_Msg);
                }
                else if (richInfo.RetType == "Error")
                {
                    // Unlike CheckWebReg, an Error reply here leaves the module end dates
                    // unchanged.
                    MessageBox.Show(richInfo.Out_Msg);
                    tslState.Text = (richInfo.Out_Msg);
                }
                else
                {
                    MessageBox.Show("等待审批中！");
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void lstProduct_DrawItem(object sender, DrawItemEventArgs e)
        {
            // Index -1 is passed when there is no item to draw.
            if (e.Index == -1)
            {
                return;
            }
            // Items come from BindRegProduct as ListViewItem; any other item type is skipped.
            ListViewItem item = lstProduct.Items[e.Index] as ListViewItem;
            if (item == null)
            {
                return;
            }
            var moduleName = item.Text;
            var regDateText = item.SubItems[1].Text;
            var endDateText = item.SubItems[2].Text;
            int days;
            // A non-numeric days text counts as 0 and is painted red.
            var okNum = int.TryParse(item.SubItems[3].Text, out days);
            if (!okNum)
                days = 0;
            Rectangle textRect = e.Bounds;
            // Background by days left: 0 or less is red, 1 to 3 (for example 2) is orange, and
            // more uses the default background.
            if (days <= 0)
            {
                e.Graphics.FillRectangle(Brushes.Red, textRect);
            }
            else if (days <= 3)
            {
                e.Graphics.FillRectangle(Brushes.Orange, textRect);
            }
            else
            {
                e.DrawBackground();
            }
            using (var font = new Font("宋体", 9))
            {
                e.Graphics.DrawString(moduleName, font, Brushes.Black, textRect.X, textRect.Y);
                e.Graphics.DrawString(regDateText, font, Brushes.Black, textRect.X, textRect.Y + 20);
                e.Graphics.DrawString(endDateText, font, Brushes.Black, textRect.X + 150, textRect.Y + 20);
            }
        }

        private void rSAToolStripMenuItem_Click(object sender, EventArgs e)
        {
            RSASample rsaSample = new RSASample();
            var pair = rsaSample.GetKeyPair1();
        }

        #endregion

    }
}
