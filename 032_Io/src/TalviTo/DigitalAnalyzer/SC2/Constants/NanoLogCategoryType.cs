/*
 * Log category codes numbered from 1, so zero matches no member.
 */
namespace TalviTo.DigitalAnalyzer.SC2.Constants
  {
    public enum NanoLogCategoryType
      {
        MSG = 1,
        XYZ = 2,
        ED_XYZ = 3,
        SD_XYZ = 4,
        TIM = 5
      }
  }
