namespace TalviTo.DeviceInterfaces
{
    /// <summary>
    /// DeviceBase implements this, and each device interface exposes a DeviceBase through baseObj.
    /// </summary>
    public interface IDeviceBase
    {
        /// <summary>
        /// Event that accepts the StatusMsg delegate
        /// Register with this event to receive status messages from the devices
        /// </summary>
        event StatusMsg OnStatusMsg;

    }

}
