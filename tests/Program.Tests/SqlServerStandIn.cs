using System;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using Xunit;

namespace Program.Tests
{
    // Starts stubs/SqlServer on a free 127.0.0.1 port with a fresh database from 003's Schema.sql.
    public sealed class SqlServerStandIn : IDisposable
    {
        readonly Process m_Process;
        readonly string m_Db;
        public readonly string ConnectionString;

        public SqlServerStandIn()
        {
            // Walks up from the test base directory, trying the Debug build before the Release
            // one.
            string dll = FindUp(Path.Combine("stubs", "SqlServer", "bin", "Debug", "SqlServer.dll"))
                ?? FindUp(Path.Combine("stubs", "SqlServer", "bin", "Release", "SqlServer.dll"));
            // Binding port 0 gets a free port, released for the stub to bind.
            TcpListener free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            int port = ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();
            // A unique database per instance. Dispose deletes every file starting with this name.
            m_Db = Path.Combine(Path.GetTempPath(), "standin-test-" + Guid.NewGuid().ToString("N") + ".db");
            // DOTNET_HOST_PATH, when set, is used as the host. Otherwise "dotnet" is found on
            // PATH.
            ProcessStartInfo psi = new ProcessStartInfo(Environment.GetEnvironmentVariable("DOTNET_HOST_PATH") ?? "dotnet",
                $"\"{dll}\" --port {port} --db \"{m_Db}\"") { UseShellExecute = false, RedirectStandardOutput = true };
            m_Process = Process.Start(psi);
            // The stub's first output line must say "listening" before any connection. Null means
            // the process already exited.
            string line = m_Process.StandardOutput.ReadLine();
            Assert.Contains("listening", line ?? "(stand-in exited)");
            ConnectionString = $"Data Source=127.0.0.1,{port};Initial Catalog=gen3;User ID=sa;Password=standin;Connect Timeout=10";
        }

        static string FindUp(string relative)
        {
            for (DirectoryInfo d = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory); d != null; d = d.Parent)
                if (File.Exists(Path.Combine(d.FullName, relative))) return Path.Combine(d.FullName, relative);
            return null;
        }

        public void Dispose()
        {
            // Pooled connections are cleared so none stay open to the stub when it is killed.
            SqlConnection.ClearAllPools();
            if (!m_Process.HasExited) m_Process.Kill();
            // Waiting for exit first means the database files are no longer held when they are
            // deleted.
            m_Process.WaitForExit();
            foreach (string f in Directory.GetFiles(Path.GetDirectoryName(m_Db), Path.GetFileName(m_Db) + "*")) File.Delete(f);
            if (Directory.Exists(m_Db + ".filestream")) Directory.Delete(m_Db + ".filestream", true);
        }
    }
}
