/*
 * Runs a worker loop that takes scanned basket records from SaoLanZiQueue and, for each record's
 * zone, decides what happens next. Under task type 1 it looks up the basket's orders in the
 * in-memory list taskHz, rejects the scan if the zone is busy, otherwise builds a FenZuTask, marks
 * the taken details with jkbs 4 and registers the task with the shared JPSFactory. Under task type
 * 2 it queues a basket-number record for the zone's running task. Label and buzzer commands go to
 * LiangDengDataQueue and write-back records go to backDataQueue. An exception in one scan is
 * reported through SetJPSTips, and the loop then moves on to the next scan.
 */
using CalvaRia.Bel;
using CalvaRia.Model;
using Newtonsoft.Json;
using SqlSugar;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading;
using System.Windows.Forms;

namespace CalvaRia.Bel
{
    public partial class LightTaskHelper
    {


        #region 点灯处理

        /// <summary>
        /// Loops until tokenJPS is cancelled. Each scan ends in exactly one outcome: a relit zone,
        /// a rejection shown on the zone's order labels, or a new or resumed task followed by the
        /// basket number on the labels.
        /// </summary>
        private void tiChuLiLanZi_Tick()
        {


            // When the queue is empty the loop goes straight back to TryDequeue with no wait, so
            // cancellation is the only way out.
            while (!tokenJPS.IsCancellationRequested)
            {
                if (!SaoLanZiQueue.TryDequeue(out LanZiData lz)) continue;
                if (null == lz) continue;
                try
                {
                    // The zone key indexes JPSFactory, FenOrderShine and the Fenzu field of
                    // taskHz. Every lookup below uses it.
                    string fenzu = lz.FenZu;
                    //无条件重新点亮任务
                    if (lz.Lzh.ToLower() == "caldetia66009393")
                    {
                        // This fixed basket code bypasses all checks. Under type 1 with order
                        // lights, it resends the zone's current basket number to its order labels.
                        // RestartJPS then runs for every task type.
                        if (hasOrderShine && this.GetTaskType==1)
                        {
                            foreach (var lmp in FenOrderShine[lz.FenZu])
                            {
                                // Details[0] assumes the zone already holds a task with at least
                                // one detail; otherwise this throws.
                                LiangDengDataQueue.Enqueue(new LempLiangData() { GatewayID = lmp.GatewayID, NodeAddr = int.Parse(lmp.NodeAddr), IsFmq = false, PieceUnit = 0, Ldbs = "0", Interval = 0, DdxsqStr = OnlyOne.Intence.JPSFactory[fenzu].Details[0].lzh, Information = string.Format("重新点亮分组{0}未完成的任务:{1}=G:{2}N:{3}，篮子号{4}", fenzu, lz.FenZu, lmp.GatewayID, lmp.NodeAddr, OnlyOne.Intence.JPSFactory[fenzu].Details[0].lzh) });
                            }
                        }
                        RestartJPS(lz.FenZu);
                        continue;
                    }

                    SetJPSTips("开始处理篮子号：" + lz.Lzh);
                    if (this.GetTaskType == 1)
                    {

                        // An order in this zone whose details all have jkbs 2 counts as finished
                        // but not yet written back. Only the first such order is handled per scan.
                        // All is true on an empty list, so an order with no details also matches.
                        var unwritten = taskHz.FirstOrDefault(d => d.dzbqMx.All(a => a.jkbs == 2) && d.Fenzu == fenzu);
                        if (unwritten != null)
                        {
                            // Written-back details carry State true, unlike the new-task path
                            // below, which sets State from jkbs.
                            var mxs = unwritten.dzbqMx.Select(m => new JobMx()
                            {

                                shans = m.shans,
                                shl = m.shl,
                                sjshl = m.sjshl,
                                spid = m.spid,
                                State = true,
                                dj_sn = m.dj_sn,
                                color = m.color,
                                djbh = m.djbh,
                                dw = m.dw,
                                ID = m.ID,
                                jhwctime = m.jhwctime,
                                jkbs = m.jkbs,
                                Job_No = m.Job_No,
                                jwh = m.jwh,
                                lzh = m.lzh,
                                PickupName = m.PickupName,
                                pihao = m.pihao,
                                shengccj = m.shengccj,
                                spmch = m.spmch,
                                Shpgg = m.Shpgg,
                                yxqz = m.yxqz,
                            }).ToList();
                            // MxCount here counts every detail. The new-task path counts only jobs
                            // with jkbs 4.
                            backDataQueue.Enqueue(new FenZuTask()
                            {
                                Job_No = unwritten.Job_No,
                                rwbs = unwritten.dzbqHz.rwbs,
                                fhtbh = unwritten.dzbqHz.fhtbh,
                                bgyrq = unwritten.dzbqHz.bgyrq,
                                ID = unwritten.ID,
                                jhwctime = unwritten.dzbqHz.jhwctime,
                                jkbs = unwritten.jkbs,
                                tms = unwritten.dzbqHz.tms,
                                up_bj = unwritten.dzbqHz.up_bj,
                                MxCount = unwritten.dzbqMx.Count,
                                TaskState = EFzTState.DisTributeToBw,
                                Details = mxs
                            });
                            // After the write-back, the same scan goes on to try the basket
                            // itself.
                            SetJPSTips("存在未回写单据，已回写！" + unwritten.Job_No);
                        }



                        // A zone whose task is not ManualFinish is busy. The scan is refused, and
                        // the labels show "E" followed by the basket number of that task's first
                        // detail.
                        if (OnlyOne.Intence.JPSFactory.ContainsKey(fenzu) && OnlyOne.Intence.JPSFactory[fenzu].TaskState != EFzTState.ManualFinish)
                        {
                            if (hasOrderShine && this.GetTaskType == 1)
                            {
                                foreach (var lmp in FenOrderShine[lz.FenZu])
                                {
                                    LiangDengDataQueue.Enqueue(new LempLiangData() { GatewayID = lmp.GatewayID, NodeAddr = int.Parse(lmp.NodeAddr), IsFmq = false, PieceUnit = 0, Ldbs = "0", Interval = 0, DdxsqStr = "E" + OnlyOne.Intence.JPSFactory[fenzu].Details[0].lzh, Information = string.Format("分组{0}存在未完成的任务:{1}=G:{2}N:{3}，篮子号{4}", fenzu, lz.FenZu, lmp.GatewayID, lmp.NodeAddr, OnlyOne.Intence.JPSFactory[fenzu].Details[0].lzh) });
                                }
                            }
                            SetJPSTips("分组" + fenzu + "当前存在未完成任务，无法触发篮子号" + lz.Lzh + "的检索");
                            continue;
                        }

                        // Stays "00" unless an untouched order for this basket is found.
                        string showFenzu = "00";
                        TaskDataModel basketTask = null;
                        //检查篮子是否已被用于其他地方

                        TaskDataModel halfDone = taskHz.FirstOrDefault(d => d.Fenzu == fenzu && d.dzbqMx.Any(s => s.jkbs == 2) && d.dzbqMx.Any(s => s.jkbs != 2));

                        // A half-done order (some details jkbs 2, some not) blocks the zone.
                        // Scanning that same basket resumes the order; any other basket is refused
                        // with "E" plus the half-done basket number.
                        if (halfDone != null)
                        {
                            if (halfDone.Lzh == lz.Lzh)
                            {
                                basketTask = halfDone;
                            }
                            else
                            {
                                if (hasOrderShine && this.GetTaskType == 1)
                                {
                                    foreach (var lmp in FenOrderShine[lz.FenZu])
                                    {
                                        LiangDengDataQueue.Enqueue(new LempLiangData() { GatewayID = lmp.GatewayID, NodeAddr = int.Parse(lmp.NodeAddr), IsFmq = false, PieceUnit = 0, Ldbs = "0", Interval = 0, DdxsqStr = "E" + halfDone.Lzh, Information = string.Format("分组{0}存在未完成的任务:{1}=G:{2}N:{3}，篮子号{4}", fenzu, lz.FenZu, lmp.GatewayID, lmp.NodeAddr, halfDone.Lzh) });
                                    }
                                }
                                SetJPSTips("分组" + fenzu + "存在篮子号" + halfDone.Lzh + "未完成的任务");
                                continue;
                            }
                        }
                        else
                        {
                            // Orders for this basket with no finished detail. If the basket only
                            // has orders in another zone, basketTask stays null and showFenzu holds that zone,
                            // which the labels then show.
                            var untouched = taskHz.Where(d => d.Lzh == lz.Lzh && d.dzbqMx.All(s => s.jkbs != 2)).ToList();

                            if (untouched.Count == 0)
                            {
                                basketTask = null;
                            }
                            else
                            {
                                basketTask = untouched.FirstOrDefault(d => d.Fenzu == fenzu);
                                showFenzu = untouched.FirstOrDefault()?.Fenzu;
                                // showFenzu is "00" when no order was found, so the labels show "000000".
                                if (showFenzu == null) showFenzu = "00";

                            }

                        }


                        // For example, if the basket's untouched orders all sit in zone "03" and
                        // it is scanned at zone "01", basketTask is null and the labels show
                        // "030000". If the basket has no untouched orders at all, they show
                        // "000000".
                        if (basketTask == null)
                        {
                            if (hasOrderShine && this.GetTaskType == 1)
                            {
                                foreach (var lmp in FenOrderShine[lz.FenZu])
                                {
                                    LiangDengDataQueue.Enqueue(new LempLiangData() { GatewayID = lmp.GatewayID, NodeAddr = int.Parse(lmp.NodeAddr), IsFmq = false, PieceUnit = 0, Ldbs = "0", Interval = 0, DdxsqStr = showFenzu + "0000", Information = string.Format("不存在该篮子{0}的任务:{1}=G:{2}N:{3}，篮子号{4}", lz.Lzh, lz.FenZu, lmp.GatewayID, lmp.NodeAddr, lz.Lzh) });
                                }
                            }
                            SetJPSTips("分组" + fenzu + "不存在该篮子" + lz.Lzh + "的任务+" + showFenzu + "0000");
                            continue;
                        }

                        List<JobMx> jobList = new List<JobMx>();
                        string jobNo = "";
                        // Converts each detail into a JobMx bound to its lamp. Details at the same
                        // location (jwh) merge into one job by summing shl. Details with shl 2 and
                        // 3 at one jwh become one job with shl 5, and the other fields come from
                        // the first detail.
                        foreach (var m in basketTask.dzbqMx)
                        {
                            JobMx job = new JobMx()
                            {

                                shans = m.shans,
                                shl = m.shl,
                                sjshl = m.sjshl,
                                spid = m.spid,
                                State = false,
                                dj_sn = m.dj_sn,
                                color = m.color,
                                djbh = m.djbh,
                                dw = m.dw,
                                ID = m.ID,
                                jhwctime = m.jhwctime,
                                jkbs = m.jkbs,
                                Job_No = m.Job_No,
                                jwh = m.jwh,
                                lzh = m.lzh,
                                PickupName = m.PickupName,
                                pihao = m.pihao,
                                shengccj = m.shengccj,
                                spmch = m.spmch,
                                Shpgg = m.Shpgg,
                                yxqz = m.yxqz,

                            };
                            // Finds the lamp by location. A detail whose lamp belongs to another
                            // zone is skipped with a tip, while the rest of the basket still
                            // loads.
                            LempContectTable lmptable = lempList.FirstOrDefault(d => d.Jwh == m.jwh);
                            if (fenzu != lmptable.FenZu)
                            {
                                SetJPSTips("分组" + fenzu + "扫篮子分配任务时，发现数据有异常。同一个篮子号" + lz.Lzh + "的任务，不能属于不同的分区");
                                continue;
                            }


                            // Only jkbs 1 details are still to pick, so they get State false. They
                            // are re-marked 4 on both the stored detail and the copy, so a later
                            // scan no longer sees them as untouched. Every other jkbs value gets
                            // State true.
                            job.State = m.jkbs == 1 ? false : true;
                            job.Lemp = lmptable;
                            if (m.jkbs == 1)
                            {
                                m.jkbs = 4;
                                job.jkbs = 4;
                            }

                            var findshow = jobList.FirstOrDefault(d => d.jwh == m.jwh);
                            if (findshow != null)
                            {
                                findshow.shl += m.shl;
                            }
                            else jobList.Add(job);

                            jobNo = m.Job_No;
                        }

                        // MxCount counts merged jobs with jkbs 4, so two details at one location
                        // count once.
                        FenZuTask fzTask = new FenZuTask()
                        {
                            Job_No = basketTask.dzbqHz.Job_No,
                            rwbs = basketTask.dzbqHz.rwbs,
                            fhtbh = basketTask.dzbqHz.fhtbh,
                            bgyrq = basketTask.dzbqHz.bgyrq,
                            ID = basketTask.dzbqHz.ID,
                            jhwctime = basketTask.dzbqHz.jhwctime,
                            jkbs = basketTask.dzbqHz.jkbs,
                            tms = basketTask.dzbqHz.tms,
                            up_bj = basketTask.dzbqHz.up_bj,
                            MxCount = jobList.Where(d => d.jkbs == 4).Count(),
                            TaskState = EFzTState.DisTributeToBw,
                            Details = jobList
                        };

                        // Marks the order itself as taken, alongside its details.
                        basketTask.jkbs = 4;
                        // A zone holding an active task was already refused above. So here the
                        // zone either has no factory entry or is in ManualFinish, and both cases
                        // register the task and set it to WaitForStart.
                        if (OnlyOne.Intence.JPSFactory.ContainsKey(fenzu))
                        {
                            if (OnlyOne.Intence.JPSFactory[fenzu].TaskState == EFzTState.ManualFinish)
                            {
                                OnlyOne.Intence.AddTask(fenzu, fzTask);
                                OnlyOne.Intence.JPSFactory[fenzu].TaskState = EFzTState.WaitForStart;
                            }
                        }
                        else
                        {
                            OnlyOne.Intence.AddTask(fenzu, fzTask);
                            // Indexing right after AddTask relies on AddTask having created the
                            // zone's entry.
                            OnlyOne.Intence.JPSFactory[fenzu].TaskState = EFzTState.WaitForStart;
                        }

                        // This is not gated on task type, but it is only reached under type 1.
                        // Each order lamp of the zone gets a buzzer command (FmqState 2, Ldbs
                        // "O"). The labels receive the basket number further down.
                        if (hasOrderShine)
                        {
                            // 点亮，响起蜂鸣器
                            foreach (var lmp in FenOrderShine[fenzu])
                            {
                                LiangDengDataQueue.Enqueue(new LempLiangData() { GatewayID = lmp.GatewayID, NodeAddr = int.Parse(lmp.NodeAddr), IsFmq = true, FmqState = 2, Ldbs = "O", Interval = 0, DdxsqStr = "", Information = string.Format("扫篮子后，蜂鸣器响起{0}=G:{1}N:{2}", fenzu, lmp.GatewayID, lmp.NodeAddr) });
                            }
                        }

                    }

                    // Type 2 only records the basket against a running task. The scan is dropped
                    // when the zone has no entry, is in ManualFinish, or is still in
                    // DisTributeToBw. When the key is missing, the || short-circuits before the
                    // factory is indexed.
                    if (this.GetTaskType == 2)
                    {
                        if (!(OnlyOne.Intence.JPSFactory.ContainsKey(fenzu) && OnlyOne.Intence.JPSFactory[fenzu].TaskState != EFzTState.ManualFinish) || OnlyOne.Intence.JPSFactory[fenzu].TaskState == EFzTState.DisTributeToBw)
                        {
                            continue;
                        }
                        var fzTask = OnlyOne.Intence.JPSFactory[fenzu];
                        // fhtbh must contain a '-', or the [1] index throws. For "A-B-C", fhtbh
                        // becomes "A" and zcwbh becomes "B".
                        JianHuoLanZiHao model = new JianHuoLanZiHao()
                        {
                            createtime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"),
                            fhtbh = fzTask.fhtbh.Split('-')[0],
                            zcwbh = fzTask.fhtbh.Split('-')[1],
                            zt = 0,
                            Job_No = fzTask.Job_No,
                            lzh = lz.Lzh,
                            is_qr = "否"
                        };
                        backDataQueue.Enqueue(model);
                    }

                    // Reached only by scans that did not exit early with continue. For types 1 and
                    // 2 it writes the scanned basket number onto each order label of the scan's
                    // zone.
                    if (hasOrderShine&&this.GetTaskType != 0)
                    {
                        // 输入篮子号后，熄灭亮灯并且点亮写有篮子号的单
                        foreach (var lmp in FenOrderShine[lz.FenZu])
                        {
                            LiangDengDataQueue.Enqueue(new LempLiangData() { GatewayID = lmp.GatewayID, NodeAddr = int.Parse(lmp.NodeAddr), IsFmq = false, PieceUnit = 0, Ldbs = "0", Interval = 0, DdxsqStr = lz.Lzh, Information = string.Format("扫描篮子号后，篮子号显示在电子标签上:{0}=G:{1}N:{2}，篮子号{3}", lz.FenZu, lmp.GatewayID, lmp.NodeAddr, lz.Lzh) });
                        }
                    }

                }
                catch (Exception ex)
                {
                    // The message and stack trace go to the tips display. The loop then takes the
                    // next scan, so a failing record is not retried.
                    SetJPSTips("扫描篮子后进行的逻辑处理时发生异常：" + ex.Message + ex.StackTrace);
                }
            }

        }
        #endregion
    }
}
