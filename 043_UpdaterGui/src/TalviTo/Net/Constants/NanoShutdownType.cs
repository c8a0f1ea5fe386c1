namespace TalviTo.Net.Constants
{
    /// <summary>
    /// How NanoServiceMgr.Shutdown ends the instrument's session (the flags of Win32_OperatingSystem.Win32Shutdown).
    /// </summary>
    public enum NanoShutdownType
    {
        HALT = 1,
        REBOOT = 2,
        POWER_OFF = 8
    }
}
