using System;
using Microsoft.Win32;
using TalviTo.Gen3.IvdReportUtils;
using Xunit;

namespace Program.Tests
{
    public class IVDReportUtilsTests
    {
        [Fact]
        public void ReportConfigReadsTheAssayKeyAndBuildsItsPaths()
        {
            // A unique assay name keeps the test off real assay keys and away from other runs.
            string assay = "Test" + Guid.NewGuid().ToString("N");
            string keyPath = ReportConfigInfo.RegKeyAssay + "\\" + assay;
            // the topmost key the test makes (on an instrument the installation made the others): removed again
            string made = keyPath;
            // Each missing parent becomes the topmost created key. The loop stops before the first
            // path segment, so that segment is never deleted.
            for (string up = ReportConfigInfo.RegKeyAssay; up.Contains("\\"); up = up.Substring(0, up.LastIndexOf('\\')))
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(up))
                    if (key == null) made = up;
            // Writing under HKEY_LOCAL_MACHINE needs administrator rights.
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(keyPath))
            {
                key.SetValue("debug", "false");
                key.SetValue("GeneratePDF", "true");
                key.SetValue("GeneratePDFInProcess", "false");
                key.SetValue("AssayPath", @"C:\Assays\Prosigna");
                key.SetValue("MetaDataFolder", "MetaData");
                key.SetValue("ReportFolder", "Reports");
                key.SetValue("BinFolder", "Bin");
                key.SetValue("ExportFolder", "Export");
                key.SetValue("xsl", "report.xsl");
                key.SetValue("ReportAssembly", "Prosigna.Report.dll");
                key.SetValue("ReportNamespace", "Prosigna.Report");
            }
            try
            {
                var info = new ReportConfigInfo();
                // every value is required: the missing ReportClass fails the read and is named
                Assert.False(info.Read(assay));
                Assert.StartsWith("ReportClass-", info.Error);

                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(keyPath, true))
                    key.SetValue("ReportClass", "ProsignaReport");
                info = new ReportConfigInfo();
                Assert.True(info.Read(assay), info.Error);
                Assert.True(info.GeneratePDF);
                // The style file path is AssayPath, then MetaDataFolder, then xsl.
                Assert.Equal(@"C:\Assays\Prosigna\MetaData\report.xsl", info.ReportStyleFile);
                Assert.Equal(@"C:\Assays\Prosigna\Reports", info.ReportFilePath);
                Assert.Equal("ProsignaReport", info.Class);

                // An assay with no key fails the read.
                Assert.False(new ReportConfigInfo().Read("NoSuch" + assay));
            }
            finally { Registry.LocalMachine.DeleteSubKeyTree(made); }
        }
    }
}
