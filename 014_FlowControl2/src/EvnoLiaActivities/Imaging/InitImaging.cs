/*
 * Initializes the shared ImagingController instance and routes the status messages of its base
 * device to this activity's OutputStatus. Errors are reported through UnhandledError and rethrown.
 */
namespace EvnoLiaActivities.Imaging
{
    using System;
    using System.Activities;
    using EvnoLiaActivities.Motor;
    using TalviTo.SystemLib;
    using TalviTo.Imaging;

    public sealed class InitImaging : EvnoLiaNativeActivity
    {
        public InitImaging()
        {
            DeviceIndexRequired = false;
        }

        protected override void Execute(NativeActivityContext context)
        {
            try
            {
                this._Context = context;
                base.OutputStatus(base.ActivityInfo());

                ImagingController.Instance.Initialize();
                // The handler is attached after Initialize returns, so only status messages raised
                // after initialization reach OutputStatus.
                ImagingController.Instance.BaseDevice.OnStatusMsg += OutputStatus;
            }
            catch (Exception e)
            {
                base.UnhandledError(e);
                throw;
            }
        }
    }
}
