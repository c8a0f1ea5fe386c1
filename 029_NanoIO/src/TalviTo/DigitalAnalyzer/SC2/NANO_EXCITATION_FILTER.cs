namespace TalviTo.DigitalAnalyzer.SC2 {
  public enum NANO_EXCITATION_FILTER {
    Green = 0,
    Yellow = 1,
    EXCITATION_GREEN = Green,
    YELLOW = Yellow,
    /// <summary>
    /// ToEX never returns INVALID or BLANK, and the value 3 has no name.
    /// </summary>
    NANO_EXCITATION_LOWER = Green, EX595 = Yellow, INVALID = 2, BLANK = 4 // the service tool's (026) names; 2 and 4 as LightEngine's INDETERMINATE and OPEN
  }
}
