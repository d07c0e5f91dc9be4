/*
 * Runs one pass that moves electronic-label pick orders between the task database, the SQL Server
 * label cache and the in-memory list taskHz. It first settles orders marked 9 in taskHz: those
 * whose write-back shows in the task database are removed, and the rest are queued on
 * unReturnDataQueue. When taskHz is then empty, it reloads the cache orders marked 1. Next it
 * reads new headers and lines marked 0 from the task database, adds complete orders to taskHz and
 * collects them for the cache. Orders marked 1 are then split by label group into FenZuTask items
 * for the taskFactory queues, or sent whole to backDataQueue; the collected records are written to
 * both databases and sqlLock is reset.
 */
using CalvaRia.Del;
using CalvaRia.Model;
using SqlSugar;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace CalvaRia.Bel
{
    /// <summary>
    /// 启用电子标签的设备处理任务逻辑
    /// </summary>
    public partial class LightTaskHelper
    {
        /// <summary>
        /// 处理数据中大的
        /// </summary>
        void PullTasksFromSql()
        {
            try
            {
                // sqlTask reads and writes the task tables dzbq_hz and dzbq_mx, while sqlLemp
                // works on the BiaoQianHc cache tables; at the end the two are written in separate
                // transactions.
                SqlSugarClient sqlTask = new SqlSugarClient(CreateConnection.CreateFromConfig());
                SqlSugarClient sqlLemp = new SqlSugarClient(CreateConnection.CreateSqlServerConfig());
                // Only orders marked 9 in memory are checked here; orders at 1 or 4 pass through
                // this loop untouched.
                List<TaskDataModel> taskDatas = taskHz.Where(d => d.jkbs == 9).ToList();
                // level2.判断变量集合中是否有标记为9的任务，如果有，核对任务数据库中对应记录的回写标识。
                foreach (var item in taskDatas)
                {
                    // The header and its lines are read back fresh by Job_No, so the check sees
                    // the marks actually stored in the task database rather than the in-memory
                    // ones.
                    List<dzbq_hz> hzCheck = sqlTask.Queryable<dzbq_hz>().Where(d => d.Job_No == item.Job_No).ToList();
                    List<dzbq_mx> mxCheck = sqlTask.Queryable<dzbq_mx>().Where(d => d.Job_No == item.Job_No).ToList();
                    // level2.1.1.在原始表中，如果汇总标识不为2，或明细存在不为2且小于20的标识，说明回写失败，加入未回写队列
                    if (hzCheck.Any(d => d.jkbs != 2) || mxCheck.Any(d => d.jkbs != 2 && d.jkbs < 20))
                    {
                        // A failed check leaves the order in taskHz with mark 9, so each later
                        // pass checks it again and queues another copy on unReturnDataQueue until
                        // the stored marks pass the check.
                        SetJPSTips("任务" + item.Job_No + "回写任务数据库标识失败，有可能是表死锁");
                        // The lines are copied into JobMx items with State true, keeping the
                        // in-memory line marks as they are.
                        List<JobMx> mxs = item.dzbqMx.Select(m => new JobMx { shans = m.shans, shl = m.shl, sjshl = m.sjshl, spid = m.spid, State = true, dj_sn = m.dj_sn, color = m.color, djbh = m.djbh, dw = m.dw, ID = m.ID, jhwctime = m.jhwctime, jkbs = m.jkbs, Job_No = m.Job_No, jwh = m.jwh, lzh = m.lzh, PickupName = m.PickupName, pihao = m.pihao, shengccj = m.shengccj, spmch = m.spmch, Shpgg = m.Shpgg, yxqz = m.yxqz }).ToList();
                        unReturnDataQueue.Enqueue(new FenZuTask { Job_No = item.Job_No, rwbs = item.dzbqHz.rwbs, fhtbh = item.dzbqHz.fhtbh, bgyrq = item.dzbqHz.bgyrq, ID = item.ID, jhwctime = item.dzbqHz.jhwctime, jkbs = item.jkbs, tms = item.dzbqHz.tms, up_bj = item.dzbqHz.up_bj, MxCount = 1, TaskState = EFzTState.操作中, Details = mxs });
                        continue;
                    }
                    // level2.1.2.回写成功，将缓存表中的任务置为2，并从缓存中移除
                    var bq = item.dzbqHz;
                    // bq is the order's own header object, not a copy, so the mark 2 changes the
                    // in-memory order as well as the row written next.
                    bq.jkbs = 2;
                    // The cache header is updated to 2 before the order leaves memory, so the
                    // reload below will not bring it back.
                    sqlLemp.Updateable(bq).ExecuteCommand();
                    // Removing is allowed here because the loop runs over the ToList copy in
                    // taskDatas, not over taskHz itself.
                    taskHz.Remove(item);
                    SetJPSTips("任务" + item.Job_No + "已移除缓存");
                }
                // These lists stay empty unless the reload below runs; the later All checks
                // against them then let every new header and line through.
                List<BiaoQianHcHz> bqhz = new List<BiaoQianHcHz>();
                List<BiaoQianHcMx> bqmx = new List<BiaoQianHcMx>();
                // The cache is reloaded only when nothing is left in memory, so orders marked 1 in
                // the cache come back into taskHz without clashing with orders already held.
                if (taskHz.Count == 0)
                {
                    bqhz = sqlLemp.Queryable<BiaoQianHcHz>().Where(d => d.jkbs == 1).ToList();
                    // The join keeps only lines whose cache header is marked 1, because the Where
                    // filters on the joined header b.
                    bqmx = sqlLemp.Queryable<BiaoQianHcMx, BiaoQianHcHz>((a, b) => new object[] {
                        JoinType.Left,a.Job_No==b.Job_No}).Where((a, b) => b.jkbs == 1).Select((a, b) => a).ToList();
                    if (bqhz.Count != 0)
                        bqhz.ForEach(d =>
                        {
                            // At this point taskHz is empty, so the ID check only skips an order
                            // already added earlier in this same ForEach.
                            if (taskHz.All(s => s.ID != d.ID))
                            {
                                List<dzbq_mx> dzmx = bqmx.Where(s => s.Job_No == d.Job_No).Select(s => new dzbq_mx
                                {
                                    shans = s.shans,
                                    shl = s.shl,
                                    sjshl = s.sjshl,
                                    spid = s.spid,
                                    dj_sn = s.dj_sn,
                                    color = s.color,
                                    djbh = s.djbh,
                                    dw = s.dw,
                                    ID = s.ID,
                                    jhwctime = s.jhwctime,
                                    jkbs = s.jkbs,
                                    Job_No = s.Job_No,
                                    jwh = s.jwh,
                                    lzh = s.lzh,
                                    PickupName = s.PickupName,
                                    pihao = s.pihao,
                                    spmch = s.spmch,
                                    shengccj = s.shengccj,
                                    Shpgg = s.Shpgg,
                                    yxqz = s.yxqz
                                }).ToList();
                                // A cache header with no cache lines is marked 10, so the jkbs ==
                                // 1 reload stops picking it up; it is not put into memory.
                                if (dzmx == null || dzmx.Count == 0)
                                {
                                    d.jkbs = 10;
                                    sqlLemp.Updateable(d).ExecuteCommand();
                                    SetJPSTips("缓存" + d.Job_No + "未找到对应的明细信息");
                                }
                                else
                                {
                                    dzbq_mx first = dzmx.First();
                                    // First throws when no label mapping has this shelf position;
                                    // the exception leaves the ForEach and reaches the outer
                                    // catch, which ends the pass before new tasks are read.
                                    string fenzu = lempList.First(s => s.Jwh == first.jwh).FenZu;
                                    // Reloaded orders enter memory with mark 1, so the dispatch
                                    // step below groups them again in this pass, while the header
                                    // copy keeps the mark stored in the cache.
                                    taskHz.Add(new TaskDataModel
                                    {
                                        Job_No = d.Job_No,
                                        ID = d.ID,
                                        jkbs = 1,
                                        Lzh = first.lzh,
                                        Fenzu = fenzu,
                                        dzbqHz = new dzbq_hz
                                        {
                                            bgyrq = d.bgyrq,
                                            fhtbh = d.fhtbh,
                                            ID = d.ID,
                                            jhwctime = d.jhwctime,
                                            jkbs = d.jkbs,
                                            Job_No = d.Job_No,
                                            rwbs = d.rwbs,
                                            tms = d.tms,
                                            up_bj = d.up_bj
                                        },
                                        dzbqMx = dzmx
                                    });
                                }
                            }
                        });
                }
                List<BiaoQianHcHz> hzList = new List<BiaoQianHcHz>();
                List<BiaoQianHcMx> mxList = new List<BiaoQianHcMx>();
                // New work is every header and line row in the task database that still carries
                // mark 0.
                List<dzbq_hz> hz = sqlTask.Queryable<dzbq_hz>().Where(d => d.jkbs == 0).ToList();
                List<dzbq_mx> dzbqmx = sqlTask.Queryable<dzbq_mx>().Where(d => d.jkbs == 0).ToList();
                // Headers are handled only when lines were read too; with either list empty,
                // nothing is taken and the final write is skipped.
                if (hz?.Count > 0)
                {
                    if (dzbqmx?.Count > 0)
                    {
                        hz.ForEach(d =>
                        {
                            SetJPSTips("从任务表中读取到Job_no：" + d.Job_No + "开始逻辑处理");
                            d.jkbs = 1;
                            // A header whose ID is already in the cache with mark 1 is skipped and
                            // not inserted again. Its mark is still set to 1 and written at the end.
                            if (bqhz.All(s => s.ID != d.ID))
                            {
                                // This ID check keeps a header already held in memory from being
                                // added to taskHz a second time.
                                if (taskHz.All(s => s.ID != d.ID))
                                {
                                    SetJPSTips("Job_no：" + d.Job_No + "加入任务池");
                                    // level3.判断明细条数是否与同一任务编号的TMS一致，如果不一致则将任务数据库的表状态(jkbs)改为0
                                    //如果一致，获取首条明细架位号对应的分组，加入到任务缓存中
                                    var details = dzbqmx.Where(s => s.Job_No == d.Job_No).Select(s => new dzbq_mx
                                    {
                                        shans = s.shans,
                                        shl = s.shl,
                                        sjshl = s.sjshl,
                                        spid = s.spid,
                                        dj_sn = s.dj_sn,
                                        color = s.color,
                                        djbh = s.djbh,
                                        dw = s.dw,
                                        ID = s.ID,
                                        jhwctime = s.jhwctime,
                                        jkbs = 1,
                                        Job_No = s.Job_No,
                                        jwh = s.jwh,
                                        lzh = s.lzh,
                                        PickupName = s.PickupName,
                                        pihao = s.pihao,
                                        spmch = s.spmch,
                                        shengccj = s.shengccj,
                                        Shpgg = s.Shpgg,
                                        yxqz = s.yxqz,
                                    }).ToList();
                                    // The order is accepted only when its line count equals the
                                    // header's tms. Example: tms 3 with 2 lines read sets the
                                    // header back to 0 at once, so it stays new in the task
                                    // database and is tried again next pass.
                                    if (details == null || details.Count == 0 || details.Count != d.tms)
                                    {
                                        d.jkbs = 0;
                                        sqlTask.Updateable(d).ExecuteCommand();
                                        SetJPSTips("任务" + d.Job_No + "未找到对应的明细信息");
                                    }
                                    else
                                    {
                                        // These are the same line objects held in dzbqmx, so
                                        // setting 1 here is what the final Updateable(dzbqmx)
                                        // writes; mxList gets only the lines not already among the
                                        // reloaded cache lines.
                                        dzbqmx.Where(s => s.Job_No == d.Job_No).ToList().ForEach(k =>
                                        {
                                            k.jkbs = 1;
                                            if (bqmx.All(s => s.ID != k.ID))
                                            {
                                                mxList.Add(k);
                                            }
                                        });
                                        dzbq_mx first = details.First();
                                        // As in the reload, the group comes from the first line's
                                        // shelf position, and a missing mapping throws out of the
                                        // whole pass.
                                        string fenzu = lempList.First(s => s.Jwh == first.jwh).FenZu;
                                        taskHz.Add(new TaskDataModel
                                        {
                                            Job_No = d.Job_No,
                                            ID = d.ID,
                                            jkbs = 1,
                                            Lzh = first.lzh,
                                            Fenzu = fenzu,
                                            dzbqHz = new dzbq_hz
                                            {
                                                bgyrq = d.bgyrq,
                                                fhtbh = d.fhtbh,
                                                ID = d.ID,
                                                jhwctime = d.jhwctime,
                                                jkbs = d.jkbs,
                                                Job_No = d.Job_No,
                                                rwbs = d.rwbs,
                                                tms = d.tms,
                                                up_bj = d.up_bj
                                            },
                                            dzbqMx = details
                                        });
                                    }
                                }
                                // A header put back to 0 for its line count is not cached.
                                if (d.jkbs == 1) hzList.Add(d);
                            }
                        });
                    }
                }
                try
                {
                    // When GetTaskType is 1, no grouping happens and the orders keep mark 1 in
                    // taskHz.
                    if (GetTaskType != 1)
                    {
                        var tasks = taskHz.Where(d => d.jkbs == 1);
                        if (tasks.Count() > 0)
                        {
                            // level4.判断变量集合中是否有标记为1的任务，如果有，就遍历标记为1的任务，循环处理，并将该任务置为4，加入到数据队列。
                            var fenzus = new Dictionary<string, List<FenZuTask>>();
                            foreach (var item in tasks)
                            {
                                // Mark 4 takes the order out of the jkbs == 1 filter on later
                                // passes, so it is grouped only once. Count() above already ran
                                // the query before any mark changed.
                                item.jkbs = 4;
                                // level4.1.判断是否是未分配，如果是未分配则生成新的任务，加入数据集合队列中
                                var mx = item.dzbqMx;
                                // When no line of the order is marked 1, the whole order goes to
                                // backDataQueue as one FenZuTask, with State true on every line
                                // and jkbs 4.
                                if (mx.Where(d => d.jkbs == 1).Count() == 0)
                                {
                                    List<JobMx> mxs = item.dzbqMx.Select(m => new JobMx { shans = m.shans, shl = m.shl, sjshl = m.sjshl, spid = m.spid, State = true, dj_sn = m.dj_sn, color = m.color, djbh = m.djbh, dw = m.dw, ID = m.ID, jhwctime = m.jhwctime, jkbs = m.jkbs, Job_No = m.Job_No, jwh = m.jwh, lzh = m.lzh, PickupName = m.PickupName, pihao = m.pihao, shengccj = m.shengccj, spmch = m.spmch, Shpgg = m.Shpgg, yxqz = m.yxqz }).ToList();
                                    backDataQueue.Enqueue(new FenZuTask { Job_No = item.Job_No, rwbs = item.dzbqHz.rwbs, fhtbh = item.dzbqHz.fhtbh, bgyrq = item.dzbqHz.bgyrq, ID = item.ID, jhwctime = item.dzbqHz.jhwctime, jkbs = item.jkbs, tms = item.dzbqHz.tms, up_bj = item.dzbqHz.up_bj, MxCount = 1, TaskState = EFzTState.操作中, Details = mxs });
                                    continue;
                                }
                                string fenzu = "";
                                foreach (var m in mx)
                                {
                                    // state is true for a line still marked 1, and the JobMx State
                                    // is set to its opposite below, so a line at 1 is sent with
                                    // State false and any other line with State true.
                                    bool state = m.jkbs == 1;
                                    JobMx jobmx = new JobMx { shans = m.shans, shl = m.shl, sjshl = m.sjshl, spid = m.spid, State = false, dj_sn = m.dj_sn, color = m.color, djbh = m.djbh, dw = m.dw, ID = m.ID, jhwctime = m.jhwctime, jkbs = m.jkbs, Job_No = m.Job_No, jwh = m.jwh, lzh = m.lzh, PickupName = m.PickupName, pihao = m.pihao, spmch = m.spmch, shengccj = m.shengccj, Shpgg = m.Shpgg, yxqz = m.yxqz };
                                    // level4.2.判断架位号在不在标签映射中，如果有则取其分组，如果没有则提示并跳过
                                    var lemp = lempList.FirstOrDefault(d => d.Jwh == m.jwh);
                                    // A line whose shelf position has no label mapping is left out
                                    // of every group, while the rest of the order is still
                                    // grouped.
                                    if (lemp == null)
                                    {
                                        SetJPSTips("架位号" + m.jwh + "没有映射电子标签");
                                        continue;
                                    }
                                    jobmx.State = !state;
                                    jobmx.Lemp = lemp;
                                    fenzu = lemp.FenZu;
                                    // level4.4.判断是否存在正在执行的分组任务中，如果有但是任务编号不同还要加个分组，如果没有则新增分组，添加进变量集合。
                                    if (fenzus.ContainsKey(fenzu))
                                    {
                                        var fz = fenzus[fenzu];
                                        // level4.4.1.判断Job_No是否存在，如果存在，再判断架位号是否存在，存在则数量叠加，不存在添加明细。如果不存在，则新增加任务，并加入对应分组的值中。
                                        var task = fz.FirstOrDefault(d => d.Job_No == item.Job_No);
                                        // Lines of one order in one group share a single
                                        // FenZuTask, and a later line at the same shelf position
                                        // only adds its quantity. Example: lines X (shl 2), Y (shl
                                        // 1) and X (shl 3), all marked 1 in group G, give one task
                                        // with Details X shl 5 and Y shl 1, and MxCount 2.
                                        if (task != null)
                                        {
                                            var jwhdetail = task.Details.FirstOrDefault(d => d.jwh == jobmx.jwh);
                                            if (jwhdetail == null)
                                            {
                                                task.Details.Add(jobmx);
                                                if (state)
                                                    task.MxCount++; //当上一个不是未分配状态时，才是新的不重复任务。
                                            }
                                            else
                                            {
                                                // Only shl is summed; every other field of the
                                                // merged line stays as it was in the first line at
                                                // that position.
                                                jwhdetail.shl += jobmx.shl;
                                            }
                                        }
                                        else
                                        {
                                            // MxCount starts at 1 only when this first line is
                                            // marked 1, and it rises only when a new shelf
                                            // position comes from a line marked 1.
                                            fz.Add(new FenZuTask { Job_No = item.Job_No, rwbs = item.dzbqHz.rwbs, fhtbh = item.dzbqHz.fhtbh, bgyrq = item.dzbqHz.bgyrq, ID = item.ID, jhwctime = item.dzbqHz.jhwctime, jkbs = item.jkbs, tms = item.dzbqHz.tms, up_bj = item.dzbqHz.up_bj, MxCount = state ? 1 : 0, TaskState = EFzTState.操作中, Details = new List<JobMx> { jobmx } });
                                        }
                                    }
                                    else
                                    {
                                        fenzus[fenzu] = new List<FenZuTask> { new FenZuTask { Job_No = item.Job_No, rwbs = item.dzbqHz.rwbs, fhtbh = item.dzbqHz.fhtbh, bgyrq = item.dzbqHz.bgyrq, ID = item.ID, jhwctime = item.dzbqHz.jhwctime, jkbs = item.jkbs, tms = item.dzbqHz.tms, up_bj = item.dzbqHz.up_bj, MxCount = state ? 1 : 0, TaskState = EFzTState.操作中, Details = new List<JobMx> { jobmx } } };
                                    }
                                }
                            }
                            // level4.5.将上述分组加入到任务中
                            foreach (var item in fenzus)
                            {
                                foreach (var f in item.Value)
                                {
                                    // A FenZuTask whose group has no queue in taskFactory is
                                    // reported and dropped, while its order keeps mark 4 in taskHz
                                    // and is not grouped again.
                                    if (taskFactory.ContainsKey(item.Key))
                                        taskFactory[item.Key].Enqueue(f);
                                    else
                                    {
                                        if (f.Details != null && f.Details.Count > 0)
                                            SetJPSTips("处理读取到的数据，分配给任务池时发生异常：不存在标签映射中的" + f.Details[0].jwh + "对应的分组" + item.Key);
                                        else
                                        {
                                            SetJPSTips("处理读取到的数据，分配给任务池时发生异常：不存在标签映射中的" + f.Job_No + "对应的明细为空");
                                        }
                                    }

                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // A failure while dispatching is caught here, so the cache inserts and task
                    // updates below still run.
                    SetJPSTips("处理读取到的数据，分配给任务池时发生异常：" + ex.Message + ex.StackTrace);
                }
                // Both databases are written only when new rows went into both lists; otherwise
                // the task rows read this pass keep their stored mark 0 and are read again on the
                // next pass.
                if (hzList.Count > 0 && mxList.Count > 0)
                {
                    // The cache inserts and the task-table updates run as two separate
                    // transactions on different clients, with the cache written first.
                    sqlLemp.Ado.UseTran(() =>
                    {
                        sqlLemp.Insertable(hzList).ExecuteCommand();
                        sqlLemp.Insertable(mxList).ExecuteCommand();
                    });
                    sqlTask.Ado.UseTran(() =>
                    {
                        // This writes back every header read from dzbq_hz, not only the ones added to
                        // hzList. Headers already in the cache or in memory go out as 1 (set when
                        // read), and headers with a wrong line count go out as 0.
                        sqlTask.Updateable(hz).ExecuteCommand();
                        // Lines of orders that were not accepted still hold 0 in memory, so this
                        // leaves them at 0. Only lines of accepted orders become 1.
                        sqlTask.Updateable(dzbqmx).ExecuteCommand();
                    });
                }
            }
            catch (Exception ex)
            {
                // Any exception not caught further in, such as a missing label mapping, ends the
                // pass here after a tip; marks already changed in memory or in either database
                // stay as they are.
                SetJPSTips("从数据库读取任务发生异常：" + ex.Message + ex.StackTrace);
            }
            // sqlLock is set back to 0 with an atomic exchange, both after a normal end and after
            // a caught exception.
            Interlocked.Exchange(ref sqlLock, 0);
        }

    }
}
