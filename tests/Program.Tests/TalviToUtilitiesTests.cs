using System.Reflection;
using TalviTo.Utilities;
using Xunit;

namespace Program.Tests
{
    public class TalviToUtilitiesTests
    {
        [Fact]
        public void AssemblyInfoReadsTheNamesTheVersionLogsPrint()
        {
            var reader = new nCounterAssemblyInfo();
            nCounterVersionInfo info = reader.GetAssemblyInfo(typeof(nCounterAssemblyInfo).Assembly);
            Assert.NotNull(info);
            Assert.Equal("TalviTo", info.Name);
            Assert.Equal("nCounter", info.ProductName);
            Assert.Equal("TalviTo", info.CompanyName);

            // A null assembly gives null and leaves its reason in Error. An empty file name makes
            // SaveVersionInfo return false with its own message.
            Assert.Null(reader.GetAssemblyInfo(null));
            Assert.Equal("Invalid assembly", reader.Error);
            Assert.False(reader.SaveVersionInfo(typeof(nCounterAssemblyInfo).Assembly, ""));
            Assert.Equal("Invalid file name", reader.Error);
        }
    }
}
