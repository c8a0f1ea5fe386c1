/*
 * Runs a numbered, multi-step waste-bottle emptying sequence inside one window, where
 * m_ScreenNumber picks the step and also forms the text key, such as EmptyWaste2, used to load
 * that step's title, instructions and button labels. Next checks the bottle sensors, then either
 * starts the bottle pressure script through a ServiceProgressModel or builds a passing result
 * itself. Both paths end in ServiceProtocolCompleteLogic, which re-enables the buttons and moves
 * forward on a pass or shows the error and stays put. Back on the first step and Cancel both close
 * with a waste-bottle rollback, while Next on the final step closes without one. Window_Loaded
 * must run first, since it loads the first step and the bottle settings that the checks read.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;

namespace Gen3Gui.Windows 
{
    /// <summary>
    /// EmptyWasteWindow.
    /// </summary>
    public partial class EmptyWasteWindow : Gen3Gui.Windows.TalviToWindow
    {
        /// <summary>
        /// m_Error: An error message.
        /// </summary>
        private String m_Error;

        /// <summary>
        /// m_ScreenNumber.
        /// </summary>
        private int m_ScreenNumber;

        /// <summary>
        /// m_ScreenType.
        /// </summary>
        private String m_ScreenType;

        /// <summary>
        /// The bottle info from theconfig file.
        /// </summary>
        private TalviTo.Gen3.Core.Bottle m_Bottle;

        /// <summary>
        /// ProgressModel displayed in the window.
        /// </summary>
        private Gen3Gui.DataModels.ServiceProgressModel m_ProgressModel;

        /// <summary>
        /// Constructor.
        /// </summary>
        public EmptyWasteWindow()
        {
            // The sequence starts on step 1, and the progress model's Complete event is the only
            // route by which a started pressure script moves the wizard on.
            InitializeComponent();
            m_ScreenNumber = 1;
            m_ProgressModel = new Gen3Gui.DataModels.ServiceProgressModel();
            m_ProgressModel.Complete += OnProgressComplete;
            DataContext = m_ProgressModel;
        }

        /// <summary>
        /// Close this window.
        /// </summary>
        public void Dispose(
            bool rollback)
        {
            if (rollback == true)
            {
                // Rolls back the waste bottle logic only on Back from step 1 and on Cancel,
                // undoing the ResetBottleLogic call made in Window_Loaded.
                clientGuiControl.RollbackBottleLogic(TalviTo.Gen3.Database.BottleClassType.Waste);
            }
            // The owner is shown before this window closes, so a visible screen always remains.
            AnimateWindow.ShowScreen(Owner);
            Close();
        }

        /// <summary>
        /// Initialize screen text.
        /// </summary>
        private void InitializeScreenText()
        {
            // screen level text
            TalviTo.Gen3.Core.WorkflowType wt = TalviTo.Gen3.Core.WorkflowType.Gen3ChangeReagents;
            // m_ScreenType must already be set by UpdateViewModel, because every lookup below uses
            // it as the screen key.
            String screenType = m_ScreenType;
            TalviTo.Gen3.Core.TextType textType = TalviTo.Gen3.Core.TextType.Heading;
            String text = GuiClientControl.StringResources.GetWorkflowText(wt, screenType, textType);
            // The title is replaced only when text exists for this step, so a step without its own
            // heading keeps the previous title.
            if (!String.IsNullOrEmpty(text))
            {
                TitleTextBlock.Text = text;
            }
            textType = TalviTo.Gen3.Core.TextType.Instruction;
            text = GuiClientControl.StringResources.GetWorkflowText(wt, screenType, textType);
            InstHtmlFlowDocument.Text = text;

            // Buttons
            TalviTo.Gen3.Core.ButtonType buttonType;
            buttonType = TalviTo.Gen3.Core.ButtonType.Next;
            text = GuiClientControl.StringResources.GetWorkflowText(wt, screenType, buttonType);
            NextButton.Content = text;

            buttonType = TalviTo.Gen3.Core.ButtonType.Back;
            text = GuiClientControl.StringResources.GetWorkflowText(wt, screenType, buttonType);
            // Whether Back appears on a step depends only on the text resources: a step with no
            // Back text hides the button.
            Visibility visibility = String.IsNullOrEmpty(text) ? Visibility.Hidden : Visibility.Visible;
            BackButton.Visibility = visibility;
            BackButton.Content = text;

            buttonType = TalviTo.Gen3.Core.ButtonType.Cancel;
            text = GuiClientControl.StringResources.GetWorkflowText(wt, screenType, buttonType);
            CancelButton.Content = text;

            // Reloaded on every step change, and read by EmptyWasteConfirmation and
            // ConfirmPressureLogic, so those must not run before the first UpdateViewModel.
            m_Bottle = GuiClientControl.SysConfig.InstrumentGuiInfo.GetBottleByType(TalviTo.Gen3.Database.BottleClassType.Waste.ToString());
        }

        /// <summary>
        /// Initialize on screen icons.
        /// </summary>
        private void InitializeIcons()
        {
            TitleIcon.DataContext = ButtonImageItem.CreateNewItem(ButtonImageItem.IconType.ChangeReagentWaste);
            HelpButton.DataContext = ButtonImageItem.CreateNewItem(ButtonImageItem.IconType.Help);
        }

        /// <summary>
        /// Update the screen.
        /// </summary>
        private void UpdateViewModel(
         int screenNumber)
        {
            ResetMessage();
            m_ScreenNumber = screenNumber;
            // The enum name is joined with the step number, so step 2 gives "EmptyWaste2".
            m_ScreenType = $"{TalviTo.Gen3.Core.ScreenType.EmptyWaste}{screenNumber}";
            // The message is cleared first so an error from the previous step does not carry over,
            // and the text load follows so the bottle settings come from the step just entered.
            InitializeScreenText();
            InitializeIcons();
            LogScreenType();
        }

        /// <summary>
        /// Show the next screen.
        /// </summary>
        private void ShowNextScreen()
        {
            // No upper bound is checked here, because NextButton_Click closes the window on the
            // last step before a pass can reach this.
            UpdateViewModel(m_ScreenNumber + 1);
        }

        /// <summary>
        /// Show the previous screen.
        /// </summary>
        private void ShowPreviousScreen(bool rollback)
        {
            // Back from step 1 leaves the wizard, and from any later step it moves back one, so
            // from step 3 it shows step 2.
            if (m_ScreenNumber == 1)
            {
                Dispose(rollback);
            }
            else
            {
                UpdateViewModel(m_ScreenNumber - 1);
            }
        }

        /// <summary>
        /// Prompt with a little more JIT info to make sure they pulled the right bottle.
        /// </summary>
        /// <returns></returns>
        private Boolean EmptyWasteConfirmation()
        {
            // look up bottle info based on reagent type
            TalviTo.Gen3.Database.BottleMonitor bm = MonitorBottlesWindow.LookupBottleMonitor(TalviTo.Gen3.Database.BottleClassType.Waste);
            // A missing monitor fails the check with no message on screen; NextButton_Click then
            // simply re-enables the buttons.
            if (bm == null)
            {
                return false;
            }

            String bs = GuiClientControl.StringResources.GetText(TalviTo.Gen3.Core.WorkflowType.Global, TalviTo.Gen3.Core.ControlElementType.Window);
            String[] arg = new String[]{bm.BottleTypeInfo.Type.ToString()};
            String text = "";

            // check that bottle is not present.
            TalviTo.Gen3.Services.WorkflowMgr.StateType present = TalviTo.Gen3.Services.WorkflowMgr.StateType.On;
            // The presence check runs only for bottles configured with a presence sensor, and any
            // state other than Out is reported as the waste bottle not being removed.
            if (m_Bottle.IncludePresenceSensor == true)
            {
                present = clientGuiControl.CheckBottlePresent(bm.BottleTypeInfo.Type);
                if (present != TalviTo.Gen3.Services.WorkflowMgr.StateType.Out)
                {
                    text = GuiClientControl.StringResources.GetText(TalviTo.Gen3.Core.WorkflowType.Gen3EmptyWaste, TalviTo.Gen3.Core.ErrorID.EmptyWasteNotRemoved.ToString(), arg);
                    ReportError(text);
                    return false;
                }
            }

            // check that bottle is sensed
            TalviTo.Gen3.Services.WorkflowMgr.StateType sensed = clientGuiControl.CheckBottleSensor(bm.BottleTypeInfo.Type);

            // The level sensor must read On whether or not a presence sensor exists; Off or any
            // other state blocks the move to the next step.
            if (sensed != TalviTo.Gen3.Services.WorkflowMgr.StateType.On)
            {
                TalviTo.Gen3.Core.MessageID messageId = TalviTo.Gen3.Core.MessageID.WasteNotSensed;
                text = GuiClientControl.StringResources.GetText(TalviTo.Gen3.Core.WorkflowType.Cancel, messageId.ToString());
                ReportError(text);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Get permission to start pressure check.
        /// </summary>
        /// <returns></returns>
        private Boolean ConfirmPressureLogic()
        {
            // A false result from Start is reported with the ScriptAlreadyRunning message and
            // leaves the progress controls hidden.
            Boolean ok = m_ProgressModel.Start(m_Bottle.PressureScript, TalviTo.Gen3.Services.SampleTrackingMgr.ScriptType.BottlePressure);
            if (ok == false)
            {
                m_Error = GuiClientControl.StringResources.GetText(TalviTo.Gen3.Core.WorkflowType.Cancel, TalviTo.Gen3.Core.MessageID.ScriptAlreadyRunning.ToString());
                ReportError(m_Error);
            }
            else
            {
                ResetMessage();
                // The bar runs from 0 to 100 so the bound percent-complete value fills it
                // directly.
                ScriptProgBar.Minimum = 0d;
                ScriptProgBar.Maximum = 100d;
                m_ProgressModel.BindToPercentComplete(ScriptProgBar);
                ScriptProgBar.Visibility = Visibility.Visible;
                m_ProgressModel.BindToTimeRemaining(ScriptProgText);
                ScriptProgText.Visibility = Visibility.Visible;
            }
            return ok; 
        }

        /// <summary>
        /// Enable next button.
        /// </summary>
        private void EnableNextButton(bool enable)
        {
            // The change is queued on the dispatcher at ApplicationIdle, so it takes effect after
            // the current handler returns, not when this call is made.
            this.Dispatcher.BeginInvoke(
            new Action(
            delegate()
            {
                NextButton.IsEnabled = enable;
            }),
            DispatcherPriority.ApplicationIdle);

        }

        /// <summary>
        /// Enable buttons.
        /// </summary>
        private void EnableButtons(bool enable)
        {
            // Calls queued at the same priority run in order, so a false followed by a true within
            // one click leaves the buttons enabled.
            this.Dispatcher.BeginInvoke(
            new Action(
            delegate()
            {
                BackButton.IsEnabled = enable;
                CancelButton.IsEnabled = enable;
                NextButton.IsEnabled = enable;
            }),
            DispatcherPriority.ApplicationIdle);
        }



        ///**************************************************
        /// Event handlers
        ///**************************************************


        /// <summary>
        /// Progress bar complete timeout expired.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnProgressComplete(Object sender, FailableEventArgs e)
        {
            TalviTo.Gen3.Services.WorkflowMgr.EventDataType edt = new TalviTo.Gen3.Services.WorkflowMgr.EventDataType();
            edt.EventResult = TalviTo.Gen3.Services.WorkflowMgr.ResultType.Pass;
            // The progress model's pass or fail is turned into the same EventDataType that
            // NextButton_Click builds when it skips the script, so both paths share one completion
            // routine.
            if (e.Pass == false)
            {
                edt.EventResult = TalviTo.Gen3.Services.WorkflowMgr.ResultType.Error;
                edt.EventMessage = e.Reason;
            }
            ServiceProtocolCompleteLogic(edt);
        }

        private void ServiceProtocolCompleteLogic(TalviTo.Gen3.Services.WorkflowMgr.EventDataType edt)
        {
            // The progress controls are hidden and the buttons re-enabled on both pass and error,
            // so after a failure the user can retry Next, go Back or Cancel.
            ScriptProgBar.Visibility = Visibility.Hidden;
            ScriptProgText.Visibility = Visibility.Hidden;
            EnableButtons(true);
            if (edt.EventResult == TalviTo.Gen3.Services.WorkflowMgr.ResultType.Pass)
            {
                ShowNextScreen();
            }
            else
            {
                // On an error the step number is left unchanged.
                ReportError(edt.EventMessage);
            }
        }

        /// <summary>
        /// Log screentype for screen currently displayed.
        /// </summary>
        private void LogScreenType()
        {
            // Produces a line such as "ScreenType=EmptyWaste2, ScreenNumber=2".
            String text = String.Format("ScreenType={0}, ScreenNumber={1}", m_ScreenType, m_ScreenNumber);
            clientGuiControl.Log.LogMessage(TalviTo.Gen3.Core.MessageType.Information, text);
        }

        /// <summary>
        /// display error message.
        /// </summary>
        private void ReportError(String error)
        {
            // Errors change the text colour, which is why ResetMessage restores the normal
            // foreground brush and doesn't just clear the text.
            MessagingTextBlock.Foreground = (Brush)Application.Current.FindResource("TalviToErrorBrush");
            MessagingTextBlock.Text = error;
            clientGuiControl.Log.LogMessage(TalviTo.Gen3.Core.MessageType.Error, error);
        }

        /// <summary>
        /// display message.
        /// </summary>
        private void ReportMessage(
           String message,
           Boolean reset)
        {
            if (reset == true)
            {
                ResetMessage();
            }
            MessagingTextBlock.Text = String.Format("({0})", message);
        }
        
        /// <summary>
        /// reset message window.
        /// </summary>
        private void ResetMessage()
        {
            // FindResource throws if the brush key is not in the application resources.
            MessagingTextBlock.Foreground = (Brush)Application.Current.FindResource("TalviToForegroundBrush");
            MessagingTextBlock.Text = String.Empty;
        }

        ///**************************************************
        /// Event handlers
        ///**************************************************

        /// <summary>
        /// HelpButton_Click.
        /// </summary>
        private void HelpButton_Click(object sender, RoutedEventArgs e)
        {
            // The help video is looked up for the ChangeReagents screen type, so every step of
            // this sequence shows the same video.
            TalviTo.Gen3.Core.ScreenType st = TalviTo.Gen3.Core.ScreenType.ChangeReagents;
            String error = String.Empty;
            TalviTo.Gen3.Core.VideoItem videoItem = Helpers.GetVideoByScreenType(st, ref error);

            // did we find a video that matched the screen?
            if (videoItem == null)
            {
                // no video found just log error 
                clientGuiControl.Log.LogMessage(TalviTo.Gen3.Core.MessageType.Error, error);
                // A missing video is only logged, and nothing is shown to the user.
                return;
            }

            // show the video
            VideoWindow vw = new VideoWindow(this, videoItem.Name);
            // The video window is shown by setting its visibility, not by calling Show.
            vw.Visibility = Visibility.Visible;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // The waste bottle logic is reset before the first step is drawn, so a later rollback
            // has a starting point to return to.
            clientGuiControl.ResetBottleLogic(TalviTo.Gen3.Database.BottleClassType.Waste);
            AnimateWindow.ShowScreen(this);
            UpdateViewModel(m_ScreenNumber);
        }

        /// <summary>
        /// NextButton_Click.
        /// </summary>
        private void NextButton_Click(object sender, RoutedEventArgs e)
        {
            // Next on the last step only closes the window, without rollback and without running
            // the sensor checks again; with a count of 3, Next on step 3 closes.
            if (m_ScreenNumber == MonitorBottlesWindow.EmptyWasteScreenCount)
            {
                Dispose(false);
                return;
            }

            // disable buttons
            EnableButtons(false);
    
            // verify waste removed
            Boolean ok = EmptyWasteConfirmation();
            // A failed check re-enables the buttons and keeps the current step, and the reason,
            // when there is one, is already on screen.
            if (ok == false)
            {
                EnableButtons(true);
                return;
            }

            // execute pressure logic before allowing new bottle pull and replace
            if ((GuiClientControl.SysConfig.InstrumentGuiInfo.BottleLevelInfo.IncludePressureCheck == false) ||
                (m_Bottle.IncludeScript == false))
            {
                // The pressure script is skipped when the system-wide check is off or this bottle
                // has no script, and the wizard advances at once through the normal completion
                // path.
                TalviTo.Gen3.Services.WorkflowMgr.EventDataType edt = new TalviTo.Gen3.Services.WorkflowMgr.EventDataType();
                edt.EventResult = TalviTo.Gen3.Services.WorkflowMgr.ResultType.Pass;
                ServiceProtocolCompleteLogic(edt);
                return;
            }

            // else, start pressure logic before allowing new bottle pull and replace
            ok = ConfirmPressureLogic();
            // Only a failed start re-enables the buttons here; after a successful start they stay
            // disabled until OnProgressComplete runs.
            if (ok == false)
            {
                EnableButtons(true);
            }
        }

        /// <summary>
        /// BackButton_Click.
        /// </summary>
        private void BackButton_Click(object sender, RoutedEventArgs e)
        {
            // Back from any later step only changes the step, so the rollback takes effect only
            // when Back is pressed on step 1.
            ShowPreviousScreen(rollback:true);
        }

        /// <summary>
        /// CancelButton_Click.
        /// </summary>
        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            // Cancel always rolls back, whatever step is showing.
            Dispose(rollback:true);
        }

        private void Window_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            Boolean isVisible = (Boolean)e.NewValue;
        }

    }
}
