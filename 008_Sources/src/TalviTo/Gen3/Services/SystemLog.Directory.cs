using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace TalviTo.Gen3.Services
{
    public partial class SystemLog
    {
        // GetLogs calls it for each log root; no part holds it.
        private static void GetDirectoryLogs(bool MostRecent, DateTime? dtStart, DateTime? dtEnd, DirectoryInfo dir, List<SystemLog> logList, string OriginalFolder, string BaseFolder)
        {
            if (!dir.Exists)
                return;

            // Both date bounds are inclusive, and a null bound leaves that side open. Files are
            // sorted newest first, so MostRecent keeps only the newest file per folder.
            var files = dir.GetFiles()
                .Where(f => (dtStart == null || f.LastWriteTime >= dtStart) && (dtEnd == null || f.LastWriteTime <= dtEnd))
                .OrderByDescending(f => f.LastWriteTime);
            foreach (var fi in MostRecent ? files.Take(1) : files)
            {
                logList.Add(new SystemLog()
                {
                    DateModified = fi.LastWriteTime,
                    FileName = fi.Name,
                    FolderName = GetFolderName(OriginalFolder, BaseFolder, dir.Name),
                    Size = fi.Length,
                    FullFolderPath = fi.Directory.FullName
                });
            }

            // Each level passes its own name as BaseFolder, while OriginalFolder stays the same
            // down the tree.
            foreach (var sub in dir.GetDirectories())
                GetDirectoryLogs(MostRecent, dtStart, dtEnd, sub, logList, OriginalFolder, dir.Name);
        }
    }
}
