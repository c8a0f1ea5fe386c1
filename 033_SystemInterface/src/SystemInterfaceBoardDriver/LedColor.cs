namespace SystemInterfaceBoardDriver
{
    /// <summary>
    /// The available color (index) for the control board LED module
    /// </summary>
    public enum LED_COLOR
    {
        /// <summary>
        /// RED, GREEN and BLUE are single bits (1, 2, 4), so they can be combined, e.g. RED_ON |
        /// GREEN_ON is 3. Without [Flags], ToString of 3 prints "3".
        /// </summary>
        ALL_OFF = 0,
        RED_ON = 1,
        GREEN_ON = 2,
        BLUE_ON = 4,
        // names the light engine (012) uses
        OFF = ALL_OFF,
        RED = RED_ON,
        GREEN = GREEN_ON,
        BLUE = BLUE_ON
    }
}
namespace SystemInterfaceBoardDriver.Response
{
    public enum SystemReadinessPortion
    {
        BarcodeReader1 = 0x0001,
        BarcodeReader2 = 0x0002,
        nPointController = 0x0004,
        Camera = 0x0008,
        IlluminationPCBA = 0x0010,
        YMotionHMXCard = 0x0020,
        PumpManifoldPCBA = 0x0040,

        /// <summary>
        /// Each portion is 1 &lt;&lt; n for n from 0 to 6, in the same order as DEVICES BARCODE_1
        /// to PUMP_MANIFOLD. All is 0x7F, and LOGO has no bit here.
        /// </summary>
        All = BarcodeReader1 | BarcodeReader2 | nPointController | Camera | IlluminationPCBA | YMotionHMXCard | PumpManifoldPCBA
    }
}
