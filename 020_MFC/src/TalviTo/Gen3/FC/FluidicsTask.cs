/*
 * Tracks one asynchronous fluidics run at a time and turns workflow outcomes into progress and
 * completion callbacks. Prepare creates an AsyncOperation and a cancellation source, and while
 * that operation exists the task counts as active, so a second Prepare fails. ReportProgress and
 * ReportCompletion deliver their reports through that operation to the synchronization context
 * that was current when Prepare ran, or straight to the callbacks when no operation exists.
 * ReportCompletion clears the operation, which ends the active state. The owner sets the callbacks
 * and the Logger.
 */
using System;
using System.Activities;
using System.Threading;
using System.ComponentModel;
using EvnoLiaActivities;
using TalviTo.Gen3.Core;

namespace TalviTo.Gen3.FC
{
    public class FluidicsTask
    {
        /// <summary>
        /// Set only when Prepare refuses because a run is already active.
        /// </summary>
        string m_Error;
        #region Methods

        public FluidicsTask()
        {

            m_OnProgressCallback = null;
            m_OnCompletedCallback = null;
            m_AsyncOp = null;
            m_CancellationTokenSource = null;
        }

        public string Error
        {
            get { return m_Error; }
        }

        public Logger Logger
        {
            get { return m_Logger; }
            set
            {
                m_Logger = value;
            }
        }

        // Prepare for the asynchronous call.
        // manage task ownership and handle thread-safe operations.
        // client application must use this check to ensure it is not in the state of background worker that's currently executing
        public bool Prepare()
        {
            // be sure no other thread has started execution
            if (IsTaskActive())
            {
                m_Error = string.Format("Fluidics task is busy.");
                return false;
            }

            // Attach a new unique identify for the fluidics task to see that its behaving as 1 task ...
            Guid taskId = Guid.NewGuid();
            // CreateOperation captures the current SynchronizationContext, so later posts are
            // delivered through the context of the thread that called Prepare.
            m_AsyncOp = AsyncOperationManager.CreateOperation(taskId);
            // A fresh source for each run. Cancelling it is how ReportCompletionState tells a user
            // abort apart from other Canceled states.
            m_CancellationTokenSource = new CancellationTokenSource();
            return true;
        }

        // Determine if a task is still executing. 
        // Returns true if still executing.
        public bool IsTaskActive()
        {
            // Activity is judged only by the operation field, which ReportCompletion clears.
            if (m_AsyncOp == null)
                return false;

            return true;
        }

        public bool IsCancelled()
        {
            // Before the first Prepare, or after the owner clears the source, this reports not
            // cancelled.
            if (m_CancellationTokenSource == null)
                return false;

            return m_CancellationTokenSource.Token.IsCancellationRequested;
        }

        /// <summary>
        /// Maps the workflow's final state to a message type, an error and a cancelled flag, then
        /// reports completion after the try block, even if logging inside it throws.
        /// </summary>
        public void ReportCompletionState(Exception ex, ActivityInstanceState activityState, string run, string protocol, FailTestExtension FailTest)
        {
            string method = "FluidicsTask.ReportCompletionState";
            string log = "";
            string message = "";
            MessageType type = MessageType.Success;
	            bool cancelled = false;
	            Exception exception = null;
            try
            {
                message = string.Format("{0} completed.", protocol);
                log = string.Format("Run {0} completed with {1}.", run, activityState);
                m_Logger.LogMessage(MessageType.Event, log, method);
                // Canceled is taken as cancelled only when the token was cancelled, which means a
                // user abort. Example: the state is Canceled, the token is not cancelled and ex is
                // null, so the type becomes Critical, cancelled stays false and the error is a new
                // Exception("Run R1 completed with Canceled.").
                if (activityState == ActivityInstanceState.Canceled)
                {
                    type = MessageType.Canceled;
                    cancelled = IsCancelled();
                    message = string.Format("{0} was cancelled.", run);
                    if (!cancelled)
                    {
                        // if we've been fooled by activity engine, return a faulted result.
                        type = MessageType.Critical;
                        exception = ex;
                        if (exception == null)
                            exception = new Exception(log);
                    }
                }
                else if (activityState == ActivityInstanceState.Faulted)
                {
                    type = MessageType.Critical;
                    exception = new Exception(log);
                    message = string.Format("{0} faulted and did not complete.", run);
                }
                else if ((FailTest != null) && FailTest.TestFailed)
                {
                    type = MessageType.Warning;
                    message = FailTest.Message;
                    log = string.Format("Run {0} completed with FailTest: {1}.", run, FailTest.ToString());
                    m_Logger.LogMessage(type, log, method);
                }
                else
                {
                    type = MessageType.Success;
                    cancelled = false;
                    message = string.Format("{0} successfully completed.", run);
                }

                log = string.Format("Posting completed event for run {0}.", run);
                m_Logger.LogMessage(MessageType.Event, log, method);
            }
            catch (Exception workflowException)
            {
                m_Logger.LogMessage(MessageType.Critical, workflowException.ToString());
            }

            FluidicsState state = new FluidicsState(run, message, type, FailTest);
            // Completion is still posted after a failure in the try block, so the task's operation
            // is cleared and the task is released.
            AsyncCompletedEventArgs completedArgs = new AsyncCompletedEventArgs(exception, cancelled, state);
            ReportCompletion(completedArgs);
        }

        /// <summary>
        /// A pause goes out as a progress report with percentage 0 and type Pause, and the task
        /// stays active.
        /// </summary>
        public void ReportPauseState(string run, string protocol, FailTestExtension FailTest)
        {
            string log = "";
            log = string.Format("Run {0} paused with FailTest={1}.", run, (FailTest).ToString());
            m_Logger.LogMessage(MessageType.Event, log);
            FluidicsState state = new FluidicsState(run, FailTest.Message, MessageType.Pause, FailTest);
            ProgressChangedEventArgs progressArgs = new ProgressChangedEventArgs(0, state);
            ReportProgress(progressArgs);
        }

        public void ReportProgress(object state)
        {
            ProgressChangedEventArgs e = state as ProgressChangedEventArgs;
            // After completion the operation is gone, so reports are delivered synchronously on
            // the caller's thread.
            if (m_AsyncOp != null)
                m_AsyncOp.Post(m_OnProgressCallback, e);
            else
                m_OnProgressCallback(e);
        }

        public void ReportCompletion(object state)
        {
            AsyncCompletedEventArgs e = state as AsyncCompletedEventArgs;
            // A local copy lets the field be cleared before posting. Clearing it frees the task
            // for the next Prepare, and PostOperationCompleted ends the operation, which then
            // accepts no further posts.
            AsyncOperation op = m_AsyncOp;
            if (op != null)
            {
                m_AsyncOp = null;
                op.PostOperationCompleted(m_OnCompletedCallback, e);
            }
            else
                m_OnCompletedCallback(e);
        }
        #endregion

        #region Data members

        /// <summary>
        /// Public so the controller can cancel it during a run and clear it after completion.
        /// </summary>
        public CancellationTokenSource m_CancellationTokenSource;

        /// <summary>
        /// Set by the owner before any report is made; invoked with ProgressChangedEventArgs or
        /// AsyncCompletedEventArgs respectively.
        /// </summary>
        public SendOrPostCallback m_OnProgressCallback;
        public SendOrPostCallback m_OnCompletedCallback;
        public AsyncOperation m_AsyncOp;

        private Logger m_Logger;
        #endregion
    }
}
