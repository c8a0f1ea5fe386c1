namespace SystemInterfaceBoardDriver
{
    /// <summary>
    /// Types of pumps available on the control board
    /// </summary>
    public enum PUMP
    {
        /// <summary>
        /// The aliases below share these values, so PRESSURE, Pressure and AIR_PUMP_PRESSURE
        /// compare equal.
        /// </summary>
        AIR_PUMP_PRESSURE,
        AIR_PUMP_VACUUM,
        // names the fluidics library (018) uses
        PRESSURE = AIR_PUMP_PRESSURE,
        Pressure = AIR_PUMP_PRESSURE,
        VACUUM = AIR_PUMP_VACUUM
    }
}
