/*
 * Holds the fine-focus settings with OEM and DAC settings objects that point back to this key.
 * Unlike AutoFocusKey, these are plain fields, so assigning a new object does not re-point its
 * AcquireSet.
 */
using TalviTo.IO.Constants;

namespace TalviTo.IO.ConfigSC {
  //=========================================================================================================
  // Class: FineFocusKey
  //=========================================================================================================
  public class FineFocusKey : FocusSet {
    public FocusSetImpl.OEM SettingsOEM;
    public FocusSetImpl.NanoDAC SettingsDAC;

    public FineFocusKey() {
      AlgType = (int)FocusType.OEM;
      SettingsOEM = new FocusSetImpl.OEM(this);
      SettingsDAC = new FocusSetImpl.NanoDAC(this);
    }
  }
}
