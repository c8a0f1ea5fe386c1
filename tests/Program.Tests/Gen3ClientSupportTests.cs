using System;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Description;
using Server = TalviTo.Gen3.Database;
using TalviTo.Gen3.Services.SampleTrackingMgr;
using Xunit;

namespace Program.Tests
{
    public class Gen3ClientSupportTests
    {
        /// <summary>
        /// Collects the input action of each operation. WCF dispatches a request by its action, so
        /// a client action the service lacks fails only when it is called.
        /// </summary>
        static string[] Actions(Type contract) =>
            ContractDescription.GetContract(contract).Operations
                .SelectMany(o => o.Messages).Where(m => m.Direction == MessageDirection.Input)
                .Select(m => m.Action).ToArray();

        [Theory]
        [InlineData(typeof(IProcessMgr), typeof(Server.IProcessMgr))]
        [InlineData(typeof(ISystemAccountMgr), typeof(Server.ISystemAccountMgr))]
        public void EveryClientOperationIsServedByTheService(Type client, Type server)
        {
            var served = Actions(server);
            // Only the client side is checked; the service may serve more operations.
            var missing = Actions(client).Where(a => !served.Contains(a)).ToArray();
            Assert.True(missing.Length == 0, "not served: " + string.Join(", ", missing));
        }

        [Fact]
        public void ProcessMgrClientTargetsTheGivenAddress()
        {
            var client = new ProcessMgrClient(new NetTcpBinding(), new EndpointAddress("net.tcp://127.0.0.1:8001/SampleTrackingMgr"));
            Assert.Equal("net.tcp://127.0.0.1:8001/SampleTrackingMgr", client.Endpoint.Address.Uri.ToString());
            // Building the client opens no connection; it stays Created until it is opened or
            // first used.
            Assert.Equal(CommunicationState.Created, client.State);
        }
    }
}
