using System;
using System.IO;
using MgrClient;
using Xunit;

namespace Program.Tests
{
    public class ServiceReferenceTests
    {
        [Fact]
        public void ConnectClientReportsABadAddress()
        {
            var mgr = new ManagerClient();
            // Error files the client may drop in the working directory are noted first. Only new
            // ones are deleted afterwards.
            var before = Directory.GetFiles(".", "*Error*.txt");
            try
            {
                Assert.False(mgr.ConnectClient("no address"));
                Assert.Null(mgr.ClientInstance);
            }
            finally
            {
                foreach (var f in Directory.GetFiles(".", "*Error*.txt"))
                    if (Array.IndexOf(before, f) < 0) File.Delete(f);
            }
        }
    }
}
