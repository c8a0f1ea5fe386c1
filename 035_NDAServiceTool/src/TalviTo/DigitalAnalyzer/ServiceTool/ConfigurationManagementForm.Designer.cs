namespace TalviTo.DigitalAnalyzer.ServiceTool
{
    partial class ConfigurationManagementForm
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

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ConfigurationManagementForm));
            this.SplitContainerMain = new System.Windows.Forms.SplitContainer();
            this.ConfigurationTreeView = new System.Windows.Forms.TreeView();
            this.ConfigurationListView = new ConfigurationListView();
            this.colName = new System.Windows.Forms.ColumnHeader();
            this.colValue = new System.Windows.Forms.ColumnHeader();
            this.colValueNew = new System.Windows.Forms.ColumnHeader();
            this.toolStripContainer1 = new System.Windows.Forms.ToolStripContainer();
            this.toolStrip1 = new System.Windows.Forms.ToolStrip();
            this.ApplyConfigButton = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.UndoConfigButton = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
            this.CancelAllConfigButton = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator3 = new System.Windows.Forms.ToolStripSeparator();
            this.BackupConfigButton = new System.Windows.Forms.ToolStripButton();
            this.ConfigTextBox = new System.Windows.Forms.ToolStripTextBox();
            this.toolStripSeparator4 = new System.Windows.Forms.ToolStripSeparator();
            this.RestoreConfigButton = new System.Windows.Forms.ToolStripButton();
            this.ConfigComboBox = new System.Windows.Forms.ToolStripComboBox();
            this.statusStrip1 = new System.Windows.Forms.StatusStrip();
            this.toolStripStatusLabel1 = new System.Windows.Forms.ToolStripStatusLabel();
            ((System.ComponentModel.ISupportInitialize)(this.SplitContainerMain)).BeginInit();
            this.SplitContainerMain.Panel1.SuspendLayout();
            this.SplitContainerMain.Panel2.SuspendLayout();
            this.SplitContainerMain.SuspendLayout();
            this.toolStripContainer1.ContentPanel.SuspendLayout();
            this.toolStripContainer1.TopToolStripPanel.SuspendLayout();
            this.toolStripContainer1.SuspendLayout();
            this.toolStrip1.SuspendLayout();
            this.statusStrip1.SuspendLayout();
            this.SuspendLayout();
            // 
            // SplitContainerMain
            // 
            this.SplitContainerMain.Dock = System.Windows.Forms.DockStyle.Fill;
            this.SplitContainerMain.Location = new System.Drawing.Point(0, 0);
            this.SplitContainerMain.Margin = new System.Windows.Forms.Padding(4, 4, 4, 4);
            this.SplitContainerMain.Name = "SplitContainerMain";
            // 
            // SplitContainerMain.Panel1
            // 
            this.SplitContainerMain.Panel1.Controls.Add(this.ConfigurationTreeView);
            // 
            // SplitContainerMain.Panel2
            // 
            this.SplitContainerMain.Panel2.Controls.Add(this.ConfigurationListView);
            this.SplitContainerMain.Size = new System.Drawing.Size(1056, 652);
            this.SplitContainerMain.SplitterDistance = 272;
            this.SplitContainerMain.SplitterWidth = 5;
            this.SplitContainerMain.TabIndex = 0;
            this.SplitContainerMain.TabStop = false;
            // 
            // ConfigurationTreeView
            // 
            this.ConfigurationTreeView.Dock = System.Windows.Forms.DockStyle.Fill;
            this.ConfigurationTreeView.Font = new System.Drawing.Font("Miriam", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(177)));
            this.ConfigurationTreeView.ForeColor = System.Drawing.Color.Black;
            this.ConfigurationTreeView.Location = new System.Drawing.Point(0, 0);
            this.ConfigurationTreeView.Margin = new System.Windows.Forms.Padding(4, 4, 4, 4);
            this.ConfigurationTreeView.Name = "ConfigurationTreeView";
            this.ConfigurationTreeView.Size = new System.Drawing.Size(272, 652);
            this.ConfigurationTreeView.TabIndex = 0;
            this.ConfigurationTreeView.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.ConfigurationTreeView_AfterSelect);
            this.ConfigurationTreeView.MouseDown += new System.Windows.Forms.MouseEventHandler(this.ConfigurationTreeView_MouseDown);
            // 
            // ConfigurationListView
            // 
            this.ConfigurationListView.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.colName,
            this.colValue,
            this.colValueNew});
            this.ConfigurationListView.Dock = System.Windows.Forms.DockStyle.Fill;
            this.ConfigurationListView.Font = new System.Drawing.Font("Miriam", 12F);
            this.ConfigurationListView.ForeColor = System.Drawing.Color.Black;
            this.ConfigurationListView.FullRowSelect = true;
            this.ConfigurationListView.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
            this.ConfigurationListView.IsWorkflowOptions = true;
            this.ConfigurationListView.Location = new System.Drawing.Point(0, 0);
            this.ConfigurationListView.Margin = new System.Windows.Forms.Padding(4, 4, 4, 4);
            this.ConfigurationListView.MultiSelect = false;
            this.ConfigurationListView.Name = "ConfigurationListView";
            this.ConfigurationListView.OwnerDraw = true;
            this.ConfigurationListView.Size = new System.Drawing.Size(779, 652);
            this.ConfigurationListView.Sorting = System.Windows.Forms.SortOrder.Ascending;
            this.ConfigurationListView.TabIndex = 0;
            this.ConfigurationListView.UseCompatibleStateImageBehavior = false;
            this.ConfigurationListView.View = System.Windows.Forms.View.Details;
            this.ConfigurationListView.NanoItemChanged += new System.EventHandler(this.ConfigurationListView_NanoItemChanged);
            this.ConfigurationListView.NanoStatusChanged += new NanoStatusChangedEventHandler(this.ConfigurationListView_NanoStatusChanged);
            // 
            // colName
            // 
            this.colName.Text = "Name";
            this.colName.Width = 200;
            // 
            // colValue
            // 
            this.colValue.Text = "Current Value";
            this.colValue.Width = 152;
            // 
            // colValueNew
            // 
            this.colValueNew.Text = "New Value";
            this.colValueNew.Width = 151;
            // 
            // toolStripContainer1
            // 
            this.toolStripContainer1.BottomToolStripPanelVisible = false;
            // 
            // toolStripContainer1.ContentPanel
            // 
            this.toolStripContainer1.ContentPanel.Controls.Add(this.SplitContainerMain);
            this.toolStripContainer1.ContentPanel.Controls.Add(this.statusStrip1);
            this.toolStripContainer1.ContentPanel.Margin = new System.Windows.Forms.Padding(4, 4, 4, 4);
            this.toolStripContainer1.ContentPanel.Size = new System.Drawing.Size(1056, 674);
            this.toolStripContainer1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.toolStripContainer1.LeftToolStripPanelVisible = false;
            this.toolStripContainer1.Location = new System.Drawing.Point(0, 0);
            this.toolStripContainer1.Margin = new System.Windows.Forms.Padding(4, 4, 4, 4);
            this.toolStripContainer1.Name = "toolStripContainer1";
            this.toolStripContainer1.RightToolStripPanelVisible = false;
            this.toolStripContainer1.Size = new System.Drawing.Size(1056, 705);
            this.toolStripContainer1.TabIndex = 1;
            this.toolStripContainer1.Text = "toolStripContainer1";
            // 
            // toolStripContainer1.TopToolStripPanel
            // 
            this.toolStripContainer1.TopToolStripPanel.Controls.Add(this.toolStrip1);
            // 
            // toolStrip1
            // 
            this.toolStrip1.Dock = System.Windows.Forms.DockStyle.None;
            this.toolStrip1.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
            this.toolStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.ApplyConfigButton,
            this.toolStripSeparator1,
            this.UndoConfigButton,
            this.toolStripSeparator2,
            this.CancelAllConfigButton,
            this.toolStripSeparator3,
            this.BackupConfigButton,
            this.ConfigTextBox,
            this.toolStripSeparator4,
            this.RestoreConfigButton,
            this.ConfigComboBox});
            this.toolStrip1.Location = new System.Drawing.Point(3, 0);
            this.toolStrip1.Name = "toolStrip1";
            this.toolStrip1.Size = new System.Drawing.Size(784, 31);
            this.toolStrip1.TabIndex = 0;
            // 
            // ApplyConfigButton
            // 
            this.ApplyConfigButton.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(102)))), ((int)(((byte)(102)))), ((int)(((byte)(102)))));
            this.ApplyConfigButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.ApplyConfigButton.Font = new System.Drawing.Font("Miriam", 14.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(177)));
            this.ApplyConfigButton.ForeColor = System.Drawing.Color.White;
            this.ApplyConfigButton.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.ApplyConfigButton.Name = "ApplyConfigButton";
            this.ApplyConfigButton.Size = new System.Drawing.Size(68, 28);
            this.ApplyConfigButton.Text = "Apply";
            this.ApplyConfigButton.Click += new System.EventHandler(this.ApplyConfigButton_Click);
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new System.Drawing.Size(6, 31);
            // 
            // UndoConfigButton
            // 
            this.UndoConfigButton.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(102)))), ((int)(((byte)(102)))), ((int)(((byte)(102)))));
            this.UndoConfigButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.UndoConfigButton.Font = new System.Drawing.Font("Miriam", 14.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(177)));
            this.UndoConfigButton.ForeColor = System.Drawing.Color.White;
            this.UndoConfigButton.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.UndoConfigButton.Name = "UndoConfigButton";
            this.UndoConfigButton.Size = new System.Drawing.Size(66, 28);
            this.UndoConfigButton.Text = "Undo";
            this.UndoConfigButton.Click += new System.EventHandler(this.UndoConfigButton_Click);
            // 
            // toolStripSeparator2
            // 
            this.toolStripSeparator2.Name = "toolStripSeparator2";
            this.toolStripSeparator2.Size = new System.Drawing.Size(6, 31);
            // 
            // CancelAllConfigButton
            // 
            this.CancelAllConfigButton.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(102)))), ((int)(((byte)(102)))), ((int)(((byte)(102)))));
            this.CancelAllConfigButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.CancelAllConfigButton.Font = new System.Drawing.Font("Miriam", 14.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(177)));
            this.CancelAllConfigButton.ForeColor = System.Drawing.Color.White;
            this.CancelAllConfigButton.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.CancelAllConfigButton.Name = "CancelAllConfigButton";
            this.CancelAllConfigButton.Size = new System.Drawing.Size(113, 28);
            this.CancelAllConfigButton.Text = "Cancel All";
            this.CancelAllConfigButton.Click += new System.EventHandler(this.CancelAllConfigButton_Click);
            // 
            // toolStripSeparator3
            // 
            this.toolStripSeparator3.Name = "toolStripSeparator3";
            this.toolStripSeparator3.Size = new System.Drawing.Size(6, 31);
            // 
            // BackupConfigButton
            // 
            this.BackupConfigButton.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(102)))), ((int)(((byte)(102)))), ((int)(((byte)(102)))));
            this.BackupConfigButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.BackupConfigButton.Font = new System.Drawing.Font("Miriam", 14.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(177)));
            this.BackupConfigButton.ForeColor = System.Drawing.Color.White;
            this.BackupConfigButton.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.BackupConfigButton.Name = "BackupConfigButton";
            this.BackupConfigButton.Size = new System.Drawing.Size(86, 28);
            this.BackupConfigButton.Text = "Backup";
            this.BackupConfigButton.Click += new System.EventHandler(this.BackupConfigButton_Click);
            // 
            // ConfigTextBox
            // 
            this.ConfigTextBox.AutoSize = false;
            this.ConfigTextBox.Font = new System.Drawing.Font("Miriam", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(177)));
            this.ConfigTextBox.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(102)))), ((int)(((byte)(102)))), ((int)(((byte)(102)))));
            this.ConfigTextBox.Name = "ConfigTextBox";
            this.ConfigTextBox.Size = new System.Drawing.Size(150, 26);
            // 
            // toolStripSeparator4
            // 
            this.toolStripSeparator4.Name = "toolStripSeparator4";
            this.toolStripSeparator4.Size = new System.Drawing.Size(6, 31);
            // 
            // RestoreConfigButton
            // 
            this.RestoreConfigButton.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(102)))), ((int)(((byte)(102)))), ((int)(((byte)(102)))));
            this.RestoreConfigButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.RestoreConfigButton.Font = new System.Drawing.Font("Miriam", 14.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(177)));
            this.RestoreConfigButton.ForeColor = System.Drawing.Color.White;
            this.RestoreConfigButton.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.RestoreConfigButton.Name = "RestoreConfigButton";
            this.RestoreConfigButton.Size = new System.Drawing.Size(90, 28);
            this.RestoreConfigButton.Text = "Restore";
            this.RestoreConfigButton.Click += new System.EventHandler(this.RestoreConfigButton_Click);
            // 
            // ConfigComboBox
            // 
            this.ConfigComboBox.AutoSize = false;
            this.ConfigComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.ConfigComboBox.Font = new System.Drawing.Font("Miriam", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(177)));
            this.ConfigComboBox.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(102)))), ((int)(((byte)(102)))), ((int)(((byte)(102)))));
            this.ConfigComboBox.Name = "ConfigComboBox";
            this.ConfigComboBox.Size = new System.Drawing.Size(180, 24);
            // 
            // statusStrip1
            // 
            this.statusStrip1.Font = new System.Drawing.Font("Arial", 8F);
            this.statusStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripStatusLabel1});
            this.statusStrip1.Location = new System.Drawing.Point(0, 652);
            this.statusStrip1.Name = "statusStrip1";
            this.statusStrip1.Padding = new System.Windows.Forms.Padding(1, 0, 19, 0);
            this.statusStrip1.Size = new System.Drawing.Size(1056, 22);
            this.statusStrip1.TabIndex = 2;
            // 
            // toolStripStatusLabel1
            // 
            this.toolStripStatusLabel1.Font = new System.Drawing.Font("Arial", 8F);
            this.toolStripStatusLabel1.Name = "toolStripStatusLabel1";
            this.toolStripStatusLabel1.Size = new System.Drawing.Size(16, 17);
            this.toolStripStatusLabel1.Text = "  ";
            // 
            // ConfigurationManagementForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(1056, 705);
            this.Controls.Add(this.toolStripContainer1);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.KeyPreview = true;
            this.Margin = new System.Windows.Forms.Padding(4, 4, 4, 4);
            this.Name = "ConfigurationManagementForm";
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Show;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Configuration Mangement";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.ConfigurationManagementForm_FormClosing);
            this.SplitContainerMain.Panel1.ResumeLayout(false);
            this.SplitContainerMain.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.SplitContainerMain)).EndInit();
            this.SplitContainerMain.ResumeLayout(false);
            this.toolStripContainer1.ContentPanel.ResumeLayout(false);
            this.toolStripContainer1.ContentPanel.PerformLayout();
            this.toolStripContainer1.TopToolStripPanel.ResumeLayout(false);
            this.toolStripContainer1.TopToolStripPanel.PerformLayout();
            this.toolStripContainer1.ResumeLayout(false);
            this.toolStripContainer1.PerformLayout();
            this.toolStrip1.ResumeLayout(false);
            this.toolStrip1.PerformLayout();
            this.statusStrip1.ResumeLayout(false);
            this.statusStrip1.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.SplitContainer SplitContainerMain;
        private System.Windows.Forms.ToolStripContainer toolStripContainer1;
        private System.Windows.Forms.ToolStrip toolStrip1;
        private System.Windows.Forms.ToolStripButton ApplyConfigButton;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
        private System.Windows.Forms.ToolStripButton UndoConfigButton;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator2;
        private System.Windows.Forms.ToolStripButton CancelAllConfigButton;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator3;
        private System.Windows.Forms.ToolStripButton BackupConfigButton;
        private System.Windows.Forms.ToolStripTextBox ConfigTextBox;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator4;
        private System.Windows.Forms.ToolStripButton RestoreConfigButton;
        private System.Windows.Forms.ToolStripComboBox ConfigComboBox;
        private ConfigurationListView ConfigurationListView;
        private System.Windows.Forms.ColumnHeader colName;
        private System.Windows.Forms.ColumnHeader colValue;
        private System.Windows.Forms.ColumnHeader colValueNew;
        private System.Windows.Forms.TreeView ConfigurationTreeView;
        private System.Windows.Forms.StatusStrip statusStrip1;
        private System.Windows.Forms.ToolStripStatusLabel toolStripStatusLabel1;
    }
}
