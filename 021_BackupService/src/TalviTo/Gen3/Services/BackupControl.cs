/*
 * Runs the backup job as a singleton that the static constructor builds. Building it reads system
 * configuration, opens a log file and creates a database provider. Backup(runs) starts a
 * background task that archives instrument data and optionally exports RCC and MTX sample files
 * for each run. The task reports each step through BackupMgr.PostEvent. Configuration, logger,
 * provider, lock and current task are static and shared, while m_Error holds whichever failure
 * text was written last. BackupMgr must be assigned before a backup runs, and a new request is
 * dropped while the previous task is still running.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Data.SqlClient;
using System.Diagnostics;

using Ionic.Zip;
using Ionic.Zlib;
using Microsoft.SqlServer.Management.Common;
using Microsoft.SqlServer.Management.Smo;



namespace TalviTo.Gen3.Services
{
    public class BackupControl
    {
        #region Members
        /// <summary>
        /// Last failure text. Every helper overwrites it on failure, and DoBackup reads it to fill
        /// error event messages.
        /// </summary>
        string m_Error;        
        bool m_Initialized;
        /// <summary>
        /// Created by the static constructor and returned by Instance.
        /// </summary>
        static BackupControl m_theInstance;
        static TalviTo.Gen3.Core.SystemConfiguration m_SysConfigInfo;
        static DatabaseProvider m_DBProvider;
        static TalviTo.Gen3.Core.Logger m_Logger;
        /// <summary>
        /// Guards DoBackup in StartBackup so two backup bodies never run at once.
        /// </summary>
        static object m_Locker;
        static CancellationTokenSource m_CancellationTokenSource;
        /// <summary>
        /// Last started backup task. IsTaskActive inspects it to reject overlapping requests.
        /// </summary>
        static Task m_theTask;
        /// <summary>
        /// Assigned by the BackupMgr constructor; PostEvent forwards every event through it.
        /// </summary>
        BackupMgr m_BackupMgr;
        #endregion Members   

        // Private constructor to ensure noone else can create one.
        private BackupControl()
        {
            // The lock is created before Initialize, so it exists before any backup can start.
            m_Locker = new object();
            m_Initialized = Initialize();
        }

        // Static constructor. Created on first use.
        static BackupControl()
        {
            // Runs once, before Instance is first read.
            if (m_theInstance == null)
                m_theInstance = new BackupControl();
        }

        /// <summary>
        /// Returns false when settings cannot be read, or when the database provider fails.
        /// Settings failures go to the Windows event log because no logger is open yet. A logger
        /// failure is also reported there, but status is then overwritten by the provider result.
        /// For example, a bad log folder with a working database still returns true.
        /// </summary>
        public bool Initialize()
        {
            bool status = true;

            m_SysConfigInfo = Gen3.Core.SystemConfiguration.ReadSettings(ref m_Error);
            if (m_SysConfigInfo == null)
            {
                TalviTo.Gen3.Core.Logger.WriteToEventLog(m_Error, EventLogEntryType.Error);
                return status = false;
            }

            // Log file name is "{entry assembly name}_{LogName}", so each host process writes its
            // own log in LogFolder.
            string serviceName = System.Reflection.Assembly.GetEntryAssembly().GetName().Name;
            string logFile = string.Format("{0}_{1}", serviceName, m_SysConfigInfo.BackupInfo.LogName);
            status = InitializeLogger(m_SysConfigInfo.FolderInfo.LogFolder, logFile);
            if (!status)
            {
                TalviTo.Gen3.Core.Logger.WriteToEventLog(m_Error, EventLogEntryType.Error);
            }

            status = InitializeDatabaseProvider();
            if (!status)
                return status = false;

            return status = true;
        }

        /// <summary>
        /// The provider is static and kept once created, so later calls reuse it. A failure is
        /// logged through LogMessage, which writes nothing if the logger did not open.
        /// </summary>
        private bool InitializeDatabaseProvider()
        {
            if (m_DBProvider != null)
            {
                return true;
            }
            m_DBProvider = new DatabaseProvider();
            if (!m_DBProvider.Initialize())
            {
                m_Error = m_DBProvider.Error;
                LogMessage(TalviTo.Gen3.Core.MessageType.Error, m_Error);
                return false;
            }
            return true;
        }

        public static BackupControl Instance
        {
            get { return m_theInstance; }
        }

        public static DatabaseProvider DBProvider
        {
            get
            {
                return m_DBProvider;
            }
        }

        public BackupMgr BackupMgr
        {
            set { m_BackupMgr = value; }
        }

        public bool Initialized
        {
            get { return m_Initialized; }
        }

        public string Error
        {
            get { return m_Error; }
        }

        /// <summary>
        /// Disposes any current logger first, so calling this again replaces the log rather than
        /// leaking it.
        /// </summary>
        private bool InitializeLogger(string folder, string file)
        {
            UninitializeLogger();
            m_Logger = new TalviTo.Gen3.Core.Logger();
            if (!m_Logger.Open(folder, file))
            {
                m_Error = m_Logger.Error;
                return false;
            }
            return true;
        }

        private void UninitializeLogger()
        {
            string msg = "";

            if (m_Logger != null)
            {
                // The message is written to the logger that is about to be disposed, so it is its
                // last entry.
                msg = string.Format("Disposing log file");
                LogMessage(TalviTo.Gen3.Core.MessageType.Message, msg);
                m_Logger.Dispose();
                m_Logger = null;
            }
        } 

        /// <summary>
        /// Does nothing until a logger is open. Error and Exception messages also become m_Error,
        /// so the Error property tracks the last logged failure. Logging exceptions are swallowed
        /// so a log problem never stops a backup.
        /// </summary>
        private void LogMessage(TalviTo.Gen3.Core.MessageType type, string msg)
        {
            if (m_Logger == null)
            {
                return;
            }
            try
            {
                if (type == TalviTo.Gen3.Core.MessageType.Error || type == TalviTo.Gen3.Core.MessageType.Exception)
                {
                    m_Error = msg;
                }
                m_Logger.LogMessage(type, msg, false);
            }
            catch (Exception)
            {
            }
        }

        private void LogMessage(ResultType type, string msg)
        {
            TalviTo.Gen3.Core.MessageType msgType = MapResultTypeToMessageType(type);
            LogMessage(msgType, msg);
        }

        /// <summary>
        /// Each ResultType maps to the MessageType of the same name. None, and any unlisted value,
        /// fall back to Message.
        /// </summary>
        TalviTo.Gen3.Core.MessageType MapResultTypeToMessageType(ResultType rt)
        {
            TalviTo.Gen3.Core.MessageType type = TalviTo.Gen3.Core.MessageType.Message;
            switch (rt)
            {
                case ResultType.Message:
                    {
                        type = TalviTo.Gen3.Core.MessageType.Message;
                        break;
                    }
                case ResultType.Error:
                    {
                        type = TalviTo.Gen3.Core.MessageType.Error;
                        break;
                    }
                case ResultType.Exception:
                    {
                        type = TalviTo.Gen3.Core.MessageType.Exception;
                        break;
                    }
                case ResultType.Status:
                    {
                        type = TalviTo.Gen3.Core.MessageType.Status;
                        break;
                    }
                case ResultType.Success:
                    {
                        type = TalviTo.Gen3.Core.MessageType.Success;
                        break;
                    }
                case ResultType.Cancel:
                    {
                        type = TalviTo.Gen3.Core.MessageType.Cancel;
                        break;
                    }
                case ResultType.Pause:
                    {
                        type = TalviTo.Gen3.Core.MessageType.Pause;
                        break;
                    }
                case ResultType.Resume:
                    {
                        type = TalviTo.Gen3.Core.MessageType.Resume;
                        break;
                    }
                default:
                    {
                        type = TalviTo.Gen3.Core.MessageType.Message;
                        break;
                    }
            }

            return type;
        }

        /// <summary>
        /// Downloads every file of type ft for one run into a folder under the backup Location, and
        /// optionally zips them. The folder is {Location}\{FileFolder} for most types; MTX gets its
        /// own subfolder because ft formats as its name. For example, Location=D:\Bak and
        /// FileFolder=Files give D:\Bak\Files\MTXData. Returns false with m_Error set when the run,
        /// its files or the zip step fail.
        /// </summary>
        bool ExportFiles(string runName, SampleTrackingMgr.FileType ft, bool includeRLF, bool zipFiles, bool zipSecure)
        {
            string folder = string.Format(@"{0}\{1}", m_SysConfigInfo.BackupInfo.Location, m_SysConfigInfo.BackupInfo.FileFolder);
            if (ft == SampleTrackingMgr.FileType.MTX)
            {
                folder = string.Format(@"{0}\{1}\{2}Data", m_SysConfigInfo.BackupInfo.Location, m_SysConfigInfo.BackupInfo.FileFolder, ft);
            }
            if (!Directory.Exists(folder))
            {
                Directory.CreateDirectory(folder);
            }

            // The run is needed both to confirm it exists and for the card barcode in the zip
            // name.
            Database.Run r = m_DBProvider.GetRunByFilter(FilterType.RunName, runName);
            if (r == null)
            {
                m_Error = m_DBProvider.Error;
                return false;
            }

            Database.SampleFile[] files = m_DBProvider.GetFilesByFilter(FilterType.RunName, runName, ft, SampleTrackingMgr.DateFilterType.ProcessTime);
            // Only null is treated as "no files". An empty array passes and produces nothing, or
            // an empty zip.
            if (files == null)
            {
                m_Error = string.Format("No {0} files for run {1}.", ft, runName);
                return false;
            }

            List<string> lst = new List<string>();
            foreach (Database.SampleFile sf in files)
            {
                string file = m_DBProvider.DownloadDocument(folder, sf.DocumentID, sf.Name);
                // A document that fails to download returns an empty path; it is skipped along
                // with its RLF, and the loop continues.
                if (!string.IsNullOrEmpty(file))
                {
                    lst.Add(file);
                    if (includeRLF)
                    {
                        // Each file's code set RLF is saved as "{code set name}.RLF". Files
                        // sharing a code set download the same path, and the case-insensitive
                        // Contains keeps it in the list only once, so it is zipped once.
                        Database.CodeSet cs = m_DBProvider.GetCodeSetByID(sf.CodesetID);
                        if (cs != null)
                        {
                            string rlfFile = string.Format("{0}.RLF", cs.Name);
                            file = m_DBProvider.DownloadDocument(folder, cs.DocumentID, rlfFile);
                            if (!string.IsNullOrEmpty(file))
                            {
                                if (!lst.Contains(file, StringComparer.OrdinalIgnoreCase))
                                {
                                    lst.Add(file);
                                }
                            }
                        }
                    }
                }
            }

            if (zipFiles)
            {
                // Zip is written beside the files as "{run}_{barcode}.zip".
                string zipFile = string.Format(@"{0}\{1}_{2}.zip", folder, runName, r.CardInfo.Barcode);
                try
                {
                    ZipFile zip = new ZipFile();
                    zip.CompressionLevel = CompressionLevel.Level7;
                    // When zipSecure is set, the password comes from CustomShellInfo.ArchivePwd.
                    // ZipStrongEncryption then picks AES-256 over weak PKZIP encryption.
                    if (zipSecure)
                    {
                        zip.Password = m_SysConfigInfo.CustomShellInfo.ArchivePwd;
                        if (!m_SysConfigInfo.BackupInfo.ZipStrongEncryption)
                        {
                            zip.Encryption = EncryptionAlgorithm.PkzipWeak;
                        }
                        else
                        {
                            zip.Encryption = EncryptionAlgorithm.WinZipAes256;
                        }
                    }
                    foreach (string f in lst)
                    {
                        // The "/" target puts every file at the zip root, dropping folder paths.
                        zip.AddFile(f, "/");
                    }
                    zip.Save(zipFile);
                    // Originals are deleted only after Save returns. If zipping throws, the
                    // downloaded files stay on disk and false is returned.
                    foreach (string f in lst)
                    {
                        if (File.Exists(f))
                        {
                            File.Delete(f);
                        }
                    }
                }
                catch (Exception ex)
                {
                    m_Error = ex.ToString();
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Builds an instrument archive into a per-machine temp folder through
        /// ArchiveRestoreHelper, then zips that folder into DatabaseFolder as
        /// "{machine}_{yyyyMMdd-hhmmss}.zip". Older zips in that folder are deleted only when the
        /// new one was written.
        /// </summary>
        bool ConManArchive()
        {
            string[] files = null;
            bool status = true;
            bool includeDB = m_SysConfigInfo.BackupInfo.BackupDatabase;
            // BackupLogs is passed as the date argument createArchive takes: DateTime.MinValue
            // when logs are wanted, DateTime.MaxValue when not.
            DateTime logDate = m_SysConfigInfo.BackupInfo.BackupLogs ? DateTime.MinValue : DateTime.MaxValue;
            bool includeSettings = m_SysConfigInfo.BackupInfo.BackupSettings;
            string machineName = Environment.MachineName;
            string auTempFolder = string.Format(@"{0}\{1}", m_SysConfigInfo.BackupInfo.TempLocation, machineName);
            string auFolder = string.Format(@"{0}\{1}", m_SysConfigInfo.BackupInfo.Location, m_SysConfigInfo.BackupInfo.DatabaseFolder);
            string manifestName = m_SysConfigInfo.BackupInfo.ManifestFile;
            TalviTo.Utility.SettingsHelper.Instrument instrument = TalviTo.Utility.SettingsHelper.Instrument.GetInstrument();
            try
            {
                if (!Directory.Exists(auFolder))
                {
                    Directory.CreateDirectory(auFolder);
                }
                if (!Directory.Exists(auTempFolder))
                {
                    Directory.CreateDirectory(auTempFolder);
                }
                // Existing zips are listed before the new one is saved, so the list holds only
                // earlier archives for the cleanup in finally.
                files = Directory.GetFiles(auFolder, "*.zip");
                status = TalviTo.Utility.ArchiveRestoreHelper.createArchive(manifestName, instrument,
                    auTempFolder, null, includeDB, logDate, includeSettings, false, null, 7, 2000, false,false, null, null);
                if (!status)
                {
                    m_Error = TalviTo.Utility.ArchiveRestoreHelper.Error;
                    return status = false;
                }
                string newZip = string.Format(@"{0}\{1}_{2}.zip",
                    auFolder,
                    machineName,
                    DateTime.Now.ToString("yyyyMMdd-hhmmss"));
                // This result is left in status for the finally block, which uses it to decide
                // whether old zips may be removed.
                status = ZipBackup(auTempFolder, newZip);
                return status;
            }
            catch (Exception ex)
            {
                m_Error = ex.ToString();
                LogMessage(TalviTo.Gen3.Core.MessageType.Exception, m_Error);
                return status = false;
            }
            finally
            {
                // The temp folder is always removed. Earlier zips are deleted only when status is
                // true, so a failed archive leaves previous ones in place. Cleanup errors are
                // swallowed so they cannot replace the method's result.
                try
                {
                    if (Directory.Exists(auTempFolder))
                    {
                        Directory.Delete(auTempFolder, true);
                    }
                    if (status && files != null && files.Length > 0)
                    {
                        foreach (string file in files)
                        {
                            if (File.Exists(file))
                            {
                                File.Delete(file);
                            }
                        }
                    }
                }
                catch (Exception){}
            }
        }       

        /// <summary>
        /// Makes a full SQL Server backup through SMO into DatabaseFolder as
        /// "{db}_FULL_{yyyyMMdd_hhmmss}.bak", optionally zipped. Every existing file in the folder
        /// is first renamed to ".old". The finally block deletes every ".old" file whatever the
        /// backup's outcome.
        /// </summary>
        bool BackupDatabase()
        {
            string backupSetDescription = string.Format("Full backup of {0} database", m_SysConfigInfo.DatabaseInfo.Database);
            string backupSetName = m_SysConfigInfo.DatabaseInfo.Database;
            string backupPath = string.Format(@"{0}\{1}", m_SysConfigInfo.BackupInfo.Location, m_SysConfigInfo.BackupInfo.DatabaseFolder);
            string backupFileName = string.Format(@"{0}_FULL_{1}.bak",
                m_SysConfigInfo.DatabaseInfo.Database,
                DateTime.Now.ToString("yyyyMMdd_hhmmss"));
            if (!Directory.Exists(backupPath))
            {
                Directory.CreateDirectory(backupPath);
            }
            string newBackupWithPath = string.Format(@"{0}\{1}", backupPath, backupFileName);

            // GetFiles returns all files here, earlier zips included, so everything present is
            // renamed.
            string[] oldBackups = Directory.GetFiles(backupPath);
            if (oldBackups != null && oldBackups.Length > 0)
            {
                foreach (string file in oldBackups)
                {
                    string newFile = string.Format("{0}.old", file);
                    File.Move(file, newFile);
                }
            }

            ServerConnection connection = null;
            try
            {
                // Connection settings all come from DatabaseInfo; IntegratedSecurity selects
                // Windows authentication.
                SqlConnectionStringBuilder connectionString = new SqlConnectionStringBuilder();
                connectionString.IntegratedSecurity = m_SysConfigInfo.DatabaseInfo.IntegratedSecurity;
                connectionString.DataSource = m_SysConfigInfo.DatabaseInfo.DataSource;
                connectionString.InitialCatalog = m_SysConfigInfo.DatabaseInfo.Database;
                connectionString.UserID = m_SysConfigInfo.DatabaseInfo.User;
                connectionString.Password = m_SysConfigInfo.DatabaseInfo.Password;
                connectionString.ConnectTimeout = m_SysConfigInfo.DatabaseInfo.ConnectionTimeout;


                SqlConnection sqlConnection = new SqlConnection(connectionString.ConnectionString);
                connection = new ServerConnection(sqlConnection);
                Server sqlServer = new Server(connection);
                if (sqlServer == null)
                {
                    m_Error = string.Format("A connection to SQL server {0} was not established.",
                        m_SysConfigInfo.DatabaseInfo.DataSource);
                    return false;
                }
                // Connecting explicitly makes a bad server or credentials throw here, into the
                // catch blocks below.
                sqlServer.ConnectionContext.Connect();
                DateTime tomorrow = DateTime.Now;
                Backup backup = new Backup();
                backup.Action = BackupActionType.Database;
                backup.Database = m_SysConfigInfo.DatabaseInfo.Database;
                backup.BackupSetDescription = backupSetDescription;
                backup.BackupSetName = backupSetName;
                // Initialize overwrites the device's media, Incremental=false makes it a full
                // backup, and NoTruncate leaves the transaction log as it is.
                backup.Initialize = true;
                backup.Incremental = false;
                backup.LogTruncation = BackupTruncateLogType.NoTruncate;
                backup.ExpirationDate = tomorrow;
                BackupDeviceItem deviceItem = new BackupDeviceItem(newBackupWithPath, DeviceType.File);
                backup.Devices.Add(deviceItem);

                backup.SqlBackup(sqlServer);
                backup.Devices.Remove(deviceItem);

                // Zipping writes "{file}.bak.zip" and removes the .bak afterwards. A zip failure
                // returns false but leaves the .bak in place.
                if (m_SysConfigInfo.BackupInfo.ZipDatabase)
                {
                    try
                    {
                        ZipFile zip = new ZipFile();
                        zip.CompressionLevel = CompressionLevel.Level7;
                        if (m_SysConfigInfo.BackupInfo.ZipSecure)
                        {
                            zip.Password = m_SysConfigInfo.CustomShellInfo.ArchivePwd;
                            if (!m_SysConfigInfo.BackupInfo.ZipStrongEncryption)
                            {
                                zip.Encryption = EncryptionAlgorithm.PkzipWeak;
                            }
                            else
                            {
                                zip.Encryption = EncryptionAlgorithm.WinZipAes256;
                            }
                        }
                        zip.AddFile(newBackupWithPath, "/");
                        string zipPath = string.Format("{0}.zip", newBackupWithPath);
                        zip.Save(zipPath);
                        if (File.Exists(newBackupWithPath))
                        {
                            File.Delete(newBackupWithPath);
                        }
                    }
                    catch (Exception ex)
                    {
                        m_Error = ex.ToString();
                        return false;
                    }
                }
                return true;
            }
            catch (SmoException exSql)
            {
                SetException(exSql, "backup");
                return false;
            }
            catch (Exception ex)
            {
                SetException(ex, "backup");
                return false;
            }
            finally 
            {
                // Disconnect is only attempted when the connection was actually opened.
                if (connection != null && connection.IsOpen)
                {
                    connection.Disconnect();
                }
                oldBackups = Directory.GetFiles(backupPath, "*.old");
                if (oldBackups != null && oldBackups.Length > 0)
                {
                    foreach (string file in oldBackups)
                    {
                        File.Delete(file);
                    }
                }
            }            
        }

        /// <summary>
        /// Zips the whole archiveArea directory at the zip root. Encryption follows the global
        /// ZipSecure and ZipStrongEncryption settings, and failures return false with m_Error set.
        /// </summary>
        bool ZipBackup(string archiveArea, string zipFileName)
        {
            try
            {
                ZipFile zip = new ZipFile();
                zip.CompressionLevel = CompressionLevel.Level7;
                if (m_SysConfigInfo.BackupInfo.ZipSecure)
                {
                    zip.Password = m_SysConfigInfo.CustomShellInfo.ArchivePwd;
                    if (!m_SysConfigInfo.BackupInfo.ZipStrongEncryption)
                    {
                        zip.Encryption = EncryptionAlgorithm.PkzipWeak;
                    }
                    else
                    {
                        zip.Encryption = EncryptionAlgorithm.WinZipAes256;
                    }
                }
                zip.AddDirectory(archiveArea, "/");
                zip.Save(zipFileName);
                return true;
            }
            catch (Exception ex)
            {
                m_Error = ex.ToString();
                return false;
            }
        }

        /// <summary>
        /// Sets m_Error to "Exception attempting to {function}: {message}". If there is an inner
        /// exception, its message replaces the outer one. For example, outer "Backup failed" with
        /// inner "Cannot open device" gives "Exception attempting to backup: Cannot open device".
        /// </summary>
        void SetException(System.Exception exSql, string function)
        {
            string msg = string.Format("Exception attempting to {0}", function);
            System.Exception ex = exSql;
            m_Error = string.Format("{0}: {1}", msg, ex.Message);
            ex = ex.InnerException;
            if (ex != null)
            {
                m_Error = string.Format("{0}: {1}", msg, ex.Message);
                ex = ex.InnerException;
            }
        }

        /// <summary>
        /// Logs the event under its mapped type, then hands it to BackupMgr, which raises it to
        /// subscribers on this thread.
        /// </summary>
        void PostEvent(BackupArgs args)
        {
            LogMessage(args.Result, args.Message);
            m_BackupMgr.PostEvent(args);
        }

        /// <summary>
        /// Only a task that exists and is not completed counts as active; faulted or cancelled
        /// tasks count as completed.
        /// </summary>
        bool IsTaskActive()
        {
            if (m_theTask == null)
            {
                return false;
            }
            if (m_theTask.IsCompleted)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Settings are reread on every run, so configuration changes apply without a restart. If
        /// reading fails, the run stops with only an event log entry and no events posted. One args
        /// object is reused for every event, so Name still holds the last run when END is posted.
        /// </summary>
        void DoBackup(List<string> runs)
        {
            m_SysConfigInfo = Gen3.Core.SystemConfiguration.ReadSettings(ref m_Error);
            if (m_SysConfigInfo == null)
            {
                TalviTo.Gen3.Core.Logger.WriteToEventLog(m_Error, EventLogEntryType.Error);
                return;
            }

            BackupArgs args = new BackupArgs();
            args.Operation = OperationType.Progress;
            args.Result = ResultType.Message;
            args.Message = "******************* START BACKUP **************************";
            PostEvent(args);
            args.Message = "ConMan Backup Start";
            PostEvent(args);
            // An archive failure is posted as an Error event, but the run exports still go ahead.
            if (!ConManArchive())
            {
                args.Message = m_Error;
                args.Result = ResultType.Error;
                PostEvent(args);
            }
            // Reset so later progress events are not tagged as errors.
            args.Result = ResultType.Message;

            foreach (string run in runs)
            {
                args.Name = run;
                if (m_SysConfigInfo.BackupInfo.ExportRCCFiles)
                {
                    args.Message = string.Format("Export RCC data run '{0}'", run);
                    PostEvent(args);
                    // RCC zips are never encrypted here, while MTX zips follow ZipSecure. Export
                    // failures are only logged, not posted, and the loop moves on to the next
                    // step.
                    if (!ExportFiles(run, SampleTrackingMgr.FileType.RCC, m_SysConfigInfo.BackupInfo.ExportRLFFiles, 
                        m_SysConfigInfo.BackupInfo.ZipRCCFiles, false))
                    {
                        LogMessage(TalviTo.Gen3.Core.MessageType.Error, m_Error);
                    }
                }

                if (m_SysConfigInfo.BackupInfo.ExportMTXFiles)
                {
                    args.Message = string.Format("Export MTX data run '{0}'", run);
                    PostEvent(args);
                    if (!ExportFiles(run, SampleTrackingMgr.FileType.MTX, m_SysConfigInfo.BackupInfo.ExportRLFFiles, 
                        m_SysConfigInfo.BackupInfo.ZipMTXFiles, m_SysConfigInfo.BackupInfo.ZipSecure))
                    {
                        LogMessage(TalviTo.Gen3.Core.MessageType.Error, m_Error);
                    }
                }
            }
            args.Message = "********************* END BACKUP **************************";
            // Complete routes this event to BackupComplete handlers instead of BackupProgress.
            args.Operation = OperationType.Complete;
            PostEvent(args);
            LogMessage(TalviTo.Gen3.Core.MessageType.Success, "");
        }

        void StartBackup(List<string> runs)
        {
            try
            {
                // The lock serializes backup bodies. Exceptions are caught and logged here, so the
                // task itself finishes without faulting.
                lock (m_Locker)
                {
                    DoBackup(runs);
                }
            }
            catch (Exception ex)
            {
                m_Error = ex.ToString();
                LogMessage(TalviTo.Gen3.Core.MessageType.Exception, m_Error);
            }
        }

        /// <summary>
        /// Returns at once when backups are disabled, or when the previous task is still running;
        /// the busy case logs that task's id and status. Otherwise it starts the work on the
        /// default scheduler and returns without waiting.
        /// </summary>
        public void Backup(List<string> runs)
        {
            string msg = "";
            if (!m_SysConfigInfo.BackupInfo.IsEnabled)
            {
                return;
            }

            try
            {
                if (IsTaskActive())
                {
                    msg = string.Format("Task is busy. TaskID={0}, TaskState={1}.", m_theTask.Id, m_theTask.Status);
                    LogMessage(TalviTo.Gen3.Core.MessageType.Message, msg);
                    return;
                }

                // A new token source is made for each started task, and its token is passed to
                // StartNew.
                m_CancellationTokenSource = new CancellationTokenSource();
                CancellationToken token = m_CancellationTokenSource.Token;
                m_theTask = Task.Factory.StartNew(() =>
                {
                    StartBackup(runs);
                }, token, TaskCreationOptions.None, TaskScheduler.Default);
            }
            catch (Exception ex)
            {
                m_Error = ex.ToString();
                LogMessage(TalviTo.Gen3.Core.MessageType.Exception, m_Error);
            }
        }
    }
}
