/*
 * Tests the lookup user controls, each placed on a shared host form and run against the database
 * named by PubVar.sqlstr. A test types into a control's inner boxes or raises their events through
 * the Ui helpers and wraps each lookup in a Modal given the value to pick. It then checks the
 * texts in Seen and the values the control exposes. A second Modal with Fallback set lives for the
 * whole test, and Dispose requires it to have seen nothing, so any window a test did not expect
 * fails that test.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using SqlRun;
using WMS;
using Xunit;
using static SelectForms.Tests.Ui;

namespace SelectForms.Tests
{
    /// <summary>The lookup controls on a host form, against the stand-in procedures in sql/selectforms.sql.</summary>
    public class SelectFormsTests : IDisposable
    {
        /// <summary>
        /// xUnit creates a new class instance for each test, so each test gets its own host form.
        /// </summary>
        readonly Form host = new Form();
        /// <summary>
        /// Catches windows that no inner Modal handled; Dispose asserts its Seen list is empty.
        /// </summary>
        readonly Modal unexpected = new Modal { Fallback = true };

        public SelectFormsTests()
        {
            // Static connection string, set before any control is created and also used directly
            // with SqlExec below.
            PubVar.sqlstr = "Server=127.0.0.1;Port=3306;Database=selectforms;User ID=wms;Password=Wms#2026";
        }

        public void Dispose()
        {
            // The fallback Modal is disposed first so its polling has stopped when its Seen list
            // is checked.
            unexpected.Dispose();
            host.Dispose();
            Assert.Empty(unexpected.Seen);
        }

        T Show<T>(T c) where T : Control
        {
            // The control is shown on the host, and one DoEvents round lets Load and layout run
            // before the test reads it.
            host.Controls.Add(c);
            host.Show();
            Application.DoEvents();
            return c;
        }

        [Fact]
        public void Goods_lookup_picks_a_row_and_factory_lookup_fills_the_factory()
        {
            var uc = Show(new UcSelectGoods { Proc = "SYRERIA_WMS_SelectGoods", CodeType = "商品", CodeParamName = "@code", FactoryParamName = "@factory" });
            uc.Child("txtGoodsCode").Text = "SP00";
            using (var m = new Modal("SP002"))
            {
                // Double-clicking opens the goods picker, and picking SP002 fills the id, name and
                // factory.
                uc.Raise("txtGoodsCode", "DoubleClick", EventArgs.Empty);
                Assert.Equal(new[] { "选择  商品:spid,商品编号,商品名称,规格,生产厂家:3" }, m.Seen);
            }
            Assert.Equal(("2", "布洛芬缓释胶囊", "中美史克"), (uc.GoodsId, uc.GoodsName, uc.Factory));

            // With FactoryType set, Enter in the factory box opens a factory picker for the typed
            // text.
            uc.FactoryType = "生产厂家";
            uc.Child("txtShengccj").Text = "华北";
            using (var m = new Modal("华北制药"))
            {
                uc.Raise("txtShengccj", "KeyDown", Key(Keys.Enter));
                Assert.Equal(new[] { "选择 生产厂家:生产厂家:1" }, m.Seen);
            }
            Assert.Equal("华北制药", uc.Factory);
            using (new Modal("SP002"))
                uc.Raise("txtGoodsCode", "KeyDown", Key(Keys.Enter));
            Assert.Equal("华北制药", uc.Factory); // with FactoryType the goods pick keeps the factory
            // A Modal given no value is how the test cancels the picker.
            using (new Modal())
                uc.Raise("txtGoodsCode", "DoubleClick", EventArgs.Empty); // cancel changes nothing
            Assert.Equal("2", uc.GoodsId);

            uc.ClearInfo();
            Assert.Equal(("", "", ""), (uc.GoodsId, uc.GoodsName, uc.Factory));
            // In the vertical layout, setting the height to 40 leaves it at 90.
            uc.Direction = ESelectGoodsDirection.Vertical;
            uc.Height = 40;
            Assert.Equal(90, uc.Height);
            // In the horizontal layout, setting the width to 300 leaves it at 624 and the height
            // at 30.
            uc.Direction = ESelectGoodsDirection.Horizontal;
            uc.Width = 300;
            Assert.Equal((624, 30), (uc.Width, uc.Height));
        }

        [Fact]
        public void Missing_proc_warns_and_a_failing_lookup_is_logged_and_shown()
        {
            // With no Proc set, the first double-click shows a warning. The second names a
            // procedure the database lacks, so the error is shown in a box and written to the
            // day's log.
            var uc = Show(new UcSelectGoods { CodeType = "商品", CodeParamName = "@code" });
            using (var m = new Modal())
            {
                uc.Raise("txtGoodsCode", "DoubleClick", EventArgs.Empty);
                uc.Proc = "SYRERIA_WMS_NoSuchProc";
                uc.Raise("txtGoodsCode", "DoubleClick", EventArgs.Empty);
                Assert.Equal("缺少属性-存储过程名", m.Seen[0]);
                Assert.StartsWith("双击选择控件内容: ", m.Seen[1]);
            }
            // The log sits in a Log folder under the start-up path, one file per day named
            // yyyyMMdd.log.
            var log = Path.Combine(Application.StartupPath, "Log", DateTime.Now.ToString("yyyyMMdd") + ".log");
            Assert.Contains("SYRERIA_WMS_NoSuchProc", File.ReadAllText(log));
            // RunTSqlScalar returns null when the query yields no row.
            Assert.Null(new SqlExec(PubVar.sqlstr).RunTSqlScalar("SELECT spid FROM goods WHERE spid < 0"));
        }

        [Fact]
        public void GoodsPro_lookup_fills_spec_and_lays_out_in_both_directions()
        {
            var uc = Show(new UcSelectGoodsPro { Proc = "SYRERIA_WMS_SelectGoods", CodeType = "商品", CodeParamName = "@code", FactoryType = "生产厂家", FactoryParamName = "@factory" });
            uc.Child("txtGoodsCode").Text = "SP003";
            // An exact code gives one row to pick.
            using (var m = new Modal("SP003"))
            {
                uc.Raise("txtGoodsCode", "KeyDown", Key(Keys.Enter));
                Assert.Equal(new[] { "选择  商品:spid,商品编号,商品名称,规格,生产厂家:1" }, m.Seen);
            }
            // Because FactoryType is set, the goods pick leaves the factory as it was, here empty.
            Assert.Equal(("3", "维生素C片", "0.1g*100片", ""), (uc.GoodsId, uc.GoodsName, uc.Specification, uc.Factory));
            using (new Modal("中美史克"))
                uc.Raise("txtShengccj", "DoubleClick", EventArgs.Empty);
            Assert.Equal("中美史克", uc.Factory);

            // Vertical sets the height from 50 to 120 with the spec box below the factory box;
            // horizontal sets the height to 30 with the spec box to its right.
            uc.Direction = ESelectGoodsDirection.Vertical;
            uc.Height = 50;
            Assert.Equal(120, uc.Height);
            Assert.True(uc.Child("txtGuiGe").Top > uc.Child("txtShengccj").Bottom);
            uc.Direction = ESelectGoodsDirection.Horizontal;
            Assert.Equal(30, uc.Height);
            Assert.True(uc.Child("txtGuiGe").Left > uc.Child("txtShengccj").Right);
            uc.ClearInfo();
            Assert.Equal("", uc.Specification);
        }

        [Fact]
        public void ComBox_binds_the_proc_list_with_its_relation()
        {
            var cb = new UcSelectComBox { Proc = "SYRERIA_WMS_SelectArea", ProcType = "库区", RelationKey = "@ck", Title = "库区" };
            // The relation value is set before Show, so the list bound during Load already carries
            // it.
            cb.SetRelationValue("CK01");
            Show(cb);
            var combo = (ComboBox)cb.Child("cmbMain");
            Assert.Equal(2, combo.Items.Count);
            // Setting Text selects the item by its key, and the combo shows that item's text.
            cb.Text = "A02";
            Assert.Equal(("A02", "存储区"), (cb.Text, combo.Text));
            // ClearInfo goes back to the first item instead of to empty.
            cb.ClearInfo();
            Assert.Equal("A01", cb.Text);

            // no relation value set: the null reaches the procedure as NULL, so all areas come back
            var all = Show(new UcSelectComBox { Proc = "SYRERIA_WMS_SelectArea", ProcType = "库区", RelationKey = "@ck" });
            Assert.Equal(3, ((ComboBox)all.Child("cmbMain")).Items.Count);
        }

        [Fact]
        public void HuoZhu_fills_company_then_owner_and_refuses_an_owner_without_company()
        {
            var hz = new UcSelectHuoZhu();
            // Company text typed before Show is looked up during Load.
            hz.Child("txtMain").Text = "鸿运";
            using (var m = new Modal())
            {
                Show(hz); // one match: filled on Load without a picker
                Assert.Empty(m.Seen);
            }
            // The chosen company's key is kept in Tag; Text holds the owner key.
            Assert.Equal("C01", hz.Tag);
            using (var m = new Modal("鸿运二部"))
            {
                hz.Raise("txtHuoZhu", "DoubleClick", EventArgs.Empty);
                Assert.Equal(new[] { "选择货主:编码,货主:2" }, m.Seen);
            }
            Assert.Equal(("H02", "鸿运二部"), (hz.Text, hz.Child("txtHuoZhu").Text));

            // With the company box emptied, Enter opens the company picker.
            hz.Child("txtMain").Text = "";
            using (var m = new Modal("康泰物流"))
            {
                hz.Raise("txtMain", "KeyDown", Key(Keys.Enter));
                Assert.Equal(new[] { "选择企业:key,text:2" }, m.Seen);
            }
            Assert.Equal("", hz.Text); // another company drops the owner chosen for the old one
            hz.Child("txtHuoZhu").Text = "";
            using (var m = new Modal())
            {
                hz.Raise("txtHuoZhu", "KeyDown", Key(Keys.Enter)); // one owner: taken directly
                Assert.Empty(m.Seen);
            }
            // The single owner's key ends up in both Text and Tag.
            Assert.Equal(("H03", "H03"), (hz.Text, hz.Tag));
            hz.Child("txtHuoZhu").Text = "康泰";
            Assert.Equal("康泰", hz.Text); // an edited owner is no longer the chosen key

            // After Delete in the company box, the owner lookup is refused with a message.
            hz.Raise("txtMain", "KeyDown", Key(Keys.Delete));
            using (var m = new Modal())
            {
                hz.Raise("txtHuoZhu", "DoubleClick", EventArgs.Empty);
                Assert.Equal(new[] { "请先选择企业！" }, m.Seen);
            }
            hz.ClearInfo();
            Assert.Equal(("", ""), (hz.Text, hz.Child("txtMain").Text));
        }

        [Fact]
        public void TextBox_lookup_raises_SetValueOver_and_keys_can_be_preset_or_dropped()
        {
            var tb = Show(new UcSelectTextBox { Title = "库区", Proc = "SYRERIA_WMS_SelectArea", ProcType = "库区", ProcParam = "@area", RelationKey = "@ck" });
            tb.SetRelationValue("CK01");
            object sender = null;
            DataRow row = null;
            // SetValueOver passes the inner text box as sender and the picked DataRow inside
            // UtxtEventArg.
            tb.SetValueOver += (s, e) => { sender = s; row = ((UcSelectTextBox.UtxtEventArg)e).DataRow; };
            using (var m = new Modal("存储区"))
            {
                tb.Raise("txtMain", "KeyDown", Key(Keys.Enter));
                Assert.Equal(new[] { "库区:key,text:2" }, m.Seen);
            }
            Assert.Equal(("A02", "存储区"), (tb.Text, row["text"]));
            Assert.Same(tb.Child("txtMain"), sender);
            // Delete drops the key, so Text falls back to the shown text.
            tb.Raise("txtMain", "KeyDown", Key(Keys.Delete));
            Assert.Equal("存储区", tb.Text);
            // SetFullValue sets key and text together, and Text then returns the key.
            tb.SetFullValue("B01", "退货区");
            Assert.Equal("B01", tb.Text);
            tb.ClearInfo();
            Assert.Equal("", tb.Text);
        }

        [Fact]
        public void TextBox_raises_KeyDownClick_and_number_box_keeps_its_settings()
        {
            var t = Show(new UcTextBox { Title = "备注", Text = "abc" });
            int clicks = 0;
            t.KeyDownClick += (s, e) => clicks++;
            // Of Enter, a letter key and a double-click, two raise KeyDownClick, and none changes
            // the text.
            t.Raise("txtMain", "KeyDown", Key(Keys.Enter));
            t.Raise("txtMain", "KeyDown", Key(Keys.A));
            t.Raise("txtMain", "DoubleClick", EventArgs.Empty);
            Assert.Equal((2, "abc"), (clicks, t.Text));
            t.ClearInfo();
            Assert.Equal("", t.Text);

            // With Increment 0.5 and two decimal places, one up step from 0 shows 0.50, and an up
            // step at the maximum of 10 stays at 10.00.
            var n = Show(new UcNumbericUpDown { Title = "数量", Maximum = 10, DecimalPlaces = 2, Increment = 0.5m });
            var nud = (NumericUpDown)Ui.All(n).First(c => c is NumericUpDown);
            nud.UpButton();
            Assert.Equal("0.50", n.Text);
            nud.Value = 10;
            nud.UpButton();
            Assert.Equal("10.00", n.Text);
            // ClearInfo returns the value to 0.00, and the control keeps its height of 30.
            n.ClearInfo();
            Assert.Equal(("0.00", 30), (n.Text, n.Height));
        }
    }
}
