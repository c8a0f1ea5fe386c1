/*
 * Holds the autofocus settings. It inherits the acquisition values and AlgType from FocusSet and
 * holds three algorithm-specific settings objects. Each of those objects points back to this key
 * as its AcquireSet.
 */
using TalviTo.IO.Constants;

namespace TalviTo.IO.ConfigSC {
  //=========================================================================================================
  // Class: AutoFocusKey
  //=========================================================================================================
  public class AutoFocusKey : FocusSet {
    private FocusSetImpl.OEM m_SettingsOEM;
    private FocusSetImpl.NanoDAC m_SettingsDAC;
    private FocusSetImpl.NanoStep m_SettingsStep;
    public double ZRangeMult1stFov;

    /// <summary>
    /// Sets AlgType to OEM after the FocusSet constructor has set it to NanoStep. Each settings
    /// object is built with this key, so its back reference is in place from the start.
    /// ZRangeMult1stFov starts at 1.2.
    /// </summary>
    public AutoFocusKey() {
      AlgType = (int)FocusType.OEM;
      m_SettingsOEM = new FocusSetImpl.OEM(this);
      m_SettingsDAC = new FocusSetImpl.NanoDAC(this);
      m_SettingsStep = new FocusSetImpl.NanoStep(this);
      ZRangeMult1stFov = 1.2;
    }

    //------------------------------------------------------
    // Accessors
    //------------------------------------------------------
    public FocusSetImpl.OEM SettingsOEM { get { return m_SettingsOEM; } set { m_SettingsOEM = value; m_SettingsOEM.SetAcquireSet(this); } }
    /// <summary>
    /// Like SettingsOEM above, each setter stores the new object and then points its AcquireSet
    /// back to this key. Assigning null throws NullReferenceException.
    /// </summary>
    public FocusSetImpl.NanoDAC SettingsDAC { get { return m_SettingsDAC; } set { m_SettingsDAC = value; m_SettingsDAC.SetAcquireSet(this); } }
    public FocusSetImpl.NanoStep SettingsStep { get { return m_SettingsStep; } set { m_SettingsStep = value; m_SettingsStep.SetAcquireSet(this); } }
  }
}
