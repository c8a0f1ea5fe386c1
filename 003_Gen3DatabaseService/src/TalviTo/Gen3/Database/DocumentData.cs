/*
 * Stores and retrieves document content. Save inserts a row into the documents table and streams
 * the caller's data into its FILESTREAM column inside one SQL transaction. Open returns a
 * WcfStream over a stored row's Content by id, and Download opens an ordinary file on disk for
 * reading. Connection settings come from the SystemDatabase given to the constructor, used either
 * as a connection string (Open) or through SystemConnection (Save). Caught failures come back as a
 * null result with the message in Error, and two static helpers map a file name to a FileType and
 * a FileType to a repository folder.
 */
using System;
using System.IO;
using System.Data;
using System.Data.SqlClient;
using System.Data.SqlTypes;
using TalviTo.Gen3.Core;

namespace TalviTo.Gen3.Database
{

    public class DocumentData : IDisposable
    {
        /// <summary>
        /// Message of the most recent failure; successful calls don't clear it, so read Error only
        /// after a method has returned null.
        /// </summary>
        String m_Error;
        /// <summary>
        /// Left null by the parameterless constructor, which then only suits Download and the
        /// static helpers.
        /// </summary>
        SystemDatabase m_SysDB;

        public DocumentData()
        {
        }

        public DocumentData(SystemDatabase sysDB)
        {
            m_SysDB = sysDB;
        }

        public void Dispose()
        {
            Dispose(true);
            System.GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Releases nothing; derived classes can override it to add cleanup.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
        }
        public String Error
        {
            get
            {
                return m_Error;
            }
        }

        /// <summary>
        /// Uses the same pooled, integrated-security settings as SystemConnection's three-argument
        /// constructor; a null m_SysDB throws inside the try, giving null with the message in
        /// m_Error.
        /// </summary>
        String GetConnectionString()
        {
            try
            {
                SqlConnectionStringBuilder bld = new SqlConnectionStringBuilder();

                bld.IntegratedSecurity = true;
                bld.DataSource = m_SysDB.DataSource;
                bld.InitialCatalog = m_SysDB.Database;
                bld.ConnectTimeout = m_SysDB.ConnectionTimeout;
                bld.Pooling = true;

                return bld.ConnectionString;
            }
            catch (Exception ex)
            {
                m_Error = ex.Message;
                return null;
            }
        }
        /// <summary>
        /// The open SqlConnection is handed to the caller, who owns it (Save disposes it with a
        /// using block); on failure returns null with SystemConnection's message copied into
        /// m_Error.
        /// </summary>
        SqlConnection GetConnection()
        {
            SystemConnection sc = new SystemConnection(m_SysDB.DataSource, m_SysDB.Database, m_SysDB.ConnectionTimeout);
            if (!sc.Open())
            {
                m_Error = sc.Error;
                return null;
            }

            return sc.Connection;
        }

        public static string DetermineRepository(FileType ft)
        {
            string path = @"c:\TalviTo";

            if (FileType.RLF == ft)
            {
                path = @"c:\TalviTo\nCounter\RLFData";
            }

            return path;
        }

        /// <summary>
        /// Parses the upper-cased extension without its dot as a FileType name, so "data.rlf" gives
        /// "RLF" and FileType.RLF; Enum.Parse here is case-sensitive, hence ToUpper. No extension
        /// or an unknown name makes it throw, which becomes None, while a numeric extension such as
        /// ".7" parses as the underlying value 7.
        /// </summary>
        public static FileType DetermineFileType(string fileName)
        {
            string strType = "";
            FileType eType = FileType.None;

            try
            {
                strType = Path.GetExtension(fileName);
                strType = strType.TrimStart(new Char[] { '.' });
                strType = strType.ToUpper();

                eType = (FileType)Enum.Parse(typeof(FileType), strType);
                return eType;
            }
            catch (Exception)
            {
                //ignore this here. We default to None
                return FileType.None;
            }
        }

        /// <summary>
        /// Returns a read-only FileStream the caller must dispose; FileShare.ReadWrite lets other
        /// processes keep reading and writing the file meanwhile.
        /// </summary>
        public Stream Download(string filePath)
        {
            if (String.IsNullOrEmpty(filePath))
            {
                m_Error = "Invalid file path.";
                return null; 
            }

            DocumentResponse response = new DocumentResponse();
            response.Result = true;

            try
            {
                if (!File.Exists(filePath))
                {
                    throw new FileNotFoundException("File was not found", Path.GetFileName(filePath));
                }

                return new FileStream(
                    filePath,
                    FileMode.Open,
                    FileAccess.Read,
                    FileShare.ReadWrite);
            }
            catch (Exception ex)
            {
                m_Error = ex.Message;
                return null;
            }
        }

        /// <summary>
        /// Returns the FILESTREAM path of the new row's Content, not its DocumentID.
        /// </summary>
        public String Save(DocumentSaveMessage dsm)
        {
            string filePath = null;
            FileType eType = DetermineFileType(dsm.Name);
            int fileTypeID = (int)eType;
            string sqlStr = "";
            string strVar = "";

            try
            {
                using (SqlConnection transConn = GetConnection())
                {
                    // GET_FILESTREAM_TRANSACTION_CONTEXT() returns NULL outside a transaction, so
                    // it must be open before the insert; if anything throws before Commit,
                    // disposing the transaction rolls the insert back.
                    using (SqlTransaction transaction = transConn.BeginTransaction())
                    {
                        //insert the blob content for MS SQL
                        sqlStr = string.Format("insert into {0} ", SchemaTables.Documents);
                        sqlStr += string.Format("({0}, {1}, {2}) ", SchemaTableDocuments.DocumentName,
                                                                  SchemaTableDocuments.FileTypeID, 
                                                                  SchemaTableDocuments.Content);
                        sqlStr += string.Format("output ");
                        sqlStr += string.Format("INSERTED.{0}, INSERTED.{1}.PathName(), GET_FILESTREAM_TRANSACTION_CONTEXT()",
                                                                  SchemaTableDocuments.DocumentID, 
                                                                  SchemaTableDocuments.Content);
                        sqlStr += string.Format("values ");
                        // Content starts as the empty binary 0x rather than NULL so a FILESTREAM
                        // file exists and PathName() returns a path for it.
                        sqlStr += string.Format("(@{0}, @{1}, 0x) ", SchemaTableDocuments.DocumentName,SchemaTableDocuments.FileTypeID);

                        SqlCommand cmd = new SqlCommand(sqlStr, transConn, transaction);

                        strVar = string.Format("@{0}", SchemaTableDocuments.DocumentName);
                        cmd.Parameters.Add(strVar, SqlDbType.VarChar, 255);
                        cmd.Parameters[strVar].Value = dsm.Name;

                        strVar = string.Format("@{0}", SchemaTableDocuments.FileTypeID);
                        cmd.Parameters.Add(strVar, SqlDbType.Int);
                        cmd.Parameters[strVar].Value = fileTypeID;

                        filePath = null;
                        byte[] transactionContext = null;

                        // The OUTPUT clause yields one row of id, Content path and transaction
                        // context; the using closes the reader, which must happen before Commit.
                        using (SqlDataReader reader = cmd.ExecuteReader())
                        {
                            reader.Read();
                            int did = reader.GetInt32(0);
                            filePath = reader.GetString(1);
                            transactionContext = reader.GetSqlBytes(2).Buffer;
                        }

                        // The using closes the SqlFileStream before Commit so every byte copied
                        // from dsm.DataStream is flushed inside the transaction.
                        using (SqlFileStream sqlFileStream = new SqlFileStream(
                            filePath, transactionContext, FileAccess.Write))
                        {
                            dsm.DataStream.CopyTo(sqlFileStream);
                        }

                        transaction.Commit();
                    }
                }

                return filePath;
            }
            catch (Exception ex)
            {
                m_Error = ex.Message;
                return null;
            }
        }

        /// <summary>
        /// Returns null with m_Error set if the connection string can't be built or the WcfStream
        /// constructor throws.
        /// </summary>
        public Stream Open(int id)
        {
            String conn = GetConnectionString();
            if (conn == null)
            {
                return null;
            }

            WcfStream wcfStream = null;
            try
            {
                wcfStream = new WcfStream(conn, "Content", "Documents", id);
                if (wcfStream == null)
                {
                    m_Error = "Invalid SqlFileStream.";
                    return null;
                }
            }
            catch (Exception ex)
            {
                m_Error = ex.Message;
                return null;
            }

            return wcfStream;
        }
    }
}
