using System;
using System.IO;
using Microsoft.Win32;
using TalviTo.Utility;
using Xunit;

namespace Program.Tests
{
    public class AlleleDllTests
    {
        [Fact]
        public void ZipRoundTripRestoresFilesAndSkipsIni()
        {
            string root = Path.Combine(Path.GetTempPath(), "allele_" + Path.GetRandomFileName());
            string src = Path.Combine(root, "src");
            string outDir = Path.Combine(root, "out");
            Directory.CreateDirectory(src);
            File.WriteAllText(Path.Combine(src, "run.txt"), "lane 1");
            File.WriteAllText(Path.Combine(src, "setup.ini"), "[x]");

            string zip = Path.Combine(root, "pack.zip");
            FileZipHelper.CreateZip(zip, src, "*.*", false, false);
            FileZipHelper.UnZipFiles(zip, outDir);

            // UnZipFiles joins the output folder and entry name with a backslash, as on the instrument
            Assert.Equal("lane 1", File.ReadAllText(outDir + "\\" + "run.txt"));
            Assert.False(File.Exists(outDir + "\\" + "setup.ini"));
        }

        [Fact]
        public void ZipOfAFolderNamedWithATrailingSeparatorKeepsWholeEntryNames()
        {
            string root = Path.Combine(Path.GetTempPath(), "allele_" + Path.GetRandomFileName());
            string src = Path.Combine(root, "src");
            Directory.CreateDirectory(src);
            File.WriteAllText(Path.Combine(src, "run.txt"), "lane 1");

            string zip = Path.Combine(root, "pack.zip");
            FileZipHelper.CreateZip(zip, src + Path.DirectorySeparatorChar, "*.*", false, false);

            using (var z = new ICSharpCode.SharpZipLib.Zip.ZipFile(zip))
                Assert.Equal("run.txt", z[0].Name);
        }

        [Fact]
        public void SavedRegistryRestoresAShareAndADwordWithTheHighBitSet()
        {
            string root = Path.Combine(Path.GetTempPath(), "allele_" + Path.GetRandomFileName());
            Directory.CreateDirectory(root);
            string node = @"SOFTWARE\TalviTo\AlleleTest" + Guid.NewGuid().ToString("N");
            string saved = Path.Combine(root, "registry.txt"), filter = Path.Combine(root, "filter.txt");
            using (new InstalledRegistryKey())
            try
            {
                using (RegistryKey key = Registry.LocalMachine.CreateSubKey(node))
                {
                    key.SetValue("Share", @"\\server\share");
                    key.SetValue("Logs", @"\\server\logs");
                    key.SetValue("Mask", -1, RegistryValueKind.DWord);
                }
                SettingsHelper.saveRegistry(saved, SettingsHelper.Instrument.GetDefault());
                Registry.LocalMachine.DeleteSubKeyTree(node);
                File.WriteAllText(filter, "[HKEY_LOCAL_MACHINE\\" + node + "]\r\n\"Share\"=\r\n\"Logs\"=\r\n\"Mask\"=\r\n");

                SettingsHelper.restoreRegistry(saved, filter);

                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(node))
                {
                    Assert.Equal(@"\\server\share", key.GetValue("Share"));
                    Assert.Equal(-1, key.GetValue("Mask"));
                }

                // the template backup gives the share back too, and a settings file repaired from the saved
                // values (one value wrong, two missing) checks out afterwards
                string backup = Path.Combine(root, "backup.txt"), settings = Path.Combine(root, "settings.txt");
                SettingsHelper.backupSettings(filter, backup);
                Registry.LocalMachine.DeleteSubKeyTree(node);
                SettingsHelper.restoreRegistry(backup, filter);
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(node))
                    Assert.Equal(@"\\server\share", key.GetValue("Share"));
                File.WriteAllText(settings, "[HKEY_LOCAL_MACHINE\\" + node + "]\r\n\"Share\"=\"old\"\r\n");
                SettingsHelper.checkAllSettings(saved, settings, filter, true);
                Assert.Equal("", SettingsHelper.checkAllSettings(saved, settings, filter, false));
            }
            finally { Registry.LocalMachine.DeleteSubKeyTree(node, false); }
        }
    }
}
