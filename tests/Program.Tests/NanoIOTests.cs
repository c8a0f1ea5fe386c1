using System.Linq;
using TalviTo.IO;
using TalviTo.IO.ConfigSC;
using Xunit;

namespace Program.Tests
{
    public class NanoIOTests
    {
        [Fact]
        public void ConfigNavigatorFindsAKeyByPathAndUpdatesItInTheScannerConfig()
        {
            var config = new NanoScannerConfig();

            ConfigPropertyInfo spf = NanoConfigNavigator.GetPropertyByPath(config, @"nCounter\DigitalAnalyzer\Settings\FileNameDefaultSPF");
            spf.UpdatePropertyValue("SPF-0042");
            ConfigPropertyInfo threads = NanoConfigNavigator.GetPropertyByPath(config, @"nCounter\DigitalAnalyzer\Settings\AnalysisThreads");
            threads.UpdatePropertyValue("6");

            Assert.Equal("SPF-0042", config.Settings.FileNameDefaultSPF);
            Assert.Equal(6, config.Settings.AnalysisThreads);
            Assert.True(threads.IsValue);
            // members the XML leaves out are not offered (ScannerID comes from the registry)
            Assert.False(NanoConfigNavigator.GetProperties(config.Settings).ContainsKey("ScannerID"));
        }

        [Fact]
        public void ChannelOrdersMustBeZeroToThreeAndUnique()
        {
            FovChannel[] channels = Enumerable.Range(0, 4).Select(i => new FovChannel { Order = 3 - i }).ToArray();
            Assert.True(NanoScannerConfigFile.ValidateChannelOrders(channels));

            channels[0].Order = 1;
            Assert.False(NanoScannerConfigFile.ValidateChannelOrders(channels));
            channels[0].Order = 4;
            Assert.False(NanoScannerConfigFile.ValidateChannelOrders(channels));
        }
    }
}
