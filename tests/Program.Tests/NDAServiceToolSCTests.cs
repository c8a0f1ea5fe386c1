using System;
using System.IO;
using TalviTo.DigitalAnalyzer.ServiceTool;
using TalviTo.IO;
using TalviTo.IO.ConfigNDA;
using Xunit;

namespace Program.Tests
{
    // The service tool's configuration (026): NDAServiceToolConfig.xml beside the imager config in ConfigurationPath.
    [Collection("ImagerConfig")]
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
        public void WithoutTheToolsConfigurationFileNothingIsRead()
        {
            File.Delete(Path.Combine("DeviceConfig", "NDAServiceToolConfig.xml"));

            Exception ex = Assert.ThrowsAny<Exception>(() => NanoWorkflowConfigFile.NewInstance);

            Assert.StartsWith("Configuration file missing.", ex.Message);
        }
    }
}
