/*
 * Moves runs and samples between status rows in the database and stores file bytes through SQL
 * Server FILESTREAM, all through one SqlCommand that the caller supplies. Each write method does
 * its lookups first: the stored run or sample, the status IDs and the file types. Only then does
 * it open a local transaction on the command's connection, set it on the command, and run a chain
 * of UPDATE, INSERT and DELETE statements, most of them built by SQLEditor. On a failed step the
 * method sets a rollback flag and returns; the finally block sees the flag and rolls the
 * transaction back. Failures show up as false, -1 or null, with the reason left in the shared
 * m_Error field; the run-level methods also send their messages to SampleTrackingMgr.RecordEvent.
 * The command's CommandText and Transaction are overwritten step by step, so each statement must
 * be fully built before it runs.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Data.SqlTypes;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Linq;

namespace TalviTo.Gen3.Database
{
    public partial class SystemProcessData
    {
        /// <summary>
        /// Make post hyb process obsolete for run and sample status.
        /// </summary>
        /// <param name="cmd">Sql command</param>
        /// <param name="run">Post hyb update status for run</param>
        /// <returns>True if process was completed</returns>
        public bool SystemPostHybUpdate(SqlCommand cmd, Run run, StatusClassType postHybStatus)
        {
            // Holds the text of the next SampleTrackingMgr.RecordEvent entry; it is reused for
            // every message this method logs.
            string txt = "";
            // Set by every failure path that can occur after the transaction exists; the finally
            // block rolls back only when this flag is true and a transaction was started, so
            // returns before BeginTransaction leave nothing to undo.
            bool rollback = false;
            string sqlCmd = "";
            string colNameValue = "";
            string whereClause = "";
            string tableName = "";
            // -1 is the value checked below as the failure result of GetStatusIdByName.
            int statusID = -1;
            // Kept apart from statusID because a RunRegistered request gives the samples the
            // SampleRegistered status instead of the run's status.
            int statusSampleID = -1;
            // Stays null until BeginTransaction; the commit and rollback code both test it for
            // null.
            SqlTransaction transaction = null;
            StatusClassType statusClassType = postHybStatus;

            try
            {
                // Logs the requested run name on entry so the later step messages can be tied to a
                // run.
                txt = String.Format("Name={0}", run.Name);
                SampleTrackingMgr.RecordEvent(txt);
  

                //
                // Get the system run.
                //
                Run runStored = GetSystemRunByName(cmd, run.Name, true);

                // The run is reloaded by name rather than taken from the argument, so its ID and
                // CardInfo come from the stored record; on failure the logged text is whatever
                // m_Error holds after the lookup.
                if (runStored == null)
                {
                    txt = String.Format("GetSystemRunByName, {0}", m_Error);
                    SampleTrackingMgr.RecordEvent(txt);
                    return false;
                }

                //
                // Load samples for the batch.
                //
                runStored.SampleList = GetSystemSamplesByRunName(cmd, run.Name, true);

                // Only null aborts here; an empty sample list passes, and the run is then updated
                // while the sample loops below do nothing.
                if (runStored.SampleList == null)
                {
                    txt = String.Format("GetSystemSamplesByBatchName, {0}", m_Error);
                    SampleTrackingMgr.RecordEvent(txt);
                    return false;
                }

                //
                // Get the status ID.
                //
                statusID = GetStatusIdByName(cmd, statusClassType);

                // The status is resolved before any transaction exists, so an unknown status name
                // ends the call with nothing written.
                if (statusID == -1)
                {
                    txt = String.Format("GetStatusIdByName, {0}", m_Error);
                    SampleTrackingMgr.RecordEvent(txt);
                    return false;
                }

                // By default the samples get the same status ID as the run.
                statusSampleID = statusID;

                // Example: for RunRegistered, statusID is the ID of RunRegistered and
                // statusSampleID becomes the ID of SampleRegistered; for any other status both
                // values stay equal.
                if (statusClassType == StatusClassType.RunRegistered)
                {
                    //
                    // Get the status ID.
                    //
                    statusSampleID = GetStatusIdByName(cmd, StatusClassType.SampleRegistered);

                    // A missing SampleRegistered row also aborts before the transaction starts.
                    if (statusSampleID == -1)
                    {
                        txt = String.Format("GetStatusIdByName, {0}", m_Error);
                        SampleTrackingMgr.RecordEvent(txt);
                        return false;
                    }
                }

                //
                // Start the transaction.
                //
                txt = String.Format("BeginTransaction, Enter");
                // Logs that the transaction is about to open, so a failure inside BeginTransaction
                // can be placed in the event log.
                SampleTrackingMgr.RecordEvent(txt);

                // BeginTransaction needs the connection to be open already, and ADO.NET rejects
                // commands on a connection with a pending local transaction unless the command's
                // Transaction is set, so the next line is required.
                transaction = cmd.Connection.BeginTransaction();
                cmd.Transaction = transaction;

                // For any status other than RunRegistered, only the run's status and update time
                // change.
                if (statusClassType != StatusClassType.RunRegistered)
                {
                    //
                    // Update the run.
                    //
                    runStored.UpdatedDate = DateTime.Now;
                    // The in-memory stored run is changed first so that the SQL text below is
                    // built from the same values it now holds.
                    runStored.StatusID = statusID;

                    tableName = String.Format("{0}", SchemaTables.Runs);
                    // The timestamp is formatted as yyyy-MM-dd HH:mm:ss and written as a quoted
                    // literal, so fractional seconds are dropped.
                    colNameValue = String.Format("{0}={1}, {2}='{3}'",
                        SchemaTableRuns.StatusTypeID, runStored.StatusID,
                        SchemaTableRuns.UpdatedDate, runStored.UpdatedDate.ToString("yyyy-MM-dd HH:mm:ss"));
                    whereClause = String.Format("{0}={1}",
                        SchemaTableRuns.RunID, runStored.ID);

                    // The table name, assignment list and condition built above are passed to
                    // SQLEditor, which returns the statement text placed on the command.
                    sqlCmd = SQLEditor.BuildSQLUpdateStatement(tableName, colNameValue, whereClause);
                    cmd.CommandText = sqlCmd;

                    try
                    {
                        // A failure here sets rollback and returns false; the return runs the
                        // finally block, which ends the transaction.
                        cmd.ExecuteNonQuery();
                    }
                    catch (Exception e)
                    {
                        m_Error = String.Format("Failed to update run set {0} - {1}",
                            runStored.Name, e.ToString());
                        txt = String.Format("UpdateSampleBatch, {0}", m_Error);
                        SampleTrackingMgr.RecordEvent(txt);
                        rollback = true;
                        return false;
                    }
                }
                else
                {
                    //
                    // Update the run.
                    //
                    runStored.UpdatedDate = DateTime.Now;
                    // The registered case writes the same status and time, and also clears the
                    // run's links to the card, the instrument and three other consumables.
                    runStored.StatusID = statusID;

                    tableName = String.Format("{0}", SchemaTables.Runs);
                    // Setting these five columns to NULL detaches the run from the hardware and
                    // consumables it was given.
                    colNameValue = String.Format("{0}={1}, {2}='{3}', {4}=NULL, {5}=NULL, {6}=NULL, {7}=NULL, {8}=NULL",
                        SchemaTableRuns.StatusTypeID, runStored.StatusID,
                        SchemaTableRuns.UpdatedDate, runStored.UpdatedDate.ToString("yyyy-MM-dd HH:mm:ss"),
                        SchemaTableRuns.CardConsumableID,
                        SchemaTableRuns.InstrumentID,
                        SchemaTableRuns.CleaningConsumableID,
                        SchemaTableRuns.ElutionConsumableID,
                        SchemaTableRuns.ImmobilizationConsumableID);
                    whereClause = String.Format("{0}={1}",
                        SchemaTableRuns.RunID, runStored.ID);

                    sqlCmd = SQLEditor.BuildSQLUpdateStatement(tableName, colNameValue, whereClause);
                    cmd.CommandText = sqlCmd;

                    try
                    {
                        cmd.ExecuteNonQuery();
                    }
                    catch (Exception e)
                    {
                        m_Error = String.Format("Failed to update run set {0} - {1}",
                            runStored.Name, e.ToString());
                        txt = String.Format("UpdateRun, {0}", m_Error);
                        SampleTrackingMgr.RecordEvent(txt);
                        rollback = true;
                        return false;
                    }

                    //
                    // Delete the cartridge.
                    //
                    sqlCmd = String.Format("DELETE FROM {0} ",
                        SchemaTables.Consumables);
                    // The consumable ID comes from the stored run's CardInfo loaded at the start,
                    // not from the caller's run; the run row above has already been updated, so
                    // its card column is NULL by the time this row is removed.
                    sqlCmd += String.Format("WHERE {0} = {1} ",
                        SchemaTableConsumables.ConsumableID, runStored.CardInfo.ID);

                    cmd.CommandText = sqlCmd;

                    try
                    {
                        cmd.ExecuteNonQuery();
                    }
                    catch (Exception e)
                    {
                        // The message names the card by barcode while the delete itself matched on
                        // the consumable ID.
                        m_Error = String.Format("Failed to delete card consumable {0} - {1}", 
                            runStored.CardInfo.Barcode, e.ToString());
                        txt = String.Format("DeleteCardConsumable, {0}", m_Error);
                        SampleTrackingMgr.RecordEvent(txt);
                        rollback = true;
                        return false;
                    }
                }

                if (statusClassType != StatusClassType.RunRegistered)
                {
                    // Both branches below issue the same update and history insert for each
                    // sample; what differs between the two cases is the statusSampleID chosen
                    // earlier.
                    txt = String.Format("SystemPostHybUpdate, Enter Status={0}", postHybStatus);
                    SampleTrackingMgr.RecordEvent(txt);

                    //
                    // Update the samples.
                    //
                    foreach (Sample sample in runStored.SampleList)
                    {
                        //
                        // Update the sample.
                        //
                        sample.UpdatedDate = DateTime.Now;
                        // The sample object is changed in memory before its UPDATE text is
                        // formatted from it.
                        sample.CurrentStatusID = statusSampleID;

                        tableName = String.Format("{0}", SchemaTables.Samples);
                        colNameValue = String.Format("{0}={1}, {2}='{3}'",
                            SchemaTableSamples.CurrentStatusTypeID, sample.CurrentStatusID,
                            SchemaTableSamples.UpdatedDate, sample.UpdatedDate.ToString("yyyy-MM-dd HH:mm:ss"));
                        whereClause = String.Format("{0}={1}",
                            SchemaTableSamples.SampleID, sample.ID);

                        sqlCmd = SQLEditor.BuildSQLUpdateStatement(tableName, colNameValue, whereClause);
                        cmd.CommandText = sqlCmd;

                        try
                        {
                            cmd.ExecuteNonQuery();
                        }
                        catch (Exception e)
                        {
                            m_Error = String.Format("Failed to update sample {0} - {1}", 
                                sample.Name, e.ToString());
                            txt = String.Format("UpdateSample, {0}", m_Error);
                            SampleTrackingMgr.RecordEvent(txt);
                            rollback = true;
                            return false;
                        }

                        //
                        // Insert the sample history.
                        //
                        sample.CurrentStatusID = statusSampleID;
                        // The history row's creation time reuses the sample's UpdatedDate, so the
                        // history entry and the sample row carry the same timestamp.
                        sample.CreatedDate = sample.UpdatedDate;
                        // The user comes from the caller's run, not the stored one, so the history
                        // records the user who asked for this update.
                        sample.UserInfo.ID = run.UserInfo.ID;

                        // SQLEditor prepares the insert on the shared command itself, replacing
                        // the UPDATE text that ran just before.
                        SQLEditor.BuildSqlCmdInsertSampleHistory(cmd, sample, false);

                        try
                        {
                            // Each sample produces two statements inside the one transaction.
                            // Example: with three samples, if the second sample's history insert
                            // fails, the run update, both rows of the first sample and the second
                            // sample's update are all rolled back.
                            cmd.ExecuteNonQuery();
                        }
                        catch (Exception e)
                        {
                            m_Error = String.Format("Failed to update sample history {0} - {1}", 
                                sample.Name, e.ToString());
                            txt = String.Format("UpdateSampleHistory, {0}", m_Error);
                            SampleTrackingMgr.RecordEvent(txt);
                            rollback = true;
                            return false;
                        }
                    }
                }
                else
                {
                    // This branch takes the RunRegistered path, where every sample receives the
                    // SampleRegistered status ID.
                    txt = String.Format("SystemPostHybUpdate, Enter Status={0}", postHybStatus);
                    SampleTrackingMgr.RecordEvent(txt);

                    //
                    // Update the samples.
                    //
                    foreach (Sample sample in runStored.SampleList)
                    {
                        //
                        // Update the sample.
                        //
                        sample.UpdatedDate = DateTime.Now;
                        sample.CurrentStatusID = statusSampleID;

                        tableName = String.Format("{0}", SchemaTables.Samples);
                        colNameValue = String.Format("{0}={1}, {2}='{3}'",
                            SchemaTableSamples.CurrentStatusTypeID, sample.CurrentStatusID,
                            SchemaTableSamples.UpdatedDate, sample.UpdatedDate.ToString("yyyy-MM-dd HH:mm:ss"));
                        whereClause = String.Format("{0}={1}",
                            SchemaTableSamples.SampleID, sample.ID);

                        sqlCmd = SQLEditor.BuildSQLUpdateStatement(tableName, colNameValue, whereClause);
                        cmd.CommandText = sqlCmd;

                        try
                        {
                            cmd.ExecuteNonQuery();
                        }
                        catch (Exception e)
                        {
                            m_Error = String.Format("Failed to update sample {0} - {1}",
                                sample.Name, e.ToString());
                            txt = String.Format("UpdateSample, {0}", m_Error);
                            SampleTrackingMgr.RecordEvent(txt);
                            rollback = true;
                            return false;
                        }

                        //
                        // Insert the sample history.
                        //
                        sample.CurrentStatusID = statusSampleID;
                        // As in the other branch, the history timestamp equals the sample's
                        // UpdatedDate and the user is taken from the caller's run.
                        sample.CreatedDate = sample.UpdatedDate;
                        sample.UserInfo.ID = run.UserInfo.ID;

                        SQLEditor.BuildSqlCmdInsertSampleHistory(cmd, sample, false);

                        try
                        {
                            cmd.ExecuteNonQuery();
                        }
                        catch (Exception e)
                        {
                            m_Error = String.Format("Failed to update sample history {0} - {1}",
                                sample.Name, e.ToString());
                            txt = String.Format("UpdateSampleHistory, {0}", m_Error);
                            SampleTrackingMgr.RecordEvent(txt);
                            rollback = true;
                            return false;
                        }
                    }
                }

                //
                // Commit the transaction.
                //
                if (transaction != null)
                {
                    // The commit makes the run change, any consumable deletion and every sample
                    // row visible together.
                    transaction.Commit();
                    txt = String.Format("CommitTransation, Pass");
                }
                else
                {
                    txt = String.Format("CommitTransation, Fail");
                }
                SampleTrackingMgr.RecordEvent(txt);

                // true is returned only after the commit call has completed without an exception.
                return true;
            }
            catch (Exception e)
            {
                // Catches exceptions outside the per-step handlers, such as those from the
                // lookups, BeginTransaction or Commit; the flag lets finally undo any open
                // transaction.
                m_Error = String.Format("Exception, Failed to insert post hyb update status for {0} - {1}",
                    run.Name, e.ToString());
                SampleTrackingMgr.RecordEvent(m_Error);
                rollback = true;
                return false;
            }
            finally
            {
                // The finally block runs on every return, including success; on success rollback
                // is false, so committed work is left alone.
                if (rollback && transaction != null)
                {
                    try
                    {
                        // A rollback can itself throw a SqlException; it is caught here so the
                        // finally block does not replace the method's return value with an
                        // exception.
                        transaction.Rollback();
                    }
                    catch (SqlException e)
                    {
                        // Once a SqlTransaction has completed, its Connection property is null, so
                        // the rollback failure is logged only while the transaction is still tied
                        // to a connection.
                        if (transaction.Connection != null)
                        {
                            m_Error = String.Format("Exception, Failed to roll back the post hyb transaction - {0}", e.ToString());
                            SampleTrackingMgr.RecordEvent(m_Error);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Counts the scan outcomes (ScanComplete, ScanError, ScanAbort) in the history of the
        /// sample with the given name on the given cartridge barcode; returns -1 when a lookup
        /// fails or throws, and 0 both when no sample has that name and when the sample has no scan
        /// results.
        /// </summary>
        public int GetSystemSampleCartridgeScanCount(SqlCommand cmd, string barcode, string sample)
        {
            int count = 0;
            try
            {
                // Every sample linked to the cartridge barcode is fetched, and the matching name
                // is then found in memory.
                Sample[] samples = GetSystemSamplesByCardBarcode(cmd, barcode);

                if (samples == null)
                {
                    return -1;
                }

                foreach (Sample sam in samples)
                {
                    // The name match uses string ==, which is ordinal and case-sensitive.
                    if (sam.Name == sample)
                    {
                        SampleHistory[] sampleHistories = GetSystemSampleHistory(cmd, sam,
                            StatusClassType.None);

                        // A failed history lookup for the matched sample makes the whole count -1
                        // rather than 0.
                        if (sampleHistories == null)
                        {
                            return -1;
                        }

                        foreach (SampleHistory sampleHistory in sampleHistories)
                        {
                            // Example: a history of ScanProcessing, ScanComplete, ScanProcessing,
                            // ScanError gives a count of 2; other statuses are not counted.
                            if ((sampleHistory.Status == StatusClassType.ScanComplete) ||
                                (sampleHistory.Status == StatusClassType.ScanError) ||
                                (sampleHistory.Status == StatusClassType.ScanAbort))
                            {
                                count += 1;
                            }
                        }

                        // Stops at the first sample with a matching name, so any later sample on
                        // the same cartridge with that name is ignored.
                        break;
                    }
                }

                return count;
            }
            catch (Exception e)
            {
                // The error is stored in m_Error only; nothing is sent to the event log here.
                m_Error = String.Format("Failed to get sample cartridge scan count - {0}", e.ToString());
                return -1;
            }
        }
        
        /// <summary>
        /// Make scan process obsolete for sample
        /// </summary>
        /// <param name="cmd">Sql command</param>
        /// <param name="instrument">Instrument</param>
        /// <param name="sample">Scan process update status for sample</param>
        /// <returns>True if process was completed</returns>
        public bool SystemScanProcessing(SqlCommand cmd, Instrument instrument, Sample sample)
        {
            // Puts a sample into ScanProcessing: it checks the stored status, then in one
            // transaction updates the sample row and adds a history row. A missing sample or a
            // disallowed current state returns false with the reason in m_Error.
            bool rollback = false;
            string sqlCmd = "";
            string colNameValue = "";
            string whereClause = "";
            string tableName = "";
            int statusID = -1;
            SqlTransaction transaction = null;

            try
            {
                //
                // Get the sample.
                //
                Sample samp = GetSystemSampleById(cmd, sample.ID);

                // The status check uses the stored sample reloaded by ID, not the caller's copy,
                // so it reflects what the database holds.
                if (samp == null)
                {
                    m_Error = String.Format("Sample {0} with ID {1} does not exist.", sample.Name, sample.ID);
                    return false;
                }

                // Four stored states block a scan: SampleRegistered, PostHybProcessing,
                // PostHybError and ScanProcessing, the last of which stops a second scan from
                // starting on the same sample; any other status, such as ScanComplete, lets the
                // scan proceed.
                if (samp.CurrentStatus == StatusClassType.SampleRegistered)
                {
                    m_Error = String.Format("Sample is currently waiting for post hyb process.");
                    return false;
                }
                else if (samp.CurrentStatus == StatusClassType.PostHybProcessing)
                {
                    m_Error = String.Format("Sample is currently in post hyb processing state.");
                    return false;
                }
                else if (samp.CurrentStatus == StatusClassType.PostHybError)
                {
                    m_Error = String.Format("Sample in post hyb processing error state.");
                    return false;
                }
                else if (samp.CurrentStatus == StatusClassType.ScanProcessing)
                {
                    m_Error = String.Format("Sample is currently in scan processing state.");
                    return false;
                }

                //
                // Get the status ID.
                //
                statusID = GetStatusIdByName(cmd, StatusClassType.ScanProcessing);

                // A missing ScanProcessing status returns false before any transaction, with
                // m_Error left as the lookup set it.
                if (statusID == -1)
                {
                    return false;
                }

                //
                // Start the transaction.
                //
                transaction = cmd.Connection.BeginTransaction();
                // The command must carry the transaction, or ADO.NET refuses to execute it on this
                // connection.
                cmd.Transaction = transaction;

                //
                //  Update the sample.
                //
                sample.UpdatedDate = DateTime.Now;

                // From here on the caller's sample object is written, not the reloaded one, so its
                // ID and Name decide which row changes and what the messages say.
                tableName = String.Format("{0}", SchemaTables.Samples);
                // The new status ID goes straight into the SQL; the object's CurrentStatusID is
                // set only later, for the history insert.
                colNameValue = String.Format("{0}={1}, {2}='{3}'",
                    SchemaTableSamples.CurrentStatusTypeID, statusID,
                    SchemaTableSamples.UpdatedDate, sample.UpdatedDate.ToString("yyyy-MM-dd HH:mm:ss"));
                whereClause = String.Format("{0}={1}",
                    SchemaTableSamples.SampleID, sample.ID);

                sqlCmd = SQLEditor.BuildSQLUpdateStatement(tableName, colNameValue, whereClause);
                cmd.CommandText = sqlCmd;

                try
                {
                    cmd.ExecuteNonQuery();
                }
                catch (Exception e)
                {
                    m_Error = String.Format("Failed to update sample {0} - {1}", 
                        sample.Name, e.ToString());
                    rollback = true;
                    return false;
                }

                //
                // Insert the sample history.
                //
                sample.CurrentStatusID = statusID;
                // CurrentStatusID must be set before the history insert is built, so the history
                // row carries ScanProcessing; CreatedDate takes a fresh DateTime.Now, which can
                // differ slightly from UpdatedDate.
                sample.CreatedDate = DateTime.Now;

                SQLEditor.BuildSqlCmdInsertSampleHistory(cmd, sample, false);

                try
                {
                    cmd.ExecuteNonQuery();
                }
                catch (Exception e)
                {
                    m_Error = String.Format("Failed to insert sample history {0} - {1}", 
                        sample.Name, e.ToString());
                    rollback = true;
                    return false;
                }

                //
                // Commit the transaction.
                //
                transaction.Commit();

                // Reached only after Commit returns, so true means both rows were committed
                // together.
                return true;
            }
            catch (Exception e)
            {
                m_Error = String.Format("Failed to insert scan process for sample {0} - {1}",
                    sample.Name, e.ToString());
                rollback = true;
                return false;
            }
            finally
            {
                // The same rollback pattern as the other writers, except that failures are kept
                // only in m_Error and are not logged.
                if (rollback && transaction != null)
                {
                    try
                    {
                        transaction.Rollback();
                    }
                    catch (SqlException e)
                    {
                        if (transaction.Connection != null)
                        {
                            m_Error = String.Format("Failed to roll back the scan complete transaction - {0}", e.ToString());
                        }
                    }
                }
            }
        }

        /// <summary>
        /// File process complete by inserting the RCC or CSV file along with the status.
        /// </summary>
        /// <param name="cmd">Sql command</param>
        /// <param name="sample">Sample</param>
        /// <param name="file1">Sample file 1</param>
        /// <param name="file2">Sample file 2</param>
        /// <returns>True or false if operation was completed.</returns>
        public bool SystemFileProcessComplete(SqlCommand cmd, Sample sample, SampleFile file1, SampleFile file2)
        {
            // Stores two result files for a sample. Inside one transaction it marks the sample's
            // existing file rows with the deprecated status, writes the sample's status and a
            // history row, and then, for each file, creates a document, streams its bytes through
            // SqlFileStream and adds a sample-file row with the current status.
            bool rollback = false;
            string sqlCmd = "";
            int statusID = -1;
            int statusDepID = -1;
            string path = null;
            byte[] transactionContext = null;
            int docId = 0;
            FileTypeInfo fileType1 = null;
            FileTypeInfo fileType2 = null;

            SqlTransaction transaction = null;

            try
            {
                //
                // Get the sample.
                //
                if (ExistsSystemSample(cmd, sample) == false)
                {
                    // The sample must already exist; on a miss the method returns false before
                    // anything else is looked up.
                    m_Error = String.Format("Sample {0} with ID {1} does not exist.", sample.Name, sample.ID);
                    return false;
                }

                //
                // Get the status ID's.
                //
                int statusCurrentID = GetStatusIdByName(cmd, StatusClassType.FileCurrent);
                statusDepID = GetStatusIdByName(cmd, StatusClassType.FileDepricated);

                //
                // Get the sample status ID.
                //
                statusID = GetStatusIdByName(cmd, sample.CurrentStatus);

                // The status written is whatever the caller put in sample.CurrentStatus, resolved
                // to its ID here.
                if (statusID == -1)
                {
                    return false;
                }
                
                //
                // Get the file type info.
                //
                fileType1 = GetFileTypeInfoByType(cmd, file1.TypeInfo.Type);

                // The caller supplies only the type; the stored type info replaces it so that
                // TypeInfo.ID can be passed to the document insert.
                if (fileType1 == null)
                {
                    return false;
                }
                file1.TypeInfo = fileType1;

                fileType2 = GetFileTypeInfoByType(cmd, file2.TypeInfo.Type);

                if (fileType2 == null)
                {
                    return false;
                }
                file2.TypeInfo = fileType2;

                //
                // Start the transaction.
                //
                transaction = cmd.Connection.BeginTransaction();
                // Every statement below, including the FILESTREAM writes, runs under this
                // transaction.
                cmd.Transaction = transaction;

                //
                // Depricate the file.
                //
                string tableName = String.Format("{0}",
                        SchemaTables.SampleFiles);
                // Every file row of the sample gets the deprecated status; this runs before the
                // inserts so the two new rows are not deprecated along with them.
                string colNameValue = String.Format("{0}={1}",
                    SchemaTableSampleFiles.CurrentStatus, statusDepID);
                string whereClause = String.Format("{0}={1} ",
                    SchemaTableSampleFiles.SampleID, sample.ID);

                sqlCmd = SQLEditor.BuildSQLUpdateStatement(tableName, colNameValue, whereClause);
                cmd.CommandText = sqlCmd;

                try
                {
                    cmd.ExecuteNonQuery();
                }
                catch (Exception e)
                {
                    m_Error = String.Format("Failed to depricate sample files {0} - {1}",
                        sample.Name, e.ToString());
                    rollback = true;
                    return false;
                }

                //
                //  Update the sample and update the status ID.
                //
                sample.UpdatedDate = DateTime.Now;

                // The sample row takes the caller's status and a new update time.
                tableName = String.Format("{0}", SchemaTables.Samples);
                colNameValue = String.Format("{0}={1}, {2}='{3}'",
                    SchemaTableSamples.CurrentStatusTypeID, statusID,
                    SchemaTableSamples.UpdatedDate, sample.UpdatedDate.ToString("yyyy-MM-dd HH:mm:ss"));
                whereClause = String.Format("{0}={1}",
                    SchemaTableSamples.SampleID, sample.ID);

                sqlCmd = SQLEditor.BuildSQLUpdateStatement(tableName, colNameValue, whereClause);
                cmd.CommandText = sqlCmd;

                try
                {
                    cmd.ExecuteNonQuery();
                }
                catch (Exception e)
                {
                    m_Error = String.Format("Failed to update sample {0} - {1}", 
                        sample.Name, e.ToString());
                    rollback = true;
                    return false;
                }

                //
                // Insert the sample history.
                //
                sample.CurrentStatusID = statusID;
                // CurrentStatusID is set so the history row records the same status that was just
                // written to the sample.
                sample.CreatedDate = DateTime.Now;

                SQLEditor.BuildSqlCmdInsertSampleHistory(cmd, sample, false);

                try
                {
                    cmd.ExecuteNonQuery();
                }
                catch (Exception e)
                {
                    m_Error = String.Format("Failed to insert sample history {0} - {1}", 
                        sample.Name, e.ToString());
                    rollback = true;
                    return false;
                }

                //
                // Create the document.
                //
                SQLEditor.BuildSqlCmdInsertDocument(cmd, file1.Name, file1.TypeInfo.ID);

                // Clears the values from any earlier read; the document insert below must return a
                // row with the document ID as an int, the FILESTREAM path as a string and the
                // transaction context as bytes, in that column order.
                path = null;
                transactionContext = null;

                SqlDataReader sqlData = cmd.ExecuteReader();

                try
                {
                    // Only the first row returned by the document insert is read.
                    sqlData.Read();
                    docId = sqlData.GetInt32(0);
                    path = sqlData.GetString(1);
                    // The transaction context is taken as a raw byte array, the form that
                    // SqlFileStream needs to join the open transaction.
                    transactionContext = sqlData.GetSqlBytes(2).Buffer;
                }
                finally
                {
                    // An open reader blocks other commands on the same connection, so it is
                    // disposed before the file stream and the next statement.
                    if (sqlData != null)
                        ((IDisposable)sqlData).Dispose();
                }

                // SqlFileStream opens the document's FILESTREAM data at the returned path within
                // the current transaction, so the written bytes are committed or rolled back with
                // the database rows.
                SqlFileStream sqlFile = new SqlFileStream(path,
                    transactionContext, FileAccess.Write);
                try
                {
                    // The whole DataStream array is written, from offset 0 to its length.
                    sqlFile.Write(file1.DataStream, 0, file1.DataStream.Length);
                    sqlFile.Close();
                }
                finally
                {
                    // Dispose after Close does no harm and still frees the stream if Write threw.
                    if (sqlFile != null)
                        sqlFile.Dispose();
                }

                //
                // Insert the sample file.
                //
                file1.DocumentID = docId;
                // The new document ID links the sample-file row to the data just written; SampleID
                // and CodesetID come from the sample, not from the file.
                file1.SampleID = sample.ID;
                file1.CodesetID = sample.CodeSetInfo.ID;

                // statusCurrentID marks this row as the sample's current file.
                SQLEditor.BuildSqlCmdInsertSampleFile(cmd, file1, false, statusCurrentID);

                try
                {
                    cmd.ExecuteNonQuery();
                }
                catch (Exception e)
                {
                    // The failing SQL text is included in m_Error to help diagnose a bad insert.
                    m_Error = String.Format("Failed to insert sample file {0} - {1} ({2})", 
                        file1.Name, e.ToString(), cmd.CommandText);
                    rollback = true;
                    return false;
                }

                //
                // Create the document.
                //
                SQLEditor.BuildSqlCmdInsertDocument(cmd, file2.Name, file2.TypeInfo.ID);

                // The second file repeats the document, stream and sample-file sequence, reusing
                // the docId, path and transactionContext variables.
                path = null;
                transactionContext = null;

                SqlDataReader sqlData1 = cmd.ExecuteReader();

                try
                {
                    sqlData1.Read();
                    docId = sqlData1.GetInt32(0);
                    path = sqlData1.GetString(1);
                    transactionContext = sqlData1.GetSqlBytes(2).Buffer;
                }
                finally
                {
                    if (sqlData1 != null)
                        ((IDisposable)sqlData1).Dispose();
                }

                SqlFileStream sqlFile1 = new SqlFileStream(path,
                    transactionContext, FileAccess.Write);
                try
                {
                    sqlFile1.Write(file2.DataStream, 0, file2.DataStream.Length);
                    sqlFile1.Close();
                }
                finally
                {
                    if (sqlFile1 != null)
                        sqlFile1.Dispose();
                }

                //
                // Insert the sample file.
                //
                file2.DocumentID = docId;
                file2.SampleID = sample.ID;
                file2.CodesetID = sample.CodeSetInfo.ID;

                SQLEditor.BuildSqlCmdInsertSampleFile(cmd, file2, false, statusCurrentID);

                try
                {
                    cmd.ExecuteNonQuery();
                }
                catch (Exception e)
                {
                    // A failure on the second file also undoes the first file's document and row,
                    // since both belong to the same transaction.
                    m_Error = String.Format("Failed to insert sample file 2 {0} - {1} ({2})",
                        file2.Name, e.ToString(), cmd.CommandText);
                    rollback = true;
                    return false;
                }

                //
                // Commit the transaction.
                //
                transaction.Commit();

                // Reached after Commit, when the deprecations, the sample status, the history row,
                // both documents and both file rows have become visible together.
                return true;
            }
            catch (Exception e)
            {
                // Exceptions from ExecuteReader, SqlFileStream or Commit land here and trigger the
                // rollback in finally.
                m_Error = String.Format("Failed to insert analysis complete process for sample {0} - {1}",
                    sample.Name, e.ToString());
                rollback = true;
                return false;
            }
            finally
            {
                if (rollback && transaction != null)
                {
                    try
                    {
                        transaction.Rollback();
                    }
                    catch (SqlException e)
                    {
                        if (transaction.Connection != null)
                        {
                            m_Error = String.Format("Failed to roll back the analysis complete transaction - {0}", 
                                e.ToString());
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Make report obsolete for run.
        /// </summary>
        /// <param name="cmd">Sql command</param>
        /// <param name="run">Report update status for run</param>
        /// <returns>True if process was completed</returns>
        public bool SystemReportUpdate(SqlCommand cmd, Run run, StatusClassType reportStatus)
        {
            // Gives a run and every sample in the caller's run.SampleList the same report status,
            // with one history row per sample. The caller's run object is used as it is, with no
            // reload, so its ID and SampleList must already be filled in.
            string txt = "";
            bool rollback = false;
            string sqlCmd = "";
            string colNameValue = "";
            string whereClause = "";
            string tableName = "";
            int statusID = -1;
            SqlTransaction transaction = null;

            try
            {
                txt = String.Format("SystemReportUpdate, Name={0}", run.Name);
                SampleTrackingMgr.RecordEvent(txt);

                //
                // Get the status ID.
                //
                statusID = GetStatusIdByName(cmd, reportStatus);

                // An unknown status name is logged and ends the call before any transaction
                // exists.
                if (statusID == -1)
                {
                    txt = String.Format("GetStatusIdByName, {0}", m_Error);
                    SampleTrackingMgr.RecordEvent(txt);
                    return false;
                }

                //
                // Start the transaction.
                //
                txt = String.Format("BeginTransaction, Enter");
                // Logs that the transaction is about to open, so a failure inside BeginTransaction
                // can be placed in the event log.
                SampleTrackingMgr.RecordEvent(txt);

                transaction = cmd.Connection.BeginTransaction();
                cmd.Transaction = transaction;

                //
                // Update the run.
                //
                run.UpdatedDate = DateTime.Now;
                // The caller's run object is changed in memory to match the row written below.
                run.StatusID = statusID;

                tableName = String.Format("{0}", SchemaTables.Runs);
                colNameValue = String.Format("{0}={1}, {2}='{3}'",
                    SchemaTableRuns.StatusTypeID, run.StatusID, 
                    SchemaTableRuns.UpdatedDate, run.UpdatedDate.ToString("yyyy-MM-dd HH:mm:ss"));
                whereClause = String.Format("{0}={1}",
                    SchemaTableRuns.RunID, run.ID);

                sqlCmd = SQLEditor.BuildSQLUpdateStatement(tableName, colNameValue, whereClause);
                cmd.CommandText = sqlCmd;

                try
                {
                    cmd.ExecuteNonQuery();
                }
                catch (Exception e)
                {
                    m_Error = String.Format("Failed to update run set {0} - {1}",
                        run.Name, e.ToString());
                    txt = String.Format("UpdateSampleBatch, {0}", m_Error);
                    SampleTrackingMgr.RecordEvent(txt);
                    rollback = true;
                    return false;
                }

                //
                // Update the samples.
                //
                foreach (Sample sample in run.SampleList)
                {
                    //
                    // Update the sample.
                    //
                    sample.UpdatedDate = DateTime.Now;
                    // Unlike the post-hyb update, the samples get the run's own status ID; a null
                    // SampleList would throw here, and the outer catch would then roll back the
                    // run update.
                    sample.CurrentStatusID = statusID;

                    tableName = String.Format("{0}", SchemaTables.Samples);
                    colNameValue = String.Format("{0}={1}, {2}='{3}'",
                        SchemaTableSamples.CurrentStatusTypeID, sample.CurrentStatusID, 
                        SchemaTableSamples.UpdatedDate, sample.UpdatedDate.ToString("yyyy-MM-dd HH:mm:ss"));
                    whereClause = String.Format("{0}={1}",
                        SchemaTableSamples.SampleID, sample.ID);

                    sqlCmd = SQLEditor.BuildSQLUpdateStatement(tableName, colNameValue, whereClause);
                    cmd.CommandText = sqlCmd;

                    try
                    {
                        cmd.ExecuteNonQuery();
                    }
                    catch (Exception e)
                    {
                        m_Error = String.Format("Failed to update sample {0} - {1}",
                            sample.Name, e.ToString());
                        txt = String.Format("UpdateSample, {0}", m_Error);
                        SampleTrackingMgr.RecordEvent(txt);
                        rollback = true;
                        return false;
                    }

                    //
                    // Insert the sample history.
                    //
                    sample.CurrentStatusID = statusID;
                    // The history time equals UpdatedDate; the user is not overwritten here, so
                    // each history row uses the user already set on that sample.
                    sample.CreatedDate = sample.UpdatedDate;

                    SQLEditor.BuildSqlCmdInsertSampleHistory(cmd, sample, false);

                    try
                    {
                        cmd.ExecuteNonQuery();
                    }
                    catch (Exception e)
                    {
                        m_Error = String.Format("Failed to update sample history {0} - {1}",
                            sample.Name, e.ToString());
                        txt = String.Format("UpdateSampleHistory, {0}", m_Error);
                        SampleTrackingMgr.RecordEvent(txt);
                        rollback = true;
                        return false;
                    }
                }

                //
                // Commit the transaction.
                //
                if (transaction != null)
                {
                    // Commits the run and all sample rows as one unit.
                    transaction.Commit();
                    txt = String.Format("CommitTransation, Pass");
                }
                else
                {
                    txt = String.Format("CommitTransation, Fail");
                }
                SampleTrackingMgr.RecordEvent(txt);

                return true;
            }
            catch (Exception e)
            {
                // The exception is logged and the flag is set, so finally rolls back whatever this
                // transaction had written.
                m_Error = String.Format("Exception, Failed to insert report update status for {0} - {1}",
                    run.Name, e.ToString());
                SampleTrackingMgr.RecordEvent(m_Error);
                rollback = true;
                return false;
            }
            finally
            {
                if (rollback && transaction != null)
                {
                    try
                    {
                        transaction.Rollback();
                    }
                    catch (SqlException e)
                    {
                        if (transaction.Connection != null)
                        {
                            m_Error = String.Format("Exception, Failed to roll back the report transaction - {0}", e.ToString());
                            SampleTrackingMgr.RecordEvent(m_Error);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Insert run file.
        /// </summary>
        /// <param name="cmd">Sql command</param>
        /// <param name="file">Run file</param>
        /// <returns>True if process was completed</returns>
        public bool SystemRunFile(SqlCommand cmd, RunFile file)
        {
            // Stores one run file: it checks that the run exists and resolves the file type, then
            // in one transaction creates a document, streams the bytes into its FILESTREAM data
            // and adds a run-file row pointing to that document.
            bool rollback = false;
            string path = null;
            byte[] transactionContext = null;
            int docId = 0;
            Run run = null;
            FileTypeInfo fileType = null;
            SqlTransaction transaction = null;

            try
            {
                //
                // Get the run.
                //
                run = GetSystemRunById(cmd, file.RunID);

                // file.RunID must name a stored run; otherwise the call fails before any
                // transaction is opened.
                if (run == null)
                {
                    m_Error = String.Format("Run with ID {0} does not exist.", file.RunID);
                    return false;
                }

                //
                // Get the file type info.
                //
                fileType = GetFileTypeInfoByType(cmd, file.TypeInfo.Type);

                // The stored type info replaces the caller's, so its ID is available for the
                // document insert.
                if (fileType == null)
                {
                    return false;
                }
                file.TypeInfo = fileType;

                //
                // Start the transaction.
                //
                transaction = cmd.Connection.BeginTransaction();
                // Assigned right after creation so the document insert and the streamed write
                // share this transaction.
                cmd.Transaction = transaction;

                //
                // Create the document.
                //
                SQLEditor.BuildSqlCmdInsertDocument(cmd, file.Name, file.TypeInfo.ID);

                // As with sample files, the document insert must return the ID, the path and the
                // transaction context, in that column order.
                path = null;
                transactionContext = null;

                SqlDataReader sqlData = cmd.ExecuteReader();

                try
                {
                    sqlData.Read();
                    docId = sqlData.GetInt32(0);
                    path = sqlData.GetString(1);
                    // The raw context bytes let SqlFileStream join the same transaction.
                    transactionContext = sqlData.GetSqlBytes(2).Buffer;
                }
                finally
                {
                    // The reader is disposed before SqlFileStream opens and the next command runs
                    // on this connection.
                    if (sqlData != null)
                        ((IDisposable)sqlData).Dispose();
                }

                // The FILESTREAM write is part of the open transaction, so a later rollback
                // discards these bytes as well.
                SqlFileStream sqlFile = new SqlFileStream(path,
                    transactionContext, FileAccess.Write);
                try
                {
                    sqlFile.Write(file.DataStream, 0, file.DataStream.Length);
                    sqlFile.Close();
                }
                finally
                {
                    if (sqlFile != null)
                        sqlFile.Dispose();
                }

                //
                // Insert the document file.
                //
                file.DocumentID = docId;

                // The run-file row takes the new document ID; SQLEditor builds the insert from the
                // file object.
                SQLEditor.BuildSqlCmdInsertRunFile(cmd, file, false);

                try
                {
                    cmd.ExecuteNonQuery();
                }
                catch (Exception e)
                {
                    m_Error = String.Format("Failed to insert document file {0} - {1} ({2})",
                        file.Name, e.ToString(), cmd.CommandText);
                    rollback = true;
                    return false;
                }

                //
                // Commit the transaction.
                //
                transaction.Commit();

                // Reached only after Commit, so true means the document, its data and the run-file
                // row were all stored.
                return true;
            }
            catch (Exception e)
            {
                m_Error = String.Format("Failed to insert file for run {0} - {1} ({2})",
                    run.Name, e.ToString(), cmd.CommandText);
                rollback = true;
                return false;
            }
            finally
            {
                if (rollback && transaction != null)
                {
                    try
                    {
                        transaction.Rollback();
                    }
                    catch (SqlException e)
                    {
                        if (transaction.Connection != null)
                        {
                            m_Error = String.Format("Failed to roll back the run file transaction - {0}",
                                e.ToString());
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Get post hyb protocol of script group.
        /// </summary>
        public PostHybProtocol GetSystemPostHybProtocolByScriptGroupID(SqlCommand cmd, int scriptGroupID)
        {
            // Builds the post-hyb protocol for a script group. There are three outcomes: a
            // protocol carrying only the requested ID when the group is not found, null when its
            // script files cannot be read, and otherwise a protocol holding the loaded group and,
            // where possible, its total time.
            PostHybProtocol protocol = Helpers.AllocatePostHybProtocol(false);

            // The ID is set first so that even the fallback protocol returned below carries the
            // requested group ID.
            protocol.ProtocolScript.ID = scriptGroupID;

            //
            // Get the script group.
            //
            ScriptGroup sg = GetSystemScriptGroupByID(cmd, scriptGroupID);

            // A missing group still returns a protocol object, not null, so callers cannot use
            // null to tell that the group was not found.
            if (sg == null)
            {
                SampleTrackingMgr.RecordEvent(m_Error);
                return protocol;
            }

            // The loaded group replaces the placeholder script object, along with the ID set
            // above.
            protocol.ProtocolScript = sg;

            //
            // Get the script files of the group.
            //
            ScriptFile[] scriptFiles = GetSystemScriptFilesByGroup(cmd, sg);

            // A failed file lookup returns null, unlike the missing-group case above.
            if (scriptFiles == null)
            {
                SampleTrackingMgr.RecordEvent(m_Error);
                return null;
            }
            
            // The array is wrapped in a list so that LINQ Single can pick out the file named after
            // the group.
            List<ScriptFile> scriptList = new List<ScriptFile>(scriptFiles);

            try
            {
                //
                // Get the total time of the protocol.
                //
                ScriptFile s = scriptList.Single(ss => ss.Name == sg.Name);
                // Single throws when no file, or more than one file, has the group's name; the
                // catch then logs the error and TotalTime keeps its allocated value. Example:
                // group X with files X, A and B takes X's ProcessTimeInSeconds; with no file named
                // X the time is left unchanged.
                protocol.TotalTime = s.ProcessTimeInSeconds;
            }
            catch (Exception e)
            {
                m_Error = e.ToString();
                SampleTrackingMgr.RecordEvent(m_Error);
            }

            return protocol;
        }

        /// <summary>
        /// Get system script types.
        /// </summary>
        /// <returns>System script types if pass otherwise returns null on fail.</returns>
        public ScriptTypeInfo[] GetSystemScriptTypes(SqlCommand cmd)
        {
            // Reads every row of the ScriptTypes table into ScriptTypeInfo objects. It returns
            // null, with m_Error set, when there are no rows, when a row's column count does not
            // match the schema enum, or when an exception is thrown.
            ArrayList arrayList = new ArrayList();
            ScriptTypeInfo[] systemScriptTypes = null;
            ScriptTypeInfo systemScriptType = null;
            SqlDataReader systemScriptTypeReader = null;

            // The number of names in SchemaTableScriptTypes is taken as the expected column count.
            // Example: an enum with three names requires every returned row to have exactly three
            // fields, so the enum and the table must change together.
            int fieldCount = Enum.GetNames(typeof(SchemaTableScriptTypes)).Length;

            try
            {
                // The select text, the table name and an empty constraint string are combined by
                // SQLEditor into the query placed on the command.
                string sqlStmt = SQLEditor.BuildSelectForTable(SchemaTables.ScriptTypes);
                string tableNames = SchemaTables.ScriptTypes.ToString();
                string constraints = "";

                string selectScriptTypeCmd = SQLEditor.BuildSQLSelectStatement(
                    sqlStmt, tableNames, constraints);

                cmd.CommandText = selectScriptTypeCmd;
                systemScriptTypeReader = cmd.ExecuteReader();

                // An empty table is reported as a failure, returning null rather than an empty
                // array; the finally block closes the reader.
                if (systemScriptTypeReader.HasRows == false)
                {
                    m_Error = "No script types.";
                    return null;
                }

                while (systemScriptTypeReader.Read())
                {
                    // A zero field count is tested before the general mismatch so that it gets its
                    // own message; either case abandons all rows read so far.
                    if (systemScriptTypeReader.FieldCount == 0)
                    {
                        m_Error = "Unable to get script type - no fields returned for script type record.";
                        return null;
                    }
                    else if (systemScriptTypeReader.FieldCount != fieldCount)
                    {
                        m_Error = "Unable to get script type - invalid number of fields returned for script type record.";
                        return null;
                    }

                    // SQLEditor maps the current reader row to one ScriptTypeInfo, which is added
                    // in read order.
                    systemScriptType = SQLEditor.MapRecordToScriptType(systemScriptTypeReader);

                    arrayList.Add(systemScriptType);
                }

                // The reader is closed once all rows are read; the finally block checks IsClosed,
                // so it does not close it a second time.
                systemScriptTypeReader.Close();

                // ToArray with the element type gives a typed array, so the cast to
                // ScriptTypeInfo[] succeeds.
                systemScriptTypes = (ScriptTypeInfo[])arrayList.ToArray(typeof(ScriptTypeInfo));

                arrayList.Clear();

                return systemScriptTypes;
            }
            catch (Exception e)
            {
                // Any exception from the query or the mapping returns null, with the exception
                // text kept in m_Error.
                m_Error = String.Format("Failed to get script types. {0}",  e.ToString());
                return null;
            }
            finally
            {
                //
                // Close the reader.
                //
                if ((systemScriptTypeReader != null) && (systemScriptTypeReader.IsClosed == false))
                {
                    // Closes the reader on the early returns and on exceptions, so the connection
                    // is free for the caller's next command.
                    systemScriptTypeReader.Close();
                }
            }
        }

    }
}
