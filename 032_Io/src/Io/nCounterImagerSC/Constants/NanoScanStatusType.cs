namespace TalviTo.DigitalAnalyzer.SC2.Constants
  {
    public enum NanoScanStatusType
      {
        Message = 0,
        Pause = 4,
        SystemAction = 9
      }
  }
