/*
 * Writes whether the pump is idle to IsIdle. In simulation it reports true without creating a
 * controller; otherwise it asks the controller built by SetupPump. Errors are reported and then
 * rethrown.
 */
using System;
using System.Windows;
using System.Activities;

namespace EvnoLiaActivities.Fluidic
{
    public sealed class LiquidPumpCheckIdle : LiquidPumpBase
    {
        [RequiredArgument]
        public OutArgument<bool> IsIdle { get; set; }

        protected override void Execute(NativeActivityContext context)
        {
            try
            {
                _Context = context;
                OutputStatus(ActivityInfo());

                if (!WorkflowConfiguration.Read(GeneralSectionBoolean.Simulate))
                {
                    var PumpController = SetupPump();
                    IsIdle.Set(_Context, PumpController.PumpIsIdle());
                }
                else
                {
                    // Simulation never touches hardware, so it always answers idle.
                    IsIdle.Set(_Context, true);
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
