using System;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.ServiceModel.Description;
using TalviTo.Gen3.Database;
using Client = TalviTo.Gen3.Services.SampleTrackingMgr;
using Xunit;

namespace Program.Tests
{
    public class Gen3DatabaseServiceTests
    {
        internal static TOut RoundTrip<TIn, TOut>(TIn value)
        {
            using (var ms = new MemoryStream())
            {
                new DataContractSerializer(typeof(TIn)).WriteObject(ms, value);
                ms.Position = 0;
                return (TOut)new DataContractSerializer(typeof(TOut)).ReadObject(ms);
            }
        }

        [Fact]
        public void RunContractRoundTripsWithItsLookupTypes()
        {
            var run = new Run
            {
                ID = 7, Name = "RUN-7",
                StatusInfo = new StatusType { ID = 2, Type = StatusClassType.Created },
                RunType = new RunTypeInfo { ID = 1, Type = RunType.PostHyb, Description = "std" },
            };
            var back = RoundTrip<Run, Run>(run);
            Assert.Equal("RUN-7", back.Name);
            Assert.Equal(StatusClassType.Created, back.StatusInfo.Type);
            Assert.Equal(RunType.PostHyb, back.RunType.Type);
        }

        [Fact]
        public void ServerUserAccountReadsAsClientUserAccount()
        {
            // the service sends TalviTo.Gen3.Database.UserAccount; the GUI's client reads its own proxy type
            var user = new UserAccount
            {
                ID = 3, Name = "tech", RoleInfo = new Role { ID = 1, Name = "Admin" },
                Privileges = new[] { new Client.Privilege { ID = 9, Name = "RunAssay", AssayID = 4 } },
                Alerts = new[] { new Client.Alert { ID = 5, TypeInfo = new AlertType { ID = 1, Type = "Email" } } },
            };
            var back = RoundTrip<UserAccount, Client.UserAccount>(user);
            Assert.Equal("tech", back.Name);
            Assert.Equal("Admin", back.RoleInfo.Name);
            Assert.Equal(4, back.Privileges.Single().AssayID);
            Assert.Equal("Email", back.Alerts.Single().TypeInfo.Type);
        }

        [Fact]
        public void ServiceContractsLoad()
        {
            Assert.NotEmpty(ContractDescription.GetContract(typeof(IProcessMgr)).Operations);
            Assert.NotEmpty(ContractDescription.GetContract(typeof(ISystemAccountMgr)).Operations);
        }
    }
}
