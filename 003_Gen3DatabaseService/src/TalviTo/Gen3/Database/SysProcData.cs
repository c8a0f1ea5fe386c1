/*
 * Reads system lookup tables (run, status, consumable, scan and bottle types) and consumable and
 * bottle-monitor records through a SqlCommand the caller supplies, and inserts new consumables.
 * Each read builds a SELECT text, either through SQLEditor helpers or by joining strings, runs it
 * on the shared command, and checks every row's column count against the number of names in the
 * matching schema enum (or two enums added together for joined queries). It then maps the rows
 * through the SQLEditor.MapRecordTo methods. Errors inside the query code are caught, written to
 * m_Error and reported as a null return, so callers read m_Error after a null. Several methods
 * reuse one another on the same command, which is why readers are closed and added parameters
 * removed before the command is used again.
 */
using System.Data.SqlClient;


namespace TalviTo.Gen3.Database
{
    public partial class SystemProcessData
    {
        /// <summary>
        /// Returns every run type row mapped to RunTypeInfo. An empty table gives null with "No run
        /// types." rather than an empty array, so callers must treat null as either "none" or
        /// "failed" and check m_Error to tell which.
        /// </summary>
        public RunTypeInfo[] GetSystemRunTypes(SqlCommand cmd)
        {
            System.Collections.ArrayList al = new System.Collections.ArrayList();
            RunTypeInfo[] runTypes = null;
            RunTypeInfo runType = null;
            SqlDataReader dataReader = null;

            // The expected width is the count of names in SchemaTableRunTypes, so that enum must
            // list exactly the table's columns. For example, with four enum names a five-column
            // result fails the check below on the first row.
            int fieldCount = System.Enum.GetNames(typeof(SchemaTableRunTypes)).Length;

            try
            {
                string sqlTableJoin = SQLEditor.BuildSelectForTable(SchemaTables.RunTypes);
                string sqlTables = SchemaTables.RunTypes.ToString();
                // No filter text is passed here, unlike the single-row lookups further down, which
                // pass a column=value clause.
                string sqlClause = "";

                string sqlString = SQLEditor.BuildSQLSelectStatement(sqlTableJoin, sqlTables, sqlClause);

                cmd.CommandText = sqlString;
                // The command's connection must already be open. The reader stays open until it is
                // closed here or in finally, and no other query may run on this command meanwhile.
                dataReader = cmd.ExecuteReader();

                // HasRows is checked before reading so an empty table gets its own message instead
                // of returning an empty array.
                if (!dataReader.HasRows)
                {
                    m_Error = "No run types.";
                    return null;
                }

                while (dataReader.Read())
                {
                    // FieldCount is fixed for the whole result set, so these checks give the same
                    // answer on each row. A mismatch throws away any rows already collected and
                    // returns null.
                    if (dataReader.FieldCount == 0)
                    {
                        m_Error = "Unable to get run type - no fields returned for run type record.";
                        return null;
                    }

                    if (dataReader.FieldCount != fieldCount)
                    {
                        m_Error = "Unable to get run type - invalid number of fields returned for run type record.";
                        return null;
                    }

                    runType = SQLEditor.MapRecordToRunType(dataReader);
                    al.Add(runType);
                }

                // The reader is closed before returning. The finally block repeats the close only
                // when an early return or exception left it open, which the IsClosed guard
                // detects.
                dataReader.Close();
                // ArrayList.ToArray(Type) builds an array of that element type, returned as
                // System.Array, hence the cast.
                runTypes = (RunTypeInfo[])al.ToArray(typeof(RunTypeInfo));
                al.Clear();
                return runTypes;
            }
            catch (System.Exception ex)
            {
                // ex.ToString() puts the full exception text, including the stack trace, into
                // m_Error.
                m_Error = string.Format("Failed to get run types. {0}", ex.ToString());
                return null;
            }
            finally
            {
                if (dataReader != null)
                {
                    if (!dataReader.IsClosed)
                    {
                        dataReader.Close();
                    }
                }
            }
        }

        /// <summary>
        /// Same flow as GetSystemRunTypes, but for the StatusTypes table and the
        /// SchemaTableStatusTypes width. Null is returned on an empty table, a column-count
        /// mismatch or an exception.
        /// </summary>
        public StatusType[] GetSystemStatusTypes(SqlCommand cmd)
        {
            System.Collections.ArrayList al = new System.Collections.ArrayList();
            StatusType[] systemStatusTypes = null;
            StatusType systemStatusType = null;
            SqlDataReader dataReader = null;

            // The width comes from SchemaTableStatusTypes, so that enum must match the StatusTypes
            // columns one for one.
            int fieldCount = System.Enum.GetNames(typeof(SchemaTableStatusTypes)).Length;

            try
            {
                string sqlTableJoin = SQLEditor.BuildSelectForTable(SchemaTables.StatusTypes);
                string sqlTables = SchemaTables.StatusTypes.ToString();
                string sqlClause = "";
                string sqlString = SQLEditor.BuildSQLSelectStatement(sqlTableJoin, sqlTables, sqlClause);

                cmd.CommandText = sqlString;
                dataReader = cmd.ExecuteReader();

                if (!dataReader.HasRows)
                {
                    m_Error = "No status types.";
                    return null;
                }

                while (dataReader.Read())
                {
                    if (dataReader.FieldCount == 0)
                    {
                        m_Error = "Unable to get status type - no fields returned for status type record.";
                        return null;
                    }

                    if (dataReader.FieldCount != fieldCount)
                    {
                        m_Error = "Unable to get status type - invalid number of fields returned for status type record.";
                        return null;
                    }

                    systemStatusType = SQLEditor.MapRecordToStatusType(dataReader);
                    al.Add(systemStatusType);
                }

                dataReader.Close();
                systemStatusTypes = (StatusType[])al.ToArray(typeof(StatusType));
                al.Clear();
                return systemStatusTypes;
            }
            catch (System.Exception ex)
            {
                m_Error = string.Format("Failed to get status types. {0}", ex.ToString());
                return null;
            }
            finally
            {
                if (dataReader != null)
                {
                    if (!dataReader.IsClosed)
                    {
                        dataReader.Close();
                    }
                }
            }
        }

        /// <summary>
        /// Returns all consumable type rows as ConsumableType objects, following the same empty,
        /// width and exception rules as the two methods above.
        /// </summary>
        public ConsumableType[] GetSystemConsumableTypes(SqlCommand cmd)
        {
            System.Collections.ArrayList al = new System.Collections.ArrayList();
            ConsumableType[] systemConsumableTypes = null;
            ConsumableType systemConsumableType = null;
            SqlDataReader dataReader = null;

            int fieldCount = System.Enum.GetNames(typeof(SchemaTableConsumableTypes)).Length;

            try
            {
                string sqlTableJoin = SQLEditor.BuildSelectForTable(SchemaTables.ConsumableTypes);
                string sqlTables = SchemaTables.ConsumableTypes.ToString();
                string sqlClause = "";
                string sqlString = SQLEditor.BuildSQLSelectStatement(sqlTableJoin, sqlTables, sqlClause);

                cmd.CommandText = sqlString;
                dataReader = cmd.ExecuteReader();

                if (!dataReader.HasRows)
                {
                    m_Error = "No consumable types.";
                    return null;
                }

                while (dataReader.Read())
                {
                    if (dataReader.FieldCount == 0)
                    {
                        m_Error = "Unable to get consumable type - no fields returned for consumable type record.";
                        return null;
                    }

                    if (dataReader.FieldCount != fieldCount)
                    {
                        m_Error = "Unable to get consumable type - invalid number of fields returned for consumable type record.";
                        return null;
                    }

                    systemConsumableType = SQLEditor.MapRecordToConsumableType(dataReader);
                    al.Add(systemConsumableType);
                }

                dataReader.Close();
                systemConsumableTypes = (ConsumableType[])al.ToArray(typeof(ConsumableType));
                al.Clear();
                return systemConsumableTypes;
            }
            catch (System.Exception ex)
            {
                m_Error = string.Format("Failed to get consumable types. {0}", ex.ToString());
                return null;
            }
            finally
            {
                if (dataReader != null)
                {
                    if (!dataReader.IsClosed)
                    {
                        dataReader.Close();
                    }
                }
            }
        }

        /// <summary>
        /// Returns the first consumable type whose Type column equals the member name of cct. Rows
        /// after the first match are not read.
        /// </summary>
        public ConsumableType GetSystemConsumableType(SqlCommand cmd, ConsumableClassType cct)
        {
            System.Collections.ArrayList al = new System.Collections.ArrayList();
            ConsumableType consumableType = null;
            SqlDataReader dataReader = null;

            int fieldCount = System.Enum.GetNames(typeof(SchemaTableConsumableTypes)).Length;

            try
            {
                string sqlTableJoin = SQLEditor.BuildSelectForTable(SchemaTables.ConsumableTypes);
                string sqlTables = SchemaTables.ConsumableTypes.ToString();
                // Formatting an enum value with {1} writes its member name, so the clause compares
                // the Type column as text with that name in single quotes.
                string sqlClause = string.Format("{0}='{1}'", SchemaTableConsumableTypes.Type, cct);
                string sqlString = SQLEditor.BuildSQLSelectStatement(sqlTableJoin, sqlTables, sqlClause);

                cmd.CommandText = sqlString;
                dataReader = cmd.ExecuteReader();

                if (!dataReader.HasRows)
                {
                    m_Error = "No consumable type.";
                    return null;
                }

                // After HasRows is true, Read normally succeeds. The else branch covers the case
                // where it does not.
                if (dataReader.Read())
                {
                    if (dataReader.FieldCount == 0)
                    {
                        m_Error = "Unable to get consumable type - no fields returned for consumable type record.";
                        return null;
                    }

                    if (dataReader.FieldCount != fieldCount)
                    {
                        m_Error = "Unable to get consumable type - invalid number of fields returned for consumable type record.";
                        return null;
                    }

                    // MapRecordToConsumableType reads the current row, so it must run after Read
                    // and before Close.
                    consumableType = SQLEditor.MapRecordToConsumableType(dataReader);
                    dataReader.Close();
                }
                else
                {
                    m_Error = "Unable to get consumable type.";
                    return null;
                }

                return consumableType;
            }
            catch (System.Exception ex)
            {
                m_Error = string.Format("Failed to get consumable type. {0}", ex.ToString());
                return null;
            }
            finally
            {
                if (dataReader != null)
                {
                    if (!dataReader.IsClosed)
                    {
                        dataReader.Close();
                    }
                }
            }
        }

        /// <summary>
        /// Looks up one scan type by its numeric key. The id is formatted into the clause without
        /// quotes, so id 3 gives the clause "ScanTypeID=3".
        /// </summary>
        public ScanTypeInfo GetScanTypeById(SqlCommand cmd, int id)
        {
            ScanTypeInfo scanType = null;
            SqlDataReader dataReader = null;

            try
            {
                string sqlTableJoin = SQLEditor.BuildSelectForTable(SchemaTables.ScanTypes);
                string sqlTables = SchemaTables.ScanTypes.ToString();
                string sqlClause = string.Format("{0}={1}", SchemaTableScanTypes.ScanTypeID, id);
                string sqlString = SQLEditor.BuildSQLSelectStatement(sqlTableJoin, sqlTables, sqlClause);

                cmd.CommandText = sqlString;
                dataReader = cmd.ExecuteReader();

                if (!dataReader.HasRows)
                {
                    m_Error = "Unknown scan type.";
                    return null;
                }

                // Only the first row is mapped. The key lookup is expected to match at most one
                // row.
                if (dataReader.Read())
                {
                    if (dataReader.FieldCount == 0)
                    {
                        m_Error = "Unable to get scan type - no fields returned.";
                        return null;
                    }

                    // Here the expected width is computed after a row is read, unlike the list
                    // methods, which compute it before the query.
                    int fieldCount = System.Enum.GetNames(typeof(SchemaTableScanTypes)).Length;

                    if (dataReader.FieldCount != fieldCount)
                    {
                        m_Error = "Unable to get scan type- invalid number of fields returned.";
                        return null;
                    }

                    scanType = SQLEditor.MapRecordToScanType(dataReader);
                    dataReader.Close();
                }
                else
                {
                    m_Error = "Unable to get scan type.";
                    return null;
                }

                return scanType;
            }
            catch (System.Exception ex)
            {
                // The id is included in the message so a failed lookup can be traced to the
                // requested key.
                m_Error = string.Format("Failed to get scan type. {0} - {1}", id, ex.ToString());
                return null;
            }
            finally
            {
                if (dataReader != null)
                {
                    if (!dataReader.IsClosed)
                    {
                        dataReader.Close();
                    }
                }
            }
        }

        public ScanTypeInfo GetScanTypeByName(SqlCommand cmd, string name)
        {
            ScanTypeInfo scanType = null;
            SqlDataReader dataReader = null;
            SqlParameter nameParam = null;

            try
            {
                string sqlTableJoin = SQLEditor.BuildSelectForTable(SchemaTables.ScanTypes);
                string sqlTables = SchemaTables.ScanTypes.ToString();
                // The clause refers to the parameter by name. Its value is bound on the command
                // just before execution.
                string sqlClause = string.Format("{0}=@scanTypeName", SchemaTableScanTypes.Name);
                string sqlString = SQLEditor.BuildSQLSelectStatement(sqlTableJoin, sqlTables, sqlClause);

                cmd.CommandText = sqlString;
                // A null name is sent as an empty string, so it matches only rows whose Name is an
                // empty string.
                nameParam = cmd.Parameters.AddWithValue("@scanTypeName", name ?? string.Empty);
                dataReader = cmd.ExecuteReader();

                if (!dataReader.HasRows)
                {
                    m_Error = "Unknown scan type.";
                    return null;
                }

                if (dataReader.Read())
                {
                    if (dataReader.FieldCount == 0)
                    {
                        m_Error = "Unable to get scan type - no fields returned.";
                        return null;
                    }

                    int fieldCount = System.Enum.GetNames(typeof(SchemaTableScanTypes)).Length;

                    if (dataReader.FieldCount != fieldCount)
                    {
                        m_Error = "Unable to get scan type- invalid number of fields returned.";
                        return null;
                    }

                    scanType = SQLEditor.MapRecordToScanType(dataReader);
                    dataReader.Close();
                }
                else
                {
                    m_Error = "Unable to get scan type.";
                    return null;
                }

                return scanType;
            }
            catch (System.Exception ex)
            {
                // The requested name is added to the error text next to the exception.
                m_Error = string.Format("Failed to get scan type. {0} - {1}", name, ex.ToString());
                return null;
            }
            finally
            {
                if (dataReader != null)
                {
                    if (!dataReader.IsClosed)
                    {
                        dataReader.Close();
                    }
                }

                // The parameter added above is removed on every exit path. This leaves the shared
                // command's Parameters collection as it was, so later queries on the same command
                // do not carry @scanTypeName.
                if (nameParam != null)
                {
                    cmd.Parameters.Remove(nameParam);
                }
            }
        }

        /// <summary>
        /// Builds the same Type='name' query as GetSystemConsumableType, and reports an unknown
        /// type with "Unknown consumable type.". GetSystemConsumableByBarcodeAndType and
        /// AddSystemConsumable call it and rely on the m_Error it leaves when it returns null.
        /// </summary>
        public ConsumableType GetSystemConsumableTypeByName(SqlCommand cmd, ConsumableClassType type)
        {
            ConsumableType consumableType = null;
            SqlDataReader dataReader = null;

            try
            {
                string sqlTableJoin = SQLEditor.BuildSelectForTable(SchemaTables.ConsumableTypes);
                string sqlTables = SchemaTables.ConsumableTypes.ToString();
                string sqlClause = string.Format("{0}='{1}'", SchemaTableConsumableTypes.Type, type);
                string sqlString = SQLEditor.BuildSQLSelectStatement(sqlTableJoin, sqlTables, sqlClause);

                cmd.CommandText = sqlString;
                dataReader = cmd.ExecuteReader();

                if (!dataReader.HasRows)
                {
                    m_Error = "Unknown consumable type.";
                    return null;
                }

                if (dataReader.Read())
                {
                    if (dataReader.FieldCount == 0)
                    {
                        m_Error = "Unable to get consumable type. - no fields returned for consumable type. record.";
                        return null;
                    }

                    int fieldCount = System.Enum.GetNames(typeof(SchemaTableConsumableTypes)).Length;

                    if (dataReader.FieldCount != fieldCount)
                    {
                        m_Error = "Unable to get consumable type. - invalid number of fields returned for consumable type. record.";
                        return null;
                    }

                    // The reader is not closed inside this branch. The finally block closes it
                    // after the return value has been set.
                    consumableType = SQLEditor.MapRecordToConsumableType(dataReader);
                }
                else
                {
                    m_Error = "Unable to get consumable type.";
                    return null;
                }

                return consumableType;
            }
            catch (System.Exception ex)
            {
                // The requested type is included in the message so a failed lookup can be traced
                // to the class it was asked for.
                m_Error = string.Format("Failed to get consumable type. {0} - {1}", type, ex.ToString());
                return null;
            }
            finally
            {
                if (dataReader != null)
                {
                    if (!dataReader.IsClosed)
                    {
                        dataReader.Close();
                    }
                }
            }
        }

        /// <summary>
        /// Returns the consumables that belong to one instrument, joined with their type rows,
        /// optionally limited to one consumable class. A null instrument throws inside the try when
        /// instrument.ID is read, so the method returns null with that exception in m_Error.
        /// </summary>
        public Consumable[] GetSystemConsumables(SqlCommand cmd, ConsumableClassType filter,
            Instrument instrument)
        {
            System.Collections.ArrayList al = new System.Collections.ArrayList();
            Consumable[] consumables = null;
            Consumable consumable = null;
            SqlDataReader dataReader = null;
            string sqlString = "";


            int consumableTypeFieldCount = System.Enum.GetNames(typeof(SchemaTableConsumableTypes)).Length;
            // Rows carry the consumable columns followed by the type columns, so the expected
            // width is the sum of both enums. For example, 8 consumable names plus 4 type names
            // require 12 fields per row.
            int fieldCount = System.Enum.GetNames(typeof(SchemaTableConsumables)).Length + consumableTypeFieldCount;

            try
            {
                // With ConsumableClassType.All, no type condition is added and every consumable of
                // the instrument is returned.
                if (filter == ConsumableClassType.All)
                {
                    sqlString = string.Format("SELECT DISTINCT conTbl.*, contypeTbl.* ", SchemaTableRuns.Name);
                    sqlString += string.Format("FROM {0} conTbl ", SchemaTables.Consumables);
                    sqlString += string.Format(
                        "INNER JOIN {0} contypeTbl ON conTbl.{1} = contypeTbl.{2} AND conTbl.{3} = {4}",
                        SchemaTables.ConsumableTypes,
                        SchemaTableConsumables.ConsumableTypeID, SchemaTableConsumableTypes.ConsumableTypeID,
                        SchemaTableConsumables.InstrumentID, instrument.ID);
                }
                else
                {
                    sqlString = string.Format("SELECT DISTINCT conTbl.*, contypeTbl.* ");
                    sqlString += string.Format("FROM {0} conTbl ", SchemaTables.Consumables);
                    // The class filter compares the type row's Type column with the filter's
                    // member name. In an inner join, a condition in the ON clause removes rows
                    // just as a WHERE clause would.
                    sqlString += string.Format(
                        "INNER JOIN {0} contypeTbl ON conTbl.{1} = contypeTbl.{2} AND conTbl.{3} = {4} AND contypeTbl.{5} = '{6}'",
                        SchemaTables.ConsumableTypes,
                        SchemaTableConsumables.ConsumableTypeID, SchemaTableConsumableTypes.ConsumableTypeID,
                        SchemaTableConsumables.InstrumentID, instrument.ID, SchemaTableConsumableTypes.Type, filter);
                }

                cmd.CommandText = sqlString;
                // DISTINCT removes rows that are identical in every selected column of both
                // tables.
                dataReader = cmd.ExecuteReader();

                if (!dataReader.HasRows)
                {
                    m_Error = "No consumables.";
                    return null;
                }

                while (dataReader.Read())
                {
                    if (dataReader.FieldCount == 0)
                    {
                        m_Error = "Unable to get consumable - no fields returned for consumable record.";
                        return null;
                    }

                    // A width mismatch means the schema enums no longer match the two tables. The
                    // whole list is then rejected, not only that row.
                    if (dataReader.FieldCount != fieldCount)
                    {
                        m_Error = "Unable to get consumable - invalid number of fields returned for consumable record.";
                        return null;
                    }

                    consumable = SQLEditor.MapRecordToConsumable(dataReader);
                    al.Add(consumable);
                }

                // The reader is closed before the loop below because GetSystemInstrumentById runs
                // a new query on the same command and connection. All rows are collected first so
                // the queries do not overlap.
                dataReader.Close();

                // update instrument
                for (int i = 0; i < al.Count; i++)
                {
                    consumable = (Consumable)al[i];
                    // This runs one extra query for each consumable. The mapper's InstrumentInfo
                    // is used only for its ID and is replaced by the full record. When the lookup
                    // returns null, the mapped object is kept.
                    Instrument tempInstrument = GetSystemInstrumentById(cmd, consumable.InstrumentInfo.ID);

                    if (tempInstrument != null)
                    {
                        consumable.InstrumentInfo = tempInstrument;
                    }
                }

                consumables = (Consumable[])al.ToArray(typeof(Consumable));
                al.Clear();
                return consumables;
            }
            catch (System.Exception ex)
            {
                m_Error = string.Format("Failed to get consumables - {0}", ex.ToString());
                return null;
            }
            finally
            {
                if (dataReader != null)
                {
                    if (!dataReader.IsClosed)
                    {
                        dataReader.Close();
                    }
                }
            }
        }

        /// <summary>
        /// Returns one consumable of class cct on the given instrument: the one whose CreatedDate
        /// equals the latest date when dft is MostRecent, and the earliest date for any other
        /// DateFilterType.
        /// </summary>
        public Consumable GetSystemConsumable(SqlCommand cmd, ConsumableClassType cct, DateFilterType dft, Instrument instrument)
        {
            Consumable consumable = null;
            SqlDataReader dataReader = null;
            string sqlString = "";
            int consumableTypeFieldCount = System.Enum.GetNames(typeof(SchemaTableConsumableTypes)).Length;
            int fieldCount = System.Enum.GetNames(typeof(SchemaTableConsumables)).Length + consumableTypeFieldCount;

            try
            {
                // The variable holds the aggregate name used in the subquery. MostRecent picks
                // MAX, and any other filter value picks MIN.
                string month = (dft == DateFilterType.MostRecent) ? "MAX" : "MIN";

                sqlString = string.Format("SELECT conTbl.*, contypeTbl.* ");
                sqlString += string.Format("FROM {0} conTbl ", SchemaTables.Consumables);
                sqlString += string.Format(
                    "INNER JOIN {0} contypeTbl ON conTbl.{1} = contypeTbl.{2} AND conTbl.{3} = {4} AND contypeTbl.{5} = '{6}' ",
                    SchemaTables.ConsumableTypes, SchemaTableConsumables.ConsumableTypeID, SchemaTableConsumableTypes.ConsumableTypeID,
                    SchemaTableConsumables.InstrumentID, instrument.ID, SchemaTableConsumableTypes.Type, cct);
                // The outer query keeps rows whose CreatedDate is in the one-value subquery
                // result. With created times t1 < t2 < t3, MostRecent keeps the t3 row and other
                // filters keep the t1 row.
                sqlString += string.Format("WHERE conTbl.{0} IN ", SchemaTableConsumables.CreatedDate);
                sqlString += string.Format("( ");
                // The subquery repeats the same join and conditions under the aliases conTbl2 and
                // contypeTbl2. This makes MAX or MIN range only over consumables of this class on
                // this instrument, not over the whole table.
                sqlString += string.Format("SELECT {0}({1}) FROM {2} conTbl2 ", month, SchemaTableConsumables.CreatedDate, SchemaTables.Consumables);
                sqlString += string.Format(
                    "INNER JOIN {0} contypeTbl2 ON conTbl2.{1} = contypeTbl2.{2} AND conTbl2.{3} = {4} AND contypeTbl2.{5} = '{6}' ",
                    SchemaTables.ConsumableTypes, SchemaTableConsumables.ConsumableTypeID, SchemaTableConsumableTypes.ConsumableTypeID,
                    SchemaTableConsumables.InstrumentID, instrument.ID, SchemaTableConsumableTypes.Type, cct);
                sqlString += string.Format(") ");

                cmd.CommandText = sqlString;
                dataReader = cmd.ExecuteReader();

                // No rows means the instrument has no consumable of this class, or no instrument
                // ID matched. The message names the class that was asked for.
                if (!dataReader.HasRows)
                {
                    m_Error = string.Format("No consumable for type={0}", cct);
                    return null;
                }

                // If several consumables share the chosen CreatedDate, only the first row the
                // server returns is mapped. There is no ORDER BY, so which one is returned is not
                // fixed.
                if (dataReader.Read())
                {
                    if (dataReader.FieldCount == 0)
                    {
                        m_Error = "Unable to get consumable - no fields returned for consumable record.";
                        return null;
                    }

                    if (dataReader.FieldCount != fieldCount)
                    {
                        m_Error = string.Format("Unable to get consumable - invalid number of fields returned {0}/{1}",
                            dataReader.FieldCount, fieldCount);
                        return null;
                    }

                    consumable = SQLEditor.MapRecordToConsumable(dataReader);
                    dataReader.Close();
                }
                else
                {
                    m_Error = "Unable to get consumable.";
                    return null;
                }

                // The reader is already closed at this point, so the instrument lookup can reuse
                // the command. If that lookup fails, the consumable keeps the InstrumentInfo built
                // by the mapper.
                Instrument tempInstrument = GetSystemInstrumentById(cmd, consumable.InstrumentInfo.ID);
                if (tempInstrument != null)
                {
                    consumable.InstrumentInfo = tempInstrument;
                }

                return consumable;
            }
            catch (System.Exception ex)
            {
                m_Error = string.Format("Failed to get consumable - {0}", ex.ToString());
                return null;
            }
            finally
            {
                if (dataReader != null)
                {
                    if (!dataReader.IsClosed)
                    {
                        dataReader.Close();
                    }
                }
            }
        }

        /// <summary>
        /// Fetches one consumable by its ConsumableID joined with its type row. There is no
        /// instrument condition, and InstrumentInfo is not refreshed, so it holds only what
        /// MapRecordToConsumable set.
        /// </summary>
        public Consumable GetSystemConsumableByID(SqlCommand cmd, int id)
        {
            Consumable consumable = null;
            SqlDataReader dataReader = null;
            string sqlString = "";
            int consumableTypeFieldCount = System.Enum.GetNames(typeof(SchemaTableConsumableTypes)).Length;
            int fieldCount = System.Enum.GetNames(typeof(SchemaTableConsumables)).Length + consumableTypeFieldCount;

            try
            {
                sqlString = string.Format("SELECT conTbl.*, contypeTbl.* ");
                sqlString += string.Format("FROM {0} conTbl ", SchemaTables.Consumables);
                // The id condition sits in the join's ON clause next to the key match, and the id
                // is written unquoted. For example, id 42 adds "ConsumableID = 42".
                sqlString += string.Format("INNER JOIN {0} conTypeTbl ON conTbl.{1} = {2} AND conTbl.{3} = conTypeTbl.{4} ",
                    SchemaTables.ConsumableTypes, SchemaTableConsumables.ConsumableID, id,
                    SchemaTableConsumables.ConsumableTypeID, SchemaTableConsumableTypes.ConsumableTypeID);

                cmd.CommandText = sqlString;
                dataReader = cmd.ExecuteReader();

                if (!dataReader.HasRows)
                {
                    m_Error = "Unknown consumable.";
                    return null;
                }

                if (dataReader.Read())
                {
                    if (dataReader.FieldCount == 0)
                    {
                        m_Error = "Unable to get consumable - no fields returned for consumable record.";
                        return null;
                    }

                    if (dataReader.FieldCount != fieldCount)
                    {
                        m_Error = string.Format("Unable to get consumable - invalid number of fields returned {0}/{1}",
                            dataReader.FieldCount, fieldCount);
                        return null;
                    }

                    consumable = SQLEditor.MapRecordToConsumable(dataReader);
                    dataReader.Close();
                }
                else
                {
                    m_Error = "Unable to get consumable.";
                    return null;
                }

                return consumable;
            }
            catch (System.Exception ex)
            {
                m_Error = string.Format("Failed to get consumable {0} - {1}", id, ex.ToString());
                return null;
            }
            finally
            {
                if (dataReader != null)
                {
                    if (!dataReader.IsClosed)
                    {
                        dataReader.Close();
                    }
                }
            }
        }

        /// <summary>
        /// Finds a consumable by barcode, limited to one instrument when one is given. The barcode
        /// must not be null, because Trim runs before the try block and a null would throw to the
        /// caller instead of setting m_Error.
        /// </summary>
        public Consumable GetSystemConsumableByBarcode(SqlCommand cmd, string barcode, Instrument instrument)
        {
            // Surrounding whitespace is removed, so " ABC " and "ABC" find the same row. The
            // trimmed value is used for both the query and the error text.
            string barcode2 = barcode.Trim();
            Consumable consumable = null;
            SqlDataReader dataReader = null;
            SqlParameter barcodeParam = null;
            string sqlString;
            int consumableTypeFieldCount = System.Enum.GetNames(typeof(SchemaTableConsumableTypes)).Length;
            int fieldCount = System.Enum.GetNames(typeof(SchemaTableConsumables)).Length + consumableTypeFieldCount;

            try
            {
                // A null instrument removes the instrument condition. The first consumable with
                // this barcode on any instrument is then returned.
                if (instrument == null)
                {
                    sqlString = string.Format("SELECT conTbl.*, contypeTbl.* ");
                    sqlString += string.Format("FROM {0} conTbl ", SchemaTables.Consumables);
                    sqlString += string.Format("INNER JOIN {0} conTypeTbl ON conTbl.{1} = @consumableBarcode AND conTbl.{2} = conTypeTbl.{3} ",
                        SchemaTables.ConsumableTypes, SchemaTableConsumables.Barcode,
                        SchemaTableConsumables.ConsumableTypeID, SchemaTableConsumableTypes.ConsumableTypeID);
                }
                else
                {
                    sqlString = string.Format("SELECT conTbl.*, contypeTbl.* ");
                    sqlString += string.Format("FROM {0} conTbl ", SchemaTables.Consumables);
                    // The instrument ID is written into the text, while the barcode stays a
                    // parameter in both branches.
                    sqlString += string.Format("INNER JOIN {0} conTypeTbl ON conTbl.{1} = @consumableBarcode AND conTbl.{2} = {3} AND conTbl.{4} = conTypeTbl.{5} ",
                        SchemaTables.ConsumableTypes, SchemaTableConsumables.Barcode, SchemaTableConsumables.InstrumentID, instrument.ID,
                        SchemaTableConsumables.ConsumableTypeID, SchemaTableConsumableTypes.ConsumableTypeID);
                }

                cmd.CommandText = sqlString;
                // The parameter is bound after CommandText is set and before execution, and
                // finally removes it from the shared command.
                barcodeParam = cmd.Parameters.AddWithValue("@consumableBarcode", barcode2);
                dataReader = cmd.ExecuteReader();

                if (!dataReader.HasRows)
                {
                    m_Error = "Unknown consumable.";
                    return null;
                }

                if (dataReader.Read())
                {
                    if (dataReader.FieldCount == 0)
                    {
                        m_Error = "Unable to get consumable - no fields returned for consumable record.";
                        return null;
                    }

                    if (dataReader.FieldCount != fieldCount)
                    {
                        m_Error = string.Format("Unable to get consumable - invalid number of fields returned {0}/{1}",
                            dataReader.FieldCount, fieldCount);
                        return null;
                    }

                    consumable = SQLEditor.MapRecordToConsumable(dataReader);
                    dataReader.Close();
                }
                else
                {
                    m_Error = "Unable to get consumable.";
                    return null;
                }

                return consumable;
            }
            catch (System.Exception ex)
            {
                m_Error = string.Format("Failed to get consumable {0} - {1}", barcode2, ex.ToString());
                return null;
            }
            finally
            {
                if (dataReader != null)
                {
                    if (!dataReader.IsClosed)
                    {
                        dataReader.Close();
                    }
                }

                if (barcodeParam != null)
                {
                    cmd.Parameters.Remove(barcodeParam);
                }
            }
        }

        /// <summary>
        /// Finds a consumable by barcode and consumable class. It first turns the class into its
        /// ConsumableTypeID through GetSystemConsumableTypeByName, then matches the barcode and
        /// that ID. Unlike GetSystemConsumableByBarcode, the barcode is not trimmed and no
        /// instrument condition is applied.
        /// </summary>
        public Consumable GetSystemConsumableByBarcodeAndType(SqlCommand cmd, string barcode, ConsumableClassType cct)
        {
            Consumable consumable = null;
            SqlDataReader dataReader = null;
            SqlParameter barcodeParam = null;
            string sqlString;
            int consumableTypeFieldCount = System.Enum.GetNames(typeof(SchemaTableConsumableTypes)).Length;
            int fieldCount = System.Enum.GetNames(typeof(SchemaTableConsumables)).Length + consumableTypeFieldCount;

            try
            {
                // This lookup runs on the same command before the main query. It closes its own
                // reader, so the command is free for the query below.
                ConsumableType consumbaleType = GetSystemConsumableTypeByName(cmd, cct);

                if (consumbaleType == null)
                {
                    // On failure, the message that GetSystemConsumableTypeByName left in m_Error
                    // is recorded with SampleTrackingMgr.RecordEvent. m_Error still holds that
                    // message when null is returned.
                    SampleTrackingMgr.RecordEvent(m_Error);
                    return null;
                }

                sqlString = string.Format("SELECT conTbl.*, contypeTbl.* ");
                sqlString += string.Format("FROM {0} conTbl ", SchemaTables.Consumables);
                // ConsumableTypeID is passed for both {3} and {4}. The last condition therefore
                // compares the type row's key with the ID found above, for example
                // "conTypeTbl.ConsumableTypeID = 7".
                sqlString += string.Format("INNER JOIN {0} conTypeTbl ON conTbl.{1} = @consumableBarcode AND conTbl.{2} = conTypeTbl.{3} AND conTypeTbl.{4} = {5}",
                    SchemaTables.ConsumableTypes, SchemaTableConsumables.Barcode, SchemaTableConsumables.ConsumableTypeID,
                    SchemaTableConsumableTypes.ConsumableTypeID, SchemaTableConsumableTypes.ConsumableTypeID, consumbaleType.ID);

                cmd.CommandText = sqlString;
                // A null barcode is bound as an empty string, so it matches only consumables
                // stored with an empty barcode.
                barcodeParam = cmd.Parameters.AddWithValue("@consumableBarcode", barcode ?? string.Empty);
                dataReader = cmd.ExecuteReader();

                if (!dataReader.HasRows)
                {
                    m_Error = "Unknown consumable.";
                    return null;
                }

                if (dataReader.Read())
                {
                    if (dataReader.FieldCount == 0)
                    {
                        m_Error = "Unable to get consumable - no fields returned for consumable record.";
                        return null;
                    }

                    if (dataReader.FieldCount != fieldCount)
                    {
                        m_Error = string.Format("Unable to get consumable - invalid number of fields returned {0}/{1}",
                            dataReader.FieldCount, fieldCount);
                        return null;
                    }

                    consumable = SQLEditor.MapRecordToConsumable(dataReader);
                    dataReader.Close();
                }
                else
                {
                    m_Error = "Unable to get consumable.";
                    return null;
                }

                return consumable;
            }
            catch (System.Exception ex)
            {
                m_Error = string.Format("Failed to get consumable {0} - {1}", barcode, ex.ToString());
                return null;
            }
            finally
            {
                if (dataReader != null)
                {
                    if (!dataReader.IsClosed)
                    {
                        dataReader.Close();
                    }
                }

                if (barcodeParam != null)
                {
                    cmd.Parameters.Remove(barcodeParam);
                }
            }
        }

        /// <summary>
        /// Adds a consumable in steps that depend on one another: it checks the arguments, rejects
        /// a barcode already used on the same instrument, replaces the type info with the stored
        /// type row, inserts inside a transaction, then reads the new row back. Every failure
        /// returns null with m_Error set.
        /// </summary>
        public Consumable AddSystemConsumable(SqlCommand cmd, Consumable data)
        {
            if (data == null)
            {
                m_Error = "Invalid consumable object.";
                return null;
            }

            if (data.InstrumentInfo == null)
            {
                m_Error = "Invalid instrument object.";
                return null;
            }

            Consumable consumable = null;
            // The duplicate check is limited to data.InstrumentInfo, so the same barcode may exist
            // on another instrument. Any null result from the lookup lets the insert go ahead.
            consumable = GetSystemConsumableByBarcode(cmd, data.Barcode, data.InstrumentInfo);
            if (consumable != null)
            {
                // data.TypeInfo must be non-null here and at the next step. It is read outside any
                // try block, so a null would throw to the caller.
                m_Error = string.Format("Barcode {0} for consumable type {1} already exists.",
                    data.Barcode, data.TypeInfo.DisposableType);
                return null;
            }

            // The caller's TypeInfo is replaced with the type row found by its DisposableType, so
            // the insert uses the stored type. An unknown class returns null with the lookup's
            // message in m_Error, and data is left with TypeInfo set to null.
            data.TypeInfo = GetSystemConsumableTypeByName(cmd, data.TypeInfo.DisposableType);
            if (data.TypeInfo == null)
            {
                return null;
            }

            SqlTransaction sTransaction = null;

            try
            {
                // A SqlCommand run on a connection with an open transaction must have its
                // Transaction property set to that transaction, so it is assigned before the
                // insert is built and run.
                sTransaction = cmd.Connection.BeginTransaction();
                cmd.Transaction = sTransaction;

                // BuildSqlCmdInsertConsumable prepares the shared command for the insert from
                // data. ExecuteNonQuery then runs it inside the transaction.
                SQLEditor.BuildSqlCmdInsertConsumable(cmd, data, false);
                cmd.ExecuteNonQuery();
                sTransaction.Commit();
                // After the commit, the row is read back through the barcode and instrument
                // lookup, so the caller gets the stored record instead of the object passed in.
                // Null here means the row was committed but could not be read back.
                return GetSystemConsumableByBarcode(cmd, data.Barcode, data.InstrumentInfo);
            }
            catch (System.Exception ex)
            {
                // If BeginTransaction itself threw, sTransaction is null and only the failure
                // message is kept. Otherwise the insert is rolled back.
                try
                {
                    m_Error = string.Format("Failed to add consumable {0} - {1}", data.Barcode, ex.ToString());
                    if (sTransaction != null)
                    {
                        sTransaction.Rollback();
                    }
                }
                catch (SqlException exRollback)
                {
                    // A rollback failure replaces the insert message only when the transaction
                    // still has a connection. Otherwise the original failure text remains in
                    // m_Error.
                    if (sTransaction.Connection != null)
                    {
                        m_Error = string.Format("Failed to roll back the add consumable transaction - {0}", exRollback.ToString());
                    }
                }

                return null;
            }
        }

        /// <summary>
        /// Returns bottle monitors joined with their bottle type rows, for all instruments. It can
        /// be limited to one bottle class, and each monitor's barcode info is then filled from the
        /// newest consumable of the matching class. Each monitor costs two extra queries: one for
        /// the instrument and one for the consumable.
        /// </summary>
        public BottleMonitor[] GetSystemBottleMonitors(SqlCommand cmd, BottleClassType filter)
        {
            System.Collections.ArrayList al = new System.Collections.ArrayList();
            BottleMonitor[] bottleMonitors = null;
            BottleMonitor bottleMonitor = null;
            SqlDataReader dataReader = null;
            string sqlString = "";

            int bottleTypeFieldCount = System.Enum.GetNames(typeof(SchemaTableBottleTypes)).Length;
            // Each row carries the monitor columns followed by the bottle type columns, so the
            // expected width is the sum of both enums.
            int fieldCount = System.Enum.GetNames(typeof(SchemaTableBottleMonitor)).Length + bottleTypeFieldCount;

            try
            {
                // BottleClassType.All returns every monitor. Any other value keeps only monitors
                // whose bottle type Name equals the filter's member name.
                if (filter == BottleClassType.All)
                {
                    sqlString = string.Format("SELECT DISTINCT bmTbl.*, bmtypeTbl.* ", SchemaTableRuns.Name);
                    sqlString += string.Format("FROM {0} bmTbl ", SchemaTables.BottleMonitor);
                    sqlString += string.Format("INNER JOIN {0} bmtypeTbl ON bmTbl.{1} = bmtypeTbl.{2}",
                        SchemaTables.BottleTypes, SchemaTableBottleMonitor.BottleTypeID, SchemaTableBottleTypes.BottleTypeID);
                }
                else
                {
                    sqlString = string.Format("SELECT DISTINCT bmTbl.*, bmtypeTbl.* ");
                    sqlString += string.Format("FROM {0} bmTbl ", SchemaTables.BottleMonitor);
                    // This filter compares the Name column, while the consumable queries above
                    // filter on the Type column.
                    sqlString += string.Format("INNER JOIN {0} bmtypeTbl ON bmTbl.{1} = bmtypeTbl.{2} AND bmtypeTbl.{3} = '{4}'",
                        SchemaTables.BottleTypes, SchemaTableBottleMonitor.BottleTypeID, SchemaTableBottleTypes.BottleTypeID, SchemaTableBottleTypes.Name,
                        filter);
                }

                cmd.CommandText = sqlString;
                dataReader = cmd.ExecuteReader();

                if (!dataReader.HasRows)
                {
                    m_Error = "No bottle monitors.";
                    return null;
                }

                while (dataReader.Read())
                {
                    if (dataReader.FieldCount == 0)
                    {
                        m_Error = "Unable to get bottle monitor - no fields returned for bottle monitor record.";
                        return null;
                    }

                    if (dataReader.FieldCount != fieldCount)
                    {
                        m_Error = "Unable to get bottle monitor - invalid number of fields returned for bottle monitor record.";
                        return null;
                    }

                    bottleMonitor = SQLEditor.MapRecordToBottleMonitor(dataReader);
                    al.Add(bottleMonitor);
                }

                // The reader is closed before the loop because both lookups inside it run new
                // queries on this command.
                dataReader.Close();

                // update instrument
                for (int i = 0; i < al.Count; ++i)
                {
                    // This replaces the mapper's instrument with the full record when the lookup
                    // succeeds, the same way GetSystemConsumables does.
                    bottleMonitor = (BottleMonitor)al[i];
                    Instrument tempInstrument = GetSystemInstrumentById(cmd, bottleMonitor.InstrumentInfo.ID);
                    if (tempInstrument != null)
                    {
                        bottleMonitor.InstrumentInfo = tempInstrument;
                    }

                    // Helpers.LookupConsumableClassType turns the bottle type's Type value into
                    // the consumable class whose latest consumable supplies the barcode.
                    ConsumableClassType cct = Helpers.LookupConsumableClassType(
                        bottleMonitor.BottleTypeInfo.Type);
                    // If the instrument lookup returned null, GetSystemConsumable fails inside its
                    // try and returns null. The monitor is then marked NotDefined.
                    // GetSystemConsumable can leave a message in m_Error even though this method
                    // goes on and succeeds.
                    Consumable tempConsumable = GetSystemConsumable(cmd,
                        cct, DateFilterType.MostRecent, tempInstrument);
                    // A missing consumable and one with an empty barcode are treated the same way.
                    // The barcode code is left unchanged and only IsValid is set.
                    if (tempConsumable == null || string.IsNullOrEmpty(tempConsumable.Barcode))
                    {
                        bottleMonitor.BarcodeInfo.IsValid =
                            ValidateBarcodeType.NotDefined;
                    }
                    else
                    {
                        // The newest consumable's barcode is copied in and then parsed by
                        // Helpers.ParseBarcode, which works on the same BarcodeInfo object.
                        bottleMonitor.BarcodeInfo.Code = tempConsumable.Barcode;
                        Helpers.ParseBarcode(bottleMonitor.BarcodeInfo);
                    }
                }

                // The monitors in the list were changed in place in the loop above, so the array
                // holds the updated objects.
                bottleMonitors = (BottleMonitor[])al.ToArray(typeof(BottleMonitor));
                al.Clear();
                return bottleMonitors;
            }
            catch (System.Exception ex)
            {
                m_Error = string.Format("Failed to get bottle monitors - {0}", ex.ToString());
                return null;
            }
            finally
            {
                if (dataReader != null)
                {
                    if (!dataReader.IsClosed)
                    {
                        dataReader.Close();
                    }
                }
            }
        }
    }
}
