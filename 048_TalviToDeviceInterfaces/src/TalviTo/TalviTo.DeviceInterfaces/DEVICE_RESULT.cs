namespace TalviTo.DeviceInterfaces
{
    public enum DEVICE_RESULT
    {
        SUCCESS, ///< The operation succeded
        ERR_GENERAL, ///< The operation failed for no definable reason
        ERR_COM_OPEN, ///< The operation failed because a serial port could not be accessed
        ERR_INVALID_RESPONSE, ///< An invalid response was received form a device
        ERR_INVALID_PARAMETER
    }
}
