/*
 * Describes one log file found on disk (folder label, file name, size, last write time and
 * containing folder) and gathers such entries from fixed folders under the instrument's base
 * directory. GetLogs visits three directories and passes one shared list to GetDirectoryLogs for
 * each, then returns that list. WrapEventLogsInto appends entries for explicit file paths to a
 * caller's list. CopyTo copies an entry's file into an export tree that keeps the source's folder
 * structure.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace TalviTo.Gen3.Services
{
    public partial class SystemLog
    {
        private const string BASE_FOLDER = @"C:\TalviTo";

        private const string GEN3 = "Gen3";
        private const string LOG_DATA = "LogData";
        private const string NCOUNTER = "nCounter";
        private const string ANALYZER_LIB = "AnalyzerLib";
        private const string WORKFLOW_FOUNDATION = "WorkflowFoundation";
        private const string RUN_LOGS = "RunLogs";
        private const string CONFIG_FOLDER = "SystemData";
        private const string WER_FOLDER = "WER";


        public string FolderName { get; set; }
        public string FileName { get; set; }
        public long Size { get; set; }
        public DateTime DateModified { get; set; }
        public string FullFolderPath { get; set; }

        public string CopyTo(string destFolderBase, string sourceFolderContentToReplace, string sourceFolderContentNew)
        {
            // Builds the destination by rebasing the source folder under destFolderBase, creates
            // the folders it needs, copies the file and returns the new full path.
            string filename = System.IO.Path.Combine(this.FullFolderPath, this.FileName);
            // The rebase is plain text replacement. For example, FullFolderPath
            // C:\TalviTo\Gen3\LogData with toReplace C:\TalviTo and new value empty gives
            // \Gen3\LogData.
            var destfolder = this.FullFolderPath.Replace(sourceFolderContentToReplace, sourceFolderContentNew);
            // Leading separators are stripped because Path.Combine discards its first argument
            // when the second is rooted. Here \Gen3\LogData becomes Gen3\LogData, so with base
            // D:\Export the target is D:\Export\Gen3\LogData\FileName.
            destfolder = destfolder.TrimStart(System.IO.Path.DirectorySeparatorChar, System.IO.Path.AltDirectorySeparatorChar);
            var destinationwithFolderStructure = Path.Combine(destFolderBase, destfolder);
            destinationwithFolderStructure = System.IO.Path.Combine(destinationwithFolderStructure, this.FileName);
            // Creates the whole missing folder chain of the target; folders that already exist are
            // left as they are.
            System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(System.IO.Path.GetFullPath(destinationwithFolderStructure)));
            // File.Copy without the overwrite flag throws an IOException when the target file
            // already exists, so copying the same entry twice into one base fails.
            System.IO.File.Copy(filename, destinationwithFolderStructure);

            return destinationwithFolderStructure;
        }

        /// <summary>
        /// Reads the Gen3 log folder, the nCounter log folder and the nCounter configuration folder
        /// in that order. The date range and MostRecent flag are passed through unchanged.
        /// </summary>
        public static List<SystemLog> GetLogs(bool MostRecent, DateTime? dtStart, DateTime? dtEnd)
        {
            List<SystemLog> pLogList = new List<SystemLog>();


            System.IO.DirectoryInfo dir = new DirectoryInfo(Path.Combine(Path.Combine(BASE_FOLDER, GEN3), LOG_DATA));
            GetDirectoryLogs(MostRecent, dtStart, dtEnd, dir, pLogList, GEN3, GEN3);

            dir = new DirectoryInfo(Path.Combine(Path.Combine(BASE_FOLDER, NCOUNTER), LOG_DATA));
            GetDirectoryLogs(MostRecent, dtStart, dtEnd, dir, pLogList, NCOUNTER, NCOUNTER);


            // The configuration folder is labelled NCOUNTER as well, so its entries carry the same
            // labels as the nCounter logs.
            dir = new DirectoryInfo(Path.Combine(Path.Combine(BASE_FOLDER, NCOUNTER), CONFIG_FOLDER));
            GetDirectoryLogs(MostRecent, dtStart, dtEnd, dir, pLogList, NCOUNTER, NCOUNTER);


            return pLogList;
        }

        /// <summary>
        /// Example: ("nCounter", "AnalyzerLib", "Logs") gives nCounter\AnalyzerLib\Logs,
        /// ("nCounter", "nCounter", "Logs") gives nCounter\Logs, and ("Gen3", "Gen3", "Logs") gives
        /// Gen3\Logs. Any other OriginalFolder leaves the result null.
        /// </summary>
        private static string GetFolderName(string OriginalFolder, string BaseFolder, string Folder)
        {
            string folder = null;
            //if its GEN3 it will be Gen3/Logs
            if (OriginalFolder == GEN3)
            {
                folder = Path.Combine(BaseFolder, Folder);
            }
            //if its nCounter it will be nCounter/AnalyzerLIB/Logs
            else if (OriginalFolder == NCOUNTER)
            {
                if (BaseFolder == NCOUNTER)
                    folder = Path.Combine(BaseFolder, Folder);
                else
                    folder = Path.Combine(Path.Combine(OriginalFolder, BaseFolder), Folder); //add the ncounter and analyzerLIB
            }

            return folder;
        }

        public static void WrapEventLogsInto(string[] eventLogs, List<SystemLog> logList)
        {
            // A null array adds nothing. Each path becomes one entry with FolderName left null.
            if (eventLogs != null)
            {
                foreach (string s in eventLogs)
                {
                    // FileInfo reads the file lazily, so Length throws FileNotFoundException here
                    // if a path names no existing file.
                    var fi = new FileInfo(s);
                    logList.Add(new SystemLog()
                    {
                        DateModified = fi.LastWriteTime,
                        FileName = fi.Name,
                        FolderName = null,
                        Size = fi.Length,
                        FullFolderPath = fi.Directory.FullName
                    });
                }
            }
        }

    }
}
