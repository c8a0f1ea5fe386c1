using System;
using System.IO;
using System.Linq;
using WebAppModern.Admin;
using Xunit;

namespace Program.Tests
{
    // The download-logs job of the web app: SystemLog finds the logs under C:\TalviTo (a folder of that name
    // in the working directory here) and copies them into the zip folder.
    public class WebAppModernTests
    {
        static string MakeLog(string folder, string name, DateTime written)
        {
            Directory.CreateDirectory(folder);
            string path = Path.Combine(folder, name);
            File.WriteAllText(path, name);
            File.SetLastWriteTime(path, written);
            return path;
        }

        [Fact]
        public void GetLogsTakesTheNewestFileOfEachFolderOrThoseInTheDateRange()
        {
            string accession = "WebTest" + Guid.NewGuid().ToString("N");
            string folder = Path.Combine(@"C:\TalviTo", "Gen3", "LogData", "ProcessLogs", accession);
            try
            {
                MakeLog(folder, "old.log", new DateTime(2020, 1, 5, 10, 0, 0));
                MakeLog(folder, "new.log", new DateTime(2020, 3, 1, 23, 0, 0));

                var mine = SystemLog.GetLogs(true, null, null).Where(l => l.FullFolderPath.EndsWith(accession)).ToList();
                Assert.Equal("new.log", Assert.Single(mine).FileName);
                Assert.Equal(Path.Combine("Gen3", "LogData", "ProcessLogs", accession), mine[0].FolderName);

                mine = SystemLog.GetLogs(false, new DateTime(2020, 1, 1), new DateTime(2020, 1, 5))
                    .Where(l => l.FullFolderPath.EndsWith(accession)).ToList();
                Assert.Equal("old.log", Assert.Single(mine).FileName);
                Assert.Equal(2, SystemLog.GetLogs(false, null, null).Count(l => l.FullFolderPath.EndsWith(accession)));
            }
            finally { Directory.Delete(folder, true); }
        }

        [Fact]
        public void CopyToPutsTheLogUnderTheDestinationInPlaceOfTheSourceRoot()
        {
            string root = Path.Combine(Path.GetTempPath(), "WebTest" + Guid.NewGuid().ToString("N"));
            try
            {
                string source = Path.Combine(root, "src", "nCounter", "LogData");
                MakeLog(source, "run.log", DateTime.Now);
                var log = new SystemLog { FullFolderPath = source, FileName = "run.log" };

                string copied = log.CopyTo(Path.Combine(root, "zip"), Path.Combine(root, "src"), "");

                Assert.Equal(Path.Combine(root, "zip", "nCounter", "LogData", "run.log"), copied);
                Assert.Equal("run.log", File.ReadAllText(copied));
            }
            finally { Directory.Delete(root, true); }
        }
    }

    // The login and dashboard jobs of the web app: UserList.Login signs in through the database service
    // (hosted here on net.tcp against the SQL Server stand-in, reached through ServiceLocator and Gen3.xml).
    [Collection("DeviceConfig")]
    public class WebAppModernLoginTests
    {

        internal static void NewRequest()
        {
            System.Web.HttpContext.Current = new System.Web.HttpContext(new System.Web.HttpRequest("", "http://127.0.0.1/Login.aspx", ""),
                new System.Web.HttpResponse(new StringWriter()));
            System.Web.SessionState.SessionStateUtility.AddHttpSessionStateToContext(System.Web.HttpContext.Current,
                new System.Web.SessionState.HttpSessionStateContainer("s", new System.Web.SessionState.SessionStateItemCollection(),
                    new System.Web.HttpStaticObjectsCollection(), 20, true, System.Web.HttpCookieMode.UseCookies,
                    System.Web.SessionState.SessionStateMode.InProc, false));
        }

        [Fact]
        public void LoginSignsTheUserIntoTheSessionAndRefusesAWrongPassword()
        {
            // in a domain of its own: a web request's runtime takes over the process's settings (ConfigurationManager),
            // and the settings the clients cache name this test's own service
            var setup = new AppDomainSetup { ApplicationBase = AppDomain.CurrentDomain.BaseDirectory,
                ConfigurationFile = AppDomain.CurrentDomain.SetupInformation.ConfigurationFile };
            // (not unloaded: Mono aborts the run when a domain that held WCF channels is unloaded)
            AppDomain.CreateDomain("WebAppModern", null, setup).DoCallBack(SignInTwice);
        }

        static void SignInTwice()
        {
            // xunit's assert exceptions don't cross domains: handed back as text
            try { using (var fixture = new DatabaseServiceFixture()) { SignInTwiceThroughTheService(); ListRunsForDataDownload(fixture); } }
            catch (Exception e) { throw new Exception(e.ToString()); }
        }

        static void SignInTwiceThroughTheService()
        {
            // connected first: Gen3.xml is read through the exe's settings, which the web request's runtime replaces
            Assert.NotNull(WebAppModern.ServiceLocator.Instance.Database.AddUserAccount(new TalviTo.Gen3.Services.SampleTrackingMgr.UserAccount
                { Name = "webbob", Password = "pw1", RoleInfo = new TalviTo.Gen3.Services.SampleTrackingMgr.Role { Name = "Administrator" } }));
            string err;

            NewRequest();
            WebAppModern.UserList.SelectedUser = WebAppModern.UserList.LoadSingleStatic("webbob");
            WebAppModern.UserList.SelectedUser.Password = "wrong";
            Assert.False(WebAppModern.UserList.Login(null, out err));
            Assert.Equal(WebAppModern.UserList.INVALID_CREDENTIALS, err);
            Assert.Null(WebAppModern.UserSession.Current.User);

            WebAppModern.UserList.SelectedUser.Password = "pw1";
            // signed in, Login redirects to Default.aspx: Response.Redirect needs the web host's settings, absent here
            Assert.Throws<NullReferenceException>(() => WebAppModern.UserList.Login(null, out err));
            Assert.Equal("webbob", WebAppModern.UserSession.Current.User.Name);
            Assert.True(WebAppModern.UserSession.Current.Permissions.Administor);
        }

        // the data download page's list: with no status chosen (Any) the finished runs only, each read with its run status
        static void ListRunsForDataDownload(DatabaseServiceFixture fixture)
        {
            using (new System.Transactions.TransactionScope(System.Transactions.TransactionScopeOption.Suppress))
            using (var conn = new System.Data.SqlClient.SqlConnection(fixture.Server.ConnectionString))
            {
                conn.Open();
                foreach (string run in new[] { "'RunDone', 102", "'RunBusy', 301" })
                    Assert.Equal(1, new System.Data.SqlClient.SqlCommand("INSERT INTO Runs (UserID, Name, StatusTypeID, RunTypeID, CreatedDate, UpdatedDate) VALUES ((SELECT UserID FROM Users WHERE Name = 'webbob'), " + run + ", 1, '2026-12-10 19:00:00', '2026-12-10 19:30:00')", conn).ExecuteNonQuery());
            }
            var runs = WebAppModern.RunList.RunListDataDownload("", new DateTime(), new DateTime(), 1, TalviTo.Gen3.Database.RunStatusFilters.Any, 0, 20, "", true);
            Assert.Equal("RunDone", Assert.Single(runs.Runs).Name);
            Assert.Equal(TalviTo.Gen3.Database.ParentStatusEnum.COMPLETE, runs.Runs[0].ParentStatus);
            Assert.NotEqual(TalviTo.Gen3.Database.ParentStatusEnum.IN_PROGRESS, WebAppModern.RunList.LoadRun("RunDone").ParentStatus);
        }

        [Fact]
        public void DashboardRefreshesAtATenthOfTheRunTimeButNotOftenerThanEveryFifteenSeconds()
        {
            var start = new DateTime(2020, 1, 1, 10, 0, 0);
            Assert.Equal(36000, WebAppModern.RunStatus.CalculateInterval(start, start.AddHours(1)));
            Assert.Equal(15000, WebAppModern.RunStatus.CalculateInterval(start, start.AddMinutes(10)));
            Assert.Equal(15000, WebAppModern.RunStatus.CalculateInterval(null, start));
        }
    }

    // RunQueue deletes a run only when it is not in progress: the run's ParentStatus, derived from its status as the
    // paged run query's CASE WHEN does. The backup page's backup and restore, and the SSL page's job: the site's http
    // binding taken off and put back in IIS.
    public class WebAppModernRunAndSiteTests
    {
        static TalviTo.Gen3.Database.Run RunOfStatus(string status)
        {
            var table = new System.Data.DataTable();
            foreach (string col in Enum.GetNames(typeof(TalviTo.Gen3.Database.SchemaTableRuns)).Concat(new[] { "Status", "Desc", "User", "RunType", "RunTypeDesc" }))
                table.Columns.Add(col);
            var row = table.Rows.Add();
            row["Status"] = status;
            using (var reader = table.CreateDataReader())
            {
                reader.Read();
                return TalviTo.Gen3.Database.SQLEditor.MapRecordToRun(reader);
            }
        }

        [Fact]
        public void ARunReadsInProgressOnlyWhileItsStatusIsAProcessingOne()
        {
            Assert.Equal(TalviTo.Gen3.Database.ParentStatusEnum.IN_PROGRESS, RunOfStatus("ScanProcessing").ParentStatus);
            Assert.Equal(TalviTo.Gen3.Database.ParentStatusEnum.COMPLETE, RunOfStatus("RunComplete").ParentStatus);
            Assert.Equal(TalviTo.Gen3.Database.ParentStatusEnum.ERROR, RunOfStatus("ScanError").ParentStatus);
            Assert.Equal(TalviTo.Gen3.Database.ParentStatusEnum.CREATED, RunOfStatus("RunRegistered").ParentStatus);
        }

        [Fact]
        public void BackupZipsTheManifestFoldersAndRestorePutsThemBack()
        {
            string root = Path.Combine(Path.GetTempPath(), "WebTest" + Guid.NewGuid().ToString("N"));
            try
            {
                string logs = Path.Combine(root, "logs"), manifest = Path.Combine(root, "manifest.xml");
                Directory.CreateDirectory(logs);
                File.WriteAllText(Path.Combine(logs, "a.log"), "one");
                File.WriteAllText(manifest, "<ArchiveManifest><ArchiveDirectory><Default>" + logs + "</Default><Classification>Logs</Classification></ArchiveDirectory></ArchiveManifest>");
                var instrument = TalviTo.Utility.SettingsHelper.Instrument.GetInstrument();

                string zip = TalviTo.Utility.ArchiveRestoreHelper.createArchive(manifest, instrument, Path.Combine(root, "work"));
                File.WriteAllText(Path.Combine(logs, "a.log"), "two");
                Assert.Equal("Restore Successful: 1 files", TalviTo.Utility.ArchiveRestoreHelper.restoreArchive(manifest, instrument, Path.Combine(root, "work"), zip, true, true, true));
                Assert.Equal("one", File.ReadAllText(Path.Combine(logs, "a.log")));
                Assert.Equal("Manifest File does not exist", TalviTo.Utility.ArchiveRestoreHelper.createArchive(Path.Combine(root, "none.xml"), instrument, Path.Combine(root, "work")));
            }
            finally { Directory.Delete(root, true); }
        }

        [Fact]
        public void SslTakesTheHttpBindingOffTheSiteAndPutsItBack()
        {
            var ssl = new WebAppModern.SSL();
            ssl.RemoveBinding("http");
            Assert.Empty(ssl.OpenSite(new Microsoft.Web.Administration.ServerManager()).Bindings);

            ssl.AddUnsecureBinding();
            Assert.Equal("http", Assert.Single(ssl.OpenSite(new Microsoft.Web.Administration.ServerManager()).Bindings).Protocol);
            Assert.Throws<Exception>(() => ssl.OpenSite(null));
        }
    }
}

namespace Program.Tests
{
    // The run definition page: a run ID (and a sample's name or comment) may hold no character that splits the
    // e-mail lists or the file names the run's data goes under.
    public class WebAppModernCreateRunSetTests
    {
        // the page's own check of a run ID, on a page not started (a started System.Web page takes over the
        // configuration the other tests read)
        static bool RunIDValid(string value)
        {
            var page = System.Runtime.Serialization.FormatterServices.GetUninitializedObject(typeof(WebAppModern.CreateRunSet));
            var args = new System.Web.UI.WebControls.ServerValidateEventArgs(value, true);
            typeof(WebAppModern.CreateRunSet).GetMethod("valRunIDChars_ServerValidate", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)
                .Invoke(page, new object[] { null, args });
            return args.IsValid;
        }

        [Fact]
        public void ARunIDWithAListOrPathCharacterIsRefused()
        {
            Assert.True(RunIDValid("Run 12-A.1"));
            Assert.True(RunIDValid(""));
            foreach (var id in new[] { "Run;12", "Run_12", "a/b", "a\\b", "a,b", "x:y", "x\"y" })
                Assert.False(RunIDValid(id), id);
        }
    }
}
