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
        [OperationContract(IsOneWay = true)] void Startup();
    }

    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Reentrant, UseSynchronizationContext = false)]
    public class WorkflowMgrService : IWorkflowMgrService
    {
        public string GetError() { return "no error"; }
        public void Startup()
        {
            OperationContext.Current.GetCallbackChannel<IWorkflowMgrCallback>()
                .StartupComplete(new EventDataType { RunName = "startup", EventResult = ResultType.Success });
        }
    }

    public class SourcesTests
    {
        [Fact]
        public void WorkflowClientCallsServiceAndReceivesCallbackOnLocalhost()
        {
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
                Assert.True(done.WaitOne(10000));
                Assert.Equal("startup", received.RunName);
                Assert.Equal(ResultType.Success, received.EventResult);
                client.Abort();
            }
            finally { host.Abort(); }
        }

        [Fact]
        public void RunIdChangedOnClientIsRefusedWhenSentBack()
        {
            var ser = new DataContractSerializer(typeof(Run));
            var ms = new MemoryStream();
            ser.WriteObject(ms, new Run("run1", "bc1"));   // a new run leaves with ID 0
            var xml = System.Text.Encoding.UTF8.GetString(ms.ToArray()).Replace("<ID>0</ID>", "<ID>7</ID>");
            var run = (Run)ser.ReadObject(new MemoryStream(System.Text.Encoding.UTF8.GetBytes(xml)));   // as the service sends it
            Assert.Equal(7, run.ID);

            ser.WriteObject(new MemoryStream(), run);   // unchanged: goes back
            run.ID = 8;
            var ex = Assert.ThrowsAny<Exception>(() => ser.WriteObject(new MemoryStream(), run));
            Assert.IsType<InvalidOperationException>(ex.GetBaseException());   // Mono wraps the callback's exception
        }
    }
}
