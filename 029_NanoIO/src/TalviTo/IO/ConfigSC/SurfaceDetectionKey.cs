/*
 * Holds the surface-detection settings. It inherits acquisition values from AcquireSet and holds a
 * NanoStep settings object that points back to this key, plus bleach time, flags, Z backlash, a
 * displacement, offset list and attempt count.
 */
using System.Collections.Generic;
using TalviTo.IO;

namespace TalviTo.IO.ConfigSC {
  //=========================================================================================================
  // Class: SurfaceDetectionKey
  //=========================================================================================================
  public class SurfaceDetectionKey : AcquireSet {
    private FocusSetImpl.NanoStep m_SettingsRF;
    /// <summary>
    /// The setter re-links the new object to this key. The constructor assigns through this
    /// property too, so the link is set twice at construction; null throws NullReferenceException.
    /// </summary>
    public FocusSetImpl.NanoStep SettingsRF { get { return m_SettingsRF; } set { m_SettingsRF = value; m_SettingsRF.SetAcquireSet(this); } }
    public int BleachTime;
    public bool Enabled;
    public bool IgnoreResult;
    public double ZBacklash;
    public NanoCoordinate Displacement;
    public List<NanoXY> ECOffsets;
    public int ECAttempts;
    public double TimeEstimate;

    /// <summary>
    /// The result is ignored by default while detection is enabled. ECOffsets starts empty and
    /// Displacement as a new coordinate.
    /// </summary>
    public SurfaceDetectionKey() {
      SettingsRF = new FocusSetImpl.NanoStep(this);
      BleachTime = 0;
      Enabled = true;
      IgnoreResult = true;
      ZBacklash = 0.0;
      Displacement = new NanoCoordinate();
      ECOffsets = new List<NanoXY>();
      ECAttempts = 0;
      TimeEstimate = 0;
    }
  }
}
