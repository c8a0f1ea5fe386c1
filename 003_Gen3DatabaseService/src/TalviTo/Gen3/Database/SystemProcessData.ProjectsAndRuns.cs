/*
 * Reads and writes codesets, projects, runs and samples in the system database through a
 * SqlCommand supplied by the caller, which each method reuses by overwriting its CommandText. The
 * read methods build SELECT joins with string formatting, check each row's column count against an
 * expected count derived mostly from the schema enums, and hand the row to SQLEditor for mapping.
 * The public write methods other than UpdateSample begin a transaction on the command's connection
 * and attach it to the command. After committing, they re-read the record through a getter, so the
 * object returned matches the stored row. Failures return null or false and leave the message in
 * the shared m_Error field, which a later failing call overwrites. Updating a run deletes every
 * row of the old run and recreates it within one transaction, and DeleteRun removes child rows
 * before the rows they are selected through.
 */
using System;
using System.Collections;
using System.Data.SqlClient;

namespace TalviTo.Gen3.Database
{
    /// <summary>
    /// Support of Gen3Database/Gen3SystemMgr connections can be used by
    /// Gen3Service to get/set data for client (Gen3Tools) activity.
    /// </summary>
    public partial class SystemProcessData
    {
        #region 'System CodeSet'
        /// <summary>
        /// Get all codesets.
        /// </summary>
        public CodeSet[] GetSystemCodeSets(SqlCommand cmd, AssayFilterType assayFilter, ActiveFilterType activeFilter)
        {

            // Rows are collected here as they are mapped, then copied into a typed array once the
            // reader is exhausted.
            ArrayList codesetList = new ArrayList();
            CodeSet[] codesets = null;
            CodeSet newCodeSet = null;
            SqlDataReader reader = null;
            string sqlQueryStr = null;
            // The query selects every column of both joined tables, so a valid row has one field
            // per name in each enum. For example, enums with 10 and 6 names give an expected count
            // of 16.
            int dbFieldCnt = Enum.GetNames(typeof(SchemaTableCodeSets)).Length +
                Enum.GetNames(typeof(SchemaTableAssays)).Length;

            try
            {

                //IVD [1] RUO [0]
                int ivdFilter = -1;
                // Maps the assay filter to the value stored in the assay Ivd column: IVD gives 1
                // and RUO gives 0. The All branch below leaves the Ivd condition out, so it does
                // not use the -1 default.
                if (assayFilter == AssayFilterType.IVD)
                {
                    ivdFilter = 1;
                }
                else if (assayFilter == AssayFilterType.RUO)
                {
                    ivdFilter = 0;
                }
                else
                {
                    ivdFilter = -1;
                }
                //UNREGISTERED [0] REGISTERED [1]
                int regFilter = -1;
                // Maps the active filter to the codeset Active column: ActiveOnly gives 1 and
                // InActiveOnly gives 0. As with the Ivd filter, the All branch adds no Active
                // condition.
                if (activeFilter == ActiveFilterType.ActiveOnly)
                {
                    regFilter = 1;
                }
                else if (activeFilter == ActiveFilterType.InActiveOnly)
                {
                    regFilter = 0;
                }
                else
                {
                    regFilter = -1;
                }


                // Four query shapes cover the filter combinations. Each filter becomes an extra
                // condition in the INNER JOIN ON clause rather than a WHERE clause, which
                // restricts an inner join's rows in the same way. For example, IVD with ActiveOnly
                // yields ON csTbl.Active = 1 AND asyTbl.Ivd = 1 AND csTbl.AssayID =
                // asyTbl.AssayID.
                if (assayFilter == AssayFilterType.All)
                {
                    if (activeFilter == ActiveFilterType.All)
                    {
                        sqlQueryStr = string.Format("SELECT csTbl.*, asyTbl.* ");
                        sqlQueryStr += string.Format("FROM {0} csTbl ", SchemaTables.Codesets);
                        sqlQueryStr += string.Format("INNER JOIN {0} asyTbl ON csTbl.{1} = asyTbl.{2}",
                            SchemaTables.Assays, SchemaTableCodeSets.AssayID, SchemaTableAssays.AssayID);
                    }
                    else
                    {
                        sqlQueryStr = string.Format("SELECT csTbl.*, asyTbl.* ");
                        sqlQueryStr += string.Format("FROM {0} csTbl ", SchemaTables.Codesets);
                        sqlQueryStr += string.Format("INNER JOIN {0} asyTbl ON csTbl.{1} = {2} AND csTbl.{3} = asyTbl.{4}",
                            SchemaTables.Assays, SchemaTableCodeSets.Active, regFilter,
                            SchemaTableCodeSets.AssayID, SchemaTableAssays.AssayID);
                    }
                }
                else
                {
                    if (activeFilter == ActiveFilterType.All)
                    {
                        sqlQueryStr = string.Format("SELECT csTbl.*, asyTbl.* ");
                        sqlQueryStr += string.Format("FROM {0} csTbl ", SchemaTables.Codesets);
                        sqlQueryStr += string.Format("INNER JOIN {0} asyTbl ON asyTbl.{1} = {2} AND csTbl.{3} = asyTbl.{4}",
                            SchemaTables.Assays, SchemaTableAssays.Ivd, ivdFilter,
                             SchemaTableCodeSets.AssayID, SchemaTableAssays.AssayID);
                    }
                    else
                    {
                        sqlQueryStr = string.Format("SELECT csTbl.*, asyTbl.* ");
                        sqlQueryStr += string.Format("FROM {0} csTbl ", SchemaTables.Codesets);
                        sqlQueryStr += string.Format("INNER JOIN {0} asyTbl ON csTbl.{1} = {2} AND asyTbl.{3} = {4} AND csTbl.{5} = asyTbl.{6}",
                            SchemaTables.Assays, SchemaTableCodeSets.Active, regFilter, SchemaTableAssays.Ivd, ivdFilter,
                            SchemaTableCodeSets.AssayID, SchemaTableAssays.AssayID);
                    }
                }
                cmd.CommandText = sqlQueryStr;
                reader = cmd.ExecuteReader();
                // An empty result is reported as null with a message rather than as an empty
                // array. Callers therefore see no matches and errors the same way and must look at
                // m_Error to tell them apart.
                if (reader.HasRows == false)
                {
                    m_Error = string.Format("No codesets.");
                    return null;
                }
                while (reader.Read())
                {
                    // A row with no fields stops the whole read, and the rows already mapped are
                    // discarded.
                    if (reader.FieldCount == 0)
                    {
                        m_Error = string.Format("Unable to get codesets - no fields returned for codeset record.");
                        return null;
                    }
                    // Checked on every row before mapping, so a table that has gained or lost a
                    // column is reported here instead of being mapped. The message shows
                    // actual/expected, for example 15/16.
                    if (reader.FieldCount != dbFieldCnt)
                    {
                        m_Error = string.Format("Unable to get codesets - invalid number of fields returned {0}/{1}", reader.FieldCount, dbFieldCnt);
                        return null;
                    }
                    newCodeSet = SQLEditor.MapRecordToCodeSet(reader);
                    codesetList.Add(newCodeSet);
                }
                // The reader is closed before returning so the caller can run its next command on
                // the same connection. The finally block covers the early returns.
                reader.Close();
                // ArrayList.ToArray with a type argument returns an Array of that element type,
                // which is why the cast to CodeSet[] is valid.
                codesets = (CodeSet[])codesetList.ToArray(typeof(CodeSet));
                codesetList.Clear();
                return codesets;
            }
            catch (Exception ex)
            {
                // Any failure, including a failed mapping, is reported as null with the full
                // exception text, stack trace included, in m_Error.
                m_Error = String.Format("Failed to get codesets - {0}", ex.ToString());
                return null;
            }
            finally
            {
                // Closes a reader left open by an early return or an exception. The IsClosed check
                // avoids closing it a second time after the normal path.
                if (reader != null && !reader.IsClosed)
                {
                    reader.Close();
                }
            }
        }
        #endregion 'System CodeSet'

        #region 'System Project'
        /// <summary>
        /// Add project description in database.
        /// </summary>
        public Project AddSystemProject(SqlCommand cmd, Project project)
        {

            // Declared outside the try block so the catch can roll back when it is not null. It
            // stays null if BeginTransaction itself throws.
            SqlTransaction trans = null;
            try
            {
                // The transaction must be assigned to cmd.Transaction, because a command on a
                // connection that has an open transaction must be enlisted in it to execute.
                trans = cmd.Connection.BeginTransaction();
                cmd.Transaction = trans;
                // Both dates are stamped on the caller's object before the insert is built, so the
                // caller's Project is changed even if the insert fails.
                project.CreatedDate = DateTime.Now;
                project.UpdatedDate = project.CreatedDate;
                SQLEditor.BuildSqlCmdInsertProject(cmd, project, false);
                cmd.ExecuteNonQuery();
                trans.Commit();
                // Reading back by name after the commit returns the stored row, including its
                // database ID and the user name from the join. If this read fails, null is
                // returned even though the insert has already been committed.
                return GetSystemProjectByName(cmd, project.Name);
            }
            catch (Exception cmdex)
            {
                // The rollback has its own try block so that a failing rollback cannot escape the
                // catch. The insert's error message stays in m_Error unless the rollback error
                // replaces it.
                try
                {
                    m_Error = String.Format("Failed to add project {0} - {1}", project.Name, cmdex.ToString());
                    if (trans != null)
                    {
                        trans.Rollback();
                    }
                }
                catch (SqlException ex)
                {
                    // A transaction's Connection is null once it has completed. A rollback error
                    // is recorded only while the transaction still belonged to a connection, and
                    // otherwise the insert error is kept.
                    if (trans.Connection != null)
                    {
                        m_Error = String.Format("Failed to roll back the add project transaction - {0}", ex.ToString());
                    }
                }
                return null;
            }
        }

        /// <summary>
        /// Update project description in database.
        /// </summary>
        public Project UpdateSystemProject(SqlCommand cmd, Project project)
        {


            SqlTransaction trans = null;
            // Set by both failure paths so that the finally block performs the one rollback. A
            // successful commit leaves it false.
            bool bRollback = false;
            try
            {
                trans = cmd.Connection.BeginTransaction();
                cmd.Transaction = trans;
                SQLEditor.BuildSqlCmdUpdateProject(cmd, project);
                // The inner try separates a failed UPDATE from other errors. Both return null, and
                // the rollback happens in finally.
                try
                {
                    cmd.ExecuteNonQuery();
                }
                catch (Exception eCmd)
                {
                    m_Error = String.Format("Failed to update project {0} - {1}", project.Name, eCmd.ToString());
                    bRollback = true;
                    return null;
                }
                // The re-read goes by project.Name, so it finds the row only if the update kept a
                // row with that name.
                trans.Commit();
                return GetSystemProjectByName(cmd, project.Name);

            }
            catch (Exception ex)
            {
                m_Error = String.Format("Failed to update project {0} - {1}", project.Name, ex.ToString());
                bRollback = true;
                return null;
            }
            finally
            {
                // Rollback only when a failure path set the flag and a transaction was actually
                // started.
                if (bRollback == true && trans != null)
                {
                    try
                    {
                        trans.Rollback();
                    }
                    catch (SqlException ex)
                    {
                        if (trans.Connection != null)
                        {
                            m_Error = String.Format("Failed to roll back the update project transaction - {0}", ex.ToString());
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Obtain all of the project detail from database.
        /// </summary>
        public Project GetSystemProjectByName(SqlCommand cmd, string project)
        {
            Project dbProject = null;
            SqlDataReader reader = null;

            string sqlQueryStr;
            // One column is selected from the user table in addition to every project column, so
            // the expected count is the number of SchemaTableProjects names plus 1.
            int userColCnt = 1;
            int dbFieldCnt = Enum.GetNames(typeof(SchemaTableProjects)).Length + userColCnt;

            try
            {

                sqlQueryStr = string.Format("SELECT prjTbl.*, userTbl.{0} ", SchemaTableUsers.Name);
                sqlQueryStr += string.Format("FROM {0} prjTbl ", SchemaTables.Projects);
                // The name condition sits in the join's ON clause, and the inner join also drops
                // projects whose UserID has no matching user. EscapeSqlLiteral doubles quotes, so
                // a name such as A'B is written as 'A''B' and stays one literal.
                sqlQueryStr += string.Format("INNER JOIN {0} userTbl ON prjTbl.{1} = userTbl.{2} AND prjTbl.{3} = '{4}' ",
                                                SchemaTables.Users, SchemaTableProjects.UserID, SchemaTableUsers.UserID,
                                                    SchemaTableProjects.Name, EscapeSqlLiteral(project));

                cmd.CommandText = sqlQueryStr;
                reader = cmd.ExecuteReader();
                if (reader.HasRows == false)
                {
                    m_Error = string.Format("Unknown project.");
                    return null;
                }
                // Only the first row is read, so if several projects share the name, the first row
                // the database returns is used.
                if (reader.Read())
                {
                    if (reader.FieldCount == 0)
                    {
                        m_Error = string.Format("Unable to get project - no fields returned for project record.");
                        return null;
                    }
                    if (reader.FieldCount != dbFieldCnt)
                    {
                        m_Error = string.Format("Unable to get project- invalid number of fields returned for project record.");
                        return null;
                    }
                    // The reader is closed right after mapping so the connection is free for the
                    // caller's next command.
                    dbProject = SQLEditor.MapRecordToProject(reader);
                    reader.Close();
                }
                else
                {
                    m_Error = string.Format("Unable to get project.");
                    return null;
                }
                return dbProject;
            }
            catch (Exception ex)
            {
                // Both an unknown name and an error return null. The m_Error text is what tells
                // them apart.
                m_Error = String.Format("Failed to get project {0} - {1}", project, ex.ToString());
                return null;
            }
            finally
            {
                if (reader != null && !reader.IsClosed)
                {
                    reader.Close();
                }
            }
        }

        /// <summary>
        /// Obtain all of the projects detail from database.
        /// </summary>
        public Project[] GetSystemProjects(SqlCommand cmd)
        {

            // Same collect-then-convert pattern as the codeset query, with the same expected
            // column count as the single-project read.
            ArrayList projList = new ArrayList();
            Project[] projects = null;
            Project newProject = null;
            SqlDataReader reader = null;

            string sqlQueryStr;
            int userColCnt = 1;
            int dbFieldCnt = Enum.GetNames(typeof(SchemaTableProjects)).Length + userColCnt;

            try
            {

                sqlQueryStr = string.Format("SELECT prjTbl.*, userTbl.{0} ", SchemaTableUsers.Name);
                sqlQueryStr += string.Format("FROM {0} prjTbl ", SchemaTables.Projects);
                // There is no name filter here, but the inner join still leaves out projects whose
                // UserID matches no user row.
                sqlQueryStr += string.Format("INNER JOIN {0} userTbl ON prjTbl.{1} = userTbl.{2} ",
                                                SchemaTables.Users, SchemaTableProjects.UserID, SchemaTableUsers.UserID);

                cmd.CommandText = sqlQueryStr;
                reader = cmd.ExecuteReader();
                // No projects is reported as null rather than as an empty array.
                if (reader.HasRows == false)
                {
                    m_Error = string.Format("No projects.");
                    return null;
                }
                while (reader.Read())
                {
                    if (reader.FieldCount == 0)
                    {
                        m_Error = string.Format("Unable to get projects - no fields returned for project record.");
                        return null;
                    }
                    // A column count mismatch on any row discards all projects read so far.
                    if (reader.FieldCount != dbFieldCnt)
                    {
                        m_Error = string.Format("Unable to get projects - invalid number of fields returned {0}/{1}", reader.FieldCount, dbFieldCnt);
                        return null;
                    }
                    newProject = SQLEditor.MapRecordToProject(reader);
                    projList.Add(newProject);
                }
                reader.Close();
                // The typed array is created after the reader has been fully consumed and closed.
                projects = (Project[])projList.ToArray(typeof(Project));
                projList.Clear();
                return projects;
            }
            catch (Exception ex)
            {
                m_Error = String.Format("Failed to get projects - {0}", ex.ToString());
                return null;
            }
            finally
            {
                if (reader != null && !reader.IsClosed)
                {
                    reader.Close();
                }
            }
        }
        #endregion 'System Project'

        #region 'System Run'
        /// <summary>
        /// Activate/deactivate run
        /// </summary>
        public Run ActivateSystemRun(SqlCommand cmd, string name, bool activate)
        {
            SqlTransaction trans = null;
            try
            {
                trans = cmd.Connection.BeginTransaction();
                cmd.Transaction = trans;

                // The Active column stores 1 for active and 0 for inactive.
                int activeFlag = (activate == true) ? 1 : 0;   // [1 active] [0 inactive]

                // The update time is written as a local-time text literal formatted to whole
                // seconds, for example 2000-01-02 13:04:05.
                DateTime dateTimeNow = DateTime.Now;
                string sqlUpdateStr = string.Format("{0}", SchemaTables.Runs);
                string sqlSetStr = string.Format("{0}={1}, {2}='{3}'", SchemaTableRuns.Active, activeFlag, SchemaTableRuns.UpdatedDate, dateTimeNow.ToString("yyyy-MM-dd HH:mm:ss"));
                // The run is matched by name, not by ID, so every row with this name receives the
                // new flag and date.
                string sqlWhereStr = string.Format("{0}='{1}'", SchemaTableRuns.Name, EscapeSqlLiteral(name));
                // SQLEditor assembles the UPDATE from the table, SET and WHERE parts.
                string sqlStr = SQLEditor.BuildSQLUpdateStatement(sqlUpdateStr, sqlSetStr, sqlWhereStr);

                cmd.CommandText = sqlStr;
                cmd.ExecuteNonQuery();
                trans.Commit();
                // Read back without samples because only run-level fields changed.
                return GetSystemRunByName(cmd, name, false);
            }
            catch (Exception cmdex)
            {
                // Same rollback pattern as the project methods: a rollback SqlException replaces
                // m_Error only while the transaction still has a connection.
                try
                {
                    m_Error = string.Format("Failed to update run {0} - {1}", name, cmdex.ToString());
                    if (trans != null)
                    {
                        trans.Rollback();
                    }
                }
                catch (SqlException ex)
                {
                    if (trans.Connection != null)
                    {
                        m_Error = String.Format("Failed to roll back the activate run transaction - {0}", ex.ToString());
                    }
                }
                return null;
            }
        }

        /// <summary>
        /// Delete run.
        /// </summary>
        private bool DeleteRun(Run run, SqlCommand cmd)
        {

            // Issues every delete on the caller's command and therefore inside whatever
            // transaction the caller attached. It returns false at the first failing step without
            // undoing earlier deletes, so the caller must roll back, as DeleteSystemRun and
            // UpdateSystemRun do. The order matters because several deletes find their rows
            // through the Samples or Runs rows, which must still exist at that point.
            string msg = "";
            string sqlStr = "";
            SampleFile[] files = null;
            RunFile[] rfiles = null;

            try
            {
                // The event is logged before any row is touched, so the log shows the attempt even
                // if a delete fails.
                msg = string.Format("DeleteRun, Name={0}", run.Name);
                SampleTrackingMgr.RecordEvent(msg);

                // Delete all assay attributes
                // no FK to due missing Sample ID, there could be junk entries (with no SampleID), so delete using RunID
                sqlStr = string.Format("DELETE FROM {0} ", SchemaTables.SampleAssayAttributes);
                // Assay attributes are found through the run's Samples rows, so this delete must
                // run before Samples is cleared. Otherwise the subquery would match nothing.
                sqlStr += string.Format("WHERE {0} IN ", SchemaTableSampleAssayAttributes.SampleID);
                sqlStr += string.Format("(SELECT {0} FROM {1} WHERE {2} = {3})",
                    SchemaTableSamples.SampleID, SchemaTables.Samples,
                    SchemaTableSamples.RunID, run.ID);
                cmd.CommandText = sqlStr;
                cmd.ExecuteNonQuery();


                // Sample history is also found through Samples and is deleted before Samples for
                // the same reason.
                sqlStr = string.Format("DELETE FROM {0} ", SchemaTables.SampleHistory);
                sqlStr += string.Format("WHERE {0} IN ", SchemaTableSampleHistory.SampleID);
                sqlStr += string.Format("(SELECT {0} FROM {1} WHERE {2} = {3})",
                    SchemaTableSamples.SampleID, SchemaTables.Samples,
                    SchemaTableSamples.RunID, run.ID);
                cmd.CommandText = sqlStr;
                cmd.ExecuteNonQuery();

                // The sample files are listed while their SampleFiles rows still exist, because
                // those rows supply the document IDs deleted below. A null result is only logged,
                // deletion continues, and in that case no Documents rows are removed for the
                // samples.
                files = GetSystemSampleFilesByRun(cmd, run.Name, FileType.ALL, DateFilterType.All);
                if (files == null)
                {
                    SampleTrackingMgr.RecordEvent(m_Error);
                }

                // Add delete of Files rows for these SampleID
                sqlStr = string.Format("DELETE FROM {0} ", SchemaTables.SampleFiles);
                // Matched by SampleID through the run's Samples rows, like the two deletes above.
                sqlStr += string.Format("WHERE {0} IN ", SchemaTableSampleFiles.SampleID);
                sqlStr += string.Format("(SELECT {0} FROM {1} WHERE {2} = {3})", SchemaTableSamples.SampleID, SchemaTables.Samples,
                    SchemaTableSamples.RunID, run.ID);
                cmd.CommandText = sqlStr;
                cmd.ExecuteNonQuery();

                // Delete files
                if (files != null)
                {
                    foreach (SampleFile file in files)
                    {
                        // Each document is deleted by its ID. The first failure logs the error and
                        // returns false, leaving the earlier deletes for the caller's rollback.
                        sqlStr = string.Format("DELETE FROM {0} WHERE {1}={2} ", SchemaTables.Documents, SchemaTableDocuments.DocumentID, file.DocumentID);
                        cmd.CommandText = sqlStr;
                        try
                        {
                            cmd.ExecuteNonQuery();
                        }
                        catch (Exception cmdex)
                        {
                            m_Error = string.Format("Failed to delete file {0} document ID {1} - {2}", file.Name, file.DocumentID, cmdex.ToString());
                            msg = string.Format("DeleteRun, Error: {0}", m_Error);
                            SampleTrackingMgr.RecordEvent(msg);
                            return false;
                        }
                    }    // foreach
                }     // if files count
                // no FK missing SampleID, there could be junk entries (with no SampleID), delete using RunID
                sqlStr = string.Format("DELETE FROM {0} ", SchemaTables.Samples);
                // Samples are deleted by RunID only after every table that is found through them
                // has been cleared.
                sqlStr += string.Format("WHERE {0} = {1}", SchemaTableSamples.RunID, run.ID);
                cmd.CommandText = sqlStr;
                cmd.ExecuteNonQuery();

                // Delete unique sample codeet consumable records - these consumables don't have an association to a run (only those of the run are removed)
                if (run.SampleList != null)
                {
                    // Codeset consumables come from run.SampleList, which is why DeleteSystemRun
                    // loads the run with its samples. If the list is null, no consumables are
                    // removed.
                    foreach (Sample sample in run.SampleList)
                    {
                        if (sample.CodesetConsumble != null)
                        {
                            sqlStr = string.Format("DELETE FROM {0} WHERE {1}={2} ",
                                SchemaTables.Consumables, SchemaTableConsumables.ConsumableID, sample.CodesetConsumble.ID);
                            cmd.CommandText = sqlStr;
                            try
                            {
                                cmd.ExecuteNonQuery();
                            }
                            catch (Exception cmdex)
                            {
                                m_Error = string.Format("Failed to sample {0} codeset consumable ID {1} - {2}", sample.Name, sample.CodesetConsumble.ID, cmdex.ToString());
                                msg = string.Format("DeleteRun, Error: {0}", m_Error);
                                SampleTrackingMgr.RecordEvent(msg);
                                return false;
                            }
                        }
                    }
                }

                // The run files are listed before their RunFiles rows are deleted, since those
                // rows give the document IDs. A null result is logged and deletion continues.
                rfiles = GetSystemRunFilesByRun(cmd, run.Name);
                if (rfiles == null)
                {
                    SampleTrackingMgr.RecordEvent(m_Error);
                }

                // Relationship between run and files
                sqlStr = string.Format("DELETE FROM {0} ", SchemaTables.RunFiles);
                // no FK to Runs, there could be junk entries (with no RunID), so delete using RunID
                sqlStr += string.Format("WHERE {0} IN ", SchemaTableRunFiles.RunID);
                // The subquery matches run.ID only while the Runs row still exists, so this delete
                // has to come before the Runs delete further down.
                sqlStr += string.Format("(SELECT {0} FROM {1} WHERE {2} = {3})", SchemaTableRuns.RunID, SchemaTables.Runs,
                    SchemaTableRuns.RunID, run.ID);
                cmd.CommandText = sqlStr;
                cmd.ExecuteNonQuery();


                // Delete files
                if (rfiles != null)
                {
                    foreach (RunFile rfile in rfiles)
                    {
                        // Each run document is removed by ID, and a failure stops the whole delete
                        // with false, as for sample documents.
                        sqlStr = string.Format("DELETE FROM {0} WHERE {1}={2} ", SchemaTables.Documents, SchemaTableDocuments.DocumentID, rfile.DocumentID);

                        cmd.CommandText = sqlStr;
                        try
                        {
                            cmd.ExecuteNonQuery();
                        }
                        catch (Exception cmdex)
                        {
                            m_Error = string.Format("Failed to delete file {0} document ID {1} - {2}", rfile.Name, rfile.DocumentID, cmdex.ToString());

                            msg = string.Format("DeleteRun, Error: {0}", m_Error);
                            SampleTrackingMgr.RecordEvent(msg);
                            return false;
                        }
                    }    // foreach
                }     // if files count

                // no FK to Gen3Info, there could be junk entries (with no RunID), so delete using RunID
                sqlStr = string.Format("DELETE FROM {0} ", SchemaTables.Runs);
                // The Runs row is removed after every table that refers to it through a subquery
                // on Runs.
                sqlStr += string.Format("WHERE {0} = {1}", SchemaTableRuns.RunID, run.ID);

                cmd.CommandText = sqlStr;
                cmd.ExecuteNonQuery();

                // Only the card consumable is deleted here, and only when the run has CardInfo.
                // The cleaning, elution and immobilization consumables are left in place.
                if (run.CardInfo != null)
                {
                    sqlStr = string.Format("DELETE FROM {0} ", SchemaTables.Consumables);
                    sqlStr += string.Format("WHERE {0} = {1}", SchemaTableConsumables.ConsumableID, run.CardInfo.ID);
                    cmd.CommandText = sqlStr;
                    cmd.ExecuteNonQuery();
                }

                return true;
            }
            catch (Exception ex)
            {
                // Any exception from the unguarded deletes ends up here, is logged through
                // SampleTrackingMgr and returns false.
                m_Error = String.Format("Failed to delete run {0} - {1}", run.Name, ex.ToString());
                msg = string.Format("DeleteRun, Error: {0}", m_Error);
                SampleTrackingMgr.RecordEvent(msg);
                return false;
            }
        }  //DeleteRun

        /// <summary>
        /// Delete run.
        /// </summary>
        public bool DeleteSystemRun(SqlCommand cmd, string name)
        {
            SqlTransaction trans = null;
            Run run = null;
            bool bRollback = false;

            // The run is loaded with samples before the transaction begins, so DeleteRun can find
            // the samples' codeset consumables. If the lookup fails, m_Error holds the getter's
            // message and no transaction is started.
            run = GetSystemRunByName(cmd, name, true);
            if (run == null)
            {
                return false;
            }

            try
            {
                // DeleteRun begins none of its own, so every delete it issues runs in this
                // transaction.
                trans = cmd.Connection.BeginTransaction();
                cmd.Transaction = trans;
                // A false result from DeleteRun leaves its partial deletes pending, and the
                // finally block rolls them back.
                if (DeleteRun(run, cmd) == false)
                {
                    bRollback = true;
                    return false;
                }
                trans.Commit();
                return true;
            }
            catch (Exception e)
            {
                m_Error = String.Format("Exception, Failed to delete run {0} - {1}", name, e.ToString());
                SampleTrackingMgr.RecordEvent(m_Error);
                bRollback = true;
                return false;
            }
            finally
            {
                // Rolls back on either failure path, whether DeleteRun returned false or an
                // exception was thrown.
                if (bRollback == true && trans != null)
                {
                    try
                    {
                        trans.Rollback();
                    }
                    catch (SqlException ex)
                    {
                        if (trans.Connection != null)
                        {
                            m_Error = String.Format("Failed to roll back the delete run transaction - {0}", ex.ToString());
                        }
                    }
                }
            }
        }    //DeleteSystemRun

        /// <summary>
        /// Updates one Samples row on the caller's command without starting a transaction, so the
        /// update joins whatever transaction is already attached to cmd. Name and comments are
        /// bound as parameters, while the date and codeset ID are formatted into the SQL text.
        /// newSample.CodeSetInfo must be set, because its ID is read when the SET clause is built.
        /// </summary>
        public Sample UpdateSample(SqlCommand cmd, Sample newSample)
        {
            DateTime updateDate = DateTime.Now;
            newSample.UpdatedDate = updateDate;

            string sqlUpdateStr = string.Format("{0}", SchemaTables.Samples);
            // The @name and @cmmt placeholders are filled by the two parameters added below. Only
            // these two values are bound rather than formatted into the text.
            string sqlSetStr = string.Format("{0}=@name, {1}=@cmmt, {2}='{3}', {4}={5} ",
                SchemaTableSamples.Name, SchemaTableSamples.Comments,
                SchemaTableSamples.UpdatedDate, newSample.UpdatedDate.ToString("yyyy-MM-dd HH:mm:ss"),
                SchemaTableSamples.CodesetID, newSample.CodeSetInfo.ID);
            // The sample ID is written as a quoted literal in the WHERE clause.
            string sqlWhereStr = string.Format("{0}='{1}'", SchemaTableSamples.SampleID, newSample.ID);
            string sqlStr = SQLEditor.BuildSQLUpdateStatement(sqlUpdateStr, sqlSetStr, sqlWhereStr);
            cmd.CommandText = sqlStr;
            //Name can have ' (key) in name so this should be used in Command
            cmd.Parameters.Add(new SqlParameter("name", newSample.Name));
            cmd.Parameters.Add(new SqlParameter("cmmt", newSample.Comments));


            try
            {
                cmd.ExecuteNonQuery();

            }
            catch (Exception cmdex)
            {
                // A failure is logged and returns null. The command's parameters and text remain
                // as they were set.
                m_Error = string.Format("Update Sample Fail: {0}", cmdex.ToString());
                SampleTrackingMgr.RecordEvent(m_Error);
                return null;
            }
            // The same object is returned, now carrying the new UpdatedDate, with no re-read from
            // the database.
            return newSample;
        }

        /// <summary>
        /// Update run.
        /// </summary>
        public Run UpdateSystemRun(SqlCommand cmd, Run runNew)
        {
            string msg = "";
            bool bRollback = false;
            int statusId = -1;
            int statusIdSample = -1;
            SqlTransaction trans = null;
            Run runOld = null;

            try
            {

                msg = string.Format("UpdateSystemRun, Name={0}", runNew.Name);
                SampleTrackingMgr.RecordEvent(msg);
                // The stored run is read by ID. Its RunTypeID and CreatedDate carry over to the
                // new run, and it is the version that DeleteRun removes below.
                runOld = GetSystemRunById(cmd, runNew.ID);
                if (runOld == null)
                {
                    return null;
                }
                // An update always returns the run and each of its samples to the registered
                // status. The status IDs are looked up by status name.
                statusId = GetStatusIdByName(cmd, StatusClassType.RunRegistered);
                statusIdSample = GetStatusIdByName(cmd, StatusClassType.SampleRegistered);
                runNew.Status = StatusClassType.RunRegistered;
                runNew.StatusID = statusId;
                runNew.RunTypeID = runOld.RunTypeID;
                runNew.CreatedDate = runOld.CreatedDate;
                runNew.UpdatedDate = DateTime.Now;

                // All lookups are done before the transaction begins, so a failed lookup returns
                // null with no transaction open. Each sample keeps the run's original creation
                // date and gets the run's new update time.
                foreach (Sample sample in runNew.SampleList)
                {
                    sample.CreatedDate = runOld.CreatedDate;
                    sample.UpdatedDate = runNew.UpdatedDate;
                    sample.CurrentStatus = StatusClassType.SampleRegistered;
                    sample.CurrentStatusID = statusIdSample;
                    // The scan type is replaced by the database record found by the name of its
                    // Type. A null result aborts the update with the lookup's m_Error logged.
                    sample.ScanInfo = GetScanTypeByName(cmd, sample.ScanInfo.Type.ToString());

                    if (sample.ScanInfo == null)
                    {
                        SampleTrackingMgr.RecordEvent(m_Error);
                        return null;
                    }

                    // The codeset ID of a sample may arrive blank (e.g. from the sample sheet API),
                    // so the codeset is looked up by name to obtain its database ID.
                    CodeSet codeSetResult = GetSystemCodeSetByName(cmd, sample.CodeSetInfo.Name);
                    // An unknown codeset name aborts the update. m_Error holds the getter's
                    // message, which is not logged here.
                    if (codeSetResult == null)
                    {
                        return null;
                    }
                    sample.CodeSetInfo.ID = codeSetResult.ID;
                }

                msg = string.Format("BeginTransaction, Enter");
                SampleTrackingMgr.RecordEvent(msg);
                trans = cmd.Connection.BeginTransaction();
                cmd.Transaction = trans;

                // Old rows are deleted and the new run is created in the same transaction. If
                // creation fails, the rollback also restores the deleted run.
                if (DeleteRun(runOld, cmd) == false)
                {
                    bRollback = true;
                    return null;
                }
                if (CreateRun(runNew, cmd) == false)
                {
                    bRollback = true;
                    return null;
                }

                // The commit result is written to the tracking log.
                if (trans != null)
                {
                    trans.Commit();
                    msg = string.Format("CommitTransation, Pass");
                }
                else
                {
                    msg = string.Format("CommitTransation, Fail");
                }
                SampleTrackingMgr.RecordEvent(msg);

                // Read back by the new name with samples, so the caller gets the stored version,
                // including what CreateRun wrote.
                return GetSystemRunByName(cmd, runNew.Name, true);
            }
            catch (Exception ex)
            {
                m_Error = String.Format("Exception, Failed to update run {0} - {1}", runNew.Name, ex.ToString());
                SampleTrackingMgr.RecordEvent(m_Error);
                bRollback = true;
                return null;
            }
            finally
            {
                // Logs the rollback decision even when no transaction was started, so the log
                // shows every failed update.
                if (bRollback == true)
                {
                    msg = string.Format("UpdateSystemRun, Rollback");
                    SampleTrackingMgr.RecordEvent(msg);
                    if (trans != null)
                    {
                        try
                        {
                            trans.Rollback();
                        }
                        catch (SqlException ex)
                        {
                            if (trans.Connection != null)
                            {
                                m_Error = String.Format("Failed to roll back the update run transaction - {0}", ex.ToString());
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Determines if a run has already been entered.
        /// </summary>
        public bool ExistsSystemRun(SqlCommand cmd, Run run)
        {

            SqlDataReader reader = null;

            try
            {
                // Only the RunID column is needed, because existence is decided by whether any row
                // comes back.
                string sqlSelectStr = string.Format("{0}", SchemaTableRuns.RunID);
                string sqlFromStr = string.Format("{0}", SchemaTables.Runs);
                // The name is matched as an escaped literal, the same way GetSystemRunByName
                // matches it.
                string sqlWhereStr = string.Format("{0}='{1}'", SchemaTableRuns.Name, EscapeSqlLiteral(run.Name));
                string sqlStr = SQLEditor.BuildSQLSelectStatement(sqlSelectStr, sqlFromStr, sqlWhereStr);
                cmd.CommandText = sqlStr;
                reader = cmd.ExecuteReader();
                // Any matching row means the run exists. An error also returns false, so false
                // with a new m_Error means the check itself failed.
                if (reader.HasRows == false)
                    return false;
                return true;
            }
            catch (Exception ex)
            {
                m_Error = String.Format("Failed to check if run {0} exists - {1}", run.Name, ex.ToString());
                return false;
            }
            finally
            {
                if (reader != null && !reader.IsClosed)
                {
                    reader.Close();
                }
            }
        }

        /// <summary>
        /// Obtain all of the run detail from database.
        /// </summary>
        public Run GetSystemRunByName(SqlCommand cmd, string name, bool bGetSamples)
        {

            Run dbRun = null;
            SqlDataReader reader = null;

            string sqlQueryStr;
            // The query selects five joined columns on top of every run column: status name and
            // description, user name, and run type name and description. The count check below
            // therefore passes only when StatusTypeJoinColCount matches those joined columns.
            int stypeColCnt = SQLEditor.StatusTypeJoinColCount;
            int dbFieldCnt = Enum.GetNames(typeof(SchemaTableRuns)).Length + stypeColCnt;

            try
            {

                sqlQueryStr = string.Format("SELECT runTbl.*, statusTypeTbl.{0}, statusTypeTbl.{1}, userTbl.{2}, runTypeTbl.{3}, runTypeTbl.{4} ",
                    SchemaTableStatusTypes.Name, SchemaTableStatusTypes.Description,
                    SchemaTableUsers.Name, SchemaTableRunTypes.Name, SchemaTableRunTypes.Description);
                sqlQueryStr += string.Format("FROM {0} runTbl ", SchemaTables.Runs);
                // The name filter is placed in the first join's ON clause. The three inner joins
                // also drop runs that lack a matching status type, user or run type.
                sqlQueryStr += string.Format("INNER JOIN {0} statusTypeTbl ON runTbl.{1} = '{2}' AND runTbl.{3} = statusTypeTbl.{4} ",
                    SchemaTables.StatusTypes, SchemaTableRuns.Name, EscapeSqlLiteral(name), SchemaTableRuns.StatusTypeID, SchemaTableStatusTypes.StatusTypeID);
                sqlQueryStr += string.Format("INNER JOIN {0} userTbl ON runTbl.{1} = userTbl.{2} ",
                    SchemaTables.Users, SchemaTableRuns.UserID, SchemaTableUsers.UserID);
                sqlQueryStr += string.Format("INNER JOIN {0} runTypeTbl ON runTbl.{1} = runTypeTbl.{2} ",
                   SchemaTables.RunTypes, SchemaTableRuns.RunTypeID, SchemaTableRunTypes.RunTypeID);

                cmd.CommandText = sqlQueryStr;
                reader = cmd.ExecuteReader();
                if (reader.HasRows == false)
                {
                    m_Error = string.Format("Run with name {0} does not exist.", name);
                    return null;
                }
                // Only the first matching row is used.
                if (reader.Read())
                {
                    if (reader.FieldCount == 0)
                    {
                        m_Error = string.Format("Unable to get run - no fields returned for run record.");
                        return null;
                    }
                    if (reader.FieldCount != dbFieldCnt)
                    {
                        m_Error = string.Format("Unable to get run - invalid number of fields returned {0}/{1}", reader.FieldCount, dbFieldCnt);
                        return null;
                    }
                    dbRun = SQLEditor.MapRecordToRun(reader);
                    reader.Close();
                }
                else
                {
                    m_Error = string.Format("Unable to get run.");
                    return null;
                }

                // The ProtocolScript data is sort of an outer join, it can have multiple
                // and it may not have any
                dbRun.PostHybInfo = GetSystemPostHybProtocolByScriptGroupID(cmd, dbRun.PostHybInfo.ProtocolScript.ID);

                // The other Run attributes don't have status information so they are retreived in separate queries.
                Consumable cardInfo = GetSystemConsumableByID(cmd, dbRun.CardInfo.ID);
                if (cardInfo != null) dbRun.CardInfo = cardInfo;
                Instrument instInfo = GetSystemInstrumentById(cmd, dbRun.InstrumentInfo.ID);
                if (instInfo != null) dbRun.InstrumentInfo = instInfo;
                Consumable cartInfo = GetSystemConsumableByID(cmd, dbRun.CleaningInfo.ID);
                if (cartInfo != null) dbRun.CleaningInfo = cartInfo;
                Consumable elutionInfo = GetSystemConsumableByID(cmd, dbRun.ElutionInfo.ID);
                if (elutionInfo != null) dbRun.ElutionInfo = elutionInfo;
                Consumable immobInfo = GetSystemConsumableByID(cmd, dbRun.ImmobilizationInfo.ID);
                if (immobInfo != null) dbRun.ImmobilizationInfo = immobInfo;

                // Empty by default. When samples are requested, it takes the user of the first
                // PostHybProcessing history entry of the first sample.
                dbRun.InitiatedByUser = "";
                if (bGetSamples)
                {
                    // The samples are looked up by run name. A null or empty list leaves
                    // InitiatedByUser empty.
                    dbRun.SampleList = GetSystemSamplesByRunName(cmd, name, true);
                    if (dbRun.SampleList != null && dbRun.SampleList.Length > 0)
                    {
                        Sample sample = dbRun.SampleList[0];
                        SampleHistory[] sampleHistory = GetSystemSampleHistory(cmd, sample, StatusClassType.PostHybProcessing);
                        if (sampleHistory != null && sampleHistory.Length > 0)
                        {
                            dbRun.InitiatedByUser = sampleHistory[0].UserName;
                        }
                    }
                }

                return dbRun;
            }
            catch (Exception ex)
            {
                // A lookup, join or mapping failure returns null with the run name and exception
                // text in m_Error.
                m_Error = String.Format("Failed to get run {0} - {1}", name, ex.ToString());
                return null;
            }
            finally
            {
                if (reader != null && !reader.IsClosed)
                {
                    reader.Close();
                }
            }
        }
        #endregion  'System Run'

        #region 'System Sample'
        /// <summary>
        /// Update the batch comment from the run record.
        /// </summary>
        public Run UpdateSystemSampleBatchComment(SqlCommand cmd, Run run, string newComment)
        {

            SqlTransaction trans = null;
            try
            {

                // The transaction is started before the SQL is built, and the catch rolls it back
                // if anything after this point throws.
                trans = cmd.Connection.BeginTransaction();
                cmd.Transaction = trans;
                DateTime dateTimeNow = DateTime.Now;
                run.UpdatedDate = dateTimeNow;
                string sqlUpdateStr = string.Format("{0}", SchemaTables.Runs);
                // The comment is bound through the @cmmt parameter, while the update time is
                // formatted into the text. The caller's run object receives the same UpdatedDate.
                string sqlSetStr = string.Format("{0}=@cmmt, {1}='{2}'", SchemaTableRuns.Comments, SchemaTableRuns.UpdatedDate, run.UpdatedDate.ToString("yyyy-MM-dd HH:mm:ss"));
                // The run is matched by its numeric ID, not by name.
                string sqlWhereStr = string.Format("{0}={1}", SchemaTableRuns.RunID, run.ID);
                string sqlStr = SQLEditor.BuildSQLUpdateStatement(sqlUpdateStr, sqlSetStr, sqlWhereStr);
                cmd.Parameters.Add(new SqlParameter("cmmt", newComment));
                cmd.CommandText = sqlStr;
                cmd.ExecuteNonQuery();
                trans.Commit();
                // The committed row is re-read by ID, so the returned run is a new object rather
                // than the caller's.
                return GetSystemRunById(cmd, run.ID);
            }
            catch (Exception cmdex)
            {
                try
                {
                    m_Error = string.Format("Failed to update run id {0} - {1}", run.ID, cmdex.ToString());
                    if (trans != null)
                    {
                        trans.Rollback();
                    }
                }
                catch (SqlException ex)
                {
                    if (trans.Connection != null)
                    {
                        m_Error = String.Format("Failed to roll back the update run transaction - {0}", ex.ToString());
                    }
                }
                return null;
            }
        }

        /// <summary>
        /// Update the batch status for run and all contained samples.
        /// </summary>
        public Run UpdateSystemSampleBatchStatus(SqlCommand cmd, Run run, StatusClassType newStatus)
        {

            int statusId = -1;
            SqlTransaction trans = null;
            try
            {
                // The status ID is resolved before the transaction starts. Only the Runs row's
                // status type ID and update time are written here.
                statusId = GetStatusIdByName(cmd, newStatus);
                trans = cmd.Connection.BeginTransaction();
                cmd.Transaction = trans;
                DateTime dateTimeNow = DateTime.Now;
                run.UpdatedDate = dateTimeNow;
                string sqlUpdateStr = string.Format("{0}", SchemaTables.Runs);
                string sqlSetStr = string.Format("{0}={1}, {2}='{3}'", SchemaTableRuns.StatusTypeID, statusId,
                    SchemaTableRuns.UpdatedDate, run.UpdatedDate.ToString("yyyy-MM-dd HH:mm:ss"));
                string sqlWhereStr = string.Format("{0}={1}", SchemaTableRuns.RunID, run.ID);
                string sqlStr = SQLEditor.BuildSQLUpdateStatement(sqlUpdateStr, sqlSetStr, sqlWhereStr);
                cmd.CommandText = sqlStr;
                cmd.ExecuteNonQuery();
                trans.Commit();
                // After the commit the run is re-read by ID. A null result returns null even
                // though the status change has been committed.
                Run rtnRun = GetSystemRunById(cmd, run.ID);
                if (rtnRun == null)
                    return null;
                // The re-read run's sub-records are filled from the caller's run before it is
                // returned.
                CopyMissingRunInfo(run, rtnRun);
                return rtnRun;
            }
            catch (Exception cmdex)
            {
                try
                {
                    m_Error = string.Format("Failed to update run id {0} - {1}", run.ID, cmdex.ToString());
                    if (trans != null)
                    {
                        trans.Rollback();
                    }
                }
                catch (SqlException ex)
                {
                    if (trans.Connection != null)
                    {
                        m_Error = String.Format("Failed to roll back the update run transaction - {0}", ex.ToString());
                    }
                }
                return null;
            }
        }

        // CopyMissingInfo copies certain objects if they are missing from the dest class.
        private void CopyMissingRunInfo(Run source, Run dest)
        {
            // Passes each of the caller's five sub-records to CopyShallow on the matching
            // sub-record of the re-read run. All five sub-objects of dest must be non-null for
            // these calls to run.
            dest.CardInfo.CopyShallow(source.CardInfo, true);
            dest.InstrumentInfo.CopyShallow(source.InstrumentInfo, true);
            dest.CleaningInfo.CopyShallow(source.CleaningInfo, true);
            dest.ElutionInfo.CopyShallow(source.ElutionInfo, true);
            dest.ImmobilizationInfo.CopyShallow(source.ImmobilizationInfo, true);
        }
        #endregion 'System Sample'

        // Doubles single quotes so a value can be placed inside a quoted SQL string literal.
        private static string EscapeSqlLiteral(string value)
        {
            // A null value passes through unchanged. Otherwise each single quote is doubled, so
            // "A'B" becomes "A''B" and stays inside one quoted literal when formatted into a
            // query.
            return (value == null) ? null : value.Replace("'", "''");
        }
    }
}
