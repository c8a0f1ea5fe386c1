/*
 * Marks a lane as failed by emitting a "FailLane" custom tracking record that carries the lane
 * number. Tracking participants act on it, and execution continues at once.
 */
using System.Activities;
using System.Activities.Tracking;

namespace EvnoLiaActivities.General
{
    public sealed class FailLane : EvnoLiaNativeActivity
    {
        [RequiredArgument]
        public InArgument<int> Lane { get; set; }
        protected override void Execute(NativeActivityContext context)
        {
            _Context = context;
            OutputStatus(ActivityInfo());
            var record = new CustomTrackingRecord("FailLane")
            {
                Data = 
                { 
                    {"Lane", Lane.Get(context) }
                }
            };
            context.Track(record);
        }
    }
}
