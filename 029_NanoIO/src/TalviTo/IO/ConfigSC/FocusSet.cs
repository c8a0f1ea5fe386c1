/*
 * Defines the focus settings. FocusSet adds an AlgType number to the acquisition values of
 * AcquireSet. FocusSetImpl is the base of three algorithm-specific settings types (OEM, NanoDAC,
 * NanoStep), and each holds a back reference to the AcquireSet that owns it. The owning keys pass
 * themselves into these constructors and re-link the reference in their property setters through
 * SetAcquireSet. This lets a settings object reach the bin size, exposure and color of the key it
 * belongs to.
 */
using TalviTo.DigitalAnalyzer.SC2;
using TalviTo.IO.Constants;

namespace TalviTo.IO.ConfigSC {
  //=========================================================================================================
  // Class: FocusSetImpl
  //=========================================================================================================
  public abstract class FocusSetImpl {
    /// <summary>
    /// The back reference to the owning AcquireSet. It is null until a constructor that takes one,
    /// or SetAcquireSet, fills it in.
    /// </summary>
    protected AcquireSet m_Acquire;
    public AcquireSet GetAcquireSet() {
      return m_Acquire;
    }
    /// <summary>
    /// Replaces the back reference without checks; null is accepted and stored.
    /// </summary>
    public void SetAcquireSet(AcquireSet acqSet) {
      m_Acquire = acqSet;
    }

    //---------------------------------------------------------
    // Class: OEMSettings
    //---------------------------------------------------------
    public class OEM : FocusSetImpl {
      private double m_ZRange;
      private double m_ZDelta;

      /// <summary>
      /// Leaves m_Acquire null and both Z values at 0; an owner must call SetAcquireSet before
      /// GetAcquireSet returns anything.
      /// </summary>
      public OEM() {
      }
      /// <summary>
      /// Stores the owner and zeroes both Z values.
      /// </summary>
      public OEM(AcquireSet settings) {
        m_Acquire = settings;
        m_ZRange = 0;
        m_ZDelta = 0;
      }

      public double ZRange { get { return m_ZRange; } set { m_ZRange = value; } }
      public double ZDelta { get { return m_ZDelta; } set { m_ZDelta = value; } }
    }

    //---------------------------------------------------------
    // Class: NanoDACSettings
    //---------------------------------------------------------
    public class NanoDAC : FocusSetImpl {
      private double m_ZRange;
      private double m_ZDelta;
      /// <summary>
      /// The score type is a plain int, not an enum, and starts at 0.
      /// </summary>
      private int m_ZScoreType;

      /// <summary>
      /// Like OEM(), this leaves the back reference null.
      /// </summary>
      public NanoDAC() {
      }
      public NanoDAC(AcquireSet settings) {
        m_Acquire = settings;
        m_ZRange = 0;
        m_ZDelta = 0;
        m_ZScoreType = 0;
      }

      public double ZRange { get { return m_ZRange; } set { m_ZRange = value; } }
      public double ZDelta { get { return m_ZDelta; } set { m_ZDelta = value; } }
      public int ZScoreType { get { return m_ZScoreType; } set { m_ZScoreType = value; } }
    }

    //---------------------------------------------------------
    // Class: NanoStepSettings
    //---------------------------------------------------------
    public class NanoStep : FocusSetImpl {
      /// <summary>
      /// This type describes a stepped Z search by plane count, spacing and starting plane, rather
      /// than by range and delta.
      /// </summary>
      private int m_ZPlaneCount;
      private double m_ZPlaneDelta;
      private double m_ZPlaneInitial;
      private int m_ZScoreType;

      public NanoStep() {
      }
      /// <summary>
      /// Stores the owner and zeroes every plane value, so the plane count starts at 0 until it is
      /// configured.
      /// </summary>
      public NanoStep(AcquireSet settings) {
        m_Acquire = settings;
        m_ZPlaneCount = 0;
        m_ZPlaneDelta = 0;
        m_ZPlaneInitial = 0;
        m_ZScoreType = 0;
      }

      public int ZPlaneCount { get { return m_ZPlaneCount; } set { m_ZPlaneCount = value; } }
      public double ZPlaneDelta { get { return m_ZPlaneDelta; } set { m_ZPlaneDelta = value; } }
      public double ZPlaneInitial { get { return m_ZPlaneInitial; } set { m_ZPlaneInitial = value; } }
      public int ZScoreType { get { return m_ZScoreType; } set { m_ZScoreType = value; } }
    }
  }

  //=========================================================================================================
  // Class: FocusSet 
  //=========================================================================================================
  public abstract class FocusSet : AcquireSet {
    /// <summary>
    /// A FocusType value stored as an int.
    /// </summary>
    public int AlgType;

    /// <summary>
    /// Derived constructors run after this one, so AutoFocusKey, FineFocusKey and the rough-focus
    /// keys overwrite this NanoStep default with OEM.
    /// </summary>
    public FocusSet() {
      AlgType = (int)FocusType.NanoStep;
    }
  }
}
