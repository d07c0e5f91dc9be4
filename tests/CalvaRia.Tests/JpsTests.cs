/*
 * Runs the picking service end to end on the seeded task and label databases. Each test builds a
 * helper, sets its options, starts it and stops it in finally. Presses and scans go in through
 * Dapapi.Press on gateway 1. Results are read from the gateway call log (Line for order, Count for
 * repeats), from the text a node last showed, from the zone task states in the static JPSFactory,
 * and from rows in the task and label databases. Lit is the shared wait until zone A's first order
 * is active, shown and marked in the task database.
 */
using System;
using System.Linq;
using AblePick;
using CalvaRia.Bel;
using CalvaRia.Model;
using Xunit;

namespace CalvaRia.Tests
{
    /// <summary>Picking (JPS) end to end behind the licence check, on the AblePick stand-in (gateway 1).</summary>
    public class JpsTests
    {
        /// <summary>
        /// Null when the zone has no task yet, so a waiting zone can be told apart from every
        /// state.
        /// </summary>
        static EFzTState? State(string zone) => OnlyOne.Intence.JPSFactory.TryGetValue(zone, out var t) ? t.TaskState : (EFzTState?)null;

        static bool Shown(int node, string text) => Cal.Until(() => Dapapi.LastShown(1, node) == text);

        /// <summary>
        /// Index of the first log line containing the call, or -1; comparing two indexes checks the
        /// order of the calls.
        /// </summary>
        static int Line(string call) => Array.FindIndex(Cal.Log(), l => l.Contains(call));

        /// <summary>
        /// Zone A active and its order display lit: it is queued after the zone's rows, so they are shown too. And J001
        /// marked 1 in the task database, which the pull does after writing the cache rows that a confirm updates.
        /// </summary>
        static bool Lit() => Cal.Until(() => State("A") == EFzTState.JPSActived && Line("AB_AHA_DspStr(1,5,") >= 0
            && (int)Cal.Scalar("SELECT jkbs FROM calvaria_task.dzbq_hz WHERE ID=1") == 1);

        [Fact]
        public void Order_IsLitInSlotOrder_Picked_Reviewed_AndWrittenBack()
        {
            var lt = Cal.NewHelper();
            Cal.Start(lt);
            try
            {
                Assert.True(Lit() && Cal.Until(() => State("B") == EFzTState.JPSActived));
                Assert.Equal("J001", OnlyOne.Intence.JPSFactory["A"].Job_No);                 // J003 waits in the zone's queue
                // A-01 must be lit before A-03, following the slot order.
                int a1 = Line("AB_LB_DspStr(1,1,\"C11  5\""), a3 = Line("AB_3W_LB_DspNum(1,3,\"2\",\"1\",12,");
                Assert.True(a1 >= 0 && a3 > a1, string.Join("\n", Cal.Log()));
                Assert.True(Line("AB_LB_DspNum(1,7,") >= 0 && Line("AB_DIO_SetDO(1,8,1,1)") >= 0); // both lanes of zone A
                Assert.Equal("R001", Dapapi.LastShown(1, 5));                                   // order display
                Assert.True(Shown(9, "C11  3"));                                                 // zone B's row (queued after A's)

                Dapapi.Press(1, 1);
                // The press on node 1 writes row 1 of the label cache with jkbs 2 and picked
                // quantity 5.
                Assert.True(Cal.Until(() => Cal.Scalar("SELECT CONCAT(jkbs,'/',sjshl) FROM calvaria_label.BiaoQianHcMx WHERE ID=1").Equals("2/5")));
                Assert.True(Cal.Until(() => Line("AB_LB_DspNum(1,7,0,0,-3)") >= 0));            // aisle 1 done: its lane off
                // Pressing A-03 completes zone A's rows, so node 5 shows the review-station number
                // and the zone is OutLightActived.
                Dapapi.Press(1, 3);
                Assert.True(Shown(5, "1-5"));                                                     // review-station no.
                Assert.Equal(EFzTState.OutLightActived, State("A"));
                Dapapi.Press(1, 5);                                                               // review press
                Assert.True(Cal.Until(() => OnlyOne.Intence.JPSFactory["A"].Job_No == "J003"));      // handed back; the zone takes its next order
                // Once zone A's part is handed back, both of its rows are written back with jkbs
                // 2.
                Assert.True(Cal.Until(() => (long)Cal.Scalar("SELECT COUNT(*) FROM calvaria_task.dzbq_mx WHERE jwh IN ('A-01','A-03') AND jkbs=2") == 2), Cal.Dump());
                Assert.Equal(5, Cal.Scalar("SELECT sjshl FROM calvaria_task.dzbq_mx WHERE ID=1"));
                var j1 = ((System.Collections.Generic.List<TaskDataModel>)Cal.Get(lt, "taskHz")).Single(t => t.Job_No == "J001");
                // Ordered by ID: A-01 has 5, A-03 has 12, and zone B's row is still 0.
                Assert.Equal(new[] { 5, 12, 0 }, j1.dzbqMx.OrderBy(m => m.ID).Select(m => m.sjshl));    // picked values kept for a retry
                Assert.NotEqual(9, j1.jkbs);                                                      // zone B's line is still open

                // Zone B's row and its review press finish J001: the summary is marked 2 in both
                // databases, all three detail rows get a jhwctime, and the order leaves taskHz.
                Dapapi.Press(1, 9);
                Assert.True(Shown(10, "1-5"));
                Dapapi.Press(1, 10);
                Assert.True(Cal.Until(() => (int)Cal.Scalar("SELECT jkbs FROM calvaria_label.BiaoQianHcHz WHERE ID=1") == 2));
                Assert.Equal(2, Cal.Scalar("SELECT jkbs FROM calvaria_task.dzbq_hz WHERE ID=1"));
                Assert.Equal("2/5,2/12,2/3", Cal.Scalar("SELECT GROUP_CONCAT(jkbs,'/',sjshl ORDER BY ID) FROM calvaria_task.dzbq_mx WHERE Job_No='J001' AND jhwctime<>''"));
                Assert.True(Cal.Until(() => !((System.Collections.Generic.List<TaskDataModel>)Cal.Get(lt, "taskHz")).Any(t => t.Job_No == "J001")));
            }
            finally { Cal.Stop(lt); }
            // The stop clears the thLempLight field and reports the stop tip.
            Assert.Null(Cal.Get(lt, "thLempLight"));
            Assert.True(Cal.Tip("服务已停止"));
        }

        /// <summary>
        /// Counts matching log lines, so a relight shows up as the count rising by one.
        /// </summary>
        static int Count(string text) => Cal.Log().Count(l => l.Contains(text));

        [Fact]
        public void BasketMode1_ScanStartsOrder_BusyZoneShowsE_MasterCodeAndRestartRelight()
        {
            var lt = Cal.NewHelper();
            // Mode 1 caches orders but starts a zone only when a basket is scanned on node 6.
            lt.GetTaskType = 1;
            Cal.Start(lt);
            try
            {
                Assert.True(Cal.Until(() => ((System.Collections.IList)Cal.Get(lt, "taskHz")).Count == 2));
                Assert.Null(State("A"));                                   // cached, waits for its basket
                // data carries the scanned basket number.
                Dapapi.Press(1, 6, data: "L001");
                Assert.True(Cal.Until(() => State("A") == EFzTState.JPSActived));
                Assert.True(Cal.Until(() => Line("AB_AHA_DspStr(1,5,\"L001\"") >= 0) && Shown(1, "C11  5"));   // basket no. on the order display
                Dapapi.Press(1, 6, data: "L002");
                Assert.True(Shown(5, "EL001"));                             // zone busy with basket L001

                Dapapi.Press(1, 1);
                Assert.True(Cal.Until(() => (int)Cal.Scalar("SELECT jkbs FROM calvaria_label.BiaoQianHcMx WHERE ID=1") == 2));
                // Counts taken before the master code. It relights only the open A-03 row, so the
                // A-01 count stays at a1.
                int a1 = Count("(1,1,\"C11  5\""), a3 = Count("AB_3W_LB_DspNum(1,3,\"2\",\"1\",12,");
                Dapapi.Press(1, 6, data: "caldetia66009393");               // master code: relight the open rows
                Assert.True(Cal.Until(() => Count("AB_3W_LB_DspNum(1,3,\"2\",\"1\",12,") == a3 + 1));
                Assert.True(Cal.Tip("任务重送完成"));
                // The restart tip appears only once, so this restart inside the 3 s window is
                // dropped.
                lt.RestartJPS("A");                                          // within 3 s: ignored
                Dapapi.Press(1, 3);
                Assert.True(Shown(5, "1-5"));
                Assert.Equal(a1, Count("(1,1,\"C11  5\""));
                Assert.Single(Cal.Tips, t => t.Contains("任务重送完成"));

                // Waits past the 3 s window so the next restart runs; with every row picked, it
                // shows the review number again.
                System.Threading.Thread.Sleep(3100);
                int r = Count("AB_AHA_DspStr(1,5,\"1-5\"");
                lt.RestartJPS("A");                                          // all rows done: review no. again
                Assert.True(Cal.Until(() => Count("AB_AHA_DspStr(1,5,\"1-5\"") == r + 1));
                Assert.Equal(EFzTState.OutLightActived, State("A"));
            }
            finally { Cal.Stop(lt); }
        }

        [Fact]
        public void BasketMode2_ScanBindsBasket_HandbackWaitsForIt()
        {
            var lt = Cal.NewHelper();
            lt.GetTaskType = 2;
            lt.LanZiType = 1;                                                // basket written to both databases at the scan
            Cal.Start(lt);
            try
            {
                Assert.True(Cal.Until(() => State("A") == EFzTState.JPSActived));
                Dapapi.Press(1, 6, data: "L777");
                // The scan writes the basket with fhtbh, zcwbh and the job, which read together as
                // 15J001.
                Assert.True(Cal.Until(() => Cal.Scalar("SELECT CONCAT(fhtbh,zcwbh,Job_No) FROM calvaria_task.caldetia_wms_jhlzh WHERE lzh='L777'")?.Equals("15J001") == true));
                Assert.Equal(1L, Cal.Scalar("SELECT COUNT(*) FROM calvaria_label.JianHuoLanZiHao WHERE lzh='L777'"));
            }
            finally { Cal.Stop(lt); }

            lt = Cal.NewHelper();
            lt.GetTaskType = 2;                                              // LanZiType 0: copied at the write-back
            Cal.Start(lt);
            try
            {
                Assert.True(Lit());
                Dapapi.Press(1, 1);
                Dapapi.Press(1, 3);
                Assert.True(Shown(5, "1-5"));
                Dapapi.Press(1, 5);
                // After the review press zone A stays OutLight until a basket is scanned; the 500
                // ms pause checks that it does not move on by itself.
                Assert.True(Cal.Until(() => State("A") == EFzTState.OutLight));
                System.Threading.Thread.Sleep(500);
                Assert.Equal(EFzTState.OutLight, State("A"));                // waits for the basket
                Dapapi.Press(1, 6, data: "L888");
                Assert.True(Cal.Until(() => OnlyOne.Intence.JPSFactory["A"].Job_No == "J003"));      // handed back; the zone takes its next order
                // The basket is written for J001 at the hand-back, and the summary is then marked
                // 2.
                Assert.True(Cal.Until(() => (long)Cal.Scalar("SELECT COUNT(*) FROM calvaria_task.caldetia_wms_jhlzh WHERE lzh='L888' AND Job_No='J001'") == 1));
                Assert.True(Cal.Until(() => (int)Cal.Scalar("SELECT jkbs FROM calvaria_task.dzbq_hz WHERE ID=1") == 2));
            }
            finally { Cal.Stop(lt); }
        }

        [Fact]
        public void TwoAndThreeWindowLabels_ConfirmWritesTheShownQuantity()
        {
            var lt = Cal.NewHelper();
            Cal.Exec("UPDATE calvaria_label.LempContectTable SET LempType=0 WHERE Id=1");      // A-01 (5) on a two-window label
            Cal.Start(lt);
            try
            {
                Assert.True(Lit());
                Dapapi.Press(1, 1);
                Dapapi.Press(1, 3);                                                               // A-03 (12), three windows
                // Both label kinds confirm the quantity they showed: 5 for A-01 and 12 for A-03.
                Assert.True(Cal.Until(() => "5/12".Equals(Cal.Scalar("SELECT GROUP_CONCAT(sjshl ORDER BY ID SEPARATOR '/') FROM calvaria_label.BiaoQianHcMx WHERE ID IN (1,2) AND jkbs=2"))), Cal.Dump());
            }
            finally { Cal.Stop(lt); }

            lt = Cal.NewHelper();
            Cal.Exec("UPDATE calvaria_label.LempContectTable SET LempType=6 WHERE Id=1");      // A-01 on a 3-digit one-window label
            Cal.Start(lt);
            try
            {
                Assert.True(Lit() && Shown(1, "N    5"));
                Dapapi.Press(1, 1);
                Assert.True(Cal.Until(() => (int)Cal.Scalar("SELECT jkbs FROM calvaria_label.BiaoQianHcMx WHERE ID=1") == 2));
                System.Threading.Thread.Sleep(500);
                Assert.Equal(0, Count("(1,1,\"C11"));                                          // its quantity only, no slot entry after it
            }
            finally { Cal.Stop(lt); }
        }

        [Fact]
        public void Presses_EmptyBusyAndErrors_RelightRestartOrReport()
        {
            var lt = Cal.NewHelper();
            // RwcsKjfs 1 makes an empty press on the order display restart the zone.
            lt.RwcsKjfs = 1;
            Cal.Start(lt);
            try
            {
                Assert.True(Lit() && Shown(1, "C11  5"));
                // The row was lit once, so each later relight raises this count by exactly one.
                int n = Count("(1,1,\"C11  5\"");
                Assert.Equal(1, n);
                Dapapi.Press(1, 3, 60, 0, "");                               // a curtain message too short to read: later ones still are
                Dapapi.Press(1, 1, 37, 1);                                   // kp (empty press) on a pick label: relit
                Assert.True(Cal.Until(() => Count("(1,1,\"C11  5\"") == n + 1));
                Dapapi.Press(1, 1, 100, 1);                                  // fm (busy): relit
                Assert.True(Cal.Until(() => Count("(1,1,\"C11  5\"") == n + 2));
                Dapapi.Press(1, 1, data: "");                                // confirm without data: relit
                Assert.True(Cal.Until(() => Count("(1,1,\"C11  5\"") == n + 3));
                Dapapi.Press(1, 3, 13);                                      // kj (stuck key): reported, slot on the order display
                Assert.True(Cal.Tip("卡键异常") && Shown(5, "A-03"));
                // None of the presses on node 1 confirmed row 1, which stays at 1.
                Assert.Equal(1, Cal.Scalar("SELECT jkbs FROM calvaria_label.BiaoQianHcMx WHERE ID=1"));
                Dapapi.Press(1, 5, 37, 1);                                   // kp on the order display with RwcsKjfs 1: restart
                Assert.True(Cal.Tip("任务重送完成"));
                // The restart relights A-01 a fourth time.
                Assert.True(Cal.Until(() => Count("(1,1,\"C11  5\"") == n + 4));
            }
            finally { Cal.Stop(lt); }
        }

        [Fact]
        public void LastLabelBuzzer_QueuedOnce_TaskWithoutOpenRows_ShowsItsOrder()
        {
            var lt = Cal.NewHelper();
            // Last_FM 1 turns the buzzer on at the zone's last label.
            lt.Last_FM = 1;
            Cal.Exec("DELETE FROM calvaria_label.LempContectTable WHERE LempType=1");           // no order display: the review no. waits
            Cal.Start(lt);
            try
            {
                Assert.True(Shown(9, "C11  3"));
                Dapapi.Press(1, 9);                                          // zone B's only row: all picked, buzzer on its label
                Assert.True(Cal.Until(() => Count("AB_AHA_BUZ_On(1,9,2)") == 1));
                // The pause checks that the buzzer call is not repeated.
                System.Threading.Thread.Sleep(500);
                Assert.Equal(1, Count("AB_AHA_BUZ_On(1,9,2)"));
            }
            finally { Cal.Stop(lt); }

            lt = Cal.NewHelper();
            // With no task rows the pull adds nothing, so the task placed below is the only one.
            Cal.Exec("DELETE FROM calvaria_task.dzbq_hz");
            Cal.Start(lt);
            try
            {
                Assert.True(Cal.Tip("服务已启动"));
                // An allotted task with no open rows: its rwbs is shown on node 5 and the zone
                // becomes active.
                OnlyOne.Intence.JPSFactory["A"] = new FenZuTask { rwbs = "R009", MxCount = 1, TaskState = EFzTState.OrderAllot, Details = new System.Collections.Generic.List<JobMx>() };
                Assert.True(Shown(5, "R009") && Cal.Until(() => State("A") == EFzTState.JPSActived));
            }
            finally { Cal.Stop(lt); }
        }

        [Fact]
        public void Rfid_UnknownCardRefused_KnownPickerWritten()
        {
            var lt = Cal.NewHelper();
            lt.RFID_On = 1;
            Cal.Start(lt);
            try
            {
                Assert.True(Lit() && Shown(1, "C11  5"));
                // RFID_On 1 sends the RFID call to the gateway at start.
                Assert.Contains(Cal.Log(), l => l.Contains("AB_TAG_RFID(1,"));
                // uid carries the card read with the press; an unknown card is reported and row 1
                // stays open.
                Dapapi.Press(1, 1, uid: "BAD1");
                Assert.True(Cal.Tip("未记录的UID：BAD1"));
                Assert.Equal(1, Cal.Scalar("SELECT jkbs FROM calvaria_label.BiaoQianHcMx WHERE ID=1"));
                Dapapi.Press(1, 1, uid: "UID001");
                // A known card confirms the row and writes the picker bound to UID001 in
                // RfidBindHumanTable.
                Assert.True(Cal.Until(() => "张三".Equals(Cal.Scalar("SELECT PickupName FROM calvaria_label.BiaoQianHcMx WHERE ID=1 AND jkbs=2"))));
            }
            finally { Cal.Stop(lt); }
        }
    }
}
