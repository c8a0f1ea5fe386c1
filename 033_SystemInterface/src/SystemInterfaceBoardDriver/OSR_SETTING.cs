namespace SystemInterfaceBoardDriver
{
    /// <summary>
    /// Resolution of fluidics thermometer and pressure sensors to be used for liquid analyte sensing with given oversampling ratio (OSR)
    /// </summary>
    public enum OSR_SETTING
    {
        /// <summary>
        /// Values are implicit (0 to 4); reordering members changes them.
        /// </summary>
        OSR256,
        OSR512,
        OSR1024,
        OSR2048,
        OSR4096
    }
}
