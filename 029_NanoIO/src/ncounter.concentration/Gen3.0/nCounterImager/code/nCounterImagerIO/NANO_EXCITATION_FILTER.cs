namespace TalviTo.DigitalAnalyzer.SC2 {
  public enum NANO_EXCITATION_FILTER {
    Green = 0,
    Yellow = 1,
    EXCITATION_GREEN = Green,
    YELLOW = Yellow
  }
}
