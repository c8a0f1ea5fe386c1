/*
 * Holds the rough-focus settings: a bleach time plus OEM and NanoStep settings objects. Both
 * objects point back to this key as their AcquireSet, from construction and again on each
 * assignment.
 */
using TalviTo.DigitalAnalyzer.SC2;
using TalviTo.IO.Constants;

namespace TalviTo.IO.ConfigSC {
  //=========================================================================================================
  // Class: RoughFocusKey
  //=========================================================================================================
  public class RoughFocusKey : FocusSet {
    public int BleachTime;
    private FocusSetImpl.OEM m_SettingsOEM;
    private FocusSetImpl.NanoStep m_SettingsStep;

    /// <summary>
    /// AlgType is set to OEM over the FocusSet default. Both settings objects are built with this
    /// key as owner.
    /// </summary>
    public RoughFocusKey() {
      AlgType = (int)FocusType.OEM;
      BleachTime = 0;
      m_SettingsOEM = new FocusSetImpl.OEM(this);
      m_SettingsStep = new FocusSetImpl.NanoStep(this);
    }

    //------------------------------------------------------
    // Nested Accessors
    //------------------------------------------------------
    public FocusSetImpl.OEM SettingsOEM { get { return m_SettingsOEM; } set { m_SettingsOEM = value; m_SettingsOEM.SetAcquireSet(this); } }
    /// <summary>
    /// Like SettingsOEM, the setter links the new object back to this key; assigning null throws
    /// NullReferenceException.
    /// </summary>
    public FocusSetImpl.NanoStep SettingsStep { get { return m_SettingsStep; } set { m_SettingsStep = value; m_SettingsStep.SetAcquireSet(this); } }
  }
}
