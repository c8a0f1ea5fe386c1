using TalviTo.Gen3.WC;

namespace TalviTo.Gen3.Services
{
    public partial class nCounterServiceClient
    {
        // Re-reads the settings and hands them to the workflow controller (ServiceControl then reads WorkflowController.SysConfigInfo)
        public static WorkflowController.RefreshStatus RefreshConfiguration(ref string err)
        {
            // The || short-circuits: when GetConfiguration returns null, RefreshSysConfigInfo is
            // not called and err keeps GetConfiguration's message.
            if (GetConfiguration(ref err, true) == null || !WorkflowController.RefreshSysConfigInfo(out err))
            {
                return WorkflowController.RefreshStatus.Failed;
            }
            return WorkflowController.RefreshStatus.Refreshed;
        }
    }
}
