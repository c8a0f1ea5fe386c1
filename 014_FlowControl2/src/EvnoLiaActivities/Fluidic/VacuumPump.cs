/*
 * Switches a vacuum pump on or off as one workflow step. Execute sets the factory's simulation
 * flag from workflow configuration, builds the device, routes its status messages to this
 * activity's output, initializes it at index 0 and then sets it to Engage. A non-success result
 * from either call becomes an exception, which is reported through UnhandledError and rethrown so
 * the workflow faults.
 */
using System;
using System.Activities;
using System.Windows;
using TalviTo.DeviceFactory;
using TalviTo.DeviceInterfaces;


namespace EvnoLiaActivities.Fluidic
{
    public class VacuumPump : EvnoLiaNativeActivity
    {
        private const int DEVICE_INDEX = 0;

        #region Properties

        public bool Engage { get; set; }

        #endregion  // properties


        #region Overrides

        protected override void Execute(NativeActivityContext context)
        {
            try
            {
                this._Context = context;
                this.OutputStatus(this.ActivityInfo());
                
                // Simulate is a static on AirPumpFactory, so every later user of the factory also
                // sees this value. It is assigned before ConfigFactory is called.
                AirPumpFactory.Simulate = WorkflowConfiguration.Read(GeneralSectionBoolean.Simulate);
                IAirPump airPump = AirPumpFactory.ConfigFactory();

                // The handler is attached before Init, so messages the device raises during Init
                // and Set reach the workflow status output.
                airPump.baseObj.OnStatusMsg += new StatusMsg(this.OutputStatus);

                // Initialize the airpump for the specified cfg
                airPump.DeviceIndex = DEVICE_INDEX.ToString();
                // Set is only attempted after Init reports SUCCESS.
                DEVICE_RESULT deviceResult = airPump.Init();
                if (deviceResult != DEVICE_RESULT.SUCCESS)
                {
                    throw new Exception("Error during Vacuum Pump Init: " + deviceResult);
                }

                // perform SET operation [engage allow to set to True/False]
                deviceResult = airPump.Set(this.Engage);
                // Engage true engages the pump and false disengages it. Both use the same failure
                // path as Init.
                if (deviceResult != DEVICE_RESULT.SUCCESS)
                {
                    throw new Exception("Error during Vacuum Pump engage/disengage: " + deviceResult);
                }

            }
            catch (Exception ex)
            {
                UnhandledError(ex);
                // A bare throw keeps the original stack trace after UnhandledError has logged the
                // error.
                throw;
            }
        }

        #endregion  // Overrides
    }
}
