using System;
using System.IO;
using System.Linq;
using WebAppModern.Admin;
using Xunit;

namespace Program.Tests
{
    // The download-logs job of the web app: SystemLog finds the logs under C:\TalviTo (a folder of that name
    // in the working directory here) and copies them into the zip folder.
    public class WebAppModernTests
    {
        static string MakeLog(string folder, string name, DateTime written)
        {
            Directory.CreateDirectory(folder);
            string path = Path.Combine(folder, name);
            File.WriteAllText(path, name);
            File.SetLastWriteTime(path, written);
            return path;
        }

        [Fact]
        public void GetLogsTakesTheNewestFileOfEachFolderOrThoseInTheDateRange()
        {
            string accession = "WebTest" + Guid.NewGuid().ToString("N");
            string folder = Path.Combine(@"C:\TalviTo", "Gen3", "LogData", "ProcessLogs", accession);
            try
            {
                MakeLog(folder, "old.log", new DateTime(2020, 1, 5, 10, 0, 0));
                MakeLog(folder, "new.log", new DateTime(2020, 3, 1, 23, 0, 0));

                var mine = SystemLog.GetLogs(true, null, null).Where(l => l.FullFolderPath.EndsWith(accession)).ToList();
                Assert.Equal("new.log", Assert.Single(mine).FileName);
                Assert.Equal(Path.Combine("Gen3", "LogData", "ProcessLogs", accession), mine[0].FolderName);

                mine = SystemLog.GetLogs(false, new DateTime(2020, 1, 1), new DateTime(2020, 1, 5))
                    .Where(l => l.FullFolderPath.EndsWith(accession)).ToList();
                Assert.Equal("old.log", Assert.Single(mine).FileName);
                Assert.Equal(2, SystemLog.GetLogs(false, null, null).Count(l => l.FullFolderPath.EndsWith(accession)));
            }
            finally { Directory.Delete(folder, true); }
        }

        [Fact]
        public void CopyToPutsTheLogUnderTheDestinationInPlaceOfTheSourceRoot()
        {
            string root = Path.Combine(Path.GetTempPath(), "WebTest" + Guid.NewGuid().ToString("N"));
            try
            {
                string source = Path.Combine(root, "src", "nCounter", "LogData");
                MakeLog(source, "run.log", DateTime.Now);
                var log = new SystemLog { FullFolderPath = source, FileName = "run.log" };

                string copied = log.CopyTo(Path.Combine(root, "zip"), Path.Combine(root, "src"), "");

                Assert.Equal(Path.Combine(root, "zip", "nCounter", "LogData", "run.log"), copied);
                Assert.Equal("run.log", File.ReadAllText(copied));
            }
            finally { Directory.Delete(root, true); }
        }
    }
}
