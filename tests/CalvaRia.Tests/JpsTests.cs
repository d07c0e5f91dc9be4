using System;
using System.Linq;
using AblePick;
using CalvaRia.Bel;
using CalvaRia.Model;
using Xunit;

namespace CalvaRia.Tests
{
    /// <summary>Issue 13: picking (JPS) end to end behind the licence check, on the AblePick stand-in (gateway 1).</summary>
    public class JpsTests
    {
        static EFzTState? State(string zone) => OnlyOne.Intence.JPSFactory.TryGetValue(zone, out var t) ? t.TaskState : (EFzTState?)null;

        static bool Shown(int node, string text) => Cal.Until(() => Dapapi.LastShown(1, node) == text);

        static int Line(string call) => Array.FindIndex(Cal.Log(), l => l.Contains(call));

        [Fact]
        public void Order_IsLitInSlotOrder_Picked_Reviewed_AndWrittenBack()
        {
            var lt = Cal.NewHelper();
            Cal.Start(lt);
            try
            {
                Assert.True(Cal.Until(() => State("A") == EFzTState.JPSActived && State("B") == EFzTState.JPSActived && Line("AB_AHA_DspStr(1,5,") >= 0));
                int a1 = Line("AB_LB_DspStr(1,1,\"C11  5\""), a3 = Line("AB_3W_LB_DspNum(1,3,\"2\",\"1\",12,");
                Assert.True(a1 >= 0 && a3 > a1, string.Join("\n", Cal.Log()));
                Assert.True(Line("AB_LB_DspNum(1,7,") >= 0 && Line("AB_DIO_SetDO(1,8,1,1)") >= 0); // both lanes of zone A
                Assert.Equal("R001", Dapapi.LastShown(1, 5));                                   // order display
                Assert.Equal("C11  3", Dapapi.LastShown(1, 9));                                 // zone B's row

                Dapapi.Press(1, 1);
                Assert.True(Cal.Until(() => Cal.Scalar("SELECT CONCAT(jkbs,'/',sjshl) FROM calvaria_label.BiaoQianHcMx WHERE ID=1").Equals("2/5")));
                Assert.True(Cal.Until(() => Line("AB_LB_DspNum(1,7,0,0,-3)") >= 0));            // aisle 1 done: its lane off
                Dapapi.Press(1, 3);
                Assert.True(Shown(5, "1-5"));                                                     // review-station no.
                Assert.Equal(EFzTState.OutLightActived, State("A"));
                Dapapi.Press(1, 5);                                                               // review press
                Assert.True(Cal.Until(() => State("A") == EFzTState.over));
                Assert.True(Cal.Until(() => (long)Cal.Scalar("SELECT COUNT(*) FROM calvaria_task.dzbq_mx WHERE jwh IN ('A-01','A-03') AND jkbs=2") == 2));
                Assert.Equal(5, Cal.Scalar("SELECT sjshl FROM calvaria_task.dzbq_mx WHERE ID=1"));

                Dapapi.Press(1, 9);
                Assert.True(Shown(10, "1-5"));
                Dapapi.Press(1, 10);
                Assert.True(Cal.Until(() => (int)Cal.Scalar("SELECT jkbs FROM calvaria_label.BiaoQianHcHz WHERE ID=1") == 2));
                Assert.Equal(2, Cal.Scalar("SELECT jkbs FROM calvaria_task.dzbq_hz WHERE ID=1"));
                Assert.Equal(0L, Cal.Scalar("SELECT COUNT(*) FROM calvaria_task.dzbq_mx WHERE Job_No='J001' AND jkbs<>2"));
                Assert.True(Cal.Until(() => !((System.Collections.IEnumerable)Cal.Get(lt, "taskHz")).Cast<object>().Any()));
            }
            finally { Cal.Stop(lt); }
            Assert.Null(Cal.Get(lt, "thLempLight"));
            Assert.True(Cal.Tip("服务已停止"));
        }
    }
}
