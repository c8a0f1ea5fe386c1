/*
 * Shows one workflow's configuration options next to a results list, and lets the user save the
 * options and close, or cancel. Initialize must run first: it stores the workflow that every other
 * method reads, sets the title and fills the options list. UpdateResults fetches display results
 * from the options object that matches the workflow type and adds one row per result, colored
 * green or red. Apply writes the configuration, reads it back and refills the list. Continue
 * updates the configuration and closes with OK.
 */
using System;
using System.Collections;
using System.Text;
using System.Configuration;
using System.Drawing;
using System.Windows.Forms;
using TalviTo.DigitalAnalyzer.SC2;
using TalviTo.DigitalAnalyzer.ServiceTool.Constants;
using TalviTo.DigitalAnalyzer.ServiceTool.Properties;
using log4net;

namespace TalviTo.DigitalAnalyzer.ServiceTool
{
   /// <summary>
   /// This class supports the Workflow Options form.
   /// </summary>
   public partial class WorkflowOptionsForm : Form
   {
      /// <summary>
      /// Set only when a background measurement returns no results. Nothing in this form clears it,
      /// so it keeps the last such error.
      /// </summary>
      private string m_Error;
      private Color m_HighlightColor = new Color();
      /// <summary>
      /// Null until Initialize runs; PopulateListView, UpdateResults and the buttons all use it.
      /// </summary>
      private NanoWorkflow m_Workflow;

      public WorkflowOptionsForm()
      {
         InitializeComponent();
         m_HighlightColor = Settings.Default.NanoBlueSelectedColor;
         WorkflowOptionsListView.IsWorkflowOptions = true; // Make reference values non-editable
         // The designer marks the results list as owner-drawn, so these handlers paint its cells
         // and headers.
         WorkflowResultsListView.DrawSubItem += DrawSubItem2; // Draw results with individual colors
         WorkflowResultsListView.DrawColumnHeader += DrawColumns; // Draw the column headers
      }


      public string Error
      {
         get { return m_Error; }
      }

      private void DrawColumns(object sender, DrawListViewColumnHeaderEventArgs e)
      {
         // Headers use standard rendering; only the cells are custom-drawn.
         e.DrawDefault = true;
      }

      /// <summary>
      /// Paints each cell with its row's colors, so the pass/fail ForeColor from UpdateResults
      /// shows per row. A selected row uses the highlight background and white text whatever its
      /// result.
      /// </summary>
      private void DrawSubItem2(object sender, DrawListViewSubItemEventArgs e)
      {
         ListViewItem item = e.Item;
         ListViewItem.ListViewSubItem subitem = item.SubItems[e.ColumnIndex];
         bool isSelected = (e.ItemState & ListViewItemStates.Selected) != 0;

         Color background = item.BackColor;
         Color foreground = item.ForeColor;

         if (isSelected)
         {
            background = m_HighlightColor;
            foreground = Color.White;
         }

         using (Brush back_brush = new SolidBrush(background))
         {
            e.Graphics.FillRectangle(back_brush, e.Bounds);
         }

         TextRenderer.DrawText(e.Graphics, subitem.Text, ((ListView)sender).Font, e.Bounds, foreground);
      }

      public void Initialize(NanoWorkflow workflow)
      {
         // All three buttons are re-enabled on every call, so a form reused after EnableButtons
         // disabled some starts usable.
         EnableButtons(true, true, true);
         m_Workflow = workflow;
         // The designer's fixed title is replaced with the workflow type's enum name.
         Text = string.Format("Workflow - {0}", workflow.WorkflowType);
         PopulateListView();
      }

      public void PopulateListView()
      {
         WorkflowOptionsListView.ApplyData(m_Workflow.WorkflowConfigKey, m_Workflow.WorkflowType.ToString());
      }

      public void ClearResults()
      {
         WorkflowResultsListView.Items.Clear();
      }

      /// <summary>
      /// Returns false only for MeasureBackground with no results, after copying that options
      /// object's error into Error. A null result for any other type, or a type not in the chain
      /// below, leaves the list empty and returns true.
      /// </summary>
      public bool UpdateResults()
      {
         // Clearing first keeps only the latest results in the list.
         ClearResults();
         // The time string is computed once, so every row added in this call shows the same time.
         string time = DateTime.Now.ToString("yyyyMMdd_HHmmss");
         ListViewItem item = null;
         ArrayList arrayList = null;

         if (m_Workflow.WorkflowType == NanoWorkflowType.AutoCalibration)
         {
            arrayList = m_Workflow.AutoCalibrationOptions.GetResultsForDisplay();
         }
         else if (m_Workflow.WorkflowType == NanoWorkflowType.AutoCalAdj)
         {
            arrayList = m_Workflow.AutoCalAdjOptions.GetResultsForDisplay();
         }
         else if (m_Workflow.WorkflowType == NanoWorkflowType.BarcodeRead)
         {
            arrayList = m_Workflow.BarcodeReadOptions.GetResultsForDisplay();
         }
         else if (m_Workflow.WorkflowType == NanoWorkflowType.BarcodeReadBottle)
         {
            arrayList = m_Workflow.BottleReadOptions.GetResultsForDisplay();
         }
         else if (m_Workflow.WorkflowType == NanoWorkflowType.MeasureFlatness)
         {
            arrayList = m_Workflow.FlatnessOptions.GetResultsForDisplay();
         }
         else if (m_Workflow.WorkflowType == NanoWorkflowType.LaneCenters)
         {
            arrayList = m_Workflow.LaneCentersOptions.GetResultsForDisplay();
         }
         else if (m_Workflow.WorkflowType == NanoWorkflowType.MeasureOffsets)
         {
            arrayList = m_Workflow.OffsetsOptions.GetResultsForDisplay();
         }
         else if (m_Workflow.WorkflowType == NanoWorkflowType.MeasureBackground)
         {
            arrayList = m_Workflow.BackgroundOptions.GetResultsForDisplay();
         }

         if (arrayList == null && m_Workflow.WorkflowType == NanoWorkflowType.MeasureBackground)
         {
            m_Error = m_Workflow.BackgroundOptions.Error;
            return false;
         }

         if (arrayList != null)
         {
            // The foreach casts each element to NanoWorkflowResult; an element of another type
            // throws InvalidCastException.
            foreach (NanoWorkflowResult result in arrayList)
            {
               item = new ListViewItem(time);
               item.SubItems.Add(m_Workflow.WorkflowType.ToString());

               // Format a string displaying result value and specification
               if (m_Workflow.WorkflowType != NanoWorkflowType.LaneCenters)
               {
                  // For Name "X" and ValueComputed 1.2: an empty expected value gives "X:
                  // Computed=1.2", and "1.0" gives "X: Computed=1.2, Expected=1.0".
                  if (string.IsNullOrEmpty(result.ValueExpected))
                  {
                     item.SubItems.Add(string.Format("{0}: Computed={1}",
                         result.Name, result.ValueComputed));
                  }
                  else
                  {
                     item.SubItems.Add(string.Format("{0}: Computed={1}, Expected={2}",
                         result.Name, result.ValueComputed, result.ValueExpected));
                  }
               }
               else
               {
                  // Lane Centers
                  item.SubItems.Add(string.Format("{0}: Computed={1}, Current={2}",
                      result.Name, result.ValueComputed, result.ValueExpected));
               }

               // DrawSubItem2 reads this color when it paints the row.
               if (result.PassSpecification)
               {
                  item.ForeColor = Color.Green;
               }
               else
               {
                  item.ForeColor = Color.Red;
               }

               WorkflowResultsListView.Items.Add(item);
               // Scrolls so the newest row is visible.
               item.EnsureVisible();
            }
         }

         return true;
      }

      public void EnableButtons(bool bEnableApply, bool bEnableContinue, bool bEnableCancel)
      {
         ApplyButton.Enabled = bEnableApply;
         ContinueButton.Enabled = bEnableContinue;
         CloseButton.Enabled = bEnableCancel;
      }

      private void CloseButton_Click(object sender, EventArgs e)
      {
         // The button also has DialogResult Cancel in the designer; this sets it explicitly before
         // closing.
         DialogResult = DialogResult.Cancel;
         Close();
      }

      private void ContinueButton_Click(object sender, EventArgs e)
      {
         // Update is called with false. On failure the error is shown and the form stays open with
         // DialogResult unchanged.
         NanoWorkflowFile workflowFile = new NanoWorkflowFile();

         if (!workflowFile.Update(m_Workflow.WorkflowConfigKey, false))
         {
            MessageBox.Show(workflowFile.Error, "Continue", MessageBoxButtons.OK, MessageBoxIcon.Information);
            return;
         }

         DialogResult = DialogResult.OK;
         Close();
      }

      private void ApplyButton_Click(object sender, EventArgs e)
      {
         // On a failed write the key and the list stay as they were. On success the key is re-read
         // so the list shows the values as stored, and the form stays open.
         NanoWorkflowFile workflowFile = new NanoWorkflowFile();

         if (!workflowFile.Write(m_Workflow.WorkflowConfigKey))
         {
            MessageBox.Show(workflowFile.Error, "Apply Configuration", MessageBoxButtons.OK, MessageBoxIcon.Information);
            return;
         }

         m_Workflow.WorkflowConfigKey = workflowFile.Read(m_Workflow.WorkflowType);

         PopulateListView();
      }

      private void WorkflowOptionsForm_FormClosing(object sender, FormClosingEventArgs e)
      {
         // Runs on every close path, including Continue and Cancel, and commits any edit still in
         // progress in the options list.
         WorkflowOptionsListView.FlushActiveInput();
      }

      private void WorkflowOptionsListView_NanoStatusChanged(object sender, NanoStatusChangedEventArgs e)
      {
         NanoStatusInfo statusInfo = e.StatusInfo;

         // A null status is ignored, so the label keeps its previous text.
         if (statusInfo != null)
         {
            label1.Text = statusInfo.Value;
         }
      }

      // Copies the given list view to the clipboard in .csv format
      public void CopyListViewToClipboard(ListView lv, bool bSelectedOnly)
      {
         // Every cell, including the last in a row, is followed by a comma, and cell text is
         // written as it is. With the results columns the header line is
         // "Time,Workflow,Results,\r\n".
         string newLine = "\r\n";
         string delim = ",";

         StringBuilder sb = new StringBuilder();

         // First write the header using the column names
         for (int cc = 0; cc < lv.Columns.Count; cc++)
         {
            sb.Append(lv.Columns[cc].Text);
            sb.Append(delim);
         }

         sb.Append(newLine);

         if (bSelectedOnly)
         {
            // Write the selected items
            for (int item = 0; item < lv.SelectedItems.Count; item++)
            {
               // The inner loop runs once per column, so each row needs a sub item for every
               // column. Rows from UpdateResults have three.
               for (int subItem = 0; subItem < lv.Columns.Count; subItem++)
               {
                  sb.Append(lv.SelectedItems[item].SubItems[subItem].Text);
                  sb.Append(delim);
               }
               sb.Append(newLine);
            }
         }
         else
         {
            // Write all the items
            for (int item = 0; item < lv.Items.Count; item++)
            {
               for (int subItem = 0; subItem < lv.Columns.Count; subItem++)
               {
                  sb.Append(lv.Items[item].SubItems[subItem].Text);
                  sb.Append(delim);
               }
               sb.Append(newLine);
            }
         }

         // The text always holds at least the header line, even when no rows are copied.
         Clipboard.SetText(sb.ToString());
      }

      private void ResultsViewCopySelectedMenuItem_Click(object sender, EventArgs e)
      {
         CopyListViewToClipboard(WorkflowResultsListView, true);
      }

      private void ResultsViewCopyAllMenuItem_Click(object sender, EventArgs e)
      {
         CopyListViewToClipboard(WorkflowResultsListView, false);
      }

      private void ResultsViewClearMenuItem_Click(object sender, EventArgs e)
      {
         ClearResults();
      }

      private void WorkflowOptionsForm_KeyUp(object sender, KeyEventArgs e)
      {
      }
   }
}
