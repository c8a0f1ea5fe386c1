/*
 * Prepares and initializes one pump. It builds the controller, moves the valves to the safe waste
 * set when the check fails, enables the matching motor controller when a SystemLibrary extension
 * is present, and then calls InitPump. Each failure throws, is reported and is rethrown.
 */
using System;
using System.Windows;
using System.Activities;
using nCounterHW.Shared.Types;
using TalviTo.SystemLib;
using TalviTo.DeviceFactory;

namespace EvnoLiaActivities.Fluidic
{
    public class LiquidPumpInit : LiquidPumpBase
    {
        protected override void Execute(NativeActivityContext context)
        {
            try
            {
                _Context = context;
                OutputStatus(ActivityInfo());

                // Configure - need to be defensive here as we may be initializing a second pump
                var PumpController = SetupPump();

                if (!CheckValvesSafe())
                {
                    // Valves are not checked again after deactivation; the code goes on once
                    // Deactivate returns success.
                    SetValvesToSafeWaste();
                }

                RESULT res;

                var FlowSystem = _Context.GetExtension<SystemLibrary>();
                // Without the SystemLibrary extension no controller is enabled, and any
                // DeviceIndex goes straight to InitPump.
                if (FlowSystem != null)
                {
                    // With the extension only "1" and "2" are accepted, mapping to BufferPump and
                    // Immobilize; any other index throws before InitPump.
                    if (DeviceIndex == "1")
                    {
                        // Enable Controller - only apply to Copley controlled pump
                        res = FlowSystem.EnableCopleyController(CopleyDevice.BufferPump, true);
                        if (res != RESULT.OK)
                        {
                            throw new Exception("Unable to enable buffer pump: " + res);
                        }
                    }
                    else if (DeviceIndex == "2")
                    {
                        // Enable Controller - only apply to Copley controlled pump
                        res = FlowSystem.EnableCopleyController(CopleyDevice.Immobilize, true);
                        if (res != RESULT.OK)
                        {
                            throw new Exception("Unable to enable immobilization pump: " + res);
                        }
                    }
                    else
                    {
                        throw new Exception("Invalid Device Index: " + DeviceIndex);
                    }
                }

                // Initialize Pump
                var PumpRes = PumpController.InitPump();
                if (PumpRes != TalviTo.DeviceInterfaces.DEVICE_RESULT.SUCCESS)
                {
                    throw new Exception("Error initializing pump: " + PumpRes);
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
