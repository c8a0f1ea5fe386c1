using System;
using System.Linq;
using System.IO;
using System.Threading;

using TalviTo.Gen3.Core;
using TalviTo.NanoCore;
using TalviTo.IO;
using TalviTo.AnalyzerLib;
using TalviTo.DigitalAnalyzer.IC2;
using TalviTo.DigitalAnalyzer.SC2.Constants;
using TalviTo.IO.ConfigSC;
using nCounterHW.Shared.Types;

namespace TalviTo.DigitalAnalyzer.SC2
{
    /// <summary>
    /// ErrorRecoveryEntry contains members for managing an error recovery entries.
    /// </summary>
    public class ErrorRecoveryEntry
    {
      /// <summary>
      /// Default constructor
      /// </summary>
      public ErrorRecoveryEntry()
      {
        m_erWork = ERWorkType.None;
      }

      /// <summary>
      /// Constructor
      /// </summary>
      public ErrorRecoveryEntry(NanoScannerTask erScanTask, ErrorRecoveryLevel erLevel, RESULT erCode)
      {
        m_erScanTask = erScanTask;
        m_erLevel    = erLevel;
        m_erICCode   = erCode;
        m_erWork     = ERWorkType.None;
      }
      #region Public
      /// <summary>
      /// Error recovery scan task
      /// </summary>
      public NanoScannerTask erScanTask
      {
        set { m_erScanTask = value; }
        get { return m_erScanTask; }
      }

      /// <summary>
      /// Error recovery level
      /// </summary>
      public ErrorRecoveryLevel erLevel
      {
        set { m_erLevel = value; }
        get { return m_erLevel; }
      }

      /// <summary>
      /// Error recovery IC code
      /// </summary>
      public RESULT erICCode
      {
        set { m_erICCode = value; }
        get { return m_erICCode; }
      }

      /// <summary>
      /// Error recovery work
      /// </summary>
      public ERWorkType erWork
      {
        set { m_erWork = value; }
        get { return m_erWork; }
      }
      #endregion
      #region Private
      private NanoScannerTask m_erScanTask;
      private ErrorRecoveryLevel m_erLevel;
      private RESULT  m_erICCode;
      private ERWorkType m_erWork;
      #endregion
    }

    /// <summary>
    /// ErrorRecoveryLogger - writes a CSV logfile for error recovery files
    /// </summary>
    public class ErrorRecoveryLogger
    {
      #region Public
      /// <summary>
      /// Constructor
      /// </summary>
      public ErrorRecoveryLogger(ErrorRecoveryKey metadata)
      {
        m_MetaData = metadata;
        m_Log      = null;
      }

      /// <summary>
      /// Get the recent error message
      /// </summary>
      public string Error
      {
        get { return m_Error; }
      }

      /// <summary>
      /// Log file path
      /// </summary>
      public string LogFilePath
      {
        get { return (m_Log !=  null) ? m_Log.FilePath : null; }
      }

      /// <summary>
      /// Set the run logger to record error recovery actions in the main run logger
      /// </summary>
      public Logger RunLogger
      {
        get { return m_RunLogger; }
        set { m_RunLogger = value; }
      }

        /// <summary>
        /// Write the Error Recovery log header
        /// </summary>
        private bool WriteHeader(string scannerID)
        {
            // CreateLog must run first; it is the only place m_Log is assigned.
            if (m_Log == null)
            {
                m_Error = string.Format("Log file not created.");
                return false;
            }
            try
            {
                // The header block is written once, when the file is new. The file is opened and
                // closed around each write, so no handle is held between entries.
                m_Log.Open(FileMode.Append);
                m_Log.Append("[Header]");
                string header = string.Format("Timestamp={0}", SystemHelper.GetDateTimeCS());
                m_Log.Append(header);
                header = string.Format("InstrumentID={0}", scannerID);
                m_Log.Append(header);
                header = string.Format("CommandRetryCount={0}", m_MetaData.CommandRetryCount);
                m_Log.Append(header);
                header = string.Format("HWRestartCount={0}", m_MetaData.HWRestartCount);
                m_Log.Append(header);
                header = string.Format("SWRestartCount={0}", m_MetaData.SWRestartCount);
                m_Log.Append(header);
                header = string.Format("OSRebootCount={0}", m_MetaData.OSRebootCount);
                m_Log.Append(header);
                header = string.Format("CommandRetryLimit={0}", m_MetaData.CommandRetryLimit);
                m_Log.Append(header);
                header = string.Format("HWRestartLimit={0}", m_MetaData.HWRestartLimit);
                m_Log.Append(header);
                header = string.Format("SWRestartLimit={0}", m_MetaData.SWRestartLimit);
                m_Log.Append(header);
                header = string.Format("OSRebootLimit={0}", m_MetaData.OSRebootLimit);
                m_Log.Append(header);
                // The blank line separates the key=value header block from the CSV column row.
                m_Log.Append("");
                // There are 12 columns. LogMessage prepends the timestamp, and each AddEntry row
                // supplies the other 11 fields.
                m_Log.Append("Timestamp, ERScanTask, ERWork, ERLevel, ERCode, CmdCount, HWCount, SWCount, OSCount, Slot, Cartridge, Message");
                m_Log.Close();
            }
            catch (Exception ex)
            {
                m_Error = string.Format("Failed to write log header - {0}", ex.Message);
                return false;
            }
            return true;
        }

      /// <summary>
      /// Create a error recovery log file
      /// </summary>
      /// <param name="logFolder">Log folder path</param>
      /// <returns>True on success otherwise false and check Error property</returns>
      public bool CreateLog(string logFolder, string scannerID)
      {
        // The file name is fixed, so every run that uses the same folder appends to one
        // ErrorRecovery.csv.
        string logPath = string.Format("{0}\\ErrorRecovery.csv", logFolder);
        NanoFileHelper.AssertFolderExists(logPath);
        try
        {
          m_Log = new NanoLogFile(logPath);
          // The header is written only for a new file. An existing log is reopened and appended to
          // without a second header.
          if (! File.Exists(m_Log.FilePath))
          {
            if (!WriteHeader(scannerID))
            {
              return false;
            }
          }
        }
        catch (Exception ex)
        {
          m_Error = string.Format("Failed to open error recovery log - {0}", ex.Message);
          return false;
        }
        return true;
      }

      /// <summary>
      /// Close the log file
      /// </summary>
      public void CloseLog()
      {
        NanoFileHelper.CloseLogFile(m_Log);
      }

      /// <summary>
      /// Log an informational message
      /// </summary>
      /// <param name="message"></param>
      /// <returns></returns>
      public bool LogMessage(string message)
      {
        if (m_Log == null)
        {
          m_Error = string.Format("Failed to log error recovery message, file handle null.");
          return false;
        }
        try
        {
          // The run logger receives the message as a Warning before the file write. If the file
          // write then fails, the run log still holds it.
          if (m_RunLogger != null)
          {
            m_RunLogger.LogMessage(MessageType.Warning, message);
          }
          // Open, append, flush and close for every message, so each row reaches disk before the
          // next call.
          m_Log.Open(FileMode.Append);
          // Each row becomes "timestamp, message", which supplies the leading Timestamp column.
          m_Log.Append(string.Format("{0}, {1}", SystemHelper.GetDateTimeCS(), message));
          m_Log.Flush();
          m_Log.Close();
        }
        catch (Exception ex)
        {
          m_Error = "Could not write to error recovery log: " + ex.Message;
          return false;
        }
        return true;
      }

      /// <summary>
      /// Add an entry for uncovered error, first line overwritten in final log
      /// </summary>
      /// <param name="result">Result code</param>
      /// <returns>True on success otherwise false and check Error property</returns>
      public bool AddEntryUncovered(RESULT result, string sMessage)
      {
        string entry;
        try
        {
          // This marker row goes ahead of the real entry. Per the summary, this first line is
          // overwritten in the final log, so the real entry must follow it.
          entry = string.Format("LogError,,,,,,,,,");
          if (!LogMessage(entry))
          {
            return false;
          }
          // There is no scan task or state here, so the task column holds "NA", the counters and
          // slot are 0, and the cartridge is empty.
          entry = string.Format("{0}, {1}, {2}, {3}, {4}, {5}, {6}, {7}, {8}, {9}, {10}", "NA",
              ERWorkType.Error, ErrorRecoveryLevel.None, result, 0, 0, 0, 0, 0, "", sMessage);
          return LogMessage(entry);
        }
        catch (Exception ex)
        {
          m_Error = string.Format("Failed to log error recovery entry - {0}", ex.Message);
          return false;
        }
      }

      /// <summary>
      /// Add an entry for error recovery process
      /// </summary>
      /// <param name="erEntry">ErrorRecoveryEntry</param>
      /// <param name="state">Error recovery state holding the counters</param>
      /// <param name="error">Post process error message</param>
      /// <returns>True on success otherwise false and check Error property</returns>
      public bool AddEntry(ErrorRecoveryEntry erEntry, ErrorRecoveryState state, string error)
      {
        // StartER is set by ResetInstanceCounters. The first entry after a reset writes the
        // StartRecovery row and clears the flag, so the row appears once per recovery instance.
        if (state.StartER)
        {
          state.StartER = false;
          FirstEntry();
        }
        ErrorRecoveryLevel erLevel = erEntry.erLevel;
        string entry;
        try
        {
          // These 11 fields follow the Timestamp column in header order. Counters are read after
          // Start has already incremented them for this attempt.
          entry = string.Format("{0}, {1}, {2}, {3}, {4}, {5}, {6}, {7}, {8}, {9}, {10}",
            erEntry.erScanTask.ToString(), erEntry.erWork.ToString(), erLevel.ToString(),
            erEntry.erICCode.ToString(), state.CmdRetryCounter, state.HWRestartCounter,
            state.SWRestartCounter, state.OSRebootCounter, state.SlotPosition, state.CartridgeTag, error);
          return LogMessage(entry);
        }
        catch (Exception ex)
        {
          m_Error = string.Format("Failed to log error recovery entry - {0}", ex.Message);
          return false;
        }
      }

        /// <summary>
        /// Add an entry for toggle ex error recovery process
        /// </summary>
        /// <param name="erEntry">ErrorRecoveryEntry</param>
        /// <param name="cmdRetry">Command retry count</param>
        /// <param name="error">Post process error message</param>
        /// <returns>True on success otherwise false and check Error property</returns>
        public bool AddEntry(ErrorRecoveryEntry erEntry, int cmdRetry, string error)
        {
            // This overload reads no state and leaves StartER alone. The HW, SW, OS and slot
            // columns are 0 and the cartridge is empty.
            string entry;
            try
            {
                entry = string.Format("{0}, {1}, {2}, {3}, {4}, {5}, {6}, {7}, {8}, {9}, {10}",
                  erEntry.erScanTask.ToString(), erEntry.erWork.ToString(), erEntry.erLevel.ToString(),
                  erEntry.erICCode.ToString(), cmdRetry, 0, 0, 0, 0, "", error);
                return LogMessage(entry);
            }
            catch (Exception ex)
            {
                m_Error = string.Format("Failed to log error recovery entry - {0}", ex.Message);
                return false;
            }
        }
        #endregion

        #region Internal
        /// <summary>
        /// Add a first entry to show the error recovery initiated. To avoid the first restart entry
        /// being deleted in the post process which removes the last line. Occurs with Startup errors.
        /// </summary>
        /// <returns></returns>
        internal bool FirstEntry()
        {
          // The empty fields keep the marker row at the header's column count.
          try
          {
            string entry = string.Format("StartRecovery,,,,,,,,,");
            return LogMessage(entry);
          }
          catch (Exception ex)
          {
            m_Error = string.Format("Failed to log error recovery first entry - {0}", ex.Message);
            return false;
          }
        }
      #endregion
      #region Private
      private string m_Error;    
      private ErrorRecoveryKey m_MetaData;
      private NanoLogFile m_Log;
      private Logger m_RunLogger;
      #endregion
    }

  /// <summary>
  /// ErrorRecoveryState management class
  /// </summary>
  public class ErrorRecoveryState
  {
    #region Public
    /// <summary>
    /// Constructor
    /// </summary>
    public ErrorRecoveryState(ErrorRecoveryKey metadata)
    {
      m_MetaData = metadata;
      // A new state starts with every counter at zero and StartER true.
      ResetAllCounters();
    }

    /// <summary>
    /// Get the recent error message
    /// </summary>
    public string Error
    {
      get { return m_Error; }
    }

    /// <summary>
    /// StartER instance flag
    /// </summary>
    public bool StartER
    {
      get { return m_StartER; }
      set { m_StartER = value; }
    }

    /// <summary>
    /// Get the command retry counter
    /// </summary>
    public int CmdRetryCounter
    {
      get { return m_CmdRetryCounter; }
    }

    /// <summary>
    /// Get the hw restart counter
    /// </summary>
    public int HWRestartCounter
    {
      get { return m_HWRestartCounter; }
    }

    /// <summary>
    /// Get the sw restart counter
    /// </summary>
    public int SWRestartCounter
    {
      get { return m_SWRestartCounter; }
    }

    /// <summary>
    /// Get the OS reboot counter
    /// </summary>
    public int OSRebootCounter
    {
      get { return m_OSRebootCounter; }
    }

    /// <summary>
    /// Get the startup retry counter
    /// </summary>
    public int StartupRetryCounter
    {
      get { return m_StartupRetryCounter; }
    }

    /// <summary>
    /// Startup retry all errors
    /// </summary>
    public bool StartupRetryAllErrors
    {
      get { return m_MetaData.StartupRetryAllErrors; }
    }

    /// <summary>
    /// Cartridge barcode tag
    /// </summary>
    public string CartridgeTag
    {
      get { return m_CartridgeTag; }
      set { m_CartridgeTag = value; }
    }

    /// <summary>
    /// Cartridge slot position
    /// </summary>
    public int SlotPosition
    {
      get { return m_SlotPosition; }
      set { m_SlotPosition = value; }
    }

    /// <summary>
    /// Reset command retry counter
    /// </summary>
    public void ResetCmdRetryCounter()
    {
      m_CmdRetryCounter = 0;
    }

    /// <summary>
    /// Reset hw restart counter
    /// </summary>
    public void ResetHWRestartCounter()
    {
      m_HWRestartCounter = 0;
    }

    /// <summary>
    /// Reset sw restart counter
    /// </summary>
    public void ResetSWRestartCounter()
    {
      m_SWRestartCounter = 0;
    }

    /// <summary>
    /// Reset os reboot counter
    /// </summary>
    public void ResetOSRebootCounter()
    {
      m_OSRebootCounter = 0;
    }

    /// <summary>
    /// Reset the instance counters - only restart and startup attempt counters
    /// </summary>
    public void ResetInstanceCounters()
    {
      // StartER is set so the next logged entry is preceded by a StartRecovery row. The limit
      // counters are not touched, so they keep accumulating across recovery instances.
      m_StartER = true;
      m_CmdRetryCounter = 0;
      m_HWRestartCounter = 0;
      m_SWRestartCounter = 0;
      m_OSRebootCounter = 0;
      m_StartupRetryCounter = 0;
    }

    /// <summary>
    /// Reset the limit counters - only the limit attempt counters
    /// </summary>
    public void ResetLimitCounters()
    {
      // The limit counters are cleared only here: on construction and when a limit aborts recovery
      // in StartStandard.
      m_CommandRetryLimitCounter = 0;
      m_HWRestartLimitCounter = 0;
      m_SWRestartLimitCounter = 0;
      m_OSRebootLimitCounter = 0;

    }

    /// <summary>
    /// Reset the instance and limit counters
    /// </summary>
    public void ResetAllCounters()
    {
      ResetInstanceCounters();
      ResetLimitCounters();
    }

    /// <summary>
    /// Increment the counter state 
    /// </summary>
    /// <param name="nLevel">The error recovery level scheduled to be executed.</param>
    /// <returns></returns>
    public void IncrementCounterState(ErrorRecoveryLevel nLevel)
    {
      // CommandRetry raises both the instance count and the global limit count. A level outside
      // the four listed changes nothing.
      if (nLevel == ErrorRecoveryLevel.CommandRetry)
      {
        ++m_CmdRetryCounter;
        ++m_CommandRetryLimitCounter;
      }
      else if (nLevel == ErrorRecoveryLevel.HardwareRestart)
      {
        // Each restart level clears the command retry count, so command retries after a restart
        // are counted again from zero. The restart counts themselves are kept.
        ResetCmdRetryCounter();
        ++m_HWRestartCounter;
        ++m_HWRestartLimitCounter;
      }
      else if (nLevel == ErrorRecoveryLevel.SoftwareRestart)
      {
        ResetCmdRetryCounter();
        ++m_SWRestartCounter;
        ++m_SWRestartLimitCounter;
      }
      else if (nLevel == ErrorRecoveryLevel.ComputerRestart)
      {
        ResetCmdRetryCounter();
        ++m_OSRebootCounter;
        ++m_OSRebootLimitCounter;
      }
    }

    /// <summary>
    /// Increment the counter state 
    /// </summary>
    /// <param name="scanTask">The error recovery scan task scheduled to be executed.</param>
    /// <returns></returns>
    public void IncrementCounterState(NanoScannerTask scanTask)
    {
      // A startup retry also counts as a hardware restart, both per instance and toward
      // HWRestartLimit. The command retry count is not cleared here.
      if (scanTask == NanoScannerTask.Startup)
      {
        ++m_StartupRetryCounter;
        ++m_HWRestartCounter;
        ++m_HWRestartLimitCounter;
      }
    }

    /// <summary>
    /// Given the error recovery level, map an escalation level 
    /// </summary>
    /// <param name="erLevel">The current recovery level</param>
    /// <returns>The error recover level to execute. None means scheduled to abort.</returns>
    public ErrorRecoveryLevel MapToEscalateLevel(ErrorRecoveryLevel erLevel)
    {
      // The requested level is a floor; escalation only moves up. Example: with
      // CommandRetryCount=3 and HWRestartCount=1, the fourth CommandRetry request gets
      // HardwareRestart. Once the HW counter is 1, the same request gets SoftwareRestart. A count
      // of 0 skips its level.
      if (erLevel == ErrorRecoveryLevel.CommandRetry)
      {
        if (m_CmdRetryCounter >= m_MetaData.CommandRetryCount)
        {
          if (m_HWRestartCounter >= m_MetaData.HWRestartCount)
          {
            if (m_SWRestartCounter >= m_MetaData.SWRestartCount)
            {
              if (m_OSRebootCounter >= m_MetaData.OSRebootCount)
              { 
                // None means every level is exhausted and recovery is to abort.
                return ErrorRecoveryLevel.None;
              }
              return ErrorRecoveryLevel.ComputerRestart;
            }
            return ErrorRecoveryLevel.SoftwareRestart;
          }
          return ErrorRecoveryLevel.HardwareRestart;
        }
        return ErrorRecoveryLevel.CommandRetry;
      }
      else if (erLevel == ErrorRecoveryLevel.HardwareRestart)
      {
        if (m_HWRestartCounter >= m_MetaData.HWRestartCount)
        {
          if (m_SWRestartCounter >= m_MetaData.SWRestartCount)
          {
            if (m_OSRebootCounter >= m_MetaData.OSRebootCount)
            { 
              return ErrorRecoveryLevel.None;
            }
            return ErrorRecoveryLevel.ComputerRestart;
          }
          return ErrorRecoveryLevel.SoftwareRestart;
        }
        return ErrorRecoveryLevel.HardwareRestart;
      }
      else if (erLevel == ErrorRecoveryLevel.SoftwareRestart)
      {
        if (m_SWRestartCounter >= m_MetaData.SWRestartCount)
        {
          if (m_OSRebootCounter >= m_MetaData.OSRebootCount)
          { 
            return ErrorRecoveryLevel.None;
          }
          return ErrorRecoveryLevel.ComputerRestart;
        }
        return ErrorRecoveryLevel.SoftwareRestart;
      }
      else if (erLevel == ErrorRecoveryLevel.ComputerRestart)
      {
        if (m_OSRebootCounter >= m_MetaData.OSRebootCount)
        { 
          return ErrorRecoveryLevel.None;
        }
        return ErrorRecoveryLevel.ComputerRestart;
      }
      // Levels other than the four escalating ones are returned unchanged.
      return erLevel;
    }

    /// <summary>
    /// Check if retry limits have been reached
    /// </summary>
    /// <returns>True if limits reached otherwise false</returns>
    public bool LimitsReached()
    {
      // The limits are checked in fixed order, and the first one hit sets Error. Any one limit
      // aborts, whatever level was chosen. This runs before the increment, so a limit of N allows
      // N attempts and the next one aborts.
      if (m_CommandRetryLimitCounter >= m_MetaData.CommandRetryLimit)
      {
        m_Error = string.Format("Command retry attempts reached limit {0}.", m_MetaData.CommandRetryLimit);
        return true;
      }
      if (m_HWRestartLimitCounter >= m_MetaData.HWRestartLimit)
      {
        m_Error = string.Format("HW restart attempts reached limit {0}.", m_MetaData.HWRestartLimit);
        return true;
      }
      if (m_SWRestartLimitCounter >= m_MetaData.SWRestartLimit)
      {
        m_Error = string.Format("SW restart attempts reached limit {0}.", m_MetaData.SWRestartLimit);
        return true;
      }
      if (m_OSRebootLimitCounter >= m_MetaData.OSRebootLimit)
      {
        m_Error = string.Format("OS reboot attempts reached limit {0}.", m_MetaData.OSRebootLimit);
        return true;
      }
      return false;
    }

    /// <summary>
    /// Check if scan task recovery limit has been reached
    /// </summary>
    /// <param name="scanTask">The scan task to verify</param>
    /// <returns>True if limit reached otherwise false</returns>
    public bool LimitsReached(NanoScannerTask scanTask)
    {
      // Only the Startup task has a limit here; every other task returns false.
      if (scanTask == NanoScannerTask.Startup)
      {
        if (m_StartupRetryCounter >= m_MetaData.StartupRetryCount)
        {
          m_Error = string.Format("Startup restart attempts reached limit {0}.", m_MetaData.StartupRetryCount);
          return true;
        }
      }
      return false;
    }

    /// <summary>
    /// Map the recovery level to the actual work that is needed
    /// </summary>
    /// <param name="erLevel"></param>
    /// <returns>ERWorkType</returns>
    public ERWorkType MapLevelToWork(ErrorRecoveryLevel erLevel)
    {
      if (erLevel == ErrorRecoveryLevel.CommandRetry)
      {
        // This is called after the counter is incremented, so 1 means the first retry since the
        // last reset or restart and gets a plain retry. Later retries get the preprocess work.
        if (m_CmdRetryCounter == 1)
        {
          return ERWorkType.RetryCmd;
        }
        return ERWorkType.PreprocessCmd;
      }
      else if (erLevel == ErrorRecoveryLevel.HardwareRestart)
      {
        return ERWorkType.RestartHW;
      }
      else if (erLevel == ErrorRecoveryLevel.SoftwareRestart)
      {
        return ERWorkType.RestartSW;
      }
      else if (erLevel == ErrorRecoveryLevel.ComputerRestart)
      {
        return ERWorkType.RebootOS;
      }
      return ERWorkType.None;
    }

    #endregion
    #region Private
    private string m_Error;
    private bool m_StartER;
    private ErrorRecoveryKey m_MetaData;
    private int m_CmdRetryCounter;       // Count of Level 1 retry attempts
    private int m_HWRestartCounter;      // Count of Level 2 retry attempts
    private int m_SWRestartCounter;      // Count of Level 3 retry attempts
    private int m_OSRebootCounter;       // Count of Level 4 retry attempts
    private int m_StartupRetryCounter;   // Count of Startup retry attempts

    private int m_CommandRetryLimitCounter; // Limit of Command Retry attempts
    private int m_HWRestartLimitCounter;    // Global overal retry limit
    private int m_SWRestartLimitCounter;    // Global overal retry limit
    private int m_OSRebootLimitCounter;     // Global overal retry limit
  
    private string m_CartridgeTag; // Cartridge barcode tag - unknown when key initialized since ERHelper instantiated at startup comm.
    private int m_SlotPosition;        // Magazine slot position
    #endregion
  }

  /// <summary>
  /// ErrorRecoveryHelper - Manages error recovery business logic for automated recovery.
  /// Based on metadata values and current state determine level to execute.
  /// Also manages the log operations.
  /// </summary>
  public class ErrorRecoveryHelper
  {
    #region Public
    /// <summary>
    /// Constructor
    /// </summary>
      public ErrorRecoveryHelper(ErrorRecoveryKey metadata)
      {
          m_ErrorType = ERErrorType.None;
          m_Enabled = metadata.Enabled;
          // The value is in seconds; Start multiplies by 1000 because WaitOne takes milliseconds,
          // giving 60000.
          m_lockTimeOut = 60; // seconds
          // A Mutex is owned by the thread that acquires it, so Start releases it in its own
          // finally block on the same thread.
          m_lockMutex = new Mutex(); // Create a unnamed sync object

          m_Logger = new ErrorRecoveryLogger(metadata);
          m_State = new ErrorRecoveryState(metadata);
      }

      /// <summary>
      /// Recent error message
      /// </summary>
      public string Error
      {
          get { return m_Error; }
      }

      /// <summary>
      /// Check if error recovery feature is enabled
      /// </summary>
      public bool Enabled
      {
          get { return m_Enabled; }
      }

      /// <summary>
      /// Get recent error type
      /// </summary>
      public ERErrorType ErrorType
      {
          get { return m_ErrorType; }
      }

      /// <summary>
      /// Get the state
      /// </summary>
      public ErrorRecoveryState State
      {
          get { return m_State; }
      }

      /// <summary>
      /// Set the cartridge barcode tag
      /// </summary>
      public string CartridgeTag
      {
          set { m_State.CartridgeTag = value; }
      }

      /// <summary>
      /// Set the cartridge magazine slot position
      /// </summary>
      public int SlotPosition
      {
          set { m_State.SlotPosition = value; }
      }

      /// <summary>
      /// Set the run logger to record error recovery actions in the main run logger
      /// </summary>
      public Logger RunLogger
      {
        get { return m_RunLogger; }
        set 
        { 
          m_RunLogger = value;
          // m_Logger is always set by the constructor, so the run logger is always passed on.
          if (m_Logger != null)
          {
            m_Logger.RunLogger = m_RunLogger;
          }
        }
      }

      /// <summary>
      /// Create a log file
      /// </summary>
      /// <param name="logPath">Log file path</param>
      /// <param name="scannerID">Scanner ID</param>
      /// <returns>True if success otherwise false and check provided member Error</returns>
      public bool CreateLog(string logPath, string scannerID)
      {
          if (! m_Logger.CreateLog(logPath, scannerID))
          {
              m_Error = m_Logger.Error;
              return false;
          }
          return true;
      }

      /// <summary>
      /// Schedule a toggleEx log entry
      /// </summary>
      public void LogToggleEx(int cmdCount, string sMessage)
      {
        // This entry goes straight to the logger without the mutex or the state counters. The
        // command count is whatever the caller passes.
        ErrorRecoveryEntry erRecoveryEntry = new ErrorRecoveryEntry();
        erRecoveryEntry.erScanTask = NanoScannerTask.ToggleEx;
        erRecoveryEntry.erLevel = ErrorRecoveryLevel.CommandRetry;
        erRecoveryEntry.erICCode = RESULT.IC_TOGGLE_EX; // c# marshal for SF_TOGGLE_EX
        erRecoveryEntry.erWork = ERWorkType.RetryCmd;
        m_Logger.AddEntry(erRecoveryEntry, cmdCount, sMessage);
      }

      /// <summary>
      /// Schedule a uncovered error log entry
      /// </summary>
      internal void LogUncoveredError(RESULT result)
      {
        m_Logger.AddEntryUncovered(result, "Uncovered error");
      }

      /// <summary>
      /// Before entering error recovery loop initialize instance state counters 
      /// </summary>
      public void InitializeState()
      {
        // Only the instance counters are reset; the global limit counters carry over from earlier
        // recovery instances.
        m_State.ResetInstanceCounters();
      }

      /// <summary>
      /// Is the error IC returned from a failed startup the startup recovery 
      /// conditions.
      /// </summary>
      /// <param name="rc">The IC error code.</param>
      /// <returns></returns>
      /// <remarks>If StartupRetryAllErrors is true resets on all startup errors</remarks>
      internal bool IsStartupRecovery(RESULT rc)
      {
        // When StartupRetryAllErrors is set, every startup error code qualifies. Otherwise only
        // the codes listed below do.
        if (m_State.StartupRetryAllErrors)
        {
          return true;
        }
        if (rc == RESULT.IC_ANALOG_TIMING_MARK)
        {
          return true;
        }
        if (rc == RESULT.IC_X_MOTOR_NOSTART)
        {
          return true;
        }
        if (rc == RESULT.IC_X_MOTOR_NOSTOP)
        {
          return true;
        }
        if (rc == RESULT.IC_X_MOTOR_STALLED)
        {
          return true;
        }
        if (rc == RESULT.IC_TOGGLE_EX)
        {
            return true;
        }

        if (rc == RESULT.IC_CARTRIDGE_CHANNEL_SHUTTER)
        {
            return true;
        }
        if (rc == RESULT.IC_EXCITATION_DRIVE)
        {
            return true;
        }
        if (rc == RESULT.IC_HW_TOGGLE_FAULT)
        {
            return true;
        }
        if ((int)rc == -9978)
        {
            return true;
        }
        
        return false;
      }

      /// <summary>
      /// Start an automatic error recovery attempt capable of performing the action 
      /// of a preprocess or postprocess operation based on escalating levels of error recovery control. 
      /// All are designed to resolve a set of recognized errors.
      /// </summary>
      /// <returns>ERWorkType code indicating action choice: None, Retry, Preprocess, Postprocess, Abort, or Error.</returns>
      public ERWorkType Start(ErrorRecoveryEntry erEntry)
      {
          // The lock must be aquired in time or the recovery attempt fails.
          // Each thread waits in an atomic queue to access the critical resource to perform error recovery.
          if (! m_lockMutex.WaitOne(m_lockTimeOut * 1000, false))
          {
              // On timeout the method returns before the try block, so no log entry is written and
              // erEntry is left unchanged.
              SetError(ERErrorType.AutoRecoveryFailed, "Error recovery queue waiting timeout.");
              return ERWorkType.Error;
          }
          try
          {
              // erWork is cleared so a value from an earlier call is never returned. Both start
              // paths leave it None when they set the level to None.
              erEntry.erWork = ERWorkType.None;
              if (erEntry.erScanTask == NanoScannerTask.Startup)
              {
                StartStartup(erEntry);
              }
              else
              {
                StartStandard(erEntry);
              }

              // Both paths report exhaustion or refusal by setting the level to None.
              if (erEntry.erLevel == ErrorRecoveryLevel.None)
              {
                // Scheduled to abort so reset the instance counters
                m_State.ResetInstanceCounters();
                SetError(ERErrorType.Abort, string.Format("Error recovery escalation path exhausted"));
                // After this reset, the next failure starts a new instance with the StartRecovery
                // row. The limit counters are kept.
                erEntry.erWork = ERWorkType.Error;
              }
              return erEntry.erWork;
          }
          catch (Exception ex)
          {
              SetError(ERErrorType.AutoRecoveryFailed, string.Format("Error recovery unhandled exception - {0}", ex.Message));
              erEntry.erWork = ERWorkType.Error;
              return erEntry.erWork;
          }
          finally
          {
              // Every outcome is logged, including aborts and exceptions, while the mutex is still
              // held. This keeps rows from concurrent callers in order.
              m_Logger.AddEntry(erEntry, m_State, m_Error);              
              m_lockMutex.ReleaseMutex();
          }
      }
  #endregion
    #region Private
      /// <summary>
      /// Deterimine the error recovery route that should be followed for standard scan tasks
      /// </summary>
      /// <param name="erEntry">Error recovery entry</param>
      private void StartStandard(ErrorRecoveryEntry erEntry)
      {
        // Escalate to the next level based on the requested level and state counters
        ErrorRecoveryLevel level = m_State.MapToEscalateLevel(erEntry.erLevel);
        // The escalated level is written back so the caller and the log row see the level actually
        // chosen.
        erEntry.erLevel = level;
        // Exhaustion skips the limit check and increment; Start handles the abort.
        if (level == ErrorRecoveryLevel.None)
        {
          return;
        }

        // Check and set limits
        if (m_State.LimitsReached())
        {
          // Hitting a global limit clears the limit counters too, so the next failure starts with
          // fresh limits.
          m_State.ResetAllCounters();
          SetError(ERErrorType.Abort, m_State.Error);
          erEntry.erWork = ERWorkType.Error;
          return;
        }
        // The increment must come before MapLevelToWork, which expects the command retry count to
        // include this attempt.
        m_State.IncrementCounterState(level);

        // It is ok to proceed with recovery level
        SetError(ERErrorType.None, "");
        // Clearing the error here gives the log row an empty message for a normal recovery step.
        erEntry.erWork = m_State.MapLevelToWork(level);
      }


      /// <summary>
      /// Deterimine the error recovery route that should be followed for startup scan task.
      /// Startup is not escalated, it does a funicular recovery, and re-enters startup.
      /// Startup can also interupt and restart in progress recovery escalations.
      /// </summary>
      /// <param name="erEntry">Error recovery entry</param>
      private void StartStartup(ErrorRecoveryEntry erEntry)
      {
        // Startup only attempts recovery on explicit errors
        if (IsStartupRecovery(erEntry.erICCode))
        {
          // Check and set limits
          if (! m_State.LimitsReached(NanoScannerTask.Startup))
          {
            // The ErrorEntry erWork member is used in the postprocess opertion to decide the work to perform
            // In startup erWork is overwritten to final work and passed through so the state machine 
            // can avoid re-calling the ERHelper which could interupt recovery in progress
            erEntry.erWork = ERWorkType.StopHW;
            // The level is reported as HardwareRestart to match the HW counters the startup
            // increment raises.
            erEntry.erLevel = ErrorRecoveryLevel.HardwareRestart;

            // It is ok to proceed with recovery level
            m_State.IncrementCounterState(NanoScannerTask.Startup);
            // This path does not call SetError, so ErrorType and Error keep their previous values.
            return;
          }
        }

        // Both a non-qualifying code and an exhausted startup limit end here. Start then resets
        // the instance counters, including the startup retry count.
        erEntry.erLevel = ErrorRecoveryLevel.None; // Startup error cannot be recovered
      }

      /// <summary>
      /// Set the recent error state
      /// </summary>
      private void SetError(ERErrorType type, string err)
      {
        m_ErrorType = type;
        m_Error = err;
      }
      
      private string m_Error;                   // Recent log file error message
      private bool m_Enabled;                   // Error recovery feature enabled
      private ErrorRecoveryLogger m_Logger;     // Error recovery file logger
      private ErrorRecoveryState m_State;       // Error recovery state
      private Mutex m_lockMutex;                // Mutex lock cond var
      private int m_lockTimeOut;                // Mutex lock timeout in seconds
      private ERErrorType m_ErrorType;          // Recent error type
      private Logger m_RunLogger;
      #endregion
  }

}
