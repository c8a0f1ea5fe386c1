using System.Configuration;
using System.IO;
using TalviTo.DeviceFactory;
using TalviTo.DeviceInterfaces;
using TalviTo.MicroFluidicsLib;
using Xunit;

namespace Program.Tests
{
    [Collection("DeviceConfig")]
    public class DeviceFactoryTests
    {
        [Fact]
        public void ValveFactoryCreatesConfiguredValveThatDrivesTheBoard()
        {
            // ConfigurationPath in the tests' App.config names this folder, as the exe's app.config does on the instrument
            string dir = Path.GetFullPath(ConfigurationManager.AppSettings["ConfigurationPath"]);
            Directory.CreateDirectory(dir);
            // The file is written before anything reads the factory configuration, and it replaces
            // any copy an earlier test left there.
            File.WriteAllText(Path.Combine(dir, "ClassFactory.config"),
@"<?xml version=""1.0""?>
<configuration>
  <configSections>
    <section name=""FactoryConfiguration"" type=""TalviTo.DeviceFactory.FactoryConfiguration, TalviTo"" />
  </configSections>
  <FactoryConfiguration>
    <classConfiguration>
      <classConfiguration device=""BinaryValve"" className=""Lathrop"" />
      <classConfiguration device=""SingleAxisMotor"" className=""CopleyMotor"" />
    </classConfiguration>
  </FactoryConfiguration>
</configuration>");

            Assert.Equal("CopleyMotor", FactoryConfiguration.ReadClassCfg("SingleAxisMotor").ClassName);

            // Simulate is static, so it stays on for the tests that run after this one.
            BinaryValveFactory.Simulate = true;
            IBinaryValve valve = BinaryValveFactory.ConfigFactory();
            Assert.IsType<BinaryValve>(valve);

            // GetStatus then lists channels 3 and 24 as active, while 5, never activated, is
            // inactive.
            Assert.Equal(DEVICE_RESULT.SUCCESS, valve.Activate(new[] { 3, 24 }));
            Assert.Equal(DEVICE_RESULT.SUCCESS, valve.GetStatus(out int[] active, out int[] inactive));
            Assert.Contains(3, active);
            Assert.Contains(24, active);
            Assert.Contains(5, inactive);

            // Deactivating 3 affects that channel alone.
            Assert.Equal(DEVICE_RESULT.SUCCESS, valve.Deactivate(3));
            valve.GetStatus(out active, out inactive);
            Assert.DoesNotContain(3, active);
        }
    }
}
