namespace StarTrek
{
    partial class main
    {
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.MenuStrip menuStrip1;
        private System.Windows.Forms.ToolStripMenuItem fileMenu;
        private System.Windows.Forms.ToolStripMenuItem saveErrorLogMenu;
        private System.Windows.Forms.ToolStripMenuItem closeMenu;
        private System.Windows.Forms.ToolStripMenuItem settingMenu;
        private System.Windows.Forms.ToolStripMenuItem cameraSettingMenu;
        private System.Windows.Forms.ToolStripMenuItem videoDetailMenu;
        private System.Windows.Forms.ToolStripMenuItem resolutionMenu;
        private System.Windows.Forms.ToolStripMenuItem crossbarMenu;
        private System.Windows.Forms.ToolStripMenuItem tunerPinMenu;
        private System.Windows.Forms.ToolStripMenuItem darkImageMenu;
        private System.Windows.Forms.ToolStripMenuItem commandMonitorMenu;
        private System.Windows.Forms.ToolTip toolTip1;
        private System.Windows.Forms.Label videoLabel;
        private System.Windows.Forms.Label guideLabel;
        internal System.Windows.Forms.Panel VideoPanel;
        internal System.Windows.Forms.PictureBox Backpanel;
        internal System.Windows.Forms.PictureBox CapturedPicBox;
        private System.Windows.Forms.GroupBox guideGroup;
        internal System.Windows.Forms.Button Lock_ON;
        internal System.Windows.Forms.Button Leanning;
        internal System.Windows.Forms.Button Search;
        private System.Windows.Forms.Label averageLabel;
        private System.Windows.Forms.Label XLabel;
        internal System.Windows.Forms.Label Xvalue;
        private System.Windows.Forms.Label YLabel;
        internal System.Windows.Forms.Label Yvalue;
        private System.Windows.Forms.Label errorLabel;
        private System.Windows.Forms.Label dXLabel;
        internal System.Windows.Forms.Label dXvalue;
        private System.Windows.Forms.Label dYLabel;
        internal System.Windows.Forms.Label dYvalue;
        private System.Windows.Forms.GroupBox manualGroup;
        internal System.Windows.Forms.Button North;
        internal System.Windows.Forms.Button West;
        internal System.Windows.Forms.Button ACC;
        internal System.Windows.Forms.Button East;
        internal System.Windows.Forms.Button South;
        private System.Windows.Forms.Label decPlusLabel;
        private System.Windows.Forms.Label raPlusLabel;
        private System.Windows.Forms.Label raMinusLabel;
        private System.Windows.Forms.Label decMinusLabel;
        private System.Windows.Forms.GroupBox cameraGroup;
        internal System.Windows.Forms.Button release;
        internal System.Windows.Forms.Label releaseStatus;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.menuStrip1 = new System.Windows.Forms.MenuStrip();
            this.fileMenu = new System.Windows.Forms.ToolStripMenuItem();
            this.saveErrorLogMenu = new System.Windows.Forms.ToolStripMenuItem();
            this.closeMenu = new System.Windows.Forms.ToolStripMenuItem();
            this.settingMenu = new System.Windows.Forms.ToolStripMenuItem();
            this.cameraSettingMenu = new System.Windows.Forms.ToolStripMenuItem();
            this.videoDetailMenu = new System.Windows.Forms.ToolStripMenuItem();
            this.resolutionMenu = new System.Windows.Forms.ToolStripMenuItem();
            this.crossbarMenu = new System.Windows.Forms.ToolStripMenuItem();
            this.tunerPinMenu = new System.Windows.Forms.ToolStripMenuItem();
            this.darkImageMenu = new System.Windows.Forms.ToolStripMenuItem();
            this.commandMonitorMenu = new System.Windows.Forms.ToolStripMenuItem();
            this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
            this.videoLabel = new System.Windows.Forms.Label();
            this.guideLabel = new System.Windows.Forms.Label();
            this.VideoPanel = new System.Windows.Forms.Panel();
            this.Backpanel = new System.Windows.Forms.PictureBox();
            this.CapturedPicBox = new System.Windows.Forms.PictureBox();
            this.guideGroup = new System.Windows.Forms.GroupBox();
            this.Lock_ON = new System.Windows.Forms.Button();
            this.Leanning = new System.Windows.Forms.Button();
            this.Search = new System.Windows.Forms.Button();
            this.averageLabel = new System.Windows.Forms.Label();
            this.XLabel = new System.Windows.Forms.Label();
            this.Xvalue = new System.Windows.Forms.Label();
            this.YLabel = new System.Windows.Forms.Label();
            this.Yvalue = new System.Windows.Forms.Label();
            this.errorLabel = new System.Windows.Forms.Label();
            this.dXLabel = new System.Windows.Forms.Label();
            this.dXvalue = new System.Windows.Forms.Label();
            this.dYLabel = new System.Windows.Forms.Label();
            this.dYvalue = new System.Windows.Forms.Label();
            this.manualGroup = new System.Windows.Forms.GroupBox();
            this.North = new System.Windows.Forms.Button();
            this.West = new System.Windows.Forms.Button();
            this.ACC = new System.Windows.Forms.Button();
            this.East = new System.Windows.Forms.Button();
            this.South = new System.Windows.Forms.Button();
            this.decPlusLabel = new System.Windows.Forms.Label();
            this.raPlusLabel = new System.Windows.Forms.Label();
            this.raMinusLabel = new System.Windows.Forms.Label();
            this.decMinusLabel = new System.Windows.Forms.Label();
            this.cameraGroup = new System.Windows.Forms.GroupBox();
            this.release = new System.Windows.Forms.Button();
            this.releaseStatus = new System.Windows.Forms.Label();
            this.menuStrip1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.Backpanel)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.CapturedPicBox)).BeginInit();
            this.guideGroup.SuspendLayout();
            this.manualGroup.SuspendLayout();
            this.cameraGroup.SuspendLayout();
            this.SuspendLayout();
            // 
            // menuStrip1
            // 
            this.menuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] { this.fileMenu, this.settingMenu });
            this.menuStrip1.Location = new System.Drawing.Point(0, 0);
            this.menuStrip1.Name = "menuStrip1";
            this.menuStrip1.Size = new System.Drawing.Size(688, 24);
            this.menuStrip1.TabIndex = 0;
            // 
            // fileMenu
            // 
            this.fileMenu.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] { this.saveErrorLogMenu, this.closeMenu });
            this.fileMenu.Name = "fileMenu";
            this.saveErrorLogMenu.Name = "saveErrorLogMenu";
            this.saveErrorLogMenu.Click += new System.EventHandler(this.saveErrorLogMenu_Click);
            this.closeMenu.Name = "closeMenu";
            this.closeMenu.Click += new System.EventHandler(this.closeMenu_Click);
            // 
            // settingMenu
            // 
            this.settingMenu.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
                this.cameraSettingMenu, this.videoDetailMenu, this.resolutionMenu, this.crossbarMenu,
                this.tunerPinMenu, this.darkImageMenu, this.commandMonitorMenu });
            this.settingMenu.Name = "settingMenu";
            this.cameraSettingMenu.Name = "cameraSettingMenu";
            this.cameraSettingMenu.Click += new System.EventHandler(this.cameraSettingMenu_Click);
            this.videoDetailMenu.Name = "videoDetailMenu";
            this.videoDetailMenu.Click += new System.EventHandler(this.videoDetailMenu_Click);
            this.resolutionMenu.Name = "resolutionMenu";
            this.resolutionMenu.DropDownOpening += new System.EventHandler(this.resolutionMenu_DropDownOpening);
            this.crossbarMenu.Name = "crossbarMenu";
            this.crossbarMenu.Click += new System.EventHandler(this.crossbarMenu_Click);
            this.tunerPinMenu.Name = "tunerPinMenu";
            this.tunerPinMenu.Click += new System.EventHandler(this.tunerPinMenu_Click);
            this.darkImageMenu.Name = "darkImageMenu";
            this.darkImageMenu.Click += new System.EventHandler(this.darkImageMenu_Click);
            this.commandMonitorMenu.Name = "commandMonitorMenu";
            this.commandMonitorMenu.Click += new System.EventHandler(this.commandMonitorMenu_Click);
            // 
            // videoLabel
            // 
            this.videoLabel.Location = new System.Drawing.Point(8, 28);
            this.videoLabel.Name = "videoLabel";
            this.videoLabel.Size = new System.Drawing.Size(336, 16);
            // 
            // guideLabel
            // 
            this.guideLabel.Location = new System.Drawing.Point(360, 28);
            this.guideLabel.Name = "guideLabel";
            this.guideLabel.Size = new System.Drawing.Size(320, 16);
            // 
            // VideoPanel
            // 
            this.VideoPanel.BackColor = System.Drawing.Color.Black;
            this.VideoPanel.Location = new System.Drawing.Point(16, 52);
            this.VideoPanel.Name = "VideoPanel";
            this.VideoPanel.Size = new System.Drawing.Size(320, 240);
            this.VideoPanel.MouseDown += new System.Windows.Forms.MouseEventHandler(this.VideoPanel_MouseDown);
            this.VideoPanel.MouseMove += new System.Windows.Forms.MouseEventHandler(this.VideoPanel_MouseMove);
            this.VideoPanel.MouseUp += new System.Windows.Forms.MouseEventHandler(this.VideoPanel_MouseUp);
            this.VideoPanel.MouseWheel += new System.Windows.Forms.MouseEventHandler(this.VideoPanel_MouseWheel);
            this.VideoPanel.MouseEnter += new System.EventHandler(this.VideoPanel_MouseEnter);
            // 
            // Backpanel
            // 
            this.Backpanel.Location = new System.Drawing.Point(8, 44);
            this.Backpanel.Name = "Backpanel";
            this.Backpanel.Size = new System.Drawing.Size(336, 256);
            this.Backpanel.TabStop = false;
            // 
            // CapturedPicBox
            // 
            this.CapturedPicBox.BackColor = System.Drawing.Color.Black;
            this.CapturedPicBox.Location = new System.Drawing.Point(360, 52);
            this.CapturedPicBox.Name = "CapturedPicBox";
            this.CapturedPicBox.Size = new System.Drawing.Size(320, 240);
            this.CapturedPicBox.TabStop = false;
            // 
            // guideGroup
            // 
            this.guideGroup.Controls.Add(this.Lock_ON);
            this.guideGroup.Controls.Add(this.Leanning);
            this.guideGroup.Controls.Add(this.Search);
            this.guideGroup.Controls.Add(this.averageLabel);
            this.guideGroup.Controls.Add(this.XLabel);
            this.guideGroup.Controls.Add(this.Xvalue);
            this.guideGroup.Controls.Add(this.YLabel);
            this.guideGroup.Controls.Add(this.Yvalue);
            this.guideGroup.Controls.Add(this.errorLabel);
            this.guideGroup.Controls.Add(this.dXLabel);
            this.guideGroup.Controls.Add(this.dXvalue);
            this.guideGroup.Controls.Add(this.dYLabel);
            this.guideGroup.Controls.Add(this.dYvalue);
            this.guideGroup.Location = new System.Drawing.Point(8, 306);
            this.guideGroup.Name = "guideGroup";
            this.guideGroup.Size = new System.Drawing.Size(336, 150);
            this.guideGroup.TabStop = false;
            this.Lock_ON.Location = new System.Drawing.Point(10, 20);
            this.Lock_ON.Name = "Lock_ON";
            this.Lock_ON.Size = new System.Drawing.Size(100, 36);
            this.Lock_ON.Click += new System.EventHandler(this.Lock_ON_Click);
            this.Leanning.Location = new System.Drawing.Point(118, 20);
            this.Leanning.Name = "Leanning";
            this.Leanning.Size = new System.Drawing.Size(100, 36);
            this.Leanning.Click += new System.EventHandler(this.Leanning_Click);
            this.Search.Location = new System.Drawing.Point(226, 20);
            this.Search.Name = "Search";
            this.Search.Size = new System.Drawing.Size(100, 36);
            this.Search.Click += new System.EventHandler(this.Search_Click);
            this.averageLabel.Location = new System.Drawing.Point(10, 64);
            this.averageLabel.Name = "averageLabel";
            this.averageLabel.Size = new System.Drawing.Size(316, 16);
            this.XLabel.Location = new System.Drawing.Point(10, 86);
            this.XLabel.Name = "XLabel";
            this.XLabel.Size = new System.Drawing.Size(40, 16);
            this.Xvalue.Location = new System.Drawing.Point(50, 86);
            this.Xvalue.Name = "Xvalue";
            this.Xvalue.Size = new System.Drawing.Size(100, 16);
            this.YLabel.Location = new System.Drawing.Point(168, 86);
            this.YLabel.Name = "YLabel";
            this.YLabel.Size = new System.Drawing.Size(40, 16);
            this.Yvalue.Location = new System.Drawing.Point(208, 86);
            this.Yvalue.Name = "Yvalue";
            this.Yvalue.Size = new System.Drawing.Size(100, 16);
            this.errorLabel.Location = new System.Drawing.Point(10, 106);
            this.errorLabel.Name = "errorLabel";
            this.errorLabel.Size = new System.Drawing.Size(316, 16);
            this.dXLabel.Location = new System.Drawing.Point(10, 126);
            this.dXLabel.Name = "dXLabel";
            this.dXLabel.Size = new System.Drawing.Size(40, 16);
            this.dXvalue.Location = new System.Drawing.Point(50, 126);
            this.dXvalue.Name = "dXvalue";
            this.dXvalue.Size = new System.Drawing.Size(100, 16);
            this.dYLabel.Location = new System.Drawing.Point(168, 126);
            this.dYLabel.Name = "dYLabel";
            this.dYLabel.Size = new System.Drawing.Size(40, 16);
            this.dYvalue.Location = new System.Drawing.Point(208, 126);
            this.dYvalue.Name = "dYvalue";
            this.dYvalue.Size = new System.Drawing.Size(100, 16);
            // 
            // manualGroup
            // 
            this.manualGroup.Controls.Add(this.North);
            this.manualGroup.Controls.Add(this.West);
            this.manualGroup.Controls.Add(this.ACC);
            this.manualGroup.Controls.Add(this.East);
            this.manualGroup.Controls.Add(this.South);
            this.manualGroup.Controls.Add(this.decPlusLabel);
            this.manualGroup.Controls.Add(this.raPlusLabel);
            this.manualGroup.Controls.Add(this.raMinusLabel);
            this.manualGroup.Controls.Add(this.decMinusLabel);
            this.manualGroup.Location = new System.Drawing.Point(352, 306);
            this.manualGroup.Name = "manualGroup";
            this.manualGroup.Size = new System.Drawing.Size(186, 150);
            this.manualGroup.TabStop = false;
            this.North.Location = new System.Drawing.Point(68, 18);
            this.North.Name = "North";
            this.West.Location = new System.Drawing.Point(10, 58);
            this.West.Name = "West";
            this.ACC.Location = new System.Drawing.Point(68, 58);
            this.ACC.Name = "ACC";
            this.ACC.Click += new System.EventHandler(this.ACC_Click);
            this.East.Location = new System.Drawing.Point(126, 58);
            this.East.Name = "East";
            this.South.Location = new System.Drawing.Point(68, 98);
            this.South.Name = "South";
            foreach (System.Windows.Forms.Button b in new System.Windows.Forms.Button[] { this.North, this.West, this.ACC, this.East, this.South })
            {
                b.BackColor = System.Drawing.Color.DimGray;
                b.ForeColor = System.Drawing.Color.White;
                b.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
                b.Size = new System.Drawing.Size(50, 34);
                b.UseVisualStyleBackColor = false;
            }
            foreach (System.Windows.Forms.Button b in new System.Windows.Forms.Button[] { this.North, this.West, this.East, this.South })
            {
                b.MouseDown += new System.Windows.Forms.MouseEventHandler(this.move_MouseDown);
                b.MouseUp += new System.Windows.Forms.MouseEventHandler(this.move_MouseUp);
            }
            this.decPlusLabel.Location = new System.Drawing.Point(122, 28);
            this.decPlusLabel.Name = "decPlusLabel";
            this.decPlusLabel.Size = new System.Drawing.Size(56, 16);
            this.raPlusLabel.Location = new System.Drawing.Point(10, 94);
            this.raPlusLabel.Name = "raPlusLabel";
            this.raPlusLabel.Size = new System.Drawing.Size(50, 16);
            this.raMinusLabel.Location = new System.Drawing.Point(126, 94);
            this.raMinusLabel.Name = "raMinusLabel";
            this.raMinusLabel.Size = new System.Drawing.Size(50, 16);
            this.decMinusLabel.Location = new System.Drawing.Point(68, 134);
            this.decMinusLabel.Name = "decMinusLabel";
            this.decMinusLabel.Size = new System.Drawing.Size(56, 14);
            // 
            // cameraGroup
            // 
            this.cameraGroup.Controls.Add(this.release);
            this.cameraGroup.Controls.Add(this.releaseStatus);
            this.cameraGroup.Location = new System.Drawing.Point(546, 306);
            this.cameraGroup.Name = "cameraGroup";
            this.cameraGroup.Size = new System.Drawing.Size(134, 150);
            this.cameraGroup.TabStop = false;
            this.release.BackColor = System.Drawing.Color.DimGray;
            this.release.ForeColor = System.Drawing.Color.White;
            this.release.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.release.Location = new System.Drawing.Point(10, 20);
            this.release.Name = "release";
            this.release.Size = new System.Drawing.Size(114, 36);
            this.release.UseVisualStyleBackColor = false;
            this.release.Click += new System.EventHandler(this.release_Click);
            this.releaseStatus.Location = new System.Drawing.Point(10, 62);
            this.releaseStatus.Name = "releaseStatus";
            this.releaseStatus.Size = new System.Drawing.Size(114, 80);
            // 
            // main
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.ClientSize = new System.Drawing.Size(688, 464);
            this.Controls.Add(this.videoLabel);
            this.Controls.Add(this.guideLabel);
            this.Controls.Add(this.VideoPanel);
            this.Controls.Add(this.Backpanel);
            this.Controls.Add(this.CapturedPicBox);
            this.Controls.Add(this.guideGroup);
            this.Controls.Add(this.manualGroup);
            this.Controls.Add(this.cameraGroup);
            this.Controls.Add(this.menuStrip1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MainMenuStrip = this.menuStrip1;
            this.MaximizeBox = false;
            this.Name = "main";
            this.Text = "StarTrek";
            this.Load += new System.EventHandler(this.main_Load);
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.main_FormClosing);
            this.menuStrip1.ResumeLayout(false);
            this.menuStrip1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.Backpanel)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.CapturedPicBox)).EndInit();
            this.guideGroup.ResumeLayout(false);
            this.manualGroup.ResumeLayout(false);
            this.cameraGroup.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
