namespace TalviTo.DigitalAnalyzer.ServiceTool
{
   partial class WorkflowOptionsForm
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
         this.components = new System.ComponentModel.Container();
         System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(WorkflowOptionsForm));
         this.WorkflowSplitContainer = new System.Windows.Forms.SplitContainer();
         this.WorkflowOptionsListView = new TalviTo.DigitalAnalyzer.ServiceTool.ConfigurationListView();
         this.colName = new System.Windows.Forms.ColumnHeader();
         this.colValue = new System.Windows.Forms.ColumnHeader();
         this.colValueNew = new System.Windows.Forms.ColumnHeader();
         this.BottomSplitContainer = new System.Windows.Forms.SplitContainer();
         this.WorkflowResultsListView = new System.Windows.Forms.ListView();
         this.colTime = new System.Windows.Forms.ColumnHeader();
         this.colWorkflow = new System.Windows.Forms.ColumnHeader();
         this.colResult = new System.Windows.Forms.ColumnHeader();
         this.ResultsViewContextMenu = new System.Windows.Forms.ContextMenuStrip(this.components);
         this.ResultsViewCopyAllMenuItem = new System.Windows.Forms.ToolStripMenuItem();
         this.ResultsViewCopySelectedMenuItem = new System.Windows.Forms.ToolStripMenuItem();
         this.ResultsViewClearMenuItem = new System.Windows.Forms.ToolStripMenuItem();
         this.panel1 = new System.Windows.Forms.Panel();
         this.label1 = new System.Windows.Forms.Label();
         this.WorkflowFlowLayoutPanel = new System.Windows.Forms.FlowLayoutPanel();
         this.CloseButton = new System.Windows.Forms.Button();
         this.ContinueButton = new System.Windows.Forms.Button();
         this.ApplyButton = new System.Windows.Forms.Button();
         this.WorkflowSplitContainer.Panel1.SuspendLayout();
         this.WorkflowSplitContainer.Panel2.SuspendLayout();
         this.WorkflowSplitContainer.SuspendLayout();
         this.BottomSplitContainer.Panel1.SuspendLayout();
         this.BottomSplitContainer.Panel2.SuspendLayout();
         this.BottomSplitContainer.SuspendLayout();
         this.ResultsViewContextMenu.SuspendLayout();
         this.panel1.SuspendLayout();
         this.WorkflowFlowLayoutPanel.SuspendLayout();
         this.SuspendLayout();
         // 
         // WorkflowSplitContainer
         // 
         this.WorkflowSplitContainer.Dock = System.Windows.Forms.DockStyle.Fill;
         this.WorkflowSplitContainer.Location = new System.Drawing.Point(0, 0);
         this.WorkflowSplitContainer.Name = "WorkflowSplitContainer";
         this.WorkflowSplitContainer.Orientation = System.Windows.Forms.Orientation.Horizontal;
         // 
         // WorkflowSplitContainer.Panel1
         // 
         this.WorkflowSplitContainer.Panel1.Controls.Add(this.WorkflowOptionsListView);
         // 
         // WorkflowSplitContainer.Panel2
         // 
         this.WorkflowSplitContainer.Panel2.Controls.Add(this.BottomSplitContainer);
         this.WorkflowSplitContainer.Size = new System.Drawing.Size(685, 480);
         this.WorkflowSplitContainer.SplitterDistance = 324;
         this.WorkflowSplitContainer.TabIndex = 0;
         this.WorkflowSplitContainer.TabStop = false;
         // 
         // WorkflowOptionsListView
         // 
         this.WorkflowOptionsListView.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
         this.WorkflowOptionsListView.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.colName,
            this.colValue,
            this.colValueNew});
         this.WorkflowOptionsListView.Dock = System.Windows.Forms.DockStyle.Fill;
         this.WorkflowOptionsListView.Font = new System.Drawing.Font("Miriam", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(177)));
         this.WorkflowOptionsListView.ForeColor = System.Drawing.Color.Black;
         this.WorkflowOptionsListView.FullRowSelect = true;
         this.WorkflowOptionsListView.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
         this.WorkflowOptionsListView.IsWorkflowOptions = true;
         this.WorkflowOptionsListView.Location = new System.Drawing.Point(0, 0);
         this.WorkflowOptionsListView.MultiSelect = false;
         this.WorkflowOptionsListView.Name = "WorkflowOptionsListView";
         this.WorkflowOptionsListView.OwnerDraw = true;
         this.WorkflowOptionsListView.Size = new System.Drawing.Size(685, 324);
         this.WorkflowOptionsListView.Sorting = System.Windows.Forms.SortOrder.Ascending;
         this.WorkflowOptionsListView.TabIndex = 0;
         this.WorkflowOptionsListView.UseCompatibleStateImageBehavior = false;
         this.WorkflowOptionsListView.View = System.Windows.Forms.View.Details;
         this.WorkflowOptionsListView.NanoStatusChanged += new TalviTo.DigitalAnalyzer.ServiceTool.NanoStatusChangedEventHandler(this.WorkflowOptionsListView_NanoStatusChanged);
         // 
         // colName
         // 
         this.colName.Text = "Name";
         this.colName.Width = 275;
         // 
         // colValue
         // 
         this.colValue.Text = "Current Value";
         this.colValue.Width = 200;
         // 
         // colValueNew
         // 
         this.colValueNew.Text = "New Value";
         this.colValueNew.Width = 200;
         // 
         // BottomSplitContainer
         // 
         this.BottomSplitContainer.Dock = System.Windows.Forms.DockStyle.Fill;
         this.BottomSplitContainer.FixedPanel = System.Windows.Forms.FixedPanel.Panel2;
         this.BottomSplitContainer.IsSplitterFixed = true;
         this.BottomSplitContainer.Location = new System.Drawing.Point(0, 0);
         this.BottomSplitContainer.Name = "BottomSplitContainer";
         this.BottomSplitContainer.Orientation = System.Windows.Forms.Orientation.Horizontal;
         // 
         // BottomSplitContainer.Panel1
         // 
         this.BottomSplitContainer.Panel1.Controls.Add(this.WorkflowResultsListView);
         // 
         // BottomSplitContainer.Panel2
         // 
         this.BottomSplitContainer.Panel2.Controls.Add(this.panel1);
         this.BottomSplitContainer.Panel2.Controls.Add(this.WorkflowFlowLayoutPanel);
         this.BottomSplitContainer.Size = new System.Drawing.Size(685, 152);
         this.BottomSplitContainer.SplitterDistance = 113;
         this.BottomSplitContainer.SplitterWidth = 3;
         this.BottomSplitContainer.TabIndex = 1;
         this.BottomSplitContainer.TabStop = false;
         // 
         // WorkflowResultsListView
         // 
         this.WorkflowResultsListView.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
         this.WorkflowResultsListView.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.colTime,
            this.colWorkflow,
            this.colResult});
         this.WorkflowResultsListView.ContextMenuStrip = this.ResultsViewContextMenu;
         this.WorkflowResultsListView.Dock = System.Windows.Forms.DockStyle.Fill;
         this.WorkflowResultsListView.Font = new System.Drawing.Font("Miriam", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(177)));
         this.WorkflowResultsListView.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(102)))), ((int)(((byte)(102)))), ((int)(((byte)(102)))));
         this.WorkflowResultsListView.FullRowSelect = true;
         this.WorkflowResultsListView.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
         this.WorkflowResultsListView.Location = new System.Drawing.Point(0, 0);
         this.WorkflowResultsListView.Name = "WorkflowResultsListView";
         this.WorkflowResultsListView.OwnerDraw = true;
         this.WorkflowResultsListView.Size = new System.Drawing.Size(685, 113);
         this.WorkflowResultsListView.TabIndex = 0;
         this.WorkflowResultsListView.TabStop = false;
         this.WorkflowResultsListView.UseCompatibleStateImageBehavior = false;
         this.WorkflowResultsListView.View = System.Windows.Forms.View.Details;
         // 
         // colTime
         // 
         this.colTime.Text = "Time";
         this.colTime.Width = 150;
         // 
         // colWorkflow
         // 
         this.colWorkflow.Text = "Workflow";
         this.colWorkflow.Width = 150;
         // 
         // colResult
         // 
         this.colResult.Text = "Results";
         this.colResult.Width = 500;
         // 
         // ResultsViewContextMenu
         // 
         this.ResultsViewContextMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.ResultsViewCopyAllMenuItem,
            this.ResultsViewCopySelectedMenuItem,
            this.ResultsViewClearMenuItem});
         this.ResultsViewContextMenu.Name = "ResultsViewContextMenu";
         this.ResultsViewContextMenu.ShowImageMargin = false;
         this.ResultsViewContextMenu.Size = new System.Drawing.Size(130, 70);
         // 
         // ResultsViewCopyAllMenuItem
         // 
         this.ResultsViewCopyAllMenuItem.Name = "ResultsViewCopyAllMenuItem";
         this.ResultsViewCopyAllMenuItem.Size = new System.Drawing.Size(129, 22);
         this.ResultsViewCopyAllMenuItem.Text = "Copy All";
         this.ResultsViewCopyAllMenuItem.Click += new System.EventHandler(this.ResultsViewCopyAllMenuItem_Click);
         // 
         // ResultsViewCopySelectedMenuItem
         // 
         this.ResultsViewCopySelectedMenuItem.Name = "ResultsViewCopySelectedMenuItem";
         this.ResultsViewCopySelectedMenuItem.Size = new System.Drawing.Size(129, 22);
         this.ResultsViewCopySelectedMenuItem.Text = "Copy Selected";
         this.ResultsViewCopySelectedMenuItem.Click += new System.EventHandler(this.ResultsViewCopySelectedMenuItem_Click);
         // 
         // ResultsViewClearMenuItem
         // 
         this.ResultsViewClearMenuItem.Name = "ResultsViewClearMenuItem";
         this.ResultsViewClearMenuItem.Size = new System.Drawing.Size(129, 22);
         this.ResultsViewClearMenuItem.Text = "Clear";
         this.ResultsViewClearMenuItem.Click += new System.EventHandler(this.ResultsViewClearMenuItem_Click);
         // 
         // panel1
         // 
         this.panel1.Controls.Add(this.label1);
         this.panel1.Dock = System.Windows.Forms.DockStyle.Fill;
         this.panel1.Location = new System.Drawing.Point(0, 0);
         this.panel1.Name = "panel1";
         this.panel1.Size = new System.Drawing.Size(420, 36);
         this.panel1.TabIndex = 2;
         // 
         // label1
         // 
         this.label1.AutoEllipsis = true;
         this.label1.AutoSize = true;
         this.label1.Location = new System.Drawing.Point(12, 9);
         this.label1.Name = "label1";
         this.label1.Size = new System.Drawing.Size(10, 13);
         this.label1.TabIndex = 1;
         this.label1.Text = " ";
         // 
         // WorkflowFlowLayoutPanel
         // 
         this.WorkflowFlowLayoutPanel.Controls.Add(this.CloseButton);
         this.WorkflowFlowLayoutPanel.Controls.Add(this.ContinueButton);
         this.WorkflowFlowLayoutPanel.Controls.Add(this.ApplyButton);
         this.WorkflowFlowLayoutPanel.Dock = System.Windows.Forms.DockStyle.Right;
         this.WorkflowFlowLayoutPanel.Location = new System.Drawing.Point(420, 0);
         this.WorkflowFlowLayoutPanel.Name = "WorkflowFlowLayoutPanel";
         this.WorkflowFlowLayoutPanel.Padding = new System.Windows.Forms.Padding(2, 2, 2, 0);
         this.WorkflowFlowLayoutPanel.RightToLeft = System.Windows.Forms.RightToLeft.Yes;
         this.WorkflowFlowLayoutPanel.Size = new System.Drawing.Size(265, 36);
         this.WorkflowFlowLayoutPanel.TabIndex = 0;
         this.WorkflowFlowLayoutPanel.WrapContents = false;
         // 
         // CloseButton
         // 
         this.CloseButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
         this.CloseButton.Font = new System.Drawing.Font("Miriam", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(177)));
         this.CloseButton.Location = new System.Drawing.Point(183, 5);
         this.CloseButton.Name = "CloseButton";
         this.CloseButton.Size = new System.Drawing.Size(75, 23);
         this.CloseButton.TabIndex = 2;
         this.CloseButton.Text = "Cancel";
         this.CloseButton.UseVisualStyleBackColor = true;
         this.CloseButton.Click += new System.EventHandler(this.CloseButton_Click);
         // 
         // ContinueButton
         // 
         this.ContinueButton.Font = new System.Drawing.Font("Miriam", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(177)));
         this.ContinueButton.Location = new System.Drawing.Point(102, 5);
         this.ContinueButton.Name = "ContinueButton";
         this.ContinueButton.Size = new System.Drawing.Size(75, 23);
         this.ContinueButton.TabIndex = 0;
         this.ContinueButton.Text = "Continue";
         this.ContinueButton.UseVisualStyleBackColor = true;
         this.ContinueButton.Click += new System.EventHandler(this.ContinueButton_Click);
         // 
         // ApplyButton
         // 
         this.ApplyButton.Font = new System.Drawing.Font("Miriam", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(177)));
         this.ApplyButton.Location = new System.Drawing.Point(21, 5);
         this.ApplyButton.Name = "ApplyButton";
         this.ApplyButton.Size = new System.Drawing.Size(75, 23);
         this.ApplyButton.TabIndex = 1;
         this.ApplyButton.Text = "Apply";
         this.ApplyButton.UseVisualStyleBackColor = true;
         this.ApplyButton.Click += new System.EventHandler(this.ApplyButton_Click);
         // 
         // WorkflowOptionsForm
         // 
         this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
         this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
         this.ClientSize = new System.Drawing.Size(685, 480);
         this.Controls.Add(this.WorkflowSplitContainer);
         this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
         this.KeyPreview = true;
         this.MinimizeBox = false;
         this.Name = "WorkflowOptionsForm";
         this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Show;
         this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
         this.Text = "Workflow - ZScan";
         this.KeyUp += new System.Windows.Forms.KeyEventHandler(this.WorkflowOptionsForm_KeyUp);
         this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.WorkflowOptionsForm_FormClosing);
         this.WorkflowSplitContainer.Panel1.ResumeLayout(false);
         this.WorkflowSplitContainer.Panel2.ResumeLayout(false);
         this.WorkflowSplitContainer.ResumeLayout(false);
         this.BottomSplitContainer.Panel1.ResumeLayout(false);
         this.BottomSplitContainer.Panel2.ResumeLayout(false);
         this.BottomSplitContainer.ResumeLayout(false);
         this.ResultsViewContextMenu.ResumeLayout(false);
         this.panel1.ResumeLayout(false);
         this.panel1.PerformLayout();
         this.WorkflowFlowLayoutPanel.ResumeLayout(false);
         this.ResumeLayout(false);

      }

      #endregion

      private System.Windows.Forms.SplitContainer WorkflowSplitContainer;
      private System.Windows.Forms.FlowLayoutPanel WorkflowFlowLayoutPanel;
      private System.Windows.Forms.Button ContinueButton;
      private System.Windows.Forms.Button ApplyButton;
      private ConfigurationListView WorkflowOptionsListView;
      private System.Windows.Forms.Button CloseButton;
      private System.Windows.Forms.ColumnHeader colName;
      private System.Windows.Forms.ColumnHeader colValue;
      private System.Windows.Forms.ColumnHeader colValueNew;
      private System.Windows.Forms.SplitContainer BottomSplitContainer;
      private System.Windows.Forms.ListView WorkflowResultsListView;
      private System.Windows.Forms.ColumnHeader colWorkflow;
      private System.Windows.Forms.ColumnHeader colResult;
      private System.Windows.Forms.ContextMenuStrip ResultsViewContextMenu;
      private System.Windows.Forms.ToolStripMenuItem ResultsViewCopySelectedMenuItem;
      private System.Windows.Forms.ToolStripMenuItem ResultsViewCopyAllMenuItem;
      private System.Windows.Forms.ToolStripMenuItem ResultsViewClearMenuItem;
      private System.Windows.Forms.ColumnHeader colTime;
      private System.Windows.Forms.Label label1;
      private System.Windows.Forms.Panel panel1;
   }
}
