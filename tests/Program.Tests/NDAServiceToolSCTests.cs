using System;
using System.IO;
using System.Reflection;
using TalviTo.DigitalAnalyzer.ServiceTool;
using TalviTo.IO;
using TalviTo.IO.ConfigNDA;
using TalviTo.NanoCore;
using TalviTo.NanoIO;
using Xunit;

namespace Program.Tests
{
    // The service tool's configuration (026): NDAServiceToolConfig.xml beside the imager config in ConfigurationPath.
    [Collection("DeviceConfig")]
    public class NDAServiceToolSCTests : IDisposable
    {
        static readonly string[] Files = { "NDAServiceToolConfig.xml", "nCounterImagerConfig.xml" };

        public NDAServiceToolSCTests()
        {
            Directory.CreateDirectory("DeviceConfig");
            foreach (string f in Files)
                File.Copy(Path.Combine("NDAServiceToolConfig", f), Path.Combine("DeviceConfig", f), true);
        }

        public void Dispose()
        {
            foreach (string f in Files)
                File.Delete(Path.Combine("DeviceConfig", f));
        }

        [Fact]
        public void ToolConfigurationIsReadAndTheGeneralOptionsFoundUnderTheToolsKey()
        {
            NanoWorkflowConfigFile file = NanoWorkflowConfigFile.NewInstance;

            // NanoAssemblyST's key Software\<Company>\<Product>\<Title> with the tool's names (035 AssemblyInfo)
            ConfigPropertyInfo general = NanoConfigNavigator.GetPropertyByPath(file.RootConfig, @"Software\TalviTo\nCounter\ServiceTool\General");

            Assert.Same(file.WorkflowConfig.General, general.Value);
            Assert.Equal(SettingsKey.SimulationMode.All, file.ScannerConfig.Settings.SimulateHW);
            Assert.Equal(4, file.WorkflowConfig.ZScanMulti.Channels.Length);
        }

        [Fact]
        public void WorkflowSettingsAreFoundUnderTheWorkflowTypesName()
        {
            // NanoWorkflowFile.GetSubKeyPath: <tool's key>\<NanoWorkflowType as text>
            NanoWorkflowConfigFile file = NanoWorkflowConfigFile.NewInstance;
            string key = @"Software\TalviTo\nCounter\ServiceTool\" + TalviTo.DigitalAnalyzer.ServiceTool.Constants.NanoWorkflowType.AutoCalibration;

            Assert.Same(file.WorkflowConfig.AutoCalibration, NanoConfigNavigator.GetPropertyByPath(file.RootConfig, key).Value);
        }

        [Fact]
        public void ShippedFlatnessSettingsPassItsScoreSizeAndZScanChecks()
        {
            NanoFlatnessConfig config = NanoWorkflowConfigFile.NewInstance.WorkflowConfig.MeasureFlatness;

            // NanoFlatnessLogic.CheckOptions, NanoZScanner.Scan, DoFlatness's positions
            Assert.True(Enum.IsDefined(typeof(TalviTo.NanoScout.NanoAlgorithms.NanoDFTSize), config.MathOptions.ScoreSize.Width));
            Assert.Equal(config.MathOptions.ScoreSize.Width, config.MathOptions.ScoreSize.Height);
            Assert.True(config.ZPlaneCount > 0 && config.ZPlaneDelta > 0 && config.Positions.Count > 0);
        }

        [Fact]
        public void ShippedFlatnessSettingsGiveTheTiltAndScrewTurnsAsNumbers()
        {
            // NanoFlatnessLogic.DoFlatness: the math set up with the shipped options and image; corner focus peaks NW 3, NE 5, SE 7, SW 5
            NanoWorkflowConfigFile file = NanoWorkflowConfigFile.NewInstance;
            NanoFlatnessMath math = new NanoFlatnessMath();
            math.Setup(file.WorkflowConfig.MeasureFlatness.MathOptions, file.ScannerConfig.Fov.Image);
            NanoTiltResults tilt = math.ComputeTilt(NDAServiceToolFlatnessTests.ZScan(3, 5, 7, 5));
            NanoScrewAdjResults screws = math.ComputeScrewAdjustment(tilt);

            foreach (double value in new[] { tilt.AngleXDegrees, tilt.AngleYDegrees, screws.Front.Turns, screws.BackLeft.Turns })
                Assert.True(value != 0 && !double.IsNaN(value) && !double.IsInfinity(value), value.ToString());
        }

        [Fact]
        public void AnEditedValueIsAppliedToTheFileAndABackupRestoresTheEarlierOne()
        {
            // Configuration form: a hive per tree node, Apply writes the dirty items and the file; Backup/Restore
            NanoWorkflowConfigFile file = NanoWorkflowConfigFile.NewInstance;
            Assert.True(file.WriteBackupFile(Path.Combine("DeviceConfig", "backup.xml")));
            NanoConfigHive hive = new NanoConfigHive("General");
            hive.Read(NanoConfigNavigator.GetPropertyByPath(file.RootConfig, @"Software\TalviTo\nCounter\ServiceTool\General"));
            NanoConfigKeyItem item = hive.FindItemByKey("ImageClipPctHigh");
            item.ValueNew = "99.5";
            item.Dirty = true;

            Assert.True(hive.Write() && file.WriteConfigFile());
            Assert.Equal(99.5, NanoWorkflowConfigFile.NewInstance.WorkflowConfig.General.ImageClipPctHigh);

            Assert.True(file.RestoreBackupFile(Path.Combine("DeviceConfig", "backup.xml")), file.Error);
            Assert.Equal(0.0005, file.WorkflowConfig.General.ImageClipPctHigh);
            File.Delete(Path.Combine("DeviceConfig", "backup.xml"));
        }

        [Fact]
        public void WritingRefusesChannelsThatShareAnOrder()
        {
            NanoWorkflowConfigFile file = NanoWorkflowConfigFile.NewInstance;
            file.WorkflowConfig.ZScanMulti.Channels[1].Order = file.WorkflowConfig.ZScanMulti.Channels[0].Order;

            Assert.False(file.WriteConfigFile());
            Assert.StartsWith("Invalid channel order values in: ZScanMulti.Channels.", file.Error);
        }

        [Fact]
        public void SearchWithTheShippedSettingsListsTheMatchingLineOfTheAnalyzersLog()
        {
            // Search Embedded Logs: HWLogFolder is the analyzer's Folders.Logs, where MainController writes its dated system log;
            // the shipped search area is the tool's own log folder too (Logs/ of NDAServiceTool.exe.config's file appender)
            string log = NanoFileHelper.GetDatedPath(NanoWorkflowConfigFile.NewInstance.ScannerConfig.Folders.Logs, "19991231") + @"\19991231_ScanController.log";
            string temp = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            bool toolLogs = !Directory.Exists("Logs");
            NanoFileHelper.AssertFolderExists(log);
            File.WriteAllText(log, "1999-12-31 23:59:59 Error Recovery Log Created...\n");
            Directory.CreateDirectory("Logs");
            Directory.CreateDirectory(temp);
            try
            {
                NanoWorkflow workflow = new NanoWorkflow { LogFolderWorkflows = Path.Combine(temp, "Workflows") };
                workflow.SearchOptions.Config = NanoWorkflowConfigFile.NewInstance.WorkflowConfig.Search; // NanoWorkflowKey.Update

                NanoSearchLogic search = new NanoSearchLogic(new NanoWorkflowHelper(new NanoWorkflowPoster(), null));
                Assert.Equal(TalviTo.DigitalAnalyzer.ServiceTool.Constants.NanoReturnState.Success, search.DoSearch(workflow));
                NanoSearchFileTag tag = Assert.Single(workflow.SearchOptions.ResultsList, t => t.Filepath == new FileInfo(log).FullName);
                Assert.Equal("1999-12-31 23:59:59 ERROR RECOVERY LOG CREATED...", Assert.Single(tag.Lines));
            }
            finally
            {
                File.Delete(log);
                if (toolLogs) Directory.Delete("Logs");
                Directory.Delete(temp, true);
            }
        }

        [Fact]
        public void UpdatingWorkflowPositionsMovesSlot1ToTheDesiredPositionOnce()
        {
            // MainForm: Update Workflow Positions with the stage of the analyzer's config and a desired slot 1 position
            string temp = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(temp);
            NanoWorkflow workflow = new NanoWorkflow { LogFolderWorkflows = Path.Combine(temp, "Workflows"), LogFolderBackup = Path.Combine(temp, "Backup") };
            workflow.UpdateWorklowOptions.Stage = new TalviTo.IO.ConfigSC.StageKey { CartridgeCapacity = 2 };
            workflow.UpdateWorklowOptions.DesiredPosition = new NanoCoordinate(100, 50, 10);

            NanoUpdatePositionsLogic logic = new NanoUpdatePositionsLogic(new NanoWorkflowHelper(new NanoWorkflowPoster(), null));
            try { Assert.Equal(TalviTo.DigitalAnalyzer.ServiceTool.Constants.NanoReturnState.Success, logic.DoUpdateWorkflowPositions(workflow)); }
            finally { Directory.Delete(temp, true); }

            NanoCoordinate slot1 = NanoWorkflowConfigFile.NewInstance.ScannerConfig.Stage.Slot1;
            Assert.Equal(new[] { 100.0, 50, 10 }, new[] { slot1.X, slot1.Y, slot1.Z });
        }

        [Fact]
        public void ACalibrationIterationKeepsTheExpectedFiducialIntensitiesItComputed()
        {
            // NanoAutoCalLogic: ReadAPFFile takes the system APF's options; ProcessResultsData stores each iteration's
            // results in them, and the next iteration reads them back (NanoAPFHelper.GetFidCalParams)
            NanoAutoCalLogic logic = new NanoAutoCalLogic(new NanoWorkflowHelper(new NanoWorkflowPoster(), null));
            using (NanoAPFFile apf = new NanoAPFFile(@"C:\TalviTo\nCounter/SystemData\APF\n6_vDV1.apf"))
            {
                Assert.True(apf.Read(), apf.Error);
                typeof(NanoAutoCalLogic).GetField("m_AlgOptions", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(logic, apf.Parameters);
                NanoFidCalParams results = new NanoFidCalParams { FidIntExp = new NanoChannelValues(new[] { 5000.0, 6000, 7000, 8000 }) };

                Assert.True((bool)typeof(NanoAutoCalLogic).GetMethod("UpdateAlgParameters", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(logic, new object[] { results }));

                NanoFidCalParams next = new NanoAPFHelper().GetFidCalParams(apf.Parameters);
                Assert.Equal(new[] { 5000.0, 6000, 7000, 8000 }, new[] { next.FidIntExp[0], next.FidIntExp[1], next.FidIntExp[2], next.FidIntExp[3] });
            }
        }

        [Fact]
        public void WithoutTheToolsConfigurationFileNothingIsRead()
        {
            File.Delete(Path.Combine("DeviceConfig", "NDAServiceToolConfig.xml"));

            Exception ex = Assert.ThrowsAny<Exception>(() => NanoWorkflowConfigFile.NewInstance);

            Assert.StartsWith("Configuration file missing.", ex.Message);
        }
    }

    // The flatness workflow's math (026 NanoFlatnessLogic): the focus peak of each image corner over a z-scan gives the tilt.
    public class NDAServiceToolFlatnessTests
    {
        static NanoFlatnessMath SetupMath()
        {
            NanoFlatnessMathOptions options = new NanoFlatnessMathOptions { PeakWindowMedian = 3, PeakWindowAverage = 3 };
            options.ScoreSize.Width = options.ScoreSize.Height = 512;
            NanoFlatnessMath math = new NanoFlatnessMath();
            math.Setup(options, new TalviTo.IO.ConfigSC.FovImageInfo { Height = 1440, Width = 1920, PixelSize = 6.45, Magnification = 10 });
            return math;
        }

        // a z-scan of 11 slices whose corner focus scores peak at the given z (NW, NE, SE, SW)
        internal static System.Collections.Generic.List<NanoImageResults> ZScan(params double[] peaks)
        {
            var slices = new System.Collections.Generic.List<NanoImageResults>();
            for (int z = 0; z <= 10; z++)
            {
                NanoImageResults slice = new NanoImageResults { ZPosition = z };
                for (int c = 0; c < 4; c++)
                    slice.FocusScoreCorners[c] = 100 - (z - peaks[c]) * (z - peaks[c]);
                slices.Add(slice);
            }
            return slices;
        }

        [Fact]
        public void CornerFocusPeaksOfAZScanGiveTheTilt()
        {
            // corners NW, NE in focus at z 3, SE, SW at z 7 (the math flips both axes: image to stage)
            NanoTiltResults tilt = SetupMath().ComputeTilt(ZScan(3, 3, 7, 7));

            Assert.Equal(new[] { 7.0, 7.0, 3.0, 3.0 }, new[] { tilt.ZPos.NW, tilt.ZPos.NE, tilt.ZPos.SE, tilt.ZPos.SW });
            Assert.Equal(-4000, tilt.Tilt.X, 6);
            Assert.Equal(0, tilt.Tilt.Y, 6);
        }

        [Fact]
        public void TooFewZSlicesForThePeakWindowsAreRefused()
        {
            NanoFlatnessMath math = SetupMath();

            Assert.Null(math.ComputeTilt(new System.Collections.Generic.List<NanoImageResults> { new NanoImageResults() }));
            Assert.Equal("At least 5 input Z slices required", math.Error);
        }
    }
}
