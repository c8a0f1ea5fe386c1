using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace WebAppModern.Admin
{
    /// <summary>
    /// A simple class that describes a copy of the log files found
    ///     in C:\TalviTo\Gen3\LogData .... should be only used
    ///     to get a specific type of files, the process logs
    /// </summary>
    public partial class SystemLog
    {
        // CONSTANTS //
        #region CONSTANTS
        private const string BASE_FOLDER = @"C:\TalviTo";
        /// <summary>
        /// These are single folder segments joined under BASE_FOLDER with Path.Combine, e.g.
        /// C:\TalviTo\nCounter\SystemData.
        /// </summary>
        private const string GEN3 = "Gen3";
        private const string LOG_DATA = "LogData";
        private const string NCOUNTER = "nCounter";
        private const string ANALYZER_LIB = "AnalyzerLib";
        private const string WORKFLOW_FOUNDATION = "WorkflowFoundation";
        private const string RUN_LOGS = "RunLogs";
        private const string CONFIG_FOLDER = "SystemData";
        private const string WER_FOLDER = "WER";
        #endregion

        // properties //
        #region PROPERTIES
        /// <summary>
        /// In this class, this is the relative folder where we can find certain run logs, as follows:
        ///     - Gen3 files are in \LogData\ProcessLogs\{ACCESSION}
        ///     - Odd nCounter files are in \{Workflow_Name}_{Version}
        ///     - MRT Logs should be in \{Workflow_Name}_{Workflow_Version}\{ANALYZER_Name}_{ANALYZERLIB_Version}
        ///     - _wer files are established at the nCounter level and start as _wer_{success|failure}_{date}.7z
        /// 
        /// If a sel direct nCounter file is passed in, it should contain the base/install folder, example: C:\TalviTo\nCounter
        /// </summary>
        public String FolderName { get; set; }

        /// <summary>
        /// Is name of the file that was found
        /// </summary>
        public String FileName { get; set; }

        /// <summary>
        /// File size
        /// </summary>
        public Int64 Size { get; set; }

        /// <summary>
        /// When the file was last written to - is the key sorting factor
        /// </summary>
        public DateTime DateModified { get; set; }

        /// <summary>
        /// The folder the file was found in
        /// </summary>
        public string FullFolderPath { get; set; }

        #endregion

        // METHODS //
        #region METHODS
        /// <summary>
        /// Takes the basic file contained in this to the new target destination, bringing the root (except does not include) 
        ///     {sourceFolderContentToReplace) into the target destinatino
        /// </summary>
        /// <param name="destFolderBase"></param>
        /// <param name="sourceFolderContentToReplace">the SOURCE folder name to be removed</param>
        /// <param name="sourceFolderContentNew">the text put in place of the removed SOURCE folder name</param>
        /// <returns>the full path (with file name) of the copied file</returns>
        public string CopyTo(string destFolderBase, string sourceFolderContentToReplace, string sourceFolderContentNew)
        {
            // get the real full file path of source
            var fileToCopy = Path.Combine(FullFolderPath, FileName);

            // replace the path with the sub folders to target
            var localSubDest = FullFolderPath
                    .Replace(sourceFolderContentToReplace, sourceFolderContentNew);

            // Path.Combine drops everything before a rooted part, so a leading separator would
            // discard destFolderBase. For example, replacing C:\TalviTo with "" in
            // C:\TalviTo\Gen3\LogData\X gives \Gen3\LogData\X, which is trimmed to Gen3\LogData\X
            // before combining.
            localSubDest = localSubDest.TrimStart(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);

            // now pull together the new target destination
            var localDest = Path.Combine(destFolderBase, localSubDest, FileName);

            // make sure the directory is there
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(localDest)));

            // copy the file over already !!!
            File.Copy(fileToCopy, localDest);

            // returns the path to the newly created file
            return localDest;
        }

        /// <summary>
        /// A naive process for finding and pulling a list of New Log sets, which includes
        ///     - pull from GEN3 -> LogData
        ///     - pull from nCounter -> LogData
        ///     - pull from nCounter -> SystemData
        /// </summary>
        /// <returns>list of logs found</returns>
        public static List<SystemLog> GetLogs(bool MostRecent, DateTime? dtStart, DateTime? dtEnd)
        {
            // One list is handed to all three scans below, so they share a single result set.
            var retData = new List<SystemLog>();

            // Resolves to C:\TalviTo\Gen3\LogData.
            var gen3info = new DirectoryInfo(Path.Combine(BASE_FOLDER, GEN3, LOG_DATA));
            GetDirectoryLogs(MostRecent, dtStart, dtEnd, gen3info, retData, GEN3, GEN3);

            var nCounterInfo = new DirectoryInfo(Path.Combine(BASE_FOLDER, NCOUNTER, LOG_DATA));
            // Resolves to C:\TalviTo\nCounter\LogData.
            GetDirectoryLogs(MostRecent, dtStart, dtEnd, nCounterInfo, retData, NCOUNTER, NCOUNTER);

            // # OF NOTE: WE DO NOT PULL FROM NCOUNTER ROOT ITSELF

            var nCounterLogInfo = new DirectoryInfo(Path.Combine(BASE_FOLDER, NCOUNTER, CONFIG_FOLDER));
            // SystemData passes the same NCOUNTER labels as the LogData scan.
            GetDirectoryLogs(MostRecent, dtStart, dtEnd, nCounterLogInfo, retData, NCOUNTER, NCOUNTER);

            return retData;
        }
        
        /// <summary>
        /// The comparisons are ordinal and case-sensitive. Examples: (Gen3, Gen3, X) gives Gen3\X;
        /// (nCounter, nCounter, X) gives nCounter\X; (nCounter, Wf_1, X) gives nCounter\Wf_1\X.
        /// Path.Combine throws if BaseFolder or Folder is null.
        /// </summary>
        private static string GetFolderName(string OriginalFolder, string BaseFolder, string Folder)
        {
            string folderName = null;

            // for the GEN3 driven folders
            if (OriginalFolder == GEN3) 
                folderName = Path.Combine(BaseFolder, Folder);

            // This is a separate if rather than else-if; that is harmless because GEN3 and
            // NCOUNTER differ.
            if (OriginalFolder == NCOUNTER)
            {
                // skip if this is a nCounter direct hit
                if (BaseFolder == NCOUNTER)
                    folderName = Path.Combine(BaseFolder, Folder);
                else 
                    folderName = Path.Combine(OriginalFolder, BaseFolder, Folder);
            }

            // Null for any OriginalFolder other than GEN3 or NCOUNTER.
            return folderName;
        }

        /// <summary>
        /// An adapter method for allowing creating a log based on what is found in the eventLogs
        /// </summary>
        /// <param name="eventLogs"></param>
        /// <param name="logList"></param>
        public static void WrapEventLogsInto(string[] eventLogs, List<SystemLog> logList)
        {
            // A null array adds nothing. logList must be non-null once there is at least one
            // entry.
            if (eventLogs != null)
            {
                foreach(var eventLog in eventLogs)
                {
                    // FileInfo does not check existence up front. Length throws
                    // FileNotFoundException for a missing file, so that entry stops the loop and
                    // earlier entries stay added.
                    var log = new FileInfo(eventLog);
                    // FolderName stays null for these entries. FullFolderPath is the parent
                    // directory, which CopyTo combines with FileName.
                    logList.Add(new SystemLog()
                    {
                        DateModified = log.LastWriteTime,
                        FileName = log.Name,
                        FolderName = null,
                        Size = log.Length,
                        FullFolderPath = log.Directory.FullName
                    });
                }
            }
        }

        #endregion
    }
}
