namespace TalviTo.DeviceInterfaces
{
    /// <summary>
    /// Aliases share a value, so ToString on an aliased value may give any one of its names.
    /// </summary>
    public enum DEVICE_RESULT
    {
        SUCCESS, ///< The operation succeded
        ERR_GENERAL, ///< The operation failed for no definable reason
        ERR_COM_OPEN, ///< The operation failed because a serial port could not be accessed
        ERR_INVALID_RESPONSE, ///< An invalid response was received form a device
        ERR_INVALID_PARAMETER,
        // names the device libraries (012, 018, 023, 033) use for the results above
        SUCCEEDED = SUCCESS,
        S_OK = SUCCESS,
        DR_SUCCESS = SUCCESS,
        DEVICE_RESULT_SUCCESS = SUCCESS,
        GENERIC = ERR_GENERAL,
        FAILED = ERR_GENERAL,
        FAILURE = ERR_GENERAL,
        E_FAILED = ERR_GENERAL,
        DR_FAILURE = ERR_GENERAL,
        DR_INVALID_INPUT = ERR_INVALID_PARAMETER,
        E_OUT_OF_RANGE = ERR_INVALID_PARAMETER,
        /// <summary>
        /// This member is numbered on from the one before, so INACTIVE is 5 and DR_TIMEOUT is 6.
        /// Inserting a member above shifts both.
        /// </summary>
        INACTIVE,
        DR_TIMEOUT,
        // names the API test harness (016) uses
        Success = SUCCESS,
        Exception = ERR_GENERAL
    }
}
