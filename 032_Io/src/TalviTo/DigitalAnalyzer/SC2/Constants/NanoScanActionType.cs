namespace TalviTo.DigitalAnalyzer.SC2.Constants
  {
    public enum NanoScanActionType
      {
        /// <summary>
        /// The skip values are all negative, so a value below None means something was skipped.
        /// </summary>
        LaneSkipped = -3,
        CartridgeSkipped = -2,
        RunSkipped = -1,
        None = 0,
        Unknown = 1,
        /// <summary>
        /// Undefined is an alias of Unknown and shares value 1.
        /// </summary>
        Undefined = Unknown,
        Cartridge = 2, // a cartridge-level scan action (ServiceControl logs its start and stop)
        Scan = 3 // a scan action (ScanProgressChecker turns its start and end into scan statuses)
      }
  }
