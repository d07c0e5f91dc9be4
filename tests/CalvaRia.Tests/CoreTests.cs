/*
 * Tests of LightTaskHelper against the seeded task and label databases. Each test starts from
 * Cal.NewHelper and runs the JPS pull or the DPS listener. It then polls with Cal.Until or
 * Cal.Tip, because results are written by the engine's own threads. The engine is stopped in
 * finally, so the next test starts with no pull running.
 */
using System.Collections.Concurrent;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using CalvaRia.Bel;
using CalvaRia.Model;
using Xunit;

namespace CalvaRia.Tests
{
    /// <summary>The engine's pull, start and DPS listener, as FrmMain runs them behind the licence check.</summary>
    public class CoreTests
    {
        [Fact]
        public void Pull_CachesOrder_QueuesZones_AndResetsWrongLineCount()
        {
            var lt = Cal.NewHelper();
            // Set before Cal.Start, so the first pull already runs without dispatch.
            lt.GetTaskType = 1; // orders are cached but not dispatched: the zone queues stay readable
            Cal.Start(lt);
            try
            {
                // Polled because the pull runs on the engine's thread. Order 1 is marked 1, while
                // order 2 must still read 0.
                Assert.True(Cal.Until(() => (int)Cal.Scalar("SELECT jkbs FROM calvaria_task.dzbq_hz WHERE ID=1") == 1));
                Assert.Equal(0, Cal.Scalar("SELECT jkbs FROM calvaria_task.dzbq_hz WHERE ID=2"));
                Assert.Equal(3L, Cal.Scalar("SELECT COUNT(*) FROM calvaria_task.dzbq_mx WHERE Job_No='J001' AND jkbs=1"));
                // None of J002's lines may be touched.
                Assert.Equal(0L, Cal.Scalar("SELECT COUNT(*) FROM calvaria_task.dzbq_mx WHERE Job_No='J002' AND jkbs<>0"));
                Assert.Equal(1, Cal.Scalar("SELECT jkbs FROM calvaria_label.BiaoQianHcHz WHERE ID=1"));
                // J001 alone reaches the label cache.
                Assert.Equal(0L, Cal.Scalar("SELECT COUNT(*) FROM calvaria_label.BiaoQianHcHz WHERE ID=2"));     // J002 not cached
                Assert.Equal(3L, Cal.Scalar("SELECT COUNT(*) FROM calvaria_label.BiaoQianHcMx WHERE Job_No='J001'"));
            }
            finally { Cal.Stop(lt); }

            // The same pull with dispatch on splits the cached order per zone of its lines' slots.
            lt = Cal.NewHelper();
            Cal.Start(lt);
            try
            {
                // With dispatch on, zones A and B each get a task. On failure the message shows
                // the tips and the count.
                Assert.True(Cal.Until(() => OnlyOne.Intence.JPSFactory.Count == 2), Cal.Dump() + OnlyOne.Intence.JPSFactory.Count);
                var a = OnlyOne.Intence.JPSFactory["A"];
                Assert.Equal("J001", a.Job_No);
                Assert.Equal(new[] { "A-01", "A-03" }, a.Details.Select(d => d.jwh).OrderBy(j => j));
                // MxCount agrees with zone A's two slots, A-01 and A-03.
                Assert.Equal(2, a.MxCount);
                Assert.Equal("B-01", OnlyOne.Intence.JPSFactory["B"].Details.Single().jwh);
            }
            finally { Cal.Stop(lt); }
        }

        [Fact]
        public void StartJPS_IndexesLabels_AndRefusesWithoutZones()
        {
            var lt = Cal.NewHelper();
            // With no orders the engine still starts and builds its label indexes.
            Cal.Exec("DELETE FROM calvaria_task.dzbq_hz");
            Cal.Start(lt);
            try
            {
                Assert.True(Cal.Tip("服务已启动"));
                var lemp = (ConcurrentDictionary<string, ConcurrentBag<LempContectTable>>)Cal.Get(lt, "fenzuLemp");
                Assert.Equal(new[] { "A-01", "A-02", "A-03", "A-04" }, lemp["A"].Select(l => l.Jwh).OrderBy(j => j));
                // Slots starting with FHT belong to no zone.
                Assert.DoesNotContain(lemp.Values.SelectMany(b => b), l => l.Jwh.StartsWith("FHT"));
                var lanes = (ConcurrentDictionary<string, ConcurrentBag<LempContectTable>>)Cal.Get(lt, "XiangDaoList");
                Assert.Equal(new[] { "AX1", "AX2", "CX1" }, lanes.Keys.OrderBy(k => k));
                // ODA is zone A's order display.
                Assert.Equal("ODA", ((ConcurrentDictionary<string, ConcurrentBag<LempContectTable>>)Cal.Get(lt, "FenOrderShine"))["A"].Single().Jwh);
            }
            finally { Cal.Stop(lt); }
            // Set after Stop: zone C with an empty detail list counts as all picked.
            OnlyOne.Intence.JPSFactory["C"] = new FenZuTask { Details = new System.Collections.Generic.List<JobMx>() };
            lt.RestartJPS("C");                                   // all picked, zone without an order display
            Assert.Equal(EFzTState.wcs_sending_no_over, OnlyOne.Intence.JPSFactory["C"].TaskState);

            lt = Cal.NewHelper();
            // With no groups the start is refused with a tip, and the pull timer is never created.
            Cal.Exec("DELETE FROM calvaria_label.LempFenZuTable");
            Cal.Start(lt);
            Assert.True(Cal.Tip("请先维护分组"));
            Assert.Null(Cal.Get(lt, "tiGetTaskFromSql"));
        }

        [Fact]
        public void StartDPS_Listens_StopDPS_Closes()
        {
            var lt = Cal.NewHelper();
            // The listener must greet each client with "Server Say Hello" in UTF-16.
            lt.ServerPort = 16100;
            lt.StartDPS("127.0.0.1");
            try
            {
                using (var c = new TcpClient("127.0.0.1", 16100))
                {
                    // The timeout makes a missing greeting fail the test instead of hanging it.
                    c.ReceiveTimeout = 5000;
                    var buf = new byte[256];
                    int n = c.GetStream().Read(buf, 0, buf.Length);
                    Assert.Equal("Server Say Hello", Encoding.Unicode.GetString(buf, 0, n));
                }
            }
            finally { lt.StopDPS(); }
            // After StopDPS, a connection to the port is refused.
            Assert.Throws<SocketException>(() => new TcpClient("127.0.0.1", 16100));
        }
    }
}
