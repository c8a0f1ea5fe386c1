/*
 * Startup phases numbered implicitly 0, 1 and 2, so Initialization is the default.
 */
namespace TalviTo.DigitalAnalyzer.SC2.Constants
  {
    public enum NanoStartupStatusType
      {
        Initialization,
        StartHW,
        RestartHW
      }
  }
