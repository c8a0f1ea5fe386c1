/*
 * Helpers over DotNetZip (Ionic.Zip) that extract chosen entries from an archive. Most calls build
 * a DotNetZip selection string such as 'name = data.txt' and let ExtractSelectedEntries pick the
 * matching entries. ExtractDirectory adds its own wildcard-to-regex matching for folder paths that
 * contain '*'.
 */
using System;
using System.Linq;
using System.IO;
using Ionic.Zip;
using System.Text.RegularExpressions;

namespace TalviTo.Utility
{
    public class IonicZipHelp
    {
        private const String REGISTRY_FILE = "savedRegistry.reg";

        /// <summary>
        /// Opens the archive and sets the password for encrypted entries. It then extracts every
        /// entry whose name matches fileName into the current working directory, overwriting
        /// existing files.
        /// </summary>
        public static void ExtractFile(string zipName, string fileName, string password)
        {
            using (ZipFile zip = ZipFile.Read(zipName))
            {
                zip.Password = password;
                string selectionCriteria = String.Format("name = {0}", fileName);
                zip.ExtractSelectedEntries(selectionCriteria, ExtractExistingFileAction.OverwriteSilently);
            }
        }

        /// <summary>
        /// Same selection on an already open ZipFile, which the caller keeps and disposes; any
        /// password must already be set on it.
        /// </summary>
        public static void ExtractFile(ZipFile zipFile, string fileName)
        {
            string selectionCriteria = String.Format("name = {0}", fileName);
            zipFile.ExtractSelectedEntries(selectionCriteria, ExtractExistingFileAction.OverwriteSilently);
        }

        /// <summary>
        /// Extracts all .bak entries from the archive's DBStore folder into workArea, overwriting
        /// existing files. It then extracts the saved registry file from the archive root into
        /// workArea. The return value is always an empty string.
        /// </summary>
        public static String UnPackBaseFiles(ZipFile zip, String workArea)
        {
            string selectionCriteria = String.Format("name = {0}", IonicZipHelp.REGISTRY_FILE);
            zip.ExtractSelectedEntries("name = *.bak", "DBStore", workArea, ExtractExistingFileAction.OverwriteSilently);
            zip.ExtractSelectedEntries(selectionCriteria, "/", workArea);
            return String.Empty;
        }

        /// <summary>
        /// source is an archive folder path; a leading 'c:\' is stripped, but only in lower case.
        /// filter is a file-name wildcard turned into a regex by escaping '.' and mapping '*' to
        /// '.*'. The regex is not anchored, so '*.log' becomes '.*\.log' and also matches
        /// 'run.log.old'.
        /// </summary>
        internal static void ExtractDirectory(ZipFile zipedArchive, string source, string destination, string filter, ExtractExistingFileAction mode, bool recursive)
        {
            string filterSrcPath = source.Replace("c:\\", "");
            string filterPattern = filter.Replace(".", "\\.");
            filterPattern = filterPattern.Replace("*", ".*");
            Regex filterRegEx = new Regex(filterPattern);
            // When source contains '*', each folder segment of an entry is compared with the
            // matching source segment: wildcard segments by unanchored regex, others by exact
            // case-sensitive match. Only the first srcFolders.Length segments are compared, so
            // source 'logs\*' matches entries in both 'logs\a' and 'logs\a\b'. Entries with fewer
            // folder segments than source are skipped.
            if (System.Linq.Enumerable.Contains<char>(source, '*'))
            {
                string[] srcFolders = filterSrcPath.Split("\\/".ToCharArray());
                foreach (ZipEntry entry in zipedArchive)
                {
                    if (entry.IsDirectory) continue;

                    string entryFolder = Path.GetDirectoryName(entry.FileName);
                    string[] entryFolders = entryFolder.Split("\\/".ToCharArray());
                    bool foldersMatch = true;
                    if ( entryFolders.Length >= srcFolders.Length )
                    {
                        for (int i = 0; i < srcFolders.Length; i++)
                        {
                            if (System.Linq.Enumerable.Contains<char>(srcFolders[i], '*'))
                            {
                                string filterStr = srcFolders[i].Replace(".", "\\.");
                                filterStr = filterStr.Replace("*", ".*");
                                Regex regFolder = new Regex(filterStr);
                                if (regFolder.IsMatch(entryFolders[i]))
                                {
                                    continue;
                                }
                                else
                                {
                                    foldersMatch = false;
                                    break;
                                }
                            }
                            else
                            {
                                if (srcFolders[i] != entryFolders[i])
                                {
                                    foldersMatch = false;
                                    break;
                                }
                            }
                        }
                        if (foldersMatch)
                        {
                            if (filterRegEx.IsMatch(Path.GetFileName(entry.FileName)))
                            {
                                // Extract places the file under destination by its full path in
                                // the archive.
                                entry.Extract(destination, mode);
                            }
                        }
                    }
                }
            } else if ( recursive )
            {
                // Recursive mode takes every entry whose folder starts with the source path as a
                // plain string prefix, so 'app\data' also takes entries under 'app\data2'. The
                // file name must still match the filter regex.
                foreach (ZipEntry entry in zipedArchive)
                {
                    string fileName = entry.FileName;
                    string dirName = Path.GetDirectoryName(fileName);
                    if (dirName.StartsWith(filterSrcPath))
                    {
                        if (filterRegEx.IsMatch(Path.GetFileName(fileName)))
                        {
                            entry.Extract(destination, mode);
                        }
                    }
                }
            } else
            {
                // Non-recursive mode passes the wildcard to DotNetZip as a name criterion, limited
                // to the single archive folder filterSrcPath.
                filter = "name = " + filter;
                zipedArchive.ExtractSelectedEntries(filter, filterSrcPath, destination, mode);
            }
        }
    }
}
