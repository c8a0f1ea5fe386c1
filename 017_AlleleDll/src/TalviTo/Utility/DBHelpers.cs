/*
 * Static helpers that test for, create, delete, restore and back up SQL Server databases through
 * SQL Server Management Objects (SMO), with a plain SqlClient query for the existence check. Each
 * public operation builds its own connection from the server name, user and password. Each returns
 * success as a bool and writes a readable message into the ref err string instead of throwing.
 * DeleteDatabase and CreateDatabase call ExistsDatabase first to decide whether to go on. Every
 * catch block goes through SetException, so messages share the form 'Exception attempting to
 * <action>: <message>'. The four methods that build an SMO Server disconnect their
 * ServerConnection in a finally block if it is still open.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Odbc;
using System.IO;
using System.Data.SqlClient;
using Microsoft.SqlServer.Management.Smo;
using Microsoft.SqlServer.Management.Common;

namespace TalviTo.Utility 
{
    public class DBHelpers
    {
        /// <summary>
        /// Drops the named database after ending the sessions connected to it. Returns false with a
        /// message in err when the database is not found or when any step throws.
        /// </summary>
        public static bool DeleteDatabase(string sqlServer, string database, string user, string pwd, ref string err)
        {
            ServerConnection conn = null;
            bool exists = false;

            try
            {
                // A false result here covers both a missing database and a failed check. In either
                // case err is set to the not-found message below, replacing whatever
                // ExistsDatabase wrote.
                exists = ExistsDatabase(sqlServer, database, user, pwd, ref err);
                if (!exists)
                {
                    err = string.Format("Database '{0}' doesn't exists.", database);
                    return false;
                }

                conn = new ServerConnection(sqlServer, user, pwd);
                Microsoft.SqlServer.Management.Smo.Server server = new Microsoft.SqlServer.Management.Smo.Server(conn);
                if (server == null)
                {
                    err = string.Format("A connection to SQL server {0} was not established.", sqlServer);
                    return false;
                }
                // Ends the sessions on the target database so that the drop on the next line is
                // not held up by open connections.
                server.KillAllProcesses(database);
                server.KillDatabase(database);

                // Empties every SqlClient connection pool in the process, so pooled connections
                // opened before the drop are discarded rather than reused.
                System.Data.SqlClient.SqlConnection.ClearAllPools();

                return true;
            }
            catch (SmoException exSql)
            {
                SetException(exSql, "delete", ref err);
                return false;
            }
            catch (Exception ex)
            {
                SetException(ex, "delete", ref err);
                return false;
            }
            finally
            {
                if (conn != null && conn.IsOpen)
                {
                    conn.Disconnect();
                }
            }
        }

        /// <summary>
        /// Returns true when master.dbo.sysdatabases has a row whose name equals database. The name
        /// is passed as a query parameter, not spliced into the SQL text. A null name becomes
        /// DBNull, which matches no row under '=', so the result is false. Any exception also gives
        /// false, with err set through SetException, so callers must read err to tell an error from
        /// absence.
        /// </summary>
        public static bool ExistsDatabase(string sqlServer, string database, string user, string pwd, ref string err)
        {
            ServerConnection conn = null;
            string sqlStr = "";
            bool result = false;

            try
            {
                conn = new ServerConnection(sqlServer, user, pwd);

                sqlStr = "select * from master.dbo.sysdatabases where name=@name";

                // The SMO ServerConnection is used only to build the connection string; the query
                // itself runs over a plain SqlConnection.
                using (System.Data.SqlClient.SqlConnection cnn = new System.Data.SqlClient.SqlConnection(conn.ConnectionString))
                {
                    cnn.Open();

                    using (SqlCommand cmd = new SqlCommand(sqlStr, cnn))
                    {
                        cmd.Parameters.AddWithValue("@name", (object)database ?? DBNull.Value);
                        SqlDataReader reader = cmd.ExecuteReader();
                        // Only whether at least one row exists matters; no columns are read.
                        result = reader.HasRows;
                        reader.Close();
                    }

                    cnn.Close();
                }
                return result;
            }
            catch (Exception ex)
            {
                SetException(ex, "exists", ref err);
                return false;
            }
        }

        /// <summary>
        /// Creates an empty database and then runs the SQL script file against it. The checks run
        /// in order: the script file must exist, then the database must not exist. Either failure
        /// returns false before any SMO connection is built.
        /// </summary>
        public static bool CreateDatabase(string sqlServer, string database, string user, string pwd, string scriptFile, ref string err)
        {
            ServerConnection conn = null;
            bool exists = false;

            try
            {
                if (!File.Exists(scriptFile))
                {
                    err = string.Format("Script file '{0}' doesn't exist.", scriptFile);
                    return false;
                }


                exists = ExistsDatabase(sqlServer, database, user, pwd, ref err);
                if (exists)
                {
                    err = string.Format("Database '{0}' already exists.", database);
                    return false;
                }

                conn = new ServerConnection(sqlServer, user, pwd);
                Microsoft.SqlServer.Management.Smo.Server server = new Microsoft.SqlServer.Management.Smo.Server(conn);
                if (server == null)
                {
                    err = string.Format("A connection to SQL server {0} was not established.", sqlServer);
                    return false;
                }

                server.ConnectionContext.Connect();

                Microsoft.SqlServer.Management.Smo.Database newDatabase = new Microsoft.SqlServer.Management.Smo.Database(server, database);
                // AutoClose off keeps the database open after its last user disconnects, and
                // Service Broker stays disabled. Both are set before Create() so the database is
                // created with them.
                newDatabase.AutoClose = false;
                newDatabase.BrokerEnabled = false;
                newDatabase.Create();
                newDatabase.SetOnline();

                // The whole script is read into one string and run in the new database's context.
                // If it throws, the database created above remains and false is returned.
                string script = File.ReadAllText(scriptFile);
                newDatabase.ExecuteNonQuery(script);

                return true;
            }
            catch (Microsoft.SqlServer.Management.Smo.SmoException exSql)
            {
                SetException(exSql, "create", ref err);
                return false;
            }
            catch (Exception ex)
            {
                SetException(ex, "create", ref err);
                return false;
            }
            finally
            {
                if (conn != null && conn.IsOpen)
                {
                    conn.Disconnect();
                }
            }
        }

        /// <summary>
        /// Restores a .bak file into database, replacing any existing database of that name
        /// (ReplaceDatabase) and leaving it recovered and usable (NoRecovery false). The data and
        /// log files are moved into the folder of master's primary file and named after the target.
        /// For example, database 'Lab' gives Lab.mdf and Lab_Log.ldf there.
        /// </summary>
        public static bool RestoreDatabase(string sqlServer, string database, string user, string pwd, string bakFile, ref string err)
        {
            ServerConnection conn = null;

            try
            {
                conn = new ServerConnection(sqlServer, user, pwd);
                Microsoft.SqlServer.Management.Smo.Server server = new Microsoft.SqlServer.Management.Smo.Server(conn);
                if (server == null)
                {
                    err = string.Format("A connection to SQL server {0} was not established.", sqlServer);
                    return false;
                }

                server.ConnectionContext.Connect();
                Microsoft.SqlServer.Management.Smo.BackupDeviceItem deviceItem = new BackupDeviceItem(bakFile, DeviceType.File);
                Microsoft.SqlServer.Management.Smo.Restore restore = new Restore();
                restore.NoRecovery = false;
                restore.Action = RestoreActionType.Database;
                restore.ReplaceDatabase = true;
                restore.Devices.Add(deviceItem);
                restore.Database = database;

                // master's primary file path gives a folder that this server instance already uses
                // for data files.
                Microsoft.SqlServer.Management.Smo.Database dbMaster = server.Databases["master"];
                string folder = dbMaster.PrimaryFilePath;
                string mdf = string.Format("{0}.mdf", database);
                string ldf = string.Format("{0}_Log.ldf", database);

                string destDataFile = Path.Combine(folder, mdf);
                string destLogFile = Path.Combine(folder, ldf);

                // ReadFileList returns the files recorded in the backup, with each logical file
                // name in column 0. Row 0 is taken as the data file and row 1 as the log file. A
                // backup listing fewer than two files makes this indexing throw, which is reported
                // as a restore error.
                System.Data.DataTable dtFiles = restore.ReadFileList(server);

                restore.RelocateFiles.Add(new RelocateFile(dtFiles.Rows[0][0].ToString(), destDataFile));
                restore.RelocateFiles.Add(new RelocateFile(dtFiles.Rows[1][0].ToString(), destLogFile));

                restore.SqlRestore(server);

                // After the restore, the logical file names are the ones stored in the backup. If
                // the primary data file's logical name differs from the database name
                // (case-sensitive comparison), the data file is renamed to the database name and
                // the first log file to database + '_log'.
                Microsoft.SqlServer.Management.Smo.Database dbNew = server.Databases[database];

                if (!dbNew.FileGroups["PRIMARY"].Files[0].Name.Equals(database))
                {
                    dbNew.FileGroups["PRIMARY"].Files[0].Rename(database);
                    dbNew.LogFiles[0].Rename(database + "_log");
                }
                return true;
            }
            catch (Microsoft.SqlServer.Management.Smo.SmoException exSql)
            {
                SetException(exSql, "restore", ref err);
                return false;
            }
            catch (Exception ex)
            {
                SetException(ex, "restore", ref err);
                return false;
            }
            finally
            {
                if (conn != null && conn.IsOpen)
                {
                    conn.Disconnect();
                }
            }
        }

        /// <summary>
        /// Writes a full backup of database to bakFile. Initialize true overwrites existing backup
        /// sets on that file instead of appending. Incremental false makes it a full rather than
        /// differential backup. LogTruncation Truncate lets the transaction log be truncated.
        /// comment and setName become the backup set's description and name.
        /// </summary>
        public static bool BackupDatabase(string sqlServer, string database, string user, string pwd, string bakFile, string comment, string setName, ref string err)
        {
            ServerConnection conn = null;

            try
            {
                conn = new ServerConnection(sqlServer, user, pwd);
                Microsoft.SqlServer.Management.Smo.Server server = new Microsoft.SqlServer.Management.Smo.Server(conn);
                if (server == null)
                {
                    err = string.Format("A connection to SQL server {0} was not established.", sqlServer);
                    return false;
                }

                server.ConnectionContext.Connect();

                // The backup set is stamped as expiring at the moment the backup starts. Any later
                // backup that checks expiration before overwriting therefore finds it already
                // expired.
                DateTime expiration = DateTime.Now;

                Microsoft.SqlServer.Management.Smo.Backup backup = new Backup();
                backup.Action = BackupActionType.Database;
                backup.Database = database;
                backup.BackupSetDescription = comment;
                backup.BackupSetName = setName;
                backup.Initialize = true;
                backup.Incremental = false;
                backup.LogTruncation = BackupTruncateLogType.Truncate;
                backup.ExpirationDate = expiration;

                Microsoft.SqlServer.Management.Smo.BackupDeviceItem deviceItem = new BackupDeviceItem(bakFile, DeviceType.File);
                backup.Devices.Add(deviceItem);
                backup.SqlBackup(server);

                // Only detaches the device from the Backup object; the written file stays in
                // place.
                backup.Devices.Remove(deviceItem);

                return true;
            }
            catch (Microsoft.SqlServer.Management.Smo.SmoException exSql)
            {
                SetException(exSql, "backup", ref err);
                return false;
            }
            catch (Exception ex)
            {
                SetException(ex, "backup", ref err);
                return false;
            }
            finally
            {
                if (conn != null && conn.IsOpen)
                {
                    conn.Disconnect();
                }
            }
        }

        /// <summary>
        /// Builds err as 'Exception attempting to &lt;function&gt;: &lt;message&gt;'. When the
        /// exception has an inner exception, the inner one's message replaces the outer one. Only
        /// one level of nesting is read.
        /// </summary>
        public static void SetException(Exception exSql, string function, ref string err)
        {
            string msg = string.Format("Exception attempting to {0}", function);
            Exception ex = exSql;
            err = string.Format("{0}: {1}", msg, ex.Message);

            ex = ex.InnerException;
            if (ex != null)
            {
                err = string.Format("{0}: {1}", msg, ex.Message);
                ex = ex.InnerException;
            }
        }
    }
}
