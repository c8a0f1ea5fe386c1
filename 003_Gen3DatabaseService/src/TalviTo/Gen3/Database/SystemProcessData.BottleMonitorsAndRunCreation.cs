/*
 * Reads and writes bottle monitors, creates runs with their samples, registers single samples, and
 * moves runs into post-hyb or service states in a SQL Server database. Every method works on the
 * caller's SqlCommand, which must carry an open connection; SQL text is built through SQLEditor or
 * by inline string formatting and run on that one shared command. The writing methods do any
 * lookups of related rows (statuses, instruments, code sets, consumables) before they start a
 * local SqlTransaction. That transaction is committed on success, or rolled back in a finally
 * block when a failure flag is set. Failure paths return null, false or -1, and most set m_Error
 * first.
 */
using System;
using TalviTo;
using System.Data.SqlClient;
using System.Collections;
using System.Collections.Generic;

namespace TalviTo.Gen3.Database
{
    public partial class SystemProcessData
    {
        /// <summary>
        /// Gets the system bottle monitors by instrument.
        /// </summary>
        /// <param name="cmd">The command.</param>
        /// <param name="wcfInst">The WCF inst.</param>
        /// <returns></returns>
        public BottleMonitor[] GetSystemBottleMonitorsByInstrument(SqlCommand cmd, Instrument wcfInst)
        {
            // Mapped rows are gathered here first. The per-monitor instrument and consumable
            // lookups below reuse cmd, so they can only start once this reader is closed.
            ArrayList al = new ArrayList();
            BottleMonitor[] bma = null;
            BottleMonitor bm = null;
            SqlDataReader sqlReader = null;
            string cols = "";
            int bottlemonitorSchemaSize2 = Enum.GetNames(typeof(SchemaTableBottleTypes)).Length; // This is table join
            // The joined query returns every column of both tables, so the expected field count is
            // the number of names in both schema enums added together. For example, with 8
            // bottle-monitor names and 4 bottle-type names, any row whose FieldCount is not 12 is
            // rejected. Each enum must stay in step with its table's columns.
            int bottlemonitorSchemaSize = Enum.GetNames(typeof(SchemaTableBottleMonitor)).Length + bottlemonitorSchemaSize2;

            try
            {
                // Use inner join
                cols = string.Format("SELECT DISTINCT bmTbl.*, bmtypeTbl.* ");

                cols += string.Format("FROM {0} bmTbl ", SchemaTables.BottleMonitor);
                // The instrument filter sits in the ON clause. With an inner join this keeps only
                // monitors whose InstrumentID equals wcfInst.ID and whose BottleTypeID has a
                // matching bottle type row. A null wcfInst throws here and ends in the catch
                // below.
                cols += string.Format("INNER JOIN {0} bmtypeTbl ON bmTbl.{1} = bmtypeTbl.{2} AND bmTbl.{3}={4}", SchemaTables.BottleTypes, SchemaTableBottleMonitor.BottleTypeID, SchemaTableBottleTypes.BottleTypeID, SchemaTableBottleMonitor.InstrumentID, wcfInst.ID);
                cmd.CommandText = cols;
                sqlReader = cmd.ExecuteReader();

                // No matching rows counts as an error: the caller gets null, not an empty array,
                // with m_Error set.
                if (!sqlReader.HasRows)
                {
                    m_Error = "No bottle monitors.";
                    return null;
                }

                while (sqlReader.Read())
                {
                    // FieldCount is the same for every row of one result, so these checks fail on
                    // the first row or not at all. An early return here leaves closing the reader
                    // to the finally block.
                    if (sqlReader.FieldCount == 0)
                    {
                        m_Error = "Unable to get bottle monitor - no fields returned for bottle monitor record.";
                        return null;
                    }
                    else if (sqlReader.FieldCount != bottlemonitorSchemaSize)
                    {
                        m_Error = "Unable to get bottle monitor - invalid number of fields returned for bottle monitor record.";
                        return null;
                    }

                    // The mapper is given the reader positioned on the current row. The mapped
                    // object's InstrumentInfo, BottleTypeInfo and BarcodeInfo are read in the
                    // second pass below; a null one there throws and ends in the catch.
                    bm = SQLEditor.MapRecordToBottleMonitor(sqlReader);
                    al.Add(bm);
                }

                // close this query
                sqlReader.Close();

                // Second pass: the reader is now closed, so each monitor can run its own queries
                // on cmd. Any exception from one of these lookups ends the whole method with null.
                int i;
                Instrument inst;
                ConsumableClassType type;
                BottleMonitor bm2;
                Consumable c;
                for (i = 0; i < al.Count; i++)
                {
                    bm2 = (BottleMonitor)al[i];
                    // Instrument
                    inst = GetSystemInstrumentById(cmd, bm2.InstrumentInfo.ID);
                    // A failed instrument lookup keeps the instrument info mapped from the join
                    // row instead of failing the whole list.
                    if (inst != null)
                    {
                        bm2.InstrumentInfo = inst;
                    }

                    // Get the barcode for this bottle monitor from the consumable
                    type = Helpers.LookupConsumableClassType(bm2.BottleTypeInfo.Type);
                    // The barcode is not read from the bottle monitor row. It comes from a
                    // consumable lookup that is passed the consumable class derived from the
                    // bottle type, the MostRecent date filter and the instrument just looked up.
                    c = GetSystemConsumable(cmd, type, DateFilterType.MostRecent, inst);
                    // A missing consumable or an empty barcode is not an error: the monitor stays
                    // in the result with its barcode marked NotDefined.
                    if (c == null || String.IsNullOrEmpty(c.Barcode))
                    {
                        // Invalid bottle monitor
                        bm2.BarcodeInfo.IsValid = ValidateBarcodeType.NotDefined;
                    }
                    else
                    {
                        // ParseBarcode is given the BarcodeInfo object after Code is set, and its
                        // return value is not used, so Code has to be assigned first.
                        bm2.BarcodeInfo.Code = c.Barcode;
                        Helpers.ParseBarcode(bm2.BarcodeInfo);
                    }
                }

                // ToArray with the element type produces a typed BottleMonitor[]; the list holds
                // only objects added as BottleMonitor.
                bma = (BottleMonitor[])al.ToArray(typeof(BottleMonitor));
                al.Clear();

                return bma;

            }
            catch (Exception exc)
            {
                // Any exception, whether a SQL error or a null dereference during mapping or
                // lookups, ends with the full exception text in m_Error and a null result.
                m_Error = String.Format("Failed to get bottle monitors - {0}", exc.ToString());
                return null;
            }
            finally
            {
                // Closes the reader on every exit path, including early returns from inside the
                // read loop and exceptions, so the connection is free for its next command.
                if (sqlReader != null)
                {
                    if (!sqlReader.IsClosed)
                    {
                        sqlReader.Close();
                    }
                }
            }
        }

        /// <summary>
        /// Gets the system bottle monitor by ID.
        /// </summary>
        /// <param name="cmd">The command.</param>
        /// <param name="id">The id.</param>
        /// <returns></returns>
        public BottleMonitor GetSystemBottleMonitorByID(SqlCommand cmd, int id)
        {
            // Uses the same join as the instrument query but filters on BottleMonitorID and has no
            // DISTINCT. Only the first row is read and mapped. Unlike the list query, no
            // instrument or barcode lookup follows, so the result holds only what the joined row
            // provides.
            BottleMonitor bm = null;
            SqlDataReader sqlReader = null;
            string cols;
            int bottlemonitorSchemaSize2 = Enum.GetNames(typeof(SchemaTableBottleTypes)).Length; // This is table join
            int bottlemonitorSchemaSize = Enum.GetNames(typeof(SchemaTableBottleMonitor)).Length + bottlemonitorSchemaSize2;
            try
            {
                // Use inner join
                cols = string.Format("SELECT bmTbl.*, bmtypeTbl.* ");

                cols += string.Format("FROM {0} bmTbl ", SchemaTables.BottleMonitor);
                cols += string.Format("INNER JOIN {0} bmtypeTbl ON bmTbl.{1} = bmtypeTbl.{2} AND bmTbl.{3}={4}", SchemaTables.BottleTypes, SchemaTableBottleMonitor.BottleTypeID, SchemaTableBottleTypes.BottleTypeID, SchemaTableBottleMonitor.BottleMonitorID, id);
                cmd.CommandText = cols;
                sqlReader = cmd.ExecuteReader();
                // An id with no monitor, or whose bottle type row is missing under the inner join,
                // ends here with null.
                if (!sqlReader.HasRows)
                {
                    m_Error = "Unknown bottle monitor.";
                    return null; ;
                }
                if (sqlReader.Read())
                {
                    if (sqlReader.FieldCount == 0)
                    {
                        m_Error = "Unable to get bottle monitor - no fields returned for bottle monitor record.";
                        return null;;
                    }
                    else if (sqlReader.FieldCount != bottlemonitorSchemaSize)
                    {
                        // The message shows the actual and expected counts, for example 11/12 when
                        // one column is missing from the joined result.
                        m_Error = String.Format("Unable to get bottle monitor - invalid number of fields returned {0}/{1}", sqlReader.FieldCount, bottlemonitorSchemaSize);
                        return null;;
                    }

                    bm = SQLEditor.MapRecordToBottleMonitor(sqlReader);
                    // Closed here so the caller can reuse cmd at once; the finally block then sees
                    // IsClosed and skips its own close.
                    sqlReader.Close();
                }
                else
                {
                    m_Error = "Unable to get bottle monitor.";
                    return null;
                }
                return bm;
            }
            catch (Exception exc)
            {
                // The id goes into the message so a caller can tell which lookup failed.
                // AddSystemBottleMonitor reads its new row back through this method after
                // committing.
                m_Error = String.Format("Failed to get bottle monitor {0} - {1}", id, exc.ToString());
                return null;
            }
            finally
            {
                if (sqlReader != null)
                {
                    if (!sqlReader.IsClosed)
                    {
                        sqlReader.Close();
                    }
                }
            }
        }


        //===BOTTLE MONITOR
        /// <summary>
        /// Updates the system bottle monitor.
        /// </summary>
        /// <param name="cmd">The command.</param>
        /// <param name="bm">The bm.</param>
        /// <returns></returns>
        public bool UpdateSystemBottleMonitor(SqlCommand cmd, BottleMonitor bm)
        {
            // Stays null until BeginTransaction succeeds; the finally block checks it before
            // trying any rollback.
            SqlTransaction transaction = null;
            // Set on each failure after the try begins. The finally block rolls back only when it
            // is true, so the success path is never rolled back after its commit.
            bool runTransactionRollback = false;

            try
            {
                // The transaction is started on cmd's own connection and assigned to cmd, because
                // SqlCommand will not execute on a connection with a pending local transaction
                // unless its Transaction property is set to it. If the connection already has a
                // transaction open, BeginTransaction throws and the outer catch runs with
                // transaction still null.
                transaction = cmd.Connection.BeginTransaction();
                cmd.Transaction = transaction;

                // Update the bottle monitor
                SQLEditor.BuildSqlCmdUpdateBottleMonitor(cmd, bm);
                // The builder prepares cmd from bm just before this. The inner try separates a
                // failure in executing the update from a failure in building it or committing,
                // though both paths set the same message and flag.
                try
                {
                    // The affected-row count is not checked, so an update that matches no row
                    // still commits and returns true.
                    cmd.ExecuteNonQuery();
                }
                catch (Exception exc)
                {
                    m_Error = String.Format("Failed to update bottle monitor {0} - {1}", bm.BottleTypeInfo.Name, exc.ToString());
                    runTransactionRollback = true;
                    return false;
                }

                // Commit
                transaction.Commit();
                return true;
            }
            catch (Exception exc)
            {
                // Reached when BeginTransaction, the builder or Commit throws. If BeginTransaction
                // was the one that failed, transaction is still null and no rollback is tried.
                m_Error = String.Format("Failed to update bottle monitor {0} - {1}", bm.BottleTypeInfo.Name, exc.ToString());
                runTransactionRollback = true;
                return false;
            }
            finally
            {
                // Rollback runs here, after the return value is chosen, so every failure return
                // inside the try is undone in one place.
                if (runTransactionRollback && transaction != null)
                {
                    try
                    {
                        transaction.Rollback();
                    }
                    catch (System.Data.SqlClient.SqlException exc)
                    {
                        // For 2012 use this.
                        if (transaction.Connection != null)
                        {
                            // SqlTransaction.Connection is null once the transaction is no longer
                            // usable, for example after the server has already rolled it back. So
                            // only a rollback failure on a still-live transaction overwrites the
                            // original error message.
                            m_Error = String.Format("Failed to roll back the update bottle monitor transaction - {0}", exc.ToString());
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Sets the override system bottle monitor.
        /// </summary>
        /// <param name="cmd">The command.</param>
        /// <param name="bm">The bm.</param>
        /// <returns></returns>
        public bool SetOverrideSystemBottleMonitor(SqlCommand cmd, BottleMonitor bm)
        {
            // Follows the same transaction and rollback pattern as UpdateSystemBottleMonitor. Only
            // the SQLEditor builder that prepares cmd and the messages differ; the affected-row
            // count is likewise not checked.
            SqlTransaction transaction = null;
            bool runTransactionRollback = false;

            try
            {
                transaction = cmd.Connection.BeginTransaction();
                cmd.Transaction = transaction;

                // Update the bottle monitor
                SQLEditor.BuildSqlCmdSetOverrideBottleMonitor(cmd, bm);
                try
                {
                    cmd.ExecuteNonQuery();
                }
                catch (Exception exc)
                {
                    m_Error = String.Format("Failed to set sensor override bottle monitor {0} - {1}", bm.BottleTypeInfo.Name, exc.ToString());
                    runTransactionRollback = true;
                    return false;
                }

                // Commit
                transaction.Commit();
                return true;
            }
            catch (Exception exc)
            {
                m_Error = String.Format("Failed to set sensor override bottle monitor {0} - {1}", bm.BottleTypeInfo.Name, exc.ToString());
                runTransactionRollback = true;
                return false;
            }
            finally
            {
                if (runTransactionRollback && transaction != null)
                {
                    try
                    {
                        transaction.Rollback();
                    }
                    catch (System.Data.SqlClient.SqlException exc)
                    {
                        // For 2012 use this.
                        if (transaction.Connection != null)
                        {
                            m_Error = String.Format("Failed to roll back the set sensor override bottle monitor transaction - {0}", exc.ToString());
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Adds the system bottle monitor.
        /// </summary>
        /// <param name="cmd">The command.</param>
        /// <param name="data">The data value to update.</param>
        /// <returns></returns>
        public BottleMonitor AddSystemBottleMonitor(SqlCommand cmd, BottleMonitor data)
        {
            bool runTransactionRollback = false;
            // The three null checks run before any database access, so a malformed object costs no
            // query and opens no transaction.
            if (data == null)
            {
                m_Error = "Invalid bottle monitor object.";
                return null;
            }
            else if (data.InstrumentInfo == null)
            {
                m_Error = "Invalid instrument object.";
                return null;
            }
            else if (data.BottleTypeInfo == null)
            {
                m_Error = "Invalid bottle type object.";
                return null;
            }

            // Get the bottle type object from the name
            data.BottleTypeInfo = GetSystemBottleType(cmd, data.BottleTypeInfo.Type);
            // The bottle type is replaced by the stored row found by its Type, so the insert uses
            // the database's own record, including its ID. When no row is found the method returns
            // null before any transaction starts, without setting m_Error here.
            if (data.BottleTypeInfo == null)
            {
                return null;
            }

            SqlTransaction transaction = null;

            try
            {
                // The bottle type lookup above ran outside this transaction; only the insert is
                // covered by it.
                transaction = cmd.Connection.BeginTransaction();
                cmd.Transaction = transaction;

                // Add the bottle monitor
                SQLEditor.BuildSqlCmdInsertBottleMonitor(cmd, data, true);
                try
                {
                    // The insert is built with true and its scalar result is taken as the new ID.
                    // The unboxing cast needs an Int32, so a null or any other type throws and is
                    // handled in the catch, with a rollback.
                    data.ID = (int)cmd.ExecuteScalar();
                }
                catch (Exception exc)
                {
                    m_Error = String.Format("Failed to insert bottle monitor - {0}", exc.ToString());
                    runTransactionRollback = true;
                    return null;
                }

                // Commit
                transaction.Commit();
                // After commit the row is read back through the join, so the caller gets the
                // stored monitor with its bottle type columns. If this read fails, the method
                // returns null even though the insert is already committed.
                return GetSystemBottleMonitorByID(cmd, data.ID);
            }
            catch (Exception exc)
            {
                // Also covers BeginTransaction and Commit failures. When Commit throws, the flag
                // makes the finally block attempt a rollback as well.
                m_Error = String.Format("Failed to add bottle monitor - {0}", exc.ToString());
                runTransactionRollback = true;
                return null;
            }
            finally
            {
                if (runTransactionRollback && transaction != null)
                {
                    try
                    {
                        transaction.Rollback();
                    }
                    catch (System.Data.SqlClient.SqlException exc)
                    {
                        // For 2012 use this.
                        if (transaction.Connection != null)
                        {
                            m_Error = String.Format("Failed to roll back the add bottle monitor transaction - {0}", exc.ToString());
                        }
                    }
                }
            }
        }

        //==========RUN / SAMPLE QUERIES


        /// <summary>
        /// Method Name: CreateRun
        /// Description: Inserts one run with its samples to the tables
        /// </summary>
        /// <param name="run">The run information to add</param>
        /// <param name="cmd">The active SqlCommand which manages the active connection</param>
        /// <returns></returns>
        private bool CreateRun(Run run, SqlCommand cmd)
        {
            // Runs inside a transaction the caller has already set on cmd, and never commits or
            // rolls back itself. On the first failure it logs, sets m_Error and returns false,
            // leaving CreateSystemRun to roll back everything inserted so far. Inserts go run
            // first, then for each sample its row, its attributes and its history, because each
            // later row needs the ID returned by the one before it.
            string logText = "";
            try
            {
                // Every creation attempt is logged by name before any insert, so the tracking log
                // also shows attempts that are later rolled back.
                logText = string.Format("Name={0}", run.Name);
                SampleTrackingMgr.RecordEvent(logText);

                // Execute the Run insert command and obtain the scope identity.
                SQLEditor.BuildSqlCmdInsertRun(cmd, run, true);
                try
                {
                    // run.ID is overwritten with the new identity, and each sample below takes its
                    // RunInfo.ID from it.
                    run.ID = (Int32)(cmd.ExecuteScalar());
                }
                catch (Exception exc)
                {
                    m_Error = string.Format("Failed to insert run {0} - {1}", run.Name, exc.ToString());
                    logText = string.Format("CreateRun, Error: {0}", m_Error);
                    SampleTrackingMgr.RecordEvent(logText);
                    return false;
                }

                // Set the return object
                if (run.SampleList != null)
                {
                    // A null SampleList, like an empty one, creates the run with no samples.
                    foreach (Sample sample in run.SampleList)
                    {
                        // Samples without RunInfo get one from Helpers.AllocateRun so the run ID
                        // can be stored on them before the sample insert is built.
                        if (sample.RunInfo == null)
                        {
                            sample.RunInfo = Helpers.AllocateRun();
                        }
                        sample.RunInfo.ID = run.ID;

                        // Execute the Sample insert command and obtain the scope identity.
                        SQLEditor.BuildSqlCmdInsertSample(cmd, sample, true);
                        try
                        {
                            // sample.ID is needed next as the SampleID of every attribute row and
                            // for the history insert.
                            sample.ID = (Int32)(cmd.ExecuteScalar());
                        }
                        catch (Exception exc)
                        {
                            m_Error = string.Format("Failed to insert sample {0} - {1}", sample.Name, exc.ToString());
                            logText = string.Format("Error: {0}", m_Error);
                            SampleTrackingMgr.RecordEvent(logText);
                            return false;
                        }

                        // Execute the sample attributes insert commands
                        if (sample.Attributes != null)
                        {
                            foreach (SampleAttribute attr in sample.Attributes)
                            {
                                // An attribute without AttributeInfo fails the whole run, not just
                                // this sample. The check comes after the sample row is already
                                // inserted, so it depends on the caller's rollback.
                                if (attr.AttributeInfo == null)
                                {
                                    m_Error = string.Format("Failed to set the AssayAttribute member for sample {0} and attribute {1}. This member contains the attribute name FK.", sample.Name, attr.Value);
                                    logText = string.Format("Error: {0}", m_Error);
                                    SampleTrackingMgr.RecordEvent(logText);
                                    return false;
                                }

                                // Set the assay attribute
                                attr.SampleID = sample.ID;

                                // Add to the SQL database.
                                SQLEditor.BuildSqlCmdInsertSampleAttributes(cmd, attr, false);
                                // Attribute and history inserts are built with false and run with
                                // ExecuteNonQuery, so no identity is read back for them.
                                try
                                {
                                    cmd.ExecuteNonQuery();
                                }
                                catch (Exception exc)
                                {
                                    m_Error = string.Format("Failed to insert sample attribute {0} - {1}", attr.AttributeInfo.Name, exc.ToString());
                                    logText = string.Format("CreateBatch, Error: {0}", m_Error);
                                    SampleTrackingMgr.RecordEvent(logText);
                                    return false;
                                }
                            }
                        }

                        // Execute the AddSampleHistory insert command
                        SQLEditor.BuildSqlCmdInsertSampleHistory(cmd, sample, false);
                        // One history row is written per sample, after its attributes. It is built
                        // from the sample object, whose dates and CurrentStatusID CreateSystemRun
                        // set before the transaction began.
                        try
                        {
                            cmd.ExecuteNonQuery();
                        }
                        catch (Exception exc)
                        {
                            m_Error = string.Format("Failed to insert sample history {0} - {1}", sample.Name, exc.ToString());
                            logText = string.Format("CreateBatch, Error: {0}", m_Error);
                            SampleTrackingMgr.RecordEvent(logText);
                            return false;
                        }
                    }
                }

                // True only when the run and every sample, attribute and history insert succeeded;
                // the caller still has to commit.
                return true;
            }
            catch (Exception exc)
            {
                // Catches anything else thrown, such as a builder failure or a null sample in the
                // list, and reports it the same way as an insert failure.
                m_Error = string.Format("Failed to create run {0} - {1}", run.Name, exc.ToString());
                logText = string.Format("CreateRun, Error: {0}", m_Error);
                SampleTrackingMgr.RecordEvent(logText);
                return false;
            }
        }

        /// <summary>
        /// Creates the system run.
        /// </summary>
        /// <param name="cmd">The command.</param>
        /// <param name="run">The run.</param>
        /// <returns></returns>
        public Run CreateSystemRun(SqlCommand cmd, Run run)
        {
            // The existence check runs outside the try, so an exception from it is not caught
            // here. A duplicate run returns null before any transaction starts.
            if (ExistsSystemRun(cmd, run) == true)
            {
                m_Error = string.Format("Run {0} already exists.", run.Name);
                return null;
            }

            string logText = "";

            bool runTransactionRollback = false;
            int runStatusRegistered = -1;
            int sampleStatusRegistered = -1;
            SqlTransaction transaction = null;
            try
            {
                // Runs sent in one of the three service states keep that status; any other
                // incoming status is replaced by RunRegistered. For example, a run sent as
                // ServiceError is stored with the ServiceError ID, while a run sent with any other
                // value is stored as registered.
                if (run.Status != StatusClassType.ServicePending &&
                    run.Status != StatusClassType.ServiceComplete &&
                    run.Status != StatusClassType.ServiceError)
                {
                    runStatusRegistered = GetStatusIdByName(cmd, StatusClassType.RunRegistered);
                    run.StatusID = runStatusRegistered;
                }
                else
                {
                    runStatusRegistered = GetStatusIdByName(cmd, run.Status);
                    run.StatusID = runStatusRegistered;
                }

                // Only a named instrument is resolved. It is replaced by the stored instrument
                // with that name, and an unknown name aborts with null before the transaction. A
                // null or unnamed InstrumentInfo goes to the insert unchanged.
                if (run.InstrumentInfo != null && String.IsNullOrEmpty(run.InstrumentInfo.Name) == false)
                {
                    // Get the instrument from the from the table and update the instrument object for run.
                    run.InstrumentInfo = GetSystemInstrumentByName(cmd, run.InstrumentInfo.Name);
                    if (run.InstrumentInfo == null)
                    {
                        return null;
                    }

                    logText = string.Format("Run={0} WILL HAVE instrument name={1} inserted.", run.Name, run.InstrumentInfo.Name);
                    SampleTrackingMgr.RecordEvent(logText);
                }

                // Set the default datetimes (created and updated)
                run.CreatedDate = DateTime.Now;
                // UpdatedDate equals CreatedDate at creation, and each sample below copies the
                // same instant, so the run and its samples share one timestamp.
                run.UpdatedDate = run.CreatedDate;

                // Samples created at the same time so they match the runs: createdDate
                CodeSet tmp;
                // All per-sample lookups happen here, before BeginTransaction, so a failure
                // returns null with nothing written and nothing to roll back.
                if (run.SampleList != null)
                {
                    // Set the default sample status for sample registered=1
                    sampleStatusRegistered = GetStatusIdByName(cmd, StatusClassType.SampleRegistered);

                    // Add the Samples to the Run
                    foreach (Sample sample in run.SampleList)
                    {
                        sample.CreatedDate = run.CreatedDate;
                        sample.UpdatedDate = run.CreatedDate;
                        // All samples start with the SampleRegistered status ID, looked up once
                        // for the whole list.
                        sample.CurrentStatusID = sampleStatusRegistered;

                        // Set the scan type field on the sample DecodingStepsinfo
                        sample.ScanInfo = GetScanTypeByName(cmd, sample.ScanInfo.Type.ToString());
                        // ScanInfo is replaced by the stored scan type matching its Type name, and
                        // a miss logs the current m_Error and aborts. ScanInfo must be non-null on
                        // entry, because its Type is read first.
                        if (sample.ScanInfo == null)
                        {
                            SampleTrackingMgr.RecordEvent(m_Error);
                            return null;
                        }

                        // Set the codeset id field on the sample
                        tmp = GetSystemCodeSetByName(cmd, sample.CodeSetInfo.Name);
                        // Only the code set's ID is copied onto the sample's existing CodeSetInfo;
                        // the rest of that object stays as the caller sent it.
                        if (tmp == null)
                        {
                            return null;
                        }
                        sample.CodeSetInfo.ID = tmp.ID;
                    }
                }

                // Start the transaction
                transaction = cmd.Connection.BeginTransaction();
                // Must happen before CreateRun, which runs its inserts on cmd without touching the
                // transaction.
                cmd.Transaction = transaction;

                // Create the run
                if (CreateRun(run, cmd) == false)
                {
                    // CreateRun has already set m_Error and logged. The flag makes the finally
                    // block undo the run and any samples inserted before the failure.
                    runTransactionRollback = true;
                    return null;
                }

                // Commit
                transaction.Commit();
                // The run is read back by name after commit; a null from this read does not undo
                // the committed inserts.
                return GetSystemRunByName(cmd, run.Name, true);
            }
            catch (Exception exc)
            {
                // Also reached if Commit throws, in which case a rollback is attempted.
                m_Error = string.Format("Failed to insert run set {0} - {1}", run.Name, exc.ToString());
                runTransactionRollback = true;
                return null;
            }
            finally
            {
                if (runTransactionRollback && transaction != null)
                {
                    try
                    {
                        transaction.Rollback();
                    }
                    catch (System.Data.SqlClient.SqlException exc)
                    {
                        // For 2012 use this.
                        if (transaction.Connection != null)
                        {
                            m_Error = string.Format("Failed to roll back the insert run set transaction - {0}", exc.ToString());
                        }
                    }
                }
            }
        }
 
        /// <summary>
        /// Gets the Run Type value for the given Run Type Enumeration.
        /// </summary>
        /// <param name="runType">Enumeration of run types to retrieve</param>
        /// <param name="cmd">The active SqlCommand which manages the active connection</param>
        /// <returns>Primary key for the given run type from the database</returns>
        public int GetRunTypeValue(RunType runType, SqlCommand cmd)
        {
            ArrayList al = new ArrayList();
            SqlDataReader sqlReader = null;
            // The run type row must have exactly as many columns as SchemaTableRunTypes has names.
            int numberOfFields = Enum.GetNames(typeof(SchemaTableRunTypes)).Length;
            // -1 is returned on every error path, so callers test for it rather than catch
            // exceptions.
            int runTypeValue = -1;

            try
            {
                // Build the query.
                string cols = SQLEditor.BuildSelectForTable(SchemaTables.RunTypes);
                string table = SchemaTables.RunTypes.ToString();
                // The where clause compares the Name column with the enum member's name as text: a
                // member Foo gives Name='Foo'. The table's names must therefore match the RunType
                // member names.
                string clause = string.Format("{0}='{1}'", SchemaTableRunTypes.Name, runType);
                // SQLEditor assembles the SELECT from the column list, table name and clause; the
                // column list comes from BuildSelectForTable for the same table.
                string SQLCommand = SQLEditor.BuildSQLSelectStatement(cols, table, clause);

                // Obtain the query.
                cmd.CommandText = SQLCommand;
                sqlReader = cmd.ExecuteReader();

                if (!sqlReader.HasRows)
                {
                    m_Error = "No run type.";
                    return runTypeValue;
                }

                if (sqlReader.Read())
                {
                    if (sqlReader.FieldCount == 0)
                    {
                        m_Error = "Unable to get run type - no fields returned for run type record.";
                        return runTypeValue;
                    }
                    else if (sqlReader.FieldCount != numberOfFields)
                    {
                        m_Error = "Unable to get run type - invalid number of fields returned for run type record.";
                        return runTypeValue;
                    }

                    // The ID column is read by the enum member's name and unboxed to Int32, so it
                    // must be an int column. Only the first matching row is used, even if several
                    // share the name.
                    runTypeValue = (Int32)sqlReader[(SchemaTableRunTypes.RunTypeID).ToString()];
                    sqlReader.Close();
                }
                else
                {
                    m_Error = "Unable to get run type.";
                    return runTypeValue;
                }

                return runTypeValue;
            }
            catch (Exception exc)
            {
                m_Error = String.Format("Failed to get run type. {0}", exc.ToString());
                return runTypeValue;
            }
            finally
            {
                if (sqlReader != null)
                {
                    // Needed to make sure that the sqlReader is closed.
                    if (!(sqlReader.IsClosed))
                    {
                        sqlReader.Close();
                    }
                }
            }
        }

        /// <summary>
        /// Registers the system sample.
        /// </summary>
        /// <param name="cmd">The command.</param>
        /// <param name="sampleAdd">The sample add.</param>
        /// <returns></returns>
        public Sample RegisterSystemSample(SqlCommand cmd, Sample sampleAdd)
        {
            // Adds one sample to an existing run found by name. Status, code set and run are
            // resolved first without a transaction. The sample, its attributes and its history are
            // then inserted in one transaction, in the same order CreateRun uses. Unlike
            // CreateRun, each failure here sets the rollback flag itself, and the stored sample is
            // read back by ID after commit.
            string logText = "";

            bool runTransactionRollback = false;
            int sampleStatusRegistered = -1;
            SqlTransaction transaction = null;

            try
            {
                sampleStatusRegistered = GetStatusIdByName(cmd, StatusClassType.SampleRegistered);
                sampleAdd.CurrentStatusID = sampleStatusRegistered;

                // Get the codeset id field on the sample
                CodeSet ctmp = GetSystemCodeSetByName(cmd, sampleAdd.CodeSetInfo.Name);
                // An unknown code set name returns null before the transaction, without setting
                // m_Error here.
                if (ctmp == null)
                {
                    return null;
                }
                sampleAdd.CodeSetInfo.ID = ctmp.ID;

                // Get the run id field on the sample
                Run rtmp = GetSystemRunByName(cmd, sampleAdd.RunInfo.Name, false);
                // The run must already exist. Only its ID is taken from the stored record; the
                // sample's RunInfo object is otherwise kept as sent.
                if (rtmp == null)
                {
                    return null;
                }

                // Start the transaction
                transaction = cmd.Connection.BeginTransaction();
                cmd.Transaction = transaction;

                sampleAdd.RunInfo.ID = rtmp.ID;
                // The created and updated dates are the same instant at registration.
                sampleAdd.CreatedDate = DateTime.Now;
                sampleAdd.UpdatedDate = sampleAdd.CreatedDate;

                // Execute the Sample insert command and obtain the scope identity.
                SQLEditor.BuildSqlCmdInsertSample(cmd, sampleAdd, true);
                try
                {
                    // The new identity is needed as SampleID for the attribute rows and by the
                    // history insert.
                    sampleAdd.ID = (Int32)(cmd.ExecuteScalar());
                }
                catch (Exception exc)
                {
                    m_Error = string.Format("Failed to insert sample {0} - {1}", sampleAdd.Name, exc.ToString());
                    runTransactionRollback = true;
                    return null;
                }

                // Execute the sample attributes insert commands
                if (sampleAdd.Attributes != null)
                {
                    foreach (SampleAttribute attr in sampleAdd.Attributes)
                    {
                        // This case sets the rollback flag, because the sample row has already
                        // been inserted inside this transaction.
                        if (attr.AttributeInfo == null)
                        {
                            m_Error = string.Format("Failed to set the AssayAttribute member for sample {0} and attribute {1}. This member contains the attribute name FK.", sampleAdd.Name, attr.Value);
                            logText = string.Format("Error: {0}", m_Error);
                            SampleTrackingMgr.RecordEvent(logText);
                            runTransactionRollback = true;
                            return null;
                        }

                        // Set the assay attribute
                        attr.SampleID = sampleAdd.ID;

                        // Add to the SQL database.
                        SQLEditor.BuildSqlCmdInsertSampleAttributes(cmd, attr, false);
                        try
                        {
                            cmd.ExecuteNonQuery();
                        }
                        catch (Exception exc)
                        {
                            m_Error = string.Format("Failed to insert sample attribute {0} - {1}", attr.AttributeInfo.Name, exc.ToString());
                            runTransactionRollback = true;
                            return null;
                        }
                    }
                }

                // Execute the AddSampleHistory insert command
                SQLEditor.BuildSqlCmdInsertSampleHistory(cmd, sampleAdd, false);
                try
                {
                    cmd.ExecuteNonQuery();
                }
                catch (Exception exc)
                {
                    m_Error = string.Format("Failed to insert sample history {0} - {1}", sampleAdd.Name, exc.ToString());
                    runTransactionRollback = true;
                    return null;
                }

                // Commit
                transaction.Commit();
                // Read back by ID after commit; null from this read means the lookup failed, not
                // that the sample was undone.
                return GetSystemSampleById(cmd, sampleAdd.ID);
            }
            catch (Exception exc)
            {
                // Also catches a null CodeSetInfo or RunInfo on entry and Commit failures. When no
                // transaction has been started, nothing is rolled back.
                m_Error = string.Format("Failed to insert sample {0} - {1}", sampleAdd.Name, exc.ToString());
                runTransactionRollback = true;
                return null;
            }
            finally
            {
                if (runTransactionRollback && transaction != null)
                {
                    try
                    {
                        transaction.Rollback();
                    }
                    catch (System.Data.SqlClient.SqlException exc)
                    {
                        // For 2012 use this.
                        if (transaction.Connection != null)
                        {
                            m_Error = string.Format("Failed to roll back the insert sample transaction - {0}", exc.ToString());
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Systems the post hyb processing.
        /// </summary>
        /// <param name="cmd">The command.</param>
        /// <param name="instrument">The instrument.</param>
        /// <param name="run">The run.</param>
        /// <returns></returns>
        public bool SystemPostHybProcessing(SqlCommand cmd, Instrument instrument, Run run)
        {
            // Moves a registered run into PostHybProcessing. Before starting a transaction it
            // resolves the stored run, the consumable types, the three run consumables and each
            // sample's code set consumable. It then inserts the card consumable, updates the run
            // row, inserts new code set consumables, and updates each sample with a history row,
            // committing only if every step succeeds. Barcodes come from the client's run and IDs
            // from the database.
            string logText = "";
            Consumable c = null;
            // Get the run
            Run rtmp = GetSystemRunByName(cmd, run.Name, true);
            // This lookup is outside the try, so an exception from it, or from a null run
            // argument, is not caught by this method.
            if (rtmp == null)
            {
                return false;
            }

            // Make sure the status on this run is valid.
            if (rtmp.Status != StatusClassType.RunRegistered)
            {
                // Only a run still in RunRegistered may enter post-hyb processing. A second call
                // for the same run therefore fails once the first call has committed.
                m_Error = String.Format("Invalid post-hyb operation. Run is either complete, in progress, or not registered.");
                return false;
            }

            // Update the card barcode on the run (pass by client, it is not saved in the database or the file)
            rtmp.CardInfo.Barcode = run.CardInfo.Barcode;

            bool runTransactionRollback = false;
            string cols = "";
            string clause = "";
            string tables = "";
            string values = "";
            int statusSetId = -1;
            int statusPostHyb = -1;
            SqlTransaction transaction = null;
            try
            {
                // Get the various status id's
                statusPostHyb = GetStatusIdByName(cmd, StatusClassType.PostHybProcessing);
                // GetStatusIdByName signals a missing status with -1; the method stops here before
                // any write.
                if (statusPostHyb == -1)
                {
                    return false;
                }

                statusSetId = GetStatusIdByName(cmd, StatusClassType.PostHybProcessing);
                if (statusSetId == -1)
                {
                    return false;
                }

                // Get the consumable type for this operation (a card)
                rtmp.CardInfo.TypeInfo = GetSystemConsumableTypeByName(cmd, ConsumableClassType.Card);
                // The card takes the stored Card consumable type so that the card insert below
                // carries it. codesetType is kept for new code set consumables.
                if (rtmp.CardInfo.TypeInfo == null)
                {
                    return false;
                }

                // Codeset kit type
                ConsumableType codesetType = GetSystemConsumableTypeByName(cmd, ConsumableClassType.CodeSetKit);
                if (codesetType == null)
                {
                    return false;
                }

                // Get the run consumables from the client in one set.
                c = GetSystemConsumableByBarcode(cmd, run.CleaningInfo.Barcode, instrument);
                // Cleaning, elution and immobilization consumables are looked up by the client's
                // barcodes together with instrument, and each must be found. Only their IDs are
                // copied onto the stored run, and any miss returns false before the transaction.
                if (c == null)
                {
                    return false;
                }
                rtmp.CleaningInfo.ID = c.ID;
                c = GetSystemConsumableByBarcode(cmd, run.ElutionInfo.Barcode, instrument);
                if (c == null)
                {
                    return false;
                }
                rtmp.ElutionInfo.ID = c.ID;
                c = GetSystemConsumableByBarcode(cmd, run.ImmobilizationInfo.Barcode, instrument);
                if (c == null)
                {
                    return false;
                }
                rtmp.ImmobilizationInfo.ID = c.ID;

                // Now handle the codesets since they can be be a mix of new and-or existing.
                Consumable codesetConsumable = null;
                // Each client sample ends in one of three states: null code set, a stored
                // consumable found by barcode, or a new consumable marked with ID -1 and the
                // CodeSetKit type for insertion later. A null SampleList throws and returns false
                // from the catch.
                foreach (Sample s in run.SampleList)
                {
                    // If the barcode is empty,then an existing set was used. (the gui)
                    if (s.CodesetConsumble == null || String.IsNullOrEmpty(s.CodesetConsumble.Barcode))
                    {
                        s.CodesetConsumble = null;
                    }
                    else
                    {
                        codesetConsumable = GetSystemConsumableByBarcode(cmd, s.CodesetConsumble.Barcode, instrument);
                        if (codesetConsumable != null)
                        {
                            s.CodesetConsumble = codesetConsumable;
                        }
                        else
                        {
                            // The codeset consumble is a new one - just use the barcode.
                            s.CodesetConsumble.TypeInfo = codesetType;
                            // -1 is the marker the insert loop below tests for. Every sample with
                            // an unknown barcode gets it, even when several share one barcode,
                            // because nothing has been inserted yet.
                            s.CodesetConsumble.ID = -1;
                        }
                    }
                }

                // Start the transaction
                transaction = cmd.Connection.BeginTransaction();
                cmd.Transaction = transaction;

                // Insert the card consumable into the database
                rtmp.CardInfo.InstrumentInfo = instrument;
                // The card is inserted as a new consumable tied to this instrument each time this
                // method runs; its barcode was copied from the client run above.
                SQLEditor.BuildSqlCmdInsertConsumable(cmd, rtmp.CardInfo, true);
                try
                {
                    rtmp.CardInfo.ID = (Int32)(cmd.ExecuteScalar());
                }
                catch (Exception exc)
                {
                    m_Error = string.Format("Failed to insert card consumable {0} - {1}", rtmp.CardInfo.Barcode, exc.ToString());
                    runTransactionRollback = true;
                    return false;
                }
                logText = string.Format("Inserted card barcode={0} for run={1}", rtmp.CardInfo.Barcode, run.Name);
                SampleTrackingMgr.RecordEvent(logText);

                // Update the run
                rtmp.UpdatedDate = DateTime.Now;
                // The run gets the PostHybProcessing status and a fresh UpdatedDate, which goes
                // into the SQL text as a local-time literal formatted yyyy-MM-dd HH:mm:ss.
                rtmp.StatusID = statusPostHyb;
                tables = string.Format("{0}", SchemaTables.Runs);

                // Update the run using the client consumable info    
                clause = string.Format("{0}={1}, {2}='{3}', {4}={5}, {6}={7}, {8}={9}, {10}={11}, {12}={13}",
                    SchemaTableRuns.StatusTypeID, rtmp.StatusID,
                    SchemaTableRuns.UpdatedDate, rtmp.UpdatedDate.ToString("yyyy-MM-dd HH:mm:ss"),
                    SchemaTableRuns.CardConsumableID, rtmp.CardInfo.ID,
                    SchemaTableRuns.InstrumentID, instrument.ID,
                    SchemaTableRuns.CleaningConsumableID, rtmp.CleaningInfo.ID,
                    SchemaTableRuns.ElutionConsumableID, rtmp.ElutionInfo.ID,
                    SchemaTableRuns.ImmobilizationConsumableID, rtmp.ImmobilizationInfo.ID
                    );

                // The update targets the stored run's ID and sets status, date, card, instrument
                // and the three consumable IDs in one statement. For example, with status ID 5 and
                // card ID 42 the clause begins StatusTypeID=5, UpdatedDate='...',
                // CardConsumableID=42.
                cols = string.Format("{0}={1}", SchemaTableRuns.RunID, rtmp.ID);
                logText = SQLEditor.BuildSQLUpdateStatement(tables, clause, cols);
                // Clears any parameters the shared command may still hold from the card insert, so
                // the literal UPDATE text runs without them.
                cmd.Parameters.Clear();
                cmd.CommandText = logText;
                try
                {
                    cmd.ExecuteNonQuery();
                }
                catch (Exception exc)
                {
                    m_Error = string.Format("Failed to update run {0} - {1}", rtmp.Name, exc.ToString());
                    runTransactionRollback = true;
                    return false;
                }

                // Update the codeset consumables and the sample using the client consumable data. If a consumable was added, then
                // use a Dictionary which maintains the barcode and new consumable id in case samples use the same barcode.
                string codesetKey = null; // string
                {
                    // Initialize the dictionary
                    Dictionary<string, int> barcodeidMap = new Dictionary<string, int>();

                    // barcodeidMap makes each new code set barcode be inserted once per call. With
                    // three samples carrying new barcodes A, A and B, the first A sample inserts
                    // and records its ID, the second takes that ID from the map, and B inserts
                    // once: two inserts in total.
                    foreach (Sample sample in run.SampleList)
                    {
                        if (sample.CodesetConsumble != null)
                        {
                            // Samples whose code set was found by barcode already hold the stored
                            // ID and skip insertion.
                            if (sample.CodesetConsumble.ID == -1)
                            {
                                // New consumable for this Sample. Test if we have added the consumable to the table - if so, then get the id from the dictionary BarcodeIDMap.
                                codesetKey = sample.CodesetConsumble.Barcode;

                                if (barcodeidMap.ContainsKey(codesetKey))
                                {
                                    sample.CodesetConsumble.ID = barcodeidMap[codesetKey];
                                }
                                else
                                {
                                    // Add the new consumable to the database and add it to the dictionary
                                    sample.CodesetConsumble.InstrumentInfo = instrument;
                                    SQLEditor.BuildSqlCmdInsertConsumable(cmd, sample.CodesetConsumble, true);
                                    try
                                    {
                                        sample.CodesetConsumble.ID = (Int32)(cmd.ExecuteScalar());
                                        // The map entry is added only after a successful insert,
                                        // so a failed insert never leaves a barcode mapped.
                                        barcodeidMap.Add(codesetKey, sample.CodesetConsumble.ID);
                                    }
                                    catch (Exception exc)
                                    {
                                        m_Error = string.Format("Failed to insert codeset consumable {0} - {1}", codesetKey, exc.ToString());
                                        runTransactionRollback = true;
                                        return false;
                                    }
                                }
                            }
                        }

                        // Set the run values
                        sample.UpdatedDate = DateTime.Now;
                        // Every client sample gets the post-hyb status and a fresh date. Its code
                        // set column is set to NULL when no code set consumable applies; otherwise
                        // it gets the found or newly inserted ID.
                        tables = string.Format("{0}", SchemaTables.Samples);
                        if (sample.CodesetConsumble == null)
                        {
                            clause = string.Format("{0}={1}, {2}='{3}', {4}=NULL",
                                SchemaTableSamples.CurrentStatusTypeID, statusSetId,
                                SchemaTableSamples.UpdatedDate, sample.UpdatedDate.ToString("yyyy-MM-dd HH:mm:ss"),
                                SchemaTableSamples.CodeSetConsumableID
                                );
                        }
                        else
                        {
                            clause = string.Format("{0}={1}, {2}='{3}', {4}={5}",
                                SchemaTableSamples.CurrentStatusTypeID, statusSetId,
                                SchemaTableSamples.UpdatedDate, sample.UpdatedDate.ToString("yyyy-MM-dd HH:mm:ss"),
                                SchemaTableSamples.CodeSetConsumableID, sample.CodesetConsumble.ID
                                );
                        }

                        // Rows are matched by the client's sample IDs, so the client must send the
                        // IDs of stored samples.
                        cols = string.Format("{0}={1}", SchemaTableSamples.SampleID, sample.ID);
                        logText = SQLEditor.BuildSQLUpdateStatement(tables, clause, cols);
                        cmd.CommandText = logText;
                        try
                        {
                            cmd.ExecuteNonQuery();
                        }
                        catch (Exception exc)
                        {
                            m_Error = string.Format("Failed to update sample {0} - {1}", sample.Name, exc.ToString());
                            runTransactionRollback = true;
                            return false;
                        }

                        // Update the sample with the current consumables
                        sample.CurrentStatusID = statusSetId;
                        // The history row is built from this sample object, so its status and
                        // CreatedDate are set to the post-hyb values before the insert.
                        sample.CreatedDate = DateTime.Now;

                        SQLEditor.BuildSqlCmdInsertSampleHistory(cmd, sample, false);
                        try
                        {
                            cmd.ExecuteNonQuery();
                        }
                        catch (Exception exc)
                        {
                            m_Error = string.Format("Failed to insert sample history {0} - {1}", sample.Name, exc.ToString());
                            runTransactionRollback = true;
                            return false;
                        }
                    }

                    // Commit
                    transaction.Commit();
                    // Reached only after every sample has been updated and given a history row;
                    // the commit covers the card, the run, the code sets and all samples together.
                    return true;
                }
            }
            catch (Exception exc)
            {
                // rtmp is non-null here, because a failed run lookup returned before the try.
                m_Error = string.Format("Failed to insert post hyb process for {0} - {1}", rtmp.Name, exc.ToString());
                runTransactionRollback = true;
                return false;
            }
            finally
            {
                if (runTransactionRollback && transaction != null)
                {
                    try
                    {
                        transaction.Rollback();
                    }
                    catch (System.Data.SqlClient.SqlException exc)
                    {
                        // For 2012 use this.
                        if (transaction.Connection != null)
                        {
                            m_Error = string.Format("Failed to roll back the post hyb transaction - {0}", exc.ToString());
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Services the run update.
        /// </summary>
        /// <param name="cmd">The command.</param>
        /// <param name="run">The run.</param>
        /// <param name="serviceRunStatus">The service run status.</param>
        /// <returns></returns>
        public bool ServiceRunUpdate(SqlCommand cmd, Run run, StatusClassType serviceRunStatus)
        {
            // Puts an existing run into the given service status and clears its card, instrument,
            // cleaning, elution and immobilization references in one UPDATE; sample rows are not
            // changed. Each step is written to SampleTrackingMgr, including the transaction begin
            // and commit.
            string logText = "";
            bool runTransactionRollback = false;
            string where = "";
            string cols = "";
            string tables = "";
            string clause = "";
            int runStatus = -1;
            SqlTransaction transaction = null;

            try
            {
                // Get the run and ID's
                Run rtmp = GetSystemRunByName(cmd, run.Name, false);
                // Lookup failures are logged with m_Error as it stands after the lookup, and
                // return false before any transaction.
                if (rtmp == null)
                {
                    logText = string.Format("GetSystemRunByName, {0}", m_Error);
                    SampleTrackingMgr.RecordEvent(logText);
                    return false;
                }

                // Any StatusClassType is accepted; the only check is that the status exists in the
                // database.
                runStatus = GetStatusIdByName(cmd, serviceRunStatus);
                if (runStatus == -1)
                {
                    logText = string.Format("GetStatusIdByName, {0}", m_Error);
                    SampleTrackingMgr.RecordEvent(logText);
                    return false;
                }

                // Start the transaction
                logText = string.Format("BeginTransaction, Enter");
                SampleTrackingMgr.RecordEvent(logText);
                transaction = cmd.Connection.BeginTransaction();
                cmd.Transaction = transaction;

                // Update the run with new status and run status as well as zero out the consumables
                rtmp.UpdatedDate = DateTime.Now;
                rtmp.StatusID = runStatus;
                tables = string.Format("{0}", SchemaTables.Runs);

                // Update the run using the consumable info    
                clause = string.Format("{0}={1}, {2}='{3}', {4}=NULL, {5}=NULL, {6}=NULL, {7}=NULL, {8}=NULL",
                    SchemaTableRuns.StatusTypeID, rtmp.StatusID,
                    SchemaTableRuns.UpdatedDate, rtmp.UpdatedDate.ToString("yyyy-MM-dd HH:mm:ss"),
                    SchemaTableRuns.CardConsumableID,
                    SchemaTableRuns.InstrumentID,
                    SchemaTableRuns.CleaningConsumableID,
                    SchemaTableRuns.ElutionConsumableID,
                    SchemaTableRuns.ImmobilizationConsumableID
                );

                // The five consumable and instrument columns are written as SQL NULL, clearing the
                // links that SystemPostHybProcessing sets. Only the row with the stored run's ID
                // is updated.
                cols = string.Format("{0}={1}", SchemaTableRuns.RunID, rtmp.ID);
                where = SQLEditor.BuildSQLUpdateStatement(tables, clause, cols);
                cmd.CommandText = where;
                try
                {
                    cmd.ExecuteNonQuery();
                }
                catch (Exception exc)
                {
                    m_Error = string.Format("Failed to update run set {0} - {1}", rtmp.Name, exc.ToString());
                    logText = string.Format("ServiceRunUpdate, {0}", m_Error);
                    SampleTrackingMgr.RecordEvent(logText);
                    runTransactionRollback = true;
                    return false;
                }

                // The Fail text is logged only if no transaction object exists at this point; the
                // method returns true either way.
                if (transaction != null)
                {
                    // Commit
                    transaction.Commit();
                    logText = string.Format("CommitTransation, Pass");
                }
                else
                {
                    logText = string.Format("CommitTransation, Fail");
                }
                SampleTrackingMgr.RecordEvent(logText);
                return true;
            }
            catch (Exception exc)
            {
                // Uses the caller's run name because the stored run may not have been found when
                // the exception was thrown.
                m_Error = string.Format("Exception, Failed to set service run status for {0} - {1}", run.Name, exc.ToString());
                SampleTrackingMgr.RecordEvent(m_Error);
                runTransactionRollback = true;
                return false;
            }
            finally
            {
                if (runTransactionRollback && transaction != null)
                {
                    try
                    {
                        transaction.Rollback();
                    }
                    catch (System.Data.SqlClient.SqlException exc)
                    {
                        // For 2012 use this.
                        if (transaction.Connection != null)
                        {
                            // Besides setting m_Error, the rollback failure is also written to the
                            // tracking log here.
                            m_Error = string.Format("Exception, Failed to roll back the service run transaction - {0}", exc.ToString());
                            SampleTrackingMgr.RecordEvent(m_Error);
                        }
                    }
                }
            }
        }

    };
};
