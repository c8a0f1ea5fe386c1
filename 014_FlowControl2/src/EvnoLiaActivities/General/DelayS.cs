/*
 * Pauses the workflow for Seconds by scheduling an inner Delay that CacheMetadata builds, or for 1
 * ms when SimulateDelay is on.
 */
using System;
using System.Activities;
using System.Activities.Statements;
using System.ComponentModel;

namespace EvnoLiaActivities.General
{
    [Designer(typeof(PelriNo.DelaySDesigner))]
    public sealed class DelayS : EvnoLiaNativeActivity
    {
        private Delay _delay;
        [RequiredArgument]
        public int Seconds { get; set; }

        protected override void CacheMetadata(NativeActivityMetadata metadata)
        {
            _delay = new Delay();
            // For example, Seconds 5 gives a 5 s delay normally and 1 ms when simulating.
            if (!WorkflowConfiguration.Read(GeneralSectionBoolean.SimulateDelay))
                _delay.Duration = TimeSpan.FromSeconds(Seconds);
            else
                _delay.Duration = TimeSpan.FromMilliseconds(1);

            // The child must be declared here so Execute can schedule it; later changes to Seconds
            // do not update it.
            metadata.AddImplementationChild(_delay);
            base.CacheMetadata(metadata);
        }

        protected override void Execute(NativeActivityContext context)
        {
            _Context = context;
            OutputStatus("Delay Seconds: " + Seconds);
            context.ScheduleActivity(_delay);
        }
    }
}
