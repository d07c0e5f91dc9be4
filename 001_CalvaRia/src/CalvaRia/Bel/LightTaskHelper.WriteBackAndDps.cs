/*
 * Maps put-wall slots to lamps and reports slot events to clients over TCP, and separately writes
 * completed task data back to two databases. StartDPS fills the shared dictionaries from database
 * rows whose Jwh starts with "FHT". It then starts the worker threads, a timer, the TCP listener
 * and the lamp-off worker, all of which read those dictionaries. Client messages arrive through
 * ListenClientConnect, ReceiveMessage and SetLedNum, which switch lamps or bind tasks.
 * thChuLiFhAction matches lamp events from FhLzQueue against group jobs and reports finished slots
 * back through SendSocketClient. tiChuLiData_Tick drains backDataQueue into the databases and
 * moves failed items onto unReturnDataQueue.
 */
using CalvaRia.Del;
using CalvaRia.Model;
using SqlSugar;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
namespace CalvaRia.Bel
{
    public partial class LightTaskHelper
    {
        /// <summary>
        /// Loads every lamp row whose Jwh begins with "FHT" into the lookup tables and creates the
        /// shared threads and timer if needed. It issues a fresh DPS token and starts the TCP
        /// listener and the lamp-off worker unless they are already alive. A second call keeps
        /// existing dictionary entries and live threads, but it appends to lempList again and
        /// replaces the DPS token.
        /// </summary>
        public void StartDPS(string comIpTxt)
        {
            // A new client is built from the local SQL Server configuration; the query runs once
            // per call and is not refreshed later.
            SqlSugarClient sqlLemp = new SqlSugarClient(CreateConnection.CreateSqlServerConfig());
            List<LempContectTable> lempContectList = sqlLemp.Queryable<LempContectTable>().Where(d => d.Jwh.StartsWith("FHT")).ToList();
            lempContectList.ForEach(d =>
            {
                // lempList has no duplicate check, so each call of StartDPS appends every row
                // again.
                lempList.Add(d);

                // Drops the three-character "FHT" prefix, so Jwh "FHT07" becomes key "07". This
                // short slot key is what FHTFenZu, FHTLemp and the socket messages use.
                string jwh = d.Jwh.Substring(3);
                // AddOrUpdate makes the last row with a given slot key win for the group, whereas
                // FHTLemp below keeps the first row for that key.
                FHTFenZu.AddOrUpdate(jwh, d.FenZu, (s, c) => d.FenZu);
                // Each LempContectData is a separate object with State reset to 0, so later
                // changes to it do not touch the queried row.
                if (!FHTLemp.ContainsKey(jwh))
                {
                    FHTLemp.TryAdd(jwh, new LempContectData
                    {
                        State = 0,
                        Color = d.Color,
                        FenZu = d.FenZu,
                        GatewayID = d.GatewayID,
                        Hang = d.Hang,
                        Id = d.Id,
                        Interval = d.Interval,
                        Jwh = d.Jwh,
                        LempType = d.LempType,
                        Lie = d.Lie,
                        NodeAddr = d.NodeAddr,
                        ThirdAddr = d.ThirdAddr,
                        XiangDao = d.XiangDao
                    });
                }
                // The gateway-plus-node key concatenates the int GatewayID and the string
                // NodeAddr, so gateway 3 and node "12" give "312". thChuLiFhAction builds the same
                // key to find the slot from a lamp event.
                if (!FHTLempList.ContainsKey(d.GatewayID + d.NodeAddr))
                {
                    FHTLempList.TryAdd(d.GatewayID + d.NodeAddr, jwh);
                }
                // GateLemp gets its own copy under the same gateway-plus-node key, and as with the
                // maps above, the first row wins.
                if (!GateLemp.ContainsKey(d.GatewayID + d.NodeAddr))
                {
                    GateLemp.TryAdd(d.GatewayID + d.NodeAddr, new LempContectData
                    {
                        State = 0,
                        Color = d.Color,
                        FenZu = d.FenZu,
                        GatewayID = d.GatewayID,
                        Hang = d.Hang,
                        Id = d.Id,
                        Interval = d.Interval,
                        Jwh = d.Jwh,
                        LempType = d.LempType,
                        Lie = d.Lie,
                        NodeAddr = d.NodeAddr,
                        ThirdAddr = d.ThirdAddr,
                        XiangDao = d.XiangDao
                    });
                }
                // One empty DataModel is created per lamp key; an existing entry is left in place
                // on a repeated call.
                if (!LightDataRecord.GateLempData.ContainsKey(d.GatewayID + d.NodeAddr))
                {
                    LightDataRecord.GateLempData.TryAdd(d.GatewayID + d.NodeAddr, new DataModel());
                }
            });
            // The shared threads and timer are set up only when tokenTotall is already cancelled.
            // A fresh source then replaces the token so their loops can run again, and each thread
            // or timer is created only if its field is still null.
            if (tokenTotall.IsCancellationRequested)
            {
                ctsTotall = new System.Threading.CancellationTokenSource();
                tokenTotall = ctsTotall.Token;
                if (this.thLiangDeng == null)
                {
                    this.thLiangDeng = new Thread(this.tiLiangDeng_Tick);
                    this.thLiangDeng.IsBackground = true;
                    this.thLiangDeng.Start();
                }
                if (this.thChuLiJieGuo == null)
                {
                    this.thChuLiJieGuo = new Thread(this.tiChuLiJieGuo_Tick);
                    this.thChuLiJieGuo.IsBackground = true;
                    this.thChuLiJieGuo.Start();
                }
                if (this.tiReciveMsg == null)
                {
                    // The timer fires immediately and then every 10 ms on thread-pool threads.
                    this.tiReciveMsg = new System.Threading.Timer(this.tiReciveMsg_Tick, null, 0, 10);
                }
            }
            // A new source is made on every call. Loops that read this.tokenDPS on each turn pick
            // up the new, uncancelled token.
            ctsDPS = new System.Threading.CancellationTokenSource();
            tokenDPS = ctsDPS.Token;
            // The listener is rebuilt only if there is none or its thread has ended; otherwise
            // comIpTxt is ignored and the old endpoint stays in use.
            if (svrThread == null || !svrThread.IsAlive)
            {
                ServerIP = comIpTxt;
                // Saves the settings in a file named SocketSetting in the working directory as
                // ServerPort_ClientPort_ServerIP. For example, ports 9000 and 9001 give
                // "9000_9001_" followed by the IP text.
                File.WriteAllText("SocketSetting", $"{this.ServerPort}_{this.ClientPort}_{this.ServerIP}");
                // IPAddress.Parse throws on text that is not an IP address, and Bind throws if the
                // port is taken. Both escape StartDPS before thChuLiFh is started.
                IPEndPoint serverEP = new IPEndPoint(IPAddress.Parse(this.ServerIP), this.ServerPort);
                this.serverSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                this.serverSocket.Bind(serverEP);
                this.serverSocket.Listen(0);
                // Unlike thLiangDeng and thChuLiJieGuo, this thread and thChuLiFh are not marked
                // as background threads.
                this.svrThread = new Thread(this.ListenClientConnect);
                this.svrThread.Start();
                SetDPSTips("服务监听已启动[" + serverEP.ToString() + "]发送端口[" + this.ClientPort.ToString() + "]");
            }
            // The lamp-off worker is started again if its loop has ended, for example after
            // tokenDPS was cancelled.
            if (this.thChuLiFh == null || !this.thChuLiFh.IsAlive)
            {
                this.thChuLiFh = new Thread(this.thChuLiFhAction);
                this.thChuLiFh.Start();
            }
        }

        /// <summary>
        /// Drains FhLzQueue while tokenDPS is not cancelled. Each lamp event is mapped from its
        /// gateway-plus-node key to a slot key, and from there to a group. For a group in
        /// DPSFactory the matching job is marked done (State 2), and once every job of the group is
        /// done the group is flagged and the slot is reported through SendSocketClient. Events for
        /// groups not in DPSFactory are reported straight away.
        /// </summary>
        private void thChuLiFhAction()
        {
            while (!this.tokenDPS.IsCancellationRequested)
            {
                if (this.FhLzQueue.TryDequeue(out LempContectData lemp) && lemp != null)
                {
                    try
                    {
                        // Both lookups use the indexer, so a lamp that StartDPS did not map throws
                        // KeyNotFoundException. That lands in the catch below, which logs and
                        // drops the event.
                        string fhtJwh = this.FHTLempList[lemp.GatewayID.ToString() + lemp.NodeAddr];
                        string fenzu = this.FHTFenZu[fhtJwh];
                        if (OnlyOne.Intence.DPSFactory.ContainsKey(fenzu))
                        {
                            // Once a group is flagged complete, further events for it only log a
                            // tip.
                            if (OnlyOne.Intence.DPSFactory[fenzu].State)
                            {
                                this.SetDPSTips("当前任务已经完成，复核台播种位" + fhtJwh + ",分组" + fenzu);
                                continue;
                            }
                            // The catch message calls State 0 a tag and any other value a grating.
                            // Only 1 and 0 have branches here; any other value goes straight to
                            // the completion check.
                            if (lemp.State == 1)
                            {
                                DPSJobState taskState = OnlyOne.Intence.DPSFactory[fenzu].Jobs.FirstOrDefault(d => d.FhtAddr == fhtJwh);
                                // A grating hit on a slot with no job in this group queues a
                                // flashing ERR on that lamp (Ldbs "P", Interval 2) on
                                // LiangDengDataQueue, and the event ends there.
                                if (taskState == null)
                                {
                                    this.LiangDengDataQueue.Enqueue(new LempLiangData
                                    {
                                        GatewayID = lemp.GatewayID,
                                        NodeAddr = int.Parse(lemp.NodeAddr),
                                        CaseUnit = "ERR",
                                        PieceUnit = 0,
                                        Ldbs = "P",
                                        Interval = 2,
                                        DdxsqStr = "",
                                        Information = string.Format("丢错位置，进行异常提醒，显示ERR并闪烁，{0}=G:{1}N:{2}", lemp.FenZu, lemp.GatewayID, lemp.NodeAddr)
                                    });
                                    continue;
                                }
                                // Only a job still at State 1 is moved to 2 and has its lamp
                                // switched off ("N", Interval -3). A job at any other state is
                                // left as it is but still counts in the check below.
                                if (taskState.State == 1)
                                {
                                    taskState.State = 2;
                                    this.LiangDengDataQueue.Enqueue(new LempLiangData
                                    {
                                        GatewayID = lemp.GatewayID,
                                        NodeAddr = int.Parse(lemp.NodeAddr),
                                        CaseUnit = "",
                                        PieceUnit = 0,
                                        Ldbs = "N",
                                        Interval = -3,
                                        DdxsqStr = "",
                                        Information = string.Format("熄灭复核台标签{0}=G:{1}N:{2}", lemp.FenZu, lemp.GatewayID, lemp.NodeAddr)
                                    });
                                }
                            }
                            else if (lemp.State == 0)
                            {
                                // A tag event marks the job done whatever state it was in, without
                                // queuing a lamp command.
                                DPSJobState job = OnlyOne.Intence.DPSFactory[fenzu].Jobs.FirstOrDefault(d => d.FhtAddr == fhtJwh);
                                if (job == null)
                                {
                                    this.SetDPSTips("当前任务未找到该播种位的任务，复核台播种位" + fhtJwh + ",分组" + fenzu);
                                    continue;
                                }
                                job.State = 2;
                            }
                            // For example, jobs at states 2, 2 and 1 give false, and nothing is
                            // sent until the third reaches 2. An empty Jobs list gives true.
                            bool isAllTaskDone = OnlyOne.Intence.DPSFactory[fenzu].Jobs.All(d => d.State == 2);
                            if (isAllTaskDone)
                            {
                                // The flag is set before the send starts, so later events for this
                                // group stop at the completed check above.
                                OnlyOne.Intence.DPSFactory[fenzu].State = true;
                                // The send runs on a pool task so a slow client does not hold up
                                // this loop. The lambda captures this iteration's fhtJwh and lemp,
                                // and isLamp is true when the event came from a tag (State 0).
                                Task.Factory.StartNew(() =>
                                {
                                    this.SendSocketClient(fhtJwh, lemp.State == 0);
                                });
                            }
                        }
                        else
                        {
                            // Groups with no DPSFactory entry are not tracked, so every event for
                            // them is forwarded at once.
                            Task.Factory.StartNew(() =>
                            {
                                this.SendSocketClient(fhtJwh, lemp.State == 0);
                            });
                        }
                    }
                    catch (Exception ex)
                    {
                        // This catch also handles FormatException from int.Parse when NodeAddr is
                        // not numeric.
                        this.SetDPSTips($"处理灭灯数据异常:{ex.Message},GatewayID={lemp.GatewayID},NodeAddr={lemp.NodeAddr},State={((lemp.State == 0) ? "标签" : "光栅")}");
                        continue;
                    }
                }
            }
        }

        /// <summary>
        /// Drains backDataQueue while tokenJPS is not cancelled and writes each item back. JobMx
        /// items update detail rows in the local database. FenZuTask items update detail and header
        /// rows in the CreateFromConfig database, plus basket rows in one mode. JianHuoLanZiHao
        /// items insert basket rows. Items that throw go onto unReturnDataQueue, while a missing
        /// cache entry is only logged and the item is dropped.
        /// </summary>
        private void tiChuLiData_Tick()
        {
            while (!this.tokenJPS.IsCancellationRequested)
            {
                if (this.backDataQueue.TryDequeue(out object obj))
                {
                    if (obj != null)
                    {
                        try
                        {
                            // Items are matched to the in-memory taskHz cache by Job_No; a JobMx
                            // whose Job_No is not cached is logged and not requeued.
                            if (obj is JobMx)
                            {
                                JobMx job = obj as JobMx;
                                if (FrmMain.isShowMx == 1)
                                {
                                    this.SetJPSTips($"开始处理明细Job_no:{job.Job_No},Djbh:{job.djbh},Djsn{job.dj_sn}回写任务");
                                }
                                SqlSugarClient sqlLocal=new SqlSugarClient(CreateConnection.CreateSqlServerConfig());
                                // Sets the write-back flag to 2 on the queued object itself,
                                // before any database call.
                                job.jkbs = 2;
                                List<BiaoQianHcMx> jkMx = new List<BiaoQianHcMx>();
                                TaskDataModel mixedData = taskHz.FirstOrDefault(d => d.Job_No == job.Job_No);
                                if (mixedData == null)
                                {
                                    this.SetJPSTips(job.Job_No + "未找到明细");
                                    continue;
                                }
                                List<dzbq_mx> jobMxList = mixedData.dzbqMx.Where(d => d.Job_No == job.Job_No && d.jwh == job.jwh).ToList();
                                // With exactly one cached detail for this Job_No and slot, the
                                // JobMx's own values are written. With several, each row keeps its
                                // own ID and quantities but takes jhwctime, lzh, PickupName and
                                // the remaining descriptive fields from the job. With none, jkMx
                                // stays empty.
                                if (jobMxList.Count == 1)
                                {
                                    jkMx.Add(new BiaoQianHcMx
                                    {
                                        shl = job.shl,
                                        shans = job.shans,
                                        sjshl = job.sjshl,
                                        spid = job.spid,
                                        dj_sn = job.dj_sn,
                                        color = job.color,
                                        djbh = job.djbh,
                                        dw = job.dw,
                                        ID = job.ID,
                                        jhwctime = job.jhwctime,
                                        jkbs = 2,
                                        Job_No = job.Job_No,
                                        jwh = job.jwh,
                                        lzh = job.lzh,
                                        PickupName = job.PickupName,
                                        pihao = job.pihao,
                                        spmch = job.spmch,
                                        shengccj = job.shengccj,
                                        Shpgg = job.Shpgg,
                                        yxqz = job.yxqz
                                    });
                                }
                                else
                                {
                                    jkMx.AddRange(from d in jobMxList
                                                  select new BiaoQianHcMx
                                                  {
                                                      shl = d.shl,
                                                      shans = d.shans,
                                                      sjshl = d.sjshl,
                                                      spid = d.spid,
                                                      dj_sn = d.dj_sn,
                                                      color = d.color,
                                                      djbh = d.djbh,
                                                      dw = d.dw,
                                                      ID = d.ID,
                                                      jhwctime = job.jhwctime,
                                                      jkbs = 2,
                                                      Job_No = d.Job_No,
                                                      jwh = job.jwh,
                                                      lzh = job.lzh,
                                                      PickupName = job.PickupName,
                                                      pihao = job.pihao,
                                                      spmch = job.spmch,
                                                      shengccj = job.shengccj,
                                                      Shpgg = job.Shpgg,
                                                      yxqz = job.yxqz
                                                  });
                                }
                                // Updateable on a list updates each row by its primary key across
                                // all mapped columns, so the values set above replace the stored
                                // ones.
                                sqlLocal.Updateable(jkMx).ExecuteCommand();
                            }
                            else if (obj is FenZuTask)
                            {
                                FenZuTask fenzu = obj as FenZuTask;
                                if (FrmMain.isShowMx == 1)
                                {
                                    this.SetJPSTips("开始处理汇总Job_no:" + fenzu.Job_No + ",fhtbh:" + fenzu.fhtbh + "回写任务");
                                }
                                SqlSugarClient sqlLocal = new SqlSugarClient(CreateConnection.CreateSqlServerConfig());
                                SqlSugarClient sqlTask = new SqlSugarClient(CreateConnection.CreateFromConfig());
                                // Each detail is cast with as, so an entry that is not a dzbq_mx
                                // becomes null in detailList.
                                List<dzbq_mx> detailList = fenzu.Details.Select(d => d as dzbq_mx).ToList();
                                TaskDataModel mixed = taskHz.FirstOrDefault(d => d.Job_No == fenzu.Job_No);
                                if (mixed == null)
                                {
                                    this.SetJPSTips(fenzu.Job_No + "未找到汇总");
                                    continue;
                                }
                                // dzbqhz and fenzu refer to the same object, so both assignments
                                // set the one jkbs field; the header is later updated as a
                                // dzbq_hz.
                                dzbq_hz dzbqhz = fenzu;
                                dzbqhz.jkbs = 2;
                                fenzu.jkbs = 2;
                                List<dzbq_mx> dzbqMx = new List<dzbq_mx>();
                                foreach (dzbq_mx bzmx in detailList)
                                {
                                    List<dzbq_mx> jobList = mixed.dzbqMx.Where(d => d.Job_No == bzmx.Job_No && d.jwh == bzmx.jwh).ToList();
                                    // With exactly one cached match, the incoming detail replaces
                                    // the cached entry in mixed.dzbqMx, so the cache and the rows
                                    // written carry the incoming values. With several matches,
                                    // each cached row is marked done, its sjshl is set to its shl,
                                    // and time, basket and picker are copied from the incoming
                                    // detail.
                                    if (jobList.Count == 1)
                                    {
                                        jobList[0] = mixed.dzbqMx[mixed.dzbqMx.IndexOf(jobList[0])] = bzmx;
                                        jobList[0].jkbs = 2;
                                    }
                                    else
                                    {
                                        jobList.ForEach(d =>
                                        {
                                            d.jkbs = 2;
                                            d.sjshl = d.shl;
                                            d.jhwctime = bzmx.jhwctime;
                                            d.lzh = bzmx.lzh;
                                            d.PickupName = bzmx.PickupName;
                                        });
                                    }
                                    dzbqMx.AddRange(jobList);
                                }
                                // In this mode (GetTaskType 2 with LanZiType 0), basket rows kept
                                // locally are copied to the remote table only here, when the
                                // header is written back. With LanZiType 1 they are copied as each
                                // basket arrives, further below.
                                if (this.GetTaskType == 2 && this.LanZiType == 0)
                                {
                                    List<JianHuoLanZiHao> whList = sqlLocal.Queryable<JianHuoLanZiHao>().Where(d => d.Job_No == dzbqhz.Job_No).ToList();
                                    // With no local basket rows, the item moves to
                                    // unReturnDataQueue and nothing is written remotely for this
                                    // header.
                                    if (whList == null || whList.Count == 0)
                                    {
                                        this.unReturnDataQueue.Enqueue(obj);
                                        this.SetJPSTips("未获取到后扫篮子的篮子信息");
                                        continue;
                                    }
                                    List<caldetia_wms_jhlzh> zzwms = whList.Select(d => new caldetia_wms_jhlzh
                                    {
                                        lzh = d.lzh,
                                        createtime = d.createtime,
                                        fhtbh = d.fhtbh,
                                        Job_No = d.Job_No,
                                        zt = d.zt,
                                        zcwbh = d.zcwbh,
                                        is_qr = d.is_qr
                                    }).ToList();
                                    // This insert is its own command and is not part of the
                                    // transaction below.
                                    sqlTask.Insertable(zzwms).ExecuteCommand();
                                }
                                // Detail and header updates run inside one UseTran call on the
                                // CreateFromConfig database.
                                sqlTask.Ado.UseTran(() =>
                                {
                                    sqlTask.Updateable(dzbqMx).ExecuteCommand();
                                    sqlTask.Updateable(dzbqhz).ExecuteCommand();
                                });
                                // When every cached detail of the job has been written back, the
                                // cached job gets jkbs 9.
                                if (mixed.dzbqMx.All(d => d.jkbs == 2)) mixed.jkbs = 9;
                            }
                            else if (obj is JianHuoLanZiHao)
                            {
                                JianHuoLanZiHao zzwms2 = obj as JianHuoLanZiHao;
                                if (zzwms2 == null)
                                {
                                    this.unReturnDataQueue.Enqueue(obj);
                                    this.SetJPSTips("后扫篮子回写时发生异常：回写数据是空值");
                                    continue;
                                }
                                if (FrmMain.isShowMx == 1)
                                {
                                    this.SetJPSTips("开始处理篮子Lzh:" + zzwms2.lzh + "回写任务");
                                }
                                if (FrmMain.isShowMx == 1) this.SetJPSTips($"插入内容createtime={zzwms2.createtime}fhtbh={zzwms2.fhtbh}is_qr={zzwms2.is_qr}Job_No={zzwms2.Job_No}lzh={zzwms2.lzh}zcwbh={zzwms2.zcwbh}zt={zzwms2.zt}");
                                SqlSugarClient sqlLocal = new SqlSugarClient(CreateConnection.CreateSqlServerConfig());
                                // Every basket row goes into the local table. When LanZiType is 1,
                                // a copy with the same values is also inserted into
                                // caldetia_wms_jhlzh straight away.
                                sqlLocal.Insertable(zzwms2).ExecuteCommand();
                                if (this.LanZiType == 1)
                                {
                                    SqlSugarClient sqlTask = new SqlSugarClient(CreateConnection.CreateFromConfig());
                                    caldetia_wms_jhlzh zzwms = new caldetia_wms_jhlzh
                                    {
                                        lzh = zzwms2.lzh,
                                        createtime = zzwms2.createtime,
                                        fhtbh = zzwms2.fhtbh,
                                        Job_No = zzwms2.Job_No,
                                        zt = zzwms2.zt,
                                        zcwbh = zzwms2.zcwbh,
                                        is_qr = zzwms2.is_qr
                                    };
                                    sqlTask.Insertable(zzwms).ExecuteCommand();
                                }
                            }
                            else
                            {
                                this.SetJPSTips("数据库回写：无法识别的Object");
                            }
                        }
                        catch (Exception ex)
                        {
                            // The item, with any fields already set above, goes onto
                            // unReturnDataQueue, the message and stack trace are logged, and the
                            // loop goes on.
                            this.unReturnDataQueue.Enqueue(obj);
                            this.SetJPSTips("数据库数据回写时发生异常：" + ex.Message + ex.StackTrace);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Looks up the client address registered for slot key rData in IPTable and opens a new TCP
        /// connection to it on ClientPort. It sends one message and reads one reply, which is only
        /// logged.
        /// </summary>
        private void SendSocketClient(string rData, bool isLamp)
        {
            IPAddress clientAddress = null;
            try
            {
                // Scans IPTable for an exact key match and uses the first one found.
                foreach (KeyValuePair<string, IPAddress> item in this.IPTable)
                {
                    if (item.Key == rData)
                    {
                        clientAddress = item.Value;
                        break;
                    }
                }
                if (clientAddress == null)
                {
                    this.SetDPSTips("发送信息给客户端：" + rData + "未获取到传输地址");
                    return;
                }
                // Each call connects afresh, and the using block disposes the socket even when
                // Connect or Receive throws.
                IPEndPoint clientEP = new IPEndPoint(clientAddress, this.ClientPort);
                using (Socket clientSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp))
                {
                if (FrmMain.isShowMx == 1) this.SetDPSTips($"发送【{clientEP.Address.ToString()}】按键:【{rData}】");
                clientSocket.Connect(clientEP);
                if (clientSocket.Connected)
                {
                    // The payload is UTF-16 text "slot$flag" with the bool written by ToString.
                    // For example, slot "07" and isLamp true give "07$True", which is 14 bytes.
                    byte[] sendBytes = Encoding.Unicode.GetBytes(string.Format("{0}${1}", rData, isLamp));
                    clientSocket.Send(sendBytes);
                    byte[] receiveBytes = new byte[1024];
                    // Receive blocks until the client answers or closes. At most 1024 bytes are
                    // read and the rest of the buffer stays zero, which the Replace below strips
                    // after decoding.
                    clientSocket.Receive(receiveBytes);
                    string reply = Encoding.Unicode.GetString(receiveBytes);
                    reply = reply.Replace("\0", "");
                    if (FrmMain.isShowMx == 1) this.SetDPSTips($"接收【{clientSocket.RemoteEndPoint.ToString()}】回复:【{reply}】");
                    clientSocket.Close();
                }
                }
            }
            catch (SocketException ex)
            {
                // clientAddress is already set whenever a socket call can throw, since the null
                // case returns before the socket is created.
                this.SetDPSTips("发送信息给客户端：" + ex.Message + " IP:" + clientAddress.ToString());
            }
            catch (Exception ex)
            {
                this.SetDPSTips("发送信息给客户端：" + ex.Message);
            }
        }

        /// <summary>
        /// Accepts client connections while tokenDPS is not cancelled. Each accepted socket gets a
        /// UTF-16 greeting and is handed to ReceiveMessage through BeginInvoke, so every client is
        /// read on its own pool thread while this loop returns to Accept. Accept blocks, so
        /// cancellation is only noticed after the next client connects or Accept fails.
        /// </summary>
        private void ListenClientConnect()
        {
            while (!this.tokenDPS.IsCancellationRequested)
            {
                try
                {
                    this.SetDPSTips("等待接收消息");
                    Socket listenSocket = this.serverSocket.Accept();
                    listenSocket.Send(Encoding.Unicode.GetBytes("Server Say Hello"));
                    Action receive = () =>
                    {
                        this.ReceiveMessage(listenSocket);
                    };
                    receive.BeginInvoke(null, null);
                    this.SetDPSTips("客户连接[" + listenSocket.RemoteEndPoint.ToString() + "]");
                }
                catch (Exception ex)
                {
                    // An exception from Accept or the greeting is logged and the loop tries again.
                    this.SetDPSTips("监听客户端连接发生异常:" + ex.Message);
                }
            }
        }

        /// <summary>
        /// Reads UTF-16 messages from one client until it disconnects, a call throws, or tokenDPS
        /// is cancelled. A message in the ":fz&amp;" form is checked first; each accepted message
        /// is passed to SetLedNum and acknowledged with "Server Say Yes".
        /// </summary>
        private void ReceiveMessage(object clientSocket)
        {
            Socket socket = (Socket)clientSocket;
            while (!this.tokenDPS.IsCancellationRequested)
            {
                try
                {
                    // A fresh zeroed buffer each turn matters because all 2048 bytes are decoded,
                    // and the unused zero bytes become NUL characters that the Replace below
                    // removes. A message longer than the buffer arrives over several reads and is
                    // handled as several messages.
                    byte[] buffer = new byte[2048];
                    // Zero bytes: the client has closed the connection.
                    if (socket.Receive(buffer) == 0) { this.SetDPSTips("接收消息 :客户端断开链接"); socket.Close(); return; }
                    string message = Encoding.Unicode.GetString(buffer);
                    message = message.Replace("\0", "");
                    IPEndPoint remoteEP = socket.RemoteEndPoint as IPEndPoint;
                    if (FrmMain.isShowMx == 1) this.SetDPSTips($"接收客户端{remoteEP}消息{message}");
                    // Frames of the form ":fz&length&content" are checked. For example,
                    // ":fz&5&ABCDE" passes because "ABCDE" has 5 characters, while a wrong length,
                    // or one that will not parse and so counts as 0, gets "Retry" and is not
                    // processed. Split cuts the content at any further '&', and a ":fz&" message
                    // with fewer than three parts throws, which closes the connection.
                    if (message.StartsWith(":fz&"))
                    {
                        string lengthText = message.Split('&')[1];
                        string content = message.Split('&')[2];
                        int length = 0;
                        int.TryParse(lengthText, out length);
                        if (length != content.Length)
                        {
                            socket.Send(Encoding.Unicode.GetBytes("Retry"));
                            continue;
                        }
                    }
                    // SetLedNum catches its own exceptions, so the client is acknowledged even
                    // when handling failed.
                    this.SetLedNum(message, remoteEP.Address);
                    socket.Send(Encoding.Unicode.GetBytes("Server Say Yes"));
                }
                catch (Exception ex)
                {
                    // Any other failure, including a reset connection, closes the socket and ends
                    // this client's loop.
                    if (FrmMain.isShowMx == 1) this.SetDPSTips("接收消息 :" + ex.Message);
                    this.SetDPSTips("接收消息 :客户端断开链接");
                    socket.Close();
                    return;
                }
            }
        }

        /// <summary>
        /// Dispatches a client message by prefix. ":led" commands go to DoLedTask, ":fz&amp;"
        /// frames go to BindDPSFzTask, and everything else goes to BindDPSTask along with the
        /// sender's address. Exceptions are logged here and not passed on to ReceiveMessage.
        /// </summary>
        private void SetLedNum(string recStr, IPAddress ip)
        {
            try
            {
                if (FrmMain.isShowMx == 1) this.SetDPSTips($"传送LED控制命令{recStr}|{ip.ToString()}");
                if (recStr.StartsWith(":led"))
                {
                    this.DoLedTask(recStr);
                }
                else if (recStr.StartsWith(":fz&"))
                {
                    this.BindDPSFzTask(recStr, ip);
                }
                else
                {
                    this.BindDPSTask(recStr, ip);
                }
            }
            catch (Exception ex)
            {
                this.SetDPSTips("处理播种任务LED命令传递-SetLedNum:" + ex.Message);
            }
        }

        /// <summary>
        /// Handles the ":led" commands. The three fixed commands call the matching LED function
        /// once per distinct gateway among the mapped slots in FHTLemp, with 0 as the second
        /// argument. ":led&amp;slot" queues a switch-off for that slot's lamp, and any other ":led"
        /// text does nothing.
        /// </summary>
        private void DoLedTask(string recStr)
        {
            if (recStr == ":ledreset")
            {
                foreach (int gatewayId in this.FHTLemp.Values.Select(d => d.GatewayID).Distinct())
                {
                    LED.Tag_Reset(gatewayId, 0);
                }
            }
            else if (recStr == ":ledon")
            {
                foreach (int gatewayId in this.FHTLemp.Values.Select(d => d.GatewayID).Distinct())
                {
                    LED.Tag_GetAddr(gatewayId, 0);
                }
            }
            else if (recStr == ":ledoff")
            {
                foreach (int gatewayId in this.FHTLemp.Values.Select(d => d.GatewayID).Distinct())
                {
                    LED.Tag_Clear(gatewayId, 0);
                }
            }
            else if (recStr.StartsWith(":led&"))
            {
                // For example, ":led&07" gives slot key "07", the same key StartDPS made from
                // "FHT07".
                string fhtJwh = recStr.Split('&')[1];
                // The check uses FHTFenZu and then FHTLemp is indexed. StartDPS adds every slot
                // key to both, so a key in one is found in the other.
                if (!this.FHTFenZu.ContainsKey(fhtJwh))
                {
                    this.SetDPSTips("该标签位" + fhtJwh + "未映射，无法熄灭");
                }
                else
                {
                    LempContectData lemp = this.FHTLemp[fhtJwh];
                    // This is the same switch-off command ("N", Interval -3) that thChuLiFhAction
                    // queues when a grating hit completes a job.
                    this.LiangDengDataQueue.Enqueue(new LempLiangData
                    {
                        GatewayID = lemp.GatewayID,
                        NodeAddr = int.Parse(lemp.NodeAddr),
                        CaseUnit = "",
                        PieceUnit = 0,
                        Ldbs = "N",
                        Interval = -3,
                        DdxsqStr = "",
                        Information = string.Format("熄灭复核台标签{0}=G:{1}N:{2}", lemp.FenZu, lemp.GatewayID, lemp.NodeAddr)
                    });
                    this.SetDPSTips(string.Format("熄灭复核台标签{0}=G:{1}N:{2}", lemp.FenZu, lemp.GatewayID, lemp.NodeAddr));
                }
            }
        }
    }
}
