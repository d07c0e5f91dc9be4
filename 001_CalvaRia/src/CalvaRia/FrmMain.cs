/*
 * Main MDI window of an electronic-tag controller that runs picking (Jh, JPS) and sowing (Bz, DPS)
 * work through one shared LightTaskHelper. On load it reads plain files in the working directory
 * into that helper and into static settings: task options, database links, the registration
 * server, the gateway list, socket ports and the tag vendor. The settings menus write the same
 * files back in the same formats. A one-second timer counts down to a registration check about
 * once an hour; the check prunes old log folders, stops unregistered work, restarts running work
 * and may open the controller dialog. A second one-second timer drains queued tips into three text
 * boxes and hourly log files, while IsJhConnect and IsBzConnect lock settings menus and block
 * closing during work.
 */
using CalvaRia.Bel;
using CalvaRia.Del;
using CalvaRia.Model;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace CalvaRia
{
    public partial class FrmMain : Form
    {
        /// <summary>
        /// Public static switch flipped only by tsmShowDetails_Click, always through
        /// Interlocked.Exchange.
        /// </summary>
        public static int isShowMx = 0;//是否显示详情信息 1:显示 0：隐藏
        /// <summary>
        /// Each MDI child form is kept in one field; its menu handler creates a new one only when
        /// the field is null or the form is disposed, and otherwise brings the existing one forward
        /// and maximizes it.
        /// </summary>
        FrmSetting frmSetting = null;
        FrmController frmController = null;
        FrmFenZu frmfen = null;
        FrmNowTask frmNowTask = null;
        FrmRfidBind frmRfid = null;

        /// <summary>
        /// Ticks between registration checks. With the designer's 1000 ms interval, 3600 ticks is
        /// about one hour.
        /// </summary>
        int totalInterval = 3600;//总间隔
        /// <summary>
        /// Remaining ticks before the next check. Starting at 0 makes the first tick check at once,
        /// and tsmRegister_Click sets it back to 0 to force a check.
        /// </summary>
        int lastInterval = 0;
        Register register = new Register();
        /// <summary>
        /// Set on each registration check. Start commands and the current-task view refuse to run
        /// while the matching flag is false.
        /// </summary>
        bool isJPSRegister = false;//拣货区是否注册   
        bool isDPSRegister = false;//复核区是否注册
        LightTaskHelper ltHelper = new LightTaskHelper();
        /// <summary>
        /// True from a start click until the matching stop click. These flags lock settings menus
        /// and make FrmMain_FormClosing cancel.
        /// </summary>
        bool IsJhConnect = false;//拣货工作线程是否启动 
        bool IsBzConnect = false;//播种工作线程是否启动 
        /// <summary>
        /// Quick retries left while neither module is registered; tiChectRegister_Tick counts it
        /// down and resets it.
        /// </summary>
        int retryRegister = 3;
        public FrmMain()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Refused while picking or sowing runs, so controller settings cannot change under running
        /// work.
        /// </summary>
        private void tsmConntroller_Click(object sender, EventArgs e)
        {
            if (IsJhConnect || IsBzConnect)
            {
                MessageBox.Show("运行期间不允许修改");
                return;
            }
            if (frmController == null || frmController.IsDisposed)
            {
                frmController = new FrmController();
                frmController.MdiParent = this;
                frmController.WindowState = FormWindowState.Maximized;
                frmController.Show();
            }
            else
            {
                frmController.Activate();
                frmController.WindowState = FormWindowState.Maximized;
            }
        }

        private void tsmSetting_Click(object sender, EventArgs e)
        {
            if (IsJhConnect || IsBzConnect)
            {
                MessageBox.Show("运行期间不允许修改");
                return;
            }
            if (frmSetting == null || frmSetting.IsDisposed)
            {
                frmSetting = new FrmSetting();
                frmSetting.MdiParent = this;
                frmSetting.WindowState = FormWindowState.Maximized;
                frmSetting.Show();
            }
            else
            {
                frmSetting.Activate();
                frmSetting.WindowState = FormWindowState.Maximized;
            }
        }

        /// <summary>
        /// Needs at least one registered module. After the modal controller dialog closes, the
        /// ShangShang vendor gets its gateway send queue cleared and the tags on the gateways read
        /// from IPINDEX reset. tiChectRegister_Tick also calls this through PerformClick.
        /// </summary>
        private void tsmGet_Click(object sender, EventArgs e)
        {
            if (!this.isJPSRegister && !this.isDPSRegister)
            {
                MessageBox.Show("请先注册JPS模块或DPS模块！");
                return;
            }
            FrmControllerOperate frmOperate = new FrmControllerOperate();
            frmOperate.ShowDialog();
            if (GlobalSetting.cj == EBqCj.ShangShang)
            {
                LightTaskHelper.LED.ClearGWQuene();//清空缓存队列
                LightTaskHelper.LED.Tag_Clear(ltHelper.GatewayIDs);//恢复电子标签状态
            }
        }


        /// <summary>
        /// Picking starts only when JPS is registered and every known gateway state equals
        /// EGWState.Connected; an empty state dictionary passes. A new CancellationTokenSource is
        /// made before StartJPS, so each run gets an uncancelled token. The disabled start items
        /// also tell tiChectRegister_Tick that picking is running.
        /// </summary>
        private void tsmJhStart_Click(object sender, EventArgs e)
        {
            if (!this.isJPSRegister)
            {
                MessageBox.Show("请先注册JPS模块！");
                return;
            }
            if (LightTaskHelper.GatewayState.Values.Any(d => d != (int)EGWState.Connected))
            {
                MessageBox.Show("存在控制器连接异常！");
                return;
            }
            IsJhConnect = true;
            ltHelper.ctsJPS = new CancellationTokenSource();
            ltHelper.tokenJPS = ltHelper.ctsJPS.Token;
            tsmJhStart.Enabled = false;
            tsbJhStart.Enabled = false;
            ltHelper.StartJPS();
        }

        /// <summary>
        /// Clears the flag and re-enables both start items before StopJPS. FrmMain_FormClosing also
        /// runs this through PerformClick.
        /// </summary>
        private void tsmJhStop_Click(object sender, EventArgs e)
        {
            IsJhConnect = false;
            tsmJhStart.Enabled = true;
            tsbJhStart.Enabled = true;
            ltHelper.StopJPS();
        }

        /// <summary>
        /// Reads the registration server from RegDll as "host:port". Text without a colon sets only
        /// the IP and leaves Port unchanged, and a missing file changes nothing.
        /// </summary>
        private void SetRegIP()
        {
            string file = "RegDll";
            if (File.Exists(file))
            {
                var ip = File.ReadAllText(file).Split(':');
                this.register.IP = ip[0];
                if (ip.Length > 1)
                {
                    this.register.Port = ip[1];
                }
            }
        }

        private void FrmMain_Load(object sender, EventArgs e)
        {
            #region 从数据导入设置
            //从数据导入设置
            foreach (var c in this.Controls.OfType<MdiClient>())
            {
                try
                {
                    // Paints the MDI client area in the form's colour; any error from that is
                    // ignored.
                    c.BackColor = BackColor;
                }
                catch { }
            }
            // TaskType holds up to eight '_'-joined fields in the order tsmWorkStyle_Click writes
            // them. For example "2_True_5" sets task type 2, ShowPihao true and interval 5, and
            // leaves later fields untouched. A field that fails to parse becomes 0 or false,
            // except the interval, which falls back to 1.
            var task = "TaskType";
            if (File.Exists(task))
            {
                var tstr = File.ReadAllText(task).Split('_');
                var typestr = tstr[0];
                int type;
                int.TryParse(typestr, out type);
                ltHelper.GetTaskType = type;//取得的任务类型
                if (tstr.Length > 1)
                {
                    bool.TryParse(tstr[1], out ltHelper.ShowPihao);//是否显示批号
                }
                if (tstr.Length > 2)
                {
                    var parsed = int.TryParse(tstr[2], out ltHelper.taskInterval);//任务间隔
                    if (!parsed)
                    {
                        ltHelper.taskInterval = 1;
                    }
                }
                if (tstr.Length > 3)
                {
                    int.TryParse(tstr[3], out ltHelper.LanZiType);//蓝字保存方式
                }
                if (tstr.Length > 4)
                {
                    int.TryParse(tstr[4], out ltHelper.FhtShowBs);//复核提示显示方式
                }
                if (tstr.Length > 5)
                {
                    int.TryParse(tstr[5], out ltHelper.RFID_On);//rfid开启关闭
                }
                if (tstr.Length > 6)
                {
                    int.TryParse(tstr[6], out ltHelper.Last_FM);//最后播种反馈
                }
                if (tstr.Length > 7)
                {
                    int.TryParse(tstr[7], out ltHelper.RwcsKjfs);//任务缓存快捷方式
                }
            }
            // TaskLink is JSON holding both database links. When it parses, CreateConnection gets
            // both Oracle flags and both connection strings. An empty or missing file leaves blank
            // links and sets no connection string.
            var link = "TaskLink";
            if (File.Exists(link))
            {
                try
                {
                    string linkStr = File.ReadAllText(link);
                    if (!string.IsNullOrEmpty(linkStr))
                    {
                        var lempTask = JsonConvert.DeserializeObject<LempTaskLink>(linkStr);
                        LempLink = lempTask.LempLink;
                        TaskLink = lempTask.TaskLink;
                        CreateConnection.TaskSqlIsOracle = TaskLink.LinkType == "Oracle";
                        CreateConnection.LempSqlIsOracle = LempLink.LinkType == "Oracle";
                        CreateConnection.LempSqlStr = DataBaseConnectionString.LinkModel.GetLinkStr(LempLink);
                        CreateConnection.TaskSqlStr = DataBaseConnectionString.LinkModel.GetLinkStr(TaskLink);
                    }
                    else
                    {
                        LempLink = new DataBaseConnectionString.LinkModel();
                        TaskLink = new DataBaseConnectionString.LinkModel();
                    }
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message);
                    // A link the file does not give stays blank, as for an empty file.
                    LempLink = LempLink ?? new DataBaseConnectionString.LinkModel();
                    TaskLink = TaskLink ?? new DataBaseConnectionString.LinkModel();
                }

            }
            else
            {
                LempLink = new DataBaseConnectionString.LinkModel();
                TaskLink = new DataBaseConnectionString.LinkModel();
            }

            #endregion

            SetRegIP();

            #region 控制器IP地址                    
            // IPINDEX is required. Without it, the rest of loading is skipped, including socket
            // settings, vendor choice and the listen IP list.
            string file = "IPINDEX";
            if (!File.Exists(file))
            {
                MessageBox.Show("文件IPINDEX不存在!");
                return;
            }
            try
            {
                using (StreamReader sr = new StreamReader(file))
                {
                    string line;
                    // A line needs a one-digit gateway number, a four-digit port and a dotted
                    // address separated by whitespace, and only the gateway number is kept. For
                    // example "3 4001 " followed by an address adds gateway 3. A line that does
                    // not match leaves the group empty, int.Parse throws, and the catch ends
                    // reading with the IDs read so far.
                    Regex r = new Regex(@"(\d)\s(\d\d\d\d)\s(\d{1,3}.\d{1,3}.\d{1,3}.\d{1,3})");
                    while ((line = sr.ReadLine()) != null)
                    {
                        Match m = r.Match(line);
                        var gatewayNo = m.Groups[1].Value;
                        var ip = m.Groups[3].Value;
                        var port = m.Groups[2].Value;
                        ltHelper.GatewayIDs.Add(int.Parse(gatewayNo));//网关编号
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("读取文件IPINDEX失败!" + ex.Message);
            }
            //从数据导入设置
            if (File.Exists("SocketSetting"))
            {
                // SocketSetting holds "serverPort_clientPort_serverIP", the format
                // tsmSowSetting_Click writes. A port that does not parse becomes 0.
                var tstr = File.ReadAllText("SocketSetting").Split('_');
                var typestr = tstr[0];
                int type;
                int.TryParse(typestr, out type);
                ltHelper.ServerPort = type;
                if (tstr.Length > 1)
                {
                    int.TryParse(tstr[1], out type);
                    ltHelper.ClientPort = type;
                }
                if (tstr.Length > 2)
                {
                    ltHelper.ServerIP = tstr[2];
                }
            }
            // GlobalSetting holds an EBqCj name as tsmSelectCj_Click writes it; without the file
            // the vendor is ShangShang.
            if (File.Exists("GlobalSetting"))
            {
                var gb = File.ReadAllText("GlobalSetting");
                GlobalSetting.cj = (EBqCj)Enum.Parse(typeof(EBqCj), gb);
            }
            else
            {
                GlobalSetting.cj = EBqCj.ShangShang;
            }
            #endregion
            //界面控制IP
            var hostname = Dns.GetHostName();
            // Lists this host's IPv4 addresses in the listen IP box. A saved ServerIP found among
            // them is selected. Otherwise the first address is selected and becomes ServerIP, held
            // only in memory until tsmSowSetting_Click writes SocketSetting.
            var localhost = Dns.GetHostEntry(hostname);
            var hasIP = "";
            tsCobIP.Items.Clear();
            foreach (var ip in localhost.AddressList)
            {
                if (ip.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork)
                {
                    tsCobIP.Items.Add(ip.ToString());
                    if (ip.ToString() == ltHelper.ServerIP)
                        hasIP = ltHelper.ServerIP;
                }
            }
            if ("" == hasIP)
            {
                tsCobIP.SelectedIndex = 0;
                ltHelper.ServerIP = tsCobIP.Text;
            }
            else
            {
                tsCobIP.Text = hasIP;
            }
        }

        /// <summary>
        /// Blocked only while picking runs. The dialog starts from the helper's current values;
        /// Cancel changes nothing.
        /// </summary>
        private void tsmWorkStyle_Click(object sender, EventArgs e)
        {
            if (IsJhConnect)
            {
                MessageBox.Show("运行期间不允许修改");
                return;
            }
            FrmWorkStyle frmworkstyle = new FrmWorkStyle
            {
                TaskType = ltHelper.GetTaskType,
                ShowPiHao = ltHelper.ShowPihao,
                TaskInterval = ltHelper.taskInterval,
                LanZiType = ltHelper.LanZiType,
                FhtShowBs = ltHelper.FhtShowBs,
                RFIDOn = ltHelper.RFID_On,
                LastFm = ltHelper.Last_FM,
                RwcsKjfs = ltHelper.RwcsKjfs

            };
            if (frmworkstyle.ShowDialog() != DialogResult.OK)
            {
                return;
            }
            ltHelper.GetTaskType = frmworkstyle.TaskType;
            ltHelper.ShowPihao = frmworkstyle.ShowPiHao;
            ltHelper.taskInterval = frmworkstyle.TaskInterval;
            ltHelper.LanZiType = frmworkstyle.LanZiType;
            ltHelper.FhtShowBs = frmworkstyle.FhtShowBs;
            ltHelper.RFID_On = frmworkstyle.RFIDOn;
            ltHelper.Last_FM = frmworkstyle.LastFm;
            ltHelper.RwcsKjfs = frmworkstyle.RwcsKjfs;
            // Written in the order FrmMain_Load reads them. For example 2, true, 5, 0, 1, 0, 0, 0
            // is saved as "2_True_5_0_1_0_0_0".
            File.WriteAllText("TaskType", ltHelper.GetTaskType.ToString()
                + "_" + ltHelper.ShowPihao.ToString()
                + "_" + ltHelper.taskInterval.ToString()
                + "_" + ltHelper.LanZiType.ToString()
                + "_" + ltHelper.FhtShowBs.ToString()
                + "_" + ltHelper.RFID_On.ToString()
                + "_" + ltHelper.Last_FM.ToString()
                + "_" + ltHelper.RwcsKjfs.ToString()
                );
            // Called only after the new values are stored and saved.
            ltHelper.SetTiFromSQL();
        }

        /// <summary>
        /// Closing is cancelled while picking or sowing runs, so both must be stopped first.
        /// Otherwise both stop handlers run through PerformClick and the gateways are cleared.
        /// </summary>
        private void FrmMain_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (IsJhConnect || IsBzConnect)
            {
                e.Cancel = true;
                return;
            }
            tsmJhStop.PerformClick();
            tsmBzStop.PerformClick();
            this.ltHelper.ClearGateway();
        }

        /// <summary>
        /// Opens only when JPS is registered. ReStart is subscribed only when the form is created,
        /// so reopening an existing form adds no second handler.
        /// </summary>
        private void tsmShowNow_Click(object sender, EventArgs e)
        {
            if (!this.isJPSRegister)
            {
                MessageBox.Show("请先注册JPS模块！");
                return;
            }
            if (frmNowTask == null || frmNowTask.IsDisposed)
            {
                frmNowTask = new FrmNowTask();
                frmNowTask.MdiParent = this;
                frmNowTask.ReStart += FrmNowTask_ReStart;
                frmNowTask.WindowState = FormWindowState.Maximized;
                frmNowTask.Show();
            }
            else
            {
                frmNowTask.Activate();
                frmNowTask.WindowState = FormWindowState.Maximized;
            }

        }

        /// <summary>
        /// Restarts picking for one group from the current-task view. A null task, a blank FenZu,
        /// or a FenZu that is not a key of OnlyOne.Intence.JPSFactory is ignored.
        /// </summary>
        private void FrmNowTask_ReStart(ShowTask obj)
        {
            if (obj == null)
            {
                return;
            }
            if (string.IsNullOrWhiteSpace(obj.FenZu))
            {
                return;
            }
            if (!OnlyOne.Intence.JPSFactory.ContainsKey(obj.FenZu))
            {
                return;
            }

            ltHelper.RestartJPS(obj.FenZu);
        }

        /// <summary>
        /// Blocked only while picking runs; kept as a single MDI child like the other settings
        /// forms.
        /// </summary>
        private void tsmFenZu_Click(object sender, EventArgs e)
        {
            if (IsJhConnect)
            {
                MessageBox.Show("运行期间不允许修改");
                return;
            }
            if (frmfen == null || frmfen.IsDisposed)
            {
                frmfen = new FrmFenZu();
                frmfen.MdiParent = this;
                frmfen.WindowState = FormWindowState.Maximized;
                frmfen.Show();
            }
            else
            {
                frmfen.Activate();
                frmfen.WindowState = FormWindowState.Maximized;
            }
        }

        /// <summary>
        /// Test item: shows fixed values on one tag, the same numbers as in the menu text.
        /// </summary>
        private void ggggToolStripMenuItem_Click(object sender, EventArgs e)
        {
            LightTaskHelper.LED.Tag_ShowData_One(1, 1, "11", 223, "0");
        }

        /// <summary>
        /// Runs every second. The body below runs only when the countdown reaches 0 or less,
        /// normally once every totalInterval ticks.
        /// </summary>
        private void tiChectRegister_Tick(object sender, EventArgs e)
        {
            lastInterval--;
            if (lastInterval > 0)
            {
                return;
            }
            //执行清理日志
            if (DateTime.Now.Hour == 12)
            {
                // Cleanup runs only when a check falls in hour 12; with hourly checks, that is
                // usually once a day. In Log/JPS, Log/DPS and Log/BQTips, folders are named
                // yyyyMMdd as timer1_Tick creates them. Each name is rebuilt as yyyy-MM-dd, and
                // the folder is deleted with its files when its date is three or more days old.
                var recordTime = DateTime.Now.AddDays(-3);

                //拣货日志
                string strJPSLog = Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "Log", "JPS");
                if (Directory.Exists(strJPSLog))
                {
                    DirectoryInfo dir = new DirectoryInfo(strJPSLog);
                    foreach (var di in dir.GetDirectories())
                    {
                        var dtStr = di.Name.Substring(0, 4) + "-" + di.Name.Substring(4, 2) + "-" + di.Name.Substring(6);
                        if (DateTime.Parse(dtStr) <= recordTime)
                        {
                            di.Delete(true);
                        }
                    }
                }
                //播种日志
                string strSowLog = Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "Log", "DPS");
                if (Directory.Exists(strSowLog))
                {
                    DirectoryInfo dir = new DirectoryInfo(strSowLog);
                    foreach (var di in dir.GetDirectories())
                    {
                        var dtStr = di.Name.Substring(0, 4) + "-" + di.Name.Substring(4, 2) + "-" + di.Name.Substring(6);
                        if (DateTime.Parse(dtStr) <= recordTime)
                        {
                            di.Delete(true);
                        }
                    }
                }
                //提示日志
                string strTipsLog = Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "Log", "BQTips");
                if (Directory.Exists(strTipsLog))
                {
                    DirectoryInfo dir = new DirectoryInfo(strTipsLog);
                    foreach (var di in dir.GetDirectories())
                    {
                        var dtStr = di.Name.Substring(0, 4) + "-" + di.Name.Substring(4, 2) + "-" + di.Name.Substring(6);
                        if (DateTime.Parse(dtStr) <= recordTime)
                        {
                            di.Delete(true);
                        }
                    }
                }
            }
            // The countdown is reset before the checks, and the unregistered branch below may
            // shorten it.
            lastInterval = totalInterval;
            // Each check asks the registration server again, and work of a module that is no
            // longer registered is stopped.
            this.isJPSRegister = register.GetRegJPS();//检测是否注册成功
            this.isDPSRegister = register.GetRegDPS();//检测是否注册成功
            if (!this.isJPSRegister)
            {
                ltHelper.StopJPS();
            }
            if (!this.isDPSRegister)
            {
                ltHelper.StopDPS();
            }
            // With neither module registered, the next check comes two ticks later. retryRegister
            // goes 3, 2, 1, 0, -1 over four such checks; at -1 it resets to 3 and the wait returns
            // to totalInterval. Failed checks therefore come in bursts of four, about an hour
            // apart.
            if (!this.isDPSRegister && !this.isJPSRegister)
            {
                this.Text = "恒远拣货电子标签控制程序--注册已到期或未注册";
                lastInterval = 2;//2s检测一次
                retryRegister--;
                if (retryRegister < 0)
                {
                    retryRegister = 3;
                    lastInterval = totalInterval;
                }
                return;
            }
            // A disabled start item means that work was running, so after a good check it is
            // started again. Picking gets a fresh token, as in tsmJhStart_Click.
            if (!tsmBzStart.Enabled && this.isDPSRegister)
            {
                ltHelper.StartDPS(tsCobIP.Text);
            }
            if (!tsmJhStart.Enabled && this.isJPSRegister)
            {
                ltHelper.ctsJPS = new CancellationTokenSource();
                ltHelper.tokenJPS = ltHelper.ctsJPS.Token;
                ltHelper.StartJPS();
            }
            this.Text = "恒远拣货电子标签控制程序";



            // Nothing more is done when at least one gateway state is known and every state equals
            // 7. Otherwise the controller dialog opens through tsmGet_Click.
            if (LightTaskHelper.GatewayState.Count > 0
               && LightTaskHelper.GatewayState.All(d => d.Value == 7)
               )
            {
                return;
            }

            this.tsmGet.PerformClick();
        }

        /// <summary>
        /// Saves the server to RegDll as "IP:Port" and reloads it. Setting lastInterval to 0 makes
        /// the next tick check registration against the new server.
        /// </summary>
        private void tsmRegister_Click(object sender, EventArgs e)
        {
            FrmSetIp frmSet = new FrmSetIp();
            frmSet.IP = this.register.IP;
            frmSet.Port = this.register.Port;
            if (frmSet.ShowDialog() != DialogResult.OK)
            {
                return;
            }
            string file = "RegDll";
            File.WriteAllText(file, frmSet.IP + ":" + frmSet.Port);
            SetRegIP();
            lastInterval = 0;
        }
        #region 读取数据库
        /// <summary>
        /// Both links are created in FrmMain_Load and edited in place by the two database menus.
        /// Each save writes both together to the TaskLink file.
        /// </summary>
        DataBaseConnectionString.LinkModel LempLink = null;
        DataBaseConnectionString.LinkModel TaskLink = null;
        #endregion
        /// <summary>
        /// Blocked only while picking runs. On OK the dialog values overwrite TaskLink, both links
        /// are saved as JSON, and CreateConnection gets the new task Oracle flag and connection
        /// string.
        /// </summary>
        private void tsmTaskDbSet_Click(object sender, EventArgs e)
        {
            if (IsJhConnect)
            {
                MessageBox.Show("运行期间不允许修改");
                return;
            }
            DataBaseConnectionString.FrmConnectionString frmAdm = new DataBaseConnectionString.FrmConnectionString();
            frmAdm.LinkDataBase = TaskLink.LinkDataBase;
            frmAdm.LinkIp = TaskLink.LinkIp;
            frmAdm.LinkPassword = TaskLink.LinkPassword;
            frmAdm.LinkPort = TaskLink.LinkPort;
            frmAdm.LinkType = TaskLink.LinkType;
            frmAdm.LinkUser = TaskLink.LinkUser;
            frmAdm.Text = "任务数据库连接设置";

            if (frmAdm.ShowDialog() != DialogResult.OK)
            {
                return;
            }
            TaskLink.LinkDataBase = frmAdm.LinkDataBase;
            TaskLink.LinkIp = frmAdm.LinkIp;
            TaskLink.LinkPassword = frmAdm.LinkPassword;
            TaskLink.LinkPort = frmAdm.LinkPort;
            TaskLink.LinkType = frmAdm.LinkType;
            TaskLink.LinkUser = frmAdm.LinkUser;

            var lempTask = new LempTaskLink();
            lempTask.LempLink = LempLink;
            lempTask.TaskLink = TaskLink;
            CreateConnection.TaskSqlIsOracle = TaskLink.LinkType == "Oracle";
            File.WriteAllText("TaskLink", JsonConvert.SerializeObject(lempTask));

            CreateConnection.TaskSqlStr = DataBaseConnectionString.LinkModel.GetLinkStr(TaskLink);

        }

        /// <summary>
        /// Same flow for the tag database, but blocked while either kind of work runs. It changes
        /// only the Lemp flag and connection string, yet rewrites the whole TaskLink file.
        /// </summary>
        private void tsmLempDBSet_Click(object sender, EventArgs e)
        {
            if (IsJhConnect || IsBzConnect)
            {
                MessageBox.Show("运行期间不允许修改");
                return;
            }
            DataBaseConnectionString.FrmConnectionString frmAdm = new DataBaseConnectionString.FrmConnectionString();
            frmAdm.LinkDataBase = LempLink.LinkDataBase;
            frmAdm.LinkIp = LempLink.LinkIp;
            frmAdm.LinkPassword = LempLink.LinkPassword;
            frmAdm.LinkPort = LempLink.LinkPort;
            frmAdm.LinkType = LempLink.LinkType;
            frmAdm.LinkUser = LempLink.LinkUser;
            frmAdm.Text = "标签数据库连接设置";

            if (frmAdm.ShowDialog() != DialogResult.OK)
            {
                return;
            }
            LempLink.LinkDataBase = frmAdm.LinkDataBase;
            LempLink.LinkIp = frmAdm.LinkIp;
            LempLink.LinkPassword = frmAdm.LinkPassword;
            LempLink.LinkPort = frmAdm.LinkPort;
            LempLink.LinkType = frmAdm.LinkType;
            LempLink.LinkUser = frmAdm.LinkUser;

            var lempTask = new LempTaskLink();
            lempTask.LempLink = LempLink;
            lempTask.TaskLink = TaskLink;
            CreateConnection.LempSqlIsOracle = LempLink.LinkType == "Oracle";
            File.WriteAllText("TaskLink", JsonConvert.SerializeObject(lempTask));

            CreateConnection.LempSqlStr = DataBaseConnectionString.LinkModel.GetLinkStr(LempLink);
        }

        /// <summary>
        /// Test item: asks gateways 1 to 4 for diagnostic data, whatever IPINDEX lists, and writes
        /// each result to the picking tips.
        /// </summary>
        private void 检测硬件信息ToolStripMenuItem_Click(object sender, EventArgs e)
        {
            string data = "";
            short type = -1;
            for (int i = 0; i < 4; i++)
            {
                var gtid = i + 1;
                var re = LightTaskHelper.LED.Tag_GW_TagDiag(ref gtid, out data);
                // Keeps only visible ASCII characters (0x21 to 0x7E); spaces and all other
                // characters are removed.
                data = Regex.Replace(data, "[^(\x21-\x7e)]", "");
                ltHelper.SetJPSTips(string.Format("检测硬件结果{0}:subcmd->{1};data->{2}", re, type, data));
            }
        }

        /// <summary>
        /// Runs every second on the UI thread and moves queued tips from QueTips.Tips to the screen
        /// and to log files.
        /// </summary>
        private void timer1_Tick(object sender, EventArgs e)
        {
            List<QueueModel> allList = new List<QueueModel>();
            // At most 100 items are taken per tick. The loop also stops at an empty queue or a
            // null item, so a larger backlog drains over several ticks.
            int cot = 100;//一次处理100条记录
            while (cot-- > 0)
            {
                QueueModel modelRe;
                if (!QueTips.Tips.TryDequeue(out modelRe) || modelRe == null)
                {
                    break;
                }
                allList.Add(modelRe);
            }

            #region JPS
            // Type 0 is picking, 1 sowing and 2 tag tips. Items of any other type are dequeued but
            // neither shown nor logged.
            List<QueueModel> listJPS = allList.Where(d => d.Type == 0).ToList();
            if (listJPS != null && listJPS.Count > 0)
            {
                // Messages are joined with no separator, so any line breaks must already be part
                // of Msg.
                var msg = string.Join("", listJPS.Select(d => d.Msg));
                // The file write runs on a background task so this UI tick does not wait for disk.
                // Files go in a yyyyMMdd folder, one per hour. For example, hour 9 gives
                // "9CalvaRiaLog.log".
                Task.Factory.StartNew(() =>
                {
                    string pathtip = Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "Log", "JPS", DateTime.Now.ToString("yyyyMMdd"));
                    if (!Directory.Exists(pathtip))
                    {
                        Directory.CreateDirectory(pathtip);
                    }
                    string fileNameMem = Path.Combine(pathtip, DateTime.Now.Hour.ToString() + "CalvaRiaLog.log");
                    File.AppendAllText(fileNameMem, msg);
                });
                // The box keeps only its last 2000 characters before the new batch is added. For
                // example, 2500 characters shrink to 2000, and a 300-character batch leaves 2300
                // until the next tick trims it.
                if (txtJPSMain.Text.Length > 2000)
                    txtJPSMain.Text = txtJPSMain.Text.Substring(txtJPSMain.Text.Length - 2000, 2000);
                txtJPSMain.Text += msg;
                // Moving the caret to the end and scrolling keeps the newest text in view.
                txtJPSMain.SelectionStart = txtJPSMain.Text.Length;
                txtJPSMain.SelectionLength = 0;
                txtJPSMain.ScrollToCaret();
            }
            #endregion
            #region DPS
            List<QueueModel> listDPS = allList.Where(d => d.Type == 1).ToList();
            if (listDPS != null && listDPS.Count > 0)
            {
                var msg = string.Join("", listDPS.Select(d => d.Msg));
                // Same as the picking log, but under Log/DPS with its own hourly file name.
                Task.Factory.StartNew(() =>
                {
                    string pathtip = Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "Log", "DPS", DateTime.Now.ToString("yyyyMMdd"));
                    if (!Directory.Exists(pathtip))
                    {
                        Directory.CreateDirectory(pathtip);
                    }
                    string fileNameMem = Path.Combine(pathtip, DateTime.Now.Hour.ToString() + "ValnotiaSowLog.log");
                    File.AppendAllText(fileNameMem, msg);
                });
                if (txtDPSMain.Text.Length > 2000)
                    txtDPSMain.Text = txtDPSMain.Text.Substring(txtDPSMain.Text.Length - 2000, 2000);
                txtDPSMain.Text += msg;
                txtDPSMain.SelectionStart = txtDPSMain.Text.Length;
                txtDPSMain.SelectionLength = 0;
                txtDPSMain.ScrollToCaret();
            }
            #endregion
            #region 标签信息
            List<QueueModel> listBQ = allList.Where(d => d.Type == 2).ToList();
            if (listBQ != null && listBQ.Count > 0)
            {
                var msg = string.Join("", listBQ.Select(d => d.Msg));
                // Tag tips go to Log/BQTips and to txtErr, the only one of the three boxes the
                // designer leaves editable.
                Task.Factory.StartNew(() =>
                {
                    string pathtip = Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "Log", "BQTips", DateTime.Now.ToString("yyyyMMdd"));
                    if (!Directory.Exists(pathtip))
                    {
                        Directory.CreateDirectory(pathtip);
                    }
                    string fileNameMem = Path.Combine(pathtip, DateTime.Now.Hour.ToString() + "ValnotiaBQLog.log");
                    File.AppendAllText(fileNameMem, msg);
                });
                if (txtErr.Text.Length > 2000)
                    txtErr.Text = txtErr.Text.Substring(txtErr.Text.Length - 2000, 2000);
                txtErr.Text += msg;
                txtErr.SelectionStart = txtErr.Text.Length;
                txtErr.SelectionLength = 0;
                txtErr.ScrollToCaret();
            }
            #endregion
        }

        /// <summary>
        /// Toggles between 0 and 1, and the menu text then offers the opposite action.
        /// </summary>
        private void tsmShowDetails_Click(object sender, EventArgs e)
        {
            if (isShowMx == 1)
            {
                Interlocked.Exchange(ref isShowMx, 0);
                tsmShowDetails.Text = "开启详情提示";
            }
            else
            {
                Interlocked.Exchange(ref isShowMx, 1);
                tsmShowDetails.Text = "关闭详情提示";
            }
        }

        /// <summary>
        /// Clears only the three boxes; log files already written stay.
        /// </summary>
        private void tsmClearTips_Click(object sender, EventArgs e)
        {
            txtJPSMain.Clear();
            txtDPSMain.Clear();
            txtErr.Clear();
        }

        /// <summary>
        /// Sowing needs DPS registration and the same gateway check as picking. StartDPS gets the
        /// address currently shown in the listen IP box.
        /// </summary>
        private void tsmBzStart_Click(object sender, EventArgs e)
        {
            if (!isDPSRegister)
            {
                MessageBox.Show("请先注册DPS模块！");
                return;
            }
            if (LightTaskHelper.GatewayState.Values.Any(d => d != (int)EGWState.Connected))
            {
                MessageBox.Show("存在控制器连接异常！");
                return;
            }
            IsBzConnect = true;
            tsmBzStart.Enabled = false;
            tsbBzStart.Enabled = false;
            ltHelper.StartDPS(tsCobIP.Text);
        }

        /// <summary>
        /// Mirror of tsmJhStop_Click for sowing.
        /// </summary>
        private void tsmBzStop_Click(object sender, EventArgs e)
        {
            IsBzConnect = false;
            tsmBzStart.Enabled = true;
            tsbBzStart.Enabled = true;
            ltHelper.StopDPS();
        }

        /// <summary>
        /// Blocked only while sowing runs. Only the two ports are edited; ServerIP is written as
        /// held in memory, so the file keeps the three fields FrmMain_Load reads.
        /// </summary>
        private void tsmSowSetting_Click(object sender, EventArgs e)
        {
            if (IsBzConnect)
            {
                MessageBox.Show("运行期间不允许修改");
                return;
            }
            FrmSowSetting frmSow = new FrmSowSetting();
            frmSow.ServerPort = ltHelper.ServerPort;
            frmSow.ClientPort = ltHelper.ClientPort;
            if (frmSow.ShowDialog() != DialogResult.OK)
            {
                return;
            }
            ltHelper.ServerPort = frmSow.ServerPort;
            ltHelper.ClientPort = frmSow.ClientPort;
            File.WriteAllText("SocketSetting", string.Format("{0}_{1}_{2}", ltHelper.ServerPort, ltHelper.ClientPort, ltHelper.ServerIP));
        }

        /// <summary>
        /// Hides menu items added with no text, for example the icon items WinForms merges into the
        /// menu when an MDI child is maximized.
        /// </summary>
        private void menuStrip1_ItemAdded(object sender, ToolStripItemEventArgs e)
        {
            if (string.IsNullOrEmpty(e.Item.Text))
            {
                e.Item.Visible = false;
            }
        }

        /// <summary>
        /// Blocked while picking runs; opens FrmRfidBind as a single MDI child.
        /// </summary>
        private void tsmZyWh_Click(object sender, EventArgs e)
        {
            if (IsJhConnect)
            {
                MessageBox.Show("运行期间不允许修改");
                return;
            }
            if (frmRfid == null || frmRfid.IsDisposed)
            {
                frmRfid = new FrmRfidBind();
                frmRfid.MdiParent = this;
                frmRfid.WindowState = FormWindowState.Maximized;
                frmRfid.Show();
            }
            else
            {
                frmRfid.Activate();
                frmRfid.WindowState = FormWindowState.Maximized;
            }
        }

        /// <summary>
        /// The chosen vendor takes effect at once in GlobalSetting.cj and is saved by enum name,
        /// the form FrmMain_Load parses. This menu is not locked while work runs.
        /// </summary>
        private void tsmSelectCj_Click(object sender, EventArgs e)
        {
            FrmChangJia frmcj = new FrmChangJia();
            frmcj.cj = GlobalSetting.cj;
            if (frmcj.ShowDialog() != DialogResult.OK)
            {
                return;
            }
            GlobalSetting.cj = frmcj.cj;
            File.WriteAllText("GlobalSetting", GlobalSetting.cj.ToString());
        }

        /// <summary>
        /// Repaints the whole form after a resize, so the centred background image is drawn in its
        /// new place.
        /// </summary>
        private void FrmMain_SizeChanged(object sender, EventArgs e)
        {
            this.Refresh();
        }
    }
}
