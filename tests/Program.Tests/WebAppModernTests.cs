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

        static void NewRequest()
        {
            System.Web.HttpContext.Current = new System.Web.HttpContext(new System.Web.HttpRequest("", "http://127.0.0.1/Login.aspx", ""),
                new System.Web.HttpResponse(new StringWriter()));
            System.Web.SessionState.SessionStateUtility.AddHttpSessionStateToContext(System.Web.HttpContext.Current,
                new System.Web.SessionState.HttpSessionStateContainer("s", new System.Web.SessionState.SessionStateItemCollection(),
                    new System.Web.HttpStaticObjectsCollection(), 20, true, System.Web.HttpCookieMode.UseCookies,
                    System.Web.SessionState.SessionStateMode.InProc, false));
        }

        [Fact]
        public void FirstAdministratorSetsAPasswordAndLoginSignsUsersIntoTheSessionRefusingAWrongPassword()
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
            try { using (var fixture = new DatabaseServiceFixture()) { ResetAdminPasswordAndSignIn(); SignInTwiceThroughTheService(); ListRunsForDataDownload(fixture); } }
            catch (Exception e) { throw new Exception(e.ToString()); }
        }

        // the first administrator (seeded with a blank password) sets one on the ResetAdminPassword page and signs in
        static void ResetAdminPasswordAndSignIn()
        {
            // on the fresh database; first called before the request: the web request's runtime replaces the settings the client reads
            Assert.True(WebAppModern.UserList.AdminPasswordIsBlank());
            NewRequest();
            // ResetAdminPassword.ResetButton_Click
            var acc = WebAppModern.UserList.LoadSingleStatic("administrator");
            acc.Password = "adm1n";
            WebAppModern.UserList.SelectedUser = acc;
            WebAppModern.UserList.UpdateUser();
            string err;
            // signed in, Login checks the destination's access level: UrlAccessManager maps its file through the web host, absent here
            Assert.Throws<ArgumentNullException>(() => WebAppModern.UserList.Login("Admin/AdminManageUsers.aspx", out err));
            Assert.Equal("Administrator", WebAppModern.UserSession.Current.User.Name);
            Assert.False(WebAppModern.UserList.AdminPasswordIsBlank());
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
        public void TheDataServiceIsReachedOnceItIsUpAfterAFailedFirstTry()
        {
            var setup = new AppDomainSetup { ApplicationBase = AppDomain.CurrentDomain.BaseDirectory,
                ConfigurationFile = AppDomain.CurrentDomain.SetupInformation.ConfigurationFile };
            AppDomain.CreateDomain("WebAppModernRetry", null, setup).DoCallBack(ConnectAfterAFailedTry);
        }

        static void ConnectAfterAFailedTry()
        {
            try
            {
                // no service (nor its settings) yet: the first try fails, the next one, with the service up, connects
                Assert.Throws<Exception>(() => WebAppModern.ServiceLocator.Instance.Database);
                using (new DatabaseServiceFixture())
                    Assert.NotNull(WebAppModern.ServiceLocator.Instance.Database.GetUserAccount("administrator"));
            }
            catch (Exception e) { throw new Exception(e.ToString()); }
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

    // HKLM\SOFTWARE\TalviTo, which the installation writes on an instrument and the backup saves
    // (SettingsHelper.saveRegistry): made where it is missing, and removed again
    sealed class InstalledRegistryKey : IDisposable
    {
        const string Key = @"SOFTWARE\TalviTo";
        readonly bool m_Made;
        public InstalledRegistryKey()
        {
            using (var key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(Key)) m_Made = key == null;
            if (m_Made) Microsoft.Win32.Registry.LocalMachine.CreateSubKey(Key).Close();
        }
        public void Dispose() { if (m_Made) Microsoft.Win32.Registry.LocalMachine.DeleteSubKeyTree(Key); }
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
            using (new InstalledRegistryKey())
            try
            {
                // two folders of one name: each keeps its own files
                string logs = Path.Combine(root, "logs"), other = Path.Combine(root, "other", "logs"), manifest = Path.Combine(root, "manifest.xml");
                Directory.CreateDirectory(logs);
                Directory.CreateDirectory(other);
                File.WriteAllText(Path.Combine(logs, "a.log"), "one");
                File.WriteAllText(Path.Combine(other, "a.log"), "other");
                File.WriteAllText(manifest, "<ArchiveManifest><ArchiveDirectory><Default>" + logs + "</Default><Classification>Logs</Classification></ArchiveDirectory>"
                    + "<ArchiveDirectory><Default>" + other + "</Default><Classification>Logs</Classification></ArchiveDirectory></ArchiveManifest>");
                var instrument = TalviTo.Utility.SettingsHelper.Instrument.GetInstrument();

                string zip = TalviTo.Utility.ArchiveRestoreHelper.createArchive(manifest, instrument, Path.Combine(root, "work"));
                File.WriteAllText(Path.Combine(logs, "a.log"), "two");
                Assert.Equal("Restore Successful: 2 files", TalviTo.Utility.ArchiveRestoreHelper.restoreArchive(manifest, instrument, Path.Combine(root, "work"), zip, true, true, true));
                Assert.Equal("one", File.ReadAllText(Path.Combine(logs, "a.log")));
                Assert.Equal("other", File.ReadAllText(Path.Combine(other, "a.log")));
                Assert.Equal("Manifest File does not exist", TalviTo.Utility.ArchiveRestoreHelper.createArchive(Path.Combine(root, "none.xml"), instrument, Path.Combine(root, "work")));
            }
            finally { Directory.Delete(root, true); }
        }

        [Fact]
        public void RestorePutsBackTheFilesOfAFolderNamedByAWindowsPath()
        {
            // the manifest's Windows path: one folder name in the working folder here
            string folder = @"C:\TalviTo\WebTest" + Guid.NewGuid().ToString("N") + @"\Data", manifest = folder + ".xml", work = folder + "Work";
            using (new InstalledRegistryKey())
            try
            {
                Directory.CreateDirectory(folder);
                File.WriteAllText(Path.Combine(folder, "a.rcc"), "one");
                File.WriteAllText(manifest, "<ArchiveManifest><ArchiveDirectory><Default>" + folder + "</Default><Classification>Data</Classification></ArchiveDirectory></ArchiveManifest>");
                var instrument = TalviTo.Utility.SettingsHelper.Instrument.GetInstrument();

                string zip = TalviTo.Utility.ArchiveRestoreHelper.createArchive(manifest, instrument, work);
                File.Delete(Path.Combine(folder, "a.rcc"));
                Assert.Equal("Restore Successful: 1 files", TalviTo.Utility.ArchiveRestoreHelper.restoreArchive(manifest, instrument, work, zip, true, true, true));
                Assert.Equal("one", File.ReadAllText(Path.Combine(folder, "a.rcc")));
            }
            finally
            {
                Directory.Delete(folder, true);
                File.Delete(manifest);
                if (Directory.Exists(work)) Directory.Delete(work, true);
                File.Delete(work + ".zip");
            }
        }

        [Fact]
        public void SavedSettingsGiveBackAShareOnRestoreAndRepair()
        {
            string root = Path.Combine(Path.GetTempPath(), "WebTest" + Guid.NewGuid().ToString("N"));
            string node = @"SOFTWARE\TalviTo\WebTest" + Guid.NewGuid().ToString("N"), group = "[HKEY_LOCAL_MACHINE\\" + node + "]\r\n";
            string saved = Path.Combine(root, "registry.txt"), filter = Path.Combine(root, "filter.txt"), settings = Path.Combine(root, "settings.txt");
            Directory.CreateDirectory(root);
            using (new InstalledRegistryKey())
            try
            {
                using (var key = Microsoft.Win32.Registry.LocalMachine.CreateSubKey(node))
                {
                    key.SetValue("Share", @"\\server\share");
                    key.SetValue("Logs", @"\\server\logs");
                }
                WebAppModern.SettingsHelper.saveRegistry(saved, WebAppModern.SettingsHelper.Instrument.GetDefault());
                Microsoft.Win32.Registry.LocalMachine.DeleteSubKeyTree(node);
                File.WriteAllText(filter, group + "\"Share\"=\r\n\"Logs\"=\r\n");
                WebAppModern.SettingsHelper.restoreRegistry(saved, filter);
                using (var key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(node))
                    Assert.Equal(@"\\server\share", key.GetValue("Share"));

                // a settings file repaired from the saved values (one value wrong, one missing) checks out afterwards
                File.WriteAllText(settings, group + "\"Share\"=\"old\"\r\n");
                WebAppModern.SettingsHelper.checkAllSettings(saved, settings, filter, true);
                Assert.Equal("", WebAppModern.SettingsHelper.checkAllSettings(saved, settings, filter, false));
            }
            finally
            {
                Microsoft.Win32.Registry.LocalMachine.DeleteSubKeyTree(node, false);
                Directory.Delete(root, true);
            }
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

namespace Program.Tests
{
    // The date and time page's date as it is saved, whatever the server's culture, and the dashboard's lane bars of a
    // run in post hybridization (pages not started, as the run definition page's check above).
    public class WebAppModernDateAndStatusTests
    {
        const System.Reflection.BindingFlags Own = System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic;

        // the page's boxes: month, day, year, hour, minute, AM/PM
        static DateTime ChangedDate(string culture, params string[] boxes)
        {
            var page = System.Runtime.Serialization.FormatterServices.GetUninitializedObject(typeof(AdminDateTime));
            string[] ids = { "MonthTxt", "DayTxt", "YearTxt", "HourTxt", "MinuteTxt", "AmPmTxt" };
            for (int i = 0; i < ids.Length; i++)
            {
                var box = i < 5 ? (System.Web.UI.WebControls.TextBox)new Telerik.Web.UI.RadNumericTextBox() : new Telerik.Web.UI.RadTextBox();
                box.Text = boxes[i];
                typeof(AdminDateTime).GetField(ids[i], Own).SetValue(page, box);
            }
            var was = System.Threading.Thread.CurrentThread.CurrentCulture;
            System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo(culture);
            try { return (DateTime)typeof(AdminDateTime).GetMethod("GetChangedDate", Own).Invoke(page, null); }
            finally { System.Threading.Thread.CurrentThread.CurrentCulture = was; }
        }

        [Fact]
        public void TheDateAndTimePageSavesTheMonthAndDayTypedOnADayFirstServer()
        {
            foreach (string culture in new[] { "en-US", "en-GB", "de-DE" })
                Assert.Equal(new DateTime(2026, 3, 4, 22, 15, 0), ChangedDate(culture, "03", "04", "2026", "10", "15", "PM"));
        }

        [Fact]
        public void LaneBarsOfARunInPostHybridizationShowThePostHybPercent()
        {
            var run = new TalviTo.Gen3.Database.Run { Status = TalviTo.Gen3.Database.StatusClassType.PostHybProcessing,
                SampleList = new[] { 1, 7 }.Select(lane => new TalviTo.Gen3.Database.Sample { LaneID = lane }).ToArray() };
            var status = new WebAppModern.RunStatus { Percent = 30, PostHybPercent = 50, MaxPostHybPercent = 60 };
            typeof(WebAppModern.RunStatus).GetMethod("setSamples", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic).Invoke(null, new object[] { run, status });
            // half of each lane's bar: 285 px for lanes 1 to 6, 263 px for 7 to 12
            Assert.Equal("143px", status.SampleWidths[0]);
            Assert.Equal("132px", status.SampleWidths[6]);
        }
    }
}

namespace Program.Tests
{
    // The site's views as Mono's ASP.NET compiles and builds them: a copy of the site folder (views, Web.config, bin,
    // this assembly added to its bin) hosted in an application domain of its own (ApplicationHost); a view's content is
    // built into its page as its master would place it, the master's selected run set by the test. (A class of its own:
    // the site's domain loads it without the test framework.)
    public class WebAppModernSiteHost : MarshalByRefObject
    {
        const System.Reflection.BindingFlags Own = System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic;

        static System.Web.UI.Page Content(string view, TalviTo.Gen3.Database.Run run)
        {
            var context = System.Web.HttpContext.Current = new System.Web.HttpContext(new System.Web.Hosting.SimpleWorkerRequest("Default.aspx", "", new StringWriter()));
            var page = (System.Web.UI.Page)Activator.CreateInstance(System.Web.Compilation.BuildManager.GetCompiledType(view));
            typeof(System.Web.UI.Page).GetField("_context", Own).SetValue(page, context);
            typeof(System.Web.UI.Page).GetField("_request", Own).SetValue(page, context.Request);
            typeof(System.Web.UI.Page).GetMethod("FrameworkInitialize", Own).Invoke(page, null);
            typeof(System.Web.UI.Page).GetField("masterPage", Own).SetValue(page, new WebAppModern.SiteMaster { SelectedRun = run });
            var templates = (System.Collections.IDictionary)typeof(System.Web.UI.Page).GetField("contentTemplates", Own).GetValue(page);
            page.Controls.Clear();
            var content = new System.Web.UI.WebControls.PlaceHolder();
            page.Controls.Add(content);
            ((System.Web.UI.ITemplate)templates["MainContent"]).InstantiateIn(content);
            return page;
        }

        public string BaseOf(string view) { return System.Web.Compilation.BuildManager.GetCompiledType(view).BaseType.FullName; }

        static System.Web.UI.Page Filled(string view, string[] boxes)
        {
            var page = Content(view, null);
            for (int i = 0; i < boxes.Length; i += 2)
                ((System.Web.UI.WebControls.TextBox)page.FindControl(boxes[i])).Text = boxes[i + 1];
            return page;
        }

        static System.Collections.Generic.IEnumerable<System.Web.UI.WebControls.BaseValidator> Validators(System.Web.UI.Control c)
        {
            return c.Controls.Cast<System.Web.UI.Control>().SelectMany(Validators).Concat(new[] { c as System.Web.UI.WebControls.BaseValidator }.Where(v => v != null));
        }

        // the validators of the view that refuse the boxes' values (given as id, value, id, value ...)
        public string Refused(string view, string[] boxes, string[] validators)
        {
            var page = Filled(view, boxes);
            return string.Join(" ", validators.Select(id => (System.Web.UI.WebControls.BaseValidator)page.FindControl(id))
                .Where(v => { v.Validate(); return !v.IsValid; }).Select(v => v.ID));
        }

        // the messages of all the view's validators that refuse the boxes' values, as the page's own validation runs them
        public string Messages(string view, string[] boxes)
        {
            return string.Join("|", Validators(Filled(view, boxes)).Where(v => { v.Validate(); return !v.IsValid; }).Select(v => v.ErrorMessage));
        }

        public string Placeholders(string view)
        {
            return string.Join(" ", Validators(Content(view, null)).Where(v => v.ErrorMessage == v.ID).Select(v => v.ID));
        }

        // the view's content (or a part of it) as the browser gets it, then the client IDs of the controls named
        public string[] Rendered(string view, string part, params string[] ids)
        {
            var page = Content(view, null);
            var html = new StringWriter();
            (part == null ? page.Controls[0] : page.FindControl(part)).RenderControl(new System.Web.UI.HtmlTextWriter(html));
            return new[] { html.ToString() }.Concat(ids.Select(id => page.FindControl(id).ClientID)).ToArray();
        }

        // a request of a user of its own (a session of its own)
        static System.Web.HttpContext User()
        {
            var context = System.Web.HttpContext.Current = new System.Web.HttpContext(new System.Web.Hosting.SimpleWorkerRequest("Default.aspx", "", new StringWriter()));
            System.Web.SessionState.SessionStateUtility.AddHttpSessionStateToContext(context, new System.Web.SessionState.HttpSessionStateContainer(Guid.NewGuid().ToString(),
                new System.Web.SessionState.SessionStateItemCollection(), new System.Web.HttpStaticObjectsCollection(), 20, true, System.Web.HttpCookieMode.UseCookies,
                System.Web.SessionState.SessionStateMode.InProc, false));
            return context;
        }

        // the network page's change, called by a signed-in user who is no administrator while user logons are required
        // (no service runs here: a change that went on would throw)
        public void ChangeNetworkAsAUserWhoIsNoAdministrator()
        {
            string settings = System.Configuration.ConfigurationManager.AppSettings["ConfigurationPath"] + "\\Gen3.xml", shipped = File.ReadAllText(settings);
            File.WriteAllText(settings, shipped.Replace("UserManagementEnabled=\"false\"", "UserManagementEnabled=\"true\""));
            try
            {
                User();
                WebAppModern.Admin.AdminNetwork.ChangeIPSettings("False", "10.0.0.5", "10.0.0.1", "255.255.255.0", "10.0.0.1", "");
            }
            finally { File.WriteAllText(settings, shipped); }
        }

        // a user's error (as Application_Error keeps it), then the error page as another user and as that user opens it
        public string[] ErrorPages(string error)
        {
            Func<System.Web.HttpContext, string> errorPage = context =>
            {
                System.Web.HttpContext.Current = context;
                var page = (System.Web.UI.Page)Activator.CreateInstance(System.Web.Compilation.BuildManager.GetCompiledType("~/ErrorPage.aspx"));
                typeof(System.Web.UI.Page).GetField("_context", Own).SetValue(page, context);
                typeof(System.Web.UI.Page).GetField("_request", Own).SetValue(page, context.Request);
                typeof(System.Web.UI.Page).GetMethod("FrameworkInitialize", Own).Invoke(page, null);
                typeof(WebAppModern.ErrorPage).GetMethod("Page_Load", Own).Invoke(page, new object[] { null, null });
                return ((System.Web.UI.WebControls.Literal)page.FindControl("litError")).Text;
            };
            var first = User();
            first.AddError(new Exception(error));
            WebAppModern.Global.RedirectASPError();
            return new[] { errorPage(User()), errorPage(first) };
        }

        public string[] AdminPages() { return Directory.GetFiles(Path.Combine(System.Web.HttpRuntime.AppDomainAppPath, "Admin"), "*.aspx").Select(Path.GetFileName).ToArray(); }

        public string Choices(string view, string list)
        {
            return string.Join(",", ((System.Web.UI.WebControls.ListControl)Content(view, null).FindControl(list)).Items
                .Cast<System.Web.UI.WebControls.ListItem>().Select(i => i.Value + "=" + i.Text));
        }

        // the grids' rows, bound through the view's data sources, for a run with no samples
        public string RunProfileRows()
        {
            var page = Content("~/RunProfile.aspx", new TalviTo.Gen3.Database.Run());
            return string.Join(",", new[] { "grdSampleData", "grdCodesets" }.Select(id =>
            {
                var grid = (Telerik.Web.UI.RadGrid)page.FindControl(id);
                grid.DataBind();
                return grid.Rows.Count.ToString();
            }));
        }

        // a run with a sample of an RLF: the run through view state as the master keeps it, then its samples' RLFs
        // as the list shows them, and the page's check of a run ID against the quick start prefix
        public string NewRun(string runID)
        {
            var run = new TalviTo.Gen3.Database.Run { SampleList = Enumerable.Range(1, 2).Select(lane => new TalviTo.Gen3.Database.Sample { LaneID = lane }).ToArray() };
            run.SampleList[0].Name = "S1";
            run.SampleList[0].CodeSetInfo = new TalviTo.Gen3.Database.CodeSet { ID = 7, Name = "PanelA" };
            var formatter = new System.Web.UI.ObjectStateFormatter();
            run = (TalviTo.Gen3.Database.Run)formatter.Deserialize(formatter.Serialize(run));
            var page = Content("~/CreateEditRun.aspx", run);
            var list = (Telerik.Web.UI.RadListView)page.FindControl("lvSamplesT");
            list.DataBind();
            var args = new System.Web.UI.WebControls.ServerValidateEventArgs(runID, true);
            page.GetType().GetMethod("valRunNameNotQuickStart_ServerValidate", Own).Invoke(page, new object[] { null, args });
            return string.Join(",", list.Items.Select(i => ((System.Web.UI.WebControls.Label)i.FindControl("lblCodeSetFile")).Text)) + " " + args.IsValid;
        }
    }

    public sealed class WebAppModernSite : IDisposable
    {
        public readonly string Folder = Path.Combine(Path.GetTempPath(), "WebAppModernSite" + Guid.NewGuid().ToString("N"));
        public readonly WebAppModernSiteHost Host;

        public WebAppModernSite()
        {
            var dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            while (!File.Exists(Path.Combine(dir.FullName, "024_Gen3Configuration", "config", "Gen3.xml"))) dir = dir.Parent;
            string site = Path.Combine(dir.FullName, "041_WebAppModern", "src", "WebAppModern");
            foreach (string file in Directory.GetFiles(site, "*", SearchOption.AllDirectories))
            {
                string copy = Path.Combine(Folder, file.Substring(site.Length + 1));
                Directory.CreateDirectory(Path.GetDirectoryName(copy));
                File.Copy(file, copy);
            }
            File.Copy(typeof(WebAppModernSite).Assembly.Location, Path.Combine(Folder, "bin", Path.GetFileName(typeof(WebAppModernSite).Assembly.Location)));
            // the settings the pages read (ReadSettings opens "ConfigurationPath\Gen3.xml", one file name here)
            File.Copy(Path.Combine(dir.FullName, "024_Gen3Configuration", "config", "Gen3.xml"), Path.Combine(Folder, "cfg") + "\\Gen3.xml");
            // (and the error page's detail shown)
            File.WriteAllText(Path.Combine(Folder, "Web.config"), File.ReadAllText(Path.Combine(Folder, "Web.config")).Replace(@"C:\TalviTo\Gen3\SystemData", Path.Combine(Folder, "cfg"))
                .Replace("</appSettings>", "<add key=\"DisplayErrorDetail\" value=\"true\" /></appSettings>"));
            // (not unloaded, as the other test domains)
            Host = (WebAppModernSiteHost)System.Web.Hosting.ApplicationHost.CreateApplicationHost(typeof(WebAppModernSiteHost), "/", Folder);
        }

        public void Dispose() { Directory.Delete(Folder, true); }
    }

    public class WebAppModernViewTests : IClassFixture<WebAppModernSite>
    {
        readonly WebAppModernSiteHost m_Host;
        public WebAppModernViewTests(WebAppModernSite site) { m_Host = site.Host; }

        [Fact]
        public void NewRunOpensTheRunDefinitionViewUnderTheNameTheCodeRedirectsTo()
        {
            Assert.Equal("WebAppModern.CreateRunSet", m_Host.BaseOf("~/CreateEditRun.aspx"));
        }

        [Fact]
        public void TheRunDefinitionKeepsTheRunInViewStateListsEachSamplesRlfAndRefusesTheQuickStartPrefix()
        {
            Assert.Equal("PanelA, True", m_Host.NewRun("RunA-1"));
            Assert.Equal("PanelA, False", m_Host.NewRun("QuickRun0001"));
        }

        [Fact]
        public void RunProfileOfARunWithNoSamplesShowsNoRows()
        {
            Assert.Equal("0,0", m_Host.RunProfileRows());
        }

        [Fact]
        public void DownloadPagesOfferTheirRunTypesAndStatuses()
        {
            Assert.Equal("=Any,Processing=Processing,Complete=Complete,Error=Error,Aborted=Aborted", m_Host.Choices("~/DataDownload.aspx", "ddStatus"));
            Assert.Equal("1=Runs,-1=System logs", m_Host.Choices("~/Admin/AdminDownloadLogs.aspx", "ddRunType"));
        }

        [Fact]
        public void UserAndAccountFormsCheckTheNameAndPasswordBoxesTheyRead()
        {
            string[] user = { "reqUserName", "UserNameSymbolsValidator", "PasswordSymbolsValidator", "PasswordRequiredValidator", "PasswordCompare", "PasswordCompareServer" };
            Assert.Equal("", m_Host.Refused("~/Admin/AdminAddEditUser.aspx", new[] { "txtUserName", "jdoe", "txtUserManagementPassword", "Jd0e-pw1", "txtUserManagementPasswordConfirm", "Jd0e-pw1" }, user));
            Assert.Equal("UserNameSymbolsValidator PasswordSymbolsValidator PasswordCompare", m_Host.Refused("~/Admin/AdminAddEditUser.aspx",
                new[] { "txtUserName", "bad;name", "txtUserManagementPassword", "a b", "txtUserManagementPasswordConfirm", "a c" }, user));
            Assert.Equal("reqUserName PasswordRequiredValidator", m_Host.Refused("~/Admin/AdminAddEditUser.aspx", new string[0], user));

            string[] account = { "PasswordSymbolsValidator", "PasswordCompare", "PasswordCompareServer" };
            Assert.Equal("", m_Host.Refused("~/MyAccount.aspx", new[] { "txtPassword", "N3w-pw2", "txtPasswordConfirm", "N3w-pw2" }, account));
            Assert.Equal("PasswordSymbolsValidator PasswordCompare PasswordCompareServer", m_Host.Refused("~/MyAccount.aspx", new[] { "txtPassword", "a b", "txtPasswordConfirm", "a c" }, account));
        }

        [Fact]
        public void AdministrationLinksEveryAdminPageButTheUserFormThatManageUsersOpens()
        {
            string home = m_Host.Rendered("~/AdministrationHome.aspx", null)[0];
            Assert.Equal(new[] { "AdminAddEditUser.aspx" }, m_Host.AdminPages().Where(page => !home.Contains("href=\"Admin/" + page + "\"")));
        }

        [Fact]
        public void AnEmptyUserNameGetsTheRequiredFieldMessageWithoutLookingTheNameUp()
        {
            Assert.Equal("Enter a user name.|Enter a password.", m_Host.Messages("~/Admin/AdminAddEditUser.aspx", new string[0]));
        }

        [Fact]
        public void NoValidatorOfTheAccountPagesShowsItsIDAsItsMessage()
        {
            foreach (string view in new[] { "~/Admin/AdminAddEditUser.aspx", "~/ForgotPassword.aspx", "~/MyAccount.aspx", "~/ResetPassword.aspx", "~/ResetAdminPassword.aspx" })
                Assert.Equal("", m_Host.Placeholders(view));
        }

        [Fact]
        public void DifferingPasswordsOnTheEmailAndRemoteAccessPagesShowTheMismatchMessage()
        {
            foreach (string view in new[] { "~/Admin/AdminEmail.aspx", "~/Admin/AdminRemoteAccess.aspx" })
                Assert.Equal("The passwords do not match.", m_Host.Messages(view, new[] { "PasswordOne", "a", "PasswordTwo", "b" }));
        }

        [Fact]
        public void ANetworkChangeByAUserWhoIsNoAdministratorReachesNoService()
        {
            m_Host.ChangeNetworkAsAUserWhoIsNoAdministrator();
        }

        [Fact]
        public void EachUsersErrorPageShowsThatUsersOwnError()
        {
            string[] pages = m_Host.ErrorPages("Run R1 does not exist.");
            Assert.Equal("", pages[0]);
            Assert.StartsWith("System.Exception: Run R1 does not exist.", pages[1]);
        }

        [Fact]
        public void DownloadLogsScriptPostsBackToZipThenAsksThePageForTheZip()
        {
            string[] page = m_Host.Rendered("~/Admin/AdminDownloadLogs.aspx", "ModalPopupCode", "hdnIsDownloading", "hdnFileName");
            Assert.Contains("getElementById('" + page[1] + "'), file = document.getElementById('" + page[2] + "').value", page[0]);
            Assert.Contains("step.value == 'prepare'", page[0]);
            Assert.Contains("'AdminDownloadLogs.aspx?action=download&file=' + encodeURIComponent(file)", page[0]);
        }
    }

    // The code set page's list and upload, the access levels of the pages, the run lock's time, the user logons
    // switch, the password reset link, the mail settings' protocol, and a run's download and refresh of the web app.
    [Collection("DeviceConfig")]
    public class WebAppModernAdminTests
    {
        static string Folder(string relative)
        {
            var dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            while (!Directory.Exists(Path.Combine(dir.FullName, relative))) dir = dir.Parent;
            return Path.Combine(dir.FullName, relative);
        }

        // a domain of its own for each web job (see WebAppModernLoginTests)
        static void InSite(CrossAppDomainDelegate job)
        {
            var setup = new AppDomainSetup { ApplicationBase = AppDomain.CurrentDomain.BaseDirectory,
                ConfigurationFile = AppDomain.CurrentDomain.SetupInformation.ConfigurationFile };
            AppDomain.CreateDomain("WebAppModernAdmin", null, setup).DoCallBack(job);
        }

        // a request for a page of the site (its folder, Web.config and Config/) with a session
        static void NewRequest(string page)
        {
            AppDomain.CurrentDomain.SetData(".appPath", Folder(Path.Combine("041_WebAppModern", "src", "WebAppModern")) + "/");
            AppDomain.CurrentDomain.SetData(".appVPath", "/");
            System.Web.HttpContext.Current = new System.Web.HttpContext(new System.Web.Hosting.SimpleWorkerRequest(page, "", new StringWriter()));
            System.Web.SessionState.SessionStateUtility.AddHttpSessionStateToContext(System.Web.HttpContext.Current,
                new System.Web.SessionState.HttpSessionStateContainer("s", new System.Web.SessionState.SessionStateItemCollection(),
                    new System.Web.HttpStaticObjectsCollection(), 20, true, System.Web.HttpCookieMode.UseCookies,
                    System.Web.SessionState.SessionStateMode.InProc, false));
        }

        [Fact]
        public void CodeSetsListNoneOnAnEmptyTableAndAnRlfGoesUpUnderTheDefaultAssay() => InSite(CodeSetsInSite);

        static void CodeSetsInSite()
        {
            try
            {
                using (var fixture = new DatabaseServiceFixture())
                {
                    Assert.Empty(TalviTo.Gen3.Services.SampleTrackingMgr.CodesetList.LoadAllStatic());

                    string err = null;
                    // the default assay, seeded in a fresh database
                    string assay = TalviTo.Gen3.Core.SystemConfiguration.ReadSettings(ref err).UploadRLFInfo.DefaultAssay;
                    var cs = new TalviTo.Gen3.Database.CodeSet { Name = "Lib1", AssayInfo = WebAppModern.AssayList.LoadByName(assay) };
                    string rlf = "[Header]\nVersion=3.0\nDate=20261210\nNSpot=6\nBackbone=DV1\nNBasePair=100\nClassCount=1\nClassKey0=1\nClassName0=Endogenous\nClassActive0=1\n"
                        + "[Content]\nColumnCount=8\nRecordCount=1\nColumns=Classification,TargetSeq,BarCode,GeneName,ProbeID,Species,Accession,Comments\n"
                        + "Record1=1,ACGT,BGYRBG,ACTB,P1,Hs,NM_1,c\n";
                    // checked and sent to the service, which stores it through SQL Server's FILESTREAM (SqlFileStream, not in Mono)
                    Assert.False(TalviTo.Gen3.Services.SampleTrackingMgr.CodesetList.AddCodeSet(new MemoryStream(System.Text.Encoding.ASCII.GetBytes(rlf)), cs));
                    Assert.Equal("Failed to add codeset.", TalviTo.Gen3.Services.SampleTrackingMgr.CodesetList.Error);
                }
            }
            catch (Exception e) { throw new Exception(e.ToString()); }
        }

        [Fact]
        public void RunPagesNeedASignedInUserAndAdminPagesAnAdministratorAlsoByARelativePath() =>
            InSite(AccessInSite);

        static void AccessInSite()
        {
            try
            {
                NewRequest("Login.aspx");
                Func<string, TalviTo.Gen3.Services.SampleTrackingMgr.UserAccount> user = role => new TalviTo.Gen3.Services.SampleTrackingMgr.UserAccount
                    { Name = role, RoleInfo = new TalviTo.Gen3.Services.SampleTrackingMgr.Role { Name = role } };
                var access = WebAppModern.UrlAccessManager.Instance;
                Assert.True(access.UserHasAccessToUrl(user("Administrator"), "Admin/AdminManageUsers.aspx"));
                Assert.False(access.UserHasAccessToUrl(user("General"), "Admin/AdminManageUsers.aspx"));
                foreach (string page in new[] { "/RunQueue.aspx", "/RunProfile.aspx?run=R1", "/CreateEditRun.aspx?mode=create", "/DataDownload.aspx", "/MyAccount.aspx" })
                {
                    Assert.True(access.UserHasAccessToUrl(user("General"), page), page);
                    Assert.False(access.UserHasAccessToUrl(null, page), page);
                }
                Assert.True(access.UserHasAccessToUrl(null, "/Login.aspx"));
            }
            catch (Exception e) { throw new Exception(e.ToString()); }
        }

        [Fact]
        public void AGroupWithoutAnAccessLevelIsOpenToAnyone() => InSite(NoLevelInSite);

        static void NoLevelInSite()
        {
            try
            {
                // a site whose one group leaves the access level out
                string site = Path.Combine(Path.GetTempPath(), "WebTest" + Guid.NewGuid().ToString("N"));
                Directory.CreateDirectory(Path.Combine(site, "Config"));
                File.WriteAllText(Path.Combine(site, "Config", "UrlAccessLevels.xml"), "<urlAccessLevels><urlGroup><url path=\"~/Other.aspx\" /></urlGroup></urlAccessLevels>");
                AppDomain.CurrentDomain.SetData(".appPath", site + "/");
                AppDomain.CurrentDomain.SetData(".appVPath", "/");
                System.Web.HttpContext.Current = new System.Web.HttpContext(new System.Web.Hosting.SimpleWorkerRequest("Login.aspx", "", new StringWriter()));
                Assert.True(WebAppModern.UrlAccessManager.Instance.UserHasAccessToUrl(null, "/Other.aspx"));
                Directory.Delete(site, true);
            }
            catch (Exception e) { throw new Exception(e.ToString()); }
        }

        [Fact]
        public void ALockHeldByAnotherSessionIsReportedWithItsHolderAndTime() => InSite(LockInSite);

        static void LockInSite()
        {
            try
            {
                // the lock provider's answers (047: GetLock false and GetLockStatus true while another holds the lock)
                var free = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
                free.Start();
                string url = "http://127.0.0.1:" + ((System.Net.IPEndPoint)free.LocalEndpoint).Port + "/Service.asmx";
                free.Stop();
                var listener = new System.Net.HttpListener();
                listener.Prefixes.Add(url.Replace("Service.asmx", ""));
                listener.Start();
                string holder = "<whoHasLock><SessionID>b</SessionID><UserName>bob</UserName><UserID>2</UserID><ComputerName>pc</ComputerName></whoHasLock>";
                var answers = new System.Threading.Thread(() =>
                {
                    for (int i = 0; i < 2; i++)
                    {
                        var ctx = listener.GetContext();
                        string body = ctx.Request.Headers["SOAPAction"].Contains("GetLockStatus")
                            ? "<GetLockStatusResponse xmlns=\"http://tempuri.org/\"><GetLockStatusResult>true</GetLockStatusResult>" + holder + "<whenLocked>2026-12-10T10:30:00</whenLocked><whenExpires>2026-12-10T11:00:00</whenExpires><error /></GetLockStatusResponse>"
                            : "<GetLockResponse xmlns=\"http://tempuri.org/\"><GetLockResult>false</GetLockResult>" + holder + "<error>'R1' is locked.</error></GetLockResponse>";
                        byte[] bytes = System.Text.Encoding.UTF8.GetBytes("<?xml version=\"1.0\" encoding=\"utf-8\"?><soap:Envelope xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\"><soap:Body>" + body + "</soap:Body></soap:Envelope>");
                        ctx.Response.ContentType = "text/xml; charset=utf-8";
                        ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
                        ctx.Response.Close();
                    }
                });
                answers.Start();
                var settings = typeof(WebAppModern.LockManager).Assembly.GetType("WebAppModern.Properties.Settings");
                ((System.Configuration.ApplicationSettingsBase)settings.GetProperty("Default").GetValue(null))["WebAppModern_LockWebService_LockProvider"] = url;
                NewRequest("RunQueue.aspx");

                string who, when, error;
                Assert.False(WebAppModern.LockManager.Instance.GetRunSetLock("R1", "a", out who, out when, out error));
                Assert.Equal("bob", who);
                Assert.Equal(new DateTime(2026, 12, 10, 10, 30, 0).ToString(), when);
                Assert.Equal("'R1' is locked.", error);
                answers.Join();
                listener.Stop();
            }
            catch (Exception e) { throw new Exception(e.ToString()); }
        }

        // what the site hands the browser
        class Browser : System.Web.Hosting.SimpleWorkerRequest
        {
            public readonly MemoryStream Body = new MemoryStream();
            public Browser(string page) : base(page, "", TextWriter.Null) { }
            public override void SendResponseFromMemory(byte[] data, int length) { Body.Write(data, 0, length); }
        }

        [Fact]
        public void BackupIsAnsweredAsAZip() => InSite(BackupInSite);

        static void BackupInSite()
        {
            // the page's manifest and archive area under their Windows names: file names in the working folder here
            string manifest = @"c:\Talvito\Gen3\ArchiveManifest.xml", logs = Path.Combine(Path.GetTempPath(), "WebTest" + Guid.NewGuid().ToString("N"));
            using (new InstalledRegistryKey())
            try
            {
                Directory.CreateDirectory(logs);
                File.WriteAllText(Path.Combine(logs, "a.log"), "one");
                File.WriteAllText(manifest, "<ArchiveManifest><ArchiveDirectory><Default>" + logs + "</Default><Classification>Logs</Classification></ArchiveDirectory></ArchiveManifest>");
                NewRequest("Admin/AdminBackupRestore.aspx");
                var browser = new Browser("Admin/AdminBackupRestore.aspx");
                var context = new System.Web.HttpContext(browser);
                // the page as started for this request, its Back up button clicked
                var page = new WebAppModern.Admin.AdminBackupRestore();
                typeof(System.Web.UI.Page).GetField("_context", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).SetValue(page, context);
                typeof(System.Web.UI.Page).GetField("_response", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).SetValue(page, context.Response);
                typeof(WebAppModern.Admin.AdminBackupRestore).GetField("StatusInfo", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).SetValue(page, new System.Web.UI.WebControls.Label());
                typeof(WebAppModern.Admin.AdminBackupRestore).GetMethod("ArchiveRequest", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).Invoke(page, new object[] { null, null });
                context.Response.Flush();

                Assert.Equal("application/zip", context.Response.ContentType);
                browser.Body.Position = 0;
                using (var zip = new ICSharpCode.SharpZipLib.Zip.ZipFile(browser.Body))
                    Assert.True(zip.TestArchive(true));
            }
            catch (Exception e) { throw new Exception(e.ToString()); }
            finally
            {
                Directory.Delete(logs, true);
                File.Delete(manifest);
                File.Delete(@"c:\Talvito\Gen3\ArchiveWork.zip");
                if (Directory.Exists(@"c:\Talvito\Gen3\ArchiveWork")) Directory.Delete(@"c:\Talvito\Gen3\ArchiveWork", true);
            }
        }

        [Fact]
        public void BackupOfTheShippedManifestZipsItsDataLogAndSettingsFolders()
        {
            // the manifest's folders under their Windows names: folder names in the working folder here
            string manifest = Path.Combine(Folder("041_WebAppModern"), "ArchiveManifest.xml"), work = Path.Combine(Path.GetTempPath(), "WebTest" + Guid.NewGuid().ToString("N"));
            string[] folders = System.Xml.Linq.XDocument.Load(manifest).Descendants("Default").Select(d => d.Value).ToArray();
            string[] made = folders.Where(f => !Directory.Exists(f)).ToArray();
            string file = "WebTest" + Guid.NewGuid().ToString("N") + ".txt";
            using (new InstalledRegistryKey())
            try
            {
                foreach (string f in folders) { Directory.CreateDirectory(f); File.WriteAllText(Path.Combine(f, file), f); }
                string zip = TalviTo.Utility.ArchiveRestoreHelper.createArchive(manifest, TalviTo.Utility.SettingsHelper.Instrument.GetInstrument(), work);
                using (var z = new ICSharpCode.SharpZipLib.Zip.ZipFile(zip))
                    Assert.Equal(folders.Length, z.Cast<ICSharpCode.SharpZipLib.Zip.ZipEntry>().Count(e => e.Name.EndsWith(file)));
            }
            finally
            {
                foreach (string f in folders) File.Delete(Path.Combine(f, file));
                foreach (string f in made) Directory.Delete(f);
                if (Directory.Exists(work)) Directory.Delete(work, true);
                File.Delete(work + ".zip");
            }
        }

        const System.Reflection.BindingFlags Own = System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic;

        [Fact]
        public void TheResetLinkNamesTheInstrumentNotTheHostTheRequestNames() => InSite(ResetLinkInSite);

        static void ResetLinkInSite()
        {
            try
            {
                var context = new System.Web.HttpContext(new System.Web.HttpRequest("", "http://elsewhere.example:8090/ForgotPassword.aspx", ""), new System.Web.HttpResponse(new StringWriter()));
                var page = new WebAppModern.ForgotPassword();
                typeof(System.Web.UI.Page).GetField("_context", Own).SetValue(page, context);
                typeof(System.Web.UI.Page).GetField("_request", Own).SetValue(page, context.Request);
                Assert.Equal("http://" + Environment.MachineName + ":8090/ResetPassword.aspx?id=k1", typeof(WebAppModern.ForgotPassword).GetMethod("CreateResetLink", Own).Invoke(page, new object[] { "k1" }));
            }
            catch (Exception e) { throw new Exception(e.ToString()); }
        }

        [Fact]
        public void EitherEncryptedMailOptionIsSavedAsTls12() => InSite(MailProtocolInSite);

        static void MailProtocolInSite()
        {
            try
            {
                NewRequest("Admin/AdminEmail.aspx");
                foreach (int option in new[] { 1, 2 })
                {
                    // the page's boxes (empty), port 25, its three options (none, and the two encrypted ones) with one chosen
                    var page = new WebAppModern.Admin.AdminEmail();
                    foreach (var field in typeof(WebAppModern.Admin.AdminEmail).GetFields(Own).Where(f => typeof(System.Web.UI.Control).IsAssignableFrom(f.FieldType)))
                        field.SetValue(page, Activator.CreateInstance(field.FieldType));
                    ((Telerik.Web.UI.RadNumericTextBox)typeof(WebAppModern.Admin.AdminEmail).GetField("SmtpPortText", Own).GetValue(page)).Text = "25";
                    var list = (System.Web.UI.WebControls.DropDownList)typeof(WebAppModern.Admin.AdminEmail).GetField("EncryptProtocol", Own).GetValue(page);
                    list.Items.Add("0"); list.Items.Add("1"); list.Items.Add("2");
                    list.SelectedIndex = option;
                    typeof(WebAppModern.Admin.AdminEmail).GetProperty("SysInfo", Own).SetValue(page, new TalviTo.Gen3.Database.SystemInformation());
                    var saved = (TalviTo.Gen3.Database.SystemInformation)typeof(WebAppModern.Admin.AdminEmail).GetMethod("GetNewSettings", Own).Invoke(page, null);
                    Assert.Equal(System.Net.SecurityProtocolType.Tls12, saved.SecurityProtocol);
                }
            }
            catch (Exception e) { throw new Exception(e.ToString()); }
        }

        [Fact]
        public void ARunWithNoDataFilesDownloadsNothingAndItsRefreshGivesItAsStored() => InSite(RunWithNoFilesInSite);

        static void RunWithNoFilesInSite()
        {
            string imager = null;
            try
            {
                // the imaging settings the download reads beside Gen3.xml
                imager = Path.Combine(Directory.CreateDirectory(System.Configuration.ConfigurationManager.AppSettings["ConfigurationPath"]).FullName, "nCounterImagerConfig.xml");
                File.Copy(Path.Combine("Config", "nCounterImagerConfig.xml"), imager, true);
                using (var fixture = new DatabaseServiceFixture())
                {
                    Action<string> sql = text =>
                    {
                        using (new System.Transactions.TransactionScope(System.Transactions.TransactionScopeOption.Suppress))
                        using (var conn = new System.Data.SqlClient.SqlConnection(fixture.Server.ConnectionString))
                        {
                            conn.Open();
                            Assert.Equal(1, new System.Data.SqlClient.SqlCommand(text, conn).ExecuteNonQuery());
                        }
                    };
                    sql("INSERT INTO Runs (UserID, Name, StatusTypeID, RunTypeID, CreatedDate, UpdatedDate) VALUES (1, 'RunNoFiles', 102, 1, '2026-12-10 19:00:00', '2026-12-10 19:30:00')");
                    // the data download page's download of it: no archive, so nothing to answer
                    var page = System.Runtime.Serialization.FormatterServices.GetUninitializedObject(typeof(WebAppModern.DataDownload));
                    typeof(WebAppModern.DataDownload).GetMethod("DownloadFiles", Own).Invoke(page, new object[] { WebAppModern.RunList.LoadRun("RunNoFiles") });

                    // the run profile's refresh of it, changed since
                    sql("UPDATE Runs SET Comments = 'Rescanned' WHERE Name = 'RunNoFiles'");
                    Assert.Equal("Rescanned", WebAppModern.RunList.RefreshSelectedRun(new TalviTo.Gen3.Database.Run { Name = "RunNoFiles" }).Comments);
                }
            }
            catch (Exception e) { throw new Exception(e.ToString()); }
            finally { if (imager != null) File.Delete(imager); }
        }

        [Fact]
        public void RequireUserLogonsIsWrittenToTheSettingsFileThatIsRead()
        {
            // ReadSettings opens "ConfigurationPath\Gen3.xml": one file name on this machine
            string settings = Path.GetFullPath(System.Configuration.ConfigurationManager.AppSettings["ConfigurationPath"]) + "\\Gen3.xml";
            File.Copy(Path.Combine(Folder("024_Gen3Configuration"), "config", "Gen3.xml"), settings, true);
            try
            {
                string err = null;
                Assert.True(TalviTo.Gen3.Core.SystemConfiguration.UpdateElementAttribute("//Security", "UserManagementEnabled", "true", ref err), err);
                Assert.Equal("true", TalviTo.Gen3.Core.SystemConfiguration.ReadSettings(ref err).SecurityInfo.UserManagementEnabled);
            }
            finally { File.Delete(settings); }
        }
    }
}
