/*
 * Clears the state held by the FailTestExtension by calling its Reset, and does nothing if no such
 * extension is registered. Unlike its neighbors, it has no try/catch, so exceptions propagate
 * without UnhandledError.
 */
namespace EvnoLiaActivities.General
{
    using System.Activities;
    using System.Activities.Tracking;

    public sealed class ResetFailTest : EvnoLiaNativeActivity
    {
        protected override void Execute(NativeActivityContext context)
        {
            this._Context = context;
            base.OutputStatus(base.ActivityInfo());

            if (this._Context.GetExtension<FailTestExtension>() != null)
            {
                this._Context.GetExtension<FailTestExtension>().Reset();
            }
        }
    }
}
