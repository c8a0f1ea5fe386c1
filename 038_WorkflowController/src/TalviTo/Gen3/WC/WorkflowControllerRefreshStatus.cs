namespace TalviTo.Gen3.WC
{
    public partial class WorkflowController
    {
        // Outcome of nCounterServiceClient.RefreshConfiguration (ServiceControl.StartRun reads Refreshed)
        public enum RefreshStatus
        {
            Failed,
            Refreshed
        }
    }
}
