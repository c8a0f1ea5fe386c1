using System;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.ServiceModel.Description;
using TalviTo.Gen3.Database;
using Client = TalviTo.Gen3.Services.SampleTrackingMgr;
using Xunit;

namespace Program.Tests
{
    public class Gen3DatabaseServiceTests
    {
        internal static TOut RoundTrip<TIn, TOut>(TIn value)
        {
            using (var ms = new MemoryStream())
            {
                new DataContractSerializer(typeof(TIn)).WriteObject(ms, value);
                ms.Position = 0;
                return (TOut)new DataContractSerializer(typeof(TOut)).ReadObject(ms);
            }
        }

        [Fact]
        public void RunContractRoundTripsWithItsLookupTypes()
        {
            var run = new Run
            {
                ID = 7, Name = "RUN-7",
                StatusInfo = new StatusType { ID = 2, Type = StatusClassType.Created },
                RunType = new RunTypeInfo { ID = 1, Type = RunType.PostHyb, Description = "std" },
            };
            var back = RoundTrip<Run, Run>(run);
            Assert.Equal("RUN-7", back.Name);
            Assert.Equal(StatusClassType.Created, back.StatusInfo.Type);
            Assert.Equal(RunType.PostHyb, back.RunType.Type);
        }

        [Fact]
        public void CycleCleaningBottleTypeCrossesTheDataContract()
        {
            // the service sends the CYCLECLEANING bottle monitor that Change Reagents resets
            Assert.Equal(Client.BottleClassType.CYCLECLEANING, RoundTrip<BottleClassType, Client.BottleClassType>(BottleClassType.CYCLECLEANING));
        }

        [Fact]
        public void LastAddedStatusConsumableAndDateFilterValuesCrossTheDataContract()
        {
            // a run's QC status and a Cartridge consumable sent to the client; the GUI's ByUploaded filter sent to the service
            Assert.Equal(Client.StatusClassType.QC, RoundTrip<StatusClassType, Client.StatusClassType>(StatusClassType.QC));
            Assert.Equal(Client.ConsumableClassType.Cartridge, RoundTrip<ConsumableClassType, Client.ConsumableClassType>(ConsumableClassType.Cartridge));
            Assert.Equal(DateFilterType.ByUploaded, RoundTrip<Client.DateFilterType, DateFilterType>(Client.DateFilterType.ByUploaded));
        }

        [Fact]
        public void AFailureBeforeTheTransactionIsBegunReturnsTheError()
        {
            // no connection: the transaction is never begun
            var account = new SystemAccountData(null);
            Assert.Null(account.ActivateSystemAccount(new System.Data.SqlClient.SqlCommand(), "tech", true));
            Assert.StartsWith("Failed to activate user tech", account.Error);

            // a sample with no code set fails before its transaction is begun
            var process = new SystemProcessData(null);
            Assert.Null(process.RegisterSystemSample(new System.Data.SqlClient.SqlCommand(), new Sample { Name = "S1" }));
            Assert.StartsWith("Failed to insert sample S1", process.Error);
        }

        [Fact]
        public void ServerUserAccountReadsAsClientUserAccount()
        {
            // the service sends TalviTo.Gen3.Database.UserAccount; the GUI's client reads its own proxy type
            var user = new UserAccount
            {
                ID = 3, Name = "tech", RoleInfo = new Role { ID = 1, Name = "Admin" },
                Privileges = new[] { new Client.Privilege { ID = 9, Name = "RunAssay", AssayID = 4 } },
                Alerts = new[] { new Client.Alert { ID = 5, TypeInfo = new AlertType { ID = 1, Type = "Email" } } },
            };
            var back = RoundTrip<UserAccount, Client.UserAccount>(user);
            Assert.Equal("tech", back.Name);
            Assert.Equal("Admin", back.RoleInfo.Name);
            Assert.Equal(4, back.Privileges.Single().AssayID);
            Assert.Equal("Email", back.Alerts.Single().TypeInfo.Type);
        }

        [Fact]
        public void LoginPasswordHashIsSaltedAndValidates()
        {
            // SystemAccountData stores CreateHash(password) and checks a login with ValidatePassword
            string stored = NanoPasswordHash.CreateHash("s3cret");
            Assert.NotEqual(stored, NanoPasswordHash.CreateHash("s3cret"));
            Assert.Equal(3, stored.Split(':').Length);
            Assert.True(NanoPasswordHash.ValidatePassword("s3cret", stored));
            Assert.False(NanoPasswordHash.ValidatePassword("S3cret", stored));
        }

        // A new hash records its raised iteration count; a stored 1000-iteration hash (the schema's blank administrator password) still validates
        [Fact]
        public void NewPasswordHashUsesTenThousandIterationsAndOldHashesStillValidate()
        {
            Assert.Equal("10000", NanoPasswordHash.CreateHash("s3cret").Split(':')[0]);
            Assert.True(NanoPasswordHash.ValidatePassword("", "1000:9OgGCWRxwb354pI0HU8hv+bqNVHzojbr:sRPN5GC0Z3flPWFsx90tUpHi7yCYXlst"));
        }

        [Fact]
        public void ServiceContractsLoad()
        {
            Assert.NotEmpty(ContractDescription.GetContract(typeof(IProcessMgr)).Operations);
            Assert.NotEmpty(ContractDescription.GetContract(typeof(ISystemAccountMgr)).Operations);
        }
    }
}

namespace Program.Tests
{
    using System.Data;
    using System.Data.SqlClient;

    public class SqlEditorTests
    {
        [Fact]
        public void SelectAndUpdateTextFollowTheSchemaEnums()
        {
            Assert.Equal("StatusTypeID, Name, Description", SQLEditor.BuildSelectForTable(SchemaTables.StatusTypes));
            Assert.StartsWith("CodesetID, AssayID, Name", SQLEditor.BuildSelectForTable(SchemaTables.Codesets));
            Assert.Equal("SELECT a FROM t WHERE x=1", SQLEditor.BuildSQLSelectStatement("a", "t", "x=1"));
            Assert.Equal("SELECT a FROM t", SQLEditor.BuildSQLSelectStatement("a", "t", null));
            Assert.Equal("UPDATE t SET a=1 WHERE id=2", SQLEditor.BuildSQLUpdateStatement("t", "a=1", "id=2"));
            Assert.Contains("runTbl.RunTypeID, statusTypeTbl.Name", SQLEditor.BuildGetRunsGroupByClause("runTbl"));
        }

        [Fact]
        public void InsertReturnsTheNewIdAndPassesValuesAsParameters()
        {
            var cmd = new SqlCommand();
            var sample = new Sample { ID = 5, CurrentStatusID = 3, CreatedDate = new DateTime(2020, 1, 2), UserInfo = new UserAccount { ID = 8 } };
            SQLEditor.BuildSqlCmdInsertSampleHistory(cmd, sample, true);
            Assert.Equal("INSERT INTO SampleHistory (CreatedDate, StatusTypeID, SampleID, UserID) OUTPUT INSERTED.SampleHistoryID " +
                         "VALUES (@CreatedDate, @StatusTypeID, @SampleID, @UserID)", cmd.CommandText);
            Assert.Equal(8, cmd.Parameters["@UserID"].Value);

            SQLEditor.BuildSqlCmdInsertConsumable(cmd, new Consumable { Barcode = "O'Brien", TypeInfo = new ConsumableType { ID = 2 } }, false);
            Assert.DoesNotContain("OUTPUT", cmd.CommandText);
            Assert.Equal(5, cmd.Parameters.Count);
            Assert.Equal("O'Brien", cmd.Parameters["@Barcode"].Value);
            Assert.Equal(DBNull.Value, cmd.Parameters["@InstrumentID"].Value);

            // the SMTP password is encrypted with the passphrase passed beside it, not written into the text
            SQLEditor.BuildSqlCmdUpdateSysInfo(cmd, new SystemInformation { SmtpPassword = "pw" });
            Assert.DoesNotContain(SQLEditor.PassPhrase, cmd.CommandText);
            Assert.Equal(SQLEditor.PassPhrase, cmd.Parameters["@PassPhrase"].Value);
        }

        [Fact]
        public void RunRowMapsItsOwnAndJoinedColumns()
        {
            var t = new DataTable();
            foreach (var c in Enum.GetNames(typeof(SchemaTableRuns))) t.Columns.Add("r" + c, typeof(object));
            foreach (var c in new[] { "sName", "sDesc", "uName", "rtName", "rtDesc", "SampleCount" }) t.Columns.Add(c, typeof(object));
            var row = new object[t.Columns.Count];
            row[(int)SchemaTableRuns.RunID] = 11; row[(int)SchemaTableRuns.Name] = "RUN-11"; row[(int)SchemaTableRuns.StatusTypeID] = 4;
            row[(int)SchemaTableRuns.CardConsumableID] = DBNull.Value;
            int n = Enum.GetNames(typeof(SchemaTableRuns)).Length;
            row[n] = "RunComplete"; row[n + 2] = "tech"; row[n + 3] = "Service"; row[n + 5] = 3;
            t.Rows.Add(row);
            using (var r = t.CreateDataReader())
            {
                r.Read();
                var run = SQLEditor.MapRecordToRun(r);
                Assert.Equal(11, run.ID);
                Assert.Equal(StatusClassType.RunComplete, run.StatusInfo.Type);
                Assert.Equal("tech", run.UserInfo.Name);
                Assert.Equal(RunType.Service, run.RunType.Type);
                Assert.Equal(3, run.SampleCount);
                Assert.Equal(0, run.CardInfo.ID);
            }
        }
    }
}
