/*
 * Reads run records for the system service through a caller-supplied SqlCommand, which each method
 * reuses by setting its CommandText and adding parameters where needed. Each query selects all run
 * columns plus joined status, user and run-type columns, checks that the row width equals the
 * count of SchemaTableRuns members plus those extra columns, and hands each row to
 * SQLEditor.MapRecordToRun. Empty results and exceptions set m_Error and return null instead of
 * throwing, so callers read m_Error to learn why. The barcode lookup then reuses the same command
 * for follow-up consumable, instrument and sample lookups, which is why its reader is closed
 * before them. The filtered lookup runs a paged query and then a separate count of every matching
 * run.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;

using TalviTo.Gen3.Database;
using System.Linq;

namespace TalviTo.Gen3.Database
{
    /// <summary>
    /// class used by system service to process run and sample queries
    /// </summary>
    public partial class SystemProcessData
    {
        /// <summary>
        /// gets run with samples by consumables card barcode
        /// </summary>
        /// <param name="cmd">open transacted command for sql database</param>
        /// <param name="barcode">card name</param>
        /// <returns>run samples with sample and run data, run control data included</returns>
        public Run GetSystemRunByBarcode(SqlCommand cmd, string barcode, bool bGetSamples)
        {
            Run run = null;
            SqlDataReader r = null;
            // Expected row width: one field per SchemaTableRuns member for runTbl.*, plus the
            // joined columns counted by StatusTypeJoinColCount; the field-count check below passes
            // only when the enum lists exactly as many members as the runs table has columns.
            int iStatusColumns = SQLEditor.StatusTypeJoinColCount;
            int iColumnCount = Enum.GetNames(typeof(SchemaTableRuns)).Length + iStatusColumns;

            try
            {
                string select;

                // The five named columns follow runTbl.* and make up the part of the row beyond
                // the run table's own columns.
                select = string.Format("SELECT runTbl.*, statusTypeTbl.{0}, statusTypeTbl.{1}, userTbl.{2}, runTypeTbl.{3}, runTypeTbl.{4} ",
                    SchemaTableStatusTypes.Name,
                    SchemaTableStatusTypes.Description,
                    SchemaTableUsers.Name,
                    SchemaTableRunTypes.Name,
                    SchemaTableRunTypes.Description);

                select += string.Format("FROM {0} runTbl ", SchemaTables.Runs);

                // The barcode test sits in the inner join's ON condition, so only runs whose card
                // consumable has the given barcode survive the join and no WHERE clause is needed.
                select += string.Format("INNER JOIN {0} conTbl ON runTbl.{1} = conTbl.{2} and conTbl.{3}=@cardBarcode ",
                    SchemaTables.Consumables,
                    SchemaTableRuns.CardConsumableID, SchemaTableConsumables.ConsumableID,
                    SchemaTableConsumables.Barcode);

                select += string.Format("INNER JOIN {0} statusTypeTbl ON runTbl.{1} = statusTypeTbl.{2} ",
                    SchemaTables.StatusTypes, SchemaTableRuns.StatusTypeID, SchemaTableStatusTypes.StatusTypeID);

                select += string.Format("INNER JOIN {0} userTbl ON runTbl.{1} = userTbl.{2} ",
                    SchemaTables.Users, SchemaTableRuns.UserID, SchemaTableUsers.UserID);

                select += string.Format("INNER JOIN {0} runTypeTbl ON runTbl.{1} = runTypeTbl.{2} ",
                    SchemaTables.RunTypes, SchemaTableRuns.RunTypeID, SchemaTableRunTypes.RunTypeID);

                cmd.CommandText = select;

                // A null barcode is replaced by an empty string because ADO.NET treats a parameter
                // whose Value is null as not supplied, and the query would then fail.
                SqlParameter barcodeParam = cmd.Parameters.AddWithValue("@cardBarcode", (object)barcode ?? string.Empty);
                r = cmd.ExecuteReader();
                // The parameter is removed as soon as the reader has run, so the shared command
                // does not carry it into the consumable, instrument and sample lookups that
                // follow.
                cmd.Parameters.Remove(barcodeParam);
                // No matching run sets m_Error and returns null; the finally block closes the
                // reader on this path.
                if (!r.HasRows)
                {
                    m_Error = string.Format("Run with card barcode {0} does not exist.", barcode);
                    return null;
                }
                // Only the first row is used; if several runs reference the same card barcode,
                // which one comes back depends on the server's row order, since the query has no
                // ORDER BY.
                if (r.Read())
                {
                    if (r.FieldCount == 0)
                    {
                        m_Error = "Unable to get run - no fields returned for run record.";
                        return null;
                    }
                    if (r.FieldCount != iColumnCount)
                    {
                        m_Error = string.Format("Unable to get run - invalid number of fields returned {0}/{1}",
                            r.FieldCount, iColumnCount);
                        return null;
                    }
                    run = SQLEditor.MapRecordToRun(r);
                    // The reader must be closed here, before the helper lookups below reuse the
                    // same command and connection, because ADO.NET refuses to run another command
                    // while a data reader is open on the connection unless multiple active result
                    // sets are enabled.
                    r.Close();
                }
                else
                {
                    m_Error = "Unable to get run.";
                    return null;
                }

                //card info
                Consumable card = GetSystemConsumableByID(cmd, run.CardInfo.ID);
                // Each helper lookup replaces the reference object filled by MapRecordToRun only
                // when the lookup returns one; on null the mapped object, whose ID drove the
                // lookup, is kept.
                if (card != null)
                    run.CardInfo = card;

                // The instrument, cleaning, elution and immobilization references are refreshed
                // the same way, each through its own helper call on the shared command.
                Instrument inst = GetSystemInstrumentById(cmd, run.InstrumentInfo.ID);
                if (inst != null)
                    run.InstrumentInfo = inst;

                Consumable cleaning = GetSystemConsumableByID(cmd, run.CleaningInfo.ID);
                if (cleaning != null)
                    run.CleaningInfo = cleaning;

                Consumable elution = GetSystemConsumableByID(cmd, run.ElutionInfo.ID);
                if (elution != null)
                    run.ElutionInfo = elution;

                Consumable immobilization = GetSystemConsumableByID(cmd, run.ImmobilizationInfo.ID);
                if (immobilization != null)
                    run.ImmobilizationInfo = immobilization;

                // InitiatedByUser stays empty unless samples are requested and a matching history
                // entry is found below.
                run.InitiatedByUser = "";
                if (bGetSamples)
                {
                    // Samples are looked up by run name rather than run ID.
                    run.SampleList = GetSystemSamplesByRunName(cmd, run.Name, true);
                    if (run.SampleList != null && run.SampleList.Length > 0)
                    {
                        // Only the first sample's history is consulted: the UserName of its first
                        // history entry for the PostHybProcessing status becomes the run's
                        // initiating user.
                        Sample sample = run.SampleList[0];
                        SampleHistory[] history = GetSystemSampleHistory(cmd, sample, StatusClassType.PostHybProcessing);
                        if (history != null && history.Length > 0)
                        {
                            run.InitiatedByUser = history[0].UserName;
                        }
                    }
                }

                return run;
            }
            catch (Exception e)
            {
                // e.ToString() puts the exception type, message and stack trace into m_Error; the
                // method never rethrows.
                m_Error = string.Format("Failed to get run by card barcode {0} - {1}", barcode, e.ToString());
                return null;
            }
            finally
            {
                // Closes the reader left open by any early return inside the try block; on the
                // normal path it is already closed and this does nothing.
                if ((r != null) && (!r.IsClosed))
                    r.Close();
            }
        }

        /// <summary>
        /// return run object for id
        /// </summary>
        /// <param name="cmd">open transacted SqlCommand</param>
        /// <param name="runID">run id</param>
        /// <returns>run object or null</returns>
        public Run GetSystemRunById(SqlCommand cmd, int runID)
        {
            Run run = null;
            SqlDataReader r = null;
            int iStatusColumns = SQLEditor.StatusTypeJoinColCount;
            // Same width rule as the barcode lookup: run-table enum members plus the joined
            // status, user and run-type columns.
            int iColumnCount = Enum.GetNames(typeof(SchemaTableRuns)).Length + iStatusColumns;

            try
            {
                string select;

                select = string.Format("SELECT runTbl.*, statusTypeTbl.{0}, statusTypeTbl.{1}, userTbl.{2}, runTypeTbl.{3}, runTypeTbl.{4} ",
                    SchemaTableStatusTypes.Name,
                    SchemaTableStatusTypes.Description,
                    SchemaTableUsers.Name,
                    SchemaTableRunTypes.Name,
                    SchemaTableRunTypes.Description);

                select += string.Format("FROM {0} runTbl ", SchemaTables.Runs);

                // The run id test is written into the status join's ON condition rather than a
                // WHERE clause; for an inner join the effect is the same, leaving only that run's
                // row.
                select += string.Format("INNER JOIN {0} statusTypeTbl ON runTbl.{1} = {2} AND runTbl.{3} = statusTypeTbl.{4} ",
                    SchemaTables.StatusTypes, SchemaTableRuns.RunID, runID, SchemaTableRuns.StatusTypeID, SchemaTableStatusTypes.StatusTypeID);

                select += string.Format("INNER JOIN {0} userTbl ON runTbl.{1} = userTbl.{2} ",
                    SchemaTables.Users, SchemaTableRuns.UserID, SchemaTableUsers.UserID);

                select += string.Format("INNER JOIN {0} runTypeTbl ON runTbl.{1} = runTypeTbl.{2} ",
                    SchemaTables.RunTypes, SchemaTableRuns.RunTypeID, SchemaTableRunTypes.RunTypeID);

                cmd.CommandText = select;

                // No parameters are added in this method, so nothing has to be taken off the
                // shared command afterwards.
                r = cmd.ExecuteReader();
                if (!r.HasRows)
                {
                    m_Error = "Unknown run id.";
                    return null;
                }
                if (r.Read())
                {
                    if (r.FieldCount == 0)
                    {
                        m_Error = "Unable to get run - no fields returned for run record.";
                        return null;
                    }
                    if (r.FieldCount != iColumnCount)
                    {
                        m_Error = string.Format("Unable to get run - invalid number of fields returned {0}/{1}",
                            r.FieldCount, iColumnCount);
                        return null;
                    }
                    // Unlike the barcode lookup, the consumable, instrument and sample references
                    // are not refreshed; the run comes back exactly as MapRecordToRun builds it.
                    run = SQLEditor.MapRecordToRun(r);
                    r.Close();
                }
                else
                {
                    m_Error = "Unable to get run.";
                    return null;
                }

                return run;
            }
            catch (Exception e)
            {
                m_Error = string.Format("Failed to get run {0} - {1}", runID, e.ToString());
                return null;
            }
            finally
            {
                if ((r != null) && (!r.IsClosed))
                    r.Close();
            }
        }

        /// <summary>
        /// get all system runs of a project
        /// </summary>
        /// <param name="cmd">open transacted SqlCommand</param>
        /// <param name="project">project name</param>
        /// <returns>run array or null</returns>
        public Run[] GetSystemRunsByProject(SqlCommand cmd, string  project)
        {
            // ArrayList collects the mapped runs; it is turned into a typed Run[] once the reader
            // is drained.
            ArrayList runList = new ArrayList();
            Run[] runs = null;
            Run run = null;
            SqlDataReader r = null;
            // iSampleColumn accounts for the SampleCount aggregate column, so each row is one
            // field wider than in the single-run lookups.
            int iSampleColumn = 1;
            int iStatusColumns = SQLEditor.StatusTypeJoinColCount;
            int iColumnCount = Enum.GetNames(typeof(SchemaTableRuns)).Length + iSampleColumn + iStatusColumns;

            try
            {
                string select;

                select = string.Format("SELECT runTbl.*, ");

                select += string.Format("statusTypeTbl.{0}, statusTypeTbl.{1}, userTbl.{2}, runTypeTbl.{3}, runTypeTbl.{4}, ",
                    SchemaTableStatusTypes.Name,
                    SchemaTableStatusTypes.Description,
                    SchemaTableUsers.Name,
                    SchemaTableRunTypes.Name,
                    SchemaTableRunTypes.Description);

                // COUNT over Samples.SampleID ignores the NULLs produced by the left join below,
                // so a run with no samples still appears, with SampleCount 0.
                select += string.Format("COUNT(Samples.SampleID) AS SampleCount ");

                select += string.Format("FROM {0} runTbl ", SchemaTables.Runs);

                // The project name test in the join condition limits the result to runs of that
                // project; the name goes in as a parameter rather than as SQL text.
                select += string.Format("INNER JOIN {0} prjTbl ON runTbl.{1} = prjTbl.{2} AND prjTbl.{3} = @projectName ",
                    SchemaTables.Projects,
                    SchemaTableRuns.ProjectID, SchemaTableProjects.ProjectID,
                    SchemaTableProjects.Name);

                select += string.Format("INNER JOIN {0} statusTypeTbl ON runTbl.{1} = statusTypeTbl.{2} ",
                    SchemaTables.StatusTypes, SchemaTableRuns.StatusTypeID, SchemaTableStatusTypes.StatusTypeID);

                select += string.Format("INNER JOIN {0} userTbl ON runTbl.{1} = userTbl.{2} ",
                    SchemaTables.Users, SchemaTableRuns.UserID, SchemaTableUsers.UserID);

                select += string.Format("INNER JOIN {0} runTypeTbl ON runTbl.{1} = runTypeTbl.{2} ",
                    SchemaTables.RunTypes, SchemaTableRuns.RunTypeID, SchemaTableRunTypes.RunTypeID);

                // This join adds a row per sample; the GROUP BY clause built for the runTbl alias
                // is appended next, because SQL Server rejects an aggregate mixed with ungrouped
                // plain columns.
                select += string.Format("LEFT JOIN Samples ON runTbl.RunID = Samples.RunID ");

                select += SQLEditor.BuildGetRunsGroupByClause("runTbl");

                cmd.CommandText = select;

                // A null project becomes an empty string for the same reason as the barcode
                // parameter, and the parameter is taken off the shared command once the reader has
                // run.
                SqlParameter projectParam = cmd.Parameters.AddWithValue("@projectName", (object)project ?? string.Empty);
                r = cmd.ExecuteReader();
                cmd.Parameters.Remove(projectParam);
                // A project with no runs yields null with m_Error set to No runs., not an empty
                // array, so callers tell it apart from a failure only through m_Error.
                if (!r.HasRows)
                {
                    m_Error = "No runs.";
                    return null;
                }
                // A field-count mismatch on any row abandons the runs collected so far and returns
                // null.
                while (r.Read())
                {
                    if (r.FieldCount == 0)
                    {
                        m_Error = "Unable to get runs - no fields returned for run record.";
                        return null;
                    }
                    if (r.FieldCount != iColumnCount)
                    {
                        m_Error = string.Format("Unable to get runs - invalid number of fields returned {0}/{1}",
                            r.FieldCount, iColumnCount);
                        return null;
                    }
                    run = SQLEditor.MapRecordToRun(r);
                    runList.Add(run);
                }
                r.Close();

                // ArrayList.ToArray with an element type returns an Array whose elements are Run,
                // so the cast to Run[] is needed.
                runs = (Run[])runList.ToArray(typeof(Run));
                runList.Clear();

                return runs;
            }
            catch (Exception e)
            {
                m_Error = string.Format("Failed to get runs - {0}", e.ToString());
                return null;
            }
            finally
            {
                if ((r != null) && (!r.IsClosed))
                    r.Close();
            }
        }

        /// <summary>
        /// get all system runs
        /// </summary>
        /// <param name="cmd">open transacted SqlCommand</param>
        /// <returns>run array or null</returns>
        public Run[] GetSystemRuns(SqlCommand cmd)
        {
            ArrayList runList = new ArrayList();
            Run[] runs = null;
            Run run = null;
            SqlDataReader r = null;
            int iSampleColumn = 1;
            int iStatusColumns = SQLEditor.StatusTypeJoinColCount;
            int iColumnCount = Enum.GetNames(typeof(SchemaTableRuns)).Length + iSampleColumn + iStatusColumns;

            try
            {
                string select;

                // Same statement as the project lookup without the project join and parameter, so
                // every run is returned with its sample count.
                select = string.Format("SELECT runTbl.*, ");

                select += string.Format("statusTypeTbl.{0}, statusTypeTbl.{1}, userTbl.{2}, runTypeTbl.{3}, runTypeTbl.{4}, ",
                    SchemaTableStatusTypes.Name,
                    SchemaTableStatusTypes.Description,
                    SchemaTableUsers.Name,
                    SchemaTableRunTypes.Name,
                    SchemaTableRunTypes.Description);

                select += string.Format("COUNT(Samples.SampleID) AS SampleCount ");

                select += string.Format("FROM {0} runTbl ", SchemaTables.Runs);

                select += string.Format("INNER JOIN {0} statusTypeTbl ON runTbl.{1} = statusTypeTbl.{2} ",
                    SchemaTables.StatusTypes, SchemaTableRuns.StatusTypeID, SchemaTableStatusTypes.StatusTypeID);

                select += string.Format("INNER JOIN {0} userTbl ON runTbl.{1} = userTbl.{2} ",
                    SchemaTables.Users, SchemaTableRuns.UserID, SchemaTableUsers.UserID);

                select += string.Format("INNER JOIN {0} runTypeTbl ON runTbl.{1} = runTypeTbl.{2} ",
                    SchemaTables.RunTypes, SchemaTableRuns.RunTypeID, SchemaTableRunTypes.RunTypeID);

                select += string.Format("LEFT JOIN Samples ON runTbl.RunID = Samples.RunID ");

                select += SQLEditor.BuildGetRunsGroupByClause("runTbl");

                cmd.CommandText = select;

                // No parameters were added, so the shared command needs no cleanup afterwards.
                r = cmd.ExecuteReader();
                if (!r.HasRows)
                {
                    m_Error = "No runs.";
                    return null;
                }
                // As in the project lookup, one bad row discards the whole result and returns
                // null.
                while (r.Read())
                {
                    if (r.FieldCount == 0)
                    {
                        m_Error = "Unable to get runs - no fields returned for run record.";
                        return null;
                    }
                    if (r.FieldCount != iColumnCount)
                    {
                        m_Error = string.Format("Unable to get runs - invalid number of fields returned {0}/{1}",
                            r.FieldCount, iColumnCount);
                        return null;
                    }
                    run = SQLEditor.MapRecordToRun(r);
                    runList.Add(run);
                }
                r.Close();

                runs = (Run[])runList.ToArray(typeof(Run));
                runList.Clear();

                return runs;
            }
            catch (Exception e)
            {
                m_Error = string.Format("Failed to get runs - {0}", e.ToString());
                return null;
            }
            finally
            {
                if ((r != null) && (!r.IsClosed))
                    r.Close();
            }
        }

        /// <summary>
        /// get array of system runs based on run filter parameter
        /// </summary>
        /// <param name="cmd">open transacted SqlCommand</param>
        /// <param name="runFilter">struct to pass filter parameters</param>
        /// <returns>runquery results with paged run arr and total records or null</returns>
        public RunQueryResults GetSystemRuns(SqlCommand cmd, RunQueryFilter runFilter)
        {
            // Two statements share the same FROM and WHERE text: a paged select of full run rows
            // and a count of all matching runs for the pager, run one after the other on the same
            // command.
            RunQueryResults rqResults = new RunQueryResults();
            ArrayList runList = new ArrayList();
            Run[] runs = null;
            Run run = null;
            SqlDataReader r = null;
            StringBuilder sbStatement = new StringBuilder();
            SqlParameter textParam = null;
            SqlParameter typeParam = null;
            string selectClause;
            string fromClause;
            string whereClause;
            string selectTotalRecsClause;
            int iSamplesColumn = 1;
            int iStatusColumns = SQLEditor.StatusTypeJoinColCount;
            int iRecordsColumn = 1;
            // Row width here is the run columns, SampleCount, the joined status, user and run-type
            // columns, and one more for the ParentStatus CASE column, counted by iRecordsColumn.
            int iColumnCount = Enum.GetNames(typeof(SchemaTableRuns)).Length + iSamplesColumn + iStatusColumns + iRecordsColumn;

            try
            {
                // An unset start date falls back to the earliest year SQL Server's datetime type
                // accepts, so the BETWEEN below has no effective lower bound.
                if(runFilter.DateFromFilter == default(DateTime))    
                    runFilter.DateFromFilter = new DateTime(1753, 1, 1);

                // An unset end date becomes the current local time.
                if (runFilter.DateToFilter == default(DateTime))    
                    runFilter.DateToFilter = DateTime.Now;

                // An end date at exactly midnight is read as a whole calendar day: adding 23:59:59
                // lets a bound given as a bare day include records updated up to one second before
                // the next midnight; bounds with any other time are used as given.
                if (runFilter.DateToFilter.TimeOfDay == new TimeSpan(0, 0, 0))
                    runFilter.DateToFilter = runFilter.DateToFilter.Add(new TimeSpan(23, 59, 59));

                sbStatement.AppendFormat("SELECT runTbl.*, ");

                sbStatement.AppendFormat("statusTypeTbl.{0}, statusTypeTbl.{1}, userTbl.{2}, runTypeTbl.{3}, runTypeTbl.{4}, ",
                    SchemaTableStatusTypes.Name,
                    SchemaTableStatusTypes.Description,
                    SchemaTableUsers.Name,
                    SchemaTableRunTypes.Name,
                    SchemaTableRunTypes.Description);

                // SampleCount comes from a correlated subquery rather than COUNT over the sample
                // join, so it counts every sample of the run even when the code set filter limits
                // the joined sample rows or other joins repeat them.
                sbStatement.AppendFormat("(SELECT COUNT(sampleTbl1.{0}) FROM {1} sampleTbl1 WHERE sampleTbl1.{2} = runTbl.{3}) AS SampleCount, ",
                    SchemaTableSamples.SampleID, SchemaTables.Samples, SchemaTableSamples.RunID, SchemaTableRuns.RunID);


                //FORMAT THE PARENT "PRODUCT STATUS" BASED ON ITS CHILD STATUS
                //REF:PAT1995 - INCORRECT STATUS IN-PROGRESS RUN MONITOR.
                sbStatement.AppendFormat("(CASE WHEN statusTypeTbl.{0} = '{1}' THEN 'Created' ", 
                    SchemaTableStatusTypes.Name, StatusClassType.RunRegistered);
                // Each WHEN compares the joined status name with a StatusClassType value written
                // in as a quoted literal in its string form, so that string must match the status
                // table's name text exactly.
                sbStatement.AppendFormat("WHEN statusTypeTbl.{0} = '{1}' THEN 'Processing' ", 
                    SchemaTableStatusTypes.Name, StatusClassType.RunInProgress);
                sbStatement.AppendFormat("WHEN statusTypeTbl.{0} = '{1}' THEN 'Complete' ", 
                    SchemaTableStatusTypes.Name, StatusClassType.RunComplete);
                sbStatement.AppendFormat("WHEN statusTypeTbl.{0} = '{1}' THEN 'Created' ",
                    SchemaTableStatusTypes.Name, StatusClassType.SampleRegistered);
                sbStatement.AppendFormat("WHEN statusTypeTbl.{0} = '{1}' THEN 'Aborted' ",
                    SchemaTableStatusTypes.Name, StatusClassType.PostHybAbort);
                sbStatement.AppendFormat("WHEN statusTypeTbl.{0} = '{1}' THEN 'Processing' ",
                    SchemaTableStatusTypes.Name, StatusClassType.PostHybComplete);
                sbStatement.AppendFormat("WHEN statusTypeTbl.{0} = '{1}' THEN 'Error' ",
                    SchemaTableStatusTypes.Name, StatusClassType.PostHybError);
                sbStatement.AppendFormat("WHEN statusTypeTbl.{0} = '{1}' THEN 'Processing' ",
                    SchemaTableStatusTypes.Name, StatusClassType.PostHybPending);
                sbStatement.AppendFormat("WHEN statusTypeTbl.{0} = '{1}' THEN 'Processing' ",
                    SchemaTableStatusTypes.Name, StatusClassType.PostHybProcessing);
                sbStatement.AppendFormat("WHEN statusTypeTbl.{0} = '{1}' THEN 'Aborted' ",
                    SchemaTableStatusTypes.Name, StatusClassType.ScanAbort);
                sbStatement.AppendFormat("WHEN statusTypeTbl.{0} = '{1}' THEN 'Processing' ",
                    SchemaTableStatusTypes.Name, StatusClassType.ScanComplete);
                sbStatement.AppendFormat("WHEN statusTypeTbl.{0} = '{1}' THEN 'Error' ",
                    SchemaTableStatusTypes.Name, StatusClassType.ScanError);
                sbStatement.AppendFormat("WHEN statusTypeTbl.{0} = '{1}' THEN 'Processing' ",
                    SchemaTableStatusTypes.Name, StatusClassType.ScanPending);
                sbStatement.AppendFormat("WHEN statusTypeTbl.{0} = '{1}' THEN 'Processing' ",
                    SchemaTableStatusTypes.Name, StatusClassType.ScanProcessing);
                sbStatement.AppendFormat("WHEN statusTypeTbl.{0} = '{1}' THEN 'Processing' ",
                    SchemaTableStatusTypes.Name, StatusClassType.AnalysisPending);
                sbStatement.AppendFormat("WHEN statusTypeTbl.{0} = '{1}' THEN 'Processing' ",
                    SchemaTableStatusTypes.Name, StatusClassType.AnalysisProcessing);
                sbStatement.AppendFormat("WHEN statusTypeTbl.{0} = '{1}' THEN 'Processing' ",
                    SchemaTableStatusTypes.Name, StatusClassType.AnalysisComplete);
                sbStatement.AppendFormat("WHEN statusTypeTbl.{0} = '{1}' THEN 'Error' ",
                    SchemaTableStatusTypes.Name, StatusClassType.AnalysisError);
                sbStatement.AppendFormat("WHEN statusTypeTbl.{0} = '{1}' THEN 'Processing' ",
                    SchemaTableStatusTypes.Name, StatusClassType.ReportPending);
                sbStatement.AppendFormat("WHEN statusTypeTbl.{0} = '{1}' THEN 'Processing' ",
                    SchemaTableStatusTypes.Name, StatusClassType.ReportProcessing);
                sbStatement.AppendFormat("WHEN statusTypeTbl.{0} = '{1}' THEN 'Processing' ",
                    SchemaTableStatusTypes.Name, StatusClassType.ReportComplete);
                sbStatement.AppendFormat("WHEN statusTypeTbl.{0} = '{1}' THEN 'Error' ",
                    SchemaTableStatusTypes.Name, StatusClassType.ReportCompleteWithError);
                sbStatement.AppendFormat("WHEN statusTypeTbl.{0} = '{1}' THEN 'Error' ",
                    SchemaTableStatusTypes.Name, StatusClassType.ReportError);
                sbStatement.AppendFormat("WHEN statusTypeTbl.{0} = '{1}' THEN 'Processing' ",
                    SchemaTableStatusTypes.Name, StatusClassType.ServicePending);
                sbStatement.AppendFormat("WHEN statusTypeTbl.{0} = '{1}' THEN 'Complete' ",
                    SchemaTableStatusTypes.Name, StatusClassType.ServiceComplete);
                sbStatement.AppendFormat("WHEN statusTypeTbl.{0} = '{1}' THEN 'Error' ",
                    SchemaTableStatusTypes.Name, StatusClassType.ServiceError);
                sbStatement.AppendFormat("WHEN statusTypeTbl.{0} = '{1}' THEN 'Processing' ",
                    SchemaTableStatusTypes.Name, StatusClassType.SystemResetProcessing);
                sbStatement.AppendFormat("WHEN statusTypeTbl.{0} = '{1}' THEN 'Processing' ",
                    SchemaTableStatusTypes.Name, StatusClassType.SystemResetComplete);
                sbStatement.AppendFormat("WHEN statusTypeTbl.{0} = '{1}' THEN 'Error' ",
                    SchemaTableStatusTypes.Name, StatusClassType.SystemResetError);
                sbStatement.AppendFormat("WHEN statusTypeTbl.{0} = '{1}' THEN 'Processing' ",
                    SchemaTableStatusTypes.Name, StatusClassType.FileDepricated);
                sbStatement.AppendFormat("WHEN statusTypeTbl.{0} = '{1}' THEN 'Error' ",
                    SchemaTableStatusTypes.Name, StatusClassType.FileCurrent);
                // With no ELSE branch, ParentStatus is NULL for any status name not listed; the
                // Status sort below orders by this alias.
                sbStatement.Append("END) AS ParentStatus ");

                selectClause = sbStatement.ToString();
                // COUNT(DISTINCT runTbl.RunID) counts each run once even though the sample, run
                // file and project left joins can repeat a run over several rows; it gets the same
                // FROM and WHERE text but no GROUP BY, ORDER BY or paging, so it totals matches
                // across all pages.
                selectTotalRecsClause = "SELECT COUNT(DISTINCT runTbl.RunID) ";

                //from clause template
                fromClause = string.Format("FROM {0} runTbl ", SchemaTables.Runs);

                fromClause += string.Format("INNER JOIN {0} statusTypeTbl ON runTbl.{1} = statusTypeTbl.{2} ",
                    SchemaTables.StatusTypes, SchemaTableRuns.StatusTypeID, SchemaTableStatusTypes.StatusTypeID);

                fromClause += string.Format("INNER JOIN {0} userTbl ON runTbl.{1} = userTbl.{2} ",
                    SchemaTables.Users, SchemaTableRuns.UserID, SchemaTableUsers.UserID);

                fromClause += string.Format("INNER JOIN {0} runTypeTbl ON runTbl.{1} = runTypeTbl.{2} ",
                    SchemaTables.RunTypes, SchemaTableRuns.RunTypeID, SchemaTableRunTypes.RunTypeID);

                //add join if status filter is set to LogsAvailable
                if (runFilter.StatusFilter == RunStatusFilters.LogsAvailable)
                    fromClause += string.Format("LEFT JOIN {0} runFilesTbl ON runTbl.{1} = runFilesTbl.{2} ",
                        SchemaTables.RunFiles, SchemaTableRuns.RunID, SchemaTableRunFiles.RunID);

                //add join for project fields if filtering on run text
                if (!string.IsNullOrEmpty(runFilter.RunTextFilter))
                    fromClause += string.Format("LEFT JOIN {0} projTbl ON runTbl.{1} = projTbl.{2} ",
                        SchemaTables.Projects, SchemaTableRuns.ProjectID, SchemaTableProjects.ProjectID);

                // Samples are always joined because the code set condition refers to sampleTbl.
                fromClause += string.Format("LEFT JOIN {0} sampleTbl ON runTbl.{1} = sampleTbl.{2} ",
                    SchemaTables.Samples, SchemaTableRuns.RunID, SchemaTableSamples.RunID); 

                // add from clause to selects
                selectTotalRecsClause += fromClause;
                selectClause += fromClause;

                //where clause template
                whereClause = string.Format(CultureInfo.InvariantCulture, "WHERE runTbl.{0} BETWEEN '{1:yyyy-MM-ddTHH:mm:ss}' AND '{2:yyyy-MM-ddTHH:mm:ss}' ",
                    SchemaTableRuns.UpdatedDate, runFilter.DateFromFilter, runFilter.DateToFilter);

                //add clause for code set id
                if (runFilter.CodeSetIDFilter != 0)
                    whereClause += string.Format("AND (sampleTbl.{0} = {1}) ",
                       SchemaTableSamples.CodesetID, runFilter.CodeSetIDFilter.ToString());

                //add and clause for run text search string
                if (!string.IsNullOrEmpty(runFilter.RunTextFilter))
                {
                    // One parameter, named after the run Name column, serves all four LIKE tests
                    // over run name, run comments, project name and project comments. The text is
                    // wrapped for a substring match, so abc becomes %abc%, and the VarChar size of
                    // 64 counts the two wildcards.
                    whereClause += string.Format("AND (runTbl.{0} LIKE @{0} OR runTbl.{1} LIKE @{0} OR projTbl.{2} LIKE @{0} OR projTbl.{3} LIKE @{0}) ",
                        SchemaTableRuns.Name, SchemaTableRuns.Comments,
                        SchemaTableProjects.Name, SchemaTableProjects.Comments);

                    (textParam = cmd.Parameters.Add("@" + SchemaTableRuns.Name.ToString(), System.Data.SqlDbType.VarChar, 64)).Value =
                        string.Format("%{0}%", runFilter.RunTextFilter);
                }

                //add and clause for run type
                if (runFilter.RunTypeFilter != RunType.None)
                {
                    // The format uses {1} twice: the compared column is the run-type name column,
                    // and the parameter name joins the RunTypes table name with that column name,
                    // matching the parameter created next; the value is RunTypeFilter's string
                    // form.
                    whereClause += string.Format("AND runTypeTbl.{1} = @{0}{1} ",
                        SchemaTables.RunTypes, SchemaTableRunTypes.Name);

                    (typeParam = cmd.Parameters.Add(string.Format("@{0}{1}", SchemaTables.RunTypes, SchemaTableRunTypes.Name),
                        System.Data.SqlDbType.VarChar, 32)).Value = runFilter.RunTypeFilter.ToString();
                }

                //add and clause for status type
                if (runFilter.StatusFilter != RunStatusFilters.All)
                {
                    // strList becomes a comma-separated list of quoted status names for the chosen
                    // filter; ResultsAvailable and Scans share one list.
                    string strList = string.Empty;
                    switch (runFilter.StatusFilter)
                    {
                        case RunStatusFilters.Aborted:
                            strList = string.Format("'{0}','{1}'", StatusClassType.PostHybAbort, StatusClassType.ScanAbort);
                            break;
                        case RunStatusFilters.Complete:
                            strList = string.Format("'{0}','{1}'", StatusClassType.RunComplete, StatusClassType.ServiceComplete);
                            break;
                        case RunStatusFilters.Created:
                            strList = string.Format("'{0}'", StatusClassType.RunRegistered); 
                            break;
                        case RunStatusFilters.Error:
                            strList = string.Format("'{0}','{1}','{2}','{3}','{4}'", 
                                StatusClassType.AnalysisError, StatusClassType.PostHybError, 
                                StatusClassType.ReportError, StatusClassType.ScanError, 
                                StatusClassType.ServiceError);
                            break;
                        case RunStatusFilters.Processing:
                            strList = string.Format("'{0}','{1}','{2}','{3}','{4}','{5}','{6}','{7}','{8}','{9}','{10}','{11}'",
                              StatusClassType.AnalysisComplete, StatusClassType.AnalysisProcessing,
                              StatusClassType.RunInProgress, StatusClassType.SystemResetProcessing, StatusClassType.PostHybComplete,
                              StatusClassType.ReportComplete, StatusClassType.ReportCompleteWithError,
                              StatusClassType.ScanComplete, StatusClassType.ServicePending,
                              StatusClassType.ScanProcessing, StatusClassType.PostHybProcessing, StatusClassType.ReportProcessing);
                            break;
                        case RunStatusFilters.Rescan:
                            strList = string.Format("'{0}','{1}','{2}','{3}','{4}','{5}','{6}'",
                                StatusClassType.RunRegistered, StatusClassType.PostHybComplete,
                                StatusClassType.ScanAbort, StatusClassType.ScanError, StatusClassType.ScanComplete,
                                StatusClassType.AnalysisComplete, StatusClassType.RunComplete);
                            break;
                        case RunStatusFilters.ResultsAvailable:
                        case RunStatusFilters.Scans:
                            strList = string.Format("'{0}','{1}','{2}','{3}','{4}'", StatusClassType.ScanComplete, 
                                StatusClassType.ScanAbort, StatusClassType.ScanError, 
                                StatusClassType.AnalysisComplete, StatusClassType.RunComplete);
                            break;
                        case RunStatusFilters.RunsEnded:
                            strList = string.Format("'{0}','{1}','{2}','{3}','{4}','{5}','{6}','{7}','{8}'",
                                StatusClassType.RunComplete, StatusClassType.ServiceComplete, StatusClassType.PostHybAbort, StatusClassType.ScanAbort,
                                StatusClassType.AnalysisError, StatusClassType.PostHybError, StatusClassType.ReportError,
                                StatusClassType.ScanError, StatusClassType.ServiceError);
                            break;
                        case RunStatusFilters.LogsAvailable:
                            strList = string.Format("'{0}','{1}'", StatusClassType.RunRegistered, StatusClassType.PostHybProcessing);
                            break;
                        case RunStatusFilters.CreatedOrProcessing:
                            strList = string.Format("'{0}','{1}','{2}','{3}','{4}','{5}','{6}','{7}','{8}','{9}','{10}','{11}','{12}'",
                                StatusClassType.RunRegistered,
                              StatusClassType.AnalysisComplete, StatusClassType.AnalysisProcessing,
                              StatusClassType.RunInProgress, StatusClassType.SystemResetProcessing, StatusClassType.PostHybComplete,
                              StatusClassType.ReportComplete, StatusClassType.ReportCompleteWithError,
                              StatusClassType.ScanComplete, StatusClassType.ServicePending,
                              StatusClassType.ScanProcessing, StatusClassType.PostHybProcessing, StatusClassType.ReportProcessing);
                            break;
                    }
                    // LogsAvailable inverts the test: a run qualifies when its status is outside
                    // the list or it has a run file row with a non-null DocumentID. Every other
                    // filter keeps runs whose status is in the list.
                    if (runFilter.StatusFilter != RunStatusFilters.LogsAvailable)
                        whereClause += string.Format("AND statusTypeTbl.{0} IN ({1}) ",
                            SchemaTableStatusTypes.Name, strList);
                    else
                        whereClause += string.Format("AND ((statusTypeTbl.{0} NOT IN ({1})) OR (runFilesTbl.{2} IS NOT NULL)) ",
                            SchemaTableStatusTypes.Name, strList, SchemaTableRunFiles.DocumentID);
                }

                // The same WHERE text goes into both statements, so the page rows and the total
                // count are drawn from the same set of runs.
                selectClause += whereClause;
                selectTotalRecsClause += whereClause;

                // begin group by section
                selectClause += SQLEditor.BuildGetRunsGroupByClause("runTbl");

                string strSort = "";

                // Only the primary sort key takes DESC; the run-name tie-breaker added for the
                // other keys always sorts ascending.
                if (runFilter.SortDescending)
                    strSort = "DESC ";

                string strOrderBy = "ORDER BY ";

                switch (runFilter.SortType)
                {
                    case RunSortFields.Name:
                        strOrderBy += string.Format("runTbl.{0} {1}",
                           runFilter.SortType, strSort);
                        break;
                    // The RunSortFields value is formatted straight into the column name, so its
                    // member names must match run table columns. Example: UpdatedDate, descending,
                    // gives ORDER BY runTbl.UpdatedDate DESC , runTbl.Name.
                    case RunSortFields.UpdatedDate:
                    case RunSortFields.Comments:
                        strOrderBy += string.Format("runTbl.{0} {1}, runTbl.{2} ",
                           runFilter.SortType, strSort,
                           SchemaTableRuns.Name);
                        break;
                    // SampleCount and ParentStatus are select-list aliases, which SQL Server
                    // allows in ORDER BY.
                    case RunSortFields.SampleCount:
                        strOrderBy += string.Format("SampleCount {0}, runTbl.{1} ",
                           strSort,
                           SchemaTableRuns.Name);
                        break;
                    case RunSortFields.Status:
                        strOrderBy += string.Format("ParentStatus {0}, runTbl.{1} ",
                           strSort,
                           SchemaTableRuns.Name);
                        break;
                }

                // ORDER BY has to be in place before OFFSET/FETCH, which SQL Server accepts only
                // after an ORDER BY clause.
                selectClause += strOrderBy; ;

                // Paging applies only when both page number and page size are positive, with pages
                // counted from 1. Example: page 3 with 20 per page skips (3-1)*20 = 40 rows and
                // fetches rows 41 to 60. Otherwise every matching run is returned.
                if (runFilter.CurrentPageNumber > 0 && runFilter.RecordsPerPage > 0)
                {
                    int pageSkipIndex = (runFilter.CurrentPageNumber - 1) * runFilter.RecordsPerPage;

                    selectClause += string.Format("OFFSET {0} ROWS " +
                         "FETCH NEXT {1} ROWS ONLY ",
                         pageSkipIndex,
                         runFilter.RecordsPerPage);
                }

                cmd.CommandText = selectClause;

                r = cmd.ExecuteReader();

                // A page past the last matching run also has no rows, so it returns null with No
                // runs. and TotalRecords is never computed.
                if(!r.HasRows)
                {
                    m_Error = "No runs.";
                    return null;
                }
                while (r.Read())
                {
                    if (r.FieldCount == 0)
                    {
                        m_Error = "Unable to get runs - no fields returned for run record.";
                        return null;
                    }
                    if (r.FieldCount != iColumnCount)
                    {
                        m_Error = string.Format("Unable to get runs - invalid number of fields returned {0}/{1}",
                            r.FieldCount, iColumnCount);
                        return null;
                    }
                    run = SQLEditor.MapRecordToRun(r);
                    runList.Add(run);
                }
                // The reader must be closed before ExecuteScalar reuses the command for the count.
                r.Close();

                runs = (Run[])runList.ToArray(typeof(Run));
                runList.Clear();

                rqResults.Runs = runs;

                // The text and run-type parameters are still attached here because the count
                // statement uses the same placeholders; they are removed only in the finally
                // block.
                cmd.CommandText = selectTotalRecsClause;
                // SQL Server's COUNT returns an int, so the boxed result unboxes directly to int.
                rqResults.TotalRecords = (int)cmd.ExecuteScalar();

                return rqResults;
            }
            catch (Exception e)
            {
                m_Error = string.Format("Failed to get runs - {0}", e.ToString());
                return null;
            }
            finally
            {
                if ((r != null) && (!r.IsClosed))
                    r.Close();
                // Parameter removal sits here so it runs on every exit path, including exceptions,
                // after both statements have had their chance to use the parameters.
                if (textParam != null)
                    cmd.Parameters.Remove(textParam);
                if (typeParam != null)
                    cmd.Parameters.Remove(typeParam);
            }
        }

        
    }
}
