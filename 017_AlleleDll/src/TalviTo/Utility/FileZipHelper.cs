/*
 * Zips a directory tree with SharpZipLib and unzips an archive into a folder. The CreateZip
 * overloads collect matching files through DirExplore and read each one fully into memory. Each
 * file is written as a deflated entry named by its path relative to the zipped directory, and
 * files that cannot be opened are skipped. UnZipFiles streams each entry out in fixed-size chunks,
 * rebuilding the archive's folder layout under the output folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using ICSharpCode.SharpZipLib.Checksum;
using ICSharpCode.SharpZipLib.Zip;

namespace TalviTo.Utility
{
    public class FileZipHelper
    {
        private static char[] _spinnerChars = new[] { '-', '\\', '|', '/' };

        /// <summary>
        /// Writes the archive beside the directory, named after it: zipping C:\data\run1 produces
        /// C:\data\run1.zip, and that path is returned.
        /// </summary>
        public static string CreateZip(string dirToZip, string fileFilter, bool includeSubs, bool allowWriteShare = false)
        {
            DirectoryInfo dir = new DirectoryInfo(dirToZip);
            string zipFileName = dir.Parent.FullName + "\\" + dir.Name + ".zip";
            CreateZip(zipFileName, dirToZip, fileFilter, includeSubs, allowWriteShare);

            return zipFileName;
        }

        public static void CreateZip(string zipFileName, string dirToZip, string fileFilter, bool includeSubs, bool allowWriteShare)
        {
            // Both paths are made absolute so that entry names can later be cut from full file
            // paths by the length of dirToZip.
            dirToZip = Path.GetFullPath(dirToZip);
            zipFileName = Path.GetFullPath(zipFileName);

            Stack<FileInfo> filesToZip = DirExplore(dirToZip, includeSubs, fileFilter);

            // An existing archive at this path is replaced, not appended to.
            if (File.Exists(zipFileName))
            {
                File.Delete(zipFileName);
            }

            Crc32 crc32 = new Crc32();
            using (ZipOutputStream ozStream = new ZipOutputStream(File.Create(zipFileName)))
            {
                // Level 9 is the strongest deflate compression.
                ozStream.SetLevel(9);
                foreach (FileInfo file in filesToZip)
                {
                    FileAttributes attributes = File.GetAttributes(file.FullName);
                    // A file is skipped only when it carries both the Hidden and the System flag;
                    // a file with just one of them is still zipped.
                    if ((attributes & (FileAttributes.Hidden | FileAttributes.System)) == (FileAttributes.Hidden | FileAttributes.System))
                    {
                        continue;
                    }

                    byte[] bytes;
                    // With allowWriteShare, files another process has open for writing can still
                    // be read. Otherwise such files fail to open and the catch below skips them.
                    FileShare share = allowWriteShare ? FileShare.ReadWrite : FileShare.Read;
                    try
                    {
                        using (FileStream fsStream = new FileStream(file.FullName, FileMode.Open, FileAccess.Read, share))
                        {
                            // The whole file is loaded so that its size and CRC-32 can be set on
                            // the entry before the entry is written.
                            bytes = new byte[fsStream.Length];
                            fsStream.Read(bytes, 0, bytes.Length);
                        }
                    }
                    catch (Exception)
                    {
                        //to skip a file on error...
                        continue;
                    }

                    // With dirToZip C:\data\run1, the file C:\data\run1\logs\a.txt becomes the
                    // entry name logs\a.txt.
                    string entryStr = file.FullName.Substring(dirToZip.Length).TrimStart('\\', '/');
                    ZipEntry entry = new ZipEntry(entryStr);
                    // Entries carry the time of zipping, not the file's own modification time.
                    entry.DateTime = DateTime.Now;
                    entry.Size = bytes.Length;
                    crc32.Reset();
                    crc32.Update(bytes);
                    entry.Crc = crc32.Value;
                    ozStream.PutNextEntry(entry);
                    ozStream.Write(bytes, 0, bytes.Length);
                }
                // Finish writes the zip central directory; the using block then closes the
                // underlying file.
                ozStream.Finish();
            }
        }

        /// <summary>
        /// Walks the tree iteratively with a stack of directories, applying the GetFiles wildcard
        /// filter in each one. It descends into subdirectories only when includeSub is set. A
        /// directory that cannot be listed, for example one without read access, is skipped
        /// silently along with everything below it. The result is a stack, so enumerating it yields
        /// files in reverse of the order they were found.
        /// </summary>
        private static Stack<FileInfo> DirExplore(string srcDirPath, bool includeSub, string filter)
        {
            try
            {
                Stack<DirectoryInfo> stackDir = new Stack<DirectoryInfo>();
                Stack<FileInfo> stackFile = new Stack<FileInfo>();

                DirectoryInfo base_dir = new DirectoryInfo(Path.GetFullPath(srcDirPath));
                stackDir.Push(base_dir);

                while (stackDir.Count > 0)
                {
                    DirectoryInfo temp_dir = stackDir.Pop();
                    try
                    {
                        FileInfo[] fileArr = temp_dir.GetFiles(filter);
                        foreach (FileInfo fi in fileArr)
                        {
                            stackFile.Push(fi);
                        }

                        if (includeSub)
                        {
                            DirectoryInfo[] dirArr = temp_dir.GetDirectories();

                            foreach (DirectoryInfo dirr in dirArr)
                            {
                                stackDir.Push(dirr);
                            }
                        }
                    }
                    catch (Exception)
                    {
                    }
                }

                return stackFile;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Extracts entries into outputFolder, keeping each entry's relative path. Entries with no
        /// file-name part, such as directory entries, are not written. Any entry whose name
        /// contains '.ini' anywhere is skipped.
        /// </summary>
        public static void UnZipFiles(string zipFileName, string outputFolder)
        {
            ZipInputStream zipStream = new ZipInputStream(System.IO.File.OpenRead(zipFileName));
            ZipEntry theEntry;
            while (null != (theEntry = zipStream.GetNextEntry()))
            {
                string directory = outputFolder;
                string fileName = Path.GetFileName(theEntry.Name);

                if (!String.IsNullOrEmpty(directory))
                {
                    Directory.CreateDirectory(directory);
                }

                if (!String.IsNullOrEmpty(fileName))
                {
                    if (!theEntry.Name.Contains(".ini"))
                    {
                        string fullname = directory + "\\" + theEntry.Name;
                        // A space right after a backslash is removed, so 'out\ sub\x' becomes
                        // 'out\sub\x'.
                        fullname = fullname.Replace("\\ ", "\\");
                        fullname = Path.GetFullPath(fullname);
                        // An entry whose resolved path falls outside outputFolder, such as a name
                        // with '..' segments, is skipped.
                        if (!fullname.StartsWith(Path.GetFullPath(directory + "\\"), StringComparison.OrdinalIgnoreCase)) continue;
                        string dir = Path.GetDirectoryName(fullname);
                        if (!Directory.Exists(dir)) Directory.CreateDirectory(dir);
                        FileStream p = File.Create(fullname);
                        int sz = 2048;
                        byte[] data = new byte[2048];
                        // Copies the entry's decompressed bytes in 2048-byte chunks until Read
                        // returns 0 at the end of the entry.
                        while (true)
                        {
                            sz = zipStream.Read(data, 0, data.Length);
                            if (sz > 0)
                            {
                                p.Write(data, 0, sz);
                            }
                            else
                            {
                                break;
                            }
                        }
                        p.Close();
                    }
                }
            }
            zipStream.Close();
        }
    }
}
