using System;
using System.IO;
using TalviTo.Deployment;
using TalviTo.Gen3.Core;
using Xunit;

namespace Program.Tests
{
    public class SilverShieldCLITests
    {
        // AddUser hands the SilverSHielD CLI its switches, each value quoted as one argument; the CLI's output is logged.
        // A CLI that cannot start makes the call fail with the reason in Error.
        [Fact]
        public void AddUserRunsTheCliWithQuotedSwitchesAndMissingCliFails()
        {
            string dir = Path.Combine(Path.GetTempPath(), "silvershield_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            try
            {
                string cli = Path.Combine(dir, "cli.sh");
                File.WriteAllText(cli, "#!/bin/sh\nfor a in \"$@\"; do echo \"[$a]\"; done\n");
                // The script must be executable to start directly, which ties this test to a
                // Unix-like host.
                System.Diagnostics.Process.Start("chmod", "+x " + cli).WaitForExit();
                var ssh = new SSHServer { CLI = cli, LocalHost = "127.0.0.1", Timeout = 5000, HomeDir = Path.Combine(dir, "home") };
                string log;
                using (var logger = new Logger())
                {
                    Assert.True(logger.Open(dir, "ssh.csv"), logger.Error);
                    log = logger.FilePath;
                    // Logger is static. It is reset before the logger is disposed, so later calls
                    // never write to a disposed logger.
                    SilverShield.Logger = logger;
                    Assert.True(SilverShield.AddUser(ssh, "sprint user", "pw"));
                    SilverShield.Logger = null;
                }
                string text = File.ReadAllText(log);
                // "sprint user" must arrive as one argument despite its space.
                Assert.Contains("[-c]\n[adduser]\n[-username]\n[sprint user]\n[-userpwd]\n[pw]\n[-homedir]\n[" + ssh.HomeDir + "]", text);
                Assert.Contains("[-description]\n[SPRINT export data]", text);

                // A CLI path that does not exist makes the process fail to start.
                ssh.CLI = Path.Combine(dir, "missing.exe");
                Assert.False(SilverShield.DeleteUser(ssh, "sprint user"));
                Assert.StartsWith("Exception deleting SFTP user sprint user", SilverShield.Error);
            }
            finally { Directory.Delete(dir, true); }
        }

        // A CLI that ends with a failure exit code makes the call fail.
        [Fact]
        public void AddUserFailsWhenTheCliExitsWithAnError()
        {
            string dir = Path.Combine(Path.GetTempPath(), "silvershield_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            try
            {
                string cli = Path.Combine(dir, "cli.sh");
                // The script prints output and then exits with 3. The nonzero code alone must fail
                // the call.
                File.WriteAllText(cli, "#!/bin/sh\necho user exists\nexit 3\n");
                System.Diagnostics.Process.Start("chmod", "+x " + cli).WaitForExit();
                var ssh = new SSHServer { CLI = cli, LocalHost = "127.0.0.1", Timeout = 5000, HomeDir = Path.Combine(dir, "home") };

                Assert.False(SilverShield.AddUser(ssh, "sprint user", "pw"));
                Assert.StartsWith("Exception adding SFTP user sprint user", SilverShield.Error);
            }
            finally { Directory.Delete(dir, true); }
        }
    }
}
