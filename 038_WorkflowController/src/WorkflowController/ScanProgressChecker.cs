using System;

using TalviTo.DigitalAnalyzer.SC2;
using TalviTo.Gen3.Core;
using TalviTo.Gen3.Services;
using SampleTrackingMgr = TalviTo.Gen3.Database;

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
			SampleTrackingMgr.StatusClassType statusClassType = SampleTrackingMgr.StatusClassType.UNDEFINED;

			// Determines status events
			statusClassType = DetermineScanEvent(ssi);
				
			return statusClassType;
		}

		public void Dispose()
		{
			m_EmailManager = null;

			m_Logger = null;
		}

		private SampleTrackingMgr.StatusClassType DetermineScanEvent(NanoScanStatusInfo ssi)
		{
			string methodName = "ScanProgressChecker.CheckLaneEvent";
			string msg = "";
			SampleTrackingMgr.StatusClassType statusClassType = SampleTrackingMgr.StatusClassType.UNDEFINED;

			if (ssi == null) { return SampleTrackingMgr.StatusClassType.UNDEFINED;  }

			NanoScanActionInfo sai = null;
			try
			{
				if (ssi.EventType != Constants.NanoScanStatusType.ActionStatus)
					return statusClassType = SampleTrackingMgr.StatusClassType.UNDEFINED;

				sai = ssi.ActionInfo;
				if (sai == null) { return SampleTrackingMgr.StatusClassType.UNDEFINED; }

				if (sai.ActionType == Constants.NanoScanActionType.Scan)
				{
					if (sai.EventLevel == Constants.NanoScanEventLevel.Cartridge)
					{
						if (sai.EventState == Constants.NanoScanEventState.Start)
							return statusClassType = SampleTrackingMgr.StatusClassType.SCAN_START;
						else if (sai.EventState == Constants.NanoScanEventState.Complete)
							return statusClassType = SampleTrackingMgr.StatusClassType.SCAN_END;
					}
					else if (sai.EventLevel == Constants.NanoScanEventLevel.Lane)
					{
						if (sai.EventState == Constants.NanoScanEventState.Start)
							return statusClassType = SampleTrackingMgr.StatusClassType.SCAN_START;
						else if (sai.EventState == Constants.NanoScanEventState.Complete)
							return statusClassType = SampleTrackingMgr.StatusClassType.SCAN_END;
					}
				}
				else
				{
					if (sai.ReasonType == Constants.NanoScanReasonType.UserCancelled)
						return statusClassType = SampleTrackingMgr.StatusClassType.SCAN_CANCEL;
					else
						return statusClassType = SampleTrackingMgr.StatusClassType.SCAN_ERROR;
				}
				return statusClassType = SampleTrackingMgr.StatusClassType.UNDEFINED;
			}
			finally
			{
				if (statusClassType != SampleTrackingMgr.StatusClassType.UNDEFINED)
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
