/*
 * Shows the details of the run held in clientGuiControl.DatabaseRun and lets the user start it.
 * Each time the window becomes visible, RunSelectLogic refreshes the title, Next-button label,
 * instruction and Back state from the run's status. It also rebuilds the sample list in the
 * SampleDataModel bound to RunDetailsView. The Next button checks the system information and asks
 * for credentials when no user is set. It then asks clientGuiControl.CreateQuickRun to create the
 * run before switching the owning MainWindow to the RunProgress screen. Cancel and Back also
 * navigate through the owner, which must be a MainWindow for the casts to succeed.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using TalviTo.Gen3.Core;
using TalviTo.Gen3.Services.SampleTrackingMgr;
using Run = TalviTo.Gen3.Database.Run;
using StatusClassType = TalviTo.Gen3.Database.StatusClassType;

namespace Gen3Gui.Windows
{
    /// <summary>
    /// Interaction logic for RunDetailsWindow.xaml
    /// </summary>
    public partial class RunDetailsWindow
    {
        #region <-- Private Data Members -->
        /// <summary>
        /// Last error text from DBProvider or clientGuiControl, kept so it can be shown and logged.
        /// </summary>
        private string m_Error;
        private string m_Instructions;
        /// <summary>
        /// Screen whose resource texts this window reads; set to RunDetails in the constructor.
        /// </summary>
        private ScreenType m_ScreenType;
        private SampleDataModel m_RunDetailsViewModel;
        #endregion <-- Private Data Members -->

        #region <-- Constructors -->
        public RunDetailsWindow()
        {
            InitializeComponent();

            m_ScreenType = ScreenType.RunDetails;
            InitializeScreenText();

            // The model is created and bound once; later refreshes only change its Samples
            // collection.
            m_RunDetailsViewModel = new SampleDataModel();
            RunDetailsView.DataContext = m_RunDetailsViewModel;
        }
        #endregion <-- Constructors -->

        #region <-- Private Methods -->
        private void InitializeScreenText()
        {
            var workflow = WorkflowType.SelectSample;
            var screenType = m_ScreenType;

            string resultText;
            ButtonType buttonType;

            // Screen Title
            var textType = TextType.Title;
            resultText = GuiClientControl.StringResources.GetWorkflowText(workflow, screenType, textType);
            // Unlike the Back label below, the title, Next and Cancel labels are set even when the
            // resource text is empty.
            TitleTextBlock.Text = resultText;

            // Instructions
            string next;
            buttonType = ButtonType.Next;
            next = GuiClientControl.StringResources.GetWorkflowText(workflow, screenType, buttonType);
            NextButton.Content = next;

            // The instruction is formatted with the Next label as its argument. It is stored but
            // not displayed here, and UpdateScreenControls replaces it with a run-name version.
            string[] args = { next };
            textType = TextType.Instruction;
            m_Instructions = GuiClientControl.StringResources.GetWorkflowText(workflow, screenType, textType, args);

            // Cancel Button
            buttonType = ButtonType.Cancel;
            resultText = GuiClientControl.StringResources.GetWorkflowText(workflow, screenType, buttonType);
            CancelButton.Content = resultText;

            // Back Button
            buttonType = ButtonType.Back;
            resultText = GuiClientControl.StringResources.GetWorkflowText(workflow, screenType, buttonType);
            if (!string.IsNullOrEmpty(resultText))
            {
                BackButton.Content = resultText;
            }
        }

        private void UpdateScreenControls(Run wcfRun)
        {
            var statusClassType = StatusClassType.Pending;
            var workflow = WorkflowType.SelectSample;
            var screenType = m_ScreenType;

            try
            {
                string resultText = GuiClientControl.StringResources.GetWorkflowText(WorkflowType.SelectSample, screenType, TextType.Title);
                TitleTextBlock.Text = resultText;

                string next = "";

                statusClassType = wcfRun.Status;

                // The Next label follows the run status. Ready gives the Next text and enables
                // Back, Imaging_needed gives the LaunchSampleScan text, and any other status gives
                // the ViewSampleSheet text, both with Back disabled. For example, a run in
                // Imaging_needed shows the scan label with Back greyed out unless barcode
                // simulation is on.
                switch (statusClassType)
                {
                    case StatusClassType.Ready:
                        {
                            next = GuiClientControl.StringResources.GetWorkflowText(workflow, screenType, ButtonType.Next);
                            BackButton.IsEnabled = true;
                            break;
                        }
                    case StatusClassType.Imaging_needed:
                        next = GuiClientControl.StringResources.GetWorkflowText(workflow, screenType, ButtonType.LaunchSampleScan);
                        BackButton.IsEnabled = false;
                        break;
                    default:
                        next = GuiClientControl.StringResources.GetWorkflowText(workflow, screenType, ButtonType.ViewSampleSheet);
                        BackButton.IsEnabled = false;
                        break;
                }

                NextButton.Content = next;

                // The run name is the instruction's argument, and the result is both kept in
                // m_Instructions and shown in InstTextBlock.
                string[] args = { wcfRun.Name };
                var textType = TextType.Instruction;
                m_Instructions = GuiClientControl.StringResources.GetWorkflowText(workflow, screenType, textType, args);
                InstTextBlock.Text = m_Instructions;

                // With simulated barcode reads configured, Back is enabled whatever the status
                // switch chose.
                if (GuiClientControl.SysConfig.SimulateInfo.SimulateBarcodeRead)
                {
                    BackButton.IsEnabled = true;
                }
            }
            catch (System.Exception)
            {

            }
        }

        private void UpdateModel(Run data)
        {
            // Cleared first so that showing the window again does not append the same samples a
            // second time.
            m_RunDetailsViewModel.Samples.Clear();

            foreach (var sample in data.SampleList)
            {
                var lane = sample.LaneID.ToString();
                var id = sample.Name;
                var rlf = sample.CodeSetInfo.Name;
                var owner = sample.UserInfo.Name;
                var comments = sample.Comments;
                var scanmode = "";
                // ScanInfo is the only nested value checked for null; without it the scan mode
                // column is an empty string.
                if (sample.ScanInfo != null)
                {
                    scanmode = sample.ScanInfo.Name;
                }
                m_RunDetailsViewModel.Samples.Add(new SampleItem { Lane = lane, Name = id, RLF = rlf, Owner = owner, Comments = comments, ScanMode = scanmode });
            }
        }
        #endregion <-- Private Methods -->

        #region <-- Public Methods -->
        /// <summary>
        /// Runs whenever the window becomes visible; refreshes the controls, then the samples, from
        /// the same DatabaseRun and always returns true.
        /// </summary>
        public bool RunSelectLogic()
        {
            UpdateScreenControls(clientGuiControl.DatabaseRun);
            UpdateModel(clientGuiControl.DatabaseRun);
            RunDetailsView.Visibility = Visibility.Visible;

            return true;
        }
        #endregion <-- Public Methods -->

        #region <-- Events -->
        private void Window_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            bool isWindowVisible = (bool)e.NewValue;

            // Only the change to visible triggers a refresh; hiding the window does nothing.
            if (isWindowVisible)
            {
                RunSelectLogic();
            }
        }

        private void NextButton_Click(object sender, RoutedEventArgs e)
        {
            var msgType = WorkflowType.ErrorCode;
            string callerTitle;

            var systemInfo = clientGuiControl.DBProvider.GetSystemInformation();
            // Without system information the click cannot continue, so the error is shown and
            // logged and the handler returns.
            if (systemInfo == null)
            {
                var stackTraceError = GuiClientControl.StringResources.GetText(WorkflowType.ServiceStart, ErrorID.GetSystemConfiguration.ToString());
                callerTitle = GuiClientControl.StringResources.GetText(msgType, ControlElementType.ErrorMessageTitle);
                MainWindow.ShowMessage(this, callerTitle, stackTraceError);
                clientGuiControl.Log.LogMessage(MessageType.Error, stackTraceError);
                return;
            }

            if (systemInfo.UserInfo == null)
            {
                CredentialsWindow credentialsScreen = new CredentialsWindow(this);
                bool? isCancelled = credentialsScreen.ShowDialog();
                // The flow continues when the dialog result is true or null and returns when it is
                // false. The entered user name is then looked up as an account.
                if (isCancelled.GetValueOrDefault() || !isCancelled.HasValue)
                {
                    systemInfo.UserInfo = clientGuiControl.DBProvider.GetUserAccount(credentialsScreen.UserName);
                    if (systemInfo.UserInfo == null)
                    {
                        m_Error = clientGuiControl.DBProvider.Error;
                        callerTitle = GuiClientControl.StringResources.GetText(msgType, ControlElementType.ErrorMessageTitle);
                        MainWindow.ShowMessage(this, callerTitle, m_Error);
                        clientGuiControl.Log.LogMessage(MessageType.Error, m_Error);
                        return;
                    }
                }
                else
                {
                    return;
                }
            }

            // A failed run creation is reported with clientGuiControl.Error, but unlike the
            // earlier failures it is not logged.
            if (!clientGuiControl.CreateQuickRun(clientGuiControl.DatabaseRun, systemInfo.UserInfo))
            {
                m_Error = clientGuiControl.Error;
                callerTitle = GuiClientControl.StringResources.GetText(msgType, ControlElementType.ErrorMessageTitle);
                MainWindow.ShowMessage(this, callerTitle, m_Error);
                return;
            }

            // The RunProgress screen is shown before this window and the SelectSample screen are
            // hidden; the cast requires Owner to be a MainWindow.
            MainWindow mainwin = (MainWindow)Owner;
            mainwin.ShowScreen(WorkflowType.SelectSample, ScreenType.RunProgress);
            AnimateWindow.HideScreen(this);
            mainwin.HideScreen(ScreenType.SelectSample);
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            MainWindow mainwin = (MainWindow)Owner;
            mainwin.ShowScreen(WorkflowType.Maintenance, ScreenType.Maintenance);
            AnimateWindow.HideScreen(this);
            mainwin.HideScreen(ScreenType.SelectSample);
        }

        private void BackButton_Click(object sender, RoutedEventArgs e)
        {
            MainWindow mainwin = (MainWindow)Owner;
            // Back returns to the main window's previous screen and, unlike Next and Cancel,
            // leaves the SelectSample screen as it is.
            mainwin.ShowScreen(WorkflowType.SelectSample, mainwin.PreviousScreenType);
            AnimateWindow.HideScreen(this);
        }
        #endregion <-- Events -->
    }
}
