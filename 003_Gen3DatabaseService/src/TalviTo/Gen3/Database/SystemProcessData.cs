/*
 * Reads and writes assay and codeset records in the Gen3 SQL Server database through a
 * caller-supplied SqlCommand, whose connection must already be open. Every method reuses that one
 * command and replaces its CommandText, and the write methods also replace its Transaction, so
 * calls run one after another and each reader is closed before the next query starts. Most
 * failures are caught: methods return false or null and leave a message in the shared m_Error
 * field, which the Error property exposes. Assay reads chain outward: first the assay row, then
 * its attributes, then each attribute's values, then its post-hyb protocols. Codeset writes run
 * their statements in a transaction, and the activate and update methods reload the row after
 * committing.
 */
using TalviTo.Gen3.Services.SampleTrackingMgr;
using System;
using System.Data.SqlClient;
using System.Collections.Generic;
using System.Collections;
using System.IO;
using System.Data.SqlTypes;
using System.Data.Common;

namespace TalviTo.Gen3.Database
{
    public partial class SystemProcessData
    {
        /// <summary>
        /// Message from the most recent failure. Only the constructor sets it back to null, so a
        /// later successful call leaves an older message in place.
        /// </summary>
        private string m_Error;
        private SQLEditor m_SqlEditor;
        private SampleTrackingMgr m_SystemTrackingMgr;
        /// <summary>
        /// Folder configuration handed to the constructor and kept for the life of the instance.
        /// </summary>
        private TalviTo.Gen3.Core.SystemFolders m_ConfigInfo;

        public SystemProcessData(TalviTo.Gen3.Core.SystemFolders configInfo)
        {
            m_Error = null;
            m_ConfigInfo = configInfo;
            m_SqlEditor = new SQLEditor();
        }

        /// <summary>
        /// Read this only after a method has returned false or null, because it is not reset when a
        /// call succeeds.
        /// </summary>
        public string Error
        {
            get
            {
                return m_Error;
            }
        }

        /// <summary>
        /// Write-only setter that keeps the given tracking manager in m_SystemTrackingMgr.
        /// </summary>
        public SampleTrackingMgr SystemTrackingMgr
        {
            set
            {
                m_SystemTrackingMgr = value;
            }
        }

        /// <summary>
        /// Deletes an assay by name by running the stored procedure sp_Delete_Assay inside a
        /// transaction. It returns true once the transaction commits, or false with m_Error set
        /// after attempting a rollback.
        /// </summary>
        public bool DeleteSystemAssay(SqlCommand cmd, string name)
        {
            SqlTransaction sqlTransaction = null;

            try
            {
                // The command's connection must already be open because BeginTransaction is called
                // on it directly. The command is then enlisted so that the procedure runs inside
                // the transaction.
                sqlTransaction = cmd.Connection.BeginTransaction();
                cmd.Transaction = sqlTransaction;

                cmd.CommandType = System.Data.CommandType.StoredProcedure;
                cmd.CommandText = "sp_Delete_Assay";

                // The name is sent as a typed VarChar parameter rather than being spliced into the
                // SQL text, so this path needs no SqlQuote escaping.
                cmd.Parameters.Add("@AssayName", System.Data.SqlDbType.VarChar).Value = name;
                cmd.ExecuteNonQuery();

                // The delete takes effect only at this Commit. Any exception before it leaves the
                // transaction open for the rollback in the catch block.
                sqlTransaction.Commit();

                return true;
            }
            catch (Exception ex)
            {
                try
                {
                    m_Error = string.Format("Failed to delete assay {0} - {1}", name, ex.ToString());
                    // sqlTransaction stays null when BeginTransaction itself failed, and in that
                    // case there is nothing to roll back.
                    if (sqlTransaction != null)
                    {
                        sqlTransaction.Rollback();
                    }
                }
                catch (System.Data.SqlClient.SqlException ex2)
                {
                    // A failed rollback replaces the delete message in m_Error, but only while the
                    // transaction still has a connection. Otherwise the original delete message is
                    // kept.
                    if (sqlTransaction.Connection != null)
                    {
                        m_Error = string.Format("Failed to roll back the delete assay transaction - {0}", ex2.ToString());
                    }
                }

                return false;
            }
        }

        /// <summary>
        /// Creates an assay and its three standard privileges in one transaction, and links two of
        /// those privileges to the owning user. If an assay with the same name already exists, it
        /// returns false before any insert runs.
        /// </summary>
        public bool AddSystemAssay(SqlCommand cmd, Assay asyAdd, UserAccount asyUser)
        {
            int assayid = -1;

            // The existence check runs before the transaction begins. ExistsSystemAssay also
            // returns false when its query fails, and in that case the insert still goes ahead.
            if (ExistsSystemAssay(cmd, asyAdd.Name))
            {
                m_Error = string.Format("Assay {0} already exists.", asyAdd.Name);
                return false;
            }

            SqlTransaction sqlTransaction = null;

            try
            {
                // begin the transction
                sqlTransaction = cmd.Connection.BeginTransaction();
                // From here on, every statement built on cmd runs inside this transaction, so a
                // failure anywhere below undoes the assay row as well as the privilege rows.
                cmd.Transaction = sqlTransaction;

                // add the assay first so we have the ID to link into the privileges
                SQLEditor.BuildSqlCmdInsertAssays(cmd, asyAdd, true);
                // Builders called with true are followed by ExecuteScalar, whose single value is
                // cast to int as the new row's id. A null or non-int result throws here and goes
                // to the rollback in the catch.
                assayid = (int)cmd.ExecuteScalar();

                // now add the privileges for the user owning the assay - this is the original
                // privileges that controls who can do what with the assay
                Privilege privAdd = new Privilege();
                // privAdd is reused for all three privileges, so Active=1 and the new AssayID
                // carry over unchanged. Only Name and Description are changed between the inserts.
                privAdd.Active = 1;
                privAdd.AssayID = assayid;
                privAdd.Description = asyAdd.Name + " Privilege for running the post hyb protocol";
                privAdd.Name = "Run post hybridization";
                SQLEditor.BuildSqlCmdInsertPrivileges(cmd, privAdd, true);
                int privilegeID = (int)cmd.ExecuteScalar();

                // Links the newly created privilege to the owning user by ID, so the owner holds
                // the run privilege as soon as the commit succeeds.
                SQLEditor.BuildSqlCmdInsertUserPrivilege(cmd, asyUser.ID, privilegeID, false);
                cmd.ExecuteNonQuery();

                // create the data acess privilege
                privAdd.Description = asyAdd.Name + " Privilege for viewing and downloading data";
                // Second privilege: the same insert-then-link pattern, producing a new privilege
                // id that is also granted to the owner.
                privAdd.Name = "Access data";
                SQLEditor.BuildSqlCmdInsertPrivileges(cmd, privAdd, true);
                privilegeID = (int)cmd.ExecuteScalar();

                SQLEditor.BuildSqlCmdInsertUserPrivilege(cmd, asyUser.ID, privilegeID, false);
                cmd.ExecuteNonQuery();

                // add the privilege to be able to cancel a scan
                privAdd.Description = asyAdd.Name + " Privilege to cancel a card scan";
                privAdd.Name = "Abort scan";
                // The third privilege is built with false and run with ExecuteNonQuery, so no id
                // is read back for it and no user link is created.
                SQLEditor.BuildSqlCmdInsertPrivileges(cmd, privAdd, false);
                cmd.ExecuteNonQuery();
                
                // everything went well so commit the transaction.
                sqlTransaction.Commit();

                // Reached only after Commit succeeds. If any of the six statements above fails,
                // the whole transaction is rolled back.
                return true;
            }
            catch (Exception ex)
            {
                try
                {
                    m_Error = string.Format("Failed to add assay {0} - {1}", asyAdd.Name, ex.ToString());
                    // Unlike the delete path, add failures are also passed to
                    // SampleTrackingMgr.RecordEvent before the rollback is attempted.
                    SampleTrackingMgr.RecordEvent(m_Error);
                    if (sqlTransaction != null)
                    {
                        sqlTransaction.Rollback();
                    }
                }
                catch (System.Data.SqlClient.SqlException ex2)
                {
                    if (sqlTransaction.Connection != null)
                    {
                        m_Error = string.Format("Failed to roll back the add assay transaction - {0}", ex2.ToString());
                        SampleTrackingMgr.RecordEvent(m_Error);
                    }
                }

                return false;
            }
        }

        /// <summary>
        /// Returns true when at least one Assays row has the given name, judged by HasRows without
        /// reading a row. A query error also returns false, and only Error tells it apart from "not
        /// found".
        /// </summary>
        public bool ExistsSystemAssay(SqlCommand cmd, string name)
        {
            SqlDataReader reader = null;

            try
            {
                string fields = string.Format("{0}", SchemaTableAssays.AssayID);
                string tables = SchemaTables.Assays.ToString();
                // SqlQuote doubles embedded single quotes, so a name such as it's becomes it''s
                // inside the quoted literal.
                string filter = string.Format("{0}='{1}'", SchemaTableAssays.Name, SqlQuote(name));

                string cmdText = SQLEditor.BuildSQLSelectStatement(fields, tables, filter);
                cmd.CommandText = cmdText;

                // This runs on the shared command, and the reader stays open until the finally
                // block closes it.
                reader = cmd.ExecuteReader();

                if (reader.HasRows == false)
                {
                    return false;
                }

                return true;
            }
            catch (Exception ex)
            {
                m_Error = string.Format("Failed to check if assay {0} exists - {1}", name, ex.ToString());
                return false;
            }
            finally
            {
                // The finally block closes the reader on every exit, including the early returns,
                // so the connection is free for the next query on the same command.
                if ((reader != null) && (reader.IsClosed == false))
                {
                    reader.Close();
                }
            }
        }

        /// <summary>
        /// Loads one assay by name together with its attributes, their values and its active
        /// post-hyb protocols. It returns null with m_Error set when the assay is missing, the row
        /// has the wrong shape, or a query throws.
        /// </summary>
        public Assay GetSystemAssayByName(SqlCommand cmd, string asyname)
        {
            Assay asyInfo = null;
            SqlDataReader reader = null;

            try
            {
                // Selects the Assays columns listed by BuildSelectForTable. The field-count check
                // below expects one column for each name in SchemaTableAssays.
                String fields = SQLEditor.BuildSelectForTable(SchemaTables.Assays);
                string tables = SchemaTables.Assays.ToString();
                string filter = string.Format("{0}='{1}'", SchemaTableAssays.Name, SqlQuote(asyname));

                string cmdText = SQLEditor.BuildSQLSelectStatement(fields, tables, filter);
                cmd.CommandText = cmdText;

                reader = cmd.ExecuteReader();

                if (reader.HasRows == false)
                {
                    m_Error = "Unknown assay.";
                    return null;
                }

                // Only the first matching row is read. Any further rows with the same name are
                // ignored.
                if (reader.Read() == true)
                {
                    // The row must have exactly one column per name in the SchemaTableAssays enum.
                    // For example, an enum of 12 names needs 12 columns; 11 or 13 fails here
                    // before MapRecordToAssay runs.
                    if (reader.FieldCount == 0)
                    {
                        m_Error = "Unable to get assay - no fields returned for assay record.";
                        return null;
                    }
                    else if (reader.FieldCount != Enum.GetNames(typeof(SchemaTableAssays)).Length)
                    {
                        m_Error = "Unable to get assay- invalid number of fields returned for assay record.";
                        return null;
                    }

                    asyInfo = SQLEditor.MapRecordToAssay(reader);

                    // The reader must be closed before the nested queries below reuse the same
                    // command, because a SqlConnection without multiple active result sets allows
                    // only one open reader at a time.
                    reader.Close();
                }
                else
                {
                    m_Error = "Unable to get assay.";
                    return null;
                }

                // Attributes comes back null both when the assay has none and when the query
                // fails. In either case the assay is still returned.
                asyInfo.Attributes = GetAssayAttributesByAssayName(cmd, asyInfo.Name);

                if (asyInfo.Attributes != null)
                {
                    foreach (AssayAttribute asynm in asyInfo.Attributes)
                    {
                        // Each attribute's values are fetched with a separate query. A null result
                        // is logged from m_Error but does not stop the load.
                        asynm.AttributeValues = GeAttributeValuesByAssayAttribute(cmd, asynm);

                        if (asynm.AttributeValues == null)
                        {
                            SampleTrackingMgr.RecordEvent(m_Error);
                        }
                    }
                }

                // PostHybProtocols is null, not an empty array, when the script-group lookup
                // fails.
                asyInfo.PostHybProtocols = GetAssayPostHybProtocols(cmd, asyInfo.ID);

                return asyInfo;
            }
            catch (Exception ex)
            {
                m_Error = string.Format("Failed to get assay {0} - {1}", asyname, ex.ToString());
                return null;
            }
            finally
            {
                if ((reader != null)
                    && (reader.IsClosed == false))
                {
                    reader.Close();
                }
            }
        }

        /// <summary>
        /// Does the same load as GetSystemAssayByName but filters on the numeric AssayID, which is
        /// formatted into the filter without quotes. The attribute step still looks up attributes
        /// by the name read from the row.
        /// </summary>
        public Assay GetSystemAssayById(SqlCommand cmd, int asyid)
        {
            Assay asyInfo = null;
            SqlDataReader reader = null;
            try
            {
                String fields = SQLEditor.BuildSelectForTable(SchemaTables.Assays);
                string tables = SchemaTables.Assays.ToString();
                string filter = string.Format("{0}={1}", SchemaTableAssays.AssayID, asyid);

                string cmdText = SQLEditor.BuildSQLSelectStatement(fields, tables, filter);
                cmd.CommandText = cmdText;

                reader = cmd.ExecuteReader();

                if (reader.HasRows == false)
                {
                    m_Error = "Unknown assay id.";
                    return null;
                }

                if (reader.Read() == true)
                {
                    if (reader.FieldCount == 0)
                    {
                        m_Error = "Unable to get assay - no fields returned for assay record.";
                        return null;
                    }
                    else if (reader.FieldCount != Enum.GetNames(typeof(SchemaTableAssays)).Length)
                    {
                        m_Error = "Unable to get assay - invalid number of fields returned for assay record.";
                        return null;
                    }

                    asyInfo = SQLEditor.MapRecordToAssay(reader);

                    // Closed before the follow-up queries on the shared command, for the same
                    // single-open-reader reason as in the by-name lookup.
                    reader.Close();

                }
                else
                {
                    m_Error = "Unable to get assay.";
                    return null;
                }

                asyInfo.Attributes = GetAssayAttributesByAssayName(cmd, asyInfo.Name);

                if (asyInfo.Attributes != null)
                {
                    foreach (AssayAttribute asynm in asyInfo.Attributes)
                    {
                        asynm.AttributeValues = GeAttributeValuesByAssayAttribute(cmd, asynm);

                        if (asynm.AttributeValues == null)
                        {
                            SampleTrackingMgr.RecordEvent(m_Error);
                        }
                    }
                }

                asyInfo.PostHybProtocols = GetAssayPostHybProtocols(cmd, asyInfo.ID);

                return asyInfo;
            }
            catch (Exception ex)
            {
                m_Error = string.Format("Failed to get assay {0} - {1}", asyid, ex.ToString());
                return null;
            }
            finally
            {
                if ((reader != null) && (reader.IsClosed == false))
                {
                    reader.Close();
                }
            }
        }

        /// <summary>
        /// Returns assays filtered on the Ivd column: IVD selects Ivd=1, RUO selects Ivd=0, and any
        /// other filter value passes a null filter to BuildSQLSelectStatement. Each returned assay
        /// is then filled out the same way as a single-assay lookup.
        /// </summary>
        public Assay[] GetSystemAssays(SqlCommand cmd, AssayFilterType filter)
        {
            ArrayList assays = new ArrayList();
            Assay[] assayList = null;
            Assay assay = null;
            SqlDataReader reader = null;
            try
            {
                String fields = SQLEditor.BuildSelectForTable(SchemaTables.Assays);
                string tables = SchemaTables.Assays.ToString();
                string filterstr = null;

                // iIvd starts at 1, but every branch that uses it assigns it first. The last
                // branch uses no Ivd value and leaves filterstr null instead.
                int iIvd = 1;

                if (filter == AssayFilterType.IVD)
                {
                    iIvd = 1;

                    filterstr = string.Format("{0}={1}", SchemaTableAssays.Ivd, iIvd);
                }
                else if (filter == AssayFilterType.RUO)
                {
                    iIvd = 0;

                    filterstr = string.Format("{0}={1}", SchemaTableAssays.Ivd, iIvd);
                }
                else
                {
                    filterstr = null;
                }
                string cmdText = SQLEditor.BuildSQLSelectStatement(fields, tables, filterstr);
                cmd.CommandText = cmdText;

                reader = cmd.ExecuteReader();

                // When no rows match, the method returns null with "No assays." rather than an
                // empty array, so callers must treat null as a possibly empty result.
                if (reader.HasRows == false)
                {
                    m_Error = "No assays.";
                    return null;
                }

                // All rows are mapped into the list first. A single row with the wrong column
                // count discards every assay already read and returns null.
                while (reader.Read() == true)
                {
                    if (reader.FieldCount == 0)
                    {
                        m_Error = "Unable to get assays - no fields returned for assay record.";
                        return null;
                    }
                    else if (reader.FieldCount != Enum.GetNames(typeof(SchemaTableAssays)).Length)
                    {
                        m_Error = "Unable to get assays - invalid number of fields returned for assay record.";
                        return null;
                    }

                    assay = SQLEditor.MapRecordToAssay(reader);

                    assays.Add(assay);
                }

                // The reader is closed before enrichment because the loop below issues more
                // queries on the same command.
                reader.Close();

                // Second pass: for each buffered assay, load its attributes, their values and its
                // post-hyb protocols. A failure in these lookups leaves that part null and is
                // logged at most; it never drops the assay from the list.
                for (int i = 0; i < assays.Count; i++)
                {
                    assay = (Assay)assays[i];

                    assay.Attributes = GetAssayAttributesByAssayName(cmd, assay.Name);

                    if (assay.Attributes != null)
                    {
                        foreach (AssayAttribute attribute in assay.Attributes)
                        {
                            attribute.AttributeValues = GeAttributeValuesByAssayAttribute(cmd, attribute);

                            if (attribute.AttributeValues == null)
                            {
                                SampleTrackingMgr.RecordEvent(m_Error);
                            }
                        }
                    }

                    assay.PostHybProtocols = GetAssayPostHybProtocols(cmd, assay.ID);
                }

                // ArrayList.ToArray with a type argument builds a typed Assay[], in the order the
                // rows were read.
                assayList = (Assay[])assays.ToArray(typeof(Assay));

                assays.Clear();

                return assayList;
            }
            catch (Exception ex)
            {
                m_Error = string.Format("Failed to get assays - {0}", ex.ToString());
                return null;
            }
            finally
            {
                if ((reader != null) && (reader.IsClosed == false))
                {
                    reader.Close();
                }
            }
        }

        // ======================================================================================
        //  Assay attributes
        // ======================================================================================
        public AssayAttribute[] GetAssayAttributesByAssayName(SqlCommand cmd, string asyname)
        {
            // Returns every AssayAttributes row belonging to the assay with the given name, found
            // through an inner join on name and assay id. It returns null with "No assay
            // attributes." when there are none.
            ArrayList aaList = new ArrayList();
            AssayAttribute[] assayAttributeList = null;
            AssayAttribute assayAttribute = null;
            SqlDataReader reader = null;
            try
            {
                // attTbl.* returns only the attribute table's columns, so the count check below
                // compares against SchemaTableAssayAttributes alone.
                string cmdText = string.Format("SELECT attTbl.* FROM {0} attTbl ", SchemaTables.AssayAttributes);

                // The name test sits in the join condition rather than in a WHERE clause. For an
                // inner join this selects the same rows.
                cmdText += string.Format("INNER JOIN {0} asyTbl ON asyTbl.{1} = '{2}' AND asyTbl.{3} = attTbl.{4}",
                                SchemaTables.Assays,
                                SchemaTableAssays.Name, SqlQuote(asyname),
                                SchemaTableAssays.AssayID, SchemaTableAssayAttributes.AssayID);

                cmd.CommandText = cmdText;

                reader = cmd.ExecuteReader();

                if (reader.HasRows == false)
                {
                    m_Error = "No assay attributes.";
                    return null;
                }

                // One row with the wrong number of columns discards the rows already mapped and
                // returns null.
                while (reader.Read() == true)
                {
                    if (reader.FieldCount == 0)
                    {
                        m_Error = "Unable to get assay attributes - no fields returned for assay attributes record.";
                        return null;
                    }
                    else if (reader.FieldCount != Enum.GetNames(typeof(SchemaTableAssayAttributes)).Length)
                    {
                        m_Error = "Unable to get assay attributes - invalid number of fields returned for assay attributes record.";
                        return null;
                    }

                    assayAttribute = SQLEditor.MapRecordToAssayAttribute(reader);

                    aaList.Add(assayAttribute);
                }

                // Closed before the array is built, so the caller can run its next query on the
                // same command.
                reader.Close();

                assayAttributeList = (AssayAttribute[])aaList.ToArray(typeof(AssayAttribute));

                aaList.Clear();

                return assayAttributeList;
            }
            catch (Exception ex)
            {
                m_Error = string.Format("Failed to get assay attributes - {0}", ex.ToString());
                return null;
            }
            finally
            {
                if ((reader != null) && (reader.IsClosed == false))
                {
                    reader.Close();
                }
            }
        }

        // ======================================================================================
        //  Assay attribute values
        // ======================================================================================
        public AssayAttributeValue[] GeAttributeValuesByAssayAttribute(SqlCommand cmd, AssayAttribute asyAtt)
        {
            // Loads the values of one attribute by joining values to attributes on attribute id
            // and attribute name, then to assays on the attribute's AssayID. It returns null when
            // the attribute is null, has no values, or a query fails.
            ArrayList aaList = new ArrayList();
            AssayAttributeValue[] assayAttributeValueList = null;
            AssayAttributeValue assayAttributeValue = null;
            SqlDataReader reader = null;
            // Only three columns are selected below, so the count check can pass only when
            // SchemaTableAssayAttributeValues has exactly one more name than that: four in all.
            int FieldCnt = Enum.GetNames(typeof(SchemaTableAssayAttributeValues)).Length - 1; // skip DocID field

            // This guard runs before the try block, so a null attribute returns at once with
            // m_Error set.
            if (asyAtt == null)
            {
                m_Error = "Invalid assay attribute object.";
                return null;
            }

            try
            {
                string cmdText = string.Format("SELECT aav.{0}, aav.{1}, aav.{2} FROM {3} aav ",
                                               SchemaTableAssayAttributeValues.AssayAttributeValueID,
                                               SchemaTableAssayAttributeValues.AttributeValue,
                                               SchemaTableAssayAttributeValues.DisplayValue,
                                               SchemaTables.AssayAttributeValues);

                // Matching on the name as well as the id ties each value to this attribute. The
                // next join narrows the attribute rows to the attribute's own assay.
                cmdText += string.Format("INNER JOIN {0} aa ON aa.{1} = aav.{2} AND aa.{3} = '{4}'",
                                          SchemaTables.AssayAttributes,
                                          SchemaTableAssayAttributes.AssayAttributeID, SchemaTableAssayAttributeValues.AssayAttributeID,
                                          SchemaTableAssayAttributes.AttributeName, SqlQuote(asyAtt.Name));


                // asyAtt.AssayID is a number formatted in without quotes. The assay id column
                // appears twice: once compared with that number and once with the attribute's
                // assay id.
                cmdText += string.Format("INNER JOIN {0} asy ON asy.{1} = {2} AND aa.{3} = asy.{1}",
                                          SchemaTables.Assays,
                                          SchemaTableAssays.AssayID, asyAtt.AssayID,
                                          SchemaTableAssayAttributes.AssayID);


                // The full SQL text is written to the event log on every call, before it runs.
                SampleTrackingMgr.RecordEvent(cmdText);
                cmd.CommandText = cmdText;

                reader = cmd.ExecuteReader();

                if (reader.HasRows == false)
                {
                    m_Error = "No assay attribute values.";
                    return null;
                }

                while (reader.Read() == true)
                {
                    if (reader.FieldCount == 0)
                    {
                        m_Error = "Unable to get assay attribute values - no fields returned for assay attribute values record.";
                        return null;
                    }
                    else if (reader.FieldCount != FieldCnt)
                    {
                        m_Error = "Unable to get assay attribute values - invalid number of fields returned for assay attribute values record.";
                        return null;
                    }

                    // Each row maps to one value object. No ORDER BY is given, so the array keeps
                    // whatever row order the database returns.
                    assayAttributeValue = SQLEditor.MapRecordToAssayAttributeValue(reader);

                    aaList.Add(assayAttributeValue);
                }

                reader.Close();

                assayAttributeValueList = (AssayAttributeValue[])aaList.ToArray(typeof(AssayAttributeValue));

                aaList.Clear();

                // At least one value is always returned here, because the no-rows case already
                // returned null above.
                return assayAttributeValueList;
            }
            catch (Exception ex)
            {
                m_Error = string.Format("Failed to get assay attribute values - {0}", ex.ToString());
                return null;
            }
            finally
            {
                if ((reader != null) && (reader.IsClosed == false))
                {
                    reader.Close();
                }
            }
        }

        /// <summary>
        /// Builds the post-hyb protocol list for an assay from its script groups, keeping only
        /// groups whose Active flag is 1. When the group lookup returns null, it logs m_Error and
        /// returns null.
        /// </summary>
        public PostHybProtocol[] GetAssayPostHybProtocols(SqlCommand cmd, int assayID)
        {

            ScriptGroup[] scriptGroups = GetSystemScriptGroupsByAssayID(cmd, null, assayID);

            if (scriptGroups == null)
            {
                SampleTrackingMgr.RecordEvent(m_Error);
                return null;
            }

            List<PostHybProtocol> postHybProtocolList = new List<PostHybProtocol>();
            PostHybProtocol postHyb = null;

            // Example: groups with Active values 1, 0, 1 produce two protocols, one per active
            // group, in the order the groups were returned.
            for (int i = 0; i < scriptGroups.Length; i++)
            {
                if (scriptGroups[i].Active == 1)
                {
                    postHyb = GetSystemPostHybProtocolByScriptGroupID(cmd, scriptGroups[i].ID);
                    postHybProtocolList.Add(postHyb);
                }
            }

            // Returns an empty array, not null, when every group is inactive or there are no
            // groups.
            return postHybProtocolList.ToArray();
        }

        /// <summary>
        /// Sets a codeset's Active flag to 1 or 0 and stamps UpdatedDate in one transaction, then
        /// returns the codeset reloaded by name. It returns null with m_Error set on failure.
        /// </summary>
        public CodeSet ActivateSystemCodeSet(SqlCommand cmd, string name, bool activate)
        {
            SqlTransaction sqlTransaction = null;

            try
            {
                // begin the transction
                sqlTransaction = cmd.Connection.BeginTransaction();
                cmd.Transaction = sqlTransaction;

                // set the active flag
                int active = 0;
                // Converts the bool to the 1 or 0 that the Active column stores.
                if (activate == true)
                {
                    active = 1;
                }
                // Uses local time from DateTime.Now, written as text in yyyy-MM-dd HH:mm:ss form;
                // for example, 2 p.m. becomes 14:00:00. Fractions of a second are dropped.
                DateTime updatedDate = DateTime.Now;

                // now create the UPDATE SQL to activate the new row
                string table = string.Format("{0}", SchemaTables.Codesets);
                string setClause = string.Format("{0}={1}, {2}='{3}'",
                                    SchemaTableCodeSets.Active, active,
                                    SchemaTableCodeSets.UpdatedDate, updatedDate.ToString("yyyy-MM-dd HH:mm:ss"));
                string filter = string.Format("{0}='{1}'",
                                              SchemaTableCodeSets.Name, SqlQuote(name));

                // The UPDATE matches on name. If no codeset has that name it changes zero rows and
                // still commits, and the reload below then returns null with "Unknown codeset.".
                string cmdText = SQLEditor.BuildSQLUpdateStatement(table, setClause, filter);
                cmd.CommandText = cmdText;

                cmd.ExecuteNonQuery();

                // commit the transaction.
                sqlTransaction.Commit();

                // The reload runs after Commit, outside the transaction. Any failure there is
                // caught inside GetSystemCodeSetByName and returned as null, so the rollback path
                // here is not reached after a commit.
                return GetSystemCodeSetByName(cmd, name);
            }
            catch (Exception ex)
            {
                try
                {
                    m_Error = string.Format("Failed to update codeset {0} - {1}", name, ex.ToString());
                    if (sqlTransaction != null)
                    {
                        sqlTransaction.Rollback();
                    }
                }
                catch (System.Data.SqlClient.SqlException ex2)
                {
                    if (sqlTransaction.Connection != null)
                    {
                        m_Error = string.Format("Failed to roll back the activate codeset transaction - {0}", ex2.ToString());
                    }
                }

                return null;
            }
        }

        /// <summary>
        /// Deletes a codeset by name together with its stored document. The document id is read
        /// first, then both DELETEs run in one transaction, and the finally block rolls that
        /// transaction back whenever bDeleteError is set.
        /// </summary>
        public bool DeleteSystemCodeSet(SqlCommand cmd, string name)
        {
            SqlTransaction sqlTransaction = null;
            string cmdText = "";
            bool bDeleteError = false;
            int documentID = -1;

            // step 1: Get the doc and assay IDs for the doc to delete
            try
            {
                cmdText = string.Format("SELECT {0} FROM {1} WHERE {2} = '{3}'",
                                        SchemaTableCodeSets.DocumentID, SchemaTables.Codesets,
                                        SchemaTableCodeSets.Name, SqlQuote(name));

                // This lookup runs before any transaction is begun on this call.
                cmd.CommandText = cmdText;

                try
                {
                    // ExecuteScalar returns null when no codeset has the name, and the cast to int
                    // then throws. An unknown name therefore ends here with false, before any
                    // transaction starts.
                    documentID = (int)cmd.ExecuteScalar();
                }
                catch (Exception ex)
                {
                    m_Error = string.Format("Failed to get document ID for codeset {0} - {1}", name, ex.ToString());
                    return false;
                }

                sqlTransaction = cmd.Connection.BeginTransaction();

                cmd.Transaction = sqlTransaction;

                // delete the codeset object
                cmdText = string.Format("DELETE FROM {0} ", SchemaTables.Codesets);
                // The codeset row is removed before the document row, in the same transaction, so
                // either both deletes commit or a rollback restores both.
                cmdText += string.Format("WHERE {0} = '{1}'", SchemaTableCodeSets.Name, SqlQuote(name));
                cmd.CommandText = cmdText;

                try
                {
                    cmd.ExecuteNonQuery();
                }
                catch (Exception ex)
                {
                    m_Error = string.Format("Exception deleting codeset {0} - {1}", name, ex.ToString());
                    bDeleteError = true;
                    // Returning from inside the try still runs the finally block, where
                    // bDeleteError triggers the rollback.
                    return false;
                }

                // delete the codeset document from the Documents table

                cmdText = string.Format("DELETE FROM {0} ", SchemaTables.Documents);
                // documentID is the int read by the first query and is formatted without quotes.
                cmdText += string.Format("WHERE {0} = {1}", SchemaTableDocuments.DocumentID, documentID);
                cmd.CommandText = cmdText;

                try
                {
                    cmd.ExecuteNonQuery();
                }
                catch (Exception ex)
                {
                    m_Error = string.Format("Exception deleting document ID={0} - {1}", documentID, ex.ToString());
                    bDeleteError = true;
                    return false;
                }

                // Both deletes become permanent only here, and bDeleteError stays false, so the
                // finally block does nothing on this path.
                sqlTransaction.Commit();

                return true;
            }
            catch (Exception ex)
            {
                // Catches failures outside the inner blocks, such as BeginTransaction or Commit
                // throwing. bDeleteError makes the finally block attempt a rollback if a
                // transaction exists.
                m_Error = string.Format("Exception, Failed to delete codeset {0} - {1}", name, ex.ToString());
                bDeleteError = true;
                return false;
            }
            finally
            {
                // A rollback is tried only on error and only once a transaction has begun. A
                // failed rollback overwrites m_Error while the transaction still has a connection.
                if (bDeleteError == true && sqlTransaction != null)
                {
                    try
                    {
                        sqlTransaction.Rollback();
                    }
                    catch (System.Data.SqlClient.SqlException ex2)
                    {
                        if (sqlTransaction.Connection != null)
                        {
                            m_Error = string.Format("Failed to roll back the delete codeset transaction - {0}", ex2.ToString());
                        }
                    }
                }
            }

        }

        /// <summary>
        /// Writes the caller's CodeSet fields (AssayInfo.ID, Name, DataResolution, Active and a
        /// fresh UpdatedDate) to the row with its CodesetID, then returns the row reloaded by id.
        /// </summary>
        public CodeSet UpdateSystemCodeSet(SqlCommand cmd, CodeSet csNew)
        {
            SqlTransaction sqlTransaction = null;

            try
            {
                // begin the transction
                sqlTransaction = cmd.Connection.BeginTransaction();
                // After enlisting the command, the code overwrites csNew.UpdatedDate on the
                // caller's object, so csNew keeps the new time even if the update later fails.
                cmd.Transaction = sqlTransaction;

                // set the updated date
                csNew.UpdatedDate = DateTime.Now;

                // now create the UPDATE SQL for the codeset row
                string table = string.Format("{0}", SchemaTables.Codesets);
                // Name is the only value that is quoted and escaped. The ids, resolution and
                // Active flag go in as bare numbers, and the date as yyyy-MM-dd HH:mm:ss text.
                string setClause = string.Format("{0}={1}, {2}='{3}', {4}={5}, {6}={7}, {8}='{9}'",
                                    SchemaTableCodeSets.AssayID, csNew.AssayInfo.ID,
                                    SchemaTableCodeSets.Name, SqlQuote(csNew.Name),
                                    SchemaTableCodeSets.DataResolution, csNew.DataResolution,
                                    SchemaTableCodeSets.Active, csNew.Active,
                                    SchemaTableCodeSets.UpdatedDate, csNew.UpdatedDate.ToString("yyyy-MM-dd HH:mm:ss"));
                // The row is chosen by csNew.ID, so Name can be changed through this update. A
                // nonexistent ID updates nothing, and the reload then returns null with "Unknown
                // codeset id.".
                string filter = string.Format("{0}={1}",
                                              SchemaTableCodeSets.CodesetID, csNew.ID);

                string cmdText = SQLEditor.BuildSQLUpdateStatement(table, setClause, filter);
                cmd.CommandText = cmdText;

                cmd.ExecuteNonQuery();

                // commit the transaction.
                sqlTransaction.Commit();

                // The reload runs after Commit and reports its own failures as null with m_Error
                // set.
                return GetSystemCodeSetById(cmd, csNew.ID);
            }
            catch (Exception ex)
            {
                try
                {
                    m_Error = string.Format("Failed to update codeset id {0} - {1}", csNew.ID, ex.ToString());
                    if (sqlTransaction != null)
                    {
                        sqlTransaction.Rollback();
                    }
                }
                catch (System.Data.SqlClient.SqlException ex2)
                {
                    if (sqlTransaction.Connection != null)
                    {
                        m_Error = string.Format("Failed to roll back the update codeset transaction - {0}", ex2.ToString());
                    }
                }

                return null;
            }
        }

        /// <summary>
        /// Stores a codeset file. It checks that the name is free, the assay exists and the RLF
        /// file type is known, then in one transaction inserts a document row, streams the data
        /// into it, and inserts the codeset row that points to it.
        /// </summary>
        public bool AddSystemCodeSet(SqlCommand cmd, DocumentSaveMessage dsm)
        {
            int documentID = -1;
            String dsmName = null;
            Byte[] txn = null;
            bool bInsertError = false;

            if (ExistsSystemCodeSet(cmd, dsm.Name))
            {
                m_Error = string.Format("Codeset {0} already exists.", dsm.Name);
                return false;
            }

            // Only the assay's ID is used from this lookup. A null result, for any reason, is
            // reported as the assay not existing and overwrites m_Error.
            Assay asyInfo = GetSystemAssayByName(cmd, dsm.Assay);

            if (asyInfo == null)
            {
                m_Error = string.Format("Assay {0} does not exist.", dsm.Assay);
                return false;
            }

            // get the file type
            FileTypeInfo fliInfo = GetFileTypeInfoByType(cmd, FileType.RLF);
            // A null file-type result returns false without this method setting m_Error.
            if (fliInfo == null)
            {
                return false;
            }

            SqlTransaction sqlTransaction = null;

            try
            {
                // begin the transction
                sqlTransaction = cmd.Connection.BeginTransaction();

                // Everything from the document insert through the codeset insert belongs to this
                // transaction, including the file data written through the stream.
                cmd.Transaction = sqlTransaction;

                // create a document object to store the file
                SQLEditor.BuildSqlCmdInsertDocument(cmd, dsm.Name, fliInfo.ID);

                dsmName = null;
                txn = null;

                // The insert command returns one row: the new document id, the FILESTREAM path
                // name, and the transaction context bytes. The using block closes the reader
                // before the stream is opened and before the next command runs.
                using (SqlDataReader r = cmd.ExecuteReader())
                {
                    r.Read();
                    documentID = r.GetInt32(0);
                    dsmName = r.GetString(1);
                    txn = r.GetSqlBytes(2).Buffer;
                }

                // SqlFileStream writes into the FILESTREAM value through that path and transaction
                // context, which are valid only while this transaction is open, so the copy must
                // finish before Commit.
                using (SqlFileStream sqlDocStream = new SqlFileStream(dsmName, txn, FileAccess.Write))
                {
                    // copy the codeset meta data to the sql file stream
                    dsm.DataStream.CopyTo(sqlDocStream);
                }

                // Every new codeset gets version "1", data resolution 555, and identical created
                // and updated times, and it links to the assay and to the document just written.
                CodeSet csInfo = Helpers.AllocateCodeset(true);
                csInfo.Name = dsm.Name;
                csInfo.CreatedDate = DateTime.Now;
                csInfo.UpdatedDate = csInfo.CreatedDate;
                csInfo.Version = "1";
                csInfo.DataResolution = 555;
                csInfo.AssayInfo.ID = asyInfo.ID;
                csInfo.DocumentID = documentID;

                // Built with false and run with ExecuteNonQuery, so the new codeset's id is not
                // read back.
                SQLEditor.BuildSqlCmdInsertCodeSets(cmd, csInfo, false);

                try
                {
                    cmd.ExecuteNonQuery();
                }
                catch (Exception ex)
                {
                    m_Error = string.Format("Exception, Failed to insert codeset {0} - {1}", dsm.Name, ex.ToString());

                    // Returning inside the try still passes through the finally block, which rolls
                    // back the document row and streamed data because bInsertError is set.
                    bInsertError = true;
                    return false;
                }

                // Commits the document, its streamed data and the codeset row together.
                sqlTransaction.Commit();

                return true;
            }
            catch (Exception ex)
            {
                m_Error = string.Format("Exception, Failed to insert codeset {0} - {1}", dsm.Name, ex.ToString());
                // Outer failures, including errors while streaming, are logged as well as stored
                // in m_Error.
                SampleTrackingMgr.RecordEvent(m_Error);
                bInsertError = true;
                return false;
            }
            finally
            {
                // The same rollback guard as in DeleteSystemCodeSet: it runs only on error and
                // only once a transaction exists.
                if (bInsertError == true && sqlTransaction != null)
                {
                    try
                    {
                        sqlTransaction.Rollback();
                    }
                    catch (System.Data.SqlClient.SqlException ex2)
                    {
                        if (sqlTransaction.Connection != null)
                        {
                            m_Error = string.Format("Failed to roll back the add codeset transaction - {0}", ex2.ToString());
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Uses the same HasRows test as ExistsSystemAssay, against the Codesets name column. A
        /// query error also reads as false.
        /// </summary>
        public bool ExistsSystemCodeSet(SqlCommand cmd, string name)
        {
            SqlDataReader reader = null;

            try
            {
                string fields = string.Format("{0}", SchemaTableCodeSets.CodesetID);
                string tables = SchemaTables.Codesets.ToString();
                string filter = string.Format("{0}='{1}'", SchemaTableCodeSets.Name, SqlQuote(name));

                string cmdText = SQLEditor.BuildSQLSelectStatement(fields, tables, filter);
                cmd.CommandText = cmdText;

                reader = cmd.ExecuteReader();

                if (reader.HasRows == false)
                {
                    return false;
                }

                return true;
            }
            catch (Exception ex)
            {
                m_Error = string.Format("Failed to check if codeset {0} exists - {1}", name, ex.ToString());
                return false;
            }
            finally
            {
                if ((reader != null) && (reader.IsClosed == false))
                {
                    reader.Close();
                }
            }
        }

        public CodeSet GetSystemCodeSetByName(SqlCommand cmd, string name)
        {
            CodeSet csInfo = null;
            SqlDataReader reader = null;
            string cmdText;
            // The query selects csTbl.* and asyTbl.*, so one row holds the codeset columns
            // followed by the assay columns. For example, 8 codeset names and 10 assay names
            // require 18 columns.
            int fldcnt = Enum.GetNames(typeof(SchemaTableCodeSets)).Length + Enum.GetNames(typeof(SchemaTableAssays)).Length;

            try
            {
                cmdText = string.Format("SELECT csTbl.*, asyTbl.* ");

                cmdText += string.Format("FROM {0} csTbl ", SchemaTables.Codesets);

                // Because this is an inner join, a codeset whose AssayID has no matching Assays
                // row is not found at all.
                cmdText += string.Format("INNER JOIN {0} asyTbl ON csTbl.{1} = '{2}' AND csTbl.{3} = asyTbl.{4}",
                               SchemaTables.Assays,
                               SchemaTableCodeSets.Name, SqlQuote(name), SchemaTableCodeSets.AssayID, SchemaTableAssays.AssayID);

                cmd.CommandText = cmdText;

                reader = cmd.ExecuteReader();

                if (reader.HasRows == false)
                {
                    m_Error = "Unknown codeset.";
                    return null;
                }

                // Only the first row is mapped, and MapRecordToCodeSet receives the combined
                // codeset and assay columns.
                if (reader.Read() == true)
                {
                    if (reader.FieldCount == 0)
                    {
                        m_Error = "Unable to get codeset - no fields returned for codeset record.";
                        return null;
                    }
                    else if (reader.FieldCount != fldcnt)
                    {
                        // The message reports the actual and expected counts, for example 17/18,
                        // to show how far the row width is off.
                        m_Error = string.Format("Unable to get codesets - invalid number of fields returned {0}/{1}",
                                                 reader.FieldCount, fldcnt);
                        return null;
                    }

                    csInfo = SQLEditor.MapRecordToCodeSet(reader);

                    reader.Close();
                }
                else
                {
                    m_Error = "Unable to get codeset.";
                    return null;
                }

                return csInfo;
            }
            catch (Exception ex)
            {
                m_Error = string.Format("Failed to get codeset {0} - {1}", name, ex.ToString());
                return null;
            }
            finally
            {
                if ((reader != null)
                    && (reader.IsClosed == false))
                {
                    reader.Close();
                }
            }
        }

        /// <summary>
        /// Same as GetSystemCodeSetByName, but matched on the numeric CodesetID, which is written
        /// into the join condition without quotes.
        /// </summary>
        public CodeSet GetSystemCodeSetById(SqlCommand cmd, int id)
        {
            CodeSet csInfo = null;
            SqlDataReader reader = null;
            string cmdText;
            int fldcnt = Enum.GetNames(typeof(SchemaTableCodeSets)).Length + Enum.GetNames(typeof(SchemaTableAssays)).Length;
            try
            {
                cmdText = string.Format("SELECT csTbl.*, asyTbl.* ");

                cmdText += string.Format("FROM {0} csTbl ", SchemaTables.Codesets);

                cmdText += string.Format("INNER JOIN {0} asyTbl ON csTbl.{1} = {2} AND csTbl.{3} = asyTbl.{4}",
                               SchemaTables.Assays,
                               SchemaTableCodeSets.CodesetID, id, SchemaTableCodeSets.AssayID, SchemaTableAssays.AssayID);

                cmd.CommandText = cmdText;

                reader = cmd.ExecuteReader();

                if (reader.HasRows == false)
                {
                    m_Error = "Unknown codeset id.";
                    return null;
                }

                if (reader.Read() == true)
                {
                    if (reader.FieldCount == 0)
                    {
                        m_Error = "Unable to get codeset - no fields returned for codeset record.";
                        return null;
                    }
                    else if (reader.FieldCount != fldcnt)
                    {
                        m_Error = string.Format("Unable to get codesets - invalid number of fields returned {0}/{1}",
                                                 reader.FieldCount, fldcnt);
                        return null;
                    }

                    csInfo = SQLEditor.MapRecordToCodeSet(reader);

                    reader.Close();
                }
                else
                {
                    m_Error = "Unable to get codeset.";
                    return null;
                }

                return csInfo;
            }
            catch (Exception ex)
            {
                m_Error = string.Format("Failed to get codeset {0} - {1}", id, ex.ToString());
                return null;
            }
            finally
            {
                if ((reader != null)
                    && (reader.IsClosed == false))
                {
                    reader.Close();
                }
            }
        }

        /// <summary>
        /// Returns every codeset attached to the named assay, each with its assay columns, in the
        /// order the database returns them. It returns null, not an empty array, when the assay has
        /// no codesets or does not exist.
        /// </summary>
        public CodeSet[] GetSystemCodeSetsByAssayName(SqlCommand cmd, string name)
        {
            ArrayList csNameList = new ArrayList();
            CodeSet[] csList = null;
            CodeSet csInfo = null;
            SqlDataReader reader = null;
            string cmdText;
            int fldcnt = Enum.GetNames(typeof(SchemaTableCodeSets)).Length + Enum.GetNames(typeof(SchemaTableAssays)).Length;
            try
            {
                cmdText = string.Format("SELECT csTbl.*, asyTbl.* ");

                cmdText += string.Format("FROM {0} csTbl ", SchemaTables.Codesets);

                cmdText += string.Format("INNER JOIN {0} asyTbl ON asyTbl.{1} = '{2}' AND asyTbl.{3} = csTbl.{4}",
                                SchemaTables.Assays,
                                SchemaTableAssays.Name, SqlQuote(name), SchemaTableAssays.AssayID, SchemaTableCodeSets.AssayID);

                cmd.CommandText = cmdText;

                reader = cmd.ExecuteReader();

                if (reader.HasRows == false)
                {
                    m_Error = "No codesets.";
                    return null;
                }

                // A single row of the wrong width makes the whole call return null, discarding the
                // rows already mapped.
                while (reader.Read() == true)
                {
                    if (reader.FieldCount == 0)
                    {
                        m_Error = "Unable to get codesets - no fields returned for codeset record.";
                        return null;
                    }
                    else if (reader.FieldCount != fldcnt)
                    {
                        m_Error = string.Format("Unable to get codesets - invalid number of fields returned {0}/{1}",
                                                 reader.FieldCount, fldcnt);
                        return null;
                    }

                    csInfo = SQLEditor.MapRecordToCodeSet(reader);

                    csNameList.Add(csInfo);
                }

                // The reader is closed before the array is returned, leaving the shared command
                // ready for the caller's next query.
                reader.Close();

                csList = (CodeSet[])csNameList.ToArray(typeof(CodeSet));

                csNameList.Clear();

                return csList;
            }
            catch (Exception ex)
            {
                m_Error = string.Format("Failed to get codesets - {0}", ex.ToString());
                return null;
            }
            finally
            {
                if ((reader != null)
                    && (reader.IsClosed == false))
                {
                    reader.Close();
                }
            }
        }

        // escapes single quotes so a value can be placed inside a SQL string literal
        private static string SqlQuote(string value)
        {
            // Null stays null, which string.Format then renders as an empty literal ''. Otherwise
            // each ' becomes '', so the value stays inside the quoted SQL string.
            return value == null ? null : value.Replace("'", "''");
        }
    }
}
