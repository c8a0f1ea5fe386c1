/*
 * Takes the user through the drawer steps of a run. StartBusinessLogic calls Setup, which stores
 * the workflow, screen and event data, fills title, body and button texts from string resources
 * and sets the controls for that screen. RunBusinessLogic then opens or closes the drawer through
 * the workflow provider, or in simulation calls the owning MainWindow's completion method at once.
 * The window is reused: Next and Cancel either restart the path with the CloseDrawer screen or
 * hand control back to the owner, and Dispose only hides it. StartTimer switches the progress
 * animation by queuing the change on the UI dispatcher.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using TalviTo.Gen3.Services.WorkflowMgr;
using TalviTo.Gen3.Services.SampleTrackingMgr;
using TalviTo.Gen3.Core;
using ScriptGroup = TalviTo.Gen3.Database.ScriptGroup;


namespace Gen3Gui.Windows
{
    /// <summary>
    /// Interaction logic for StartRunWindow.xaml
    /// </summary>
    public partial class StartRunWindow : TalviToWindow
    {
        /// <summary>
        /// Holds the error text from a failed drawer request or a missing pre-flight script group.
        /// </summary>
        private String m_Error = String.Empty;

        private WorkflowType m_WorkflowType;
        private ScreenType m_ScreenType;
        private EventDataType m_EventDataType;

        public StartRunWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Hides the base Dispose and only stops the spinner and hides the window. The spinner stop
        /// passes through a task and StartTimer's dispatcher queue, so it takes effect after the
        /// window is hidden.
        /// </summary>
        public new void Dispose()
        {
            System.Threading.Tasks.Task.Factory.StartNew(() => StartTimer(false));
            AnimateWindow.HideScreen(this);
            
        }

        /// <summary>
        /// The three values must be stored before InitializeScreenText and InitializeScreenControls
        /// run, because both read them.
        /// </summary>
        private void Setup(WorkflowType wt, ScreenType st, EventDataType edt)
        {
            // Stop timer.
            System.Threading.Tasks.Task.Factory.StartNew(() => StartTimer(false));
            m_WorkflowType = wt;
            m_ScreenType = st;
            m_EventDataType = edt;
            InitializeScreenText();
            InitializeScreenControls();           
        }
                
        /// <summary>
        /// Title and button captions are replaced only when the resource text is non-empty, so
        /// otherwise an earlier screen's text remains. The body is always overwritten, even with
        /// empty text.
        /// </summary>
        private void InitializeScreenText()
        {
            WorkflowType eWorkflowType = m_WorkflowType;
            TextType eTextType = new TextType();
            eTextType = TextType.Title;
            string cText = GuiClientControl.StringResources.GetWorkflowText(eWorkflowType, m_ScreenType, eTextType);
            
            if (!string.IsNullOrEmpty(cText))
            {
                TitleTextBlock.Text = cText;
            }
            
            eTextType = TextType.ttBody;
            // The cartridge-door screen takes its body from an info message, except under
            // Gen3StartRun. There a workflow text is used instead, and ReadBarcode false selects
            // ttBodyWithOutBarcode.
            if (m_ScreenType == ScreenType.stIntroduceCartDoorOpen)
            {                
                cText = GuiClientControl.StringResources.GetText(WorkflowType.wtInfo, ((int)MessageID.mnIntroduceCartDoorOpen).ToString());
                if (eWorkflowType == WorkflowType.Gen3StartRun)
                {
                    if (!GuiClientControl.ReadBarcode)
                        eTextType = TextType.ttBodyWithOutBarcode;

                    cText = GuiClientControl.StringResources.GetWorkflowText(eWorkflowType, m_ScreenType, eTextType);
                }               
            }
            else
            {
                cText = GuiClientControl.StringResources.GetWorkflowText(eWorkflowType, m_ScreenType, eTextType);
            }
            InstHtmlFlowDocument.Text = cText;
            
            ButtonType eButtonType = new ButtonType();
            eButtonType = ButtonType.Next;
            cText = GuiClientControl.StringResources.GetWorkflowText(eWorkflowType, m_ScreenType, eButtonType);

            if (!string.IsNullOrEmpty(cText))
            {
                NextButton.Content = cText;
            }

            eButtonType = ButtonType.Cancel;
            cText = GuiClientControl.StringResources.GetWorkflowText(eWorkflowType, m_ScreenType, eButtonType);

            if (!string.IsNullOrEmpty(cText))
            {
                CancelButton.Content = cText;
            }                      
        }

        public void ResetScreenText()
        {
            TitleTextBlock.Text = string.Empty;
            InstHtmlFlowDocument.Text = string.Empty;
        }

        /// <summary>
        /// Next and Help are hidden on every call while Cancel is left alone. On a screen not
        /// listed below, Cancel therefore keeps whatever visibility the previous screen gave this
        /// reused window, for example hidden after stRemoveTray.
        /// </summary>
        private void InitializeScreenControls()
        {
            NextButton.Visibility = Visibility.Hidden;
            HelpButton.Visibility = Visibility.Hidden;

            // Both drawer screens show no navigation buttons.
            if (m_ScreenType == ScreenType.OpenDrawer)
            {                
                VisibleButtons(false);                
                return;
            } 

            if (m_ScreenType == ScreenType.CloseDrawer)
            {                
                VisibleButtons(false);                
                return;
            }

            if (m_ScreenType == ScreenType.LoadCartridge)
            {                
                VisibleButtons(true);
                HelpButton.Visibility = Visibility.Visible;                
                return;
            }

            if (m_ScreenType == ScreenType.stRemoveTray)
            {                
                CancelButton.Visibility = Visibility.Hidden;
                NextButton.Visibility = Visibility.Visible;
                return;
            }

	        if (m_ScreenType == ScreenType.stOpenCartShelf ||
				m_ScreenType == ScreenType.stAdviceTraySetup || 
				m_ScreenType == ScreenType.stCloseCartShelf)
            {
				CancelButton.Visibility = Visibility.Hidden;
				NextButton.Visibility = Visibility.Visible;
				HelpButton.Visibility = Visibility.Visible;

			}
        }

        /// <summary>
        /// Callable from worker threads, as Dispose, Setup and the drawer methods do through
        /// Task.StartNew, because the visibility change is queued on the window's dispatcher at
        /// ApplicationIdle priority.
        /// </summary>
        public void StartTimer(bool bStart)
        {
            Dispatcher.BeginInvoke((Action)(() =>
            {
                ProgressAnimation.Visibility = bStart == true ? Visibility.Visible : Visibility.Hidden;
            }), System.Windows.Threading.DispatcherPriority.ApplicationIdle);
        }

        private void EnableButtons(bool enable)
        {
            CancelButton.IsEnabled = enable;
            NextButton.IsEnabled = enable;
        }

        private void VisibleButtons(bool visible)
        {
            Visibility vis = visible == true ? Visibility.Visible:Visibility.Hidden;
            CancelButton.Visibility = vis;
            NextButton.Visibility = vis;            
        }
        #region Business Logic
        /// <summary>
        /// Only OpenDrawer and CloseDrawer start drawer work; any other screen just stays as set
        /// up. A failed drawer request returns the user to the owner window and hides this one,
        /// with the reason kept in m_Error.
        /// </summary>
        private void RunBusinessLogic(ScreenType eScreenType)
        {
            // Is this a simulation.
            bool bSimulate = GuiClientControl.SysConfig.InstrumentGuiInfo.DrawerInfo.SimulateDrawer;
            if (eScreenType == ScreenType.OpenDrawer)
            {
                if (!OpenDrawLogic(bSimulate))
                {
                    AnimateWindow.ShowScreen(Owner);
                    Dispose();
                    return;
                }
            }
            else if (eScreenType == ScreenType.CloseDrawer)
            {
                if (!CloseDrawLogic(bSimulate))
                {
                    AnimateWindow.ShowScreen(Owner);
                    Dispose();
                    return;
                }
            }
        }
        public void StartBusinessLogic(WorkflowType wt, ScreenType st, EventDataType edt)
        {
            Setup(wt, st, edt);
            RunBusinessLogic(st);
        }
        /// <summary>
        /// In simulation, the owner's OpenDrawerCompletedLogic is called at once with a Success
        /// result and no spinner starts; Owner must be a MainWindow or the cast throws. Otherwise a
        /// successful OpenDrawer request starts the spinner, and a failed one copies the control's
        /// error text.
        /// </summary>
        private bool OpenDrawLogic(bool simulate)
        {
            string sMethod = "OpenDrawLogic";
            string sMsg = "";
            
            sMsg = string.Format("Opening drawer for workflow {0}.", m_WorkflowType);
            clientGuiControl.Log.LogMessage(MessageType.mtDiagInfoMessage, sMsg, sMethod);
            
            if (simulate)
            {
                MainWindow owner = (MainWindow)Owner;

                EventDataType edt = new EventDataType();
                edt.EventResult = ResultType.Success;
                owner.OpenDrawerCompletedLogic(edt);
                return true;                
            }
            bool result = clientGuiControl.WFProvider.OpenDrawer();
            if (!result)
            {
                m_Error = clientGuiControl.Error;
                return false;
            }
            System.Threading.Tasks.Task.Factory.StartNew(() => StartTimer(true));
            return true;
        }

        private bool CloseDrawLogic(bool simulate)
        {
            string sMethod = "CloseDrawLogic";
            string sMsg = "";
            
            sMsg = string.Format("Closing drawer for workflow {0}. ReadBarcode={1}.", m_WorkflowType, GuiClientControl.ReadBarcode);

            clientGuiControl.Log.LogMessage(MessageType.mtDiagInfoMessage, sMsg, sMethod);
            // The cast comes before the simulate check, so both paths need a MainWindow owner.
            MainWindow owner = (MainWindow)Owner;


            if (simulate)
            {
                EventDataType edt = new EventDataType();
                edt.EventResult = ResultType.Success;
                owner.CloseDrawerCompletedLogic(edt);
                return true;                
            }
            // ReadBarcode, set by the button handlers before this call, is passed to the close
            // request.
            bool result = clientGuiControl.WFProvider.CloseDrawer(GuiClientControl.ReadBarcode);
            if (!result)
            {
                m_Error = clientGuiControl.Error;
                return false;
            }

            // On success the owner's timer is stopped and this window's spinner is started.
            owner.StartTimer(false);
            System.Threading.Tasks.Task.Factory.StartNew(() => StartTimer(true));
            return true;
        }
        
        /// <summary>
        /// Looks up the pre-flight script group by a fixed name. If it is missing, the database
        /// error is logged and m_Error is replaced with a localized message. Otherwise a Run named
        /// by GetNextServiceRunName, with a fixed user and the group's ID as its script, is passed
        /// to StartServiceRun, and that result is returned. Any exception is logged with its stack
        /// trace and returns false.
        /// </summary>
        public bool BeginPreFlightRun()
        {
            string sMethod = "BeginPreFlightRun";
            string sMsg = "";
            
            sMsg = string.Format("Run Fluidics Initialization for workflow {0}.", m_WorkflowType);
            
            clientGuiControl.Log.LogMessage(MessageType.mtDiagInfoMessage, sMsg, sMethod);

            try
            {

                ScriptGroup group = clientGuiControl.DBProvider.GetScriptGroupByNameAndType("Fluidic Initialization", ScriptType.stPreFlight);
                if (group == null)
                {
                    m_Error = clientGuiControl.DBProvider.Error; clientGuiControl.Log.LogMessage(m_Error, true);
                    m_Error = GuiClientControl.StringResources.GetText(WorkflowType.wtInfo, "Fluidic initialaztion script group not found"); 
                    return false;
                }

                // Prepare the run.
                Run run = new Run();
                run.Name = clientGuiControl.GetNextServiceRunName("Fluidics Initialization");
                run.User = "TalviTo";
                run.ScriptInfo = new Script(group.ID, null);


                // Create the run.
                return clientGuiControl.WFProvider.StartServiceRun(run);
            }
            catch (Exception e)
            {
                clientGuiControl.Log.LogMessage(e.ToString(), true);
                return false;
            }
        }                
        #endregion

        /// <summary>
        /// ReadBarcode is set before StartBusinessLogic because InitializeScreenText and
        /// CloseDrawLogic read it. LoadCartridge closes the drawer with barcode reading and the
        /// shelf and tray screens close it without. stRemoveTray closes it under wtStopRun, and
        /// every other screen returns to the owner.
        /// </summary>
        private void NextButton_Click(object sender, RoutedEventArgs e)
        {            
            MainWindow owner = (MainWindow)Owner;
            if (m_ScreenType == ScreenType.LoadCartridge)
            {
                GuiClientControl.ReadBarcode = true;
                StartBusinessLogic(m_WorkflowType, ScreenType.CloseDrawer, null);
                return;
            }

            if (m_ScreenType == ScreenType.stOpenCartShelf ||
                m_ScreenType == ScreenType.stAdviceTraySetup ||
                m_ScreenType == ScreenType.stCloseCartShelf)
            {
                GuiClientControl.ReadBarcode = false;
                StartBusinessLogic(m_WorkflowType, ScreenType.CloseDrawer, null);
                return;
            }

            if (m_ScreenType == ScreenType.stRemoveTray)
            {
                GuiClientControl.ReadBarcode = false;
                StartBusinessLogic(WorkflowType.wtStopRun, ScreenType.CloseDrawer, null);
                return;
            }

            AnimateWindow.ShowScreen(Owner);
            Dispose();
        }
        /// <summary>
        /// On LoadCartridge the owner is asked to show the stop-run close-drawer screen and this
        /// window is not hidden here; on other screens the owner is shown and this window hidden.
        /// </summary>
        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            MainWindow owner = (MainWindow)Owner;
            if (m_ScreenType == ScreenType.LoadCartridge)
            {
                GuiClientControl.ReadBarcode = false;
                owner.ShowScreen(WorkflowType.wtStopRun, ScreenType.CloseDrawer);
                return;
            }
            AnimateWindow.ShowScreen(Owner);
            Dispose();
        }

        private void Window_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {

        }

        /// <summary>
        /// Binds the help button's icon by giving it a new help image item as DataContext.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            HelpButton.DataContext = ButtonImageItem.CreateNewItem(ButtonImageItem.IconType.Help);
        }

        /// <summary>
        /// Looks up the video for the current screen. On failure, GetVideoByScreenType reports the
        /// reason through error, which is logged, and no window opens. The video window is shown by
        /// setting Visibility instead of calling Show.
        /// </summary>
        private void HelpButton_Click(object sender, RoutedEventArgs e)
        {
            ScreenType st = m_ScreenType;

            string error = "";
            VideoItem v = Helpers.GetVideoByScreenType(st, ref error);
            if (v == null)
            {
                clientGuiControl.Log.LogMessage(MessageType.Error, error);
                return;
            }
            VideoWindow vw = new VideoWindow(this, v.Name);
            vw.Visibility = Visibility.Visible;
        }
    }
}
