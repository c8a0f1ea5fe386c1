using System;
using System.IO;
using System.Linq;
using System.Collections.Generic;

// using TalviTo.Core; (nothing declares it)
using TalviTo.Gen3.WC;
using TalviTo.Gen3.Core;
using TalviTo.Gen3.Database;
using TalviTo.Gen3.Services;
using TalviTo.Gen3.Services.SampleTrackingMgr;
using TalviTo.Gen3.Instrument;
// using TalviTo.Gen3.Services.BackupMgr; (a class here, not a namespace)
using LogType = TalviTo.Gen3.Database.LogType;
using ConfigurationType = TalviTo.Gen3.Database.ConfigurationType;
using FileType = TalviTo.Gen3.Services.SampleTrackingMgr.FileType;
using DateFilterType = TalviTo.Gen3.Services.SampleTrackingMgr.DateFilterType;

using Ionic.Zip;
using Ionic.Zlib;

namespace TalviTo.Gen3.Core
{
    public class RunArchive
    {
        /// <summary>
        /// Categories of archived files. Each name becomes the top folder of its ZIP entries, and
        /// the declaration order sets the order in which categories are written.
        /// </summary>
        private enum ArchiveTypes
        { 
            ConfigFiles = 0,
            MTXFiles,
            RunLogs,
            ScanFiles,
            Services,
            EventLogs
        }

        /// <summary>
        /// PostHyb gathers every category; Service gathers only run logs and configuration files.
        /// </summary>
        public enum RunArchiveType
        { 
            PostHyb = 0,
            Service
        }

        private bool _isValid;
        private string _error;
        private RunArchiveType _runArchiveType;
        private string _runName;
        private int _runID;
        private DateTime _runStartTime;
        private DateTime _runEndTime;
        private List<ArchiveFile> _runLogs;
        private List<ArchiveFile> _scanFiles;
        private List<ArchiveFile> _mtxFiles;
        private List<ArchiveFile> _configFiles;
        private List<ArchiveFile> _gen3LogFiles;
        private List<ArchiveFile> _eventLogs;
        /// <summary>
        /// Maps each category to the same list instance held in the matching field, so items the
        /// builders append are seen by ToZipStream without copying. Services maps to _gen3LogFiles.
        /// </summary>
        private Dictionary<ArchiveTypes, List<ArchiveFile>> _archiveListIndex;
        /// <summary>
        /// Maps each entry name to its source file. ToZipStream fills it, and the OpenStream and
        /// CloseStream callbacks read it during Save.
        /// </summary>
        private Dictionary<string, ArchiveFile> _archiveIndex;

        public bool IsValid
        {
            get { return this._isValid;  }
        }

        public string Error
        {
            get { return this._error; }
        }

        public string ArchiveName
        {
            // Built from the run name and run start time: a run named Run42 gives
            // Run42_<yyyy-MM-dd_HHmmss>_LOGS.ZIP. Before the full constructor sets them, the name
            // part is empty and the time is the default DateTime.
            get { return string.Format("{0}_{1}_LOGS.ZIP", this._runName, this._runStartTime.ToString("yyyy-MM-dd_HHmmss")); }
        }

        /// <summary>
        /// Creates empty lists and registers all six in the category map. IsValid stays false, and
        /// ToZipStream on an instance built only this way yields an archive with no entries.
        /// </summary>
        public RunArchive()
        { 
            this._error = string.Empty;
            this._isValid = false;
            this._runLogs = new List<ArchiveFile>();
            this._scanFiles = new List<ArchiveFile>();
            this._mtxFiles = new List<ArchiveFile>();
            this._configFiles = new List<ArchiveFile>();
            this._gen3LogFiles = new List<ArchiveFile>();
            this._eventLogs = new List<ArchiveFile>();
            this._archiveIndex = new Dictionary<string, ArchiveFile>();
            this._archiveListIndex = new Dictionary<ArchiveTypes, List<ArchiveFile>>();
            
            this._archiveListIndex.Add(ArchiveTypes.ConfigFiles, this._configFiles);
            this._archiveListIndex.Add(ArchiveTypes.MTXFiles, this._mtxFiles);
            this._archiveListIndex.Add(ArchiveTypes.RunLogs, this._runLogs);
            this._archiveListIndex.Add(ArchiveTypes.ScanFiles, this._scanFiles);
            this._archiveListIndex.Add(ArchiveTypes.Services,this._gen3LogFiles);
            this._archiveListIndex.Add(ArchiveTypes.EventLogs, this._eventLogs);
        }

        
        /// <summary>
        /// Throws FileNotFoundException when RunLogFile does not exist. Otherwise it collects files
        /// according to ArchiveType, searching the run log's own folder for the run's other logs.
        /// </summary>
        public RunArchive(RunArchiveType ArchiveType, string RunName, int RunID, string RunLogFile)
            :this()
        {
            this._runArchiveType = ArchiveType;
            this._runName = RunName;
            this._runID = RunID;

            FileInfo _runLogFileInfo = new FileInfo(RunLogFile);
            if (!_runLogFileInfo.Exists)
            { throw new FileNotFoundException("File not found", RunLogFile); }

            // The run log's creation time names the archive. Its last-write time sets the month
            // window for service logs and the cutoff for AnalyzerLib logs.
            this._runStartTime = _runLogFileInfo.CreationTime;
            this._runEndTime = _runLogFileInfo.LastWriteTime;

            if (this._runArchiveType == RunArchiveType.PostHyb)
            {
                // The && chain stops at the first builder that returns false, so later categories
                // stay empty. A missing configuration file, for instance, also skips scan, MTX,
                // service and event log collection.
                this._isValid = this.BuildRunLogsList(Path.GetDirectoryName(RunLogFile)) &&
                                this.BuildConfigFilesList() &&
                                this.BuildScanFilesList() &&
                                this.BuildMTXFilesList() &&
                                this.BuildServiceLogFilesList() &&
                                this.BuildEventLogsList();

                // Runs last because it reads the first MTX file name and the first scan file's
                // folder, which the builders above fill in.
                this._isValid = this._isValid && this.BuildScanLogsList();
            }
            else if (this._runArchiveType == RunArchiveType.Service)
            { 
                this._isValid = this.BuildRunLogsList(Path.GetDirectoryName(RunLogFile)) &&
                                this.BuildConfigFilesList();
            }
        }

        /// <summary>
        /// Adds per-scan and shared scan log files found next to the scan files. The first MTX file
        /// name is split on '_': for a name A_B_rest, A is the date part and B the scan part. The
        /// loops below then check files such as &lt;folder&gt;\A_B_Surf.csv and
        /// &lt;folder&gt;\A_LaneStats.csv. Absent files are skipped.
        /// </summary>
        private bool BuildScanLogsList()
        {
            try
            {
                // With no MTX files there is nothing to build the names from, and this counts as
                // success.
                if (_mtxFiles.Count < 1) return true;
                
                string reportFileName = _mtxFiles[0].FileName;
                string[] reportFileNameComponents = reportFileName.Split('_');

                // A name with fewer than two '_'-separated parts makes this indexing throw. The
                // catch turns that into an Error entry and a false result.
                string datefolderName =  reportFileNameComponents[0];
                string scanFolderName =  reportFileNameComponents[1];

                // Without a scan file there is no folder to search. This returns false without
                // adding anything to Error.
                if (this._scanFiles.Count < 1) return false;
                string scanFileLocation = Path.GetDirectoryName(this._scanFiles[0].FilePath);
                // The search folder comes from the first scan file's directory combined with the
                // date part through GetDatedPath.
                string scanLogFileLocation = TalviTo.IO.NanoFileHelper.GetDatedPath(scanFileLocation, datefolderName);

                string file;

                string[] scanFileNameStubs = new string[] 
                { 
                     "Surf.csv"
                    ,"Focus.csv"
                    ,"ED_XYZ.csv"
                    ,"AFS.csv"
                    ,"NCP.log"
                };

                for (int index = 0; index  < scanFileNameStubs.Length; index++)
                {
                    file = string.Format("{0}\\{1}_{2}_{3}", scanLogFileLocation, datefolderName, scanFolderName, scanFileNameStubs[index]);
                    if (File.Exists(file)) this._scanFiles.Add(new ArchiveFile(file));
                }

                string[] sharedFileNameStubs = new string[] 
                { 
                     "LaneStats.csv"
                    ,"NanoCxCore_Error.log"
                    ,"nCounterPipeline_Event.log"
                    ,"nCounterPipeline_SYSTEM.log"
                    ,"ScanController.log"
                };

                for (int index = 0; index < sharedFileNameStubs.Length; index++)
                {
                    file = string.Format("{0}\\{1}_{2}", scanLogFileLocation, datefolderName, sharedFileNameStubs[index]);
                    if (File.Exists(file)) this._scanFiles.Add(new ArchiveFile(file));
                }

                return true;
            }
            catch (Exception e)
            {
                this._error += string.Format("- {0}\n", e.Message);
                return false;
            }
        }

        /// <summary>
        /// Exports the Application and System event logs through ExportViaQuery into a fixed temp
        /// folder and adds both export files. Each export is filtered by the configured day range,
        /// detail level and excluded event IDs. If the first export throws, the second is not
        /// attempted.
        /// </summary>
        private bool BuildEventLogsList()
        {
            string eventLogArchivePath = @"C:\TalviTo\nCounter\TempData";
            try
            {
                string appEventLogFile = Path.Combine(eventLogArchivePath, SystemSettings.ExportEventLog.FileNameApp);
                var filterForApp = new TalviTo.IO.Filtering.NanoEventIdExcluder() 
                {
                    DateRange = TimeSpan.FromDays(SystemSettings.ExportEventLog.Days),
                    DetailLevel = SystemSettings.ExportEventLog.DetailLevel,
                    EventIDsToExclude = new List<int>(SystemSettings.ExportEventLog.ExcludeApplicationIds)
                };
                TalviTo.IO.NanoEventLog.ExportViaQuery(TalviTo.IO.NanoEventLogType.Application, appEventLogFile, filterForApp);
                this._eventLogs.Add(new ArchiveFile(appEventLogFile));

                string sysEventLogFile = Path.Combine(eventLogArchivePath, SystemSettings.ExportEventLog.ExportFileNameSys);
                var filterForSys = new TalviTo.IO.Filtering.NanoEventIdExcluder()
                {
                    DateRange = TimeSpan.FromDays(SystemSettings.ExportEventLog.Days),
                    DetailLevel = SystemSettings.ExportEventLog.DetailLevel,
                    EventIDsToExclude = new List<int>(SystemSettings.ExportEventLog.ExcludeSystemIds)
                };
                TalviTo.IO.NanoEventLog.ExportViaQuery(TalviTo.IO.NanoEventLogType.System, sysEventLogFile, filterForSys);
                this._eventLogs.Add(new ArchiveFile(sysEventLogFile));

                return true;
            }
            catch (Exception e)
            {
                this._error += string.Format("- {0}\n", e.Message);
                return false;
            }
        }

        /// <summary>
        /// Builds the whole ZIP in memory and returns it for the caller to read. On any exception
        /// it replaces Error with the message and returns null.
        /// </summary>
        public MemoryStream ToZipStream()
        {
            MemoryStream _zipStream = new MemoryStream();
            ZipFile _zipFile = new ZipFile();
            string _entryPath = string.Empty;
            string _entryName = string.Empty;
            try
            {
                string _archivePassword = WorkflowController.SysConfigInfo.CustomShellInfo.ArchivePwd;
                bool fSecureArchive = WorkflowController.SysConfigInfo.InstrumentGuiInfo.DownloadDataInfo.SecureArchive;

                _zipFile.CompressionLevel = CompressionLevel.Level7;
                // Encryption applies only when the secure-archive setting is on and a password is
                // configured; otherwise entries are written unencrypted.
                if (fSecureArchive && !string.IsNullOrEmpty(_archivePassword))
                {
                    _zipFile.Encryption = EncryptionAlgorithm.PkzipWeak;
                    _zipFile.Password = _archivePassword;
                }

                foreach (TalviTo.Gen3.Core.RunArchive.ArchiveTypes archiveType in Enum.GetValues(typeof(TalviTo.Gen3.Core.RunArchive.ArchiveTypes)))
                {
                    _entryPath = archiveType.ToString();
                    foreach (ArchiveFile logFile in this._archiveListIndex[archiveType])
                    {
                        _entryName = String.Format("{0}/{1}", _entryPath, logFile.FileName);
                        // Entry names must be unique. Two files with the same FileName in one
                        // category make Add throw, which ends in the null return.
                        this._archiveIndex.Add(_entryName, logFile);
                        // Only callbacks are registered here. DotNetZip calls OpenStream when it
                        // writes this entry during Save and CloseStream afterwards, so the sources
                        // are read one at a time.
                        _zipFile.AddEntry(_entryName, OpenStream, CloseStream);
                    }
                }

                _zipFile.Save(_zipStream);
                // Rewinds the stream so the caller reads from the first byte rather than from the
                // end Save left it at.
                _zipStream.Seek(0, SeekOrigin.Begin);

                return _zipStream;
            }
            catch (Exception e)
            {
                this._error = e.Message;
                return null;
            }
        }

        public void DeleteRunLogs()
        {
            // Only run log files are deleted; files in the other categories are left in place.
            foreach (var runLogFile in this._runLogs) runLogFile.Delete();
        }

        private void CloseStream(string entryName, Stream stream)
        {
            // Finds the file by the entry name ToZipStream registered and releases the stream that
            // its OpenStream call created. The stream argument itself is not used.
            ArchiveFile file = this._archiveIndex[entryName];
            file.DisposeStream();
        }

        private Stream OpenStream(string entryName)
        {
            // Called by DotNetZip for each entry during Save. A name missing from the index throws
            // KeyNotFoundException.
            ArchiveFile file = this._archiveIndex[entryName];
            return file.OpenStream();
        }

        /// <summary>
        /// Adds every file in the directory, without subfolders, whose name starts with the run
        /// name plus '_'. For run Run42 this matches Run42_Log.txt but not Run420.txt. No matches
        /// leaves the list empty and still returns true.
        /// </summary>
        private bool BuildRunLogsList(string RunLogDirectory)
        {
            try
            {
                string fileSpec = string.Format("{0}_*", this._runName);
                IEnumerable<string> runLogFiles = Directory.EnumerateFiles(RunLogDirectory, fileSpec, SearchOption.TopDirectoryOnly);
                if (runLogFiles == null)
                { 
                    this._error = "No run log files.";
                    return false;
                }

                foreach (string logFile in runLogFiles)
                {
                    this._runLogs.Add(new ArchiveFile(logFile));
                }

                return true;
            }
            catch (Exception e)
            {
                this._error += string.Format("- {0}\n", e.Message);
                return false;
            }
        }

        /// <summary>
        /// Adds one component file for each LogType other than None. The first lookup that returns
        /// null appends the helper's message to Error and returns false, leaving the files added so
        /// far in the list.
        /// </summary>
        private bool BuildScanFilesList()
        {
            string errorMessage = string.Empty;
            ComponentFile cf;

            try
            {
                foreach (LogType logType in Enum.GetValues(typeof(LogType)))
                {
                    if (logType == LogType.None) continue;

                    cf = TalviTo.Gen3.Database.Helpers.GetComponentFileByLogType(logType, ref errorMessage);
                    if (cf != null)
                    {
                        this._scanFiles.Add(new ArchiveFile(cf.File));
                    }
                    else
                    {
                        this._error += string.Format("- {0}\n", errorMessage);
                        return false;
                    }
                }

                return true;
            }
            catch (Exception e)
            {
                this._error += string.Format("- {0}\n", e.Message);
                return false;
            }
        }

        /// <summary>
        /// Follows the same pattern as BuildScanFilesList, over every ConfigurationType except
        /// None.
        /// </summary>
        private bool BuildConfigFilesList()
        {
            string errorMessage = string.Empty;
            ConfigFile cf;

            try
            {
                foreach (ConfigurationType configType in Enum.GetValues(typeof(ConfigurationType)))
                {
                    if (configType == ConfigurationType.None) continue;

                    cf = TalviTo.Gen3.Database.Helpers.GetConfigFileByType(configType, ref errorMessage);
                    if (cf != null)
                    {
                        this._configFiles.Add(new ArchiveFile(cf.File));
                    }
                    else
                    {
                        this._error += string.Format("- {0}\n", errorMessage);
                        return false;
                    }
                }

                return true;
            }
            catch (Exception e)
            {
                this._error += string.Format("- {0}\n", e.Message);
                return false;
            }
        }

        /// <summary>
        /// Queries the database for the run's MTX files by run name. Each one is wrapped with its
        /// name and document ID rather than a disk path. A null result counts as success with no
        /// files.
        /// </summary>
        private bool BuildMTXFilesList()
        {
            try
            {
                var mtxFiles = ServiceControl.DBProvider.GetFilesByFilter(FilterType.RunName, this._runName, FileType.MTX, DateFilterType.ProcessTime);
                if (mtxFiles == null) return true;

                foreach(var mtxFile in mtxFiles)
                {
                    this._mtxFiles.Add(new ArchiveFile(mtxFile.Name, mtxFile.DocumentID));
                }

                return true;
            }
            catch (Exception e)
            {
                this._error += string.Format("- {0}\n", e.Message);
                return false;
            }
        }

        /// <summary>
        /// Collects service logs from the configured log folder in three steps. First come the
        /// top-level files, listed under System/. Next, in each subfolder, come the yyyy-MM month
        /// folders covering MonthsToInclude months back from the run end. Last come the AnalyzerLib
        /// logs.
        /// </summary>
        private bool BuildServiceLogFilesList()
        {
            try
            {
                var appTempDataDirectoryInfo = new DirectoryInfo(WorkflowController.SysConfigInfo.FolderInfo.LogFolder);
                var monthsToInclude = WorkflowController.SysConfigInfo.InstrumentGuiInfo.DownloadDataInfo.MonthsToInclude;

                string listingFolder = "System";
                foreach (var fileInfo in appTempDataDirectoryInfo.GetFiles("*.*"))
                {
                    this._gen3LogFiles.Add(new ArchiveFile(string.Format("{0}/{1}", listingFolder, fileInfo.Name), fileInfo.FullName));
                }

                List<string> foldersToSearch = new List<string>();
                // MonthsToInclude 3 with a run ending in March gives the March, February and
                // January folder names. AddMonths rolls the year back: a run ending in January
                // with 2 gives January and the previous year's December. A value of 0 or less
                // gives none.
                for (int monthsBack = 0; monthsBack < monthsToInclude; monthsBack++)
                {
                    foldersToSearch.Add(this._runEndTime.AddMonths(-monthsBack).ToString("yyyy-MM"));
                }

                string monthlyLogFolder;
                DirectoryInfo[] monthlyLogFolders = appTempDataDirectoryInfo.GetDirectories();

                foreach (var subDirectoryInfo in monthlyLogFolders)
                {
                    foreach (string monthsBackDateString in foldersToSearch)
                    {
                        monthlyLogFolder = string.Format("{0}\\{1}", subDirectoryInfo.FullName, monthsBackDateString);
                        listingFolder = string.Format("{0}/{1}", subDirectoryInfo.Name, monthsBackDateString);
                        // Every subfolder is checked for every month name, and month folders that
                        // do not exist are skipped.
                        if (Directory.Exists(monthlyLogFolder))
                        {
                            var logFiles = Directory.EnumerateFiles(monthlyLogFolder, "*.*", SearchOption.TopDirectoryOnly);
                            foreach (var gen3_LogFile in logFiles)
                            {
                                this._gen3LogFiles.Add(new ArchiveFile(string.Format("{0}/{1}", listingFolder, Path.GetFileName(gen3_LogFile)), gen3_LogFile));
                            }
                        }
                    }
                }

                // A missing AnalyzerLib folder makes GetFiles throw inside this call. The catch
                // below reports that as an Error entry and a false result.
                this.AddAnalyzerLibLogs();

                return true;
            }
            catch (Exception e)
            {
                this._error += string.Format("- {0}\n", e.Message);
                return false;
            }
        }

        /// <summary>
        /// Adds at most the two newest AnalyzerLib logs, by creation time, created no later than
        /// the run end. With files created before, before and after the run end, the last is
        /// skipped and the two earlier ones are taken, newest first.
        /// </summary>
        private void AddAnalyzerLibLogs()
        { 
            string fileSpec = "Analyzer*.*.*.log*";
            string sourceFolder = Path.Combine(WorkflowController.SysConfigInfo.FolderInfo.LogFolder, DownloadLogFolderType.AnalyzerLib.ToString());
            string listingFolder = "AnalyzerLib";

            var appTempDataDirectoryInfo = new DirectoryInfo(sourceFolder);

            var analyzerLibLogFiles = appTempDataDirectoryInfo.GetFiles(fileSpec, SearchOption.TopDirectoryOnly).OrderByDescending(f => f.CreationTime);

            int logCount = 0;
            foreach (var logFile in analyzerLibLogFiles)
            {
                // Files created after the run end are skipped without counting toward the limit of
                // two.
                if (logFile.CreationTime > this._runEndTime) continue;

                this._gen3LogFiles.Add(new ArchiveFile(string.Format("{0}/{1}", listingFolder, logFile.Name), logFile.FullName));
                logCount++;
                if (logCount >= 2) break;
            }
        }
    }
}
