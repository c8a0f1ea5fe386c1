/*
 * Scan result codes: OK is 1, the generic Fail is 0 and so the default, and specific failures are
 * negative.
 */
namespace TalviTo.DigitalAnalyzer.SC2.Constants
  {
    public enum ScanErrorType
      {
        OK = 1,
        Fail = 0,
        FailHW = -1,
        FailUser = -2,
        NoLaneEdge = -3,
        NoLaneFocus = -4,
        NoLight = -5,
        LowDiskSpace = -6
      }
  }
