/*
 * Runs the one-time controller initialization on a separate thread and reports its outcome through
 * StartupCompleted. StartupAsync succeeds only once per object: it refuses while startup is
 * running, after initialization, or after any earlier call, even one that failed. The worker turns
 * any Initialize result other than Finished into an error and passes the result itself as the
 * completion UserState.
 */
using System;
using System.ComponentModel;
using System.Threading;

using TalviTo.DigitalAnalyzer.SC2.Constants;


namespace TalviTo.DigitalAnalyzer.SC2
{
    public partial class NanoScanController
    {

        public bool StartupAsync()
        {
            if (StartupTask.IsActive)
            {
                m_Error = "Cannot proceed: Startup already in-progress";
                return false;
            }

            if (m_Controller.IsInitialized)
            {
                m_Error = "Cannot proceed: Startup already completed";
                return false;
            }

            // m_StartupCalled is never cleared in this class, so a failed startup cannot be
            // retried on the same object.
            if (m_StartupCalled)
            {
                m_Error = "Cannot proceed: Startup already called on this object";
                return false;
            }

            StartupTask.StartTask();
            m_StartupCalled = true;

            Thread thread = new Thread(StartupAsyncWorker);
            // Unlike the scan thread, this thread is left as a foreground thread.
            thread.Start();
            return true;
        }

        private void StartupAsyncWorker()
        {
            Exception exception = null;
            NanoScanReasonType reason = m_Controller.Initialize();
            if (reason != NanoScanReasonType.Finished)
            {
                exception = new Exception(m_Controller.Error);
            }
            // Cancelled is always reported as false, whatever StartupAsyncCancel requested.
            AsyncCompletedEventArgs args = new AsyncCompletedEventArgs(exception, false, reason);
            StartupTask.ReportCompletion(args);
        }

        public void StartupAsyncCancel()
        {
            if (StartupTask.IsActive)
            {
                // Only sets a pending flag on the startup task; nothing happens when startup is
                // not active.
                StartupTask.m_CancellationPending = true;
            }
        }


        public event AsyncCompletedEventHandler StartupCompleted;

        protected void StartupAsyncReportCompletion(object state)
        {
            AsyncCompletedEventArgs eargs = state as AsyncCompletedEventArgs;
            OnStartupAsyncCompleted(eargs);
        }

        private void OnStartupAsyncCompleted(AsyncCompletedEventArgs e)
        {
            if (StartupCompleted != null)
            {
                StartupCompleted(this, e);
            }
            StartupTask.ResetState();
        }


        public event ProgressChangedEventHandler StartupProgressChanged;

        protected void StartupAsyncReportProgress(object state)
        {
            ProgressChangedEventArgs e = state as ProgressChangedEventArgs;
            OnStartupAsyncProgressChanged(e);
        }

        private void OnStartupAsyncProgressChanged(ProgressChangedEventArgs e)
        {
            if (StartupProgressChanged != null)
            {
                StartupProgressChanged(this, e);
            }
        }


    } // CLASS


} // NAMESPACE
