using System;
using System.IO;
using System.Linq;
using TalviTo.IO;
using TalviTo.IO.Constants;
using TalviTo.NanoIO;
using TalviTo.IO.ConfigSC;
using Xunit;

namespace Program.Tests
{
    /// <summary>
    /// Tests in the "DeviceConfig" collection run one after another, never alongside SourcesTests,
    /// which carries the same collection.
    /// </summary>
    [Collection("DeviceConfig")]
    public class NanoIOTests
    {
        [Fact]
        public void ConfigNavigatorFindsAKeyByPathAndUpdatesItInTheScannerConfig()
        {
            var config = new NanoScannerConfig();

            // Path segments are separated by backslashes, starting from "nCounter".
            ConfigPropertyInfo spf = NanoConfigNavigator.GetPropertyByPath(config, @"nCounter\DigitalAnalyzer\Settings\FileNameDefaultSPF");
            spf.UpdatePropertyValue("SPF-0042");
            ConfigPropertyInfo threads = NanoConfigNavigator.GetPropertyByPath(config, @"nCounter\DigitalAnalyzer\Settings\AnalysisThreads");
            // UpdatePropertyValue takes text and stores it as the property's type, so "6" becomes
            // the int 6 asserted below.
            threads.UpdatePropertyValue("6");

            Assert.Equal("SPF-0042", config.Settings.FileNameDefaultSPF);
            Assert.Equal(6, config.Settings.AnalysisThreads);
            Assert.True(threads.IsValue);
            // members the XML leaves out are not offered (ScannerID comes from the registry)
            Assert.False(NanoConfigNavigator.GetProperties(config.Settings).ContainsKey("ScannerID"));
        }

        [Fact]
        public void ApfReadsReporterParametersTransformsBleedThroughAndKeys()
        {
            // A unique temp name keeps concurrent runs from sharing a file. The finally deletes it
            // even when an assertion fails.
            string path = Path.Combine(Path.GetTempPath(), "NanoIOTests_" + Guid.NewGuid().ToString("N") + ".APF");
            File.WriteAllLines(path, new[]
            {
                "[AlgReporter]", "MaxSegPerCh=7", "SpotToSpotMin=1.5", "ChannelTransformG2=0.25", "BldThrMapG-relativeR=3.169e-01",
                "[ICCC]", "CorrectionMode=1", "DynamicHighSpikeCount=3", "DynamicSpikeMathMode=0", "FlatInverseRate=0.5", "InverseRateMax=2", "LimitInverseRate=true",
                "[Registration]", "EnableResearch=false", "PassRadiusCleanup=1", "SearchRadiusCleanup=2", "SearchRadiusInitial=3", "SearchRadiusMax=4", "FocusFieldIntensityMultiplier=1.2",
                "[SpotDensityLimit]", "Enable=true", "SkipRemainingChannels=false", "ValuePerSquareUM=0.3",
            });
            try
            {
                var apf = new NanoAPFFile(path);
                Assert.True(apf.Read(), apf.Error);
                Assert.Equal(7, apf.Parameters.GetMaxSegPerCh());
                Assert.Equal(1.5f, apf.Parameters.GetSpotToSpotMin());
                // ChannelTransformG2 is expected at [1, 1] and the "G-relativeR" bleed-through key
                // at [1, 3]. "3.169e-01" checks that exponent notation reads as 0.3169.
                Assert.Equal(0.25f, apf.Parameters.GetPredefinedChannelTransforms()[1, 1]);
                Assert.Equal(0.3169f, apf.Parameters.GetBleedThroughMap()[1, 3]);
                // CorrectionMode=1 must read as InvCorrectionMode.FlatRate.
                Assert.Equal(InvCorrectionMode.FlatRate, apf.Parameters.ICCC.CorrectionMode);
                Assert.Equal(4.0, apf.Parameters.Registration.SearchRadiusMax);
                Assert.True(apf.Parameters.SpotDensityLimit.Enable);
            }
            finally { File.Delete(path); }
        }

        [Fact]
        public void ApfDecimalsAreReadTheSameWithACommaDecimalLocale()
        {
            string path = Path.Combine(Path.GetTempPath(), "NanoIOTests_" + Guid.NewGuid().ToString("N") + ".APF");
            File.WriteAllLines(path, new[]
            {
                "[AlgReporter]", "MaxSegPerCh=7", "SpotToSpotMin=1.5", "ChannelTransformG2=0.25", "BldThrMapG-relativeR=0.3169",
                "[ICCC]", "CorrectionMode=1", "DynamicHighSpikeCount=3", "DynamicSpikeMathMode=0", "FlatInverseRate=0.5", "InverseRateMax=2", "LimitInverseRate=true",
                "[Registration]", "EnableResearch=false", "PassRadiusCleanup=1", "SearchRadiusCleanup=2", "SearchRadiusInitial=3", "SearchRadiusMax=4.5", "FocusFieldIntensityMultiplier=1.2",
                "[SpotDensityLimit]", "Enable=true", "SkipRemainingChannels=false", "ValuePerSquareUM=0.3",
            });
            var culture = System.Threading.Thread.CurrentThread.CurrentCulture;
            // de-DE uses a comma as its decimal separator, so a culture-sensitive parse would
            // misread "1.5". Every decimal below must still come out as written.
            System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
            try
            {
                var apf = new NanoAPFFile(path);
                Assert.True(apf.Read(), apf.Error);
                Assert.Equal(1.5f, apf.Parameters.GetSpotToSpotMin());
                Assert.Equal(0.25f, apf.Parameters.GetPredefinedChannelTransforms()[1, 1]);
                Assert.Equal(0.3169f, apf.Parameters.GetBleedThroughMap()[1, 3]);
                Assert.Equal(4.5, apf.Parameters.Registration.SearchRadiusMax);
                Assert.Equal(1.2, apf.Parameters.Registration.FocusFieldIntensityMultiplier);
                Assert.Equal(0.5, apf.Parameters.ICCC.FlatInverseRate);
            }
            finally
            {
                // Restore the culture so later tests on this thread are unaffected.
                System.Threading.Thread.CurrentThread.CurrentCulture = culture;
                File.Delete(path);
            }
        }

        [Fact]
        public void ChannelOrdersMustBeZeroToThreeAndUnique()
        {
            // Orders 3, 2, 1, 0 form a permutation of 0..3, so the set is valid.
            FovChannel[] channels = Enumerable.Range(0, 4).Select(i => new FovChannel { Order = 3 - i }).ToArray();
            Assert.True(NanoScannerConfigFile.ValidateChannelOrders(channels));

            // Channel 2 already has order 1, so this duplicate must be rejected.
            channels[0].Order = 1;
            Assert.False(NanoScannerConfigFile.ValidateChannelOrders(channels));
            // Orders 4, 2, 1, 0 are unique, but 4 is outside 0..3.
            channels[0].Order = 4;
            Assert.False(NanoScannerConfigFile.ValidateChannelOrders(channels));
        }
    }
}
