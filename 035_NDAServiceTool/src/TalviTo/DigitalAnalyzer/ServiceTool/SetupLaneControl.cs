/*
 * Lets a user fill in one lane's setup (field-of-view count, RLF name, sample ID and comments) and
 * writes it into a NanoLane. A host assigns Lane and then calls UpdateLaneView, which loads the
 * fields from that lane or resets them to defaults when Lane is null. On Accept the inputs are
 * checked in turn and the RLF file is read from the default folder. Only if every check passes is
 * the lane created or updated and ApplyClicked raised; otherwise a message appears in the feedback
 * label. Cancel only raises CancelClicked and leaves the lane untouched.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.IO;
using TalviTo.IO;

namespace TalviTo.DigitalAnalyzer.ServiceTool
{
	public class SetupLaneControl : UserControl
	{
		private NanoLane m_Lane;
		/// <summary>
		/// Cached result of the last disk check for the default RLF file, read by
		/// GetDefaultRlfName.
		/// </summary>
		private bool m_DefaultRlfExists;
		private bool m_DefaultRlfChecked;
		/// <summary>
		/// When true, GetDefaultRlfName checks the disk on each call instead of reusing the cached
		/// result.
		/// </summary>
		private bool m_DefaultRlfCheckAlways;
		private string m_DefaultRlfFolder;
		private string m_DefaultRlfName;
		/// <summary>
		/// Holds the reader's error from the last failed VerifyRLF and is not cleared on success,
		/// so it only has meaning right after a false return.
		/// </summary>
		private string m_RlfReadError;

		private IContainer components = null;
		private Button cancelButton;
		private Button acceptButton;
		private Label fovLabel;
		private TextBox commentsTextBox;
		private Label rlfLabel;
		private TextBox sampleTextBox;
		private Label sampleLabel;
		private NumericUpDown numericUpDown1;
		private Label commentsLabel;
		private TextBox rlfTextBox;
		private Label feedbackLabel;
		private GroupBox groupBox1;
		private Button rlfButton;

        public SetupLaneControl()
        {
            // This call is required by the Windows.Forms Designer.
            InitializeComponent();

			m_Lane = null;
			m_DefaultRlfExists = false;
			m_DefaultRlfChecked = false;
			m_DefaultRlfCheckAlways = true;
			m_DefaultRlfFolder = "C:\\TalviTo\\nCounter\\RLFData";
			m_DefaultRlfName = "n6_vDV1-pBBs-972c";
        }
 
        #region Private Functions

        public NanoLane Lane
        {
            get { return this.m_Lane; }
            set { this.m_Lane = value; }
        }

		private int FovCount
		{
			get { return (int)this.numericUpDown1.Value; }
			set { this.numericUpDown1.Value = new decimal(value); }
		}

		private string GeneRLF
		{
			get { return this.rlfTextBox.Text; }
			set { this.rlfTextBox.Text = value; }
		}

		private string SampleID
		{
			get { return this.sampleTextBox.Text; }
			set { this.sampleTextBox.Text = value; }
		}

		private string Comments
		{
			get { return this.commentsTextBox.Text; }
			set { this.commentsTextBox.Text = value; }
		}

		private bool VerifyRLF(string rlfFilename)
		{
			bool ok = false;
			// The RLF field holds a bare name, so the folder and extension are added back here:
			// name "abc" becomes the default folder + "\abc.RLF". Because only the name is kept,
			// the file is always looked up in the default folder, whichever folder it was browsed
			// from.
			string pathname = m_DefaultRlfFolder + "\\" + rlfFilename + ".RLF";
			NanoRLFFile rlfFile = new NanoRLFFile(pathname);
			if (!rlfFile.Read())
			{
				m_RlfReadError = rlfFile.Error;
			}
			else
			{
				ok = true;
			}
			// Close runs on both the success and the failure path.
			rlfFile.Close();
			return ok;
		}

		private void BrowseForRLF()
		{
			#region Browse for RLF
			OpenFileDialog ofd = new OpenFileDialog();

			ofd.Filter = string.Format("{0} files (*.{0})|*.{0}", "RLF");
			ofd.FilterIndex = 0;
			ofd.InitialDirectory = m_DefaultRlfFolder;
			ofd.Multiselect = false;


			//Display the OpenFile dialog
			if (ofd.ShowDialog() == System.Windows.Forms.DialogResult.OK)
			{
				// Get rid of the ".rlf" extension since RLFs typically come w/o the extension
				FileInfo fi = new FileInfo(ofd.FileName);
				string selectedFullname = fi.Name;
				// Drops the last four characters, taken to be the dot and extension: "abc.RLF"
				// becomes "abc".
				GeneRLF = selectedFullname.Substring(0, selectedFullname.Length - 4);
			}
			#endregion
		}

		private void Clear()
		{
			// These defaults apply when no lane is assigned; the RLF default is blank unless the
			// default file exists on disk.
			FovCount = 50;
			GeneRLF = GetDefaultRlfName();
			SampleID = "s1";
			Comments = "";
		}

		private void ClearFeedback()
		{
			if (this.feedbackLabel.Text.Length > 0)
			{
				this.feedbackLabel.Text = "";
			}
		}

		private string GetDefaultRlfName()
		{
			// The constructor sets m_DefaultRlfCheckAlways, so the file is probed on every call;
			// if it were false, the first result would be reused.
			if (m_DefaultRlfCheckAlways || !m_DefaultRlfChecked)
			{
				FileInfo fi = new FileInfo(string.Format("{0}\\{1}.rlf", m_DefaultRlfFolder, m_DefaultRlfName));
				m_DefaultRlfExists = fi.Exists;
				m_DefaultRlfChecked = true;
			}
			// An empty result leaves the RLF field blank, so Accept asks the user to select an
			// RLF.
			return m_DefaultRlfExists ? m_DefaultRlfName : "";
		}

		private void ShowFeedback(string message)
		{
			this.feedbackLabel.Text = message;
		}

		/// <summary>
		/// Call this after setting Lane to refresh the fields.
		/// </summary>
		public void UpdateLaneView()
		{
			if (m_Lane != null)
			{
				FovCount = m_Lane.FovCount;
				GeneRLF = m_Lane.Sample.GeneRLF;
				SampleID = m_Lane.Sample.ID;
				Comments = m_Lane.Sample.Comments;
			}
			else
			{
				Clear();
			}
		}
        #endregion

        #region Public Events
		[Category("Action"), Description("Fires when the Cancel button is clicked.")]
		public event EventHandler CancelClicked;		  // Define the event - TO be consumed by an object interested

		private void cancelButton_Click(object sender, EventArgs e)
		{
			if (CancelClicked != null)
			{
				CancelClicked(this, e);			// Fire the event
			}
		}
		#endregion

		#region Public Events
		[Category("Action"), Description("Fires when the Apply button is clicked.")]
		public event EventHandler ApplyClicked;	// Define the event - TO be consumed by an object interested

		/// <summary>
		/// Checks run in this order: FOV count, sample ID, RLF name, then whether the RLF can be
		/// read. The first failure shows its message and stops.
		/// </summary>
		private void acceptButton_Click(object sender, EventArgs e)
		{
			#region Handle OK Button
			//If Fov cnt > 0 
			if (FovCount > 0)
			{
				//    If SampleID is present 
				if (!string.IsNullOrEmpty(SampleID))
				{
					//        If RLF is present then 
					if (!string.IsNullOrEmpty(GeneRLF))
					{
						if (VerifyRLF(GeneRLF))
						{
							//        Populate the NanoLane 
							if (m_Lane == null)
							{
								// A lane is created only here, after every check has passed.
								m_Lane = new NanoLane();
							}
							m_Lane.FovCount = FovCount;
							m_Lane.Sample.ID = SampleID;
							m_Lane.Sample.GeneRLF = GeneRLF;
							m_Lane.Sample.Comments = Comments;

							// notify lane done
							if (ApplyClicked != null)
							{
								// Raised after the lane is filled in, so handlers can read the
								// updated values from Lane.
								ApplyClicked(this, e); // Fire the event
							}
						}
						else
						{
							ShowFeedback("Invalid RLF content: " + m_RlfReadError);
						}
					}
					else
					{
						ShowFeedback("Please select an RLF");
					}
				}
				else
				{
					ShowFeedback("Please select a Sample ID");
				}
			}
			else
			{
				ShowFeedback("Please select the number of FOV to scan");
			}
			#endregion
		}

		private void rlfButton_Click(object sender, EventArgs e)
		{
			BrowseForRLF();
		}

		private void rlfTextBox_MouseDoubleClick(object sender, MouseEventArgs e)
		{
			BrowseForRLF();
		}

		/// <summary>
		/// Clears stale messages from an earlier Accept whenever the control is shown or hidden.
		/// </summary>
		private void SetupLaneControl_VisibleChanged(object sender, EventArgs e)
		{
			ClearFeedback();
		}
		#endregion

		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// The spin box allows 1 to 1155 and starts at 1. The RLF text box is read-only, so users
		/// change the name only through the browse dialog, opened by Select... or by a
		/// double-click.
		/// </summary>
		private void InitializeComponent()
		{
			this.cancelButton = new System.Windows.Forms.Button();
			this.acceptButton = new System.Windows.Forms.Button();
			this.fovLabel = new System.Windows.Forms.Label();
			this.commentsTextBox = new System.Windows.Forms.TextBox();
			this.rlfLabel = new System.Windows.Forms.Label();
			this.sampleTextBox = new System.Windows.Forms.TextBox();
			this.sampleLabel = new System.Windows.Forms.Label();
			this.numericUpDown1 = new System.Windows.Forms.NumericUpDown();
			this.commentsLabel = new System.Windows.Forms.Label();
			this.rlfTextBox = new System.Windows.Forms.TextBox();
			this.feedbackLabel = new System.Windows.Forms.Label();
			this.groupBox1 = new System.Windows.Forms.GroupBox();
			this.rlfButton = new System.Windows.Forms.Button();
			((System.ComponentModel.ISupportInitialize)(this.numericUpDown1)).BeginInit();
			this.groupBox1.SuspendLayout();
			this.SuspendLayout();
			// 
			// cancelButton
			// 
			this.cancelButton.Location = new System.Drawing.Point(267, 224);
			this.cancelButton.Name = "cancelButton";
			this.cancelButton.Size = new System.Drawing.Size(63, 23);
			this.cancelButton.TabIndex = 22;
			this.cancelButton.Text = "Cancel";
			this.cancelButton.UseVisualStyleBackColor = true;
			this.cancelButton.Click += new System.EventHandler(this.cancelButton_Click);
			// 
			// acceptButton
			// 
			this.acceptButton.Location = new System.Drawing.Point(336, 224);
			this.acceptButton.Name = "acceptButton";
			this.acceptButton.Size = new System.Drawing.Size(65, 23);
			this.acceptButton.TabIndex = 21;
			this.acceptButton.Text = "Accept";
			this.acceptButton.UseVisualStyleBackColor = true;
			this.acceptButton.Click += new System.EventHandler(this.acceptButton_Click);
			// 
			// fovLabel
			// 
			this.fovLabel.AutoSize = true;
			this.fovLabel.Location = new System.Drawing.Point(8, 25);
			this.fovLabel.Name = "fovLabel";
			this.fovLabel.Size = new System.Drawing.Size(44, 13);
			this.fovLabel.TabIndex = 13;
			this.fovLabel.Text = "Fov Cnt";
			// 
			// commentsTextBox
			// 
			this.commentsTextBox.Location = new System.Drawing.Point(87, 101);
			this.commentsTextBox.Name = "commentsTextBox";
			this.commentsTextBox.Size = new System.Drawing.Size(311, 20);
			this.commentsTextBox.TabIndex = 20;
			// 
			// rlfLabel
			// 
			this.rlfLabel.AutoSize = true;
			this.rlfLabel.Location = new System.Drawing.Point(8, 52);
			this.rlfLabel.Name = "rlfLabel";
			this.rlfLabel.Size = new System.Drawing.Size(27, 13);
			this.rlfLabel.TabIndex = 14;
			this.rlfLabel.Text = "RLF";
			// 
			// sampleTextBox
			// 
			this.sampleTextBox.Location = new System.Drawing.Point(87, 75);
			this.sampleTextBox.Name = "sampleTextBox";
			this.sampleTextBox.Size = new System.Drawing.Size(311, 20);
			this.sampleTextBox.TabIndex = 19;
			// 
			// sampleLabel
			// 
			this.sampleLabel.AutoSize = true;
			this.sampleLabel.Location = new System.Drawing.Point(8, 78);
			this.sampleLabel.Name = "sampleLabel";
			this.sampleLabel.Size = new System.Drawing.Size(56, 13);
			this.sampleLabel.TabIndex = 15;
			this.sampleLabel.Text = "Sample ID";
			// 
			// numericUpDown1
			// 
			this.numericUpDown1.Location = new System.Drawing.Point(87, 23);
			this.numericUpDown1.Maximum = new decimal(new int[] {
			1155,
			0,
			0,
			0});
			this.numericUpDown1.Minimum = new decimal(new int[] {
			1,
			0,
			0,
			0});
			this.numericUpDown1.Name = "numericUpDown1";
			this.numericUpDown1.Size = new System.Drawing.Size(64, 20);
			this.numericUpDown1.TabIndex = 18;
			this.numericUpDown1.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
			this.numericUpDown1.Value = new decimal(new int[] {
			1,
			0,
			0,
			0});
			// 
			// commentsLabel
			// 
			this.commentsLabel.AutoSize = true;
			this.commentsLabel.Location = new System.Drawing.Point(8, 104);
			this.commentsLabel.Name = "commentsLabel";
			this.commentsLabel.Size = new System.Drawing.Size(56, 13);
			this.commentsLabel.TabIndex = 16;
			this.commentsLabel.Text = "Comments";
			// 
			// rlfTextBox
			// 
			this.rlfTextBox.Location = new System.Drawing.Point(87, 49);
			this.rlfTextBox.Name = "rlfTextBox";
			this.rlfTextBox.ReadOnly = true;
			this.rlfTextBox.Size = new System.Drawing.Size(240, 20);
			this.rlfTextBox.TabIndex = 17;
			this.rlfTextBox.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(this.rlfTextBox_MouseDoubleClick);
			// 
			// feedbackLabel
			// 
			this.feedbackLabel.AutoSize = true;
			this.feedbackLabel.Location = new System.Drawing.Point(11, 258);
			this.feedbackLabel.Name = "feedbackLabel";
			this.feedbackLabel.Size = new System.Drawing.Size(58, 13);
			this.feedbackLabel.TabIndex = 24;
			this.feedbackLabel.Text = "Feedback:";
			// 
			// groupBox1
			// 
			this.groupBox1.Controls.Add(this.rlfButton);
			this.groupBox1.Controls.Add(this.fovLabel);
			this.groupBox1.Controls.Add(this.rlfTextBox);
			this.groupBox1.Controls.Add(this.commentsLabel);
			this.groupBox1.Controls.Add(this.numericUpDown1);
			this.groupBox1.Controls.Add(this.sampleLabel);
			this.groupBox1.Controls.Add(this.commentsTextBox);
			this.groupBox1.Controls.Add(this.sampleTextBox);
			this.groupBox1.Controls.Add(this.rlfLabel);
			this.groupBox1.Location = new System.Drawing.Point(3, 88);
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.Size = new System.Drawing.Size(404, 130);
			this.groupBox1.TabIndex = 25;
			this.groupBox1.TabStop = false;
			this.groupBox1.Text = "Lane Information";
			// 
			// rlfButton
			// 
			this.rlfButton.Location = new System.Drawing.Point(333, 47);
			this.rlfButton.Name = "rlfButton";
			this.rlfButton.Size = new System.Drawing.Size(65, 23);
			this.rlfButton.TabIndex = 22;
			this.rlfButton.Text = "Select...";
			this.rlfButton.UseVisualStyleBackColor = true;
			this.rlfButton.Click += new System.EventHandler(this.rlfButton_Click);
			// 
			// SetupLaneControl
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.groupBox1);
			this.Controls.Add(this.feedbackLabel);
			this.Controls.Add(this.cancelButton);
			this.Controls.Add(this.acceptButton);
			this.Name = "SetupLaneControl";
			this.Size = new System.Drawing.Size(410, 330);
			this.VisibleChanged += new System.EventHandler(this.SetupLaneControl_VisibleChanged);
			((System.ComponentModel.ISupportInitialize)(this.numericUpDown1)).EndInit();
			this.groupBox1.ResumeLayout(false);
			this.groupBox1.PerformLayout();
			this.ResumeLayout(false);
			this.PerformLayout();
		}
	}
}
