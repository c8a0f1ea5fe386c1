/*
 * Runs fluidics protocols as workflows and passes their progress, pauses and completion on to
 * subscribers as events. Initialize wires FluidicsTask's callbacks to this class's event-raising
 * methods and keeps the system controller. FluidicsAsync then claims the task, launches the
 * workflow through WorkflowManager with delegates that route engine events back into the task, and
 * posts a started report. Results arrive later, when the engine's delegates call the task's report
 * methods, which post to FluidicsProgressChanged and FluidicsCompleted. Cancel, Resume and Pause
 * act on the running workflow and on the shared task state.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.ComponentModel;
using System.IO;
using System.Diagnostics;
using System.Activities;
using TalviTo.Gen3.Core;
using EvnoLiaActivities;

namespace TalviTo.Gen3.FC
{
    public class MFCController : IDisposable
    {
        /// <summary>
        /// One manager is reused for every run, and StartWorkflow replaces its delegates each time.
        /// </summary>
        internal WorkflowManager Workflows = new WorkflowManager();

        public MFCController()
        {
            m_FluidicsTask = new FluidicsTask();
        }

        public string Error
        {
            get { return m_Error; }
        }
        private string m_Error;

        /// <summary>
        /// True from a successful Prepare until the completion report clears the task's operation.
        /// </summary>
        public bool IsBusy
        {
            get { return m_FluidicsTask.IsTaskActive(); }
        }

        public Logger Logger
        {
            get { return m_Logger; }
            set
            {
                m_Logger = value;

                // Passed on so that the task's completion and pause logging go to the same logger.
                if (m_FluidicsTask != null)
                    m_FluidicsTask.Logger = m_Logger;
            }
        }

        #region IDisTask method and data member

        /// <summary>
        /// Only sets the disposed flag on the first call; repeated calls do nothing.
        /// </summary>
        protected virtual void Dispose(bool isDisposing)
        {
            if (!m_IsDisposed)
            {
                m_IsDisposed = true;
            }
        }

        /// <summary>
        /// Frees the object before it is completely destroyed.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private bool m_IsDisposed;

        #endregion

        internal void LogMessage(MessageType type, string msg)
        {
            // Logging is optional and its failures are swallowed, so a logger problem never
            // changes a controller result.
            if (m_Logger == null)
                return;

            try { m_Logger.LogMessage(type, msg); }
            catch (Exception) { }
        }

        // FluidicsTask mindset:  The Task class does a lot of work behind the scenes.
        // This class monitors for user abort and task completion.

        #region FluidicsTask registered callback methods

        void PauseWorkflow(string run, string protocol, FailTestExtension FailTest)
        {
            // Called by the engine when a fail test pauses the run; the pause reaches subscribers
            // as a progress report, not as a completion.
            m_FluidicsTask.ReportPauseState(run, protocol, FailTest);
        }
        void ProgressWorkflow(string message, bool highlight)
        {
            // Activity messages carry no run name and no fail test; the highlight flag is kept so
            // subscribers can emphasise the line.
            FluidicsState state = new FluidicsState(message, highlight, MessageType.Event, null);
            ProgressChangedEventArgs progressArgs = new ProgressChangedEventArgs(0, state);
            m_FluidicsTask.ReportProgress(progressArgs);
        }
        void StatusWorkFlow(string message)
        {
        }

        void EndWorkflow(ActivityInstanceState e, string run, string protocol, FailTestExtension FailTest)
        {
            string msg = string.Format("Enter: run={0}, state={1}", run, e);
            LogMessage(MessageType.Event, msg);
            // No exception is passed, so any error in the completion args comes only from
            // ReportCompletionState's own cancel and fault rules.
            m_FluidicsTask.ReportCompletionState(null, e, run, protocol, FailTest);
        }
        void FaultedWorkflow(DateTime EventTime, string Message, string FaultSource, string FaultSourceName, string StackTrace)
        {
            // The time is shown on a local 12-hour clock with milliseconds, for example
            // 02:05:09.120 PM.
            string faultmsg = string.Format("Workflow Fault:\n \tTime={0},\n \tMessage={1},\n \tFaultSource={2},\n \tFault Source Name={3}\n ", EventTime.ToLocalTime().ToString("hh:mm:ss.fff tt"), Message, FaultSource, FaultSourceName);
            LogMessage(MessageType.Critical, faultmsg);
	        // The fault reaches subscribers as a highlighted Warning progress report; this method
	        // does not end the task.
	        m_FluidicsTask.ReportProgress(new ProgressChangedEventArgs(0, new FluidicsState(Message, true, MessageType.Warning, null)));
        }
        void IdleWorkflow(string run, string protocol)
        {
            string msg = string.Format("Enter: run={0}", run);
            LogMessage(MessageType.Event, msg);
            FluidicsState state = new FluidicsState();
            ProgressChangedEventArgs progressArgs = new ProgressChangedEventArgs(0, state);
            m_FluidicsTask.ReportProgress(progressArgs);
        }
        #endregion

        MessageType StartWorkflow(string run, string protocol, WorkflowParameters parameters)
        {
            string msg = "";
            msg = string.Format("Enter: run={0}", run);
            LogMessage(MessageType.Event, msg);
            if (parameters != null)
            {
                // Parameters are logged through their ToString.
                msg = parameters.ToString();
                LogMessage(MessageType.Event, msg);
            }

            try
            {
                // initialize the Workflow properties.
                FileInfo file = new FileInfo(protocol);
                NanoTrackingService trackingService = new NanoTrackingService();
                // Workflow arguments go in this order: the protocol file, then the parameters and
                // the system library when each is present.
                List<object> args = new List<object>();
                args.Add(file);

                if (parameters != null)
                    args.Add(parameters);

                if( m_System != null )
                    args.Add(m_System.SystemLibrary);
                
                Workflows.ServiceLogger = Logger;
                // The lambdas capture run and protocol, so engine callbacks, which do not carry
                // them, still report against this run.
                Workflows.WorkflowCompletedDelegate = (e, FailTest) => EndWorkflow(e, run, protocol, FailTest); 
                Workflows.ActivityMessageDelegate = (Message, Highlight) => ProgressWorkflow(Message, Highlight);
                Workflows.WorkflowFaultedDelegate = (EventTime, Message, FaultSource, FaultSourceName, StackTrace) => FaultedWorkflow(EventTime, Message, FaultSource, FaultSourceName, StackTrace);
                Workflows.HardwareStatusDelegate = (message) => StatusWorkFlow(message);
                Workflows.FailTestPauseDelegate = (FailTest) => PauseWorkflow(run, protocol, FailTest);
                Workflows.FailLaneDelegate = (Lane) => { };
                // Success here only means the launch call did not throw; the run's outcome comes
                // back later through WorkflowCompletedDelegate.
                Workflows.LaunchWorkflow(file.FullName, trackingService, args);

                return MessageType.Success;
            }
            catch (Exception e)
            {
                // The full exception text becomes Error, and the caller gets Critical.
                m_Error = e.ToString();
                LogMessage(MessageType.Critical, m_Error);
                return MessageType.Critical;
            }
        }

        TalviTo.Gen3.CC.ISystemController m_System;
        public bool Initialize(TalviTo.Gen3.CC.ISystemController system)
        {
            string msg = "Enter";
            LogMessage(MessageType.Event, msg);
            try
            {
                // Must run before FluidicsAsync, because the task's reports invoke these
                // callbacks; if wiring throws, the system is not stored and false is returned.
                InitializeCallbacks();
                m_System = system;

                return true;
            }
            catch (Exception e)
            {
                m_Error = e.ToString();
                LogMessage(MessageType.Critical, m_Error);
                return false;
            }
        }

        FluidicsTask m_FluidicsTask;

        void InitializeCallbacks()
        {
            string msg = "Enter";
            LogMessage(MessageType.Event, msg);

            // Each callback raises one of this class's public events, through the captured context
            // when the task posts it.
            m_FluidicsTask.m_OnProgressCallback = new SendOrPostCallback(FluidicsAsyncReportProgress);
            m_FluidicsTask.m_OnCompletedCallback = new SendOrPostCallback(FluidicsAsyncReportCompletion);
        }

        public MessageType FluidicsAsync(string run, string protocol, WorkflowParameters parameters)
        {
            string msg = string.Format("Enter: run={0}", run);
            LogMessage(MessageType.Event, msg);
            MessageType code = MessageType.Success;
            try
            {
                // prepare for the asynchronous call 
                if (!m_FluidicsTask.Prepare())
                {
                    m_Error = m_FluidicsTask.Error;
                    LogMessage(MessageType.Warning, m_Error);
                    return MessageType.Warning;
                }

                code = StartWorkflow(run, protocol, parameters);
                // A launch failure returns Critical without posting the started report.
                if (code != MessageType.Success)
                    return code;

                msg = string.Format("Run {0} protocol {1} started.", run, Path.GetFileName(protocol));
                LogMessage(MessageType.Event, msg);

                // The started report reuses the log text, for example "Run R1 protocol p.xaml
                // started.", which shows only the file name of the protocol path.
                FluidicsState state = new FluidicsState(run, msg, MessageType.Event, null);
                ProgressChangedEventArgs progressArgs = new ProgressChangedEventArgs(0, state);
                m_FluidicsTask.ReportProgress(progressArgs);

                return MessageType.Success;
            }
            catch (Exception e)
            {
                m_Error = e.ToString();
                LogMessage(MessageType.Critical, m_Error);
                return MessageType.Critical;
            }
        }

        public void FluidicsAsyncCancel()
        {
            string msg = string.Format("Enter");
            // With no active run there is nothing to cancel, so this only logs.
            if (!m_FluidicsTask.IsTaskActive())
            {
                msg = string.Format("Task is no longer active.");
                LogMessage(MessageType.Event, msg);
                return;
            }

            try
            {
                // The token is cancelled before the abort, so when the engine reports Canceled,
                // ReportCompletionState sees a user abort and reports Canceled rather than
                // Critical.
                m_FluidicsTask.m_CancellationTokenSource.Cancel();
                msg = string.Format("User abort is {0}.", m_FluidicsTask.m_CancellationTokenSource.IsCancellationRequested);
                LogMessage(MessageType.Event, msg);

                Workflows.AbortWorkflow();
            }
            catch (Exception e)
            {
                m_Error = e.ToString();
                LogMessage(MessageType.Critical, m_Error);
            }
        }

        public bool FluidicsAsyncResume()
        {
            string msg = string.Format("Enter");
            LogMessage(MessageType.Event, msg);

            // If we failed on a test, then we are paused. 
            // Let the workflow engine know so we can continue.
            FluidicsState state = new FluidicsState();
            ProgressChangedEventArgs progressArgs = new ProgressChangedEventArgs(0, state);
            try
            {
                string token = "FailTest";
                // The "FailTest" token names what the engine resumes; the Resume report is sent
                // only if this call does not throw.
                Workflows.ResumeWorkflow(token);

                // UserState is the same object that was created above, so setting its fields
                // changes what gets posted.
                state = (FluidicsState)progressArgs.UserState;
                state.Type = MessageType.Resume;
                state.Message = string.Format("Protocol is resumed.");
                LogMessage(state.Type, state.Message);
                m_FluidicsTask.ReportProgress(progressArgs);
                return true;
            }
            catch (Exception e)
            {
                m_Error = e.ToString();
                LogMessage(MessageType.Critical, m_Error);
                return false;
            }
        }

        public bool FluidicsAsyncPause()
        {
            string msg = string.Format("Enter");
            LogMessage(MessageType.Event, msg);

            // If we failed on a test, then we are paused. 
            // But we can pause at any time now.
            FluidicsState state = new FluidicsState();
            ProgressChangedEventArgs progressArgs = new ProgressChangedEventArgs(0, state);
            try
            {
                // Only a Pause progress report with a fixed message is posted.
                state = (FluidicsState)progressArgs.UserState;
                state.Type = MessageType.Pause;
                state.Message = string.Format("Protocol is paused.");
                LogMessage(state.Type, state.Message);
                m_FluidicsTask.ReportProgress(progressArgs);
                return true;
            }
            catch (TimeoutException e)
            {
                m_Error = e.ToString();
                LogMessage(MessageType.Critical, m_Error);
                return false;
            }
        }

        public event AsyncCompletedEventHandler FluidicsCompleted;

        private void FluidicsAsyncReportCompletion(object state)
        {
            // The cancellation source is cleared after the event is raised, so IsCancelled reads
            // false until the next Prepare.
            AsyncCompletedEventArgs e = state as AsyncCompletedEventArgs;
            if (FluidicsCompleted != null)
                FluidicsCompleted(this, e);

            // We're done with this task.
            m_FluidicsTask.m_CancellationTokenSource = null;
        }

        public event ProgressChangedEventHandler FluidicsProgressChanged;

        private void FluidicsAsyncReportProgress(object state)
        {
            // Handlers receive the ProgressChangedEventArgs, whose UserState is a FluidicsState.
            ProgressChangedEventArgs e = state as ProgressChangedEventArgs;
            if (FluidicsProgressChanged != null)
                FluidicsProgressChanged(this, e);
        }

        private Logger m_Logger;
    }
}
