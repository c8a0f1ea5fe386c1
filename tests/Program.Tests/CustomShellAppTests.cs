using System.Configuration;
using System.IO;
using TalviTo.IO;
using TalviTo.IO.ConfigNDA;
using Xunit;

namespace Program.Tests
{
    [Collection("ImagerConfig")] // writes DeviceConfig/nCounterImagerConfig.xml like the other imager-config tests
    public class CustomShellAppTests
    {
        [Fact]
        public void ShellReadsTheStartupModeTheUpdaterLeavesBeforeItsReboot()
        {
            // UpdaterGui (RebootInstrument) writes UpdateInProgress; on the next start the shell reads it
            // (MainWindow.Initialize) and starts the updater instead of the GUI, if the build process is complete.
            Directory.CreateDirectory(ConfigurationManager.AppSettings["ConfigurationPath"]);
            var config = new NanoScannerConfig();
            for (int i = 0; i < 4; i++) config.Fov.Channels[i].Order = i;
            config.Fov.Image.Width = 1920;
            config.Fov.Image.Height = 1440;
            config.State.StartupMode = StateKey.HardwareStartupMode.UpdateInProgress;
            NanoScannerConfigFile.Write(config);

            var state = NanoScannerConfigFile.NewInstance.ScannerConfig.State;
            Assert.Equal(StateKey.HardwareStartupMode.UpdateInProgress, state.StartupMode);
            Assert.Equal(StateKey.HardwareBuildProcess.Complete, state.BuildProcess);
        }
    }
}
