/*
 * Presents the download menu. Its constructor fills the title and button labels from workflow
 * string resources, and its Loaded handler creates the run-selection child window and the button
 * image items. Either download button calls ShowNextScreen, which passes Results or Logs to that
 * child, shows it and hides this window. The back button returns to Owner instead. The child
 * window is created in the Loaded handler, so ShowNextScreen relies on Loaded having run first,
 * and Dispose closes the child before this window.
 */
using System.Windows;
using System.Windows.Controls;
using TalviTo.Gen3.Core;

namespace Gen3Gui.Windows
{
    /// <summary>
    /// Interaction logic for DataWindow.xaml
    /// </summary>
    public partial class DownloadDataWindow
    {
        #region <-- Enums -->
        /// <summary>
        /// Kind of data the run-selection screen is told to download; within this window only
        /// Results and Logs are passed, one from each download button.
        /// </summary>
        public enum DownloadLoadType
        {
            All,
            Results,
            Logs,
            Both
        };
        #endregion <-- Enums -->

        #region <-- Private Data Members -->
        /// <summary>
        /// Run-selection screen owned by this window; null until the Loaded handler runs, then
        /// reused on every later ShowNextScreen call.
        /// </summary>
        private RunSelectWindow m_SelectRunScreen;
        #endregion <-- Private Data Members -->

        #region <-- Constructors -->
        public DownloadDataWindow()
        {
            InitializeComponent();

            InitializeScreenText();
        }
        #endregion <-- Constructors -->

        #region <-- Private Methods -->
        private void InitializeScreenText()
        {
            const WorkflowType WorkflowName = WorkflowType.Gen3Download;
            const ScreenType ScreenName = ScreenType.DownloadData;
            string resultText;

            const TextType textType = TextType.Title;
            resultText = GuiClientControl.StringResources.GetWorkflowText(WorkflowName, ScreenName, textType);
            // Each label is replaced only when its resource text is non-empty, so a missing entry
            // keeps the text set in the XAML.
            if (!string.IsNullOrEmpty(resultText))
            {
                TitleTextBlock.Text = resultText;
            }

            ButtonType buttonType = ButtonType.DownloadResults;
            resultText = GuiClientControl.StringResources.GetWorkflowText(WorkflowName, ScreenName, buttonType);
            if (!string.IsNullOrEmpty(resultText))
            {
                DownloadResultsButton.Content = resultText;
            }

            buttonType = ButtonType.DownloadLogs;
            resultText = GuiClientControl.StringResources.GetWorkflowText(WorkflowName, ScreenName, buttonType);
            if (!string.IsNullOrEmpty(resultText))
            {
                DownloadLogsButton.Content = resultText;
            }

            // Hidden rather than Collapsed keeps the logs button's layout space, so the other
            // controls do not shift when it is turned off.
            var vis = GuiClientControl.Gui.DataScreen.ShowDownloadLogsButton ? Visibility.Visible : Visibility.Hidden;
            DownloadLogsButton.Visibility = vis;

            // The Back resource text is applied to CancelButton, whose click handler returns to
            // Owner.
            buttonType = ButtonType.Back;
            resultText = GuiClientControl.StringResources.GetWorkflowText(WorkflowName, ScreenName, buttonType);
            if (!string.IsNullOrEmpty(resultText))
            {
                CancelButton.Content = resultText;
            }
        }

        private void InitializeControls()
        {
            DownloadResultsButton.DataContext = ButtonImageItem.CreateNewItem(ButtonImageItem.IconType.DownloadResults);
            DownloadLogsButton.DataContext = ButtonImageItem.CreateNewItem(ButtonImageItem.IconType.DownloadLogs);
        }

        private void InitializeChildScreens()
        {
            // Built for the Gen3Download workflow with this window as its Owner.
            m_SelectRunScreen = new RunSelectWindow(WorkflowType.Gen3Download) { Owner = this };
        }
        #endregion <-- Private Methods -->

        #region <-- Public Methods -->
        public void Dispose()
        {
            // The child is null if the window never loaded, so this check lets Dispose still close
            // this window in that case.
            if (m_SelectRunScreen != null)
            {
                m_SelectRunScreen.Close();
            }

            Close();
        }

        public void ShowNextScreen(ScreenType st, DownloadLoadType dlt)
        {
            // Only RunSelect opens a screen; any other ScreenType still hides this window without
            // showing a replacement.
            switch (st)
            {
                case ScreenType.RunSelect:
                    m_SelectRunScreen.DownloadType = dlt;
                    AnimateWindow.ShowScreen(m_SelectRunScreen);
                    break;
            }

            AnimateWindow.HideScreen(this);
        }
        #endregion <-- Public Methods -->

        #region <-- Events -->
        private void DataMgrWindow_Loaded(object sender, RoutedEventArgs e)
        {
            InitializeChildScreens();
            InitializeControls();
        }

        private void DownloadResultsButton_Click(object sender, RoutedEventArgs e)
        {
            ShowNextScreen(ScreenType.RunSelect, DownloadLoadType.Results);
        }
        private void DownloadLogsButton_Click(object sender, RoutedEventArgs e)
        {
            ShowNextScreen(ScreenType.RunSelect, DownloadLoadType.Logs);
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            // Returns to whichever window owns this one, showing it before this window is hidden.
            AnimateWindow.ShowScreen(this.Owner);
            AnimateWindow.HideScreen(this);
        }
        #endregion <-- Events -->
    }
}
