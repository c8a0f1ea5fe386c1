using System;
using System.Reflection;

using TalviTo.Utilities;
using TalviTo.IO;

namespace TalviTo.nCounter.Pipeline
{
	/// <summary>
	/// Owns the event and system logs and the version log path. Nothing here works until
	/// InitializeAndStartLogs has supplied the config.
	/// </summary>
	public class NanoPipelineLogger
	{
		#region Members
		private NanoPipelineConfig	m_Config;
		private NanoTimeLog		m_EventLog;			//usually set in the NanoAnalysisController
		private NanoTimeLog		m_SystemLog;		//usually set in the NanoAnalysisController
		private	string			m_FilePathVersionLog;
		#endregion

		#region Constructor
		/// <summary>
		/// The default constructor for NanoPipelineLogger
		/// </summary>
		public NanoPipelineLogger()
		{
			m_FilePathVersionLog = null;
			m_EventLog  = new NanoTimeLog();
			// Only the event log marks rollover. When it is restarted on a different path,
			// "Starting new log file." is written to the old file first. The system log moves
			// silently.
			m_EventLog.MarkRollover = true;
			m_SystemLog = new NanoTimeLog();
		}
		#endregion

		#region Properties
		/// <summary>
		/// Gets the EventLog.
		/// </summary>
		public NanoTimeLog EventLog
		{
			get {return m_EventLog;}
		}

		/// <summary>
		/// Gets the SystemLog.
		/// </summary>
		public NanoTimeLog SystemLog
		{
			get {return m_SystemLog;}
		}
		#endregion

		#region Methods--public
		/// <summary>
		/// Disposes of the logs.
		/// </summary>
		public void DisposeLogs()
		{
			m_SystemLog.Dispose();
			m_EventLog.Dispose();
		}

		/// <summary>
		/// Gets the file path to the version log.
		/// </summary>
		/// <returns>The path</returns>
		public string GetVersionLogFilePath()
		{
			return m_FilePathVersionLog;
		}

		/// <summary>
		/// Gets the file path for the version information for the given date/time
		/// </summary>
		/// <param name="dateTime">The NanoDateTime to use for the filename</param>
		/// <returns>The file path</returns>
		private string GetVersionLogFilePath(NanoDateTime dateTime)
		{
			string		datedFolder;
			string		filepath;
			string		date;
			string		time;
			string		postfix;
			string		ext;
			string		filename;
	
	
			postfix = "Version";
			ext = "csv";
			date = dateTime.Date;
			time = dateTime.Time;

			//get the logging folder and assert it exists...
			datedFolder = NanoFileHelper.GetDatedPath(m_Config.Folders.Logs, date);

			// For example, date d, component C and time t give "d_C_Version_t.csv".
			filename = String.Format(@"{0}_{1}_{2}_{3}.{4}",date,
				m_Config.ComponentName,postfix,time,	ext);
			// Joined with a backslash, so the path is Windows-style.
			filepath = String.Format(@"{0}\{1}",datedFolder,filename);
			
			return filepath;
		}

		/// <summary>
		/// Starts and initializes the logs.
		/// </summary>
		/// <param name="config">The configuration object</param>
		/// <returns>True is successful</returns>
		public bool InitializeAndStartLogs(NanoPipelineConfig config)
		{
			// Must be stored first, because RolloverLogs, LogSettings and GetVersionLogFilePath
			// all read m_Config.
			m_Config = config;

			// Logs are started before anything is written. An Append on an unstarted log writes
			// nothing.
			RolloverLogs();
			LogSettings();

			//print version information into its own log
			nCounterAssemblyInfo info = new nCounterAssemblyInfo();
			// Named from the current date and time, so each initialization writes its own version
			// file.
			m_FilePathVersionLog = GetVersionLogFilePath(NanoDateTime.Now);

			//the below may not be necessary if RolloverLgos called above...
			NanoFileHelper.AssertFolderExists(m_FilePathVersionLog);
			if (!info.SaveVersionInfo(Assembly.GetExecutingAssembly(), m_FilePathVersionLog))
			{
				// The system log was started above, so this failure is recorded.
				LogSystem("Failed to save version info: " + info.Error);
				return false;
			}
			return true;
		}

		/// <summary>
		/// Logs the specified information as an event
		/// </summary>
		/// <param name="message">The message to log</param>
		public void LogEvent(string message)
		{
			m_EventLog.Append(message);
		}

		/// <summary>
		/// Logs the specified message as a system message.
		/// </summary>
		/// <param name="message">The message to log</param>
		public void LogSystem(string message)
		{
			m_SystemLog.Append(message);
		}
		#endregion

		#region Methods--private
		/// <summary>
		/// Logs the initial application settings encapsulated within the configuration key.
		/// </summary>
		private void LogSettings()
		{
			LogEvent(String.Format("ScannerID={0}",m_Config.Settings.ScannerID));
			LogEvent(String.Format("AnalysisThreads={0}",m_Config.Settings.AnalysisThreads));
			LogEvent(String.Format("ArchiveMTX={0}",m_Config.Settings.ArchiveMTX));
			LogEvent(String.Format("FovThreads={0}",m_Config.Settings.FovThreads));
			LogEvent(String.Format("LogCartNCP={0}",m_Config.Settings.LogCartNCP));
			LogEvent(String.Format("SimulateIP={0}",m_Config.Settings.SimulateIP));
			LogEvent(String.Format("WriteResults={0}",m_Config.Settings.WriteResults));
			if (!m_Config.DeleteData())
			{
				LogEvent(String.Format("DeleteData=keyvalid"));
			}
			// The blank line separates the settings block from the events that follow.
			LogEvent("");
		}

		/// <summary>
		/// Prepares the logs for a new date.
		/// </summary>
		public void RolloverLogs()
		{
			StartLog(m_EventLog, "Event.log");
			StartLog(m_SystemLog, "System.log");
		}

		/// <summary>
		/// Starts the specified log.
		/// </summary>
		/// <param name="log">The log</param>
		/// <param name="sTypeWithExt">The string for the log type and file extension</param>
		private void StartLog(NanoTimeLog log, string sTypeWithExt)
		{
			string filepath = m_Config.GetLogFilePath(sTypeWithExt);
			// The folder is created before Start, so the log file can be opened there.
			NanoFileHelper.AssertFolderExists(filepath);
			log.Start(filepath);
		}
		#endregion
	}
}
