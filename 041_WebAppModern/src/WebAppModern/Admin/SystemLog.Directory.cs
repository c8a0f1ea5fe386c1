using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace WebAppModern.Admin
{
    // The directory walk that SystemLog.GetLogs calls for each log root.
    public partial class SystemLog
    {
        /// <summary>
        /// Adds the files found in dirInfo and its sub folders to logList: only the newest file of each
        ///     folder when MostRecent (the page's "limit files" box), else the files last written between
        ///     dtStart and the end of the day dtEnd (either may be left empty)
        /// </summary>
        private static void GetDirectoryLogs(bool MostRecent, DateTime? dtStart, DateTime? dtEnd, DirectoryInfo dirInfo,
            List<SystemLog> logList, string OriginalFolder, string BaseFolder, string Folder = null)
        {
            // A missing root adds nothing and raises no error, so GetLogs can pass roots that may
            // not exist.
            if (!dirInfo.Exists)
                return;

            // The top call labels files with the folder's own name, and each deeper level adds one
            // segment, for example "Logs\Archive\2".
            Folder = Folder ?? dirInfo.Name;
            // Newest first, so that Take(1) picks the most recently written file. An empty folder
            // adds no rows, but its sub folders are still walked.
            IEnumerable<FileInfo> files = dirInfo.GetFiles().OrderByDescending(f => f.LastWriteTime);
            if (MostRecent)
                files = files.Take(1);
            else
                files = files.Where(f => (!dtStart.HasValue || f.LastWriteTime >= dtStart.Value.Date)
                                      && (!dtEnd.HasValue || f.LastWriteTime < dtEnd.Value.Date.AddDays(1)));

            foreach (var file in files)
            {
                logList.Add(new SystemLog()
                {
                    DateModified = file.LastWriteTime,
                    FileName = file.Name,
                    FolderName = GetFolderName(OriginalFolder, BaseFolder, Folder),
                    Size = file.Length,
                    FullFolderPath = dirInfo.FullName
                });
            }

            // Sub folders get the same MostRecent and date filter, so in MostRecent mode each
            // folder contributes its own newest file.
            foreach (var subDir in dirInfo.GetDirectories())
                GetDirectoryLogs(MostRecent, dtStart, dtEnd, subDir, logList, OriginalFolder, BaseFolder, Path.Combine(Folder, subDir.Name));
        }
    }
}
