using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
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
                // MBytes means 1024 * 1024 bytes, e.g. 2147483648 bytes is 2048. The comparison is
                // to 3 decimals.
                Assert.Equal(bytes.Total / (1024 * 1024), mbytes.Total, 3);
            }
        }

        // An FTP server on localhost holding its files in memory (one folder, passive mode, user "svc" password "pw").
        sealed class FtpServer : System.IDisposable
        {
            /// <summary>
            /// Port 0 lets the OS choose a free port. Port reads it back after Start.
            /// </summary>
            readonly TcpListener control = new TcpListener(IPAddress.Loopback, 0);
            public readonly Dictionary<string, byte[]> Files = new Dictionary<string, byte[]>();
            public int Port => ((IPEndPoint)control.LocalEndpoint).Port;

            public FtpServer()
            {
                control.Start();
                // The accept loop never exits on its own. Stopping the listener in Dispose makes
                // the pending accept throw, which ends it.
                Task.Run(async () => { while (true) { var client = await control.AcceptTcpClientAsync(); var _ = Task.Run(() => Serve(client)); } });
            }

            public void Dispose() { control.Stop(); }

            async Task Serve(TcpClient client)
            {
                using (client)
                {
                    var reader = new StreamReader(client.GetStream(), Encoding.ASCII);
                    var writer = new StreamWriter(client.GetStream(), Encoding.ASCII) { NewLine = "\r\n", AutoFlush = true };
                    TcpListener data = null;
                    string user = null;
                    writer.WriteLine("220 ready");
                    string line;
                    while ((line = reader.ReadLine()) != null)
                    {
                        // The argument is everything after the first space, so names containing
                        // spaces survive. A bare command gets "".
                        string cmd = line.Split(' ')[0].ToUpperInvariant(), arg = line.Length > cmd.Length ? line.Substring(cmd.Length + 1) : "";
                        // Leading slashes are dropped, so "/run1.mtx" and "run1.mtx" name the same
                        // file.
                        string name = arg.TrimStart('/');
                        switch (cmd)
                        {
                            case "USER": user = arg; writer.WriteLine("331 password"); break;
                            case "PASS": writer.WriteLine(user == "svc" && arg == "pw" ? "230 logged in" : "530 not logged in"); break;
                            case "PWD": writer.WriteLine("257 \"/\" is the current directory"); break;
                            case "CWD": writer.WriteLine("250 ok"); break;
                            case "SIZE": writer.WriteLine(Files.ContainsKey(name) ? "213 " + Files[name].Length : "550 no file"); break;
                            case "PASV":
                                data = new TcpListener(IPAddress.Loopback, 0); data.Start();
                                int p = ((IPEndPoint)data.LocalEndpoint).Port;
                                // The port is sent as high and low bytes, e.g. 50000 becomes
                                // 195,80.
                                writer.WriteLine("227 Entering Passive Mode (127,0,0,1," + p / 256 + "," + p % 256 + ")"); break;
                            case "EPSV":
                                data = new TcpListener(IPAddress.Loopback, 0); data.Start();
                                writer.WriteLine("229 Entering Extended Passive Mode (|||" + ((IPEndPoint)data.LocalEndpoint).Port + "|)"); break;
                            case "RETR": case "NLST": case "STOR":
                                if (cmd == "RETR" && !Files.ContainsKey(name)) { writer.WriteLine("550 no file"); break; }
                                writer.WriteLine("150 opening data connection");
                                // The 150 reply goes out before the data connection is accepted,
                                // as clients wait for it before connecting.
                                using (var conn = await data.AcceptTcpClientAsync())
                                {
                                    var stream = conn.GetStream();
                                    // STOR reads until the client closes the data connection. That
                                    // close marks the end of the file.
                                    if (cmd == "STOR") { var ms = new MemoryStream(); stream.CopyTo(ms); Files[name] = ms.ToArray(); }
                                    else
                                    {
                                        // NLST lists every name unfiltered, one per CRLF line.
                                        byte[] bytes = cmd == "RETR" ? Files[name] : Encoding.ASCII.GetBytes(string.Concat(Files.Keys.Select(k => k + "\r\n")));
                                        stream.Write(bytes, 0, bytes.Length);
                                    }
                                }
                                // Each data listener serves one transfer. The next PASV or EPSV
                                // opens a new one.
                                data.Stop();
                                writer.WriteLine("226 transfer complete"); break;
                            case "QUIT": writer.WriteLine("221 bye"); return;
                            // Commands not handled above get a generic 200 so the client carries
                            // on.
                            default: writer.WriteLine("200 ok"); break;
                        }
                    }
                }
            }
        }

        [Fact]
        public void FtpClientUploadsUnderTheTargetNameAndListsAndDownloadsWithItsCredentials()
        {
            string local = Path.GetTempFileName(), downloaded = local + ".down";
            File.WriteAllText(local, "mtx data");
            using (var server = new FtpServer())
            {
                // ServerIP carries both host and port.
                var client = new NanoFTPClient { ServerIP = "127.0.0.1:" + server.Port, UserID = "svc", Password = "pw" };
                // A non-.mtx file that GetFileList must leave out.
                server.Files["notes.txt"] = new byte[] { 1 };

                Assert.True(client.Upload(local, "run1.mtx"), client.Error);
                Assert.Equal("mtx data", Encoding.ASCII.GetString(server.Files["run1.mtx"]));

                var list = client.GetFileList("/", ".mtx");
                Assert.True(list != null, client.Error);
                Assert.Equal(new[] { "run1.mtx" }, list.Cast<string>());

                Assert.True(client.Download("/run1.mtx", downloaded), client.Error);
                Assert.Equal("mtx data", File.ReadAllText(downloaded));
            }
            File.Delete(local);
            File.Delete(downloaded);
        }
    }
}
