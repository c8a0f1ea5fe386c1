using System;
using System.ComponentModel;
using System.Threading;

namespace TalviTo.DigitalAnalyzer.SC2
{
    /// <summary>
    /// A helper to track the state of an asynchronous task.
    /// </summary>
    internal abstract class NanoAsyncTask
    {
        #region Members

        /// <summary>
        /// Used to post a completion event on the UI thread.
        /// </summary>
        internal SendOrPostCallback m_OnReportCompletion;

        /// <summary>
        /// Used to post a status info event on the UI thread.
        /// </summary>
        internal SendOrPostCallback m_OnReportInfo;

        /// <summary>
        /// Used to post a ProgressChanged event on the UI thread.
        /// </summary>
        internal SendOrPostCallback m_OnReportProgress;

        /// <summary>
        /// The current asynchronous operation.
        /// </summary>
        protected AsyncOperation m_AsyncOp;

        /// <summary>
        /// Indicates user has requested cancellation.
        /// </summary>
        internal bool m_CancellationPending;

        #endregion Members

        #region Methods

        /// <summary>
        /// True from StartTask until ReportCompletion clears m_AsyncOp, so m_AsyncOp is the only
        /// state behind it.
        /// </summary>
        internal bool IsActive
        {
            get { return (m_AsyncOp != null); }
        }

        abstract internal void ResetState();

        internal void ReportCompletion(AsyncCompletedEventArgs acea)
        {
            // The field is read once into a local so it can be cleared before posting; a second
            // ReportCompletion then sees null and does nothing, so completion is posted at most
            // once per StartTask.
            AsyncOperation asyncOp = m_AsyncOp;
            if (asyncOp != null)
            {
                // mark the task as safe to start asynchronous execution again

                m_AsyncOp = null;

                // raise the completed event
                asyncOp.PostOperationCompleted(m_OnReportCompletion, acea);
            }
        }

        internal void ReportInfo(NanoStatusInfo info)
        {
            NanoStatusInfo samplestatus = new NanoStatusInfo(info);

            ReportInfoCore(samplestatus);
        }

        internal void ReportInfo(string sName, string sValue)
        {
            NanoStatusInfo samplestatus = new NanoStatusInfo(sName, sValue);
            ReportInfoCore(samplestatus);
        }

        /// <summary>
        /// With no active operation the info callback runs on the calling thread, so m_OnReportInfo
        /// must be set even when no task is running.
        /// </summary>
        private void ReportInfoCore(NanoStatusInfo info)
        {
            StatusInfoChangedEventArgs siea = new StatusInfoChangedEventArgs(info);
            // If the async op is active, post the info event through it
            if (m_AsyncOp != null)
            {
                // Post marshals onto the synchronization context captured when StartTask ran.
                m_AsyncOp.Post(m_OnReportInfo, siea);
            }
            else
            {
                // raise the info event directly
                m_OnReportInfo(siea);
            }
        }

        internal void StartTask()
        {
            Guid guid = Guid.NewGuid();
            // CreateOperation captures the current thread's synchronization context, so StartTask
            // must be called on the UI thread. Calling it again replaces the operation without
            // completing the old one.
            m_AsyncOp = AsyncOperationManager.CreateOperation(guid);
        }

        #endregion Methods
    }
}
