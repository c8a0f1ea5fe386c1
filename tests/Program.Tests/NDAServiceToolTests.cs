using System.IO;
using TalviTo.DigitalAnalyzer.SC2;
using TalviTo.DigitalAnalyzer.ServiceTool;
using Xunit;

namespace Program.Tests
{
    // The service tool program (035), beneath its forms.
    public class NDAServiceToolTests
    {
        [Theory]
        [InlineData(NanoStatusType.Success, true, WorkflowViewStatus.Complete)]
        [InlineData(NanoStatusType.Failure, true, WorkflowViewStatus.Cancelled)]
        [InlineData(NanoStatusType.Failure, false, WorkflowViewStatus.Failed)]
        public void CompletedWorkflowIsListedAsCompleteCancelledOrFailed(NanoStatusType status, bool cancelled, WorkflowViewStatus expected)
        {
            // With Success the view status is Complete even when cancelled is set.
            Assert.Equal(expected, StatusViewHelper.GetWorkflowViewStatus(status, cancelled));
        }

        [Fact]
        public void AnalysisControllerVersionLogListsTheLibraryReferences()
        {
            // NanoPipelineLogger.InitializeAndStartLogs (Scan from CDF): the library references WPF, which Mono lacks
            string path = Path.GetTempFileName();
            // GetTempFileName creates the file; deleting it means the file read below holds only
            // what SaveVersionInfo wrote.
            File.Delete(path);
            try
            {
                var info = new TalviTo.Utilities.nCounterAssemblyInfo();
                Assert.True(info.SaveVersionInfo(typeof(TalviTo.nCounter.Pipeline.NanoAnalysisController).Assembly, path), info.Error);
                // Each reference is listed as "::Name," in the saved text.
                Assert.Contains("::PresentationCore,", File.ReadAllText(path));
            }
            finally
            {
                File.Delete(path);
            }
        }
    }

    // The analyzer start of the tool (MainForm.LinkScanController) with the tool's shipped configuration and SPF files.
    [Collection("DeviceConfig")]
    public class NDAServiceToolStartTests
    {
        [Fact]
        public void AnalyzerSetupReadsTheShippedCheckerboards()
        {
            Directory.CreateDirectory("DeviceConfig");
            // The overwrite copy is the same one the other DeviceConfig classes make; the
            // collection keeps them from running at once.
            File.Copy(Path.Combine("NDAServiceToolConfig", "nCounterImagerConfig.xml"), Path.Combine("DeviceConfig", "nCounterImagerConfig.xml"), true);
            try
            {
                var controller = new NanoScanController();

                Assert.True(controller.Setup(false), controller.Error);
                Assert.Equal(8, controller.DetermineMaxFovCount());
            }
            finally
            {
                File.Delete(Path.Combine("DeviceConfig", "nCounterImagerConfig.xml"));
            }
        }

        [Fact]
        public void ScanSetupsCartridgeIsScannedWithTheShippedSimulatedSettings()
        {
            // Scan from CDF, each (continuous) iteration: slot 1, lane 1 of 8 FOVs; the light engine is tried once, surface
            // detection focuses, edge detection finds no edge in the simulated images, the lane holds the default checkerboard,
            // autofocus has a z-range; dark image correction is off
            Directory.CreateDirectory("DeviceConfig");
            File.Copy(Path.Combine("NDAServiceToolConfig", "nCounterImagerConfig.xml"), Path.Combine("DeviceConfig", "nCounterImagerConfig.xml"), true);
            var controller = new NanoScanController();
            var done = new System.Threading.ManualResetEvent(false);
            System.ComponentModel.AsyncCompletedEventArgs result = null;
            // One event and one result serve both startup and scan. done is reset before the scan
            // so that the second wait sees only ScanCompleted.
            controller.StartupCompleted += (s, e) => { result = e; done.Set(); };
            controller.ScanCompleted += (s, e) => { result = e; done.Set(); };
            try
            {
                // && stops at a failed Setup, so StartupAsync is never called then, and Error
                // gives the reason.
                Assert.True(controller.Setup(false) && controller.StartupAsync(), controller.Error);
                Assert.True(done.WaitOne(60000) && result.Error == null);
                var cart = new TalviTo.IO.NanoCartridge { ID = "ScanSetup", Index = 0, Date = TalviTo.IO.NanoDateTime.Now.Date };
                var lane = new TalviTo.IO.NanoLane { ID = 1, FovCount = 8, SampleID = "s1" };
                lane.Sample.ID = "s1";
                lane.Sample.GeneRLF = "n6_vDV1-pBBs-972c";
                // Lanes are keyed by their ID.
                cart.LaneList.Add(lane.ID, lane);
                done.Reset();

                Assert.True(controller.ScanAsyncAdd(cart) && controller.ScanAsync(), controller.Error);

                Assert.True(done.WaitOne(60000));
                Assert.Null(result.Error);
            }
            finally
            {
                // In finally so the controller is shut down even when an assert fails.
                controller.Shutdown();
                File.Delete(Path.Combine("DeviceConfig", "nCounterImagerConfig.xml"));
            }
        }

        [Theory]
        [InlineData("n6_vDV1.apf")]
        [InlineData("n6_vDV1_default.apf")]
        public void ShippedSystemApfIsReadByTheAnalysisReader(string name)
        {
            // NanoAnalysisController.Initialize looks for <System>\APF\n6_vDV1.apf; Restore Default copies the default over it
            string path = string.Format("{0}\\APF\\{1}", Path.Combine(@"C:\TalviTo\nCounter", "SystemData"), name);
            using (var apf = new TalviTo.NanoIO.NanoAPFFile(path))
            {
                Assert.True(apf.Read(), apf.Error);
                Assert.Equal(1.0, apf.Parameters.Registration.FocusFieldIntensityMultiplier);
            }
        }

        [Fact]
        public void SimulatedDoorStateIsReadFromTheShippedSimulationFile()
        {
            // every workflow first asks the door state (NanoWorkflowController.AssertHWSetup)
            Assert.Equal(TalviTo.Gen3.CC.ISTATE_CODE.NO, new TalviTo.Gen3.CC.OEMControllerSimulate().IsDrawerOpen());
        }

        [Fact]
        public void SimulatedBottleBarcodeIsReadFromTheShippedSimulationFile()
        {
            // Read Bottle Barcode (NanoBottleReadLogic) reads the bottle the tool names BOTTLE_TYPE_WELLION
            var oem = new TalviTo.Gen3.CC.OEMControllerSimulate();
            string barcode;

            Assert.Equal(TalviTo.Gen3.CC.IRESULT_CODE.OK, oem.ReadBottleBarcode(nCounterHW.Shared.Types.BOTTLE_TYPE.BOTTLE_TYPE_WELLION, out barcode));
            // The barcode is the one in the shipped simulation file.
            Assert.Equal("B1234CL", barcode);
        }
    }
}
