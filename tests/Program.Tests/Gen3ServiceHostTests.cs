using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.ServiceModel;
using System.ServiceProcess;
using TalviTo.Gen3.Services.SampleTrackingMgr;
using Xunit;

namespace Program.Tests
{
    // The service host as mono-service runs it (OnStart of its ServiceBase), in a domain whose config file is the
    // host's App.config with the services on free ports, against the SQL Server stand-in.
    [Collection("DeviceConfig")]
    public class Gen3ServiceHostTests
    {
        /// <summary>
        /// A MarshalByRefObject is called across the domain boundary. The host runs in the other
        /// domain, where it reads that domain's config file.
        /// </summary>
        public class HostRunner : MarshalByRefObject
        {
            readonly TalviTo.Gen3.Services.Gen3ServiceHost m_Host = new TalviTo.Gen3.Services.Gen3ServiceHost();

            public void Call(string method, params object[] args)
            {
                // OnStart and OnStop are protected members of ServiceBase, so they can only be
                // reached through reflection with NonPublic.
                typeof(ServiceBase).GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(m_Host, args);
            }
        }

        /// <summary>
        /// Binding port 0 makes the OS pick an unused loopback port. The listener is stopped so the
        /// host can bind the port itself.
        /// </summary>
        static int FreePort()
        {
            var l = new TcpListener(IPAddress.Loopback, 0); l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port; l.Stop();
            return port;
        }

        [Fact]
        public void StartedHostStoresAndReturnsDataThroughTheDatabaseServiceAndAnswersOnTheWorkflowService()
        {
            using (var sql = new SqlServerStandIn())
            {
                int db = FreePort(), wf = FreePort();
                var root = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
                while (!File.Exists(Path.Combine(root.FullName, "024_Gen3Configuration", "config", "Gen3.xml"))) root = root.Parent;
                // Naming the folder after the port keeps concurrent runs apart.
                string dir = Path.Combine(Path.GetTempPath(), "gen3host-" + db);
                Directory.CreateDirectory(Path.Combine(dir, "SystemData"));
                File.WriteAllText(Path.Combine(dir, "SystemData") + "\\Gen3.xml", File.ReadAllText(Path.Combine(root.FullName, "024_Gen3Configuration", "config", "Gen3.xml"))
                    .Replace("port=\"14330\"", "port=\"" + sql.ConnectionString.Split(',', ';')[1] + "\"")
                    .Replace("port=\"8010\"", "port=\"" + db + "\"").Replace("port=\"8011\"", "port=\"" + wf + "\""));
                File.Copy(Path.Combine(root.FullName, "035_NDAServiceTool", "Config", "nCounterImagerConfig.xml"), Path.Combine(dir, "SystemData", "nCounterImagerConfig.xml"));
                // The endpoints move to the free ports. SystemData becomes absolute because the
                // host's base directory is the test's bin folder.
                File.WriteAllText(Path.Combine(dir, "host.config"), File.ReadAllText(Path.Combine(root.FullName, "042_Gen3ServiceHost", "App.config"))
                    .Replace("127.0.0.1:8010", "127.0.0.1:" + db).Replace("127.0.0.1:8011", "127.0.0.1:" + wf)
                    .Replace("value=\"SystemData\"", "value=\"" + Path.Combine(dir, "SystemData") + "\""));

                // A domain's configuration file is fixed when the domain is created, so a new
                // domain is the only way to give the host this config.
                var domain = AppDomain.CreateDomain("Gen3ServiceHost", null, new AppDomainSetup
                    { ApplicationBase = AppDomain.CurrentDomain.BaseDirectory, ConfigurationFile = Path.Combine(dir, "host.config") });
                var host = (HostRunner)domain.CreateInstanceAndUnwrap(typeof(HostRunner).Assembly.FullName, typeof(HostRunner).FullName);
                try
                {
                    // The cast makes the empty string[] a single argument. Without it, params
                    // would take the array itself as the argument list.
                    host.Call("OnStart", (object)new string[0]);
                    var binding = new NetTcpBinding(SecurityMode.None);

                    var accounts = new SystemAccountMgrClient(binding, new EndpointAddress("net.tcp://127.0.0.1:" + db + "/SampleTrackingMgr"));
                    UserAccount added = accounts.AddUserAccount(new UserAccount { Name = "hosted", Password = "pw", RoleInfo = new Role { Name = "General" } });
                    // GetError appears as the failure message when the add returns null.
                    Assert.True(added != null, accounts.GetError());
                    Assert.Equal(added.ID, accounts.GetUserAccount("hosted").ID);
                    accounts.Close();

                    var workflow = new TalviTo.Gen3.Services.WorkflowMgr.WorkflowMgrClient(binding, new EndpointAddress("net.tcp://127.0.0.1:" + wf + "/WorkflowMgr"));
                    Assert.False(workflow.IsSystemReady());   // answers; the instrument is not started up
                    // Startup answers with its callback, carrying what stops the start here (the workflow runtime is absent in Mono)
                    var started = new System.Threading.ManualResetEvent(false);
                    TalviTo.Gen3.Services.WorkflowMgr.EventDataType startup = null;
                    // The handler is attached before Startup so the callback cannot arrive
                    // unobserved.
                    workflow.StartupCompleteReceived += (s, e) => { startup = e.eventData; started.Set(); };
                    workflow.Startup();
                    Assert.True(started.WaitOne(30000));
                    Assert.Equal(TalviTo.Gen3.Services.WorkflowMgr.ResultType.Error, startup.EventResult);
                    Assert.Equal(TalviTo.Gen3.Services.WorkflowMgr.UserActionType.Error_HardwareInitialization, startup.UserAction);
                    Assert.Equal(TalviTo.Gen3.Services.WorkflowMgr.StateType.Fail, workflow.IsDrawerOpen());
                    workflow.Abort();
                }
                finally
                {
                    // OnStop runs before the unload so the hosted services release their ports.
                    // The folder is deleted last.
                    host.Call("OnStop");
                    AppDomain.Unload(domain);
                    Directory.Delete(dir, true);
                }
            }
        }
    }
}
