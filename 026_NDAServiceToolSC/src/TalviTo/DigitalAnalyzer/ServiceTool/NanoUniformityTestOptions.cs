/*
 * Holds the default settings for a uniformity test. These are four imaging channels, a focus
 * set-up, a start position and the exposure used for dark-field bias. The constructor fills in
 * every default, and each property returns or replaces a whole object or array, so callers may
 * edit the returned objects in place. The System.Xml.Serialization import and plain get/set
 * properties fit XML serialization.
 */
using System.Windows.Forms;
using System.Xml.Serialization;
using TalviTo.IO;
using TalviTo.IO.ConfigSC;
using TalviTo.DigitalAnalyzer.SC2;

namespace TalviTo.DigitalAnalyzer.ServiceTool
{
  //===========================================================================
  //=  Public Types                                                           =
  //===========================================================================
  public class NanoUniformityTestOptions
  {
    //-------------------------------------------------------------------------
    //-- Constructors                                                        --
    //-------------------------------------------------------------------------
    public NanoUniformityTestOptions()
    {
      // Initialize position.
      m_InitPos = new NanoCoordinate();

      // Initialize channels
      m_Channels = new NanoChannelParams[4];
      // All four channels share lower excitation, an exposure of 100, intensity 255 and zero Z
      // offset. Only the emission filter and LED colour differ: F2 with blue, F4 and F3 with
      // green-red, F5 with red.
      m_Channels[0] = new NanoChannelParams();
      m_Channels[0].EmissionFilter = NANO_EMISSION_FILTER.NANO_EMISSION_F2;
      m_Channels[0].ExcitationFilter = NANO_EXCITATION_FILTER.NANO_EXCITATION_LOWER;
      m_Channels[0].ExposureTimeMS = 100;
      m_Channels[0].LEDColor = NANO_LED_COLOR.NANO_LED_BLUE;
      m_Channels[0].LEDIntensity = 255;
      m_Channels[0].ZOffset = 0;

      m_Channels[1] = new NanoChannelParams();
      m_Channels[1].EmissionFilter = NANO_EMISSION_FILTER.NANO_EMISSION_F4;
      m_Channels[1].ExcitationFilter = NANO_EXCITATION_FILTER.NANO_EXCITATION_LOWER;
      m_Channels[1].ExposureTimeMS = 100;
      m_Channels[1].LEDColor = NANO_LED_COLOR.NANO_LED_GREENRED;
      m_Channels[1].LEDIntensity = 255;
      m_Channels[1].ZOffset = 0;

      m_Channels[2] = new NanoChannelParams();
      m_Channels[2].EmissionFilter = NANO_EMISSION_FILTER.NANO_EMISSION_F3;
      m_Channels[2].ExcitationFilter = NANO_EXCITATION_FILTER.NANO_EXCITATION_LOWER;
      m_Channels[2].ExposureTimeMS = 100;
      m_Channels[2].LEDColor = NANO_LED_COLOR.NANO_LED_GREENRED;
      m_Channels[2].LEDIntensity = 255;
      m_Channels[2].ZOffset = 0;

      m_Channels[3] = new NanoChannelParams();
      m_Channels[3].EmissionFilter = NANO_EMISSION_FILTER.NANO_EMISSION_F5;
      m_Channels[3].ExcitationFilter = NANO_EXCITATION_FILTER.NANO_EXCITATION_LOWER;
      m_Channels[3].ExposureTimeMS = 100;
      m_Channels[3].LEDColor = NANO_LED_COLOR.NANO_LED_RED;
      m_Channels[3].LEDIntensity = 255;
      m_Channels[3].ZOffset = 0;

      // Initialize focus.
      m_FocusObdavo     = new FocusSetObdavo();
      // The focus set-up uses green-red at intensity 5 through F2 with lower excitation, bin size
      // 4 and exposure 10.
      m_FocusObdavo.BinSize = 4;
      m_FocusObdavo.ExpTime = 10;
      m_FocusObdavo.EM      = NANO_EMISSION_FILTER.NANO_EMISSION_F2;
      m_FocusObdavo.EX      = NANO_EXCITATION_FILTER.NANO_EXCITATION_LOWER;
      m_FocusObdavo.LED     = NANO_LED_COLOR.NANO_LED_GREENRED;
      m_FocusObdavo.Intensity= 5;
      // The Z step is 0.3 over a Z range of 2.4.
      m_FocusObdavo.ZDelta  = 0.3d;
      m_FocusObdavo.ZRange  = 2.4d;

      // Dark field bias is same within 10 DU regardless of focus.
      m_FocusEnabled = true;

      // Exposure time of dark field bias measurement.
      m_BiasExpTime = 100;
    }

    //-------------------------------------------------------------------------
    //-- Public Properties                                                   --
    //-------------------------------------------------------------------------
    public FocusSetObdavo FocusOEM
    {
      // Exposes the same FocusSetObdavo held in m_FocusObdavo. Edits through the getter change
      // these options directly.
      get { return m_FocusObdavo; }
      set { m_FocusObdavo = value; }
    }

    /// <summary>
    /// The constructor supplies four channels, but the setter accepts an array of any length.
    /// </summary>
    public NanoChannelParams[] Channels
    {
      get { return m_Channels; }
      set { m_Channels = value; }
    }

    /// <summary>
    /// Starts as a new, default NanoCoordinate.
    /// </summary>
    public NanoCoordinate InitPos
    {
      get { return m_InitPos; }
      set { m_InitPos = value; }
    }

    /// <summary>
    /// Defaults to 100 in the constructor.
    /// </summary>
    public int BiasExpTime
    {
      get { return m_BiasExpTime; }
      set { m_BiasExpTime = value; }
    }

    /// <summary>
    /// Defaults to true.
    /// </summary>
    public bool FocusEnabled
    {
      get { return m_FocusEnabled; }
      set { m_FocusEnabled = value; }
    }


    //-------------------------------------------------------------------------
    //-- Instance Data                                                       --
    //-------------------------------------------------------------------------
    NanoChannelParams[] m_Channels;
    FocusSetObdavo m_FocusObdavo;
    bool m_FocusEnabled;
    NanoCoordinate m_InitPos;
    int m_BiasExpTime;
  }
}
