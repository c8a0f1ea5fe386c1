using System.Activities;
using TalviTo.SystemLib;

namespace EvnoLiaActivities.Base
{
    public partial class CoreCalls
    {
        // The system library the running workflow was handed as an extension (SystemActivities check for it first).
        public static SystemLibrary GetSysLibObj(ActivityContext context)
        {
            // Returns null when the workflow was started without a SystemLibrary extension.
            return context.GetExtension<SystemLibrary>();
        }
    }
}
