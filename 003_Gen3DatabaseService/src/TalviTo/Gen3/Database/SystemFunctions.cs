/*
 * Reads samples, their assay attributes, their status history and the files of a run from a SQL
 * Server database, each method building SQL text from schema enums and running it on a SqlCommand
 * the caller passes in. The same command object is reused from one query to the next, so each
 * method closes its reader in a finally block, and the two run-file methods also remove their
 * @runName parameter there. Each row that gets mapped is first checked for width: it must match
 * the number of members in the schema enum plus the joined columns, and only then does an
 * SQLEditor mapper turn it into an object. The query methods catch every exception and return
 * false or null, leaving a description in the class's m_Error field. No rows likewise yields null
 * rather than an empty array. GetSystemSampleById closes its own reader and then calls
 * GetSampleAttributesBySampleId on the same command.
 */
using System;
using System.Collections;
using System.Data.SqlClient;

namespace TalviTo.Gen3.Database
{
    /// <summary>
    /// Summary description for SystemProcessData.
    /// </summary>
    public partial class SystemProcessData
    {
        /// <summary>
        /// Check for existence of sample in the samples table
        /// </summary>
        public bool ExistsSystemSample(SqlCommand cmd, Sample sample)
        {
            // Define objects.
            SqlDataReader reader = null;
            string columns = "";
            string tableName = "";
            string conditions = "";
            string statement = "";

            try
            {
                // Build our select statement.
                columns = string.Format("{0}", SchemaTableSamples.SampleID.ToString());
                // Enum values format as their member names, so each SchemaTables and column enum
                // member must be spelled exactly like the database table or column it stands for.
                tableName = SchemaTables.Samples.ToString();
                conditions = string.Format("{0}={1}",
                    SchemaTableSamples.SampleID.ToString(), sample.ID);
                // SQLEditor joins the column, table and condition parts into one SELECT. Only the
                // ID column is asked for, because just the presence of a row matters here.
                statement = SQLEditor.BuildSQLSelectStatement(columns, tableName, conditions);

                // Set query and execute it.
                cmd.CommandText = statement;
                reader = cmd.ExecuteReader();
                // HasRows answers the existence question without reading any row. The finally
                // block still closes the reader, so the shared command's connection is free for
                // the caller's next query.
                if (reader.HasRows == false)
                {
                    return false;
                }
                else
                {
                    return true;
                }

            }
            catch (Exception ex)
            {
                // A failed query also yields false, so false means either no such sample or an
                // error. Only the error case writes m_Error here; a plain not-found result leaves
                // m_Error as it was.
                m_Error = string.Format("Failed to check if sample {0} with ID {1} exists - {2}", sample.Name, sample.ID, ex.ToString());
                return false;
            }

            finally
            {
                // Close reader.
                if (reader != null && !reader.IsClosed)
                {
                    // Closing in finally covers every exit from the try, including both returns
                    // inside it.
                    reader.Close();
                }
            }

        }

        /// <summary>
        /// Get a sample from the system db using an id.
        /// </summary>
        public Sample GetSystemSampleById(SqlCommand cmd, int sampleid)
        {
            // Define objects.
            Sample wcfSample = null;
            SqlDataReader reader = null;
            string query = "";

            // Define local vars.
            int joinColCount = SQLEditor.SampleJoinColCount;
            // The expected width is one column per SchemaTableSamples member, for sampleTbl.*,
            // plus the joined columns counted by SQLEditor.SampleJoinColCount. With, say, 12
            // members and a join count of 3, any row that is not exactly 15 fields wide is
            // rejected.
            int sampleColCount = Enum.GetNames(typeof(SchemaTableSamples)).Length + joinColCount;

            try
            {

                // Build our query.
                query = string.Format("SELECT sampleTbl.*, statusTypeTbl.{0}, userTbl.{1}, runTbl.{2} ",
                    SchemaTableStatusTypes.Name,
                    SchemaTableUsers.Name,
                    SchemaTableRuns.Name);

                query += string.Format("FROM {0} sampleTbl ",
                    SchemaTables.Samples);

                // The run join supplies runTbl's name column that the SELECT appends after the
                // sample columns.
                query += string.Format("INNER JOIN {0} runTbl ON sampleTbl.{1} = runTbl.{2} ",
                    SchemaTables.Runs,
                    SchemaTableSamples.RunID,
                    SchemaTableRuns.RunID);

                // The sample id filter sits in this join's ON clause rather than in a WHERE. With
                // inner joins this still limits the result to that one sample. The id is an int,
                // so it is formatted as plain digits.
                query += string.Format("INNER JOIN {0} statusTypeTbl ON sampleTbl.{1} = {2} AND sampleTbl.{3} = statusTypeTbl.{4} ",
                    SchemaTables.StatusTypes,
                    SchemaTableSamples.SampleID, sampleid,
                    SchemaTableSamples.CurrentStatusTypeID,
                    SchemaTableStatusTypes.StatusTypeID);

                // All joins are inner joins. A sample whose run, current status type or creating
                // user has no matching row therefore returns nothing and is reported as an unknown
                // id.
                query += string.Format("INNER JOIN {0} userTbl ON sampleTbl.{1} = userTbl.{2}",
                    SchemaTables.Users,
                    SchemaTableSamples.CreatedUserID,
                    SchemaTableUsers.UserID);

                // Query the db.
                cmd.CommandText = query;
                reader = cmd.ExecuteReader();
                // An absent sample gives null and the "Unknown sample id." message, not an
                // exception.
                if (reader.HasRows == false)
                {
                    m_Error = "Unknown sample id.";
                    return null;
                }
                else
                {
                    // Only the first row is read, on the expectation that a sample id matches a
                    // single sample row.
                    if (reader.Read() == true)
                    {
                        // Sererly check the record contents.
                        if (reader.FieldCount == 0)
                        {
                            m_Error = "Unable to get sample - no fields returned for sample record.";
                            return null;
                        }
                        // A width mismatch usually means the table and its schema enum have
                        // drifted apart. The sample is refused rather than mapped by wrong column
                        // positions.
                        if (reader.FieldCount != sampleColCount)
                        {
                            m_Error = string.Format("Unable to get samples - invalid number of fields returned {0}/{1}",
                                reader.FieldCount, sampleColCount);
                            return null;
                        }
                        wcfSample = SQLEditor.MapRecordToSample(reader);
                        // The reader is closed before the attribute lookup below reuses the same
                        // command. A second ExecuteReader on a connection whose reader is still
                        // open fails unless the connection allows multiple active result sets.
                        reader.Close();
                    }
                    else
                    {
                        m_Error = "Unable to get sample.";
                        return null;
                    }
                }
                // GetSampleAttributesBySampleId returns null when the sample has no attributes.
                // The sample is then still returned with null Attributes, while m_Error holds "No
                // assay attributes.".
                wcfSample.Attributes = GetSampleAttributesBySampleId(cmd, wcfSample);
                return wcfSample;
            }

            catch (Exception ex)
            {
                // Errors from this method's own query land here. The attribute lookup catches its
                // own exceptions and signals them only through null and m_Error.
                m_Error = string.Format("Failed to get sample {0} - {1}",
                    sampleid, ex.ToString());
                return null;
            }

            finally
            {
                // Close reader.
                if (reader != null && !reader.IsClosed)
                {
                    reader.Close();
                }
            }
        }

       /// <summary>
       /// Replaces the sample's referenced objects, which may carry only an ID, with full records
       /// loaded through the same command, one lookup after another. Consumable, code set and scan
       /// info are reloaded only when already set; status info is looked up every time from the
       /// sample's CurrentStatus name. Each property takes whatever its lookup returns. Nothing
       /// here catches exceptions, so a lookup that throws stops the remaining ones.
       /// </summary>
       public void GetSampleForeignKeyNames(SqlCommand cmd, Sample sample)
       {

            if (sample.CodesetConsumble != null)
            {
                // The consumable is reloaded by the ID of the object already on the sample.
                sample.CodesetConsumble = this.GetSystemConsumableByID(cmd, sample.CodesetConsumble.ID);
            }

            // Get codeset information
            if (sample.CodeSetInfo != null)
            {
                sample.CodeSetInfo = this.GetSystemCodeSetById(cmd, sample.CodeSetInfo.ID);
                // A missing code set is the only lookup result recorded: the current m_Error text
                // is passed to SampleTrackingMgr.RecordEvent.
                if (sample.CodeSetInfo == null)
                {
                    SampleTrackingMgr.RecordEvent(m_Error);
                }
            }

            // Get status info
            sample.StatusInfo = this.GetStatusTypeByName(cmd, sample.CurrentStatus);

            // Get scanner info
            if (sample.ScanInfo != null)
            {
                // Scan info is refreshed from its ID, in the same way as the consumable and code
                // set.
                sample.ScanInfo = this.GetScanTypeById(cmd, sample.ScanInfo.ID);
            }

       }

        /// <summary>
        /// Get an array of a sample's assay attributes.
        /// </summary>
        public SampleAttribute[] GetSampleAttributesBySampleId(SqlCommand cmd, Sample wcfSample)
        {
            // Define objects.
            ArrayList sampleAttributesAL = new ArrayList();
            SampleAttribute[] wcfSampleAttributes = null;
            SampleAttribute wcfSampleAttribute = null;
            SqlDataReader reader = null;
            string query;

            // Define local vars.
            int sampleAttributesColCount =
                Enum.GetNames(typeof(SchemaTableSampleAssayAttributes)).Length + 3;

            // The expected width adds 3 to the SchemaTableSampleAssayAttributes member count for
            // the three asyAttTbl columns selected after sampleAttTbl.*: attribute name, display
            // name and assay id.
            try
            {

                // Build our query.
                query = string.Format("SELECT sampleAttTbl.*, asyAttTbl.{0}, asyAttTbl.{1}, asyAttTbl.{2} ",
                    SchemaTableAssayAttributes.AttributeName,
                    SchemaTableAssayAttributes.DisplayName,
                    SchemaTableAssayAttributes.AssayID);

                query += string.Format("FROM {0} sampleAttTbl ",
                    SchemaTables.SampleAssayAttributes);

                // The samples join only carries the filter to the given sample's ID; none of its
                // columns are selected.
                query += string.Format("INNER JOIN {0} sampleTbl ON sampleTbl.{1} = {2} AND sampleTbl.{3} = sampleAttTbl.{4} ",
                    SchemaTables.Samples,
                    SchemaTableSamples.SampleID, wcfSample.ID,
                    SchemaTableSamples.SampleID,
                    SchemaTableSampleAssayAttributes.SampleID);

                // The assay attribute join supplies the names and assay id. An attribute row with
                // no matching assay attribute drops out of the result.
                query += string.Format("INNER JOIN {0} asyAttTbl ON sampleAttTbl.{1} = asyAttTbl.{2}",
                    SchemaTables.AssayAttributes,
                    SchemaTableSampleAssayAttributes.AssayAttributeID,
                    SchemaTableAssayAttributes.AssayAttributeID);

                // Query the db.
                cmd.CommandText = query;
                reader = cmd.ExecuteReader();
                // A sample with no attributes gives null and "No assay attributes.", which
                // GetSystemSampleById passes straight into Attributes.
                if (reader.HasRows == false)
                {
                    m_Error = "No assay attributes.";
                    return null;
                }
                else
                {
                    // One row with a wrong width aborts the whole call with null, discarding the
                    // attributes already collected.
                    while (reader.Read() == true)
                    {
                        // Severly check the record contents.
                        if (reader.FieldCount == 0)
                        {
                            m_Error = "Unable to get sample attributes - no fields returned for sample attributes record.";
                            return null;
                        }
                        if (reader.FieldCount != sampleAttributesColCount)
                        {
                            m_Error = string.Format("Unable to get sample attributes - invalid number of fields returned {0}/{1}",
                                reader.FieldCount, sampleAttributesColCount);
                            return null;
                        }
                        wcfSampleAttribute = SQLEditor.MapRecordToSampleAttribute(reader);
                        sampleAttributesAL.Add(wcfSampleAttribute);
                    }
                    reader.Close();
                }
                // The untyped ArrayList is copied into a typed array, which is the array returned
                // to the caller.
                wcfSampleAttributes = (SampleAttribute[])sampleAttributesAL.ToArray(typeof(SampleAttribute));
                sampleAttributesAL.Clear();
                return wcfSampleAttributes;
            }

            catch (Exception ex)
            {
                m_Error = string.Format("Failed to get sample attributes - {0}",
                    ex.ToString());
                return null;
            }

            finally
            {
                // Close reader.
                if (reader != null && !reader.IsClosed)
                {
                    reader.Close();
                }
            }
        }

        /// <summary>
        /// Get an array of sample history objects for a sample and an optional status.
        /// </summary>
        public SampleHistory[] GetSystemSampleHistory(SqlCommand cmd, Sample sample, StatusClassType status)
        {
            // Define objects.
            ArrayList historyAL = new ArrayList();
            SampleHistory wcfSampleHistory = null;
            SampleHistory[] wcfSampleHistoryCollection = null;
            SqlDataReader reader = null;
            // statusId stays -1 when no status is given, because the lookup happens only in the
            // filtered branch.
            int statusId = -1;
            string query = "";

            // Define local vars.
            int sampleHistoryColCount =
                Enum.GetNames(typeof(SchemaTableSampleHistory)).Length + 3;

            // The +3 in the expected history width covers the status name, sample name and user
            // name columns added after historyTbl.*.
            try
            {
                // StatusClassType.None means no status filter: every history entry of the sample
                // is returned.
                if (status == StatusClassType.None)
                {
                    query = string.Format("SELECT historyTbl.*, statusTypeTbl.{0}, samplesTbl.{1}, usersTbl.{2} ",
                        SchemaTableStatusTypes.Name, SchemaTableSamples.Name, SchemaTableUsers.Name);

                    query += string.Format("FROM {0} historyTbl ",
                        SchemaTables.SampleHistory);

                    query += string.Format("INNER JOIN {0} statusTypeTbl ON historyTbl.{1} = {2} AND historyTbl.{3} = statusTypeTbl.{4} ",
                        SchemaTables.StatusTypes,
                        SchemaTableSampleHistory.SampleID, sample.ID,
                        SchemaTableSampleHistory.StatusTypeID,
                        SchemaTableStatusTypes.StatusTypeID);

                    // The samples table is tied to the same constant sample id rather than to
                    // historyTbl, so exactly one sample row pairs with each history row.
                    query += string.Format("INNER JOIN {0} samplesTbl ON samplesTbl.{1} = {2} ",
                        SchemaTables.Samples, SchemaTableSamples.SampleID, sample.ID);

                    query += string.Format("INNER JOIN {0} usersTbl ON usersTbl.{1} = historyTbl.{2}",
                        SchemaTables.Users, SchemaTableUsers.UserID, SchemaTableSampleHistory.UserID);
                }
                else
                {
                    // A specific status is first turned into its status type id, through a query
                    // on the same command, and then used as an extra join condition.
                    statusId = GetStatusIdByName(cmd, status);
                    query = string.Format("SELECT historyTbl.*, statusTypeTbl.{0}, samplesTbl.{1}, usersTbl.{2} ",
                        SchemaTableStatusTypes.Name, SchemaTableSamples.Name, SchemaTableUsers.Name);

                    query += string.Format("FROM {0} historyTbl ",
                        SchemaTables.SampleHistory);

                    // A history entry is kept only when its sample id and status type id both
                    // match and its status type row exists.
                    query += string.Format("INNER JOIN {0} statusTypeTbl ON historyTbl.{1} = {2} AND historyTbl.{3} = {4} AND historyTbl.{5} = statusTypeTbl.{6} ",
                        SchemaTables.StatusTypes,
                        SchemaTableSampleHistory.SampleID, sample.ID,
                        SchemaTableSampleHistory.StatusTypeID, statusId,
                        SchemaTableSampleHistory.StatusTypeID,
                        SchemaTableStatusTypes.StatusTypeID);

                    query += string.Format("INNER JOIN {0} samplesTbl ON samplesTbl.{1} = {2} ",
                        SchemaTables.Samples, SchemaTableSamples.SampleID, sample.ID);

                    query += string.Format("INNER JOIN {0} usersTbl ON usersTbl.{1} = historyTbl.{2}",
                        SchemaTables.Users, SchemaTableUsers.UserID, SchemaTableSampleHistory.UserID);
                }

                // Query the db.
                cmd.CommandText = query;
                reader = cmd.ExecuteReader();
                // No history, or none with the requested status, returns null rather than an empty
                // array.
                if (reader.HasRows == false)
                {
                    m_Error = "No sample history.";
                    return null;
                }
                else
                {
                    // As with attributes, one row of the wrong width discards the whole history
                    // and returns null.
                    while (reader.Read() != false)
                    {
                        // Severly check record contents.
                        if (reader.FieldCount == 0)
                        {
                            m_Error = "Unable to get sample history - no fields returned.";
                            return null;
                        }
                        if (reader.FieldCount != sampleHistoryColCount)
                        {
                            m_Error = string.Format("Unable to get sample history - invalid number of fields returned {0}/{1}",
                                reader.FieldCount, sampleHistoryColCount);
                            return null;
                        }
                        wcfSampleHistory = SQLEditor.MapRecordToSampleHistory(reader);
                        historyAL.Add(wcfSampleHistory);
                    }
                    reader.Close();
                }
                // The collected entries come back in the order the reader returned them; the query
                // has no ORDER BY.
                wcfSampleHistoryCollection = (SampleHistory[])historyAL.ToArray(typeof(SampleHistory));
                historyAL.Clear();
                return wcfSampleHistoryCollection;
            }

            catch (Exception ex)
            {
                m_Error = string.Format("Failed to get sample history - {0}",
                    ex.ToString());
                return null;
            }

            finally
            {
                // Close reader.
                if (reader != null && !reader.IsClosed)
                {
                    reader.Close();
                }
            }

        }

        /// <summary>
        /// Get an array of sample files
        /// </summary>
        public RunFile[] GetSystemRunFilesByRun(SqlCommand cmd, string run)
        {
            ArrayList runFilesAL = new ArrayList();
            RunFile wcfRunFile = null;
            RunFile[] wcfRunFiles = null;
            SqlDataReader reader = null;
            string query = "";

            // Define local vars.
            int fileJoinColCount = SQLEditor.FileJoinColCount;
            // The expected width is the SchemaTableRunFiles member count plus
            // SQLEditor.FileJoinColCount, which accounts for the document and file type columns
            // added to fileTbl.*.
            int runFileColCount = Enum.GetNames(typeof(SchemaTableRunFiles)).Length + fileJoinColCount;

            // The SELECT adds the document's file type id, the PathName() of its Content column,
            // SQL Server's function returning the FILESTREAM path of that value, and the file
            // type's Type and Description.
            try
            {
                // Build our query.
                query = string.Format("SELECT fileTbl.*, docTbl.{0}, docTbl.{1}.PathName(), fileTypeTbl.{2}, fileTypeTbl.{3} ",
                    SchemaTableDocuments.FileTypeID, SchemaTableDocuments.Content, SchemaTableFileTypes.Type, SchemaTableFileTypes.Description);

                query += string.Format("FROM {0} fileTbl ",
                    SchemaTables.RunFiles);

                query += string.Format("INNER JOIN {0} docTbl ON fileTbl.{1} = docTbl.{2} ",
                    SchemaTables.Documents,
                    SchemaTableRunFiles.DocumentID,
                    SchemaTableDocuments.DocumentID);

                query += string.Format("INNER JOIN {0} fileTypeTbl ON docTbl.{1} = fileTypeTbl.{2} ",
                    SchemaTables.FileTypes,
                    SchemaTableDocuments.FileTypeID,
                    SchemaTableFileTypes.FileTypeID);

                // The run is matched by name through the @runName parameter, not by id.
                query += string.Format("INNER JOIN {0} runTbl ON fileTbl.{1} = runTbl.{2} AND runTbl.{3} = @runName",
                    SchemaTables.Runs,
                    SchemaTableRunFiles.RunID,
                    SchemaTableRuns.RunID,
                    SchemaTableRuns.Name);

                // Query the db
                cmd.CommandText = query;
                // A null run is sent as an empty string, so it matches only a run whose name is
                // empty.
                cmd.Parameters.AddWithValue("@runName", run ?? string.Empty);
                reader = cmd.ExecuteReader();
                // A run with no files, or no such run, gives null and an error naming the run.
                if (reader.HasRows == false)
                {
                    m_Error = "No files. (Run: " + run + ")";
                    return null;
                }
                else
                {
                    while (reader.Read() != false)
                    {
                        // Check record contents
                        if (reader.FieldCount == 0)
                        {
                            m_Error = "Unable to get files - no fields returned.";
                            return null;
                        }
                        if (reader.FieldCount != runFileColCount)
                        {
                            m_Error = string.Format("Unable to get Run files Run Name - invalid number of fields returned {0}/{1}",
                                reader.FieldCount, runFileColCount);
                            return null;
                        }
                        // Each row is mapped by SQLEditor.MapRecordToRunFile after passing the
                        // width check above.
                        wcfRunFile = SQLEditor.MapRecordToRunFile(reader);
                        runFilesAL.Add(wcfRunFile);
                    }
                    reader.Close();
                }

                wcfRunFiles = (RunFile[])runFilesAL.ToArray(typeof(RunFile));
                runFilesAL.Clear();
                return wcfRunFiles;
            }

            catch (Exception ex)
            {
                m_Error = string.Format("Failed to get files - {0}",
                    ex.ToString());
                return null;
            }

            finally
            {
                // Close reader.
                if (reader != null && !reader.IsClosed)
                {
                    reader.Close();
                }

                // Remove the run name parameter.
                if (cmd != null && cmd.Parameters.Contains("@runName"))
                {
                    // Removing @runName leaves the shared command without that parameter.
                    // Otherwise the next call that adds it would carry it twice.
                    cmd.Parameters.RemoveAt("@runName");
                }
            }
        }

        // <summary>
        // Get an array of sample files
        // </summary>
        public SampleFile[] GetSystemSampleFilesByRun(SqlCommand cmd, string run, FileType filetype, DateFilterType dateType)
        {
            ArrayList sampleFilesAL = new ArrayList();
            SampleFile wcfSampleFile = null;
            SampleFile[] wcfSampleFiles = null;
            SqlDataReader reader = null;
            string query = "";

            // Define local vars.
            int fileJoinColCount = SQLEditor.FileJoinColCount;
            // The expected width is the SchemaTableSampleFiles member count plus
            // SQLEditor.FileJoinColCount for the document and file type columns.
            int sampleFileColCount = Enum.GetNames(typeof(SchemaTableSampleFiles)).Length + fileJoinColCount;

            try
            {
                GetStatusIdByName(cmd, StatusClassType.FileCurrent);

                // Four query shapes come from two choices. FileType.ALL or one named type decides
                // whether file types are filtered. DateFilterType.All, or a date filter, decides
                // whether each sample's every file is returned or only those at its newest or
                // oldest creation date.
                if (filetype == FileType.ALL)
                {
                    // With no filters, every file of every sample in the named run is returned.
                    if (dateType == DateFilterType.All)
                    {
                        // Build our query.
                        query = string.Format("SELECT fileTbl.*, docTbl.{0}, docTbl.{1}.PathName(), fileTypeTbl.{2}, fileTypeTbl.{3} ",
                            SchemaTableDocuments.FileTypeID, SchemaTableDocuments.Content, SchemaTableFileTypes.Type, SchemaTableFileTypes.Description);

                        query += string.Format("FROM {0} fileTbl ",
                            SchemaTables.SampleFiles);

                        query += string.Format("INNER JOIN {0} docTbl ON fileTbl.{1} = docTbl.{2} ",
                            SchemaTables.Documents,
                            SchemaTableSampleFiles.DocumentID,
                            SchemaTableDocuments.DocumentID);

                        query += string.Format("INNER JOIN {0} fileTypeTbl ON docTbl.{1} = fileTypeTbl.{2} ",
                            SchemaTables.FileTypes,
                            SchemaTableDocuments.FileTypeID,
                            SchemaTableFileTypes.FileTypeID);

                        query += string.Format("INNER JOIN {0} sampleTbl ON fileTbl.{1} = sampleTbl.{2} ",
                            SchemaTables.Samples,
                            SchemaTableSampleFiles.SampleID,
                            SchemaTableSamples.SampleID);

                        // Files reach the run through their sample's RunID, and the run is again
                        // matched by @runName.
                        query += string.Format("INNER JOIN {0} runTbl ON sampleTbl.{1} = runTbl.{2} AND runTbl.{3} = @runName ",
                            SchemaTables.Runs,
                            SchemaTableSamples.RunID,
                            SchemaTableRuns.RunID,
                            SchemaTableRuns.Name);

                    }
                    else
                    {
                        // Date-filtered query: the derived table ResultSet finds one extreme
                        // creation date per group, and the outer query joins back to the files
                        // created at that date. DISTINCT drops duplicate rows the join-back can
                        // produce.
                        query = string.Format("SELECT DISTINCT fileTbl1.*, docTbl1.{0}, docTbl1.{1}.PathName(), fileTypeTbl1.{2}, fileTypeTbl1.{3} ",
                            SchemaTableDocuments.FileTypeID, SchemaTableDocuments.Content, SchemaTableFileTypes.Type, SchemaTableFileTypes.Description);
                        query += string.Format("FROM ");

                        query += string.Format("(");

                        // MostRecent takes MAX of the creation date; any other non-All date type
                        // takes MIN. For a sample with files made at 09:00 and 10:00, MostRecent
                        // keeps the 10:00 file and the other filter keeps the 09:00 file.
                        if (dateType == DateFilterType.MostRecent)
                        {
                            query += string.Format("SELECT fileTbl.{0}, MAX(fileTbl.{1}) as {2} ",
                                SchemaTableSampleFiles.SampleID, SchemaTableSampleFiles.CreatedDate, SchemaTableSampleFiles.CreatedDate);
                        }
                        else
                        {
                            query += string.Format("SELECT fileTbl.{0}, MIN(fileTbl.{1}) as {2} ",
                                SchemaTableSampleFiles.SampleID, SchemaTableSampleFiles.CreatedDate, SchemaTableSampleFiles.CreatedDate);
                        }

                        query += string.Format("FROM {0} fileTbl ",
                            SchemaTables.SampleFiles);

                        query += string.Format("INNER JOIN {0} docTbl ON fileTbl.{1} = docTbl.{2} ",
                            SchemaTables.Documents,
                            SchemaTableSampleFiles.DocumentID,
                            SchemaTableDocuments.DocumentID);

                        query += string.Format("INNER JOIN {0} sampleTbl ON fileTbl.{1} = sampleTbl.{2} ",
                            SchemaTables.Samples,
                            SchemaTableSampleFiles.SampleID,
                            SchemaTableSamples.SampleID);

                        query += string.Format("INNER JOIN {0} runTbl ON sampleTbl.{1} = runTbl.{2} AND runTbl.{3} = @runName ",
                            SchemaTables.Runs,
                            SchemaTableSamples.RunID,
                            SchemaTableRuns.RunID,
                            SchemaTableRuns.Name);

                        // When all file types are wanted, the extreme date is found per sample and
                        // per file type, so each type can contribute its own newest or oldest
                        // file.
                        query += string.Format("GROUP BY fileTbl.{0}, docTbl.{1}",
                            SchemaTableSampleFiles.SampleID,
                            SchemaTableDocuments.FileTypeID);

                        query += string.Format(") as ResultSet ");

                        // The join back matches on sample id and creation date only. Files that
                        // share the extreme timestamp for a sample all come back.
                        query += string.Format("INNER JOIN {0} fileTbl1 ON fileTbl1.{1} = ResultSet.{2} AND fileTbl1.{3} = ResultSet.{4} ",
                                SchemaTables.SampleFiles,
                                SchemaTableSampleFiles.SampleID, SchemaTableSampleFiles.SampleID,
                                SchemaTableSampleFiles.CreatedDate, SchemaTableSampleFiles.CreatedDate);

                        query += string.Format("INNER JOIN {0} docTbl1 ON fileTbl1.{1} = docTbl1.{2} ",
                            SchemaTables.Documents,
                            SchemaTableSampleFiles.DocumentID,
                            SchemaTableDocuments.DocumentID);

                        query += string.Format("INNER JOIN {0} fileTypeTbl1 ON docTbl1.{1} = fileTypeTbl1.{2} ",
                            SchemaTables.FileTypes,
                            SchemaTableDocuments.FileTypeID,
                            SchemaTableFileTypes.FileTypeID);
                    }
                }
                else
                {
                    // One file type is requested: the type filter is added to the file type join.
                    if (dateType == DateFilterType.All)
                    {
                        query = string.Format("SELECT fileTbl.*, docTbl.{0}, docTbl.{1}.PathName(), fileTypeTbl.{2}, fileTypeTbl.{3} ",
                            SchemaTableDocuments.FileTypeID, SchemaTableDocuments.Content, SchemaTableFileTypes.Type, SchemaTableFileTypes.Description);

                        query += string.Format("FROM {0} fileTbl ",
                            SchemaTables.SampleFiles);

                        query += string.Format("INNER JOIN {0} docTbl ON fileTbl.{1} = docTbl.{2} ",
                            SchemaTables.Documents,
                            SchemaTableSampleFiles.DocumentID,
                            SchemaTableDocuments.DocumentID);

                        // The FileType value formats as its member name inside quotes, so it must
                        // equal the Type text stored in the file types table.
                        query += string.Format("INNER JOIN {0} fileTypeTbl ON docTbl.{1} = fileTypeTbl.{2}  AND fileTypeTbl.{3} = '{4}' ",
                            SchemaTables.FileTypes,
                            SchemaTableDocuments.FileTypeID,
                            SchemaTableFileTypes.FileTypeID,
                            SchemaTableFileTypes.Type, filetype);

                        query += string.Format("INNER JOIN {0} sampleTbl ON fileTbl.{1} = sampleTbl.{2} ",
                            SchemaTables.Samples,
                            SchemaTableSampleFiles.SampleID,
                            SchemaTableSamples.SampleID);

                        query += string.Format("INNER JOIN {0} runTbl ON sampleTbl.{1} = runTbl.{2} AND runTbl.{3} = @runName",
                            SchemaTables.Runs,
                            SchemaTableSamples.RunID,
                            SchemaTableRuns.RunID,
                            SchemaTableRuns.Name);
                    }
                    else
                    {
                        // This is the same date-filtered shape as for all types, with the type
                        // filter applied inside and outside the derived table.
                        query = string.Format("SELECT DISTINCT fileTbl1.*, docTbl1.{0}, docTbl1.{1}.PathName(), fileTypeTbl1.{2}, fileTypeTbl1.{3} ",
                            SchemaTableDocuments.FileTypeID, SchemaTableDocuments.Content, SchemaTableFileTypes.Type, SchemaTableFileTypes.Description);
                        query += string.Format("FROM ");

                        query += string.Format("(");

                        if (dateType == DateFilterType.MostRecent)
                        {
                            query += string.Format("SELECT fileTbl.{0}, MAX(fileTbl.{1}) as {2} ",
                                SchemaTableSampleFiles.SampleID, SchemaTableSampleFiles.CreatedDate, SchemaTableSampleFiles.CreatedDate);
                        }
                        else
                        {
                            query += string.Format("SELECT fileTbl.{0}, MIN(fileTbl.{1}) as {2} ",
                                SchemaTableSampleFiles.SampleID, SchemaTableSampleFiles.CreatedDate, SchemaTableSampleFiles.CreatedDate);
                        }

                        query += string.Format("FROM {0} fileTbl ",
                            SchemaTables.SampleFiles);

                        query += string.Format("INNER JOIN {0} docTbl ON fileTbl.{1} = docTbl.{2} ",
                            SchemaTables.Documents,
                            SchemaTableSampleFiles.DocumentID,
                            SchemaTableDocuments.DocumentID);

                        query += string.Format("INNER JOIN {0} fileTypeTbl ON docTbl.{1} = fileTypeTbl.{2} AND fileTypeTbl.{3} = '{4}' ",
                            SchemaTables.FileTypes,
                            SchemaTableDocuments.FileTypeID,
                            SchemaTableFileTypes.FileTypeID,
                            SchemaTableFileTypes.Type, filetype);

                        query += string.Format("INNER JOIN {0} sampleTbl ON fileTbl.{1} = sampleTbl.{2} ",
                            SchemaTables.Samples,
                            SchemaTableSampleFiles.SampleID,
                            SchemaTableSamples.SampleID);

                        query += string.Format("INNER JOIN {0} runTbl ON sampleTbl.{1} = runTbl.{2} AND runTbl.{3} = @runName ",
                            SchemaTables.Runs,
                            SchemaTableSamples.RunID,
                            SchemaTableRuns.RunID,
                            SchemaTableRuns.Name);

                        // Only files of the requested type reach the grouping, so one extreme date
                        // per sample is enough.
                        query += string.Format("GROUP BY fileTbl.{0}",
                            SchemaTableSampleFiles.SampleID);

                        query += string.Format(") as ResultSet ");

                        query += string.Format("INNER JOIN {0} fileTbl1 ON fileTbl1.{1} = ResultSet.{2} AND fileTbl1.{3} = ResultSet.{4} ",
                                SchemaTables.SampleFiles,
                                SchemaTableSampleFiles.SampleID, SchemaTableSampleFiles.SampleID,
                                SchemaTableSampleFiles.CreatedDate, SchemaTableSampleFiles.CreatedDate);

                        query += string.Format("INNER JOIN {0} docTbl1 ON fileTbl1.{1} = docTbl1.{2} ",
                            SchemaTables.Documents,
                            SchemaTableSampleFiles.DocumentID,
                            SchemaTableDocuments.DocumentID);

                        // The type filter is applied again here. The join back on sample and date
                        // alone could also pull in files of other types created at the same
                        // instant.
                        query += string.Format("INNER JOIN {0} fileTypeTbl1 ON docTbl1.{1} = fileTypeTbl1.{2} AND fileTypeTbl1.{3} = '{4}' ",
                            SchemaTables.FileTypes,
                            SchemaTableDocuments.FileTypeID,
                            SchemaTableFileTypes.FileTypeID,
                            SchemaTableFileTypes.Type, filetype);

                    }
                }

                cmd.CommandText = query;
                // @runName is bound after the query text is chosen; every one of the four shapes
                // refers to it.
                cmd.Parameters.AddWithValue("@runName", run ?? string.Empty);
                reader = cmd.ExecuteReader();
                if (reader.HasRows == false)
                {
                    // The message names the run, or says it was null, together with both filters,
                    // so an empty result can be traced to its inputs.
                    m_Error = string.Format("No files. (Run:{0} File Type:{1} Date Type:{2}", 
                                                run ?? "Run Name is 'null'", filetype, dateType);
                    return null;
                }
                else
                {
                    while (reader.Read() != false)
                    {
                        // Check record contents
                        if (reader.FieldCount == 0)
                        {
                            m_Error = "Unable to get files - no fields returned.";
                            return null;
                        }
                        // Each of the four shapes returns fileTbl.* or fileTbl1.* plus the same
                        // four joined columns, so one width applies to all of them.
                        if (reader.FieldCount != sampleFileColCount)
                        {
                            m_Error = string.Format("Unable to get Sample files by Run - invalid number of fields returned {0}/{1}",
                                reader.FieldCount, sampleFileColCount);
                            return null;
                        }
                        // Rows are mapped by SQLEditor.MapRecordToFile into SampleFile objects.
                        wcfSampleFile = SQLEditor.MapRecordToFile(reader);
                        sampleFilesAL.Add(wcfSampleFile);
                    }
                    reader.Close();
                }

                wcfSampleFiles = (SampleFile[])sampleFilesAL.ToArray(typeof(SampleFile));
                sampleFilesAL.Clear();
                return wcfSampleFiles;
            }

            catch (Exception ex)
            {
                m_Error = string.Format("Failed to get files - {0}",
                    ex.ToString());
                return null;
            }

            finally
            {
                // Close reader.
                if (reader != null && !reader.IsClosed)
                {
                    reader.Close();
                }

                // Remove the run name parameter.
                if (cmd != null && cmd.Parameters.Contains("@runName"))
                {
                    // As in GetSystemRunFilesByRun, the parameter is removed whether the call
                    // succeeded or failed, so the command can be reused.
                    cmd.Parameters.RemoveAt("@runName");
                }
            }
        }

    }
}
