/*
 * Shows a run's progress and lets the user resume a paused run, abort it or open the drawer. When
 * the window becomes visible, it reloads its text, resets the view model and starts the run on a
 * background task. UpdateRunStatus then feeds event data into the progress bar, time left, current
 * process and estimated completion fields. A pause event starts a one-second dispatcher timer.
 * While it runs, those progress updates are skipped and the window shows the paused time and a
 * completion estimate pushed back by it, until Resume or Abort stops the timer. Abort asks for
 * confirmation, and for credentials if system information has no user, before it requests the
 * abort.
 */
namespace Gen3Gui.Windows
{
   #region Using Clauses

   using System;
   using System.Threading.Tasks;
   using System.Windows;
   using System.Windows.Controls;

   using TalviTo.Gen3.Core;
   using TalviTo.Gen3.Services.SampleTrackingMgr;
   using TalviTo.Gen3.Services.WorkflowMgr;
   using SystemInformation = TalviTo.Gen3.Database.SystemInformation;
   using Run = TalviTo.Gen3.Database.Run;

   #endregion Using Clauses

   /// <summary>
   /// Interaction logic for RunProgressWindow.xaml
   /// </summary>
   public partial class RunProgressWindow : TalviToWindow
   {
      #region Private Data Members

      /// <summary>
      /// Lock taken in the tick handler around the elapsed pause time and the text built from it.
      /// </summary>
      private object timeLock = "timeLock";
      private System.Windows.Threading.DispatcherTimer m_PauseTimer;
      /// <summary>
      /// Reset to zero at each pause start and grown by one second per timer tick, so it counts
      /// ticks rather than measured time.
      /// </summary>
      private TimeSpan m_ElapsedTime;
      /// <summary>
      /// Copy of the event that started the current pause; it supplies the paused process name, the
      /// base completion estimate and the user action.
      /// </summary>
      private EventDataType m_PauseEventDataType;
      /// <summary>
      /// Copy of the latest event with processing time; the abort handler uses its current process
      /// to pick the confirmation text.
      /// </summary>
      private EventDataType m_CurrentEventDataType;
      private ScreenType m_ScreenType;
      private RunProgressViewModel m_ViewModel;

      #endregion Private Data Members

      /// <summary>
      /// The view model is created last, so InitializeScreenText and InitializeTimers must not
      /// touch m_ViewModel.
      /// </summary>
      public RunProgressWindow()
      {
         InitializeComponent();
         this.m_ScreenType = ScreenType.RunProgress;
         this.m_CurrentEventDataType = new EventDataType();
         this.InitializeTimers();
         this.InitializeScreenText();
         this.CreateViewModel();
      }


      /// <summary>
      /// Re-usable function to create the 
      /// progress windows view model object
      /// and register computed values, etc
      /// </summary>
      private void CreateViewModel()
      {
         // create the view model for this screen and register computed
         // values with it
         this.m_ViewModel = new RunProgressViewModel();
         // Gives the view model a reference back to this window before the bindings receive it
         // through DataContext.
         this.m_ViewModel.Owner = this;
         this.DataContext = this.m_ViewModel;
      }


      /// <summary>
      /// Set the control screen resource strings
      /// </summary>
      private void InitializeScreenText()
      {
         // Set control element text for this screen.
         WorkflowType workflowType = WorkflowType.ControlCardProcessing;
         
         // Run name and barcode are only overwritten when a run, and for the barcode its card
         // info, exist; otherwise the previous text stays.
         if (clientGuiControl.DatabaseRun != null)
         {
            this.RunValueTextBlock.Text = clientGuiControl.DatabaseRun.Name;
         }
         if(clientGuiControl.DatabaseRun != null && clientGuiControl.DatabaseRun.CardInfo != null)
         {
            this.BarcodeValueTextBlock.Text = clientGuiControl.DatabaseRun.CardInfo.Barcode;
         }

         ControlElementType ctrlID = ControlElementType.RunControlProcessing;
         // Every label comes from the ControlCardProcessing strings, so re-running this method
         // picks up a changed language.
         this.TitleTextBlock.Text = GuiClientControl.StringResources.GetText(workflowType, ctrlID);

         ctrlID = ControlElementType.LabelContinueToRun;
         this.ResumeButton.Content = GuiClientControl.StringResources.GetText(
            workflowType, ctrlID);

         ctrlID = ControlElementType.LabelAbortTheRun;
         this.AbortButton.Content = GuiClientControl.StringResources.GetText(
            workflowType, ctrlID);

         ctrlID = ControlElementType.Barcode;
         this.BarcodeNameTextBlock.Text = GuiClientControl.StringResources.GetText(
            workflowType, ctrlID);

         ctrlID = ControlElementType.RunName;
         this.RunNameTextBlock.Text = GuiClientControl.StringResources.GetText(
            workflowType, ctrlID);

         ctrlID = ControlElementType.CurrentProcess;
         this.ProcessNameTextBlock.Text = GuiClientControl.StringResources.GetText(
            workflowType, ctrlID);

         ctrlID = ControlElementType.StartTime;
         this.StartTimeNameTextBlock.Text = GuiClientControl.StringResources.GetText(
            workflowType, ctrlID);

         ctrlID = ControlElementType.ETC;
         this.ETCNameTextBlock.Text = GuiClientControl.StringResources.GetText(
            workflowType, ctrlID);

         ctrlID = ControlElementType.TimeLeft;
         this.TLNameTextBlock.Text = GuiClientControl.StringResources.GetText(
            workflowType, ctrlID);
      }

      private void InitializeTimers()
      {
         this.m_PauseTimer = new System.Windows.Threading.DispatcherTimer();
         this.m_PauseTimer.Tick += new EventHandler(PauseTimer_Tick);
         // The one-second interval matches the one-second step added in PauseTimer_Tick.
         this.m_PauseTimer.Interval = new TimeSpan(0, 0, 0, 1, 0);
      }

      /// <summary>
      /// Reads the user action of the event that started the latest pause, not of the most recent
      /// event.
      /// </summary>
      internal UserActionType PauseUserAction
      {
         get
         {
            return this.m_PauseEventDataType.UserAction;
         }
      }

      public void UpdateRunStatus(EventDataType edt, bool systemReset = false)
      {
         RunProcessTime data = edt.ProcssingTime;
         // Events without processing time are ignored entirely, including their pause state and
         // the systemReset flag.
         if (data == null)
         {
            return;
         }

         // Save the event
         this.m_CurrentEventDataType = new EventDataType(edt);

         // A pause event starts the timer before the check below, so the same event already skips
         // the progress update.
         if (edt.EventResult == ResultType.Pause)
         {
            this.clientGuiControl.Log.LogMessage(MessageType.GUI,
               string.Format("PAUSE EVENT: UserAction={0}", edt.UserAction));

            StartTimer(true, ResultType.Pause, edt);
         }

         // Progress fields update only while not paused; during a pause the tick handler owns the
         // process and completion text.
         if (!this.m_PauseTimer.IsEnabled)
         {
            long percentComplete = data.PercentComplete;
            // The cast truncates, so 0.7 seconds left counts as zero. Example: 100 percent with 12
            // seconds left shows a full bar and zero time; 45 percent with 90 seconds left shows
            // 45 and the 90-second text.
            if (percentComplete == 100 && (int)data.TimeRemaining.TotalSeconds > 0)
            {
               // Set progress bar to 100% with no time remaining
               StatusProgressBar.Value = 100;
               TLValueTextBlock.Text = GuiClientControl.GetTotalElapsedTime(TimeSpan.FromTicks(0));
            }
            else
            {
               if ((int)data.TimeRemaining.TotalSeconds == 0)
               {
                  StatusProgressBar.Value = 100;
                  TLValueTextBlock.Text = GuiClientControl.GetTotalElapsedTime(TimeSpan.FromTicks(0));
               }
               else
               {
                  StatusProgressBar.Value = percentComplete;
                  TLValueTextBlock.Text = GuiClientControl.GetTotalElapsedTime(data.TimeRemaining);
               }
            }

            ProcessValueTextBlock.Text = GuiClientControl.MapProcessType(edt.CurrentProcess);
            // Month without a leading zero and a 12-hour clock with an AM/PM designator.
            ETCValueTextBlock.Text =
               data.EstimatedTimeComplete.ToString("M/dd/yyyy   hh:mm:ss tt");
         }

         // Check for reset events and disable the button for the user
         if (systemReset)
         {
            // A system reset disables Abort whether or not the run is paused.
            this.m_ViewModel.CanAbort = false;
         }
      }

      private void PauseTimer_Tick(object sender, EventArgs e)
      {
         // Lock the common time variable for thread safety
         lock(timeLock)
         {
            this.m_ElapsedTime += TimeSpan.FromSeconds(1);

            // Each tick shows the paused process name followed by how long the pause has lasted.
            this.ProcessValueTextBlock.Text = string.Format("{0}...Paused {1}",
               GuiClientControl.MapProcessType(this.m_PauseEventDataType.CurrentProcess),
               GuiClientControl.GetTotalElapsedTime3(m_ElapsedTime));

            // Update ETC
            var etc = m_PauseEventDataType.ProcssingTime.EstimatedTimeComplete + this.m_ElapsedTime;
            // The completion estimate shifts by the pause length; after 90 ticks it shows 90
            // seconds later than the paused event's estimate.
            this.ETCValueTextBlock.Text = etc.ToString("M/dd/yyyy   hh:mm:ss tt");
         }
      }

      /// <summary>
      /// With bStart true it begins a pause; otherwise it ends one. rt decides whether Abort stays
      /// available after the pause ends.
      /// </summary>
      private void StartTimer(bool bStart, ResultType rt, EventDataType edt)
      {
         // A second pause event during a running pause keeps the first event and its elapsed
         // count.
         if (bStart) // PAUSE REQUEST EVENT
         {
            // If we are already running ignore this event
            if (this.m_PauseTimer.IsEnabled)
            {
               return;
            }

            // Ok to enable the screen buttons
            this.m_ViewModel.UpdateForPauseEvent(edt);
            this.m_PauseTimer.Start();
            this.m_PauseEventDataType = new EventDataType(edt);
            this.m_ElapsedTime = TimeSpan.FromTicks(0);

            // When the Stickers action arrives, the run is aborted at once through the abort
            // handler. When GuiClientControl.IsCheckStickerLimit is set, that handler skips the
            // confirmation.
            if (edt != null && edt.UserAction == UserActionType.Stickers)
            {
               this.clientGuiControl.Log.LogMessage(MessageType.GUI, "AUTO ABORT: Sticker test limit reached.");
               AbortButton_Click(null, null);
            }
         }
         else
         {
            // Ending a pause that never started changes no button state.
            if (!this.m_PauseTimer.IsEnabled)
            {
               // We have a case of the event not happening
               return;
            }

            this.m_ViewModel.CanResume = false;
            // Abort stays available only after a resume; an abort passes Cancel and leaves it
            // disabled.
            this.m_ViewModel.CanAbort = rt == ResultType.Resume;
            this.m_ViewModel.CanDrawer = false;

            // While the sticker limit check is active, the warning panel stays shown instead of
            // the progress panel.
            if (!GuiClientControl.IsCheckStickerLimit)
            {
               this.WarningPanel.Visibility = System.Windows.Visibility.Collapsed;
               this.ProgressPanel.Visibility = System.Windows.Visibility.Visible;
            }
            this.m_PauseTimer.Stop();
         }
      }

      /// <summary>
      /// Reads the run name, card barcode and user name from the current database run and asks the
      /// workflow provider to start it.
      /// </summary>
      private void StartRunLogic()
      {
         string runName = this.clientGuiControl.DatabaseRun.Name;
         string barcode = this.clientGuiControl.DatabaseRun.CardInfo.Barcode;
         string userName = this.clientGuiControl.DatabaseRun.UserInfo.Name;
         this.clientGuiControl.WFProvider.StartRun(runName, barcode, userName);
      }

      private void ProgressWindow_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
      {
         bool isVisible = (bool)e.NewValue;
         if(isVisible)
         {
            // Always reset the text for language in case it changed.
            this.InitializeScreenText();

            // Reset defaults for each iteration
            this.m_ViewModel.Reset();

            // A pause timer still running from an earlier showing is stopped, so the paused
            // display does not carry into the new run.
            if(this.m_PauseTimer != null && this.m_PauseTimer.IsEnabled)
            {
               this.m_PauseTimer.Stop();
            }

            // The run starts on a thread-pool task, so the UI thread is not held by the workflow
            // provider call.
            Task.Factory.StartNew(() => { this.StartRunLogic(); } );
         }
      }


      /// <summary>
      /// Handle the abort button click event
      /// </summary>
      /// <param name="sender"></param>
      /// <param name="e"></param>
      private void AbortButton_Click(object sender, RoutedEventArgs e)
      {
         clientGuiControl.Log.LogMessage(MessageType.GUI, "ABORT EVENT");
         // Abort is ignored while the drawer is open.
         if(clientGuiControl.IsDrawerOpen == StateType.Open)
         {
            return;
         }

         string msg;
         string[] parameters = null;

         bool? result;
         if (!GuiClientControl.IsCheckStickerLimit)
         {
            string abort = GuiClientControl.StringResources.GetText(
               WorkflowType.ControlCardProcessing, ControlElementType.AbortRunConfirm);

            msg = GuiClientControl.StringResources.GetText(WorkflowType.Exception, MessageID.ExNoCardLoaded.ToString());

            // The message defaults to the no-card text and switches to the run-in-progress text
            // unless the current process is a subsystem reset.
            if (m_CurrentEventDataType.CurrentProcess != ProcessType.ResetSubsystem)
            {
               msg = GuiClientControl.StringResources.GetText(WorkflowType.Exception,
                                                              MessageID.ExRunInProgress.ToString());
            }

            string yes = GuiClientControl.StringResources.GetText(
               WorkflowType.ControlCardProcessing, ControlElementType.LabelAbortTheRun);

            string no = GuiClientControl.StringResources.GetText(
               WorkflowType.ControlCardProcessing, ControlElementType.LabelAbortTheRunNo);

            result = MainWindow.ShowConfirm(this, abort, msg, yes, no);
            // Only an explicit No returns; a null dialog result continues with the abort.
            if (result.HasValue && !result.Value)
            {
               // NO was clicked
               return;
            }
         }

         // First check username/password
         SystemInformation systemInfo = clientGuiControl.DBProvider.GetSystemInformation();
         if (systemInfo == null)
         {
            parameters = new string[] { clientGuiControl.DBProvider.Error };
            // The database provider's error text is passed as the message parameter.
            msg = GuiClientControl.StringResources.GetText(WorkflowType.ClientGui, ErrorID.DbRetrieveSystemInformation.ToString(), parameters);
            string title = GuiClientControl.StringResources.GetText(WorkflowType.ControlCardProcessing, ControlElementType.StrCommError);
            MainWindow.ShowMessage(this, title, msg);
            this.clientGuiControl.Log.LogMessage(MessageType.Error, msg);
            return;
         }

         // Can return null if user cancels out of login credentials popup
         if (systemInfo.UserInfo == null)
         {
            // A missing user in system information requires a login before the abort goes ahead.
            CredentialsWindow loginWindow = new CredentialsWindow(this);
            result = loginWindow.ShowDialog();

            if (result.HasValue && !result.Value)
            {
               // Cancel was clicked
               return;
            }

            // The account is looked up by the name entered in the credentials window; a failed
            // lookup shows the provider's error.
            systemInfo.UserInfo = this.clientGuiControl.DBProvider.GetUserAccount(loginWindow.UserName);

            // Check for user valid
            if (systemInfo.UserInfo == null)
            {
               msg = this.clientGuiControl.DBProvider.Error;
               string title = GuiClientControl.StringResources.GetText(WorkflowType.ControlCardProcessing, ControlElementType.StrCommError);
               MainWindow.ShowMessage(this, title, msg);
               this.clientGuiControl.Log.LogMessage(MessageType.Error, msg);
               return;
            }
         }

         // Ends any pause with Cancel so Resume, Abort and Drawer are all disabled before the
         // abort request.
         StartTimer(false, ResultType.Cancel, null);
         string runName = clientGuiControl.DatabaseRun.Name;
         string userName = systemInfo.UserInfo.Name;
         clientGuiControl.WFProvider.AbortRun(runName, userName);

         // AddOp 1.6.1.0.3 - Make sure user sees that the assay was aborted
         parameters = new string[] { clientGuiControl.DatabaseRun.Name };
         msg = GuiClientControl.StringResources.GetText(WorkflowType.Exception, MessageID.AbortingRequested.ToString(), parameters);
         // The run-name row is reused as a status row that shows the aborting message for this
         // run.
         this.RunNameTextBlock.Text = GuiClientControl.StringResources.GetText(WorkflowType.ControlCardProcessing, ControlElementType.StatusText);
         this.RunValueTextBlock.Text = msg;
         this.m_ViewModel.CanAbort = false;
      }

      private void ResumeButton_Click(object sender, RoutedEventArgs e)
      {
         clientGuiControl.Log.LogMessage(MessageType.GUI, "RESUME EVENT");
         // Resume is ignored while the drawer is open.
         if(clientGuiControl.IsDrawerOpen == StateType.Open)
         {
            return;
         }

         this.clientGuiControl.WFProvider.ResumeRun();

         // Passing Resume after the provider call leaves Abort enabled while Resume and Drawer are
         // disabled.
         StartTimer(false, ResultType.Resume, null);
      }

      private void OpenDrawerButton_Click(object sender, RoutedEventArgs e)
      {
         var methodName = "OpenDrawer";
         var msg = string.Empty;
         // The owner must be the MainWindow, which shows the drawer screens.
         MainWindow mw = (MainWindow)this.Owner;
         var screen = ScreenType.OpenDrawer;

         // With the drawer open, the close-drawer screen is shown and barcode reading is turned
         // off; otherwise the open-drawer screen is shown.
         if (this.clientGuiControl.IsDrawerOpen == StateType.Open)
         {
            GuiClientControl.ReadBarcode = false;
            screen = ScreenType.CloseDrawer;
         }

         msg = string.Format("IsDrawOpen={0}", screen);
         this.clientGuiControl.Log.LogMessage(MessageType.info, msg, methodName);
         mw.ShowScreen(WorkflowType.DrawerOperation, screen);
      }

      public void UpdateDrawerState(EventDataType edt)
      {
         // Marshals to the UI thread at idle priority and passes the paused event's user action
         // along with the drawer event.
         this.Dispatcher.BeginInvoke(new Action(() =>
         {
            this.m_ViewModel.UpdateDrawerState(edt, this.m_PauseEventDataType.UserAction);
         }),
         System.Windows.Threading.DispatcherPriority.ApplicationIdle);
      }
   }
}
