/*
 * Reads and writes user accounts, roles, privileges, alerts, alert types and the
 * system-information row in SQL Server through a SqlCommand the caller passes in, and also reads
 * and sets the machine clock and time zone. Every database method reuses that one command,
 * overwriting its CommandText and usually clearing its Parameters, so calls must run one after
 * another and never while a reader from another call is still open. Most writes open a local
 * transaction on the command's connection, run their statements, commit, and then re-read the
 * stored record through a lookup method in this class. Exceptions inside the try blocks are
 * caught; the method then returns null or false and leaves a message in the shared Error text,
 * which nested lookups may overwrite.
 */
using TalviTo.Gen3.Services.SampleTrackingMgr;
using System;
using System.Data.SqlClient;
using System.Collections;
using TalviTo.Gen3.Core;

namespace TalviTo.Gen3.Database
{
    /// <summary>
    /// The caller owns the connection, its lifetime and which transaction is open, because each
    /// method receives the command to use rather than holding one. Between calls the only state the
    /// shown methods rely on is the last error text, so one instance can serve many operations in
    /// sequence.
    /// </summary>
    public class SystemAccountData
    {
        /// <summary>
        /// Written by each failure path just before it returns null or false, and also by nested
        /// lookups: AddSystemAccount and UpdateSystemAccount report the role lookup's message, and
        /// GetSystemAccountByName can leave the privilege or alert lookup's message here even
        /// though it succeeds.
        /// </summary>
        string m_Error = null;
        SQLEditor m_SqlEditor;
        SystemFolders m_ConfigInfo;

        /// <summary>
        /// Stores the configuration object as given, without a null check, and starts with no
        /// recorded error.
        /// </summary>
        public SystemAccountData(SystemFolders configInfo)
        {
            m_Error     = null;
            m_ConfigInfo = configInfo;
            m_SqlEditor = new SQLEditor();
        }

        /// <summary>
        /// m_Error is only reset in the constructor, so after a successful call this can still show
        /// a message from an earlier or nested call; test the return value first and read this only
        /// after a null or false.
        /// </summary>
        public string Error { get {return m_Error;} }

        /// <summary>
        /// Validate the user credentials are in the system and that the password matches the encrypted password
        /// </summary>
        /// <param name="cmd">command used to query the database</param>
        /// <param name="username">user name</param>
        /// <param name="password">password to validate</param>
        /// <returns>user if authenticated</returns>
        public UserAccount ValidateSystemAccount(SqlCommand cmd, string username, string password)
        {
            UserAccount   user    = null;
            string        sql     = null;
            SqlDataReader dr      = null;
            string        param   = null;
            // The join returns every Users column followed by every Roles column, so the expected
            // width is the member count of both schema enums added together; for example 10 user
            // members and 4 role members require exactly 14 fields. A table column added without a
            // matching enum member makes every login fail the width check below.
            int           colCnt  = Enum.GetNames(typeof(SchemaTableUsers)).Length + Enum.GetNames(typeof(SchemaTableRoles)).Length;
 
            try
            {
                //get the system account

                sql  = String.Format("SELECT userTbl.*, roleTbl.* ");
                sql += String.Format("FROM {0} userTbl ", SchemaTables.Users);
                sql += String.Format("INNER JOIN {0} roleTbl ON ", SchemaTables.Roles);
                // The user-name filter sits in the INNER JOIN's ON clause instead of a WHERE
                // clause; for an inner join this returns the same rows, and a user whose RoleID
                // has no matching Roles row is not returned at all, so it reads as an unknown
                // username.
                sql += String.Format("userTbl.{0} = @{1} AND ", SchemaTableUsers.Name, SchemaTableUsers.Name );
                sql += String.Format("userTbl.{0} = roleTbl.{1}", SchemaTableUsers.RoleID, SchemaTableRoles.RoleID);
                // Parameters left on the shared command by an earlier call are dropped, so the
                // statement carries only the @Name parameter added next, typed VarChar(40), whose
                // name is built from the same enum member as the placeholder above.
                cmd.Parameters.Clear();
                param = String.Format("@{0}", SchemaTableUsers.Name);
                cmd.Parameters.Add(param, System.Data.SqlDbType.VarChar, 40);
                cmd.Parameters[param].Value = username;
                cmd.CommandText = sql;
                dr = cmd.ExecuteReader();
                // No joined row gives a message naming the cause, unknown username, whereas a
                // wrong password further down gets the generic message.
                if (dr.HasRows == false)
                {
                    m_Error = "Unknown username.";
                    return null;
                }
                // Only the first row is read; if several users shared a name, the others would be
                // ignored.
                if (dr.Read())
                {
                    if (dr.FieldCount == 0)
                    {
                        m_Error = "Unable to validate user credentials - no fields returned for user account record.";
                        return null;
                    }
                    // A width mismatch means the schema enums and the tables no longer agree; the
                    // row is rejected rather than mapped, and the message shows both counts, such
                    // as 15/14.
                    if (dr.FieldCount != colCnt)
                    {
                        m_Error = String.Format("Unable to get user credentials - invalid number of fields returned {0}/{1}", dr.FieldCount, colCnt);
                        return null;
                    }
                    // Only the mapped row comes back; unlike GetSystemAccountByName this method
                    // does not load the user's privileges or alerts.
                    user = SQLEditor.MapRecordToUserAccount(dr);
                    // Closed as soon as the single row is mapped, before the event logging and the
                    // password check; the finally block would also close it on any other exit.
                    dr.Close();
                }
                else
                {
                    m_Error = "Unable to validate user credentials.";
                    return null;
                }

                //if system account is found, authenticate

                string msg = "Password validation";
                // The event is recorded before the comparison, so it appears for every login that
                // gets this far, whether or not the password then matches.
                SampleTrackingMgr.RecordEvent(msg);
                // The plain password is compared against the stored hash carried in the mapped
                // account; the stored value is not changed here.
                bool authenticated = NanoPasswordHash.ValidatePassword(password, user.Password);
                // A wrong password yields the same message as a failed row read, so Error alone
                // does not tell the caller which of the two happened.
                if (authenticated == false)
                {
                    m_Error = "Unable to validate user credentials.";
                    return null;
                }

                //done

                return user;
            }
            catch (Exception ex)
            {
                // Any exception ends here, including a null command, which fails on its first use
                // inside the try; the full exception text with its stack goes into Error together
                // with the username.
                m_Error = String.Format("Failed to login as user {0} - {1}", username, ex.ToString());
                return null;
            }
            finally
            {
                // Runs on every exit, including the early returns after HasRows or the width
                // checks, so a reader left open by a failed check is closed before the command is
                // reused.
                if (dr != null && !dr.IsClosed) {dr.Close();}
            }
        }

        /// <summary>
        /// Sets the Active flag to 1 or 0 and stamps UpdatedDate for the named user inside a
        /// transaction, then returns the account re-read by name with its privileges and alerts. An
        /// unknown name updates no rows, still commits, and then returns null from the re-read with
        /// Unknown username. in Error.
        /// </summary>
        public UserAccount ActivateSystemAccount(SqlCommand cmd, string username, bool activate)
        {
            SqlTransaction  trans  = null;
            bool            rollBack = false;
            
            try
            {
                trans = cmd.Connection.BeginTransaction();
                // The command has to be enlisted in the transaction just opened; SqlCommand
                // refuses to execute on a connection with a pending local transaction unless its
                // Transaction property is set.
                cmd.Transaction = trans;
               
                // The flag can only be 1 or 0, so it is written into the SQL text directly instead
                // of being sent as a parameter.
                int  active  = activate ? 1 : 0;
                DateTime now = DateTime.Now;
                string table = String.Format("{0}", SchemaTables.Users);
                // UpdatedDate comes from this process's local clock, formatted as a quoted
                // yyyy-MM-dd HH:mm:ss literal, so it has whole-second precision and carries no
                // time zone; with activate false the SET list reads Active=0 followed by that
                // literal.
                string colVals = String.Format("{0}={1}, {2}='{3}'", SchemaTableUsers.Active, active, SchemaTableUsers.UpdatedDate, now.ToString("yyyy-MM-dd HH:mm:ss"));
                // Only the user name is sent as a parameter; the WHERE placeholder here and the
                // parameter name added below are both built from SchemaTableUsers.Name, so they
                // stay equal if the enum member is renamed.
                string where = String.Format("{0}=@{1}", SchemaTableUsers.Name, SchemaTableUsers.Name);
                string sql = SQLEditor.BuildSQLUpdateStatement(table, colVals, where);
                cmd.CommandText = sql;
                
                // execute the command to update the system account

                try
                {
                    // Clearing first means the UPDATE carries only the @Name parameter, not
                    // anything left by a previous statement on the shared command.
                    cmd.Parameters.Clear();
                    string param = String.Format("@{0}", SchemaTableUsers.Name);
                    cmd.Parameters.Add(param, System.Data.SqlDbType.VarChar, 40);
                    cmd.Parameters[param].Value = username;
                    cmd.ExecuteNonQuery();
                }
                catch (Exception ex)
                {
                    // Setting rollBack before returning lets the finally block undo the open
                    // transaction; null tells the caller the flag was not changed.
                    m_Error = String.Format("Failed to activate user {0} - {1}", username, ex.ToString());
                    rollBack = true;
                    return null;
                }

                // commit the transaction
               
                trans.Commit();

                // return the updated system account
                
                return GetSystemAccountByName(cmd, username);
            }
            catch (Exception ex)
            {
                // Reached when opening the transaction, building the statement or committing
                // throws; a failure inside the final GetSystemAccountByName never comes here
                // because that method catches its own errors and returns null.
                m_Error = String.Format("Failed to activate user {0} - {1}", username, ex.ToString());
                rollBack = true;
                return null;
            }
            finally
            {
                // Rollback runs only on the failure paths; after a successful Commit rollBack
                // stays false, so a committed change is never undone.
                if (rollBack == true && trans != null)
                {
                    try
                    {
                        trans.Rollback();
                    }
                    catch (SqlException ex)
                    {
                        // A rollback failure replaces Error only while the transaction still
                        // reports a connection; otherwise the message from the original failure is
                        // kept.
                        if (trans.Connection != null)
                        {
                            m_Error = String.Format("Failed to roll back the activate user transaction - {0}", ex.ToString());
                        }
                    }
                }
            }
       }

        // updates a single system account
        //  updates a row in the User table
        //  updates rows in the UserPrivilege table
        public UserAccount UpdateSystemAccount(SqlCommand cmd, UserAccount userNew)
        {
            // lookup the role in the system
            userNew.RoleInfo = GetSystemRoleByName(cmd, userNew.RoleInfo.Name);
            // Precondition: userNew.RoleInfo must be non-null, because its Name is read above
            // outside any try block. The role is looked up outside the transaction and replaces
            // the caller's RoleInfo object with the stored one; if the lookup fails, RoleInfo on
            // the caller's object is left null and Error holds the role lookup's message.
            if (userNew.RoleInfo == null)
            {
                return null;
            }

            SqlTransaction trans    = null;
            bool           rollBack = false;
            string         sql      = "";

            try
            {
                // Six dollar signs in Password mean keep the stored password: the value is neither
                // hashed nor written. Any other value is passed to CreateHash, and the caller's
                // object now holds the hash, even if a later step fails and the whole update is
                // rolled back.
                if (userNew.Password != "$$$$$$")
                {
                    // encrypt the password
                    string encryptedPwd = NanoPasswordHash.CreateHash(userNew.Password);
                    userNew.Password = encryptedPwd;
                }

                // begin the transaction
                trans = cmd.Connection.BeginTransaction();
                cmd.Transaction = trans;

                // The same marker test chooses which builder prepares the update command, so the
                // NoPwd variant is used only when the keep-password marker was given.
                if (userNew.Password != "$$$$$$")
                {
                    SQLEditor.BuildSqlCmdUpdateUsers(cmd, userNew);
                }
                else
                {
                    SQLEditor.BuildSqlCmdUpdateUsersNoPwd(cmd, userNew);
                }

                // execute the command to update the system account
                try
                {
                    // The update prepared by the builder runs inside the transaction opened above,
                    // so a failure in any later delete or insert also undoes it.
                    cmd.ExecuteNonQuery();
                }
                catch (Exception ex)
                {
                    m_Error = String.Format("Failed to update user {0} - {1}", userNew.Name, ex.ToString());
                    rollBack = true;
                    return null;
                }

                // delete the current user privileges

                sql = String.Format("DELETE FROM {0} ", SchemaTables.UserPrivileges);
                // Privileges are replaced, not merged: every link row for the user ID is deleted,
                // then the links listed in userNew.Privileges are inserted. The rows are found by
                // userNew.ID, so the caller's object must carry the stored ID; the user name plays
                // no part in this delete.
                sql += String.Format("WHERE {0}=@{1} ", SchemaTableUserPrivileges.UserID, SchemaTableUserPrivileges.UserID);
                cmd.CommandText = sql;

                // execute the command to delete the user privileges
                try
                {
                    // Clearing drops whatever parameters the update builder attached before
                    // @UserID is added as an Int.
                    cmd.Parameters.Clear();
                    string param = String.Format("@{0}", SchemaTableUserPrivileges.UserID);
                    cmd.Parameters.Add(param, System.Data.SqlDbType.Int);
                    cmd.Parameters[param].Value = userNew.ID;
                    cmd.ExecuteNonQuery();
                }
                catch (Exception ex)
                {
                    m_Error = String.Format("Failed to delete user privileges {0} - {1}", userNew.Name, ex.ToString());
                    rollBack = true;
                    return null;
                }

                // delete the current user alerts

                sql = String.Format("DELETE FROM {0} ", SchemaTables.UserAlerts);
                // User alert links are cleared the same way, so a null or empty Alerts list leaves
                // the user with no alerts after the commit.
                sql += String.Format("WHERE {0}=@{1} ", SchemaTableUserAlerts.UserID, SchemaTableUserAlerts.UserID);
                cmd.CommandText = sql;

                // execute the command to delete the user alerts
                try
                {
                    cmd.Parameters.Clear();
                    string param = String.Format("@{0}", SchemaTableUserAlerts.UserID);
                    cmd.Parameters.Add(param, System.Data.SqlDbType.Int);
                    cmd.Parameters[param].Value = userNew.ID;
                    cmd.ExecuteNonQuery();
                }
                catch (Exception ex)
                {
                    m_Error = String.Format("Failed to delete user alerts {0} - {1}", userNew.Name, ex.ToString());
                    rollBack = true;
                    return null;
                }

                // add each new privileges to the user account
                if (userNew.Privileges != null)
                {
                    // One INSERT runs per privilege, with the builder configuring the shared
                    // command afresh for each row; a failure on any row rolls back the user update
                    // and both deletes as well.
                    foreach (Privilege priv in userNew.Privileges)
                    {
                        SQLEditor.BuildSqlCmdInsertUserPrivilege(cmd, userNew.ID, priv.ID, false);

                        // execute the command to insert the new user privilege
                        try
                        {
                            cmd.ExecuteNonQuery();
                        }
                        catch (Exception ex)
                        {
                            // The message names the privilege that failed; rows inserted before it
                            // in this loop are undone by the rollback in finally.
                            m_Error = String.Format("Failed to insert user privilege {0} - {1}", priv.Name, ex.ToString());
                            rollBack = true;
                            return null;
                        }
                    }
                }

                // add each new alert to the user account
                if (userNew.Alerts != null)
                {
                    // Alerts are inserted after the privileges in the same transaction, so a
                    // failure here also undoes every privilege insert above.
                    foreach (Alert alert in userNew.Alerts)
                    {
                        SQLEditor.BuildSqlCmdInsertUserAlert(cmd, userNew.ID, alert.ID, false);

                        // execute the command to insert the new user alert
                        try
                        {
                            cmd.ExecuteNonQuery();
                        }
                        catch (Exception ex)
                        {
                            m_Error = String.Format("Failed to insert user alert {0} - {1}", alert.Name, ex.ToString());
                            rollBack = true;
                            return null;
                        }
                    }
                }

                // commit the transaction

                trans.Commit();

                // return the new system account

                return GetSystemAccountByName(cmd, userNew.Name);
            }
            catch (Exception ex)
            {
                // Catches failures outside the inner try blocks, such as CreateHash,
                // BeginTransaction, a builder or Commit throwing; rollBack is set so finally
                // undoes anything already executed.
                m_Error = String.Format("Failed to update user {0} - {1}", userNew.Name, ex.ToString());
                rollBack = true;
                return null;
            }
            finally
            {
                // Every statement after BeginTransaction shares this one transaction, so rolling
                // back restores the user row, its privilege links and its alert links together.
                if (rollBack == true && trans != null)
                {
                    try
                    {
                        trans.Rollback();
                    }
                    catch (SqlException ex)
                    {
                        if (trans.Connection != null)
                        {
                            m_Error = String.Format("Failed to roll back the update user transaction - {0}", ex.ToString());
                        }
                    }
                }
            }
        }

        // add a new system account
        //  insert a row to SystemAccounts
        //  insert a row to SystemAccountPrivileges
        public UserAccount AddSystemAccount(SqlCommand cmd, UserAccount userAdd)
        {
            // ExistsSystemAccount returns false both when no row has this name and when its query
            // throws; only a found row stops the add at this point.
            if (ExistsSystemAccount(cmd, userAdd) == true)
            {
                m_Error = string.Format("User account {0} already exists.", userAdd.Name);
                return null;
            }

            // lookup the role in the system
            userAdd.RoleInfo = GetSystemRoleByName(cmd, userAdd.RoleInfo.Name);
            // Precondition: userAdd.RoleInfo must be non-null, since its Name is read outside the
            // try block. The stored role replaces the caller's RoleInfo; a failed lookup leaves it
            // null and returns null with the role lookup's message in Error.
            if (userAdd.RoleInfo == null)
            {
                return null;
            }

            SqlTransaction trans    = null;
            bool           rollBack = false;

            try
            {
                // encrypt the password
                string encryptedPwd = NanoPasswordHash.CreateHash(userAdd.Password);
                // Unlike UpdateSystemAccount there is no keep-password marker: the given password
                // is always hashed, and the hash is written back to the caller's userAdd before
                // the insert.
                userAdd.Password = encryptedPwd;

                // begin the transaction
                trans = cmd.Connection.BeginTransaction();
                cmd.Transaction = trans;

                // configure the command to insert the new system account
                SQLEditor.BuildSqlCmdInsertUsers(cmd, userAdd, true);

                // execute the command to insert the new system account
                try
                {
                    // ExecuteScalar returns the first column of the first row produced by the
                    // insert command, and the (int) cast stores it as the new account's ID; a null
                    // result throws NullReferenceException and a DBNull or non-int one throws
                    // InvalidCastException, both caught here and rolled back. The privilege and
                    // alert inserts below depend on this ID.
                    userAdd.ID = (int)cmd.ExecuteScalar();
                }
                catch (Exception ex)
                {
                    m_Error = String.Format("Failed to insert user {0} - {1}", userAdd.Name, ex.ToString());
                    rollBack = true;
                    return null;
                }

                // add each new privileges to the user account
                if (userAdd.Privileges != null)
                {
                    foreach (Privilege priv in userAdd.Privileges)
                    {
                        // Each privilege link is written with the ID just returned by the insert,
                        // so these rows only exist if the user row was created in the same
                        // transaction.
                        SQLEditor.BuildSqlCmdInsertUserPrivilege(cmd, userAdd.ID, priv.ID, false);

                        // execute the command to insert the new user privilege
                        try
                        {
                            cmd.ExecuteNonQuery();
                        }
                        catch (Exception ex)
                        {
                            m_Error = String.Format("Failed to insert user privilege {0} - {1}", priv.Name, ex.ToString());
                            rollBack = true;
                            return null;
                        }
                    }
                }

                // add each new alert to the user account
                if (userAdd.Alerts != null)
                {
                    foreach (Alert alert in userAdd.Alerts)
                    {
                        SQLEditor.BuildSqlCmdInsertUserAlert(cmd, userAdd.ID, alert.ID, false);

                        // execute the command to insert the new user alert
                        try
                        {
                            cmd.ExecuteNonQuery();
                        }
                        catch (Exception ex)
                        {
                            m_Error = String.Format("Failed to insert user alert {0} - {1}", alert.Name, ex.ToString());
                            rollBack = true;
                            return null;
                        }
                    }
                }

                // commit the transaction

                trans.Commit();

                // return the new system account

                return GetSystemAccountByName(cmd, userAdd.Name);
            }
            catch (Exception ex)
            {
                // Reached when hashing, opening the transaction, a builder or Commit throws;
                // rollBack is set and finally decides whether there is a transaction to undo.
                m_Error = String.Format("Failed to add user {0} - {1}", userAdd.Name, ex.ToString());
                rollBack = true;
                return null;
            }
            finally
            {
                // Here the null check on trans sits inside the try, so a failure before
                // BeginTransaction, such as in CreateHash, sets rollBack without attempting a
                // rollback.
                if (rollBack == true)
                {
                    try
                    {
                        if (trans != null)
                        {
                            trans.Rollback();
                        }
                    }
                    catch (SqlException ex)
                    {
                        // The rollback error replaces Error only while the transaction still
                        // reports a connection.
                        if (trans.Connection != null)
                        {
                            m_Error = String.Format("Failed to roll back the add user transaction - {0}", ex.ToString());
                        }
                    }
                }
            }
        }

        // delete a single system account
        //  delete rows from SystemAccountPrivilege table
        //  delete a row from SystemAccounts table
        public bool DeleteSystemAccount(SqlCommand cmd, UserAccount user)
        {
            SqlTransaction trans = null;
            string         sql   = "";

            try
            {
                // Both deletes share one transaction, so the privilege links and the user row are
                // removed together or not at all.
                trans = cmd.Connection.BeginTransaction();
                cmd.Transaction = trans;

                // build delete statement for system account privileges
                sql  = String.Format("DELETE FROM {0} ", SchemaTables.UserPrivileges.ToString());
                sql += String.Format("WHERE {0} IN ", SchemaTableUserPrivileges.UserID.ToString());
                // The numeric user ID is written straight into the SQL text, so this statement
                // needs no parameters; the subquery selects the same ID back from Users, so link
                // rows are deleted only while that user row still exists.
                sql += String.Format("(SELECT {0} FROM {1} WHERE {2} = {3})", SchemaTableUsers.UserID.ToString(), SchemaTables.Users.ToString(), SchemaTableUsers.UserID.ToString(), user.ID);
                cmd.CommandText = sql;

                // execute the statement to delete system account privileges
                cmd.ExecuteNonQuery();

                // build delete statement for system account
                sql  = String.Format("DELETE FROM {0} ", SchemaTables.Users.ToString());
                // The user row is deleted second; run first, the subquery in the privilege delete
                // would find no user and the links would stay.
                sql += String.Format("WHERE {0} = {1}", SchemaTableUsers.UserID.ToString(), user.ID);
                cmd.CommandText = sql;

                // execute the statement to delete system account
                cmd.ExecuteNonQuery();
                
                // Affected-row counts are not checked, so an ID that matches nothing still commits
                // and returns true.
                trans.Commit();
                return true;
            }
            catch (Exception ex)
            {
                // Rollback happens inside the catch rather than in a finally, because the success
                // path has already committed. Error first gets the delete failure and is replaced
                // only if the rollback itself throws a SqlException while the transaction still
                // reports a connection.
                try
                {
                    m_Error = String.Format("Failed to delete user account {0} - {1}", user.Name, ex.ToString());
                    if (trans != null)
                        trans.Rollback();
                }
                catch (SqlException ex2)
                {
                    if (trans.Connection != null)
                    {
                        m_Error = String.Format("Failed to roll back the delete user account transaction - {0}", ex2.ToString());
                    }
                }
                // false covers both a failed delete and a failed rollback; Error says which.
                return false;
            }
        }

        // check if system account exists
        //  select systemAccountID from SystemAccounts
        public bool ExistsSystemAccount(SqlCommand cmd, UserAccount userCredentials)
        {
            SqlDataReader dr = null;

            try
            {
                // get the system account

                string selectCols = String.Format("{0}", SchemaTableUsers.UserID);
                string from       = SchemaTables.Users.ToString();
                string where      = String.Format("{0}=@{1}", SchemaTableUsers.Name, SchemaTableUsers.Name);

                string sql = SQLEditor.BuildSQLSelectStatement(selectCols, from, where);

                cmd.Parameters.Clear();
                string param = String.Format("@{0}", SchemaTableUsers.Name);
                cmd.Parameters.Add(param, System.Data.SqlDbType.VarChar, 40);
                cmd.Parameters[param].Value = userCredentials.Name;
                cmd.CommandText = sql;
                dr = cmd.ExecuteReader();
                // HasRows alone decides: one or more rows with this name gives true.
                if (dr.HasRows == false)
                {
                    m_Error = "Unknown username or incorrect Password.";
                    return false;
                }

                return true;
            }
            catch (Exception ex)
            {
                // An exception also yields false, so false alone cannot tell an absent account
                // from a failed query; the Error text tells them apart.
                m_Error = String.Format("Failed to check if user account {0} exists - {1}", userCredentials.Name, ex.ToString());
                return false;
            }
            finally
            {
                // Closes the reader on every exit, including the true return, which otherwise
                // leaves it open.
                if (dr != null && !dr.IsClosed) { dr.Close(); }
            }
        }

        /// <summary>
        /// Looks up one account by name together with its role, then fills in its privileges and
        /// alerts with two more queries on the same command. AddSystemAccount, UpdateSystemAccount
        /// and ActivateSystemAccount all end by returning this method's result.
        /// </summary>
        public UserAccount GetSystemAccountByName(SqlCommand cmd, string username)
        {
            UserAccount user = null;
            string sql;
            SqlDataReader dr = null;
            string param;
            // Same expected width as in ValidateSystemAccount: the member counts of the Users and
            // Roles schema enums added together.
            int colCnt = Enum.GetNames(typeof(SchemaTableUsers)).Length + Enum.GetNames(typeof(SchemaTableRoles)).Length;

            try
            {
                //get the system account

                sql = String.Format("SELECT userTbl.*, roleTbl.* ");
                sql += String.Format("FROM {0} userTbl ", SchemaTables.Users);
                sql += String.Format("INNER JOIN {0} roleTbl ON ", SchemaTables.Roles);
                sql += String.Format("userTbl.{0} = @{1} AND ", SchemaTableUsers.Name, SchemaTableUsers.Name);
                sql += String.Format("userTbl.{0} = roleTbl.{1}", SchemaTableUsers.RoleID, SchemaTableRoles.RoleID);
                cmd.Parameters.Clear();
                param = String.Format("@{0}", SchemaTableUsers.Name);
                cmd.Parameters.Add(param, System.Data.SqlDbType.VarChar, 40);
                cmd.Parameters[param].Value = username;
                cmd.CommandText = sql;
                dr = cmd.ExecuteReader();
                if (dr.HasRows == false)
                {
                    m_Error = "Unknown username.";
                    return null;
                }
                if (dr.Read())
                {
                    if (dr.FieldCount == 0)
                    {
                        m_Error = "Unable to get user credentials - no fields returned for user account record.";
                        return null;
                    }
                    if (dr.FieldCount != colCnt)
                    {
                        m_Error = String.Format("Unable to get user credentials - invalid number of fields returned {0}/{1}", dr.FieldCount, colCnt);
                        return null;
                    }
                    user = SQLEditor.MapRecordToUserAccount(dr);
                    // The reader has to be closed before GetPrivileges and GetUserAlerts reuse the
                    // command; a connection cannot run another command while a reader is open
                    // unless multiple active result sets are enabled, and those calls also clear
                    // this query's parameters.
                    dr.Close();

                    // fetch the privileges and alerts for this user
                    user.Privileges = GetPrivileges(cmd, AccountObjectType.User, username);
                    user.Alerts = GetUserAlerts(cmd, user);
                    // A null Alerts array, from no alert rows or a failed query, is only recorded
                    // as an event with the message GetUserAlerts left in Error; the account is
                    // still returned.
                    if (user.Alerts == null)
                    {
                        SampleTrackingMgr.RecordEvent(m_Error);
                    }
                }
                else
                {
                    m_Error = "Unable to get user credentials.";
                    return null;
                }

                // The account is returned even when its Privileges or Alerts came back null, so
                // callers must handle null lists.
                return user;
            }
            catch (Exception ex)
            {
                // Any exception, from the account query or an unexpected one in the privilege or
                // alert step, returns null for the whole account.
                m_Error = String.Format("Failed to get user {0} - {1}", username, ex.ToString());
                return null;
            }
            finally
            {
                if (dr != null && !dr.IsClosed) { dr.Close(); }
            }
        }

        /// <summary>
        /// Same join and width check as GetSystemAccountByName, filtered by UserID with an Int
        /// parameter, but it returns only the mapped row: Privileges and Alerts are not queried.
        /// GetSystemInformation uses it to resolve the auto-login account.
        /// </summary>
        public UserAccount GetSystemAccountById(SqlCommand cmd, int userid)
        {
            UserAccount user = null;
            string sql;
            SqlDataReader dr = null;
            string param;
            int colCnt = Enum.GetNames(typeof(SchemaTableUsers)).Length + Enum.GetNames(typeof(SchemaTableRoles)).Length;

            try
            {
                //get the system account

                sql = String.Format("SELECT userTbl.*, roleTbl.* ");
                sql += String.Format("FROM {0} userTbl ", SchemaTables.Users);
                sql += String.Format("INNER JOIN {0} roleTbl ON ", SchemaTables.Roles);
                // The ID filter sits in the join's ON clause, with the placeholder name built from
                // SchemaTableUsers.UserID to match the parameter added below.
                sql += String.Format("userTbl.{0} = @{1} AND ", SchemaTableUsers.UserID, SchemaTableUsers.UserID);
                sql += String.Format("userTbl.{0} = roleTbl.{1}", SchemaTableUsers.RoleID, SchemaTableRoles.RoleID);
                cmd.Parameters.Clear();
                param = String.Format("@{0}", SchemaTableUsers.UserID);
                cmd.Parameters.Add(param, System.Data.SqlDbType.Int);
                cmd.Parameters[param].Value = userid;
                cmd.CommandText = sql;
                dr = cmd.ExecuteReader();
                if (dr.HasRows == false)
                {
                    // No joined row, either no such ID or a user whose role row is missing, gives
                    // null with this message.
                    m_Error = "Unknown userid.";
                    return null;
                }
                if (dr.Read())
                {
                    if (dr.FieldCount == 0)
                    {
                        m_Error = "Unable to get user credentials - no fields returned for user account record.";
                        return null;
                    }
                    if (dr.FieldCount != colCnt)
                    {
                        m_Error = String.Format("Unable to get user credentials - invalid number of fields returned {0}/{1}", dr.FieldCount, colCnt);
                        return null;
                    }
                    user = SQLEditor.MapRecordToUserAccount(dr);
                    dr.Close();
                }
                else
                {
                    m_Error = "Unable to get user credentials.";
                    return null;
                }

                return user;
            }
            catch (Exception ex)
            {
                m_Error = String.Format("Failed to get user {0} - {1}", userid, ex.ToString());
                return null;
            }
            finally
            {
                if (dr != null && !dr.IsClosed) { dr.Close(); }
            }
        }

        /// <summary>
        /// Returns every user that joins to a role; users whose RoleID has no Roles row are left
        /// out by the inner join. When no user joins, it returns null with No user accounts. rather
        /// than an empty array.
        /// </summary>
        public UserAccount[] GetSystemAccounts(SqlCommand cmd)
        {
            ArrayList userList = new ArrayList();
            UserAccount[] systemAccounts = null;
            UserAccount user = null;
            string sql;
            SqlDataReader dr = null;
            int colCnt = Enum.GetNames(typeof(SchemaTableUsers)).Length + Enum.GetNames(typeof(SchemaTableRoles)).Length;

            try
            {
                //get the system account

                sql = String.Format("SELECT userTbl.*, roleTbl.* ");
                sql += String.Format("FROM {0} userTbl ", SchemaTables.Users);
                sql += String.Format("INNER JOIN {0} roleTbl ON ", SchemaTables.Roles);
                sql += String.Format("userTbl.{0} = roleTbl.{1}", SchemaTableUsers.RoleID, SchemaTableRoles.RoleID);
                cmd.CommandText = sql;
                dr = cmd.ExecuteReader();
                if (dr.HasRows == false)
                {
                    m_Error = "No user accounts.";
                    return null;
                }
                // All rows are mapped and the reader closed before any per-user query, because the
                // privilege and alert lookups need the same command and connection with no reader
                // open.
                while (dr.Read())
                {
                    // A bad width on any one row discards the users already mapped and returns
                    // null for the whole list.
                    if (dr.FieldCount == 0)
                    {
                        m_Error = "Unable to get user credentials - no fields returned for user account record.";
                        return null;
                    }
                    if (dr.FieldCount != colCnt)
                    {
                        m_Error = String.Format("Unable to get user credentials - invalid number of fields returned {0}/{1}", dr.FieldCount, colCnt);
                        return null;
                    }
                    user = SQLEditor.MapRecordToUserAccount(dr);
                    userList.Add(user);
                }

                dr.Close();

                // get the privileges and alerts for each user account
                for (int i = 0; i < userList.Count; i++)
                {
                    // Two extra queries run per user, so N users cost 2N+1 round trips; for
                    // example 5 users take 11 queries.
                    user = (UserAccount)userList[i];
                    user.Privileges = GetPrivileges(cmd, AccountObjectType.User, user.Name);
                    user.Alerts = GetUserAlerts(cmd, user);
                    if (user.Alerts == null)
                    {
                        // The alert lookup's message is recorded for that user, but the loop
                        // carries on and the user stays in the result.
                        SampleTrackingMgr.RecordEvent(m_Error);
                    }
                }

                // convert the arraylist of user accounts to an array and release the array list
                systemAccounts = (UserAccount[])userList.ToArray(typeof(UserAccount));
                // ToArray with the element type built a typed array of the mapped accounts, so
                // clearing the list does not empty the array that is returned.
                userList.Clear();

                return systemAccounts;
            }
            catch (Exception ex)
            {
                m_Error = String.Format("Failed to get user accounts - {0}", ex.ToString());
                return null;
            }
            finally
            {
                if (dr != null && !dr.IsClosed) { dr.Close(); }
            }
        }
        
        // get all the privileges assigned to a user account
        //  select * from SystemAccountPrivileges join SystemPrivileges on privilege id where userName = <user's name>
        public Privilege[] GetUserPrivileges(SqlCommand cmd, UserAccount usr)
        {
            // Thin wrapper: only the user's Name is used, and the same null-when-empty rule as
            // GetPrivileges applies.
            return GetPrivileges(cmd, AccountObjectType.User, usr.Name);
        }

        // get all the privileges for an assay
        public Privilege[] GetAssayPrivileges(SqlCommand cmd, Assay asy)
        {
            // Thin wrapper: only the assay's Name is used to find its privilege rows.
            return GetPrivileges(cmd, AccountObjectType.Assay, asy.Name);
        }

        // get a role given a Name
        public Role GetSystemRoleByName(SqlCommand cmd, string rolename)
        {
            Role role               = null;
            SqlDataReader dr        = null;

            try
            {
                // create the select statement for the role
                string sql = SQLEditor.BuildSelectForTable(SchemaTables.Roles);
                // BuildSelectForTable supplies the select list for Roles, which
                // BuildSQLSelectStatement joins with the table name and the Name filter.
                string from = SchemaTables.Roles.ToString();
                string where = String.Format("{0}=@{1}", SchemaTableRoles.Name, SchemaTableRoles.Name);
                string sqlSelect = SQLEditor.BuildSQLSelectStatement(sql, from, where);

                // configure the command to select the requested role name

                cmd.Parameters.Clear();
                // The parameter name and the WHERE placeholder are both built from
                // SchemaTableRoles.Name, so they stay equal.
                string param = String.Format("@{0}", SchemaTableRoles.Name);
                cmd.Parameters.Add(param, System.Data.SqlDbType.VarChar, 40);
                cmd.Parameters[param].Value = rolename;
                cmd.CommandText = sqlSelect;
                dr = cmd.ExecuteReader();

                // validate the role name

                if (dr.HasRows == false)
                {
                    m_Error = "Unknown rolename.";
                    return null;
                }
                
                // Only the first matching role is read.
                if (dr.Read())
                {
                    if (dr.FieldCount == 0)
                    {
                        m_Error = "Unable to get role - no fields returned for role record.";
                        return null;
                    }
                    // The query selects only Roles columns, so the width must equal the
                    // SchemaTableRoles member count alone.
                    if (dr.FieldCount != Enum.GetNames(typeof(SchemaTableRoles)).Length)
                    {
                        m_Error = "Unable to get role - invalid number of fields returned for role record.";
                        return null;
                    }
                    // The reader stays open after mapping and is closed by the finally block when
                    // the method returns.
                    role = SQLEditor.MapRecordToRole(dr);
                }
                else
                {
                    m_Error = "Unable to get role.";
                    return null;
                }

                return role;
            }
            catch (Exception ex)
            {
                m_Error = String.Format("Failed to get role {0} - {1}", rolename, ex.ToString());
                return null;
            }
            finally
            {
                if (dr != null && !dr.IsClosed) { dr.Close(); }
            }
        }

        // get a role given a RoleId
        public Role GetSystemRoleById(SqlCommand cmd, int roleid)
        {
            Role role = null;
            SqlDataReader dr = null;

            try
            {
                // create the select statement for the role
                string sql = SQLEditor.BuildSelectForTable(SchemaTables.Roles);
                string from = SchemaTables.Roles.ToString();
                // Same statement shape as GetSystemRoleByName, filtered on RoleID with an Int
                // parameter instead of the name.
                string where = String.Format("{0}=@{1}", SchemaTableRoles.RoleID, SchemaTableRoles.RoleID);
                string sqlSelect = SQLEditor.BuildSQLSelectStatement(sql, from, where);

                // configure the command to select the requested role id

                cmd.Parameters.Clear();
                string param = String.Format("@{0}", SchemaTableRoles.RoleID);
                cmd.Parameters.Add(param, System.Data.SqlDbType.Int);
                cmd.Parameters[param].Value = roleid;
                cmd.CommandText = sqlSelect;
                // A missing ID returns null below with the same message the by-name lookup uses.
                dr = cmd.ExecuteReader();

                // validate the role id

                if (dr.HasRows == false)
                {
                    m_Error = "Unknown rolename.";
                    return null;
                }

                if (dr.Read())
                {
                    if (dr.FieldCount == 0)
                    {
                        m_Error = "Unable to get role - no fields returned for role record.";
                        return null;
                    }
                    if (dr.FieldCount != Enum.GetNames(typeof(SchemaTableRoles)).Length)
                    {
                        m_Error = "Unable to get role - invalid number of fields returned for role record.";
                        return null;
                    }
                    role = SQLEditor.MapRecordToRole(dr);
                }
                else
                {
                    m_Error = "Unable to get role.";
                    return null;
                }

                return role;
            }
            catch (Exception ex)
            {
                m_Error = String.Format("Failed to get role {0} - {1}", roleid, ex.ToString());
                return null;
            }
            finally
            {
                if (dr != null && !dr.IsClosed) { dr.Close(); }
            }
        }

        // get a list of roles
        public Role[] GetSystemRoles(SqlCommand cmd)
        {
            ArrayList roleList = new ArrayList();
            Role[] roles = null;
            Role role = null;
            SqlDataReader dr = null;

            try
            {
                // create the select statement for all roles
                string sql = SQLEditor.BuildSelectForTable(SchemaTables.Roles);
                string from = SchemaTables.Roles.ToString();
                // null is passed for the WHERE part, so the statement covers every role.
                string sqlSelect = SQLEditor.BuildSQLSelectStatement(sql, from, null);
                
                // configure the command to select all roles

                cmd.CommandText = sqlSelect;
                dr = cmd.ExecuteReader();

                // validate the roles

                if (dr.HasRows == false)
                {
                    // No roles gives null, not an empty array.
                    m_Error = "No system roles.";
                    return null;
                }

                while (dr.Read())
                {
                    if (dr.FieldCount == 0)
                    {
                        m_Error = "Unable to get role - no fields returned for record.";
                        return null;
                    }
                    if (dr.FieldCount != Enum.GetNames(typeof(SchemaTableRoles)).Length)
                    {
                        m_Error = "Unable to get role - invalid number of fields returned for record.";
                        return null;
                    }
                    role = SQLEditor.MapRecordToRole(dr);
                    roleList.Add(role);
                }

                dr.Close();

                // convert the arraylist of roles to an array and release the array list

                roles = (Role[])roleList.ToArray(typeof(Role));
                roleList.Clear();

                return roles;
            }
            catch (Exception ex)
            {
                m_Error = String.Format("Failed to get system roles - {0}", ex.ToString());
                return null;
            }
            finally
            {
                if (dr != null && !dr.IsClosed) { dr.Close(); }
            }
        }

        // get privileges given an object type and the object name
        //  an object can be a user, role or assay
        public Privilege[] GetPrivileges(SqlCommand cmd, AccountObjectType type, string name)
        {
            // Returns the Privileges rows linked to the object with the given name, using one of
            // two join shapes chosen by the object type; no matching rows gives null with a
            // message rather than an empty array.
            ArrayList privList = new ArrayList();
            Privilege[] privileges = null;
            Privilege priv = null;
            SqlDataReader dr = null;

            string sql = "";
            // @Name is both the placeholder written into the join and the name of the parameter
            // added below, for every object type.
            string whereParam = String.Format("@Name");

            string objTable = "";
            string objNameCol = "";
            string objIdCol = "";
            string objPrivTable = "";
            string objPrivIdCol = "";
            string objPrivOtherIdCol = "";
            string objPrivPrivIdCol = "";

            // set up the scheme and columns based on the specified object type
            if (type == AccountObjectType.Role)
            {
                // Roles and users each have a link table: Privileges rows are reached through it
                // by PrivilegeID, and the object table matches the link by ID and supplies the
                // name filter.
                objTable = SchemaTables.Roles.ToString();
                objNameCol = SchemaTableRoles.Name.ToString();
                objIdCol = SchemaTableRoles.RoleID.ToString();
                objPrivTable = SchemaTables.RolePrivileges.ToString();
                objPrivIdCol = SchemaTableRolePrivileges.RoleID.ToString();
                objPrivPrivIdCol = SchemaTableRolePrivileges.PrivilegeID.ToString();
            }
            else if (type == AccountObjectType.User)
            {
                // The user path fills the same six strings as the role path, with the Users,
                // UserPrivileges and UserID names.
                objTable = SchemaTables.Users.ToString();
                objNameCol = SchemaTableUsers.Name.ToString();
                objIdCol = SchemaTableUsers.UserID.ToString();
                objPrivTable = SchemaTables.UserPrivileges.ToString();
                objPrivIdCol = SchemaTableUserPrivileges.UserID.ToString();
                objPrivPrivIdCol = SchemaTableUserPrivileges.PrivilegeID.ToString();
            }
            else if (type == AccountObjectType.Assay)
            {
                // note that we do not need the object table because we have the name
                objPrivTable = SchemaTables.Assays.ToString();
                // Assays have no link table: objPrivTable holds the Assays table itself and is
                // joined to Privileges on the AssayID column that Privileges carries, so objTable,
                // objIdCol and objPrivPrivIdCol stay empty on this path.
                objNameCol = SchemaTableAssays.Name.ToString();
                objPrivIdCol = SchemaTableAssays.AssayID.ToString();
            }

            // For a type other than these three every table and column string stays empty, the
            // statement below is not valid SQL, executing it throws, and the catch returns null.
            try
            {
                // build the SQL statement to get the privileges
                if (type == AccountObjectType.Assay)
                {
                    // use the assays as the privilege object
                    sql = String.Format("SELECT privTbl.* FROM {0} privTbl ", SchemaTables.Privileges);
                    sql += String.Format("INNER JOIN {0} objPrivTbl ON ", objPrivTable);
                    // For an assay named A1, this selects the Privileges rows whose AssayID equals
                    // the AssayID of the Assays row named A1.
                    sql += String.Format("objPrivTbl.{0} = {1} AND ", objNameCol, whereParam);
                    sql += String.Format("objPrivTbl.{0} = privTbl.{1}", objPrivIdCol, SchemaTablePrivileges.AssayID);
                }
                else
                {
                    sql = String.Format("SELECT privTbl.* FROM {0} privTbl ", SchemaTables.Privileges);
                    sql += String.Format("INNER JOIN {0} objPrivTbl ON objPrivTbl.{1} = privTbl.{2} ", objPrivTable, objPrivPrivIdCol, SchemaTablePrivileges.PrivilegeID);
                    // For a user the chain is Privileges to UserPrivileges on PrivilegeID, then
                    // UserPrivileges to Users on UserID with Users.Name equal to @Name; a
                    // privilege comes back once for each link row naming it.
                    sql += String.Format("INNER JOIN {0} objTbl ON objTbl.{1} = {2} AND objPrivTbl.{3} = objTbl.{4}", objTable, objNameCol, whereParam, objPrivIdCol, objIdCol);
                }

                // configure the command to select the privileges for the specified object
                cmd.Parameters.Clear();
                // VarChar(40) is the same size used for user and role names elsewhere in this
                // class.
                cmd.Parameters.Add(whereParam, System.Data.SqlDbType.VarChar, 40);
                cmd.Parameters[whereParam].Value = name;
                cmd.CommandText = sql;
                dr = cmd.ExecuteReader();

                // validate the privileges

                if (dr.HasRows == false)
                {
                    // The message carries the type name, for example No User privileges., and
                    // GetSystemAccountByName leaves it in Error when a user has no privileges.
                    m_Error = String.Format("No {0} privileges.", type.ToString());
                    return null;
                }

                while (dr.Read())
                {
                    if (dr.FieldCount == 0)
                    {
                        m_Error = String.Format("Unable to get {0} privileges - no fields returned for record.", type.ToString());
                        return null;
                    }
                    // Only privTbl.* is selected, so the width must equal the
                    // SchemaTablePrivileges member count on every object-type path.
                    if (dr.FieldCount != Enum.GetNames(typeof(SchemaTablePrivileges)).Length)
                    {
                        m_Error = String.Format("Unable to get {0} privileges - invalid number of fields returned for record.", type.ToString());
                        return null;
                    }
                    priv = SQLEditor.MapRecordToPrivilege(dr);
                    privList.Add(priv);
                }

                // Closed before the array is built; the finally block only closes it on the early
                // returns and failures.
                dr.Close();

                // convert the arraylist of role privileges to an array and release the array list

                privileges = (Privilege[])privList.ToArray(typeof(Privilege));
                // The typed array keeps the privileges after the list is emptied.
                privList.Clear();

                return privileges;
            }
            catch (Exception ex)
            {
                m_Error = String.Format("Failed to get {0} privileges - {1}", type.ToString(), ex.ToString());
                return null;
            }
            finally
            {
                if (dr != null && !dr.IsClosed) { dr.Close(); }
            }
        }

        // get all the privileges from a role
        //  select * from SystemRolePrivileges join SystemPrivileges on rolePrivilege.privilegeId = SystemPrivilege.SystemPrivilegeID
        public Privilege[] GetRolePrivileges(SqlCommand cmd, Role role)
        {
            return GetPrivileges(cmd, AccountObjectType.Role, role.Name);
        }

        // get the privileges that the system supports
        //  select privilege from SystemPrivileges order by privilegeID
        public Privilege[] GetPrivileges(SqlCommand cmd)
        {
            // Returns every row of the Privileges table, naming the columns from the schema enum;
            // an empty table gives null with No privileges.
            ArrayList privList = new ArrayList();
            Privilege[] privileges = null;
            Privilege priv = null;
            SqlDataReader dr = null;
            string sql = "";

            try
            {
                // build the SQL statement to get all privileges
                string cols = "";
                // The select list comes from the enum names: members A, B and C give A,B,C, and
                // the Substring below removes the trailing comma.
                foreach (string colname in Enum.GetNames(typeof(SchemaTablePrivileges)))
                {
                    cols += String.Format("{0},", colname);
                }
                // With no enum members the string is empty, Length - 1 is -1 and Substring throws,
                // which the catch turns into null.
                cols = cols.Substring(0, cols.Length - 1);
                string table = SchemaTables.Privileges.ToString();
                // An empty WHERE string is passed, so every row of the table is selected.
                sql = SQLEditor.BuildSQLSelectStatement(cols, table, "");

                // configure the command to select all privileges
                cmd.CommandText = sql;
                // No parameters are cleared or added, since the statement has no placeholders.
                dr = cmd.ExecuteReader();

                // validate the privileges

                if (dr.HasRows == false)
                {
                    m_Error = String.Format("No privileges.");
                    return null;
                }

                while (dr.Read())
                {
                    if (dr.FieldCount == 0)
                    {
                        m_Error = String.Format("Unable to get privileges - no fields returned for record.");
                        return null;
                    }
                    if (dr.FieldCount != Enum.GetNames(typeof(SchemaTablePrivileges)).Length)
                    {
                        m_Error = String.Format("Unable to get privileges - invalid number of fields returned for record.");
                        return null;
                    }
                    priv = SQLEditor.MapRecordToPrivilege(dr);
                    privList.Add(priv);
                }

                dr.Close();

                // convert the arraylist of privileges to an array and release the array list

                privileges = (Privilege[])privList.ToArray(typeof(Privilege));
                privList.Clear();

                return privileges;
            }
            catch (Exception ex)
            {
                m_Error = String.Format("Failed to get privileges - {0}", ex.ToString());
                return null;
            }
            finally
            {
                if (dr != null && !dr.IsClosed) { dr.Close(); }
            }
        }

        // get an alert given a Name
        public Alert GetSystemAlertByName(SqlCommand cmd, string alertname)
        {
            Alert alert = null;
            SqlDataReader dr = null;
            // Only Alerts columns are selected here, so unlike GetSystemAlerts the expected width
            // has no join columns added.
            int colCnt = Enum.GetNames(typeof(SchemaTableAlerts)).Length;

            try
            {
                // create select statement for the system alert
                string sql      = SQLEditor.BuildSelectForTable(SchemaTables.Alerts);
                string table    = SchemaTables.Alerts.ToString();
                string where    = String.Format("{0}=@{1}", SchemaTableAlerts.Name, SchemaTableAlerts.Name);
                string select   = SQLEditor.BuildSQLSelectStatement(sql, table, where);
                
                // configure the command to select the requested alert name

                cmd.Parameters.Clear();
                // SchemaTableRoles.Name and SchemaTableAlerts.Name both print as Name, so this
                // builds @Name, the same placeholder as the WHERE clause above.
                string param = String.Format("@{0}", SchemaTableRoles.Name);
                // Alert names are sent as VarChar(32), while user and role names in this class use
                // VarChar(40).
                cmd.Parameters.Add(param, System.Data.SqlDbType.VarChar, 32);
                cmd.Parameters[param].Value = alertname;
                cmd.CommandText = select;
                dr = cmd.ExecuteReader();

                // validate the alert name

                if (dr.HasRows == false)
                {
                    m_Error = "Unknown alert name.";
                    return null;
                }

                if (dr.Read())
                {
                    if (dr.FieldCount == 0)
                    {
                        m_Error = "Unable to get alert - no fields returned for alert record.";
                        return null;
                    }
                    if (dr.FieldCount != colCnt)
                    {
                        m_Error = "Unable to get alert - invalid number of fields returned for alert record.";
                        return null;
                    }
                    // Only the first matching alert is mapped; the reader is closed by the finally
                    // block.
                    alert = SQLEditor.MapRecordToAlert(dr);
                }
                else
                {
                    m_Error = "Unable to get alert.";
                    return null;
                }

                return alert;
            }
            catch (Exception ex)
            {
                m_Error = String.Format("Failed to get alert {0} - {1}", alertname, ex.ToString());
                return null;
            }
            finally
            {
                if (dr != null && !dr.IsClosed) { dr.Close(); }
            }
        }

        // get a list of system alerts
        public Alert[] GetSystemAlerts(SqlCommand cmd)
        {
            ArrayList alertList = new ArrayList();
            Alert[] alerts = null;
            Alert alert = null;
            SqlDataReader dr = null;
            string sql = "";
            // The join appends two alert-type columns after alertTbl.*, so the expected width is
            // the Alerts member count plus SQLEditor.AlertJoinColCount; the check below passes
            // only when that count is 2.
            int joinColCnt = SQLEditor.AlertJoinColCount;
            int colCnt = Enum.GetNames(typeof(SchemaTableAlerts)).Length + joinColCnt;

            try
            {
                // create an SQL join string to get the system alert names
                sql  = String.Format("SELECT alertTbl.*, alertTypeTbl.{0}, alertTypeTbl.{1} ", SchemaTableAlertTypes.Type, SchemaTableAssays.Description);
                // SchemaTableAssays.Description prints as Description, so the second extra column
                // above is alertTypeTbl.Description, the same text GetUserAlerts builds from
                // SchemaTableAlertTypes.
                sql += String.Format("FROM {0} alertTbl ", SchemaTables.Alerts);
                // Alerts whose AlertTypeID has no AlertTypes row are dropped by the inner join.
                sql += String.Format("INNER JOIN {0} alertTypeTbl ON alertTbl.{1} = alertTypeTbl.{2} ", SchemaTables.AlertTypes, SchemaTableAlerts.AlertTypeID, SchemaTableAlertTypes.AlertTypeID);

                // configure the command to select the requested system alerts
                cmd.CommandText = sql;
                dr = cmd.ExecuteReader();

                // validate the system alerts

                if (dr.HasRows == false)
                {
                    m_Error = "No system alerts.";
                    return null;
                }

                while (dr.Read())
                {
                    if (dr.FieldCount == 0)
                    {
                        m_Error = "Unable to get alerts - no fields returned for record.";
                        return null;
                    }
                    // A single row of the wrong width discards every alert mapped so far and
                    // returns null.
                    if (dr.FieldCount != colCnt)
                    {
                        m_Error = "Unable to get alerts - invalid number of fields returned for record.";
                        return null;
                    }
                    alert = SQLEditor.MapRecordToAlert(dr);
                    alertList.Add(alert);
                }

                dr.Close();
                
                // convert the arraylist of alerts to an array and release the array list
                alerts = (Alert[])alertList.ToArray(typeof(Alert));
                alertList.Clear();

                return alerts;
            }
            catch (Exception ex)
            {
                m_Error = String.Format("Failed to get system alerts - {0}", ex.ToString());
                return null;
            }
            finally
            {
                if (dr != null && !dr.IsClosed) { dr.Close(); }
            }
        }

        // get the system allowed alert types
        public AlertType[] GetSystemAlertTypes(SqlCommand cmd)
        {
            ArrayList alertTypeList = new ArrayList();
            AlertType[] alertTypes = null;
            AlertType alertType = null;
            SqlDataReader dr = null;
            // A plain select over AlertTypes, so the width is that enum's member count with no
            // join columns.
            int colCnt = Enum.GetNames(typeof(SchemaTableAlertTypes)).Length;

            try
            {
                // create SQL to select the alert types
                string cols = SQLEditor.BuildSelectForTable(SchemaTables.AlertTypes);
                string table = SchemaTables.AlertTypes.ToString();
                // An empty WHERE selects every alert type.
                string where = "";
                string select = SQLEditor.BuildSQLSelectStatement(cols, table, where);

                // configure the command to select the requested alert types
                cmd.CommandText = select;
                dr = cmd.ExecuteReader();

                // validate the alert types

                if (dr.HasRows == false)
                {
                    // No alert types gives null, not an empty array.
                    m_Error = "No alert types.";
                    return null;
                }

                while (dr.Read())
                {
                    if (dr.FieldCount == 0)
                    {
                        m_Error = "Unable to get alert types - no fields returned for alert types record.";
                        return null;
                    }
                    if (dr.FieldCount != colCnt)
                    {
                        m_Error = "Unable to get alert types - invalid number of fields returned for alert types record.";
                        return null;
                    }
                    alertType = SQLEditor.MapRecordToAlertType(dr);
                    alertTypeList.Add(alertType);
                }

                dr.Close();

                // convert the arraylist of alert types to an array and release the array list
                alertTypes = (AlertType[])alertTypeList.ToArray(typeof(AlertType));
                alertTypeList.Clear();

                return alertTypes;
            }
            catch (Exception ex)
            {
                m_Error = String.Format("Failed to get alert types. {0}", ex.ToString());
                return null;
            }
            finally
            {
                if (dr != null && !dr.IsClosed) { dr.Close(); }
            }
        }

        // get a list of system alerts for a user
        public Alert[] GetUserAlerts(SqlCommand cmd, UserAccount usr)
        {
            ArrayList alertList = new ArrayList();
            Alert[] alerts = null;
            Alert alert = null;
            SqlDataReader dr = null;
            string sql = "";
            // @Name is both the join placeholder and the parameter name, as in GetPrivileges.
            string whereParam = String.Format("@Name");
            int joinColCnt = SQLEditor.AlertJoinColCount;
            int colCnt = Enum.GetNames(typeof(SchemaTableAlerts)).Length + joinColCnt;

            try
            {
                // create an SQL join string to get the system alert names
                sql  = String.Format("SELECT alertTbl.*, alertTypeTbl.{0}, alertTypeTbl.{1} FROM {2} alertTbl ", SchemaTableAlertTypes.Type, SchemaTableAlertTypes.Description, SchemaTables.Alerts);
                // Alerts are reached from the user through the UserAlerts link table on AlertID.
                sql += String.Format("INNER JOIN {0} userAlertTbl ON userAlertTbl.{1} = alertTbl.{2} ", SchemaTables.UserAlerts, SchemaTableUserAlerts.AlertID, SchemaTableAlerts.AlertID);
                // The user is picked by name through @Name and matched to the link rows by UserID;
                // the full chain is Alerts, UserAlerts, Users, AlertTypes, so an alert without a
                // matching type row is dropped.
                sql += String.Format("INNER JOIN {0} userTbl ON userTbl.{1} = {2} AND userAlertTbl.{3} = userTbl.{4} ", SchemaTables.Users, SchemaTableUsers.Name, whereParam, SchemaTableUserAlerts.UserID, SchemaTableUsers.UserID);
                sql += String.Format("INNER JOIN {0} alertTypeTbl ON alertTbl.{1} = alertTypeTbl.{2} ", SchemaTables.AlertTypes, SchemaTableAlerts.AlertTypeID, SchemaTableAlertTypes.AlertTypeID);
                
                // configure the command to select the requested system alerts
                cmd.Parameters.Clear();
                // Parameters from the caller's earlier query are cleared first, so only @Name,
                // VarChar(40), is sent.
                cmd.Parameters.Add(whereParam, System.Data.SqlDbType.VarChar, 40);
                cmd.Parameters[whereParam].Value = usr.Name;
                cmd.CommandText = sql;
                dr = cmd.ExecuteReader();

                // validate the system alerts

                if (dr.HasRows == false)
                {
                    // No alert links gives null with a message naming the user;
                    // GetSystemAccountByName and GetSystemAccounts pass that message to
                    // RecordEvent.
                    m_Error = String.Format("User {0} has no alert.", usr.Name);
                    return null;
                }

                while (dr.Read())
                {
                    if (dr.FieldCount == 0)
                    {
                        m_Error = String.Format("Unable to get alerts for user {0} - no fields returned for record.", usr.Name);
                        return null;
                    }
                    // Same width rule as GetSystemAlerts: Alerts members plus AlertJoinColCount,
                    // which matches the two type columns selected.
                    if (dr.FieldCount != colCnt)
                    {
                        m_Error = String.Format("Unable to get alerts for user {0} - invalid number of fields returned for record.", usr.Name);
                        return null;
                    }
                    alert = SQLEditor.MapRecordToAlert(dr);
                    alertList.Add(alert);
                }

                dr.Close();

                // convert the arraylist of alerts to an array and release the array list
                alerts = (Alert[])alertList.ToArray(typeof(Alert));
                alertList.Clear();

                return alerts;
            }
            catch (Exception ex)
            {
                m_Error = String.Format("Failed to get user alerts - {0}", ex.ToString());
                return null;
            }
            finally
            {
                if (dr != null && !dr.IsClosed) { dr.Close(); }
            }
        }
       
        /// <summary>
        /// Reads the system-information row with its SMTP password decrypted by the database, then
        /// resolves the auto-login account if the mapped record references one.
        /// </summary>
        public SystemInformation GetSystemInformation(SqlCommand cmd)
        {
            string msg = "";
            SystemInformation sysInfo = null;
            SqlDataReader dr = null;
            string sql;
            // The select list below names fifteen columns, so the width check passes only when
            // SchemaTableSystemInformation has exactly fifteen members.
            int colCnt = Enum.GetNames(typeof(SchemaTableSystemInformation)).Length;

            try
            {
                sql = String.Format("SELECT sysTbl.{0}, ", SchemaTableSystemInformation.SystemInformationID);
                sql += String.Format("sysTbl.{0}, ", SchemaTableSystemInformation.Name);
                sql += String.Format("sysTbl.{0}, ", SchemaTableSystemInformation.SmtpHost);
                sql += String.Format("sysTbl.{0}, ", SchemaTableSystemInformation.SmtpPort);
                sql += String.Format("sysTbl.{0}, ", SchemaTableSystemInformation.SmtpUser);
                // DECRYPTBYPASSPHRASE decrypts the stored SMTP password on the server with the
                // pass phrase sent as @PassPhrase; the varchar cast turns its varbinary result
                // into text and the alias keeps the original column name. A wrong pass phrase or
                // an undecryptable value yields NULL rather than an error.
                sql += String.Format("CAST(DECRYPTBYPASSPHRASE(@PassPhrase, sysTbl.{0}) AS varchar(8000)) AS {0}, ",
                                      SchemaTableSystemInformation.SmtpPassword);
                sql += String.Format("sysTbl.{0}, ", SchemaTableSystemInformation.CreatedDate);
                sql += String.Format("sysTbl.{0}, ", SchemaTableSystemInformation.UpdatedDate);
                sql += String.Format("sysTbl.{0}, ", SchemaTableSystemInformation.SmtpFromAddress);
                sql += String.Format("sysTbl.{0}, ", SchemaTableSystemInformation.EnableSSL);
                sql += String.Format("sysTbl.{0}, ", SchemaTableSystemInformation.SecurityProtocol);
                sql += String.Format("sysTbl.{0}, ", SchemaTableSystemInformation.DefaultUserID);
                sql += String.Format("sysTbl.{0}, ", SchemaTableSystemInformation.SoftwareVersion);
                sql += String.Format("sysTbl.{0}, ", SchemaTableSystemInformation.Type);
                sql += String.Format("sysTbl.{0} ", SchemaTableSystemInformation.SchemaVersion);
                sql += String.Format("FROM {0} sysTbl", SchemaTables.SystemInformation);

                // configure the command to select the system information
                cmd.CommandText = sql;
                // Clearing after setting CommandText is fine; both only have to happen before
                // ExecuteReader.
                cmd.Parameters.Clear();
                // The pass phrase travels as a parameter value and never appears in the SQL text.
                cmd.Parameters.Add("@PassPhrase", System.Data.SqlDbType.VarChar).Value = SQLEditor.PassPhrase;
                dr = cmd.ExecuteReader();

                // validate the system information

                if (dr.HasRows == false)
                {
                    m_Error = "Unknown system.";
                    return null;
                }

                // Only the first row is used; any further rows in the table are ignored.
                if (dr.Read())
                {
                    if (dr.FieldCount == 0)
                    {
                        m_Error = "Unable to get system information - no fields returned.";
                        return null;
                    }
                    if (dr.FieldCount != colCnt)
                    {
                        m_Error = String.Format("Unable to get system information - invalid number of fields returned {0}/{1}", dr.FieldCount, colCnt);
                        return null;
                    }
                    sysInfo = SQLEditor.MapRecordToSystemInformation(dr);
                    // Closed before GetSystemAccountById reuses the same command.
                    dr.Close();

                    // get the system account if one is defined
                    if (sysInfo.UserInfo != null)
                    {
                        // fetch the user account assigned to the system
                        //  if a user account is not assigned the auto login is disabled
                        sysInfo.UserInfo = this.GetSystemAccountById(cmd, sysInfo.UserInfo.ID);
                        // If the referenced account cannot be loaded, UserInfo becomes null, the
                        // disabled message is recorded, and the system information is still
                        // returned with Error holding the lookup's message.
                        if (sysInfo.UserInfo == null)
                        {
                            msg = String.Format("Auto login is NOT enabled. No system account is defined.");
                        }
                        else
                        {
                            msg = String.Format("Auto login is enabled. User={0}.", sysInfo.UserInfo.Name);
                        }
                        // The auto-login state is recorded on every read that found a referenced
                        // account, whichever way the lookup went.
                        SampleTrackingMgr.RecordEvent(msg);
                    }
                }
                else
                {
                    m_Error = "Unable to get system information.";
                    return null;
                }

                // With no referenced account the mapped record is returned as is and nothing is
                // recorded.
                return sysInfo;
            }
            catch (Exception ex)
            {
                m_Error = String.Format("Failed to get system information - {0}", ex.ToString());
                return null;
            }
            finally
            {
                if (dr != null && !dr.IsClosed) { dr.Close(); }
            }
        }

        // update the system information
        public SystemInformation UpdateSystemInformation(SqlCommand cmd, SystemInformation sysInfo)
        {
            SqlTransaction  trans    = null;
            bool            rollBack = false;

            try
            {
                // begin the transaction
                trans = cmd.Connection.BeginTransaction();
                // Enlisting the command in the new transaction is required before the builder's
                // statement can run on this connection.
                cmd.Transaction = trans;

                // configure the command to update the system information
                SQLEditor.BuildSqlCmdUpdateSysInfo(cmd, sysInfo);

                // execute the command to update the system information
                try
                {
                    cmd.ExecuteNonQuery();
                }
                catch (Exception ex)
                {
                    // The failed statement is undone through rollBack in finally; null tells the
                    // caller nothing was saved.
                    m_Error = String.Format("Failed to update system information {0} - {1}", sysInfo.Name, ex.ToString());
                    rollBack = true;
                    return null;
                }

                // commit the transaction

                trans.Commit();

                // return the updated system information

                return GetSystemInformation(cmd);
            }
            catch (Exception ex)
            {
                m_Error = String.Format("Failed to update system information {0} - {1}", sysInfo.Name, ex.ToString());
                rollBack = true;
                return null;
            }
            finally
            {
                // Rollback runs only on failure; after a commit the re-read through
                // GetSystemInformation catches its own errors and returns null without touching
                // the transaction.
                if (rollBack == true && trans != null)
                {
                    try
                    {
                        trans.Rollback();
                    }
                    catch (SqlException ex)
                    {
                        if (trans.Connection != null)
                        {
                            m_Error = String.Format("Failed to roll back the update system transaction - {0}", ex.ToString());
                        }
                    }
                }
            }
        }

        // set or reset the system auto login
        public bool SetSystemAutoLogin(SqlCommand cmd, UserAccount user)
        {
            SqlTransaction  trans    = null;
            bool            rollBack = false;

            try
            {
                // begin the transaction
                trans = cmd.Connection.BeginTransaction();
                cmd.Transaction = trans;

                // configure the command to update the system information
                SQLEditor.BuildSqlCmdSetAutoLogin(cmd, user);

                // execute the command to set the auto login
                try
                {
                    // The statement prepared by BuildSqlCmdSetAutoLogin for the given user runs
                    // inside the transaction opened above.
                    cmd.ExecuteNonQuery();
                }
                catch (Exception ex)
                {
                    m_Error = String.Format("Failed to set auto login - {0}", ex.ToString());
                    rollBack = true;
                    return false;
                }

                // commit the transaction

                trans.Commit();

                // true means the statement ran and committed; affected rows are not counted and
                // nothing is re-read.
                return true;
            }
            catch (Exception ex)
            {
                m_Error = String.Format("Failed to set auto login - {0}", ex.ToString());
                rollBack = true;
                return false;
            }
            finally
            {
                // Same rollback rule as the other writes: only failure paths set rollBack, so a
                // committed change is never undone.
                if (rollBack == true && trans != null)
                {
                    try
                    {
                        trans.Rollback();
                    }
                    catch (SqlException ex)
                    {
                        if (trans.Connection != null)
                        {
                            m_Error = String.Format("Failed to roll back the set auto login transaction - {0}", ex.ToString());
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Fills a DateTimeInformation with the local clock, the local time zone ID and the
        /// daylight-saving setting; on an exception it still returns the object with whatever
        /// fields were set before the failure, and Error holds only the exception message.
        /// </summary>
        public DateTimeInformation GetCurrentDateTimeInformation()
        {
            DateTimeInformation info = new DateTimeInformation();
            try
            {
                // ClearCachedData drops the cached local time zone, so TimeZoneInfo.Local reflects
                // the operating system's current zone, for example one just set by
                // UpdateDateTimeInformation.
                TimeZoneInfo.ClearCachedData();

                // Read after the cache clear, so DateTime.Now converts with the refreshed local
                // zone.
                info.DateTime = DateTime.Now;
                info.TimeZone = TimeZoneInfo.Local.Id;
                SystemDateTime sd = new SystemDateTime();
                // The daylight-saving flag comes from SystemDateTime rather than from
                // TimeZoneInfo.
                info.DisableDaylightSavingTimeAdjustment = sd.IsDaylightSavingTimeDisabled();
            }
            catch (Exception error)
            {
                // Only the message is kept here, not the stack trace that the database methods
                // store.
                m_Error = error.Message;
            }

            return info;
        }

        public bool UpdateDateTimeInformation(DateTimeInformation newValue)
        {
            bool ret = true;
            try
            {
                SystemDateTime sd = new SystemDateTime();
                // The clock is set first and the zone only if that succeeded, so a failed clock
                // change leaves the zone untouched.
                ret = sd.SetCurrentSystemTime(newValue.DateTime);
                if(ret)
                {
                    ret = sd.SetCurrentSystemTimeZone(newValue.TimeZone, newValue.DisableDaylightSavingTimeAdjustment);
                }
                // On either failure Error takes the errorMessage text of the SystemDateTime
                // instance that failed.
                if(!ret)
                {
                    m_Error = sd.errorMessage;
                }

                // Cleared whenever no exception was thrown, even after a failed setter, so the
                // next GetCurrentDateTimeInformation reads the zone as the operating system now
                // has it.
                TimeZoneInfo.ClearCachedData();
            }
            catch (Exception error)
            {
                // An exception from creating SystemDateTime or from either setter gives false with
                // just its message; the cache is not cleared on this path.
                m_Error = error.Message;
                ret = false;
            }

            return ret;
        }
    }
}
