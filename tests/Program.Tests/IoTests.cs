using System.IO;
using System.Linq;
using TalviTo.DigitalAnalyzer.SC2;
using TalviTo.IO;
using TalviTo.IO.ConfigNDA;
using Xunit;

namespace Program.Tests
{
    /// <summary>
    /// Tests in one xUnit collection never run in parallel. These tests and the service host tests
    /// share the DeviceConfig files.
    /// </summary>
    [Collection("DeviceConfig")]
    public class IoTests
    {
        [Fact]
        public void SampleLanesAlternateOverThePhysicalRowsAndMapBack()
        {
            int[] physical = Enumerable.Range(1, 12).Select(SystemHelper.MapSampleLaneToPhysicalLane).ToArray();

            // Sample lanes 1 to 6 take the odd physical rows and lanes 7 to 12 the even ones.
            Assert.Equal(new[] { 1, 3, 5, 7, 9, 11, 2, 4, 6, 8, 10, 12 }, physical);
            Assert.Equal(Enumerable.Range(1, 12), physical.Select(SystemHelper.MapPhysicalLaneToSampleLane));
            // A lane outside 1 to 12 maps to 0.
            Assert.Equal(0, SystemHelper.MapSampleLaneToPhysicalLane(13));
        }

        [Theory]
        [InlineData("C1234AB", true)]
        [InlineData("C12-34", false)]
        [InlineData("", false)]
        public void CartridgeBarcodeIsLettersAndDigitsOnly(string barcode, bool valid)
        {
            Assert.Equal(valid, SystemHelper.IsBarcodeValid(barcode));
        }

        [Fact]
        public void FocusStepperVisitsEveryPosition()
        {
            // It starts at 10 and takes 4 positions 0.5 apart, so it ends at 11.5.
            var stepper = new NanoFocusStepper(10, 0.5, 4);
            var positions = new System.Collections.Generic.List<double>();
            while (stepper.HasNext())
                positions.Add(stepper.GetNext());

            Assert.Equal(new[] { 10, 10.5, 11, 11.5 }, positions);
        }

        [Fact]
        public void HotPixelsAreTheBrightestEvenWhenThresholdPixelsComeFirst()
        {
            // dark image 4x1: two pixels at the threshold intensity 5 before the brightest (9); top 2 = 9 and one 5
            ushort[] raw = { 5, 5, 9, 1 };
            // The histogram is indexed by intensity, so it needs room for the largest value, 9.
            int[] hist = new int[16];
            foreach (ushort v in raw)
                hist[v]++;
            // Pinning keeps the array's address fixed while it is read through a raw pointer. It
            // is freed even on failure.
            var handle = System.Runtime.InteropServices.GCHandle.Alloc(raw, System.Runtime.InteropServices.GCHandleType.Pinned);
            try
            {
                NanoPixel[] top = new DarkNoiseHelper(1, 4).GetHotPixels(handle.AddrOfPinnedObject(), hist, 2);

                // Results come dimmest first. The brightest pixel, 9, sits at index 2 of the row.
                Assert.Equal(new[] { 5, 9 }, top.Select(p => p.ADU));
                Assert.Equal(2, top[1].X);
            }
            finally
            {
                handle.Free();
            }
        }

        [Fact]
        public void ScannerSetupWithoutTheDefaultCheckerboardIsRefused()
        {
            var config = new NanoScannerConfig();
            config.Settings.SimulateHW = SettingsKey.SimulationMode.DisableIC;
            config.Settings.FileNameDefaultSPF = "Missing.SPF";
            for (int i = 0; i < 4; i++)
                config.Fov.Channels[i].Order = i;
            // The config file is written under DeviceConfig relative to the current directory, so
            // the folder must exist.
            Directory.CreateDirectory("DeviceConfig");
            NanoScannerConfigFile.Write(config);
            try
            {
                var controller = new NanoScanController();

                Assert.False(controller.Setup());
                // The error names the missing checkerboard file.
                Assert.StartsWith("File does not exist: ", controller.Error);
                Assert.EndsWith("Missing.SPF", controller.Error);
            }
            finally
            {
                // Removing the written config keeps it from reaching later tests in the
                // collection.
                File.Delete(Path.Combine("DeviceConfig", "nCounterImagerConfig.xml"));
            }
        }
    }
}
