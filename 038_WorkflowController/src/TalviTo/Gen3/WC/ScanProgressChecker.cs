/*
 * Turns scanner status updates into status classes for sample tracking. CheckScanProgress passes
 * each NanoScanStatusInfo to DetermineScanEvent, which looks only at system action events. Scan
 * starts and completions at cartridge or lane level map to ScanProcessing and ScanComplete. Any
 * non-scan action maps to ScanAbort or ScanError depending on its reason. Each non-None result is
 * logged, and error-level messages are kept as Error when a Logger is set.
 */
using System;

using TalviTo.DigitalAnalyzer.SC2;
using TalviTo.Gen3.Core;
using TalviTo.Gen3.Services;
using SampleTrackingMgr = TalviTo.Gen3.Services.SampleTrackingMgr;
using Constants = TalviTo.DigitalAnalyzer.SC2.Constants;

namespace TalviTo.Gen3.WC
{
	public class ScanProgressChecker : IDisposable
	{

		private EmailManager m_EmailManager = null;
		private string m_Error = string.Empty;

		private string m_Msg = string.Empty;

		private Logger m_Logger = null;

		public ScanProgressChecker(EmailManager emailManager)
		{
			m_EmailManager = emailManager;
		}

		public Logger Logger
		{
			get { return m_Logger; }
			set { m_Logger = value; }
		}

		public string Error
		{
			get { return m_Error;  }
		}

		// Determines status events regarding scanning
		public SampleTrackingMgr.StatusClassType CheckScanProgress(NanoScanStatusInfo ssi)
		{
			SampleTrackingMgr.StatusClassType statusClassType = SampleTrackingMgr.StatusClassType.None;

			// Determines status events
			statusClassType = DetermineScanEvent(ssi);
				
			return statusClassType;
		}

		/// <summary>
		/// Only drops the references; the email manager and logger objects themselves are not
		/// disposed.
		/// </summary>
		public void Dispose()
		{
			m_EmailManager = null;

			m_Logger = null;
		}

		private SampleTrackingMgr.StatusClassType DetermineScanEvent(NanoScanStatusInfo ssi)
		{
			string methodName = "ScanProgressChecker.CheckLaneEvent";
			string msg = "";
			SampleTrackingMgr.StatusClassType statusClassType = SampleTrackingMgr.StatusClassType.None;

			if (ssi == null) { return SampleTrackingMgr.StatusClassType.None;  }

			NanoScanActionInfo sai = null;
			try
			{
				// Status events of any other type produce None and are not logged.
				if (ssi.EventType != Constants.NanoScanStatusType.SystemAction)
					return statusClassType = SampleTrackingMgr.StatusClassType.None;

				sai = ssi.ActionInfo;
				if (sai == null) { return SampleTrackingMgr.StatusClassType.None; }

				// Cartridge and lane levels map identically. Any other level or state of a scan
				// action falls through to None.
				if (sai.ActionType == Constants.NanoScanActionType.Scan)
				{
					if (sai.EventLevel == Constants.NanoScanEventLevel.Cartridge)
					{
						if (sai.EventState == Constants.NanoScanEventState.Started)
							return statusClassType = SampleTrackingMgr.StatusClassType.ScanProcessing;
						else if (sai.EventState == Constants.NanoScanEventState.Complete)
							return statusClassType = SampleTrackingMgr.StatusClassType.ScanComplete;
					}
					else if (sai.EventLevel == Constants.NanoScanEventLevel.Lane)
					{
						if (sai.EventState == Constants.NanoScanEventState.Started)
							return statusClassType = SampleTrackingMgr.StatusClassType.ScanProcessing;
						else if (sai.EventState == Constants.NanoScanEventState.Complete)
							return statusClassType = SampleTrackingMgr.StatusClassType.ScanComplete;
					}
				}
				else
				{
					// Every non-scan action is treated as a failure. For example, an action with
					// reason UserAbort gives ScanAbort, and any other reason gives ScanError.
					if (sai.ReasonType == Constants.NanoScanReasonType.UserAbort)
						return statusClassType = SampleTrackingMgr.StatusClassType.ScanAbort;
					else
						return statusClassType = SampleTrackingMgr.StatusClassType.ScanError;
				}
				return statusClassType = SampleTrackingMgr.StatusClassType.None;
			}
			finally
			{
				// Each return assigns statusClassType first, so this block sees the final result
				// and logs only results other than None.
				if (statusClassType != SampleTrackingMgr.StatusClassType.None)
				{
					msg = string.Format("SampleStatus={0}, ScanStatus={1}", statusClassType, NanoStatusHelper.GetActionMessage(sai));
					LogMessage(MessageType.Info, msg, methodName);
				}
			}
		}

		private void LogMessage(MessageType type, string msg, string methodName)
		{
			if (m_Logger == null) { return;  }

			try
			{
				// Error is updated only here, and only when a Logger exists, because the null
				// check returns before this point.
				if (type == MessageType.Error || type == MessageType.Fail)
				{
					m_Error = msg;
				}

				m_Logger.LogMessage(type, msg, methodName);
			}
			catch (Exception) { }

			return;
		}
	}
}
