using System.IO;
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
    }
}
