/*
 * Writes text lines to a file through a lazily opened StreamWriter, and reports problems through
 * the Error string and bool results instead of throwing. Append opens the file in append mode on
 * first use, adds one line per call, and flushes after each line when bAutoFlush is set. Write
 * emits a comma-joined header from ColumnNames followed by each Data string, opening with the
 * stored file mode if needed and closing afterward. Close and Dispose flush and release the
 * writer.
 */
using System;
using System.Collections;
using System.IO;
using System.Runtime;
using System.Security.Cryptography;
using TalviTo.Utilities;

namespace TalviTo.IO
{
    public class NanoLogFile : IDisposable 
    {
        private bool disposed = false;
        private String m_Error;

        private bool m_AutoFlush;

        private StreamWriter m_Writer;

        private ArrayList m_ColumnNames;

        private ArrayList m_Data;

        private String m_FileName;
         
        private String m_FilePath;

        private FileMode m_FileMode;

        // Constructors

        public NanoLogFile()
        {
            m_AutoFlush = false;
            m_Error = "";
            m_ColumnNames = new ArrayList();
            m_Data = new ArrayList();
            m_Writer = null;
            m_FileMode = FileMode.Append;
        }

        /// <summary>
        /// The name is the last part of the path, so logs/run.csv gives run.csv. A null or empty
        /// path leaves it unset, and Open will then fail.
        /// </summary>
        public NanoLogFile(String strFile)
        {
            m_AutoFlush = false;
            m_Error = "";
            m_ColumnNames = new ArrayList();
            m_Data = new ArrayList();
            m_Writer = null;
            m_FileMode = FileMode.Append;

            m_FilePath = strFile;

            if (!String.IsNullOrEmpty(m_FilePath))
            {
                FileInfo fi = new FileInfo(FilePath);
                m_FileName = fi.Name;
            }
        }

        /// <summary>
        /// The disposed flag makes repeat calls do nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!this.disposed)
            {
                if (disposing)
                {
                    this.Close();
                }

                disposed = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        // Properties

        public String Error
        {
            get { return m_Error; }
        }

        public String FilePath
        {
            get { return m_FilePath; }
            set { m_FilePath = value; }
        }

        /// <summary>
        /// Both setters keep a shallow copy of the caller's list, while the getters return the live
        /// list, so Data can also be filled in place before Write.
        /// </summary>
        public ArrayList ColumnNames
        {
            get { return m_ColumnNames; }
            set { m_ColumnNames = (ArrayList)value.Clone(); }
        }

        public ArrayList Data
        {
            get { return m_Data; }
            set { m_Data = (ArrayList)value.Clone(); }
        }

        public bool bAutoFlush
        {
            get { return m_AutoFlush; }
            set { m_AutoFlush = value; }
        }

        public bool Append(String entry)
        {
            try
            {
                // Opening through Open(FileMode.Append) also stores Append as the mode, so a later
                // Write that reopens the file appends too.
                if (m_Writer == null)
                {
                    if (!this.Open(FileMode.Append))
                        return false;
                }

                m_Writer.WriteLine(entry);

                if (m_AutoFlush)
                    this.Flush();
            }
            catch (Exception e)
            {
                // Any exception is turned into Error text and a false result; the writer, if open,
                // stays open.
                this.m_Error = "Failed to append entry to file: " + e.Message;
                return false;
            }

            return true;
        }

        public void Close()
        {
            try
            {
                if (m_Writer != null)
                {
                    this.Flush();

                    m_Writer.Close();
                    // Clearing the writer lets a later Append or Write open the file again.
                    m_Writer = null;
                }
            }
            catch (Exception e)
            {
                this.m_Error = "Failed to close file: " + e.Message;
            }
        }

        public void Flush()
        {
            try
            {
                if (m_Writer != null)
                {
                    m_Writer.Flush();
                    // The writer's buffer goes to the FileStream first, then the stream's buffer
                    // is passed on to the operating system.
                    m_Writer.BaseStream.Flush();
                }
            }
            catch (Exception e)
            {
                this.m_Error = "Failed to flush file: " + e.Message;
            }
        }

        private bool Open()
        {
            if (String.IsNullOrEmpty(m_FilePath))
            {
                m_Error = NanoFormat.ErrorMessage(System.Reflection.MethodBase.GetCurrentMethod(), string.Format("File name is empty"));
                return false;
            }

            try
            {
                FileInfo info = new FileInfo(m_FilePath);

                // FileShare.Read lets others read the file while it is held here, but not write to
                // it.
                FileStream outStream = new FileStream(m_FilePath, m_FileMode, FileAccess.Write, FileShare.Read);
                m_Writer = new StreamWriter(outStream);
            }
            catch (Exception e)
            {
                if (m_Writer != null)
                    this.Close();

                this.m_Error = "Failed to open file: " + e.Message;
                return false;
            }

            return true;
        }

        public bool Open(FileMode fileMode)
        {
            m_FileMode = fileMode;

            return Open();
        }

        public bool Write()
        {
            bool rc = true;

            try
            {
                if (m_Writer == null)
                {
                    // If the writer is already open, from Append for example, the block follows
                    // those lines in the same file, and the writer is closed at the end.
                    if (!this.Open())
                        return false;
                }

                rc = WriteData(m_Data);

                this.Close();
            }
            catch (Exception e)
            {
                this.m_Error = NanoFormat.ErrorMessage(System.Reflection.MethodBase.GetCurrentMethod(), e.Message);
                return false;
            }

            return rc;
        }

        public bool Write(ArrayList dataByReferenceOnly)
        {
            // Uses the current writer without opening or closing it, so a writer must already
            // exist from Open(FileMode) or Append. The given list is used directly and Data is
            // ignored.
            return WriteData(dataByReferenceOnly);
        }

        private bool WriteData(ArrayList data)
        {
            if (m_ColumnNames.Count == 0)
            {
                m_Error = NanoFormat.ErrorMessage(System.Reflection.MethodBase.GetCurrentMethod(), string.Format("Column name list cannot be empty"));
                return false;
            }

            String headers = "";

            // Each name gets a trailing comma, so Time and Value give "Time,Value,", which the
            // next step trims to "Time,Value". The empty check above guarantees there is a comma
            // to remove.
            foreach (String s in m_ColumnNames)
            {
                headers += string.Format("{0},", s);
            }

            headers = headers.Substring(0, headers.Length - 1); // remove last comma
            // The header is written on every call, so two writes on one open writer produce two
            // header lines.
            m_Writer.WriteLine(headers);

            // Each item is cast to String; a non-string item throws InvalidCastException, which
            // Write() reports through Error.
            foreach (String s in data)
            {
                m_Writer.WriteLine(s);
            }

            return true;
        }

    }
}
