using System;
using System.Threading;
using System.Threading.Tasks;
using FenZuTaskQueues = System.Collections.Concurrent.ConcurrentDictionary<string, System.Collections.Concurrent.ConcurrentQueue<CalvaRia.Model.FenZuTask>>;
using CalvaRia.Model;
using System.Collections.Generic;
using CalvaRia.Del;
using FenZuLiangBags = System.Collections.Concurrent.ConcurrentDictionary<string, System.Collections.Concurrent.ConcurrentBag<CalvaRia.Model.LempLiangData>>;
using FenZuLempBags = System.Collections.Concurrent.ConcurrentDictionary<string, System.Collections.Concurrent.ConcurrentBag<CalvaRia.Model.LempContectTable>>;
using ObjectMap = System.Collections.Concurrent.ConcurrentDictionary<string, object>;
using SqlSugar;
using System.Linq;
using StringMap = System.Collections.Concurrent.ConcurrentDictionary<string, string>;
using Newtonsoft.Json;
using System.Net.Sockets;
using LempDataMap = System.Collections.Concurrent.ConcurrentDictionary<string, CalvaRia.Model.LempContectData>;
using LiangDataQueue = System.Collections.Concurrent.ConcurrentQueue<CalvaRia.Model.LempLiangData>;
#if WCS
using WCS;
#endif
using System.Text;
using LiangDataQueues = System.Collections.Concurrent.ConcurrentDictionary<string, System.Collections.Concurrent.ConcurrentQueue<CalvaRia.Model.LempLiangData>>;
using ObjectQueue = System.Collections.Concurrent.ConcurrentQueue<object>;
using CalvaRia.Bel;
using System.Collections.Concurrent;

namespace CalvaRia.Bel
{
    /// <summary>
    /// 亮灯任务处理类，负责读取亮灯信息，并处理将亮灯消息合并后发送相关的点亮任务
    /// </summary>
    public partial class LightTaskHelper
    {
        public int RwcsKjfs;

        private FenZuLiangBags LastFmAddr;

        #region 定时器与工作线程
        /// <summary>
        /// 定时从数据库中拉取任务的定时器
        /// </summary>
        private System.Threading.Timer tiGetTaskFromSql;
        private System.Threading.Timer tiCheckTaskNoUpdate;
        private System.Threading.Thread thTaskQueue;
        private System.Threading.Thread thLempLight;
        private System.Threading.Thread thChuLiLanZi;
        private System.Threading.Thread thChuLiData;
        #endregion

        public void SetJPSTips(string str)
        {
            // Every tip is timestamped to the millisecond and then queued for display. Type 0
            // marks it as a JPS message.
            string msg = "--" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + "\r\n--" + str + "\r\n\r\n";
            QueTips.Tips.Enqueue(new QueueModel() { Type = 0, Msg = msg });
        }
        public void SetDPSTips(string str)
        {
            string msg = "--" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + "\r\n--" + str + "\r\n\r\n";
            QueTips.Tips.Enqueue(new QueueModel() { Type = 1, Msg = msg });
        }
        public void SetErrTips(string str)
        {
            string msg = "--" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + "\r\n--" + str + "\r\n\r\n";
            QueTips.Tips.Enqueue(new QueueModel() { Type = 2, Msg = msg });
        }
        private bool IsPickLemp(int lempType)
        {
            // These are the label types registered per group in fenzuLemp. FhtShowBs 1 resend
            // turns off all of them.
            return lempType == (int)ELempType.PLemp || lempType == (int)ELempType.DiYiShinPLemp ||
                   lempType == (int)ELempType.DiErShinPLemp || lempType == (int)ELempType.DiSanShinPLemp || lempType == (int)ELempType.OrderPLemp;
        }
        private bool IsLangDeng(int lempType)
        {
            return lempType == (int)ELempType.LangDengLemp ||
                lempType == (int)ELempType.RulempAndPLemp ||
                lempType == (int)ELempType.Rulemp;
        }

        public void StartJPS()
        {
            // Startup runs off the calling thread. Any failure is only posted as a tip, and an
            // early return leaves the timers and threads below unstarted.
            Task.Factory.StartNew(() =>
            {
                try
                {
                    SqlSugarClient primaryDB = new SqlSugarClient(CreateConnection.CreateSqlServerConfig());
                    List<LempFenZuTable> list = primaryDB.Queryable<LempFenZuTable>().OrderBy(d => d.XuHao, OrderByType.Asc).ToList();
                    if (list == null || list.Count == 0)
                    {
                        SetJPSTips("未获取到分组信息,请先维护分组");
                        return;
                    }
                    else
                    {
                        list.ForEach((d) =>
                        {
                            fenzuConCurrent.Add(d);
                        });
                    }
                    // Mappings whose Jwh starts with "FHT" are excluded. Each remaining mapping is
                    // indexed by group, by group+"X"+aisle and by gateway+node. Duplicate
                    // gateway/node pairs are skipped within each index.
                    List<LempContectTable> lempContact = primaryDB.Queryable<LempContectTable>().Where(d => !d.Jwh.StartsWith("FHT")).ToList();
                    if (lempContact == null || lempContact.Count == 0)
                    {
                        SetJPSTips("未获取到标签映射信息,请先维护标签映射");
                        return;
                    }
                    lempContact.ForEach((d) =>
                    {
                        lempList.Add(d);
                        if (IsPickLemp(d.LempType))
                        {
                            if (!fenzuLemp.ContainsKey(d.FenZu))
                            { fenzuLemp.TryAdd(d.FenZu, new ConcurrentBag<LempContectTable>()); }
                            if (!fenzuLemp[d.FenZu].Any((s) => d.GatewayID == s.GatewayID && d.NodeAddr == s.NodeAddr))
                            { fenzuLemp[d.FenZu].Add(d); }
                        }
                        if (d.LempType == (int)ELempType.DDXSQ)
                        {
                            hasOrderShine = true;
                            if (FenOrderShine.ContainsKey(d.FenZu))
                            {
                                if (!FenOrderShine[d.FenZu].Any((x) => x.GatewayID == d.GatewayID && x.NodeAddr == d.NodeAddr))
                                {
                                    FenOrderShine[d.FenZu].Add(d);
                                }
                            }
                            else
                            {
                                FenOrderShine.TryAdd(d.FenZu, new ConcurrentBag<LempContectTable>() { d });
                            }
                        }
                        if (IsLangDeng(d.LempType))
                        {
                            if (XiangDaoList.ContainsKey(d.FenZu + "X" + d.XiangDao))
                            {
                                if (!XiangDaoList[d.FenZu + "X" + d.XiangDao].Any((x) => x.GatewayID == d.GatewayID && x.NodeAddr == d.NodeAddr))
                                {
                                    XiangDaoList[d.FenZu + "X" + d.XiangDao].Add(d);
                                }
                            }
                            else
                            {
                                XiangDaoList.TryAdd(d.FenZu + "X" + d.XiangDao, new ConcurrentBag<LempContectTable>() { d });
                            }
                        }
                        // The gateway ID and node address are joined with no separator to form the
                        // key. The resend and record lookups build the same key, so any change to
                        // this format has to be made in all of them.
                        if (!GateLemp.ContainsKey(d.GatewayID.ToString() + d.NodeAddr))
                        {
                            GateLemp.TryAdd(d.GatewayID.ToString() + d.NodeAddr, new LempContectData()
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
                        if (!LightDataRecord.GateLempData.ContainsKey(d.GatewayID.ToString() + d.NodeAddr))
                        {
                            LightDataRecord.GateLempData.TryAdd(d.GatewayID.ToString() + d.NodeAddr, new DataModel());
                        }

                    });
                    hasLangDeng = !XiangDaoList.IsEmpty;

                    #region 亮灯发送容器，所有从任务信息处理队列中拆分出来的亮灯任务都将发往这个容器
                    foreach (var item in fenzuConCurrent)
                    {
                        taskFactory.TryAdd(item.FenZu, new ConcurrentQueue<FenZuTask>());
                        // A zone without an order display gets an empty list, so the readers of
                        // FenOrderShine find every zone once hasOrderShine is set.
                        if (hasOrderShine) FenOrderShine.TryAdd(item.FenZu, new ConcurrentBag<LempContectTable>());
                    }
                    #endregion
                    #region RFId


                    // With RFID on, an empty picker table stops startup before any timer or thread
                    // is created.
                    if (RFID_On == 1)
                    {
                        // 抓取拣货员
                        List<RfidBindHumanTable> list_rebht = primaryDB.Queryable<RfidBindHumanTable>().ToList();
                        if (list_rebht == null || list_rebht.Count == 0)
                        {
                            SetJPSTips("未获取到拣货员信息,请先维护拣货员");
                            return;
                        }
                        foreach (var item in list_rebht)
                        {
                            DzyNameList.TryAdd(item.UID, item.DzyName);
                        }
                        if (GlobalSetting.cj == EBqCj.ShangShang)
                            LED.AB_TAG_RFID(GatewayIDs.ToArray(), (byte)RFID_On);
                    }
                    #endregion

                    if (Last_FM == 1)
                    {
                        LastFmAddr = new FenZuLiangBags();
                    }
                    #region 定时器与线程
                    #region 定时拉取表mssql数据 软件启动的时候 -01
                    // The null checks keep a second StartJPS call from creating duplicate timers
                    // or threads while the earlier ones still exist.
                    if (tiGetTaskFromSql == null)
                    {
                        // Due time 0 makes the first pull start right away; after that the pull
                        // repeats every taskInterval seconds.
                        tiGetTaskFromSql = new System.Threading.Timer(tiGetTaskFromSql_Tick, null, 0, taskInterval * 1000);
                    }
                    #endregion
                    #region 检查刷新回写数据已回写但是任务设备没有反馈的数据记录（更改状态） 软件启动的时候-02
                    if (tiCheckTaskNoUpdate == null)
                    {
                        tiCheckTaskNoUpdate = new System.Threading.Timer(tiCheckTaskNoUpdate_Tick, null, 0, 5000);
                    }
                    #endregion

                    #region 从任务队列内部取亮灯任务信息并放入亮灯任务队列。发送任务可以启动线程和定时器
                    // GetTaskType selects the pipeline: the task-queue thread starts only when it
                    // is not 1, and the basket thread only when it is not 0.
                    if (thTaskQueue == null && GetTaskType != 1)
                    {
                        thTaskQueue = new System.Threading.Thread(tiTaskQueue_Tick);
                        thTaskQueue.SetApartmentState(System.Threading.ApartmentState.MTA);
                        thTaskQueue.IsBackground = true;
                        thTaskQueue.Start();
                    }
                    #endregion
                    #region 从亮灯任务队列内部取亮灯任务进行灭揉灯操作 软件启动的时候-04
                    if (thLempLight == null)
                    {
                        thLempLight = new System.Threading.Thread(tiLempLight_Tick);
                        thLempLight.SetApartmentState(System.Threading.ApartmentState.MTA);
                        thLempLight.IsBackground = true;
                        thLempLight.Start();
                    }
                    #endregion
                    #region 从揉灯队列中提取不适合合并的揉灯条目 软件启动的时候-05
                    if (thChuLiLanZi == null && GetTaskType != 0)
                    {
                        thChuLiLanZi = new System.Threading.Thread(tiChuLiLanZi_Tick);
                        thChuLiLanZi.SetApartmentState(System.Threading.ApartmentState.MTA);
                        thChuLiLanZi.IsBackground = true;
                        thChuLiLanZi.Start();
                    }
                    #endregion
                    #region 数据处理线程 软件启动的时候-07
                    if (thChuLiData == null)
                    {
                        thChuLiData = new System.Threading.Thread(tiChuLiData_Tick);
                        thChuLiData.SetApartmentState(System.Threading.ApartmentState.MTA);
                        thChuLiData.IsBackground = true;
                        thChuLiData.Start();
                    }
                    #endregion
                    #region 网关相关任务
                    // Gateway threads start only when tokenTotall is already cancelled. A fresh
                    // token source is then created, so gateway threads from an earlier run are not
                    // started a second time.
                    if (tokenTotall.IsCancellationRequested)
                    {
                        ctsTotall = new CancellationTokenSource();
                        tokenTotall = ctsTotall.Token;
                        #region 将处理完的数据整理后循环发送
                        if (thLiangDeng == null)
                        {
                            thLiangDeng = new System.Threading.Thread(tiLiangDeng_Tick);
                            thLiangDeng.SetApartmentState(System.Threading.ApartmentState.MTA);
                            thLiangDeng.IsBackground = true;
                            thLiangDeng.Start();
                        }
                        #endregion
                        #region 从返回队列中取出亮灯任务结果 软件启动的时候-10
                        if (thChuLiJieGuo == null)
                        {
                            thChuLiJieGuo = new System.Threading.Thread(tiChuLiJieGuo_Tick);
                            thChuLiJieGuo.SetApartmentState(System.Threading.ApartmentState.MTA);
                            thChuLiJieGuo.IsBackground = true;
                            thChuLiJieGuo.Start();
                        }
                        #endregion
                        #region 定时接收网关返回的消息
                        if (tiReciveMsg == null)
                        {
                            // The receive timer fires every 10 ms, so its handler needs to finish
                            // well within that interval.
                            tiReciveMsg = new System.Threading.Timer(tiReciveMsg_Tick, null, 0, 10);
                        }
                        #endregion
                    }
                    #endregion
                    #endregion
                    if (GlobalSetting.cj == EBqCj.FenveDex)
                    {
                        hsLed.setEventWay();
                    }
                    SetJPSTips("服务已启动");
                }
                catch (Exception ex)
                {
                    SetJPSTips("开始执行任务发生异常：" + ex.Message + ex.StackTrace);
                }

            });
        }

        public void StopJPS()
        {
            #region WCS
            // Cancelling ctsJPS ends the loop in tiTaskQueue_Tick. The threads are also aborted
            // and their fields cleared to null, so a later StartJPS will create new ones.
            ctsJPS.Cancel();
            if (thChuLiData != null)
            {
                if (thChuLiData.IsAlive)
                    thChuLiData.Abort();
                thChuLiData = null;
            }
            if (thChuLiLanZi != null)
            {
                if (thChuLiLanZi.IsAlive)
                    thChuLiLanZi.Abort();
                thChuLiLanZi = null;
            }
            if (tiGetTaskFromSql != null)
            {
                // Change(-1, -1) stops the timer without disposing it, and the field is then
                // cleared.
                tiGetTaskFromSql.Change(-1, -1);
                tiGetTaskFromSql = null;
            }

            if (tiCheckTaskNoUpdate != null)
            {
                tiCheckTaskNoUpdate.Change(-1, -1);
                tiCheckTaskNoUpdate = null;
            }
            if (thLempLight != null)
            {
                if (thLempLight.IsAlive)
                    thLempLight.Abort();
                thLempLight = null;
            }
            if (thTaskQueue != null)
            {
                if (thTaskQueue.IsAlive)
                    thTaskQueue.Abort();
                thTaskQueue = null;
            }
            // The gateway threads and the receive timer are stopped only when tokenDPS is already
            // cancelled.
            if (tokenDPS.IsCancellationRequested)
            {
                ctsTotall.Cancel();
                if (thLiangDeng != null)
                {
                    if (thLiangDeng.IsAlive)
                        thLiangDeng.Abort();
                    thLiangDeng = null;
                }
                if (thChuLiJieGuo != null)
                {
                    if (thChuLiJieGuo.IsAlive)
                        thChuLiJieGuo.Abort();
                    thChuLiJieGuo = null;
                }
                if (tiReciveMsg != null)
                {
                    tiReciveMsg.Change(-1, -1);
                    tiReciveMsg = null;
                }
            }
            #endregion
            SetJPSTips("服务已停止");
        }
        public void SetTiFromSQL()
        {
            // Triggers a pull right away and then resumes the normal interval. Nothing happens if
            // the timer is not running.
            if (tiGetTaskFromSql != null)
                tiGetTaskFromSql.Change(0, taskInterval * 1000);
        }

        /// <summary>
        /// 清空网关内部灭灯队列
        /// </summary>
        public void ClearGateway()
        {
            if (GlobalSetting.cj == EBqCj.ShangShang)
            {
                // With the ShangShang driver, the clear is sent only if at least one gateway
                // reports Connected; otherwise the call does nothing.
                if (GatewayState.Values.Any(d => d == (int)EGWState.Connected))
                {
                    LED.ClearGWQuene();
                    LED.Tag_Clear(GatewayIDs);
                    LED.Dap_Close();
                }
            }
            else
            {
                hsLed.Stop();
            }
        }
        /// <summary>
        /// 更改某个分组任务的状态
        /// </summary>
        /// <param name="fenzu"></param>
        public void RestartJPS(string fenzu)
        {
            try
            {
                // 相同任务3s内重发只有一次
                bool need = false;
                // Debounce per group: a resend runs only if more than 3 s have passed since the
                // last accepted one for this group. The first request for a group always runs and
                // records its time.
                if (FzRestartTime.ContainsKey(fenzu))
                {
                    double secs = (DateTime.Now - FzRestartTime[fenzu]).TotalSeconds;
                    if (secs > 3)
                    {
                        need = true;
                        FzRestartTime[fenzu] = DateTime.Now;
                    }
                }
                else
                {
                    FzRestartTime.Add(fenzu, DateTime.Now);
                    need = true;
                }

                if (!need)
                {
                    return;
                }
                FenZuTask fenzuTask = OnlyOne.Intence.JPSFactory[fenzu];
                bool allPicked = true;
                // Details not yet marked State are the labels still lit. If any exist, allPicked
                // ends false and each is turned off first; if none exist, the whole task is
                // treated as finished and the group displays are reset instead.
                var listNeedDengOff = fenzuTask.Details.Where(d => !d.State);

                foreach (JobMx m in listNeedDengOff)
                {
                    allPicked = false;
                    #region 重送前灭灯
                    LiangDengDataQueue.Enqueue(new LempLiangData()
                    {
                        GatewayID = m.Lemp.GatewayID,
                        NodeAddr = int.Parse(m.Lemp.NodeAddr),
                        CaseUnit = "",
                        PieceUnit = 0,
                        Ldbs = "M",
                        Interval = -3,
                        DdxsqStr = m.jwh,
                        Information = string.Format("任务重送,先灭掉已经亮灯的标签:{0}=G:{1}N:{2}", fenzu, m.Lemp.GatewayID, m.Lemp.NodeAddr)
                    });
                    LempLiangData parked = null;
                    // Drain every pending light command still waiting for this gateway+node key,
                    // so a stale command cannot relight the label after the off command queued
                    // above. The loop ends on the first null from TryDequeue.
                    if (DengWaitingDataQueue.ContainsKey(m.Lemp.GatewayID.ToString() + m.Lemp.NodeAddr))
                    {
                        do
                        {
                            DengWaitingDataQueue[m.Lemp.GatewayID.ToString() + m.Lemp.NodeAddr].TryDequeue(out parked);
                        }
                        while (parked != null);
                    }
                    #endregion
                }
                if (allPicked)
                {
                    // Order-display and buzzer resets run only when order displays were loaded at
                    // startup and FhtShowBs is 0. FhtShowBs 1 instead turns off every pick label
                    // in the group.
                    if (hasOrderShine && FhtShowBs == 0)
                    {
                        foreach (var item in FenOrderShine[fenzu])
                        {
                            LiangDengDataQueue.Enqueue(new LempLiangData()
                            {
                                GatewayID = item.GatewayID,
                                NodeAddr = int.Parse(item.NodeAddr),
                                IsFmq = false,
                                PieceUnit = 0,
                                Ldbs = "M",
                                Interval = -3,
                                DdxsqStr = "",
                                Information = string.Format("重启任务，订单显示器显示灭灯{0}=G:{1}N:{2}", fenzu, item.GatewayID, item.NodeAddr)
                            });
                            LiangDengDataQueue.Enqueue(new LempLiangData()
                            {
                                GatewayID = item.GatewayID,
                                NodeAddr = int.Parse(item.NodeAddr),
                                IsFmq = true,
                                FmqState = 0,
                                Ldbs = "M",
                                Interval = -3,
                                DdxsqStr = "",
                                Information = string.Format("重启任务，蜂鸣器停掉{0}=G:{1}N:{2}", fenzu, item.GatewayID, item.NodeAddr)
                            });
                        }

                    }
                    else
                    {
                        if (FhtShowBs == 1)
                        {
                            // A missing group only posts a tip. The indexer on the next line then
                            // throws, and the outer catch reports that as a resend failure.
                            if (!fenzuLemp.ContainsKey(fenzu))
                                SetJPSTips("依据当前任务实例发送亮灯任务时发生异常：分组内部标签列表中不包含分组" + fenzu);
                            foreach (var item in fenzuLemp[fenzu])
                            {
                                LiangDengDataQueue.Enqueue(new LempLiangData()
                                {
                                    GatewayID = item.GatewayID,
                                    NodeAddr = int.Parse(item.NodeAddr),

                                    CaseUnit = fenzuTask.fhtbh.Split('-')[0],
                                    PieceUnit = int.Parse(fenzuTask.fhtbh.Split('-')[1]),
                                    Ldbs = "M",
                                    Interval = -3,
                                    DdxsqStr = "",
                                    Information = string.Format("重启任务，区域内全部电子标签灭掉{0}=G:{1}N:{2}", fenzu, item.GatewayID, item.NodeAddr)
                                });
                            }
                        }
                    }
                    //更改被重启的任务状态
                    OnlyOne.Intence.JPSFactory[fenzu].TaskState = EFzTState.wcs_sending_no_over;
                }
                else
                {
                    SetJPSTips("进行亮灯任务重送，开始更改任务状态……");
                    OnlyOne.Intence.JPSFactory[fenzu].TaskState = EFzTState.wcs_delete_add_gd;
                    // MxCount is reset to the number of details not yet sent and submitted
                    // successfully. Those same details are marked unlit so the send loop will
                    // light them again.
                    OnlyOne.Intence.JPSFactory[fenzu].MxCount = fenzuTask.Details.Where(d => d.jkbs != (int)EJkbs.SendSuccessAndSubmitSuccess).Count();
                    fenzuTask.Details.Where(d => d.jkbs != (int)EJkbs.SendSuccessAndSubmitSuccess).ToList().ForEach((d) => d.State = false);
                }

                SetJPSTips("任务重送完成");
            }
            catch (Exception ex)
            {
                SetJPSTips("任务重送发生异常：" + ex.Message);
            }
        }

        #region 回写数据操作 TiCheckTaskNoUpdateTick

        /// <summary>
        /// 检查刷新回写数据已回写但是任务设备没有反馈的数据记录（更改状态）
        /// </summary>
        /// <param name="state"></param>
        private void tiCheckTaskNoUpdate_Tick(object state)
        {
            try
            {
                object obj;
                // Each tick moves at most one item from unReturnDataQueue back to backDataQueue,
                // so re-queuing happens at no more than one item every 5 s.
                unReturnDataQueue.TryDequeue(out obj);
                if (obj == null)
                    return;
                backDataQueue.Enqueue(obj);
            }
            catch (Exception ex)
            {
                SetJPSTips("处理未回写任务异常：" + ex.Message + ex.StackTrace);
            }
        }
        #endregion

        #region 定时从数据库中拉取任务数据 TiGetTaskFromSql

        /// <summary>
        /// 定时从数据库中拉取任务数据
        /// </summary>
        private void tiGetTaskFromSql_Tick(object obj)
        {
            // Reentrancy guard: Exchange returns the old value, so a tick that finds sqlLock
            // already 1 returns at once while an earlier pull is still running. Every exit path of
            // the pull below must reset sqlLock to 0, or no later tick will ever pull again.
            if (Interlocked.Exchange(ref sqlLock, 1) == 1)
                return;

#if WCS
            Task.Factory.StartNew(() =>
            {
                SetJPSTips($"开始拉取分拣任务数据,取数时间间隔为{taskInterval}s");
                SqlSugarClient StateDB = null;
                try
                {
                    StateDB = new SqlSugarClient(CreateConnection.CreateOracleConfig());
                    StringBuilder sb = new StringBuilder();
                    sb.AppendLine("SELECT M.*, I.XXGBM FROM (SELECT A.*, B.FJSLSL, B.ZJE, C.JZH FROM  ");
                    sb.AppendLine("(SELECT SKJRQ, FHT, KHBH, KHMC, ZSBH, ZSMC, ZDBH, ZDMC, PLCBH  ");
                    sb.AppendLine("FROM DWD_FJ_SKJDDZB  WHERE CUNYI_FLAG IS NULL AND KHBH IS NOT NULL)A");
                    sb.AppendLine("LEFT JOIN ");
                    sb.AppendLine("(SELECT UDNBM, IDSTAMP, SFSRD, FJSHSJ, FJSLSL, ZJE  ");
                    sb.AppendLine("FROM DWD_FJ_SPFJMXB)B ");
                    sb.AppendLine("ON A.FHT = B.UDNBM  ");
                    sb.AppendLine("LEFT JOIN ");
                    sb.AppendLine("(SELECT C2.JZH, C1.UDNBM FROM (SELECT UDNBM, JZHBM FROM DWD_FJ_GBCCB)C1 ");
                    sb.AppendLine("LEFT JOIN (SELECT JZH, IDSTAMP FROM DWD_FJ_FHJ_HZB)C2 ");
                    sb.AppendLine("ON C1.JZHBM = C2.IDSTAMP)C ");
                    sb.AppendLine("ON A.FHT = C.UDNBM)M ");
                    sb.AppendLine("LEFT JOIN (SELECT IDSTAMP, XXGBM FROM SYS_SFQ_XX)I ");
                    sb.AppendLine("ON M.PLCBH = I.IDSTAMP ");
                    sb.AppendLine("ORDER BY M.SKJRQ ");
                    List<object> ret = StateDB.SqlQueryable<object>(sb.ToString()).ToList();
                    if (ret == null || ret.Count == 0)
                    {
                        // Empty result: release the guard before the early return, otherwise the
                        // next tick would find sqlLock still 1 and skip forever.
                        Interlocked.Exchange(ref sqlLock, 0);
                        return;
                    }
                    ret.ForEach(d =>
                    {
                        // A row goes to the first group whose BeginTime..EndTime window contains
                        // SKJRQ, both ends inclusive, taken in fenzuConCurrent order. A row that
                        // falls in no window is dropped silently.
                        LempFenZuTable fenzu = fenzuConCurrent.Where(m => ((dynamic)d).SKJRQ >= m.BeginTime && ((dynamic)d).SKJRQ <= m.EndTime).FirstOrDefault();
                        if (fenzu == null)
                            return;
                        fenzu.PlanStart = ((dynamic)d).SKJRQ.ToString("yyyy-MM-dd HH:mm:ss.fff");
                        OnlyOne.Intence.fenzus.TryAdd(fenzu.FenZu, fenzu);
                        FenZuTask task;
                        // When the group already has a task in JPSFactory, the row is merged into
                        // it: FJSLSL is added to MxCount and a new MLModel is keyed by ZDBH.
                        // TryAdd ignores a duplicate ZDBH, but its count has already been added.
                        if (OnlyOne.Intence.JPSFactory.ContainsKey(fenzu.FenZu))
                        {
                            task = OnlyOne.Intence.JPSFactory[fenzu.FenZu];
                            task.MxCount += Convert.ToInt32(((dynamic)d).FJSLSL);
                            task.MlMxs.TryAdd(((dynamic)d).ZDBH, new MLModel()
                            {
                                UID = Guid.NewGuid().ToString("N"),
                                AZBQ = ((dynamic)d).FHT,
                                HBSL = Convert.ToInt32(((dynamic)d).FJSLSL),
                                XBBQ = ((dynamic)d).ZDBH,
                                TryGetCount = 0
                            });
                        }
                        else
                        {
                            task = new FenZuTask();
                            task.Cpbz = ((dynamic)d).SKALX;
                            task.FZ = fenzu.FenZu;
                            task.wbbm = ((dynamic)d).KHBH;
                            task.SSPH = ((dynamic)d).KHMC;
                            task.hzno = Guid.NewGuid().ToString("N");
                            task.WaveID = ((dynamic)d).SKJRQ.ToString("yyyyMMdd") + ((dynamic)d).WAVE_BH;
                            task.plantime = ((dynamic)d).SKJRQ.ToString("yyyy-MM-dd HH:mm:ss.fff");
                            task.ZSBH = ((dynamic)d).ZSBH;
                            task.ZSMC = ((dynamic)d).ZSMC;
                            task.LY = ((dynamic)d).XXGBM;
                            task.ZDBH = ((dynamic)d).ZDBH;
                            task.Zdmc = ((dynamic)d).ZDMC;
                            // FHTGS is computed from the terminal name by IsFenDiVariable and
                            // narrowed to short.
                            task.FHTGS = (short)IsFenDiVariable(task.ZDMC);
                            task.Details = new List<JobMx>();
                            task.MxCount = Convert.ToInt32(((dynamic)d).FJSLSL);
                            task.MlMxs.TryAdd(((dynamic)d).ZDBH, new MLModel()
                            {
                                UID = Guid.NewGuid().ToString("N"),
                                AZBQ = ((dynamic)d).FHT,
                                HBSL = Convert.ToInt32(((dynamic)d).FJSLSL),
                                XBBQ = ((dynamic)d).ZDBH,
                                TryGetCount = 0
                            });
                        }
                        // Both the merged task and the new one are handed to TidyToTaskStream, so
                        // the same existing instance can be passed more than once in one pull.
                        TidyToTaskStream(task);
                    });
                    Interlocked.Exchange(ref sqlLock, 0);
                }
                catch (Exception ex)
                {
                    SetJPSTips("任务器获取任务发生异常：" + ex.Message + ex.StackTrace);
                    // Release the guard on failure too, so a database error only loses this round
                    // and the next tick retries.
                    Interlocked.Exchange(ref sqlLock, 0);
                }
            });
#else
            Task.Factory.StartNew(PullTasksFromSql);
#endif


        }
        #endregion


        #region 从任务队列内部取亮灯任务信息并放入亮灯任务队列里 FenxiaoThread
        /// <summary>
        /// 从任务队列内部取亮灯任务信息并放入亮灯任务队列
        /// </summary>
        private void tiTaskQueue_Tick()
        {
            // This is a busy loop with no wait between passes, so it keeps running until tokenJPS
            // is cancelled or the thread is aborted.
            while (!tokenJPS.IsCancellationRequested)
            {
                try
                {
                    #region 每个分组当前任务执行完成后才能继续取该分组任务队列中的任务
                    // A group takes its next queued task only when it has no current task, or its
                    // current task is over or marked for resend. When the dequeue finds nothing,
                    // the current task is left in place.
                    foreach (var fenzu in fenzuConCurrent)
                    {
                        var key = fenzu.FenZu;
                        #region 当前执行队列中还有任务的时候不能取新内容
                        if (OnlyOne.Intence.JPSFactory.ContainsKey(key))
                        {
                            if (OnlyOne.Intence.JPSFactory[key].TaskState == EFzTState.over)
                            {
                                FenZuTask fenzutask;
                                // taskFactory holds a queue for every group in fenzuConCurrent,
                                // filled at startup, so this indexer relies on StartJPS having
                                // completed first.
                                taskFactory[key].TryDequeue(out fenzutask);
                                if (fenzutask == null)
                                {
                                    continue;
                                }
                                OnlyOne.Intence.AddTask(key, fenzutask);
                                OnlyOne.Intence.JPSFactory[key].TaskState = EFzTState.wcs_send_ing;
                            }
                        }
                        else
                        {
                            FenZuTask fenzutask;
                            taskFactory[key].TryDequeue(out fenzutask);
                            if (fenzutask == null)
                            {
                                continue;
                            }
                            OnlyOne.Intence.AddTask(key, fenzutask);
                            OnlyOne.Intence.JPSFactory[key].TaskState = EFzTState.wcs_send_ing;
                        }
                        #endregion
                    }
                    #endregion
                }
                catch (Exception ex)
                {
                    SetJPSTips("给当前任务实例分配任务时发生异常：" + ex.Message + ex.StackTrace);
                }
            }
        }
        #endregion
    }
}
