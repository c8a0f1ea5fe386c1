/*
 * Moves the imaging Z axis to the required Value through the shared ImagingController, reporting
 * activity info first. Any exception is passed to UnhandledError and rethrown.
 */
namespace EvnoLiaActivities.Imaging
{
    using System;
    using System.Activities;
    using EvnoLiaActivities.Motor;
    using EvnoLiaActivities.General;
    using TalviTo.DeviceInterfaces;
    using TalviTo.SystemLib;
    using TalviTo.DeviceFactory;
    using TalviTo.Imaging;

    public sealed class ZMove : EvnoLiaNativeActivity
    {
        public ZMove()
        {
            DeviceIndexRequired = false;
        }

        [RequiredArgument] public InArgument<double> Value { get; set; }
        
        protected override void Execute(NativeActivityContext context)
        {
            try
            {
                this._Context = context;
                base.OutputStatus(base.ActivityInfo());
                // ZMove is called directly, with no result code to check here. Failures surface
                // only as exceptions.
                ImagingController.Instance.ZMove(Value.Get(this._Context));
            }
            catch (Exception e)
            {
                base.UnhandledError(e);
                throw;
            }
        }
    }
}
