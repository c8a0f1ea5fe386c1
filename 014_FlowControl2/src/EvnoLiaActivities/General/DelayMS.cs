/*
 * Pauses the workflow for Milliseconds by scheduling an inner Delay that CacheMetadata builds, or
 * for 1 ms when SimulateDelay is on.
 */
using System;
using System.Activities;
using System.Activities.Statements;
using System.ComponentModel;

namespace EvnoLiaActivities.General
{
    [Designer(typeof(PelriNo.DelayMSDesigner))]
    public sealed class DelayMS : EvnoLiaNativeActivity
    {
        private Delay _delay;
        [RequiredArgument]
        public int Milliseconds { get; set; }

        protected override void CacheMetadata(NativeActivityMetadata metadata)
        {
            _delay = new Delay();
            if (!WorkflowConfiguration.Read(GeneralSectionBoolean.SimulateDelay))
                _delay.Duration = TimeSpan.FromMilliseconds(Milliseconds);
            else
                _delay.Duration = TimeSpan.FromMilliseconds(1);

            // The Delay must be declared as an implementation child here, or scheduling it from
            // Execute fails. Its duration is fixed from the property value at the time metadata is
            // cached.
            metadata.AddImplementationChild(_delay);
            base.CacheMetadata(metadata);
        }

        protected override void Execute(NativeActivityContext context)
        {
            _Context = context;
            OutputStatus("Delay Milliseconds: " + Milliseconds);
            context.ScheduleActivity(_delay);
        }
    }
}
