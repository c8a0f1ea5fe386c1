/*
 * Publishes a workflow progress update as a custom tracking record named "WorkflowProgress". The
 * record carries the description, the step proportion, the step completion and the channel. Any
 * tracking participant listening to the workflow can read them by these keys.
 */
namespace EvnoLiaActivities.General
{
    using System;
    using System.Activities;
    using System.Activities.Tracking;

    public sealed class Progress : NativeActivity
    {
        [RequiredArgument] public InArgument<string> Description { get; set; }
        [RequiredArgument] public InArgument<int> StepProportion { get; set; }
        [RequiredArgument] public InArgument<int> StepCompletion { get; set; }
        /// <summary>
        /// Channel, unlike the other three arguments, is not marked RequiredArgument.
        /// </summary>
        public InArgument<int> Channel { get; set; }

        protected override void Execute(NativeActivityContext context)
        {
            CustomTrackingRecord workflowProgress = new CustomTrackingRecord("WorkflowProgress")
            {
                Data =
                {
                    {"Description", Description.Get(context)},
                    {"StepProportion", StepProportion.Get(context)},
                    {"StepCompletion", StepCompletion.Get(context)},
                    {"Channel", Channel.Get(context)}
                }
            };
            // The record is emitted only through tracking. No state or output argument of the
            // workflow changes.
            context.Track(workflowProgress);
        }
    }
}
