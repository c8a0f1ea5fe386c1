using System;
using System.IO;
using TalviTo.Gen3.Core;
using Xunit;

namespace Program.Tests
{
    public class NanoLoggerTests
    {
        [Fact]
        public void ComponentLogWritesTimedLinesToItsFile()
        {
            string dir = Path.Combine(Path.GetTempPath(), "nanologger_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            try
            {
                string file;
                // The file is read only after the using block ends, so the logger is disposed
                // first.
                using (var logger = new Logger())
                {
                    Assert.True(logger.Initialize(Path.Combine(dir, "Logs"), "WorkflowMgr"), logger.Error);
                    file = logger.FilePath;
                    Assert.EndsWith("_EventLog.csv", file);
                    logger.LogMessage("run started");
                    // This call writes nothing, which is why only two lines are expected below.
                    logger.LogMessage("", true); // empty messages are not written
                    logger.LogMessage("raw line", false);
                }
                string[] lines = File.ReadAllLines(file);
                Assert.Equal(2, lines.Length);
                // A timed line starts with an eight-digit date and a time to milliseconds, then a
                // comma and a space. With false, the message is written alone.
                Assert.Matches(@"^\d{8} \d\d:\d\d:\d\d\.\d{3}, run started$", lines[0]);
                Assert.Equal("raw line", lines[1]);
            }
            finally { Directory.Delete(dir, true); }
        }
    }
}
