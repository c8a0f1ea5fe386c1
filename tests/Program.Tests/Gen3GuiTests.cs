using System;
using System.IO;
using System.Linq;
using Gen3Gui;
using System.Xml.Linq;
using HtmlToXamlConvert;
using Xunit;
using TalviTo.Gen3.Core;
using TalviTo.Gen3.Database;

namespace Program.Tests
{
    public class Gen3GuiTests
    {
        /// <summary>
        /// The WPF presentation namespace. The converter's elements are in it, so names compare as
        /// P plus the local name.
        /// </summary>
        private static readonly XNamespace P = "http://schemas.microsoft.com/winfx/2006/xaml/presentation";

        [Fact]
        public void HtmlTextBecomesSectionWithInlineParagraphFirst()
        {
            // HtmlTextBlock takes the inlines of the Section's first block, a Paragraph
            XElement section = XElement.Parse(HtmlToXamlConverter.ConvertHtmlToXaml("Fill <b>reagent</b> bottle<br/>now &amp; close</i>", false));
            Assert.Equal(P + "Section", section.Name);
            XElement paragraph = section.Elements().First();
            Assert.Equal(P + "Paragraph", paragraph.Name);
            // The inlines are "Fill ", the bold "reagent", " bottle", the break, then "now &
            // close".
            Assert.Equal(new[] { "Run", "Bold", "Run", "LineBreak", "Run" }, paragraph.Elements().Select(e => e.Name.LocalName));
            Assert.Equal("reagent", paragraph.Element(P + "Bold").Value);
            Assert.Equal("now & close", paragraph.Elements().Last().Value);
        }

        [Fact]
        public void BlocksAndListsNestInTheDocument()
        {
            // Each <li> without a closing tag still ends at the next <li> or at </ol>. The newline
            // between blocks adds no element, and the loose text after the list becomes its own
            // Paragraph.
            XElement doc = XElement.Parse(HtmlToXamlConverter.ConvertHtmlToXaml("<h1>Title</h1>\n<p>One</p><ol><li>a<li>b</ol>tail", true));
            Assert.Equal(P + "FlowDocument", doc.Name);
            Assert.Equal(new[] { "Paragraph", "Paragraph", "List", "Paragraph" }, doc.Elements().Select(e => e.Name.LocalName));
            // <h1> becomes a bold Paragraph, not a heading element.
            Assert.Equal("Bold", (string)doc.Elements().First().Attribute("FontWeight"));
            XElement list = doc.Element(P + "List");
            Assert.Equal("Decimal", (string)list.Attribute("MarkerStyle"));
            Assert.Equal(new[] { "a", "b" }, list.Elements(P + "ListItem").Select(li => li.Element(P + "Paragraph").Value));
            Assert.Equal("tail", doc.Elements().Last().Value);
        }

        [Fact]
        public void RunListDateFilterTakesTheChoiceTextAndGivesWholeDays()
        {
            // runselectwindow passes the combo box text; RunSelectViewModel filters the runs by the range
            DateType dt = DateTimeExtensions.GetDateType("Last Week");
            Assert.Equal(DateType.LastWeek, dt);
            DateTime from = DateTime.MinValue, to = DateTime.MaxValue;
            // Both bounds are replaced, so their starting values do not matter.
            DateTimeExtensions.FilterByDateType(ref from, ref to, dt);
            Assert.Equal(DayOfWeek.Monday, from.DayOfWeek);
            Assert.Equal(TimeSpan.Zero, from.TimeOfDay);
            // Whole days: from Monday 00:00:00 to the following Sunday 23:59:59.
            Assert.Equal(from.AddDays(7).AddSeconds(-1), to);
            // Last week starts at this week's Monday minus 7 days.
            Assert.Equal(DateTime.Now.StartOfWeek(DayOfWeek.Monday).AddDays(-7), from);

            // "All" leaves the range as it was
            DateTimeExtensions.FilterByDateType(ref from, ref to, DateTimeExtensions.GetDateType("All"));
            Assert.Equal(from.AddDays(7).AddSeconds(-1), to);
        }

        [Fact]
        public void ReviewShownListsTheRunFromItsVisibleChangedHandler()
        {
            // the built RunDetailsWindow BAML names Window_IsVisibleChanged (RunSelectLogic: the run's samples) for its IsVisibleChanged
            using (var reader = new System.Resources.ResourceReader(typeof(GuiClientControl).Assembly.GetManifestResourceStream("Gen3Gui.g.resources")))
            {
                // Keys in g.resources are lower-case paths.
                reader.GetResourceData("src/gen3gui/windows/rundetailswindow.baml", out string type, out byte[] baml);
                Assert.Contains("Window_IsVisibleChanged", System.Text.Encoding.UTF8.GetString(baml));
            }
        }

        [Fact]
        public void GuiInItsOwnFolderReadsTheScreenSettingsItsWindowsAskFor()
        {
            // the shell starts Gen3Gui.exe in its own folder, where its App.config's ConfigurationPath names the copied Gen3.xml
            var dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            while (!Directory.Exists(Path.Combine(dir.FullName, "046_Gen3Gui"))) dir = dir.Parent;
            // The built GUI folder; the test reads the GUI's own files, not this test project's.
            string gui = Path.Combine(dir.FullName, "046_Gen3Gui", "bin", "Debug");
            // OpenExeConfiguration reads the config that sits beside Gen3Gui.exe. Its
            // ConfigurationPath is relative to the GUI folder, hence it is combined with that
            // folder below.
            string folder = System.Configuration.ConfigurationManager.OpenExeConfiguration(Path.Combine(gui, "Gen3Gui.exe")).AppSettings.Settings["ConfigurationPath"].Value;
            string err = "";
            SystemConfiguration cfg = SystemConfiguration.ReadSettings(Path.Combine(gui, folder), ref err);
            Assert.True(cfg != null, err);

            // AnimateWindow shows no screen without AnimateScreen; MainWindow, StartRunWindow, AdministrationWindow,
            // QuickStartViewModel and DownloadDataWindow read the others
            InstrumentGui ig = cfg.InstrumentGuiInfo;
            Assert.False(ig.AnimateScreen.IsEnabled);
            Assert.True(ig.DrawerInfo.AutoCloseWarningTime > 0 && ig.DrawerInfo.AutoCloseTime > 0);
            Assert.True(ig.MaintenanceScreen.ShowUploadRLFButton);
            Assert.True(ig.DataScreen.ShowDownloadLogsButton);
            // The QuickStart screen offers exactly one FOV, the default resolution.
            Assert.Equal(DataResolution.DefaultName, ig.QuickStartScreen.FOVList.Single().Name);
            Assert.Equal("TalviTo", ig.QuickStartInfo.User);
        }

        // the settings the GUI reads in its own folder (App.config's ConfigurationPath)
        internal static SystemConfiguration GuiSettings()
        {
            var dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            while (!Directory.Exists(Path.Combine(dir.FullName, "046_Gen3Gui"))) dir = dir.Parent;
            string gui = Path.Combine(dir.FullName, "046_Gen3Gui", "bin", "Debug");
            string err = "";
            return SystemConfiguration.ReadSettings(Path.Combine(gui, System.Configuration.ConfigurationManager.OpenExeConfiguration(Path.Combine(gui, "Gen3Gui.exe")).AppSettings.Settings["ConfigurationPath"].Value), ref err);
        }

        [Fact]
        public void ReagentTimerTicksOncePerDayOfBottleAge()
        {
            // GuiClientControl.InitializeTimers: <Immobilization MonitorInterval> in ms; each tick adds a day to the bottle's age
            Assert.Equal(TimeSpan.FromDays(1), new TimeSpan(0, 0, 0, 0, GuiSettings().InstrumentGuiInfo.BottleLevelInfo.ImmobilizationInfo.MonitorInterval));
        }

        [Fact]
        public void AutoPrimeControllerStartsFromTheShippedSettings()
        {
            // MainWindow.Deposition creates it once the hardware is ready, whatever <AutoPrime IsEnabled> says
            GuiClientControl.SysConfig = GuiSettings();
            // the GUI's log (its timer logs when it starts) in a folder of this test
            string logs = Path.Combine(Path.GetTempPath(), "autoprime_" + Guid.NewGuid().ToString("N"));
            GuiClientControl.SysConfig.FolderInfo.LogFolder = Path.Combine(logs, "Logs");
            try
            {
                // its windows are looked up only when its timer is due (RunAtHours, then daily)
                new Gen3Gui.HelperClasses.AutoPrimeController(new Gen3Gui.HelperClasses.WindowController(null)).Stop();
            }
            finally
            {
                // The singleton holds what the controller started; disposing it here ends that
                // with the test.
                GuiClientControl.Instance.Dispose();
                // Clears the static logger so the next test creates one in its own log folder
                // instead of writing into this deleted one.
                typeof(GuiClientControl).GetField("GuiLogger", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic).SetValue(null, null);
                GuiClientControl.SysConfig = null;
                if (Directory.Exists(logs)) Directory.Delete(logs, true);
            }
        }
    }

    // the service keeps the settings it read first in a static: this fixture's own stand-in is read afresh, and so is the next one;
    // the GUI's one client connects once (Mono's listener can drop a connection opened as soon as the last one is aborted)
    public sealed class GuiDatabaseServiceFixture : IDisposable
    {
        /// <summary>
        /// The service's static settings, read once and then kept. They are nulled before the
        /// service starts and again after it stops.
        /// </summary>
        static readonly System.Reflection.FieldInfo Settings = typeof(SampleTrackingMgr).GetField("m_SysConfigInfo", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic);
        public readonly DatabaseServiceFixture Db;
        public GuiDatabaseServiceFixture()
        {
            Settings.SetValue(null, null);
            Db = new DatabaseServiceFixture();
            // The GUI's singleton client; Initialize connects it once for the whole class.
            var db = GuiClientControl.Instance.DBProvider;
            // A constructor that throws leaves no fixture for xUnit to dispose, so the service is
            // torn down here before throwing.
            if (!db.Initialize()) { Dispose(); throw new InvalidOperationException(db.Error); }
        }
        /// <summary>
        /// The client disconnects before the service stops. The settings cache is cleared last so
        /// the next fixture reads its own.
        /// </summary>
        public void Dispose() { GuiClientControl.Instance.DBProvider.Disconnect(); Db.Dispose(); Settings.SetValue(null, null); }
    }

    [Collection("DeviceConfig")]
    public class Gen3GuiQuickStartTests : IClassFixture<GuiDatabaseServiceFixture>
    {
        readonly DatabaseServiceFixture m_Fixture;
        /// <summary>
        /// One fixture serves the whole class, so its tests share a database. Each test therefore
        /// adds its code set under its own assay name (QS, QS3, WEB).
        /// </summary>
        public Gen3GuiQuickStartTests(GuiDatabaseServiceFixture fixture) { m_Fixture = fixture.Db; }

        // an assay and its code set, written straight to the stand-in (a transaction the database client leaves ambient
        // on this runner thread is not the stand-in's)
        void AddCodeSet(string assay, string codeset)
        {
            // The insert runs on its own connection outside any ambient transaction, so it is
            // committed at once.
            using (new System.Transactions.TransactionScope(System.Transactions.TransactionScopeOption.Suppress))
            using (var conn = new System.Data.SqlClient.SqlConnection(m_Fixture.Server.ConnectionString))
            {
                conn.Open();
                new System.Data.SqlClient.SqlCommand("INSERT INTO Assays (Name, Title) VALUES ('" + assay + "', '" + assay + "'); INSERT INTO Codesets (AssayID, Name, Version) SELECT AssayID, '" + codeset + "', '1' FROM Assays WHERE Name = '" + assay + "'", conn).ExecuteNonQuery();
            }
        }

        [Fact]
        public void QuickStartRunTakesItsUserAndCodeSetFromTheDatabaseServiceAndAnUnknownUserGivesNone()
        {
            AddCodeSet("QS", "CS_QS");

            // the GUI's own client (GuiClientControl.DBProvider) to the database service named in Gen3.xml
            GuiClientControl gui = GuiClientControl.Instance;
            // Returns null when the service refuses the account; the role is given by name only.
            Assert.NotNull(gui.DBProvider.AddUserAccount(new TalviTo.Gen3.Services.SampleTrackingMgr.UserAccount { Name = "dave", Email = "dave@lab", Password = "pw",
                RoleInfo = new TalviTo.Gen3.Services.SampleTrackingMgr.Role { Name = "General" } }));
            // Two samples with prefix "S" and numbering on give S01 and S02.
            var qsi = new QuickStartItem { RunName = "QS-1", User = "dave", Codeset = "CS_QS", SampleCount = 2, SamplePrefix = "S", SampleIncrement = true, NotificationReport = true, CardBarcode = "C1" };
            Run run = gui.CreateQuickRunTemplate(qsi, new ScriptGroup());
            Assert.True(run != null, gui.Error);
            Assert.Equal("dave", run.UserInfo.Name);
            // With NotificationReport on, the run's notification report names the run's user.
            Assert.Equal("dave", run.NotificationReport);
            Assert.Equal(new[] { "S01", "S02" }, run.SampleList.Select(x => x.Name));
            Assert.All(run.SampleList, x => Assert.Equal("CS_QS", x.CodeSetInfo.Name));

            qsi.User = "nobody";
            // An unknown user yields no run at all, not a run without a user.
            Assert.Null(gui.CreateQuickRunTemplate(qsi, new ScriptGroup()));
        }

        [Fact]
        public void ReviewedQuickRunIsCreatedInTheDatabaseService()
        {
            AddCodeSet("QS3", "CS_QS3");

            // RunDetailsWindow's Next: CreateQuickRun -> RunCreate; the samples' Fast scan type is a lookup row
            string err = "";
            // Settings read from the default location and set as the static SysConfig; they are
            // reset to null in finally.
            GuiClientControl.SysConfig = SystemConfiguration.ReadSettings(ref err);
            // the simulated post-hyb wants the instrument, which is registered under the serial number in the Windows registry
            GuiClientControl.SysConfig.SimulateInfo.SimulatePostHyb = false;
            try
            {
                GuiClientControl gui = GuiClientControl.Instance;
                QuickStartItem qsi = GuiClientControl.SysConfig.InstrumentGuiInfo.QuickStartInfo;
                // the <QuickStart> section of the shipped settings names the next run, for a user the database knows
                Assert.True(gui.GetNextQuickStartRun(qsi), gui.Error);
                // The first run for the prefix gets the number 01.
                Assert.Equal(qsi.RunPrefix + "01", qsi.RunName);
                // The shipped code set is swapped for the one this test added.
                qsi.Codeset = "CS_QS3";
                Run run = gui.CreateQuickRunTemplate(qsi, new ScriptGroup());
                Assert.True(gui.CreateQuickRun(run, run.UserInfo), gui.Error);
                Run stored = gui.DBProvider.GetRunByFilter(TalviTo.Gen3.Services.FilterType.RunName, qsi.RunName);
                Assert.Equal(qsi.User, stored.UserInfo.Name);
                // Every sample keeps the FOV count from the QuickStart settings.
                Assert.All(stored.SampleList, x => Assert.Equal(qsi.Fov, x.FovCount));
                Assert.All(stored.SampleList, x => Assert.Equal(ScanType.Fast, x.ScanInfo.Type));
                Assert.Equal(qsi.SampleCount, stored.SampleList.Length);
            }
            finally
            {
                GuiClientControl.SysConfig = null;
            }
        }

        [Fact]
        public void RunSavedByTheWebAppsNewRunIsListedToProcessAndAfterItsScanForDownloadResults()
        {
            AddCodeSet("WEB", "CS_WEB");
            using (new System.Transactions.TransactionScope(System.Transactions.TransactionScopeOption.Suppress))
            using (var conn = new System.Data.SqlClient.SqlConnection(m_Fixture.Server.ConnectionString))
            {
                conn.Open();
                // A PostHyb script group with its own privilege, so
                // ProtocolList.LoadByName("PH_WEB") finds it.
                new System.Data.SqlClient.SqlCommand("INSERT INTO Privileges (Name) VALUES ('PH_WEB'); INSERT INTO ScriptGroups (Name, Version, PrivilegeID, ScriptTypeID) SELECT 'PH_WEB', '1', (SELECT PrivilegeID FROM Privileges WHERE Name = 'PH_WEB'), ScriptTypeID FROM ScriptTypes WHERE Name = 'PostHyb'", conn).ExecuteNonQuery();
            }
            // CreateEditRun's New Run and Save Run (user management off), through the web app's own client to this service
            try
            {
                Run run = WebAppModern.RunList.CreateNewRun();
                run.SampleList[0].Name = "S1";
                run.SampleList[0].CodeSetInfo = TalviTo.Gen3.Services.SampleTrackingMgr.CodesetList.LoadByName("CS_WEB");
                run.Name = "WEB-1";
                run.UserInfo = WebAppModern.ServiceLocator.Instance.Database.GetUserAccount("administrator");
                run.PostHybInfo = new PostHybProtocol { ProtocolScript = WebAppModern.ProtocolList.LoadByName("PH_WEB") };
                // Blank rows are dropped the way the web app's Save drops them, which leaves only
                // S1.
                run.SampleList = run.SampleList.Where(s => !WebAppModern.SampleList.IsSampleBlank(s)).ToArray();
                run.SampleList[0].UserInfo = run.UserInfo;
                WebAppModern.RunList.SaveSelectedRun(run);
            }
            finally
            {
                // The web app's client is disconnected and its static singleton cleared, so a
                // later use builds a fresh one. The GUI's client stays connected.
                WebAppModern.ServiceLocator.Instance.Database.Disconnect();
                typeof(WebAppModern.ServiceLocator).GetField("instance", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic).SetValue(null, null);
            }

            // RunSelectViewModel.RunsQueryLogic's query (the view model's WPF types do not load under Mono), sent by the GUI's client
            var dp = GuiClientControl.Instance.DBProvider;
            // Mirrors the GUI's query: the first page of MaxRunsToDisplay runs, newest update
            // first, PostHyb runs only, dated this week.
            Func<RunStatusFilters, string[]> listed = status =>
            {
                var query = new RunQueryFilter { RecordsPerPage = Gen3GuiTests.GuiSettings().InstrumentGuiInfo.MaxRunsToDisplay, CurrentPageNumber = 1,
                    SortType = RunSortFields.UpdatedDate, SortDescending = true, RunTypeFilter = RunType.PostHyb, StatusFilter = status };
                // These start values are overwritten by FilterByDateType.
                DateTime from = new DateTime(), to = new DateTime();
                DateTimeExtensions.FilterByDateType(ref from, ref to, DateType.ThisWeek);
                query.DateFromFilter = from;
                query.DateToFilter = to;
                RunQueryResults results = dp.GetRuns(query);
                Assert.True(results != null, dp.Error);
                return results.Runs.Select(r => r.Name).ToArray();
            };
            // Start Run's selection (ProcessRun: Created)
            Assert.Equal(new[] { "WEB-1" }, listed(RunStatusFilters.Created));
            // the cartridge's scan recorded as WorkflowController.UpdateRunStatus records it; Download Results (Scans)
            Assert.True(dp.RunUpdate(dp.GetRunByFilter(TalviTo.Gen3.Services.FilterType.RunName, "WEB-1"), TalviTo.Gen3.Services.SampleTrackingMgr.StatusClassType.ScanComplete) != null, dp.Error);
            // Once its status is ScanComplete, the run is listed under Scans.
            Assert.Equal(new[] { "WEB-1" }, listed(RunStatusFilters.Scans));
        }

        [Fact]
        public void DrawerClosedOnTheCartridgeGoesOnToTheRunSelectionAndAFailedReadOpensTheDrawerAgain()
        {
            // MainWindow.CloseDrawerCompletedLogic shows the screen this names: QuickStart (the run selection, its Quick
            // Start button) or OpenDrawer (the barcode error, then the drawer again)
            string err = "";
            GuiClientControl.SysConfig = SystemConfiguration.ReadSettings(ref err);
            // The error text checked at the end comes from these strings; they are disposed and
            // cleared in finally.
            GuiClientControl.StringResources = new Gen3Strings(Path.Combine(Gen3StringsTests.Built("046_Gen3Gui"), "Resources"));
            try
            {
                GuiClientControl gui = GuiClientControl.Instance;
                ScreenType st = ScreenType.None;
                var closed = new TalviTo.Gen3.Services.WorkflowMgr.EventDataType { EventResult = TalviTo.Gen3.Services.WorkflowMgr.ResultType.Success };
                // the shipped settings simulate the read: the first free barcode as long as <QuickStart CardBarcode>
                Barcode card = gui.CloseDrawCompleteBarcodeBusinessLogic(closed, ref st);
                Assert.Equal(ScreenType.QuickStart, st);
                Assert.Equal("0000000001", card.Code);
                Assert.Equal(card.Code, gui.CardBarcode);

                // With simulation off, the read is taken from the event, whose result is now
                // Error.
                GuiClientControl.SysConfig.SimulateInfo.SimulateBarcodeRead = false;
                closed.EventResult = TalviTo.Gen3.Services.WorkflowMgr.ResultType.Error;
                gui.CloseDrawCompleteBarcodeBusinessLogic(closed, ref st);
                Assert.Equal(ScreenType.OpenDrawer, st);
                Assert.Contains("barcode could not be read", gui.Error);
            }
            finally
            {
                GuiClientControl.StringResources.Dispose();
                GuiClientControl.StringResources = null;
                GuiClientControl.SysConfig = null;
            }
        }
    }
}
