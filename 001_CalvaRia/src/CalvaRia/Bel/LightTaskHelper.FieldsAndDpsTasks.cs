/*
 * Holds the shared state of the light-task helper and handles light jobs from the check station.
 * Each job arrives as text with a sender IP. BindDPSFzTask takes a batch of "address_count"
 * entries joined by '|', and BindDPSTask takes one entry. Both map each address to its gateway
 * node through FHTLemp, remember the sender IP per address in IPTable, and put one light command
 * per address on LiangDengDataQueue for the lighting worker. The batch path also records a DPSJob
 * per group. StopDPS cancels the service and shuts down its socket and threads, and stops the
 * shared workers only while tokenJPS is cancelled.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;

using SqlSugar;
using CalvaRia.Model;
using Newtonsoft.Json;

namespace CalvaRia.Bel
{
    public partial class LightTaskHelper
    {
        internal static LEDControl LED = new LEDControl();
        internal static FenveDexControl hsLed = new FenveDexControl();
        internal static Dictionary<int, int> GatewayState = new Dictionary<int, int>();

        #region 线程管理
        private Thread thLiangDeng;
        private System.Threading.Timer tiReciveMsg;
        private Thread thChuLiJieGuo;
        private Thread thChuLiFh;
        private Thread svrThread;
        private Socket serverSocket;
        public CancellationTokenSource ctsJPS = new CancellationTokenSource();
        /// <summary>
        /// Created with true, so this token starts out cancelled until some other code assigns a
        /// token from ctsJPS.
        /// </summary>
        public CancellationToken tokenJPS = new CancellationToken(true);
        public CancellationTokenSource ctsTotall = new CancellationTokenSource();
        /// <summary>
        /// Also created already cancelled, like tokenJPS.
        /// </summary>
        public CancellationToken tokenTotall = new CancellationToken(true);
        #endregion

        #region 商务需求变量
        /// <summary>
        /// 获取任务的方式：0--socket直接接收，1--扫描标签接收
        /// </summary>
        public int GetTaskType = 0;
        /// <summary>
        /// 扫描标签的类型，：0--扫描LED标签，1--扫描微上架标签
        /// </summary>
        public int LanZiType = 0;
        /// <summary>
        /// Tuning values read by other parts of the class; this file only uses the collections
        /// below and the DPS members.
        /// </summary>
        public int FhtShowBs = 0;
        public bool ShowPihao = false;
        public int taskInterval = 1;
        public int ServerPort = 6000;
        public int ClientPort = 6001;
        public string ServerIP = "";
        #endregion

        #region 共享变量
        readonly List<TaskDataModel> taskHz = new List<TaskDataModel>();
        //所有分组
        ConcurrentBag<LempFenZuTable> fenzuConCurrent = new ConcurrentBag<LempFenZuTable>();
        //所有标签
        ConcurrentBag<LempContectTable> lempList = new ConcurrentBag<LempContectTable>();
        //区分项道与分组对应关系
        ConcurrentDictionary<string, ConcurrentBag<LempContectTable>> XiangDaoList = new ConcurrentDictionary<string, ConcurrentBag<LempContectTable>>();
        /// <summary>
        /// Several threads read and write these collections, which is why most are concurrent
        /// types; taskHz, GatewayState and FzRestartTime are plain collections and need outside
        /// locking if shared.
        /// </summary>
        public int RFID_On = 0, Last_FM = 0;
        //任务队列
        ConcurrentDictionary<string, ConcurrentQueue<FenZuTask>> taskFactory = new ConcurrentDictionary<string, ConcurrentQueue<FenZuTask>>();
        ConcurrentDictionary<string, ConcurrentBag<LempContectTable>> fenzuLemp = new ConcurrentDictionary<string, ConcurrentBag<LempContectTable>>();
        //记录每次灭灯的最后未灭灯的数据组别
        ConcurrentDictionary<string, LempMieData> LastFenZuLemp = new ConcurrentDictionary<string, LempMieData>();
        //总体队列
        ConcurrentQueue<LempMieData> MieDengDataQueue = new ConcurrentQueue<LempMieData>();
        //立即点亮队列
        ConcurrentQueue<LempLiangData> LiangDengDataQueue = new ConcurrentQueue<LempLiangData>();
        //网关等待点亮数据
        ConcurrentDictionary<string, ConcurrentQueue<LempLiangData>> DengWaitingDataQueue = new ConcurrentDictionary<string, ConcurrentQueue<LempLiangData>>();
        //返回队列
        ConcurrentQueue<object> backDataQueue = new ConcurrentQueue<object>();
        //未返回处理队列
        ConcurrentQueue<object> unReturnDataQueue = new ConcurrentQueue<object>();
        //二次分拣
        ConcurrentQueue<LanZiData> SaoLanZiQueue = new ConcurrentQueue<LanZiData>();
        /// <summary>
        /// 用于连接网关
        /// </summary>
        public List<int> GatewayIDs = new List<int>();
        ConcurrentDictionary<string, LempContectData> GateLemp = new ConcurrentDictionary<string, LempContectData>();
        ConcurrentDictionary<string, ConcurrentBag<LempContectTable>> FenOrderShine = new ConcurrentDictionary<string, ConcurrentBag<LempContectTable>>();
        ConcurrentDictionary<string, string> DzyNameList = new ConcurrentDictionary<string, string>();
        Dictionary<string, DateTime> FzRestartTime = new Dictionary<string, DateTime>();
        #endregion

        #region 线程锁
        /// <summary>
        /// 处理数据后的线程锁
        /// </summary>
        private int sqlLock = 0;
        /// <summary>
        /// 网关接收数据的线程锁
        /// </summary>
        private int reciveLock = 0;
        /// <summary>
        /// 任务线程是否启动，用于界面暂停
        /// </summary>
        bool hasOrderShine = false, hasLangDeng = false;
        #endregion

        /// <summary>
        /// 复核台相关
        /// </summary>
        ConcurrentQueue<LempContectData> FhLzQueue = new ConcurrentQueue<LempContectData>();
        /// <summary>
        /// Maps a check-station label address to its lamp record; both Bind methods read GatewayID,
        /// NodeAddr and FenZu from it to build the light command.
        /// </summary>
        ConcurrentDictionary<string, LempContectData> FHTLemp = new ConcurrentDictionary<string, LempContectData>();
        /// <summary>
        /// Keyed by string; it is not read or written in this file.
        /// </summary>
        ConcurrentDictionary<string, string> FHTLempList = new ConcurrentDictionary<string, string>();

        /// <summary>
        /// Remembers the IP each label address last sent from; when a known address comes from a
        /// new IP, the entry is overwritten and a notice is shown.
        /// </summary>
        ConcurrentDictionary<string, IPAddress> IPTable = new ConcurrentDictionary<string, IPAddress>();
        /// <summary>
        /// Maps a label address to its group; BindDPSFzTask uses it to require that every address
        /// in one batch shares a group.
        /// </summary>
        ConcurrentDictionary<string, string> FHTFenZu = new ConcurrentDictionary<string, string>();
        CancellationTokenSource ctsDPS = new CancellationTokenSource();
        /// <summary>
        /// Built already cancelled and not linked to ctsDPS, so cancelling ctsDPS does not change
        /// this token.
        /// </summary>
        CancellationToken tokenDPS = new CancellationToken(true);
        /// <summary>
        /// Parses a batch such as "x&amp;y&amp;A1_3|A2_5": the third '&amp;' part is split on '|'
        /// into entries, and each entry into an address and a count. Every entry is checked before
        /// anything is queued, so one bad entry or unmapped address rejects the whole batch and
        /// lights nothing.
        /// </summary>
        private void BindDPSFzTask(string recStr,IPAddress ip)
        {

            string[] recParts = recStr.Split('&');
            // Fewer than three '&' parts means there is no task list; reject.
            if (recParts.Length < 3) { SetDPSTips($"任务格式错误：{recStr}"); return; }
            string[] taskStr = recParts[2].Split('|');
            foreach (string fht in taskStr)
            {
                string[] item = fht.Split('_');
                int piece;
                // An empty list still gives one empty entry, which fails here, so fzList later
                // holds at least one group.
                if (item.Length < 2 || !int.TryParse(item[1], out piece)) { SetDPSTips($"任务格式错误：{fht}"); return; }
            }
            List<string> FhtAddrList = taskStr.Select(t => t.Split('_')[0]).ToList();

            List<string> fzList = new List<string>();
            foreach (var fht in FhtAddrList)
            {
                if (!FHTFenZu.ContainsKey(fht) || !FHTLemp.ContainsKey(fht)) { SetDPSTips($"该标签位{fht}未映射，无法亮灯"); return; }
                if (!fzList.Contains(FHTFenZu[fht])) fzList.Add(FHTFenZu[fht]);
            }
            // With A1 in group G1 and A2 in G2, fzList is [G1, G2] and the batch is refused.
            if (fzList.Count > 1) { SetDPSTips($"该次任务包含不同分组的标签，标签号{string.Join(",", FhtAddrList)}，分组列表{string.Join(",", fzList)}"); return; }
            string fz = fzList.First();
            // A group whose last recorded job still has State false is refused, so a new batch
            // waits until the previous one is finished.
            if (OnlyOne.Intence.DPSFactory.ContainsKey(fz))
                if (!OnlyOne.Intence.DPSFactory[fz].State) { SetDPSTips($"上一次任务未完成，请先完成上次任务"); return; }
            List<DPSJobState> jobs = new List<DPSJobState>();
            foreach (string fht in taskStr)
            {
                string fStr = fht.Split('_')[0];
                string pStr = fht.Split('_')[1];
                // The IP is recorded only after validation passes, unlike BindDPSTask.
                if (!IPTable.ContainsKey(fStr))
                    IPTable.TryAdd(fStr, ip);
                else if (!Equals(IPTable[fStr], ip))
                {
                    SetDPSTips($"{fStr}接收到新IP地址，IP将由{IPTable[fStr]}替换为{ip}");
                    IPTable[fStr] = ip;
                }
                var data = FHTLemp[fStr];
                // Queued with Ldbs "N" and Interval 0 for immediate lighting; PieceUnit is the
                // count from the entry, e.g. 3 for "A1_3".
                LiangDengDataQueue.Enqueue(new LempLiangData()
                {
                    GatewayID = data.GatewayID,
                    NodeAddr = int.Parse(data.NodeAddr),
                    CaseUnit = "",
                    PieceUnit = int.Parse(pStr),
                    Ldbs = "N",
                    Interval = 0,
                    DdxsqStr = "",
                    Information = $"点亮复核台标签{data.FenZu}=G:{data.GatewayID}N:{data.NodeAddr}"
                });
                // Each address starts at state 1; the job as a whole starts with State false,
                // which blocks the next batch for this group until it is set true elsewhere.
                jobs.Add(new DPSJobState() { FhtAddr = fStr, State = 1 });
            }
            OnlyOne.Intence.AddDPSTask(fz, new DPSJob() { State = false, Jobs = jobs });
        }
        /// <summary>
        /// Single-entry form, e.g. "A1_3": the address is A1 and the count 3, with no grouping or
        /// job record.
        /// </summary>
        private void BindDPSTask(string recStr, IPAddress ip)
        {
            string[] recParts = recStr.Split('_');
            int piece;
            if (recParts.Length < 2 || !int.TryParse(recParts[1], out piece)) { SetDPSTips($"任务格式错误：{recStr}"); return; }
            string fStr = recParts[0];
            string pStr = recParts[1];
            // Here the IP is recorded before the mapping check, so an unmapped address still
            // updates IPTable.
            if (!IPTable.ContainsKey(fStr))
                IPTable.TryAdd(fStr, ip);
            else if (!Equals(IPTable[fStr], ip))
            {
                SetDPSTips($"{fStr}接收到新IP地址，IP将由{IPTable[fStr]}替换为{ip}");
                IPTable[fStr] = ip;
            }
            if (!FHTLemp.ContainsKey(fStr))
            {
                SetDPSTips($"该标签位{fStr}未映射，无法亮灯");
                return;
            }
            var data = FHTLemp[fStr];
            // The same light command as in the batch path; its text is also shown as a tip.
            LiangDengDataQueue.Enqueue(new LempLiangData()
            {
                GatewayID = data.GatewayID,
                NodeAddr = int.Parse(data.NodeAddr),
                CaseUnit = "",
                PieceUnit = int.Parse(pStr),
                Ldbs = "N",
                Interval = 0,
                DdxsqStr = "",
                Information = $"点亮复核台标签{data.FenZu}=G:{data.GatewayID}N:{data.NodeAddr}"
            });
            SetDPSTips($"点亮复核台标签{data.FenZu}=G:{data.GatewayID}N:{data.NodeAddr}");
        }
        /// <summary>
        /// Stops the check-station service. The shared light and result workers are stopped only
        /// when tokenJPS is in the cancelled state.
        /// </summary>
        public void StopDPS()
        {
            // Signals any work that holds ctsDPS's token; tokenDPS itself is a separate token.
            ctsDPS.Cancel();
            if (svrThread != null && svrThread.IsAlive)
            {
                try
                {
                    // Shutdown throws on a socket that is not connected, so errors are ignored to
                    // make sure the socket is still disposed.
                    serverSocket.Shutdown(SocketShutdown.Both);
                }
                catch { }
                // Closing the socket first makes a blocking call on it fail, before the thread is
                // aborted.
                serverSocket.Dispose();
                svrThread.Abort();
                svrThread = null;
            }
            // The check-station worker is stopped every time, whatever state tokenJPS is in.
            if (thChuLiFh != null) { if (thChuLiFh.IsAlive) thChuLiFh.Abort(); thChuLiFh = null; }
            if (tokenJPS.IsCancellationRequested)
            {
                // Only this branch cancels ctsTotall, so the lighting and result threads keep
                // running while tokenJPS is not cancelled.
                ctsTotall.Cancel();
                if (thLiangDeng != null) { if (thLiangDeng.IsAlive) thLiangDeng.Abort(); thLiangDeng = null; }
                if (thChuLiJieGuo != null) { if (thChuLiJieGuo.IsAlive) thChuLiJieGuo.Abort(); thChuLiJieGuo = null; }
                // Setting both periods to Infinite stops further timer callbacks; the timer is
                // disposed before the reference is dropped.
                if (tiReciveMsg != null) { tiReciveMsg.Change(Timeout.Infinite, Timeout.Infinite); tiReciveMsg.Dispose(); tiReciveMsg = null; }

            }
            SetDPSTips("服务已停止");
        }
    }
}
