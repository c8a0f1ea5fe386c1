namespace TalviTo.DigitalAnalyzer.SC2.Constants
  {
    public enum NanoScanActionType
      {
        LaneSkipped = -3,
        CartridgeSkipped = -2,
        RunSkipped = -1,
        None = 0,
        Unknown = 1,
        Undefined = Unknown
      }
  }
