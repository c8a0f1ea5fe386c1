using System;
using System.IO;
using System.Linq;
using TalviTo.Gen3.Core;
using Xunit;

namespace Program.Tests
{
    /// <summary>
    /// Shares the device-config collection, so these tests run one at a time with the others that
    /// write settings.
    /// </summary>
    [Collection("DeviceConfig")]
    public class Gen3ConfigurationTests
    {
        // The shipped settings file (024_Gen3Configuration/config/Gen3.xml), found from the test's bin folder.
        private static string ShippedGen3Xml()
        {
            // Walks up from bin to the folder that holds the shipped file. If none does, Parent
            // reaches null and the loop throws.
            var dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            while (!File.Exists(Path.Combine(dir.FullName, "024_Gen3Configuration", "config", "Gen3.xml"))) dir = dir.Parent;
            return Path.Combine(dir.FullName, "024_Gen3Configuration", "config", "Gen3.xml");
        }

        // ReadSettings(path) opens "path\Gen3.xml"; on this machine that is one file name beside path.
        private static SystemConfiguration Read(string xml, out string err, string dir)
        {
            string path = Path.Combine(dir, "cfg");
            Directory.CreateDirectory(path);
            // Joined by hand with a backslash to match the name ReadSettings builds. Path.Combine
            // would give cfg/Gen3.xml, which ReadSettings would not open here.
            File.WriteAllText(path + "\\" + SystemConfiguration.Gen3ConfigName, xml);
            err = null;
            return SystemConfiguration.ReadSettings(path, ref err);
        }

        [Fact]
        public void ShippedSettingsReadAndPointAtThisMachine()
        {
            // A fresh temp folder per test, removed in finally, so runs never read each other's
            // files.
            string dir = Path.Combine(Path.GetTempPath(), "gen3cfg_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            try
            {
                string xml = File.ReadAllText(ShippedGen3Xml());
                string err;
                SystemConfiguration cfg = Read(xml, out err, dir);
                Assert.True(cfg != null, err);
                Assert.Equal("127.0.0.1", cfg.WorkflowServiceInfo.WcfService.Host);
                Assert.Equal("127.0.0.1", cfg.DatabaseServiceInfo.WcfService.Host);
                Assert.Equal("127.0.0.1", cfg.DatabaseInfo.DataSource);
                Assert.Equal("Logs", cfg.FolderInfo.LogFolder);
                Assert.Equal("MMB", cfg.FolderInfo.MMBFolder);
                Assert.Equal(1, cfg.InstrumentGuiInfo.BottleLevelInfo.WasteInfo.VolumeAlertFactor);

                // a section the services need is missing: the read fails and says which
                cfg = Read(xml.Replace("<AutoPrime ", "<Other "), out err, dir);
                Assert.Null(cfg);
                Assert.Equal("Invalid AutoPrime object.", err);
            }
            finally { Directory.Delete(dir, true); }
        }

        [Fact]
        public void EncryptedConfigVectorUpdatesTheSettingsFile()
        {
            string dir = Path.Combine(Path.GetTempPath(), "gen3vec_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            try
            {
                // "cfg\Gen3.xml": XDocument.Load reads it as cfg/Gen3.xml here, FileStream as one name; both hold the file
                string cfgDir = Path.Combine(dir, "cfg");
                Directory.CreateDirectory(cfgDir);
                File.Copy(ShippedGen3Xml(), Path.Combine(cfgDir, "Gen3.xml"));
                // Overwrite is needed because, where the backslash is a separator, this is the
                // same file as the copy above and a plain copy would throw.
                File.Copy(ShippedGen3Xml(), cfgDir + "\\Gen3.xml", true);

                // Fixed static key (bytes 1 to 32) and IOIV (3, 6, ... 48), so the vector written
                // here can be read back by UpdateSystemWithVector. They stay set for later tests.
                ConfigVectorFile.IOKey = Enumerable.Range(1, 32).Select(i => (byte)i).ToArray();
                ConfigVectorFile.IOIV = Enumerable.Range(1, 16).Select(i => (byte)(i * 3)).ToArray();
                ConfigVectorFile cv = ConfigVectorLogic.GetTemplateFileEnableIMS();
                string vector = Path.Combine(dir, "update.cfg");
                Assert.True(cv.Write(vector), cv.Error);
                // The vector is written encrypted, so the setting's name does not appear in its
                // text.
                Assert.DoesNotContain("InstrumentMobileService", File.ReadAllText(vector));

                Assert.True(ConfigVectorLogic.UpdateSystemWithVector(vector, cfgDir));
                string err = null;
                SystemConfiguration cfg = SystemConfiguration.ReadSettings(cfgDir, ref err);
                Assert.True(cfg.InstrumentMobileService.IsEnabled && cfg.InstrumentMobileService.PushNotifications, err);

                // a vector naming a setting the file lacks is refused
                cv.Sets[0].Vectors.Add(new ConfigVector("System/NoSuch/@IsEnabled", "true"));
                // The extra vector names a path the file lacks; UpdateSystemFiles fails and Error
                // names that path.
                Assert.False(cv.UpdateSystemFiles(cfgDir));
                Assert.Contains("System/NoSuch/@IsEnabled", cv.Error);
            }
            finally { Directory.Delete(dir, true); }
        }
    }
}
