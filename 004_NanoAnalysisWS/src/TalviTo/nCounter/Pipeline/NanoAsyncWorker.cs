/*
 * Base for event-based background workers. Subclasses start, run and cancel the work. The worker
 * counts as busy while m_AsyncOp is set.
 */
using System.ComponentModel;
using System.Threading;


namespace TalviTo.nCounter.Pipeline
{
    public abstract class NanoAsyncWorker
    {
        #region Events
        public event ProgressChangedEventHandler ProgressChanged;
        public event AsyncCompletedEventHandler RunWorkerCompleted;
        #endregion

        #region Member Variables
        /// <summary>
        /// Non-null means a run is in progress; IsBusy reads only this.
        /// </summary>
        protected AsyncOperation m_AsyncOp;
        protected delegate void DoWorkHandler(object userState);

		protected string m_Error;
        protected bool m_CancellationPending;

        protected SendOrPostCallback m_OnReportProgress;
        protected SendOrPostCallback m_OnReportCompletion;
        protected Thread m_Thread;
		#endregion

        #region Abstract Functions
        protected abstract void DoWork(object userState);
        public abstract bool RunWorkerAsync(object userState);
		public abstract void CancelAsync();
		#endregion

		#region Properties
		public string Error { get { return m_Error; } }

		public bool IsBusy { get { return (m_AsyncOp != null); } }
		public bool CancellationPending { get { return m_CancellationPending; } }		
		#endregion

		#region Event Handling
		protected virtual void OnProgressChanged(ProgressChangedEventArgs e)
		{
			if (ProgressChanged != null)
				ProgressChanged(this, e);
		}

		protected virtual void OnRunWorkerCompleted(AsyncCompletedEventArgs e)
		{
			// State is reset before the event fires, so a handler sees the worker idle and may
			// start it again.
			m_AsyncOp = null;
			m_CancellationPending = false;

			if (RunWorkerCompleted != null)
				RunWorkerCompleted(this, e);
		}
		#endregion
	}
}
