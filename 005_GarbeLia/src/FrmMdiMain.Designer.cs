namespace GarbeLia
{
    partial class FrmMdiMain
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

        #region Windows 窗体设计器生成的代码

        /// <summary>
        /// 设计器支持所需的方法 - 不要修改
        /// 使用代码编辑器修改此方法的内容。
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FrmMdiMain));
            this.statusStripMain = new System.Windows.Forms.StatusStrip();
            this.tsLbl1 = new System.Windows.Forms.ToolStripStatusLabel();
            this.tsLbl2 = new System.Windows.Forms.ToolStripStatusLabel();
            this.tsLbl3 = new System.Windows.Forms.ToolStripStatusLabel();
            this.tsLbl4 = new System.Windows.Forms.ToolStripStatusLabel();
            this.menuStripMain = new System.Windows.Forms.MenuStrip();
            this.toolSysConifg = new System.Windows.Forms.ToolStripMenuItem();
            this.设置ToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.产品注册ToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.tsmNewKey = new System.Windows.Forms.ToolStripMenuItem();
            this.数据库设置SToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator6 = new System.Windows.Forms.ToolStripSeparator();
            this.tsmCheckRegister = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem1 = new System.Windows.Forms.ToolStripSeparator();
            this.退出ToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.viewMenu = new System.Windows.Forms.ToolStripMenuItem();
            this.toolBarToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.statusBarToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.helpMenu = new System.Windows.Forms.ToolStripMenuItem();
            this.aboutToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator8 = new System.Windows.Forms.ToolStripSeparator();
            this.toolStrip = new System.Windows.Forms.ToolStrip();
            this.TsButBegin = new System.Windows.Forms.ToolStripButton();
            this.TsButStop = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
            this.tsCobIP = new System.Windows.Forms.ToolStripComboBox();
            this.toolStripSeparator4 = new System.Windows.Forms.ToolStripSeparator();
            this.tsSetup = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator3 = new System.Windows.Forms.ToolStripSeparator();
            this.tsReg = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator5 = new System.Windows.Forms.ToolStripSeparator();
            this.tsClPrint = new System.Windows.Forms.ToolStripButton();
            this.timerBar = new System.Windows.Forms.Timer(this.components);
            this.cMenuSMain = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.显示ToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem3 = new System.Windows.Forms.ToolStripSeparator();
            this.开始ToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.停止ToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.退出程序ToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem2 = new System.Windows.Forms.ToolStripSeparator();
            this.关于ToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.ntfIconMain = new System.Windows.Forms.NotifyIcon(this.components);
            this.lstRunningInfo = new System.Windows.Forms.ListBox();
            this.lstProduct = new System.Windows.Forms.ListBox();
            this.tslState = new System.Windows.Forms.ToolStripStatusLabel();
            this.statusStripMain.SuspendLayout();
            this.menuStripMain.SuspendLayout();
            this.toolStrip.SuspendLayout();
            this.cMenuSMain.SuspendLayout();
            this.SuspendLayout();
            // 
            // statusStripMain
            // 
            this.statusStripMain.ImageScalingSize = new System.Drawing.Size(20, 20);
            this.statusStripMain.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.tsLbl1,
            this.tsLbl2,
            this.tsLbl3,
            this.tsLbl4,
            this.tslState});
            this.statusStripMain.Location = new System.Drawing.Point(0, 284);
            this.statusStripMain.Name = "statusStripMain";
            this.statusStripMain.Size = new System.Drawing.Size(685, 22);
            this.statusStripMain.TabIndex = 1;
            this.statusStripMain.Text = "statusStripMain";
            // 
            // tsLbl1
            // 
            this.tsLbl1.Name = "tsLbl1";
            this.tsLbl1.Size = new System.Drawing.Size(42, 17);
            this.tsLbl1.Text = "tsLbl1";
            // 
            // tsLbl2
            // 
            this.tsLbl2.Name = "tsLbl2";
            this.tsLbl2.Size = new System.Drawing.Size(42, 17);
            this.tsLbl2.Text = "tsLbl2";
            this.tsLbl2.Visible = false;
            // 
            // tsLbl3
            // 
            this.tsLbl3.Name = "tsLbl3";
            this.tsLbl3.Size = new System.Drawing.Size(42, 17);
            this.tsLbl3.Text = "tsLbl3";
            this.tsLbl3.Visible = false;
            // 
            // tsLbl4
            // 
            this.tsLbl4.Name = "tsLbl4";
            this.tsLbl4.Size = new System.Drawing.Size(42, 17);
            this.tsLbl4.Text = "tsLbl4";
            // 
            // menuStripMain
            // 
            this.menuStripMain.ImageScalingSize = new System.Drawing.Size(20, 20);
            this.menuStripMain.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolSysConifg,
            this.viewMenu,
            this.helpMenu});
            this.menuStripMain.Location = new System.Drawing.Point(0, 0);
            this.menuStripMain.Name = "menuStripMain";
            this.menuStripMain.Padding = new System.Windows.Forms.Padding(4, 2, 0, 2);
            this.menuStripMain.Size = new System.Drawing.Size(685, 25);
            this.menuStripMain.TabIndex = 2;
            this.menuStripMain.Text = "menuStripMain";
            // 
            // toolSysConifg
            // 
            this.toolSysConifg.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.设置ToolStripMenuItem,
            this.产品注册ToolStripMenuItem,
            this.tsmNewKey,
            this.数据库设置SToolStripMenuItem,
            this.toolStripSeparator6,
            this.tsmCheckRegister,
            this.toolStripMenuItem1,
            this.退出ToolStripMenuItem});
            this.toolSysConifg.Name = "toolSysConifg";
            this.toolSysConifg.Size = new System.Drawing.Size(119, 21);
            this.toolSysConifg.Text = "服务控制台设置(&S)";
            // 
            // 设置ToolStripMenuItem
            // 
            this.设置ToolStripMenuItem.Image = global::GarbeLia.Properties.Resources.Gear_Alt;
            this.设置ToolStripMenuItem.Name = "设置ToolStripMenuItem";
            this.设置ToolStripMenuItem.Size = new System.Drawing.Size(165, 22);
            this.设置ToolStripMenuItem.Text = "服务端口设置(&G)";
            this.设置ToolStripMenuItem.Click += new System.EventHandler(this.设置ToolStripMenuItem_Click);
            // 
            // 产品注册ToolStripMenuItem
            // 
            this.产品注册ToolStripMenuItem.Image = global::GarbeLia.Properties.Resources.Web_Browser;
            this.产品注册ToolStripMenuItem.Name = "产品注册ToolStripMenuItem";
            this.产品注册ToolStripMenuItem.Size = new System.Drawing.Size(165, 22);
            this.产品注册ToolStripMenuItem.Text = "产品注册(&U)";
            this.产品注册ToolStripMenuItem.Click += new System.EventHandler(this.产品注册ToolStripMenuItem_Click);
            // 
            // tsmNewKey
            // 
            this.tsmNewKey.Image = global::GarbeLia.Properties.Resources.Blue_Ball;
            this.tsmNewKey.Name = "tsmNewKey";
            this.tsmNewKey.Size = new System.Drawing.Size(165, 22);
            this.tsmNewKey.Text = "key设置";
            this.tsmNewKey.Click += new System.EventHandler(this.tsmNewKey_Click);
            // 
            // 数据库设置SToolStripMenuItem
            // 
            this.数据库设置SToolStripMenuItem.Image = global::GarbeLia.Properties.Resources.Yellow_Ball;
            this.数据库设置SToolStripMenuItem.Name = "数据库设置SToolStripMenuItem";
            this.数据库设置SToolStripMenuItem.Size = new System.Drawing.Size(165, 22);
            this.数据库设置SToolStripMenuItem.Text = "数据库设置(S)";
            this.数据库设置SToolStripMenuItem.Click += new System.EventHandler(this.数据库设置SToolStripMenuItem_Click);
            // 
            // toolStripSeparator6
            // 
            this.toolStripSeparator6.Name = "toolStripSeparator6";
            this.toolStripSeparator6.Size = new System.Drawing.Size(162, 6);
            // 
            // tsmCheckRegister
            // 
            this.tsmCheckRegister.Image = global::GarbeLia.Properties.Resources.Get_Info_Blue_Button;
            this.tsmCheckRegister.Name = "tsmCheckRegister";
            this.tsmCheckRegister.Size = new System.Drawing.Size(165, 22);
            this.tsmCheckRegister.Text = "注册检查";
            this.tsmCheckRegister.Click += new System.EventHandler(this.tsmCheckRegister_Click);
            // 
            // toolStripMenuItem1
            // 
            this.toolStripMenuItem1.Name = "toolStripMenuItem1";
            this.toolStripMenuItem1.Size = new System.Drawing.Size(162, 6);
            // 
            // 退出ToolStripMenuItem
            // 
            this.退出ToolStripMenuItem.Image = global::GarbeLia.Properties.Resources.Record_Button;
            this.退出ToolStripMenuItem.Name = "退出ToolStripMenuItem";
            this.退出ToolStripMenuItem.Size = new System.Drawing.Size(165, 22);
            this.退出ToolStripMenuItem.Text = "退出(&X)";
            this.退出ToolStripMenuItem.Click += new System.EventHandler(this.退出ToolStripMenuItem_Click);
            // 
            // viewMenu
            // 
            this.viewMenu.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolBarToolStripMenuItem,
            this.statusBarToolStripMenuItem});
            this.viewMenu.Name = "viewMenu";
            this.viewMenu.Size = new System.Drawing.Size(60, 21);
            this.viewMenu.Text = "视图(&V)";
            // 
            // toolBarToolStripMenuItem
            // 
            this.toolBarToolStripMenuItem.Checked = true;
            this.toolBarToolStripMenuItem.CheckOnClick = true;
            this.toolBarToolStripMenuItem.CheckState = System.Windows.Forms.CheckState.Checked;
            this.toolBarToolStripMenuItem.Name = "toolBarToolStripMenuItem";
            this.toolBarToolStripMenuItem.Size = new System.Drawing.Size(127, 22);
            this.toolBarToolStripMenuItem.Text = "工具栏(&T)";
            this.toolBarToolStripMenuItem.Click += new System.EventHandler(this.ToolBarToolStripMenuItem_Click);
            // 
            // statusBarToolStripMenuItem
            // 
            this.statusBarToolStripMenuItem.Checked = true;
            this.statusBarToolStripMenuItem.CheckOnClick = true;
            this.statusBarToolStripMenuItem.CheckState = System.Windows.Forms.CheckState.Checked;
            this.statusBarToolStripMenuItem.Name = "statusBarToolStripMenuItem";
            this.statusBarToolStripMenuItem.Size = new System.Drawing.Size(127, 22);
            this.statusBarToolStripMenuItem.Text = "状态栏(&S)";
            this.statusBarToolStripMenuItem.Click += new System.EventHandler(this.StatusBarToolStripMenuItem_Click);
            // 
            // helpMenu
            // 
            this.helpMenu.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.aboutToolStripMenuItem,
            this.toolStripSeparator8});
            this.helpMenu.Name = "helpMenu";
            this.helpMenu.Size = new System.Drawing.Size(61, 21);
            this.helpMenu.Text = "帮助(&H)";
            // 
            // aboutToolStripMenuItem
            // 
            this.aboutToolStripMenuItem.Name = "aboutToolStripMenuItem";
            this.aboutToolStripMenuItem.Size = new System.Drawing.Size(142, 22);
            this.aboutToolStripMenuItem.Text = "关于(&A) ... ...";
            this.aboutToolStripMenuItem.Click += new System.EventHandler(this.AboutToolStripMenuItem_Click);
            // 
            // toolStripSeparator8
            // 
            this.toolStripSeparator8.Name = "toolStripSeparator8";
            this.toolStripSeparator8.Size = new System.Drawing.Size(139, 6);
            // 
            // toolStrip
            // 
            this.toolStrip.ImageScalingSize = new System.Drawing.Size(20, 20);
            this.toolStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.TsButBegin,
            this.TsButStop,
            this.toolStripSeparator2,
            this.tsCobIP,
            this.toolStripSeparator4,
            this.tsSetup,
            this.toolStripSeparator3,
            this.tsReg,
            this.toolStripSeparator5,
            this.tsClPrint});
            this.toolStrip.Location = new System.Drawing.Point(0, 25);
            this.toolStrip.Name = "toolStrip";
            this.toolStrip.Size = new System.Drawing.Size(685, 27);
            this.toolStrip.TabIndex = 4;
            this.toolStrip.Text = "toolStrip1";
            // 
            // TsButBegin
            // 
            this.TsButBegin.Image = global::GarbeLia.Properties.Resources.Play1;
            this.TsButBegin.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.TsButBegin.Name = "TsButBegin";
            this.TsButBegin.Size = new System.Drawing.Size(80, 24);
            this.TsButBegin.Text = "开始服务";
            this.TsButBegin.Click += new System.EventHandler(this.tsButBegin_Click);
            // 
            // TsButStop
            // 
            this.TsButStop.Image = global::GarbeLia.Properties.Resources.Stop;
            this.TsButStop.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.TsButStop.Name = "TsButStop";
            this.TsButStop.Size = new System.Drawing.Size(80, 24);
            this.TsButStop.Text = "停止服务";
            this.TsButStop.Click += new System.EventHandler(this.tsButStop_Click);
            // 
            // toolStripSeparator2
            // 
            this.toolStripSeparator2.Name = "toolStripSeparator2";
            this.toolStripSeparator2.Size = new System.Drawing.Size(6, 27);
            // 
            // tsCobIP
            // 
            this.tsCobIP.Name = "tsCobIP";
            this.tsCobIP.Size = new System.Drawing.Size(121, 27);
            // 
            // toolStripSeparator4
            // 
            this.toolStripSeparator4.Name = "toolStripSeparator4";
            this.toolStripSeparator4.Size = new System.Drawing.Size(6, 27);
            // 
            // tsSetup
            // 
            this.tsSetup.Image = global::GarbeLia.Properties.Resources.Gear;
            this.tsSetup.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tsSetup.Name = "tsSetup";
            this.tsSetup.Size = new System.Drawing.Size(56, 24);
            this.tsSetup.Text = "设置";
            this.tsSetup.Click += new System.EventHandler(this.tsSetup_Click);
            // 
            // toolStripSeparator3
            // 
            this.toolStripSeparator3.Name = "toolStripSeparator3";
            this.toolStripSeparator3.Size = new System.Drawing.Size(6, 27);
            // 
            // tsReg
            // 
            this.tsReg.Image = global::GarbeLia.Properties.Resources.Web_Browser;
            this.tsReg.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tsReg.Name = "tsReg";
            this.tsReg.Size = new System.Drawing.Size(80, 24);
            this.tsReg.Text = "产品注册";
            this.tsReg.Click += new System.EventHandler(this.tsReg_Click);
            // 
            // toolStripSeparator5
            // 
            this.toolStripSeparator5.Name = "toolStripSeparator5";
            this.toolStripSeparator5.Size = new System.Drawing.Size(6, 27);
            // 
            // tsClPrint
            // 
            this.tsClPrint.Image = global::GarbeLia.Properties.Resources.Remove;
            this.tsClPrint.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tsClPrint.Name = "tsClPrint";
            this.tsClPrint.Size = new System.Drawing.Size(56, 24);
            this.tsClPrint.Text = "清屏";
            this.tsClPrint.Click += new System.EventHandler(this.tsClPrint_Click);
            // 
            // timerBar
            // 
            this.timerBar.Enabled = true;
            this.timerBar.Interval = 1000;
            this.timerBar.Tick += new System.EventHandler(this.TimerBar_Tick);
            // 
            // cMenuSMain
            // 
            this.cMenuSMain.ImageScalingSize = new System.Drawing.Size(20, 20);
            this.cMenuSMain.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.显示ToolStripMenuItem,
            this.toolStripMenuItem3,
            this.开始ToolStripMenuItem,
            this.停止ToolStripMenuItem,
            this.toolStripSeparator1,
            this.退出程序ToolStripMenuItem,
            this.toolStripMenuItem2,
            this.关于ToolStripMenuItem});
            this.cMenuSMain.Name = "cMenuSMain";
            this.cMenuSMain.Size = new System.Drawing.Size(125, 132);
            // 
            // 显示ToolStripMenuItem
            // 
            this.显示ToolStripMenuItem.Name = "显示ToolStripMenuItem";
            this.显示ToolStripMenuItem.Size = new System.Drawing.Size(124, 22);
            this.显示ToolStripMenuItem.Text = "显示";
            this.显示ToolStripMenuItem.Click += new System.EventHandler(this.显示ToolStripMenuItem_Click);
            // 
            // toolStripMenuItem3
            // 
            this.toolStripMenuItem3.Name = "toolStripMenuItem3";
            this.toolStripMenuItem3.Size = new System.Drawing.Size(121, 6);
            // 
            // 开始ToolStripMenuItem
            // 
            this.开始ToolStripMenuItem.Name = "开始ToolStripMenuItem";
            this.开始ToolStripMenuItem.Size = new System.Drawing.Size(124, 22);
            this.开始ToolStripMenuItem.Text = "开始";
            this.开始ToolStripMenuItem.Click += new System.EventHandler(this.开始ToolStripMenuItem_Click);
            // 
            // 停止ToolStripMenuItem
            // 
            this.停止ToolStripMenuItem.Name = "停止ToolStripMenuItem";
            this.停止ToolStripMenuItem.Size = new System.Drawing.Size(124, 22);
            this.停止ToolStripMenuItem.Text = "停止";
            this.停止ToolStripMenuItem.Click += new System.EventHandler(this.停止ToolStripMenuItem_Click);
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new System.Drawing.Size(121, 6);
            // 
            // 退出程序ToolStripMenuItem
            // 
            this.退出程序ToolStripMenuItem.Name = "退出程序ToolStripMenuItem";
            this.退出程序ToolStripMenuItem.Size = new System.Drawing.Size(124, 22);
            this.退出程序ToolStripMenuItem.Text = "退出程序";
            this.退出程序ToolStripMenuItem.Click += new System.EventHandler(this.退出程序ToolStripMenuItem_Click);
            // 
            // toolStripMenuItem2
            // 
            this.toolStripMenuItem2.Name = "toolStripMenuItem2";
            this.toolStripMenuItem2.Size = new System.Drawing.Size(121, 6);
            // 
            // 关于ToolStripMenuItem
            // 
            this.关于ToolStripMenuItem.Name = "关于ToolStripMenuItem";
            this.关于ToolStripMenuItem.Size = new System.Drawing.Size(124, 22);
            this.关于ToolStripMenuItem.Text = "关于";
            this.关于ToolStripMenuItem.Click += new System.EventHandler(this.关于ToolStripMenuItem_Click);
            // 
            // ntfIconMain
            // 
            this.ntfIconMain.BalloonTipIcon = System.Windows.Forms.ToolTipIcon.Info;
            this.ntfIconMain.ContextMenuStrip = this.cMenuSMain;
            this.ntfIconMain.Text = "notifyIcon1";
            this.ntfIconMain.Visible = true;
            this.ntfIconMain.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(this.NtfIconMain_MouseDoubleClick);
            // 
            // lstRunningInfo
            // 
            this.lstRunningInfo.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lstRunningInfo.FormattingEnabled = true;
            this.lstRunningInfo.ItemHeight = 12;
            this.lstRunningInfo.Location = new System.Drawing.Point(0, 52);
            this.lstRunningInfo.Name = "lstRunningInfo";
            this.lstRunningInfo.Size = new System.Drawing.Size(341, 232);
            this.lstRunningInfo.TabIndex = 8;
            // 
            // lstProduct
            // 
            this.lstProduct.Dock = System.Windows.Forms.DockStyle.Right;
            this.lstProduct.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawVariable;
            this.lstProduct.Font = new System.Drawing.Font("宋体", 27.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.lstProduct.ItemHeight = 50;
            this.lstProduct.Location = new System.Drawing.Point(341, 52);
            this.lstProduct.Name = "lstProduct";
            this.lstProduct.SelectionMode = System.Windows.Forms.SelectionMode.MultiSimple;
            this.lstProduct.Size = new System.Drawing.Size(344, 232);
            this.lstProduct.TabIndex = 10;
            this.lstProduct.DrawItem += new System.Windows.Forms.DrawItemEventHandler(this.lstProduct_DrawItem);
            // 
            // tslState
            // 
            this.tslState.Name = "tslState";
            this.tslState.Size = new System.Drawing.Size(131, 17);
            this.tslState.Text = "toolStripStatusLabel1";
            // 
            // FrmMdiMain
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(685, 306);
            this.Controls.Add(this.lstRunningInfo);
            this.Controls.Add(this.lstProduct);
            this.Controls.Add(this.toolStrip);
            this.Controls.Add(this.statusStripMain);
            this.Controls.Add(this.menuStripMain);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.IsMdiContainer = true;
            this.MainMenuStrip = this.menuStripMain;
            this.Name = "FrmMdiMain";
            this.Text = "示例注册服务控制台";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.FrmMdiMain_FormClosing);
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.FrmMdiMain_FormClosed);
            this.Load += new System.EventHandler(this.FrmMdiMain_Load);
            this.Resize += new System.EventHandler(this.FrmMain_Resize);
            this.statusStripMain.ResumeLayout(false);
            this.statusStripMain.PerformLayout();
            this.menuStripMain.ResumeLayout(false);
            this.menuStripMain.PerformLayout();
            this.toolStrip.ResumeLayout(false);
            this.toolStrip.PerformLayout();
            this.cMenuSMain.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.StatusStrip statusStripMain;
        private System.Windows.Forms.MenuStrip menuStripMain;
        private System.Windows.Forms.ToolStripMenuItem toolSysConifg;
        private System.Windows.Forms.ToolStrip toolStrip;
        private System.Windows.Forms.ToolStripButton TsButBegin;
        private System.Windows.Forms.ToolStripButton TsButStop;
        private System.Windows.Forms.ToolStripMenuItem 设置ToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem 退出ToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem viewMenu;
        private System.Windows.Forms.ToolStripMenuItem toolBarToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem statusBarToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem helpMenu;
        private System.Windows.Forms.ToolStripMenuItem aboutToolStripMenuItem;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator8;
        private System.Windows.Forms.ToolStripMenuItem 产品注册ToolStripMenuItem;
        private System.Windows.Forms.ToolStripSeparator toolStripMenuItem1;
        private System.Windows.Forms.ToolStripStatusLabel tsLbl1;
        private System.Windows.Forms.ToolStripStatusLabel tsLbl2;
        private System.Windows.Forms.ToolStripStatusLabel tsLbl3;
        private System.Windows.Forms.ToolStripStatusLabel tsLbl4;
        private System.Windows.Forms.Timer timerBar;
        private System.Windows.Forms.ContextMenuStrip cMenuSMain;
        private System.Windows.Forms.ToolStripMenuItem 显示ToolStripMenuItem;
        private System.Windows.Forms.ToolStripSeparator toolStripMenuItem3;
        private System.Windows.Forms.ToolStripMenuItem 开始ToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem 停止ToolStripMenuItem;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
        private System.Windows.Forms.ToolStripMenuItem 退出程序ToolStripMenuItem;
        private System.Windows.Forms.ToolStripSeparator toolStripMenuItem2;
        private System.Windows.Forms.ToolStripMenuItem 关于ToolStripMenuItem;
        private System.Windows.Forms.NotifyIcon ntfIconMain;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator2;
        private System.Windows.Forms.ToolStripButton tsSetup;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator3;
        private System.Windows.Forms.ToolStripButton tsReg;
        private System.Windows.Forms.ToolStripComboBox tsCobIP;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator4;
        private System.Windows.Forms.ListBox lstRunningInfo;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator5;
        private System.Windows.Forms.ToolStripButton tsClPrint;
        private System.Windows.Forms.ToolStripMenuItem 数据库设置SToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem tsmNewKey;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator6;
        private System.Windows.Forms.ToolStripMenuItem tsmCheckRegister;
        private System.Windows.Forms.ListBox lstProduct;
        private System.Windows.Forms.ToolStripStatusLabel tslState;
    }
}
