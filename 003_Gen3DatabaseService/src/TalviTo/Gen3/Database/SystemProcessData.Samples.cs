using System;
using System.Data;
using System.Collections;
using System.Data.SqlClient;

namespace TalviTo.Gen3.Database
{
    /*
        System Processing Data Logic API
    */
    public partial class SystemProcessData
    {
        #region Run Routines

        /// <summary>
        /// Method to find all runs by status type; Supports multiple versions
        /// which otherwise join with join with user tbl and run type tbl.
        /// </summary>
        /// <param name="cmd">The pre-initialized reference to the SQL command object to execute the SQL retrieval.</param>
        /// <param name="sct">The status type to use to find runs with matching status type.</param>
        /// 
        /// <value>
        /// The value of the StatusClassType will get matched to any property value in wfTypeTbl that has a Name property
        /// that is equal the the value of sct - type StatusClassType.
        /// </value>
        /// 
        /// <returns>All runs matching specified status type, null if no runs found; use GetError() to get internal error string is null result
        public Run[] GetSystemRuns(SqlCommand cmd, StatusClassType sct)
        {
            // Every lookup in this file keeps one contract: null means either no matching rows or
            // a failure, and only the m_Error text tells the two apart. A single record of the
            // wrong shape discards every run already collected.
            ArrayList runs = new ArrayList();
            Run[] retruns = null;
            Run run = null;
            SqlDataReader sqlReader = null;

            string sqlCmd = "";
            int runsJoinColCount = 1;
            int statusTypeJoinColCount = SQLEditor.StatusTypeJoinColCount;

            // FieldCount is compared with this sum on every row. It must equal the columns
            // returned by runTbl.* plus every column the SELECT appends. The SELECT appends five
            // named columns and SampleCount, so the check only passes when the SchemaTableRuns
            // enum lists every run table column and runsJoinColCount plus StatusTypeJoinColCount
            // comes to six. Example: 12 run columns plus 1 plus 5 gives 18.
            int expected_num_rows = Enum.GetNames(typeof(SchemaTableRuns)).Length + // native run table cols
                                        runsJoinColCount + //sample count at the end
                                            statusTypeJoinColCount; // joined complete status type cols

            // build the sql cmd
            try
            {
                // runTbl.* comes first, so the run columns stay at the front of each record in
                // table order and the joined names follow. Adding or dropping a column here
                // changes FieldCount for every row, so expected_num_rows must change with it.
                sqlCmd = string.Format("SELECT runTbl.*, ");
                sqlCmd += string.Format("statusTypeTbl.{0}, statusTypeTbl.{1}, userTbl.{2}, runTypeTbl.{3}, runTypeTbl.{4}, ",
                                                    SchemaTableStatusTypes.Name, SchemaTableStatusTypes.Description,
                                                    SchemaTableUsers.Name,
                                                    SchemaTableRunTypes.Name, SchemaTableRunTypes.Description);
                // COUNT over a column ignores NULLs. A run with no samples, which the LEFT JOIN
                // keeps with NULL sample columns, therefore reports 0 rather than 1. SQL Server
                // needs the GROUP BY appended below to list every other selected column.
                sqlCmd += string.Format("COUNT(Samples.SampleID) AS SampleCount ");

                // from runs
                sqlCmd += string.Format("FROM {0} runTbl ", SchemaTables.Runs);

                // join with status types
                if (sct == StatusClassType.All)
                {
                    // With All, no name filter is applied, but the INNER JOIN still drops runs
                    // whose status type id has no row in the status types table.
                    sqlCmd += string.Format("INNER JOIN {0} statusTypeTbl ON runTbl.{1} = statusTypeTbl.{2} ",
                                                      SchemaTables.StatusTypes,
                                                          SchemaTableRuns.StatusTypeID, SchemaTableStatusTypes.StatusTypeID);
                }
                else
                {
                    // The enum value is formatted by its name, so it must be spelled exactly like
                    // the Name stored in the status types table. A condition in the ON clause of
                    // an INNER JOIN filters rows the same way a WHERE would.
                    sqlCmd += string.Format("INNER JOIN {0} statusTypeTbl ON runTbl.{1} = statusTypeTbl.{2} AND statusTypeTbl.{3} = '{4}' ",
                                                   SchemaTables.StatusTypes,
                                                       SchemaTableRuns.StatusTypeID, SchemaTableStatusTypes.StatusTypeID,
                                                            SchemaTableStatusTypes.Name, sct);
                }


                // join with users
                sqlCmd += string.Format("INNER JOIN {0} userTbl ON runTbl.{1} = userTbl.{2} ",
                                                SchemaTables.Users,
                                                    SchemaTableRuns.UserID, SchemaTableUsers.UserID);

                // join with run type
                sqlCmd += string.Format("INNER JOIN {0} runTypeTbl ON runTbl.{1} = runTypeTbl.{2} ",
                                                SchemaTables.RunTypes,
                                                    SchemaTableRuns.RunTypeID, SchemaTableRunTypes.RunTypeID);

                // left join with samples to get count
                sqlCmd += string.Format("LEFT JOIN Samples ON runTbl.RunID = Samples.RunID ");

                // group by 
                sqlCmd += SQLEditor.BuildGetRunsGroupByClause("runTbl");

                // execute
                cmd.CommandText = sqlCmd;
                // ExecuteReader needs cmd to hold an open connection already. The reader keeps
                // that connection busy until it is closed.
                sqlReader = cmd.ExecuteReader();

                // Returning here means an empty result never yields a zero-length array; callers
                // always get null, with "No runs." in m_Error.
                if (!sqlReader.HasRows)
                {
                    m_Error = "No runs.";
                    return null;
                }

                // iterate over the result
                while (sqlReader.Read())
                {

                    // there must be a match for each property to its counter part in the database tables,
                    // otherwise we must not continue - to ensure no mis-matches; we expect two mismatches
                    //  which are sample and run count member.variables.

                    if (sqlReader.FieldCount == 0)
                    {
                        // FieldCount is zero only when no result set is available. It is checked
                        // apart from the count below so that case gets its own message.
                        m_Error = "Unable to get runs - no fields returned for run record.";
                        return null;
                    }

                    // FieldCount is fixed for the whole result set, so a mismatch fails on the
                    // first row before anything is mapped. MapRecordToRun is never handed a record
                    // of the wrong shape.
                    if (sqlReader.FieldCount != expected_num_rows)
                    {
                        m_Error = string.Format("Unable to get runs - invalid number of fields returned {0}/{1}", 
                                                    sqlReader.FieldCount, expected_num_rows);
                        return null;
                    }

                    // map the record to a run run container
                    run = SQLEditor.MapRecordToRun(sqlReader);

                    // add it to the list
                    runs.Add(run);

                } // end - iterate over the result


                // must close so the reader closes the connection
                sqlReader.Close();

                // Move the ArrayList to run[] array and return
                retruns = (Run[])runs.ToArray(typeof(Run));

                // ToArray copies the references into a new array, so clearing the list afterwards
                // leaves the returned array intact.
                runs.Clear();

                return retruns;
            }
            catch (Exception ex)
            {
                // The whole exception, stack trace included, goes into m_Error. The caller gets
                // the same null as for an empty result.
                m_Error = string.Format("Failed to get runs - {0}", ex.ToString());
                return null; // fall through
            }
            finally
            {
                // This covers the early returns and the exception path. On success the reader was
                // already closed above, and the IsClosed check skips a second Close.
                if (sqlReader != null && !sqlReader.IsClosed)
                    sqlReader.Close();
            }
        }

        /// <summary>
        /// Method to find all runs by run type; Supports multiple versions
        /// which otherwise join with join with user tbl and run type tbl.
        /// </summary>
        /// <param name="cmd">The pre-initialized reference to the SQL command object to execute the SQL retrieval.</param>
        /// <param name="rt">The run type to use to find runs with matching run type.</param>
        /// 
        /// <value>
        /// The value of the RunType will get matched to any property value in runTypeTbl that has a Name property
        /// that is equal the the value of rt - type RunType.
        /// </value>
        /// 
        /// <returns>All runs matching specified run type, null if no runs found; use GetError() to get internal error string is null result
        public Run[] GetSystemRuns(SqlCommand cmd, RunType rt)
        {
            // Same contract and field-count rule as the status overload; only the filter moves
            // from the status type join to the run type join.
            ArrayList runs = new ArrayList();
            Run[] retruns = null;
            Run run = null;
            SqlDataReader sqlReader = null;

            string sqlCmd = "";
            int runsJoinColCount = 1;
            int statusTypeJoinColCount = SQLEditor.StatusTypeJoinColCount;

            // The SELECT list is identical to the status overload, so the same sum applies. The
            // joins are listed in a different order here, which changes neither the column count
            // nor the column order.
            int expected_num_rows = Enum.GetNames(typeof(SchemaTableRuns)).Length + // native run table cols
                                        runsJoinColCount + //sample count at the end
                                            statusTypeJoinColCount; // joined complete status type cols

            // build the sql cmd
            try
            {
                // rt is formatted by its enum name into the run type join below and must match the
                // stored run type Name exactly. Status types are joined without a filter, so runs
                // of every status are returned.
                sqlCmd = string.Format("SELECT runTbl.*, ");
                sqlCmd += string.Format("statusTypeTbl.{0}, statusTypeTbl.{1}, userTbl.{2}, runTypeTbl.{3}, runTypeTbl.{4}, ",
                                                    SchemaTableStatusTypes.Name, SchemaTableStatusTypes.Description,
                                                    SchemaTableUsers.Name,
                                                    SchemaTableRunTypes.Name, SchemaTableRunTypes.Description);
                sqlCmd += string.Format("COUNT(Samples.SampleID) AS SampleCount ");

                // from runs
                sqlCmd += string.Format("FROM {0} runTbl ", SchemaTables.Runs);

                // join with status types
                sqlCmd += string.Format("INNER JOIN {0} statusTypeTbl ON runTbl.{1} = statusTypeTbl.{2} ",
                                                            SchemaTables.StatusTypes,
                                                                SchemaTableRuns.StatusTypeID, SchemaTableStatusTypes.StatusTypeID);


                // join with run type
                sqlCmd += string.Format("INNER JOIN {0} runTypeTbl ON runTbl.{1} = runTypeTbl.{2} AND runTypeTbl.{3} = '{4}' ",
                                                SchemaTables.RunTypes,
                                                    SchemaTableRuns.RunTypeID, SchemaTableRunTypes.RunTypeID,
                                                        SchemaTableRunTypes.Name, rt);

                // join with users
                sqlCmd += string.Format("INNER JOIN {0} userTbl ON runTbl.{1} = userTbl.{2} ",
                                                SchemaTables.Users,
                                                    SchemaTableRuns.UserID, SchemaTableUsers.UserID);

                // left join with samples to get count
                sqlCmd += string.Format("LEFT JOIN Samples ON runTbl.RunID = Samples.RunID ");

                // group by 
                sqlCmd += SQLEditor.BuildGetRunsGroupByClause("runTbl");

                // execute
                cmd.CommandText = sqlCmd;
                sqlReader = cmd.ExecuteReader();

                if (!sqlReader.HasRows)
                {
                    m_Error = "No runs.";
                    return null;
                }

                // iterate over the result
                while (sqlReader.Read())
                {

                    // there must be a match for each property to its counter part in the database tables,
                    // otherwise we must not continue - to ensure no mis-matches; we expect two mismatches
                    //  which are sample and run count member.variables.

                    if (sqlReader.FieldCount == 0)
                    {
                        m_Error = "Unable to get runs - no fields returned for run record.";
                        return null;
                    }

                    if (sqlReader.FieldCount != expected_num_rows)
                    {
                        m_Error = string.Format("Unable to get runs - invalid number of fields returned {0}/{1}",
                                                    sqlReader.FieldCount, expected_num_rows);
                        return null;
                    }

                    // map the record to a run run container
                    run = SQLEditor.MapRecordToRun(sqlReader);

                    // add it to the list
                    runs.Add(run);

                } // end - iterate over the result


                // must close so the reader closes the connection
                sqlReader.Close();

                // Move the ArrayList to run[] array and return
                retruns = (Run[])runs.ToArray(typeof(Run));

                runs.Clear();

                return retruns;
            }
            catch (Exception ex)
            {
                m_Error = string.Format("Failed to get runs - {0}", ex.ToString());
                return null; // fall through
            }
            finally
            {
                if (sqlReader != null && !sqlReader.IsClosed)
                    sqlReader.Close();
            }
        }

        // Get a new run name based a run-prefix and last-run-id
        public string NextRunName(SqlCommand cmd, string runPrefix)
        {
            // Returns the next name for runPrefix. When no existing name matches, the result is
            // runPrefix followed by "01". The exception and field-count paths set m_Error and
            // return the value built so far. That value is string.Empty unless the empty-result
            // default was already set.
            SqlDataReader sqlReader = null;
            string sqlCmd;

            string retvals = string.Empty;

            int expected_num_rows = 1; // max(id)
            
            try
            {
                // We have to get the largest int out from the run name string
                // where the run name string is composed of runPrefix + integer

                if (runPrefix.Length > 60)
                {
                    // A prefix longer than 60 characters is cut to its first 59. A 75-character
                    // prefix becomes 59 characters long, and that shortened prefix is the one
                    // compared, sent as a parameter and returned. A null prefix throws at the
                    // Length check and lands in the catch.
                    runPrefix = runPrefix.Substring(0, 59);
                }

                // The following works only if the formatted is [runPrefix][integer]
                // For example, RunPrefix0001 is okay, RunPrefix01 is okay, 
                // RunPrefix01002 would fail to get expected result since formatting is set for 2 repeatitions
                sqlCmd = string.Format("SELECT @runPrefix + FORMAT(MAX(CAST(SUBSTRING(runTbl.{0}, LEN(@runPrefix) + 1, LEN(runTbl.{0}) - LEN(@runPrefix)) AS int)) + 1, '0#') ",
                                            SchemaTableRuns.Name);
                sqlCmd += string.Format("FROM {0} runTbl ", SchemaTables.Runs); 
                // The pattern only requires the first character after the prefix to be a digit;
                // the rest of the suffix is not checked here.
                sqlCmd += string.Format("WHERE runTbl.{0} Like @runPrefix + '[0-9]%' ", SchemaTableRuns.Name);


                // use string formatting such that 10% does not throw an exception since % is a format character
                if (cmd.Parameters.Contains("runPrefix"))
                    cmd.Parameters.RemoveAt("runPrefix");
                // The old parameter is removed first because cmd is reused across calls and may
                // still carry runPrefix from an earlier one. The size is the prefix length after
                // truncation, so the whole value is sent.
                cmd.Parameters.Add("runPrefix", SqlDbType.VarChar, runPrefix.Length).Value = runPrefix;

                // execute
                cmd.CommandText = sqlCmd;
                sqlReader = cmd.ExecuteReader();

                // An aggregate without GROUP BY returns one row even when no name matches. Prefix
                // plus NULL is NULL under SQL Server's default concatenation setting, so an empty
                // match normally arrives as a NULL value rather than as no rows.
                if (!sqlReader.HasRows) // there is a 10% that this will happen since we must match query the pattern for incrementing ids for each run name
                {
                    // we assume a default of RunPrefix01
                    retvals = string.Format("{0}01", runPrefix);
                }

                // When no row can be read, m_Error is set but retvals keeps whatever the
                // empty-result branch put in it.
                if (sqlReader.Read())
                {
                    if (sqlReader.FieldCount == 0)
                    {
                        m_Error = "Unable to get next run name - no fields returned.";
                        return retvals;
                    }

                    if (sqlReader.FieldCount != expected_num_rows)
                    {
                        m_Error = string.Format("Unable to get next run name - invalid number of fields returned {0}/{1}",
                                                    sqlReader.FieldCount, expected_num_rows);
                        return retvals;
                    }


                    // NULL is the normal result when no existing name matches the pattern;
                    // numbering then starts at 01.
                    if (sqlReader.IsDBNull(0))
                    {
                        retvals = string.Format("{0}01", runPrefix);
                    }
                    else
                    {
                        // The value already carries the prefix and the padded number, so it is
                        // returned as read.
                        retvals = sqlReader[0].ToString();

                        if (string.IsNullOrEmpty(retvals))
                            retvals = string.Format("{0}01", runPrefix);
                    }

                    sqlReader.Close();

                }
                else
                {
                    m_Error = "Unable to get next run name.";
                }

                return retvals;
            }
            catch (Exception ex)
            {
                m_Error = string.Format("Failed to get next run id for prefix: {0} - {1}", runPrefix, ex.ToString());
                return retvals;
            }
            finally
            {
                if (sqlReader != null && !sqlReader.IsClosed)
                    sqlReader.Close();
            }
        }

        #endregion Run Routines

        #region Sample Routines

        // Update for new status type 
        public Sample UpdateSystemSampleStatus(SqlCommand cmd, Sample sample, StatusClassType newStatus)
        {
            // Sets the sample's current status, writes a history row, and returns the sample
            // re-read from the database. On any failure it returns null and sets m_Error. The
            // passed sample object is changed in place even when the transaction rolls back.
            int statusTypeId = -1;
            SqlTransaction transaction = null;

            Sample updatedSample;

            string sqlTable;
            string sqlFieldValues;
            string sqlKeyFields;

            string sqlCmd;


            // The status id is looked up before BeginTransaction, so that query runs outside the
            // transaction. Once the transaction starts, cmd.Transaction must be set before any
            // command runs. SqlClient rejects commands that are not enlisted in a pending local
            // transaction on their connection.
            try
            {
                // 0. get status id by name
                statusTypeId = GetStatusIdByName(cmd, newStatus);


                // 1. start a transaction
                transaction = cmd.Connection.BeginTransaction();

                // 2. COMMON SET updated date
                cmd.Transaction = transaction;
                // This local time is later copied to CreatedDate, so the update and the history
                // row carry the same timestamp.
                sample.UpdatedDate = DateTime.Now;

                // 3. UPDATE sample
                sqlTable = string.Format("{0}", SchemaTables.Samples);
                // The date is written as a 'yyyy-MM-dd HH:mm:ss' literal, which drops fractional
                // seconds. The stored value can be up to a second earlier than sample.UpdatedDate
                // in memory. The status id goes in as a bare number.
                sqlFieldValues = string.Format("{0}={1}, {2}='{3}'",
                                                    SchemaTableSamples.CurrentStatusTypeID, statusTypeId,
                                                    SchemaTableSamples.UpdatedDate, sample.UpdatedDate.ToString("yyyy-MM-dd HH:mm:ss"));
                // The row count from ExecuteNonQuery is not checked. An id with no matching row
                // updates nothing, and the history insert still runs.
                sqlKeyFields = string.Format("{0}={1}", SchemaTableSamples.SampleID, sample.ID);

                sqlCmd = SQLEditor.BuildSQLUpdateStatement(sqlTable, sqlFieldValues, sqlKeyFields);
                cmd.CommandText = sqlCmd;
                cmd.ExecuteNonQuery();

                // 4. INSERT sample - actually update sample
                sample.CurrentStatusID = statusTypeId;
                // The history builder takes the sample itself, so the new status id and the shared
                // timestamp are set on it before the builder runs.
                sample.CreatedDate = sample.UpdatedDate;

                SQLEditor.BuildSqlCmdInsertSampleHistory(cmd, sample, false);
                cmd.ExecuteNonQuery();


                // 5. commit the transactions
                transaction.Commit();

                // 6. get the sample again
                updatedSample = GetSystemSampleById(cmd, sample.ID);

            }
            catch (Exception x)
            {
                // After Commit, SqlTransaction.Connection becomes null. A failure in the re-read
                // after the commit therefore skips the rollback: the update stays committed while
                // null is returned.
                try
                {
                    // m_Error keeps the original failure unless the rollback itself throws on a
                    // live connection; then only the rollback message remains. If BeginTransaction
                    // never ran, transaction is null and nothing is rolled back.
                    m_Error = string.Format("Failed to update sample id {0} - {1}", sample.ID, x.ToString());
                    if (transaction != null && transaction.Connection != null)
                        transaction.Rollback();
                }
                catch (SqlException ex)
                {
                    if (transaction.Connection != null)
                    {
                        m_Error = string.Format("Failed to roll back the update sample transaction - {0}", ex.ToString());
                    }
                }
                updatedSample = null;

            }

            return updatedSample;

        }




        /// <summary>
        /// Overloaded Method to support getting all samples by status type
        /// </summary>
        /// <param name="cmd">The pre-initialized reference to the SQL command object to execute the SQL retrieval.</param>  
        /// <param name="name">A valid system status type name of type string to get by.</param>
        /// 
        /// <value>
        /// The name value matches to Name property in StatusTypesTbl that has a Name property
        /// that is equal the the value of sct - type StatusClassType.
        /// Use GetSystemStatusTypeNames(StatusClassType sc) to return a list of valid titles
        /// </value>
        /// 
        /// <returns>All samples matching specific status type for a run, null if no samples found; use GetError() to get internal error string is null result
        public Sample[] GetSystemSamples(SqlCommand cmd, string name)
        {
            // Whatever the parameter description says, name is compared with the sample's own Name
            // column. This returns the samples with that name, each with its status, creator and
            // run names joined in.
            ArrayList samples = new ArrayList();
            Sample[] retsamples = null;
            Sample sample = null;
            SqlDataReader sqlReader = null;

            string sqlCmd = "";
            int sampleJoinColCount = SQLEditor.SampleJoinColCount;

            // The SELECT adds three named columns after sampleTbl.*. The check only passes when
            // SampleJoinColCount is three and the SchemaTableSamples enum lists every sample table
            // column. Example: 15 sample columns plus 3 gives 18.
            int expected_num_rows = Enum.GetNames(typeof(SchemaTableSamples)).Length + // native sample table cols
                                            sampleJoinColCount; // joined run


            // build the sql cmd
            try
            {
                // The three joined names follow the sample columns in this order. The codeset,
                // assay, assay type and barcode lookups use the same SELECT list and the same
                // expected count.
                sqlCmd = string.Format("SELECT sampleTbl.*, statusTypeTbl.{0}, userTbl.{1}, runTbl.{2} ",
                                                SchemaTableStatusTypes.Name, SchemaTableUsers.Name, SchemaTableRuns.Name);

                // from samples
                sqlCmd += string.Format("FROM {0} sampleTbl ", SchemaTables.Samples);

                // inner join with runs
                sqlCmd += string.Format("INNER JOIN {0} runTbl ON sampleTbl.{1} = runTbl.{2} ",
                                                    SchemaTables.Runs,
                                                        SchemaTableSamples.RunID, SchemaTableRuns.RunID);

                // inner join with status types
                sqlCmd += string.Format("INNER JOIN {0} statusTypeTbl ON sampleTbl.{1} = {2} AND sampleTbl.{3} = statusTypeTbl.{4} ",
                                                    SchemaTables.StatusTypes,
                                                        SchemaTableSamples.Name, "@sampleName",
                                                        SchemaTableSamples.CurrentStatusTypeID, SchemaTableStatusTypes.StatusTypeID);

                // join with users
                sqlCmd += string.Format("INNER JOIN {0} userTbl ON sampleTbl.{1} = userTbl.{2}",
                                                SchemaTables.Users,
                                                    SchemaTableSamples.CreatedUserID, SchemaTableUsers.UserID);

                // pass the sample name as a parameter
                if (cmd.Parameters.Contains("@sampleName"))
                    cmd.Parameters.RemoveAt("@sampleName");
                // A null name is sent as an empty string, so it matches samples with an empty Name
                // instead of throwing. The earlier parameter is removed first because cmd is
                // reused across calls.
                cmd.Parameters.AddWithValue("@sampleName", name ?? string.Empty);

                // execute
                cmd.CommandText = sqlCmd;
                sqlReader = cmd.ExecuteReader();

                if (!sqlReader.HasRows)
                {
                    m_Error = "No samples.";
                    return null;
                }

                // iterate over the result
                while (sqlReader.Read())
                {

                    // there must be a match for each property to its counter part in the database tables,
                    // otherwise we must not continue - to ensure no mis-matches; 
                    //  

                    if (sqlReader.FieldCount == 0)
                    {
                        m_Error = "Unable to get samples - no fields returned.";
                        return null;
                    }

                    if (sqlReader.FieldCount != expected_num_rows)
                    {
                        m_Error = string.Format("Unable to get samples - invalid number of fields returned {0}/{1}",
                                                    sqlReader.FieldCount, expected_num_rows);
                        return null;
                    }

                    // map the record to a sample; if the expected number of 
                    // columns matches the the actual number of columns - they will match up; 
                    sample = SQLEditor.MapRecordToSample(sqlReader);

                    // add it to the list
                    samples.Add(sample);
                }

                // must close so the reader closes the connection
                sqlReader.Close();

                // merge the collected samples
                for (int idx = 0; idx < samples.Count; idx++)
                {
                    // These lookups run only after the reader is closed because they reuse cmd and
                    // its connection. The connection allows one open reader at a time unless
                    // multiple active result sets are enabled.
                    Sample s = (Sample)samples[idx];

                    // Fill in foreign key names, which are a lookup from existing structured data based
                    // on the FKey value
                    GetSampleForeignKeyNames(cmd, s);

                }

                // Move the ArrayList to run[] array and return
                retsamples = (Sample[])samples.ToArray(typeof(Sample));
                samples.Clear();
                return retsamples;

            }
            catch (Exception ex)
            {
                m_Error = string.Format("Failed to get samples - {0}", ex.ToString());
                return null; // fall through
            }
            finally
            {
                if (sqlReader != null && !sqlReader.IsClosed)
                    sqlReader.Close();
            }
        }











        /// <summary>
        /// Method to support getting all samples by associated run
        ///  - returns one record per keyval to support quality reports
        /// </summary>
        /// <param name="cmd">The pre-initialized reference to the SQL command object to execute the SQL retrieval.</param>
        /// <param name="name">A valid run name of type string to get samples by.</param> 
        /// <param name="getfkeys">Perform additional database operations to collect foriegn key relationship names - optimization</param>
        /// 
        /// <returns>All samples matching specific run; null if no samples found; use GetError() to get internal error string is null result</returns>
        public Sample[] GetSystemSamplesByRunName(SqlCommand cmd, string name, bool getFKeys)
        {
            // Same contract as the other sample lookups. With getFKeys false the per-sample
            // lookups are skipped, so foreign key names and Attributes stay as MapRecordToSample
            // left them.
            ArrayList samples = new ArrayList();
            Sample[] retsamples = null;
            Sample sample = null;
            SqlDataReader sqlReader = null;

            string sqlCmd = "";
            int sampleJoinColCount = SQLEditor.SampleJoinColCount;

            // This returns one column more than the other sample lookups: the run's status type
            // name is appended last. The count is the sample columns plus SampleJoinColCount plus
            // one.
            int expected_num_rows = Enum.GetNames(typeof(SchemaTableSamples)).Length + // native sample table cols
                                            sampleJoinColCount + //rnaStatusType.name
                                                    1; // adding additional wfStatusType.Name


            // build the sql cmd
            try
            {
                // Both status names come from a column of the same name. The record holds two
                // columns with that name, and only their position separates the sample's status
                // from the run's.
                sqlCmd = string.Format("SELECT sampleTbl.*, statusTypeTbl.{0}, userTbl.{1}, runTbl.{2}, runStatusTbl.{3} ",
                                                SchemaTableStatusTypes.Name, SchemaTableUsers.Name, SchemaTableRuns.Name, SchemaTableStatusTypes.Name);

                // from samples
                sqlCmd += string.Format("FROM {0} sampleTbl ", SchemaTables.Samples);

                // inner join with runs
                sqlCmd += string.Format("INNER JOIN {0} runTbl ON runTbl.{1} = {2} AND sampleTbl.{3} = runTbl.{4} ",
                                                    SchemaTables.Runs,
                                                        SchemaTableRuns.Name, "@runName",
                                                            SchemaTableSamples.RunID, SchemaTableRuns.RunID);

                // get the current statust type for the run
                sqlCmd += string.Format("INNER JOIN {0} runStatusTbl ON runStatusTbl.{1} = runTbl.{2} ",
                                                    SchemaTables.StatusTypes,
                                                        SchemaTableRuns.StatusTypeID, SchemaTableStatusTypes.StatusTypeID);

                // inner join with status types
                sqlCmd += string.Format("INNER JOIN {0} statusTypeTbl ON sampleTbl.{1} = statusTypeTbl.{2} ",
                                                    SchemaTables.StatusTypes,
                                                        SchemaTableSamples.CurrentStatusTypeID, SchemaTableStatusTypes.StatusTypeID);

                // join with users
                sqlCmd += string.Format("INNER JOIN {0} userTbl ON sampleTbl.{1} = userTbl.{2}",
                                                SchemaTables.Users,
                                                    SchemaTableSamples.CreatedUserID, SchemaTableUsers.UserID);

                // pass the run name as a parameter
                if (cmd.Parameters.Contains("@runName"))
                    cmd.Parameters.RemoveAt("@runName");
                // A null run name is sent as an empty string and matches only a run whose name is
                // empty.
                cmd.Parameters.AddWithValue("@runName", name ?? string.Empty);

                // execute
                cmd.CommandText = sqlCmd;
                sqlReader = cmd.ExecuteReader();

                if (!sqlReader.HasRows)
                {
                    m_Error = "No samples.";
                    return null;
                }

                // iterate over the result
                while (sqlReader.Read())
                {

                    // there must be a match for each property to its counter part in the database tables,
                    // otherwise we must not continue - to ensure no mis-matches; we expect an exception
                    //  we have an additional 3 columns WfStatusTypeName which increments the sqlreader count by one  

                    if (sqlReader.FieldCount == 0)
                    {
                        m_Error = "Unable to get samples - no fields returned for sample record.";
                        return null;
                    }

                    if (sqlReader.FieldCount != expected_num_rows)
                    {
                        m_Error = string.Format("Unable to get samples - invalid number of fields returned {0}/{1}",
                                                    sqlReader.FieldCount, expected_num_rows);
                        return null;
                    }

                    // map the record to a WfRun container; if the expected number of 
                    // columns matches the the actual number of columns - they will match up; 
                    sample = SQLEditor.MapRecordToSample(sqlReader);

                    // add it to the list
                    samples.Add(sample);
                }

                // must close so the reader closes the connection
                sqlReader.Close();

                // merge collected sample to get sample attributes if requested - optimization for quality reports
                if (getFKeys)
                {
                    // Each sample costs extra queries here: the foreign key lookups plus one for
                    // attributes. All of them share cmd after the reader is closed.
                    for (int idx = 0; idx < samples.Count; idx++)
                    {
                        Sample s = (Sample)samples[idx];

                        // Fill in foreign key names, which are a lookup from existing structured data based
                        // on the FKey value
                        GetSampleForeignKeyNames(cmd, s);

                        // Now get all keyvalues for the samples
                        // SLOW - there is probably a better way than iterating - getting sample properties
                        // dynamically for all samples; this is slow, but it works for now
                        s.Attributes = GetSampleAttributesBySampleId(cmd, s);
                    }
                }

                // Move the ArrayList to run[] array and return
                retsamples = (Sample[])samples.ToArray(typeof(Sample));
                samples.Clear();
                return retsamples;

            }
            catch (Exception ex)
            {
                m_Error = string.Format("Failed to get samples - {0}", ex.ToString());
                return null; // fall through
            }
            finally
            {
                if (sqlReader != null && !sqlReader.IsClosed)
                    sqlReader.Close();
            }
        }


        /// <summary>
        /// Overloaded Method to support getting all samples by codeset
        /// </summary>
        /// <param name="cmd">The pre-initialized reference to the SQL command object to execute the SQL retrieval.</param>  
        /// <param name="name">A valid codeset title to get samples with.</param>
        /// <returns>All samples matching specific codeset null if result not found</returns>
        public Sample[] GetSystemSamplesByCodeSet(SqlCommand cmd, string codeset)
        {
            // Filters through the codeset's Name. A sample whose codeset, run, status type or
            // creating user has no matching row is left out by the inner joins. Unlike the
            // run-name lookup, foreign key names and attributes are always loaded.
            ArrayList samples = new ArrayList();
            Sample[] retsamples = null;
            Sample sample = null;
            SqlDataReader sqlReader = null;

            string sqlCmd = "";
            int sampleJoinColCount = SQLEditor.SampleJoinColCount;

            int expected_num_rows = Enum.GetNames(typeof(SchemaTableSamples)).Length + // native sample table cols
                                            sampleJoinColCount; // joined run


            // build the sql cmd
            try
            {
                sqlCmd = string.Format("SELECT sampleTbl.*, statusTypeTbl.{0}, userTbl.{1}, runTbl.{2} ",
                                                SchemaTableStatusTypes.Name, SchemaTableUsers.Name, SchemaTableRuns.Name);

                // from samples
                sqlCmd += string.Format("FROM {0} sampleTbl ", SchemaTables.Samples);

                // inner join with runs
                sqlCmd += string.Format("INNER JOIN {0} runTbl ON sampleTbl.{1} = runTbl.{2} ",
                                                    SchemaTables.Runs,
                                                        SchemaTableSamples.RunID, SchemaTableRuns.RunID);

                // inner join with codeset
                sqlCmd += string.Format("INNER JOIN {0} csTbl ON csTbl.{1} = {2} AND sampleTbl.{3} = csTbl.{4} ",
                                                    SchemaTables.Codesets,
                                                        SchemaTableCodeSets.Name, "@codesetName",
                                                            SchemaTableSamples.CodesetID, SchemaTableCodeSets.CodesetID);

                // inner join with status types
                sqlCmd += string.Format("INNER JOIN {0} statusTypeTbl ON sampleTbl.{1} = statusTypeTbl.{2} ",
                                                    SchemaTables.StatusTypes,
                                                        SchemaTableSamples.CurrentStatusTypeID, SchemaTableStatusTypes.StatusTypeID);

                // join with users
                sqlCmd += string.Format("INNER JOIN {0} userTbl ON sampleTbl.{1} = userTbl.{2}",
                                                SchemaTables.Users,
                                                    SchemaTableSamples.CreatedUserID, SchemaTableUsers.UserID);

                // pass the codeset name as a parameter
                if (cmd.Parameters.Contains("@codesetName"))
                    cmd.Parameters.RemoveAt("@codesetName");
                // A null codeset is sent as an empty string and matches only a codeset with an
                // empty Name.
                cmd.Parameters.AddWithValue("@codesetName", codeset ?? string.Empty);

                // execute
                cmd.CommandText = sqlCmd;
                sqlReader = cmd.ExecuteReader();

                if (!sqlReader.HasRows)
                {
                    // string.Format writes a null codeset as nothing, so the message then shows an
                    // empty name.
                    m_Error = String.Format("No samples registered for codeset {0}.",
                                                codeset);
                    return null;
                }

                // iterate over the result
                while (sqlReader.Read())
                {

                    // there must be a match for each property to its counter part in the database tables,
                    // otherwise we must not continue - to ensure no mis-matches; we expect an exception
                    //  we have an additional 3 columns WfStatusTypeName which increments the sqlreader count by one 
                    if (sqlReader.FieldCount == 0)
                    {
                        m_Error = "Unable to get samples - no fields returned for sample record.";
                        return null;
                    }

                    if (sqlReader.FieldCount != expected_num_rows)
                    {
                        m_Error = string.Format("Unable to get samples - invalid number of fields returned {0}/{1}",
                                                    sqlReader.FieldCount, expected_num_rows);
                        return null;
                    }

                    // map the record to a WfRun container; if the expected number of 
                    // columns matches the the actual number of columns - they will match up; 
                    sample = SQLEditor.MapRecordToSample(sqlReader);

                    // add it to the list
                    samples.Add(sample);
                }

                // must close so the reader closes the connection
                sqlReader.Close();

                // merge the collected samples
                for (int idx = 0; idx < samples.Count; idx++)
                {
                    Sample s = (Sample)samples[idx];

                    // Fill in foreign key names, which are a lookup from existing structured data based
                    // on the FKey value
                    GetSampleForeignKeyNames(cmd, s);

                    // Now get all keyvalues for the samples
                    // SLOW - there is probably a better way than iterating - getting sample properties
                    // dynamically for all samples; this is slow, but it works for now
                    s.Attributes = GetSampleAttributesBySampleId(cmd, s);
                }

                // Move the ArrayList to wfrun[] array and return
                retsamples = (Sample[])samples.ToArray(typeof(Sample));
                samples.Clear();
                return retsamples;

            }
            catch (Exception ex)
            {
                m_Error = string.Format("Failed to get samples - {0}", ex.ToString());
                return null; // fall through
            }
            finally
            {
                if (sqlReader != null && !sqlReader.IsClosed)
                    sqlReader.Close();
            }
        }

        /// <summary>
        /// Overloaded Method to support getting all samples by assay
        /// </summary>
        /// <param name="cmd">The pre-initialized reference to the SQL command object to execute the SQL retrieval.</param>  
        /// <param name="name">A valid assay title to get samples by  to filter by.</param>
        /// <returns>All codesets matching specific assay; null if no codesets found; use GetError() to get internal error string is null result</returns>
        public Sample[] GetSystemSamplesByAssay(SqlCommand cmd, string assay)
        {
            // The assay is found by Name, and samples are reached through codesets whose AssayID
            // points at it. A sample without a codeset linked to that assay is not returned. The
            // array holds samples, whatever the return description says.
            ArrayList samples = new ArrayList();
            Sample[] retsamples = null;
            Sample sample = null;
            SqlDataReader sqlReader = null;

            string sqlCmd = "";
            int sampleJoinColCount = SQLEditor.SampleJoinColCount;

            int expected_num_rows = Enum.GetNames(typeof(SchemaTableSamples)).Length + // native sample table cols
                                            sampleJoinColCount; // joined run


            // build the sql cmd
            try
            {

                sqlCmd = string.Format("SELECT sampleTbl.*, statusTypeTbl.{0}, userTbl.{1}, runTbl.{2} ",
                                                SchemaTableStatusTypes.Name, SchemaTableUsers.Name, SchemaTableRuns.Name);

                // from samples
                sqlCmd += string.Format("FROM {0} sampleTbl ", SchemaTables.Samples);

                // inner join with runs
                sqlCmd += string.Format("INNER JOIN {0} runTbl ON sampleTbl.{1} = runTbl.{2} ",
                                                    SchemaTables.Runs,
                                                        SchemaTableSamples.RunID, SchemaTableRuns.RunID);

                // inner join with assays
                sqlCmd += string.Format("INNER JOIN {0} asyTbl ON asyTbl.{1} = {2} ",
                                                    SchemaTables.Assays,
                                                        SchemaTableAssays.Name, "@assayName");

                // inner join with codeset
                sqlCmd += string.Format("INNER JOIN {0} csTbl ON csTbl.{1} = asyTbl.{2} AND sampleTbl.{3} = csTbl.{4} ",
                                                    SchemaTables.Codesets,
                                                        SchemaTableCodeSets.AssayID, SchemaTableAssays.AssayID, 
                                                            SchemaTableSamples.CodesetID, SchemaTableCodeSets.CodesetID);

                // inner join with status types
                sqlCmd += string.Format("INNER JOIN {0} statusTypeTbl ON sampleTbl.{1} = statusTypeTbl.{2} ",
                                                    SchemaTables.StatusTypes,
                                                        SchemaTableSamples.CurrentStatusTypeID, SchemaTableStatusTypes.StatusTypeID);

                // join with users
                sqlCmd += string.Format("INNER JOIN {0} userTbl ON sampleTbl.{1} = userTbl.{2}",
                                                SchemaTables.Users,
                                                    SchemaTableSamples.CreatedUserID, SchemaTableUsers.UserID);

                // pass the assay name as a parameter
                if (cmd.Parameters.Contains("@assayName"))
                    cmd.Parameters.RemoveAt("@assayName");
                // A null assay is sent as an empty string and matches only an assay with an empty
                // Name.
                cmd.Parameters.AddWithValue("@assayName", assay ?? string.Empty);

                // execute
                cmd.CommandText = sqlCmd;
                sqlReader = cmd.ExecuteReader();

                if (!sqlReader.HasRows)
                {
                    m_Error = String.Format("No samples registered for assay {0}.",
                                                assay);
                    return null;
                }

                // iterate over the result
                while (sqlReader.Read())
                {

                    // there must be a match for each property to its counter part in the database tables,
                    // otherwise we must not continue - to ensure no mis-matches; we expect an exception
                    //  we have an additional 3 columns WfStatusTypeName which increments the sqlreader count by one 
                    if (sqlReader.FieldCount == 0)
                    {
                        m_Error = "Unable to get samples - no fields returned for sample record.";
                        return null;
                    }

                    if (sqlReader.FieldCount != expected_num_rows)
                    {
                        m_Error = string.Format("Unable to get samples - invalid number of fields returned {0}/{1}",
                                                    sqlReader.FieldCount, expected_num_rows);
                        return null;
                    }

                    // map the record to a run container; if the expected number of 
                    // columns matches the the actual number of columns - they will match up; 
                    sample = SQLEditor.MapRecordToSample(sqlReader);

                    // add it to the list
                    samples.Add(sample);
                }

                // must close so the reader closes the connection
                sqlReader.Close();

                // merge the collected samples
                for (int idx = 0; idx < samples.Count; idx++)
                {
                    Sample s = (Sample)samples[idx];

                    // Fill in foreign key names, which are a lookup from existing structured data based
                    // on the FKey value
                    GetSampleForeignKeyNames(cmd, s);

                    // Now get all keyvalues for the sample - see note on performance; consider an optimiztion flag
                    // SLOW - there is probably a better way than iterating
                    s.Attributes = GetSampleAttributesBySampleId(cmd, s);
                }

                // Move the ArrayList to run[] array and return
                retsamples = (Sample[])samples.ToArray(typeof(Sample));

                samples.Clear();

                return retsamples;

            }
            catch (Exception ex)
            {
                m_Error = string.Format("Failed to get samples - {0}", ex.ToString());
                return null; // fall through
            }
            finally
            {
                if (sqlReader != null && !sqlReader.IsClosed)
                    sqlReader.Close();
            }
        }

        /// <summary>
        /// Method to retrieve all samples by assay_type (RUO or non-RUO; aka IVD) 
        /// </summary>
        /// <param name="cmd">The pre-initialized reference to the SQL command object to execute the SQL retrieval.</param> 
        /// <param name="filter">The predefined AssayFilterType filter to filter assays that match the assay filter</param>
        /// <returns>All samples which meet the filter</returns>
        public Sample[] GetSystemSamplesByAssayType(SqlCommand cmd, AssayFilterType filter)
        {
            ArrayList samples = new ArrayList();
            Sample[] retsamples = null;
            Sample sample = null;
            SqlDataReader sqlReader = null;

            string sqlCmd = "";
            int sampleJoinColCount = SQLEditor.SampleJoinColCount;

            int expected_num_rows = Enum.GetNames(typeof(SchemaTableSamples)).Length + // native sample table cols
                                            sampleJoinColCount; // joined run


            // build the sql cmd
            try
            {

                // filterval_true picks the Ivd bit value: 1 for IVD and 0 for RUO. A filter other
                // than the three checked keeps the default 1 and takes the non-All branch, so it
                // behaves like IVD.
                int filterval_true = 1; // default value for bit == Isvd;
                int filterval_false = 0;  // default value for bit == Isvd;

                //  Based on filter value, set the additional filtering clause - isvd == true and/or isvd!=true, and/or All
                if (filter == AssayFilterType.IVD)
                {
                    filterval_true = 1;
                }
                else if (filter == AssayFilterType.RUO)
                {
                    filterval_true = 0;
                }
                
                // All accepts Ivd = 1 or Ivd = 0, so assays whose Ivd is NULL are still left out.
                // filterval_false is used only in this branch.
                if (filter == AssayFilterType.All)
                {

                    sqlCmd = string.Format("SELECT sampleTbl.*, statusTypeTbl.{0}, userTbl.{1}, runTbl.{2} ",
                                                SchemaTableStatusTypes.Name, SchemaTableUsers.Name, SchemaTableRuns.Name);

                    // from samples
                    sqlCmd += string.Format("FROM {0} sampleTbl ", SchemaTables.Samples);

                    // inner join with runs
                    sqlCmd += string.Format("INNER JOIN {0} runTbl ON sampleTbl.{1} = runTbl.{2} ",
                                                        SchemaTables.Runs,
                                                            SchemaTableSamples.RunID, SchemaTableRuns.RunID);

                    // inner join with assays with filter to get ALL assays by IVd and RUO
                    sqlCmd += string.Format("INNER JOIN {0} asyTbl ON (asyTbl.{1} = {2} OR asyTbl.{3} = {4}) ",
                                                        SchemaTables.Assays,
                                                            SchemaTableAssays.Ivd, filterval_true, SchemaTableAssays.Ivd, filterval_false);

                    // inner join with codeset
                    sqlCmd += string.Format("INNER JOIN {0} csTbl ON csTbl.{1} = asyTbl.{2} AND sampleTbl.{3} = csTbl.{4} ",
                                                        SchemaTables.Codesets,
                                                            SchemaTableCodeSets.AssayID, SchemaTableAssays.AssayID, 
                                                                SchemaTableSamples.CodesetID, SchemaTableCodeSets.CodesetID);

                    // inner join with status types
                    sqlCmd += string.Format("INNER JOIN {0} statusTypeTbl ON sampleTbl.{1} = statusTypeTbl.{2} ",
                                                        SchemaTables.StatusTypes,
                                                            SchemaTableSamples.CurrentStatusTypeID, SchemaTableStatusTypes.StatusTypeID);

                    // join with users
                    sqlCmd += string.Format("INNER JOIN {0} userTbl ON sampleTbl.{1} = userTbl.{2}",
                                                    SchemaTables.Users,
                                                        SchemaTableSamples.CreatedUserID, SchemaTableUsers.UserID);
                }
                else
                {
                    // The bit value is formatted straight into the join as a number. This query
                    // sets no parameter, and any parameters left on cmd from earlier calls go
                    // unused.
                    sqlCmd = string.Format("SELECT sampleTbl.*, statusTypeTbl.{0}, userTbl.{1}, runTbl.{2} ",
                                                SchemaTableStatusTypes.Name, SchemaTableUsers.Name, SchemaTableRuns.Name);

                    // from samples
                    sqlCmd += string.Format("FROM {0} sampleTbl ", SchemaTables.Samples);

                    // inner join with runs
                    sqlCmd += string.Format("INNER JOIN {0} runTbl ON sampleTbl.{1} = runTbl.{2} ",
                                                        SchemaTables.Runs,
                                                            SchemaTableSamples.RunID, SchemaTableRuns.RunID);

                    // inner join with assays
                    sqlCmd += string.Format("INNER JOIN {0} asyTbl ON asyTbl.{1} = {2} ",
                                                        SchemaTables.Assays,
                                                            SchemaTableAssays.Ivd, filterval_true);

                    // inner join with codeset
                    sqlCmd += string.Format("INNER JOIN {0} csTbl ON csTbl.{1} = asyTbl.{2} AND sampleTbl.{3} = csTbl.{4} ",
                                                        SchemaTables.Codesets,
                                                            SchemaTableCodeSets.AssayID, SchemaTableAssays.AssayID,
                                                                SchemaTableSamples.CodesetID, SchemaTableCodeSets.CodesetID);

                    // inner join with status types
                    sqlCmd += string.Format("INNER JOIN {0} statusTypeTbl ON sampleTbl.{1} = statusTypeTbl.{2} ",
                                                        SchemaTables.StatusTypes,
                                                            SchemaTableSamples.CurrentStatusTypeID, SchemaTableStatusTypes.StatusTypeID);

                    // join with users
                    sqlCmd += string.Format("INNER JOIN {0} userTbl ON sampleTbl.{1} = userTbl.{2}",
                                                    SchemaTables.Users,
                                                        SchemaTableSamples.CreatedUserID, SchemaTableUsers.UserID);
                }

                // execute
                cmd.CommandText = sqlCmd;
                sqlReader = cmd.ExecuteReader();

                if (!sqlReader.HasRows)
                {
                    m_Error = String.Format("No samples registered for assay type {0}.",
                                                filter);
                    return null;
                }

                // iterate over the result
                while (sqlReader.Read())
                {

                    // there must be a match for each property to its counter part in the database tables,
                    // otherwise we must not continue - to ensure no mis-matches; we expect an exception
                    //  we have an additional 3 columns WfStatusTypeName which increments the sqlreader count by one 
                    if (sqlReader.FieldCount == 0)
                    {
                        m_Error = "Unable to get samples - no fields returned for sample record.";
                        return null;
                    }

                    if (sqlReader.FieldCount != expected_num_rows)
                    {
                        m_Error = string.Format("Unable to get samples - invalid number of fields returned {0}/{1}",
                                                    sqlReader.FieldCount, expected_num_rows);
                        return null;
                    }

                    // map the record to a run container; if the expected number of 
                    // columns matches the the actual number of columns - they will match up; 
                    sample = SQLEditor.MapRecordToSample(sqlReader);

                    // add it to the list
                    samples.Add(sample);
                }

                // must close so the reader closes the connection
                sqlReader.Close();

                // merge the collected samples
                for (int idx = 0; idx < samples.Count; idx++)
                {
                    Sample s = (Sample)samples[idx];

                    // Fill in foreign key names, which are a lookup from existing structured data based
                    // on the FKey value
                    GetSampleForeignKeyNames(cmd, s);

                    // Now get all keyvalues for the sample - see note on performance; consider an optimiztion flag
                    // SLOW - there is probably a better way than iterating
                    s.Attributes = GetSampleAttributesBySampleId(cmd, s);
                }

                // Move the ArrayList to run[] array and return
                retsamples = (Sample[])samples.ToArray(typeof(Sample));

                samples.Clear();

                return retsamples;

            }
            catch (Exception ex)
            {
                m_Error = string.Format("Failed to get samples - {0}", ex.ToString());
                return null; // fall through
            }
            finally
            {
                if (sqlReader != null && !sqlReader.IsClosed)
                    sqlReader.Close();
            }
        }


        /// <summary>
        /// Overloaded Method to support getting all samples by cartridge barcode associated with a sample.
        /// </summary>
        /// <param name="cmd">The pre-initialized reference to the SQL command object to execute the SQL retrieval.</param>  
        /// <param name="barcode">A valid cartridge unique barcode to samples by.</param>
        /// 
        /// <returns>All samples associated with the specified consumable barcode; null if no samples found; use GetError() to get internal error string is null result</returns>
        public Sample[] GetSystemSamplesByCardBarcode(SqlCommand cmd, string barcode)
        {
            // The barcode is matched against the consumable linked to each sample's run through
            // CardConsumableID. Every sample returned belongs to a run that uses that cartridge.
            ArrayList samples = new ArrayList();
            Sample[] retsamples = null;
            Sample sample = null;
            SqlDataReader sqlReader = null;

            string sqlCmd = "";
            int sampleJoinColCount = SQLEditor.SampleJoinColCount;

            int expected_num_rows = Enum.GetNames(typeof(SchemaTableSamples)).Length + // native sample table cols
                                            sampleJoinColCount; // joined run


            // build the sql cmd
            try
            {
                // The SELECT list is the same as in the other sample lookups, so the shared count
                // applies. Only the join order differs.
                sqlCmd = string.Format("SELECT sampleTbl.*, statusTypeTbl.{0}, userTbl.{1}, runTbl.{2} ",
                                                SchemaTableStatusTypes.Name, SchemaTableUsers.Name, SchemaTableRuns.Name);

                // from samples
                sqlCmd += string.Format("FROM {0} sampleTbl ", SchemaTables.Samples);

                // inner join with status types
                sqlCmd += string.Format("INNER JOIN {0} statusTypeTbl ON sampleTbl.{1} = statusTypeTbl.{2} ",
                                                        SchemaTables.StatusTypes,
                                                            SchemaTableSamples.CurrentStatusTypeID, SchemaTableStatusTypes.StatusTypeID);

                // join with users
                sqlCmd += string.Format("INNER JOIN {0} userTbl ON sampleTbl.{1} = userTbl.{2} ",
                                                SchemaTables.Users,
                                                    SchemaTableSamples.CreatedUserID, SchemaTableUsers.UserID);

                // join with runs with assay key
                sqlCmd += string.Format("INNER JOIN {0} runTbl ON runTbl.{1} = sampleTbl.{2} ",
                                                SchemaTables.Runs,
                                                    SchemaTableRuns.RunID, SchemaTableSamples.RunID);

                // join with consumables with barcode
                sqlCmd += string.Format("INNER JOIN {0} conTbl ON conTbl.{1} = runTbl.{2}  AND conTbl.{3} = {4}",
                                                SchemaTables.Consumables,
                                                    SchemaTableConsumables.ConsumableID, SchemaTableRuns.CardConsumableID,
                                                        SchemaTableConsumables.Barcode, "@cardBarcode");

                // pass the barcode as a parameter
                if (cmd.Parameters.Contains("@cardBarcode"))
                    cmd.Parameters.RemoveAt("@cardBarcode");
                // A null barcode is sent as an empty string and matches only a consumable with an
                // empty Barcode.
                cmd.Parameters.AddWithValue("@cardBarcode", barcode ?? string.Empty);

                // execute
                cmd.CommandText = sqlCmd;
                sqlReader = cmd.ExecuteReader();

                if (!sqlReader.HasRows)
                {
                    m_Error = String.Format("No samples registered for cartridge barcode {0}.",
                                            barcode);
                    return null;
                }

                // iterate over the result; should be 1 result
                while (sqlReader.Read())
                {

                    // there must be a match for each property to its counter part in the database tables,
                    // otherwise we must not continue - to ensure no mis-matches; we expect an exception
                    //  we have an additional 3 columns WfStatusTypeName which increments the sqlreader count by one 
                    if (sqlReader.FieldCount == 0)
                    {
                        m_Error = "Unable to get samples - no fields returned for sample record.";
                        return null;
                    }

                    if (sqlReader.FieldCount != expected_num_rows)
                    {
                        m_Error = string.Format("Unable to get samples - invalid number of fields returned {0}/{1}",
                                                    sqlReader.FieldCount, expected_num_rows);
                        return null;
                    }

                    // map the record to a run container; if the expected number of 
                    // columns matches the the actual number of columns - they will match up; 
                    sample = SQLEditor.MapRecordToSample(sqlReader);

                    // add it to the list
                    samples.Add(sample);
                }

                // must close so the reader closes the connection
                sqlReader.Close();

                // merge the collected samples
                for (int idx = 0; idx < samples.Count; idx++)
                {
                    // GetSystemRunByBarcode is called with the same barcode for every sample. N
                    // samples cost N identical run lookups on top of the attribute and foreign key
                    // queries.
                    Sample s = (Sample)samples[idx];

                    // Now get the foreign keys
                    GetSampleForeignKeyNames(cmd, s);

                    // now get the sample attributes
                    s.Attributes = GetSampleAttributesBySampleId(cmd, s);

                    // now run object which user may want for more run data
                    s.RunInfo = GetSystemRunByBarcode(cmd, barcode, false);
                }

                // Move the ArrayList to wfrun[] array and return
                retsamples = (Sample[])samples.ToArray(typeof(Sample));

                samples.Clear();

                return retsamples;

            }
            catch (Exception ex)
            {
                m_Error = string.Format("Failed to get samples - {0}", ex.ToString());
                return null; // fall through
            }
            finally
            {
                if (sqlReader != null && !sqlReader.IsClosed)
                    sqlReader.Close();
            }
        }


        #endregion Sample Routines
    }
}
