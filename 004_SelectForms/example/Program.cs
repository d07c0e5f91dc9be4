/*
 * Sets the shared connection string first, so it is in place before any lookup control is created.
 * Then it stacks one instance of each of the seven controls in a single top-down column and runs
 * the form as the main window.
 */
using System;
using System.Configuration;
using System.Windows.Forms;
using SelectForms;

namespace SelectFormsExample
{
    /// <summary>Example host: the seven lookup controls on one form. Connection string: first argument, else App.config.</summary>
    static class Program
    {
        [STAThread]
        static void Main(string[] args)
        {
            // A command-line argument wins over the sqlstr app setting; if neither exists the
            // value is null.
            WMS.PubVar.sqlstr = args.Length > 0 ? args[0] : ConfigurationManager.AppSettings["sqlstr"];
            Application.EnableVisualStyles();
            var form = new Form { Text = "SelectForms", Width = 900, Height = 480 };
            // WrapContents = false keeps all seven controls in one column, and the width set on
            // each control decides how wide its row is.
            var panel = new FlowLayoutPanel { Dock = DockStyle.Fill, FlowDirection = FlowDirection.TopDown, WrapContents = false };
            panel.Controls.AddRange(new Control[]
            {
                new UcSelectGoods { Proc = "SYRERIA_WMS_SelectGoods", CodeType = "商品", CodeParamName = "@code", Width = 840 },
                new UcSelectGoodsPro { Proc = "SYRERIA_WMS_SelectGoods", CodeType = "商品", CodeParamName = "@code",
                    FactoryType = "生产厂家", FactoryParamName = "@factory", Width = 840 },
                new UcSelectHuoZhu { Width = 600 },
                new UcSelectComBox { Title = "库区", Proc = "SYRERIA_WMS_SelectArea", ProcType = "库区" },
                new UcSelectTextBox { Title = "库区", Proc = "SYRERIA_WMS_SelectArea", ProcType = "库区", ProcParam = "@area" },
                new UcTextBox { Title = "备注" },
                new UcNumbericUpDown { Title = "数量", Maximum = 999, DecimalPlaces = 2, Increment = 0.5m },
            });
            form.Controls.Add(panel);
            Application.Run(form);
        }
    }
}
