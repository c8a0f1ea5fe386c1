/*
 * Initializes one single-axis motor selected by DeviceIndex. The activity builds the motor through
 * SingleAxisMotorFactory, with Simulate taken from the workflow configuration. It forwards the
 * motor's status messages to OutputStatus and copies the optional motion limits. When a
 * SystemLibrary extension is present, it first enables the matching controller, and only then
 * calls Init. A failed enable, an unsupported device index or a non-SUCCESS Init stops the
 * activity with an exception.
 */
namespace EvnoLiaActivities.Motor
{
    using System;
    using System.Activities;
    using EvnoLiaActivities.General;
    using TalviTo.SystemLib;
    using TalviTo.DeviceFactory;
    using TalviTo.DeviceInterfaces;
    using nCounterHW.Shared.Types;

    public sealed class SingleAxisMotorInit : EvnoLiaNativeActivity
    {
        public SingleAxisMotorInit()
        {
            // A device index is required, because it chooses both the motor and the controller to
            // enable.
            DeviceIndexRequired = true;
        }

        public double? Acceleration { get; set; }
        public double? Deceleration { get; set; }
        /// <summary>
        /// MaxVelocity is an int here but a double on the motor, so it is converted below.
        /// </summary>
        public int? MaxVelocity { get; set; }

        protected override void Execute(NativeActivityContext context)
        {
            try
            {
                this._Context = context;
                base.OutputStatus(base.ActivityInfo());

                SingleAxisMotorFactory.Simulate = WorkflowConfiguration.Read(GeneralSectionBoolean.Simulate);
                ISingleAxisMotor motor = SingleAxisMotorFactory.ConfigFactory();
                motor.DeviceIndex = DeviceIndex;
                motor.baseObj.OnStatusMsg += OutputStatus;
                // Null stays null. For example, 500 becomes 500.0.
                motor.MaxVelocity = MaxVelocity == null ? null : (double?)Convert.ToDouble(MaxVelocity);
                motor.Acceleration = Acceleration == null ? null : (double?)Convert.ToDouble(Acceleration); 
                motor.Deceleration = Deceleration == null ? null : (double?)Convert.ToDouble(Deceleration);

                RESULT eRes;
                SystemLibrary systemLibrary; 

                // If no SystemLibrary extension is registered, the controller enable step is
                // skipped and Init runs directly.
                if (this._Context.GetExtension<SystemLibrary>() != null)
                {
                    systemLibrary = this._Context.GetExtension<SystemLibrary>();
                    // Only "1" (Magnet1) and "2" (Magnet2) are accepted. Any other string,
                    // including null, throws before Init runs.
                    if (DeviceIndex == "1")
                    {
                        eRes = systemLibrary.EnableCopleyController(CopleyDevice.Magnet1, true);
                        if (eRes != RESULT.OK)
                        {
                            throw new Exception("Unable to enable Magnet 1 motor: " + eRes);
                        }
                    }
                    else if (DeviceIndex == "2")
                    {
                        eRes = systemLibrary.EnableCopleyController(CopleyDevice.Magnet2, true);
                        if (eRes != RESULT.OK)
                        {
                            throw new Exception("Unable to enable Magnet 2 motor: " + eRes);
                        }
                    }
                    else
                    {
                        throw new Exception("Invalid Device Index: " + DeviceIndex);
                    }
                }
               
                
                // Init runs after the controller is enabled. A failed enable throws first, so Init
                // is never reached.
                DEVICE_RESULT deviceResult = motor.Init();
                if (deviceResult != DEVICE_RESULT.SUCCESS)
                {
                    throw new Exception("Error during Motor Init: " + deviceResult);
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
