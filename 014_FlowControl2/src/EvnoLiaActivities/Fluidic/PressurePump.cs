/*
 * Engages or disengages the pressure pump. Each execution builds a fresh pump object from
 * AirPumpFactory, with the factory's Simulate flag taken from the workflow configuration. It then
 * initializes the pump and applies Engage. The two device calls run in order, and a non-SUCCESS
 * result from either one stops the activity with an exception, which is reported through
 * UnhandledError and rethrown.
 */
namespace EvnoLiaActivities.Fluidic
{
    using System;
    using System.Activities;
    using EvnoLiaActivities.General;
    using TalviTo.DeviceFactory;
    using TalviTo.DeviceInterfaces;

    /// <summary>
    /// Pressure Pump Create Negative Pressure On Flow Cell
    /// </summary>
    public class PressurePump : EvnoLiaNativeActivity
    {
        /// <summary>
        /// The pump is always addressed as device 1. Its DeviceIndex is set to the text "1".
        /// </summary>
        private const int DEVICE_INDEX = 1;

        /// <summary>
        /// Gets or sets the Engage Value
        /// </summary>
        public bool Engage { get; set; }

        /// <summary>
        /// AirPump activity implementation.
        /// </summary>
        /// <param name="context">NativeActivityContext instance</param>
        protected override void Execute(NativeActivityContext context)
        {
            try
            {
                _Context = context;
                base.OutputStatus(base.ActivityInfo());
                AirPumpFactory.Simulate = WorkflowConfiguration.Read(GeneralSectionBoolean.Simulate);
                IAirPump pump = AirPumpFactory.ConfigFactory();
                // The handler is subscribed before Init and Set run, so status messages raised
                // during those calls reach OutputStatus.
                pump.baseObj.OnStatusMsg += OutputStatus;
                pump.DeviceIndex = DEVICE_INDEX.ToString();
                DEVICE_RESULT deviceResult;

                // Init must return SUCCESS before Set is attempted. If Init fails, the pump is
                // neither engaged nor disengaged.
                deviceResult = pump.Init();
                if (deviceResult != DEVICE_RESULT.SUCCESS)
                {
                    throw new Exception("Error during Pressure Pump Init: " + deviceResult);
                }

                // A single call handles both cases: true engages the pump and false disengages it.
                deviceResult =  pump.Set(Engage);
                if (deviceResult != DEVICE_RESULT.SUCCESS)
                {
                    throw new Exception("Error during Pressure Pump engage/disengage: " + deviceResult);
                }
            }
            catch (Exception e)
            {
                base.UnhandledError(e);
                throw;
            }
        }
    }
}
