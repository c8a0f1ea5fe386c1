/*
 * Drives the main window's status area: the reagent and waste bottle gauges, the drawer button
 * text and the system-alert panel. ResetBinding(true) must run once, after Owner is set, to create
 * the bottle, progress and alert items and attach them to the window's controls; later refreshes
 * reuse those instances. Bottle and drawer refreshes run when WindowIsVisible changes to Visible
 * and can also be called directly, but both skip their work while IsSystemReady is false.
 * SetSystemAlert and ClearSystemAlert toggle that flag, so an active alert freezes these refreshes
 * until it is cleared. RequeueRunForReady reads the last alert data stored by SetSystemAlert.
 */
using System;
using System.Windows;
using TalviTo.Gen3.Core;
using Gen3Gui.Windows;
using TalviTo.Gen3.Services.SampleTrackingMgr;
using TalviTo.Gen3.Services.WorkflowMgr;
using BottleMonitor = TalviTo.Gen3.Database.BottleMonitor;
using SystemInformation = TalviTo.Gen3.Database.SystemInformation;
using BottleClassType = TalviTo.Gen3.Database.BottleClassType;

namespace Gen3Gui {
    public class MainViewModel : ObservableObject {
        #region Members
        /// <summary>
        /// Shared client singleton, used here for logging, database access, bottle sensor checks
        /// and drawer state.
        /// </summary>
        protected GuiClientControl clientGuiControl = null;
        private Visibility m_ExplorerVisible = Visibility.Hidden;
        private Visibility m_windowIsVisible = Visibility.Hidden;
        private Visibility m_WaitingForHardwareVisible = Visibility.Hidden;
        private Visibility m_SystemReadyVisible = Visibility.Hidden;
        private bool m_IsSystemReady;
        private MainWindow m_Owner = null;
        /// <summary>
        /// These five items stay null until ResetBinding(true) creates them, so that call must come
        /// before UpdateBottleStatus, SetSystemAlert and ClearSystemAlert.
        /// </summary>
        public ProgressItem m_ReagentProgressItem = null;
        public ProgressItem m_WasteProgressItem = null;
        public BottleItem m_ReagentBottleItem = null;
        public BottleItem m_WasteBottleItem = null;
        public SystemAlertItem m_SystemAlertItem = null;
        /// <summary>
        /// Button text for the drawer; the constructor starts it at the Open Drawer label from
        /// string resources.
        /// </summary>
        private String m_DrawerState = "";
        #endregion

        #region Constructors
        public MainViewModel() {
            clientGuiControl = GuiClientControl.Instance;
            m_DrawerState = GuiClientControl.StringResources.GetWorkflowText(WorkflowType.Gen3Main, ScreenType.MainMenu, ButtonType.OpenDrawer);
        }
        #endregion

        #region ViewModel Properties
        public MainWindow Owner {
            get { return m_Owner; }
            set { m_Owner = value; }
        }

        /// <summary>
        /// WindowVisibilityChanged runs before the field is updated and only when the value
        /// differs, but the notification is raised on every assignment.
        /// </summary>
        public Visibility WindowIsVisible {
            get { return m_windowIsVisible; }
            set {
                if (m_windowIsVisible != value) {
                    WindowVisibilityChanged(value);
                }
                m_windowIsVisible = value;
                NotifyPropertyChanged("WindowIsVisible");
            }
        }

        public Visibility WaitingForHardwareVisible {
            get { return m_WaitingForHardwareVisible; }
            set {
                m_WaitingForHardwareVisible = value;
                NotifyPropertyChanged("WaitingForHardwareVisible");
            }
        }

        public Visibility SystemReadyVisible {
            get { return m_SystemReadyVisible; }
            set {
                m_SystemReadyVisible = value;
                NotifyPropertyChanged("SystemReadyVisible");
            }
        }
        
        public Visibility ExplorerVisible {
            get { return m_ExplorerVisible; }
            set {
                m_ExplorerVisible = value;
                NotifyPropertyChanged("ExplorerVisible");
            }
        }

        public bool IsSystemReady {
            get { return m_IsSystemReady; }
            set {
                m_IsSystemReady = value;
                NotifyPropertyChanged("IsSystemReady");
            }
        }

        public String DrawerState {
            get { return m_DrawerState; }
            set {
                m_DrawerState = value;
                NotifyPropertyChanged("DrawerState");
            }
        }
        #endregion

        #region Methods
        /// <summary>
        /// With init true, creates bottle items in the Alert icon state, progress items at 0 and a
        /// new alert item, then sets them as DataContext of the named Owner controls. The reagent
        /// progress item feeds both the reagent bar and its runs-left text, and the reagent bottle
        /// item feeds the alert button and the expiry and days-left displays. With init false, only
        /// the existing items are reset, so the same instances stay bound.
        /// </summary>
        public void ResetBinding(Boolean init) {
            if (init) {
                m_ReagentBottleItem = BottleItem.CreateNewBottleItem(BottleItem.IconType.Alert);
                m_WasteBottleItem = BottleItem.CreateNewBottleItem(BottleItem.IconType.Alert);
                m_ReagentProgressItem = ProgressItem.CreateNewDataItem(0);
                m_WasteProgressItem = ProgressItem.CreateNewDataItem(0);
                m_Owner.ReagentsProgressBar.DataContext = m_ReagentProgressItem;
                m_Owner.ReagentsRunsLeftText.DataContext = m_ReagentProgressItem;
                m_Owner.ReagentsAlertButton.DataContext = m_ReagentBottleItem;
                m_Owner.WasteProgressBar.DataContext = m_WasteProgressItem;
                m_Owner.WasteRunsLeftText.DataContext = m_WasteProgressItem;
                m_Owner.WasteAlertButton.DataContext = m_WasteBottleItem;
                m_Owner.ReagentExpValueTextBlock.DataContext = m_ReagentBottleItem;
                m_Owner.ReagentDaysLeftValueTextBlock.DataContext = m_ReagentBottleItem;
                m_Owner.ReagentExpStackPanel.DataContext = m_ReagentBottleItem;
                m_SystemAlertItem = SystemAlertItem.CreateNewSystemAlertItem();
                m_Owner.SystemAlertGrid.DataContext = m_SystemAlertItem;
            } else {
                // Reagent progress is reset with 100 and waste progress with 0 before
                // UpdateBottleStatus refills them.
                m_ReagentProgressItem.Reset(100);
                m_ReagentBottleItem.Reset();
                m_WasteProgressItem.Reset(0);
                m_WasteBottleItem.Reset();
            }
        }

        /// <summary>
        /// Only a change to Visible triggers a refresh; hiding the window does nothing.
        /// </summary>
        private void WindowVisibilityChanged(Visibility NewVisibility) {
            if (NewVisibility == Visibility.Visible) {
                UpdateBottleStatus();
                UpdateDrawerState();
            }
        }

        /// <summary>
        /// Update the drawer state.
        /// </summary>
        public void UpdateDrawerState() {
            // While an alert holds the system not ready, the button text is left as it was.
            if (m_IsSystemReady == false)
            {
                clientGuiControl.Log.LogMessage(MessageType.Information, "System is not ready. Don't update drawer status.");
                return;
            }

            // Any drawer state other than Activated falls back to the Open label.
            TalviTo.Gen3.Services.WorkflowMgr.StateType drawerState = clientGuiControl.IsDrawerOpen;
            // if local variable state is "closed" dispaly "Open" on the drawer button
            string textMessage = GuiClientControl.StringResources.GetWorkflowText(WorkflowType.Gen3Main, ScreenType.MainMenu, ButtonType.OpenDrawer);
            // if local variable state is "opened" dispaly "Close" on the drawer button
            if (drawerState == TalviTo.Gen3.Services.WorkflowMgr.StateType.Activated)
            {
                textMessage = GuiClientControl.StringResources.GetWorkflowText(WorkflowType.Gen3Main, ScreenType.MainMenu, ButtonType.CloseDrawer);
            }
            // Setting the property rather than the field raises the notification for the bound
            // button.
            DrawerState = textMessage;
        }


        /// <summary>
        /// Update the status of the reagents and waster buttles.
        /// </summary>
        public void UpdateBottleStatus() {
            // SetSystemAlert sets IsSystemReady to false, so the gauges keep their last values
            // until the alert is cleared.
            if (m_IsSystemReady == false)
            {
                clientGuiControl.Log.LogMessage(MessageType.Information, "System is not ready. Don't update bottle status.");
                return;
            }

            // Resetting first clears the values of the previous refresh; the bottle list is stored
            // in the static GuiClientControl.BottleMonitorList rather than in a local.
            ResetBinding(false);
            GuiClientControl.BottleMonitorList = clientGuiControl.DBProvider.GetBottleMonitorsByInstrument();
            // A null list is treated as a failed query: both alert icons are shown, reagent runs
            // left and days left drop to 0, and the provider's error text is logged as a warning.
            if (GuiClientControl.BottleMonitorList == null) {
                m_ReagentBottleItem.ShowIcon = Visibility.Visible;
                m_WasteBottleItem.ShowIcon = Visibility.Visible;
                m_ReagentProgressItem.RunsLeft = 0;
                m_ReagentBottleItem.DaysLeft = 0;
                clientGuiControl.Log.LogMessage(MessageType.Warning, clientGuiControl.DBProvider.Error);
                return;
            }

            TalviTo.Gen3.Services.WorkflowMgr.StateType bottleStatus = TalviTo.Gen3.Services.WorkflowMgr.StateType.NotActivated;
            foreach (BottleMonitor bm in GuiClientControl.BottleMonitorList) {
                // The sensor state is read for each bottle's type and passed to SetDefaults with
                // the monitor record; the item's resulting Alert flag then decides whether its
                // icon shows.
                bottleStatus = clientGuiControl.CheckBottleSensor(bm.BottleTypeInfo.Type);
                if (bm.BottleTypeInfo.Type == BottleClassType.Waste) {
                    // Waste progress counts used runs: with RunsLimit 200 and RunsLeft 50,
                    // Progress becomes 150. A later waste entry in the list overwrites an earlier
                    // one.
                    m_WasteProgressItem.Maximum = bm.RunsLimit;
                    m_WasteProgressItem.RunsLeft = bm.RunsLeft;
                    m_WasteProgressItem.Progress = bm.RunsLimit - bm.RunsLeft;
                    m_WasteBottleItem.SetDefaults(bm, bottleStatus);
                    m_WasteBottleItem.ShowIcon = m_WasteBottleItem.Alert ? Visibility.Visible : Visibility.Hidden;
                } else {
                    // The reagent gauge only moves to a bottle with fewer runs left than it
                    // currently shows, so with several reagent bottles it ends on the scarcest
                    // one. Here Progress is the remaining count, so 50 left of 200 gives 50.
                    // SetDefaults and the icon still run for every reagent bottle, so the last one
                    // in the list decides those.
                    if (m_ReagentProgressItem.RunsLeft > bm.RunsLeft) {
                        m_ReagentProgressItem.Maximum = bm.RunsLimit;
                        m_ReagentProgressItem.RunsLeft = bm.RunsLeft;
                        m_ReagentProgressItem.Progress = bm.RunsLeft;
                    }
                    m_ReagentBottleItem.SetDefaults(bm, bottleStatus);
                    m_ReagentBottleItem.ShowIcon = m_ReagentBottleItem.Alert ? Visibility.Visible : Visibility.Hidden;
                }
            }
        }

        /// <summary>
        /// Determines whether the run is requeued because of the current system alert.
        /// </summary>
        public bool RequeueRunForReady() {
            // Each return assigns result before the finally block runs, and the finally block uses
            // that value to decide whether to log.
            bool result = false;
            string log;
            try {
                if (m_SystemAlertItem == null) {
                    return result = false;
                }
                // Only these four user actions cause a requeue; any other action, or an exception
                // while reading the alert data, yields false.
                if ((m_SystemAlertItem.SysAlertData.UserAction == TalviTo.Gen3.Services.WorkflowMgr.UserActionType.ReagentHasExpired) ||
                    (m_SystemAlertItem.SysAlertData.UserAction == TalviTo.Gen3.Services.WorkflowMgr.UserActionType.WasteIsFullAndSystemIsIdle) ||
                    (m_SystemAlertItem.SysAlertData.UserAction == TalviTo.Gen3.Services.WorkflowMgr.UserActionType.WasteIsFullAndSystemIsRunning) ||
                    (m_SystemAlertItem.SysAlertData.UserAction == TalviTo.Gen3.Services.WorkflowMgr.UserActionType.CancelTimerAndForcedPrime)) {
                    return result = true;
                } else {
                    return result = false;
                }
            } catch (System.Exception) {
                return result = false;
            } finally {
                if (result == true) {
                    // Logs the current database run's name with the triggering action, and only
                    // when returning true.
                    log = String.Format("Run {0} requeued due to {1}.", clientGuiControl.DatabaseRun.Name, m_SystemAlertItem.SysAlertData.UserAction);
                    clientGuiControl.Log.LogMessage(TalviTo.Gen3.Core.MessageType.Information, log);
                }
            }
        }

        /// <summary>
        /// Set the System Alerts for the GUI based on SystemAlert bit and UserAction from Instrument Services.
        /// </summary>
        /// <param name="isAlert">SystemAlert bit from Services</param>
        /// <param name="edt">Event message from Service</param>
        public void SetSystemAlert(bool isAlert, EventDataType edt)
        {
            // log for debugging
            string log = String.Format("SystemAlert={0}, UserAction={1}", isAlert, edt.UserAction);
            // Needs m_SystemAlertItem from ResetBinding(true). The error code stays empty unless
            // one of the known user actions below matches.
            string errorCode = "";
            // The generic platform-issue text and the contact text are appended to every alert
            // body, whatever the action.
            string specificErrorMessage = GuiClientControl.StringResources.GetText(WorkflowType.Gen3Error, ErrorID.SprintPlatformSoftwareIssue.ToString());
            string runID = ""; 
            string contactTechSupport = "";
            clientGuiControl.Log.LogMessage(MessageType.Warning, log);
            contactTechSupport = GuiClientControl.StringResources.GetText(WorkflowType.Gen3Error, ErrorID.ContactTalviTo.ToString());
            
            // Storing the event here lets RequeueRunForReady later inspect the same UserAction.
            m_SystemAlertItem.SysAlertData = edt;
            m_SystemAlertItem.Alert = isAlert;
            m_SystemAlertItem.Title = GuiClientControl.StringResources.GetText(WorkflowType.Run, ControlElementType.SystemAlert);
            // Each recognised action picks a localized message and records that ErrorID's enum
            // name as the error code; for example, WasteIsFullAndSystemIsRunning gives the code
            // ZzWasteIsFullMessage. Both waste-full variants share one message.
            if ((m_SystemAlertItem.SysAlertData.UserAction == TalviTo.Gen3.Services.WorkflowMgr.UserActionType.WasteIsFullAndSystemIsIdle) ||
                (m_SystemAlertItem.SysAlertData.UserAction == TalviTo.Gen3.Services.WorkflowMgr.UserActionType.WasteIsFullAndSystemIsRunning)){
                m_SystemAlertItem.Content = GuiClientControl.StringResources.GetText(WorkflowType.Gen3Error, ErrorID.ZzWasteIsFullMessage.ToString());
                errorCode = ErrorID.ZzWasteIsFullMessage.ToString();
            }
            else if (m_SystemAlertItem.SysAlertData.UserAction == TalviTo.Gen3.Services.WorkflowMgr.UserActionType.ReagentHasExpired) {
                m_SystemAlertItem.Content = GuiClientControl.StringResources.GetText(WorkflowType.Gen3Error, ErrorID.ZzReagentIsExpiredMessage.ToString());
                errorCode = ErrorID.ZzReagentIsExpiredMessage.ToString();
            }
            else if (m_SystemAlertItem.SysAlertData.UserAction == TalviTo.Gen3.Services.WorkflowMgr.UserActionType.CancelTimerAndForcedPrime) {
                m_SystemAlertItem.Content = GuiClientControl.StringResources.GetText(WorkflowType.Gen3Error, ErrorID.ZzForceToPrimeMessage.ToString());
                errorCode = ErrorID.ZzForceToPrimeMessage.ToString();
            }
            else if (m_SystemAlertItem.SysAlertData.UserAction == TalviTo.Gen3.Services.WorkflowMgr.UserActionType.PrimeDoesNotFinishPrimeItAgain) {
                m_SystemAlertItem.Content = GuiClientControl.StringResources.GetText(WorkflowType.Gen3Error, ErrorID.ZzRetryToPrimeMessage.ToString());
                errorCode = ErrorID.ZzRetryToPrimeMessage.ToString();
            }
            else if (m_SystemAlertItem.SysAlertData.UserAction == TalviTo.Gen3.Services.WorkflowMgr.UserActionType.Start) {
                m_SystemAlertItem.Content = GuiClientControl.StringResources.GetText(WorkflowType.Gen3Error, ErrorID.ZzTosProcessorOverHeatedAndRebootingMessage.ToString());
                errorCode = ErrorID.ZzTosProcessorOverHeatedAndRebootingMessage.ToString();
            }
            else if (m_SystemAlertItem.SysAlertData.UserAction == TalviTo.Gen3.Services.WorkflowMgr.UserActionType.SaveRunLog) {
                m_SystemAlertItem.Content = GuiClientControl.StringResources.GetText(WorkflowType.Gen3Error, ErrorID.ZzSaveRunLogMessage.ToString());
                errorCode = ErrorID.ZzSaveRunLogMessage.ToString();
            }
            else if (m_SystemAlertItem.SysAlertData.UserAction == TalviTo.Gen3.Services.WorkflowMgr.UserActionType.ReagentIsAlmostFull) {
                m_SystemAlertItem.Content = GuiClientControl.StringResources.GetText(WorkflowType.Gen3Error, ErrorID.ZzReagentIsAlmostFullMessage.ToString());
                errorCode = ErrorID.ZzReagentIsAlmostFullMessage.ToString();
            } else {
                // Unrecognised actions show the service's own event message and leave the error
                // code empty.
                m_SystemAlertItem.Content = edt.EventMessage;
            }
            SystemInformation systemInformation = clientGuiControl.DBProvider.GetSystemInformation();
            // The final body is the message, the contact text, the run ID, the platform-issue
            // text, and then an HTML paragraph with the error code and the software version read
            // from the database.
            m_SystemAlertItem.Content = m_SystemAlertItem.Content + contactTechSupport + runID + specificErrorMessage
                + String.Format ("<p>Error Code: {0} <br />SPRINT Software Version: {1}</p>", errorCode, systemInformation.SoftwareVersion);
            // An alert marks the system not ready, which suspends bottle and drawer updates, and
            // sets SystemReadyVisible to Visible. isAlert false restores readiness and hides it,
            // but the content just built stays in the item.
            IsSystemReady = !isAlert;
            SystemReadyVisible = isAlert ? Visibility.Visible : Visibility.Hidden;
        }

        /// <summary>
        /// Clear the system alert for the GUI over the MainWindow.
        /// </summary>
        public void ClearSystemAlert()
        {
            // Reverses SetSystemAlert's readiness and visibility changes and resets the alert
            // item; no bottle or drawer refresh is triggered here.
            IsSystemReady = true;
            SystemReadyVisible = Visibility.Hidden;
            m_SystemAlertItem.Reset();
        }
        #endregion
    }
}
