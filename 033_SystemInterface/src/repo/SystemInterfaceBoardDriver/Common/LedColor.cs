namespace SystemInterfaceBoardDriver
{
    /// <summary>
    /// The available color (index) for the control board LED module
    /// </summary>
    public enum LED_COLOR
    {
        ALL_OFF = 0,
        RED_ON = 1,
        GREEN_ON = 2,
        BLUE_ON = 4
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

        All = BarcodeReader1 | BarcodeReader2 | nPointController | Camera | IlluminationPCBA | YMotionHMXCard | PumpManifoldPCBA
    }
}
