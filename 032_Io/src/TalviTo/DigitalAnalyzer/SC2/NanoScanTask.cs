/*
 * Holds the control flags and report hooks for one asynchronous scan. Progress and image updates
 * are posted through the base task's m_AsyncOp, and the pending flags are set from outside and
 * polled by the scanning code. WaitForResume blocks the calling thread until a resume or cancel
 * flag appears. ResetState clears these flags, including the base cancellation flag, and the
 * constructor calls it after nulling every callback.
 */
using System.Threading;
using TalviTo.IO;





namespace TalviTo.DigitalAnalyzer.SC2 {
    internal class NanoScanTask : NanoAsyncTask {
        // This is for internal benefit, we can decide to show images or just scan
        internal bool m_ReportImages = true;
        internal System.Threading.SendOrPostCallback m_OnReportImage = null;

        // Persistent pending actions
        internal bool m_AbortCartridgePending = false;
        internal bool m_Paused = false;
        internal bool m_PausePending = false;
        internal bool m_ResumePending = false;

        internal NanoScanTask() {
            m_OnReportCompletion = null;
            m_OnReportImage = null;
            m_OnReportInfo = null;
            m_OnReportProgress = null;
            ResetState();
            m_ReportImages = true;
        }

        /// <summary>
        /// Progress is dropped when there is no async operation, whereas ReportImage falls back to
        /// a direct call.
        /// </summary>
        internal void ReportProgress(ScanProgressChangedEventArgs spcea) {
            if (m_AsyncOp != null) {
                m_AsyncOp.Post(m_OnReportProgress, spcea);
            }
        }

        internal void ReportImage(NanoImageRef imageRef) {
            ScanImageChangedEventArgs sicea = new ScanImageChangedEventArgs(imageRef);
            if (m_AsyncOp != null) {
                m_AsyncOp.Post(m_OnReportImage, sicea);
            } else {
                m_OnReportImage(sicea);
            }
        }


        internal override void ResetState() {
            m_AbortCartridgePending = false;
            m_CancellationPending = false;
            m_Paused = false;
            m_PausePending = false;
            m_ResumePending = false;
        }

        /// <summary>
        /// Polls every 100 ms and returns the paused time as a multiple of 100. For example, a
        /// resume flagged 250 ms in is seen on the third check, which returns 300. Cancellation
        /// ends the wait but leaves m_CancellationPending set for the caller to see.
        /// </summary>
        internal int WaitForResume() {
            int RESUME_DELAY = 100;
            int sTimeNeeded = 0;    // Time in milliseconds that resume lost for clock accounting

            m_Paused = true;
            m_PausePending = false;
            while (m_Paused) {
                // Wait for the resume message
                System.Threading.Thread.Sleep(RESUME_DELAY);
                sTimeNeeded += RESUME_DELAY;
                if (m_CancellationPending) {
                    m_Paused = false;
                } else if (m_ResumePending) {
                    m_Paused = false;
                    m_ResumePending = false;
                }
            }
            return sTimeNeeded;
        }
	}

}
