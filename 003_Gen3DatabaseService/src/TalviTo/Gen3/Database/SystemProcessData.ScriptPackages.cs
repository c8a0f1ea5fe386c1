/*
 * Reads script metadata from the database into arrays of ScriptPackage, ScriptGroup and ScriptFile
 * objects through a caller-supplied SqlCommand, which each method reuses by replacing its
 * CommandText. Every method follows the same path: build SELECT text from the SchemaTables and
 * column enums, execute a reader, reject the result if no rows come back or a row's column count
 * differs from a count derived from the matching column enum, then pass each row to a SQLEditor
 * mapping call and collect the results. On failure a method writes a message to the shared m_Error
 * field and returns null, so a null return means either no rows or an error, and m_Error holds the
 * reason. Any reader still open is closed in the finally block, and cmd.Parameters is cleared only
 * by the methods that add parameters.
 */
using TalviTo.Gen3.Services.SampleTrackingMgr;
using System;
using System.Collections;
using System.Data;
using System.Data.SqlClient;

namespace TalviTo.Gen3.Database
{
    public partial class SystemProcessData
    {
        #region Metadata

        /// <summary>
        /// Returns every ScriptPackages row whose Name column equals name, mapped in the order the
        /// reader returns them. No match gives null with m_Error set, not an empty array.
        /// </summary>
        public ScriptPackage[] GetSystemScriptPackagesByName(SqlCommand cmd, String name)
        {
            ArrayList sgList = new ArrayList();
            ScriptPackage[] sgs = null;
            ScriptPackage sg = null;
            SqlDataReader reader = null;
            String q;

            // No joined columns are selected here, so the expected column count is just the number
            // of names in SchemaTableScriptPackages; for example, an enum with 6 names makes 6 the
            // only accepted FieldCount.
            int adjust = 0;

            int fieldCount = Enum.GetNames(typeof(SchemaTableScriptPackages)).Length + adjust;

            try
            {
                q = string.Format("SELECT spTbl.* ");
                q += string.Format("FROM {0} spTbl ", SchemaTables.ScriptPackages);

                q += string.Format("WHERE spTbl.{0}=@name", SchemaTableScriptPackages.Name);

                cmd.Parameters.Clear();
                // Clearing first drops any parameters left on the shared command by an earlier
                // call. The name travels as an NVarChar parameter, and a null name is sent as an
                // empty string, so it matches only rows whose Name is empty.
                cmd.Parameters.Add("@name", SqlDbType.NVarChar).Value = (object)name ?? String.Empty;
                cmd.CommandText = q;
                reader = cmd.ExecuteReader();

                // HasRows is checked before reading so that a query with no matches is reported
                // through m_Error and a null return instead of a zero-length array.
                if (!reader.HasRows)
                {
                    m_Error = "No script packages.";
                    return null;
                }

                // There is no ORDER BY, so the array follows whatever row order the server
                // returns.
                while (reader.Read())
                {
                    // FieldCount is the same for every row of one result, so these checks either
                    // pass for all rows or stop at the first, discarding any packages already
                    // mapped.
                    if (reader.FieldCount == 0)
                    {
                        m_Error = "Unable to get script package - no fields returned for script package record.";
                        return null;
                    }

                    // The mapper is reached only when the row has exactly as many columns as the
                    // enum has names. A column added to or dropped from the table, or a name added
                    // to the enum alone, makes every call fail here, with both counts written into
                    // m_Error.
                    if (reader.FieldCount != fieldCount)
                    {
                        m_Error = string.Format("Unable to get script package - invalid number of fields returned {0}/{1}",
                            reader.FieldCount, fieldCount);
                        return null;
                    }

                    sg = SQLEditor.MapRecordToScriptPackage(reader);
                    sgList.Add(sg);
                }

                // Closing on the success path lets the finally block see IsClosed and skip a
                // second Close; the early returns above rely on finally instead.
                reader.Close();

                // ToArray(Type) copies the items into a new typed array, so clearing the list
                // afterwards does not touch the returned result.
                sgs = (ScriptPackage[])sgList.ToArray(typeof(ScriptPackage));
                sgList.Clear();
            }
            catch (Exception ex)
            {
                // Any exception, whether from executing the query or mapping a row, becomes an
                // m_Error message holding the full exception text, followed by a null return;
                // nothing is rethrown to the caller.
                m_Error = string.Format("Failed to get script package - {0}", ex.ToString());
                return null;
            }
            finally
            {
                if (reader != null && !reader.IsClosed)
                {
                    reader.Close();
                }
            }

            return sgs;
        }


        /// <summary>
        /// Same flow as GetSystemScriptPackagesByName but with no WHERE clause, so every row of the
        /// ScriptPackages table is returned. It adds no parameters and leaves cmd.Parameters as it
        /// finds it.
        /// </summary>
        public ScriptPackage[] GetSystemScriptPackages(SqlCommand cmd)
        {
            ArrayList sgList = new ArrayList();
            ScriptPackage[] sgs = null;
            ScriptPackage sg = null;
            SqlDataReader reader = null;
            String q;

            int adjust = 0;

            int fieldCount = Enum.GetNames(typeof(SchemaTableScriptPackages)).Length + adjust;

            try
            {
                q = string.Format("SELECT spTbl.* ");
                q += string.Format("FROM {0} spTbl ", SchemaTables.ScriptPackages);

                cmd.CommandText = q;
                reader = cmd.ExecuteReader();

                if (!reader.HasRows)
                {
                    m_Error = "No script packages.";
                    return null;
                }

                while (reader.Read())
                {
                    if (reader.FieldCount == 0)
                    {
                        m_Error = "Unable to get script packages - no fields returned for script package record.";
                        return null;
                    }

                    if (reader.FieldCount != fieldCount)
                    {
                        m_Error = string.Format("Unable to get script packages - invalid number of fields returned {0}/{1}",
                            reader.FieldCount, fieldCount);
                        return null;
                    }

                    sg = SQLEditor.MapRecordToScriptPackage(reader);
                    sgList.Add(sg);
                }

                reader.Close();

                sgs = (ScriptPackage[])sgList.ToArray(typeof(ScriptPackage));
                sgList.Clear();
            }
            catch (Exception ex)
            {
                m_Error = string.Format("Failed to get script packages - {0}", ex.ToString());
                return null;
            }
            finally
            {
                if (reader != null && !reader.IsClosed)
                {
                    reader.Close();
                }
            }

            return sgs;
        }

        /// <summary>
        /// Fetches one ScriptGroup by its ScriptGroupID, together with its privilege name and
        /// script type name. No Active or Version filter applies, so the row is returned whatever
        /// those columns hold.
        /// </summary>
        public ScriptGroup GetSystemScriptGroupByID(SqlCommand cmd, Int32 id)
        {
            ScriptGroup sg = null;
            SqlDataReader reader = null;
            String q;

            // The joins add two columns (the privilege name, and the script type name aliased
            // ScriptTypeName), so the expected count is the enum's name count plus 2; for example,
            // 10 names means 12 columns.
            int adjust = 2;

            int fieldCount = Enum.GetNames(typeof(SchemaTableScriptGroups)).Length + adjust;

            try
            {
                // The joined names are appended after sgTbl.*, so the group's own columns keep the
                // leading positions and the two extra ones come last.
                q = string.Format("SELECT sgTbl.*, privTbl.{0}, stTbl.{1} ScriptTypeName ", SchemaTablePrivileges.Name, SchemaTableScriptTypes.Name);
                q += string.Format("FROM {0} sgTbl ", SchemaTables.ScriptGroups);
                // INNER JOINs drop any group whose PrivilegeID or ScriptTypeID has no matching row
                // in Privileges or ScriptTypes, so such a group is reported as not found.
                q += string.Format("INNER JOIN {0} privTbl ON privTbl.{1} = sgTbl.{2} ",
                    SchemaTables.Privileges, SchemaTablePrivileges.PrivilegeID, SchemaTableScriptGroups.PrivilegeID);
                q += string.Format("INNER JOIN {0} stTbl ON stTbl.{1} = sgTbl.{2} ",
                    SchemaTables.ScriptTypes, SchemaTableScriptTypes.ScriptTypeID, SchemaTableScriptGroups.ScriptTypeID);
                // The id is written into the query text as an integer literal; no parameter is
                // used here.
                q += string.Format("WHERE sgTbl.{0} = {1} ", SchemaTableScriptGroups.ScriptGroupID, id);

                cmd.CommandText = q;
                reader = cmd.ExecuteReader();

                if (!reader.HasRows)
                {
                    m_Error = "No script groups.";
                    return null;
                }

                // Only the first row is read, so if several rows matched the id, the rest are
                // ignored. The else branch is reached only if HasRows was true but Read still
                // returned false.
                if (reader.Read())
                {
                    if (reader.FieldCount == 0)
                    {
                        m_Error = "Unable to get script group - no fields returned for script group record.";
                        return null;
                    }

                    if (reader.FieldCount != fieldCount)
                    {
                        m_Error = string.Format("Unable to get script group - invalid number of fields returned {0}/{1}",
                            reader.FieldCount, fieldCount);
                        return null;
                    }

                    sg = SQLEditor.MapRecordToScriptGroup(reader);

                    reader.Close();
                }
                else
                {
                    m_Error = "Unable to get script group.";
                    return null;
                }
            }
            catch (Exception ex)
            {
                m_Error = string.Format("Failed to get script group - {0}", ex.ToString());
                return null;
            }
            finally
            {
                if (reader != null && !reader.IsClosed)
                {
                    reader.Close();
                }
            }

            return sg;
        }

        /// <summary>
        /// Returns the newest active version of each script group name, joined to its privilege and
        /// script type names.
        /// </summary>
        public ScriptGroup[] GetSystemScriptGroups(SqlCommand cmd)
        {
            ArrayList sgList = new ArrayList();
            ScriptGroup[] sgs = null;
            ScriptGroup sg = null;
            SqlDataReader reader = null;
            String q;

            int adjust = 2;

            int fieldCount = Enum.GetNames(typeof(SchemaTableScriptGroups)).Length + adjust;

            try
            {
                q = string.Format("SELECT sgTbl.*, privTbl.{0}, stTbl.{1} ScriptTypeName ", SchemaTablePrivileges.Name, SchemaTableScriptTypes.Name);
                q += string.Format("FROM {0} sgTbl ", SchemaTables.ScriptGroups);
                q += string.Format("INNER JOIN {0} privTbl ON privTbl.{1} = sgTbl.{2} ",
                    SchemaTables.Privileges, SchemaTablePrivileges.PrivilegeID, SchemaTableScriptGroups.PrivilegeID);
                q += string.Format("INNER JOIN {0} stTbl ON stTbl.{1} = sgTbl.{2} ",
                    SchemaTables.ScriptTypes, SchemaTableScriptTypes.ScriptTypeID, SchemaTableScriptGroups.ScriptTypeID);
                // The correlated subquery finds, for each Name, the highest Version among active
                // rows, and the outer row must equal it. Example: a name with active versions 1
                // and 2 and inactive version 3 yields only version 2. MAX follows the ordering of
                // the Version column's SQL type.
                q += string.Format("WHERE sgTbl.{0} = (SELECT MAX({0}) FROM {1} sgTbl2 WHERE sgTbl2.{2} = sgTbl.{2} AND sgTbl2.{3} = 1) ",
                    SchemaTableScriptGroups.Version, SchemaTables.ScriptGroups, SchemaTableScriptGroups.Name, SchemaTableScriptGroups.Active);
                // The outer row must itself be active; without this, an inactive row sharing the
                // winning version number with an active one would also pass.
                q += string.Format("AND sgTbl.{0} = 1", SchemaTableScriptGroups.Active);

                cmd.CommandText = q;
                reader = cmd.ExecuteReader();

                if (!reader.HasRows)
                {
                    m_Error = "No script groups.";
                    return null;
                }

                while (reader.Read())
                {
                    if (reader.FieldCount == 0)
                    {
                        m_Error = "Unable to get script groups - no fields returned for script group record.";
                        return null;
                    }

                    if (reader.FieldCount != fieldCount)
                    {
                        m_Error = string.Format("Unable to get script groups - invalid number of fields returned {0}/{1}",
                            reader.FieldCount, fieldCount);
                        return null;
                    }

                    sg = SQLEditor.MapRecordToScriptGroup(reader);
                    sgList.Add(sg);
                }

                reader.Close();

                sgs = (ScriptGroup[])sgList.ToArray(typeof(ScriptGroup));
                sgList.Clear();
            }
            catch (Exception ex)
            {
                m_Error = string.Format("Failed to get script groups - {0}", ex.ToString());
                return null;
            }
            finally
            {
                if (reader != null && !reader.IsClosed)
                {
                    reader.Close();
                }
            }

            return sgs;
        }

        /// <summary>
        /// Looks up active groups with an exact name and version, both sent as NVarChar parameters,
        /// with null arguments sent as empty strings. Several rows can match, so an array is
        /// returned.
        /// </summary>
        public ScriptGroup[] GetScriptGroupsByNameAndVersion(SqlCommand cmd, String scriptGroupName, String scriptVersion)
        {
            ArrayList sgList = new ArrayList();
            ScriptGroup[] sgs = null;
            ScriptGroup sg = null;
            SqlDataReader reader = null;
            String q;

            // This query selects only sgTbl.*, without the privilege or script type names, so the
            // expected count is the bare enum name count: 2 fewer than in the joined queries that
            // call the same MapRecordToScriptGroup.
            int adjust = 0;

            int fieldCount = Enum.GetNames(typeof(SchemaTableScriptGroups)).Length + adjust;

            try
            {
                q = string.Format("SELECT sgTbl.* ");
                q += string.Format("FROM {0} sgTbl ", SchemaTables.ScriptGroups);
                q += string.Format("WHERE sgTbl.{0} = @name AND sgTbl.{1} = @version AND sgTbl.{2} = 1",
                    SchemaTableScriptGroups.Name, SchemaTableScriptGroups.Version, SchemaTableScriptGroups.Active);

                cmd.Parameters.Clear();
                cmd.Parameters.Add("@name", SqlDbType.NVarChar).Value = (object)scriptGroupName ?? String.Empty;
                cmd.Parameters.Add("@version", SqlDbType.NVarChar).Value = (object)scriptVersion ?? String.Empty;
                cmd.CommandText = q;
                reader = cmd.ExecuteReader();

                if (!reader.HasRows)
                {
                    m_Error = "No matching script groups.";
                    return null;
                }

                while (reader.Read())
                {
                    if (reader.FieldCount == 0)
                    {
                        m_Error = "Unable to get script group(s) - no fields returned for script group record.";
                        return null;
                    }

                    if (reader.FieldCount != fieldCount)
                    {
                        m_Error = string.Format("Unable to get script group(s) - invalid number of fields returned {0}/{1}",
                            reader.FieldCount, fieldCount);
                        return null;
                    }

                    sg = SQLEditor.MapRecordToScriptGroup(reader);
                    sgList.Add(sg);
                }

                reader.Close();

                sgs = (ScriptGroup[])sgList.ToArray(typeof(ScriptGroup));
                sgList.Clear();
            }
            catch (Exception ex)
            {
                m_Error = string.Format("Failed to get script group(s) by name and version - {0}", ex.ToString());
                return null;
            }
            finally
            {
                if (reader != null && !reader.IsClosed)
                {
                    reader.Close();
                }
            }

            return sgs;
        }

        /// <summary>
        /// Returns every group whose ScriptPackageID equals scriptPackageID, joined to its
        /// privilege and script type names. No Active or Version filter applies, so all versions in
        /// the package are returned.
        /// </summary>
        public ScriptGroup[] GetScriptGroupsByPackageID(SqlCommand cmd, int scriptPackageID)
        {
            ArrayList sgList = new ArrayList();
            ScriptGroup[] sgs = null;
            ScriptGroup sg = null;
            SqlDataReader reader = null;
            String q;

            int adjust = 2;

            int fieldCount = Enum.GetNames(typeof(SchemaTableScriptGroups)).Length + adjust;

            try
            {
                q = string.Format("SELECT sgTbl.*, privTbl.{0}, stTbl.{1} ScriptTypeName ", SchemaTablePrivileges.Name, SchemaTableScriptTypes.Name);
                q += string.Format("FROM {0} sgTbl ", SchemaTables.ScriptGroups);
                q += string.Format("INNER JOIN {0} privTbl ON privTbl.{1} = sgTbl.{2} ",
                    SchemaTables.Privileges, SchemaTablePrivileges.PrivilegeID, SchemaTableScriptGroups.PrivilegeID);
                q += string.Format("INNER JOIN {0} stTbl ON stTbl.{1} = sgTbl.{2} ",
                    SchemaTables.ScriptTypes, SchemaTableScriptTypes.ScriptTypeID, SchemaTableScriptGroups.ScriptTypeID);

                // The package id is formatted into the text as an integer literal.
                q += string.Format("WHERE sgTbl.{0} = {1} ", SchemaTableScriptGroups.ScriptPackageID, scriptPackageID);

                cmd.CommandText = q;
                reader = cmd.ExecuteReader();

                if (!reader.HasRows)
                {
                    m_Error = "No script groups.";
                    return null;
                }

                while (reader.Read())
                {
                    if (reader.FieldCount == 0)
                    {
                        m_Error = "Unable to get script groups - no fields returned for script package record.";
                        return null;
                    }

                    if (reader.FieldCount != fieldCount)
                    {
                        m_Error = string.Format("Unable to get script groups - invalid number of fields returned {0}/{1}",
                            reader.FieldCount, fieldCount);
                        return null;
                    }

                    sg = SQLEditor.MapRecordToScriptGroup(reader);
                    sgList.Add(sg);
                }

                reader.Close();

                sgs = (ScriptGroup[])sgList.ToArray(typeof(ScriptGroup));
                sgList.Clear();
            }
            catch (Exception ex)
            {
                m_Error = string.Format("Failed to get script groups by id - {0}", ex.ToString());
                return null;
            }
            finally
            {
                if (reader != null && !reader.IsClosed)
                {
                    reader.Close();
                }
            }

            return sgs;
        }

        /// <summary>
        /// Returns the newest active version of each group, narrowed in one of two ways depending
        /// on scriptName. When scriptName is null or empty, only groups linked to assayID through
        /// ScriptGroupsAssays are kept. Otherwise only groups whose Name equals scriptName are
        /// kept, and assayID is not used.
        /// </summary>
        public ScriptGroup[] GetSystemScriptGroupsByAssayID(SqlCommand cmd, String scriptName, int assayID)
        {
            ArrayList sgList = new ArrayList();
            ScriptGroup[] sgs = null;
            ScriptGroup sg = null;
            SqlDataReader reader = null;
            String q;

            int adjust = 2;

            int fieldCount = Enum.GetNames(typeof(SchemaTableScriptGroups)).Length + adjust;

            try
            {
                q = string.Format("SELECT sgTbl.*, privTbl.{0}, stTbl.{1} ScriptTypeName ", SchemaTablePrivileges.Name, SchemaTableScriptTypes.Name);
                q += string.Format("FROM {0} sgTbl ", SchemaTables.ScriptGroups);
                q += string.Format("INNER JOIN {0} privTbl ON privTbl.{1} = sgTbl.{2} ",
                    SchemaTables.Privileges, SchemaTablePrivileges.PrivilegeID, SchemaTableScriptGroups.PrivilegeID);

                // Example: a null scriptName with assayID 7 adds a join that keeps groups having a
                // ScriptGroupsAssays row for assay 7, while scriptName "X" skips this join
                // entirely.
                if (String.IsNullOrEmpty(scriptName))
                {
                    q += string.Format("INNER JOIN {0} sgaTbl ON sgaTbl.{1} = sgTbl.{2} AND sgaTbl.{3}={4} ",
                        SchemaTables.ScriptGroupsAssays, SchemaTableScriptGroupsAssays.ScriptGroupID, SchemaTableScriptGroups.ScriptGroupID,
                        SchemaTableScriptGroupsAssays.AssayID, assayID);
                }
                else
                {
                    // Rows are joined a second time to Privileges on the same PrivilegeID, and the
                    // Name = @name condition in that join's ON clause is what filters by name.
                    // cmd.Parameters is cleared and @name is added only on this branch.
                    q += string.Format("INNER JOIN {0} privTbl2 ON privTbl2.{1} = sgTbl.{2} AND sgTbl.{3}=@name ",
                    SchemaTables.Privileges, SchemaTablePrivileges.PrivilegeID, SchemaTableScriptGroups.PrivilegeID,
                    SchemaTableScriptGroups.Name);
                    cmd.Parameters.Clear();
                    cmd.Parameters.Add("@name", SqlDbType.NVarChar).Value = scriptName;
                }

                q += string.Format("INNER JOIN {0} stTbl ON stTbl.{1} = sgTbl.{2} ",
                    SchemaTables.ScriptTypes, SchemaTableScriptTypes.ScriptTypeID, SchemaTableScriptGroups.ScriptTypeID);


                // The latest-active-version rule is the same as in GetSystemScriptGroups, but the
                // subquery looks at all rows with that name. If the newest active version is not
                // linked to the assay, that name yields no row, even when an older version is
                // linked.
                q += string.Format("WHERE sgTbl.{0} = (SELECT MAX({0}) FROM {1} sgTbl2 WHERE sgTbl2.{2} = sgTbl.{2} AND sgTbl2.{3} = 1) ",
                    SchemaTableScriptGroups.Version, SchemaTables.ScriptGroups, SchemaTableScriptGroups.Name, SchemaTableScriptGroups.Active);
                q += string.Format("AND sgTbl.{0} = 1", SchemaTableScriptGroups.Active);

                cmd.CommandText = q;
                reader = cmd.ExecuteReader();

                if (!reader.HasRows)
                {
                    m_Error = "No script groups.";
                    return null;
                }

                while (reader.Read())
                {
                    if (reader.FieldCount == 0)
                    {
                        m_Error = "Unable to get script groups - no fields returned for script group record.";
                        return null;
                    }

                    if (reader.FieldCount != fieldCount)
                    {
                        m_Error = string.Format("Unable to get script groups - invalid number of fields returned {0}/{1}",
                            reader.FieldCount, fieldCount);
                        return null;
                    }

                    sg = SQLEditor.MapRecordToScriptGroup(reader);
                    sgList.Add(sg);
                }

                reader.Close();

                sgs = (ScriptGroup[])sgList.ToArray(typeof(ScriptGroup));
                sgList.Clear();
            }
            catch (Exception ex)
            {
                m_Error = string.Format("Failed to get script groups by assay id - {0}", ex.ToString());
                return null;
            }
            finally
            {
                if (reader != null && !reader.IsClosed)
                {
                    reader.Close();
                }
            }

            return sgs;
        }

        /// <summary>
        /// Returns the newest active version of each group whose script type's Name matches st,
        /// with the privilege and script type names joined.
        /// </summary>
        public ScriptGroup[] GetSystemScriptGroupByScriptType(SqlCommand cmd, ScriptType st)
        {
            ArrayList sgList = new ArrayList();
            ScriptGroup[] sgs = null;
            ScriptGroup sg = null;
            SqlDataReader reader = null;
            String q;

            int adjust = 2;

            int fieldCount = Enum.GetNames(typeof(SchemaTableScriptGroups)).Length + adjust;

            try
            {
                q = string.Format("SELECT sgTbl.*, privTbl.{0}, stTbl.{1} ScriptTypeName ", SchemaTablePrivileges.Name, SchemaTableScriptTypes.Name);
                q += string.Format("FROM {0} sgTbl ", SchemaTables.ScriptGroups);
                q += string.Format("INNER JOIN {0} privTbl ON privTbl.{1} = sgTbl.{2} ",
                    SchemaTables.Privileges, SchemaTablePrivileges.PrivilegeID, SchemaTableScriptGroups.PrivilegeID);
                // Formatting the enum value st through {4} writes its member name, so the match on
                // ScriptTypes is against that name as quoted text.
                q += string.Format("INNER JOIN {0} stTbl ON stTbl.{1} = sgTbl.{2} AND stTbl.{3} = '{4}' ",
                    SchemaTables.ScriptTypes, SchemaTableScriptTypes.ScriptTypeID, SchemaTableScriptGroups.ScriptTypeID,
                    SchemaTableScriptTypes.Name, st);
                // Same newest-active-version selection as in GetSystemScriptGroups, applied after
                // the script type filter.
                q += string.Format("WHERE sgTbl.{0} = (SELECT MAX({0}) FROM {1} sgTbl2 WHERE sgTbl2.{2} = sgTbl.{2} AND sgTbl2.{3} = 1) ",
                    SchemaTableScriptGroups.Version, SchemaTables.ScriptGroups, SchemaTableScriptGroups.Name, SchemaTableScriptGroups.Active);
                q += string.Format("AND sgTbl.{0} = 1", SchemaTableScriptGroups.Active);

                cmd.CommandText = q;
                reader = cmd.ExecuteReader();

                if (!reader.HasRows)
                {
                    m_Error = "No script groups.";
                    return null;
                }

                while (reader.Read())
                {
                    if (reader.FieldCount == 0)
                    {
                        m_Error = "Unable to get script groups - no fields returned for script group record.";
                        return null;
                    }

                    if (reader.FieldCount != fieldCount)
                    {
                        m_Error = string.Format("Unable to get script groups - invalid number of fields returned {0}/{1}",
                            reader.FieldCount, fieldCount);
                        return null;
                    }

                    sg = SQLEditor.MapRecordToScriptGroup(reader);
                    sgList.Add(sg);
                }

                reader.Close();

                sgs = (ScriptGroup[])sgList.ToArray(typeof(ScriptGroup));
                sgList.Clear();
            }
            catch (Exception ex)
            {
                m_Error = string.Format("Failed to get script groups - {0}", ex.ToString());
                return null;
            }
            finally
            {
                if (reader != null && !reader.IsClosed)
                {
                    reader.Close();
                }
            }

            return sgs;
        }

        /// <summary>
        /// Returns the ScriptFiles rows linked to sg through ScriptGroupsFiles; only sg.ID is read.
        /// A null sg throws inside the try, so it comes back as null with m_Error set.
        /// </summary>
        public ScriptFile[] GetSystemScriptFilesByGroup(SqlCommand cmd, ScriptGroup sg)
        {
            ArrayList sfList = new ArrayList();
            ScriptFile[] sfs = null;
            ScriptFile sf = null;
            SqlDataReader reader = null;
            String q;

            // Only sfTbl.* is selected, so the expected count is the SchemaTableScriptFiles name
            // count with nothing added.
            int adjust = 0;
            int fieldCount = Enum.GetNames(typeof(SchemaTableScriptFiles)).Length + adjust;

            try
            {
                q = string.Format("SELECT sfTbl.* ");
                q += string.Format("FROM {0} sfTbl ", SchemaTables.ScriptFiles);
                // The ScriptGroupID condition sits in the join's ON clause; for an inner join this
                // keeps the same rows as a WHERE would. A file linked to the group twice appears
                // twice in the result.
                q += string.Format("INNER JOIN {0} sgfTbl ON sgfTbl.{1} = sfTbl.{2} AND sgfTbl.{3} = {4}",
                    SchemaTables.ScriptGroupsFiles, SchemaTableScriptGroupsFiles.ScriptFileID, SchemaTableScriptFiles.ScriptFileID,
                    SchemaTableScriptGroupsFiles.ScriptGroupID, sg.ID);

                cmd.CommandText = q;
                reader = cmd.ExecuteReader();

                if (!reader.HasRows)
                {
                    m_Error = "No script files.";
                    return null;
                }

                while (reader.Read())
                {
                    if (reader.FieldCount == 0)
                    {
                        m_Error = "Unable to get script files - no fields returned for script file record.";
                        return null;
                    }

                    if (reader.FieldCount != fieldCount)
                    {
                        m_Error = string.Format("Unable to get script files - invalid number of fields returned {0}/{1}",
                            reader.FieldCount, fieldCount);
                        return null;
                    }

                    // Each row is mapped as soon as it passes the column-count check, and a later
                    // failure discards the files already collected.
                    sf = SQLEditor.MapRecordToScriptFile(reader);
                    sfList.Add(sf);
                }

                reader.Close();

                sfs = (ScriptFile[])sfList.ToArray(typeof(ScriptFile));
                sfList.Clear();
            }
            catch (Exception ex)
            {
                m_Error = string.Format("Failed to get script files - {0}", ex.ToString());
                return null;
            }
            finally
            {
                if (reader != null && !reader.IsClosed)
                {
                    reader.Close();
                }
            }

            // Files get no Active or Version filtering, unlike the group queries above.
            return sfs;
        }

        #endregion Metadata
    }
}
