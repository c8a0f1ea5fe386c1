using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.Threading;
using TalviTo.Gen3.Services.WorkflowMgr;
using Xunit;

namespace Program.Tests
{
    // The service side of the workflow contract as the workflow service (039 IWorkflowMgr) declares it: default namespace, Startup one-way.
    [ServiceContract(Name = "IWorkflowMgr", SessionMode = SessionMode.Required, CallbackContract = typeof(IWorkflowMgrCallback))]
    public interface IWorkflowMgrService
    {
        [OperationContract] string GetError();
        /// <summary>
        /// Startup is one-way: the client does not wait for it, and the result arrives through the
        /// callback.
        /// </summary>
        [OperationContract(IsOneWay = true)] void Startup();
    }

    /// <summary>
    /// Reentrant lets Startup call the client back while the operation is still in progress. The
    /// single instance is the object passed to ServiceHost.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Reentrant, UseSynchronizationContext = false)]
    public class WorkflowMgrService : IWorkflowMgrService
    {
        public string GetError() { return "no error"; }
        public void Startup()
        {
            // The callback channel belongs to the calling session, which SessionMode.Required
            // ensures exists.
            OperationContext.Current.GetCallbackChannel<IWorkflowMgrCallback>()
                .StartupComplete(new EventDataType { RunName = "startup", EventResult = ResultType.Success });
        }
    }

    /// <summary>
    /// Shares the collection with NanoIOTests so these tests never run in parallel with them.
    /// Gen3.xml is rewritten under ConfigurationPath.
    /// </summary>
    [Collection("DeviceConfig")]

    public class SourcesTests
    {
        [Fact]
        public void WorkflowClientCallsServiceAndReceivesCallbackOnLocalhost()
        {
            // Binding port 0 finds a free port, which is released for the service host. Another
            // process could take it in between.
            var l = new TcpListener(IPAddress.Loopback, 0); l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port; l.Stop();
            var binding = new NetTcpBinding(SecurityMode.None);
            var host = new ServiceHost(new WorkflowMgrService());
            host.AddServiceEndpoint(typeof(IWorkflowMgrService), binding, string.Format("net.tcp://127.0.0.1:{0}/WorkflowMgr", port));
            host.Open();
            try
            {
                var client = new WorkflowMgrClient(binding, new EndpointAddress(string.Format("net.tcp://127.0.0.1:{0}/WorkflowMgr", port)));
                var done = new ManualResetEvent(false);
                EventDataType received = null;
                client.StartupCompleteReceived += (s, e) => { received = e.eventData; done.Set(); };

                Assert.Equal("no error", client.GetError());
                client.Startup();
                // The callback arrives on another thread, so received is read only after done is
                // set. The wait is capped at 10 seconds.
                Assert.True(done.WaitOne(10000));
                Assert.Equal("startup", received.RunName);
                Assert.Equal(ResultType.Success, received.EventResult);
                // Abort tears the session down at once instead of waiting for a graceful close.
                client.Abort();
            }
            finally { host.Abort(); }
        }

        [Fact]
        public void WorkflowProviderConnectsThroughTheSettingsAndStartsTheService()
        {
            var l = new TcpListener(IPAddress.Loopback, 0); l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port; l.Stop();

            // the shipped settings (024), workflow service on a free port; ReadSettings opens "<ConfigurationPath>\Gen3.xml"
            var dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            while (!File.Exists(Path.Combine(dir.FullName, "024_Gen3Configuration", "config", "Gen3.xml"))) dir = dir.Parent;
            // The shipped settings are copied with the workflow port 8011 swapped for the free
            // port.
            string xml = File.ReadAllText(Path.Combine(dir.FullName, "024_Gen3Configuration", "config", "Gen3.xml"));
            File.WriteAllText(System.Configuration.ConfigurationManager.AppSettings["ConfigurationPath"] + "\\Gen3.xml",
                xml.Replace("port=\"8011\"", "port=\"" + port + "\""));

            var provider = new TalviTo.Gen3.Services.WorkflowProvider();
            // With nothing listening yet, one attempt must fail, and the attempt number appears in
            // Error.
            Assert.False(provider.Connect("127.0.0.1", 1));   // nothing listens yet
            Assert.Contains("connection failure for host=127.0.0.1 on attempt=1", provider.Error);
            // An empty host is refused before any attempt.
            Assert.False(provider.Connect("", 1));
            Assert.Equal("Host name invalid.", provider.Error);

            var host = new ServiceHost(new WorkflowMgrService());
            host.AddServiceEndpoint(typeof(IWorkflowMgrService), new NetTcpBinding(SecurityMode.None), string.Format("net.tcp://127.0.0.1:{0}/WorkflowMgr", port));
            host.Open();
            try
            {
                Assert.True(provider.Connect("127.0.0.1", 1), provider.Error);
                var done = new ManualResetEvent(false);
                provider.WorkflowClient.StartupCompleteReceived += (s, e) => done.Set();
                Assert.True(provider.StartUp());   // checks the connection (GetError) first
                Assert.True(done.WaitOne(10000));
                provider.WorkflowClient.Abort();
            }
            finally { host.Abort(); }
        }

        [Fact]
        public void EmailRunUpdatedWithoutTheServiceFailsInsteadOfThrowing()
        {
            var provider = new TalviTo.Gen3.Services.WorkflowProvider();   // not connected
            Assert.False(provider.EmailRunUpdated("run1"));
        }

        [Fact]
        public void RunIdChangedOnClientIsRefusedWhenSentBack()
        {
            var ser = new DataContractSerializer(typeof(Run));
            var ms = new MemoryStream();
            // A new Run serialises with ID 0. The text edit stands for the service assigning 7.
            ser.WriteObject(ms, new Run("run1", "bc1"));   // a new run leaves with ID 0
            var xml = System.Text.Encoding.UTF8.GetString(ms.ToArray()).Replace("<ID>0</ID>", "<ID>7</ID>");
            var run = (Run)ser.ReadObject(new MemoryStream(System.Text.Encoding.UTF8.GetBytes(xml)));   // as the service sends it
            Assert.Equal(7, run.ID);

            // Sending a run back with its ID unchanged must succeed.
            ser.WriteObject(new MemoryStream(), run);   // unchanged: goes back
            run.ID = 8;
            // A changed ID makes serialisation throw. Its base exception must be
            // InvalidOperationException.
            var ex = Assert.ThrowsAny<Exception>(() => ser.WriteObject(new MemoryStream(), run));
            Assert.IsType<InvalidOperationException>(ex.GetBaseException());   // Mono wraps the callback's exception
        }
    }
}
