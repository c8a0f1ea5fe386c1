/*
 * Runs a speed step, then either a dispense or an absolute move, then a delay on one Cavro device,
 * as child activities chained through completion callbacks. Only the delay child terminates. The
 * first two children just append to the shared command buffer, and the delay child sends all three
 * as one line. Speed and Delay are fixed when metadata is cached, while DeviceIndex and VolumeUL
 * are read at run time and copied onto each child before it is scheduled.
 */
using System;
using System.Windows;
using System.Activities;

namespace EvnoLiaActivities.Cavro
{
    public sealed class CavroPump : NativeActivity
    {
        CavroDispense dispenseAct;
        CavroMoveAbsolute moveAct;
        CavroSetSpeed speedAct;
        CavroDelay delayAct;

        [RequiredArgument]
        public InArgument<string> DeviceIndex { get; set; }

        private bool _Dispense = true;
        public bool Dispense { get { return this._Dispense; } set { this._Dispense = value; } }

        private int _Speed = 40;
        public int Speed { get { return this._Speed; } set { this._Speed = value; } }

        [RequiredArgument]
        public InArgument<double> VolumeUL { get; set; }

        private int _Delay = 1500;
        public int Delay { get { return this._Delay; } set { this._Delay = value; } }

        protected override void CacheMetadata(NativeActivityMetadata metadata)
        {
            // Speed and Delay become constant InArgument values here, so later changes to those
            // properties do not reach the children.
            delayAct = new CavroDelay();
            delayAct.QueryIdleAfterCommand = true;
            delayAct.Terminates = true;
            delayAct.Milliseconds = this.Delay;

            metadata.AddImplementationChild(delayAct);

            // Only the child for the current Dispense value is built; speedDone checks Dispense
            // again and relies on it not changing after this point.
            if (this.Dispense)
            {
                dispenseAct = new CavroDispense();
                dispenseAct.QueryIdleAfterCommand = false;
                dispenseAct.Terminates = false;

                metadata.AddImplementationChild(dispenseAct);
                moveAct = null;
            }
            else
            {
                moveAct = new CavroMoveAbsolute();
                moveAct.QueryIdleAfterCommand = false;
                moveAct.Terminates = false;

                metadata.AddImplementationChild(moveAct);
                dispenseAct = null;
            }

            speedAct = new CavroSetSpeed();
            speedAct.QueryIdleAfterCommand = false;
            speedAct.Terminates = false;
            speedAct.Speed = this.Speed;

            metadata.AddImplementationChild(speedAct);
            
            base.CacheMetadata(metadata);
        }

        protected override void Execute(NativeActivityContext context)
        {
            try
            {
                speedAct.DeviceIndex = DeviceIndex.Get(context);
                // speedDone runs once the speed child completes and schedules the motion child.
                context.ScheduleActivity(speedAct, new CompletionCallback(speedDone));
            }
            catch (Exception ex)
            {
                speedAct.UnhandledError(ex);
            }
        }

        private void speedDone(NativeActivityContext context, ActivityInstance inst)
        {
            if (Dispense)
            {
                dispenseAct.VolumeUL = VolumeUL.Get(context);
                dispenseAct.DeviceIndex = DeviceIndex.Get(context);
                context.ScheduleActivity(dispenseAct, new CompletionCallback(moveDone));
            }
            else
            {
                moveAct.VolumeUL = VolumeUL.Get(context);
                moveAct.DeviceIndex = DeviceIndex.Get(context);
                context.ScheduleActivity(moveAct, new CompletionCallback(moveDone));
            }
        }

        private void moveDone(NativeActivityContext context, ActivityInstance inst)
        {
            delayAct.DeviceIndex = DeviceIndex.Get(context);
            // No callback follows: the pump activity completes once the delay child, the one that
            // sends, has finished.
            context.ScheduleActivity(delayAct);
        }

    }
}
