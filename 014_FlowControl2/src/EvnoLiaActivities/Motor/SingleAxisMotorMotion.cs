/*
 * Moves one single-axis motor, selected by DeviceIndex, to Value. The activity builds the motor
 * through SingleAxisMotorFactory, with Simulate taken from the workflow configuration, and
 * forwards its status messages to OutputStatus. It copies the optional velocity and acceleration
 * limits unchanged, then calls Motion with Value, Delay, Absolute and WaitAfter. CacheMetadata
 * flags a missing Value at validation time. A non-SUCCESS result from Motion throws.
 */
namespace EvnoLiaActivities.Motor
{
    using System;
    using System.Activities;
    using System.ComponentModel;
    using EvnoLiaActivities.General;
    using PelriNo;
    using TalviTo.DeviceFactory;
    using TalviTo.DeviceInterfaces;

    [Designer(typeof(SingleAxisMotorMotionDesigner))]
    public sealed class SingleAxisMotorMotion : EvnoLiaNativeActivity
    {
        private bool _WaitAfter;
        /// <summary>
        /// The defaults are an absolute move, a Delay of 50 and no wait afterward. The motion call
        /// decides how these values are used.
        /// </summary>
        private bool _Absolute = true;
        private int _Delay = 50;

        public SingleAxisMotorMotion()
        {
            DeviceIndexRequired = true;
        }

        public bool Absolute
        {
            get { return _Absolute; }
            set { _Absolute = value; }
        }

        public double? Acceleration { get; set; }
        public double? Deceleration { get; set; }
        public double? MaxVelocity { get; set; }
        public double? Value { get; set; }

        public int Delay
        {
            get { return _Delay; }
            set { _Delay = value; }
        }

        public bool WaitAfter
        {
            get { return _WaitAfter; }
            set { _WaitAfter = value; }
        }

        protected override void CacheMetadata(NativeActivityMetadata metadata)
        {
            base.CacheMetadata(metadata);

            // Value is a plain nullable property, so this check runs when the workflow is
            // validated.
            if (Value == null)
            {
                metadata.AddValidationError("Value is required.");
            }
        }

        /// <summary>
        /// Motor Move activity implementation.
        /// </summary>
        /// <param name="context">NativeActivityContext instance</param>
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
                // Null limits are passed through as null, unlike SingleAxisMotorInit, which
                // converts them.
                motor.MaxVelocity = MaxVelocity;
                motor.Acceleration = Acceleration;
                motor.Deceleration = Deceleration;

                // Convert.ToInt32 rounds to the nearest integer, with halves going to the even
                // one. For example, 12.7 becomes 13, 12.5 becomes 12 and 13.5 becomes 14.
                DEVICE_RESULT deviceResult = motor.Motion(Convert.ToInt32(Value), Delay, Absolute, WaitAfter);
                if (deviceResult != DEVICE_RESULT.SUCCESS)
                {
                    throw new Exception("Error during Motor Move: " + deviceResult);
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
