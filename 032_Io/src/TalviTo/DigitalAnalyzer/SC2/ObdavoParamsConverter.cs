/*
 * Translates field-of-view channel and focus settings into the acquisition, autofocus and camera
 * parameter objects the scanner takes, and maps the nano colour enums to the light engine's LED,
 * excitation and emission enums. ObdavoParams groups one of each parameter object.
 * ObdavoParamsSetter keeps the last set the scanner accepted and calls the scanner's setup methods
 * only for parts that differ, updating its cache only after IR_OK. NanoScannerHelper uses the same
 * colour mappings to drive the light engine directly. Converter methods build new objects on each
 * call and keep no state besides the last error.
 */
using System;
using System.Collections.Generic;

using TalviTo.DigitalAnalyzer.IC2;
using TalviTo.AnalyzerLib;

using TalviTo.IO;

using TalviTo.IO.Constants;
using TalviTo.IO.ConfigSC;


namespace TalviTo.DigitalAnalyzer.SC2
{
  /// <summary>
  /// All three parts start null, and the setter treats a null AutoFocus as nothing to apply.
  /// </summary>
  public class ObdavoParams
  {
    public AcquireParams      Acquire;
    public AutoFocusParams    AutoFocus;
    public CameraParams       Camera;

    public ObdavoParams()
    {
      Acquire   = null;
      AutoFocus = null;
      Camera    = null;
    }
  }

  public class ObdavoParamsConverter
  {
    private String m_Error;

    public ObdavoParamsConverter()
    {
      m_Error = null;
    }

    public AcquireParams GetAcquire(FovKey fov)
    {
      // The cast to IFovChannel[] happens before the try in the other overload, so a failed cast
      // propagates instead of returning null.
      return GetAcquire((IFovChannel[])fov.Channels);
    }

    public AcquireParams GetAcquire(IFovChannel[] channels)
    {
      try
      {
        // Keyed by each channel's Order so parameters come out in ascending order; for example,
        // orders 2, 0, 1 produce channels 0, 1, 2. Two channels with the same Order make Add
        // throw, which is caught below and yields null.
        SortedList<int, TalviTo.AnalyzerLib.ChannelParams> sortedChannelParams = new SortedList<int, TalviTo.AnalyzerLib.ChannelParams>();
        for (int i = 0; i < channels.Length; i++)
        {
          sortedChannelParams.Add(channels[i].Order, GetChannel(channels[i]));
        }

        AcquireParams acqParams = new AcquireParams();
        foreach (TalviTo.AnalyzerLib.ChannelParams channelParams in sortedChannelParams.Values)
        {
          acqParams.channelParams.Add(channelParams);
        }

        return acqParams;
      }
      catch (Exception e)
      {
        // Failures, including a null array, give a null result, with the exception message kept in
        // m_Error.
        m_Error = e.Message;
        return null;
      }
    }

    public AcquireParams GetAcquire(FovKey fov, AcquireSet settings)
    {
      // Builds a single-channel acquisition from the setting's colour. Unlike the array overload
      // it has no try, so errors propagate.
      AcquireParams acqParams = new AcquireParams();
      TalviTo.AnalyzerLib.ChannelParams channelParams = GetChannel(fov, settings);
      acqParams.channelParams.Add(channelParams);

      return acqParams;
    }

    public CameraParams GetCamera(FovKey fov)
    {
      // Binning is always 1, and the field of view argument is not read.
      CameraParams camParams = new CameraParams();
      camParams.binning = 1;
      return camParams;
    }

    public TalviTo.AnalyzerLib.ChannelParams GetChannel(NanoChannelParams nanoParams)
    {
      TalviTo.AnalyzerLib.ChannelParams channelParams = new TalviTo.AnalyzerLib.ChannelParams();
      // Emission, excitation and LED each come from their own field here, whereas the IFovChannel
      // overload derives all three from one colour.
      channelParams.emissionColor = ToEM(nanoParams.EmissionFilter);
      channelParams.excitationColor = ToEX(nanoParams.ExcitationFilter);
      channelParams.exposureTime = (float)nanoParams.ExposureTimeMS;
      channelParams.ledColor = ToLED(nanoParams.LEDColor);
      channelParams.ledIntensity = (byte)nanoParams.LEDIntensity;
      channelParams.zOffset = nanoParams.ZOffset;
      return channelParams;
    }

    public TalviTo.AnalyzerLib.ChannelParams GetChannel(IFovChannel cSettings)
    {
      TalviTo.AnalyzerLib.ChannelParams channelParams = new TalviTo.AnalyzerLib.ChannelParams();
      channelParams.emissionColor = ToEM(cSettings.Color);
      channelParams.excitationColor = ToEX(cSettings.Color);
      channelParams.exposureTime = (float)cSettings.ExpTime;
      channelParams.ledColor = ToLED(cSettings.Color);
      // The channel colour decides emission, excitation and LED together, and intensity is fixed
      // at full scale 255.
      channelParams.ledIntensity = (byte)255;
      channelParams.zOffset = cSettings.ZOffset;
      return channelParams;
    }

    public TalviTo.AnalyzerLib.ChannelParams GetChannel(FovKey fov, AcquireSet settings)
    {
      // Takes the optics from the fov's channel for that colour, then overrides exposure with the
      // acquire set's value and forces the z offset to 0.
      TalviTo.AnalyzerLib.ChannelParams channelParams = GetChannel((IFovChannel)fov.Get(settings.Color));
      channelParams.exposureTime = (float)settings.ExpTime;
      channelParams.zOffset = 0;

      return channelParams;
    }

    public AutoFocusParams GetFocus(TalviTo.IO.ConfigSC.FocusSetImpl.OEM settings)
    {
      // Colour, binning and exposure all come from the focus set's acquire set, and intensity is
      // fixed at 255.
      ChannelColor fixColor = settings.GetAcquireSet().Color;

      AutoFocusParams focusParams = new AutoFocusParams();
      focusParams.binning = (short)settings.GetAcquireSet().BinSize;
      focusParams.emissionColor = ToEM(fixColor);
      focusParams.excitationColor = ToEX(fixColor);
      focusParams.exposureTime = (float)settings.GetAcquireSet().ExpTime;
      focusParams.ledColor = ToLED(fixColor);
      focusParams.ledIntensity = (byte)255;
      // Scoring method is fixed to 1 in both focus overloads.
      focusParams.scoringMethod = 1;
      focusParams.stepSize = settings.ZDelta;

      return focusParams;
    }

    public AutoFocusParams GetFocus(FocusSetObdavo settings)
    {
      AutoFocusParams focusParams = new AutoFocusParams();
      focusParams.binning = (short)settings.BinSize;
      focusParams.emissionColor = ToEM(settings.EM);
      focusParams.excitationColor = ToEX(settings.EX);
      focusParams.exposureTime = (float)settings.ExpTime;
      focusParams.ledColor = ToLED(settings.LED);
      focusParams.ledIntensity = (byte)settings.Intensity;
      focusParams.scoringMethod = 1;
      // Unlike the OEM overload, emission, excitation, LED and intensity are each taken from their
      // own setting.
      focusParams.stepSize = settings.ZDelta;

      return focusParams;
    }

    public static LightEngine.LED_COLOR ToLED(TalviTo.IO.Constants.ChannelColor color)
    {
      return ToLED(NanoChannelParams.ToLED(color));
    }

    /// <summary>
    /// GREEN and WHITE map by name; every other value, including RED, yields RED.
    /// </summary>
    public static LightEngine.LED_COLOR ToLED(NANO_LED_COLOR color)
    {
      switch (color)
      {
        case NANO_LED_COLOR.GREEN:
          return LightEngine.LED_COLOR.GREEN;
        case NANO_LED_COLOR.WHITE:
          return LightEngine.LED_COLOR.WHITE;
        default:
          return LightEngine.LED_COLOR.RED;
      };
    }

    public static LightEngine.EXCITATION_FILTER_COLOR ToEX(TalviTo.IO.Constants.ChannelColor color)
    {
      return ToEX(NanoChannelParams.ToEX(color));
    }

    /// <summary>
    /// Only YELLOW maps to YELLOW; any other filter yields GREEN.
    /// </summary>
    public static LightEngine.EXCITATION_FILTER_COLOR ToEX(NANO_EXCITATION_FILTER color)
    {
      switch (color)
      {
        case NANO_EXCITATION_FILTER.YELLOW:
          return LightEngine.EXCITATION_FILTER_COLOR.YELLOW;
        default:
          return LightEngine.EXCITATION_FILTER_COLOR.GREEN;
      };
    }

    public static LightEngine.EMISSION_FILTER_COLOR ToEM(TalviTo.IO.Constants.ChannelColor color)
    {
      return ToEM(NanoChannelParams.ToEM(color));
    }

    /// <summary>
    /// Six filters map by name, and any other value falls to GREEN.
    /// </summary>
    public static LightEngine.EMISSION_FILTER_COLOR ToEM(NANO_EMISSION_FILTER color)
    {
      switch (color)
      {
        case NANO_EMISSION_FILTER.BLUE:
          return LightEngine.EMISSION_FILTER_COLOR.BLUE;
        case NANO_EMISSION_FILTER.X_RED:
          return LightEngine.EMISSION_FILTER_COLOR.X_RED;
        case NANO_EMISSION_FILTER.RED:
          return LightEngine.EMISSION_FILTER_COLOR.RED;
        case NANO_EMISSION_FILTER.FAM:
          return LightEngine.EMISSION_FILTER_COLOR.FAM;
        case NANO_EMISSION_FILTER.WHITE:
          return LightEngine.EMISSION_FILTER_COLOR.WHITE;
        case NANO_EMISSION_FILTER.NONE:
          return LightEngine.EMISSION_FILTER_COLOR.NONE;
        default:
          return LightEngine.EMISSION_FILTER_COLOR.GREEN;
      };
    }
  }

  /// <summary>
  /// Holds the parameters the scanner last accepted and skips setup calls whose values match them,
  /// so repeated identical requests do not call the scanner again.
  /// </summary>
  public class ObdavoParamsSetter
  {
    private ObdavoParams m_Params;
    private String m_Error;
    private NanoScanner m_Scanner;

    public ObdavoParamsSetter(NanoScanner scanner)
    {
      m_Scanner = scanner;
      m_Params = new ObdavoParams();
      m_Error = null;
    }

    public AcquireParams Acquire
    {
      get
      {
        return m_Params.Acquire;
      }
    }

    public AutoFocusParams AutoFocus
    {
      get
      {
        return m_Params.AutoFocus;
      }
    }

    public CameraParams Camera
    {
      get
      {
        return m_Params.Camera;
      }
    }

    public String Error
    {
      get
      {
        return m_Error;
      }
    }

    /// <summary>
    /// Either side being null counts as different, so the first SetParams always calls the scanner
    /// because the cache starts null. Channels are compared pairwise by position.
    /// </summary>
    private bool Equals(AcquireParams a, AcquireParams b)
    {
      if (a == null || b == null)
      {
        return false;
      }

      if (a.channelParams.Count != b.channelParams.Count)
      {
        return false;
      }

      for (int i = 0; i < a.channelParams.Count; i++)
      {
        if (!Equals(a.channelParams[i], b.channelParams[i]))
        {
          return false;
        }
      }

      return true;
    }

    private bool Equals(AutoFocusParams a, AutoFocusParams b)
    {
      // Unlike the other comparisons, two nulls are equal here. scoringMethod is not compared.
      if (a == null && b == null)
      {
        return true;
      }

      if (a == null || b == null)
      {
        return false;
      }

      if (a.binning != b.binning)
      {
        return false;
      }

      if (a.emissionColor != b.emissionColor)
      {
        return false;
      }

      if (a.excitationColor != b.excitationColor)
      {
        return false;
      }

      if (a.exposureTime != b.exposureTime)
      {
        return false;
      }

      if (a.ledColor != b.ledColor)
      {
        return false;
      }

      if (a.ledIntensity != b.ledIntensity)
      {
        return false;
      }

      if (a.stepSize != b.stepSize)
      {
        return false;
      }

      return true;
    }

    private bool Equals(CameraParams a, CameraParams b)
    {
      if (a == null || b == null)
      {
        return false;
      }

      if (a.binning != b.binning)
      {
        return false;
      }

      return true;
    }

    private bool Equals(TalviTo.AnalyzerLib.ChannelParams a, TalviTo.AnalyzerLib.ChannelParams b)
    {
      if (a == null || b == null)
      {
        return false;
      }

      if (a.emissionColor != b.emissionColor)
      {
        return false;
      }

      // The excitation filter is compared only when the LED is RED. Two GREEN-LED channels that
      // differ only in excitation compare equal and trigger no new setup.
      if (a.ledColor == LightEngine.LED_COLOR.RED && a.excitationColor != b.excitationColor)
      {
        return false;
      }

      if (a.exposureTime != b.exposureTime)
      {
        return false;
      }

      if (a.ledColor != b.ledColor)
      {
        return false;
      }

      if (a.ledIntensity != b.ledIntensity)
      {
        return false;
      }

      if (a.zOffset != b.zOffset)
      {
        return false;
      }

      return true;
    }

    public bool SetParams(AcquireParams acqParams)
    {
      // A null argument never compares equal, so it is sent to the scanner.
      if (!Equals(m_Params.Acquire, acqParams))
      {

        if (m_Scanner.SetupAcquire(acqParams) != IRESULT.IR_OK)
        {
          m_Error = m_Scanner.Error;
          return false;
        }
        // Caches the caller's object itself. If that object is changed later and passed again, it
        // is compared with itself and nothing is sent.
        m_Params.Acquire = acqParams;
      }

      return true;
    }

    public bool SetParams(AutoFocusParams afParams)
    {
      // A null autofocus means nothing to apply and counts as success without touching the cache.
      if (afParams == null)
      {
        return true;
      }

      if (!Equals(m_Params.AutoFocus, afParams))
      {
        if (m_Scanner.SetupFocus(afParams) != IRESULT.IR_OK)
        {
          m_Error = m_Scanner.Error;
          return false;
        }

        m_Params.AutoFocus = afParams;
      }

      return true;
    }

    public bool SetParams(CameraParams camParams)
    {
      if (!Equals(m_Params.Camera, camParams))
      {
        if (m_Scanner.SetupCamera(camParams) != IRESULT.IR_OK)
        {
          m_Error = m_Scanner.Error;
          return false;
        }

        m_Params.Camera = camParams;
      }

      return true;
    }

    /// <summary>
    /// Applies acquire, then autofocus, then camera, and stops at the first failure; parts applied
    /// before it stay cached as set.
    /// </summary>
    public bool SetParams(ObdavoParams kParams)
    {
      if (!SetParams(kParams.Acquire))
      {
        return false;
      }

      if (!SetParams(kParams.AutoFocus))
      {
        return false;
      }

      if (!SetParams(kParams.Camera))
      {
        return false;
      }

      return true;
    }
  }

  public class NanoScannerHelper
  {
    private NanoScanner m_Scanner;

    public NanoScannerHelper(NanoScanner scanner)
    {
      m_Scanner = scanner;
    }


    public String Error
    {
      get
      {
        return m_Scanner.Error;
      }
    }

    public IRESULT LE_TurnOn(ChannelColor color)
    {
      LightEngine.EXCITATION_FILTER_COLOR ex = ObdavoParamsConverter.ToEX(color);
      LightEngine.EMISSION_FILTER_COLOR em = ObdavoParamsConverter.ToEM(color);
      // Filters are set first and the LED is turned on only if that succeeds, so the first non-OK
      // result is returned.
      IRESULT iresult = m_Scanner.LightEngineSetFilterColors(ex, em);
      if (iresult == IRESULT.IR_OK)
      {
        LightEngine.LED_COLOR led = ObdavoParamsConverter.ToLED(color);
        iresult = m_Scanner.LightEngineTurnOnLed(led);
      }

      return iresult;
    }

    public IRESULT LE_SetIntensity(ChannelColor color, byte intensity)
    {
      LightEngine.LED_COLOR led = ObdavoParamsConverter.ToLED(color);
      // Only the LED colour derived from the channel colour is used; filters are left as they are.
      return m_Scanner.LightEngineSetIntensityLed(led, intensity);
    }
  }
}
