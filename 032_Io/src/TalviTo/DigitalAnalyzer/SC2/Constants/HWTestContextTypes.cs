/*
 * Lists the HWTestContextType values; None is zero, the default.
 */
namespace TalviTo.DigitalAnalyzer.SC2.Constants
  {
    public enum HWTestContextType
      {
        None = 0,
        CartridgeStart,
        LaneStart,
        BlockFailure
      }
  }
