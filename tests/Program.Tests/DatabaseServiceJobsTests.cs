using System;
using System.IO;
using System.Linq;
using TalviTo.Gen3.Database;
using TalviTo.Gen3.Services;
using Xunit;

// one test at a time: Mono's thread pool and its loading of types in several application domains at once are the
// weak points of a loaded machine (callbacks late, a crashed test run)
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Program.Tests
{
    // The database service (SampleTrackingMgr) against the SQL Server stand-in, read from the shipped Gen3.xml
    // (ConfigurationPath of the tests' App.config) with only the port of this test's own stand-in put in.
    public sealed class DatabaseServiceFixture : IDisposable
    {
        public readonly SqlServerStandIn Server = new SqlServerStandIn();
        public readonly SampleTrackingMgr Service;
        readonly string m_Settings;
        readonly System.ServiceModel.ServiceHost m_Host;

        public DatabaseServiceFixture()
        {
            string port = Server.ConnectionString.Split(',', ';')[1];
            // Binding to port 0 lets the system choose a free port, which is then released for the
            // WCF host. Another process could take it in between.
            var free = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
            free.Start();
            int wcfPort = ((System.Net.IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();
            var dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            while (!File.Exists(Path.Combine(dir.FullName, "024_Gen3Configuration", "config", "Gen3.xml"))) dir = dir.Parent;
            string xml = File.ReadAllText(Path.Combine(dir.FullName, "024_Gen3Configuration", "config", "Gen3.xml"));
            // ReadSettings opens "ConfigurationPath\Gen3.xml": one file name on this machine
            m_Settings = Path.GetFullPath(System.Configuration.ConfigurationManager.AppSettings["ConfigurationPath"]) + "\\Gen3.xml";
            // The SQL Server port and the WCF port of the shipped file are replaced by this
            // fixture's own.
            xml = xml.Replace("port=\"14330\"", "port=\"" + port + "\"").Replace("port=\"8010\"", "port=\"" + wcfPort + "\"");
            if (!xml.Contains("<NetTcpBinding")) // the client's binding settings, as 042's SystemData/Gen3.xml holds them
                xml = xml.Replace("port=\"" + wcfPort + "\" connectRetry=\"3\" />", "port=\"" + wcfPort + "\" connectRetry=\"3\"><NetTcpBinding maxConnections=\"10\" sendTimeout=\"1\" receiveTimeout=\"-1\" openTimeout=\"1\" maxReceivedMessageSize=\"65536\" maxBufferSize=\"65536\" maxBufferPoolSize=\"524288\"><ReaderQuotas maxDepth=\"64\" maxStringContentLength=\"65536\" maxArrayLength=\"65536\" maxBytesPerRead=\"4096\" maxNameTableCharCount=\"16384\" /></NetTcpBinding></WcfService>");
            // Written before the service and host are created, so whatever they read sees these
            // ports.
            File.WriteAllText(m_Settings, xml);
            Service = new SampleTrackingMgr();

            // the WCF database service as the client (nCounterServiceClient) reaches it: net.tcp, no security
            var binding = new System.ServiceModel.NetTcpBinding(System.ServiceModel.SecurityMode.None);
            m_Host = new System.ServiceModel.ServiceHost(typeof(SampleTrackingMgr), new Uri("net.tcp://127.0.0.1:" + wcfPort + "/SampleTrackingMgr"));
            // Both contracts share one address and one binding, and SampleTrackingMgr serves both.
            m_Host.AddServiceEndpoint(typeof(ISystemAccountMgr), binding, "");
            m_Host.AddServiceEndpoint(typeof(IProcessMgr), binding, "");
            m_Host.Open();
        }

        // the client (001 DatabaseProvider) to this service, connected once: Mono's listener can drop a connection that
        // is opened while older ones of the same process close
        DatabaseProvider m_Client;
        public DatabaseProvider Client
        {
            get
            {
                if (m_Client == null && !(m_Client = new DatabaseProvider()).Initialize()) throw new InvalidOperationException(m_Client.Error);
                return m_Client;
            }
        }

        public void Dispose()
        {
            // The client exists only if a test asked for it.
            m_Client?.Disconnect();
            m_Host.Close();
            File.Delete(m_Settings);
            Server.Dispose();
        }
    }

    [Collection("DeviceConfig")]
    public class DatabaseServiceJobsTests : IClassFixture<DatabaseServiceFixture>
    {
        readonly SampleTrackingMgr m_Service;
        readonly DatabaseServiceFixture m_Fixture;
        public DatabaseServiceJobsTests(DatabaseServiceFixture fixture) { m_Fixture = fixture; m_Service = fixture.Service; }

        [Fact]
        public void AddedUserReadsBackAndLogsInButADuplicateNameIsRefused()
        {
            // a transaction another test left ambient on this runner thread is not the service's
            using (new System.Transactions.TransactionScope(System.Transactions.TransactionScopeOption.Suppress))
            {
                var user = new UserAccount { Name = "alice", Password = "s3cret", DisplayName = "Alice", Active = 1, RoleInfo = new Role { Name = "Administrator" } };
                UserAccount added = m_Service.AddUserAccount(user);
                Assert.True(added != null, m_Service.GetError());

                UserAccount back = m_Service.GetUserAccount("alice");
                Assert.Equal(added.ID, back.ID);
                Assert.Equal("Alice", back.DisplayName);
                Assert.Equal(RoleClassType.Administrator, back.RoleInfo.RoleType);
                Assert.NotNull(m_Service.Login("alice", "s3cret"));
                Assert.Null(m_Service.Login("alice", "wrong"));

                // A duplicate name is refused even with another password and role: null, with the
                // reason in GetError.
                Assert.Null(m_Service.AddUserAccount(new UserAccount { Name = "alice", Password = "x", RoleInfo = new Role { Name = "General" } }));
                Assert.Equal("User account alice already exists.", m_Service.GetError());
                Assert.Null(m_Service.GetUserAccount("nobody"));
            }
        }

        [Fact]
        public void CreatedRunWithSamplesIsFoundByNameAndASecondRunOfThatNameIsRefused()
        {
            // a transaction another test left ambient on this runner thread is not the service's
            using (new System.Transactions.TransactionScope(System.Transactions.TransactionScopeOption.Suppress))
            {
                Assert.True(m_Service.AddAssay(new Assay { Name = "PanCancer", Title = "PanCancer" }), m_Service.GetError());
                // the code set's RLF document is stored through SqlFileStream, which Mono lacks: its row is put in directly
                using (var conn = new System.Data.SqlClient.SqlConnection(m_Fixture.Server.ConnectionString))
                {
                    conn.Open();
                    // The code set is tied to the assay through a lookup by name, since the
                    // assay's ID is given by the database.
                    new System.Data.SqlClient.SqlCommand("INSERT INTO Codesets (AssayID, Name, Version) SELECT AssayID, 'CS_1', '1' FROM Assays WHERE Name = 'PanCancer'", conn).ExecuteNonQuery();
                }
                var user = new UserAccount { Name = "bob", Password = "pw", RoleInfo = new Role { Name = "General" } };
                Assert.True(m_Service.AddUserAccount(user) != null, m_Service.GetError());
                Func<string, Sample> sample = name => new Sample { Name = name, UserInfo = user, CodeSetInfo = new CodeSet { Name = "CS_1" }, ScanInfo = new ScanTypeInfo { Type = ScanType.Standard } };
                var run = new Run { Name = "RUN-1", UserInfo = user, PostHybInfo = new PostHybProtocol { ProtocolScript = new ScriptGroup() },
                    SampleList = new[] { sample("S1"), sample("S2") } };

                Run created = m_Service.CreateRun(run);
                Assert.True(created != null, m_Service.GetError());
                Assert.Equal(StatusClassType.RunRegistered, m_Service.GetRun("RUN-1").Status);
                Assert.Equal("Run registered", m_Service.GetRun("RUN-1").StatusInfo.Description);
                Assert.Equal(new[] { "S1", "S2" }, Array.ConvertAll(m_Service.GetSamplesByRunName("RUN-1"), x => x.Name));

                // The same run again: refused, with the reason in GetError.
                Assert.Null(m_Service.CreateRun(run));
                Assert.Equal("Run RUN-1 already exists.", m_Service.GetError());
                Assert.Null(m_Service.GetRun("RUN-2"));
            }
        }

        [Fact]
        public void ClientProviderStoresAndReadsThroughTheWcfService()
        {
            var dp = m_Fixture.Client;
            var added = dp.AddUserAccount(new TalviTo.Gen3.Services.SampleTrackingMgr.UserAccount { Name = "carol", Password = "pw",
                RoleInfo = new TalviTo.Gen3.Services.SampleTrackingMgr.Role { Name = "General" } });
            Assert.True(added != null, dp.Error);
            Assert.Equal(added.ID, dp.GetUserAccount("carol").ID);
        }

        [Fact]
        public void PostHybCompleteSetByTheWorkflowServiceIsStoredAndTheRunIsReadyForScan()
        {
            var dp = m_Fixture.Client;
            // a transaction another test left ambient on this runner thread is not the service's
            using (new System.Transactions.TransactionScope(System.Transactions.TransactionScopeOption.Suppress))
            {
                using (var conn = new System.Data.SqlClient.SqlConnection(m_Fixture.Server.ConnectionString))
                {
                    conn.Open();
                    new System.Data.SqlClient.SqlCommand("INSERT INTO Assays (Name, Title) VALUES ('PH', 'PH'); INSERT INTO Codesets (AssayID, Name, Version) SELECT AssayID, 'CS_PH', '1' FROM Assays WHERE Name = 'PH'", conn).ExecuteNonQuery();
                }
                UserAccount user = m_Service.AddUserAccount(new UserAccount { Name = "frank", Password = "pw", RoleInfo = new Role { Name = "General" } });
                var sample = new Sample { Name = "S1", UserInfo = user, CodeSetInfo = new CodeSet { Name = "CS_PH" }, ScanInfo = new ScanTypeInfo { Type = ScanType.Standard } };
                Assert.True(m_Service.CreateRun(new Run { Name = "RUN-PH", UserInfo = user, PostHybInfo = new PostHybProtocol { ProtocolScript = new ScriptGroup() }, SampleList = new[] { sample } }) != null, m_Service.GetError());
            }
            // as ServiceControl records a finished post-hyb: its 003 status cast to the client's
            Assert.True(dp.PostHybProcessing(dp.GetRunByFilter(FilterType.RunName, "RUN-PH"), (TalviTo.Gen3.Services.SampleTrackingMgr.StatusClassType)StatusClassType.PostHybComplete), dp.Error);
            var status = dp.GetRunByFilter(FilterType.RunName, "RUN-PH").Status;
            Assert.Equal(StatusClassType.PostHybComplete, status);
            Assert.True(TalviTo.Gen3.Instrument.Helpers.ReadyForScan((TalviTo.Gen3.Services.SampleTrackingMgr.StatusClassType)status));
        }

        [Fact]
        public void FreshDatabaseHasOneInstrumentForANewRun()
        {
            var dp = m_Fixture.Client;
            Instrument[] instruments = dp.GetInstruments();
            Assert.True(instruments != null, dp.Error);
            Assert.Equal(InstrumentClassType.Gen3, instruments[0].InstrumentTypeInfo.HardwareType);
        }

        [Fact]
        public void RunSelectionsForDownloadAndDeleteListTheEndedRunsAndTheScannedRuns()
        {
            // the GUI's run selection asks for RunsEnded (Delete Runs, Download Logs) and Scans (Download Results)
            using (new System.Transactions.TransactionScope(System.Transactions.TransactionScopeOption.Suppress))
            using (var conn = new System.Data.SqlClient.SqlConnection(m_Fixture.Server.ConnectionString))
            {
                conn.Open();
                foreach (string run in new[] { "'EndedRun', 102", "'ScannedRun', 302", "'BusyRun', 201" })
                    new System.Data.SqlClient.SqlCommand("INSERT INTO Runs (UserID, Name, StatusTypeID, RunTypeID, CreatedDate, UpdatedDate) VALUES ((SELECT UserID FROM Users WHERE Name = 'TalviTo'), " + run + ", 1, '2026-12-10 19:00:00', '2026-12-10 19:30:00')", conn).ExecuteNonQuery();
            }
            Func<RunStatusFilters, string[]> names = filter => m_Service.GetRunsByFilter(new RunQueryFilter { StatusFilter = filter, RecordsPerPage = 100, CurrentPageNumber = 1, SortType = RunSortFields.UpdatedDate })
                .Runs.Select(x => x.Name).Where(x => x.EndsWith("edRun") || x == "BusyRun").OrderBy(x => x).ToArray();
            Assert.Equal(new[] { "EndedRun" }, names(RunStatusFilters.RunsEnded));
            Assert.Equal(new[] { "EndedRun", "ScannedRun" }, names(RunStatusFilters.Scans));
        }

        [Fact]
        public void RunsOfTheChosenDaysAreListedUnderAGermanCulture()
        {
            using (new System.Transactions.TransactionScope(System.Transactions.TransactionScopeOption.Suppress))
            using (var conn = new System.Data.SqlClient.SqlConnection(m_Fixture.Server.ConnectionString))
            {
                conn.Open();
                new System.Data.SqlClient.SqlCommand("INSERT INTO Runs (UserID, Name, StatusTypeID, RunTypeID, CreatedDate, UpdatedDate) VALUES ((SELECT UserID FROM Users WHERE Name = 'TalviTo'), 'RunOfTenDecember', 102, 1, '2026-12-10 19:00:00', '2026-12-10 19:30:00')", conn).ExecuteNonQuery();
            }
            var culture = System.Threading.Thread.CurrentThread.CurrentCulture;
            // Under de-DE a date formatted with the culture reads as day first; the run updated at
            // 19:30 on 10 December must still fall in the range.
            System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
            try
            {
                // the run selection's date range: 10 to 11 December
                RunQueryResults results = m_Service.GetRunsByFilter(new RunQueryFilter { StatusFilter = RunStatusFilters.All, RecordsPerPage = 100, CurrentPageNumber = 1,
                    SortType = RunSortFields.UpdatedDate, DateFromFilter = new DateTime(2026, 12, 10), DateToFilter = new DateTime(2026, 12, 11) });
                Assert.True(results != null, m_Service.GetError());
                Assert.Contains("RunOfTenDecember", results.Runs.Select(x => x.Name));
            }
            finally { System.Threading.Thread.CurrentThread.CurrentCulture = culture; }
        }

        [Fact]
        public void FreshDatabaseHoldsTheDefaultAssayOfTheSettingsForANewRun()
        {
            string err = null;
            // ReadSettings reads the Gen3.xml that the fixture wrote.
            string assay = TalviTo.Gen3.Core.SystemConfiguration.ReadSettings(ref err).UploadRLFInfo.DefaultAssay;
            Assert.Contains(assay, Array.ConvertAll(m_Service.GetAssays(AssayFilterType.All), a => a.Name));
        }

        [Fact]
        public void AnOpenTransactionThatOnlyReadBlocksNoWriteAndAPooledConnectionsResetEndsWhatItLeftOpen()
        {
            using (new System.Transactions.TransactionScope(System.Transactions.TransactionScopeOption.Suppress))
            {
                // Not in a using block: it stays open across the service call and is closed by
                // hand below.
                var conn = new System.Data.SqlClient.SqlConnection(m_Fixture.Server.ConnectionString);
                conn.Open();
                var tran = conn.BeginTransaction();
                // the dashboard's run list read in a transaction left open
                new System.Data.SqlClient.SqlCommand("SELECT COUNT(*) FROM Runs", conn, tran).ExecuteScalar();
                var watch = System.Diagnostics.Stopwatch.StartNew();
                Assert.True(m_Service.AddUserAccount(new UserAccount { Name = "gina", Password = "pw", RoleInfo = new Role { Name = "General" } }) != null, m_Service.GetError());
                // The service's write must not wait on the open read transaction; 10 seconds marks
                // it as blocked.
                Assert.True(watch.Elapsed.TotalSeconds < 10);

                // a write left open, its connection closed to the pool and handed out again
                new System.Data.SqlClient.SqlCommand("UPDATE Users SET DisplayName = 'left' WHERE Name = 'gina'", conn, tran).ExecuteNonQuery();
                // Closing returns the connection to the pool with its transaction still open; the
                // pool's reset on reuse rolls it back, so DisplayName is still NULL.
                conn.Close();
                using (var again = new System.Data.SqlClient.SqlConnection(m_Fixture.Server.ConnectionString))
                {
                    again.Open();
                    Assert.Equal(DBNull.Value, new System.Data.SqlClient.SqlCommand("SELECT DisplayName FROM Users WHERE Name = 'gina'", again).ExecuteScalar());
                }
                // The rolled-back update leaves no lock behind, so the service's own update of
                // that row goes through.
                Assert.True(m_Service.UpdateUserAccount(m_Service.GetUserAccount("gina")) != null, m_Service.GetError());
            }
        }

        [Fact]
        public void GuiStartFindsTheBottleMonitorsOfAFreshDatabase()
        {
            // GuiClientControl.InitializeTimers: the reagent life of the instrument named as this machine (the seeded one here)
            string host = System.Net.Dns.GetHostName();
            Action<string, string> rename = (from, to) =>
            {
                using (new System.Transactions.TransactionScope(System.Transactions.TransactionScopeOption.Suppress))
                using (var conn = new System.Data.SqlClient.SqlConnection(m_Fixture.Server.ConnectionString))
                {
                    conn.Open();
                    new System.Data.SqlClient.SqlCommand("UPDATE Instruments SET Name = '" + to + "' WHERE Name = '" + from + "'", conn).ExecuteNonQuery();
                }
            };
            var dp = m_Fixture.Client;
            // The seeded instrument is renamed to this machine's name, as the lookup goes by host
            // name.
            rename("Gen3", host);
            try
            {
                Assert.True(dp.AdjustReagentLifeTime(BottleClassType.Immobilization), dp.Error);
                // and the bottles Monitor Bottles, Empty Waste and Change Reagents look up
                var bottles = dp.GetBottleMonitors(BottleClassType.All);
                Assert.True(bottles != null, dp.Error);
                Assert.Equal(new[] { BottleClassType.Waste, BottleClassType.Cleaning, BottleClassType.Elution, BottleClassType.Immobilization, BottleClassType.CYCLECLEANING },
                    bottles.Select(b => b.BottleTypeInfo.Type).OrderBy(t => t).ToArray());
            }
            finally { rename(host, "Gen3"); }
        }

        [Fact]
        public void FreshDatabaseRunsAsTheQuickStartUserAndHasAVersionForTheUpdater()
        {
            // RunDetailsWindow's Next creates the run as the system's default user while user management is off
            var dp = m_Fixture.Client;
            var info = dp.GetSystemInformation();
            Assert.True(info != null, dp.Error);
            string err = "";
            Assert.Equal(TalviTo.Gen3.Core.SystemConfiguration.ReadSettings(ref err).InstrumentGuiInfo.QuickStartInfo.User, info.UserInfo.Name);
            // the updater's Management reads it as a System.Version
            Assert.Equal(new Version(1, 0, 0, 0), new Version(info.SoftwareVersion));
        }

        [Fact]
        public void ScanTypesReadBackCarryTheirNames()
        {
            // the review and run complete screens show a sample's ScanInfo.Name as its scan mode
            var dp = m_Fixture.Client;
            // Ordered by ID, so the expected names follow the seeded IDs.
            Assert.Equal(new[] { "Standard", "Smart", "Fast" }, dp.GetScanTypes().OrderBy(s => s.ID).Select(s => s.Name));
        }

        [Fact]
        public void ReportsForACardWithNoRunAreRefused()
        {
            var rc = new TalviTo.Gen3.RC.ReportController();
            Assert.False(rc.CreateReports("NO-SUCH-CARD", "1"));
            // Only the start of the message is checked.
            Assert.StartsWith("Run with card barcode NO-SUCH-CARD does n", rc.Error);
        }

        [Fact]
        public void SampleWithoutAttributesOrCodeSetStillGetsItsReportAttributes()
        {
            // the report's attributes of a sample that holds no assay attributes and no code set
            var provider = new TalviTo.Gen3.RC.SampleAttributesProvider(m_Fixture.Client, new TalviTo.Gen3.Core.Logger());
            // The sample carries only a name: no assay attributes and no code set.
            var attributes = provider.GetSampleAttributes("C1", new Run("run1"), new Sample { Name = "S1" });
            Assert.True(attributes != null, provider.Error);
            Assert.Equal("S1", attributes.Single(a => a.AttributeInfo.Name == "Sample ID").Value);
            Assert.Equal("", attributes.Single(a => a.AttributeInfo.Name == "CodeSet").Value);
        }
    }
}
