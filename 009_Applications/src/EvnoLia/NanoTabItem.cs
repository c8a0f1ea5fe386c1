using TalviTo.FlowDocumentManager;
using Microsoft.Win32;
using System;
using System.Windows;
using System.Windows.Controls;

namespace EvnoLia
{
    public class NanoTabItem: TabItem
    {
        //this tabitem represents a workflow designer tab.
        //since we're now supporting multiple open workflows, we needed a new container that exposes functionality for
        //saving as, new open, etc. etc. to the outercontainer.

        public NanoTabItem()
        {
            // Content and Header are set only by InitializeTab. Until then Header is not a
            // TextBlock, and GetHeaderControl returns null.
            WorkflowDesigner = new NanoWorkflowDesigner();
            WorkflowDesigner.FileSaved += new EventHandler(WorkflowDesigner_FileSaved);
            WorkflowDesigner.ModelChanged += new EventHandler(WorkflowDesigner_ModelChanged);
        }

        /// <summary>
        /// The nanoworkflowdesigner that opens the XAML tree of a workflow
        /// </summary>
        public NanoWorkflowDesigner WorkflowDesigner 
        { 
            get; 
            private set; 
        }

        /// <summary>
        /// Add a context menu to this tab, closetab is the only action available
        /// </summary>
        private void AddContextMenu()
        {
            ContextMenu menu = new ContextMenu();

            MenuItem closeTab = new MenuItem();
            closeTab.Click += new RoutedEventHandler(CloseTab_Click);
            closeTab.Header = "Close Tab";

            menu.Items.Add(closeTab);

            GetHeaderControl().ContextMenu = menu;

        }

        /// <summary>
        /// When the user fires close tab this raises the eventhandler to close this tab.
        /// </summary>
        private void CloseTab_Click(object sender, RoutedEventArgs e)
        {
            RaiseCloseTabRequested();
        }

        private void WorkflowDesigner_ModelChanged(object sender, EventArgs e)
        {
            // The asterisk is appended or removed at most once, so the header tracks IsChanged
            // without stacking marks.
            string tag = GetHeaderControl().Text;

            if (WorkflowDesigner.IsChanged == true)
            {
                if (!tag.EndsWith("*"))
                {
                    GetHeaderControl().Text = tag + "*";
                }
            }
            else
            {
                if (tag.EndsWith("*"))
                {
                    GetHeaderControl().Text = tag.Substring(0, tag.Length - 1);
                }
            }
        }

        void WorkflowDesigner_FileSaved(object sender, EventArgs e)
        {
            // Rebuilding the header from the file name also drops the asterisk.
            RefreshHeader();
        }

        /// <param name="sFullFilepath">If empty new opens new flow in the designer, else it opens the file behind the supplied filepath</param>
        /// <returns>wether opening/creating was a success</returns>
        public bool InitializeTab(string sFullFilepath)
        {
            try
            {
                //check if new open is requested or just a new open. Then just open a new tab.
                if (string.IsNullOrEmpty(sFullFilepath))
                {
                    WorkflowDesigner.FileNew(null);
                }
                else
                {
                    if (System.IO.File.Exists(sFullFilepath))
                    {
                        WorkflowDesigner.FileOpen(sFullFilepath);
                    }
                    else
                    {
                        //should never happen
                        System.Windows.MessageBox.Show("File does not exist: " + sFullFilepath);
                        return false;
                    }
                }

                // Content, header and context menu are set only after a successful open or new, so
                // a failed open returns false with an empty tab.
                Content = WorkflowDesigner.GetView();
                Header = new TextBlock();

                RefreshHeader();

                AddContextMenu();
            }
            catch (Exception ex)
            {
                ErrorHandler.ErrMsg(ex);
                return false;
            }

            return true;
        }
  
        /// <summary>
        /// Helper function that returns the typed Header.
        /// We're typing this to a simple textblock right now, but if we want to change this to something else (Some kind of control, that can have menu's, etc.), We will only have to change the the code in this function.
        /// </summary>
        /// <returns>TextBlock of the header item</returns>
        private TextBlock GetHeaderControl()
        {
            return Header as TextBlock;
        }

        /// <summary>
        /// Refresh the Tab display so it will have the correct title, etc.
        /// </summary>
        private void RefreshHeader()
        {
            //update header asteriks
            string filePath = WorkflowDesigner.GetFileName();

            // A new, unsaved workflow has no file name and is shown as "Untitled".
            if (string.IsNullOrEmpty(filePath))
                filePath = "Untitled";

            GetHeaderControl().ToolTip = filePath;

            string dispHeader = filePath;

            // Example: a 20-character name shows its first 16 characters plus "...", 19 in all.
            // The full name stays in the tooltip, and any asterisk is appended after the cut.
            if (dispHeader.Length > 16)
            {
                dispHeader = dispHeader.Substring(0, 16) + "...";
            }

            GetHeaderControl().Text = dispHeader;
        }

        public event RoutedEventHandler CloseTabRequested;
        private void RaiseCloseTabRequested()
        {
            // A plain CLR event: the RoutedEventArgs carry no RoutedEvent, and nothing is routed.
            if (CloseTabRequested != null)
            {
                CloseTabRequested(this, new RoutedEventArgs());
            }
        }
    }
}
