/*
 * Keeps a status list view and a workflow list view in step with incoming status info. Each posted
 * info is moved to the UI thread, added as a "name,value" line to an in-memory buffer, and shown
 * as a coloured row in a list capped near the display count. Mark begins a workflow. When the
 * buffer reaches its cap, it is flushed to a file if EventLogPath is set and discarded otherwise.
 * SaveWorkflowStatusLog writes the buffer to a dated file and lists that file in the workflow
 * view, while SaveRecentStatusLog writes the displayed rows instead.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.IO;
using System.Diagnostics;
using System.Drawing;
using TalviTo.DigitalAnalyzer.SC2;
using TalviTo.DigitalAnalyzer.ServiceTool.Constants;
using TalviTo.IO;
using TalviTo.IO.Constants;

namespace TalviTo.DigitalAnalyzer.ServiceTool
{
	public class StatusViewHelper
	{
		#region Members...
		/// <summary>
		/// Lets PostInfo call itself again on the list view's own thread.
		/// </summary>
		private delegate void PostInfoCallback(NanoStatusInfo info);
		private ListView m_StatusListView;
        private ListView m_WorkflowListView;
		private PostInfoCallback m_PostInfoCallback;
        private NanoWorkflowType m_WorkflowType;
		private string m_EventLogPath;
        /// <summary>
        /// Lines since the last save or discard; the auto save writes and clears this same list.
        /// </summary>
        private List<string> m_BufferData;
        private int m_BufferCap;
        private int m_DisplayCap; 
        /// <summary>
        /// Bumped by every save and reset by Mark; used as a -N file name suffix once segmented.
        /// </summary>
        private int m_SaveCount;
        /// <summary>
        /// Set once a workflow's buffer overflowed and was flushed mid-run, so every later file of
        /// that workflow carries the suffix.
        /// </summary>
        private bool m_Segmented;
		#endregion
		#region Constructor...
		public StatusViewHelper(ListView statusListView, ListView workflowListView)
		{
			m_StatusListView = statusListView;
			m_WorkflowListView = workflowListView;
			m_PostInfoCallback = PostInfo;
			m_EventLogPath = null;
            m_BufferCap = 5000;
            m_BufferData = new List<string>(m_BufferCap);
            m_DisplayCap = 75;
            m_SaveCount = 0;
            m_Segmented = false;
            m_WorkflowType = NanoWorkflowType.Other;
        }
		#endregion
		#region Properties...

        /// <summary>
        /// Store checks the new value on its next add; the list's initial capacity is not changed.
        /// </summary>
        public int AutoArchiveLineCount
        {
            get { return m_BufferCap; }
            set { m_BufferCap = value; }
        }

        public int DisplayLineCount
        {
            get { return m_DisplayCap; }
            set { m_DisplayCap = value; }
        }

        public string EventLogPath
		{
			set { m_EventLogPath = value; }
		}
		#endregion
		#region Methods...
		
		public void ClearItems()
		{
			m_StatusListView.Items.Clear();
		}
		
		/// <summary>
		/// Rebuilds lines from the rows now displayed rather than from the buffer; null lines are
		/// skipped.
		/// </summary>
		private void CopyRecentTo(List<string> lineBuffer)
		{
            lineBuffer.Clear();
            for (int i = 0, j = m_StatusListView.Items.Count; i < j; i++)
            {
                string logLine = ToLogLine(m_StatusListView.Items[i] as ListViewItem);
                if (!string.IsNullOrEmpty(logLine))
                {
                    lineBuffer.Add(logLine);  
                }
            }
		}

		/// <summary>
		/// Clones each row because a ListViewItem can belong to only one ListView at a time.
		/// </summary>
		public void CopyRecentTo(ListView view)
		{
			view.Items.Clear();
			for (int i = 0, j = m_StatusListView.Items.Count; i < j; i++)
			{
				ListViewItem lvi = m_StatusListView.Items[i] as ListViewItem;
				view.Items.Add(lvi.Clone() as ListViewItem);
			}
		}
		
		/// <summary>
		/// For example, an auto save of workflow type Other, segmented with save count 3, gives
		/// "&lt;yyyyMMdd_HHmmss&gt;_Other-3" plus the log extension, inside a folder named for the
		/// day.
		/// </summary>
		private string GetFileName(string sLogFolder, bool bAutoTriggered)
		{
			DateTime date = DateTime.Now;
			string group_s = date.ToString("yyyyMMdd");
			string file_s = date.ToString("yyyyMMdd_HHmmss");
			string contentFolder_s = String.Format("{0}\\{1}", sLogFolder, group_s);
			if (!Directory.Exists(contentFolder_s))
			{
				Directory.CreateDirectory(contentFolder_s);
			}
			string refnum_s;
			if (bAutoTriggered)
			{
				refnum_s = m_WorkflowType.ToString();
				if (m_Segmented)
				{
                    refnum_s += String.Format("-{0}", m_SaveCount);
				}
			}
			else
			{
				refnum_s = "RecentEvents";
			}
			string fileName_s = String.Format("{0}_{1}{2}", file_s, refnum_s, NanoScanConstants.ExtDotLogFile);
			return String.Format("{0}\\{1}", contentFolder_s, fileName_s);
		}

		/// <summary>
		/// Success wins over cancellation: Success gives Complete even if cancelled, and any other
		/// status gives Cancelled or Failed.
		/// </summary>
		public static WorkflowViewStatus GetWorkflowViewStatus(NanoStatusType wStatus, bool bCancelled)
		{
            if (wStatus == NanoStatusType.Success)
			{
				return WorkflowViewStatus.Complete;
			}
			else if (bCancelled)
			{
				return WorkflowViewStatus.Cancelled;
			}
			return WorkflowViewStatus.Failed;
		}
		
		/// <summary>
		/// The last cell's Tag keeps the FileInfo so a selected row can be mapped back to its file.
		/// </summary>
		private void ListCompletedWorkflow(string sFilePath, WorkflowViewStatus wStatus)
		{
            ListViewItem item = new ListViewItem();
            item.Text = m_WorkflowType.ToString();
            item.SubItems.Add(wStatus.ToString());
            FileInfo file = new FileInfo(sFilePath);
			// list view is sorted by 1st column.
			ListViewItem.ListViewSubItem subItem = new ListViewItem.ListViewSubItem();
			subItem.Text = file.Name;
			subItem.Tag = file;
			item.SubItems.Add(subItem);
            m_WorkflowListView.Items.Add(item);
		}
		
		/// <summary>
		/// Resets the count and segmentation but not the buffer, so lines posted before Mark go
		/// into this workflow's next file.
		/// </summary>
		public void Mark(NanoWorkflowType workflow)
		{
			m_WorkflowType = workflow;
            m_SaveCount = 0;
            m_Segmented = false;
		}

		/// <summary>
		/// Invoke blocks until the UI thread has run this method again, which then takes the else
		/// branch.
		/// </summary>
		public void PostInfo(NanoStatusInfo info)
		{
			if (m_StatusListView.InvokeRequired)
			{
				m_StatusListView.Invoke(m_PostInfoCallback, new object[] { info });
			}
			else
			{
				Store(info);
				PostListViewItem(ToLVI(info));
			}
		}

		public void PostInfo(string name, string value)
		{
            NanoStatusInfo sInfo = new NanoStatusInfo();
            sInfo.Name = name;
            sInfo.Value = value;
			PostInfo(sInfo);
		}

        /// <summary>
        /// With a cap of 75, a list of 75 rows gives deleteCount 0 and grows to 76, and from then
        /// on one old row is dropped per add, so 76 rows stay. A lowered cap clears the whole list
        /// at once.
        /// </summary>
        private void PostListViewItem(ListViewItem item)
        {
            int deleteCount = m_StatusListView.Items.Count - m_DisplayCap;
            if (deleteCount > 1)
            { // optimized deletion
                m_StatusListView.Items.Clear();
            }
            else if (deleteCount == 1)
            {
                m_StatusListView.Items.RemoveAt(0);
            }
            m_StatusListView.Items.Add(item);
            item.EnsureVisible();
        }

		/// <summary>
		/// Only the displayed rows are saved; the name uses RecentEvents, but the save count still
		/// rises.
		/// </summary>
		public void SaveRecentStatusLog(string sLogFolder)
		{
			List<string> lineBuffer = new List<string>();
			CopyRecentTo(lineBuffer);
			SaveWorkflowStatusLog(lineBuffer, sLogFolder, false); 
		}
		
		public string SaveWorkflowStatusLog(string sLogFolder, WorkflowViewStatus wStatus)
		{
			string fullPath_s = SaveWorkflowStatusLog(m_BufferData, sLogFolder, true);
			ListCompletedWorkflow(fullPath_s, wStatus);
			return fullPath_s;
		}

		private string SaveWorkflowStatusLog(List<string> lineBuffer, string sLogFolder, bool bAuto)
		{
			Stopwatch spinner = new Stopwatch();
			spinner.Start();
			// Bumped before naming, so the first segmented file of a workflow ends in -1.
			m_SaveCount++;
			string fullPath_s = GetFileName(sLogFolder, bAuto);
			NanoLogFile file = new NanoLogFile(fullPath_s);
			
			string hdr_s = "";
			foreach (ColumnHeader column in m_StatusListView.Columns)
			{
				hdr_s += String.Format("{0},", column.Text);
			}
			// Drops the trailing comma, which needs at least one column to exist.
			hdr_s = hdr_s.Substring(0, hdr_s.Length - 1);
			file.Append(hdr_s);
			
			for (int i = 0; i < lineBuffer.Count; i++)
			{
				string line_s = lineBuffer[i];
				if (line_s != null)
				{
					file.Append(line_s);
				}
			}
            lineBuffer.Clear();
			file.Close();
			spinner.Stop();
			string msg_s = bAuto ? "Workflow" : "Recent";
			// This goes through Store, so the saved message becomes the first line of the next
			// buffer. After a flush the buffer holds one line, so Store does not flush again
			// unless the cap is 1 or less.
			PostInfo("StatusLog",   
						String.Format("{0} events log saved to {1}", msg_s, fullPath_s)); 
			
			return fullPath_s;
		}

		private void Store(NanoStatusInfo info)
        {
            m_BufferData.Add(ToLogLine(info));
			// With a cap of 5000, the 5000th line triggers the flush.
			if (m_BufferData.Count >= m_BufferCap)
			{ // not as precise as writing every CSV line
				if (m_EventLogPath != null)
				{
					m_Segmented = true;
                    // Segmented is set first so the file name gets its -N suffix, and the workflow
                    // view lists the file as InProgress.
                    SaveWorkflowStatusLog(m_EventLogPath, WorkflowViewStatus.InProgress);
				}
				else
				{
					m_BufferData.Clear();
				}
			}
        }

		private string ToLogLine(ListViewItem item)
		{
			string sLine = null;
			if (item != null)
			{
				// Only the first two columns are kept, and the item needs at least two cells.
				sLine = item.Text + "," + item.SubItems[1].Text;
			}
			return sLine;
		}
		
		private string ToLogLine(NanoStatusInfo sInfo)
		{
			return sInfo.Name + "," + sInfo.Value;
		}

		private ListViewItem ToLVI(NanoStatusInfo sInfo)
		{
            ListViewItem item = new ListViewItem(sInfo.Name);
			item.SubItems.Add(sInfo.Value);
            switch (sInfo.Type)
            {
                case NanoStatusType.Failure: 
                    item.ForeColor = Color.Red;
                    break;
                case NanoStatusType.Success:
                    item.ForeColor = Color.Green;
                    break;
                case NanoStatusType.Warning:
                    item.ForeColor = Color.Blue;
                    break;
                default:
                    item.ForeColor = Color.Black;
                    break;
            }
			return item;
		}

		/// <summary>
		/// Splits at the first comma, so "Step,Done,ok" gives "Step" and "Done,ok". A line with no
		/// comma, or one starting with a comma, returns null.
		/// </summary>
		public static ListViewItem ToLVI(string eventLogLine)
		{
			char separator_c = ',';
			ListViewItem item = null;
			int indexOf = eventLogLine.IndexOf(separator_c);
			if (indexOf > 0)
			{
				int len = eventLogLine.Length - indexOf - 1;
				item = new ListViewItem();
				item.Text = eventLogLine.Substring(0, indexOf);
                item.SubItems.Add(eventLogLine.Substring(indexOf + 1, len));
			}
			return item;
		}
		#endregion
		
	}
}
