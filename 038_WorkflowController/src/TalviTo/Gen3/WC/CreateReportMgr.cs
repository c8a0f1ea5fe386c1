/*
 * Runs report creation for one cartridge at a time on a dedicated worker thread. StartCreateReport
 * checks the state of the single tracked thread once a second, up to StartRetryLimit times. When
 * the previous thread is unstarted, stopped or aborted, it starts a new named thread with the
 * CardInfo. DoWork takes reportLock, times the work with a shared Stopwatch and asks the
 * controller's ReportController to build reports from the card's barcode and ID. Start, end,
 * elapsed time and result are all logged through the controller.
 */
using System;
using System.Diagnostics;
using System.Threading;

namespace TalviTo.Gen3.WC
{
	/// <summary>
	/// Creates cartridge reports on a worker thread.
	/// </summary>
	public class CreateReportMgr
	{
		#region fields
		private Thread m_theThread;
		WorkflowController m_theController;
		/// <summary>
		/// With a one-second sleep between checks, this limits the caller's wait to roughly 60
		/// seconds before the card is given up on.
		/// </summary>
		static int StartRetryLimit = 60; // Retry 60x for 1 min - Seems to work well when SC3100 scanning fast.

		object reportLock = new object();
		Stopwatch m_ReportWatch = new Stopwatch();
		#endregion

		#region ctor
		public CreateReportMgr()
		{
			m_theThread = null;
		}

		public CreateReportMgr(WorkflowController theController)
		{
			m_theController = theController;
			m_theThread = null;
		}
		#endregion

		#region private methods
		// Waits on the ready state of a thread
		private bool IsThreadReady()
		{
			bool isThreadReady = false;

			// No thread yet counts as ready. Any running, sleeping or blocked state counts as
			// busy.
			if (m_theThread == null)
				isThreadReady = true;
			else if (m_theThread.ThreadState == System.Threading.ThreadState.Unstarted || 
				m_theThread.ThreadState == System.Threading.ThreadState.Stopped ||
				m_theThread.ThreadState == System.Threading.ThreadState.Aborted)
				isThreadReady = true;
			else
				isThreadReady = false;

			return isThreadReady;
		}
		
				
		private void StartThread(CardInfo args)
		{
			ParameterizedThreadStart ts = new ParameterizedThreadStart(DoWork);
			m_theThread = new Thread(ts);
			// Naming the thread after the card ID lets the START and END log lines be matched to a
			// cartridge.
			m_theThread.Name = String.Format("{0}", args.ID);
			m_theThread.Start(args);
		}

		private void LogThreadBusy(string caller, int nCounter)
		{
			string msg = "";
			msg = string.Format("BUSY[{0}] ===> ThreadID={1}, ThreadState={2}", nCounter, m_theThread.ManagedThreadId, m_theThread.ThreadState);
			m_theController.LogMessage(Core.MessageType.Info, msg, caller);
		}

		private void LogThreadStart(string caller)
		{
			string msg = "";
			msg = string.Format("START ===> ThreadName={0}, ThreadID={1}", m_theThread.Name, m_theThread.ManagedThreadId);

			m_theController.LogMessage(Core.MessageType.Info, msg, caller);
		}

		private void LogThreadStop(string caller, bool result, string error)
		{
			string msg = "";
			msg = string.Format("END ===> ThreadName={0}, ThreadID={1}, ElapsedTime={2}ms", m_theThread.Name, m_theThread.ManagedThreadId, m_ReportWatch.ElapsedMilliseconds);
			m_theController.LogMessage(Core.MessageType.Info, msg, caller);

			msg = string.Format("END ===> Result={0}, Error={1}", result, error);

			m_theController.LogMessage(Core.MessageType.Info, msg, caller);
		}
		#endregion

		// Starts a worker thread to generate RCCs and PDFs
		public void StartCreateReport(CardInfo args)
		{
			string methodName = "CreateReportMgr.StartCreateReport";
			string msg = "";
			int i = 1;
			bool bThreadReady = false;
			try
			{
				// The caller's thread blocks here. For example, if the previous report finishes
				// during the sleep after the third check, the fourth check starts the new thread
				// after about three seconds.
				for (i = 1; i <= StartRetryLimit; i++)
				{
					bThreadReady = IsThreadReady();
					if (bThreadReady)
					{
						StartThread(args);
						break;
					}
					else
					{
						LogThreadBusy(methodName, i);
						Thread.Sleep(1000);
						continue;
					}
				}
			}
			catch (Exception ex)
			{
				m_theController.LogMessage(Core.MessageType.Fail, ex.Message, methodName);
			}
			finally
			{
				// bThreadReady stays false only when every check found the thread busy, so this
				// error marks a card whose reports were never started.
				if (bThreadReady == false)
				{
					msg = string.Format("SPECIAL ERROR CASE ===> Thread start retry limit reached.");
					m_theController.LogMessage(Core.MessageType.Error, msg, methodName);
				}
			}
		}

		private void DoWork(object args)
		{
			string methodName = "CreateReportMgr.DoWork";
			bool bDone = false;
			try
			{
				// The lock keeps two workers from sharing m_ReportWatch or the ReportController at
				// the same time if they ever overlap.
				lock (reportLock)
				{
					CardInfo theArgs = (CardInfo)args;

					LogThreadStart(methodName);

					m_ReportWatch.Reset();
					m_ReportWatch.Start();
					bDone = m_theController.ReportController.CreateReports(theArgs.Barcode, theArgs.ID);
					m_ReportWatch.Stop();

					LogThreadStop(methodName, bDone, m_theController.ReportController.Error);
				}
			}
			catch (ThreadAbortException ex)
			{
				m_theController.LogMessage(Core.MessageType.Fail, ex.Message, methodName);
				// ResetAbort cancels the automatic rethrow of the abort, so the thread ends
				// normally after logging it.
				Thread.ResetAbort();
			}
		}
	}
}
