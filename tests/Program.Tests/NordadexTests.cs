using System.Configuration;
using System.IO;
using nCounterHW.Shared.Types;
using TalviTo.Utility;
using TalviTo.Utility.MotionControl;
using Xunit;

namespace Program.Tests
{
    public class NordadexTests
    {
        static CopleyStepnet StartedStage(short node)
        {
            // Init and Start must both succeed before homing or moving. Soft limits are -10 to 100
            // um.
            var stage = new CopleyStepnet(new CopleyStepnet.CopleySettings
            {
                CanPort = "CAN0", CanNode = node, Lead = 1.0, MoveTimeoutMs = 1000, HomeTimeoutMs = 1000,
                NegativeSoftwareLimitUm = -10, PositiveSoftwareLimitUm = 100
            });
            Assert.Equal(RESULT.RESULT_OK, stage.Init());
            Assert.Equal(RESULT.RESULT_OK, stage.Start());
            return stage;
        }

        [Fact]
        public void StageHomesThenMovesAndReportsPosition()
        {
            var stage = StartedStage(41);
            // A move before Home is refused.
            Assert.Equal(RESULT.STAGE_MUST_BE_HOMED_TO_MOVE, stage.MoveTo(5.0));
            Assert.Equal(RESULT.RESULT_OK, stage.Home());
            Assert.True(stage.IsHomed);
            Assert.Equal(RESULT.RESULT_OK, stage.MoveTo(42.5));
            Assert.Equal(RESULT.RESULT_OK, stage.WhereNow(out double pos));
            // The position is compared to 6 decimal places.
            Assert.Equal(42.5, pos, 6);
        }

        [Fact]
        public void MoveBelowSoftLimitIsRefused()
        {
            var stage = StartedStage(42);
            stage.Home();
            // -20 is below the -10 limit. The refused move must leave the stage at 0, where homing
            // left it.
            Assert.Equal(RESULT.RESS_POSITION_OUTSIDE_SOFT_LIMIT, stage.MoveTo(-20.0));
            stage.WhereNow(out double pos);
            Assert.Equal(0.0, pos, 6);
        }

        // a library's settings as its Settings.Designer.cs declares them: each with a built-in default
        sealed class LibrarySettings : ApplicationSettingsBase
        {
            /// <summary>
            /// DefaultSettingValue is what the getter returns when no config file supplies the
            /// setting.
            /// </summary>
            [ApplicationScopedSetting, DefaultSettingValue("5000")]
            public double PumpAcceleration { get { return (double)this["PumpAcceleration"]; } }
            [ApplicationScopedSetting, DefaultSettingValue("1")]
            public short PumpCanNode { get { return (short)this["PumpCanNode"]; } }
        }

        [Fact]
        public void InstrumentConfigurationOverridesItsSettingsAndTheOthersKeepTheirDefaults()
        {
            // DllAppConfigFile.Update reads <ConfigurationPath>/<dll>.config over the library's settings, as MicroFluidicsLibrary does
            string dir = Path.GetFullPath(ConfigurationManager.AppSettings["ConfigurationPath"]);
            // ConfigurationPath may not exist yet on a fresh run.
            Directory.CreateDirectory(dir);
            string config = Path.Combine(dir, "PumpLib.dll.config");
            // Only PumpCanNode is named here, so PumpAcceleration must keep its default of 5000.
            File.WriteAllText(config,
@"<?xml version=""1.0""?>
<configuration>
  <configSections>
    <sectionGroup name=""applicationSettings"" type=""System.Configuration.ApplicationSettingsGroup, System"">
      <section name=""PumpLib.Properties.Settings"" type=""System.Configuration.ClientSettingsSection, System"" />
    </sectionGroup>
  </configSections>
  <applicationSettings>
    <PumpLib.Properties.Settings>
      <setting name=""PumpCanNode"" serializeAs=""String""><value>3</value></setting>
    </PumpLib.Properties.Settings>
  </applicationSettings>
</configuration>");
            try
            {
                var settings = new LibrarySettings();
                var cfg = new DllAppConfigFile();
                // Update takes the dll location as a file URI. Only the .config beside it is
                // written; the dll itself is never created.
                Assert.True(cfg.Update(settings, new System.Uri(Path.Combine(dir, "PumpLib.dll")).AbsoluteUri));
                Assert.Equal(3, settings.PumpCanNode);
                Assert.Equal(5000.0, settings.PumpAcceleration);
            }
            finally { File.Delete(config); }
        }
    }
}
