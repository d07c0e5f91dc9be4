namespace SelectForms
{
    partial class UcSelectGoods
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

        /// <summary> 
        /// 设计器支持所需的方法 - 不要修改
        /// 使用代码编辑器修改此方法的内容。
        /// </summary>
        private void InitializeComponent()
        {
            this.lblGoodsCode = new System.Windows.Forms.Label();
            this.txtGoodsCode = new System.Windows.Forms.TextBox();
            this.txtGoodsName = new System.Windows.Forms.TextBox();
            this.lblGoodsName = new System.Windows.Forms.Label();
            this.txtShengccj = new System.Windows.Forms.TextBox();
            this.lblShengccj = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // lblGoodsCode
            // 
            this.lblGoodsCode.Location = new System.Drawing.Point(3, 8);
            this.lblGoodsCode.Name = "lblGoodsCode";
            this.lblGoodsCode.Size = new System.Drawing.Size(100, 23);
            this.lblGoodsCode.TabIndex = 0;
            this.lblGoodsCode.Text = "商品编号";
            // 
            // txtGoodsCode
            // 
            this.txtGoodsCode.Location = new System.Drawing.Point(102, 3);
            this.txtGoodsCode.Name = "txtGoodsCode";
            this.txtGoodsCode.Size = new System.Drawing.Size(138, 25);
            this.txtGoodsCode.TabIndex = 1;
            this.txtGoodsCode.DoubleClick += new System.EventHandler(this.txtGoodsCode_DoubleClick);
            this.txtGoodsCode.KeyDown += new System.Windows.Forms.KeyEventHandler(this.txtGoodsCode_KeyDown);
            // 
            // txtGoodsName
            // 
            this.txtGoodsName.Location = new System.Drawing.Point(400, 3);
            this.txtGoodsName.Name = "txtGoodsName";
            this.txtGoodsName.Size = new System.Drawing.Size(138, 25);
            this.txtGoodsName.TabIndex = 3;
            // 
            // lblGoodsName
            // 
            this.lblGoodsName.Location = new System.Drawing.Point(296, 8);
            this.lblGoodsName.Name = "lblGoodsName";
            this.lblGoodsName.Size = new System.Drawing.Size(67, 15);
            this.lblGoodsName.TabIndex = 2;
            this.lblGoodsName.Text = "商品名称";
            // 
            // txtShengccj
            // 
            this.txtShengccj.Location = new System.Drawing.Point(655, 3);
            this.txtShengccj.Name = "txtShengccj";
            this.txtShengccj.Size = new System.Drawing.Size(138, 25);
            this.txtShengccj.TabIndex = 5;
            this.txtShengccj.DoubleClick += new System.EventHandler(this.txtShengccj_DoubleClick);
            this.txtShengccj.KeyDown += new System.Windows.Forms.KeyEventHandler(this.txtShengccj_KeyDown);
            // 
            // lblShengccj
            // 
            this.lblShengccj.Location = new System.Drawing.Point(574, 8);
            this.lblShengccj.Name = "lblShengccj";
            this.lblShengccj.Size = new System.Drawing.Size(67, 15);
            this.lblShengccj.TabIndex = 4;
            this.lblShengccj.Text = "生产厂家";
            // 
            // UcSelectGoods
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 15F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.SystemColors.Window;
            this.Controls.Add(this.txtShengccj);
            this.Controls.Add(this.lblShengccj);
            this.Controls.Add(this.txtGoodsName);
            this.Controls.Add(this.lblGoodsName);
            this.Controls.Add(this.txtGoodsCode);
            this.Controls.Add(this.lblGoodsCode);
            this.Name = "UcSelectGoods";
            this.Size = new System.Drawing.Size(856, 32);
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
    }
}
