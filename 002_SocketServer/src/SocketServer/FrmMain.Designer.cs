namespace SocketServer
{
    partial class FrmMain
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FrmMain));
            this.panel1 = new System.Windows.Forms.Panel();
            this.tsMain = new System.Windows.Forms.ToolStrip();
            this.toolStripLabel1 = new System.Windows.Forms.ToolStripLabel();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.tsButBegin = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
            this.tsButStop = new System.Windows.Forms.ToolStripButton();
            this.tsCobIP = new System.Windows.Forms.ToolStripComboBox();
            this.toolStripSeparator3 = new System.Windows.Forms.ToolStripSeparator();
            this.tsButClear = new System.Windows.Forms.ToolStripButton();
            this.tsTxtCommand = new System.Windows.Forms.ToolStripTextBox();
            this.panel2 = new System.Windows.Forms.Panel();
            this.lstRunningInfo = new System.Windows.Forms.ListBox();
            this.statusStrip1 = new System.Windows.Forms.StatusStrip();
            this.tsslVerson = new System.Windows.Forms.ToolStripStatusLabel();
            this.toolStripStatusLabel1 = new System.Windows.Forms.ToolStripStatusLabel();
            this.timeListenLEDBut = new System.Windows.Forms.Timer(this.components);
            this.ntfIconMain = new System.Windows.Forms.NotifyIcon(this.components);
            this.cMenuSMain = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.显示ToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem3 = new System.Windows.Forms.ToolStripSeparator();
            this.开始ToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.停止ToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem1 = new System.Windows.Forms.ToolStripSeparator();
            this.退出程序ToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem2 = new System.Windows.Forms.ToolStripSeparator();
            this.关于ToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.panel1.SuspendLayout();
            this.tsMain.SuspendLayout();
            this.panel2.SuspendLayout();
            this.statusStrip1.SuspendLayout();
            this.cMenuSMain.SuspendLayout();
            this.SuspendLayout();
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.tsMain);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Top;
            this.panel1.Location = new System.Drawing.Point(0, 0);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(665, 25);
            this.panel1.TabIndex = 0;
            // 
            // tsMain
            // 
            this.tsMain.ImageScalingSize = new System.Drawing.Size(20, 20);
            this.tsMain.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripLabel1,
            this.toolStripSeparator1,
            this.tsButBegin,
            this.toolStripSeparator2,
            this.tsButStop,
            this.tsCobIP,
            this.toolStripSeparator3,
            this.tsButClear,
            this.tsTxtCommand});
            this.tsMain.Location = new System.Drawing.Point(0, 0);
            this.tsMain.Name = "tsMain";
            this.tsMain.Size = new System.Drawing.Size(665, 25);
            this.tsMain.TabIndex = 0;
            this.tsMain.Text = "toolStrip1";
            // 
            // toolStripLabel1
            // 
            this.toolStripLabel1.Name = "toolStripLabel1";
            this.toolStripLabel1.Size = new System.Drawing.Size(110, 22);
            this.toolStripLabel1.Text = "LEDControlServer";
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new System.Drawing.Size(6, 25);
            // 
            // tsButBegin
            // 
            this.tsButBegin.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.tsButBegin.Image = ((System.Drawing.Image)(resources.GetObject("tsButBegin.Image")));
            this.tsButBegin.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tsButBegin.Name = "tsButBegin";
            this.tsButBegin.Size = new System.Drawing.Size(60, 22);
            this.tsButBegin.Text = "【启动】";
            this.tsButBegin.Click += new System.EventHandler(this.tsButBegin_Click);
            // 
            // toolStripSeparator2
            // 
            this.toolStripSeparator2.Name = "toolStripSeparator2";
            this.toolStripSeparator2.Size = new System.Drawing.Size(6, 25);
            // 
            // tsButStop
            // 
            this.tsButStop.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.tsButStop.Image = ((System.Drawing.Image)(resources.GetObject("tsButStop.Image")));
            this.tsButStop.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tsButStop.Name = "tsButStop";
            this.tsButStop.Size = new System.Drawing.Size(60, 22);
            this.tsButStop.Text = "【停止】";
            this.tsButStop.Click += new System.EventHandler(this.tsButStop_Click);
            // 
            // tsCobIP
            // 
            this.tsCobIP.Name = "tsCobIP";
            this.tsCobIP.Size = new System.Drawing.Size(121, 25);
            // 
            // toolStripSeparator3
            // 
            this.toolStripSeparator3.Name = "toolStripSeparator3";
            this.toolStripSeparator3.Size = new System.Drawing.Size(6, 25);
            // 
            // tsButClear
            // 
            this.tsButClear.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.tsButClear.Image = ((System.Drawing.Image)(resources.GetObject("tsButClear.Image")));
            this.tsButClear.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tsButClear.Name = "tsButClear";
            this.tsButClear.Size = new System.Drawing.Size(60, 22);
            this.tsButClear.Text = "【清屏】";
            this.tsButClear.Click += new System.EventHandler(this.tsButClear_Click);
            // 
            // tsTxtCommand
            // 
            this.tsTxtCommand.Font = new System.Drawing.Font("Microsoft YaHei UI", 9F);
            this.tsTxtCommand.Name = "tsTxtCommand";
            this.tsTxtCommand.Size = new System.Drawing.Size(150, 25);
            this.tsTxtCommand.KeyDown += new System.Windows.Forms.KeyEventHandler(this.tsTxtCommand_KeyDown);
            // 
            // panel2
            // 
            this.panel2.BackColor = System.Drawing.Color.White;
            this.panel2.Controls.Add(this.lstRunningInfo);
            this.panel2.Controls.Add(this.statusStrip1);
            this.panel2.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel2.Location = new System.Drawing.Point(0, 25);
            this.panel2.Name = "panel2";
            this.panel2.Size = new System.Drawing.Size(665, 300);
            this.panel2.TabIndex = 1;
            // 
            // lstRunningInfo
            // 
            this.lstRunningInfo.BackColor = System.Drawing.Color.White;
            this.lstRunningInfo.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lstRunningInfo.FormattingEnabled = true;
            this.lstRunningInfo.ItemHeight = 12;
            this.lstRunningInfo.Location = new System.Drawing.Point(0, 0);
            this.lstRunningInfo.Margin = new System.Windows.Forms.Padding(0);
            this.lstRunningInfo.Name = "lstRunningInfo";
            this.lstRunningInfo.Size = new System.Drawing.Size(665, 274);
            this.lstRunningInfo.TabIndex = 0;
            // 
            // statusStrip1
            // 
            this.statusStrip1.ImageScalingSize = new System.Drawing.Size(20, 20);
            this.statusStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.tsslVerson,
            this.toolStripStatusLabel1});
            this.statusStrip1.Location = new System.Drawing.Point(0, 274);
            this.statusStrip1.Name = "statusStrip1";
            this.statusStrip1.Size = new System.Drawing.Size(665, 26);
            this.statusStrip1.TabIndex = 1;
            this.statusStrip1.Text = "statusStrip1";
            // 
            // tsslVerson
            // 
            this.tsslVerson.Name = "tsslVerson";
            this.tsslVerson.Size = new System.Drawing.Size(32, 17);
            this.tsslVerson.Text = "版本";
            // 
            // toolStripStatusLabel1
            // 
            this.toolStripStatusLabel1.BorderSides = System.Windows.Forms.ToolStripStatusLabelBorderSides.Left;
            this.toolStripStatusLabel1.Name = "toolStripStatusLabel1";
            this.toolStripStatusLabel1.Size = new System.Drawing.Size(240, 21);
            this.toolStripStatusLabel1.Text = "技术支持：示例软件工作室";
            // 
            // timeListenLEDBut
            // 
            this.timeListenLEDBut.Interval = 20;
            this.timeListenLEDBut.Tick += new System.EventHandler(this.timeListenLEDBut_Tick);
            // 
            // ntfIconMain
            // 
            this.ntfIconMain.BalloonTipIcon = System.Windows.Forms.ToolTipIcon.Info;
            this.ntfIconMain.ContextMenuStrip = this.cMenuSMain;
            this.ntfIconMain.Text = "notifyIcon1";
            this.ntfIconMain.Visible = true;
            this.ntfIconMain.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(this.ntfIconMain_MouseDoubleClick);
            // 
            // cMenuSMain
            // 
            this.cMenuSMain.ImageScalingSize = new System.Drawing.Size(20, 20);
            this.cMenuSMain.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.显示ToolStripMenuItem,
            this.toolStripMenuItem3,
            this.开始ToolStripMenuItem,
            this.停止ToolStripMenuItem,
            this.toolStripMenuItem1,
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
            // toolStripMenuItem1
            // 
            this.toolStripMenuItem1.Name = "toolStripMenuItem1";
            this.toolStripMenuItem1.Size = new System.Drawing.Size(121, 6);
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
            // FrmMain
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.SystemColors.Window;
            this.ClientSize = new System.Drawing.Size(665, 325);
            this.Controls.Add(this.panel2);
            this.Controls.Add(this.panel1);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "FrmMain";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "复核台电子标签控制服务端";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.FrmMain_FormClosing);
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.FrmMain_FormClosed);
            this.Load += new System.EventHandler(this.FrmMain_Load);
            this.Resize += new System.EventHandler(this.FrmMain_Resize);
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            this.tsMain.ResumeLayout(false);
            this.tsMain.PerformLayout();
            this.panel2.ResumeLayout(false);
            this.panel2.PerformLayout();
            this.statusStrip1.ResumeLayout(false);
            this.statusStrip1.PerformLayout();
            this.cMenuSMain.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.ToolStrip tsMain;
        private System.Windows.Forms.ToolStripLabel toolStripLabel1;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
        private System.Windows.Forms.ToolStripButton tsButBegin;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator2;
        private System.Windows.Forms.ToolStripButton tsButStop;
        private System.Windows.Forms.Panel panel2;
        private System.Windows.Forms.Timer timeListenLEDBut;
        private System.Windows.Forms.ToolStripComboBox tsCobIP;
        private System.Windows.Forms.ListBox lstRunningInfo;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator3;
        private System.Windows.Forms.ToolStripButton tsButClear;
        private System.Windows.Forms.ToolStripTextBox tsTxtCommand;
        private System.Windows.Forms.NotifyIcon ntfIconMain;
        private System.Windows.Forms.ContextMenuStrip cMenuSMain;
        private System.Windows.Forms.ToolStripMenuItem 开始ToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem 停止ToolStripMenuItem;
        private System.Windows.Forms.ToolStripSeparator toolStripMenuItem1;
        private System.Windows.Forms.ToolStripMenuItem 退出程序ToolStripMenuItem;
        private System.Windows.Forms.ToolStripSeparator toolStripMenuItem2;
        private System.Windows.Forms.ToolStripMenuItem 关于ToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem 显示ToolStripMenuItem;
        private System.Windows.Forms.ToolStripSeparator toolStripMenuItem3;
        private System.Windows.Forms.StatusStrip statusStrip1;
        private System.Windows.Forms.ToolStripStatusLabel tsslVerson;
        private System.Windows.Forms.ToolStripStatusLabel toolStripStatusLabel1;
    }
}
