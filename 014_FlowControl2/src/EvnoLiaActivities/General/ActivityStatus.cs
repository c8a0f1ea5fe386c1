/*
 * Sends a custom tracking record named "ActivityStatus" that carries the Message argument and the
 * Highlight flag. Any tracking participant attached to the workflow can display it; the activity
 * does nothing else.
 */
using System.Activities;
using System.Activities.Tracking;


namespace EvnoLiaActivities.General
{
    public sealed class ActivityStatus : NativeActivity
    {
        [RequiredArgument]
        public InArgument<string> Message { get; set; }

        public bool Highlight { get; set; }

        protected override void Execute(NativeActivityContext context)
        {
            CustomTrackingRecord tracking = new CustomTrackingRecord("ActivityStatus");
            tracking.Data.Add("Message", Message.Get(context));
            tracking.Data.Add("Highlight", Highlight);
            context.Track(tracking);
        }

    }
}
