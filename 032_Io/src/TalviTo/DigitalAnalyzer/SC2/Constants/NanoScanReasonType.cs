/*
 * Scan reason codes: None is zero and every other code is negative, grouped near -1, from -101 for
 * the scanner and from -201 for startup.
 */
namespace TalviTo.DigitalAnalyzer.SC2.Constants
  {
    public enum NanoScanReasonType
      {
        None = 0,

        AutoRestartFailure = -1,
        OutOfBounds = -2,
        NoFocus = -3,
        NoEdge = -4,
        NoLight = -5,

        UserAbort = -6,
        ConfigurationMissingRegistryKey = -7,
        LowDiskSpace = -8,

        // Scanner Reasons
        ScannerUnknownError = -101,
        ScannerNotReady = -102,

        // Startup Reasons
        StartupUnknownError = -201,
        StartupTimeout = -202,
        StartupDoorOpen = -203,
        StartupSettingsError = -204,
        /// <summary>
        /// Finished and SystemAccessDoorOpen are aliases that compare equal to None and
        /// StartupDoorOpen.
        /// </summary>
        Finished = None,
        SystemAccessDoorOpen = StartupDoorOpen // the service tool's (035) name
      }
  }
