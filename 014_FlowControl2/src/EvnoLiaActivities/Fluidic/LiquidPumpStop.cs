/*
 * Sends a stop command to the pump from SetupPump; any result other than SUCCESS becomes an
 * exception, which is reported through UnhandledError and rethrown so the activity faults.
 */
using System;
using System.Activities;
using TalviTo.DeviceInterfaces;
namespace EvnoLiaActivities.Fluidic
{
    public sealed class LiquidPumpStop : LiquidPumpBase
    {    
        protected override void Execute(NativeActivityContext context)
        {
            try
            {
                _Context = context;
                OutputStatus(ActivityInfo());
                ILiquidPump pump = SetupPump();
                DEVICE_RESULT result = pump.Stop();
                if (result != DEVICE_RESULT.SUCCESS)
                    throw new Exception("Unable to stop pump: " + result);
            }
            catch (Exception ex)
            {
                UnhandledError(ex);
                throw;
            }
        }
    }
}
