using System.IO;
using System.Linq;
using TalviTo.DigitalAnalyzer.SC2;
using TalviTo.IO;
using TalviTo.IO.ConfigNDA;
using Xunit;

namespace Program.Tests
{
    [Collection("DeviceConfig")]
    public class IoTests
    {
        [Fact]
        public void SampleLanesAlternateOverThePhysicalRowsAndMapBack()
        {
            int[] physical = Enumerable.Range(1, 12).Select(SystemHelper.MapSampleLaneToPhysicalLane).ToArray();

            Assert.Equal(new[] { 1, 3, 5, 7, 9, 11, 2, 4, 6, 8, 10, 12 }, physical);
            Assert.Equal(Enumerable.Range(1, 12), physical.Select(SystemHelper.MapPhysicalLaneToSampleLane));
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
        public void ScannerSetupWithoutTheDefaultCheckerboardIsRefused()
        {
            var config = new NanoScannerConfig();
            config.Settings.SimulateHW = SettingsKey.SimulationMode.DisableIC;
            config.Settings.FileNameDefaultSPF = "Missing.SPF";
            for (int i = 0; i < 4; i++)
                config.Fov.Channels[i].Order = i;
            Directory.CreateDirectory("DeviceConfig");
            NanoScannerConfigFile.Write(config);
            try
            {
                var controller = new NanoScanController();

                Assert.False(controller.Setup());
                Assert.StartsWith("File does not exist: ", controller.Error);
                Assert.EndsWith("Missing.SPF", controller.Error);
            }
            finally
            {
                File.Delete(Path.Combine("DeviceConfig", "nCounterImagerConfig.xml"));
            }
        }
    }
}
