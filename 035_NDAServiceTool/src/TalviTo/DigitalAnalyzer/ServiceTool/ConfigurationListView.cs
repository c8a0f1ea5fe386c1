/*
 * Shows configuration key items in a three-column owner-drawn list (name, current value, new
 * value) and lets the user edit the new value in place. ApplyData fills the rows from a hive or
 * workflow key and, for the calibration workflows, collects APF and RLF file names for later pick
 * lists. A click, double click or Enter goes through OnHandleItemSelected, which either lays a
 * text box or combo box over column 2 or opens a file or folder dialog. The editors' Leave
 * handlers pass the entered text to UpdateListViewItemTag, which checks it, marks the item dirty
 * and raises NanoItemChanged. A context menu copies a coordinate, from a row or from the scanner's
 * stage position, into a static slot shared by every instance, and pastes one component of it into
 * an X, Y or Z row.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using TalviTo.DigitalAnalyzer.ServiceTool.Properties;

namespace TalviTo.DigitalAnalyzer.ServiceTool
{
	/// <summary>
	/// Each row's Tag holds its NanoConfigKeyItem, sub-item 1 shows Value and sub-item 2 shows
	/// ValueNew; the editing code indexes SubItems[1] and SubItems[2] on that layout.
	/// </summary>
	public class ConfigurationListView : System.Windows.Forms.ListView
	{
		/// <summary>
		/// Win32 scroll messages watched by WndProc so the floating editors are hidden when the
		/// rows move under them.
		/// </summary>
		private const int WM_HSCROLL = 276;

		private const int WM_VSCROLL = 277;

		private System.Windows.Forms.TextBox m_TextBox;

		private System.Windows.Forms.ComboBox m_ComboBox;

		/// <summary>
		/// Row being edited or targeted by the context menu; the editors, Rollback and
		/// EditCoordValue all write to this row's SubItems[2].
		/// </summary>
		private System.Windows.Forms.ListViewItem m_ActiveLVI;

		/// <summary>
		/// When true, items marked Hidden are skipped, the header stays "Name", the "Folders" type
		/// override is off and non-APF/RLF file paths open with notepad instead of a file dialog;
		/// defaults to true.
		/// </summary>
		private bool m_IsWorkflowOptions;

		/// <summary>
		/// Name passed to the last ApplyData; used for the header, the "Folders" type override and
		/// the caption of the blank-value prompt.
		/// </summary>
		private string m_ActiveKeyName;

		/// <summary>
		/// Combo selection recorded on a non-arrow KeyDown so KeyUp can tell whether a typed key
		/// changed the choice.
		/// </summary>
		private int m_ComboIndexOnKeyDown;

		/// <summary>
		/// Column 2 text captured when an editor opens so Escape can restore it; reset to empty on
		/// every selection.
		/// </summary>
		private string m_OriginalItemText;

		/// <summary>
		/// Bare file names, no directory, filled by ListSpecialFiles and offered by
		/// PopulateComboBoxFiles for APF and RLF file items.
		/// </summary>
		private System.Collections.ArrayList m_APFFiles;

		private System.Collections.ArrayList m_RLFFiles;

		/// <summary>
		/// Backing delegates for the two events, updated lock-free by the custom accessors.
		/// </summary>
		private System.EventHandler eItemChanged;

		private TalviTo.DigitalAnalyzer.ServiceTool.NanoStatusChangedEventHandler eStatusChanged;

		/// <summary>
		/// Static, so a coordinate copied in one list can be pasted into any other instance.
		/// </summary>
		private static TalviTo.IO.NanoCoordinate m_ContextCopiedCoord;

		/// <summary>
		/// Set by ContextMenuOpening only when the right-clicked row holds a NanoCoordinate;
		/// cleared otherwise.
		/// </summary>
		private TalviTo.IO.NanoCoordinate m_ContextSelectedCoord;

		private TalviTo.DigitalAnalyzer.ServiceTool.NanoConfigKeyItem m_ContextSelectedItem;

		/// <summary>
		/// Red by default; also the text colour of dirty rows in OnDrawSubItem.
		/// </summary>
		private System.Drawing.Color m_DirtyColor;

		/// <summary>
		/// Taken from application settings; paints selected rows and selected combo entries.
		/// </summary>
		private System.Drawing.Color m_HighlightColor;

		private System.Drawing.Color m_TextColor;

		private System.ComponentModel.IContainer components;

		private System.Windows.Forms.ComboBox comboBox1;

		private System.Windows.Forms.TextBox textBox1;

		private System.Windows.Forms.ContextMenuStrip contextMenuStrip1;

		private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem1;

		private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem2;

		private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem3;

		private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem4;
		/// <summary>
		/// InitializeComponent has to run first: the Context*Item properties index into the menu it
		/// builds, and the editors it creates are aliased into m_TextBox and m_ComboBox. The
		/// editors are added as child controls so they can sit over a cell.
		/// </summary>
		public ConfigurationListView()
		{
			this.m_DirtyColor = new System.Drawing.Color();
			this.m_HighlightColor = new System.Drawing.Color();
			this.m_TextColor = new System.Drawing.Color();
			this.InitializeComponent();
			this.ContextCopyItem.Click += new System.EventHandler(this.ContextCopyClick);
			this.ContextPasteItem.Click += new System.EventHandler(this.ContextPasteClick);
			this.ContextCopyCommandedItem.Click += new System.EventHandler(this.ContextCopyCommandedClick);
			this.ContextMenuStrip = this.contextMenuStrip1;
			this.m_TextBox = this.textBox1;
			this.m_ComboBox = this.comboBox1;
			this.Controls.Add(this.textBox1);
			this.Controls.Add(this.comboBox1);
			this.DoubleBuffered = true;
			this.m_ActiveLVI = null;
			this.m_IsWorkflowOptions = true;
			this.m_ActiveKeyName = "";
			this.m_APFFiles = new System.Collections.ArrayList();
			this.m_RLFFiles = new System.Collections.ArrayList();
			this.m_ComboIndexOnKeyDown = -1;
			this.m_OriginalItemText = "";
			this.m_DirtyColor = System.Drawing.Color.Red;
			this.m_TextColor = System.Drawing.Color.FromArgb(102, 102, 102);
			this.m_HighlightColor = TalviTo.DigitalAnalyzer.ServiceTool.Properties.Settings.Default.NanoBlueSelectedColor;
		}

		/// <summary>
		/// Null until a row is handled; also set when the context menu opens over a coordinate row.
		/// </summary>
		public System.Windows.Forms.ListViewItem ActiveItem
		{
			get
			{
				return this.m_ActiveLVI;
			}
		}

		public bool IsWorkflowOptions
		{
			get
			{
				return this.m_IsWorkflowOptions;
			}
			set
			{
				this.m_IsWorkflowOptions = value;
			}
		}

		public System.Drawing.Color NanoDirtyColor
		{
			get
			{
				return this.m_DirtyColor;
			}
		}

		public System.Drawing.Color NanoHighlightColor
		{
			get
			{
				return this.m_HighlightColor;
			}
		}

		public System.Drawing.Color NanoTextColor
		{
			get
			{
				return this.m_TextColor;
			}
		}

		[System.ComponentModel.Category("Action"), System.ComponentModel.Description("Fires when an item is changed.")]
		

		public event System.EventHandler NanoItemChanged
		{
			add
			{
				// Lock-free add: combine with the delegate last seen and swap it in only if no
				// other thread replaced it in between; otherwise retry with the newer value.
				System.EventHandler currentHandler = this.eItemChanged;
				System.EventHandler previousHandler;
				do
				{
					previousHandler = currentHandler;
					System.EventHandler newHandler = (System.EventHandler)System.Delegate.Combine(previousHandler, value);
					currentHandler = Interlocked.CompareExchange<System.EventHandler>(ref this.eItemChanged, newHandler, previousHandler);
				}
				while (currentHandler != previousHandler);
			}
			remove
			{
				// Same compare-and-swap retry as add, removing value instead.
				System.EventHandler currentHandler = this.eItemChanged;
				System.EventHandler previousHandler;
				do
				{
					previousHandler = currentHandler;
					System.EventHandler newHandler = (System.EventHandler)System.Delegate.Remove(previousHandler, value);
					currentHandler = Interlocked.CompareExchange<System.EventHandler>(ref this.eItemChanged, newHandler, previousHandler);
				}
				while (currentHandler != previousHandler);
			}
		}

		[System.ComponentModel.Category("Action"), System.ComponentModel.Description("Fires when the status message is changed (e.g. on error or special event).")]
		

		public event NanoStatusChangedEventHandler NanoStatusChanged
		{
			add
			{
				// Same retry scheme as NanoItemChanged, for the status handler.
				NanoStatusChangedEventHandler currentHandler = this.eStatusChanged;
				NanoStatusChangedEventHandler previousHandler;
				do
				{
					previousHandler = currentHandler;
					NanoStatusChangedEventHandler newHandler = (NanoStatusChangedEventHandler)System.Delegate.Combine(previousHandler, value);
					currentHandler = Interlocked.CompareExchange<NanoStatusChangedEventHandler>(ref this.eStatusChanged, newHandler, previousHandler);
				}
				while (currentHandler != previousHandler);
			}
			remove
			{
				NanoStatusChangedEventHandler currentHandler = this.eStatusChanged;
				NanoStatusChangedEventHandler previousHandler;
				do
				{
					previousHandler = currentHandler;
					NanoStatusChangedEventHandler newHandler = (NanoStatusChangedEventHandler)System.Delegate.Remove(previousHandler, value);
					currentHandler = Interlocked.CompareExchange<NanoStatusChangedEventHandler>(ref this.eStatusChanged, newHandler, previousHandler);
				}
				while (currentHandler != previousHandler);
			}
		}

		/// <summary>
		/// Both public overloads forward the key's member values to the private ApplyData and
		/// return its result.
		/// </summary>
		public bool ApplyData(TalviTo.DigitalAnalyzer.ServiceTool.NanoConfigHive nanoHive, string sKeyName)
		{
			return this.ApplyData(nanoHive.Members.Values, sKeyName);
		}

		public bool ApplyData(TalviTo.DigitalAnalyzer.ServiceTool.NanoWorkflowKey nanoKey, string sKeyName)
		{
			return this.ApplyData(nanoKey.Members.Values, sKeyName);
		}

		/// <summary>
		/// Rebuilds every row. The list and m_ActiveKeyName are reset before the null check, so
		/// null items or a null name leave an empty list and return false. Otherwise the result is
		/// that of ListSpecialFiles, which is false only when a calibration options file cannot be
		/// read.
		/// </summary>
		private bool ApplyData(System.Collections.Generic.IList<TalviTo.DigitalAnalyzer.ServiceTool.NanoConfigKeyItem> rkItems, string sKeyName)
		{
			base.Items.Clear();
			this.m_ActiveKeyName = sKeyName;
			bool result;
			if (rkItems == null || sKeyName == null)
			{
				result = false;
			}
			else
			{
				foreach (TalviTo.DigitalAnalyzer.ServiceTool.NanoConfigKeyItem keyItem in rkItems)
				{
					string indent = string.Empty;
					// In workflow options mode Hidden items are skipped; in the other mode all
					// items are listed.
					if (!this.m_IsWorkflowOptions || !keyItem.Hidden)
					{
						// Builds a tree prefix from Level. For Level 2: two copies of bar plus
						// five spaces, then a bar, then the horizontal bar and a space;
						// Substring(1) drops the leading bar, giving five spaces, bar, five
						// spaces, bar, dash, space. Level 0 gets no prefix.
						if (keyItem.Level > 0)
						{
							char c = '׀';
							string str = c.ToString() + "     ";
							for (int i = 0; i < keyItem.Level; i++)
							{
								indent += str;
							}
							c = '׀';
							indent = indent + c.ToString();
							c = '―';
							indent = indent + c.ToString() + " ";
							indent = indent.Substring(1);
						}
						System.Windows.Forms.ListViewItem listViewItem = new System.Windows.Forms.ListViewItem(indent + keyItem.Name);
						listViewItem.SubItems.Add(keyItem.Value);
						listViewItem.SubItems.Add(keyItem.ValueNew);
						// OnDrawSubItem, the editors and the context menu read the key item back
						// from this Tag.
						listViewItem.Tag = keyItem;
						if (keyItem.Dirty)
						{
							listViewItem.ForeColor = this.m_DirtyColor;
						}
						base.Items.Add(listViewItem);
					}
				}
				// Workflow options keep a plain header; other keys show their name, e.g. "Name:
				// Folders".
				if (this.m_IsWorkflowOptions)
				{
					base.Columns[0].Text = "Name";
				}
				else
				{
					base.Columns[0].Text = string.Format("Name: {0}", sKeyName);
				}
				this.Sorting = System.Windows.Forms.SortOrder.None;
				base.Sort();
				result = this.ListSpecialFiles(sKeyName);
			}
			return result;
		}

		/// <summary>
		/// Opens a single-file dialog starting in the current file's folder and filtered to its
		/// extension, e.g. "D:\data\x.cfg" gives the filter "cfg (*.cfg)|*.cfg". With no current
		/// file there is no filter or start folder. Returns the chosen path, or null on cancel.
		/// </summary>
		private string BrowseForFile(string currentFile, string sName)
		{
			System.IO.FileInfo fileInfo = string.IsNullOrEmpty(currentFile) ? null : new System.IO.FileInfo(currentFile);
			System.Windows.Forms.OpenFileDialog openFileDialog = new System.Windows.Forms.OpenFileDialog();
			openFileDialog.InitialDirectory = fileInfo != null ? fileInfo.DirectoryName : string.Empty;
			openFileDialog.Multiselect = false;
			openFileDialog.Title = "Please select a new file";
			if (fileInfo != null)
			{
				openFileDialog.Filter = string.Format("{0} (*.{0})|*.{0}", fileInfo.Extension.Remove(0, 1));
			}
			string result;
			if (openFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
			{
				result = openFileDialog.FileName;
			}
			else
			{
				result = null;
			}
			return result;
		}

		/// <summary>
		/// Picks the caption by comparing the item name, ignoring case, with the MTX, RLF and APF
		/// folder tag names, falling back to a generic caption. Returns the selected path, or null
		/// when the dialog is not confirmed.
		/// </summary>
		private string BrowseForFolder(string currentFolder, string sItemName)
		{
			string description = "Please select folder.";
			if (string.Compare(sItemName, Constants.NanoConfigKeyFolderTags.MTXFolder.ToString(), true) == 0)
			{
				description = "Please select the folder containing the MTX files to use for updating the selected APF file.";
			}
			else if (string.Compare(sItemName, Constants.NanoConfigKeyFolderTags.RLFFolder.ToString(), true) == 0)
			{
				description = "Please select the folder containing the RLF files.";
			}
			else if (string.Compare(sItemName, Constants.NanoConfigKeyFolderTags.APFFolder.ToString(), true) == 0)
			{
				description = "Please select the folder containing the APF files.";
			}
			FolderBrowserDialog folderBrowserDialog = new FolderBrowserDialog();
			folderBrowserDialog.Description = description;
			folderBrowserDialog.SelectedPath = currentFolder;
			folderBrowserDialog.ShowNewFolderButton = false;
			folderBrowserDialog.RootFolder = Environment.SpecialFolder.MyComputer;
			DialogResult dialogResult = folderBrowserDialog.ShowDialog(this);
			string result;
			if (dialogResult == DialogResult.OK)
			{
				result = folderBrowserDialog.SelectedPath;
			}
			else
			{
				result = null;
			}
			return result;
		}

		/// <summary>
		/// Empties the rows and restores the plain header; the APF and RLF lists are kept.
		/// </summary>
		public void ClearData()
		{
			base.Items.Clear();
			base.Columns[0].Text = "Name";
		}

		/// <summary>
		/// Places the editor over column 2 of the active row. Example: column widths 200, 150 and
		/// 180, display width 600, row left 0: width 600 - 350 = 250, capped to 180, left 350.
		/// Scrolled so the row's left is -400: width 1000 - 350 = 650, capped to 180, left -50,
		/// then clipped to width 130 at left 0. A negative width makes OnHandleItemSelected skip
		/// editing.
		/// </summary>
		private System.Drawing.Rectangle DetermineDisplayBounds(System.Windows.Forms.ListViewItem lvItem)
		{
			System.Drawing.Rectangle bounds = lvItem.Bounds;
			int leftColumnsWidth = base.Columns[0].Width + base.Columns[1].Width;
			System.Drawing.Rectangle displayRectangle = this.DisplayRectangle;
			int widthToRight = displayRectangle.Width - this.m_ActiveLVI.Bounds.Left;
			int width = widthToRight - leftColumnsWidth;
			int left = leftColumnsWidth + this.m_ActiveLVI.Bounds.Left;
			if (width > base.Columns[2].Width)
			{
				width = base.Columns[2].Width;
			}
			if (left < 0)
			{
				width += left;
				left = 0;
			}
			bounds.Width = width;
			bounds.X = left;
			return bounds;
		}

		/// <summary>
		/// Hides whichever in-place editor is showing.
		/// </summary>
		public void FlushActiveInput()
		{
			if (this.m_TextBox.Visible)
			{
				this.m_TextBox.Hide();
			}
			if (this.m_ComboBox.Visible)
			{
				this.m_ComboBox.Hide();
			}
		}

		/// <summary>
		/// Null for a null row or one whose Tag is not a NanoConfigKeyItem.
		/// </summary>
		private TalviTo.DigitalAnalyzer.ServiceTool.NanoConfigKeyItem GetNanoConfigKeyItem(System.Windows.Forms.ListViewItem lvItem)
		{
			TalviTo.DigitalAnalyzer.ServiceTool.NanoConfigKeyItem result = null;
			if (lvItem != null)
			{
				result = (lvItem.Tag as TalviTo.DigitalAnalyzer.ServiceTool.NanoConfigKeyItem);
			}
			return result;
		}

		/// <summary>
		/// Returns 0 for the name column, 1 or 2 for the value columns, and -1 when there is no row
		/// or the point lies outside its sub-items.
		/// </summary>
		private int GetSubItemColumnIndex(System.Windows.Forms.ListViewItem lvItem, int eX, int eY)
		{
			int result;
			if (lvItem != null)
			{
				System.Windows.Forms.ListViewItem.ListViewSubItem subItemAt = lvItem.GetSubItemAt(eX, eY);
				if (subItemAt != null)
				{
					result = lvItem.SubItems.IndexOf(subItemAt);
					return result;
				}
			}
			result = -1;
			return result;
		}

		/// <summary>
		/// Case-insensitive match against the APF and RLF file tag names; these items get a combo
		/// of file names.
		/// </summary>
		private bool IsApfRlfFile(string sItemName)
		{
			return string.Compare(sItemName, Constants.NanoConfigKeyFileTags.APFFile.ToString(), true) == 0 || string.Compare(sItemName, Constants.NanoConfigKeyFileTags.RLFFile.ToString(), true) == 0;
		}

		/// <summary>
		/// An empty path leaves the list untouched, so it keeps names from an earlier call;
		/// otherwise the list is cleared and refilled with the bare names of files matching "*." +
		/// fileExt directly in that folder.
		/// </summary>
		private void ListFiles(string folderPath, string fileExt, System.Collections.ArrayList fileList)
		{
			if (!string.IsNullOrEmpty(folderPath))
			{
				fileList.Clear();
				System.IO.DirectoryInfo directoryInfo = new System.IO.DirectoryInfo(folderPath);
				System.IO.FileInfo[] files = directoryInfo.GetFiles("*." + fileExt);
				System.IO.FileInfo[] array = files;
				for (int i = 0; i < array.Length; i++)
				{
					System.IO.FileInfo fileInfo = array[i];
					fileList.Add(fileInfo.Name);
				}
			}
		}

		/// <summary>
		/// For the AutoCalibration key, reads its options and lists APF and RLF files from the
		/// configured folders; for AutoCalAdj only APF files. A failed Read returns false with the
		/// lists unchanged; any other key returns true without touching them.
		/// </summary>
		private bool ListSpecialFiles(string sKeyName)
		{
			TalviTo.DigitalAnalyzer.ServiceTool.NanoWorkflowFile nanoWorkflowFile = new TalviTo.DigitalAnalyzer.ServiceTool.NanoWorkflowFile();
			bool result;
			if (string.Compare(sKeyName, Constants.NanoWorkflowType.AutoCalibration.ToString(), true) == 0)
			{
				object obj = new TalviTo.DigitalAnalyzer.ServiceTool.NanoAutoCalibrationOptions();
				if (!nanoWorkflowFile.Read(Constants.NanoWorkflowType.AutoCalibration, ref obj))
				{
					result = false;
					return result;
				}
				this.ListFiles(((TalviTo.DigitalAnalyzer.ServiceTool.NanoAutoCalibrationOptions)obj).Config.APFFolder, "APF", this.m_APFFiles);
				this.ListFiles(((TalviTo.DigitalAnalyzer.ServiceTool.NanoAutoCalibrationOptions)obj).Config.RLFFolder, "RLF", this.m_RLFFiles);
			}
			else if (string.Compare(sKeyName, Constants.NanoWorkflowType.AutoCalAdj.ToString(), true) == 0)
			{
				object obj = new TalviTo.DigitalAnalyzer.ServiceTool.NanoAutoCalAdjOptions();
				if (!nanoWorkflowFile.Read(Constants.NanoWorkflowType.AutoCalAdj, ref obj))
				{
					result = false;
					return result;
				}
				this.ListFiles(((TalviTo.DigitalAnalyzer.ServiceTool.NanoAutoCalAdjOptions)obj).Config.APFFolder, "APF", this.m_APFFiles);
			}
			result = true;
			return result;
		}

		/// <summary>
		/// Decides how to edit a row. It needs a row with three sub-items, a tagged key item whose
		/// PropInfo marks it as a value, and a non-negative editor width; otherwise nothing opens.
		/// The new-value text is saved before any editor opens so Escape can restore it.
		/// </summary>
		private void OnHandleItemSelected(System.Windows.Forms.ListViewItem lvItem)
		{
			this.m_OriginalItemText = "";
			this.m_ActiveLVI = lvItem;
			if (this.m_ActiveLVI != null)
			{
				if (this.m_ActiveLVI.SubItems.Count >= 3)
				{
					System.Windows.Forms.ListViewItem.ListViewSubItem valueSubItem = this.m_ActiveLVI.SubItems[1];
					if (valueSubItem != null)
					{
						System.Windows.Forms.ListViewItem.ListViewSubItem newValueSubItem = this.m_ActiveLVI.SubItems[2];
						if (newValueSubItem != null)
						{
							TalviTo.DigitalAnalyzer.ServiceTool.NanoConfigKeyItem nanoConfigKeyItem = this.GetNanoConfigKeyItem(this.m_ActiveLVI);
							if (nanoConfigKeyItem != null)
							{
								if (nanoConfigKeyItem.PropInfo.IsValue)
								{
									string text = newValueSubItem.Text;
									this.m_OriginalItemText = text;
									System.Drawing.Rectangle rectangle = this.DetermineDisplayBounds(this.m_ActiveLVI);
									if (rectangle.Width >= 0)
									{
										Constants.NanoConfigKeyTypes type = nanoConfigKeyItem.Type;
										// Outside workflow options, every value item under the
										// "Folders" key is edited as a folder whatever its
										// declared type.
										if (!this.m_IsWorkflowOptions && this.m_ActiveKeyName != null && this.m_ActiveKeyName.Equals("Folders", StringComparison.InvariantCultureIgnoreCase))
										{
											type = Constants.NanoConfigKeyTypes.eFolder;
										}
										// Order matters: enum and bool properties get a combo
										// before Type is consulted, so their declared Type does
										// not pick the editor.
										if (nanoConfigKeyItem.PropInfo.IsEnum)
										{
											TalviTo.DigitalAnalyzer.ServiceTool.ConfigurationHelper.Populate(this.m_ComboBox, nanoConfigKeyItem.PropInfo.SerializeAsType);
											this.ShowComboBox(rectangle, text);
										}
										else if (nanoConfigKeyItem.PropInfo.SerializeAsType == typeof(bool))
										{
											TalviTo.DigitalAnalyzer.ServiceTool.ConfigurationHelper.PopulateBoolean(this.m_ComboBox);
											this.ShowComboBox(rectangle, text);
										}
										else if (type == Constants.NanoConfigKeyTypes.eNumeric || type == Constants.NanoConfigKeyTypes.eString)
										{
											this.ShowTextBox(rectangle, text);
										}
										else if (type == Constants.NanoConfigKeyTypes.eFolder)
										{
											string folder = this.BrowseForFolder(valueSubItem.Text, nanoConfigKeyItem.Name);
											if (!string.IsNullOrEmpty(folder))
											{
												this.UpdateListViewItemTag(folder);
											}
										}
										else if (type == Constants.NanoConfigKeyTypes.eFilePath)
										{
											// APF and RLF file items choose from the names
											// gathered by ListSpecialFiles.
											if (this.IsApfRlfFile(nanoConfigKeyItem.Name))
											{
												if (this.PopulateComboBoxFiles(nanoConfigKeyItem.Name))
												{
													this.ShowComboBox(rectangle, text);
												}
												this.ShowComboBox(rectangle, text);
											}
											else if (this.m_IsWorkflowOptions)
											{
												MainForm.OpenFile(text, "notepad.exe");
											}
											else
											{
												// Outside workflow options a file dialog replaces
												// the path and commits it the same way as a folder.
												string file = this.BrowseForFile(valueSubItem.Text, nanoConfigKeyItem.Name);
												if (!string.IsNullOrEmpty(file))
												{
													this.UpdateListViewItemTag(file);
												}
											}
										}
									}
								}
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Fills the combo with the listed APF or RLF file names and returns true; any other name
		/// leaves the combo empty and returns false.
		/// </summary>
		private bool PopulateComboBoxFiles(string sName)
		{
			System.Collections.ArrayList arrayList = null;
			this.m_ComboBox.Items.Clear();
			if (string.Compare(sName, Constants.NanoConfigKeyFileTags.APFFile.ToString(), true) == 0)
			{
				arrayList = this.m_APFFiles;
			}
			else if (string.Compare(sName, Constants.NanoConfigKeyFileTags.RLFFile.ToString(), true) == 0)
			{
				arrayList = this.m_RLFFiles;
			}
			bool result;
			if (arrayList != null)
			{
				foreach (object file in arrayList)
				{
					this.m_ComboBox.Items.Add(file);
				}
				result = true;
			}
			else
			{
				result = false;
			}
			return result;
		}

		/// <summary>
		/// Raises NanoStatusChanged with the message; UpdateListViewItemTag sends an empty message
		/// at the start of each commit.
		/// </summary>
		private void Report(string message)
		{
			TalviTo.DigitalAnalyzer.ServiceTool.NanoStatusChangedEventArgs nanoStatusChangedEventArgs = new TalviTo.DigitalAnalyzer.ServiceTool.NanoStatusChangedEventArgs();
			nanoStatusChangedEventArgs.StatusInfo.Value = message;
			this.OnNanoStatusChanged(this, nanoStatusChangedEventArgs);
		}

		/// <summary>
		/// Undoes the pending edit: the key item's own Rollback, an empty column 2 and the default
		/// grey text colour.
		/// </summary>
		private void Rollback(TalviTo.DigitalAnalyzer.ServiceTool.NanoConfigKeyItem nanoKeyItem)
		{
			nanoKeyItem.Rollback();
			this.m_ActiveLVI.SubItems[2].Text = "";
			this.m_ActiveLVI.ForeColor = this.m_TextColor;
		}

		/// <summary>
		/// Commits column 2 of the active row. Blank text on a string item asks whether to accept
		/// it and rolls back on No; blank text on any other type rolls back silently. Text equal to
		/// the current Value, ignoring case, also rolls back, so "ON" over "on" is no change.
		/// Anything else marks the item dirty, stores ValueNew and raises NanoItemChanged. The
		/// active row must be tagged with a key item.
		/// </summary>
		private void UpdateListViewItemTag()
		{
			this.Report("");
			TalviTo.DigitalAnalyzer.ServiceTool.NanoConfigKeyItem nanoConfigKeyItem = this.GetNanoConfigKeyItem(this.m_ActiveLVI);
			string text = this.m_ActiveLVI.SubItems[2].Text;
			if (string.IsNullOrEmpty(text) && nanoConfigKeyItem.Type == Constants.NanoConfigKeyTypes.eString)
			{
				string question = string.Format("Accept blank value for {0}?", nanoConfigKeyItem.Name);
				System.Windows.Forms.DialogResult dialogResult = System.Windows.Forms.MessageBox.Show(question, this.m_ActiveKeyName, System.Windows.Forms.MessageBoxButtons.YesNo, System.Windows.Forms.MessageBoxIcon.Question);
				if (dialogResult == System.Windows.Forms.DialogResult.No)
				{
					this.Rollback(nanoConfigKeyItem);
					return;
				}
			}
			else if (string.IsNullOrEmpty(text))
			{
				this.Rollback(nanoConfigKeyItem);
				return;
			}
			if (string.Compare(nanoConfigKeyItem.Value, text, true) == 0)
			{
				this.Rollback(nanoConfigKeyItem);
				return;
			}
			nanoConfigKeyItem.Dirty = true;
			nanoConfigKeyItem.ValueNew = text;
			this.m_ActiveLVI.SubItems[2].Text = text;
			this.m_ActiveLVI.ForeColor = this.m_DirtyColor;
			this.OnNanoItemChanged(this, new System.EventArgs());
		}

		/// <summary>
		/// Writes a dialog result into column 2 and commits it; does nothing when no row is active.
		/// </summary>
		private void UpdateListViewItemTag(string sNewText)
		{
			if (this.m_ActiveLVI != null)
			{
				this.m_ActiveLVI.SubItems[2].Text = sNewText;
				this.UpdateListViewItemTag();
			}
		}

		/// <summary>
		/// The sender argument is ignored; handlers always receive this control.
		/// </summary>
		private void OnNanoItemChanged(object sender, System.EventArgs e)
		{
			if (this.eItemChanged != null)
			{
				this.eItemChanged(this, e);
			}
		}

		private void OnNanoStatusChanged(object sender, TalviTo.DigitalAnalyzer.ServiceTool.NanoStatusChangedEventArgs e)
		{
			if (this.eStatusChanged != null)
			{
				this.eStatusChanged(this, e);
			}
		}

		/// <summary>
		/// Filters keystrokes for numeric items by setting Handled, which drops the key. Control
		/// keys such as Backspace pass; '-' only at caret position 0 and only when none is present;
		/// '.' only once; any other non-digit is refused with a status message. Example: with "-3"
		/// and the caret at 0, a second '-' is refused.
		/// </summary>
		private void HandleNumberKeyPress(System.Windows.Forms.KeyPressEventArgs e)
		{
			if (!char.IsControl(e.KeyChar))
			{
				if (e.KeyChar == '-')
				{
					if (this.m_TextBox.SelectionStart != 0)
					{
						this.Report("Will only accept '-' as the first character");
						e.Handled = true;
						return;
					}
					if (this.m_TextBox.Text.IndexOf('-') > -1)
					{
						this.Report("Will only accept one '-' character");
						e.Handled = true;
						return;
					}
				}
				else
				{
					if (e.KeyChar == '.')
					{
						if (this.m_TextBox.Text.IndexOf('.') > -1)
						{
							this.Report("Will only accept one '.' character");
							e.Handled = true;
						}
						return;
					}
					if (!char.IsDigit(e.KeyChar))
					{
						this.Report(string.Format("Invalid numeric character ' {0} ' ignored", new string(e.KeyChar, 1)));
						e.Handled = true;
						return;
					}
				}
			}
		}

		/// <summary>
		/// Hides the text box and gives focus back to the list.
		/// </summary>
		private void HideTextBox()
		{
			this.m_TextBox.Visible = false;
			this.Select();
		}

		/// <summary>
		/// True only for a lone "." or "-", input that has begun a number but holds no digits yet.
		/// </summary>
		private bool IsNegativeOrDecimal(string strText)
		{
			return !string.IsNullOrEmpty(strText) && strText.Length == 1 && (strText == "." || strText == "-");
		}

		/// <summary>
		/// True when the text starts with "00", e.g. "00" or "007"; "0.5" and "10" are false.
		/// </summary>
		private bool IsLeadingZeros(string strText)
		{
			return !string.IsNullOrEmpty(strText) && strText.Length >= 2 && strText.Substring(0, 1) == "0" && strText.Substring(1, 1) == "0";
		}

		/// <summary>
		/// Deletes the character just before the caret; with the caret at 0 it drops the last
		/// character. Example: "00" with the caret at 2 becomes "0".
		/// </summary>
		private void RemoveNewestChar(System.Windows.Forms.TextBox textBox)
		{
			int selectionStart = textBox.SelectionStart;
			string text = textBox.Text;
			if (selectionStart > 0)
			{
				textBox.SelectionStart = selectionStart - 1;
				textBox.SelectionLength = 1;
				textBox.SelectedText = "";
				return;
			}
			if (text.Length > 0)
			{
				textBox.Text = text.Substring(0, text.Length - 1);
				return;
			}
		}

		/// <summary>
		/// Places the text box over the cell, fills it and focuses it so typing goes straight into
		/// it.
		/// </summary>
		private void ShowTextBox(System.Drawing.Rectangle displayBounds, string displayText)
		{
			this.m_TextBox.Bounds = displayBounds;
			this.m_TextBox.Text = displayText;
			this.m_TextBox.Visible = true;
			this.m_TextBox.BringToFront();
			this.m_TextBox.Focus();
		}

		/// <summary>
		/// Escape puts back the text saved when editing began and hides the box; Enter just hides
		/// it; other keys go through HandleNumberKeyPress for numeric items only.
		/// </summary>
		private void textBox1_KeyPress(object sender, System.Windows.Forms.KeyPressEventArgs e)
		{
			if (e.KeyChar != (char)27)
			{
				if (e.KeyChar != '\r')
				{
					TalviTo.DigitalAnalyzer.ServiceTool.NanoConfigKeyItem nanoConfigKeyItem = this.GetNanoConfigKeyItem(this.m_ActiveLVI);
					if (nanoConfigKeyItem != null && nanoConfigKeyItem.Type == Constants.NanoConfigKeyTypes.eNumeric)
					{
						this.HandleNumberKeyPress(e);
					}
					return;
				}
				this.HideTextBox();
				return;
			}
			this.m_TextBox.Text = this.m_OriginalItemText;
			this.HideTextBox();
		}

		/// <summary>
		/// Commits only while the box is still visible. String items take the text as typed; a lone
		/// '-' or '.' is stored as blank, which UpdateListViewItemTag rolls back for non-string
		/// items; anything else is copied and committed.
		/// </summary>
		private void textBox1_Leave(object sender, System.EventArgs e)
		{
			if (this.m_TextBox.Visible)
			{
				TalviTo.DigitalAnalyzer.ServiceTool.NanoConfigKeyItem nanoConfigKeyItem = this.GetNanoConfigKeyItem(this.m_ActiveLVI);
				if (nanoConfigKeyItem != null)
				{
					if (nanoConfigKeyItem.Type == Constants.NanoConfigKeyTypes.eString)
					{
						this.m_ActiveLVI.SubItems[2].Text = this.m_TextBox.Text;
					}
					else if (this.IsNegativeOrDecimal(this.m_TextBox.Text))
					{
						this.m_ActiveLVI.SubItems[2].Text = "";
					}
					else
					{
						this.m_ActiveLVI.SubItems[2].Text = this.m_TextBox.Text;
					}
					this.UpdateListViewItemTag();
				}
				if (this.m_TextBox.Visible)
				{
					this.m_TextBox.Visible = false;
				}
			}
		}

		/// <summary>
		/// Runs on every change, including ones set in code. A second leading zero is removed
		/// first, for every type, strings included. Text that parses as a number is mirrored live
		/// into column 2; for non-string items any other non-empty text, except a lone '-' or '.',
		/// loses its newest character, so typing "1a" reports and returns to "1".
		/// </summary>
		private void textBox1_TextChanged(object sender, System.EventArgs e)
		{
			if (this.IsLeadingZeros(this.m_TextBox.Text))
			{
				this.Report("Extra leading zero ignored");
				this.RemoveNewestChar(this.m_TextBox);
			}
			string text = this.m_TextBox.Text;
			double doubleValue;
			if (double.TryParse(text, out doubleValue))
			{
				this.m_ActiveLVI.SubItems[2].Text = text;
			}
			else
			{
				int intValue;
				if (int.TryParse(text, out intValue))
				{
					this.m_ActiveLVI.SubItems[2].Text = text;
				}
				else
				{
					TalviTo.DigitalAnalyzer.ServiceTool.NanoConfigKeyItem nanoConfigKeyItem = this.GetNanoConfigKeyItem(this.m_ActiveLVI);
					if (nanoConfigKeyItem != null && nanoConfigKeyItem.Type != Constants.NanoConfigKeyTypes.eString && !this.IsNegativeOrDecimal(text) && !string.IsNullOrEmpty(text))
					{
						this.Report("Invalid character entry removed");
						this.RemoveNewestChar(this.m_TextBox);
					}
				}
			}
			this.m_TextBox.Visible = true;
		}

		/// <summary>
		/// Owner-draws each combo entry: selected entries use the highlight colour with white text,
		/// others the default colours. Index -1 means no entry, so nothing is drawn. Brushes are
		/// disposed right after use.
		/// </summary>
		private void comboBox1_DrawItem(object sender, System.Windows.Forms.DrawItemEventArgs e)
		{
			if (e.Index >= 0)
			{
				e.DrawFocusRectangle();
				bool isSelected = (e.State & System.Windows.Forms.DrawItemState.Selected) > System.Windows.Forms.DrawItemState.None;
				System.Drawing.SolidBrush backBrush;
				if (isSelected)
				{
					backBrush = new System.Drawing.SolidBrush(this.m_HighlightColor);
				}
				else
				{
					backBrush = new System.Drawing.SolidBrush(e.BackColor);
				}
				System.Drawing.SolidBrush textBrush;
				if (isSelected)
				{
					textBrush = new System.Drawing.SolidBrush(System.Drawing.Color.White);
				}
				else
				{
					textBrush = new System.Drawing.SolidBrush(e.ForeColor);
				}
				e.Graphics.FillRectangle(backBrush, e.Bounds);
				backBrush.Dispose();
				string text = ((System.Windows.Forms.ComboBox)sender).Items[e.Index].ToString();
				e.Graphics.DrawString(text, e.Font, textBrush, (float)e.Bounds.X, (float)(e.Bounds.Y + 1));
				textBrush.Dispose();
			}
		}

		/// <summary>
		/// Closing the drop-down hides the combo and returns focus to the list.
		/// </summary>
		private void comboBox1_DropDownClosed(object sender, System.EventArgs e)
		{
			this.HideComboBox();
		}

		/// <summary>
		/// Escape reselects the entry matching the saved original text exactly, or clears the
		/// selection when none matches or the text was empty, then hides without passing the key
		/// on; Enter hides the same way. Any other non-arrow key records the selection so KeyUp can
		/// compare.
		/// </summary>
		private void comboBox1_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
		{
			if (e.KeyCode == System.Windows.Forms.Keys.Escape)
			{
				int selectedIndex = -1;
				if (!string.IsNullOrEmpty(this.m_OriginalItemText))
				{
					selectedIndex = this.m_ComboBox.FindStringExact(this.m_OriginalItemText);
				}
				this.m_ComboBox.SelectedIndex = selectedIndex;
				e.Handled = true;
				e.SuppressKeyPress = true;
				this.HideComboBox();
				return;
			}
			if (e.KeyCode == System.Windows.Forms.Keys.Return)
			{
				e.Handled = true;
				e.SuppressKeyPress = true;
				this.HideComboBox();
				return;
			}
			if (!this.IsArrowKey(e.KeyCode))
			{
				this.m_ComboIndexOnKeyDown = this.m_ComboBox.SelectedIndex;
			}
		}

		/// <summary>
		/// A typed non-arrow key that changed the selection, such as a letter jumping to an entry,
		/// hides the combo at once; arrow keys only move the selection.
		/// </summary>
		private void comboBox1_KeyUp(object sender, System.Windows.Forms.KeyEventArgs e)
		{
			if (e.KeyCode != System.Windows.Forms.Keys.Return)
			{
				if (!this.IsArrowKey(e.KeyCode) && this.m_ComboIndexOnKeyDown != this.m_ComboBox.SelectedIndex)
				{
					this.m_ComboBox.Visible = false;
					e.Handled = true;
				}
			}
		}

		/// <summary>
		/// Choosing text equal to the current Value, ignoring case, hands UpdateListViewItemTag a
		/// blank new value; any other choice is written and committed. Assumes an active row.
		/// </summary>
		private void comboBox1_Leave(object sender, System.EventArgs e)
		{
			if (string.Compare(this.m_ActiveLVI.SubItems[1].Text, this.m_ComboBox.Text, true) != 0)
			{
				this.m_ActiveLVI.SubItems[2].Text = this.m_ComboBox.Text;
			}
			else
			{
				this.m_ActiveLVI.SubItems[2].Text = "";
			}
			this.UpdateListViewItemTag();
			this.HideComboBox();
		}

		/// <summary>
		/// Hides the combo and gives focus back to the list.
		/// </summary>
		private void HideComboBox()
		{
			this.m_ComboBox.Visible = false;
			this.Select();
		}

		private bool IsArrowKey(System.Windows.Forms.Keys key)
		{
			return key == System.Windows.Forms.Keys.Up || key == System.Windows.Forms.Keys.Down || key == System.Windows.Forms.Keys.Left || key == System.Windows.Forms.Keys.Right;
		}

		/// <summary>
		/// Sets bounds and text first, then drops the list open before showing and focusing it, so
		/// the choices appear at once.
		/// </summary>
		private void ShowComboBox(System.Drawing.Rectangle displayBounds, string displayText)
		{
			this.m_ComboBox.Bounds = displayBounds;
			this.m_ComboBox.Text = displayText;
			this.m_ComboBox.DroppedDown = true;
			this.m_ComboBox.Visible = true;
			this.m_ComboBox.BringToFront();
			this.m_ComboBox.Focus();
		}

		/// <summary>
		/// With OwnerDraw set, headers would otherwise be left blank; DrawDefault hands them back
		/// to the system.
		/// </summary>
		protected override void OnDrawColumnHeader(System.Windows.Forms.DrawListViewColumnHeaderEventArgs e)
		{
			e.DrawDefault = true;
			base.OnDrawColumnHeader(e);
		}

		/// <summary>
		/// Left empty: in Details view every cell, column 0 included, is painted by OnDrawSubItem.
		/// </summary>
		protected override void OnDrawItem(System.Windows.Forms.DrawListViewItemEventArgs e)
		{
		}

		/// <summary>
		/// Paints one cell: selected rows get the highlight background and white text, dirty items
		/// red text, others the list's own colours. The colour comes from the tagged item's Dirty
		/// flag, not from the row's ForeColor. Long text ends with an ellipsis.
		/// </summary>
		protected override void OnDrawSubItem(System.Windows.Forms.DrawListViewSubItemEventArgs e)
		{
			TalviTo.DigitalAnalyzer.ServiceTool.NanoConfigKeyItem nanoConfigKeyItem = this.GetNanoConfigKeyItem(e.Item);
			bool isDirty = false;
			if (nanoConfigKeyItem != null)
			{
				isDirty = nanoConfigKeyItem.Dirty;
			}
			System.Drawing.Color backColor = this.BackColor;
			System.Drawing.Color textColor = this.ForeColor;
			if (e.Item.Selected)
			{
				backColor = this.m_HighlightColor;
				textColor = System.Drawing.Color.White;
			}
			else if (isDirty)
			{
				textColor = this.m_DirtyColor;
			}
			using (System.Drawing.Brush brush = new System.Drawing.SolidBrush(backColor))
			{
				e.Graphics.FillRectangle(brush, e.Bounds);
			}
			System.Windows.Forms.TextRenderer.DrawText(e.Graphics, e.SubItem.Text, this.Font, e.Bounds, textColor, System.Windows.Forms.TextFormatFlags.EndEllipsis);
		}

		/// <summary>
		/// Enter on the selected row opens its editor just as a click would; the key is still
		/// passed to the base handler.
		/// </summary>
		protected override void OnKeyDown(System.Windows.Forms.KeyEventArgs e)
		{
			if (e.KeyCode == System.Windows.Forms.Keys.Return && base.SelectedItems.Count > 0)
			{
				System.Windows.Forms.ListViewItem listViewItem = base.SelectedItems[0];
				if (listViewItem != null)
				{
					this.OnHandleItemSelected(listViewItem);
				}
			}
			base.OnKeyDown(e);
		}

		/// <summary>
		/// A single click opens an editor only from the value columns 1 and 2.
		/// </summary>
		protected override void OnMouseClick(System.Windows.Forms.MouseEventArgs e)
		{
			this.OnMouseClick(e, false);
			base.OnMouseClick(e);
		}

		/// <summary>
		/// Shared by single and double click: a double click acts only on the name column 0, a
		/// single click only on columns 1 and 2.
		/// </summary>
		private void OnMouseClick(System.Windows.Forms.MouseEventArgs e, bool bDoubleClick)
		{
			System.Windows.Forms.ListViewItem clickedItem = base.GetItemAt(e.X, e.Y);
			if (clickedItem != null)
			{
				int subItemColumnIndex = this.GetSubItemColumnIndex(clickedItem, e.X, e.Y);
				if (bDoubleClick)
				{
					if (subItemColumnIndex == 0)
					{
						this.OnHandleItemSelected(clickedItem);
					}
				}
				else if (subItemColumnIndex == 1 || subItemColumnIndex == 2)
				{
					this.OnHandleItemSelected(clickedItem);
				}
			}
		}

		protected override void OnMouseDoubleClick(System.Windows.Forms.MouseEventArgs e)
		{
			this.OnMouseClick(e, true);
			base.OnMouseClick(e);
		}

		/// <summary>
		/// Any scroll message hides a visible editor, since it would otherwise float over a
		/// different row; the message is then processed as usual.
		/// </summary>
		protected override void WndProc(ref System.Windows.Forms.Message m)
		{
			if (m.Msg == WM_VSCROLL || m.Msg == WM_HSCROLL)
			{
				if (this.m_TextBox != null && this.m_TextBox.Visible)
				{
					this.m_TextBox.Visible = false;
				}
				if (this.m_ComboBox != null && this.m_ComboBox.Visible)
				{
					this.m_ComboBox.Visible = false;
				}
			}
			base.WndProc(ref m);
		}

		/// <summary>
		/// These four properties rely on the item order given to the menu in InitializeComponent:
		/// copy, paste, copy commanded, then the disabled feedback line.
		/// </summary>
		private System.Windows.Forms.ToolStripItem ContextCopyItem
		{
			get
			{
				return this.contextMenuStrip1.Items[0];
			}
		}

		private System.Windows.Forms.ToolStripItem ContextPasteItem
		{
			get
			{
				return this.contextMenuStrip1.Items[1];
			}
		}

		private System.Windows.Forms.ToolStripItem ContextCopyCommandedItem
		{
			get
			{
				return this.contextMenuStrip1.Items[2];
			}
		}

		private System.Windows.Forms.ToolStripItem ContextFeedbackItem
		{
			get
			{
				return this.contextMenuStrip1.Items[3];
			}
		}

		/// <summary>
		/// Refreshes the feedback line with the shared copied coordinate and enables Paste once one
		/// exists; Paste starts disabled and is only ever enabled here.
		/// </summary>
		private void ContextUpdate()
		{
			if (ConfigurationListView.m_ContextCopiedCoord != null)
			{
				this.ContextFeedbackItem.Text = "Copied: " + this.ToString(ConfigurationListView.m_ContextCopiedCoord);
				if (!this.ContextPasteItem.Enabled)
				{
					this.ContextPasteItem.Enabled = true;
				}
			}
			else
			{
				this.ContextFeedbackItem.Text = "Copied: NA";
			}
		}

		private void ContextCopy(TalviTo.IO.NanoCoordinate coord)
		{
			ConfigurationListView.m_ContextCopiedCoord = coord;
			this.ContextUpdate();
		}

		private void ContextCopyClick(object sender, System.EventArgs e)
		{
			this.ContextCopy(this.m_ContextSelectedCoord);
		}

		/// <summary>
		/// Copies the stage position reported by the cached scanner; does nothing when no scanner
		/// is cached.
		/// </summary>
		private void ContextCopyCommandedClick(object sender, System.EventArgs e)
		{
			if (MainForm.CachedNanoScanner != null)
			{
				TalviTo.IO.NanoCoordinate stagePosition = MainForm.CachedNanoScanner.GetStagePosition();
				this.ContextCopy(stagePosition);
			}
		}

		/// <summary>
		/// The menu opens only over the name column of a row whose property object is a
		/// NanoCoordinate; otherwise the selection is cleared and Cancel suppresses the menu. On
		/// success the row becomes m_ActiveLVI so a paste writes into it.
		/// </summary>
		private void ContextMenuOpening(object sender, System.ComponentModel.CancelEventArgs e)
		{
			System.Drawing.Point point = this.PointToClient(System.Windows.Forms.Cursor.Position);
			System.Windows.Forms.ListViewItem clickedItem = base.GetItemAt(point.X, point.Y);
			if (clickedItem != null && this.GetSubItemColumnIndex(clickedItem, point.X, point.Y) == 0)
			{
				TalviTo.DigitalAnalyzer.ServiceTool.NanoConfigKeyItem nanoConfigKeyItem = this.GetNanoConfigKeyItem(clickedItem);
				if (nanoConfigKeyItem != null)
				{
					TalviTo.IO.NanoCoordinate nanoCoordinate = this.TryAsNanoCoordinate(nanoConfigKeyItem);
					if (nanoCoordinate != null)
					{
						this.m_ContextSelectedCoord = nanoCoordinate;
						this.m_ContextSelectedItem = nanoConfigKeyItem;
						this.m_ActiveLVI = clickedItem;
						this.ContextUpdate();
						e.Cancel = false;
						return;
					}
				}
			}
			this.m_ContextSelectedCoord = null;
			this.m_ContextSelectedItem = null;
			e.Cancel = true;
		}

		/// <summary>
		/// The row's item name, matched exactly as "X", "Y" or "Z", selects which component of the
		/// copied coordinate to paste; any other name only reports a status message.
		/// </summary>
		private void ContextPasteClick(object sender, System.EventArgs e)
		{
			if (this.m_ContextSelectedItem.Name.Equals("X"))
			{
				this.EditCoordValue(this.m_ContextSelectedItem, ConfigurationListView.m_ContextCopiedCoord.X);
			}
			else if (this.m_ContextSelectedItem.Name.Equals("Y"))
			{
				this.EditCoordValue(this.m_ContextSelectedItem, ConfigurationListView.m_ContextCopiedCoord.Y);
			}
			else if (this.m_ContextSelectedItem.Name.Equals("Z"))
			{
				this.EditCoordValue(this.m_ContextSelectedItem, ConfigurationListView.m_ContextCopiedCoord.Z);
			}
			else
			{
				this.Report("Unexpected NanoCoordinate member encountered.");
			}
		}

		/// <summary>
		/// Writes the value straight into ValueNew, marks it dirty and raises NanoItemChanged,
		/// without the blank and same-value checks of UpdateListViewItemTag. The format keeps up to
		/// four decimals: 12.345678 becomes "12.3457" and 5.0 becomes "5".
		/// </summary>
		private void EditCoordValue(TalviTo.DigitalAnalyzer.ServiceTool.NanoConfigKeyItem nanoKeyItem, double dNewValue)
		{
			string text = string.Format("{0:0.####}", dNewValue);
			nanoKeyItem.Dirty = true;
			nanoKeyItem.ValueNew = text;
			this.m_ActiveLVI.SubItems[2].Text = text;
			this.m_ActiveLVI.ForeColor = this.m_DirtyColor;
			this.OnNanoItemChanged(this, new System.EventArgs());
		}

		/// <summary>
		/// One decimal per axis for the feedback line, e.g. X=10.04 shows as "X=10".
		/// </summary>
		private string ToString(TalviTo.IO.NanoCoordinate coord)
		{
			return string.Format("X={0:0.#}, Y={1:0.#}, Z={2:0.#}", coord.X, coord.Y, coord.Z);
		}

		/// <summary>
		/// Returns the property's object only when its runtime type is exactly NanoCoordinate; null
		/// objects and derived types give null.
		/// </summary>
		private TalviTo.IO.NanoCoordinate TryAsNanoCoordinate(TalviTo.DigitalAnalyzer.ServiceTool.NanoConfigKeyItem ckItem)
		{
			object obj = ckItem.PropInfo.GetObject();
			TalviTo.IO.NanoCoordinate result;
			if (obj != null && obj.GetType() == typeof(TalviTo.IO.NanoCoordinate))
			{
				result = (obj as TalviTo.IO.NanoCoordinate);
			}
			else
			{
				result = null;
			}
			return result;
		}

		/// <summary>
		/// Disposes the designer container, which owns the context menu.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && this.components != null)
			{
				this.components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Builds the hidden editors, the four-item context menu and the list settings: details
		/// view, full-row single selection, non-clickable headers and owner drawing, which
		/// OnDrawSubItem and OnDrawColumnHeader depend on. The combo is a drop-down list, so only
		/// listed values can be chosen.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.comboBox1 = new System.Windows.Forms.ComboBox();
			this.textBox1 = new System.Windows.Forms.TextBox();
			this.contextMenuStrip1 = new System.Windows.Forms.ContextMenuStrip(this.components);
			this.toolStripMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripMenuItem2 = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripMenuItem3 = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripMenuItem4 = new System.Windows.Forms.ToolStripMenuItem();
			this.contextMenuStrip1.SuspendLayout();
			base.SuspendLayout();
			this.comboBox1.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawFixed;
			this.comboBox1.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.comboBox1.Font = new System.Drawing.Font("Miriam", 12f);
			this.comboBox1.ForeColor = System.Drawing.Color.FromArgb(102, 102, 102);
			this.comboBox1.FormattingEnabled = true;
			this.comboBox1.Location = new System.Drawing.Point(0, 0);
			this.comboBox1.Name = "comboBox1";
			this.comboBox1.Size = new System.Drawing.Size(121, 25);
			this.comboBox1.TabIndex = 0;
			this.comboBox1.Visible = false;
			this.comboBox1.DrawItem += new System.Windows.Forms.DrawItemEventHandler(this.comboBox1_DrawItem);
			this.comboBox1.DropDownClosed += new System.EventHandler(this.comboBox1_DropDownClosed);
			this.comboBox1.KeyDown += new System.Windows.Forms.KeyEventHandler(this.comboBox1_KeyDown);
			this.comboBox1.KeyUp += new System.Windows.Forms.KeyEventHandler(this.comboBox1_KeyUp);
			this.comboBox1.Leave += new System.EventHandler(this.comboBox1_Leave);
			this.textBox1.Font = new System.Drawing.Font("Miriam", 12f);
			this.textBox1.ForeColor = System.Drawing.Color.FromArgb(102, 102, 102);
			this.textBox1.Location = new System.Drawing.Point(0, 0);
			this.textBox1.Name = "textBox1";
			this.textBox1.Size = new System.Drawing.Size(100, 24);
			this.textBox1.TabIndex = 1;
			this.textBox1.Visible = false;
			this.textBox1.TextChanged += new System.EventHandler(this.textBox1_TextChanged);
			this.textBox1.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.textBox1_KeyPress);
			this.textBox1.Leave += new System.EventHandler(this.textBox1_Leave);
			this.contextMenuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[]
			{
				this.toolStripMenuItem1,
				this.toolStripMenuItem2,
				this.toolStripMenuItem3,
				this.toolStripMenuItem4
			});
			this.contextMenuStrip1.Name = "contextMenuStrip1";
			this.contextMenuStrip1.Size = new System.Drawing.Size(160, 92);
			this.contextMenuStrip1.Opening += new System.ComponentModel.CancelEventHandler(this.ContextMenuOpening);
			this.toolStripMenuItem1.Name = "toolStripMenuItem1";
			this.toolStripMenuItem1.Size = new System.Drawing.Size(159, 22);
			this.toolStripMenuItem1.Text = "Copy selected";
			this.toolStripMenuItem2.Enabled = false;
			this.toolStripMenuItem2.Name = "toolStripMenuItem2";
			this.toolStripMenuItem2.Size = new System.Drawing.Size(159, 22);
			this.toolStripMenuItem2.Text = "Paste";
			this.toolStripMenuItem3.Name = "toolStripMenuItem3";
			this.toolStripMenuItem3.Size = new System.Drawing.Size(159, 22);
			this.toolStripMenuItem3.Text = "Copy commanded";
			this.toolStripMenuItem4.Enabled = false;
			this.toolStripMenuItem4.Name = "toolStripMenuItem4";
			this.toolStripMenuItem4.Size = new System.Drawing.Size(159, 22);
			this.toolStripMenuItem4.Text = "Copied: NA";
			this.ForeColor = System.Drawing.Color.Black;
			this.FullRowSelect = true;
			this.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
			this.MultiSelect = false;
			this.OwnerDraw = true;
			this.View = System.Windows.Forms.View.Details;
			this.contextMenuStrip1.ResumeLayout(false);
			base.ResumeLayout(false);
		}
	}
}
