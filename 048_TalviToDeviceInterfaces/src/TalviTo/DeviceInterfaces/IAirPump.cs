namespace TalviTo.DeviceInterfaces
{
    /// <summary>
    /// Interface for an air pump
    /// </summary>
    public interface IAirPump
    {
        /// <summary>
        /// The Base Interface for Devices
        /// </summary>
        DeviceBase baseObj { get; }

        /// <summary>
        /// A human understandable index that indentifies a specific instnace of an object implementing this interface
        /// </summary>
        string DeviceIndex { set; }

        //----------------------------------------------------------------
        //
        // methods
        //

        /// <summary>
        /// Initializes the air pump
        /// </summary>
        DEVICE_RESULT Init();

        /// <summary>
        /// Turns the air pump on or off
        /// </summary>
        /// <param name="Enable">Set to true to start up or false to turn off the air pump</param>
        DEVICE_RESULT Set(bool Enable = true);
        /// <summary>
        /// Reports the set pressure and the on/off state through out parameters.
        /// </summary>
        DEVICE_RESULT State(out double SetPressure, out bool Enable);
        /// <summary>
        /// Returns air and vacuum pressures together in one call.
        /// </summary>
        DEVICE_RESULT GetPumpInfoAll(out double pressureAir, out double pressureVac);
        /// <summary>
        /// The manifold temperature is in degrees Celsius, as the parameter name states.
        /// </summary>
        DEVICE_RESULT GetPumpManifoldTemperature(out double temperatureInCelsius);

    }
}
