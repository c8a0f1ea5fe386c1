using System;
using System.Linq;
using System.IO;

using TalviTo.NanoCore;
using TalviTo.IO;
using TalviTo.DigitalAnalyzer.IC2;

namespace TalviTo.DigitalAnalyzer.SC2
{
  /// <summary>
  /// Move motor timing
  /// </summary>
  public class MoveTimeLogger
  {

    #region Public
    /// <summary>
    /// Constructor
    /// </summary>
    public MoveTimeLogger()
    {
      m_Log = null;
      m_Error = null;
    }

    /// <summary>
    /// Get the recent error message
    /// </summary>
    public string Error
    {
      get { return m_Error; }
    }

    /// <summary>
    /// Close the log file
    /// </summary>
    public void CloseLog()
    {
      NanoFileHelper.CloseLogFile(m_Log);
    }

    /// <summary>
    /// Create a move time log file
    /// </summary>
    /// <param name="sLogFolder">Log folder path</param>
    /// <returns>True on success otherwise false and check Error property</returns>
    public bool CreateLog(string sLogFolder)
    {
      // The file name is fixed, so each run in the same folder appends to one MoveTimeLog.csv.
      string sLog = string.Format("{0}\\{1}.csv", sLogFolder, m_LogTag);
      NanoFileHelper.AssertFolderExists(sLog);
      try
      {
        m_Log = new NanoLogFile(sLog);
        // The header is written only when the file is new, so an existing log keeps a single
        // header row.
        if (!File.Exists(m_Log.FilePath))
        {
          string sHdr = "DateTime,xSrc,ySrc,zSrc,zDst,Duration(ms),Result";
          m_Log.Open(FileMode.Append);
          m_Log.Append(sHdr);
          m_Log.Close();
        }
      }
      catch (Exception ex)
      {
        m_Error = string.Format("Failed to open {0}: {1}", m_LogTag, ex.Message);
        return false;
      }
      return true;
      }

      /// <summary>
      /// Log a move timing
      /// </summary>
      /// <returns>True on success, otherwise false</returns>
      public bool LogMessage(NanoCoordinate pNow, double zDst, int timeMS, IRESULT iRes)
      {
        if (m_Log == null)
        {
          m_Error = string.Format("Failed to log move time: file handle null.");
          return false;
        }
        // The Result column is 1 for Ok and 0 for any other result.
        int nRes = (iRes == IRESULT.Ok) ? 1 : 0;

        try
        {
          // There are seven fields to match the header. Coordinates are rounded to one decimal, so
          // 12.345 is written as 12.3.
          string sNow = string.Format("{0}, {1:F1}, {2:F1}, {3:F1}, {4:F1}, {5}, {6}", SystemHelper.GetDateTimeCS(),
            pNow.X, pNow.Y, pNow.Z, zDst, timeMS, nRes);
          // The file is opened and closed for each row, so no handle stays open between moves.
          m_Log.Open(FileMode.Append);
          m_Log.Append(sNow);
          m_Log.Flush();
          m_Log.Close();
        }
        catch (Exception ex)
        {
          m_Error = string.Format("Could not write to {0}: {1}", m_LogTag, ex.Message);
          return false;
        }
        return true;
      }
      #endregion

      #region Private
    private const string m_LogTag = "MoveTimeLog";
    private NanoLogFile m_Log;
    private string m_Error;
    #endregion

    }
}
