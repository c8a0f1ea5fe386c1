namespace TalviTo.DeviceInterfaces
{
    public interface ILiquidPump
    {
        /// <summary>
        /// The Base Interface for Devices
        /// </summary>
        DeviceBase baseObj { get; }

        /// <summary>
        /// A human understandable index that indentifies a specific instnace of an object implementing this interface
        /// </summary>
        string DeviceIndex { set; }

        DEVICE_RESULT InitPump();
        /// <summary>
        /// Units follow the parameter names: volume in microlitres, velocity in microlitres per
        /// second, delay in milliseconds.
        /// </summary>
        DEVICE_RESULT Motion(double volumeUl, double velocityInUlPerSec, bool dispense, bool waitForMoveCompletion, int delayInMs);
        bool PumpIsIdle();
        void WaitForPump();
        DEVICE_RESULT GetPumpInfo(out double pressureInPsia, out double temperatureInDegrees);
        /// <summary>
        /// Returns pressure and temperature for the two points suffixed BP and IP in one call.
        /// </summary>
        DEVICE_RESULT GetPumpInfoAll(out double pressureBP, out double tempBP, out double pressureIP, out double tempIP);
        DEVICE_RESULT Stop();
        DEVICE_RESULT Where(out double pos);
        DEVICE_RESULT WhereNow(out double pos);

    }

}
