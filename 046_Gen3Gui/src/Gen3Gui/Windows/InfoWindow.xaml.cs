/*
 * A reusable message window with a title, an HTML-text body and up to five buttons: OK, Back,
 * Cancel, Download Logs and Send Logs. Callers set each button's text, enabled state and
 * visibility through write-only properties before showing it. Clicking OK, Back or Cancel records
 * the choice in ResultType and hides the window instead of closing it, so the caller reads
 * ResultType afterwards and calls Reset before reusing the same instance. Every constructor hides
 * the two log buttons. When shown, they work through GuiClientControl: one zips system logs onto a
 * removable drive, the other sends logs, and each reports its outcome in a separate message box.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using TalviTo.Gen3.Core;

namespace Gen3Gui.Windows
{
    /// <summary>
    /// Interaction logic for InfoWindow.xaml
    /// </summary>
    public partial class InfoWindow : TalviToWindow
    {        
       /// <summary>
       /// Set by the constructors that take a parent; the parameterless constructor leaves it null.
       /// </summary>
       Window m_Parent = null;

       /// <summary>
       /// OK records Next, Back records Back and Cancel records Cancel; None means no button has
       /// been pressed since construction or Reset.
       /// </summary>
       public enum ButtonResultType {None,Next,Back,Cancel,Download,Send};
       ButtonResultType m_ResultType = ButtonResultType.None;

       /// <summary>
       /// Unlike the other constructors, this one hides the header, body and footer grids and
       /// leaves the title panels untouched, so a caller must make those grids visible before any
       /// content shows.
       /// </summary>
       public InfoWindow()
       {
           InitializeComponent();
           HeaderGrid.Visibility = Visibility.Hidden;
           BodyGrid.Visibility = Visibility.Hidden;
           FooterGrid.Visibility = Visibility.Hidden;
           SendLogsButton.Visibility = Visibility.Hidden;
           DownloadLogsButton.Visibility = Visibility.Hidden;
           m_Parent = null;
       }
       /// <summary>
       /// Shows the plain title panel and hides the image panel; the title text stays as set in
       /// XAML until Header changes it.
       /// </summary>
       public InfoWindow(Window parent)
       {
            InitializeComponent();
            
            TitlePanelNoImage.Visibility = Visibility.Visible;
            TitlePanelWithImage.Visibility = Visibility.Hidden;

            SendLogsButton.Visibility = Visibility.Hidden;
            DownloadLogsButton.Visibility = Visibility.Hidden;
            m_Parent = parent;
       }

        /// <summary>
        /// The title goes into both title text blocks so either panel can show it, but only the
        /// plain panel is made visible.
        /// </summary>
        public InfoWindow(Window parent,string title)
        {
                InitializeComponent();
            
                TitleTextBlock.Text = title;
                TitleTextBlockImage.Text = title;

                TitlePanelNoImage.Visibility = Visibility.Visible;
                TitlePanelWithImage.Visibility = Visibility.Hidden;

                SendLogsButton.Visibility = Visibility.Hidden;
                DownloadLogsButton.Visibility = Visibility.Hidden;
                m_Parent = parent;
        }

        /// <summary>
        /// When showAlert is true, the image panel is shown and the plain panel hidden. When it is
        /// false, the image panel is collapsed so it takes no layout space, and the plain panel is
        /// shown.
        /// </summary>
        public InfoWindow(Window parent,string title, bool showAlert)
        {
                InitializeComponent();

                TitleTextBlock.Text = title;
                TitleTextBlockImage.Text = title;

                TitlePanelWithImage.Visibility = showAlert == true ? Visibility.Visible : Visibility.Collapsed;
                TitlePanelNoImage.Visibility = showAlert == true ? Visibility.Hidden : Visibility.Visible;
                
                SendLogsButton.Visibility = Visibility.Hidden;
                DownloadLogsButton.Visibility = Visibility.Hidden;

                m_Parent = parent;
        }

        #region Properties     
        public ButtonResultType ResultType
        {
            get
            {
                return m_ResultType;
            }
            set
            {
                m_ResultType = value;
            }
        }
        /// <summary>
        /// Reads and writes only TitleTextBlock, so it does not update TitleTextBlockImage shown by
        /// the image panel.
        /// </summary>
        public string Header
        {
            set
            {
                TitleTextBlock.Text = value;
            }
            get
            {
                return TitleTextBlock.Text;
            }
        }
        /// <summary>
        /// The Enable and Visible setters below have no getters; a Visible value of false uses
        /// Hidden, so the button keeps its layout space.
        /// </summary>
        public bool EnableOK
        {
            set
            {
                OKButton.IsEnabled = value;
            }            
        }
        public bool EnableBack
        {
            set
            {
                BackButton.IsEnabled = value;
            }
        }
        public bool EnableCancel
        {
            set
            {
                CancelButton.IsEnabled = value;
            }
        }
        public bool VisibleOK
        {
            set
            {
                OKButton.Visibility = value == true ? Visibility.Visible : Visibility.Hidden;
            }
        }

        public bool VisibleBack
        {
            set
            {
                BackButton.Visibility = value == true ? Visibility.Visible : Visibility.Hidden;
            }
        }
        public bool VisibleCancel
        {
            set
            {
                CancelButton.Visibility = value == true ? Visibility.Visible : Visibility.Hidden;
            }
        }
        public bool VisibleDownloadLogs
        {
            set
            {
                DownloadLogsButton.Visibility = value == true ? Visibility.Visible : Visibility.Hidden;
            }
        }
        public bool VisibleSendLogs
        {
            set
            {
                SendLogsButton.Visibility = value == true ? Visibility.Visible : Visibility.Hidden;
            }
        }
        public bool EnableDownloadLogs
        {
            set
            {
                DownloadLogsButton.IsEnabled = value;
            }
        }
        public bool EnableSendLogs
        {
            set
            {
                SendLogsButton.IsEnabled = value;
            }
        }
        public string TextOK
        {
            set
            {
                OKButton.Content = value;
            }
        }
        public string TextBack
        {
            set
            {
                BackButton.Content = value;
            }
        }
        public string TextCancel
        {
            set
            {
                CancelButton.Content = value;
            }
        }
        /// <summary>
        /// For Back, Cancel and Next, the Cancel, Back and OK buttons all get the style found under
        /// NavButtonStyle; None, Download and Send leave the styles unchanged.
        /// </summary>
        public ButtonResultType CancelStyleButton
        {
            set
            {
                Style navButtonStyle = this.FindResource("NavButtonStyle") as Style;
                Style otherButtonStyle = this.FindResource("NavButtonStyle") as Style;
                switch(value)
                {
                    case ButtonResultType.Back:
                        CancelButton.Style = navButtonStyle;
                        BackButton.Style = navButtonStyle;
                        OKButton.Style = navButtonStyle;
                        break;
                    case ButtonResultType.Cancel:
                        CancelButton.Style = navButtonStyle;
                        BackButton.Style = navButtonStyle;
                        OKButton.Style = navButtonStyle;
                        break;
                    case ButtonResultType.Next:
                        CancelButton.Style = navButtonStyle;
                        BackButton.Style = navButtonStyle;
                        OKButton.Style = navButtonStyle;
                        break;

                }
            }
        }
        #endregion

        /// <summary>
        /// Needed before reusing the instance, because hiding on click keeps the last recorded
        /// button.
        /// </summary>
        public void Reset()
        {
            m_ResultType = ButtonResultType.None;
        }

        public void ReportMessage(String message, bool highlight)
        {                  
            InstHtmlFlowDocument.Text = message;
        }
        /// <summary>
        /// Forces OK visible and enabled so the error can be dismissed, then sets the plain title
        /// and shows the error as the body.
        /// </summary>
        public void ReportError(string title, string error)
        {
            VisibleOK = true;
            EnableOK = true;
            TitleTextBlock.Text = title;

            ReportMessage(error, true);
        }

        /// <summary>
        /// DialogResult may only be set on a window opened with ShowDialog, so it is set only while
        /// the thread is modal; Hide then covers the modeless case. Next is left for the caller in
        /// ResultType.
        /// </summary>
        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            if (System.Windows.Interop.ComponentDispatcher.IsThreadModal == true)
                DialogResult = true;
            m_ResultType = ButtonResultType.Next;
            Hide();
        }
        /// <summary>
        /// Same pattern as OK, but with DialogResult false and Cancel recorded.
        /// </summary>
        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            if (System.Windows.Interop.ComponentDispatcher.IsThreadModal == true)
                DialogResult = false;
            m_ResultType = ButtonResultType.Cancel;
            Hide();
        }

        /// <summary>
        /// Back also sets DialogResult true, so a ShowDialog caller can tell Back from OK only
        /// through ResultType.
        /// </summary>
        private void BackButton_Click(object sender, RoutedEventArgs e)
        {
            if (System.Windows.Interop.ComponentDispatcher.IsThreadModal == true)
                DialogResult = true;
            m_ResultType = ButtonResultType.Back;
            Hide();
        }

        /// <summary>
        /// With no removable drive, the drive-not-found text is shown and the method returns before
        /// any zip is created. Otherwise the zipped logs are moved to that drive. When MoveToDisk
        /// fails it fills message by reference, and that text is shown under the program title.
        /// Failure boxes are owned by this window's Owner, while the success box is owned by this
        /// window.
        /// </summary>
        private void DownloadLogsButton_Click(object sender, RoutedEventArgs e)
        {
            String message = "";

            string drive = GuiClientControl.FindRemovableDrive();
            if (drive == null)
            {
                String title = GuiClientControl.StringResources.GetText(WorkflowType.wtCommon, ControlElementType.ceProgramTitle);
                MainWindow.ShowMessage(this.Owner, title,
                    GuiClientControl.StringResources.GetText(WorkflowType.Gen3Error, ((int)ErrorID.edDriveNotFound).ToString()));
                return;
            }

            string fileName = GuiClientControl.CreateZipFileSystemLogs();
            if (!GuiClientControl.MoveToDisk(fileName, drive, ref message))
            {
                String prog = GuiClientControl.StringResources.GetText(WorkflowType.wtCommon, ControlElementType.ceProgramTitle);
                MainWindow.ShowMessage(this.Owner, prog, message);
            }
            else
            {
                String titleString = GuiClientControl.StringResources.GetWorkflowText(WorkflowType.wtPostRun,
                ScreenType.stShowPostRunMessage, TextType.Title);
                MainWindow.ShowMessage(this, titleString, GuiClientControl.StringResources.GetText(WorkflowType.wtInfo,
                        ((int)MessageID.diagCopyLogFilesDone).ToString()));
            }
        }

        /// <summary>
        /// A result longer than one character is shown under the program title; an empty or
        /// one-character result shows nothing.
        /// </summary>
        private void SendLogsButton_Click(object sender, RoutedEventArgs e)
        {
            String message = GuiClientControl.SendLogs();
            if (message.Length > 1)
            {
                String title = GuiClientControl.StringResources.GetText(WorkflowType.wtCommon, ControlElementType.ceProgramTitle);
                MainWindow.ShowMessage(this.Owner, title, message);
            }
        }        
    }
}
