using System;
using System.IO;
using TalviTo.Gen3.Database;
using TalviTo.Gen3.Services;
using Xunit;

namespace Program.Tests
{
    // The database service (SampleTrackingMgr) against the SQL Server stand-in, read from the shipped Gen3.xml
    // (ConfigurationPath of the tests' App.config) with only the port of this test's own stand-in put in.
    public sealed class DatabaseServiceFixture : IDisposable
    {
        public readonly SqlServerStandIn Server = new SqlServerStandIn();
        public readonly SampleTrackingMgr Service;

        public DatabaseServiceFixture()
        {
            string port = Server.ConnectionString.Split(',', ';')[1];
            var dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            while (!File.Exists(Path.Combine(dir.FullName, "024_Gen3Configuration", "config", "Gen3.xml"))) dir = dir.Parent;
            string xml = File.ReadAllText(Path.Combine(dir.FullName, "024_Gen3Configuration", "config", "Gen3.xml"));
            // ReadSettings opens "ConfigurationPath\Gen3.xml": one file name on this machine
            string file = Path.GetFullPath(System.Configuration.ConfigurationManager.AppSettings["ConfigurationPath"]) + "\\Gen3.xml";
            File.WriteAllText(file, xml.Replace("port=\"14330\"", "port=\"" + port + "\""));
            try { Service = new SampleTrackingMgr(); }
            finally { File.Delete(file); } // read once (kept by the service); other tests run without it
        }

        public void Dispose() { Server.Dispose(); }
    }

    [Collection("Gen3.xml beside the tests")]
    public class DatabaseServiceJobsTests : IClassFixture<DatabaseServiceFixture>
    {
        readonly SampleTrackingMgr m_Service;
        readonly DatabaseServiceFixture m_Fixture;
        public DatabaseServiceJobsTests(DatabaseServiceFixture fixture) { m_Fixture = fixture; m_Service = fixture.Service; }

        [Fact]
        public void AddedUserReadsBackAndLogsInButADuplicateNameIsRefused()
        {
            var user = new UserAccount { Name = "alice", Password = "s3cret", DisplayName = "Alice", Active = 1, RoleInfo = new Role { Name = "Administrator" } };
            UserAccount added = m_Service.AddUserAccount(user);
            Assert.True(added != null, m_Service.GetError());

            UserAccount back = m_Service.GetUserAccount("alice");
            Assert.Equal(added.ID, back.ID);
            Assert.Equal("Alice", back.DisplayName);
            Assert.Equal(RoleClassType.Administrator, back.RoleInfo.RoleType);
            Assert.NotNull(m_Service.Login("alice", "s3cret"));
            Assert.Null(m_Service.Login("alice", "wrong"));

            Assert.Null(m_Service.AddUserAccount(new UserAccount { Name = "alice", Password = "x", RoleInfo = new Role { Name = "General" } }));
            Assert.Equal("User account alice already exists.", m_Service.GetError());
            Assert.Null(m_Service.GetUserAccount("nobody"));
        }

        [Fact]
        public void CreatedRunWithSamplesIsFoundByNameAndASecondRunOfThatNameIsRefused()
        {
            Assert.True(m_Service.AddAssay(new Assay { Name = "PanCancer", Title = "PanCancer" }), m_Service.GetError());
            // the code set's RLF document is stored through SqlFileStream, which Mono lacks: its row is put in directly
            using (var conn = new System.Data.SqlClient.SqlConnection(m_Fixture.Server.ConnectionString))
            {
                conn.Open();
                new System.Data.SqlClient.SqlCommand("INSERT INTO Codesets (AssayID, Name, Version) SELECT AssayID, 'CS_1', '1' FROM Assays WHERE Name = 'PanCancer'", conn).ExecuteNonQuery();
            }
            var user = new UserAccount { Name = "bob", Password = "pw", RoleInfo = new Role { Name = "General" } };
            Assert.True(m_Service.AddUserAccount(user) != null, m_Service.GetError());
            Func<string, Sample> sample = name => new Sample { Name = name, UserInfo = user, CodeSetInfo = new CodeSet { Name = "CS_1" }, ScanInfo = new ScanTypeInfo { Type = ScanType.Standard } };
            var run = new Run { Name = "RUN-1", UserInfo = user, PostHybInfo = new PostHybProtocol { ProtocolScript = new ScriptGroup() },
                SampleList = new[] { sample("S1"), sample("S2") } };

            Run created = m_Service.CreateRun(run);
            Assert.True(created != null, m_Service.GetError());
            Assert.Equal(StatusClassType.RunRegistered, m_Service.GetRun("RUN-1").Status);
            Assert.Equal(new[] { "S1", "S2" }, Array.ConvertAll(m_Service.GetSamplesByRunName("RUN-1"), x => x.Name));

            Assert.Null(m_Service.CreateRun(run));
            Assert.Equal("Run RUN-1 already exists.", m_Service.GetError());
            Assert.Null(m_Service.GetRun("RUN-2"));
        }
    }
}
