namespace TalviTo.AnalyzerLib
{
    /// <summary>
    /// Enum representing the position of the Drawer
    /// </summary>
    public enum DrawerPosition
    {
        /// <summary>
        /// Position controlled by the user (between OpenFull and BarcodeReadStop)
        /// </summary>
        OpenUser,

        /// <summary>
        /// Fully open for cable tray clearance and for access to MDP cartridge
        /// </summary>
        OpenFull,

        /// <summary>
        /// Fully in for barcode read
        /// </summary>
        BarcodeReadStart,

        /// <summary>
        /// An inch out of read position, for use after barcode read to allow user to put in the cartridge (and close the lower cartridge doors).
        /// </summary>
        BarcodeReadStop,

        /// <summary>
        /// Drawer closed
        /// </summary>
        Closed,
        // names the system library (023) uses
        CARDREADER = BarcodeReadStart,
        /// <summary>
        /// These aliases share values with BarcodeReadStart and BarcodeReadStop. A switch cannot
        /// have a case for both names, and ToString may return either name. A new member with no
        /// explicit value must go before the aliases. Placed after them, it would take
        /// BarcodeReadStop + 1, which is the value of Closed.
        /// </summary>
        CARDREADER_STOP = BarcodeReadStop
    }

    /// <summary>
    /// Enum representing the power meter optical calibration points
    /// </summary>
    public enum OpticalPowerMeterCalibrationPoint
    {
        /// <summary>
        /// The red low
        /// </summary>
        RedLow,

        /// <summary>
        /// The red high
        /// </summary>
        RedHigh,

        /// <summary>
        /// The green low
        /// </summary>
        GreenLow,

        /// <summary>
        /// The green high
        /// </summary>
        GreenHigh,

        /// <summary>
        /// The blue low
        /// </summary>
        BlueLow,

        /// <summary>
        /// The blue high
        /// </summary>
        BlueHigh
        , // names the API test harness (016) uses
        /// <summary>
        /// Aliases of the six points above. Each value appears under two names, so the same switch
        /// and ToString caveats apply. New members need explicit values or must go before this
        /// line.
        /// </summary>
        CAL_RED_LOW_POINT = RedLow, CAL_RED_HIGH_POINT = RedHigh, CAL_GREEN_LOW_POINT = GreenLow,
        CAL_GREEN_HIGH_POINT = GreenHigh, CAL_BLUE_LOW_POINT = BlueLow, CAL_BLUE_HIGH_POINT = BlueHigh
    }
}
