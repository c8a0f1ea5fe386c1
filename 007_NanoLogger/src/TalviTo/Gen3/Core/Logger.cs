/*
 * Writes timestamped text lines to one append-mode log file, and bundles static helpers for
 * Windows event logs, registry export and copying, deleting or listing log folders. A caller first
 * opens the file with Open, InitializeRunLog or one of the Initialize overloads; each builds a
 * path, creates its folder and stores the open NanoLogFile in m_LogFile. Every typed LogMessage
 * overload finds the calling method from the stack, formats a line and passes it to
 * LogMessage(string, bool), which locks the file, appends and flushes. Until a file is open,
 * logging does nothing, and setup failures are reported only through the return value and Error.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.IO;
using System.Diagnostics;

using TalviTo.IO;

namespace TalviTo.Gen3.Core
{
    /// <summary>
    /// Canceled shares Cancel's value and Complete shares Success's, so they compare equal and
    /// ToString may print either alias; Cancelled follows on after Cancel and gets its own value.
    /// </summary>
    public enum MessageType
    {
        None,
        Message,
        Error,
        Exception,
        Cancel,
        Canceled = Cancel,
        Cancelled,
        Critical,
        Fail,
        Pause,
        Resume,
        Success,
        Complete = Success,
        Status,
        Warning,
        Event,
        Informative,
        Instrument,
        DEBUG,
        info,
        error,
        Information,
        Application,
        Function,
        INFO,
        Info,
        ERROR,
        EXCEPTION,
        WARNING,
        Normal,
        Fatal,
        Audit,
        COMPLETE,
        Crash,
        DIAGNOSTIC,
        FAILURE,
        GUI,
        Override,
        Protocol,
        RunWarning,
        Text,
        mtDiagInfoMessage
    }

    public enum DownloadLogFolderType
    {
        AnalyzerLib,
        Services,
        PostHyb,
        Imaging,
        MTXFiles,
        RCCFiles,
        RunLogs,
        ConfigFiles,
        ScanFiles,
        RLFFiles,
        ServiceLogs
    }

    /// <summary>
    /// Each name doubles as a Windows event log name, because ExportEventLogToFile passes
    /// ToString() of the value as the log to open.
    /// </summary>
    public enum WindowsEventLogTypes
    {
        System,
        Application
    }

    /// <summary>
    /// The member name, not its number, becomes the file name in ExportRegistry, for example
    /// Registry produces "Registry.reg".
    /// </summary>
    public enum EventLogNameType
    {
        AppEvent = 0,
        SysEvent = 1,
        NDAEvent = 2,
        Registry = 3
    }

    public class Logger:IDisposable
    {
        /// <summary>
        /// Null until an open or initialize call succeeds; LogMessage(string, bool) checks for null
        /// and returns quietly, and the same object serves as the lock for writes.
        /// </summary>
        private NanoLogFile m_LogFile;
        /// <summary>
        /// Set before the file is opened, so after a failed open it can still hold the attempted
        /// path.
        /// </summary>
        private string m_FilePath = null;
        private bool m_IsDisposed = false;
        /// <summary>
        /// Holds the message from the latest failed setup; a later success does not clear it.
        /// </summary>
        private string m_Error = null;
        /// <summary>
        /// Only InitializeRunLog sets this; the Initialize overloads and Open leave it unchanged.
        /// </summary>
        private string m_RunName;

        public Logger()
        {
        }

        public string Error
        {
            get { return m_Error; }
        }

        public string RunName
        {
            get { return m_RunName; }
        }

        public string FilePath
        {
            get { return m_FilePath; }
            set { m_FilePath = value; }
        }

        public NanoLogFile NanoLogFile
        {
            get { return m_LogFile; }
        }

        #region IDisposable implementation
        /// <summary>
        /// The file is closed and disposed only on the isDisposing path; the flag turns every later
        /// call into a no-op, so disposing twice does not touch a nulled file.
        /// </summary>
        protected virtual void Dispose(bool isDisposing)
        {
            if (!m_IsDisposed)
            {
                if (isDisposing)
                {
                    if (null != m_LogFile)
                    {
                        m_LogFile.Close();
                        m_LogFile.Dispose();
                        m_LogFile = null;
                    }
                }
                m_IsDisposed = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion

        #region Configiguration File

        /// <summary>
        /// The path is joined with a backslash, so folder "C:\Logs" and file "app.csv" give
        /// "C:\Logs\app.csv"; Append mode adds to an existing file instead of truncating it. Any
        /// exception becomes a false return with the text in Error.
        /// </summary>
        public bool Open(string folder, string file)
        {
            try
            {
                if (!Directory.Exists(folder))
                {
                    Directory.CreateDirectory(folder);
                }

                m_FilePath = string.Format("{0}\\{1}", folder, file);
                NanoFileHelper.AssertFolderExists(m_FilePath);
                m_LogFile = new NanoLogFile(m_FilePath);
                m_LogFile.Open(FileMode.Append);
            }
            catch (Exception ex)
            {
                m_Error = string.Format("Failed to setup logging: {0}", ex.Message);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Builds folder\RunLogs\&lt;runName&gt;_&lt;yyyy-MM-dd&gt;_&lt;HHmmss&gt;.csv, for example
        /// "Run7_&lt;date&gt;_140307.csv" for a run started at 14:03:07.
        /// </summary>
        public bool InitializeRunLog(string folder, string runName)
        {
            bool nRet = true;
            try
            {
                string sDateTag, sFileTag;
                DateTime dt;

                dt = System.DateTime.Now;
                sDateTag = dt.ToString("yyyy-MM-dd");

                // The time tag has only second resolution, so two runs with the same name started
                // in the same second resolve to one file, and Append mode makes them share it.
                sFileTag = System.DateTime.Now.ToString("HHmmss");
                m_RunName = runName;

                string folderPath = string.Format("{0}\\RunLogs", folder);
                if (!Directory.Exists(folderPath))
                {
                    Directory.CreateDirectory(folderPath);
                }
                m_FilePath = string.Format("{0}\\{1}_{2}_{3}.csv", folderPath, runName, sDateTag, sFileTag);

                NanoFileHelper.AssertFolderExists(m_FilePath);
                m_LogFile = new NanoLogFile(m_FilePath);
                m_LogFile.Open(FileMode.Append);
            }
            catch (Exception ex)
            {
                m_Error = string.Format("Failed to setup {0} logging: {1}", runName, ex.Message);
                nRet = false;
            }

            return nRet;
        }

        /// <summary>
        /// Files are grouped by component and month:
        /// folder\componentName\yyyy-MM\&lt;yyyy-MM-dd&gt;_&lt;HHmmss&gt;_EventLog.csv.
        /// </summary>
        public bool Initialize(string folder, string componentName)
        {
            bool nRet = true;
            try
            {
                string sDateTag, sMonthTag;
                string sFileTag;
                DateTime dt;

                dt = System.DateTime.Now;
                sDateTag = dt.ToString("yyyy-MM-dd");
                sMonthTag = dt.ToString("yyyy-MM");
                sFileTag = System.DateTime.Now.ToString("HHmmss");
                string sFolder = String.Format("{0}\\{1}\\{2}", folder, componentName, sMonthTag);
                if (!Directory.Exists(sFolder))
                {
                    Directory.CreateDirectory(sFolder);
                }

                m_FilePath = String.Format("{0}\\{1}_{2}_EventLog.csv", sFolder, sDateTag, sFileTag);

                NanoFileHelper.AssertFolderExists(m_FilePath);
                m_LogFile = new NanoLogFile(m_FilePath);
                m_LogFile.Open(FileMode.Append);
            }
            catch (Exception ex)
            {
                m_Error = string.Format("Failed to setup {0} logging: {1}", componentName, ex.Message);
                nRet = false;
            }

            return nRet;
        }

        /// <summary>
        /// Adds parentTag and a day level to the layout, giving
        /// folder\componentName\parentTag\yyyy-MM\dd\&lt;yyyy-MM-dd&gt;_&lt;HHmmss&gt;_EventLog.csv.
        /// </summary>
        public bool Initialize(string folder, string componentName, string parentTag)
        {
            bool nRet = true;
            try
            {
                DateTime dt;
                dt = System.DateTime.Now;
                string sDateTag = dt.ToString("yyyy-MM-dd");
                string sMonTag = dt.ToString("yyyy-MM");
                string sDayTag = dt.ToString("dd");
                string sFileTag = System.DateTime.Now.ToString("HHmmss");
                string sFolder = string.Format("{0}\\{1}\\{2}\\{3}\\{4}", folder, componentName, parentTag, sMonTag, sDayTag);
                if (!Directory.Exists(sFolder))
                {
                    Directory.CreateDirectory(sFolder);
                }
                m_FilePath = string.Format("{0}\\{1}_{2}_EventLog.csv", sFolder, sDateTag, sFileTag);

                NanoFileHelper.AssertFolderExists(m_FilePath);
                m_LogFile = new NanoLogFile(m_FilePath);
                m_LogFile.Open(FileMode.Append);
            }
            catch (Exception ex)
            {
                m_Error = string.Format("Failed to setup {0} logging: {1}", componentName, ex.Message);
                nRet = false;
            }

            return nRet;
        }

        #endregion

        public void LogMessage(MessageType type, string msg, string methodName)
        {
            try
            {
                // Frame 0 is this method and frame 1 its direct caller, so frame 2 names the
                // method one level further up, which suits calls made through a wrapper. If the
                // stack is shorter, GetFrame returns null, the exception is swallowed and the
                // message is lost.
                StackTrace trace = new StackTrace();
                MethodBase caller = trace.GetFrame(2).GetMethod();
                string methodFullName = string.Format("{0}.{1}", caller.ReflectedType.FullName, caller.Name);
                string m = "";

                MessageType mt = type;
                if (type == MessageType.None)
                    mt = MessageType.Message;

                // Produces lines such as "App.Worker.Run: Error--->disk full"; the timestamp is
                // added later by LogMessage(string, bool).
                m = string.Format("{0}: {1}--->{2}", methodFullName, mt, msg);

                LogMessage(m, true);
            }
            catch (Exception) { }
        }

        public void LogMessage(MessageType type, string msg)
        {
            try
            {
                // Same caller lookup as the other typed overloads: two frames above this method.
                StackTrace trace = new StackTrace();
                MethodBase caller = trace.GetFrame(2).GetMethod();
                string methodFullName = string.Format("{0}.{1}", caller.ReflectedType.FullName, caller.Name);
                string m = "";

                // None is logged as Message so that the line always carries a readable type.
                MessageType mt = type;
                if (type == MessageType.None)
                    mt = MessageType.Message;

                m = string.Format("{0}: {1}--->{2}", methodFullName, mt, msg);

                LogMessage(m, true);
            }
            catch (Exception) { }
        }

        public void LogMessage(MessageType type, string msg, bool includeStackTrace)
        {
            try
            {
                // The caller is resolved even when includeStackTrace is false, so a failure here
                // drops the message although the name would not be printed.
                StackTrace trace = new StackTrace();
                MethodBase caller = trace.GetFrame(2).GetMethod();
                string methodFullName = string.Format("{0}.{1}", caller.ReflectedType.FullName, caller.Name);
                string m = "";

                MessageType mt = type;
                if (type == MessageType.None)
                    mt = MessageType.Message;

                // Without the caller the line reads "Error, disk full"; with includeStackTrace it
                // is replaced by the caller-prefixed form.
                m = string.Format("{0}, {1}", mt, msg);
                if (includeStackTrace)
                {
                    m = string.Format("{0}: {1}--->{2}", methodFullName, mt, msg);
                }

                LogMessage(m, true);
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Every other LogMessage overload ends here. Null or empty text is skipped, and any write
        /// error is swallowed, so logging never throws to the caller.
        /// </summary>
        public void LogMessage(string msg, bool includeTime = true)
        {
            if (null == m_LogFile) return;

            if (string.IsNullOrEmpty(msg)) return;

            // Serializes threads that share this Logger, so appended lines do not interleave.
            lock (m_LogFile)
            {
                try
                {
                    string msgBody = null;

                    if (includeTime)
                    {
                        // The timestamp uses a sortable local-time format with milliseconds, for
                        // example "<yyyyMMdd> 14:03:07.125, text".
                        msgBody = string.Format("{0}, {1}", DateTime.Now.ToString("yyyyMMdd HH:mm:ss.fff"), msg);
                    }
                    else
                    {
                        msgBody = string.Format("{0}", msg);
                    }

                    m_LogFile.Append(msgBody);
                    // Flushing after each line keeps the file current if the process stops
                    // abruptly, at the cost of one flush per message.
                    m_LogFile.Flush();
                }
                catch (Exception)
                { }
            }

        }
        #region static functions

        /// <summary>
        /// The event source name is the AssemblyTitle of the assembly that holds this class; if
        /// that attribute is absent, title is null and the resulting exception is swallowed like
        /// any other failure.
        /// </summary>
        public static void WriteToEventLog(string sMsg, EventLogEntryType nType)
        {
            try
            {
                Assembly a = System.Reflection.Assembly.GetExecutingAssembly();
                AssemblyTitleAttribute title = (AssemblyTitleAttribute)Attribute.GetCustomAttribute(
                    a, typeof(AssemblyTitleAttribute));

                EventLog eventLog = new EventLog();
                eventLog.Log = "Application";
                eventLog.Source = title.Title;
                eventLog.WriteEntry(sMsg, nType);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Writes one "time, type, source, message" line for each entry whose TimeGenerated lies
        /// within [startTime, endTime], with both ends inclusive. File.Create replaces an existing
        /// file, and exceptions are not caught here, so they reach the caller.
        /// </summary>
        public static void ExportEventLogToFile(WindowsEventLogTypes eventLogType, String destFilePath
            , DateTime startTime, DateTime endTime)
        {
            // "." opens the log on the local machine; eventLogType.ToString() yields "System" or
            // "Application".
            EventLog appEventLog = new EventLog(eventLogType.ToString(), ".");

            using (FileStream fs = System.IO.File.Create(destFilePath))
            {
                StreamWriter log = new StreamWriter(fs);

                foreach (EventLogEntry logEntry in appEventLog.Entries)
                {
                    if (logEntry.TimeGenerated >= startTime && logEntry.TimeGenerated <= endTime)
                    {
                        log.WriteLine(string.Format("{0}, {1}, {2}, {3}"
                            , logEntry.TimeGenerated, logEntry.EntryType.ToString()
                            , logEntry.Source, logEntry.Message));
                    }
                }
                log.Flush();
            }

            appEventLog.Close();
        }

        /// <summary>
        /// Only subdirectories matching filter are deleted, and files directly in path stay. With
        /// recursive false, a non-empty subdirectory throws, and the method returns false after
        /// deleting any folders that came earlier in the list.
        /// </summary>
        public static bool DeleteFolderContent(string path, string filter, bool recursive, ref string err)
        {
            try
            {
                if (string.IsNullOrEmpty(path))
                {
                    err = string.Format("Invalid folder path.");
                    return false;
                }

                if (!Directory.Exists(path))
                {
                    err = string.Format("Folder doesn't exist.");
                    return false;
                }

                string[] directories = Directory.GetDirectories(path, filter);
                foreach (string directory in directories)
                {
                    Directory.Delete(directory, recursive);
                }

                return true;
            }
            catch (Exception ex)
            {
                err = string.Format("Failed to delete folder content {0}. {1}", path, ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Runs regedit in export mode on the TalviTo key under HKEY_LOCAL_MACHINE, writing to
        /// sConfigLogPath\&lt;nEventLogType&gt;.reg.
        /// </summary>
        public static bool ExportRegistry(string sConfigLogPath, EventLogNameType nEventLogType, ref string sError)
        {
            try
            {
                string regPath, regKey;
                regPath = string.Format("{0}\\{1}.reg", sConfigLogPath,nEventLogType.ToString());
                regKey = string.Format("HKEY_LOCAL_MACHINE\\Software\\TalviTo");

                // The path is wrapped in double quotes on the command line, so a quote inside it
                // would split the arguments; such paths are rejected before starting the process.
                if (regPath.IndexOf('"') >= 0)
                {
                    sError = "Failed to backup the registry - invalid path.";
                    return false;
                }
                
                string cmdArgs = string.Format(" /e \"{0}\" {1}", regPath, regKey);

                ProcessStartInfo regEditProcessInfo = new ProcessStartInfo();
                regEditProcessInfo.CreateNoWindow = false;
                regEditProcessInfo.ErrorDialog = false;
                regEditProcessInfo.FileName = "regedit.exe";
                regEditProcessInfo.Arguments = cmdArgs;
                regEditProcessInfo.UseShellExecute = false;

                Process regEditProcess = Process.Start(regEditProcessInfo);
                // Waits at most ten seconds, then returns true without reading the exit code, so
                // true means regedit was started, not that the export finished.
                regEditProcess.WaitForExit(10 * 1000);
                regEditProcess.Close();

                return true;
            }
            catch (Exception ex)
            {
                sError = string.Format("Failed to backup the registry - {0}.", ex.Message);
                return false;
            }
        }

        /// <summary>
        /// A file that does not exist counts as success; only an exception from File.Delete yields
        /// false.
        /// </summary>
        public static bool DeleteFile(string path, ref string err)
        {
            try
            {
                if (File.Exists(path))
                {
                    File.Delete(path);
                }

                return true;
            }
            catch (Exception ex)
            {
                err = string.Format("Failed to delete file {0}. {1}", path, ex.Message);
                return false;
            }
        }

        /// <summary>
        /// An empty or missing path returns false without setting err. Deletion stops at the first
        /// file that fails, and files deleted before it stay deleted.
        /// </summary>
        public static bool DeleteAllFiles(string path, string filter, ref string err)
        {
            try
            {
                if (string.IsNullOrEmpty(path))
                {
                    return false;
                }

                if (!Directory.Exists(path))
                {
                    return false;
                }

                string[] files = Directory.GetFiles(path, filter, SearchOption.TopDirectoryOnly);
                foreach (string file in files)
                {
                    try
                    {
                        File.Delete(file);
                    }
                    catch (Exception ex)
                    {
                        err = "Exception deleting file '" + file + "': " + ex.ToString();
                        return false;
                    }
                }

                return true;
            }
            catch (Exception ex)
            {
                err = "Exception deleting files from path '" + path + "': " + ex.ToString();
                return false;
            }
        }

        /// <summary>
        /// Collects file paths only and creates no archive. recursionLevel 1 lists just searchPath;
        /// 2 adds its direct subfolders, and so on. A value of 0 or below never reaches 1 as it
        /// counts down, so the whole tree is walked.
        /// </summary>
        public static void AddFilesToZip(string searchPath, int recursionLevel, List<string> files)
        {
            DirectoryInfo dirInfo = new DirectoryInfo(searchPath);
            DirectoryInfo[] directories = dirInfo.GetDirectories();

            // Subfolder files are added before this folder's own files, so deeper paths come first
            // in the list.
            if (recursionLevel != 1)
            {
                //Search sub-directories first
                foreach (DirectoryInfo directory in directories)
                {
                    AddFilesToZip(directory.FullName, recursionLevel - 1, files);
                }
            }

            {
                //Add the files for the current directory
                FileInfo[] fileInfo = dirInfo.GetFiles();
                foreach (FileInfo file in fileInfo)
                {
                    files.Add(file.FullName);
                }
            }
        }

        /// <summary>
        /// Same walk and ordering as the List&lt;string&gt; overload, filling an ArrayList instead.
        /// </summary>
        public static void AddFilesToZip(string searchPath, int recursionLevel, ArrayList files)
        {
            DirectoryInfo dirInfo = new DirectoryInfo(searchPath);
            DirectoryInfo[] directories = dirInfo.GetDirectories();

            if (recursionLevel != 1)
            {
                //Search sub-directories first
                foreach (DirectoryInfo directory in directories)
                {
                    AddFilesToZip(directory.FullName, recursionLevel - 1, files);
                }
            }

            {
                //Add the files for the current directory
                FileInfo[] fileInfo = dirInfo.GetFiles();
                foreach (FileInfo file in fileInfo)
                {
                    files.Add(file.FullName);
                }
            }
        }

        /// <summary>
        /// Copies depth-first and overwrites existing target files. The first failure stops the
        /// walk with its message in sErr, and everything copied before it remains.
        /// </summary>
        public static bool CopyFolder(DirectoryInfo source, DirectoryInfo target, ref string sErr)
        {
            bool nRet = false;

            try
            {
                if (!Directory.Exists(target.FullName))
                {
                    Directory.CreateDirectory(target.FullName);
                }

                // copy files
                foreach (FileInfo file in source.GetFiles())
                {
                    file.CopyTo(Path.Combine(target.ToString(), file.Name), true);
                }

                // copy subdirectories
                foreach (DirectoryInfo subdir in source.GetDirectories())
                {
                    // CreateSubdirectory also returns an existing folder, so copying into a target
                    // that already holds the tree merges into it.
                    DirectoryInfo nextTargetFolder = target.CreateSubdirectory(subdir.Name);
                    if (!CopyFolder(subdir, nextTargetFolder, ref sErr)) return false;
                }

                nRet = true;
            }
            catch (Exception ex)
            {
                sErr = ex.Message;
            }
            return nRet;
        }

        /// <summary>
        /// A missing source folder makes CopyFolder fail when it lists files, so that error appears
        /// in sError with the "Unable to copy log folder" prefix rather than as an exception.
        /// </summary>
        public static bool ExportLogs(string sSrcPath, string sDstPath, ref string sError)
        {
            try
            {
                if (!Directory.Exists(sDstPath))
                {
                    Directory.CreateDirectory(sDstPath);
                }

                DirectoryInfo dirInfo = new DirectoryInfo(sSrcPath);
                DirectoryInfo targetInfo = new DirectoryInfo(sDstPath);
                if (!CopyFolder(dirInfo, targetInfo, ref sError))
                {
                    sError = string.Format("Unable to copy log folder: {0}", sError);
                    return false;
                }
                return true;
            }
            catch (Exception ex)
            {
                sError = string.Format("Exception coping log folder: {0}", ex.Message);
                return false;
            }
        }
        #endregion
    }
}
