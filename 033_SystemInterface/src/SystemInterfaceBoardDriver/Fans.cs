namespace SystemInterfaceBoardDriver
{
    /// <summary>
    /// The system fan indexes
    /// </summary>
    public enum SYSTEM_FAN
    {
        /// <summary>
        /// FAN_1 is 0, and FAN1 to FAN3 are the same values as FAN_1 to FAN_3.
        /// </summary>
        FAN_1,
        FAN_2,
        FAN_3,
        FAN1 = FAN_1,
        FAN2 = FAN_2,
        FAN3 = FAN_3
    }

    /// <summary>
    /// The available modules in the system
    /// </summary>
    public enum SYSTEM_MODULE
    {
        /// <summary>
        /// The values run from CARD_MANIFOLD = 0 to ALL = 6. TEMPERATURE_RESPONSE_NUM equals ALL,
        /// which is 6, the count of the modules before it.
        /// </summary>
        CARD_MANIFOLD,
        PUMP_MANIFOLD,
        ILLUMINATION,
        STAGE_MOTION,
        HEATER_MAG,
        SYSTEM_CONTROL,
        ALL,
        // names the temperature response and fluidics library use
        HEATER = HEATER_MAG,
        TEMPERATURE_RESPONSE_NUM = ALL,
        LIGHT_ENGINE = ILLUMINATION,
        Y_MOTION = STAGE_MOTION,
        MASTER_CONTROLLER = SYSTEM_CONTROL,
        /// <summary>
        /// CARD_READER equals CARD_MANIFOLD, so the valve calls accept it as the card manifold.
        /// </summary>
        CARD_READER = CARD_MANIFOLD
    }
}
