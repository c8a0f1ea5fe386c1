/*
 * Drives one service script group's run from the GUI. It holds the group's display data,
 * parameters and run state as bindable properties, checks reagent volumes, starts runs through the
 * workflow provider, and repeats the run until the requested count has finished. BeginRun must
 * come first with the UI dispatcher: it creates the one-second progress timer, subscribes to the
 * workflow client's progress and completion events, and stores the dispatcher that Progress and
 * Completed are marshalled onto. Completed either starts the next run on a background task or
 * calls AfterWorkflowCleanUp, which stops the timers and clears the running flags. AbortWorkflow
 * cancels in the background and shows a dotted aborting status until the completion event arrives
 * or the timeout runs out. Reset returns the counts, log names and event subscriptions to the idle
 * state.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media.Animation;
using TalviTo;
using TalviTo.FlowDocumentManager;
using TalviTo.Gen3.Core;
using TalviTo.Gen3.Services.SampleTrackingMgr;
using ScriptGroup = TalviTo.Gen3.Database.ScriptGroup;
using ScriptTypeInfo = TalviTo.Gen3.Database.ScriptTypeInfo;
using TalviTo.Gen3.Services.WorkflowMgr;
using Xceed.Wpf.Toolkit;
using BottleMonitor = TalviTo.Gen3.Database.BottleMonitor;
using ScriptFile = TalviTo.Gen3.Database.ScriptFile;
using BottleClassType = TalviTo.Gen3.Database.BottleClassType;
using UserAccount = TalviTo.Gen3.Database.UserAccount;

namespace Gen3Gui
{
    public class ServiceWorkflowItem : ObservableObject
    {
        private UserAccount m_User;
        private ScriptGroup m_ScriptGroup;
        private ScriptTypeInfo m_ScriptType;
        /// <summary>
        /// Reused for every run of a batch: Completed renames it and starts it again with the
        /// ScriptInfo that BeginRun built.
        /// </summary>
        private TalviTo.Gen3.Services.WorkflowMgr.Run m_ScriptRun;
        private ObservableCollection<TalviTo.Gen3.Instrument.ScriptParameter> m_WorkflowParameters;
        private GuiClientControl m_GuiClientControl;
        private EvnoLiaDocument m_FlowDoc;
        /// <summary>
        /// Filled with 1 through 10 in the constructor and exposed unchanged through Numbers1to10.
        /// </summary>
        private List<int> m_Numbers1to10;
        /// <summary>
        /// Set by BeginRun and used by the event handlers and the abort timer, so it is null until
        /// the first BeginRun.
        /// </summary>
        private System.Windows.Threading.Dispatcher m_UiDispatcher;
        private System.Windows.Threading.DispatcherTimer m_NotifyTimer;
        private System.Windows.Threading.DispatcherTimer m_ProgressTimer;
        /// <summary>
        /// Gets one run name per completion event. Once it is non-empty, NextButtonLabel switches
        /// to the download-logs text, DownloadLogsVisible turns visible and NumberOfRunsEnabled
        /// turns false.
        /// </summary>
        private List<string> m_LogNames;
        private string m_State;
        /// <summary>
        /// Guards against adding the workflow client handlers twice; BeginRun sets it and Reset
        /// clears it after removing the handlers.
        /// </summary>
        private bool m_HasSubscribed;
        private bool m_IsRunning;
        private bool m_IsPaused;
        private bool m_IsReady;
        private bool m_DrawerEnabled;
        private int m_NumberOfRuns = 1;
        private Visibility m_ProgressBarVisible;
        /// <summary>
        /// Together with m_PausedTotal, gives the active elapsed time as now minus m_RunStartTime
        /// minus m_PausedTotal; m_PauseStartTime only holds the moment of the current pause.
        /// </summary>
        private DateTime m_RunStartTime;
        private DateTime m_PauseStartTime;
        private TimeSpan m_EstimatedProcessTime;
        private TimeSpan m_PausedTotal;
        /// <summary>
        /// Counts abort-timer ticks; after more than 30 of them the abort is reported as cancelled.
        /// </summary>
        private int m_Ticks;
        /// <summary>
        /// Number of dots appended to the aborting status; it cycles so the display shows 1 to 6
        /// dots.
        /// </summary>
        private int m_Dots;
        /// <summary>
        /// Successful runs in the current batch, compared with m_NumberOfRuns in Completed to
        /// decide between finishing and starting another run.
        /// </summary>
        private int m_RunsCompleted;

        /// <summary>
        /// Private, so instances come only from Create. It builds an empty run and output document
        /// and sets the idle status.
        /// </summary>
        private ServiceWorkflowItem(ScriptGroup ScriptGroup, ScriptTypeInfo ScriptType, UserAccount User)
        {
            m_User = User;
            m_GuiClientControl = GuiClientControl.Instance;
            m_LogNames = new List<string>();
            m_ScriptGroup = ScriptGroup;
            m_ScriptType = ScriptType;
            m_WorkflowParameters = new ObservableCollection<TalviTo.Gen3.Instrument.ScriptParameter>();
            m_ScriptRun = new TalviTo.Gen3.Services.WorkflowMgr.Run();
            m_ScriptRun.ScriptInfo = new TalviTo.Gen3.Services.WorkflowMgr.Script();
            m_FlowDoc = new EvnoLiaDocument();
            m_FlowDoc.output = new FlowDocument();
            // FindResource searches up to the application resources and throws if the key is
            // missing, so the FlowDocumentStyle resource must exist before any item is created.
            m_FlowDoc.output.Style = (Style)m_FlowDoc.output.FindResource("FlowDocumentStyle");
            m_ProgressBarVisible = Visibility.Hidden;
            m_Numbers1to10 = new List<int>(10);
            for (int int_cycle = 1; int_cycle <= 10; int_cycle++)
            {
                m_Numbers1to10.Add(int_cycle);
            }
            State = GuiClientControl.StringResources.GetText(WorkflowType.Core, ((int)MessageID.Running_Status_Idle).ToString());
        }


        /// <summary>
        /// Raised with a message when the volume check fails, a run cannot be started, or BeginRun
        /// throws; every raise site checks for subscribers first.
        /// </summary>
        public delegate void WorkflowErrorDelegate(string ErrorMessage);
        public event WorkflowErrorDelegate WorkflowError;

        /// <summary>
        /// Wraps Progress and Completed so the event handlers can pass them to Dispatcher.Invoke.
        /// </summary>
        private delegate void WorkflowProgressDelegate(WorkflowMgrClient.ServiceProtocolProgressUpdateReceivedEventArgs e);
        private delegate void WorkflowCompletedDelegate(WorkflowMgrClient.ServiceProtocolCompleteReceivedEventArgs e);



        public ScriptGroup ScriptGroup { get { return m_ScriptGroup; } }
        public string Name { get { return m_ScriptGroup.Name; } } 
        /// <summary>
        /// For example, display name "Prime" and version "1.2" give "Prime (1.2)".
        /// </summary>
        public string DisplayName { get { return string.Format("{0} ({1})", m_ScriptGroup.DisplayName, m_ScriptGroup.Version); } }
        /// <summary>
        /// A name of 24 characters or fewer is returned as is; a 30-character name becomes its
        /// first 21 characters plus "...", which is 24 characters.
        /// </summary>
        public string DisplayNameTruncated { get { return m_ScriptGroup.DisplayName.Length <= 24 ? m_ScriptGroup.DisplayName : (m_ScriptGroup.DisplayName.Substring(0, 21) + "..."); } }
        public string Updated { get { DateTime date = m_ScriptGroup.UpdatedDate; return date.ToString("yyyy-MM-dd"); } }
        public string Description { get { return m_ScriptGroup.Description; } }
        public string ScriptType { get { return m_ScriptType.Name; } }
        public FlowDocument OutputDocument { get { return m_FlowDoc.output; } }
        public string State { get { return m_State; } set { m_State = value; NotifyPropertyChanged("State"); } }
        /// <summary>
        /// The setter recomputes the estimate, which queries the database for the group's script
        /// files on every change.
        /// </summary>
        public int NumberOfRuns { get { return m_NumberOfRuns; } set { m_NumberOfRuns = value; NotifyPropertyChanged("NumberOfRuns"); EstimateRunTime(); } }
        /// <summary>
        /// Editable only while ready and before any completion has added a log name since the last
        /// Reset.
        /// </summary>
        public bool NumberOfRunsEnabled { get { return m_IsReady && m_LogNames.Count == 0; } }
        public List<string> LogNames { get { return m_LogNames; } }
        public List<int> Numbers1to10 { get { return m_Numbers1to10; } }
        public ObservableCollection<TalviTo.Gen3.Instrument.ScriptParameter> WorkflowParameters { get { return m_WorkflowParameters; } }

        /// <summary>
        /// The setter raises notifications for every derived property that reads m_IsRunning, so
        /// bindings to IsReady, BackEnabled and the others refresh too.
        /// </summary>
        public bool IsRunning
        {
            get
            {
                return m_IsRunning;
            }

            set
            {
                m_IsRunning = value;
                NotifyPropertyChanged("IsRunning");
                NotifyPropertyChanged("IsReady");
                NotifyPropertyChanged("BackEnabled");
                NotifyPropertyChanged("BackButtonLabel");
                NotifyPropertyChanged("DrawerEnabled");
                NotifyPropertyChanged("DownloadLogsVisible");
                NotifyPropertyChanged("NumberOfRunsEnabled");
            }
        }

        public bool IsReady
        {
            get
            {
                // Needs m_IsReady and either no run or a paused run; for example, a paused run
                // with m_IsReady true counts as ready.
                return (!m_IsRunning || m_IsPaused) && m_IsReady;
            }

            set
            {
                m_IsReady = value;
                NotifyPropertyChanged("IsReady");
                NotifyPropertyChanged("BackEnabled");
            }
        }

        public bool BackEnabled
        {
            // True while a run is going, when the label reads Cancel, or when the item is ready.
            get { return m_IsRunning || IsReady; }
        }

        public bool DrawerEnabled
        {
            get
            {
                // Same gating as IsReady: the drawer is usable only when idle or paused, and only
                // if m_DrawerEnabled is set.
                return m_DrawerEnabled && (!m_IsRunning || m_IsPaused);
            }

            set
            {
                m_DrawerEnabled = value;
                NotifyPropertyChanged("DrawerEnabled");
            }
        }

        public Visibility DownloadLogsVisible { get { return m_LogNames.Count > 0 ? Visibility.Visible : Visibility.Hidden; } }
        public Visibility ParamsVisible { get { return m_WorkflowParameters != null && m_WorkflowParameters.Count > 0 ? Visibility.Visible : Visibility.Collapsed; } }
        public string BackButtonLabel { get { return IsReady ? GuiClientControl.StringResources.GetText(WorkflowType.Service,  ControlElementType.Back) : GuiClientControl.StringResources.GetText(WorkflowType.Service,  ControlElementType.Cancel); } }
        /// <summary>
        /// With no log names, the label is the Resume text when not paused and the Ok text when
        /// paused. Once any log name exists, it is the download-logs text.
        /// </summary>
        public string NextButtonLabel { get { return (m_LogNames.Count == 0 ? (!m_IsPaused ? GuiClientControl.StringResources.GetWorkflowText(WorkflowType.QuickCheckup, ScreenType.ContinueScreen, ButtonType.Resume) : GuiClientControl.StringResources.GetWorkflowText(WorkflowType.QuickCheckup, ScreenType.ContinueScreen, ButtonType.Ok)) : GuiClientControl.StringResources.GetText(WorkflowType.Service,  ControlElementType.downloadLogs)); } }

        public bool IsPaused
        {
            get
            {
                return m_IsPaused;
            }
            set
            {

                // Only a real change of state touches the timing. Pausing notes the time and stops
                // the progress timer, which relies on BeginRun having created it. Resuming adds
                // the pause length to m_PausedTotal; for example, a pause from 10:00:00 to
                // 10:00:45 adds 45 seconds. Resuming restarts the timer only if it still exists.
                if (value && !m_IsPaused)
                {
                    m_PauseStartTime = DateTime.Now;
                    m_ProgressTimer.Stop();
                }
                else if (!value && m_IsPaused)
                {
                    m_PausedTotal += DateTime.Now.Subtract(m_PauseStartTime);
                    if (m_ProgressTimer != null) m_ProgressTimer.Start();
                }

                m_IsPaused = value;
                NotifyPropertyChanged("IsPaused");
                NotifyPropertyChanged("IsReady");
                NotifyPropertyChanged("DrawerEnabled");
                NotifyPropertyChanged("NextButtonLabel");
            }
        }

        public Visibility ProgressBarVisible
        {
            get
            {
                return m_ProgressBarVisible;
            }
            set
            {

                // ProgressMessage and ProgressIndeterminate depend on visibility, so they are
                // re-notified here.
                m_ProgressBarVisible = value;
                NotifyPropertyChanged("ProgressBarVisible");
                NotifyPropertyChanged("ProgressMessage");
                NotifyPropertyChanged("ProgressIndeterminate");
            }
        }

        public bool ProgressIndeterminate
        {
            get
            {
                // A zero estimate, for example when the group has no script files or they all
                // report zero seconds, makes the bar indeterminate.
                return m_EstimatedProcessTime.TotalSeconds == 0;
            }
        }

        public int ProgressBarMaximum
        {
            get
            {
                // Whole seconds of the estimate, truncated; 90.9 seconds gives a maximum of 90.
                return (int)m_EstimatedProcessTime.TotalSeconds;
            }
        }

        public int ProgressBarValue
        {
            get
            {
                // A default start time means no run has begun, so the bar stays at 0.
                if (m_RunStartTime == default(DateTime))
                {
                    return 0;
                }
                else
                {
                    // Active seconds plus one. For example, a start at 10:00:00 with 20 seconds
                    // paused, read at 10:01:05, gives 65 − 20 = 45, so 46.
                    return ((int)DateTime.Now.Subtract(m_RunStartTime).Subtract(m_PausedTotal).TotalSeconds) + 1;
                }
            }
        }

        public string ProgressMessage
        {
            get
            {
                // Before a run, it shows the label plus the estimate, e.g. 5400 seconds as
                // "1:30:00". During a run, it shows the estimate minus the active elapsed time,
                // e.g. 10 minutes minus 4 gives "0:06:00".
                if (ProgressBarVisible == Visibility.Hidden)
                {
                    if (m_EstimatedProcessTime.TotalSeconds > 0)
                    {
                        return GuiClientControl.StringResources.GetText(WorkflowType.Service,  ControlElementType.progressMessage) + " " + m_EstimatedProcessTime.ToString(@"h\:mm\:ss");
                    }
                    else
                    {
                        return string.Empty;
                    }
                }
                else
                {
                    TimeSpan ProcessTime = DateTime.Now.Subtract(m_RunStartTime).Subtract(m_PausedTotal);
                    TimeSpan RemainingTime = m_EstimatedProcessTime.Subtract(ProcessTime);

                    if (RemainingTime.TotalSeconds > 0)
                    {
                        return RemainingTime.ToString(@"h\:mm\:ss");
                    }
                    else
                    {
                        RemainingTime.Negate();
                        return RemainingTime.ToString(@"h\:mm\:ss");
                    }
                }
            }
        }

        public string NameLabel { get { return GuiClientControl.StringResources.GetText(WorkflowType.Service,  ControlElementType.Name); } }
        public string TypeLabel { get { return GuiClientControl.StringResources.GetText(WorkflowType.Service,  ControlElementType.Type); } }

        public void ReadParameters()
        {
            // The collection is replaced only when the database returns an array; a null result
            // keeps the previous parameters. Both notifications are needed because the instance
            // changes.
            TalviTo.Gen3.Instrument.ScriptParameter[] ScriptGroupParameters = m_GuiClientControl.DBProvider.GetScriptGroupParameters(m_ScriptGroup);
            if (ScriptGroupParameters != null)
                m_WorkflowParameters = new ObservableCollection<TalviTo.Gen3.Instrument.ScriptParameter>(ScriptGroupParameters.ToList());

            NotifyPropertyChanged("ParamsVisible");
            NotifyPropertyChanged("WorkflowParameters");
        }

        /// <summary>
        /// Sums each script file's process time and multiplies by the run count. For example, files
        /// of 120 and 300 seconds with 3 runs give 1260 seconds, shown as 0:21:00.
        /// </summary>
        public void EstimateRunTime()
        {
            int totalSeconds = 0;
            ScriptFile [] scriptFiles = m_GuiClientControl.DBProvider.GetScriptFilesByGroups(ScriptGroup);
            foreach (ScriptFile varScriptFile in scriptFiles)
            {
                totalSeconds += varScriptFile.ProcessTimeInSeconds * m_NumberOfRuns;
            }
            m_EstimatedProcessTime = new TimeSpan(0, 0, totalSeconds);
            NotifyPropertyChanged("ProgressMessage");
        }

        /// <summary>
        /// Checks volumes, sets up timing and the progress timer, subscribes to events, updates
        /// status, copies parameters and asks the provider to start the run. Any exception along
        /// the way sets the error status, raises WorkflowError with the full exception text and
        /// cleans up.
        /// </summary>
        public void BeginRun(System.Windows.Threading.Dispatcher UiDispatcher)
        {
            try
            {
                //Check to make sure reagent volume does not go below minimum
                if (m_ScriptGroup.BottleMetaData.Count > 0)
                {
                    // Required volume is the group's per-run amount for that bottle type times the
                    // run count. For example, 2.5 per run with 4 runs needs 10, which fails
                    // against 8 left. The early return happens before any timer or subscription
                    // exists. The error status is set only when WorkflowError has a subscriber.
                    foreach (BottleMonitor varBottleMonitor in GuiClientControl.BottleMonitorList)
                    {
                        float requiredVolume = m_ScriptGroup.BottleMetaData[varBottleMonitor.BottleTypeInfo.Type] * m_NumberOfRuns;
                        if (requiredVolume > varBottleMonitor.VolumeLeft)
                        {
                            string messageStr = string.Empty;
                            // Only the RCC bottle type gets its own message; every other type
                            // shares the clean-volume message.
                            if (varBottleMonitor.BottleTypeInfo.Type == BottleClassType.RCC)
                                messageStr = GuiClientControl.StringResources.GetText(WorkflowType.Core, ((int)MessageID.Error_rccVolumeRun).ToString());
                            else
                                messageStr = GuiClientControl.StringResources.GetText(WorkflowType.Core, ((int)MessageID.Error_cleanVolumeRun).ToString());

                            if (WorkflowError != null)
                            {
                                State = GuiClientControl.StringResources.GetText(WorkflowType.Core, ((int)MessageID.Running_Status_Error).ToString());
                                WorkflowError(messageStr);
                            }
                            return;
                        }
                    }

                }

                m_RunStartTime = DateTime.Now;
                m_PausedTotal = new TimeSpan();
                // This DispatcherTimer constructor starts the timer right away, ticking every
                // second at DataBind priority on the given dispatcher.
                m_ProgressTimer = new System.Windows.Threading.DispatcherTimer(new TimeSpan(0, 0, 1),
                    System.Windows.Threading.DispatcherPriority.DataBind,
                    m_ProgressTimer_Tick,
                    UiDispatcher);

                ProgressBarVisible = Visibility.Visible;
                // Without this guard, each BeginRun would add the handlers again and every event
                // would be handled once per subscription.
                if (!m_HasSubscribed)
                {
                    m_HasSubscribed = true;
                    m_GuiClientControl.WFProvider.WorkflowClient.ServiceProtocolProgressUpdateReceived += WorkflowClient_ServiceProtocolProgressUpdateReceived;
                    m_GuiClientControl.WFProvider.WorkflowClient.ServiceProtocolCompleteReceived += WorkflowClient_ServiceProtocolCompleteReceived;
                }

                // For example, with 0 runs completed and 3 requested, the suffix reads "(1 of 3)".
                State = GuiClientControl.StringResources.GetText(WorkflowType.Core, ((int)MessageID.Running_Status_Running).ToString()) + "  (" + (m_RunsCompleted + 1).ToString() + " of " + m_NumberOfRuns.ToString() + ")";
                IsPaused = false;
                IsRunning = true;
                m_UiDispatcher = UiDispatcher;
                m_FlowDoc.output.Blocks.Clear();
                m_FlowDoc.UIThread = UiDispatcher;

                 // Stays null when the group has no parameters; otherwise each name and value is
                 // copied into the service's parameter type.
                 TalviTo.Gen3.Services.WorkflowMgr.ScriptParameter[] scriptParameters = null;

                    if (m_WorkflowParameters.Count > 0)
                    {
                        scriptParameters = new TalviTo.Gen3.Services.WorkflowMgr.ScriptParameter[m_WorkflowParameters.Count];

                        for (int cntParam = 0; cntParam < m_WorkflowParameters.Count; cntParam++)
                        {
                            scriptParameters[cntParam] = new TalviTo.Gen3.Services.WorkflowMgr.ScriptParameter();
                            scriptParameters[cntParam].Name = m_WorkflowParameters[cntParam].Name;
                            scriptParameters[cntParam].Value = m_WorkflowParameters[cntParam].Value;
                        } 
                    }

                    m_ScriptRun.Name = m_GuiClientControl.GetNextServiceRunName(Name);
                    m_ScriptRun.User = m_User.Name;
                    // Built once here; Completed starts later runs of the batch with this same
                    // ScriptInfo, so the parameters are fixed for the whole batch.
                    m_ScriptRun.ScriptInfo = new TalviTo.Gen3.Services.WorkflowMgr.Script(ScriptGroup.ID, scriptParameters);
                    // A false return means the start failed; the provider's Error text is reported
                    // and the item goes back to not running.
                    if (!m_GuiClientControl.WFProvider.StartServiceRun(m_ScriptRun))
                    {
                        State = GuiClientControl.StringResources.GetText(WorkflowType.Core, ((int)MessageID.Running_Status_Error).ToString());
                        if (WorkflowError != null) WorkflowError(m_GuiClientControl.WFProvider.Error);
                        AfterWorkflowCleanUp();
                    }

            }
            catch (Exception ex)
            {
                State = GuiClientControl.StringResources.GetText(WorkflowType.Core, ((int)MessageID.Running_Status_Error).ToString());
                if (WorkflowError != null) WorkflowError(ex.ToString());
                AfterWorkflowCleanUp();
            }

            return;
        }

        /// <summary>
        /// Does nothing unless paused. Clearing IsPaused afterwards adds the pause to m_PausedTotal
        /// and restarts the progress timer.
        /// </summary>
        public void ResumeWorkflow()
        {
            if (IsPaused)
            {
                m_GuiClientControl.WFProvider.ResumeServiceRun();
                IsPaused = false;
            }
        }

        /// <summary>
        /// Replaces any earlier notify timer; the constructor starts the new one on m_UiDispatcher,
        /// so BeginRun must have run first. The cancel call runs on a thread-pool task, so this
        /// method returns without waiting for it.
        /// </summary>
        public void AbortWorkflow()
        {
            if (m_NotifyTimer != null) m_NotifyTimer.Stop();
            m_NotifyTimer = new System.Windows.Threading.DispatcherTimer(new TimeSpan(0, 0, 1),
                System.Windows.Threading.DispatcherPriority.ApplicationIdle,
                m_NotifyTimer_Tick,
                m_UiDispatcher);
            m_NotifyTimer.Start();

            State = GuiClientControl.StringResources.GetText(WorkflowType.Core, ((int)MessageID.Running_Status_Aborting).ToString());
            Task.Factory.StartNew(() =>
            {
                m_GuiClientControl.WFProvider.CancelServiceRun();
            });
        }

        /// <summary>
        /// Assigns m_NumberOfRuns directly rather than through the property, so EstimateRunTime is
        /// not called here and the previous estimate is kept. The notifications are raised by hand
        /// instead.
        /// </summary>
        public void Reset()
        {
            State = GuiClientControl.StringResources.GetText(WorkflowType.Core, ((int)MessageID.Running_Status_Idle).ToString());
            m_FlowDoc.output.Blocks.Clear();
            m_NumberOfRuns = 1;
            m_RunsCompleted = 0;
            m_LogNames.Clear();
            NotifyPropertyChanged("NumberOfRuns");
            NotifyPropertyChanged("NumberOfRunsEnabled");
            NotifyPropertyChanged("DownloadLogsVisible");
            NotifyPropertyChanged("NextButtonLabel");

            // Removing the handlers and clearing the flag lets the next BeginRun subscribe again
            // exactly once.
            if (m_HasSubscribed)
            {
                m_GuiClientControl.WFProvider.WorkflowClient.ServiceProtocolProgressUpdateReceived -= WorkflowClient_ServiceProtocolProgressUpdateReceived;
                m_GuiClientControl.WFProvider.WorkflowClient.ServiceProtocolCompleteReceived -= WorkflowClient_ServiceProtocolCompleteReceived;
                m_HasSubscribed = false;
            }

        }

        /// <summary>
        /// The getters compute from the clock, so notifying once a second is enough to refresh the
        /// bar and the remaining time.
        /// </summary>
        private void m_ProgressTimer_Tick(object sender, EventArgs e)
        {
            NotifyPropertyChanged("ProgressMessage");
            NotifyPropertyChanged("ProgressBarValue");
            NotifyPropertyChanged("ProgressBarMaximum");
        }

        private void m_NotifyTimer_Tick(object sender, EventArgs e)
        {
            m_Ticks++;
            m_Dots++;
            // Ticks arrive once a second, so the 31st tick, about 31 seconds after the abort,
            // reports the run as cancelled and cleans up.
            if (m_Ticks > 30)
            {
                State = GuiClientControl.StringResources.GetText(WorkflowType.Core, ((int)MessageID.Running_Status_Cancelled).ToString());
                AfterWorkflowCleanUp();
                return;
            }

            State = GuiClientControl.StringResources.GetText(WorkflowType.Core, ((int)MessageID.Running_Status_Aborting).ToString()) + new string('.', m_Dots);
            if (m_Dots > 5)
            {
                m_Dots = 0;
            }
            return;
        }

        /// <summary>
        /// Dispatcher.Invoke blocks the calling thread until Progress has run on the UI dispatcher
        /// at ApplicationIdle priority.
        /// </summary>
        private void WorkflowClient_ServiceProtocolProgressUpdateReceived(object sender, WorkflowMgrClient.ServiceProtocolProgressUpdateReceivedEventArgs e)
        {
            m_UiDispatcher.Invoke(new WorkflowProgressDelegate(Progress),
                    System.Windows.Threading.DispatcherPriority.ApplicationIdle,
                    e);
        }

        /// <summary>
        /// Runs Completed synchronously on the UI dispatcher, in the same way as the progress
        /// handler.
        /// </summary>
        private void WorkflowClient_ServiceProtocolCompleteReceived(object sender, WorkflowMgrClient.ServiceProtocolCompleteReceivedEventArgs e)
        {
            m_UiDispatcher.Invoke(new WorkflowCompletedDelegate(Completed),
                System.Windows.Threading.DispatcherPriority.ApplicationIdle,
                e);
        }

        private void AfterWorkflowCleanUp()
        {
            // Both timers are stopped and dropped before IsPaused is cleared. Because the timer is
            // already null, the IsPaused setter's null check keeps it from restarting the progress
            // timer.
            if (m_NotifyTimer != null)
            {
                if (m_NotifyTimer.IsEnabled) m_NotifyTimer.Stop();
                m_NotifyTimer = null;
            }

            if (m_ProgressTimer != null)
            {
                if (m_ProgressTimer.IsEnabled) m_ProgressTimer.Stop();
                m_ProgressTimer = null;
            }

            IsPaused = false;
            IsRunning = false;
            ProgressBarVisible = Visibility.Hidden;
            NotifyPropertyChanged("NextButtonLabel");
        }

        private void Progress(WorkflowMgrClient.ServiceProtocolProgressUpdateReceivedEventArgs e)
        {
            // An update without event data is ignored.
            EventDataType[] eventData = e.eventData;
            if (eventData == null) return;

            foreach (EventDataType eventDatum in eventData)
            {
                switch (eventDatum.EventResult)
                {
                    // Warnings and command-running updates are skipped. A pause writes the
                    // message, logs it and sets IsPaused. Errors and every other result are
                    // written and logged with the RunWarning message type.
                    case ResultType.RunWarning:
                    case ResultType.CommandRunning: continue;
                    case ResultType.ProtocolPaused:
                        m_FlowDoc.OutputActivityMessage(eventDatum.EventMessage, eventDatum.Highlight);
                        m_GuiClientControl.Log.LogMessage(MessageType.RunWarning, eventDatum.EventMessage);
                        IsPaused = true;
                        break;
                    case ResultType.RunError:
                    default:
                        m_FlowDoc.OutputActivityMessage(eventDatum.EventMessage, eventDatum.Highlight);
                        m_GuiClientControl.Log.LogMessage(MessageType.RunWarning, eventDatum.EventMessage);
                        break;
                }
            }
        }

        private void Completed(WorkflowMgrClient.ServiceProtocolCompleteReceivedEventArgs e)
        {
            // The run name is recorded first, whatever the result, which is what makes the
            // download-logs option appear.
            m_LogNames.Add(e.eventData.RunName);

            switch (e.eventData.EventResult)
            {
                case ResultType.RunAborted:
                    m_FlowDoc.OutputActivityMessage(e.eventData.EventMessage, e.eventData.Highlight);
                    AfterWorkflowCleanUp();
                    State = GuiClientControl.StringResources.GetText(WorkflowType.Core, ((int)MessageID.Running_Status_Cancelled).ToString());
                    break;

                case ResultType.RunError:
                case ResultType.RunWarning:
                    m_FlowDoc.OutputActivityMessage(e.eventData.EventMessage, e.eventData.Highlight);
                    AfterWorkflowCleanUp();
                    State = GuiClientControl.StringResources.GetText(WorkflowType.Core, ((int)MessageID.Running_Status_Error).ToString());
                    break;

                // For example, with 3 runs requested, the first success makes the count 1, which
                // is not 3, so the next run starts and shows "(2 of 3)". The third success reaches
                // 3 and finishes the batch as completed.
                case ResultType.ActivitySucceeded:
                    m_RunsCompleted++;
                    if (m_RunsCompleted == m_NumberOfRuns)
                    {
                        m_FlowDoc.OutputActivityMessage(e.eventData.EventMessage, e.eventData.Highlight);
                        AfterWorkflowCleanUp();
                        State = GuiClientControl.StringResources.GetText(WorkflowType.Core, ((int)MessageID.Running_Status_Completed).ToString());
                    }
                    else
                    {
                        IsPaused = false;
                        IsRunning = true;
                        State = GuiClientControl.StringResources.GetText(WorkflowType.Core, ((int)MessageID.Running_Status_Running).ToString()) + "  (" + (m_RunsCompleted + 1).ToString() + " of " + m_NumberOfRuns.ToString() + ")";
                        m_ScriptRun.Name = m_GuiClientControl.GetNextServiceRunName(Name);
                        // The next start runs on a background task. A failure is sent back to the
                        // UI dispatcher with BeginInvoke, which does not wait, to report the error
                        // and clean up.
                        Task.Factory.StartNew(() =>
                        {
                            if (!m_GuiClientControl.WFProvider.StartServiceRun(m_ScriptRun))
                            {
                                m_UiDispatcher.BeginInvoke(new Action(() =>
                                {
                                    State = GuiClientControl.StringResources.GetText(WorkflowType.Core, ((int)MessageID.Running_Status_Error).ToString());
                                    if (WorkflowError != null) WorkflowError(m_GuiClientControl.WFProvider.Error);
                                    AfterWorkflowCleanUp();
                                }));
                            }
                        });
                    }
                    break;
                // Pauses are handled by Progress, so these results change nothing here.
                case ResultType.ProtocolPaused:
                case ResultType.CommandRunning:
                default:
                    break;
                    

            }

        }

        #region static members
        /// <summary>
        /// The only way to construct an item, because the constructor is private.
        /// </summary>
        public static ServiceWorkflowItem Create(ScriptGroup ScriptGroup, ScriptTypeInfo ScriptType, UserAccount User)
        {
            ServiceWorkflowItem item = new ServiceWorkflowItem(ScriptGroup, ScriptType, User);
            return item;
        }

    #endregion static members
    }
}
