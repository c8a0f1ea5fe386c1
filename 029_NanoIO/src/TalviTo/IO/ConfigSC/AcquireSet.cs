/*
 * Defines the acquisition settings that other configuration keys build on. AcquireSet carries bin
 * size, exposure time and channel color, and the focus, edge-detection and surface-detection keys
 * inherit from it. AcquireSetMisMatch keeps its own set of filter, LED and exposure fields and
 * turns them into a NanoChannelParams through GetChannelParams. AcquireSetLET extends that with a
 * cutoff value.
 */
using TalviTo.DigitalAnalyzer.SC2;
using TalviTo.IO;
using TalviTo.IO.Constants;

namespace TalviTo.IO.ConfigSC {
  //=========================================================================================================
  // Class: AcquireSet
  //=========================================================================================================
  public class AcquireSet {
    private int m_BinSize;
    private int m_ExpTime;
    private ChannelColor m_Color;

    /// <summary>
    /// Defaults are bin size 1, exposure 50 and Red. Derived keys inherit these unless their own
    /// constructors overwrite them.
    /// </summary>
    public AcquireSet() {
      m_BinSize = 1;
      m_ExpTime = 50;
      m_Color = ChannelColor.Red;
    }
    /// <summary>
    /// Copies the three backing fields directly; a null argument throws NullReferenceException.
    /// </summary>
    public AcquireSet(AcquireSet settings) {
      m_BinSize = settings.m_BinSize;
      m_ExpTime = settings.m_ExpTime;
      m_Color = settings.m_Color;
    }

    public int          BinSize { get { return m_BinSize; } set { m_BinSize = value; } }
    public int          ExpTime { get { return m_ExpTime; } set { m_ExpTime = value; } }
    public ChannelColor Color   { get { return m_Color; }   set { m_Color = value; } }
  }

  //=========================================================================================================
  // Class: Legacy EndOfProcessing/HighResSettings/LowResSettings.Leve/Led.
  //=========================================================================================================
  public class AcquireSetMisMatch {
    /// <summary>
    /// This type does not derive from AcquireSet. Its fields are separate from AcquireSet's
    /// BinSize, ExpTime and Color.
    /// </summary>
    public NANO_EMISSION_FILTER EmissionFilter;
    public NANO_LED_COLOR LEDColor;
    public int ExposureTimeMS;
    public int LEDIntensity;
    public int BinSize;

    public AcquireSetMisMatch() {
      BinSize = 1;
    }

    /// <summary>
    /// Filter, exposure, LED color and intensity come from this object. Excitation is always Green
    /// and ZOffset is always 0. BinSize is not passed into the result.
    /// </summary>
    public NanoChannelParams GetChannelParams() {
      return new NanoChannelParams() {
        EmissionFilter      = EmissionFilter,
        ExcitationFilter    = NANO_EXCITATION_FILTER.Green,
        ExposureTimeMS      = ExposureTimeMS,
        LEDColor            = LEDColor,
        LEDIntensity        = LEDIntensity,
        ZOffset             = 0,
      };
    }
  }

  //=========================================================================================================
  // Class: AcquireSetLET
  //=========================================================================================================
  public class AcquireSetLET : AcquireSetMisMatch {
    private float m_Cutoff;

    /// <summary>
    /// The base constructor runs first and sets BinSize to 1. The cutoff then starts at 0.
    /// </summary>
    public AcquireSetLET() {
      m_Cutoff = 0f;
    }

    public float Cutoff { get { return m_Cutoff; } set { m_Cutoff = value; } }
  }
}
