/*
 * Drives the instrument's main touch screen. Workflow-service events (startup, drawer open and
 * close, post-hyb, scan, cartridge and service-protocol completion) arrive through subscribed
 * handlers. Handlers that touch screens post their work to the dispatcher, where the current
 * m_WorkflowType decides the next screen and ShowNextScreen both shows it and records the
 * workflow. Static InfoWindow helpers give the modal message and confirm dialogs used throughout.
 * Two one-second DispatcherTimers, created in InitializeTimers, drive the hardware-wait countdown
 * and the drawer auto-close countdown. Startup runs InitializeGuiControl and then IsSystemReady,
 * whose outcome flows through HWIsReadyResult into the view model's system alert.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Controls;
using System.Timers;
using System.Diagnostics;
using System.Threading.Tasks;
using System.Windows.Threading;
using System.Security.Principal;
using System.Collections.Concurrent;
using TalviTo.Gen3.Core;
using TalviTo.Gen3.Services;
using TalviTo.Gen3.Services.SampleTrackingMgr;
using TalviTo.Gen3.Services.WorkflowMgr;
using Gen3Gui.HelperClasses;
using Gen3Gui.Controls;
using TalviTo.x5.Core;
using TalviTo.Net;
using Barcode = TalviTo.Gen3.Database.Barcode;
using ScriptGroup = TalviTo.Gen3.Database.ScriptGroup;
using Run = TalviTo.Gen3.Database.Run;
using ValidateBarcodeType = TalviTo.Gen3.Database.ValidateBarcodeType;
using StatusClassType = TalviTo.Gen3.Database.StatusClassType;
using ConsumableClassType = TalviTo.Gen3.Database.ConsumableClassType;
using ResultType = TalviTo.Gen3.Services.WorkflowMgr.ResultType;
using Constants = TalviTo.Net.Constants;

namespace Gen3Gui.Windows
{
    public partial class MainWindow : TalviToWindow
    {
        #region Object Lock
        /// <summary>
        /// Taken by HWTimer_Tick around the countdown decrement and the text update that shows it.
        /// </summary>
        private object hwReadyLock = "hwReadyLock";
        /// <summary>
        /// Taken around changes to m_ElapsedTime in UpdateElapsedTime and around the Next-result
        /// reset in AutoCloseDrawerLogic.
        /// </summary>
        private object timeLock = "timeLock";
        #endregion Object Lock

        #region Member Variables - Windows

        // general screen info.
        private TimeSpan m_HWWaitTimeout;
        /// <summary>
        /// Ticks once a second (see InitializeTimers); each tick takes one second off
        /// m_HWWaitTimeout, which ResetHWWaitingText loads from config in milliseconds.
        /// </summary>
        private DispatcherTimer m_HWWaitTimer;
        /// <summary>
        /// Created in HWIsReadyResult only when the hardware reports ready; each successful ready
        /// result replaces it with a new instance.
        /// </summary>
        private AutoPrimeController m_APController;
        /// <summary>
        /// Holds error text copied from the client control for the cartridge dialog, and receives
        /// the error text from StartStopService when services are restarted.
        /// </summary>
        private string m_Error;
        private bool preflight_complete = false;

        /// <summary>
        /// Current workflow. Every ShowNextScreen call overwrites it, and the drawer completion and
        /// auto-close logic read it to pick the next screen.
        /// </summary>
        private WorkflowType m_WorkflowType;
        public ScreenType PreviousScreenType;

        // read software config and determine which screens are active.  needed for animation of screens and general flow
        private RunSelectWindow m_DownloadDataScreen;
        private AdministrationWindow m_AdministrationScreen;
        private MonitorBottlesWindow m_MonitorBottlesScreen;
        private StartRunWindow m_StatusScreen;
        private RunSelectWindow m_SelectRunScreen;
        private RunDetailsWindow m_ReviewRunScreen;
        private QuickStartWindow m_QuickStartScreen;
        private RunProgressWindow m_RunProgressScreen;
        private RunCompleteWindow m_RunCompleteScreen;
        private InfoWindow m_WarningScreen;
        private ServiceModeWindow m_ServiceModeWindow;

        /// <summary>
        /// One-second tick that drives the drawer auto-close countdown; StartTimer(bool) is the
        /// only place that starts or stops it.
        /// </summary>
        private DispatcherTimer m_AutoCloseTimer;
        /// <summary>
        /// Seconds counted since StartTimer(true); compared first with the warning time and then
        /// with the warning time plus the close time.
        /// </summary>
        private TimeSpan m_ElapsedTime;
        /// <summary>
        /// Seconds left that the warning message shows; starts at AutoCloseTime and drops by one on
        /// each tick of the warning phase.
        /// </summary>
        private TimeSpan m_DrawerCloseTime;

        /// <summary>
        /// Modifier sets and keys read from the keyboard-hook config in the constructor; the enable
        /// pair is matched in WelcomeWindow_PreviewKeyDown.
        /// </summary>
        private TalviTo.x5.Core.KeyboardHook.KeyState m_EnableEscapeSequence;
        private TalviTo.x5.Core.KeyboardHook.KeyState m_DisableEscapeSequence;
        private Key m_EnableKey;
        private Key m_DisableKey;

        #endregion Member Variables - Windows

        #region Member Variables - View Model
        /// <summary>
        /// Set as the window's DataContext in CreateViewModel; holds readiness, system alert,
        /// bottle and drawer state that the XAML binds to.
        /// </summary>
        private MainViewModel m_ViewModel;
        #endregion Member Variables - View Model

        #region ResultType Helper Methods


        /// <summary>
        /// Builds an alert-style confirm dialog: title and button labels come from the Deposition
        /// resources and the body from a Gen3Message entry. The yesButton text labels OK and the
        /// noButton text labels Cancel, which is styled as Back. Returns the dialog's ShowDialog
        /// result unchanged.
        /// </summary>
        public static bool? ConfirmLevelSensorOverride(Window parent,
            bool showAlertIcon,
            ControlElementType cetTitle,
            ControlElementType noButton,
            ControlElementType yesButton,
            MessageID mid,
            string[] args)
        {
            // get wf type
            WorkflowType wt = WorkflowType.Deposition;

            // defaults
            bool? result = false;

            // get title
            string text_title = GuiClientControl.StringResources.GetText(wt, cetTitle);

            // get text
            string textOK = GuiClientControl.StringResources.GetText(wt, yesButton);
            // Both button labels are looked up by the control element types the caller passes, so
            // one helper serves different yes/no wordings.
            string textCancel = GuiClientControl.StringResources.GetText(wt, noButton);
            // The message ID's enum name is the resource key, and args fill its placeholders;
            // ProceedToRun passes null because its message has none.
            string text = GuiClientControl.StringResources.GetText(WorkflowType.Gen3Message, mid.ToString(), args);

            // show message
            result = ShowConfirmWithAlert(parent,
                showAlertIcon,
                text_title,
                text,
                textOK,
                textCancel,
                InfoWindow.ButtonResultType.Back);

            // ProceedToRun stops only on an explicit false, so a null result from this dialog lets
            // the run continue.
            return result;
        }

        /// <summary>
        /// Same dialog flow as ConfirmLevelSensorOverride, but with the fixed confirm title and
        /// Yes/No labels of the given workflow and no alert icon.
        /// </summary>
        public static bool? ConfirmMessage(Window parent, WorkflowType wt, MessageID mid, string[] args)
        {
            // defaults
            bool? result = false;

            // get text
            string title = GuiClientControl.StringResources.GetText(wt, ControlElementType.ConfirmWindowTitle);
            // Yes labels OK and No labels Cancel, so a true result means the user confirmed.
            string textOK = GuiClientControl.StringResources.GetText(wt, ControlElementType.ButtonYes);
            string textCancel = GuiClientControl.StringResources.GetText(wt, ControlElementType.ButtonNo);
            string text = GuiClientControl.StringResources.GetText(WorkflowType.Gen3Message, mid.ToString(), args);

            // show message
            result = ShowConfirm(parent, title, text, textOK, textCancel, InfoWindow.ButtonResultType.Back);

            // Returns ShowDialog's nullable result; the initial false default is always replaced.
            return result;
        }

        /// <summary>
        /// Modal dialog with a single OK button. The title is used both as the window header and in
        /// ReportError, and the call blocks until the user closes the dialog.
        /// </summary>
        public static void ShowMessage(Window parent, string title, string msg)
        {
            InfoWindow window = new InfoWindow(parent, title);

            window.VisibleOK = true;
            window.VisibleBack = false;
            window.VisibleCancel = false;
            window.VisibleDownloadLogs = false;
            window.VisibleSendLogs = false;
            // The OK label always comes from the Deposition resources, whatever workflow the
            // caller is in.
            window.TextOK = GuiClientControl.StringResources.GetText(WorkflowType.Deposition, ControlElementType.ButtonOK);
            window.ReportError(title, msg);

            window.ShowDialog();
        }

        /// <summary>
        /// Like ShowMessage, but the third constructor argument turns on the alert icon and a log
        /// download button is offered beside OK.
        /// </summary>
        public static void ShowError(Window parent, string title, string err)
        {
            InfoWindow window = new InfoWindow(parent, title, true);

            window.VisibleOK = true;
            window.VisibleBack = false;
            window.VisibleCancel = false;
            // The download button is both enabled and shown, so the operator can save logs
            // straight from the error dialog.
            window.EnableDownloadLogs = true;
            window.VisibleDownloadLogs = true;
            window.TextOK = GuiClientControl.StringResources.GetText(WorkflowType.Deposition, ControlElementType.ButtonOK);
            window.ReportError(title, err);

            window.ShowDialog();
        }

        /// <summary>
        /// Defaults the cancel button style to Cancel; ConfirmMessage uses the six-argument
        /// overload to request the Back style instead.
        /// </summary>
        public static bool? ShowConfirm(Window parent, string title, string msg, string okText, string cancelText)
        {
            return ShowConfirm(parent, title, msg, okText, cancelText, InfoWindow.ButtonResultType.Cancel);
        }
        /// <summary>
        /// Two-button confirm dialog with caller-supplied labels and cancel style; the Back button
        /// is always hidden.
        /// </summary>
        public static bool? ShowConfirm(Window parent, string title, string msg, string okText, string cancelText, InfoWindow.ButtonResultType CancelStyleButton)
        {
            InfoWindow window = new InfoWindow(parent, title);

            window.VisibleOK = true;
            window.VisibleCancel = true;
            window.VisibleBack = false;
            window.TextOK = okText;
            window.TextCancel = cancelText;
            // The style affects how the cancel button looks and what InfoWindow reports for it;
            // the bool result still comes from ShowDialog.
            window.CancelStyleButton = CancelStyleButton;
            window.ReportMessage(msg, false);

            // Blocks until the dialog closes; the nullable result goes straight back to the
            // caller.
            bool? result = window.ShowDialog();

            return result;
        }

        /// <summary>
        /// Same as the six-argument ShowConfirm, except that showAlertIcon chooses whether the
        /// alert icon appears.
        /// </summary>
        public static bool? ShowConfirmWithAlert(Window parent,
            bool showAlertIcon,
            string title,
            string msg,
            string okText,
            string cancelText,
            InfoWindow.ButtonResultType CancelStyleButton)
        {
            InfoWindow window = new InfoWindow(parent, title, showAlertIcon);

            window.VisibleOK = true;
            window.VisibleCancel = true;
            window.VisibleBack = false;
            window.TextOK = okText;
            window.TextCancel = cancelText;
            window.CancelStyleButton = CancelStyleButton;
            window.ReportMessage(msg, false);

            bool? result = window.ShowDialog();

            return result;
        }

        /// <summary>
        /// Three-button dialog whose Back button visibility is chosen by the caller. It returns
        /// InfoWindow.ResultType rather than the dialog's bool, so a caller can tell OK, Cancel and
        /// Back apart.
        /// </summary>
        public static InfoWindow.ButtonResultType ShowConfirmTriState(Window parent, string title, string msg, string okText, string cancelText, string backText, bool backVisible)
        {
            InfoWindow window = new InfoWindow(parent, title);

            window.VisibleOK = true;
            window.VisibleCancel = true;
            window.TextOK = okText;
            window.TextCancel = cancelText;
            window.TextBack = backText;
            // Back is shown only when backVisible is true; CloseDrawerCompletedLogic passes true
            // only for the instrument-ID case.
            window.VisibleBack = backVisible;
            window.ReportMessage(msg, false);

            // The bool from ShowDialog is not used; the pressed button is read from ResultType
            // after the dialog has closed.
            window.ShowDialog();

            return window.ResultType;
        }


        #endregion ResultType Helper Methods

        #region EventListeners
        #region Workflow Event Handlers
        /// <summary>
        /// Subscribes the workflow handlers below when a workflow client exists. Handlers that
        /// change screens post their work through Dispatcher.BeginInvoke, and the rest only log.
        /// </summary>
        private void AddEventListeners()
        {
            // Without a workflow client nothing is subscribed, so no hardware events reach the
            // GUI.
            if (clientGuiControl.WFProvider.WorkflowClient != null)
            {
                clientGuiControl.WFProvider.WorkflowClient.StartupCompleteReceived += workflow_StartupCompleted;
                clientGuiControl.WFProvider.WorkflowClient.StartupProgressUpdateReceived += workflow_StartupProgressUpdate;
                clientGuiControl.WFProvider.WorkflowClient.OpenDrawerCompleteReceived += workflow_OpenDrawerCompleted;
                clientGuiControl.WFProvider.WorkflowClient.CloseDrawerCompleteReceived += workflow_CloseDrawerCompleted;
                clientGuiControl.WFProvider.WorkflowClient.PostHybCompleteReceived += workflow_PostHybCompleted;
                clientGuiControl.WFProvider.WorkflowClient.PostHybProgressUpdateReceived += workflow_PostHybProgressUpdate;
                clientGuiControl.WFProvider.WorkflowClient.ScanCompleteReceived += workflow_ScanCompleted;
                clientGuiControl.WFProvider.WorkflowClient.ScanProgressUpdateReceived += workflow_ScanProgressUpdate;
                clientGuiControl.WFProvider.WorkflowClient.LaneProcessedReceived += workflow_LaneProcessed;
                clientGuiControl.WFProvider.WorkflowClient.CartridgeProcessedReceived += workflow_CartridgeProcessed;
                clientGuiControl.WFProvider.WorkflowClient.ServiceProtocolCompleteReceived += workflow_ServiceProtocolCompleted;
                clientGuiControl.WFProvider.WorkflowClient.ServiceProtocolProgressUpdateReceived += workflow_ServiceProtocolProgressUpdate;
            }
        }

        /// <summary>
        /// Detaches the handlers from the workflow client when a client exists; otherwise does
        /// nothing.
        /// </summary>
        private void RemoveEventListeners()
        {
            if (clientGuiControl.WFProvider.WorkflowClient != null)
            {
                clientGuiControl.WFProvider.WorkflowClient.StartupCompleteReceived -= workflow_StartupCompleted;
                clientGuiControl.WFProvider.WorkflowClient.OpenDrawerCompleteReceived -= workflow_OpenDrawerCompleted;
                clientGuiControl.WFProvider.WorkflowClient.CloseDrawerCompleteReceived -= workflow_CloseDrawerCompleted;
                clientGuiControl.WFProvider.WorkflowClient.PostHybCompleteReceived -= workflow_PostHybCompleted;
                clientGuiControl.WFProvider.WorkflowClient.PostHybProgressUpdateReceived -= workflow_PostHybProgressUpdate;
                clientGuiControl.WFProvider.WorkflowClient.ScanCompleteReceived -= workflow_ScanCompleted;
                clientGuiControl.WFProvider.WorkflowClient.ScanProgressUpdateReceived -= workflow_ScanProgressUpdate;
                clientGuiControl.WFProvider.WorkflowClient.LaneProcessedReceived -= workflow_LaneProcessed;
                clientGuiControl.WFProvider.WorkflowClient.CartridgeProcessedReceived -= workflow_CartridgeProcessed;
                clientGuiControl.WFProvider.WorkflowClient.ServiceProtocolCompleteReceived -= workflow_ServiceProtocolCompleted;
                clientGuiControl.WFProvider.WorkflowClient.ServiceProtocolProgressUpdateReceived -= workflow_ServiceProtocolProgressUpdate;

            }
        }

        /// <summary>
        /// Completion of the startup started by IsSystemReady. Success sets readiness, and the
        /// event data is forwarded so that HWIsReadyResult does not need to query the operation
        /// status.
        /// </summary>
        void workflow_StartupCompleted(object sender, WorkflowMgrClient.StartupCompleteReceivedEventArgs e)
        {
            EventDataType edt = e.eventData;
            LogEventReceivedEx(edt);
            bool result = (edt.EventResult == ResultType.Success) ? true : false;

            //pass back the result
            HWIsReadyResult(result, edt);
        }

        /// <summary>
        /// Startup progress is only logged; the on-screen countdown comes from m_HWWaitTimer
        /// instead.
        /// </summary>
        void workflow_StartupProgressUpdate(object sender, WorkflowMgrClient.StartupProgressUpdateReceivedEventArgs e)
        {
            EventDataType edt = e.eventData;
            LogEventReceivedEx(edt);
        }

        /// <summary>
        /// Drawer completion is posted to the dispatcher because CloseDrawerCompletedLogic shows
        /// dialogs and switches windows.
        /// </summary>
        void workflow_CloseDrawerCompleted(object sender, WorkflowMgrClient.CloseDrawerCompleteReceivedEventArgs e)
        {
            EventDataType edt = e.eventData;
            Dispatcher.BeginInvoke((Action)(() =>
                {
                    CloseDrawerCompletedLogic(edt);
                }));
        }

        /// <summary>
        /// Posted to the dispatcher for the same reason; OpenDrawerCompletedLogic starts the
        /// auto-close timer and changes screens.
        /// </summary>
        void workflow_OpenDrawerCompleted(object sender, WorkflowMgrClient.OpenDrawerCompleteReceivedEventArgs e)
        {
            EventDataType edt = e.eventData;
            Dispatcher.BeginInvoke((Action)(() =>
                {
                    OpenDrawerCompletedLogic(edt);
                }));
        }

        /// <summary>
        /// Post-hyb progress goes straight to the run progress screen with the default second
        /// argument and is not logged.
        /// </summary>
        void workflow_PostHybProgressUpdate(object sender, WorkflowMgrClient.PostHybProgressUpdateReceivedEventArgs e)
        {
            EventDataType edt = e.eventData;
            Dispatcher.BeginInvoke((Action)(() =>
            {
                m_RunProgressScreen.UpdateRunStatus(edt);
            }));
        }

        /// <summary>
        /// Logged where the event arrives, then handled on the dispatcher, where system readiness
        /// decides between a requeue and a status update.
        /// </summary>
        void workflow_PostHybCompleted(object sender, WorkflowMgrClient.PostHybCompleteReceivedEventArgs e)
        {
            string methodName = "PostHybCompleted";
            EventDataType edt = e.eventData;
            LogEventReceived(methodName, edt);
            Dispatcher.BeginInvoke((Action)(() =>
            {
                PostHybCompletionLogic(edt);
            }));
        }

        /// <summary>
        /// Scan progress feeds the same run progress screen as post-hyb progress does.
        /// </summary>
        void workflow_ScanProgressUpdate(object sender, WorkflowMgrClient.ScanProgressUpdateReceivedEventArgs e)
        {
            EventDataType edt = e.eventData;
            Dispatcher.BeginInvoke((Action)(() =>
            {
                m_RunProgressScreen.UpdateRunStatus(edt);
            }));
        }

        /// <summary>
        /// Scan completion passes true as the second UpdateRunStatus argument whatever the event
        /// result is.
        /// </summary>
        void workflow_ScanCompleted(object sender, WorkflowMgrClient.ScanCompleteReceivedEventArgs e)
        {
            string methodName = "ScanCompleted";
            EventDataType edt = e.eventData;
            LogEventReceived(methodName, edt);
            Dispatcher.BeginInvoke((Action)(() =>
            {
                m_RunProgressScreen.UpdateRunStatus(edt, true);
            }));
        }

        /// <summary>
        /// Only the first event of the array is shown, and a null or empty array returns before any
        /// dispatcher work is queued.
        /// </summary>
        void workflow_ServiceProtocolProgressUpdate(object sender, WorkflowMgrClient.ServiceProtocolProgressUpdateReceivedEventArgs e)
        {
            EventDataType[] progressEvents = e.eventData;
            if (progressEvents == null || progressEvents.Length == 0){
                return;
            }
            Dispatcher.BeginInvoke((Action)(() =>
            {
                m_RunProgressScreen.UpdateRunStatus(progressEvents[0], true);
            }));        
        }
        /// <summary>
        /// Only completion of the system reset script changes screens; completions of other service
        /// protocols are just logged.
        /// </summary>
        void workflow_ServiceProtocolCompleted(object sender, WorkflowMgrClient.ServiceProtocolCompleteReceivedEventArgs e)
        {
            string methodName = "ServiceProtocolCompleted";
            EventDataType edt = e.eventData;
            if (edt.CurrentProcess == ProcessType.SystemResetScript)
            {
                LogEventReceived(methodName, edt);
                Dispatcher.BeginInvoke((Action)(() =>
                {
                    SystemResetCompletionLogic(edt);
                }));
            }
            else
            {
                LogEventReceivedEx(edt);
            }
        }

        /// <summary>
        /// Lane completion is only logged and does not change the UI.
        /// </summary>
        void workflow_LaneProcessed(object sender, WorkflowMgrClient.LaneProcessedReceivedEventArgs e)
        {
            string methodName = "LaneProcessed";
            EventDataType edt = e.eventData;
            LogEventReceived(methodName, edt);
        }

        /// <summary>
        /// Logged, then handled on the dispatcher, where it may move to the run complete screen
        /// depending on the system reset configuration.
        /// </summary>
        void workflow_CartridgeProcessed(object sender, WorkflowMgrClient.CartridgeProcessedReceivedEventArgs e)
        {
            string methodName = "CartridgeProcessed";
            EventDataType edt = e.eventData;
            LogEventReceived(methodName, edt);
            Dispatcher.BeginInvoke((Action)(() =>
            {
                CartridgeProcessedLogic(edt);
            }));


        }
        #endregion Workflow Event Handlers

        #region Generate Cartridge Barcode
        /// <summary>
        /// Builds a cartridge barcode from a six-character prefix, a four-digit sequence and an
        /// MMyy month tag. The sequence counts up from zero until no cartridge with that barcode
        /// exists in the database. Example: with prefix LAB123, if LAB1230000 and LAB1230001 (each
        /// followed by the tag) are taken, the result is LAB1230002 plus the tag.
        /// </summary>
        private string GenerateCartridgeBarcode()
        {
            // generate new cartridge barcode
            DateTime t = DateTime.Now;
            string nextMonth = t.AddHours(1.0).ToString("MMyy");    // go forward an hour so that if cartridge is loaded right before midnight then it will get the next month's tag
            string prefix = GuiClientControl.SysConfig.InstrumentGuiInfo.QuickStartInfo.AutoBarcode;
            // A missing prefix or one shorter than six characters falls back to the built-in
            // default, and a longer one is cut to six. For sequence numbers below 10000 every
            // barcode is therefore 14 characters long (6 + 4 + 4).
            if ((prefix == null) ||
                (prefix.Length < 6))
            {
                prefix = "39AUTO";
            }
            else
            {
                prefix = prefix.Substring(0, 6);
            }

            int i = 0;
            string result = string.Format("{0}{1:D4}{2}", prefix, i, nextMonth);
            // One database lookup per candidate; the loop stops at the first number that is free,
            // so the lowest unused number is always chosen.
            while (clientGuiControl.DBProvider.GetConsumableByBarcode((TalviTo.Gen3.Services.SampleTrackingMgr.ConsumableClassType)ConsumableClassType.Cartridge, result) != null)
            {
                result = string.Format("{0}{1:D4}{2}", prefix, ++i, nextMonth);
            }

            // The generated barcode is logged so it can be matched to the cartridge later.
            clientGuiControl.Log.LogMessage(MessageType.Text, "Auto Generated Barcode " + result);

            return result;
        }
        #endregion

        #region WF Logic for Event Handlers
        /// <summary>
        /// Handles a finished drawer close. System errors go to SystemError, and a blocked-drawer
        /// report counts toward the jam limit and may show an error; then the current workflow
        /// picks the next screen. In QuickStart the barcode check may send control back to
        /// OpenDrawer through a three-button dialog that lets the operator go back to the main
        /// workflow, repeat the load, or continue with a generated barcode or an accepted
        /// instrument-ID warning.
        /// </summary>
        public void CloseDrawerCompletedLogic(EventDataType edt)
        {
            string err = "";
            LogEventReceivedEx(edt);
            string errTitle = String.Empty;

            WorkflowType wt_next = WorkflowType.Deposition;
            ScreenType st_next = ScreenType.MainMenu;
            // Starts as the workflow that was active when the close began; the dialog result can
            // change it before ShowNextScreen records it.
            WorkflowType wt_prev = m_WorkflowType;

            // Set only for a blocked drawer still under the jam limit; in QuickStart it skips the
            // barcode check and goes back to loading the cartridge.
            bool jamError = false;

            if (IsSystemError(edt))
            {   //all other errors (should never happen, but catch all possiblities
                SystemError(edt);
                return;
            }
            else if (edt.UserAction == UserActionType.BlockedDrawer)
            {   //SelfChecking code detected a problem with the close drawer jam sensor.
                // The count is kept on GuiClientControl across close attempts and is cleared by
                // the next close that reports no blocked drawer.
                GuiClientControl.OnCloseDrawerJamCount += 1;
                jamError = true;
                if (GuiClientControl.IsCloseDrawerJamLimit)
                {   //Reached the attempt limits -- go to system error, otherwise re-present the close drawer screen
                    SystemError(edt);
                    return;
                }
                //error on close -- need to show error and repeat close operation -- modeled after open drawer case.
                if (m_WorkflowType != WorkflowType.SystemReset)
                {   //Don't show the error screen for system reset -- for system reset the app presents an "err" screen when finished.
                    errTitle = GuiClientControl.StringResources.GetText(wt_next, ControlElementType.ErrorTitle);
                    err = GuiClientControl.StringResources.GetText(WorkflowType.Gen3Error, ErrorID.DrawerCloseErrorBlocked.ToString());
                    ShowMessage(this, errTitle, err);
                }
            }
            else
            {   //operation successful -- clear error count
                // Any completed close that is not a system error or a blocked drawer resets the
                // jam count to zero.
                GuiClientControl.OnCloseDrawerJamCount = 0;
            }

            // err is reused here as a log line; the QuickStart branch later overwrites it with
            // dialog text.
            err = string.Format("WorkflowType={0}, JamCount={1}", m_WorkflowType, GuiClientControl.OnCloseDrawerJamCount);
            clientGuiControl.Log.LogMessage(MessageType.Text, err);

            // perform business logic
            if (m_WorkflowType == WorkflowType.QuickStart)
            {
                Barcode badge = null;
                // A null pattern is treated as auto, and only the value NONE, in any letter case,
                // turns off barcode generation.
                string preferredPattern = GuiClientControl.SysConfig.InstrumentGuiInfo.QuickStartInfo.AutoBarcode??"auto";
                bool GenerateCartridgeLabel = !preferredPattern.Equals("NONE", StringComparison.CurrentCultureIgnoreCase);

                if (jamError)
                {
                    ShowNextScreen(edt, wt_prev, ScreenType.LoadCartridge);
                    return;
                }

                // Reads and validates the cartridge barcode; st_next is updated through ref, and
                // an OpenDrawer result is treated below as a barcode problem that IsValid
                // explains.
                badge = clientGuiControl.CloseDrawCompleteBarcodeBusinessLogic(edt, ref st_next);
                if (st_next == ScreenType.OpenDrawer)
                {
                    bool isRemakeOnly = false;
                    // From here err holds the dialog title, errTitle the Back label, and backText
                    // and cancelText further button labels, which the ShowConfirmTriState call
                    // below places by position.
                    err = GuiClientControl.StringResources.GetText(wt_next, ControlElementType.CartridgeErrorTitle);
                    errTitle = GuiClientControl.StringResources.GetText(wt_next, ControlElementType.ButtonBack);
                    string backText = GuiClientControl.StringResources.GetText(wt_next, ControlElementType.ButtonCancel);
                    string cancelText = GuiClientControl.StringResources.GetText(wt_next, ControlElementType.ExitButton);
                    // The dialog body is the client control's error text at this point.
                    m_Error = clientGuiControl.Error;

                    // Generation is offered only when the validator asks for a generated barcode
                    // and the pattern is not NONE; the OK label then changes to Ignore.
                    if ((badge.IsValid == ValidateBarcodeType.GenerateCartridgeBarcode) && (GenerateCartridgeLabel != false))
                    {
                        backText = GuiClientControl.StringResources.GetText(
                            wt_next, ControlElementType.IgnoreButton);     // generate
                    }
                    else if (badge.IsValid == ValidateBarcodeType.MaxInstrumentIdExceeded)
                    {
                        err = GuiClientControl.StringResources.GetText(
                            wt_next, ControlElementType.MaxInstrumentIdExceededTitle);
                        backText = GuiClientControl.StringResources.GetText(
                            wt_next, ControlElementType.IgnoreButton);     //Allow Operator to proceed, just raise a warning

                        // The instrument-ID case is the only one that shows the third button, and
                        // the only one that lets the operator continue with just a warning.
                        isRemakeOnly = true;
                        cancelText = GuiClientControl.StringResources.GetText(
                            wt_next, ControlElementType.ButtonCancel);
                        errTitle = GuiClientControl.StringResources.GetText(
                            wt_next, ControlElementType.ButtonBack);
                    }
                    else if (badge.IsValid == ValidateBarcodeType.ReagentExpired)
                    {
                        // Expired reagent and reagent within day 28 only change the dialog title;
                        // the buttons keep their default labels.
                        err = GuiClientControl.StringResources.GetText(
                            wt_next, ControlElementType.ReagentExpired);
                    }
                    else if (badge.IsValid == ValidateBarcodeType.ReagentWithinDay28)
                    {
                        err = GuiClientControl.StringResources.GetText(
                           wt_next, ControlElementType.ReagentWithinDay28);
                    }
                    // In positional order: title err, message m_Error, OK label backText, Cancel
                    // label errTitle, Back label cancelText. The Back button is visible only when
                    // isRemakeOnly is true.
                    InfoWindow.ButtonResultType res = ShowConfirmTriState(this, err, m_Error, backText, errTitle, cancelText, isRemakeOnly);  //cancelText - Visible
                    // A Cancel result returns to the main workflow at the open drawer step, so the
                    // run setup starts over.
                    if (res == InfoWindow.ButtonResultType.Cancel)
                    {   // back to the main workflow
                        wt_prev = WorkflowType.Gen3Main;
                        st_next = ScreenType.OpenDrawer;
                    }
                    else if (res == InfoWindow.ButtonResultType.Back)
                    {   // repeat
                        wt_prev = m_WorkflowType;
                        st_next = ScreenType.OpenDrawer;
                    }
                    else
                    {
                        wt_prev = m_WorkflowType;
                        if ((badge.IsValid == ValidateBarcodeType.GenerateCartridgeBarcode) && (GenerateCartridgeLabel != false))
                        {
                            st_next = ScreenType.IgnoreCompleteBarcode; //fake it - don't check for valid barcode before post-hyb -- generate it at the post-hyb step
                            // The generated barcode is stored on the client control, where the
                            // later step picks it up as the cartridge barcode.
                            clientGuiControl.CardBarcode = GenerateCartridgeBarcode();
                        }
                        else if (badge.IsValid == ValidateBarcodeType.MaxInstrumentIdExceeded)
                        {
                            st_next = ScreenType.IgnoreCompleteBarcode; //fake it - don't check for valid barcode before post-hyb, Allow Operator to proceed, raise a warning
                        }
                        else
                        {
                            st_next = ScreenType.OpenDrawer;
                        }
                    }
                }

                // On every non-jam QuickStart path the status screen stays up only when the next
                // step is OpenDrawer.
                ShowNextScreen(edt, wt_prev, st_next);

                if (st_next != ScreenType.OpenDrawer)
                {
                    HideStatusScreen();
                }
            }
            else if (m_WorkflowType == WorkflowType.Gen3Main || m_WorkflowType == WorkflowType.wtStopRun)
            {
                // Main and stop-run workflows return to the main menu after any close that is not
                // a system error.
                ShowNextScreen(edt, m_WorkflowType, ScreenType.MainMenu);
                HideStatusScreen();
            }
            else if (m_WorkflowType == WorkflowType.SystemReset)
            {
                // During a system reset the run progress screen stays in charge; it is told the
                // new drawer state, and the auto-close timer is stopped.
                StartTimer(false);  //no autoCloseDrawer timers
                // this should be from RunProgressScreen
                m_RunProgressScreen.UpdateDrawerState(edt);
                HideStatusScreen();
            }
            else
            {
                // Any other workflow only stops the auto-close timer and hides the status screen.
                StartTimer(false);  //no autoCloseDrawer timers
                HideStatusScreen();
            }
        }

        /// <summary>
        /// After the drawer opens, starts the auto-close countdown and picks the next screen.
        /// QuickStart and Gen3Main go to loading the cartridge, system reset shows a prompt chosen
        /// by what the run progress screen paused for, and any other workflow just hides the status
        /// screen.
        /// </summary>
        public void OpenDrawerCompletedLogic(EventDataType edt)
        {
            string report = string.Format("Enter from WorkflowType={0}", m_WorkflowType);
            clientGuiControl.Log.LogMessage(MessageType.Text, report);

            LogEventReceivedEx(edt);
            ScreenType st_next = ScreenType.MainMenu;

            if (IsSystemError(edt))
            {   //all other errors (should never happen, but catch all possiblities
                SystemError(edt);
                return;
            }

            // The timer starts before the screen is chosen, even for workflows that only hide the
            // status screen; StartTimer does nothing when the drawer is simulated.
            StartTimer(true);   //if not changing screens -- should only get here on autoclosedrawer timeout
            if (m_WorkflowType == WorkflowType.QuickStart)
            {
                ShowNextScreen(edt, m_WorkflowType, ScreenType.LoadCartridge);
            }
            else if (m_WorkflowType == WorkflowType.Gen3Main)
            {
                ShowNextScreen(edt, m_WorkflowType, ScreenType.LoadCartridge);
            }
            else if (m_WorkflowType == WorkflowType.SystemReset)
            {

                // A cartridge pause and a bottle pause each get their own alert screen; any other
                // pause gets the generic system reset open screen.
                UserActionType uat = m_RunProgressScreen.PauseUserAction;
                if (uat == UserActionType.Cartridge)
                {
                    st_next = ScreenType.OpenDrawerAlertCart;
                }
                else if (uat == UserActionType.Bottle)
                    {
                        st_next = ScreenType.OpenDrawerAlertBottle;
                    }
                else
                    {
                        st_next = ScreenType.OpenDrawerSystemReset;
                    }
                ShowNextScreen(edt, m_WorkflowType, st_next);
            }
            else
            {
                HideStatusScreen();
            }
        }

        /// <summary>
        /// Handles the end of post-hyb on the dispatcher. If the system is no longer ready, the run
        /// is requeued; otherwise the run progress screen gets the result.
        /// </summary>
        public void PostHybCompletionLogic(EventDataType edt)
        {
            // the RunProgress screen has already shown an error based on SystemError, 
            // just force the requeue here if the system is not ready
            if (!m_ViewModel.IsSystemReady)
            {
                // The run is marked with Error status in the database only after a successful
                // requeue; a failed requeue leaves it as it is.
                if (m_ViewModel.RequeueRunForReady())
                {
                    clientGuiControl.DBProvider.PostHybProcessing
                        (clientGuiControl.DatabaseRun, (TalviTo.Gen3.Services.SampleTrackingMgr.StatusClassType)StatusClassType.Error);
                }
            }
            else
            {
                // Any result other than Success counts as failed, so ndx is 1 and bFailed is true.
                int ndx = (edt.EventResult == ResultType.Success) ? 0 : 1;
                bool bFailed = (ndx != 0) ? true : false;
                m_RunProgressScreen.UpdateRunStatus(edt, bFailed);
            }
        }

        /// <summary>
        /// When system reset is configured, the run complete screen comes from
        /// SystemResetCompletionLogic instead, and cartridge completion changes nothing here.
        /// </summary>
        public void CartridgeProcessedLogic(EventDataType edt)
        {
            if (!GuiClientControl.SysConfig.WorkflowServiceInfo.SystemResetProcessInfo.Include)
            {
                ShowNextScreen(edt, WorkflowType.QuickStart, ScreenType.RunComplete);
                AnimateWindow.HideScreen(m_RunProgressScreen);
            }
        }

        /// <summary>
        /// Both paths hide the run progress screen. Errors go through SystemError, and success
        /// shows the run complete screen under QuickStart with this event's data.
        /// </summary>
        public void SystemResetCompletionLogic(EventDataType edt)
        {
            if (IsSystemError(edt))
            {   //all other errors (should never happen, but catch all possiblities
                SystemError(edt);
            }
            else
            {
                ShowNextScreen(edt, WorkflowType.QuickStart, ScreenType.RunComplete);
            }
            AnimateWindow.HideScreen(m_RunProgressScreen);
        }
        #endregion WF Logic for Event Handlers

        #region Logging
        /// <summary>
        /// Writes a DEBUG log line with the method name, result, user action, process, percent
        /// complete and message. A null event logs a fixed invalid-data line instead.
        /// </summary>
        private void LogEventReceived(string method, EventDataType edt)
        {
            string report = "";

            if (edt != null)
            {
                report = string.Format("Method={0}, Result={1}, UserAction={2}, CurrentProcess={3}, PercentComplete={4}, Message={5}", method, edt.EventResult, edt.UserAction, edt.CurrentProcess, edt.ProcssingTime.PercentComplete, edt.EventMessage);
            }
            else
            {
                report = string.Format("Method={0}, Invalid event data type.", method);
            }

            clientGuiControl.Log.LogMessage(MessageType.DEBUG, report);
        }

        /// <summary>
        /// Shorter variant without the method name or percent complete; a null event logs the fixed
        /// invalid-data text.
        /// </summary>
        private void LogEventReceivedEx(EventDataType edt)
        {
            string report = "";

            if (edt != null)
            {
                report = string.Format("Result={0}, UserAction={1}, CurrentProcess={2}, Message={3}", edt.EventResult, edt.UserAction, edt.CurrentProcess, edt.EventMessage);
            }
            else
            {
                report = "Invalid event data type.";
            }

            clientGuiControl.Log.LogMessage(MessageType.DEBUG, report);
        }
        #endregion Logging
        #endregion EventListeners

        #region HWReady
        /// <summary>
        /// Shows the waiting indicator and countdown, blocks until the workflow service shutdown
        /// returns, and then replaces the countdown with the close message. If configured it then
        /// asks the OS to power off, and finally it shuts down the application.
        /// </summary>
        public void ShutdownHardware()
        {
            string report = string.Format("Start power down HW.");
            clientGuiControl.Log.LogMessage(MessageType.Text, report);

            m_ViewModel.SystemReadyVisible = Visibility.Visible;
            m_ViewModel.WaitingForHardwareVisible = Visibility.Visible;

            StartHWTimer(ProcessType.Shutdown);

            // Shutdown(true) runs as a task, but Wait blocks this thread until it returns.
            Task t = Task.Factory.StartNew<bool>(() =>
            {
                // shutdown the hardware
                return clientGuiControl.WFProvider.Shutdown(true);
            });

            t.Wait();

            report = string.Format("End power down HW.");
            clientGuiControl.Log.LogMessage(MessageType.Text, report);

            StopHWTimer();

            // Text changes are queued at ApplicationIdle priority, so they apply only after
            // pending dispatcher work.
            Dispatcher.BeginInvoke((Action)(() =>
            {
                ElapsedTimeTextBlock.Text = string.Empty;
                InitializationTextBlock.Text = GuiClientControl.StringResources.GetText(WorkflowType.Gen3Message, MessageID.CloseGUI.ToString());
            }),
            DispatcherPriority.ApplicationIdle);

            // Waits one second before powering off the OS or shutting down the application.
            System.Threading.Thread.Sleep(1000);

            if (GuiClientControl.SysConfig.InstrumentGuiInfo.ShutdownOS)
            {
                report = string.Format("Shutdown operating system.");
                clientGuiControl.Log.LogMessage(MessageType.Text, report);

                bool result = true;
                // If the power-off request fails, the method returns and the application keeps
                // running.
                using (NanoServiceMgr nsvc = new NanoServiceMgr())
                {
                    result = nsvc.Shutdown(Constants.NanoShutdownType.POWER_OFF);
                    if (!result)
                    {
                        return;
                    }
                }
            }

            report = string.Format("Shutdown application.");
            clientGuiControl.Log.LogMessage(MessageType.Text, report);

            // Application shutdown is queued at idle priority, after the queued text updates.
            Dispatcher.BeginInvoke((Action)(() =>
                {
                    Application.Current.Shutdown();
                }),
                DispatcherPriority.ApplicationIdle);
        }

        /// <summary>
        /// When stopping, clears both texts. When starting, loads the countdown in milliseconds
        /// from config (CancelHWReadyCheckTime for startup, HWPowerDownCheckTime for shutdown) and
        /// shows the matching message. Example: 120000 gives a two-minute countdown that
        /// HWTimer_Tick reduces by one second per tick.
        /// </summary>
        private void ResetHWWaitingText(bool stopTimer, ProcessType pt = ProcessType.Startup)
        {
            if (stopTimer)
            {
                ElapsedTimeTextBlock.Text = string.Empty;
                InitializationTextBlock.Text = string.Empty;
            }
            else
            {
                int startupTime = GuiClientControl.SysConfig.InstrumentGuiInfo.CancelHWReadyCheckTime;
                MessageID messageID = MessageID.AppIsLoading;
                
                if (pt == ProcessType.Shutdown)
                {
                    startupTime = GuiClientControl.SysConfig.InstrumentGuiInfo.HWPowerDownCheckTime;
                    messageID = MessageID.PowerDownHW;
                }

                m_HWWaitTimeout = TimeSpan.FromMilliseconds(startupTime);

                InitializationTextBlock.Text = GuiClientControl.StringResources.GetText(WorkflowType.Gen3Message, messageID.ToString());
                ElapsedTimeTextBlock.Text = GuiClientControl.GetTotalElapsedTime3(m_HWWaitTimeout);
            }
        }

        /// <summary>
        /// Runs on the dispatcher once a second while the hardware wait is active and shows the
        /// remaining time.
        /// </summary>
        private void HWTimer_Tick(object sender, EventArgs e)
        {
            lock (hwReadyLock)
            {
                m_HWWaitTimeout = m_HWWaitTimeout.Subtract(TimeSpan.FromSeconds(1.0));
                ElapsedTimeTextBlock.Text = GuiClientControl.GetTotalElapsedTime3(m_HWWaitTimeout);
            }
        }

        /// <summary>
        /// Queues the countdown and text reset at idle priority and starts the one-second tick
        /// straight away.
        /// </summary>
        private void StartHWTimer(ProcessType pt)
        {
            Dispatcher.BeginInvoke((Action)(() =>
            {
                ResetHWWaitingText(false, pt);
            }),
            DispatcherPriority.ApplicationIdle);

            m_HWWaitTimer.Start();
        }

        /// <summary>
        /// The text clearing is always queued; the timer is stopped only if it exists and is
        /// running.
        /// </summary>
        private void StopHWTimer()
        {
            Dispatcher.BeginInvoke((Action)(() =>
            {
                ResetHWWaitingText(true);
            }),
            DispatcherPriority.ApplicationIdle);

            if ((m_HWWaitTimer != null) && m_HWWaitTimer.IsEnabled)
            {
                m_HWWaitTimer.Stop();
            }
        }

        /// <summary>
        /// Checks hardware readiness. If the hardware is not ready, it asks the workflow service to
        /// start up, shows the countdown, and waits for workflow_StartupCompleted to report the
        /// outcome. A refused startup request or an already-ready system goes straight to
        /// HWIsReadyResult.
        /// </summary>
        private void IsSystemReady()
        {
            if (!clientGuiControl.WFProvider.IsSystemReady())
            {   //see if startup will work
                m_ViewModel.SystemReadyVisible = Visibility.Visible;
                m_ViewModel.WaitingForHardwareVisible = Visibility.Visible;
                bool rc = clientGuiControl.WFProvider.StartUp();
                if (!rc)
                {   //Try again -- just consider it not ready
                    HWIsReadyResult(false);
                }
                else
                {
                    StartHWTimer(ProcessType.Startup);
                }
            }
            else
            {   //already ready -- set the flag to show the system is ready
                HWIsReadyResult(true);
            }
        }

        /// <summary>
        /// Common end point of the ready check: stops the countdown, logs the outcome and hides the
        /// waiting indicator. It then sets the system alert from the result, using event data from
        /// the argument, then the service's operation status, and failing both a synthesized
        /// HWReadyError event. After that it refreshes bottle and drawer status and, when ready,
        /// creates a new AutoPrimeController bound to this window's dispatcher.
        /// </summary>
        private void HWIsReadyResult(bool result, EventDataType edt = null)
        {
            StopHWTimer();

            string methodResult = "HW is initialized.";
            MessageType mt = MessageType.Text;

            if (!result)
            {
                methodResult = string.Format("The system failed to initialize within the allotted time frame.");
                mt = MessageType.Error;
            }

            clientGuiControl.Log.LogMessage(mt, methodResult);

            m_ViewModel.WaitingForHardwareVisible = Visibility.Hidden;
            if (edt == null)
            {
                edt = clientGuiControl.WFProvider.GetOperationStatus();
            }

            // The synthesized event lets the alert show the logged message even when the service
            // returns no status.
            if (edt == null)
            {
                edt = new EventDataType();
                edt.UserAction = UserActionType.HWReadyError;
                edt.EventResult = ResultType.Error;
                edt.EventMessage = methodResult;
            }

            // Alert is the inverse of readiness: a failed result raises the alert and skips the
            // auto-prime controller.
            bool systemAlert = (result == true) ? false : true;
            m_ViewModel.SetSystemAlert(systemAlert, edt);

            m_ViewModel.UpdateBottleStatus();
            m_ViewModel.UpdateDrawerState();

            // this one starts up the bottle monitor on app startup and every hour, making
            // sure it's not already doing the pressure priming, ready/OK button availability
            if (!systemAlert)
            {
                WindowController winControl = new WindowController(this.Dispatcher);
                m_APController = new AutoPrimeController(winControl);
            }
        }

        /// <summary>
        /// Raises the system alert and brings the main window back. During a system reset,
        /// shutdown, blocked-drawer and jam-limit actions also abort the current database run, and
        /// the run progress screen is hidden.
        /// </summary>
        public void SystemError(EventDataType edt)
        {   //OpenDrawer
            m_ViewModel.SetSystemAlert(true, edt);
            if (m_WorkflowType == WorkflowType.SystemReset)
            {
                if ((edt.UserAction == UserActionType.Shutdown)
                    || (edt.UserAction == UserActionType.BlockedDrawer)
                    || (edt.UserAction == UserActionType.CriticalJamCountExceededOnOpen)
                    || (edt.UserAction == UserActionType.CriticalJamCountExceededOnClose))
                {
                    // The abort uses the run name and user name of clientGuiControl.DatabaseRun.
                    clientGuiControl.WFProvider.AbortRun(clientGuiControl.DatabaseRun.Name, clientGuiControl.DatabaseRun.UserInfo.Name);
                    string report = string.Format("Run {0} aborted with {1}.", clientGuiControl.DatabaseRun.Name, StatusClassType.Error);
                    clientGuiControl.Log.LogMessage(MessageType.Text, report);
                }
                AnimateWindow.HideScreen(m_RunProgressScreen);
            }
            AnimateWindow.ShowScreen(this);

            HideStatusScreen();
        }

        /// <summary>
        /// Decides from the user action alone: shutdown, either jam-limit action, hardware not
        /// ready, error and critical error are system errors. BlockedDrawer is not, so
        /// CloseDrawerCompletedLogic can treat it as a retry.
        /// </summary>
        public static bool IsSystemError(EventDataType edt)
        {
            if (edt.UserAction == UserActionType.Shutdown ||
                edt.UserAction == UserActionType.CriticalJamCountExceededOnClose ||
                edt.UserAction == UserActionType.CriticalJamCountExceededOnOpen ||
                edt.UserAction == UserActionType.HWNotReady ||
                edt.UserAction == UserActionType.Error || 
                edt.UserAction == UserActionType.CriticalError)
            {
                return true;
            }

            return false;
        }

        #endregion HWReady

        #region Start Up
        /// <summary>
        /// Creates the view model, makes this window its owner and binding source, and resets its
        /// bindings; the constructor calls it after the timers are set up.
        /// </summary>
        private void CreateViewModel()
        {
            m_ViewModel = new MainViewModel();
            m_ViewModel.Owner = this;
            DataContext = m_ViewModel;
            m_ViewModel.ResetBinding(true);
        }

        /// <summary>
        /// Closes or disposes each child screen that was created, then closes this window.
        /// </summary>
        private void Dispose()
        {
            if (m_WarningScreen != null)
            {
                m_WarningScreen.Close();
            }

            if (m_MonitorBottlesScreen != null)
            {
                m_MonitorBottlesScreen.Dispose();
            }

            if (m_DownloadDataScreen != null)
            {
                m_DownloadDataScreen.Dispose();
            }

            if (m_AdministrationScreen != null)
            {
                m_AdministrationScreen.Dispose();
            }

            if (m_RunProgressScreen != null)
            {
                m_RunProgressScreen.Close();
            }

            if (m_RunCompleteScreen != null)
            {
                m_RunCompleteScreen.Dispose();
            }

            if (m_SelectRunScreen != null)
            {
                m_SelectRunScreen.Close();
            }

            if (m_ReviewRunScreen != null)
            {
                m_ReviewRunScreen.Close();
            }

            if (m_QuickStartScreen != null)
            {
                m_QuickStartScreen.Dispose();
            }

            if (m_StatusScreen != null)
            {
                m_StatusScreen.Close();
            }
            if (m_ServiceModeWindow != null)
            {
                m_ServiceModeWindow.Dispose();
            }
            Close();
        }

        /// <summary>
        /// Fills the main screen labels from string resources; the title joins the resource text,
        /// one separator character and the machine name.
        /// </summary>
        private void InitializeScreenText()
        {
            WorkflowType wt = WorkflowType.Gen3Main;
            ScreenType st = ScreenType.MainMenu;

            //main screen
            TextType tt = TextType.Title;
            string text = GuiClientControl.StringResources.GetWorkflowText(wt, st, tt);

            // Turns the escaped character into its code point so Convert.ToChar can insert it
            // between the title and the machine name.
            int v = char.ConvertToUtf32("\uFE31", 0);

            TitleTextBlock.Text = string.Format("{0} {1} {2}", text, Convert.ToChar(v), Environment.MachineName);

            tt = TextType.SubTitle;
            text = GuiClientControl.StringResources.GetWorkflowText(wt, st, tt);
            SubTitleTextBlock.Text = text;

            //Initiate Run button
            ButtonType bt = ButtonType.InitiateRun;
            text = GuiClientControl.StringResources.GetWorkflowText(wt, st, bt);
            InitRunButton.Content = text;

            // Download button
            bt = ButtonType.DownloadResults;
            text = GuiClientControl.StringResources.GetWorkflowText(wt, st, bt);
            DownloadButton.Content = text;

            // administration
            bt = ButtonType.Administration;
            text = GuiClientControl.StringResources.GetWorkflowText(wt, st, bt);
            AdministrationButton.Content = text;

            // monitor bottle
            ReagentExpTextBlock.Text = GuiClientControl.StringResources.GetText(WorkflowType.Deposition, ControlElementType.ReagentExpDate);
            ReagentDaysLeftTextBlock.Text = GuiClientControl.StringResources.GetText(WorkflowType.Deposition, ControlElementType.ReagentDaysLeft);

            InitializationTextBlock.Text = GuiClientControl.StringResources.GetText(
                WorkflowType.Gen3Message, MessageID.AppIsLoading.ToString());

            //System Alert message
            TextBlock tb = null;
            // The alert texts sit inside SystemAlertButton's control template and are looked up
            // there by name. A name that is not found leaves tb null and the assignment throws,
            // which InitializeGuiControl catches and reports.
            tb = (TextBlock)SystemAlertButton.Template.FindName("CriticalSystemTitleTextBlock", SystemAlertButton);
            tb.Text = GuiClientControl.StringResources.GetText(WorkflowType.Deposition, ControlElementType.CriticalSystemAlertTitle);
            tb = (TextBlock)SystemAlertButton.Template.FindName("PleaseContactTextBlock", SystemAlertButton);
            tb.Text = GuiClientControl.StringResources.GetText(WorkflowType.Deposition, ControlElementType.ContactFAE);
            tb = (TextBlock)SystemAlertButton.Template.FindName("TapToContinueTextBlock", SystemAlertButton);
            tb.Text = GuiClientControl.StringResources.GetText(WorkflowType.Deposition, ControlElementType.TapToContinue);
        }

        /// <summary>
        /// Creates both one-second dispatcher timers without starting them; the constructor calls
        /// it before anything can call StartTimer or StartHWTimer.
        /// </summary>
        private void InitializeTimers()
        {
            m_AutoCloseTimer = new DispatcherTimer();
            m_AutoCloseTimer.Tick += new EventHandler(AutoCloseTimer_Tick);
            m_AutoCloseTimer.Interval = new TimeSpan(0, 0, 0, 1, 0);

            m_HWWaitTimer = new DispatcherTimer();
            m_HWWaitTimer.Tick += new EventHandler(HWTimer_Tick);
            m_HWWaitTimer.Interval = new TimeSpan(0, 0, 0, 1, 0);
        }

        /// <summary>
        /// Creates each child screen once, owned by this window; ShowNextScreen and the animation
        /// helper later only show or hide these instances.
        /// </summary>
        private void InitializeChildScreens()
        {
            // initiate child screen with correct parent window
            string caption = GuiClientControl.StringResources.GetText(WorkflowType.Deposition, ControlElementType.DrawerIsClosingTitle);
            // Reused for the auto-close warning; AutoCloseDrawerLogic fills its message each tick
            // and polls its ResultType.
            m_WarningScreen = new InfoWindow(this);
            m_WarningScreen.Owner = this;
            m_WarningScreen.Header = caption;
            m_WarningScreen.VisibleCancel = false;
            m_WarningScreen.VisibleBack = false;
            m_WarningScreen.VisibleOK = true;
            m_WarningScreen.TextOK = GuiClientControl.StringResources.GetText(WorkflowType.Deposition, ControlElementType.ButtonBack);

            m_MonitorBottlesScreen = new MonitorBottlesWindow();
            m_MonitorBottlesScreen.Owner = this;

            // list - all runs except ones not started
            m_DownloadDataScreen = new RunSelectWindow(WorkflowType.Gen3Download);
            m_DownloadDataScreen.Owner = this;
            // The same RunSelectWindow type serves both download and run selection; the workflow
            // type and download type tell them apart.
            m_DownloadDataScreen.DownloadType = DownloadDataWindow.DownloadLoadType.Results;

            m_AdministrationScreen = new AdministrationWindow();
            m_AdministrationScreen.Owner = this;

            m_RunProgressScreen = new RunProgressWindow();
            m_RunProgressScreen.Owner = this;

            m_RunCompleteScreen = new RunCompleteWindow();
            m_RunCompleteScreen.Owner = this;

            // list -ready to run
            m_SelectRunScreen = new RunSelectWindow(WorkflowType.ProcessRun);
            m_SelectRunScreen.Owner = this;

            // list - details
            m_ReviewRunScreen = new RunDetailsWindow();
            m_ReviewRunScreen.Owner = this;

            // list -all runs except complete/imaged
            m_QuickStartScreen = new QuickStartWindow();
            m_QuickStartScreen.Owner = this;

            m_StatusScreen = new StartRunWindow();
            m_StatusScreen.Owner = this;

            m_ServiceModeWindow = new ServiceModeWindow();
            m_ServiceModeWindow.Owner = this;
        }

        private void InitializeControls()
        {
            // Each main button gets an icon item as its data context for the button template.
            InitRunButton.DataContext = ButtonImageItem.CreateNewItem(ButtonImageItem.IconType.InitiateRun);
            DownloadButton.DataContext = ButtonImageItem.CreateNewItem(ButtonImageItem.IconType.DownloadResults);
            AdministrationButton.DataContext = ButtonImageItem.CreateNewItem(ButtonImageItem.IconType.Administration);
            HelpButton.DataContext = ButtonImageItem.CreateNewItem(ButtonImageItem.IconType.Help);
        }
        #endregion Start Up

        #region Drawer Methods

        private void UpdateElapsedTime()
        {
            // One second is added per tick of m_AutoCloseTimer.
            lock (timeLock)
            {
                m_ElapsedTime += TimeSpan.FromSeconds(1.0);
            }
        }

        // local method 
        private void AutoCloseDrawerLogic()
        {
            // only happens during quick start or run
            bool autoClosed = false;
            // Runs on each tick. Once the elapsed time reaches AutoCloseWarningTime seconds, the
            // warning counts down from AutoCloseTime, and at warning plus close seconds the drawer
            // is closed. Example: with warning 30 and close 10, seconds 30 to 39 show 10 down to 1
            // (the last one with the singular message), and second 40 shows 0 and then closes.
            int drawerWarningTime = GuiClientControl.SysConfig.InstrumentGuiInfo.DrawerInfo.AutoCloseWarningTime;
            int drawerCloseTime = GuiClientControl.SysConfig.InstrumentGuiInfo.DrawerInfo.AutoCloseTime;
            int totalTime = drawerWarningTime + drawerCloseTime;

            if (m_ElapsedTime.TotalSeconds >= GuiClientControl.SysConfig.InstrumentGuiInfo.DrawerInfo.AutoCloseWarningTime)
            {
                // A Next result means the user has handled the warning. The elapsed time and
                // countdown restart and the warning resets, so the cycle begins again from zero
                // without closing.
                if (m_WarningScreen.ResultType == InfoWindow.ButtonResultType.Next)
                {
                    // user will manually close screen...no need to automatically continue to close
                    lock (timeLock)
                    {
                        m_ElapsedTime = TimeSpan.FromTicks(0);
                    }

                    m_DrawerCloseTime = TimeSpan.FromSeconds(drawerCloseTime);
                    m_WarningScreen.Reset();
                    return;
                }
                else
                {
                    // still needs to close drawer
                    int timeLeft = (int)m_DrawerCloseTime.TotalSeconds;
                    string[] args = new string[] { timeLeft.ToString() };
                    string text = "";

                    MessageID msgID = MessageID.BackWarningMessage;

                    // One second or less uses the singular Sec variant; QuickStart replaces either
                    // message with its Ready variant.
                    if (timeLeft > 1)
                    {
                        msgID = MessageID.BackWarningMessage;
                    }
                    else
                    {
                        msgID = MessageID.BackWarningMessageSec;
                    }

                    if (m_WorkflowType == WorkflowType.QuickStart)
                    {
                        if (timeLeft > 1)
                        {
                            msgID = MessageID.BackWarningMessageReady;
                        }
                        else
                        {
                            msgID = MessageID.BackWarningMessageReadySec;
                        }
                    }
                    text = GuiClientControl.StringResources.GetText(WorkflowType.Gen3Message, msgID.ToString(), args);

                    m_WarningScreen.ReportMessage(text, false);

                    // Raises the warning window to topmost on every tick while the countdown runs.
                    ShowScreen(m_WorkflowType, ScreenType.AutoCloseDrawerWarning);

                    // decrement each second
                    m_DrawerCloseTime = m_DrawerCloseTime.Subtract(TimeSpan.FromSeconds(1.0));
                }
            }

            // The close happens only once, because StartTimer(false) stops further ticks before
            // the close screen is shown.
            if (m_ElapsedTime.TotalSeconds >= totalTime || autoClosed)
            {
                // issue close command...block...then show next screen..only happens 1x
                StartTimer(false);

                if (m_WorkflowType == WorkflowType.QuickStart)
                {
                    // QuickStart falls back to the main workflow, so the close completion then
                    // returns to the main menu.
                    m_WorkflowType = WorkflowType.Gen3Main;
                }

                // Clears the client's ReadBarcode flag before the close step is shown.
                GuiClientControl.ReadBarcode = false;
                ShowScreen(m_WorkflowType, ScreenType.CloseDrawer);
                AnimateWindow.HideScreen(m_WarningScreen);
            }
        }
        #endregion Drawer Methods

        #region Timer and Drawer Logic
        /// <summary>
        /// Called once a second by m_AutoCloseTimer: counts the second, then checks the warning and
        /// close thresholds.
        /// </summary>
        private void AutoCloseTimer_Tick(object sender, EventArgs e)
        {
            // if autocloseTimer is on then do not check for inventory command on hardware
            UpdateElapsedTime();
            AutoCloseDrawerLogic();
        }

        /// <summary>
        /// With a simulated drawer the auto-close timer is never started or stopped. Starting
        /// resets the elapsed time to zero and the countdown to AutoCloseTime.
        /// </summary>
        public void StartTimer(bool bStart)
        {
            bool bSimulateDrawer = GuiClientControl.SysConfig.InstrumentGuiInfo.DrawerInfo.SimulateDrawer;

            if (bSimulateDrawer)
            {
                return;
            }

            if (bStart)
            {
                m_ElapsedTime = TimeSpan.FromTicks(0);
                m_DrawerCloseTime = TimeSpan.FromSeconds(GuiClientControl.SysConfig.InstrumentGuiInfo.DrawerInfo.AutoCloseTime);
                m_AutoCloseTimer.Start();
            }
            else
            {
                m_AutoCloseTimer.Stop();
            }
        }
        #endregion Timer and Drawer Logic

        #region Show and HideScreens

        /// <summary>
        /// Only StartRun and SelectSample have an effect here; both hide the quick start screen if
        /// it is visible.
        /// </summary>
        public void HideScreen(ScreenType st)
        {
            switch (st)
            {
                case ScreenType.StartRun:
                case ScreenType.SelectSample:
                    if (m_QuickStartScreen.Visibility == Visibility.Visible)
                    {
                        AnimateWindow.HideScreen(m_QuickStartScreen);
                    }
                    break;
            }
        }

        /// <summary>
        /// Screen change without workflow event data, so RunComplete setup and the status screen
        /// receive null.
        /// </summary>
        public bool ShowScreen(WorkflowType wt, ScreenType st)
        {
            return ShowNextScreen(null, wt, st);
        }

        /// <summary>
        /// Resets the status screen's text before hiding it, so the next step starts with fresh
        /// text.
        /// </summary>
        private void HideStatusScreen()
        {
            if (m_StatusScreen != null)
            {
                m_StatusScreen.ResetScreenText();
                AnimateWindow.HideScreen(m_StatusScreen);
            }
        }

        /// <summary>
        /// Records wt as the current workflow, then shows the child screen for st. Steps without a
        /// screen of their own go to the status screen, which runs that step's business logic with
        /// the event data. Returns false only when the bottle monitor cannot start.
        /// </summary>
        private bool ShowNextScreen(EventDataType edt, WorkflowType wt, ScreenType st)
        {
            bool result = true;

            // keep track of the current workflow
            m_WorkflowType = wt;

            switch (st)
            {
                // QuickStart switches the recorded workflow to RunSelect before showing run
                // selection.
                case ScreenType.QuickStart:
                    m_WorkflowType = WorkflowType.RunSelect;
                    AnimateWindow.ShowScreen(m_SelectRunScreen);
                    break;
                // After an ignored or generated barcode, flow continues at run selection.
                case ScreenType.IgnoreCompleteBarcode:
                case ScreenType.RunSelect:
                    AnimateWindow.ShowScreen(m_SelectRunScreen);
                    break;
                case ScreenType.CreateRun:
                case ScreenType.ErrorReport:
                case ScreenType.ProcessRunScreen:
                case ScreenType.RunReview:
                    AnimateWindow.ShowScreen(m_ReviewRunScreen);
                    break;
                case ScreenType.StartRun:
                case ScreenType.QuickRun:
                    AnimateWindow.ShowScreen(m_QuickStartScreen);
                    break;
                case ScreenType.RunProgress:
                    AnimateWindow.ShowScreen(m_RunProgressScreen);
                    break;
                case ScreenType.RunComplete:
                    // The run complete screen is set up from the event data before it is shown.
                    m_RunCompleteScreen.Setup(edt);
                    AnimateWindow.ShowScreen(m_RunCompleteScreen);
                    break;
                case ScreenType.DownloadData:
                case ScreenType.DataExport:
                    AnimateWindow.ShowScreen(m_DownloadDataScreen);
                    break;
                case ScreenType.AdministrationMenu:
                    AnimateWindow.ShowScreen(m_AdministrationScreen);
                    break;
                case ScreenType.MonitorBottleLevels:
                    // bottle monitor needs data before starting
                    if (GuiClientControl.BottleMonitorList == null)
                    {
                        // No level-sensor data yet: the message is shown, the result is false, and
                        // the bottle screen does not open.
                        MainWindow.ShowMessage(this, TitleTextBlock.Text, GuiClientControl.StringResources.GetText(WorkflowType.Gen3Message, MessageID.LevelSensorNotRead.ToString()));

                        result = false;

                        break;
                    }

                    // pressure system test just has 1 script group(we should try to make this more like the testing for the others)
                    if (GuiClientControl.SysConfig.InstrumentGuiInfo.BottleLevelInfo.IncludePressureCheck)
                    {
                        //with the new flow, we don't need to go to the status screen to prime the fluids, we get them initialized once when the gui shows the main screen.
                        ScriptGroup[] sgs = clientGuiControl.DBProvider.GetScriptGroupsByScriptType(ScriptType.CommandInfo);

                        // Only a null result stops the bottle screen here.
                        if (sgs == null)
                        {
                            MainWindow.ShowMessage(this, TitleTextBlock.Text, GuiClientControl.StringResources.GetText(WorkflowType.Gen3Message, MessageID.NoPressureSetup.ToString()));
                            result = false;

                            break;
                        }
                    }

                    m_MonitorBottlesScreen.Setup(wt);
                    m_MonitorBottlesScreen.Owner = this;
                    // When opened from administration, the bottle screen is owned by the
                    // administration window instead of this one.
                    if (wt == WorkflowType.Gen3Administration)
                    {
                        m_MonitorBottlesScreen.Owner = m_AdministrationScreen;
                    }

                    AnimateWindow.ShowScreen(m_MonitorBottlesScreen);

                    break;
                case ScreenType.AutoCloseDrawerWarning:
                    // The warning window is only raised here; AutoCloseDrawerLogic fills in its
                    // message.
                    AnimateWindow.TopMost(m_WarningScreen, true);
                    break;
                case ScreenType.MainMenu:
                case ScreenType.Maintenance:
                    AnimateWindow.ShowScreen(this);
                    break;
                case ScreenType.Service:
                    AnimateWindow.ShowScreen(m_ServiceModeWindow);
                    break;
                default:
                    // The business logic runs even when the status screen is already visible; only
                    // the show step is skipped. A close with a simulated drawer is never shown.
                    m_StatusScreen.StartBusinessLogic(wt, st, edt);
                    if (!m_StatusScreen.IsVisible)
                    {
                        if (!(st == ScreenType.CloseDrawer && GuiClientControl.SysConfig.InstrumentGuiInfo.DrawerInfo.SimulateDrawer))
                        {
                            AnimateWindow.ShowScreen(m_StatusScreen);
                        }
                    }
                    break;
            }

            return result;
        }

        /// <summary>
        /// Wires the events, screen text, child screens and icons, then applies the animation
        /// config. Any exception is caught and shown in an error dialog from finally; otherwise a
        /// loaded message is logged.
        /// </summary>
        private bool InitializeGuiControl()
        {
            bool result = false;
            string errMsg = "";
            string report = "";
            string method = "InitializeGuiControl";

            try
            {
                AddEventListeners();
                InitializeScreenText();
                InitializeChildScreens();
                InitializeControls();

                AnimateWindow.Configuration = GuiClientControl.SysConfig.InstrumentGuiInfo.AnimateScreen;

                // result is assigned before returning so that finally can see the outcome.
                return result = true;
            }
            catch (System.Exception ex)
            {
                errMsg = string.Format("Failed to intialize application controller - {0}", ex.ToString());
                return result = false;
            }
            finally
            {
                if (!result)
                {
                    // msg
                    string errTitle = GuiClientControl.StringResources.GetText(WorkflowType.Deposition, ControlElementType.ErrorTitle);
                    ShowMessage(this, errTitle, errMsg);
                }
                else
                {
                    report = "Application is loaded";
                    clientGuiControl.Log.LogMessage(MessageType.Text, report, method);
                }
            }
        }
        #endregion Show and HideScreens

        #region User Actions

        #region InitiateRunScreen
        /// <summary>
        /// Clears the run state. Unless post-hyb is simulated, a bottle alert sends the user to the
        /// bottle monitor. A configured system reset without its installed scripts stops with a
        /// message, and otherwise ProceedToRun continues.
        /// </summary>
        public void InitiateRunLogic()
        {
            // clear the global run state
            clientGuiControl.ClearRunState();

            // The bottle check is skipped entirely when post-hyb is simulated.
            if (!GuiClientControl.SysConfig.SimulateInfo.SimulatePostHyb)
            {
                StateType bottleState = clientGuiControl.IsBottleAlert();
                if (bottleState == StateType.Yes)
                {
                    // show bottle screen 
                    ShowScreen(WorkflowType.QuickStart, ScreenType.MonitorBottleLevels);
                    // The main window is hidden only after the bottle screen has been asked to
                    // show.
                    AnimateWindow.HideScreen(this);
                    return;
                }
            }

            //check for scripts, unless they are already verified in the Main Window init phase
            if (GuiClientControl.SysConfig.WorkflowServiceInfo.SystemResetProcessInfo.Include
                && !clientGuiControl.AreSystemResetScriptsInstalled())
            {
                MainWindow.ShowMessage(this, TitleTextBlock.Text, GuiClientControl.StringResources.GetText(WorkflowType.Gen3Message, MessageID.NoSystemResetSetup.ToString()));
                return;
            }

            // check for preferences
            ProceedToRun(this);
        }
        #endregion InitiateRunScreen

        #region ReadyToRunScreen
        /// <summary>
        /// When the level sensor is being ignored, the operator must confirm the bypass, and only
        /// an explicit false stops here. Otherwise the drawer opens under QuickStart and the parent
        /// window is hidden.
        /// </summary>
        public void ProceedToRun(Window parent)
        {
            // pre-check of potential errors -- so we pop it up for practially any scenario, instead of just the ignore after retry
            if (clientGuiControl.WarnIfLevelSensorIgnored() == StateType.Yes)
            {
                // add warning dialog with option to continue or fix the LFS.
                if (ConfirmLevelSensorOverride(parent,
                        true,
                        ControlElementType.LevelSensorOverrideMessageTitle,
                        ControlElementType.ButtonBack,
                        ControlElementType.ButtonTextBypassLSF,
                        MessageID.OverrideLevelCheckWarning, null) == false)
                    return;
            }
            // The open drawer step always starts the QuickStart workflow, whichever window called
            // this.
            ShowScreen(WorkflowType.QuickStart, ScreenType.OpenDrawer);
            AnimateWindow.HideScreen(parent);
        }
        #endregion ReadyToRunScreen

        #region LaunchExplorer
        /// <summary>
        /// Optionally asks for credentials for a fixed user name. It then ends the current shell
        /// process, starts explorer.exe, waits until it is idle for input, and shuts down the
        /// application. Cancelling the credential prompt leaves the application running.
        /// </summary>
        private void LaunchExplorer(bool CredentialsRequired)
        {
            if (CredentialsRequired)
            {
                CredentialsWindow window = new CredentialsWindow(this);
                window.SubTitle = GuiClientControl.StringResources.GetText(WorkflowType.Deposition, ControlElementType.EnterPassword);
                window.RequiredUserName = "TALVITO";
                if (window.ShowDialog() != true)
                {   // stop here and don't shutdown the live app
                    return;
                }
            }

            clientGuiControl.Log.LogMessage(MessageType.DEBUG, String.Format("Killing shell process"));
            Helpers.KillShellProcess();    // restart if shell ends (HWMonitor for example)

            ProcessStartInfo psi = new ProcessStartInfo();
            psi.FileName = "explorer.exe";

            Process p = Process.Start(psi);
            // Waits for explorer's message loop to be ready before this application shuts down.
            p.WaitForInputIdle();

            Application.Current.Shutdown();
        }
        #endregion LaunchExplorer

        /// <summary>
        /// Always asks for credentials before opening the explorer shell.
        /// </summary>
        private void ProcessRebootInterupt()
        {
            LaunchExplorer(true);   //no non-credentialed shutdown for FAE -- they need to provide TalviTo creds to get to the explorer window.
        }

        #endregion User Actions

        #region Developer ReadyButton

        /// <summary>
        /// Created on the first press and stopped by m_timer_Tick after firing once.
        /// </summary>
        private DispatcherTimer m_timer;
        
        #region Timer
        /// <summary>
        /// A running timer is not restarted, so a second press during a hold does not extend it.
        /// </summary>
        private void StartTimer(TimeSpan timeToWait)
        {
            if (m_timer == null)
            {
                m_timer = new DispatcherTimer(DispatcherPriority.Normal);
                m_timer.Tick += new EventHandler(m_timer_Tick);
            }

            if (!m_timer.IsEnabled)
            {
                m_timer.Interval = timeToWait;
                m_timer.Start();
            }
        }

        private void StopTimer()
        {
            if ((m_timer != null) && m_timer.IsEnabled)
            {
                m_timer.Stop();
            }
        }

        /// <summary>
        /// Fires once after the hold time, stops itself, releases touch capture and opens the
        /// service login.
        /// </summary>
        private void m_timer_Tick(object sender, EventArgs e)
        {
            // stop the timer due to this being the only instance of starting timer
            m_timer.Stop();

            // used for opening developer screen via the press of status button for 4 seconds
            SystemAlertButton.ReleaseAllTouchCaptures();

            // development login
            LaunchServiceTool();
        }
        #endregion

        /// <summary>
        /// Shows the service login and, if it succeeds, looks up the account for the entered name,
        /// gives it to the service window and then shows that window.
        /// </summary>
        private void LaunchServiceTool()
        {
            // after the timer elapses...show login for development screen
            string place = GuiClientControl.StringResources.GetWorkflowText(WorkflowType.QuickStart, ScreenType.ServiceLogin, TextType.Title);
            string subTitle = GuiClientControl.StringResources.GetText(WorkflowType.Gen3Message, MessageID.ServiceLoginCheck.ToString());
            CredentialsWindow m_CredentialsWindow = new CredentialsWindow(this, place, subTitle);
            m_CredentialsWindow.RequiredUserName = "TALVITO";

            // wait for OK(QC checked) or Cancel(logic check again for uid and password)
            if (m_CredentialsWindow.ShowDialog().Value != true)
            {   //user cancelled operation -- just resume
                return;     //cancelled login
            }
            // The service window receives the database account of the user who logged in.
            m_ServiceModeWindow.User = clientGuiControl.DBProvider.GetUserAccount(m_CredentialsWindow.UserName);
            AnimateWindow.ShowScreen(m_ServiceModeWindow);
        }

        /// <summary>
        /// Shows the current system alert's title and content in the error dialog, which includes a
        /// log download button.
        /// </summary>
        private void SystemAlertButton_Click(object sender, RoutedEventArgs e)
        {
            MainWindow.ShowError(this, m_ViewModel.m_SystemAlertItem.Title, m_ViewModel.m_SystemAlertItem.Content);
        }

        #region PreviewTouchDown/Up
        /// <summary>
        /// Whichever input starts a hold, touch or mouse, blocks the other from starting or
        /// stopping the timer, because WPF can also raise promoted mouse events for a touch.
        /// </summary>
        private bool m_isServiceToolPressedMouse = false;   // prevent double event from firing - PreviewTouchDown/PreviewMouseDown
        private bool m_isServiceToolPressedTouch = false;   // prevent double event from firing - PreviewTouchDown/PreviewMouseDown

        // start MouseTimer if IsTouch=false
        private void ServiceToolButton_PreviewTouchDown(object sender, TouchEventArgs e)
        {
            // A four-second touch hold launches the service login through m_timer_Tick; a touch
            // ignored during a mouse hold leaves the timer unchanged.
            if (m_isServiceToolPressedMouse == false)
            {
                m_isServiceToolPressedTouch = true;
                StartTimer(new TimeSpan(0, 0, 4));
            }
        }

        // start TouchTimer
        private void ServiceToolButton_PreviewTouchUp(object sender, TouchEventArgs e)
        {
            // Only the input that started the hold can stop it; releasing before four seconds
            // cancels the login.
            if ((m_isServiceToolPressedMouse == false) && (m_isServiceToolPressedTouch == true))
            {
                m_isServiceToolPressedTouch = false;
                StopTimer();
            }
        }

        // start MouseTimer if IsTouch=false
        private void ServiceToolButton_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // A mouse press starts the same four-second hold unless a touch hold is already
            // running.
            if (m_isServiceToolPressedTouch == false)
            {
                m_isServiceToolPressedMouse = true;
                StartTimer(new TimeSpan(0, 0, 4));
            }
        }

        // start TouchTimer
        private void ServiceToolButton_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            // Clears the mouse flag and stops the timer only for a hold started by the mouse.
            if ((m_isServiceToolPressedTouch == false) && (m_isServiceToolPressedMouse == true))
            {
                m_isServiceToolPressedMouse = false;
                StopTimer();
            }
        }
        #endregion
        #endregion Developer ReadyButton   
    }
}
