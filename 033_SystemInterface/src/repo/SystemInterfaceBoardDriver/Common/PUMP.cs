namespace SystemInterfaceBoardDriver
{
    /// <summary>
    /// Types of pumps available on the control board
    /// </summary>
    public enum PUMP
    {
        AIR_PUMP_PRESSURE,
        AIR_PUMP_VACUUM
    }
}
