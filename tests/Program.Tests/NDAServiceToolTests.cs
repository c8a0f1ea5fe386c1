using TalviTo.DigitalAnalyzer.SC2;
using TalviTo.DigitalAnalyzer.ServiceTool;
using Xunit;

namespace Program.Tests
{
    // The service tool program (035), beneath its forms.
    public class NDAServiceToolTests
    {
        [Theory]
        [InlineData(NanoStatusType.Success, true, WorkflowViewStatus.Complete)]
        [InlineData(NanoStatusType.Failure, true, WorkflowViewStatus.Cancelled)]
        [InlineData(NanoStatusType.Failure, false, WorkflowViewStatus.Failed)]
        public void CompletedWorkflowIsListedAsCompleteCancelledOrFailed(NanoStatusType status, bool cancelled, WorkflowViewStatus expected)
        {
            Assert.Equal(expected, StatusViewHelper.GetWorkflowViewStatus(status, cancelled));
        }
    }
}
