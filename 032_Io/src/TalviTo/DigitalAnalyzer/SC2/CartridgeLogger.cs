/*
 * Writes per-cartridge CSV logs (AFS, focus, messages, surface, XYZ and scan-time estimates) into
 * a dated folder. It also appends a lane statistics row per lane and forwards status messages to
 * the scan task and the run log. CreateLogFiles must run first: it stores the cartridge tag and
 * the dated path that every log path is built from. It always creates the message log, and creates
 * each other log only when its settings flag is above zero. The Log and Flush methods check the
 * same flags, so they expect a log whose flag is on to be open. CloseLogFiles closes all six
 * handles.
 */
using System;
using System.IO;
using TalviTo.IO;
using TalviTo.Utilities.Win32;
using TalviTo.IO.ConfigNDA;
using TalviTo.Gen3.Core;
using System.Diagnostics;

namespace TalviTo.DigitalAnalyzer.SC2
{
  public class CartridgeLogger
  {
    /// <summary>
    /// Set only by the controller constructor; when it is null, LogInfoMSG skips reporting to the
    /// scan task.
    /// </summary>
    private NanoScanTask m_ScanTask;
    private TalviTo.IO.NanoLogFile m_LogFileAFS;
    private TalviTo.IO.NanoLogFile m_LogFileFocus;
    private TalviTo.IO.NanoLogFile m_LogFileMSG;
    private TalviTo.IO.NanoLogFile m_LogFileSurf;
    private TalviTo.IO.NanoLogFile m_LogFileXYZ;
    private TalviTo.IO.NanoLogFile m_LogFileSTE;

    private Logger m_RunLogger;
    private TalviTo.IO.NanoCartridgeTag m_Tag;
    private string m_DatePath;
    private bool m_ReportMessages;
    private string m_Error;
    /// <summary>
    /// Only the controller constructor sets this. Every Create, Log and Flush flag check below
    /// reads it.
    /// </summary>
    private SettingsKey m_SettingsKey;

    public CartridgeLogger()
    {
      InitializeDefaults();
    }
    public CartridgeLogger(MainController controller)
    {
      InitializeDefaults();
      m_RunLogger = controller.RunLogger;
      m_ScanTask = controller.ScanTask;
      m_SettingsKey = controller.Config.Settings;                
    }

    public NanoLogFile LogFileMSG { get { return m_LogFileMSG; } }
    public bool LogSTE { get { return (m_SettingsKey.LogCartSTE > 0); } }
    public bool ReportMessages
    {
      get { return m_ReportMessages; }
      set { m_ReportMessages = value; }
    }
    public string Error
    {
      get{return m_Error;}
    }
    public string DatePath
    {
      get { return m_DatePath; }
    }
    public Logger RunLogger
    {
      get { return m_RunLogger; }
      set { m_RunLogger = value; }
    }

    public void CloseLogFiles()
    {
      NanoFileHelper.CloseLogFile( m_LogFileAFS );
      NanoFileHelper.CloseLogFile(m_LogFileFocus);
      NanoFileHelper.CloseLogFile(m_LogFileMSG);
      NanoFileHelper.CloseLogFile(m_LogFileSTE);
      NanoFileHelper.CloseLogFile(m_LogFileSurf);
      NanoFileHelper.CloseLogFile(m_LogFileXYZ);
    }

    /// <summary>
    /// Returns false with m_Error already filled in by CreateLogFile.
    /// </summary>
    private bool CreateAFS()
    {
      string columnHeaders = "Lane,Fov,Slice,Z,Score,Max,Avg,Min";
      m_LogFileAFS = CreateLogFile("AFS", columnHeaders);
      if (m_LogFileAFS == null)
      {
        return false;
      }
      return true;
    }
    private bool CreateFocus()
    {
      string columnHeaders = "Lane,Fov,zPred,zObs,zRange,Score,Max,Min";
      m_LogFileFocus = CreateLogFile("Focus", columnHeaders);
      if (m_LogFileFocus == null)
      {
        return false;
      }
      return true;
    }
    private NanoLogFile CreateLogFile(string logID, string columnHeaders)
    {
      try
      {
        string filePath = GetLogPath(logID);

        NanoLogFile logFile = new NanoLogFile(filePath);
        // FileMode.Create replaces any existing file with the same cartridge key and type, so each
        // log starts empty on every CreateLogFiles call.
        if (!logFile.Open(FileMode.Create))
        {
          m_Error = logFile.Error;
          return null;
        }

        // Optional columns
        if( !string.IsNullOrEmpty(columnHeaders) && !logFile.Append(columnHeaders))
        {
          m_Error = logFile.Error;
          return null;
        }

        return logFile;
      }
      catch (Exception ex)
      {
        // Any exception, such as one raised while building the path from the tag, ends here as
        // null with the log ID named in m_Error.
        m_Error = string.Format("Failed to create log file {0}: {1}", logID, ex.Message);
        return null;
      }
    }
    public bool CreateLogFiles( string logPath,TalviTo.IO.NanoCartridgeTag tag)
    {
      // Saved for downstream use
      m_Tag = tag;

      // Create dated log folder
      m_DatePath = NanoFileHelper.GetDatedPath(logPath, tag.Date.ToString());
      // The folder is created before any file. The Create calls below build their paths from
      // m_DatePath and m_Tag, so both must be set before them.
      NanoFileHelper.AssertFolderPathExists(m_DatePath);

      if ( m_SettingsKey.LogCartAFS > 0 )
      {
        if (!CreateAFS())
        {
          return false;
        }
      }
      if ( m_SettingsKey.LogCartFocus > 0 )
      {
        if (!CreateFocus())
        {
          return false;
        }
      }
      // The message log is created whatever the settings say, because LogInfoMSG writes to it
      // unconditionally. Returning on the first failure leaves the logs already opened for
      // CloseLogFiles to close.
      if (!CreateMSG())
      {
        return false;
      }
      if (m_SettingsKey.LogCartSurf > 0)
      {
        if (!CreateSurf())
        {
          return false;
        }
      }
      if (m_SettingsKey.LogCartXYZ > 0)
      {
        if (!CreateXYZ())
        {
          return false;
        }
      }
      if (m_SettingsKey.LogCartSTE > 0)
      {
        if (!CreateSTE())
        {
          return false;
        }
      }

      return true;
    }

    private bool CreateMSG()
    {
      string columnHeaders = null;                    //< nothing required by HWService
      m_LogFileMSG = CreateLogFile("MSG", columnHeaders);
      if (m_LogFileMSG == null)
      {
        return false;
      }
      // With auto-flush on, each status message reaches disk as soon as it is appended.
      m_LogFileMSG.bAutoFlush = true;
      return true;
    }

    private bool CreateSTE()
    {
      string columnHeaders = "Time, SlotPos, CartTimeLeft(ms), RunTimeLeft(ms), Progress(pct)";
      m_LogFileSTE = CreateLogFile("STE", columnHeaders);
      if (m_LogFileSTE == null)
      {
        return false;
      }
      m_LogFileSTE.bAutoFlush = true;
      return true;
    }

    private bool CreateSurf()
    {
      string columnHeaders = "Lane#,Block#,FovCnt,AFCnt,FovFailed,FQAvg,zAx,zBy,zCz,zR2";
      m_LogFileSurf = CreateLogFile("Surf", columnHeaders);
      if (m_LogFileSurf == null)
      {
        return false;
      }
      return true;
    }
    private bool CreateXYZ()
    {
      string columnHeaders = "X, Y, Z, Lane, Fov, Time";
      m_LogFileXYZ = CreateLogFile("XYZ", columnHeaders);
      if (m_LogFileXYZ == null)
      {
        return false;
      }
      return true;
    }

    public void FlushAFS()
    {
      if (m_SettingsKey.LogCartAFS > 0)
      {
        // Checks only the flag, so it expects the AFS log to have been created whenever the flag
        // is on.
        m_LogFileAFS.Flush();
      }
    }
    public void FlushXYZ()
    {
      if (m_SettingsKey.LogCartXYZ > 0 && m_LogFileXYZ != null)
      {
        m_LogFileXYZ.Flush();
      }
    }

    private string GetLogPath(string sType)
    {
      // For example, a date path of C:\Logs\D, a cartridge key of C1 and the type Focus give
      // C:\Logs\D\C1_Focus.csv.
      return string.Format("{0}\\{1}_{2}.csv", m_DatePath, m_Tag.ToCartridgeKey(), sType);
    }

    private void InitializeDefaults()
    {
      // The run logger and the settings key are not touched here, so the controller constructor's
      // values survive.
      m_ScanTask = null;
      m_ReportMessages = false;
      m_LogFileAFS = null;
      m_LogFileFocus = null;
      m_LogFileMSG = null;
      m_LogFileSTE = null;
      m_LogFileSurf = null;
      m_LogFileXYZ = null;
      m_DatePath = null;
      m_Tag = null;
      m_Error = null;
    }

    /// <summary>
    /// Logs the message to the run log
    /// </summary>
    internal void LogRunMessage(MessageType type, string msg)
    {
      // Without a run logger, the message still reaches the scan task and the message file through
      // LogInfoMSG.
      if (m_RunLogger == null) return;
      try
      {
        m_RunLogger.LogMessage(type, msg);
      }
      catch (Exception)
      {
        // Don't want a logging problem to stop the flow
      }
    }

    public void LogAFS(string sLine)
    {
      // Writes only when the flag is on. The line is buffered until FlushAFS, unlike the focus and
      // surface logs, which flush on every line.
      if ( m_SettingsKey.LogCartAFS > 0 )
      {
        m_LogFileAFS.Append( sLine );
      }
    }
    public void LogFocus( string sLine )
    {
      if (m_SettingsKey.LogCartFocus > 0)
      {
        m_LogFileFocus.Append( sLine );
        m_LogFileFocus.Flush();
      }
    }
    /// <summary>
    /// Sends the message to the scan task, then to the run log, then to the message file. The
    /// return value reflects only the file write.
    /// </summary>
    public bool LogInfoMSG(NanoStatusInfo info)
    {
      if (m_ScanTask != null)
      {
        m_ScanTask.ReportInfo(info);
      }
      LogRunMessage(MessageType.Application, info.Name + "," + info.Value);

      return SystemHelper.LogStatusMessage(m_LogFileMSG, info.Name, info.Value);
    }
    public bool LogInfoMSG(string message)
    {
      // A single string is logged under the name "Lane".
      return LogInfoMSG(new NanoStatusInfo("Lane", message));
    }
    public bool LogInfoMSG(string name, string message)
    {
      return LogInfoMSG(new NanoStatusInfo(name, message));
    }
    
    public bool LogLaneStats(LaneModel lane)
    {
      bool success = true;
      const string STAT_PATH = "{0}\\{1}_LaneStats.csv";

      // The stats file is named by the tag's date rather than the cartridge key. Every lane logged
      // into this folder with that date therefore appends to the same file.
      string filePath = string.Format(STAT_PATH, m_DatePath, m_Tag.Date);
      // Checked before the writer opens, because append mode creates the file; the header row is
      // written only when the file was new.
      bool fileExists = File.Exists(filePath);

      StreamWriter sw = null;
      // Minutes since the lane started, for example 90 seconds is written as 1.50.
      double elapsedMinutes = (DateTime.Now - lane.m_TimeStarted).TotalMinutes;

      try
      {
        MemoryStatus memStatus = Win32Memory.CheckMemoryStatus();
        Process p = Process.GetCurrentProcess();

        sw = new StreamWriter(filePath, true);
        if (!fileExists)
        {
          sw.WriteLine("Date,CartridgeID,LaneID,FovCap,X,Y,uZ,Temp,TimeSpan,RFCount,EmptyBlocks,Time,ProcessHandles,ProcessAvailMB,PagingAvailMB,PhysAvailMB");
        }
        sw.Write(lane.m_CartInfo.Date.ToString());
        sw.Write(",");
        sw.Write(lane.m_CartInfo.CartridgeID);
        sw.Write(",");
        sw.Write(lane.m_SampleNumber);
        sw.Write(",");
        sw.Write(lane.m_FovCaptured);
        sw.Write(",");
        sw.Write(lane.m_CenterPos.X.ToString("0.00"));
        sw.Write(",");
        sw.Write(lane.m_CenterPos.Y.ToString("0.00"));
        sw.Write(",");
        sw.Write(lane.AvgGoodZ.ToString("0.00"));
        sw.Write(",");
        sw.Write(lane.m_TempInit.ToString("0.00"));
        sw.Write(",");
        sw.Write(elapsedMinutes.ToString("0.00"));
        sw.Write(",");
        sw.Write(lane.m_SurfaceAttempts);
        sw.Write(",");
        sw.Write(lane.m_EmptyBlockCount);
        sw.Write(",");
        sw.Write(DateTime.Now.ToString("HH:mm:ss"));
        sw.Write(",");
        sw.Write(p.HandleCount);
        sw.Write(",");
        // Shifting right by 20 converts bytes to megabytes, for example 3,221,225,472 >> 20 =
        // 3072.
        sw.Write(memStatus.VirtualAvailable >> 20);
        sw.Write(",");
        sw.Write(memStatus.PageFileAvailable >> 20);
        sw.Write(",");
        sw.Write(memStatus.PhysicalAvailable >> 20);
        sw.WriteLine();
        sw.Flush();
      }
      catch (Exception)
      {
        // Any failure, including the memory query, returns false, and a row may be left half
        // written.
        success = false;
      }
      if (sw != null)
      {
        // The writer is closed outside the try, so it is released whether or not the write
        // succeeded.
        sw.Close();
      }
      return success;
    }
    public void LogScanTimeEventArgs( ScanProgressChangedEventArgs spcea )
    {
      NanoScanStatusInfo spea = spcea.ScanStatusInfo;
      if (spea != null)
      {
        int timeLeftCart = spea.TimeLeftDevice.GetTotalSeconds();
        int timeLeftRun = spea.TimeLeftRun.GetTotalSeconds();
        int progressPct = spcea.ProgressPercentage;
        // ActiveDeviceIndex counts from zero while the logged slot counts from one, so index 0 is
        // written as slot 1. The values are computed even when the STE log is off.
        int slotPos = spea.ActiveDeviceIndex + 1;
        if (m_SettingsKey.LogCartSTE > 0 && m_LogFileSTE != null)
        {
          NanoDateTime time = NanoDateTime.Now;
          m_LogFileSTE.Append(string.Format("{0}, {1}, {2}, {3}, {4}",
                                            time.TimeCS, slotPos, timeLeftCart, timeLeftRun, progressPct));
        }
      }
    }
    public void LogSurf( string sLine )
    {
      if ( m_SettingsKey.LogCartSurf > 0 )
      {
        m_LogFileSurf.Append( sLine );
        // Each surface line is flushed at once. An XYZ line below waits for FlushXYZ.
        m_LogFileSurf.Flush();
      }
    }
    public void LogXYZ( string sLine )
    {
      if ( m_SettingsKey.LogCartXYZ > 0 )
      {
        m_LogFileXYZ.Append( sLine );
      }
    }

    /// <summary>
    /// The "#.00" format drops the leading zero: 0.5 gives ".50", 0 gives ".00" and 3.5 gives
    /// "3.50".
    /// </summary>
    static public string ToString(NanoCoordinate pos)
    {
      return string.Format("{0:#.00}, {1:#.00}, {2:#.00}", pos.X, pos.Y, pos.Z);
    }
  }
}
