using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using TalviTo.Gen3.Services.SampleTrackingMgr;

namespace TalviTo.Gen3.Database
{
    // Builds the SQL text and commands of the data layer and maps the rows it reads back to the data contracts.
    // A row starts with the columns of its own table in the order of its SchemaTableXxx enum ("tbl.*");
    // the columns that the queries join on follow it.
    public class SQLEditor
    {
        // passphrase for ENCRYPTBYPASSPHRASE / DECRYPTBYPASSPHRASE of the SMTP password column
        public const string PassPhrase = "TalviTo.Gen3.SystemInformation";

        // statusTypeTbl.Name, statusTypeTbl.Description, userTbl.Name, runTypeTbl.Name, runTypeTbl.Description
        public const int StatusTypeJoinColCount = 5;
        // statusTypeTbl.Name, userTbl.Name, runTbl.Name
        public const int SampleJoinColCount = 3;
        // docTbl.FileTypeID, docTbl.Content.PathName(), fileTypeTbl.Type, fileTypeTbl.Description
        public const int FileJoinColCount = 4;
        // alertTypeTbl.Type, alertTypeTbl.Description
        public const int AlertJoinColCount = 2;

        #region SQL text

        public static Type SchemaTableEnum(SchemaTables table)
        {
            string name = string.Format("{0}.SchemaTable{1}", typeof(SchemaTables).Namespace, table);
            return typeof(SchemaTables).Assembly.GetType(name, true, true);
        }

        public static string BuildSelectForTable(SchemaTables table)
        {
            return string.Join(", ", Enum.GetNames(SchemaTableEnum(table)));
        }

        public static string BuildSQLSelectStatement(string columns, string tables, string where)
        {
            string sql = string.Format("SELECT {0} FROM {1}", columns, tables);
            if (!string.IsNullOrEmpty(where))
            {
                sql += string.Format(" WHERE {0}", where);
            }
            return sql;
        }

        public static string BuildSQLUpdateStatement(string table, string setClause, string where)
        {
            string sql = string.Format("UPDATE {0} SET {1}", table, setClause);
            if (!string.IsNullOrEmpty(where))
            {
                sql += string.Format(" WHERE {0}", where);
            }
            return sql;
        }

        // GROUP BY every column of the run row and of the joined status, user and run type columns (the queries count samples)
        public static string BuildGetRunsGroupByClause(string runTableAlias)
        {
            var cols = Enum.GetNames(typeof(SchemaTableRuns)).Select(c => string.Format("{0}.{1}", runTableAlias, c)).ToList();
            cols.Add(string.Format("statusTypeTbl.{0}", SchemaTableStatusTypes.Name));
            cols.Add(string.Format("statusTypeTbl.{0}", SchemaTableStatusTypes.Description));
            cols.Add(string.Format("userTbl.{0}", SchemaTableUsers.Name));
            cols.Add(string.Format("runTypeTbl.{0}", SchemaTableRunTypes.Name));
            cols.Add(string.Format("runTypeTbl.{0}", SchemaTableRunTypes.Description));
            return string.Format(" GROUP BY {0} ", string.Join(", ", cols));
        }

        #endregion

        #region Commands

        // a date the caller left unset is the time of writing (as the columns' DEFAULT GETDATE())
        static object Value(object v)
        {
            if (v is DateTime && (DateTime)v == DateTime.MinValue)
                return DateTime.Now;
            return v ?? DBNull.Value;
        }

        // INSERT of the given columns; with returnId the new identity comes back through ExecuteScalar as an int
        static void BuildInsert(SqlCommand cmd, SchemaTables table, bool returnId, params KeyValuePair<Enum, object>[] values)
        {
            cmd.Parameters.Clear();
            string cols = string.Join(", ", values.Select(v => v.Key.ToString()));
            string pars = string.Join(", ", values.Select(v => "@" + v.Key));
            string output = returnId ? string.Format(" OUTPUT INSERTED.{0}", Enum.GetNames(SchemaTableEnum(table))[0]) : "";
            cmd.CommandText = string.Format("INSERT INTO {0} ({1}){2} VALUES ({3})", table, cols, output, pars);
            foreach (var v in values)
            {
                cmd.Parameters.AddWithValue("@" + v.Key, Value(v.Value));
            }
        }

        static void BuildUpdate(SqlCommand cmd, SchemaTables table, Enum key, object keyValue, params KeyValuePair<Enum, object>[] values)
        {
            cmd.Parameters.Clear();
            string set = string.Join(", ", values.Select(v => string.Format("{0}=@{0}", v.Key)));
            cmd.CommandText = BuildSQLUpdateStatement(table.ToString(), set, string.Format("{0}=@{0}", key));
            foreach (var v in values)
            {
                cmd.Parameters.AddWithValue("@" + v.Key, Value(v.Value));
            }
            cmd.Parameters.AddWithValue("@" + key, Value(keyValue));
        }

        static KeyValuePair<Enum, object> C(Enum col, object value)
        {
            return new KeyValuePair<Enum, object>(col, value);
        }

        static object Id(Consumable c) { return c == null || c.ID == 0 ? null : (object)c.ID; }

        public static void BuildSqlCmdInsertAssays(SqlCommand cmd, Assay a, bool returnId)
        {
            BuildInsert(cmd, SchemaTables.Assays, returnId,
                C(SchemaTableAssays.Name, a.Name), C(SchemaTableAssays.Title, a.Title), C(SchemaTableAssays.Description, a.Description),
                C(SchemaTableAssays.Ivd, a.IVD), C(SchemaTableAssays.CreatedDate, a.CreatedDate), C(SchemaTableAssays.Active, a.Active),
                C(SchemaTableAssays.RunCreationURL, a.RunCreationURL), C(SchemaTableAssays.Version, a.Version),
                C(SchemaTableAssays.VersionCardLower, a.VersionCardLower), C(SchemaTableAssays.VersionCardUpper, a.VersionCardUpper));
        }

        static KeyValuePair<Enum, object>[] BottleMonitorColumns(BottleMonitor bm)
        {
            return new[] {
                C(SchemaTableBottleMonitor.BottleTypeID, bm.BottleTypeInfo.ID), C(SchemaTableBottleMonitor.InstrumentID, bm.InstrumentInfo.ID),
                C(SchemaTableBottleMonitor.VolumeLeft, bm.VolumeLeft), C(SchemaTableBottleMonitor.VolumeLimit, bm.VolumeLimit),
                C(SchemaTableBottleMonitor.VolumeAlert, bm.VolumeAlert), C(SchemaTableBottleMonitor.OverrideSensorFailure, bm.OverrideSensorFailure),
                C(SchemaTableBottleMonitor.DaysSinceReplaced, bm.DaysSinceReplaced), C(SchemaTableBottleMonitor.LifeTimeDaysLimit, bm.LifeTimeDaysLimit),
                C(SchemaTableBottleMonitor.InstrumentTime, bm.InstrumentTime) };
        }

        public static void BuildSqlCmdInsertBottleMonitor(SqlCommand cmd, BottleMonitor bm, bool returnId)
        {
            BuildInsert(cmd, SchemaTables.BottleMonitor, returnId, BottleMonitorColumns(bm));
        }

        public static void BuildSqlCmdUpdateBottleMonitor(SqlCommand cmd, BottleMonitor bm)
        {
            BuildUpdate(cmd, SchemaTables.BottleMonitor, SchemaTableBottleMonitor.BottleMonitorID, bm.ID, BottleMonitorColumns(bm));
        }

        public static void BuildSqlCmdSetOverrideBottleMonitor(SqlCommand cmd, BottleMonitor bm)
        {
            BuildUpdate(cmd, SchemaTables.BottleMonitor, SchemaTableBottleMonitor.BottleMonitorID, bm.ID,
                C(SchemaTableBottleMonitor.OverrideSensorFailure, bm.OverrideSensorFailure));
        }

        public static void BuildSqlCmdInsertCodeSets(SqlCommand cmd, CodeSet cs, bool returnId)
        {
            BuildInsert(cmd, SchemaTables.Codesets, returnId,
                C(SchemaTableCodeSets.AssayID, cs.AssayInfo.ID), C(SchemaTableCodeSets.Name, cs.Name),
                C(SchemaTableCodeSets.DataResolution, cs.DataResolution), C(SchemaTableCodeSets.Active, cs.Active),
                C(SchemaTableCodeSets.CreatedDate, cs.CreatedDate), C(SchemaTableCodeSets.UpdatedDate, cs.UpdatedDate),
                C(SchemaTableCodeSets.Version, cs.Version), C(SchemaTableCodeSets.DocumentID, cs.DocumentID));
        }

        public static void BuildSqlCmdInsertConsumable(SqlCommand cmd, Consumable c, bool returnId)
        {
            BuildInsert(cmd, SchemaTables.Consumables, returnId,
                C(SchemaTableConsumables.Barcode, c.Barcode), C(SchemaTableConsumables.CreatedDate, c.CreatedDate),
                C(SchemaTableConsumables.UpdatedDate, c.UpdatedDate), C(SchemaTableConsumables.ConsumableTypeID, c.TypeInfo.ID),
                C(SchemaTableConsumables.InstrumentID, c.InstrumentInfo == null || c.InstrumentInfo.ID == 0 ? null : (object)c.InstrumentInfo.ID));
        }

        // new FILESTREAM document; the reader returns its id, the path of its content and the transaction context
        public static void BuildSqlCmdInsertDocument(SqlCommand cmd, string name, int fileTypeId)
        {
            cmd.Parameters.Clear();
            cmd.CommandText = string.Format(
                "DECLARE @ids TABLE (id int); " +
                "INSERT INTO {0} ({1}, {2}, {3}, {4}) OUTPUT INSERTED.{5} INTO @ids VALUES (NEWID(), 0x, @{3}, @{4}); " +
                "SELECT docTbl.{5}, docTbl.{2}.PathName(), GET_FILESTREAM_TRANSACTION_CONTEXT() FROM {0} docTbl WHERE docTbl.{5} = (SELECT id FROM @ids)",
                SchemaTables.Documents, SchemaTableDocuments.DocumentGUID, SchemaTableDocuments.Content,
                SchemaTableDocuments.DocumentName, SchemaTableDocuments.FileTypeID, SchemaTableDocuments.DocumentID);
            cmd.Parameters.AddWithValue("@" + SchemaTableDocuments.DocumentName, Value(name));
            cmd.Parameters.AddWithValue("@" + SchemaTableDocuments.FileTypeID, fileTypeId);
        }

        static KeyValuePair<Enum, object>[] InstrumentColumns(Instrument i)
        {
            return new[] {
                C(SchemaTableInstruments.Name, i.Name), C(SchemaTableInstruments.Active, i.Active),
                C(SchemaTableInstruments.CreatedDate, i.CreatedDate), C(SchemaTableInstruments.UpdatedDate, i.UpdatedDate),
                C(SchemaTableInstruments.InstrumentTypeID, i.InstrumentTypeInfo.ID), C(SchemaTableInstruments.SerialNumber, i.SerialNumber) };
        }

        public static void BuildSqlCmdInsertInstrument(SqlCommand cmd, Instrument i, bool returnId)
        {
            BuildInsert(cmd, SchemaTables.Instruments, returnId, InstrumentColumns(i));
        }

        public static void BuildSqlCmdUpdateInstrument(SqlCommand cmd, Instrument i)
        {
            BuildUpdate(cmd, SchemaTables.Instruments, SchemaTableInstruments.InstrumentID, i.ID, InstrumentColumns(i));
        }

        public static void BuildSqlCmdInsertPrivileges(SqlCommand cmd, Privilege p, bool returnId)
        {
            BuildInsert(cmd, SchemaTables.Privileges, returnId,
                C(SchemaTablePrivileges.Name, p.Name), C(SchemaTablePrivileges.Active, p.Active),
                C(SchemaTablePrivileges.Description, p.Description), C(SchemaTablePrivileges.AssayID, p.AssayID));
        }

        static KeyValuePair<Enum, object>[] ProjectColumns(Project p)
        {
            return new[] {
                C(SchemaTableProjects.UserID, p.UserInfo.ID), C(SchemaTableProjects.Name, p.Name),
                C(SchemaTableProjects.CreatedDate, p.CreatedDate), C(SchemaTableProjects.UpdatedDate, p.UpdatedDate),
                C(SchemaTableProjects.Active, p.Active), C(SchemaTableProjects.Comments, p.Comments) };
        }

        public static void BuildSqlCmdInsertProject(SqlCommand cmd, Project p, bool returnId)
        {
            BuildInsert(cmd, SchemaTables.Projects, returnId, ProjectColumns(p));
        }

        public static void BuildSqlCmdUpdateProject(SqlCommand cmd, Project p)
        {
            BuildUpdate(cmd, SchemaTables.Projects, SchemaTableProjects.ProjectID, p.ID, ProjectColumns(p));
        }

        public static void BuildSqlCmdInsertRun(SqlCommand cmd, Run r, bool returnId)
        {
            BuildInsert(cmd, SchemaTables.Runs, returnId,
                C(SchemaTableRuns.UserID, r.UserInfo.ID), C(SchemaTableRuns.Name, r.Name), C(SchemaTableRuns.Comments, r.Comments),
                C(SchemaTableRuns.CreatedDate, r.CreatedDate), C(SchemaTableRuns.UpdatedDate, r.UpdatedDate), C(SchemaTableRuns.Active, r.Active),
                C(SchemaTableRuns.StatusTypeID, r.StatusID), C(SchemaTableRuns.NotificationProgress, r.NotificationProgress),
                C(SchemaTableRuns.NotificationReport, r.NotificationReport), C(SchemaTableRuns.CardConsumableID, Id(r.CardInfo)),
                C(SchemaTableRuns.InstrumentID, r.InstrumentInfo == null || r.InstrumentInfo.ID == 0 ? null : (object)r.InstrumentInfo.ID),
                C(SchemaTableRuns.CleaningConsumableID, Id(r.CleaningInfo)), C(SchemaTableRuns.ElutionConsumableID, Id(r.ElutionInfo)),
                C(SchemaTableRuns.ImmobilizationConsumableID, Id(r.ImmobilizationInfo)),
                C(SchemaTableRuns.ProjectID, r.ProjectInfo == null || r.ProjectInfo.ID == 0 ? null : (object)r.ProjectInfo.ID),
                C(SchemaTableRuns.ScriptGroupID, r.PostHybInfo == null || r.PostHybInfo.ProtocolScript == null || r.PostHybInfo.ProtocolScript.ID == 0
                    ? null : (object)r.PostHybInfo.ProtocolScript.ID),
                C(SchemaTableRuns.RunTypeID, r.RunTypeID));
        }

        public static void BuildSqlCmdInsertRunFile(SqlCommand cmd, RunFile f, bool returnId)
        {
            BuildInsert(cmd, SchemaTables.RunFiles, returnId,
                C(SchemaTableRunFiles.Name, f.Name), C(SchemaTableRunFiles.CreatedDate, f.CreatedDate),
                C(SchemaTableRunFiles.RunID, f.RunID), C(SchemaTableRunFiles.DocumentID, f.DocumentID));
        }

        public static void BuildSqlCmdInsertSample(SqlCommand cmd, Sample s, bool returnId)
        {
            BuildInsert(cmd, SchemaTables.Samples, returnId,
                C(SchemaTableSamples.Name, s.Name), C(SchemaTableSamples.Fov, s.FovCount), C(SchemaTableSamples.LaneID, s.LaneID),
                C(SchemaTableSamples.Comments, s.Comments), C(SchemaTableSamples.RunID, s.RunInfo.ID),
                C(SchemaTableSamples.CodesetID, s.CodeSetInfo.ID), C(SchemaTableSamples.CreatedUserID, s.UserInfo.ID),
                C(SchemaTableSamples.CurrentStatusTypeID, s.CurrentStatusID), C(SchemaTableSamples.Active, s.Active),
                C(SchemaTableSamples.CreatedDate, s.CreatedDate), C(SchemaTableSamples.UpdatedDate, s.UpdatedDate),
                C(SchemaTableSamples.CodeSetConsumableID, Id(s.CodesetConsumble)),
                C(SchemaTableSamples.ScanTypeID, s.ScanInfo == null || s.ScanInfo.ID == 0 ? null : (object)s.ScanInfo.ID));
        }

        public static void BuildSqlCmdInsertSampleAttributes(SqlCommand cmd, SampleAttribute a, bool returnId)
        {
            BuildInsert(cmd, SchemaTables.SampleAssayAttributes, returnId,
                C(SchemaTableSampleAssayAttributes.AttributeValue, a.Value), C(SchemaTableSampleAssayAttributes.SampleID, a.SampleID),
                C(SchemaTableSampleAssayAttributes.AssayAttributeID, a.AttributeInfo.ID));
        }

        public static void BuildSqlCmdInsertSampleFile(SqlCommand cmd, SampleFile f, bool returnId, int statusId)
        {
            BuildInsert(cmd, SchemaTables.SampleFiles, returnId,
                C(SchemaTableSampleFiles.Name, f.Name), C(SchemaTableSampleFiles.CreatedDate, f.CreatedDate),
                C(SchemaTableSampleFiles.SampleID, f.SampleID), C(SchemaTableSampleFiles.DocumentID, f.DocumentID),
                C(SchemaTableSampleFiles.CodesetID, f.CodesetID), C(SchemaTableSampleFiles.CurrentStatus, statusId));
        }

        // the history row records the sample's current status, set by the user, at the sample's CreatedDate
        public static void BuildSqlCmdInsertSampleHistory(SqlCommand cmd, Sample s, bool returnId)
        {
            BuildInsert(cmd, SchemaTables.SampleHistory, returnId,
                C(SchemaTableSampleHistory.CreatedDate, s.CreatedDate), C(SchemaTableSampleHistory.StatusTypeID, s.CurrentStatusID),
                C(SchemaTableSampleHistory.SampleID, s.ID), C(SchemaTableSampleHistory.UserID, s.UserInfo.ID));
        }

        static KeyValuePair<Enum, object>[] ScriptFileColumns(ScriptFile sf)
        {
            return new[] {
                C(SchemaTableScriptFiles.Name, sf.Name), C(SchemaTableScriptFiles.Active, sf.Active),
                C(SchemaTableScriptFiles.CreatedDate, sf.CreatedDate), C(SchemaTableScriptFiles.UpdatedDate, sf.UpdatedDate),
                C(SchemaTableScriptFiles.DocumentID, sf.DocumentID), C(SchemaTableScriptFiles.ProcessTimeInSeconds, sf.ProcessTimeInSeconds) };
        }

        public static void BuildSqlCmdInsertScriptFile(SqlCommand cmd, ScriptFile sf, bool returnId)
        {
            BuildInsert(cmd, SchemaTables.ScriptFiles, returnId, ScriptFileColumns(sf));
        }

        public static void BuildSqlCmdUpdateScriptFile(SqlCommand cmd, ScriptFile sf)
        {
            BuildUpdate(cmd, SchemaTables.ScriptFiles, SchemaTableScriptFiles.ScriptFileID, sf.ID, ScriptFileColumns(sf));
        }

        static object Volume(ScriptGroup sg, BottleClassType bct)
        {
            float v;
            return sg.BottleMetaData != null && sg.BottleMetaData.TryGetValue(bct, out v) ? v : 0.0f;
        }

        static KeyValuePair<Enum, object>[] ScriptGroupColumns(ScriptGroup sg)
        {
            return new[] {
                C(SchemaTableScriptGroups.Name, sg.Name), C(SchemaTableScriptGroups.ScriptPackageID, sg.ScriptPackageID),
                C(SchemaTableScriptGroups.Version, sg.Version), C(SchemaTableScriptGroups.Active, sg.Active),
                C(SchemaTableScriptGroups.PrivilegeID, sg.PrivilegeInfo == null ? null : (object)sg.PrivilegeInfo.ID),
                C(SchemaTableScriptGroups.CreatedDate, sg.CreatedDate), C(SchemaTableScriptGroups.UpdatedDate, sg.UpdatedDate),
                C(SchemaTableScriptGroups.ScriptTypeID, sg.ScriptTypeID), C(SchemaTableScriptGroups.Description, sg.Description),
                C(SchemaTableScriptGroups.DisplayName, sg.DisplayName),
                C(SchemaTableScriptGroups.BottleVolumeWaste, Volume(sg, BottleClassType.Waste)),
                C(SchemaTableScriptGroups.BottleVolumeCleaning, Volume(sg, BottleClassType.Cleaning)),
                C(SchemaTableScriptGroups.BottleVolumeElution, Volume(sg, BottleClassType.Elution)),
                C(SchemaTableScriptGroups.BottleVolumeImmobilization, Volume(sg, BottleClassType.Immobilization)) };
        }

        public static void BuildSqlCmdInsertScriptGroup(SqlCommand cmd, ScriptGroup sg, bool returnId)
        {
            BuildInsert(cmd, SchemaTables.ScriptGroups, returnId, ScriptGroupColumns(sg));
        }

        public static void BuildSqlCmdUpdateScriptGroup(SqlCommand cmd, ScriptGroup sg)
        {
            BuildUpdate(cmd, SchemaTables.ScriptGroups, SchemaTableScriptGroups.ScriptGroupID, sg.ID, ScriptGroupColumns(sg));
        }

        public static void BuildSqlCmdInsertScriptGroupAssay(SqlCommand cmd, int scriptGroupId, int assayId, bool returnId)
        {
            BuildInsert(cmd, SchemaTables.ScriptGroupsAssays, returnId,
                C(SchemaTableScriptGroupsAssays.ScriptGroupID, scriptGroupId), C(SchemaTableScriptGroupsAssays.AssayID, assayId));
        }

        public static void BuildSqlCmdInsertScriptGroupFile(SqlCommand cmd, int scriptGroupId, int scriptFileId, bool returnId)
        {
            BuildInsert(cmd, SchemaTables.ScriptGroupsFiles, returnId,
                C(SchemaTableScriptGroupsFiles.ScriptGroupID, scriptGroupId), C(SchemaTableScriptGroupsFiles.ScriptFileID, scriptFileId));
        }

        public static void BuildSqlCmdInsertScriptPackage(SqlCommand cmd, ScriptPackage sp, bool returnId)
        {
            BuildInsert(cmd, SchemaTables.ScriptPackages, returnId,
                C(SchemaTableScriptPackages.Name, sp.Name), C(SchemaTableScriptPackages.Version, sp.Version),
                C(SchemaTableScriptPackages.CreatedDate, sp.CreatedDate), C(SchemaTableScriptPackages.UpdatedDate, sp.UpdatedDate));
        }

        public static void BuildSqlCmdInsertUserAlert(SqlCommand cmd, int userId, int alertId, bool returnId)
        {
            BuildInsert(cmd, SchemaTables.UserAlerts, returnId,
                C(SchemaTableUserAlerts.UserID, userId), C(SchemaTableUserAlerts.AlertID, alertId));
        }

        public static void BuildSqlCmdInsertUserPrivilege(SqlCommand cmd, int userId, int privilegeId, bool returnId)
        {
            BuildInsert(cmd, SchemaTables.UserPrivileges, returnId,
                C(SchemaTableUserPrivileges.UserID, userId), C(SchemaTableUserPrivileges.PrivilegeID, privilegeId));
        }

        static List<KeyValuePair<Enum, object>> UserColumns(UserAccount u, bool withPassword)
        {
            var cols = new List<KeyValuePair<Enum, object>> {
                C(SchemaTableUsers.RoleID, u.RoleInfo.ID), C(SchemaTableUsers.Name, u.Name), C(SchemaTableUsers.Email, u.Email),
                C(SchemaTableUsers.Active, u.Active), C(SchemaTableUsers.CreatedDate, u.CreatedDate),
                C(SchemaTableUsers.UpdatedDate, u.UpdatedDate), C(SchemaTableUsers.DisplayName, u.DisplayName) };
            if (withPassword)
            {
                cols.Insert(2, C(SchemaTableUsers.Password, u.Password));
            }
            return cols;
        }

        public static void BuildSqlCmdInsertUsers(SqlCommand cmd, UserAccount u, bool returnId)
        {
            BuildInsert(cmd, SchemaTables.Users, returnId, UserColumns(u, true).ToArray());
        }

        public static void BuildSqlCmdUpdateUsers(SqlCommand cmd, UserAccount u)
        {
            BuildUpdate(cmd, SchemaTables.Users, SchemaTableUsers.UserID, u.ID, UserColumns(u, true).ToArray());
        }

        public static void BuildSqlCmdUpdateUsersNoPwd(SqlCommand cmd, UserAccount u)
        {
            BuildUpdate(cmd, SchemaTables.Users, SchemaTableUsers.UserID, u.ID, UserColumns(u, false).ToArray());
        }

        // the system information has one row; a null user clears the automatic login
        public static void BuildSqlCmdSetAutoLogin(SqlCommand cmd, UserAccount user)
        {
            cmd.Parameters.Clear();
            cmd.CommandText = BuildSQLUpdateStatement(SchemaTables.SystemInformation.ToString(),
                string.Format("{0}=@{0}", SchemaTableSystemInformation.DefaultUserID), null);
            cmd.Parameters.AddWithValue("@" + SchemaTableSystemInformation.DefaultUserID, user == null ? DBNull.Value : (object)user.ID);
        }

        public static void BuildSqlCmdUpdateSysInfo(SqlCommand cmd, SystemInformation si)
        {
            BuildUpdate(cmd, SchemaTables.SystemInformation, SchemaTableSystemInformation.SystemInformationID, si.ID,
                C(SchemaTableSystemInformation.Name, si.Name), C(SchemaTableSystemInformation.SmtpHost, si.SmtpHost),
                C(SchemaTableSystemInformation.SmtpPort, si.SmtpPort), C(SchemaTableSystemInformation.SmtpUser, si.SmtpUser),
                C(SchemaTableSystemInformation.SmtpPassword, si.SmtpPassword), C(SchemaTableSystemInformation.UpdatedDate, si.UpdatedDate),
                C(SchemaTableSystemInformation.SmtpFromAddress, si.SmtpFromAddress), C(SchemaTableSystemInformation.EnableSSL, si.EnableSSL),
                C(SchemaTableSystemInformation.SecurityProtocol, (int)si.SecurityProtocol));
            string pwd = "@" + SchemaTableSystemInformation.SmtpPassword;
            cmd.CommandText = cmd.CommandText.Replace(pwd + ",", string.Format("ENCRYPTBYPASSPHRASE(@PassPhrase, {0}),", pwd));
            cmd.Parameters.Add("@PassPhrase", SqlDbType.VarChar).Value = PassPhrase;
            cmd.Parameters[pwd].DbType = DbType.AnsiString; // read back as varchar
        }

        #endregion

        #region Mapping rows to data contracts

        static object Col(IDataRecord r, int i)
        {
            return i < r.FieldCount && !r.IsDBNull(i) ? r.GetValue(i) : null;
        }

        static object Col(IDataRecord r, string name)
        {
            for (int i = 0; i < r.FieldCount; i++)
            {
                if (string.Equals(r.GetName(i), name, StringComparison.OrdinalIgnoreCase))
                {
                    return Col(r, i);
                }
            }
            return null;
        }

        static int Int(object v) { return v == null ? 0 : Convert.ToInt32(v); }
        static float Float(object v) { return v == null ? 0.0f : Convert.ToSingle(v); }
        static bool Bool(object v) { return v != null && Convert.ToBoolean(v); }
        static string Str(object v) { return v == null ? null : Convert.ToString(v); }
        static DateTime Date(object v) { return v == null ? DateTime.MinValue : Convert.ToDateTime(v); }

        static T ToEnum<T>(object v) where T : struct
        {
            T result;
            return v != null && Enum.TryParse(Convert.ToString(v).Trim(), true, out result) ? result : default(T);
        }

        static Consumable NewConsumable(object id)
        {
            return new Consumable { ID = Int(id), TypeInfo = new ConsumableType(), InstrumentInfo = new Instrument { InstrumentTypeInfo = new InstrumentType() } };
        }

        // runTbl.* + StatusTypeJoinColCount columns (+ SampleCount)
        public static Run MapRecordToRun(IDataRecord r)
        {
            int n = Enum.GetNames(typeof(SchemaTableRuns)).Length;
            var run = new Run
            {
                ID = Int(Col(r, (int)SchemaTableRuns.RunID)),
                UserInfo = new UserAccount { ID = Int(Col(r, (int)SchemaTableRuns.UserID)), Name = Str(Col(r, n + 2)) },
                Name = Str(Col(r, (int)SchemaTableRuns.Name)),
                Comments = Str(Col(r, (int)SchemaTableRuns.Comments)),
                CreatedDate = Date(Col(r, (int)SchemaTableRuns.CreatedDate)),
                UpdatedDate = Date(Col(r, (int)SchemaTableRuns.UpdatedDate)),
                Active = Int(Col(r, (int)SchemaTableRuns.Active)),
                StatusID = Int(Col(r, (int)SchemaTableRuns.StatusTypeID)),
                NotificationProgress = Str(Col(r, (int)SchemaTableRuns.NotificationProgress)),
                NotificationReport = Str(Col(r, (int)SchemaTableRuns.NotificationReport)),
                CardInfo = NewConsumable(Col(r, (int)SchemaTableRuns.CardConsumableID)),
                InstrumentInfo = new Instrument { ID = Int(Col(r, (int)SchemaTableRuns.InstrumentID)), InstrumentTypeInfo = new InstrumentType() },
                CleaningInfo = NewConsumable(Col(r, (int)SchemaTableRuns.CleaningConsumableID)),
                ElutionInfo = NewConsumable(Col(r, (int)SchemaTableRuns.ElutionConsumableID)),
                ImmobilizationInfo = NewConsumable(Col(r, (int)SchemaTableRuns.ImmobilizationConsumableID)),
                ProjectInfo = new Project { ID = Int(Col(r, (int)SchemaTableRuns.ProjectID)), UserInfo = new UserAccount() },
                PostHybInfo = new PostHybProtocol { ProtocolScript = new ScriptGroup { ID = Int(Col(r, (int)SchemaTableRuns.ScriptGroupID)) } },
                RunTypeID = Int(Col(r, (int)SchemaTableRuns.RunTypeID)),
                SampleCount = Int(Col(r, "SampleCount")),
            };
            run.InitiatedByUser = run.UserInfo.Name;
            run.Status = ToEnum<StatusClassType>(Col(r, n));
            run.ParentStatus = ParentStatusOf(run.Status);
            run.StatusInfo = new StatusType { ID = run.StatusID, Type = run.Status, Description = Str(Col(r, n + 1)) };
            run.RunType = new RunTypeInfo { ID = run.RunTypeID, Type = ToEnum<RunType>(Col(r, n + 3)), Description = Str(Col(r, n + 4)) };
            return run;
        }

        // the run as a whole from its status, as the paged run query's ParentStatus column (CASE WHEN) gives it
        static ParentStatusEnum ParentStatusOf(StatusClassType s)
        {
            switch (s)
            {
                case StatusClassType.RunRegistered: case StatusClassType.SampleRegistered:
                    return ParentStatusEnum.CREATED;
                case StatusClassType.RunComplete: case StatusClassType.ServiceComplete:
                    return ParentStatusEnum.COMPLETE;
                case StatusClassType.PostHybAbort: case StatusClassType.ScanAbort:
                    return ParentStatusEnum.ABORTED;
                case StatusClassType.PostHybError: case StatusClassType.ScanError: case StatusClassType.AnalysisError:
                case StatusClassType.ReportCompleteWithError: case StatusClassType.ReportError: case StatusClassType.ServiceError:
                case StatusClassType.SystemResetError: case StatusClassType.FileCurrent:
                    return ParentStatusEnum.ERROR;
                default:
                    return ParentStatusEnum.IN_PROGRESS;
            }
        }

        // sampleTbl.* + statusTypeTbl.Name, userTbl.Name, runTbl.Name (+ the run's status name)
        public static Sample MapRecordToSample(IDataRecord r)
        {
            int n = Enum.GetNames(typeof(SchemaTableSamples)).Length;
            var s = new Sample
            {
                ID = Int(Col(r, (int)SchemaTableSamples.SampleID)),
                Name = Str(Col(r, (int)SchemaTableSamples.Name)),
                FovCount = Int(Col(r, (int)SchemaTableSamples.Fov)),
                LaneID = Int(Col(r, (int)SchemaTableSamples.LaneID)),
                Comments = Str(Col(r, (int)SchemaTableSamples.Comments)),
                RunInfo = new Run { ID = Int(Col(r, (int)SchemaTableSamples.RunID)), Name = Str(Col(r, n + 2)), Status = ToEnum<StatusClassType>(Col(r, n + 3)) },
                CodeSetInfo = new CodeSet { ID = Int(Col(r, (int)SchemaTableSamples.CodesetID)), AssayInfo = new Assay() },
                UserInfo = new UserAccount { ID = Int(Col(r, (int)SchemaTableSamples.CreatedUserID)), Name = Str(Col(r, n + 1)) },
                CurrentStatusID = Int(Col(r, (int)SchemaTableSamples.CurrentStatusTypeID)),
                CurrentStatus = ToEnum<StatusClassType>(Col(r, n)),
                Active = Int(Col(r, (int)SchemaTableSamples.Active)),
                CreatedDate = Date(Col(r, (int)SchemaTableSamples.CreatedDate)),
                UpdatedDate = Date(Col(r, (int)SchemaTableSamples.UpdatedDate)),
                CodesetConsumble = NewConsumable(Col(r, (int)SchemaTableSamples.CodeSetConsumableID)),
                ScanInfo = new ScanTypeInfo { ID = Int(Col(r, (int)SchemaTableSamples.ScanTypeID)) },
            };
            s.StatusInfo = new StatusType { ID = s.CurrentStatusID, Type = s.CurrentStatus };
            return s;
        }

        // sampleAttTbl.* + asyAttTbl.AttributeName, DisplayName, AssayID
        public static SampleAttribute MapRecordToSampleAttribute(IDataRecord r)
        {
            int n = Enum.GetNames(typeof(SchemaTableSampleAssayAttributes)).Length;
            return new SampleAttribute
            {
                ID = Int(Col(r, (int)SchemaTableSampleAssayAttributes.SampleAssayAttributeID)),
                Value = Str(Col(r, (int)SchemaTableSampleAssayAttributes.AttributeValue)),
                SampleID = Int(Col(r, (int)SchemaTableSampleAssayAttributes.SampleID)),
                AttributeInfo = new AssayAttribute
                {
                    ID = Int(Col(r, (int)SchemaTableSampleAssayAttributes.AssayAttributeID)),
                    Name = Str(Col(r, n)), DisplayName = Str(Col(r, n + 1)), AssayID = Int(Col(r, n + 2)),
                },
            };
        }

        // historyTbl.* + statusTypeTbl.Name, samplesTbl.Name, usersTbl.Name
        public static SampleHistory MapRecordToSampleHistory(IDataRecord r)
        {
            int n = Enum.GetNames(typeof(SchemaTableSampleHistory)).Length;
            return new SampleHistory
            {
                ID = Int(Col(r, (int)SchemaTableSampleHistory.SampleHistoryID)),
                CreatedDate = Date(Col(r, (int)SchemaTableSampleHistory.CreatedDate)),
                StatusID = Int(Col(r, (int)SchemaTableSampleHistory.StatusTypeID)),
                SampleID = Int(Col(r, (int)SchemaTableSampleHistory.SampleID)),
                UserID = Int(Col(r, (int)SchemaTableSampleHistory.UserID)),
                Status = ToEnum<StatusClassType>(Col(r, n)),
                SampleName = Str(Col(r, n + 1)),
                UserName = Str(Col(r, n + 2)),
            };
        }

        static FileTypeInfo FileTypeFromJoin(IDataRecord r, int n)
        {
            return new FileTypeInfo { ID = Int(Col(r, n)), Type = ToEnum<FileType>(Col(r, n + 2)), Description = Str(Col(r, n + 3)) };
        }

        // fileTbl.* (SampleFiles) + FileJoinColCount columns
        public static SampleFile MapRecordToFile(IDataRecord r)
        {
            int n = Enum.GetNames(typeof(SchemaTableSampleFiles)).Length;
            return new SampleFile
            {
                ID = Int(Col(r, (int)SchemaTableSampleFiles.SampleFileID)),
                Name = Str(Col(r, (int)SchemaTableSampleFiles.Name)),
                CreatedDate = Date(Col(r, (int)SchemaTableSampleFiles.CreatedDate)),
                SampleID = Int(Col(r, (int)SchemaTableSampleFiles.SampleID)),
                DocumentID = Int(Col(r, (int)SchemaTableSampleFiles.DocumentID)),
                CodesetID = Int(Col(r, (int)SchemaTableSampleFiles.CodesetID)),
                Filepath = Str(Col(r, n + 1)),
                TypeInfo = FileTypeFromJoin(r, n),
            };
        }

        // fileTbl.* (RunFiles) + FileJoinColCount columns
        public static RunFile MapRecordToRunFile(IDataRecord r)
        {
            int n = Enum.GetNames(typeof(SchemaTableRunFiles)).Length;
            return new RunFile
            {
                ID = Int(Col(r, (int)SchemaTableRunFiles.RunFileID)),
                Name = Str(Col(r, (int)SchemaTableRunFiles.Name)),
                CreatedDate = Date(Col(r, (int)SchemaTableRunFiles.CreatedDate)),
                RunID = Int(Col(r, (int)SchemaTableRunFiles.RunID)),
                DocumentID = Int(Col(r, (int)SchemaTableRunFiles.DocumentID)),
                Filepath = Str(Col(r, n + 1)),
                TypeInfo = FileTypeFromJoin(r, n),
            };
        }

        // docTbl.DocumentID, Content.PathName(), DocumentName, FileTypeID, fileTypeTbl.Type, Description
        static FileTypeInfo DocumentType(IDataRecord r)
        {
            return new FileTypeInfo { ID = Int(Col(r, 3)), Type = ToEnum<FileType>(Col(r, 4)), Description = Str(Col(r, 5)) };
        }

        public static SampleFile MapRecordToDocument(IDataRecord r)
        {
            return new SampleFile { DocumentID = Int(Col(r, 0)), Filepath = Str(Col(r, 1)), Name = Str(Col(r, 2)), TypeInfo = DocumentType(r) };
        }

        public static RunFile MapRecordToRunDocument(IDataRecord r)
        {
            return new RunFile { DocumentID = Int(Col(r, 0)), Filepath = Str(Col(r, 1)), Name = Str(Col(r, 2)), TypeInfo = DocumentType(r) };
        }

        public static Assay MapRecordToAssay(IDataRecord r)
        {
            return MapAssay(r, 0);
        }

        static Assay MapAssay(IDataRecord r, int o)
        {
            return new Assay
            {
                ID = Int(Col(r, o + (int)SchemaTableAssays.AssayID)),
                Name = Str(Col(r, o + (int)SchemaTableAssays.Name)),
                Title = Str(Col(r, o + (int)SchemaTableAssays.Title)),
                Description = Str(Col(r, o + (int)SchemaTableAssays.Description)),
                IVD = Int(Col(r, o + (int)SchemaTableAssays.Ivd)),
                CreatedDate = Date(Col(r, o + (int)SchemaTableAssays.CreatedDate)),
                Active = Int(Col(r, o + (int)SchemaTableAssays.Active)),
                RunCreationURL = Str(Col(r, o + (int)SchemaTableAssays.RunCreationURL)),
                Version = Str(Col(r, o + (int)SchemaTableAssays.Version)),
                VersionCardLower = Str(Col(r, o + (int)SchemaTableAssays.VersionCardLower)),
                VersionCardUpper = Str(Col(r, o + (int)SchemaTableAssays.VersionCardUpper)),
            };
        }

        // attTbl.*
        public static AssayAttribute MapRecordToAssayAttribute(IDataRecord r)
        {
            return new AssayAttribute
            {
                ID = Int(Col(r, (int)SchemaTableAssayAttributes.AssayAttributeID)),
                Name = Str(Col(r, (int)SchemaTableAssayAttributes.AttributeName)),
                DisplayName = Str(Col(r, (int)SchemaTableAssayAttributes.DisplayName)),
                AssayID = Int(Col(r, (int)SchemaTableAssayAttributes.AssayID)),
            };
        }

        // aav.AssayAttributeValueID, AttributeValue, DisplayValue
        public static AssayAttributeValue MapRecordToAssayAttributeValue(IDataRecord r)
        {
            return new AssayAttributeValue
            {
                ID = Int(Col(r, (int)SchemaTableAssayAttributeValues.AssayAttributeValueID)),
                Value = Str(Col(r, (int)SchemaTableAssayAttributeValues.AttributeValue)),
                DisplayValue = Str(Col(r, (int)SchemaTableAssayAttributeValues.DisplayValue)),
            };
        }

        // csTbl.* + asyTbl.*
        public static CodeSet MapRecordToCodeSet(IDataRecord r)
        {
            int n = Enum.GetNames(typeof(SchemaTableCodeSets)).Length;
            return new CodeSet
            {
                ID = Int(Col(r, (int)SchemaTableCodeSets.CodesetID)),
                Name = Str(Col(r, (int)SchemaTableCodeSets.Name)),
                DataResolution = Int(Col(r, (int)SchemaTableCodeSets.DataResolution)),
                Active = Int(Col(r, (int)SchemaTableCodeSets.Active)),
                CreatedDate = Date(Col(r, (int)SchemaTableCodeSets.CreatedDate)),
                UpdatedDate = Date(Col(r, (int)SchemaTableCodeSets.UpdatedDate)),
                Version = Str(Col(r, (int)SchemaTableCodeSets.Version)),
                DocumentID = Int(Col(r, (int)SchemaTableCodeSets.DocumentID)),
                AssayInfo = r.FieldCount > n ? MapAssay(r, n) : new Assay { ID = Int(Col(r, (int)SchemaTableCodeSets.AssayID)) },
            };
        }

        // prjTbl.* + userTbl.Name
        public static Project MapRecordToProject(IDataRecord r)
        {
            int n = Enum.GetNames(typeof(SchemaTableProjects)).Length;
            return new Project
            {
                ID = Int(Col(r, (int)SchemaTableProjects.ProjectID)),
                UserInfo = new UserAccount { ID = Int(Col(r, (int)SchemaTableProjects.UserID)), Name = Str(Col(r, n)) },
                Name = Str(Col(r, (int)SchemaTableProjects.Name)),
                CreatedDate = Date(Col(r, (int)SchemaTableProjects.CreatedDate)),
                UpdatedDate = Date(Col(r, (int)SchemaTableProjects.UpdatedDate)),
                Active = Int(Col(r, (int)SchemaTableProjects.Active)),
                Comments = Str(Col(r, (int)SchemaTableProjects.Comments)),
            };
        }

        public static ConsumableType MapRecordToConsumableType(IDataRecord r)
        {
            return MapConsumableType(r, 0);
        }

        static ConsumableType MapConsumableType(IDataRecord r, int o)
        {
            var ct = new ConsumableType
            {
                ID = Int(Col(r, o + (int)SchemaTableConsumableTypes.ConsumableTypeID)),
                Type = Str(Col(r, o + (int)SchemaTableConsumableTypes.Type)),
                Description = Str(Col(r, o + (int)SchemaTableConsumableTypes.Description)),
                ProductCode = Int(Col(r, o + (int)SchemaTableConsumableTypes.ProductCode)),
            };
            ct.DisposableType = ToEnum<ConsumableClassType>(ct.Type);
            return ct;
        }

        // conTbl.* + contypeTbl.*
        public static Consumable MapRecordToConsumable(IDataRecord r)
        {
            int n = Enum.GetNames(typeof(SchemaTableConsumables)).Length;
            var c = NewConsumable(Col(r, (int)SchemaTableConsumables.ConsumableID));
            c.Barcode = Str(Col(r, (int)SchemaTableConsumables.Barcode));
            c.CreatedDate = Date(Col(r, (int)SchemaTableConsumables.CreatedDate));
            c.UpdatedDate = Date(Col(r, (int)SchemaTableConsumables.UpdatedDate));
            c.InstrumentInfo.ID = Int(Col(r, (int)SchemaTableConsumables.InstrumentID));
            c.TypeInfo = r.FieldCount > n ? MapConsumableType(r, n) : new ConsumableType { ID = Int(Col(r, (int)SchemaTableConsumables.ConsumableTypeID)) };
            return c;
        }

        public static BottleTypeInfo MapRecordToBottleType(IDataRecord r)
        {
            return MapBottleType(r, 0);
        }

        static BottleTypeInfo MapBottleType(IDataRecord r, int o)
        {
            var bt = new BottleTypeInfo
            {
                ID = Int(Col(r, o + (int)SchemaTableBottleTypes.BottleTypeID)),
                Name = Str(Col(r, o + (int)SchemaTableBottleTypes.Name)),
                Description = Str(Col(r, o + (int)SchemaTableBottleTypes.Description)),
            };
            bt.Type = ToEnum<BottleClassType>(bt.Name);
            return bt;
        }

        // bmTbl.* + bmtypeTbl.*
        public static BottleMonitor MapRecordToBottleMonitor(IDataRecord r)
        {
            int n = Enum.GetNames(typeof(SchemaTableBottleMonitor)).Length;
            return new BottleMonitor
            {
                ID = Int(Col(r, (int)SchemaTableBottleMonitor.BottleMonitorID)),
                BottleTypeInfo = r.FieldCount > n ? MapBottleType(r, n) : new BottleTypeInfo { ID = Int(Col(r, (int)SchemaTableBottleMonitor.BottleTypeID)) },
                InstrumentInfo = new Instrument { ID = Int(Col(r, (int)SchemaTableBottleMonitor.InstrumentID)), InstrumentTypeInfo = new InstrumentType() },
                VolumeLeft = Float(Col(r, (int)SchemaTableBottleMonitor.VolumeLeft)),
                VolumeLimit = Float(Col(r, (int)SchemaTableBottleMonitor.VolumeLimit)),
                VolumeAlert = Float(Col(r, (int)SchemaTableBottleMonitor.VolumeAlert)),
                OverrideSensorFailure = Bool(Col(r, (int)SchemaTableBottleMonitor.OverrideSensorFailure)),
                DaysSinceReplaced = Int(Col(r, (int)SchemaTableBottleMonitor.DaysSinceReplaced)),
                LifeTimeDaysLimit = Int(Col(r, (int)SchemaTableBottleMonitor.LifeTimeDaysLimit)),
                InstrumentTime = Date(Col(r, (int)SchemaTableBottleMonitor.InstrumentTime)),
                BarcodeInfo = new Barcode(),
            };
        }

        public static InstrumentType MapRecordToInstrumentType(IDataRecord r)
        {
            return MapInstrumentType(r, 0);
        }

        static InstrumentType MapInstrumentType(IDataRecord r, int o)
        {
            return new InstrumentType
            {
                ID = Int(Col(r, o + (int)SchemaTableInstrumentTypes.InstrumentTypeID)),
                HardwareType = ToEnum<InstrumentClassType>(Col(r, o + (int)SchemaTableInstrumentTypes.Name)),
            };
        }

        // instTbl.* + instTypeTbl.*
        public static Instrument MapRecordToInstrument(IDataRecord r)
        {
            int n = Enum.GetNames(typeof(SchemaTableInstruments)).Length;
            return new Instrument
            {
                ID = Int(Col(r, (int)SchemaTableInstruments.InstrumentID)),
                Name = Str(Col(r, (int)SchemaTableInstruments.Name)),
                Active = Int(Col(r, (int)SchemaTableInstruments.Active)),
                CreatedDate = Date(Col(r, (int)SchemaTableInstruments.CreatedDate)),
                UpdatedDate = Date(Col(r, (int)SchemaTableInstruments.UpdatedDate)),
                SerialNumber = Str(Col(r, (int)SchemaTableInstruments.SerialNumber)),
                InstrumentTypeInfo = r.FieldCount > n ? MapInstrumentType(r, n) : new InstrumentType { ID = Int(Col(r, (int)SchemaTableInstruments.InstrumentTypeID)) },
            };
        }

        public static RunTypeInfo MapRecordToRunType(IDataRecord r)
        {
            return new RunTypeInfo
            {
                ID = Int(Col(r, (int)SchemaTableRunTypes.RunTypeID)),
                Type = ToEnum<RunType>(Col(r, (int)SchemaTableRunTypes.Name)),
                Description = Str(Col(r, (int)SchemaTableRunTypes.Description)),
            };
        }

        public static StatusType MapRecordToStatusType(IDataRecord r)
        {
            return new StatusType
            {
                ID = Int(Col(r, (int)SchemaTableStatusTypes.StatusTypeID)),
                Type = ToEnum<StatusClassType>(Col(r, (int)SchemaTableStatusTypes.Name)),
                Description = Str(Col(r, (int)SchemaTableStatusTypes.Description)),
            };
        }

        public static ScanTypeInfo MapRecordToScanType(IDataRecord r)
        {
            return new ScanTypeInfo
            {
                ID = Int(Col(r, (int)SchemaTableScanTypes.ScanTypeID)),
                Name = Str(Col(r, (int)SchemaTableScanTypes.Name)),
                Type = ToEnum<ScanType>(Col(r, (int)SchemaTableScanTypes.Name)),
                Description = Str(Col(r, (int)SchemaTableScanTypes.Description)),
            };
        }

        public static ScriptTypeInfo MapRecordToScriptType(IDataRecord r)
        {
            return new ScriptTypeInfo
            {
                ID = Int(Col(r, (int)SchemaTableScriptTypes.ScriptTypeID)),
                Name = Str(Col(r, (int)SchemaTableScriptTypes.Name)),
                Description = Str(Col(r, (int)SchemaTableScriptTypes.Description)),
            };
        }

        public static FileTypeInfo MapRecordToFileTypeInfo(IDataRecord r)
        {
            return new FileTypeInfo
            {
                ID = Int(Col(r, (int)SchemaTableFileTypes.FileTypeID)),
                Type = ToEnum<FileType>(Col(r, (int)SchemaTableFileTypes.Type)),
                Description = Str(Col(r, (int)SchemaTableFileTypes.Description)),
            };
        }

        public static ScriptPackage MapRecordToScriptPackage(IDataRecord r)
        {
            return new ScriptPackage
            {
                ID = Int(Col(r, (int)SchemaTableScriptPackages.ScriptPackageID)),
                Name = Str(Col(r, (int)SchemaTableScriptPackages.Name)),
                Version = Str(Col(r, (int)SchemaTableScriptPackages.Version)),
                CreatedDate = Date(Col(r, (int)SchemaTableScriptPackages.CreatedDate)),
                UpdatedDate = Date(Col(r, (int)SchemaTableScriptPackages.UpdatedDate)),
            };
        }

        // sgTbl.* (+ privTbl.Name, stTbl.Name AS ScriptTypeName)
        public static ScriptGroup MapRecordToScriptGroup(IDataRecord r)
        {
            int n = Enum.GetNames(typeof(SchemaTableScriptGroups)).Length;
            var sg = new ScriptGroup
            {
                ID = Int(Col(r, (int)SchemaTableScriptGroups.ScriptGroupID)),
                Name = Str(Col(r, (int)SchemaTableScriptGroups.Name)),
                ScriptPackageID = Int(Col(r, (int)SchemaTableScriptGroups.ScriptPackageID)),
                Version = Str(Col(r, (int)SchemaTableScriptGroups.Version)),
                Active = Int(Col(r, (int)SchemaTableScriptGroups.Active)),
                PrivilegeInfo = new Privilege { ID = Int(Col(r, (int)SchemaTableScriptGroups.PrivilegeID)), Name = Str(Col(r, n)) },
                CreatedDate = Date(Col(r, (int)SchemaTableScriptGroups.CreatedDate)),
                UpdatedDate = Date(Col(r, (int)SchemaTableScriptGroups.UpdatedDate)),
                ScriptTypeID = Int(Col(r, (int)SchemaTableScriptGroups.ScriptTypeID)),
                Description = Str(Col(r, (int)SchemaTableScriptGroups.Description)),
                DisplayName = Str(Col(r, (int)SchemaTableScriptGroups.DisplayName)),
                ScriptTypeName = Str(Col(r, "ScriptTypeName")),
                BottleMetaData = new Dictionary<BottleClassType, float>
                {
                    { BottleClassType.Waste, Float(Col(r, (int)SchemaTableScriptGroups.BottleVolumeWaste)) },
                    { BottleClassType.Cleaning, Float(Col(r, (int)SchemaTableScriptGroups.BottleVolumeCleaning)) },
                    { BottleClassType.Elution, Float(Col(r, (int)SchemaTableScriptGroups.BottleVolumeElution)) },
                    { BottleClassType.Immobilization, Float(Col(r, (int)SchemaTableScriptGroups.BottleVolumeImmobilization)) },
                },
            };
            return sg;
        }

        public static ScriptFile MapRecordToScriptFile(IDataRecord r)
        {
            return new ScriptFile
            {
                ID = Int(Col(r, (int)SchemaTableScriptFiles.ScriptFileID)),
                Name = Str(Col(r, (int)SchemaTableScriptFiles.Name)),
                Active = Int(Col(r, (int)SchemaTableScriptFiles.Active)),
                CreatedDate = Date(Col(r, (int)SchemaTableScriptFiles.CreatedDate)),
                UpdatedDate = Date(Col(r, (int)SchemaTableScriptFiles.UpdatedDate)),
                DocumentID = Int(Col(r, (int)SchemaTableScriptFiles.DocumentID)),
                ProcessTimeInSeconds = Int(Col(r, (int)SchemaTableScriptFiles.ProcessTimeInSeconds)),
            };
        }

        public static Role MapRecordToRole(IDataRecord r)
        {
            return MapRole(r, 0);
        }

        static Role MapRole(IDataRecord r, int o)
        {
            var role = new Role
            {
                ID = Int(Col(r, o + (int)SchemaTableRoles.RoleID)),
                Name = Str(Col(r, o + (int)SchemaTableRoles.Name)),
                Active = Int(Col(r, o + (int)SchemaTableRoles.Active)),
                Description = Str(Col(r, o + (int)SchemaTableRoles.Description)),
            };
            role.RoleType = ToEnum<RoleClassType>(role.Name);
            return role;
        }

        // userTbl.* + roleTbl.*
        public static UserAccount MapRecordToUserAccount(IDataRecord r)
        {
            int n = Enum.GetNames(typeof(SchemaTableUsers)).Length;
            return new UserAccount
            {
                ID = Int(Col(r, (int)SchemaTableUsers.UserID)),
                Name = Str(Col(r, (int)SchemaTableUsers.Name)),
                Password = Str(Col(r, (int)SchemaTableUsers.Password)),
                Email = Str(Col(r, (int)SchemaTableUsers.Email)),
                Active = Int(Col(r, (int)SchemaTableUsers.Active)),
                CreatedDate = Date(Col(r, (int)SchemaTableUsers.CreatedDate)),
                UpdatedDate = Date(Col(r, (int)SchemaTableUsers.UpdatedDate)),
                DisplayName = Str(Col(r, (int)SchemaTableUsers.DisplayName)),
                RoleInfo = r.FieldCount > n ? MapRole(r, n) : new Role { ID = Int(Col(r, (int)SchemaTableUsers.RoleID)) },
            };
        }

        public static Privilege MapRecordToPrivilege(IDataRecord r)
        {
            return new Privilege
            {
                ID = Int(Col(r, (int)SchemaTablePrivileges.PrivilegeID)),
                Name = Str(Col(r, (int)SchemaTablePrivileges.Name)),
                Active = Int(Col(r, (int)SchemaTablePrivileges.Active)),
                Description = Str(Col(r, (int)SchemaTablePrivileges.Description)),
                AssayID = Int(Col(r, (int)SchemaTablePrivileges.AssayID)),
            };
        }

        // alertTbl.* (+ alertTypeTbl.Type, alertTypeTbl.Description)
        public static Alert MapRecordToAlert(IDataRecord r)
        {
            int n = Enum.GetNames(typeof(SchemaTableAlerts)).Length;
            return new Alert
            {
                ID = Int(Col(r, (int)SchemaTableAlerts.AlertID)),
                Name = Str(Col(r, (int)SchemaTableAlerts.Name)),
                Description = Str(Col(r, (int)SchemaTableAlerts.Description)),
                TypeInfo = new AlertType { ID = Int(Col(r, (int)SchemaTableAlerts.AlertTypeID)), Type = Str(Col(r, n)), Description = Str(Col(r, n + 1)) },
            };
        }

        public static AlertType MapRecordToAlertType(IDataRecord r)
        {
            return new AlertType
            {
                ID = Int(Col(r, (int)SchemaTableAlertTypes.AlertTypeID)),
                Type = Str(Col(r, (int)SchemaTableAlertTypes.Type)),
                Description = Str(Col(r, (int)SchemaTableAlertTypes.Description)),
            };
        }

        public static SystemInformation MapRecordToSystemInformation(IDataRecord r)
        {
            return new SystemInformation
            {
                ID = Int(Col(r, (int)SchemaTableSystemInformation.SystemInformationID)),
                Name = Str(Col(r, (int)SchemaTableSystemInformation.Name)),
                SmtpHost = Str(Col(r, (int)SchemaTableSystemInformation.SmtpHost)),
                SmtpPort = Int(Col(r, (int)SchemaTableSystemInformation.SmtpPort)),
                SmtpUser = Str(Col(r, (int)SchemaTableSystemInformation.SmtpUser)),
                SmtpPassword = Str(Col(r, (int)SchemaTableSystemInformation.SmtpPassword)),
                CreatedDate = Date(Col(r, (int)SchemaTableSystemInformation.CreatedDate)),
                UpdatedDate = Date(Col(r, (int)SchemaTableSystemInformation.UpdatedDate)),
                SmtpFromAddress = Str(Col(r, (int)SchemaTableSystemInformation.SmtpFromAddress)),
                EnableSSL = Bool(Col(r, (int)SchemaTableSystemInformation.EnableSSL)),
                SecurityProtocol = (System.Net.SecurityProtocolType)Int(Col(r, (int)SchemaTableSystemInformation.SecurityProtocol)),
                UserInfo = new UserAccount { ID = Int(Col(r, (int)SchemaTableSystemInformation.DefaultUserID)) },
                SoftwareVersion = Str(Col(r, (int)SchemaTableSystemInformation.SoftwareVersion)),
                Type = Str(Col(r, (int)SchemaTableSystemInformation.Type)),
                SchemaVersion = Str(Col(r, (int)SchemaTableSystemInformation.SchemaVersion)),
            };
        }

        #endregion
    }
}
