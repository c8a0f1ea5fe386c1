/*
 * Error kinds numbered from zero; None is the default.
 */
namespace TalviTo.DigitalAnalyzer.SC2
  {
    public enum ERErrorType
      {
        None = 0,
        Abort = 1,
        AutoRecoveryFailed = 2,
      }
  }
