/*
 * Asks the pump obtained from SetupPump for its current position and writes it to the Position
 * output. A result other than SUCCESS raises an exception that is reported through UnhandledError
 * and rethrown.
 */
using System;
using System.Activities;
using TalviTo.DeviceInterfaces;

namespace EvnoLiaActivities.Fluidic
{
    public sealed class LiquidPumpPosition : LiquidPumpBase
    {
        [RequiredArgument]
        public OutArgument<double> Position
        {
            get;
            set;
        }

        protected override void Execute(NativeActivityContext context)
        {
            try
            {
                _Context = context;
                OutputStatus(ActivityInfo());
                ILiquidPump pump = SetupPump();
                // Stays zero only until Where fills it; on failure the output is never set.
                double pos = 0;
                DEVICE_RESULT result = pump.Where(out pos);
                if (result != DEVICE_RESULT.SUCCESS)
                    throw new Exception("Error during pump position query: " + result);
                Position.Set(_Context, pos);
            }
            catch (Exception ex)
            {
                UnhandledError(ex);
                throw;
            }
        }
    }
}
