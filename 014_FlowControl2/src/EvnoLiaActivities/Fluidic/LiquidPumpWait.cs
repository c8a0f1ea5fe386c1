/*
 * Waits on the pump through WaitForPump, and skips both pump setup and the wait when the Simulate
 * setting is on. Errors are reported and rethrown.
 */
using System;
using System.Activities;
using TalviTo.DeviceInterfaces;
namespace EvnoLiaActivities.Fluidic
{
    public sealed class LiquidPumpWait : LiquidPumpBase
    {
        protected override void Execute(NativeActivityContext context)
        {
            try
            {
                _Context = context;
                OutputStatus(ActivityInfo());
                // In simulation the activity only outputs its status line.
                if (!WorkflowConfiguration.Read(GeneralSectionBoolean.Simulate))
                {
                    ILiquidPump pump = SetupPump();
                    pump.WaitForPump();
                }
            }
            catch (Exception ex)
            {
                UnhandledError(ex);
                throw;
            }
        }
    }
}
