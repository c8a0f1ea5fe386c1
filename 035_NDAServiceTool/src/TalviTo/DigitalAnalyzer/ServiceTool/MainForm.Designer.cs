using TalviTo.DigitalAnalyzer.ServiceTool.Properties;
namespace TalviTo.DigitalAnalyzer.ServiceTool
{
    partial class MainForm
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region UI Layout
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources =
                new System.ComponentModel.ComponentResourceManager(typeof(MainForm));
            this.toolStripContainerMain = new System.Windows.Forms.ToolStripContainer();
            this.statusStripMain = new System.Windows.Forms.StatusStrip();
            this.ProgressStatusLabel = new System.Windows.Forms.ToolStripStatusLabel();
            this.StatusProgressBar = new System.Windows.Forms.ToolStripProgressBar();
            this.TimeStatusLabel = new System.Windows.Forms.ToolStripStatusLabel();
            this.splitContainerBase = new System.Windows.Forms.SplitContainer();
            this.tabControl1 = new System.Windows.Forms.TabControl();
            this.tabPage1 = new System.Windows.Forms.TabPage();
            this.StatusListView = new System.Windows.Forms.ListView();
            this.EventNameColumn = new System.Windows.Forms.ColumnHeader();
            this.StatusColumn = new System.Windows.Forms.ColumnHeader();
            this.StatusListViewContextMenu = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.freezeToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.ClearMenuItemStatusListView = new System.Windows.Forms.ToolStripMenuItem();
            this.SaveMenuItemStatusListView = new System.Windows.Forms.ToolStripMenuItem();
            this.tabPage2 = new System.Windows.Forms.TabPage();
            this.listView2 = new System.Windows.Forms.ListView();
            this.columnHeader3 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader4 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader5 = new System.Windows.Forms.ColumnHeader();
            this.tabPage3 = new System.Windows.Forms.TabPage();
            this.listView1 = new System.Windows.Forms.ListView();
            this.columnHeader1 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader2 = new System.Windows.Forms.ColumnHeader();
            this.menuStripMain = new System.Windows.Forms.MenuStrip();
            this.fileToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.openToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator = new System.Windows.Forms.ToolStripSeparator();
            this.exitToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.WorkflowsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.WorkflowsContextMenuStrip = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.APFAdjusterWorkflowMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.AutoCalibrationWorkflowMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.LaneCentersWorkflowMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.FilterSettlingWorkflowMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.FlatnessScanWorkflowMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.PowerCycleWorkflowMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.MeasureBackgroundWorkflowMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.MeasureDarkNoiseToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.FlatnessWorkflowMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.MeasureOffsetsWorkflowMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.measurePowerToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.profileLEDTempToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.readBottleBarcodeToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.BarcodeReadWorkflowMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.ScanFromCDFToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.UpdatePositionsWorkflowMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.uniformityTestToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.zScanMultiToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.ZScanWorkflowMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.zScanQuartzToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.zScanSteelToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.ZStabilityWorkflowMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.ViewToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.StatusWindowViewMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.imageInfoWindowToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.showImagesMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator3 = new System.Windows.Forms.ToolStripSeparator();
            this.clearStatusWindowToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.ToolsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.ToolsContextMenuStrip = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.ConfigurationToolsMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.SearchEmbeddedLogsToolsMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.RestoreDefaultApfToolsMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.CommandsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.commandWindowToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.moveToLoadPositionToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.debugOpenDrawerToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.debugClaseDrawerToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.scanningToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.pauseToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.helpToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.AboutHelpMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toggleLogoLEDToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripContainerMain.BottomToolStripPanel.SuspendLayout();
            this.toolStripContainerMain.ContentPanel.SuspendLayout();
            this.toolStripContainerMain.TopToolStripPanel.SuspendLayout();
            this.toolStripContainerMain.SuspendLayout();
            this.statusStripMain.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainerBase)).BeginInit();
            this.splitContainerBase.Panel2.SuspendLayout();
            this.splitContainerBase.SuspendLayout();
            this.tabControl1.SuspendLayout();
            this.tabPage1.SuspendLayout();
            this.StatusListViewContextMenu.SuspendLayout();
            this.tabPage2.SuspendLayout();
            this.tabPage3.SuspendLayout();
            this.menuStripMain.SuspendLayout();
            this.WorkflowsContextMenuStrip.SuspendLayout();
            this.ToolsContextMenuStrip.SuspendLayout();
            this.SuspendLayout();
            // 
            // toolStripContainerMain
            // 
            // 
            // toolStripContainerMain.BottomToolStripPanel
            // 
            this.toolStripContainerMain.BottomToolStripPanel.Controls.Add(this.statusStripMain);
            // 
            // toolStripContainerMain.ContentPanel
            // 
            this.toolStripContainerMain.ContentPanel.Controls.Add(this.splitContainerBase);
            this.toolStripContainerMain.ContentPanel.Size = new System.Drawing.Size(718, 653);
            this.toolStripContainerMain.Dock = System.Windows.Forms.DockStyle.Fill;
            this.toolStripContainerMain.Location = new System.Drawing.Point(0, 0);
            this.toolStripContainerMain.Name = "toolStripContainerMain";
            this.toolStripContainerMain.Size = new System.Drawing.Size(718, 704);
            this.toolStripContainerMain.TabIndex = 0;
            this.toolStripContainerMain.Text = "toolStripContainer1";
            // 
            // toolStripContainerMain.TopToolStripPanel
            // 
            this.toolStripContainerMain.TopToolStripPanel.Controls.Add(this.menuStripMain);
            // 
            // statusStripMain
            // 
            this.statusStripMain.Dock = System.Windows.Forms.DockStyle.None;
            this.statusStripMain.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.ProgressStatusLabel,
            this.StatusProgressBar,
            this.TimeStatusLabel});
            this.statusStripMain.Location = new System.Drawing.Point(0, 0);
            this.statusStripMain.Name = "statusStripMain";
            this.statusStripMain.ShowItemToolTips = true;
            this.statusStripMain.Size = new System.Drawing.Size(718, 27);
            this.statusStripMain.TabIndex = 0;
            // 
            // ProgressStatusLabel
            // 
            this.ProgressStatusLabel.Name = "ProgressStatusLabel";
            this.ProgressStatusLabel.Size = new System.Drawing.Size(53, 22);
            this.ProgressStatusLabel.Text = "Progress:";
            // 
            // StatusProgressBar
            // 
            this.StatusProgressBar.Name = "StatusProgressBar";
            this.StatusProgressBar.Size = new System.Drawing.Size(200, 21);
            // 
            // TimeStatusLabel
            // 
            this.TimeStatusLabel.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.TimeStatusLabel.Name = "TimeStatusLabel";
            this.TimeStatusLabel.Size = new System.Drawing.Size(0, 22);
            // 
            // splitContainerBase
            // 
            this.splitContainerBase.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.splitContainerBase.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitContainerBase.FixedPanel = System.Windows.Forms.FixedPanel.Panel2;
            this.splitContainerBase.Location = new System.Drawing.Point(0, 0);
            this.splitContainerBase.Name = "splitContainerBase";
            this.splitContainerBase.Orientation = System.Windows.Forms.Orientation.Horizontal;
            // 
            // splitContainerBase.Panel2
            // 
            this.splitContainerBase.Panel2.Controls.Add(this.tabControl1);
            this.splitContainerBase.Size = new System.Drawing.Size(718, 653);
            this.splitContainerBase.SplitterDistance = 480;
            this.splitContainerBase.TabIndex = 0;
            // 
            // tabControl1
            // 
            this.tabControl1.Controls.Add(this.tabPage1);
            this.tabControl1.Controls.Add(this.tabPage2);
            this.tabControl1.Controls.Add(this.tabPage3);
            this.tabControl1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tabControl1.Location = new System.Drawing.Point(0, 0);
            this.tabControl1.Name = "tabControl1";
            this.tabControl1.SelectedIndex = 0;
            this.tabControl1.Size = new System.Drawing.Size(716, 167);
            this.tabControl1.TabIndex = 0;
            // 
            // tabPage1
            // 
            this.tabPage1.Controls.Add(this.StatusListView);
            this.tabPage1.Location = new System.Drawing.Point(4, 22);
            this.tabPage1.Name = "tabPage1";
            this.tabPage1.Size = new System.Drawing.Size(708, 141);
            this.tabPage1.TabIndex = 0;
            this.tabPage1.Text = "Current Status";
            this.tabPage1.UseVisualStyleBackColor = true;
            // 
            // StatusListView
            // 
            this.StatusListView.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.EventNameColumn,
            this.StatusColumn});
            this.StatusListView.ContextMenuStrip = this.StatusListViewContextMenu;
            this.StatusListView.Dock = System.Windows.Forms.DockStyle.Fill;
            this.StatusListView.FullRowSelect = true;
            this.StatusListView.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
            this.StatusListView.Location = new System.Drawing.Point(0, 0);
            this.StatusListView.MultiSelect = false;
            this.StatusListView.Name = "StatusListView";
            this.StatusListView.Size = new System.Drawing.Size(708, 141);
            this.StatusListView.TabIndex = 0;
            this.StatusListView.UseCompatibleStateImageBehavior = false;
            this.StatusListView.View = System.Windows.Forms.View.Details;
            // 
            // EventNameColumn
            // 
            this.EventNameColumn.Text = "Event";
            this.EventNameColumn.Width = 125;
            // 
            // StatusColumn
            // 
            this.StatusColumn.Text = "Status";
            this.StatusColumn.Width = 650;
            // 
            // StatusListViewContextMenu
            // 
            this.StatusListViewContextMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.freezeToolStripMenuItem,
            this.ClearMenuItemStatusListView,
            this.SaveMenuItemStatusListView});
            this.StatusListViewContextMenu.Name = "StatusListViewContextMenu";
            this.StatusListViewContextMenu.ShowImageMargin = false;
            this.StatusListViewContextMenu.Size = new System.Drawing.Size(83, 70);
            // 
            // freezeToolStripMenuItem
            // 
            this.freezeToolStripMenuItem.Name = "freezeToolStripMenuItem";
            this.freezeToolStripMenuItem.Size = new System.Drawing.Size(82, 22);
            this.freezeToolStripMenuItem.Text = "Freeze";
            this.freezeToolStripMenuItem.Click += new System.EventHandler(this.freezeToolStripMenuItem_Click);
            // 
            // ClearMenuItemStatusListView
            // 
            this.ClearMenuItemStatusListView.Name = "ClearMenuItemStatusListView";
            this.ClearMenuItemStatusListView.Size = new System.Drawing.Size(82, 22);
            this.ClearMenuItemStatusListView.Text = "Clear";
            this.ClearMenuItemStatusListView.Click += new System.EventHandler(this.ClearMenuItemStatusListView_Click);
            // 
            // SaveMenuItemStatusListView
            // 
            this.SaveMenuItemStatusListView.Name = "SaveMenuItemStatusListView";
            this.SaveMenuItemStatusListView.Size = new System.Drawing.Size(82, 22);
            this.SaveMenuItemStatusListView.Text = "Save";
            this.SaveMenuItemStatusListView.Click += new System.EventHandler(this.SaveMenuItemStatusListView_Click);
            // 
            // tabPage2
            // 
            this.tabPage2.Controls.Add(this.listView2);
            this.tabPage2.Location = new System.Drawing.Point(4, 22);
            this.tabPage2.Name = "tabPage2";
            this.tabPage2.Size = new System.Drawing.Size(708, 141);
            this.tabPage2.TabIndex = 1;
            this.tabPage2.Text = "Completed Workflows";
            this.tabPage2.UseVisualStyleBackColor = true;
            // 
            // listView2
            // 
            this.listView2.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeader3,
            this.columnHeader4,
            this.columnHeader5});
            this.listView2.Dock = System.Windows.Forms.DockStyle.Fill;
            this.listView2.FullRowSelect = true;
            this.listView2.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
            this.listView2.Location = new System.Drawing.Point(0, 0);
            this.listView2.MultiSelect = false;
            this.listView2.Name = "listView2";
            this.listView2.Size = new System.Drawing.Size(708, 141);
            this.listView2.TabIndex = 1;
            this.listView2.UseCompatibleStateImageBehavior = false;
            this.listView2.View = System.Windows.Forms.View.Details;
            this.listView2.DoubleClick += new System.EventHandler(this.listView2_DoubleClick);
            // 
            // columnHeader3
            // 
            this.columnHeader3.Text = "Workflow Type";
            this.columnHeader3.Width = 125;
            // 
            // columnHeader4
            // 
            this.columnHeader4.Text = "Status";
            this.columnHeader4.Width = 100;
            // 
            // columnHeader5
            // 
            this.columnHeader5.Text = "Event Log";
            this.columnHeader5.Width = 375;
            // 
            // tabPage3
            // 
            this.tabPage3.Controls.Add(this.listView1);
            this.tabPage3.Location = new System.Drawing.Point(4, 22);
            this.tabPage3.Name = "tabPage3";
            this.tabPage3.Size = new System.Drawing.Size(708, 141);
            this.tabPage3.TabIndex = 2;
            this.tabPage3.Text = "Previous Events";
            this.tabPage3.UseVisualStyleBackColor = true;
            // 
            // listView1
            // 
            this.listView1.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeader1,
            this.columnHeader2});
            this.listView1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.listView1.FullRowSelect = true;
            this.listView1.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
            this.listView1.Location = new System.Drawing.Point(0, 0);
            this.listView1.MultiSelect = false;
            this.listView1.Name = "listView1";
            this.listView1.Size = new System.Drawing.Size(708, 141);
            this.listView1.TabIndex = 1;
            this.listView1.UseCompatibleStateImageBehavior = false;
            this.listView1.View = System.Windows.Forms.View.Details;
            // 
            // columnHeader1
            // 
            this.columnHeader1.Text = "Event";
            this.columnHeader1.Width = 125;
            // 
            // columnHeader2
            // 
            this.columnHeader2.Text = "Status";
            this.columnHeader2.Width = 650;
            // 
            // menuStripMain
            // 
            this.menuStripMain.Dock = System.Windows.Forms.DockStyle.None;
            this.menuStripMain.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.fileToolStripMenuItem,
            this.WorkflowsToolStripMenuItem,
            this.ViewToolStripMenuItem,
            this.ToolsToolStripMenuItem,
            this.CommandsToolStripMenuItem,
            this.scanningToolStripMenuItem,
            this.helpToolStripMenuItem});
            this.menuStripMain.Location = new System.Drawing.Point(0, 0);
            this.menuStripMain.Name = "menuStripMain";
            this.menuStripMain.Size = new System.Drawing.Size(718, 24);
            this.menuStripMain.TabIndex = 0;
            this.menuStripMain.Text = "menuStripMain";
            // 
            // fileToolStripMenuItem
            // 
            this.fileToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.openToolStripMenuItem,
            this.toolStripSeparator,
            this.exitToolStripMenuItem});
            this.fileToolStripMenuItem.Name = "fileToolStripMenuItem";
            this.fileToolStripMenuItem.Size = new System.Drawing.Size(35, 20);
            this.fileToolStripMenuItem.Text = "&File";
            // 
            // openToolStripMenuItem
            // 
            this.openToolStripMenuItem.Enabled = false;
            this.openToolStripMenuItem.Image = ((System.Drawing.Image)(resources.GetObject("openToolStripMenuItem.Image")));
            this.openToolStripMenuItem.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.openToolStripMenuItem.Name = "openToolStripMenuItem";
            this.openToolStripMenuItem.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.O)));
            this.openToolStripMenuItem.Size = new System.Drawing.Size(140, 22);
            this.openToolStripMenuItem.Text = "&Open";
            // 
            // toolStripSeparator
            // 
            this.toolStripSeparator.Name = "toolStripSeparator";
            this.toolStripSeparator.Size = new System.Drawing.Size(137, 6);
            // 
            // exitToolStripMenuItem
            // 
            this.exitToolStripMenuItem.Name = "exitToolStripMenuItem";
            this.exitToolStripMenuItem.Size = new System.Drawing.Size(140, 22);
            this.exitToolStripMenuItem.Text = "E&xit";
            this.exitToolStripMenuItem.Click += new System.EventHandler(this.exitToolStripMenuItem_Click);
            // 
            // WorkflowsToolStripMenuItem
            // 
            this.WorkflowsToolStripMenuItem.DropDown = this.WorkflowsContextMenuStrip;
            this.WorkflowsToolStripMenuItem.Name = "WorkflowsToolStripMenuItem";
            this.WorkflowsToolStripMenuItem.Size = new System.Drawing.Size(69, 20);
            this.WorkflowsToolStripMenuItem.Text = "&Workflows";
            // 
            // WorkflowsContextMenuStrip
            // 
            this.WorkflowsContextMenuStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.APFAdjusterWorkflowMenuItem,
            this.AutoCalibrationWorkflowMenuItem,
            this.LaneCentersWorkflowMenuItem,
            this.FilterSettlingWorkflowMenuItem,
            this.FlatnessScanWorkflowMenuItem,
            this.PowerCycleWorkflowMenuItem,
            this.MeasureBackgroundWorkflowMenuItem,
            this.MeasureDarkNoiseToolStripMenuItem,
            this.FlatnessWorkflowMenuItem,
            this.MeasureOffsetsWorkflowMenuItem,
            this.measurePowerToolStripMenuItem,
            this.profileLEDTempToolStripMenuItem,
            this.readBottleBarcodeToolStripMenuItem,
            this.BarcodeReadWorkflowMenuItem,
            this.ScanFromCDFToolStripMenuItem,
            this.UpdatePositionsWorkflowMenuItem,
            this.uniformityTestToolStripMenuItem,
            this.zScanMultiToolStripMenuItem,
            this.ZScanWorkflowMenuItem,
            this.zScanQuartzToolStripMenuItem,
            this.zScanSteelToolStripMenuItem,
            this.ZStabilityWorkflowMenuItem});
            this.WorkflowsContextMenuStrip.Name = "WorkflowsContextMenuStrip";
            this.WorkflowsContextMenuStrip.OwnerItem = this.WorkflowsToolStripMenuItem;
            this.WorkflowsContextMenuStrip.ShowImageMargin = false;
            this.WorkflowsContextMenuStrip.Size = new System.Drawing.Size(197, 488);
            // 
            // APFAdjusterWorkflowMenuItem
            // 
            this.APFAdjusterWorkflowMenuItem.Name = "APFAdjusterWorkflowMenuItem";
            this.APFAdjusterWorkflowMenuItem.Size = new System.Drawing.Size(196, 22);
            this.APFAdjusterWorkflowMenuItem.Text = "APF Adjuster...";
            this.APFAdjusterWorkflowMenuItem.Click += new System.EventHandler(this.APFAdjusterWorkflowMenuItem_Click);
            // 
            // AutoCalibrationWorkflowMenuItem
            // 
            this.AutoCalibrationWorkflowMenuItem.Name = "AutoCalibrationWorkflowMenuItem";
            this.AutoCalibrationWorkflowMenuItem.ShortcutKeys = System.Windows.Forms.Keys.F11;
            this.AutoCalibrationWorkflowMenuItem.Size = new System.Drawing.Size(196, 22);
            this.AutoCalibrationWorkflowMenuItem.Text = "Auto Calibration...";
            this.AutoCalibrationWorkflowMenuItem.Click += new System.EventHandler(this.AutoCalibrationWorkflowMenuItem_Click);
            // 
            // LaneCentersWorkflowMenuItem
            // 
            this.LaneCentersWorkflowMenuItem.Name = "LaneCentersWorkflowMenuItem";
            this.LaneCentersWorkflowMenuItem.ShortcutKeys = System.Windows.Forms.Keys.F8;
            this.LaneCentersWorkflowMenuItem.Size = new System.Drawing.Size(196, 22);
            this.LaneCentersWorkflowMenuItem.Text = "Determine Lane Centers...";
            this.LaneCentersWorkflowMenuItem.Click += new System.EventHandler(this.LaneCentersWorkflowMenuItem_Click);
            // 
            // FilterSettlingWorkflowMenuItem
            // 
            this.FilterSettlingWorkflowMenuItem.Name = "FilterSettlingWorkflowMenuItem";
            this.FilterSettlingWorkflowMenuItem.Size = new System.Drawing.Size(196, 22);
            this.FilterSettlingWorkflowMenuItem.Text = "Filter Settling...";
            this.FilterSettlingWorkflowMenuItem.Click += new System.EventHandler(this.FilterSettlingWorkflowMenuItem_Click);
            // 
            // FlatnessScanWorkflowMenuItem
            // 
            this.FlatnessScanWorkflowMenuItem.Name = "FlatnessScanWorkflowMenuItem";
            this.FlatnessScanWorkflowMenuItem.Size = new System.Drawing.Size(196, 22);
            this.FlatnessScanWorkflowMenuItem.Text = "Flatness Scan...";
            this.FlatnessScanWorkflowMenuItem.Click += new System.EventHandler(this.FlatnessScanWorkflowMenuItem_Click);
            // 
            // PowerCycleWorkflowMenuItem
            // 
            this.PowerCycleWorkflowMenuItem.Name = "PowerCycleWorkflowMenuItem";
            this.PowerCycleWorkflowMenuItem.ShortcutKeys = System.Windows.Forms.Keys.F12;
            this.PowerCycleWorkflowMenuItem.Size = new System.Drawing.Size(196, 22);
            this.PowerCycleWorkflowMenuItem.Text = "Power Cycle...";
            this.PowerCycleWorkflowMenuItem.Click += new System.EventHandler(this.PowerCycleWorkflowMenuItem_Click);
            // 
            // MeasureBackgroundWorkflowMenuItem
            // 
            this.MeasureBackgroundWorkflowMenuItem.Name = "MeasureBackgroundWorkflowMenuItem";
            this.MeasureBackgroundWorkflowMenuItem.ShortcutKeys = System.Windows.Forms.Keys.F6;
            this.MeasureBackgroundWorkflowMenuItem.Size = new System.Drawing.Size(196, 22);
            this.MeasureBackgroundWorkflowMenuItem.Text = "Measure Background...";
            this.MeasureBackgroundWorkflowMenuItem.Click += new System.EventHandler(this.MeasureBackgroundWorkflowMenuItem_Click);
            // 
            // MeasureDarkNoiseToolStripMenuItem
            // 
            this.MeasureDarkNoiseToolStripMenuItem.Name = "MeasureDarkNoiseToolStripMenuItem";
            this.MeasureDarkNoiseToolStripMenuItem.Size = new System.Drawing.Size(196, 22);
            this.MeasureDarkNoiseToolStripMenuItem.Text = "Measure Dark Noise...";
            this.MeasureDarkNoiseToolStripMenuItem.Click += new System.EventHandler(this.MeasureDarkNoiseToolStripMenuItem_Click);
            // 
            // FlatnessWorkflowMenuItem
            // 
            this.FlatnessWorkflowMenuItem.Name = "FlatnessWorkflowMenuItem";
            this.FlatnessWorkflowMenuItem.ShortcutKeys = System.Windows.Forms.Keys.F3;
            this.FlatnessWorkflowMenuItem.Size = new System.Drawing.Size(196, 22);
            this.FlatnessWorkflowMenuItem.Text = "Measure Flatness...";
            this.FlatnessWorkflowMenuItem.Click += new System.EventHandler(this.FlatnessWorkflowMenuItem_Click);
            // 
            // MeasureOffsetsWorkflowMenuItem
            // 
            this.MeasureOffsetsWorkflowMenuItem.Name = "MeasureOffsetsWorkflowMenuItem";
            this.MeasureOffsetsWorkflowMenuItem.ShortcutKeys = System.Windows.Forms.Keys.F4;
            this.MeasureOffsetsWorkflowMenuItem.Size = new System.Drawing.Size(196, 22);
            this.MeasureOffsetsWorkflowMenuItem.Text = "Measure Offsets...";
            this.MeasureOffsetsWorkflowMenuItem.Click += new System.EventHandler(this.MeasureOffsetsWorkflowMenuItem_Click);
            // 
            // measurePowerToolStripMenuItem
            // 
            this.measurePowerToolStripMenuItem.Name = "measurePowerToolStripMenuItem";
            this.measurePowerToolStripMenuItem.Size = new System.Drawing.Size(196, 22);
            this.measurePowerToolStripMenuItem.Text = "Measure Power...";
            this.measurePowerToolStripMenuItem.Click += new System.EventHandler(this.measurePowerToolStripMenuItem_Click);
            // 
            // profileLEDTempToolStripMenuItem
            // 
            this.profileLEDTempToolStripMenuItem.Name = "profileLEDTempToolStripMenuItem";
            this.profileLEDTempToolStripMenuItem.Size = new System.Drawing.Size(196, 22);
            this.profileLEDTempToolStripMenuItem.Text = "Profile LED Temp...";
            this.profileLEDTempToolStripMenuItem.Click += new System.EventHandler(this.profileLEDTempToolStripMenuItem_Click);
            // 
            // readBottleBarcodeToolStripMenuItem
            // 
            this.readBottleBarcodeToolStripMenuItem.Name = "readBottleBarcodeToolStripMenuItem";
            this.readBottleBarcodeToolStripMenuItem.Size = new System.Drawing.Size(196, 22);
            this.readBottleBarcodeToolStripMenuItem.Text = "Read Bottle Barcode...";
            this.readBottleBarcodeToolStripMenuItem.Click += new System.EventHandler(this.readBottleBarcodeToolStripMenuItem_Click);
            // 
            // BarcodeReadWorkflowMenuItem
            // 
            this.BarcodeReadWorkflowMenuItem.Name = "BarcodeReadWorkflowMenuItem";
            this.BarcodeReadWorkflowMenuItem.Size = new System.Drawing.Size(196, 22);
            this.BarcodeReadWorkflowMenuItem.Text = "Read Card Barcode...";
            this.BarcodeReadWorkflowMenuItem.Click += new System.EventHandler(this.BarcodeReadWorkflowMenuItem_Click);
            // 
            // ScanFromCDFToolStripMenuItem
            // 
            this.ScanFromCDFToolStripMenuItem.Name = "ScanFromCDFToolStripMenuItem";
            this.ScanFromCDFToolStripMenuItem.ShortcutKeys = System.Windows.Forms.Keys.F9;
            this.ScanFromCDFToolStripMenuItem.Size = new System.Drawing.Size(196, 22);
            this.ScanFromCDFToolStripMenuItem.Text = "Scan from CDF...";
            this.ScanFromCDFToolStripMenuItem.Click += new System.EventHandler(this.ScanFromCDFWorkflowMenuItem_Click);
            // 
            // UpdatePositionsWorkflowMenuItem
            // 
            this.UpdatePositionsWorkflowMenuItem.Name = "UpdatePositionsWorkflowMenuItem";
            this.UpdatePositionsWorkflowMenuItem.ShortcutKeys = System.Windows.Forms.Keys.F2;
            this.UpdatePositionsWorkflowMenuItem.Size = new System.Drawing.Size(196, 22);
            this.UpdatePositionsWorkflowMenuItem.Text = "Update Positions...";
            this.UpdatePositionsWorkflowMenuItem.Click += new System.EventHandler(this.UpdatePositionsWorkflowMenuItem_Click);
            // 
            // uniformityTestToolStripMenuItem
            // 
            this.uniformityTestToolStripMenuItem.Name = "uniformityTestToolStripMenuItem";
            this.uniformityTestToolStripMenuItem.Size = new System.Drawing.Size(196, 22);
            this.uniformityTestToolStripMenuItem.Text = "Uniformity Test...";
            this.uniformityTestToolStripMenuItem.Click += new System.EventHandler(this.uniformityTestToolStripMenuItem_Click);
            // 
            // zScanMultiToolStripMenuItem
            // 
            this.zScanMultiToolStripMenuItem.Name = "zScanMultiToolStripMenuItem";
            this.zScanMultiToolStripMenuItem.Size = new System.Drawing.Size(196, 22);
            this.zScanMultiToolStripMenuItem.Text = "ZScan Multi-chn...";
            this.zScanMultiToolStripMenuItem.Click += new System.EventHandler(this.zScanMultiToolStripMenuItem_Click);
            // 
            // ZScanWorkflowMenuItem
            // 
            this.ZScanWorkflowMenuItem.Name = "ZScanWorkflowMenuItem";
            this.ZScanWorkflowMenuItem.ShortcutKeys = System.Windows.Forms.Keys.F10;
            this.ZScanWorkflowMenuItem.Size = new System.Drawing.Size(196, 22);
            this.ZScanWorkflowMenuItem.Text = "ZScan Single-chn...";
            this.ZScanWorkflowMenuItem.Click += new System.EventHandler(this.ZScanWorkflowMenuItem_Click);
            // 
            // zScanQuartzToolStripMenuItem
            // 
            this.zScanQuartzToolStripMenuItem.Name = "zScanQuartzToolStripMenuItem";
            this.zScanQuartzToolStripMenuItem.Size = new System.Drawing.Size(196, 22);
            this.zScanQuartzToolStripMenuItem.Text = "ZScan Quartz...";
            this.zScanQuartzToolStripMenuItem.Click += new System.EventHandler(this.zScanQuartzToolStripMenuItem_Click);
            // 
            // zScanSteelToolStripMenuItem
            // 
            this.zScanSteelToolStripMenuItem.Name = "zScanSteelToolStripMenuItem";
            this.zScanSteelToolStripMenuItem.Size = new System.Drawing.Size(196, 22);
            this.zScanSteelToolStripMenuItem.Text = "ZScan Steel...";
            this.zScanSteelToolStripMenuItem.Click += new System.EventHandler(this.zScanSteelToolStripMenuItem_Click);
            // 
            // ZStabilityWorkflowMenuItem
            // 
            this.ZStabilityWorkflowMenuItem.Name = "ZStabilityWorkflowMenuItem";
            this.ZStabilityWorkflowMenuItem.Size = new System.Drawing.Size(196, 22);
            this.ZStabilityWorkflowMenuItem.Text = "ZStability...";
            this.ZStabilityWorkflowMenuItem.Click += new System.EventHandler(this.ZStabilityWorkflowMenuItem_Click);
            // 
            // ViewToolStripMenuItem
            // 
            this.ViewToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.StatusWindowViewMenuItem,
            this.imageInfoWindowToolStripMenuItem,
            this.showImagesMenuItem,
            this.toolStripSeparator3,
            this.clearStatusWindowToolStripMenuItem});
            this.ViewToolStripMenuItem.Name = "ViewToolStripMenuItem";
            this.ViewToolStripMenuItem.Size = new System.Drawing.Size(41, 20);
            this.ViewToolStripMenuItem.Text = "&View";
            // 
            // StatusWindowViewMenuItem
            // 
            this.StatusWindowViewMenuItem.Checked = true;
            this.StatusWindowViewMenuItem.CheckOnClick = true;
            this.StatusWindowViewMenuItem.CheckState = System.Windows.Forms.CheckState.Checked;
            this.StatusWindowViewMenuItem.Name = "StatusWindowViewMenuItem";
            this.StatusWindowViewMenuItem.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.S)));
            this.StatusWindowViewMenuItem.Size = new System.Drawing.Size(204, 22);
            this.StatusWindowViewMenuItem.Text = "Status Window";
            this.StatusWindowViewMenuItem.Click += new System.EventHandler(this.StatusWindowViewMenuItem_Click);
            // 
            // imageInfoWindowToolStripMenuItem
            // 
            this.imageInfoWindowToolStripMenuItem.Checked = true;
            this.imageInfoWindowToolStripMenuItem.CheckOnClick = true;
            this.imageInfoWindowToolStripMenuItem.CheckState = System.Windows.Forms.CheckState.Checked;
            this.imageInfoWindowToolStripMenuItem.Name = "imageInfoWindowToolStripMenuItem";
            this.imageInfoWindowToolStripMenuItem.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.I)));
            this.imageInfoWindowToolStripMenuItem.Size = new System.Drawing.Size(204, 22);
            this.imageInfoWindowToolStripMenuItem.Text = "Image Info Window";
            this.imageInfoWindowToolStripMenuItem.Click += new System.EventHandler(this.imageInfoWindowToolStripMenuItem_Click);
            // 
            // showImagesMenuItem
            // 
            this.showImagesMenuItem.Checked = true;
            this.showImagesMenuItem.CheckOnClick = true;
            this.showImagesMenuItem.CheckState = System.Windows.Forms.CheckState.Checked;
            this.showImagesMenuItem.Name = "showImagesMenuItem";
            this.showImagesMenuItem.ShortcutKeys = ((System.Windows.Forms.Keys)(((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.Shift) 
            | System.Windows.Forms.Keys.I)));
            this.showImagesMenuItem.Size = new System.Drawing.Size(204, 22);
            this.showImagesMenuItem.Text = "Images";
            this.showImagesMenuItem.Click += new System.EventHandler(this.showImagesMenuItem_Click);
            // 
            // toolStripSeparator3
            // 
            this.toolStripSeparator3.Name = "toolStripSeparator3";
            this.toolStripSeparator3.Size = new System.Drawing.Size(201, 6);
            // 
            // clearStatusWindowToolStripMenuItem
            // 
            this.clearStatusWindowToolStripMenuItem.Name = "clearStatusWindowToolStripMenuItem";
            this.clearStatusWindowToolStripMenuItem.Size = new System.Drawing.Size(204, 22);
            this.clearStatusWindowToolStripMenuItem.Text = "Clear Status Window";
            this.clearStatusWindowToolStripMenuItem.Click += new System.EventHandler(this.clearStatusWindowToolStripMenuItem_Click);
            // 
            // ToolsToolStripMenuItem
            // 
            this.ToolsToolStripMenuItem.DropDown = this.ToolsContextMenuStrip;
            this.ToolsToolStripMenuItem.Name = "ToolsToolStripMenuItem";
            this.ToolsToolStripMenuItem.Size = new System.Drawing.Size(44, 20);
            this.ToolsToolStripMenuItem.Text = "&Tools";
            // 
            // ToolsContextMenuStrip
            // 
            this.ToolsContextMenuStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.ConfigurationToolsMenuItem,
            this.SearchEmbeddedLogsToolsMenuItem,
            this.RestoreDefaultApfToolsMenuItem});
            this.ToolsContextMenuStrip.Name = "ToolsContextMenuStrip";
            this.ToolsContextMenuStrip.ShowImageMargin = false;
            this.ToolsContextMenuStrip.Size = new System.Drawing.Size(211, 70);
            // 
            // ConfigurationToolsMenuItem
            // 
            this.ConfigurationToolsMenuItem.Name = "ConfigurationToolsMenuItem";
            this.ConfigurationToolsMenuItem.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.G)));
            this.ConfigurationToolsMenuItem.Size = new System.Drawing.Size(210, 22);
            this.ConfigurationToolsMenuItem.Text = "Configuration...";
            this.ConfigurationToolsMenuItem.Click += new System.EventHandler(this.ConfigurationToolsMenuItem_Click);
            // 
            // SearchEmbeddedLogsToolsMenuItem
            // 
            this.SearchEmbeddedLogsToolsMenuItem.Name = "SearchEmbeddedLogsToolsMenuItem";
            this.SearchEmbeddedLogsToolsMenuItem.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.F)));
            this.SearchEmbeddedLogsToolsMenuItem.Size = new System.Drawing.Size(210, 22);
            this.SearchEmbeddedLogsToolsMenuItem.Text = "Search Embedded Logs...";
            this.SearchEmbeddedLogsToolsMenuItem.Click += new System.EventHandler(this.SearchEmbeddedLogsToolsMenuItem_Click);
            // 
            // RestoreDefaultApfToolsMenuItem
            // 
            this.RestoreDefaultApfToolsMenuItem.Name = "RestoreDefaultApfToolsMenuItem";
            this.RestoreDefaultApfToolsMenuItem.Size = new System.Drawing.Size(210, 22);
            this.RestoreDefaultApfToolsMenuItem.Text = "Restore Default n6_vDV1.apf...";
            this.RestoreDefaultApfToolsMenuItem.Click += new System.EventHandler(this.RestoreDefaultApfToolsMenuItem_Click);
            // 
            // CommandsToolStripMenuItem
            // 
            this.CommandsToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.commandWindowToolStripMenuItem,
            this.moveToLoadPositionToolStripMenuItem,
            this.toggleLogoLEDToolStripMenuItem,
            this.debugOpenDrawerToolStripMenuItem,
            this.debugClaseDrawerToolStripMenuItem});
            this.CommandsToolStripMenuItem.Name = "CommandsToolStripMenuItem";
            this.CommandsToolStripMenuItem.Size = new System.Drawing.Size(71, 20);
            this.CommandsToolStripMenuItem.Text = "&Commands";
            // 
            // commandWindowToolStripMenuItem
            // 
            this.commandWindowToolStripMenuItem.Name = "commandWindowToolStripMenuItem";
            this.commandWindowToolStripMenuItem.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.J)));
            this.commandWindowToolStripMenuItem.Size = new System.Drawing.Size(216, 22);
            this.commandWindowToolStripMenuItem.Text = "Command Window...";
            this.commandWindowToolStripMenuItem.Click += new System.EventHandler(this.CmdWindowToolsMenuItem_Click);
            // 
            // moveToLoadPositionToolStripMenuItem
            // 
            this.moveToLoadPositionToolStripMenuItem.Name = "moveToLoadPositionToolStripMenuItem";
            this.moveToLoadPositionToolStripMenuItem.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.L)));
            this.moveToLoadPositionToolStripMenuItem.Size = new System.Drawing.Size(216, 22);
            this.moveToLoadPositionToolStripMenuItem.Text = "Move to Load position";
            this.moveToLoadPositionToolStripMenuItem.Click += new System.EventHandler(this.MoveToLoadPositionToolStripMenuItem_Click);
            // 
            // debugOpenDrawerToolStripMenuItem
            // 
            this.debugOpenDrawerToolStripMenuItem.Name = "debugOpenDrawerToolStripMenuItem";
            this.debugOpenDrawerToolStripMenuItem.Size = new System.Drawing.Size(216, 22);
            this.debugOpenDrawerToolStripMenuItem.Text = "Open drawer...";
            this.debugOpenDrawerToolStripMenuItem.Click += new System.EventHandler(this.OpenDrawerToolStripMenuItem_Click);
            // 
            // debugClaseDrawerToolStripMenuItem
            // 
            this.debugClaseDrawerToolStripMenuItem.Name = "debugClaseDrawerToolStripMenuItem";
            this.debugClaseDrawerToolStripMenuItem.Size = new System.Drawing.Size(216, 22);
            this.debugClaseDrawerToolStripMenuItem.Text = "Close drawer...";
            this.debugClaseDrawerToolStripMenuItem.Click += new System.EventHandler(this.CloseDrawerToolStripMenuItem_Click);
            // 
            // scanningToolStripMenuItem
            // 
            this.scanningToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.pauseToolStripMenuItem});
            this.scanningToolStripMenuItem.Enabled = false;
            this.scanningToolStripMenuItem.Name = "scanningToolStripMenuItem";
            this.scanningToolStripMenuItem.Size = new System.Drawing.Size(62, 20);
            this.scanningToolStripMenuItem.Text = "Scanning";
            // 
            // pauseToolStripMenuItem
            // 
            this.pauseToolStripMenuItem.Name = "pauseToolStripMenuItem";
            this.pauseToolStripMenuItem.Size = new System.Drawing.Size(115, 22);
            this.pauseToolStripMenuItem.Text = "Pause...";
            this.pauseToolStripMenuItem.Click += new System.EventHandler(this.pauseToolStripMenuItem_Click);
            // 
            // helpToolStripMenuItem
            // 
            this.helpToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.AboutHelpMenuItem});
            this.helpToolStripMenuItem.Name = "helpToolStripMenuItem";
            this.helpToolStripMenuItem.Size = new System.Drawing.Size(40, 20);
            this.helpToolStripMenuItem.Text = "&Help";
            // 
            // AboutHelpMenuItem
            // 
            this.AboutHelpMenuItem.Name = "AboutHelpMenuItem";
            this.AboutHelpMenuItem.Size = new System.Drawing.Size(115, 22);
            this.AboutHelpMenuItem.Text = "&About...";
            this.AboutHelpMenuItem.Click += new System.EventHandler(this.AboutHelpMenuItem_Click);
            // 
            // toggleLogoLEDToolStripMenuItem
            // 
            this.toggleLogoLEDToolStripMenuItem.Name = "toggleLogoLEDToolStripMenuItem";
            this.toggleLogoLEDToolStripMenuItem.Size = new System.Drawing.Size(216, 22);
            this.toggleLogoLEDToolStripMenuItem.Text = "Toggle Logo LED";
            this.toggleLogoLEDToolStripMenuItem.Click += new System.EventHandler(this.toggleLogoLEDToolStripMenuItem_Click);
            // 
            // MainForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(718, 704);
            this.Controls.Add(this.toolStripContainerMain);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.KeyPreview = true;
            this.Name = "MainForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "NDA Service Tool";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.MainForm_FormClosing);
            this.Load += new System.EventHandler(this.MainForm_Load);
            this.KeyUp += new System.Windows.Forms.KeyEventHandler(this.MainForm_KeyUp);
            this.toolStripContainerMain.BottomToolStripPanel.ResumeLayout(false);
            this.toolStripContainerMain.BottomToolStripPanel.PerformLayout();
            this.toolStripContainerMain.ContentPanel.ResumeLayout(false);
            this.toolStripContainerMain.TopToolStripPanel.ResumeLayout(false);
            this.toolStripContainerMain.TopToolStripPanel.PerformLayout();
            this.toolStripContainerMain.ResumeLayout(false);
            this.toolStripContainerMain.PerformLayout();
            this.statusStripMain.ResumeLayout(false);
            this.statusStripMain.PerformLayout();
            this.splitContainerBase.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.splitContainerBase)).EndInit();
            this.splitContainerBase.ResumeLayout(false);
            this.tabControl1.ResumeLayout(false);
            this.tabPage1.ResumeLayout(false);
            this.StatusListViewContextMenu.ResumeLayout(false);
            this.tabPage2.ResumeLayout(false);
            this.tabPage3.ResumeLayout(false);
            this.menuStripMain.ResumeLayout(false);
            this.menuStripMain.PerformLayout();
            this.WorkflowsContextMenuStrip.ResumeLayout(false);
            this.ToolsContextMenuStrip.ResumeLayout(false);
            this.ResumeLayout(false);

        }
        #endregion

        #region Data Members
        private System.Windows.Forms.ToolStripContainer toolStripContainerMain;
        private System.Windows.Forms.SplitContainer splitContainerBase;
        private System.Windows.Forms.MenuStrip menuStripMain;
        private System.Windows.Forms.ToolStripMenuItem fileToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem openToolStripMenuItem;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator;
        private System.Windows.Forms.ToolStripMenuItem exitToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem helpToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem AboutHelpMenuItem;
        private System.Windows.Forms.ToolStripMenuItem ToolsToolStripMenuItem;
        private System.Windows.Forms.ContextMenuStrip ToolsContextMenuStrip;
        private System.Windows.Forms.ToolStripMenuItem ConfigurationToolsMenuItem;
        private System.Windows.Forms.ToolStripMenuItem SearchEmbeddedLogsToolsMenuItem;
		private System.Windows.Forms.ToolStripMenuItem RestoreDefaultApfToolsMenuItem;
        private System.Windows.Forms.ContextMenuStrip WorkflowsContextMenuStrip;
        private System.Windows.Forms.ToolStripMenuItem WorkflowsToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem APFAdjusterWorkflowMenuItem;
        private System.Windows.Forms.ToolStripMenuItem AutoCalibrationWorkflowMenuItem;
        private System.Windows.Forms.ToolStripMenuItem BarcodeReadWorkflowMenuItem;
        private System.Windows.Forms.ToolStripMenuItem FilterSettlingWorkflowMenuItem;
        private System.Windows.Forms.ToolStripMenuItem FlatnessWorkflowMenuItem;
        private System.Windows.Forms.ToolStripMenuItem FlatnessScanWorkflowMenuItem;
        private System.Windows.Forms.ToolStripMenuItem LaneCentersWorkflowMenuItem;
        private System.Windows.Forms.ToolStripMenuItem MeasureBackgroundWorkflowMenuItem;
		private System.Windows.Forms.ToolStripMenuItem MeasureDarkNoiseToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem MeasureOffsetsWorkflowMenuItem;
        private System.Windows.Forms.ToolStripMenuItem PowerCycleWorkflowMenuItem;
        private System.Windows.Forms.ToolStripMenuItem ScanFromCDFToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem uniformityTestToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem UpdatePositionsWorkflowMenuItem;
        private System.Windows.Forms.ToolStripMenuItem ZScanWorkflowMenuItem;
        private System.Windows.Forms.ToolStripMenuItem ZStabilityWorkflowMenuItem;
        private System.Windows.Forms.ListView StatusListView;
        private System.Windows.Forms.ColumnHeader StatusColumn;
        private System.Windows.Forms.ToolStripMenuItem ViewToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem StatusWindowViewMenuItem;
        private System.Windows.Forms.ContextMenuStrip StatusListViewContextMenu;
        private System.Windows.Forms.ToolStripMenuItem ClearMenuItemStatusListView;
        private System.Windows.Forms.ColumnHeader EventNameColumn;
        private System.Windows.Forms.StatusStrip statusStripMain;
        private System.Windows.Forms.ToolStripMenuItem SaveMenuItemStatusListView;
        private System.Windows.Forms.ToolStripProgressBar StatusProgressBar;
        private System.Windows.Forms.ToolStripStatusLabel TimeStatusLabel;
        private System.Windows.Forms.ToolStripStatusLabel ProgressStatusLabel;
        private System.Windows.Forms.ToolStripMenuItem imageInfoWindowToolStripMenuItem;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator3;
        private System.Windows.Forms.ToolStripMenuItem clearStatusWindowToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem CommandsToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem moveToLoadPositionToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem commandWindowToolStripMenuItem;
        private System.Windows.Forms.TabControl tabControl1;
        private System.Windows.Forms.TabPage tabPage1;
        private System.Windows.Forms.TabPage tabPage2;
        private System.Windows.Forms.ListView listView2;
        private System.Windows.Forms.ColumnHeader columnHeader3;
        private System.Windows.Forms.ColumnHeader columnHeader4;
        private System.Windows.Forms.TabPage tabPage3;
        private System.Windows.Forms.ListView listView1;
        private System.Windows.Forms.ColumnHeader columnHeader1;
        private System.Windows.Forms.ColumnHeader columnHeader2;
        private System.Windows.Forms.ColumnHeader columnHeader5;
        private System.Windows.Forms.ToolStripMenuItem freezeToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem scanningToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem pauseToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem showImagesMenuItem;
        private System.Windows.Forms.ToolStripMenuItem zScanMultiToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem debugOpenDrawerToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem debugClaseDrawerToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem readBottleBarcodeToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem zScanQuartzToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem profileLEDTempToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem measurePowerToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem zScanSteelToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem toggleLogoLEDToolStripMenuItem;
        #endregion
    }
}
