/*
 * Tracks startup work as a NanoAsyncTask that posts startup status messages as progress events.
 * Both PostProgress overloads build or clone a NanoStartupStatusInfo for PostProgressCore, which
 * posts only while an operation is active.
 */
using System.ComponentModel;

namespace TalviTo.DigitalAnalyzer.SC2
{
    /// <summary>
    /// A helper to track the state of the startup task.
    /// </summary>
    internal class NanoStartupTask : NanoAsyncTask
    {
        #region Constructors

        internal NanoStartupTask()
        {
            m_OnReportCompletion = null;
            m_OnReportInfo = null;
            m_OnReportProgress = null;

            // The callbacks start null for the owner to assign, and ResetState clears the
            // cancellation flag.
            ResetState();
        }

        #endregion Constructors

        #region Methods

        internal void PostProgress(Constants.NanoStartupStatusType sType, string sMessage)
        {
            NanoStartupStatusInfo info = new NanoStartupStatusInfo(sType, sType.ToString(), sMessage);
            PostProgressCore(info);
        }

        internal void PostProgress(NanoStartupStatusInfo info)
        {
            NanoStartupStatusInfo infoClone = (NanoStartupStatusInfo)info.Clone();
            PostProgressCore(infoClone);
        }

        private void PostProgressCore(NanoStartupStatusInfo info)
        {
            // The progress percentage is fixed at 0; the status info travels as the event's user
            // state.
            ProgressChangedEventArgs pcea = new ProgressChangedEventArgs(0, info);

            // Raise the progress event on the UI thread
            if (m_AsyncOp != null)
            {
                // With no active operation (before StartTask or after ReportCompletion) the
                // progress is dropped, whereas ReportInfo falls back to a direct call.
                m_AsyncOp.Post(m_OnReportProgress, pcea);
            }
        }

        override internal void ResetState()
        {
            m_CancellationPending = false;
        }

        #endregion Methods
    }
}
