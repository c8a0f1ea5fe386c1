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
            string dll = FindUp(Path.Combine("stubs", "SqlServer", "bin", "Debug", "SqlServer.dll"))
                ?? FindUp(Path.Combine("stubs", "SqlServer", "bin", "Release", "SqlServer.dll"));
            TcpListener free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            int port = ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();
            m_Db = Path.Combine(Path.GetTempPath(), "standin-test-" + Guid.NewGuid().ToString("N") + ".db");
            ProcessStartInfo psi = new ProcessStartInfo(Environment.GetEnvironmentVariable("DOTNET_HOST_PATH") ?? "dotnet",
                $"\"{dll}\" --port {port} --db \"{m_Db}\"") { UseShellExecute = false, RedirectStandardOutput = true };
            m_Process = Process.Start(psi);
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
            SqlConnection.ClearAllPools();
            if (!m_Process.HasExited) m_Process.Kill();
            m_Process.WaitForExit();
            foreach (string f in Directory.GetFiles(Path.GetDirectoryName(m_Db), Path.GetFileName(m_Db) + "*")) File.Delete(f);
            if (Directory.Exists(m_Db + ".filestream")) Directory.Delete(m_Db + ".filestream", true);
        }
    }

    [Collection("DeviceConfig")] // one stand-in starts at a time
    public class SqlServerStandInTests : IClassFixture<SqlServerStandIn>
    {
        readonly SqlServerStandIn m_Server;
        public SqlServerStandInTests(SqlServerStandIn server) { m_Server = server; }

        int Scalar(SqlConnection conn, string sql) => Convert.ToInt32(new SqlCommand(sql, conn).ExecuteScalar());

        [Fact]
        public void RowsWrittenWithParametersInACommittedTransactionComeBackAndRolledBackOnesDoNot()
        {
            using (SqlConnection conn = new SqlConnection(m_Server.ConnectionString))
            {
                conn.Open();
                SqlTransaction tran = conn.BeginTransaction();
                SqlCommand cmd = new SqlCommand("INSERT INTO Roles (Name, Description) VALUES (@Name, @Description); SELECT CAST(SCOPE_IDENTITY() AS int)", conn, tran);
                cmd.Parameters.Add("@Name", SqlDbType.VarChar, 100).Value = "Operator";
                cmd.Parameters.AddWithValue("@Description", "Runs the instrument");
                int roleId = (int)cmd.ExecuteScalar();
                cmd = new SqlCommand("INSERT INTO Users (RoleID, Name, Password, CreatedDate, UpdatedDate) VALUES (@RoleID, @Name, @Password, @CreatedDate, GETDATE())", conn, tran);
                cmd.Parameters.AddWithValue("@RoleID", roleId);
                cmd.Parameters.AddWithValue("@Name", "alice");
                cmd.Parameters.AddWithValue("@Password", new string('h', 5000));
                cmd.Parameters.AddWithValue("@CreatedDate", new DateTime(2020, 1, 2, 3, 4, 5, 670));
                Assert.Equal(1, cmd.ExecuteNonQuery());
                tran.Commit();

                tran = conn.BeginTransaction();
                new SqlCommand("INSERT INTO Roles (Name) VALUES ('Discarded')", conn, tran).ExecuteNonQuery();
                tran.Rollback();

                cmd = new SqlCommand("SELECT userTbl.*, roleTbl.Name FROM Users userTbl INNER JOIN Roles roleTbl ON userTbl.RoleID = roleTbl.RoleID WHERE userTbl.Name = @Name", conn);
                cmd.Parameters.AddWithValue("@Name", "alice");
                using (SqlDataReader reader = cmd.ExecuteReader())
                {
                    Assert.True(reader.Read());
                    Assert.Equal(10, reader.FieldCount);
                    Assert.Equal(roleId, reader.GetInt32(1));
                    Assert.Equal(5000, reader.GetString(3).Length);
                    Assert.True(reader.IsDBNull(4));
                    Assert.True((bool)reader["Active"]);
                    Assert.Equal(new DateTime(2020, 1, 2, 3, 4, 5, 670), reader.GetDateTime(6));
                    Assert.Equal("Operator", reader.GetString(9));
                    Assert.False(reader.Read());
                }
                Assert.Equal(0, Scalar(conn, "SELECT COUNT(*) FROM Roles WHERE Name = 'Discarded'"));
            }
        }

        [Fact]
        public void TheProjectsTSqlFormsRunAndConstraintErrorsComeBackAsSqlErrors()
        {
            using (SqlConnection conn = new SqlConnection(m_Server.ConnectionString))
            {
                conn.Open();
                // DocumentData.Save: OUTPUT INSERTED with the FILESTREAM path and context
                SqlCommand cmd = new SqlCommand("insert into Documents (DocumentName, FileTypeID, Content) output INSERTED.DocumentID, INSERTED.Content.PathName(), GET_FILESTREAM_TRANSACTION_CONTEXT()values (@DocumentName, @FileTypeID, 0x) ", conn);
                cmd.Parameters.Add("@DocumentName", SqlDbType.VarChar, 255).Value = "probes.rlf";
                cmd.Parameters.Add("@FileTypeID", SqlDbType.Int).Value = 6;
                using (SqlDataReader reader = cmd.ExecuteReader())
                {
                    Assert.True(reader.Read());
                    Assert.True(reader.GetInt32(0) > 0);
                    Assert.False(string.IsNullOrEmpty(reader.GetString(1)));
                    Assert.NotNull(reader.GetSqlBytes(2).Buffer);
                }
                // the run-name query: T-SQL LIKE set, + concatenation, LEN, SUBSTRING, FORMAT; TOP and bracketed names
                Scalar(conn, "INSERT INTO Roles (Name) VALUES ('Lab'); INSERT INTO Users (RoleID, Name) VALUES (SCOPE_IDENTITY(), 'bob')");
                new SqlCommand("INSERT INTO Runs (UserID, Name, StatusTypeID) SELECT UserID, 'Run07', 100 FROM Users WHERE Name = 'bob'; INSERT INTO Runs (UserID, Name, StatusTypeID) SELECT UserID, 'RunX', 100 FROM Users WHERE Name = 'bob'", conn).ExecuteNonQuery();
                cmd = new SqlCommand("SELECT @runPrefix + FORMAT(MAX(CAST(SUBSTRING(runTbl.Name, LEN(@runPrefix) + 1, LEN(runTbl.Name) - LEN(@runPrefix)) AS int)) + 1, '0#') FROM Runs runTbl WHERE runTbl.Name Like @runPrefix + '[0-9]%' ", conn);
                cmd.Parameters.AddWithValue("@runPrefix", "Run");
                Assert.Equal("Run08", cmd.ExecuteScalar());
                Assert.Equal("RunX", new SqlCommand("SELECT TOP 1 [Name] FROM [dbo].[Runs] ORDER BY [RunID] DESC", conn).ExecuteScalar());

                SqlException duplicate = Assert.Throws<SqlException>(() => new SqlCommand("INSERT INTO Roles (Name) VALUES ('Lab')", conn).ExecuteNonQuery());
                Assert.Equal(2627, duplicate.Number);
                Assert.Equal(1, Scalar(conn, "SELECT COUNT(*) FROM Roles WHERE Name = 'Lab'"));
            }
        }
    }
}
