/*
 * Exposes one SQL Server FILESTREAM value as a read-only Stream. The constructor opens its own
 * connection and transaction, selects the column's PathName() and the FILESTREAM transaction
 * context for the row with the given DocumentID, and opens a SqlFileStream on them. Every Stream
 * member then forwards to that SqlFileStream. The connection, transaction and reader stay open for
 * the stream's lifetime, so the caller must dispose the WcfStream to release them.
 */
using System;
using System.IO;
using System.Data.SqlClient;
using System.Data.SqlTypes;


namespace TalviTo.Gen3.Database
{
    public class WcfStream : Stream
    {
        /// <summary>
        /// These handles are held for the life of the stream and released only in Dispose.
        /// </summary>
        private readonly SqlConnection sqlConnection;
        private readonly SqlDataReader sqlDataReader;
        private readonly SqlTransaction sqlTransaction;
        private readonly SqlFileStream sqlFileStream;

        public WcfStream(string connString, string columnName, string tableName, int id)
        {
            string cmdText = "";

            //@DocumentID
            string idVar = string.Format("@{0}", SchemaTableDocuments.DocumentID);

            try
            {
                // columnName and tableName are written into the text, while the row is always
                // selected by the DocumentID column, with id sent as a parameter. The first column
                // is always DocumentName, so the table must have both columns.
                cmdText = string.Format("SELECT {0}, {1}.PathName(), GET_FILESTREAM_TRANSACTION_CONTEXT() FROM {2} WHERE {3} = {4}",
                    SchemaTableDocuments.DocumentName, columnName, tableName, SchemaTableDocuments.DocumentID, idVar);
                sqlConnection = sqlConnection = new SqlConnection(connString);
                sqlConnection.Open();

                sqlTransaction = sqlConnection.BeginTransaction();

                // The reader is used after the command's using block ends and is closed only in
                // Dispose.
                using (SqlCommand cmd = new SqlCommand(cmdText, sqlConnection, sqlTransaction))
                {
                    cmd.Parameters.Add(idVar, System.Data.SqlDbType.Int).Value = id;
                    sqlDataReader = cmd.ExecuteReader();
                }

                // When no row matches, Read returns false and the GetSqlString call below throws,
                // which lands in the catch block.
                sqlDataReader.Read();

                string path;
                byte[] txn;
                {
                    SqlString docName = sqlDataReader.GetSqlString(0);
                    string documentName = docName.Value;
                    path = sqlDataReader.GetSqlString(1).Value;
                    // The transaction context bytes tie the file handle to sqlTransaction, which
                    // is why the transaction is kept open until Dispose.
                    txn = sqlDataReader.GetSqlBinary(2).Value;
                    sqlFileStream = new SqlFileStream(path, txn, FileAccess.Read);
                }
            }
            catch (Exception)
            {
                // The fields are readonly, so they can be cleared only here in the constructor.
                // Dispose(true) then closes whatever was opened before the failure, and the
                // original exception is rethrown.
                sqlFileStream = null;
                Dispose(true);
                throw;
            }
        }

        /// <summary>
        /// Releases the reader, then the file stream, then the transaction, then the connection,
        /// skipping null fields, so a partly built instance from a failed constructor is also
        /// handled. The transaction is disposed without a commit, and any exception during cleanup
        /// is swallowed.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            try
            {
                if (disposing)
                {
                    if (sqlDataReader != null)
                        sqlDataReader.Close();
                    if (sqlFileStream != null)
                        sqlFileStream.Dispose();
                    if (sqlTransaction != null)
                        sqlTransaction.Dispose();
                    if (sqlConnection != null)
                        sqlConnection.Dispose();
                }
                base.Dispose(disposing);
            }
            catch (Exception)
            {
            }
        }

        public override void Flush()
        {
            sqlFileStream.Flush();
        }

        public override Int64 Seek(Int64 offset, SeekOrigin origin)
        {
            return sqlFileStream.Seek(offset, origin);
        }

        public override void SetLength(Int64 value)
        {
            sqlFileStream.SetLength(value);
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            return sqlFileStream.Read(buffer, offset, count);
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            // Calls pass through unchanged. Because the file was opened with FileAccess.Read,
            // CanWrite reports false and the stream is meant only for reading.
            sqlFileStream.Write(buffer, offset, count);
        }

        public override bool CanRead
        {
            get { return sqlFileStream.CanRead; }
        }

        public override bool CanSeek
        {
            get { return sqlFileStream.CanSeek; }
        }

        public override bool CanWrite
        {
            get { return sqlFileStream.CanWrite; }
        }

        public override Int64 Length
        {
            get { return sqlFileStream.Length; }
        }

        public override Int64 Position
        {
            get { return sqlFileStream.Position; }
            set { sqlFileStream.Position = value; }
        }
    }
}
