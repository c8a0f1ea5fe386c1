/*
 * Work kinds numbered 0 to 7; None is zero and so the default.
 */
namespace TalviTo.DigitalAnalyzer.SC2
  {
    public enum ERWorkType
      {
        None = 0,
        Error = 1,
        RetryCmd = 2,
        PreprocessCmd = 3,
        RestartHW = 4,
        RestartSW = 5,
        RebootOS = 6,
        StopHW = 7
      }
  }
