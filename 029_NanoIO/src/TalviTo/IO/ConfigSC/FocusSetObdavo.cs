/*
 * Holds one complete set of focus acquisition values of its own. It has bin size, exposure,
 * emission and excitation filters, LED color, intensity and Z delta and range, and it does not
 * inherit from AcquireSet.
 */
using TalviTo.DigitalAnalyzer.SC2;

namespace TalviTo.IO.ConfigSC {
  //=========================================================================================================
  // Class: FocusSetObdavo
  //=========================================================================================================
  public class FocusSetObdavo {
    private int m_BinSize;
    private int m_ExpTime;
    private NANO_EMISSION_FILTER m_EM;
    private NANO_EXCITATION_FILTER m_EX;
    private NANO_LED_COLOR m_LED;
    private int m_Intensity;
    private double m_ZDelta;
    private double m_ZRange;

    /// <summary>
    /// Defaults are bin 1, exposure 50, Blue emission filter, Yellow excitation filter, Blue LED
    /// and intensity 255. ZDelta and ZRange start at 0.
    /// </summary>
    public FocusSetObdavo() {
      m_BinSize = 1;
      m_ExpTime = 50;
      m_EM = NANO_EMISSION_FILTER.Blue;
      m_EX = NANO_EXCITATION_FILTER.Yellow;
      m_LED = NANO_LED_COLOR.Blue;
      m_Intensity = 255;
      m_ZDelta = 0;
      m_ZRange = 0;
    }

    /// <summary>
    /// Plain accessors with no validation; any int or double is stored as given.
    /// </summary>
    public int BinSize { get { return m_BinSize; } set { m_BinSize = value; } }
    public int ExpTime { get { return m_ExpTime; } set { m_ExpTime = value; } }
    public NANO_EMISSION_FILTER EM { get { return m_EM; } set { m_EM = value; } }
    public NANO_EXCITATION_FILTER EX { get { return m_EX; } set { m_EX = value; } }
    public NANO_LED_COLOR LED { get { return m_LED; } set { m_LED = value; } }
    public int Intensity { get { return m_Intensity; } set { m_Intensity = value; } }
    public double ZDelta { get { return m_ZDelta; } set { m_ZDelta = value; } }
    public double ZRange { get { return m_ZRange; } set { m_ZRange = value; } }
  }
}
