/*
 * Scanner task codes numbered 0 to 7 in order, with Move as the zero default.
 */
namespace TalviTo.DigitalAnalyzer.SC2.Constants
  {
    public enum NanoScannerTask
      {
        Move = 0,
        Query = 1,
        Setup = 2,
        Capture = 3,
        Focus = 4,
        Startup = 5,
        Bleach = 6,
        ToggleEx = 7
      }
  }
