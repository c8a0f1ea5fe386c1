/*
 * Wraps one NanoAnalysisService together with the pipeline configuration it is started with, and
 * exposes that service's controller events for cartridges and lanes. Initialize builds a fresh
 * service and config, reads the config, and then overlays folder paths and system identity taken
 * from the scanner config. Start hands that config to the service, pushes the database provider
 * onto NanoAnalysisController and attaches this class's own logging handlers. Outside subscribers
 * reach the controller's events through forwarding accessors, which only take effect once the
 * service has a Controller. Logging goes through LogMessage, which does nothing without a Logger
 * and swallows logger exceptions.
 */
using System;

using TalviTo.Gen3.Core;
using TalviTo.Gen3.Services;
using TalviTo.IO;
using TalviTo.nCounter.Pipeline;

namespace TalviTo.Gen3.WC
{
	/*===============================================================

	Class: AnalysisController
	Purpose: Manage the instance of the NanoAnalysisService and the 
			 NanoAnalysisController.

	===============================================================*/
	public class AnalysisController : IAnalysisController
	{
		/// <summary>
		/// Started and the event accessors treat a null service as "not initialized", so these
		/// members stay inert until Initialize runs.
		/// </summary>
		public AnalysisController() 
		{
			// Mark object as Uninitialized
			m_NanoAnalysisService = null;
		}

		public string Error
		{
			get { return m_Error; }
		}

		public Logger Logger
		{
			get { return m_Logger; }
			set { m_Logger = value; }
		}

		public DatabaseProvider DBProvider
		{
			get { return m_DBProvider; }
			set { m_DBProvider = value; }
		}

		// Indicates whether the service has started
		public bool Started
		{
			// Returns false instead of throwing when Initialize has not created the service yet.
			get {  
				bool bStarted = false;
				if (m_NanoAnalysisService != null)
					bStarted = m_NanoAnalysisService.Started;
				return bStarted; 
			}
		}

		public bool Start()
		{
			// StartAnalysisService returns true on every path, so this result does not show
			// whether the service actually started; Started does.
			return StartAnalysisService();
		}

		public void RemoveEventListeners()
		{
			// Removal builds new delegates, which compare equal to the ones AddEventListeners
			// attached because they share the same target and method.
			if (m_NanoAnalysisService != null && m_NanoAnalysisService.Controller != null)
			{
				NanoAnalysisController ac = m_NanoAnalysisService.Controller;
				ac.CartridgeProcessed -= new NanoCartridgeProcessedEventHandler(CartridgeProcessedHandler);
				ac.LaneProcessed -= new NanoLaneProcessedEventHandler(LaneProcessedHandler);
			}
		}

		// Create a service config object and fill it with path and setting data.
		public bool Initialize(NanoScannerConfig sConfig, string sysType, string sysVersion)
		{
			string methodName = "AnalysisController.InitializeAnalysisService";
			string msg = "Started";
			bool isSuccess = true;

			LogMessage(MessageType.Info, msg, methodName);

			try
			{
				// Each call replaces any earlier service and config objects, so a second
				// Initialize drops the reference to a service that was started earlier.
				m_NanoAnalysisService = new NanoAnalysisService();
				m_NanoPipelineConfig = new NanoPipelineConfig();

				// Check NanoScannerConfig object
				if (sConfig == null)
				{
					m_Error = string.Format("NanoScannerConfig is invalid.");
					// Setting false as the return value is made lets the finally block see the
					// failure and log m_Error.
					return (isSuccess = false);
				}
				// Check the FoldersKey object
				if (sConfig.Folders == null)
				{
					m_Error = string.Format("FoldersKey is invalid.");
					return (isSuccess = false);
				}

				// Read the NanoPipelineConfig object 
				if (m_NanoPipelineConfig == null)
				{
					m_Error = string.Format("NanoPipelineConfig is invalid.");
					return (isSuccess = false);
				}
				// Read loads the stored pipeline settings. The folder and identity values below
				// are applied after it, so they override whatever the stored settings held.
				if (!m_NanoPipelineConfig.Read())
				{
					m_Error = string.Format("NanoPipelineConfig failed to read: {0}", 
						m_NanoPipelineConfig.Error);
					return (isSuccess = false);
				}
				// Use the service config's NanoScannerConfig object dictate folder paths.
				m_NanoPipelineConfig.Folders.Logs = sConfig.Folders.Logs;
				m_NanoPipelineConfig.Folders.RCC = sConfig.Folders.RCC;
				m_NanoPipelineConfig.Folders.Results = sConfig.Folders.Results;
				m_NanoPipelineConfig.Folders.Scan = sConfig.Folders.Scan;
				m_NanoPipelineConfig.Folders.Temp = sConfig.Folders.Temp;

				// Set the system type and software version
				m_NanoPipelineConfig.SoftwareVersion = sysVersion;
				m_NanoPipelineConfig.SystemType = sysType;
				// Archiving of results is switched off whatever the read configuration said.
				m_NanoPipelineConfig.AutoArchiveResults = false;

				msg = string.Format("SystemType={0} SystemVersion={1}",
					sysType, sysVersion);
				LogMessage(MessageType.Info, msg, methodName);

				isSuccess = true;
			}
			finally
			{
				// Only the explicit early-return failures reach this point with isSuccess false,
				// and the message logged is the m_Error set just before them.
				if (!isSuccess)
					LogMessage(MessageType.Error, m_Error, methodName);
			}
			return isSuccess;
		}

		public event NanoCartridgeProcessedEventHandler CartridgeProcessed
		{
			add
			{ 
				// If the service or its Controller does not exist yet, the handler is dropped
				// silently and is never attached later.
				if (m_NanoAnalysisService != null && m_NanoAnalysisService.Controller != null)
					m_NanoAnalysisService.Controller.CartridgeProcessed += value; 
			}
			remove
			{ 
				if (m_NanoAnalysisService != null && m_NanoAnalysisService.Controller != null)
					m_NanoAnalysisService.Controller.CartridgeProcessed -= value;
			}
		}

		public event NanoLaneProcessedEventHandler LaneProcessed
		{
			add
			{  
				if (m_NanoAnalysisService != null && m_NanoAnalysisService.Controller != null)
					m_NanoAnalysisService.Controller.LaneProcessed += value; 
			}
			remove
			{ 
				if (m_NanoAnalysisService != null && m_NanoAnalysisService.Controller != null)
					m_NanoAnalysisService.Controller.LaneProcessed -= value;
			}
		}

		private void CartridgeProcessedHandler(object sender, NanoCartridgeProcessedEventArgs e)
		{
			string methodName = "AnalysisController.CartridgeProcessedEventHandler";
			string msg = string.Format("Cartridge={0}", e.Tag.CartridgeID);
			LogMessage(MessageType.Info, msg, methodName);
		}

		private void LaneProcessedHandler(object sender, NanoLaneProcessedEventArgs e)
		{
			string methodName = "AnalysisController.LaneProcessedEventHandler";
			string msg = string.Format("Lane={0}", e.Tag.LaneID);
			LogMessage(MessageType.Info, msg, methodName);
		}

		private bool StartAnalysisService()
		{
			string methodName = "AnalysisController.StartAnalysisService";
			string msg = "Started";
			LogMessage(MessageType.Info, msg, methodName);

			if (m_NanoAnalysisService != null && m_NanoPipelineConfig != null)
			{
				// The database provider is assigned through the NanoAnalysisController type name
				// right after OnStart, not through the service instance.
				m_NanoAnalysisService.OnStart(m_NanoPipelineConfig);
				// Set the database object
				NanoAnalysisController.DBProvider = this.m_DBProvider;
			}

			// Runs even when no service exists, in which case AddEventListeners does nothing.
			AddEventListeners();
			
			return true;
		}

		private void AddEventListeners()
		{
			if (m_NanoAnalysisService != null && m_NanoAnalysisService.Controller != null)
			{
				NanoAnalysisController ac = m_NanoAnalysisService.Controller;
				ac.CartridgeProcessed += new NanoCartridgeProcessedEventHandler(CartridgeProcessedHandler);
				ac.LaneProcessed += new NanoLaneProcessedEventHandler(LaneProcessedHandler);
			}
		}

		// Logging
		private void LogMessage(MessageType type, string message, string method)
		{
			// Logging is optional. Without a Logger every message is discarded, and exceptions
			// thrown by the logger are swallowed so they never reach the caller.
			if (m_Logger == null) { return; }

			try
			{
				m_Logger.LogMessage(type, message, method);
			}
			catch (Exception) { }
		}

		private string m_Error; // Stores the last error string
		private Logger m_Logger;
		private NanoAnalysisService m_NanoAnalysisService; // Controls the service
		private NanoPipelineConfig m_NanoPipelineConfig; // Stores the config information for the service
		private DatabaseProvider m_DBProvider;

	}
}
