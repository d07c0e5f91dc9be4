namespace SelectForms
{
    partial class UcSelectGoodsPro
    {
        /// <summary>
        /// 必需的设计器变量。
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// 清理所有正在使用的资源。
        /// </summary>
        /// <param name="disposing">如果应释放托管资源，为 true；否则为 false。</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region 组件设计器生成的代码

        private void InitializeComponent()
        {
            this.lblGoodsCode = new System.Windows.Forms.Label();
            this.txtGoodsCode = new System.Windows.Forms.TextBox();
            this.txtGoodsName = new System.Windows.Forms.TextBox();
            this.lblGoodsName = new System.Windows.Forms.Label();
            this.txtShengccj = new System.Windows.Forms.TextBox();
            this.lblShengccj = new System.Windows.Forms.Label();
            this.txtGuiGe = new System.Windows.Forms.TextBox();
            this.lblGuiGe = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // lblGoodsCode
            // 
            this.lblGoodsCode.Location = new System.Drawing.Point(2, 6);
            this.lblGoodsCode.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.lblGoodsCode.Name = "lblGoodsCode";
            this.lblGoodsCode.Size = new System.Drawing.Size(75, 18);
            this.lblGoodsCode.TabIndex = 0;
            this.lblGoodsCode.Text = "商品编号";
            // 
            // txtGoodsCode
            // 
            this.txtGoodsCode.Location = new System.Drawing.Point(76, 2);
            this.txtGoodsCode.Margin = new System.Windows.Forms.Padding(2, 2, 2, 2);
            this.txtGoodsCode.Name = "txtGoodsCode";
            this.txtGoodsCode.Size = new System.Drawing.Size(104, 21);
            this.txtGoodsCode.TabIndex = 1;
            this.txtGoodsCode.DoubleClick += new System.EventHandler(this.txtGoodsCode_DoubleClick);
            this.txtGoodsCode.KeyDown += new System.Windows.Forms.KeyEventHandler(this.txtGoodsCode_KeyDown);
            // 
            // txtGoodsName
            // 
            this.txtGoodsName.Location = new System.Drawing.Point(300, 2);
            this.txtGoodsName.Margin = new System.Windows.Forms.Padding(2, 2, 2, 2);
            this.txtGoodsName.Name = "txtGoodsName";
            this.txtGoodsName.Size = new System.Drawing.Size(104, 21);
            this.txtGoodsName.TabIndex = 3;
            // 
            // lblGoodsName
            // 
            this.lblGoodsName.Location = new System.Drawing.Point(222, 6);
            this.lblGoodsName.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.lblGoodsName.Name = "lblGoodsName";
            this.lblGoodsName.Size = new System.Drawing.Size(50, 12);
            this.lblGoodsName.TabIndex = 2;
            this.lblGoodsName.Text = "商品名称";
            // 
            // txtShengccj
            // 
            this.txtShengccj.Location = new System.Drawing.Point(491, 2);
            this.txtShengccj.Margin = new System.Windows.Forms.Padding(2, 2, 2, 2);
            this.txtShengccj.Name = "txtShengccj";
            this.txtShengccj.Size = new System.Drawing.Size(104, 21);
            this.txtShengccj.TabIndex = 5;
            this.txtShengccj.DoubleClick += new System.EventHandler(this.txtShengccj_DoubleClick);
            this.txtShengccj.KeyDown += new System.Windows.Forms.KeyEventHandler(this.txtShengccj_KeyDown);
            // 
            // lblShengccj
            // 
            this.lblShengccj.Location = new System.Drawing.Point(430, 6);
            this.lblShengccj.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.lblShengccj.Name = "lblShengccj";
            this.lblShengccj.Size = new System.Drawing.Size(50, 12);
            this.lblShengccj.TabIndex = 4;
            this.lblShengccj.Text = "生产厂家";
            // 
            // txtGuiGe
            // 
            this.txtGuiGe.Location = new System.Drawing.Point(668, 2);
            this.txtGuiGe.Margin = new System.Windows.Forms.Padding(2);
            this.txtGuiGe.Name = "txtGuiGe";
            this.txtGuiGe.Size = new System.Drawing.Size(104, 21);
            this.txtGuiGe.TabIndex = 7;
            // 
            // lblGuiGe
            // 
            this.lblGuiGe.Location = new System.Drawing.Point(607, 6);
            this.lblGuiGe.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.lblGuiGe.Name = "lblGuiGe";
            this.lblGuiGe.Size = new System.Drawing.Size(50, 12);
            this.lblGuiGe.TabIndex = 6;
            this.lblGuiGe.Text = "规格";
            // 
            // UcSelectGoodsPro
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.SystemColors.Window;
            this.Controls.Add(this.txtGuiGe);
            this.Controls.Add(this.lblGuiGe);
            this.Controls.Add(this.txtShengccj);
            this.Controls.Add(this.lblShengccj);
            this.Controls.Add(this.txtGoodsName);
            this.Controls.Add(this.lblGoodsName);
            this.Controls.Add(this.txtGoodsCode);
            this.Controls.Add(this.lblGoodsCode);
            this.Margin = new System.Windows.Forms.Padding(2, 2, 2, 2);
            this.Name = "UcSelectGoodsPro";
            this.Size = new System.Drawing.Size(815, 26);
            this.Load += new System.EventHandler(this.UcSelectGoods_Load);
            this.Resize += new System.EventHandler(this.UcSelectGoods_Resize);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Label lblGoodsCode;
        private System.Windows.Forms.TextBox txtGoodsCode;
        private System.Windows.Forms.TextBox txtGoodsName;
        private System.Windows.Forms.Label lblGoodsName;
        private System.Windows.Forms.TextBox txtShengccj;
        private System.Windows.Forms.Label lblShengccj;
        private System.Windows.Forms.TextBox txtGuiGe;
        private System.Windows.Forms.Label lblGuiGe;
    }
}
