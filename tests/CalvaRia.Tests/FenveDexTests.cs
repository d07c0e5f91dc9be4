/*
 * Drives picking through the FenveDex controller path. Start adds a zone C label row, empties the
 * task tables, runs the given order SQL, selects the FenveDex vendor, opens controller 1 and
 * starts the picking service. The tests observe the controller through GenitopElecDll.log and feed
 * it key events by writing lines to GenitopElecDll.press. The picking tests stop their helper in
 * finally.
 */
using System.IO;
using System.Linq;
using System.Threading;
using CalvaRia.Bel;
using Xunit;

namespace CalvaRia.Tests
{
    /// <summary>The FenveDex label path (GenitopElecDll stand-in), behind the licence check.</summary>
    public class FenveDexTests
    {
        static LightTaskHelper Start(string orders)
        {
            var lt = Cal.NewHelper();
            // Both files are removed first, so text left by an earlier test neither satisfies a
            // log check nor replays as a press.
            File.Delete("GenitopElecDll.log");
            File.Delete("GenitopElecDll.press");
            Cal.Exec("INSERT INTO calvaria_label.LempContectTable (FenZu,Jwh,GatewayID,NodeAddr,LempType,Color) VALUES ('C','ODC',1,'16',1,1);" +
                "DELETE FROM calvaria_task.dzbq_hz; DELETE FROM calvaria_task.dzbq_mx;" + orders);
            GlobalSetting.cj = EBqCj.FenveDex;
            // 7 is the GatewayState value the other tests treat as connected.
            Assert.Equal(7, FenveDexControl.OpenAPI(1, "127.0.0.1", 4660));
            lt.ctsJPS = new CancellationTokenSource();
            lt.tokenJPS = lt.ctsJPS.Token;
            lt.StartJPS();
            return lt;
        }

        static string Log() => File.Exists("GenitopElecDll.log") ? File.ReadAllText("GenitopElecDll.log") : "";

        [Fact]
        public void ConnectControllers_OpensIpindexControllers()
        {
            Cal.NewHelper();
            GlobalSetting.cj = EBqCj.FenveDex;
            // Each IPINDEX line is gateway, port and address. Both listed controllers connect,
            // while gateway 3 on an unlisted port does not.
            File.WriteAllText("IPINDEX", "1 4660 127.0.0.1\n2 4661 127.0.0.1");
            using (var f = new FrmControllerOperate()) Cal.Call(f, "Connect");
            Assert.Equal(7, LightTaskHelper.GatewayState[1]);
            Assert.Equal(7, LightTaskHelper.GatewayState[2]);
            Assert.NotEqual(7, FenveDexControl.OpenAPI(3, "127.0.0.1", 4662));
        }

        [Fact]
        public void PickLabelAndLane_Lit_ConfirmPressClosesRowWithQuantity()
        {
            var lt = Start("INSERT INTO calvaria_task.dzbq_hz (ID,Job_No,rwbs,fhtbh,jkbs,tms) VALUES (3,'J003','R003','1-7',0,1);" +
                "INSERT INTO calvaria_task.dzbq_mx (ID,Job_No,jwh,shl,sjshl,pihao,spmch,dw,jkbs) VALUES (6,'J003','C-01',7,0,'P1','药品六','盒',0);");
            try
            {
                // Waits for the pick line and the T line; on failure the whole log is the message.
                Assert.True(Cal.Until(() => Log().Contains("P5 1 13 on C C-01,药品六,,,P1,7,盒,") && Log().Contains("T 1 14 on 3")), Log());
                File.WriteAllText("GenitopElecDll.press", "1 13\n");
                Assert.True(Cal.Until(() => OnlyOne.Intence.JPSFactory["C"].MxCount == 0));
                var row = OnlyOne.Intence.JPSFactory["C"].Details.Single();
                Assert.Equal(2, row.jkbs);
                Assert.Equal(7, row.sjshl);
            }
            finally { Cal.Stop(lt); }
        }

        [Fact]
        public void CEvent_ReportsSignalTimeout_CloseStopsControllers()
        {
            var lt = Start("");
            try
            {
                // Each line is controller, address, c and a flag; only the flag 0 line for address
                // 13 raises the signal-timeout tip for C-01.
                File.WriteAllText("GenitopElecDll.press", "1 14 c 1\n1 13 c 0\n");         // flag 1 is ignored
                Assert.True(Cal.Tip("货位-C-01信号超时"));
                Assert.DoesNotContain(Cal.Tips, t => t.Contains("货位-XC1"));
            }
            finally { Cal.Stop(lt); }
            // ClearGateway after the stop shuts controller 1 down, which shows as the last two log
            // lines.
            lt.ClearGateway();
            Assert.EndsWith("Init 1\nShutDown 1\n", Log());
        }
    }
}
