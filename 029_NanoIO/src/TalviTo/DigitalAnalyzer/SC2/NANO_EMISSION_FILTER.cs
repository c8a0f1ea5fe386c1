/*
 * Emission filter positions numbered 0 to 12, where the wavelength and other extra names are
 * aliases: EMISSION_567NM equals Green (3) and EM640 equals EMISSION_641NM (9).
 */
namespace TalviTo.DigitalAnalyzer.SC2 {
  public enum NANO_EMISSION_FILTER {
    Clear  = 0,
    Blue   = 1,
    Yellow = 2,
    Green  = 3,
    Red    = 4,
    ND     = 5,
    EMISSION_670NM = 6,
    EMISSION_730NM = 7,
    EMISSION_850NM = 8,
    EMISSION_641NM = 9,
    EMISSION_567NM = Green,
    EMISSION_619NM = Red,
    X_RED = 10,
    FAM = 11,
    WHITE = 12,
    BLUE = Blue,
    RED = Red,
    NONE = Clear,
    NANO_EMISSION_F2 = Blue, NANO_EMISSION_F3 = Yellow, NANO_EMISSION_F4 = Green, NANO_EMISSION_F5 = Red, EM640 = EMISSION_641NM // the service tool's (026) names
  }
}
