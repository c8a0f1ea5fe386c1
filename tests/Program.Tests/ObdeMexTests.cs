using System.IO;
using TalviTo.Net;
using TalviTo.Net.Constants;
using Xunit;

namespace Program.Tests
{
    public class ObdeMexTests
    {
        [Fact]
        public void DiskSpaceIsReportedInTheAskedUnit()
        {
            string root = Path.GetPathRoot(Path.GetTempPath());
            using (var bytes = new NanoDiskInfo(root, DiskSpaceType.Bytes))
            using (var mbytes = new NanoDiskInfo(root, DiskSpaceType.MBytes))
            {
                Assert.True(bytes.Result, bytes.Error);
                Assert.True(bytes.Total > 0);
                Assert.Equal(bytes.Total / (1024 * 1024), mbytes.Total, 3);
            }
        }
    }
}
