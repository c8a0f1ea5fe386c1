namespace SystemInterfaceBoardDriver
{
    /// <summary>
    /// SIB command error codes after which SystemInterfaceBoardCommunication retries the command.
    /// The protocol document (sib_spec.doc) is not in the tree: these follow the last code
    /// SystemInterfaceErrors.ErrorCode documents (106) and must be set to the board's values.
    /// </summary>
    public enum SystemInterfaceCommandErrorCode
    {
        /// <summary>
        /// The following members count up by one, from AuxOutputsBusyDoNotServe = 108 to
        /// EMSyringeSequenceRunning = 114.
        /// </summary>
        AuxInputsBusyMotorDisabled = 107,
        AuxOutputsBusyDoNotServe,
        BiosUpgradeAllowedOnNextReset,
        EMFailureProfileParameters,
        EMFailureTimeParameters,
        EMRunning,
        EMSensorLimit,
        EMSyringeSequenceRunning
    }
}
