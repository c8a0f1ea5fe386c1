/*
 * Reads document, instrument, bottle, scan, file and status lookup rows from SQL Server through a
 * caller-supplied SqlCommand, and runs SQLEditor-built insert and update commands for instruments
 * inside local transactions. Each method builds SQL text, overwrites the command's CommandText,
 * opens a SqlDataReader, checks the returned column count against an expected number (usually the
 * member count of a SchemaTable enum) and hands rows to an SQLEditor mapping method. Empty results
 * and failures return null, false or -1 and leave a message in the shared m_Error field, so
 * callers read m_Error to learn why. Because one command is reused across calls, readers are
 * closed in finally blocks and the name parameter added for instrument lookups is removed again
 * before returning; the add and update methods rely on this when they call the lookups on the same
 * command.
 */
using System;
using System.Collections;
using System.Data.SqlClient;

namespace TalviTo.Gen3.Database
{
    public partial class SystemProcessData
    {

        #region Files

        #region Sample

        #region GetSampleDocuments

        /// <summary>
        /// Returns the documents joined to their file type, filtered by filetype, as a SampleFile
        /// array. Three query shapes are built: ALL takes every document with no type filter, RLF
        /// filters on the type name, and any other type also joins the sample-file table to add the
        /// sample ID and created date. A result with no rows gives null with "No documents." in
        /// m_Error, not an empty array.
        /// </summary>
        public SampleFile[] GetDocuments(SqlCommand cmd, FileType filetype)
        {
            // Create the return array
            ArrayList arrdocuments = new ArrayList();
            SampleFile doc = null;
            SampleFile[] sampledocuments = null;
            SqlDataReader r = null;
            String cmdstr = "";
            // These counts add to the four document columns to give the column count each query
            // shape must return: ALL and RLF add 2 (type and description) for 6 columns, any other
            // type adds 4 (type, description, sample ID, created date) for 8.
            int nALL = 4;
            int nTypeOnly = 2;
            int nNameOnly = 2;
            int nExpectedfields = 4;
            try
            {
                // First row is the raw sql start
                if (filetype == FileType.ALL)
                {
                    // ALL branch: 4 + 2 = 6 expected columns, matching the six in the select list
                    // below.
                    nExpectedfields += nNameOnly;
                    // PathName() is the SQL Server function for FILESTREAM columns, so the row
                    // carries the content's path rather than its bytes.
                    cmdstr = String.Format("SELECT docTbl.{0}, docTbl.{1}.PathName(), docTbl.{2}, docTbl.{3}, " +
                                           "fileTypeTbl.{4}, fileTypeTbl.{5} ",
                                           SchemaTableDocuments.DocumentID,
                                           SchemaTableDocuments.Content,
                                           SchemaTableDocuments.DocumentName,
                                           SchemaTableDocuments.FileTypeID,
                                           SchemaTableFileTypes.Type,
                                           SchemaTableFileTypes.Description);
                    cmdstr += String.Format("FROM {0} docTbl ",
                                            SchemaTables.Documents);
                    cmdstr += String.Format("INNER JOIN {0} fileTypeTbl ON docTbl.{1} = fileTypeTbl.{2} ",
                                            SchemaTables.FileTypes, SchemaTableDocuments.FileTypeID, SchemaTableFileTypes.FileTypeID);
                }
                else if (filetype == FileType.RLF)
                {
                    // RLF branch: also 4 + 2 = 6 columns; it differs from ALL only by the type
                    // filter in the join below.
                    nExpectedfields += nTypeOnly;
                    cmdstr = String.Format("SELECT docTbl.{0}, docTbl.{1}.PathName(), docTbl.{2}, docTbl.{3}, " +
                                           "fileTypeTbl.{4}, fileTypeTbl.{5} ",
                                           SchemaTableDocuments.DocumentID,
                                           SchemaTableDocuments.Content,
                                           SchemaTableDocuments.DocumentName,
                                           SchemaTableDocuments.FileTypeID,
                                           SchemaTableFileTypes.Type,
                                           SchemaTableFileTypes.Description);
                    cmdstr += String.Format("FROM {0} docTbl ",
                                            SchemaTables.Documents);
                    // The FileType enum is formatted by its member name, so FileType.RLF puts
                    // 'RLF' in the quotes and only documents whose file type row has that Type
                    // value survive the inner join.
                    cmdstr += String.Format("INNER JOIN {0} fileTypeTbl ON docTbl.{1} = fileTypeTbl.{2} AND fileTypeTbl.{3} = '{4}' ",
                                            SchemaTables.FileTypes, SchemaTableDocuments.FileTypeID, SchemaTableFileTypes.FileTypeID,
                                            SchemaTableFileTypes.Type, filetype);
                }
                else
                {
                    // Any type other than ALL or RLF: 4 + 4 = 8 expected columns, for the eight
                    // columns selected here.
                    nExpectedfields += nALL;
                    cmdstr = String.Format("SELECT docTbl.{0}, docTbl.{1}.PathName(), docTbl.{2}, docTbl.{3}, " +
                                           "fileTypeTbl.{4}, fileTypeTbl.{5}, " +
                                           "fileTbl.{6}, fileTbl.{7} ",
                                           SchemaTableDocuments.DocumentID,
                                           SchemaTableDocuments.Content,
                                           SchemaTableDocuments.DocumentName,
                                           SchemaTableDocuments.FileTypeID,
                                           SchemaTableFileTypes.Type,
                                           SchemaTableFileTypes.Description,
                                           SchemaTableSampleFiles.SampleID,
                                           SchemaTableSampleFiles.CreatedDate);
                    cmdstr += String.Format("FROM {0} docTbl ",
                                            SchemaTables.Documents);
                    cmdstr += String.Format("INNER JOIN {0} fileTypeTbl ON docTbl.{1} = fileTypeTbl.{2} AND fileTypeTbl.{3} = '{4}' ",
                                            SchemaTables.FileTypes, SchemaTableDocuments.FileTypeID, SchemaTableFileTypes.FileTypeID,
                                            SchemaTableFileTypes.Type, filetype);
                    // This inner join drops documents with no sample-file row, so only documents
                    // attached to a sample are returned for these types.
                    cmdstr += String.Format("INNER JOIN {0} fileTbl ON docTbl.{1} = fileTbl.{2}",
                                            SchemaTables.SampleFiles, SchemaTableDocuments.DocumentID, SchemaTableSampleFiles.DocumentID);
                }

                // The caller's command is reused; any earlier CommandText is replaced here.
                cmd.CommandText = cmdstr;
                r = cmd.ExecuteReader();
                // No matching documents is reported as null, so callers cannot tell "none" from a
                // failure without reading m_Error.
                if (!r.HasRows)
                {
                    m_Error = "No documents.";
                    return null;
                }

                // Add results of enumeration to return array.
                while (r.Read())
                {
                    // Checked per row; a zero-column row aborts the whole read and discards
                    // documents already collected.
                    if (r.FieldCount == 0)
                    {
                        m_Error = "Unable to get documents - no fields returned.";
                        return null;
                    }
                    // A count mismatch means the select list and the expected count have drifted
                    // apart; the method returns null and the finally block closes the reader left
                    // open by this early return.
                    if (r.FieldCount != nExpectedfields)
                    {
                        m_Error = String.Format("Unable to get documents - invalid number of fields returned {0}/{1}",
                                                r.FieldCount, nExpectedfields);
                        return null;
                    }
                    // Get return data for array
                    doc = SQLEditor.MapRecordToDocument(r);
                    // Add document to enumeration list.
                    arrdocuments.Add(doc);
                }
                // Closing here frees the connection for the next command, since a SqlConnection
                // allows only one open reader unless multiple active result sets are enabled.
                r.Close();

                // ToArray with a type builds a strongly typed array; an element of another type
                // would throw and be reported through the catch block.
                sampledocuments = (SampleFile[])arrdocuments.ToArray(typeof(SampleFile));
                arrdocuments.Clear();

                return sampledocuments;
            }
            catch (Exception ex)
            {
                // Any exception, from the query, the reader or the mapping, becomes null with the
                // full exception text in m_Error.
                m_Error = String.Format("Failed to get documents - {0}", ex.ToString());
                return null;
            }
            finally
            {
                // Runs on every exit, including the early returns inside the read loop, so the
                // reader never stays open on the shared connection.
                if (r != null && !(r.IsClosed))
                    r.Close();
            }
        }

        #endregion GetSampleDocuments

        #endregion Sample

        #region Run

        #region GetRunDocuments

        /// <summary>
        /// Returns the documents attached to one run, joined to their file type and run-file rows,
        /// as a RunFile array. Both branches select eight columns and restrict to run.ID; ALL only
        /// omits the file type filter. A run with no documents yields null and "No documents." in
        /// m_Error; a null run throws inside the try and also ends as null.
        /// </summary>
        public RunFile[] GetRunDocuments(SqlCommand cmd, Run run, FileType filetype)
        {
            // Create the return array
            ArrayList arrdocuments = new ArrayList();
            RunFile doc = null;
            RunFile[] rundocuments = null;
            SqlDataReader r = null;
            String cmdstr = "";
            // Both branches add 4 to the four document columns: 4 + 4 = 8, matching type,
            // description, run ID and created date.
            int nTypeOnly = 4;
            int nNameOnly = 4;
            int nExpectedfields = 4;
            try
            {
                // First row is the raw sql start
                if (filetype == FileType.ALL)
                {
                    // ALL keeps every file type but still filters by the run.
                    nExpectedfields += nNameOnly;
                    cmdstr = String.Format("SELECT docTbl.{0}, docTbl.{1}.PathName(), docTbl.{2}, docTbl.{3}, " +
                                           "fileTypeTbl.{4}, fileTypeTbl.{5}, " +
                                           "fileTbl.{6}, fileTbl.{7} ",
                                           SchemaTableDocuments.DocumentID,
                                           SchemaTableDocuments.Content,
                                           SchemaTableDocuments.DocumentName,
                                           SchemaTableDocuments.FileTypeID,
                                           SchemaTableFileTypes.Type,
                                           SchemaTableFileTypes.Description,
                                           SchemaTableRunFiles.RunID,
                                           SchemaTableRunFiles.CreatedDate);
                    cmdstr += String.Format("FROM {0} docTbl ",
                                            SchemaTables.Documents);
                    cmdstr += String.Format("INNER JOIN {0} fileTypeTbl ON docTbl.{1} = fileTypeTbl.{2} ",
                                            SchemaTables.FileTypes, SchemaTableDocuments.FileTypeID, SchemaTableFileTypes.FileTypeID);
                    // run.ID is written into the SQL as a number; documents without a run-file row
                    // for this run are excluded by the inner join.
                    cmdstr += String.Format("INNER JOIN {0} fileTbl ON docTbl.{1} = fileTbl.{2} AND fileTbl.{3} = {4}",
                                            SchemaTables.RunFiles, SchemaTableDocuments.DocumentID, SchemaTableRunFiles.DocumentID,
                                            SchemaTableRunFiles.RunID, run.ID);
                }
                else
                {
                    // A specific type adds the type-name filter; the column count stays 8.
                    nExpectedfields += nTypeOnly;
                    cmdstr = String.Format("SELECT docTbl.{0}, docTbl.{1}.PathName(), docTbl.{2}, docTbl.{3}, " +
                                           "fileTypeTbl.{4}, fileTypeTbl.{5}, " +
                                           "fileTbl.{6}, fileTbl.{7} ",
                                           SchemaTableDocuments.DocumentID,
                                           SchemaTableDocuments.Content,
                                           SchemaTableDocuments.DocumentName,
                                           SchemaTableDocuments.FileTypeID,
                                           SchemaTableFileTypes.Type,
                                           SchemaTableFileTypes.Description,
                                           SchemaTableRunFiles.RunID,
                                           SchemaTableRunFiles.CreatedDate);
                    cmdstr += String.Format("FROM {0} docTbl ",
                                            SchemaTables.Documents);
                    // As in GetDocuments, the enum member name is compared to the file type's Type
                    // column.
                    cmdstr += String.Format("INNER JOIN {0} fileTypeTbl ON docTbl.{1} = fileTypeTbl.{2} AND fileTypeTbl.{3} = '{4}' ",
                                            SchemaTables.FileTypes, SchemaTableDocuments.FileTypeID, SchemaTableFileTypes.FileTypeID,
                                            SchemaTableFileTypes.Type, filetype);
                    cmdstr += String.Format("INNER JOIN {0} fileTbl ON docTbl.{1} = fileTbl.{2} AND fileTbl.{3} = {4}",
                                            SchemaTables.RunFiles, SchemaTableDocuments.DocumentID, SchemaTableRunFiles.DocumentID,
                                            SchemaTableRunFiles.RunID, run.ID);
                }

                cmd.CommandText = cmdstr;
                r = cmd.ExecuteReader();
                // An empty result is reported the same way as a failure: null with a message in
                // m_Error.
                if (!r.HasRows)
                {
                    m_Error = "No documents.";
                    return null;
                }

                // Add results of enumeration to return array.
                while (r.Read())
                {
                    if (r.FieldCount == 0)
                    {
                        m_Error = "Unable to get documents - no fields returned.";
                        return null;
                    }
                    // A mismatch returns null; the finally block closes the reader that this
                    // return leaves open.
                    if (r.FieldCount != nExpectedfields)
                    {
                        m_Error = String.Format("Unable to get documents - invalid number of fields returned {0}/{1}",
                                                r.FieldCount, nExpectedfields);
                        return null;
                    }
                    // Get return data for array
                    doc = SQLEditor.MapRecordToRunDocument(r);
                    // Add document to enumeration list.
                    arrdocuments.Add(doc);
                }
                // Closed before building the array so the connection is free for the caller's next
                // command.
                r.Close();

                // Builds a typed RunFile array from the collected rows.
                rundocuments = (RunFile[])arrdocuments.ToArray(typeof(RunFile));
                arrdocuments.Clear();

                return rundocuments;
            }
            catch (Exception ex)
            {
                m_Error = String.Format("Failed to get documents - {0}", ex.ToString());
                return null;
            }
            finally
            {
                if (r != null && !(r.IsClosed))
                    r.Close();
            }
        }

        #endregion GetRunDocuments

        #endregion Run

        #endregion Files


        #region Past Data to [nSight].[dbo].[systemInstruments]

        #region UpdateSystemInstrument

        /// <summary>
        /// Updates an existing instrument row within a local transaction, then reads it back by
        /// name with its type joined. Rollback is driven by the bRollback flag in the finally
        /// block, so both catch paths only set the flag and return null. A successful commit
        /// followed by a failed read-back still returns null, but no rollback is tried because the
        /// update is already committed.
        /// </summary>
        public Instrument UpdateSystemInstrument(SqlCommand cmd, Instrument instNew)
        {

            SqlTransaction trans = null;
            // Set only on failure; the finally block rolls back only when this is true and a
            // transaction was started.
            bool bRollback = false;
            try
            {
                // Update instrument information in instrument data.
                trans = cmd.Connection.BeginTransaction();
                // SqlClient requires a command on a connection with a pending local transaction to
                // carry that transaction, otherwise execution throws.
                cmd.Transaction = trans;

                // Build the instrument update command
                SQLEditor.BuildSqlCmdUpdateInstrument(cmd, instNew);
                // A separate try so a failed update records the instrument name and sets the
                // rollback flag before the outer finally runs.
                try
                {
                    cmd.ExecuteNonQuery();
                }
                catch (Exception ex)
                {
                    m_Error = String.Format("Failed to update instrument {0} - {1}", instNew.Name, ex.ToString());
                    // The return below still passes through the finally block, which performs the
                    // rollback.
                    bRollback = true;
                    return null;
                }

                // After commit the flag stays false, so a later failure in the read-back does not
                // try to roll back a finished transaction.
                trans.Commit();

                // Return the instrument record that was updated. 
                return GetSystemInstrumentByName(cmd, instNew.Name);
            }
            catch (Exception ex)
            {
                m_Error = String.Format("Failed to update instrument {0} - {1}", instNew.Name, ex.ToString());
                bRollback = true;
                return null;
            }
            finally
            {
                // Rollback is attempted only when one of the catch blocks marked failure.
                if (bRollback == true && trans != null)
                {
                    try { trans.Rollback(); }
                    catch (SqlException ex)
                    {
                        // Connection is null once the transaction is no longer usable; in that
                        // case the earlier update-failure message is kept instead of being
                        // replaced.
                        if (trans.Connection != null)
                            m_Error = String.Format("Failed to roll back the update instrument transaction - {0}",
                                                    ex.ToString());
                    }
                }
            }
        }

        #endregion UpdateSystemInstrument

        #region AddSystemInstrument

        /// <summary>
        /// Inserts a new instrument after two checks on the same command: the name must not already
        /// exist, and the instrument's hardware type must resolve to a stored instrument type. The
        /// resolved type replaces instAdd.InstrumentTypeInfo on the caller's object before the
        /// insert is built. On success the inserted row is read back by name and returned; on
        /// failure null is returned and m_Error holds the reason.
        /// </summary>
        public Instrument AddSystemInstrument(SqlCommand cmd, Instrument instAdd)
        {
            // If this instrument already exists into the system, then return that we can't add it to the database.
            if (ExistsSystemInstrument(cmd, instAdd))
            {
                // Refusing here keeps instrument names unique through this path; m_Error is
                // overwritten with this message.
                this.m_Error = String.Format("Instrument {0} already exists.", instAdd.Name);
                return null;
            }

            // Looks the type up by the enum name in HardwareType and stores the full type record
            // on the instrument, so the insert builder sees the stored type row.
            instAdd.InstrumentTypeInfo = GetSystemInstrumentTypeByName(cmd, instAdd.InstrumentTypeInfo.HardwareType);
            if (instAdd.InstrumentTypeInfo == null)
            {
                // The type lookup has already written its own reason to m_Error.
                return null;
            }

            // Declared outside the try so the catch block can roll back whatever was started.
            SqlTransaction trans = null;
            try
            {
                // Insert instrument information into instrument data.
                trans = cmd.Connection.BeginTransaction();
                // Attaches the transaction so the insert runs inside it, as SqlClient requires.
                cmd.Transaction = trans;

                // Build the instrument insert command
                SQLEditor.BuildSqlCmdInsertInstrument(cmd, instAdd, false);
                // The insert is built on the same command, replacing the text and parameters the
                // lookups above left on it.
                cmd.ExecuteNonQuery();

                // Committed before the read-back so the lookup below sees the new row.
                trans.Commit();

                // Return the instrument record that was just added. 
                return GetSystemInstrumentByName(cmd, instAdd.Name);
            }
            catch (Exception ex)
            {
                // Nested try so a failing rollback cannot throw out of the catch; the add-failure
                // message is written first and only replaced if rollback itself fails.
                try
                {
                    m_Error = String.Format("Failed to add instrument {0} - {1}", instAdd.Name, ex.ToString());
                    if (trans != null)
                        trans.Rollback();
                }
                catch (SqlException ex2)
                {
                    // A null Connection means the transaction is no longer usable, so the
                    // add-failure message is kept.
                    if (trans.Connection != null)
                        m_Error = String.Format("Failed to roll back the add instrument transaction - {0}",
                                                ex2.ToString());
                }
                return null;
            }
        }

        #endregion AddSystemInstrument

        #region ExistsSystemInstrument

        /// <summary>
        /// Reports whether any instrument row has inst's name, selecting only the ID column through
        /// a parameterised name filter. It returns true on the first sign of a row without reading
        /// it; false means either no row or an exception, with m_Error telling which.
        /// </summary>
        public bool ExistsSystemInstrument(SqlCommand cmd, Instrument inst)
        {
            SqlDataReader r = null;
            try
            {

                String strFields = String.Format("{0}",
                                                 SchemaTableInstruments.InstrumentID);

                String strTables = String.Format("{0}",
                                                 SchemaTables.Instruments);

                // The name goes in through a parameter; the same parameter name is used by
                // GetSystemInstrumentByName, which is why each method removes it afterwards.
                String strWhere = String.Format("{0}=@lookupInstrumentName",
                                                SchemaTableInstruments.Name);

                String strSql = SQLEditor.BuildSQLSelectStatement(strFields, strTables, strWhere);

                // A null name is sent as DBNull, and a comparison with NULL matches no row, so a
                // nameless instrument reads as not existing.
                cmd.Parameters.AddWithValue("@lookupInstrumentName", (object)inst.Name ?? DBNull.Value);
                cmd.CommandText = strSql;
                r = cmd.ExecuteReader();
                // No rows: the instrument is unknown, reported with a false result and a message.
                if (!r.HasRows)
                {
                    m_Error = "Unknown instrument.";
                    return false;
                }

                // There was a record return, not the specific record.
                return true;
            }
            catch (Exception ex)
            {
                // An exception also gives false, so a caller sees the same result as for a missing
                // instrument and must check m_Error.
                m_Error = String.Format("Failed to check if instrument {0} exists - {1}", inst.Name, ex.ToString());
                return false;
            }
            finally
            {
                if (r != null && !(r.IsClosed))
                    r.Close();
                // Removing the parameter lets the next lookup on this command add it again; adding
                // a second parameter of the same name to one command would make that query fail.
                if (cmd != null && cmd.Parameters.Contains("@lookupInstrumentName"))
                    cmd.Parameters.RemoveAt("@lookupInstrumentName");
            }
        }

        #endregion ExistsSystemInstrument

        #region GetSystemInstrumentByName

        /// <summary>
        /// Returns one instrument with its instrument type, selected by name through a join on the
        /// type ID. Only the first row is mapped. The name parameter is removed in finally so the
        /// shared command can run the next lookup.
        /// </summary>
        public Instrument GetSystemInstrumentByName(SqlCommand cmd, String name)
        {
            Instrument inst = null;
            SqlDataReader r = null;
            String strSql;
            // SELECT of both tables with * returns every column of each, so each enum must list
            // one member per column; for example 6 instrument names plus 4 type names would
            // require 10 columns per row.
            int nExpectedFields = Enum.GetNames(typeof(SchemaTableInstruments)).Length +
                                  Enum.GetNames(typeof(SchemaTableInstrumentTypes)).Length;
            try
            {

                // Star selects make the count check below the only guard that the tables still
                // match the enums the mapper expects.
                strSql = String.Format("SELECT instTbl.*, instTypeTbl.* ");
                strSql += String.Format("FROM {0} instTbl ",
                                        SchemaTables.Instruments);
                // The name test sits in the ON clause; with an inner join it filters exactly as a
                // WHERE would, and an instrument whose type ID has no type row is not found.
                strSql += String.Format("INNER JOIN {0} instTypeTbl ON instTbl.{1} = @lookupInstrumentName AND instTbl.{2} = instTypeTbl.{3}",
                                        SchemaTables.InstrumentTypes, SchemaTableInstruments.Name, SchemaTableInstruments.InstrumentTypeID,
                                        SchemaTableInstrumentTypes.InstrumentTypeID);

                // A null name becomes DBNull, which matches no row and leads to the "Unknown
                // instrument." result.
                cmd.Parameters.AddWithValue("@lookupInstrumentName", (object)name ?? DBNull.Value);
                cmd.CommandText = strSql;
                r = cmd.ExecuteReader();
                if (!r.HasRows)
                {
                    m_Error = "Unknown instrument.";
                    return null;
                }

                // Only the first row is read; further rows with the same name are ignored.
                if (r.Read())
                {
                    if (r.FieldCount == 0)
                    {
                        m_Error = "Unable to get instrument - no fields returned for instrument record.";
                        return null;
                    }
                    // A mismatch returns null; the finally block closes the reader and removes the
                    // parameter.
                    if (r.FieldCount != nExpectedFields)
                    {
                        m_Error = String.Format("Unable to get instrument - invalid number of fields returned {0}/{1}",
                                                r.FieldCount, nExpectedFields);
                        return null;
                    }
                    inst = SQLEditor.MapRecordToInstrument(r);
                    // Closed before returning so the connection can run the caller's next command.
                    r.Close();
                }
                else
                {
                    m_Error = "Unable to get instrument.";
                    return null;
                }
                return inst;
            }
            catch (Exception ex)
            {
                m_Error = String.Format("Failed to get instrument {0} - {1}", name, ex.ToString());
                return null;
            }
            finally
            {
                if (r != null && !(r.IsClosed))
                    r.Close();
                // Cleared on every exit, so the shared command carries no leftover parameter into
                // later calls.
                if (cmd != null && cmd.Parameters.Contains("@lookupInstrumentName"))
                    cmd.Parameters.RemoveAt("@lookupInstrumentName");
            }
        }

        #endregion GetSystemInstrumentByName

        #region GetSystemInstrumentById

        /// <summary>
        /// Same lookup as GetSystemInstrumentByName, but keyed by instrument ID. The ID is written
        /// into the SQL as a number, so no parameter is added and nothing needs removing
        /// afterwards.
        /// </summary>
        public Instrument GetSystemInstrumentById(SqlCommand cmd, int instid)
        {
            Instrument inst = null;
            SqlDataReader r = null;
            String strSql;
            int nExpectedFields = Enum.GetNames(typeof(SchemaTableInstruments)).Length +
                                  Enum.GetNames(typeof(SchemaTableInstrumentTypes)).Length;
            try
            {
                strSql = String.Format("SELECT instTbl.*, instTypeTbl.* ");
                strSql += String.Format("FROM {0} instTbl ",
                                        SchemaTables.Instruments);
                // The ID filter sits in the inner join's ON clause, which has the same effect as a
                // WHERE.
                strSql += String.Format("INNER JOIN {0} instTypeTbl ON instTbl.{1} = {2} AND instTbl.{3} = instTypeTbl.{4}",
                                        SchemaTables.InstrumentTypes, SchemaTableInstruments.InstrumentID, instid, SchemaTableInstruments.InstrumentTypeID,
                                        SchemaTableInstrumentTypes.InstrumentTypeID);


                cmd.CommandText = strSql;
                r = cmd.ExecuteReader();
                if (!r.HasRows)
                {
                    m_Error = "Unknown instrument.";
                    return null;
                }

                // Only the first row is mapped; the ID filter is expected to match at most one
                // instrument.
                if (r.Read())
                {
                    if (r.FieldCount == 0)
                    {
                        m_Error = "Unable to get instrument - no fields returned for instrument record.";
                        return null;
                    }
                    if (r.FieldCount != nExpectedFields)
                    {
                        m_Error = String.Format("Unable to get instrument - invalid number of fields returned {0}/{1}",
                                                r.FieldCount, nExpectedFields);
                        return null;
                    }
                    inst = SQLEditor.MapRecordToInstrument(r);
                    r.Close();
                }
                else
                {
                    m_Error = "Unable to get instrument.";
                    return null;
                }
                return inst;
            }
            catch (Exception ex)
            {
                // The ID is included in the message so the failing lookup can be identified.
                m_Error = String.Format("Failed to get instrument {0} - {1}", instid, ex.ToString());
                return null;
            }
            finally
            {
                if (r != null && !(r.IsClosed))
                    r.Close();
            }
        }

        #endregion GetSystemInstrumentById

        #region GetSystemInstrumentTypeByName

        /// <summary>
        /// Returns the instrument type whose Name column equals the enum member name of type, for
        /// example a member named X is matched as 'X'. The row must have exactly as many columns as
        /// SchemaTableInstrumentTypes has members; only the first row is mapped.
        /// </summary>
        public InstrumentType GetSystemInstrumentTypeByName(SqlCommand cmd, InstrumentClassType type)
        {
            InstrumentType instType = null;
            SqlDataReader r = null;
            try
            {
                // The select list comes from SQLEditor for the whole table, which is why the
                // column count is checked against the enum length below.
                String strFields = SQLEditor.BuildSelectForTable(SchemaTables.InstrumentTypes);

                String strTables = String.Format("{0}",
                                                 SchemaTables.InstrumentTypes);

                // The enum is formatted by name into a quoted literal, so the stored Name values
                // must spell the enum members exactly.
                String strWhere = String.Format("{0}='{1}'",
                                                SchemaTableInstrumentTypes.Name, type);

                String strSql = SQLEditor.BuildSQLSelectStatement(strFields, strTables, strWhere);

                cmd.CommandText = strSql;
                r = cmd.ExecuteReader();
                if (!r.HasRows)
                {
                    m_Error = "Unknown instrument type.";
                    return null;
                }

                if (r.Read())
                {
                    if (r.FieldCount == 0)
                    {
                        m_Error = "Unable to get instrument type. - no fields returned for instrument type. record.";
                        return null;
                    }
                    // The expected count is the number of names in SchemaTableInstrumentTypes, so
                    // adding a column to the table without a matching enum member makes every
                    // lookup fail here.
                    if (r.FieldCount != Enum.GetNames(typeof(SchemaTableInstrumentTypes)).Length)
                    {
                        m_Error = "Unable to get instrument type. - invalid number of fields returned for instrument type. record.";
                        return null;
                    }
                    // The reader is left open here and closed by the finally block on return.
                    instType = SQLEditor.MapRecordToInstrumentType(r);
                }
                else
                {
                    m_Error = "Unable to get instrument type.";
                    return null;
                }
                return instType;
            }
            catch (Exception ex)
            {
                m_Error = String.Format("Failed to get instrument type. {0} - {1}", type, ex.ToString());
                return null;
            }
            finally
            {
                if (r != null && !(r.IsClosed))
                    r.Close();
            }
        }

        #endregion GetSystemInstrumentTypeByName

        #region GetSystemInstruments

        /// <summary>
        /// Returns every instrument joined to its instrument type, in the order the database
        /// returns them. Instruments whose type ID has no type row are left out by the inner join.
        /// No instruments gives null with "No instruments." rather than an empty array.
        /// </summary>
        public Instrument[] GetSystemInstruments(SqlCommand cmd)
        {
            // Create the return array
            ArrayList arrInstruments = new ArrayList();
            Instrument[] instruments = null;
            Instrument inst = null;
            SqlDataReader r = null;
            String strSql;
            // Both tables are selected with *, so the row width must equal the two enum lengths
            // added together.
            int nExpectedfields = Enum.GetNames(typeof(SchemaTableInstruments)).Length +
                                  Enum.GetNames(typeof(SchemaTableInstrumentTypes)).Length;
            try
            {

                strSql = String.Format("SELECT instTbl.*, instTypeTbl.* ");
                strSql += String.Format("FROM {0} instTbl ",
                                        SchemaTables.Instruments);
                // No filter: every instrument that has a matching type row is returned.
                strSql += String.Format("INNER JOIN {0} instTypeTbl ON instTbl.{1} = instTypeTbl.{2}",
                                        SchemaTables.InstrumentTypes, SchemaTableInstruments.InstrumentTypeID,
                                        SchemaTableInstrumentTypes.InstrumentTypeID);

                cmd.CommandText = strSql;
                r = cmd.ExecuteReader();
                // An empty table is reported as null, the same result as a failure.
                if (!r.HasRows)
                {
                    m_Error = "No instruments.";
                    return null;
                }

                // Add results of enumeration to return array.
                while (r.Read())
                {
                    if (r.FieldCount == 0)
                    {
                        m_Error = "Unable to get instruments - no fields returned for instruments record.";
                        return null;
                    }
                    // One bad row aborts the whole list; instruments already mapped are discarded.
                    if (r.FieldCount != nExpectedfields)
                    {
                        m_Error = String.Format("Unable to get instruments - invalid number of fields returned {0}/{1}",
                                                r.FieldCount, nExpectedfields);
                        return null;
                    }
                    // Get return data for array
                    inst = SQLEditor.MapRecordToInstrument(r);
                    // Add instrument to enumeration list.
                    arrInstruments.Add(inst);
                }
                r.Close();

                // The reader is closed before this typed array is built, freeing the connection.
                instruments = (Instrument[])arrInstruments.ToArray(typeof(Instrument));
                arrInstruments.Clear();

                return instruments;
            }
            catch (Exception ex)
            {
                m_Error = String.Format("Failed to get instruments - {0}", ex.ToString());
                return null;
            }
            finally
            {
                if (r != null && !(r.IsClosed))
                    r.Close();
            }
        }

        #endregion GetSystemInstruments

        #endregion Past Data to [nSight].[dbo].[systemInstruments]

        #region Bottles

        #region GetSystemBottleTypes

        // SchemaTableBottleTypes
        public BottleTypeInfo[] GetSystemBottleTypes(SqlCommand cmd)
        {
            // Create the return array
            ArrayList arrBottles = new ArrayList();
            BottleTypeInfo[] systemBottles = null;
            BottleTypeInfo systemBottle = null;
            SqlDataReader r = null;
            // Returns every bottle type row; each row must have one column per
            // SchemaTableBottleTypes member.
            int nExpectedfields = Enum.GetNames(typeof(SchemaTableBottleTypes)).Length;
            try
            {
                // The full column list of the bottle type table is built by SQLEditor.
                String strFields = SQLEditor.BuildSelectForTable(SchemaTables.BottleTypes);

                String strTables = String.Format("{0}",
                                                 SchemaTables.BottleTypes);

                // An empty filter is passed so the statement reads the whole table.
                String strWhere = String.Empty;

                String strSql = SQLEditor.BuildSQLSelectStatement(strFields, strTables, strWhere);

                cmd.CommandText = strSql;
                r = cmd.ExecuteReader();
                // No bottle types gives null rather than an empty array.
                if (!r.HasRows)
                {
                    m_Error = "No bottle types.";
                    return null;
                }

                // Add results of enumeration to return array.
                while (r.Read())
                {
                    if (r.FieldCount == 0)
                    {
                        m_Error = "Unable to get bottle type - no fields returned for bottle type record.";
                        return null;
                    }
                    // A count mismatch discards every row read so far and returns null.
                    if (r.FieldCount != nExpectedfields)
                    {
                        m_Error = "Unable to get bottle type - invalid number of fields returned for bottle type record.";
                        return null;
                    }
                    // Get return data for array
                    systemBottle = SQLEditor.MapRecordToBottleType(r);
                    // Add bottle to enumeration list.
                    arrBottles.Add(systemBottle);
                }
                r.Close();

                // Typed array of all mapped bottle types, built after the reader is closed.
                systemBottles = (BottleTypeInfo[])arrBottles.ToArray(typeof(BottleTypeInfo));
                arrBottles.Clear();

                return systemBottles;
            }
            catch (Exception ex)
            {
                m_Error = String.Format("Failed to get bottle types. {0}", ex.ToString());
                return null;
            }
            finally
            {
                if (r != null && !(r.IsClosed))
                    r.Close();
            }
        }

        #endregion GetSystemBottleTypes

        #region GetSystemBottleType

        /// <summary>
        /// Returns the bottle type whose Name column equals the enum member name of bct, mapping
        /// only the first matching row. The row must have one column per SchemaTableBottleTypes
        /// member.
        /// </summary>
        public BottleTypeInfo GetSystemBottleType(SqlCommand cmd, BottleClassType bct)
        {
            // Create the return array
            ArrayList arrBottles = new ArrayList();
            BottleTypeInfo systemBottle = null;
            SqlDataReader r = null;
            int nExpectedfields = Enum.GetNames(typeof(SchemaTableBottleTypes)).Length;
            try
            {
                String strFields = SQLEditor.BuildSelectForTable(SchemaTables.BottleTypes);

                String strTables = String.Format("{0}",
                                                 SchemaTables.BottleTypes);

                // The enum member name is placed in quotes, so stored names must match the enum
                // spelling.
                String strWhere = String.Format("{0}='{1}'",
                                                SchemaTableBottleTypes.Name, bct);

                String strSql = SQLEditor.BuildSQLSelectStatement(strFields, strTables, strWhere);

                cmd.CommandText = strSql;
                r = cmd.ExecuteReader();
                // An unknown bottle type name gives null with "No bottle type." in m_Error.
                if (!r.HasRows)
                {
                    m_Error = "No bottle type.";
                    return null;
                }

                if (r.Read())
                {
                    if (r.FieldCount == 0)
                    {
                        m_Error = "Unable to get bottle type - no fields returned for bottle type record.";
                        return null;
                    }
                    // The table and the enum must stay in step, otherwise every lookup fails here.
                    if (r.FieldCount != nExpectedfields)
                    {
                        m_Error = "Unable to get bottle type - invalid number of fields returned for bottle type record.";
                        return null;
                    }
                    systemBottle = SQLEditor.MapRecordToBottleType(r);
                    r.Close();
                }
                else
                {
                    m_Error = "Unable to get bottle type.";
                    return null;
                }
                return systemBottle;
            }
            catch (Exception ex)
            {
                // Exceptions, including mapping errors, end as null with the exception text in
                // m_Error.
                m_Error = String.Format("Failed to get bottle type. {0}", ex.ToString());
                return null;
            }
            finally
            {
                if (r != null && !(r.IsClosed))
                    r.Close();
            }
        }

        #endregion GetSystemBottleType

        #endregion Bottles

        #region ScanTypes

        #region GetSystemScanTypes

        // SchemaTableScanTypes
        public ScanTypeInfo[] GetSystemScanTypes(SqlCommand cmd)
        {
            // Create the return array
            ArrayList arrScan = new ArrayList();
            ScanTypeInfo[] systemScans = null;
            ScanTypeInfo systemScan = null;
            SqlDataReader r = null;
            // Returns every scan type row; the column count must equal the number of
            // SchemaTableScanTypes members.
            int nExpectedfields = Enum.GetNames(typeof(SchemaTableScanTypes)).Length;
            try
            {
                // The select list covers the whole scan type table, built by SQLEditor.
                String strFields = SQLEditor.BuildSelectForTable(SchemaTables.ScanTypes);

                String strTables = String.Format("{0}",
                                                 SchemaTables.ScanTypes);

                // No filter, so all scan types are read.
                String strWhere = String.Empty;

                String strSql = SQLEditor.BuildSQLSelectStatement(strFields, strTables, strWhere);

                cmd.CommandText = strSql;
                r = cmd.ExecuteReader();
                // An empty table is reported as null with "No scan types.".
                if (!r.HasRows)
                {
                    m_Error = "No scan types.";
                    return null;
                }

                // Add results of enumeration to return array.
                while (r.Read())
                {
                    if (r.FieldCount == 0)
                    {
                        m_Error = "Unable to get scan type - no fields returned for scan type record.";
                        return null;
                    }
                    // One mismatched row makes the whole call return null.
                    if (r.FieldCount != nExpectedfields)
                    {
                        m_Error = "Unable to get scan type - invalid number of fields returned for scan type record.";
                        return null;
                    }
                    // Get return data for array
                    systemScan = SQLEditor.MapRecordToScanType(r);
                    // Add scan to enumeration list.
                    arrScan.Add(systemScan);
                }
                r.Close();

                // Typed array built after closing the reader.
                systemScans = (ScanTypeInfo[])arrScan.ToArray(typeof(ScanTypeInfo));
                arrScan.Clear();

                return systemScans;
            }
            catch (Exception ex)
            {
                m_Error = String.Format("Failed to get scan types. {0}", ex.ToString());
                return null;
            }
            finally
            {
                if (r != null && !(r.IsClosed))
                    r.Close();
            }
        }

        #endregion GetSystemScanTypes

        #endregion ScanTypes

        #region FileTypes

        #region GetSystemFileTypes

        // SchemaTableFileTypes
        public FileTypeInfo[] GetSystemFileTypes(SqlCommand cmd)
        {
            // Create the return array
            ArrayList arrFiles = new ArrayList();
            FileTypeInfo[] systemFiles = null;
            FileTypeInfo systemFile = null;
            SqlDataReader r = null;
            // Returns every file type row; the column count must equal the number of
            // SchemaTableFileTypes members.
            int nExpectedfields = Enum.GetNames(typeof(SchemaTableFileTypes)).Length;
            try
            {
                // The whole file type table's column list comes from SQLEditor.
                String strFields = SQLEditor.BuildSelectForTable(SchemaTables.FileTypes);

                String strTables = String.Format("{0}",
                                                 SchemaTables.FileTypes);

                // No filter, so every file type is returned.
                String strWhere = String.Empty;

                String strSql = SQLEditor.BuildSQLSelectStatement(strFields, strTables, strWhere);

                cmd.CommandText = strSql;
                r = cmd.ExecuteReader();
                // No file types gives null, not an empty array.
                if (!r.HasRows)
                {
                    m_Error = "No file types.";
                    return null;
                }

                // Add results of enumeration to return array.
                while (r.Read())
                {
                    if (r.FieldCount == 0)
                    {
                        m_Error = "Unable to get file type - no fields returned for file type record.";
                        return null;
                    }
                    // A mismatch between table columns and enum members aborts the whole list.
                    if (r.FieldCount != nExpectedfields)
                    {
                        m_Error = "Unable to get file type - invalid number of fields returned for file type record.";
                        return null;
                    }
                    // Get return data for array
                    systemFile = SQLEditor.MapRecordToFileTypeInfo(r);
                    // Add file to enumeration list.
                    arrFiles.Add(systemFile);
                }
                r.Close();

                // Typed array built after the reader is closed.
                systemFiles = (FileTypeInfo[])arrFiles.ToArray(typeof(FileTypeInfo));
                arrFiles.Clear();

                return systemFiles;
            }
            catch (Exception ex)
            {
                m_Error = String.Format("Failed to get file types. {0}", ex.ToString());
                return null;
            }
            finally
            {
                if (r != null && !(r.IsClosed))
                    r.Close();
            }
        }

        #endregion GetSystemFileTypes

        #region GetFileTypeInfoByType

        /// <summary>
        /// Returns the file type row whose Type column equals the enum member name of type, for
        /// example FileType.RLF as 'RLF'. Only the first row is mapped and its column count must
        /// match SchemaTableFileTypes.
        /// </summary>
        public FileTypeInfo GetFileTypeInfoByType(SqlCommand cmd, FileType type)
        {
            FileTypeInfo fti = null;
            SqlDataReader r = null;
            String cmdstr = "";
            try
            {
                // First row is the raw sql start
                cmdstr = String.Format("SELECT filetypeTbl.* ");

                // The star select on this table means the count check below is what ties the table
                // to the enum.
                cmdstr += String.Format("FROM {0} filetypeTbl ",
                                        SchemaTables.FileTypes);

                // The enum is formatted by name into a quoted literal, as GetDocuments does for
                // its type filter.
                cmdstr += String.Format("WHERE filetypeTbl.{0}='{1}'",
                                        SchemaTableFileTypes.Type, type);

                cmd.CommandText = cmdstr;
                r = cmd.ExecuteReader();
                // An unmatched type name gives null with "Unknown file type.".
                if (!r.HasRows)
                {
                    m_Error = "Unknown file type.";
                    return null;
                }

                if (r.Read())
                {
                    if (r.FieldCount == 0)
                    {
                        m_Error = "Unable to get file type - no fields returned.";
                        return null;
                    }
                    // The expected count is recomputed from the enum on each call.
                    if (r.FieldCount != Enum.GetNames(typeof(SchemaTableFileTypes)).Length)
                    {
                        m_Error = "Unable to get file type- invalid number of fields returned.";
                        return null;
                    }
                    fti = SQLEditor.MapRecordToFileTypeInfo(r);
                    r.Close();
                }
                else
                {
                    m_Error = "Unable to get file type.";
                    return null;
                }
                return fti;
            }
            catch (Exception ex)
            {
                // The requested type is named in the message so the failing lookup can be traced.
                m_Error = String.Format("Failed to get file type {0} - {1}", type, ex.ToString());
                return null;
            }
            finally
            {
                if (r != null && !(r.IsClosed))
                    r.Close();
            }
        }

        #endregion GetFileTypeInfoByType

        #endregion FileTypes

        #region StatusTypes

        #region GetStatusIdByName

        /// <summary>
        /// Returns the ID of the status type whose Name equals the enum member name of statusName,
        /// or -1 on any failure. Only the ID column is selected, so exactly one column is expected,
        /// and the first matching row wins.
        /// </summary>
        public int GetStatusIdByName(SqlCommand cmd, StatusClassType statusName)
        {
            // -1 is the not-found and failure result; callers compare against it and read m_Error
            // for the reason.
            int statusid = -1;
            SqlDataReader r = null;
            try
            {
                // Selecting just the ID column keeps the row to one field, which the check below
                // requires.
                String strFields = String.Format("{0}",
                                                 SchemaTableStatusTypes.StatusTypeID);

                String strTables = String.Format("{0}",
                                                 SchemaTables.StatusTypes);

                // The enum name is quoted into the filter, so stored status names must match the
                // enum spelling.
                String strWhere = String.Format("{0}='{1}'",
                                                SchemaTableStatusTypes.Name, statusName);

                String strSql = SQLEditor.BuildSQLSelectStatement(strFields, strTables, strWhere);

                cmd.CommandText = strSql;
                r = cmd.ExecuteReader();
                // No matching status gives -1 with "Unknown status type.".
                if (!r.HasRows)
                {
                    m_Error = "Unknown status type.";
                    return -1;
                }

                if (r.Read())
                {
                    if (r.FieldCount == 0)
                    {
                        m_Error = "Unable to get status type. - no fields returned for status type. record.";
                        return -1;
                    }
                    // Exactly one column is expected because only the ID is selected.
                    if (r.FieldCount != 1)
                    {
                        m_Error = "Unable to get status type. - invalid number of fields returned for status type. record.";
                        return -1;
                    }
                    // The cast throws if the column is not an int or is NULL; the catch block
                    // turns that into -1.
                    statusid = (int)r[0];
                }
                else
                {
                    m_Error = "Unable to get status type.";
                    return -1;
                }
                return statusid;
            }
            catch (Exception ex)
            {
                m_Error = String.Format("Failed to get status type. {0} - {1}", statusName, ex.ToString());
                // Every exception path returns the same -1 as the not-found case.
                return -1;
            }
            finally
            {
                if (r != null && !(r.IsClosed))
                    r.Close();
            }
        }

        #endregion GetStatusIdByName

        #region GetStatusTypeByName

        /// <summary>
        /// Returns the full status type row whose Name equals the enum member name of statusName,
        /// mapping only the first matching row. The row must have one column per
        /// SchemaTableStatusTypes member.
        /// </summary>
        public StatusType GetStatusTypeByName(SqlCommand cmd, StatusClassType statusName)
        {
            StatusType status = null;
            SqlDataReader r = null;
            try
            {
                String strFields = SQLEditor.BuildSelectForTable(SchemaTables.StatusTypes);

                String strTables = String.Format("{0}",
                                                 SchemaTables.StatusTypes);

                // The enum name is quoted into the filter, matching the stored Name column.
                String strWhere = String.Format("{0}='{1}'",
                                                SchemaTableStatusTypes.Name, statusName);

                String strSql = SQLEditor.BuildSQLSelectStatement(strFields, strTables, strWhere);

                cmd.CommandText = strSql;
                r = cmd.ExecuteReader();
                if (!r.HasRows)
                {
                    m_Error = "Unknown status type.";
                    return null;
                }

                if (r.Read())
                {
                    if (r.FieldCount == 0)
                    {
                        m_Error = "Unable to get status type - no fields returned.";
                        return null;
                    }
                    // The column count must equal the enum's member count, otherwise null is
                    // returned.
                    if (r.FieldCount != Enum.GetNames(typeof(SchemaTableStatusTypes)).Length)
                    {
                        m_Error = "Unable to get status type- invalid number of fields returned.";
                        return null;
                    }
                    status = SQLEditor.MapRecordToStatusType(r);
                    r.Close();
                }
                else
                {
                    m_Error = "Unable to get status type.";
                    return null;
                }
                return status;
            }
            catch (Exception ex)
            {
                m_Error = String.Format("Failed to get status type. {0} - {1}", statusName, ex.ToString());
                return null;
            }
            finally
            {
                if (r != null && !(r.IsClosed))
                    r.Close();
            }
        }

        #endregion GetStatusTypeByName

        #region GetStatusTypeById

        /// <summary>
        /// Returns the full status type row for a numeric ID, mapping only the first row. The ID is
        /// written into the SQL as a number, so no parameter is used.
        /// </summary>
        public StatusType GetStatusTypeById(SqlCommand cmd, int id)
        {
            StatusType status = null;
            SqlDataReader r = null;
            try
            {
                String strFields = SQLEditor.BuildSelectForTable(SchemaTables.StatusTypes);

                String strTables = String.Format("{0}",
                                                 SchemaTables.StatusTypes);

                // An ID with no row gives null with "Unknown status type." in m_Error.
                String strWhere = String.Format("{0}={1}",
                                                SchemaTableStatusTypes.StatusTypeID, id);

                String strSql = SQLEditor.BuildSQLSelectStatement(strFields, strTables, strWhere);

                cmd.CommandText = strSql;
                r = cmd.ExecuteReader();
                if (!r.HasRows)
                {
                    m_Error = "Unknown status type.";
                    return null;
                }

                if (r.Read())
                {
                    if (r.FieldCount == 0)
                    {
                        m_Error = "Unable to get status type - no fields returned.";
                        return null;
                    }
                    // Same table-to-enum column check as GetStatusTypeByName.
                    if (r.FieldCount != Enum.GetNames(typeof(SchemaTableStatusTypes)).Length)
                    {
                        m_Error = "Unable to get status type- invalid number of fields returned.";
                        return null;
                    }
                    status = SQLEditor.MapRecordToStatusType(r);
                    r.Close();
                }
                else
                {
                    m_Error = "Unable to get status type.";
                    return null;
                }
                return status;
            }
            catch (Exception ex)
            {
                // The requested ID is included in the message so the failing lookup can be traced.
                m_Error = String.Format("Failed to get status type. {0} - {1}", id, ex.ToString());
                return null;
            }
            finally
            {
                if (r != null && !(r.IsClosed))
                    r.Close();
            }
        }

        #endregion GetStatusTypeById

        #endregion StatusTypes

    }
}
