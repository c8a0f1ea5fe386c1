/*
 * Wraps one SqlConnection together with the SqlConnectionStringBuilder that describes it. A
 * constructor fills the builder, either from explicit server, database and timeout with integrated
 * security and pooling, or from a SystemDatabase with its credentials and optional port, and
 * creates the connection unopened. Open copies the builder's current string into the connection
 * before opening, so changes made through ConnectionBuilder or Open(bool, bool) apply at the next
 * open; Close and Dispose close it. Failures return false with the message in Error.
 */
using System;
using System.Data.SqlClient;
using System.Data;
using TalviTo.Gen3.Core;

namespace TalviTo.Gen3.Database
{
    public class SystemConnection : IDisposable
    {
        string m_Error;
        string m_ConnectionString;
        SqlConnection m_theConnection;
        SqlConnectionStringBuilder m_connBuilder;

        public SystemConnection(String datasource, String database, int timeout)
        {
            m_connBuilder = new SqlConnectionStringBuilder();
            m_connBuilder.IntegratedSecurity = true;
            m_connBuilder.DataSource = datasource;
            m_connBuilder.InitialCatalog = database;
            m_connBuilder.ConnectTimeout = timeout;
            m_connBuilder.Pooling = true;

            m_ConnectionString = m_connBuilder.ConnectionString;
            m_theConnection = new SqlConnection(m_ConnectionString);
        }

        public SystemConnection(SystemDatabase dbConfig)
        {
            string database = dbConfig.Database;
            string datasource = dbConfig.DataSource;
            string user = dbConfig.User;
            string password = dbConfig.Password;
            int timeout = dbConfig.ConnectionTimeout;
            bool usesIntegratedSecurity = dbConfig.IntegratedSecurity;

            m_connBuilder = new SqlConnectionStringBuilder();
            m_connBuilder.IntegratedSecurity = usesIntegratedSecurity;
            // A positive Port is appended in SQL Server's "server,port" form, so HOST and 1433
            // give "HOST,1433"; zero or negative leaves the data source as is.
            m_connBuilder.DataSource = dbConfig.Port > 0 ? datasource + "," + dbConfig.Port : datasource;
            m_connBuilder.InitialCatalog = database;
            m_connBuilder.UserID = user;
            m_connBuilder.Password = password;
            m_connBuilder.ConnectTimeout = timeout;

            m_ConnectionString = m_connBuilder.ConnectionString;
            m_theConnection = new SqlConnection(m_ConnectionString);
        }

        public void Dispose()
        {
            Dispose(true);
            System.GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (m_theConnection != null)
                {
                    Close();
                }
            }
        }

        public string Error
        {
            get
            {
                return m_Error;
            }
        }

        /// <summary>
        /// Holds the string built by the constructor; later builder changes show in
        /// ConnectionBuilder and the connection, not here.
        /// </summary>
        public string ConnectionString
        {
            get
            {
                return m_ConnectionString;
            }
        }

        public SqlConnection Connection
        {
            get
            {
                return m_theConnection;
            }
        }

        public SqlConnectionStringBuilder ConnectionBuilder
        {
            get
            {
                return m_connBuilder;
            }
        }

        /// <summary>
        /// The new settings stay in the builder for later opens, but an already open connection
        /// keeps its old ones until closed and reopened.
        /// </summary>
        public Boolean Open(bool integratedSecurity, bool pooling)
        {
            m_connBuilder.IntegratedSecurity = integratedSecurity;
            m_connBuilder.Pooling = pooling;

            return Open();
        }
        public Boolean Open()
        {
            try
            {
                // Returning early also matters because SqlConnection only accepts a new
                // ConnectionString while it is closed.
                if (m_theConnection.State == ConnectionState.Open)
                {
                    return true;
                }

                m_theConnection.ConnectionString = m_connBuilder.ConnectionString;
                m_theConnection.Open();

                if (m_theConnection.State != ConnectionState.Open)
                {
                    m_Error = "Failed to open connection.";
                    return false;
                }

                return true;
            }
            catch (Exception ex)
            {
                m_Error = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// An already closed connection counts as success; with pooling on, Close returns the
        /// physical connection to the pool rather than ending it.
        /// </summary>
        public Boolean Close()
        {
            try
            {
                if (m_theConnection.State == ConnectionState.Closed)
                {
                    return true;
                }

                m_theConnection.Close();
                return true;
            }
            catch (Exception ex)
            {
                m_Error = ex.Message;
                return false;
            }
        }
    }
}
