using System.ServiceModel.Description;
using TalviTo.Gen3.Services;
using Xunit;

namespace Program.Tests
{
    public class BackupServiceTests
    {
        [Fact]
        public void BackupArgsTravelToTheCallback()
        {
            var args = new BackupArgs { Name = "RUN-1", Message = "Export RCC data run 'RUN-1'" };
            // A new BackupArgs defaults to Progress and Message.
            Assert.Equal(OperationType.Progress, args.Operation);
            Assert.Equal(ResultType.Message, args.Result);
            // The log line after the round trip shows that the copy keeps Name and Message while
            // Result is overridden.
            var back = Gen3DatabaseServiceTests.RoundTrip<BackupArgs, BackupArgs>(new BackupArgs(args) { Result = ResultType.Error });
            Assert.Equal("Run=RUN-1, Result=Error, Message=Export RCC data run 'RUN-1'", back.LogMessage());
        }

        [Fact]
        public void BackupContractIsDuplexOneWay()
        {
            var cd = ContractDescription.GetContract(typeof(IBackupMgr));
            Assert.Equal(typeof(IBackupMgrCallback), cd.CallbackContractType);
            // Backup returns nothing, so results reach the client only through the callback
            // contract.
            Assert.True(cd.Operations.Find("Backup").IsOneWay);
        }
    }
}
