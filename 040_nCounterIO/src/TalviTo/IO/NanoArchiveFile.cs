using System;
using System.Collections;
using System.IO;

using ICSharpCode.SharpZipLib.Zip;
using TalviTo.IO.Constants;

namespace TalviTo.IO
{
    /// <summary>
    /// Builds zip archives from a folder, a file array, an ArrayList or a SortedList, and extracts
    /// them with FastZip. Every public operation returns false on failure and leaves the reason in
    /// Error rather than throwing. A later success never clears Error, so it only means something
    /// right after a false result.
    /// </summary>
    public class NanoArchiveFile : IDisposable
    {
        private bool disposed = false;

        private string m_Error;

        //  properties
        private string m_Password;
        private string m_SourceFolder;
        private string m_DestinationFolder;
        private string m_TargetFile;
        private string m_FileFilter;
        private ArchiveFileType m_ArchiveType;

        //  private
        private ZipOutputStream m_ZipStream;

        //  constructor
        public NanoArchiveFile()
        {
            m_Error = "";
            m_FileFilter = "";
            m_ZipStream = null;
            m_Password = null;
        }

        //  constructor 
        public NanoArchiveFile(string strSourceFolder, string strTargetFile, string strFilter)
        {
            m_Error = "";
            m_SourceFolder = strSourceFolder;
            m_TargetFile = strTargetFile;
            m_FileFilter = strFilter;
            m_ZipStream = null;
            m_Password = null;
        }

        //  dispose the object
        protected virtual void Dispose(bool disposing)
        {
            if (!disposed)
            {
                // If disposing equals true, dispose all managed
                // and unmanaged resources.
                if (disposing)
                {
                    // Dispose managed resources.
                    Close();
                }
                // Note disposing has been done.
                disposed = true;
            }
        }

        /// <summary>
        /// Disposes the current zip stream, if any, and swallows any exception, so Close and
        /// Dispose can follow a failed write. The field keeps its reference.
        /// </summary>
        public void Close()
        {
            try
            {
                if (m_ZipStream != null)
                    m_ZipStream.Dispose();
            }
            catch (Exception)
            {
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        //  properties

        public string Error
        {
            get { return m_Error; }
        }

        public string Password 
        { 
            get { return m_Password; }
            set { m_Password = value; }
        }

        public string SourceFolder
        {
            get
            {
                return m_SourceFolder;
            }
            set
            {
                m_SourceFolder = value;
            }
        }
        public string DestinationFolder
        {
            get { return m_DestinationFolder; }
            set { m_DestinationFolder = value; }
        }


        public string TargetFile
        {
            get
            {
                return m_TargetFile;
            }
            set
            {
                m_TargetFile = value;
            }
        }
        public string FileFilter
        {
            get
            {
                return m_FileFilter;
            }
            set
            {
                m_FileFilter = value;
            }
        }


        public ArchiveFileType ArchiveType
        {
            get
            {
                return m_ArchiveType;
            }
            set
            {
                m_ArchiveType = value;
            }
        }

        //
        //  public members
        //

        //  CreateArchiveFile
        public bool CreateArchiveFile()
        {
            // Zips the files that sit directly in SourceFolder (not its subfolders) and match
            // FileFilter into TargetFile. Checks run in order: target name, source folder name,
            // folder existence, at least one file, archive type. The first one that fails sets
            // Error.
            bool bResult = false;

            //  validate all the settings
            if (string.IsNullOrEmpty(m_TargetFile))
            {
                m_Error = String.Format($"Target file name cannot be empty");
                return false;
            }
            if (string.IsNullOrEmpty(m_SourceFolder))
            {
                m_Error = String.Format($"Source folder cannot be empty");
                return false;
            }

            try
            {
                if (Directory.Exists(m_SourceFolder) == false)
                {
                    m_Error = String.Format($"Cannot find source directory '{m_SourceFolder}'");
                    return false;
                }

                // An empty filter takes every file. Otherwise FileFilter is a Directory.GetFiles
                // wildcard pattern such as "*.csv".
                string[] aFiles = null;
                //  get files and create a list
                if (string.IsNullOrEmpty(m_FileFilter))
                    aFiles = Directory.GetFiles(m_SourceFolder);
                else
                    aFiles = Directory.GetFiles(m_SourceFolder, m_FileFilter);

                if (aFiles == null && aFiles.Length == 0)
                {
                    m_Error = String.Format($"No files to add");
                    return false;
                }

                if (aFiles.Length == 0)
                {
                    m_Error = String.Format($"No files to add");
                    return false;
                }

                // ArchiveZip is the only supported type; any other value fails before the target
                // file is created.
                if (m_ArchiveType == ArchiveFileType.ArchiveZip)
                {
                    bResult = CreateZipFile(aFiles);
                    if (bResult == false)
                        return false;
                }
                else
                {
                    m_Error = String.Format($"Invalid archive file type");
                    return false;
                }

            }
            catch (Exception ex)
            {
                m_Error = $"CreateArchiveFile unhandled exception - {ex.Message}";
                return false;
            }

            return true;
        }


        //  CreateZipFile
        //  create a zip file using the specified filenames
        public bool CreateZipFile(string[] filenames)
        {
            if (string.IsNullOrEmpty(m_TargetFile))
            {
                m_Error = String.Format($"Target file name cannot be empty");
                return false;
            }

            try
            {
                // Releases any stream kept from an earlier call before this archive gets a new
                // one.
                Close();

                // File.Create overwrites an existing target. Any failure after this point is
                // caught below, so a partly written archive stays on disk and false is returned.
                using (FileStream fs = File.Create(m_TargetFile))
                {
                    m_ZipStream = new ZipOutputStream(fs);
                    // A null or empty password leaves the archive unencrypted; only a non-empty
                    // one is handed to the stream.
                    if (string.IsNullOrEmpty(m_Password) == false)
                    {
                        m_ZipStream.Password = m_Password;
                    }
                    // 9 is the highest level SharpZipLib accepts (0 to 9), trading speed for size.
                    m_ZipStream.SetLevel(9);

                    int sourceBytes = 0;
                    int bufferSize = 4096;
                    byte[] buffer = new byte[bufferSize];
                    // Only the file name goes into the archive. Two files with the same name from
                    // different folders therefore become two entries with the same name.
                    foreach (string file in filenames)
                    {
                        // Using GetFileName makes the result compatible with XP
                        // as the resulting path is not absolute.
                        var entry = new ZipEntry(Path.GetFileName(file));

                        // Setup the entry data as required.

                        // Crc and size are handled by the library for seekable streams
                        // so no need to do them here.

                        // Could also use the last write time or similar for the file.
                        entry.DateTime = DateTime.Now;
                        m_ZipStream.PutNextEntry(entry);

                        using (FileStream instream = File.OpenRead(file))
                        {
                            // Using a fixed size buffer here makes no noticeable difference for output
                            // but keeps a lid on memory usage.
                            do
                            {
                                // Each chunk is at most 4096 bytes, so memory use stays fixed
                                // whatever the file size. The last pass reads 0 bytes and writes
                                // nothing, which ends the loop.
                                sourceBytes = instream.Read(buffer, 0, buffer.Length);
                                m_ZipStream.Write(buffer, 0, sourceBytes);

                            } while (sourceBytes > 0);
                        }
                    }
                    // Finish writes the archive's central directory; without it the file on disk
                    // is not a readable zip.
                    m_ZipStream.Finish();
                    m_ZipStream.Close();
                }
            }
            catch (Exception ex)
            {
                m_Error = string.Format("CreateZipFile unhandled exception - {0}", ex.Message);
                return false;
            }

            return true;
        }


        //  CreateZipFile
        //  create a zip file using the specified filenames
        public bool CreateZipFile(SortedList filenames)
        {
            // Only the list's values are used, taken in key order. Each value must be a file path
            // string, or the cast in the foreach throws and the call returns false.
            if (string.IsNullOrEmpty(m_TargetFile))
            {
                m_Error = String.Format($"Target file name cannot be empty");
                return false;
            }

            try
            {
                Close();

                using (FileStream fs = File.Create(m_TargetFile))
                {
                    m_ZipStream = new ZipOutputStream(fs);
                    if (string.IsNullOrEmpty(m_Password) == false)
                    {
                        m_ZipStream.Password = m_Password;
                    }
                    m_ZipStream.SetLevel(9);

                    int sourceBytes = 0;
                    int bufferSize = 4096;
                    byte[] buffer = new byte[bufferSize];
                    foreach (string file in filenames.Values)
                    {
                        // Using GetFileName makes the result compatible with XP
                        // as the resulting path is not absolute.
                        var entry = new ZipEntry(Path.GetFileName(file));

                        // Setup the entry data as required.

                        // Crc and size are handled by the library for seekable streams
                        // so no need to do them here.

                        // Could also use the last write time or similar for the file.
                        entry.DateTime = DateTime.Now;
                        m_ZipStream.PutNextEntry(entry);

                        using (FileStream instream = File.OpenRead(file))
                        {
                            // Using a fixed size buffer here makes no noticeable difference for output
                            // but keeps a lid on memory usage.
                            do
                            {
                                sourceBytes = instream.Read(buffer, 0, buffer.Length);
                                m_ZipStream.Write(buffer, 0, sourceBytes);

                            } while (sourceBytes > 0);
                        }
                    }
                    m_ZipStream.Finish();
                    m_ZipStream.Close();
                }
            }
            catch (Exception ex)
            {
                m_Error = string.Format("CreateZipFile unhandled exception - {0}", ex.Message);
                return false;
            }

            return true;
        }

        //  CreateZipFile
        //  create a zip file using the specified filenames
        public bool CreateZipFile(ArrayList filenames)
        {
            // Each element must be a file path string; anything else fails the cast in the foreach
            // and the call returns false.
            if (string.IsNullOrEmpty(m_TargetFile))
            {
                m_Error = String.Format($"Target file name cannot be empty");
                return false;
            }

            try
            {
                Close();

                using (FileStream fs = File.Create(m_TargetFile))
                {
                    m_ZipStream = new ZipOutputStream(fs);
                    if (string.IsNullOrEmpty(m_Password) == false)
                    {
                        m_ZipStream.Password = m_Password;
                    }
                    m_ZipStream.SetLevel(9);

                    int sourceBytes = 0;
                    int bufferSize = 4096;
                    byte[] buffer = new byte[bufferSize];
                    foreach (string file in filenames)
                    {
                        // Using GetFileName makes the result compatible with XP
                        // as the resulting path is not absolute.
                        var entry = new ZipEntry(Path.GetFileName(file));

                        // Setup the entry data as required.

                        // Crc and size are handled by the library for seekable streams
                        // so no need to do them here.

                        // Could also use the last write time or similar for the file.
                        entry.DateTime = DateTime.Now;
                        m_ZipStream.PutNextEntry(entry);

                        using (FileStream instream = File.OpenRead(file))
                        {
                            // Using a fixed size buffer here makes no noticeable difference for output
                            // but keeps a lid on memory usage.
                            do
                            {
                                sourceBytes = instream.Read(buffer, 0, buffer.Length);
                                m_ZipStream.Write(buffer, 0, sourceBytes);

                            } while (sourceBytes > 0);
                        }
                    }
                    m_ZipStream.Finish();
                    m_ZipStream.Close();
                }
            }
            catch (Exception ex)
            {
                m_Error = string.Format("CreateZipFile unhandled exception - {0}", ex.Message);
                return false;
            }

            return true;
        }
        
        //
        //  ExtractZipFile
        //  extract files from a zip file to the destination folder
        public bool ExtractZipFile()
        {
            // Here TargetFile is the archive being read, and DestinationFolder is where its
            // contents go.
            if (string.IsNullOrEmpty(m_TargetFile))
            {
                m_Error = String.Format($"Target file name cannot be empty");
                return false;
            }
            if (string.IsNullOrEmpty(m_DestinationFolder))
            {
                m_Error = String.Format($"Destination folder name cannot be empty");
                return false;
            }

            try
            {
                FastZip fastZip = new FastZip();
                if (string.IsNullOrEmpty(m_Password) == false)
                {
                    fastZip.Password = m_Password;
                }
                // FileFilter is passed as FastZip's name filter, which uses SharpZipLib's regular
                // expression syntax. That differs from the wildcard pattern Directory.GetFiles
                // takes in CreateArchiveFile.
                fastZip.ExtractZip(m_TargetFile, m_DestinationFolder, m_FileFilter);
            }
            catch (Exception ex)
            {
                m_Error = string.Format("ExtractZipFile unhandled exception - {0}", ex.Message);
                return false;
            }
            return true;
        }

        //
        //  CreateZipFileDeflated
        //  create a zip file using the specified filenames
        public bool CreateZipFileDeflated(string basePath, ArrayList filenames, bool CopyToTemp=true)
        {
            // Works like CreateZipFile but stores each entry with Deflate and stamps it with the
            // file's last write time. It also keeps each entry's path relative to basePath.
            if (string.IsNullOrEmpty(m_TargetFile))
            {
                m_Error = String.Format($"Target file name cannot be empty");
                return false;
            }

            try
            {
                // 
                //  basePath - c:\temp\
                //  filename - c:\temp\ncounter_flash.exe
                //  zip entry filename relative to the basepath - ncounter_flash.exe
                //
                Close();

                using (FileStream fs = File.Create(m_TargetFile))
                {
                    m_ZipStream = new ZipOutputStream(fs);
                    if (string.IsNullOrEmpty(m_Password) == false)
                    {
                        m_ZipStream.Password = m_Password;
                    }
                    m_ZipStream.SetLevel(9);

                    int sourceBytes = 0;
                    int bufferSize = 4096;
                    byte[] buffer = new byte[bufferSize];
                    foreach (string file in filenames)
                    {
                        string sTmpFile = file;

                        // The entry name is the full path with basePath removed, so folders below
                        // basePath are kept: basePath "c:\temp\" and file "c:\temp\sub\a.exe" give
                        // "sub\a.exe". The match is a plain case-sensitive prefix test. A file
                        // outside basePath keeps only the text after its last backslash, so
                        // "d:\data\b.txt" becomes "b.txt".
                        string sFilename = null;
                        
                        //  get full path with no processing
                        string sFullPath = Path.GetFullPath(sTmpFile);
                        //  see if the full path starts with the basepath
                        if (sFullPath.StartsWith(basePath))
                        {
                            //  if we can, I want the full path to the file - this includes the folder path
                            //  to the base path - but nothing after it
                            sFilename = Path.GetFullPath(sTmpFile).Replace(basePath, "");
                        }
                        else if (sFullPath.Contains("\\"))
                        {
                            //  otherwise just use the file parts
                            //  nothing goes to the zip file that is before the last \ element
                            sFilename = sFullPath.Substring(sFullPath.LastIndexOf("\\") + 1);
                        }
                        // Using the filename makes the result compatible with XP
                        // as the resulting path is not absolute.
                        var entry = new ZipEntry(sFilename);
                        // The entry time comes from the source file's last write time, where the
                        // other overloads use the current time.
                        FileInfo fi = new FileInfo(file);

                        //  setup the date and time
                        entry.DateTime = fi.LastWriteTime;
                        entry.CompressionMethod = CompressionMethod.Deflated;

                        //  add the entry
                        m_ZipStream.PutNextEntry(entry);

                        //  temp file name 
                        string sFilenameToOpen = null;
                        // With CopyToTemp the archive data is read from a temporary copy rather
                        // than the original. The finally block below removes that copy whether or
                        // not reading succeeds. It only deletes when CopyToTemp is set, so it
                        // never touches the original.
                        if (CopyToTemp)
                        {
                            // Path.GetTempFileName already creates an empty file at that path.
                            // That is why File.Copy below is called with overwrite set to true;
                            // without it the copy would fail for every file.
                            sFilenameToOpen = Path.GetTempFileName();
                            //  copy the original file to the temp file name
                            File.Copy(file, sFilenameToOpen, true);
                        }
                        else
                        {
                            //  use the original
                            sFilenameToOpen = file;
                        }

                        try
                        {
                            using (FileStream instream = File.OpenRead(sFilenameToOpen))
                            {
                                // Using a fixed size buffer here makes no noticeable difference for output
                                // but keeps a lid on memory usage.
                                do
                                {
                                    sourceBytes = instream.Read(buffer, 0, buffer.Length);
                                    m_ZipStream.Write(buffer, 0, sourceBytes);

                                } while (sourceBytes > 0);
                            }
                        }
                        finally
                        {
                            //  get rid off the temp file
                            if (File.Exists(sFilenameToOpen))
                            {
                                if (CopyToTemp)
                                {
                                    // File.Copy carries the source attributes over, so a read-only
                                    // source gives a read-only temp copy that File.Delete would
                                    // refuse. Resetting to Normal first lets the delete go
                                    // through.
                                    File.SetAttributes(sFilenameToOpen, FileAttributes.Normal);
                                    File.Delete(sFilenameToOpen);
                                }
                            }
                        }

                    }
                    m_ZipStream.Finish();
                    m_ZipStream.Close();
                }
            }
            catch (Exception ex)
            {
                m_Error = string.Format("CreateZipFile unhandled exception - {0}", ex.Message);
                return false;
            }

            return true;
        }
        
    }
}
