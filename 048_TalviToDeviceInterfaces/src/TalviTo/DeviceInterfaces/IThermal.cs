namespace TalviTo.DeviceInterfaces
{
    /// <summary>
    /// Temperatures are floats in degrees Celsius. CheckTemp succeeds when the reading lies within
    /// TempC plus or minus RangeC; for example, TempC 37 with RangeC 0.5 accepts 36.5 to 37.5.
    /// SetTemp may return Invalid Parameter for a value outside the implementer's range. Register
    /// selects the device register to access, and Close releases whatever Init acquired, if
    /// anything.
    /// </summary>
    public interface IThermal
    {
        /// <summary>
        /// The Base Interface for all Devices
        /// </summary>
        DeviceBase baseObj { get; }

        /// <summary>
        /// A human understandable index that indentifies a specific instnace of an object implementing this interface
        /// </summary>
        string DeviceIndex { set; }

        /// <summary>
        /// Returns an unsigned short that is the Register on teh device to be accessed
        /// </summary>
        ushort Register { get; set; }

        /// <summary>
        /// Initializes the device as required by the implementer
        /// </summary>
        /// <returns>Success, Invalid Resposne, or General Error</returns>
        DEVICE_RESULT Init();

        /// <summary>
        /// Closes any resources if required by the implementer
        /// </summary>
        /// <returns>Success, Invalid Resposne, or General Error</returns>
        DEVICE_RESULT Close();

        /// <summary>
        /// Sets the device to the desired temperature
        /// </summary>
        /// <param name="TempC">Float representaiton of Centigrade temperature</param>
        /// <returns>Success, Invalid Resposne, General Error, or Invalid Parameter if the TempC is outside of range of the implementer</returns>
        DEVICE_RESULT SetTemp(float TempC);

        /// <summary>
        /// Gets the current temperature of the device
        /// </summary>
        /// <param name="TempC">Float representaiton of Centigrade temperature</param>
        /// <returns>Success, Invalid Resposne, or General Error</returns>
        DEVICE_RESULT GetTemp(out float TempC);

        /// <summary>
        /// Checks whether the device is at the desired temperature
        /// </summary>
        /// <param name="TempC">Float representaiton of Centigrade temperature</param>
        /// <param name="RangeC">Float representation of Centigrade temperature around the Temp to query aginst</param>
        /// <returns>Success if the device is within the TempC +/- RangeC</returns>
        DEVICE_RESULT CheckTemp(float TempC, float RangeC);

    }
}
