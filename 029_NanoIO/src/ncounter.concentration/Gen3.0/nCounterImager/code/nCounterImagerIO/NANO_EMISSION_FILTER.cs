namespace TalviTo.DigitalAnalyzer.SC2 {
  public enum NANO_EMISSION_FILTER {
    Clear  = 0,
    Blue   = 1,
    Yellow = 2,
    Green  = 3,
    Red    = 4,
    ND     = 5
  }
}
