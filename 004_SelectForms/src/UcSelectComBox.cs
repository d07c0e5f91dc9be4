/*
 * A labelled drop-down whose items come from a stored procedure that runs once, when the control
 * loads. The host sets Proc, ProcType, optional RelationKey and the column names ProcKey and
 * ProcText, and may call SetRelationValue, all before Load. Load then runs the procedure with
 * @type and, when RelationKey is set, a second parameter carrying relationValue. It binds the
 * returned table as the combo's data source. After that, Text reads the selected row's key column,
 * or the typed text when nothing is selected.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using System.Data.SqlClient;
using WMS.Class;

namespace SelectForms
{
    /// <summary>
    /// 下拉选择框(Combox)用户控件
    /// </summary>
    public class UcSelectComBox : UserControl
    {
        /// <summary>
        /// Value for the RelationKey parameter. It is only read inside the Load handler, so
        /// changing it later does not reload the list.
        /// </summary>
        string relationValue;

        private IContainer components;
        private ComboBox cmbMain;
        private Label lblText;

        [Description("控件左边的Label的展示值")]
        public string Title
        {
            get
            {
                return lblText.Text;
            }
            set
            {
                lblText.Text = value;
            }
        }


        [Description("读取数据库调用的存储过程名称")]
        public string Proc { get; set; }

        [Description("出发的存储过程的Type的值")]
        public string ProcType { get; set; }

        [Description("选择的数据库结果中用于赋值的字段")]
        public string ProcKey { get; set; }

        [Description("选择的数据库结果中用于展示的字段")]
        public string ProcText { get; set; }

        [Description("查询时的关联的参数名")]
        public string RelationKey { get; set; }

        [Description("选择的结果")]
        public string Text
        {
            get
            {
                // With ValueMember "key", picking a row whose key is A01 returns "A01".
                // SelectedValue is null when nothing is bound or selected, and then the raw combo
                // text is returned.
                return cmbMain.SelectedValue?.ToString() ?? cmbMain.Text;
            }
            set
            {
                // Selects the bound row whose ValueMember column equals the given value.
                cmbMain.SelectedValue = value;
            }
        }

        /// <summary>
        /// 设置为初始值
        /// </summary>
        public void ClearInfo()
        {
            // Only the stored relation value and the selection are reset. The bound list stays as
            // loaded, and the first item is reselected when there is one.
            relationValue = "";
            if (cmbMain.Items.Count > 0)
            {
                cmbMain.SelectedIndex = 0;
            }
            else
            {
                cmbMain.Text = "";
            }
        }

        /// <summary>
        /// 调整控件大小
        /// </summary>
        void REsize()
        {
            lblText.Width = Width / 3;
            cmbMain.Location = new Point(lblText.Width + 5, 3);
            cmbMain.Width = this.Width - lblText.Width - 10;
            Height = 30;
        }

        public UcSelectComBox()
        {
            InitializeComponent();
        }

        public void SetRelationValue(string value)
        {
            relationValue = value;
        }
        /// <summary>
        /// 初始化赋值
        /// </summary>
        private void UcSelectComBox_Load(object sender, EventArgs e)
        {
            REsize();
            // REsize runs before this check so the designer still lays the control out, but design
            // time never reaches the database.
            if (DesignMode)
            {
                return;
            }
            try
            {
                // With no procedure name the combo stays unbound and empty.
                if (string.IsNullOrWhiteSpace(Proc))
                {
                    return;
                }
                var db = new SqlRun.SqlExec(WMS.PubVar.sqlstr);
                DataTable dr = null;
                if (string.IsNullOrWhiteSpace(RelationKey))
                {
                    dr = db.RunProcedureDR(Proc
                   , new[] { new SqlParameter("@type",ProcType)});
                }
                else
                {
                    dr = db.RunProcedureDR(Proc
                   , new[] { new SqlParameter("@type", ProcType), new SqlParameter(RelationKey,relationValue) });
                }
                
                // The defaults "key" and "text" are written back into the properties, so later
                // reads of ProcKey and ProcText see them.
                if (string.IsNullOrWhiteSpace(ProcKey))
                {
                    ProcKey = "key";
                }
                if (string.IsNullOrWhiteSpace(ProcText))
                {
                    ProcText = "text";
                }
                // The table is bound first, then the display and value columns are named on it.
                cmbMain.DataSource = dr;
                cmbMain.DisplayMember = ProcText;
                cmbMain.ValueMember = ProcKey;
            }
            catch (Exception ee)
            {
                // Any failure in the query or the binding is logged here instead of escaping the
                // Load event, and the combo keeps whatever it held.
                LogHelper.WriteErrorMsg("双击选择控件内容", ee, true);
            }
        }

        private void UcSelectComBox_Resize(object sender, EventArgs e)
        {
            REsize();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            cmbMain = new ComboBox();
            lblText = new Label();
            SuspendLayout();
            // cmbMain
            cmbMain.FormattingEnabled = true;
            cmbMain.Location = new Point(123, 3);
            cmbMain.Name = "cmbMain";
            cmbMain.Size = new Size(160, 23);
            cmbMain.TabIndex = 5;
            // lblText
            lblText.BackColor = Color.Transparent;
            lblText.Location = new Point(2, 5);
            lblText.Name = "lblText";
            lblText.Size = new Size(100, 23);
            lblText.TabIndex = 4;
            lblText.Text = "展示标题";
            // UcSelectComBox
            AutoScaleDimensions = new SizeF(8F, 15F);
            AutoScaleMode = AutoScaleMode.Font;
            Controls.Add(cmbMain);
            Controls.Add(lblText);
            Name = "UcSelectComBox";
            Size = new Size(285, 30);
            Load += new EventHandler(UcSelectComBox_Load);
            Resize += new EventHandler(UcSelectComBox_Resize);
            ResumeLayout(false);
        }
    }
}
