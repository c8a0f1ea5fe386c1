/*
 * Holds the extended rough-focus settings. It inherits acquisition values from FocusSet and adds
 * bleach time, enable flag, in-focus FOV threshold, retry offset and one OEM settings object that
 * points back to this key.
 */
using TalviTo.IO.Constants;

namespace TalviTo.IO.ConfigSC {
  //=========================================================================================================
  // Class: RoughFocusExtKey
  //=========================================================================================================
  public class RoughFocusExtKey : FocusSet {
    public int BleachTime;
    public bool Enabled;
    public int InFocusFovThreshold;
    public double RetryOffset;
    private FocusSetImpl.OEM m_SettingsOEM;

    /// <summary>
    /// AlgType is set to OEM over the FocusSet default. The in-focus threshold starts at 5, the
    /// other numbers at 0, and the key is enabled.
    /// </summary>
    public RoughFocusExtKey() {
      AlgType = (int)FocusType.OEM;
      BleachTime = 0;
      Enabled = true;
      InFocusFovThreshold = 5;
      RetryOffset = 0;
      m_SettingsOEM = new FocusSetImpl.OEM(this);
    }

    //------------------------------------------------------
    // Nested Accessors
    //------------------------------------------------------
    public FocusSetImpl.OEM SettingsOEM { get { return m_SettingsOEM; } set { m_SettingsOEM = value; m_SettingsOEM.SetAcquireSet(this); } }
  }
}
