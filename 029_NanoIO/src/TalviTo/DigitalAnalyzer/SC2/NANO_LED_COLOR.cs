/*
 * LED colors 0 to 3; every other name aliases one of these, so GREEN and YELLOW both equal
 * GreenYellow (1).
 */
namespace TalviTo.DigitalAnalyzer.SC2 {
  public enum NANO_LED_COLOR {
    Blue = 0,
    GreenYellow = 1,
    Red = 2,
    LED_GREEN = GreenYellow,
    LED_RED = Red,
    WHITE = 3,
    GREEN = GreenYellow,
    NANO_LED_BLUE = Blue, NANO_LED_GREENRED = GreenYellow, NANO_LED_RED = Red, YELLOW = GreenYellow, RED = Red // the service tool's (026) names
  }
}
