/*
 * Turns the state of each zone's task into light messages for the zone's lamps, order displays and
 * buzzers. The loop runs until tokenJPS is cancelled, visiting each zone in fenzuConCurrent,
 * finding its task in OnlyOne.Intence.JPSFactory and adding LempLiangData items to
 * LiangDengDataQueue. A task in OrderAllot has its details lit through ChuLiLdRw, plus lane and
 * order-display messages, and then moves to JPSActived. A task in GetActive may sound the last
 * lamp's buzzer and is handed to ChuLiLdFht, which shows fhtbh and moves it to OutLightActived. A
 * task in OutLight is reset to Unactived and queued on backDataQueue, and its lamps, displays and
 * buzzers are switched off. Buzzers sounded in GetActive are recorded per zone in LastFmAddr, so
 * that OutLight can silence those same ones and empty the record.
 */
using CalvaRia.Del;
using CalvaRia.Model;
using Newtonsoft.Json;
using SqlSugar;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;


using RegServerControl;
namespace CalvaRia.Bel
{
    public partial class LightTaskHelper
    {
        #region 亮灯任务

        /// <summary>
        /// 依据当前任务实例，或亮灯或者灭灯
        /// </summary>
        private void tiLempLight_Tick()
        {
            // 通过CancellationToken判断是否要终止线程
            while (!tokenJPS.IsCancellationRequested)
                try
                {
                    // The try wraps this whole loop. An exception in one zone, such as a missing
                    // key or an fhtbh or NodeAddr that int.Parse rejects, skips every zone after
                    // it in this pass, and the outer while then starts a new pass from the first
                    // zone.
                    foreach (var fenzuRow in fenzuConCurrent)
                    {
                        string Fenzu = fenzuRow.FenZu;
                        // A zone with no task in JPSFactory is skipped, and a task in any state
                        // other than OrderAllot, GetActive or OutLight queues nothing.
                        if (OnlyOne.Intence.JPSFactory.ContainsKey(Fenzu))
                        {
                            FenZuTask taskItem = OnlyOne.Intence.JPSFactory[Fenzu];
                            // OrderAllot is handled first and ends at JPSActived, so the GetActive
                            // and OutLight checks below never match the same task in the same
                            // pass.
                            if (taskItem.TaskState == EFzTState.OrderAllot)
                            {
                                List<string> xiangdao = new List<string>();
                                JobMx LastBqMx = null;
                                // Only details whose jkbs is 1 or 4 are lit, in jwh order. Each
                                // one is held in LastBqMx and lit one step late, once the next
                                // detail is known, so that the dot flag can look ahead.
                                foreach (JobMx mx in taskItem.Details.Where(d => d.jkbs == 1 || d.jkbs == 4).OrderBy(d => d.jwh))
                                {
                                    if (LastBqMx != null)
                                    {
                                        // dot is "8" when the detail being lit and the one after
                                        // it go to the same lamp (same NodeAddr and GatewayID),
                                        // else "0". For example, details on G1/N5, G1/N5, G1/N6
                                        // get "8", "0", "0", and the last one gets its "0" after
                                        // the loop.
                                        string dot = LastBqMx.Lemp.NodeAddr == mx.Lemp.NodeAddr && LastBqMx.Lemp.GatewayID == mx.Lemp.GatewayID ? "8" : "0";
                                        ChuLiLdRw(LastBqMx, Fenzu, dot);
                                        if (hasLangDeng)
                                        {

                                            // The lane key is zone + "X" + lane and is kept once
                                            // in xiangdao even when several details share a lane,
                                            // so each lane's lamps get one X message per pass. A
                                            // lane is recorded only when hasLangDeng is set.
                                            if (!xiangdao.Contains(LastBqMx.Lemp.FenZu + "X" + LastBqMx.Lemp.XiangDao))
                                            {
                                                xiangdao.Add(LastBqMx.Lemp.FenZu + "X" + LastBqMx.Lemp.XiangDao);
                                            }
                                        }
                                    }
                                    LastBqMx = mx;
                                }
                                // The last detail has no follower, so it is lit with dot "0". When
                                // no detail matched, LastBqMx stays null and nothing is lit.
                                if (LastBqMx != null)
                                {
                                    ChuLiLdRw(LastBqMx, Fenzu, "0");
                                    if (hasLangDeng)
                                    {
                                        if (!xiangdao.Contains(LastBqMx.Lemp.FenZu + "X" + LastBqMx.Lemp.XiangDao))
                                        {
                                            xiangdao.Add(LastBqMx.Lemp.FenZu + "X" + LastBqMx.Lemp.XiangDao);
                                        }
                                    }
                                }
                                // cs lists every message now in LiangDengDataQueue as
                                // gateway-node=interval, including ones queued earlier for other
                                // zones and not yet taken. It is built on every pass but shown
                                // only when isShowMx is 1.
                                string cs = "";
                                foreach (LempLiangData m in LiangDengDataQueue)
                                {
                                    cs += m.GatewayID.ToString() + "-" + m.NodeAddr.ToString() + "=" + m.Interval.ToString() + ",";
                                }
                                if (FrmMain.isShowMx == 1) SetJPSTips("将灯放到队列中" + cs);
                                if (hasLangDeng)
                                {
                                    //通知对应所有巷道显示标签显示
                                    foreach (string XiangDao in xiangdao)
                                    {
                                        // A lane with no XiangDaoList entry is reported and
                                        // skipped, and the remaining lanes are still lit.
                                        if (!XiangDaoList.ContainsKey(XiangDao))
                                        {
                                            SetJPSTips("依据当前任务实例发送亮灯任务时发生异常：巷道标签列表中不包含巷道" + XiangDao);
                                            continue;
                                        }
                                        // Every lamp listed for the lane gets an X message whose
                                        // DdxsqStr is the lamp's ThirdAddr; NodeAddr must parse as
                                        // an int.
                                        var lemps = XiangDaoList[XiangDao];
                                        foreach (var lemp in lemps) //分组内的灯具
                                        {
                                            // Lane messages read LastBqMx.Job_No for their text;
                                            // a lane is listed only once a detail was lit.
                                            this.LiangDengDataQueue.Enqueue(new LempLiangData()
                                            {
                                                #region 灯具相关
                                                GatewayID = lemp.GatewayID, //所属网关id
                                                NodeAddr = int.Parse(lemp.NodeAddr),      //灯具地址,
                                                CaseUnit = "",     //单品数量
                                                PieceUnit = 0,  //件包数量
                                                Ldbs = "X",
                                                Interval = 0,
                                                Information = $"巷道亮X-拣货任务-任务{Fenzu}=G:{lemp.GatewayID}N:{lemp.NodeAddr}Job:{LastBqMx.Job_No},ID{LastBqMx.ID}",//操作说明，亮灯类型分析，成功失败信息提示等
                                                DdxsqStr = lemp.ThirdAddr.ToString(),//订单显示器请求串---------------------------------

                                                #endregion
                                            });
                                        };
                                    }
                                }


                                //通知订单显示器显示对应的订单显示器
                                if (hasOrderShine && FhtShowBs == 0)
                                {
                                    // The order display is lit only when it is configured and
                                    // FhtShowBs is 0. StartJPS gives every zone an entry in
                                    // FenOrderShine, empty for a zone without a display.
                                    foreach (LempContectTable mMie in FenOrderShine[Fenzu])
                                    {
                                        // Each display shows taskItem.rwbs. LastBqMx is null here
                                        // when no detail matched, which is why the text uses ?.
                                        // only in this message.
                                        this.LiangDengDataQueue.Enqueue(new LempLiangData()
                                        {
                                            #region 灯具相关
                                            GatewayID = mMie.GatewayID, //所属网关id
                                            NodeAddr = int.Parse(mMie.NodeAddr),      //灯具地址,
                                            CaseUnit = "",     //单品数量
                                            PieceUnit = 0,  //件包数量
                                            Interval = 0,
                                            Ldbs = "O",
                                            Information = $"订单显示器亮O-拣货任务-任务{Fenzu}=G:{mMie.GatewayID}N:{mMie.NodeAddr}Job:{LastBqMx?.Job_No},ID{LastBqMx?.ID}Rwbs{taskItem.rwbs}",//操作说明，亮灯类型分析，成功失败信息提示等
                                            DdxsqStr = taskItem.rwbs,//订单显示器请求串---------------------------------

                                            #endregion
                                        });
                                    };
                                }

                                // The state is set only after all messages are queued. If anything
                                // above throws, the task stays in OrderAllot and its details are
                                // lit again on a later pass, after the messages already queued.
                                taskItem.TaskState = EFzTState.JPSActived;
                            }
                            // This is a separate if, not else-if. ChuLiLdFht leaves the state at
                            // GetActive when none of its branches applies or the zone is missing
                            // from fenzuLemp, so this block can run on every pass.
                            if (taskItem.TaskState == EFzTState.GetActive)
                            {
                                // The buzzer is queued once: while it is recorded for this
                                // group, a pass that leaves the task in GetActive adds none.
                                if (Last_FM == 1 && (!LastFmAddr.ContainsKey(Fenzu) || LastFmAddr[Fenzu].IsEmpty))
                                {
                                    // LastFenZuLemp must hold the zone; a missing key throws and
                                    // ends the pass.
                                    LempMieData mLemp = LastFenZuLemp[Fenzu];
                                    LempLiangData datafmq = new LempLiangData()
                                    {
                                        GatewayID = mLemp.GatewayID,
                                        NodeAddr = mLemp.NodeAddr,
                                        IsFmq = true,
                                        FmqState = 2,
                                        Ldbs = "O",
                                        Interval = 0,
                                        DdxsqStr = "", //订单显示器请求串---------------------------------,
                                        Information = $"最后一个标签启动蜂鸣器:{Fenzu}=G:{mLemp.GatewayID}N:{mLemp.NodeAddr}"
                                    };
                                    LiangDengDataQueue.Enqueue(datafmq);
                                    if (!LastFmAddr.ContainsKey(Fenzu))
                                    {
                                        // The bag is created on first use. The OutLight step
                                        // empties it but does not remove it, which is why the
                                        // check above also accepts an empty bag.
                                        LastFmAddr.TryAdd(Fenzu, new ConcurrentBag<LempLiangData>());
                                    }
                                    LastFmAddr[Fenzu].Add(datafmq);
                                }

                                // This is called on every GetActive pass, so its fhtbh messages
                                // are queued again each pass until ChuLiLdFht moves the task on.
                                ChuLiLdFht(taskItem, Fenzu);
                            }
                            else if (taskItem.TaskState == EFzTState.OutLight)
                            {
                                // mLemp is the zone's last lamp. It is read before the GetTaskType
                                // check, so a zone missing from LastFenZuLemp throws here in every
                                // mode.
                                LempMieData mLemp = LastFenZuLemp[Fenzu];
                                // In mode 2 the task is closed only once a JianHuoLanZiHao row
                                // exists for its Job_No.
                                if (GetTaskType == 2)
                                {
                                    FenZuTask fenzuTask = OnlyOne.Intence.JPSFactory[Fenzu];
                                    //查询缓存层装箱员是否持有集货栏
                                    SqlSugarClient sqlLemp = new SqlSugarClient(CreateConnection.CreateSqlServerConfig());
                                    // A new SqlSugarClient is created on each OutLight pass in
                                    // this mode. The query uses the Job_No of the task looked up
                                    // again from JPSFactory for this zone.
                                    var queryCase = sqlLemp.Queryable<JianHuoLanZiHao>().Where(d => d.Job_No == fenzuTask.Job_No).ToList();
                                    if (queryCase == null || queryCase.Count == 0)
                                    {
                                        // With no row, the last lamp shows fhtbh split at '-':
                                        // "A-3" gives CaseUnit "A" and PieceUnit 3. fhtbh needs a
                                        // '-' followed by an integer, or the pass ends in the
                                        // catch.
                                        this.LiangDengDataQueue.Enqueue(new LempLiangData()
                                        {
                                            #region 灯具相关
                                            GatewayID = mLemp.GatewayID,
                                            NodeAddr = mLemp.NodeAddr,
                                            IsFmq = false, //是否控制蜂鸣器必要属性，就是灭掉最后的这个复核台------
                                            CaseUnit = fenzuTask.fhtbh.Split('-')[0],     //件（箱）
                                            PieceUnit = int.Parse(fenzuTask.fhtbh.Split('-')[1]),  //包（个）
                                            Ldbs = "F",
                                            Interval = 0,
                                            DdxsqStr = fenzuTask.fhtbh, //订单显示器请求串---------------------------------,
                                            Information = $"拍灯任务完成F，区域内全部电子标签显示复核台编号{Fenzu}=G:{mLemp.GatewayID}N:{mLemp.NodeAddr}"

                                            #endregion
                                        });
                                        // continue leaves the task in OutLight, so the query and
                                        // the F message repeat on each pass until a row appears.
                                        continue;
                                    }
                                }
                                // The state is reset before TransClass builds the value for
                                // backDataQueue from taskItem, so that value carries Unactived.
                                taskItem.TaskState = EFzTState.Unactived;
                                FenZuTask copy = TransClass<FenZuTask, FenZuTask>.Trans(taskItem);
                                backDataQueue.Enqueue(copy);


                                //订单显示器配置显示复核台和不显示的都要灭掉
                                if (FhtShowBs == 1)
                                {
                                    // FhtShowBs 1 put fhtbh on every zone lamp, so each one gets
                                    // an M message with Interval -3 and its own Jwh.
                                    // fenzuLemp[Fenzu] is read without a key check here.
                                    if (FrmMain.isShowMx == 1) SetJPSTips("拍灭复核台后关闭全部标签：" + Fenzu + "数量" + fenzuLemp[Fenzu].Count.ToString());
                                    foreach (var x in this.fenzuLemp[Fenzu])
                                    {
                                        this.LiangDengDataQueue.Enqueue(new LempLiangData()
                                        {
                                            #region 灯具相关

                                            GatewayID = x.GatewayID, //所属网关id
                                            NodeAddr = int.Parse(x.NodeAddr),      //灯具地址,
                                            CaseUnit = "",     //单品数量
                                            PieceUnit = 0,  //件包数量
                                            Ldbs = "M",
                                            Interval = -3,
                                            DdxsqStr = x.Jwh, //订单显示器请求串---------------------------------,
                                            Information = $"拍灭复核台后，灭掉其他显示复核台的标签:{Fenzu}=G:{x.GatewayID}N:{x.NodeAddr}"

                                            #endregion
                                        });
                                    }
                                }

                                // With FhtShowBs 0, ChuLiLdFht showed fhtbh on the displays and
                                // sounded their buzzers, so only the buzzers are silenced here.
                                // Any other FhtShowBs value goes to the block below, which
                                // switches off both the display and its buzzer.
                                if (hasOrderShine && FhtShowBs == 0)
                                {
                                    if (!FenOrderShine.ContainsKey(Fenzu))
                                    {
                                        SetJPSTips("灭掉蜂鸣器发生异常:订单显示器对应的分组“" + Fenzu + "”不存在列表中");
                                        // continue skips the remaining steps for this zone,
                                        // including emptying LastFmAddr. The task is already
                                        // Unactived and queued on backDataQueue, so these steps
                                        // are not retried, and its recorded buzzers stay in the
                                        // bag.
                                        continue;
                                    }
                                    //关闭订单显示器上的蜂鸣器
                                    foreach (var x in FenOrderShine[Fenzu])
                                    {
                                        if (FrmMain.isShowMx == 1) SetJPSTips("灭掉蜂鸣器:" + x.GatewayID.ToString() + "--" + x.NodeAddr + "=" + 0.ToString());
                                        this.LiangDengDataQueue.Enqueue(new LempLiangData()
                                        {
                                            #region 灯具相关

                                            GatewayID = x.GatewayID, //所属网关id
                                            NodeAddr = int.Parse(x.NodeAddr),      //灯具地址,
                                            IsFmq = true, //是否控制蜂鸣器必要属性------
                                            FmqState = 0,
                                            Ldbs = "M",
                                            Interval = -3,
                                            DdxsqStr = "", //订单显示器请求串---------------------------------,
                                            Information = $"拍灭复核台后，灭掉蜂鸣器:{Fenzu}=G:{mLemp.GatewayID}N:{mLemp.NodeAddr}"

                                            #endregion
                                        });
                                    }
                                }
                                // Each display gets a display-off message (IsFmq false) and then a
                                // buzzer-off message (IsFmq true), both with FmqState 0.
                                if (hasOrderShine && FhtShowBs != 0)
                                {
                                    if (!FenOrderShine.ContainsKey(Fenzu))
                                    {
                                        SetJPSTips("灭掉订单显示器发生异常:订单显示器对应的分组“" + Fenzu + "”不存在列表中");
                                        // As in the check above, the task is already closed, so a
                                        // missing display list only skips this zone's remaining
                                        // switch-offs.
                                        continue;
                                    }
                                    //关闭订单显示器上的蜂鸣器
                                    foreach (var x in FenOrderShine[Fenzu])
                                    {
                                        if (FrmMain.isShowMx == 1) SetJPSTips("灭掉订单显示器:" + x.GatewayID.ToString() + "--" + x.NodeAddr + "=" + 0.ToString());

                                        this.LiangDengDataQueue.Enqueue(new LempLiangData()
                                        {
                                            #region 灯具相关

                                            GatewayID = x.GatewayID, //所属网关id
                                            NodeAddr = int.Parse(x.NodeAddr),      //灯具地址,
                                            IsFmq = false, //是否控制蜂鸣器必要属性------
                                            FmqState = 0,
                                            Ldbs = "M",
                                            Interval = -3,
                                            DdxsqStr = "", //订单显示器请求串---------------------------------,
                                            Information = $"拍灭复核台后，灭掉订单显示器:{Fenzu}=G:{mLemp.GatewayID}N:{mLemp.NodeAddr}"

                                            #endregion
                                        });
                                        if (FrmMain.isShowMx == 1) SetJPSTips("灭掉蜂鸣器:" + x.GatewayID.ToString() + "--" + x.NodeAddr + "=" + 0.ToString());
                                        this.LiangDengDataQueue.Enqueue(new LempLiangData()
                                        {
                                            #region 灯具相关

                                            GatewayID = x.GatewayID, //所属网关id
                                            NodeAddr = int.Parse(x.NodeAddr),      //灯具地址,
                                            IsFmq = true, //是否控制蜂鸣器必要属性------
                                            FmqState = 0,
                                            Ldbs = "M",
                                            Interval = -3,
                                            DdxsqStr = "", //订单显示器请求串---------------------------------,
                                            Information = $"拍灭复核台后，灭掉蜂鸣器:{Fenzu}=G:{mLemp.GatewayID}N:{mLemp.NodeAddr}"

                                            #endregion
                                        });
                                    }
                                }

                                // Buzzers recorded during GetActive are silenced and removed here,
                                // so that the next GetActive for this zone can record and sound
                                // one again.
                                if (Last_FM == 1)
                                {
                                    //一灯多色情况下关闭蜂鸣器
                                    if (LastFmAddr.ContainsKey(Fenzu))
                                    {
                                        // total is read once, so the loop takes at most that many
                                        // items. A TryTake that finds the bag empty leaves lbm
                                        // null, and that item is skipped.
                                        var total = LastFmAddr[Fenzu].Count;
                                        for (int i = 0; i < total; i++)
                                        {
                                            LempLiangData lbm;
                                            LastFmAddr[Fenzu].TryTake(out lbm);
                                            if (lbm != null)
                                            {
                                                this.LiangDengDataQueue.Enqueue(new LempLiangData()
                                                {
                                                    #region 灯具相关

                                                    GatewayID = lbm.GatewayID, //所属网关id
                                                    NodeAddr = lbm.NodeAddr,      //灯具地址,
                                                    IsFmq = true, //是否控制蜂鸣器必要属性------
                                                    FmqState = 0,
                                                    Ldbs = "M",
                                                    Interval = -3,
                                                    DdxsqStr = "", //订单显示器请求串---------------------------------,
                                                    Information = $"拍灭复核台后，灭掉蜂鸣器:{Fenzu}=G:{lbm.GatewayID}N:{lbm.NodeAddr}"

                                                    #endregion
                                                });
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // A zone with no LastFmAddr entry had no buzzer recorded.
                                        // Only a tip is shown, and the task stays closed.
                                        SetJPSTips($"拍灭显示复核台的标签{Fenzu}=G:{mLemp.GatewayID}N:{mLemp.NodeAddr}后，灭掉蜂鸣器发生异常:蜂鸣器地址未记录到当前分组");
                                    }
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // The message and the stack trace go to the tips, and the while loop then
                    // starts a new pass.
                    SetJPSTips("依据当前任务实例发送亮灯任务时发生异常：" + ex.Message + ex.StackTrace);
                }
        }

        /// <summary>
        /// Queues the messages for one pick detail on its own lamp. The message kind depends on
        /// LempType, and for other types on ShowPihao and the quantity; dot is passed on every path
        /// except type 6. A null detail queues nothing.
        /// </summary>
        private void ChuLiLdRw(JobMx mx, string fenzu, string dot)
        {
            if (mx != null)
            {
                // Type 6 gets only its quantity chunks.
                if (mx.Lemp.LempType == 6)
                {
                    // Type 6 lamps take at most 999 per message, so shl is sent in chunks of 999
                    // with the remainder last: shl 2500 gives 999, 999 and 502.
                    int chunk = 999;
                    int rest = mx.shl;
                    int before = 0;
                    //3位灭窗口劈成多段亮数字
                    do
                    {
                        // For 2500, rest goes 1501, 502, then -497, at which point chunk takes
                        // before, 502. For shl 999, rest reaches 0 after one message and the loop
                        // stops. For shl 0 or less, the do-while still sends one message, with
                        // chunk equal to shl.
                        before = rest;
                        rest -= chunk;
                        // On the last, short chunk, chunk takes the remainder that is left.
                        if (rest < 0) chunk = before;
                        this.LiangDengDataQueue.Enqueue(new LempLiangData()
                        {
                            #region 灯具相关
                            GatewayID = mx.Lemp.GatewayID, //所属网关id
                            NodeAddr = int.Parse(mx.Lemp.NodeAddr),      //灯具地址,
                            CaseUnit = "",     //单品数量
                            PieceUnit = chunk,  //件包数量
                            Ldbs = "N",
                            Interval = 0,
                            DdxsqStr = mx.jwh, //订单显示器请求串---------------------------------,
                            Information = $"3位一窗标签亮N-拣货任务-任务{fenzu}=G:{mx.Lemp.GatewayID}N:{mx.Lemp.NodeAddr}Job:{mx.Job_No},ID{mx.ID}数量{chunk}",//操作说明，亮灯类型分析，成功失败信息提示等
                            ID = mx.ID//标签转单改为使用ID

                            #endregion
                        });
                    } while (rest > 0);

                }
                else if (mx.Lemp.LempType == 8)
                {
                    // Type 8 always gets one C message with the location (Hang then Lie, so 3 and
                    // 12 give "312") and the whole shl, with no 999 split.
                    this.LiangDengDataQueue.Enqueue(new LempLiangData()
                    {
                        #region 灯具相关
                        GatewayID = mx.Lemp.GatewayID, //所属网关id
                        NodeAddr = int.Parse(mx.Lemp.NodeAddr), //灯具地址,
                        CaseUnit = mx.Lemp.Hang.ToString() + mx.Lemp.Lie.ToString(), //单品数量
                        PieceUnit = mx.shl, //件包数量
                        Ldbs = "C",
                        Interval = 0,
                        Dot = dot,
                        DdxsqStr = mx.jwh, //订单显示器请求串---------------------------------,
                        Information = $"标签亮C-拣货任务-任务{fenzu}=G:{mx.Lemp.GatewayID}N:{mx.Lemp.NodeAddr}Job:{mx.Job_No},ID{mx.ID}货位{mx.Lemp.Hang.ToString() + mx.Lemp.Lie.ToString()}数量{mx.shl}",//操作说明，亮灯类型分析，成功失败信息提示等
                        ID = mx.ID//标签转单改为使用ID

                        #endregion
                    });
                }
                else
                {
                    // For other types, a batch number is shown first when ShowPihao is on and
                    // pihao is not blank. Only its last five characters are sent, so "ABC12345"
                    // shows "12345".
                    if (ShowPihao && !string.IsNullOrWhiteSpace(mx.pihao))
                    {
                        this.LiangDengDataQueue.Enqueue(new LempLiangData()
                        {
                            #region 灯具相关
                            GatewayID = mx.Lemp.GatewayID, //所属网关id
                            NodeAddr = int.Parse(mx.Lemp.NodeAddr),      //灯具地址,
                            CaseUnit = mx.pihao.Length > 5 ? mx.pihao.Substring(mx.pihao.Length - 5) : mx.pihao,     //单品数量
                            PieceUnit = 0,  //件包数量
                            Ldbs = "P",
                            Interval = 0,
                            Dot = dot,
                            DdxsqStr = mx.jwh, //订单显示器请求串---------------------------------,
                            Information = $"标签亮P-批号-任务{fenzu}=G:{mx.Lemp.GatewayID}N:{mx.Lemp.NodeAddr}Job:{mx.Job_No},ID{mx.ID}批号{mx.pihao}",//操作说明，亮灯类型分析，成功失败信息提示等
                            ID = mx.ID//标签转单改为使用ID

                            #endregion
                        });
                    }
                    // Above 999, the location and the quantity go as two messages, H and then N
                    // with the full shl. Up to 999, a single C message carries both.
                    if (mx.shl > 999)
                    {
                        this.LiangDengDataQueue.Enqueue(new LempLiangData()
                        {
                            #region 灯具相关
                            GatewayID = mx.Lemp.GatewayID, //所属网关id
                            NodeAddr = int.Parse(mx.Lemp.NodeAddr),      //灯具地址,
                            CaseUnit = mx.Lemp.Hang.ToString() + mx.Lemp.Lie.ToString(),     //单品数量
                            PieceUnit = 0,  //件包数量
                            Ldbs = "H",
                            Interval = 0,
                            Dot = dot,
                            DdxsqStr = mx.jwh, //订单显示器请求串---------------------------------,
                            Information = $"标签亮H-拣货任务显示货位-任务{fenzu}=G:{mx.Lemp.GatewayID}N:{mx.Lemp.NodeAddr}Job:{mx.Job_No},ID{mx.ID}货位{mx.Lemp.Hang.ToString() + mx.Lemp.Lie.ToString()}",//操作说明，亮灯类型分析，成功失败信息提示等
                            ID = mx.ID//标签转单改为使用ID

                            #endregion
                        });
                        this.LiangDengDataQueue.Enqueue(new LempLiangData()
                        {
                            #region 灯具相关
                            GatewayID = mx.Lemp.GatewayID, //所属网关id
                            NodeAddr = int.Parse(mx.Lemp.NodeAddr),      //灯具地址,
                            CaseUnit = "",     //单品数量
                            PieceUnit = mx.shl, //件包数量
                            Ldbs = "N",
                            Interval = 0,
                            Dot = dot,
                            DdxsqStr = mx.jwh, //订单显示器请求串---------------------------------,
                            Information = $"标签亮N-拣货任务-任务{fenzu}=G:{mx.Lemp.GatewayID}N:{mx.Lemp.NodeAddr}Job:{mx.Job_No},ID{mx.ID}数量{mx.shl}",//操作说明，亮灯类型分析，成功失败信息提示等
                            ID = mx.ID//标签转单改为使用ID

                            #endregion
                        });
                    }
                    else
                    {
                        this.LiangDengDataQueue.Enqueue(new LempLiangData()
                        {
                            #region 灯具相关
                            GatewayID = mx.Lemp.GatewayID, //所属网关id
                            NodeAddr = int.Parse(mx.Lemp.NodeAddr),      //灯具地址,
                            CaseUnit = mx.Lemp.Hang.ToString() + mx.Lemp.Lie.ToString(),     //单品数量
                            PieceUnit = mx.shl,  //件包数量
                            Ldbs = "C",
                            Interval = 0,
                            Dot = dot,
                            DdxsqStr = mx.jwh, //订单显示器请求串---------------------------------,
                            Information = $"标签亮C-拣货任务-任务{fenzu}=G:{mx.Lemp.GatewayID}N:{mx.Lemp.NodeAddr}Job:{mx.Job_No},ID{mx.ID}货位{mx.Lemp.Hang.ToString() + mx.Lemp.Lie.ToString()}数量{mx.shl}",//操作说明，亮灯类型分析，成功失败信息提示等
                            ID = mx.ID//标签转单改为使用ID

                            #endregion
                        });
                    }
                }
            }
        }


        /// <summary>
        /// Shows the check-desk code fhtbh once picking ends and moves the task to OutLightActived.
        /// FhtShowBs picks the target: 0 the zone's order displays, 1 every zone lamp, 2 only the
        /// last lamp. Any other value, or 0 without hasOrderShine, queues nothing and leaves the
        /// state as it was.
        /// </summary>
        private void ChuLiLdFht(FenZuTask task, string fenzu)
        {
            // Each display gets two messages: the fhtbh text, then buzzer on (FmqState 2), which
            // the OutLight step later silences. FenOrderShine[fenzu] is read without a key check.
            if (hasOrderShine && FhtShowBs == 0)
            {
                //通知订单显示器显示复核台编号
                foreach (LempContectTable mMie in FenOrderShine[fenzu])
                {
                    this.LiangDengDataQueue.Enqueue(new LempLiangData()
                    {
                        #region 灯具相关
                        GatewayID = mMie.GatewayID, //所属网关id
                        NodeAddr = int.Parse(mMie.NodeAddr),      //灯具地址,
                        IsFmq = false, //是否控制蜂鸣器必要属性------
                        PieceUnit = 0,
                        Ldbs = "O",
                        Interval = 0,
                        DdxsqStr = task.fhtbh, //订单显示器请求串---------------------------------,
                        Information = $"拍灯任务完成O，订单显示器显示复核台编号{fenzu}=G:{mMie.GatewayID}N:{mMie.NodeAddr}"

                        #endregion
                    });

                    // 订单显示器配置蜂鸣器需要设置亮灯成功
                    this.LiangDengDataQueue.Enqueue(new LempLiangData()
                    {
                        #region 灯具相关

                        GatewayID = mMie.GatewayID, //所属网关id
                        NodeAddr = int.Parse(mMie.NodeAddr),      //灯具地址,
                        IsFmq = true, //是否控制蜂鸣器必要属性------
                        FmqState = 2,
                        Ldbs = "O",
                        Interval = 0,
                        DdxsqStr = "", //订单显示器请求串---------------------------------,
                        Information = $"拍灯任务完成O，蜂鸣器响起{fenzu}=G:{mMie.GatewayID}N:{mMie.NodeAddr}"

                        #endregion
                    });
                };
                task.TaskState = EFzTState.OutLightActived;
            }
            else if (FhtShowBs == 1)
            {
                // When the zone is missing from fenzuLemp, the method returns before the state
                // changes, so the caller tries again on its next GetActive pass.
                if (!fenzuLemp.ContainsKey(fenzu))
                {
                    SetJPSTips("依据当前任务实例发送亮灯任务时发生异常：分组内部标签列表中不包含分组" + fenzu);
                    return;
                }
                var lemps = fenzuLemp[fenzu];
                foreach (var lemp in lemps)
                {
                    // Every zone lamp gets fhtbh split at '-' ("A-3" gives "A" and 3). These are
                    // the lamps the OutLight step clears with M messages when FhtShowBs is 1.
                    this.LiangDengDataQueue.Enqueue(new LempLiangData()
                    {
                        #region 灯具相关
                        GatewayID = lemp.GatewayID, //所属网关id
                        NodeAddr = int.Parse(lemp.NodeAddr),      //灯具地址,
                        CaseUnit = task.fhtbh.Split('-')[0],     //单品数量
                        PieceUnit = int.Parse(task.fhtbh.Split('-')[1]),  //件包数量
                        Ldbs = "F",
                        Interval = 0,
                        DdxsqStr = "", //订单显示器请求串---------------------------------,
                        Information = $"拍灯任务完成F，区域内全部电子标签显示复核台编号{fenzu}=G:{lemp.GatewayID}N:{lemp.NodeAddr}"

                        #endregion
                    });
                };
                task.TaskState = EFzTState.OutLightActived;
            }
            else if (FhtShowBs == 2)
            {
                // Only the zone's last lamp shows the code. A zone missing from LastFenZuLemp
                // throws into the caller's catch, and the state stays at GetActive.
                LempMieData mLemp = LastFenZuLemp[fenzu];
                this.LiangDengDataQueue.Enqueue(new LempLiangData()
                {
                    #region 灯具相关
                    GatewayID = mLemp.GatewayID, //所属网关id
                    NodeAddr = mLemp.NodeAddr,      //灯具地址,
                    CaseUnit = task.fhtbh.Split('-')[0],     //单品数量
                    PieceUnit = int.Parse(task.fhtbh.Split('-')[1]),  //件包数量
                    Ldbs = "F",
                    Interval = 0,
                    DdxsqStr = "", //订单显示器请求串---------------------------------,
                    Information = $"拍灯任务完成F，最后一个拍灯标签显示复核台编号{fenzu}=G:{mLemp.GatewayID}N:{mLemp.NodeAddr}"

                    #endregion
                });
                task.TaskState = EFzTState.OutLightActived;
            }

        }
        #endregion
    }
}
