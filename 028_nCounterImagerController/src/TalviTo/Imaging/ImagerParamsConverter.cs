/*
 * Builds the scanner's acquire, camera and autofocus parameter objects from configuration entries
 * such as field-of-view channels, acquire sets and focus sets. Every channel-based builder ends in
 * GetChannel, which turns a channel color into LED, excitation-filter and emission-filter values
 * through the static To* mappers. Colors given as ChannelColor are first mapped to the Nano enums
 * by NanoChannelParams, then to LightEngine enums here. Only the channel-array GetAcquire catches
 * exceptions: it records the message in m_Error and returns null, while the other builders let
 * exceptions reach the caller.
 */
using TalviTo.AnalyzerLib;
using TalviTo.DigitalAnalyzer.SC2;
using TalviTo.IO;
using TalviTo.IO.ConfigSC;
using TalviTo.IO.Constants;
using System;
using System.Collections.Generic;

namespace TalviTo.Imaging
{
    //NOTE: use when creating AF/Acquire IC parameters from config settings
    public class ImagerParamsConverter
    {
        /// <summary>
        /// Message of the last exception caught by GetAcquire(IFovChannel[]); it is null until a
        /// failure occurs.
        /// </summary>
        private string m_Error;
        public ImagerParamsConverter()
        {
            m_Error = null;
        }
        public AcquireParams GetAcquire(FovKey fov)
        {
            return GetAcquire((IFovChannel[])fov.Channels);
        }
        public AcquireParams GetAcquire(IFovChannel[] channels)
        {
            // Keyed by each channel's Order, so the channels come out in ascending order whatever
            // order the array uses.
            SortedList<int, ChannelParams> cList;
            int i;
            AcquireParams aParams;

            try
            {
                cList = new SortedList<int, ChannelParams>();
                for (i = 0; i < channels.Length; i++)
                {
                    // SortedList.Add throws on a duplicate key, so two channels with the same
                    // Order make the whole call return null through the catch.
                    cList.Add(channels[i].Order, GetChannel(channels[i]));
                }
                aParams = new AcquireParams();
                foreach (ChannelParams cParams in cList.Values)
                {
                    aParams.channelParams.Add(cParams);
                }
                return aParams;
            }
            catch (System.Exception ex)
            {
                m_Error = ex.Message;
                return null;
            }
        }
        /// <summary>
        /// Produces a one-channel acquire built from the FOV channel that matches the acquire set's
        /// color.
        /// </summary>
        public AcquireParams GetAcquire(FovKey fov, AcquireSet settings)
        {
            AcquireParams aParams = new AcquireParams();
            aParams.channelParams.Add(GetChannel(fov, settings));

            return aParams;
        }
        /// <summary>
        /// The fov argument is not read, and binning is always 1.
        /// </summary>
        public CameraParams GetCamera(FovKey fov)
        {
            CameraParams camParams = new CameraParams();
            camParams.binning = 1;
            return camParams;
        }
        public ChannelParams GetChannel(NanoChannelParams nanoParams)
        {
            ChannelParams chanParams = new ChannelParams();

            chanParams.emissionColor = ToEM(nanoParams.EmissionFilter);
            chanParams.excitationColor = ToEX(nanoParams.ExcitationFilter);
            chanParams.exposureTime = (float)nanoParams.ExposureTimeMS;
            chanParams.ledColor = ToLED(nanoParams.LEDColor);
            // In C#'s default unchecked context the cast keeps only the low 8 bits, so 300 would
            // become 44.
            chanParams.ledIntensity = (byte)nanoParams.LEDIntensity;
            chanParams.zOffset = nanoParams.ZOffset;

            return chanParams;
        }
        /// <summary>
        /// Emission, excitation and LED are all derived from the one Color, and LED intensity is
        /// fixed at 255, the byte maximum.
        /// </summary>
        public ChannelParams GetChannel(IFovChannel cSettings)
        {
            ChannelParams chanParams = new ChannelParams();

            chanParams.emissionColor = ToEM(cSettings.Color);
            chanParams.excitationColor = ToEX(cSettings.Color);
            chanParams.exposureTime = (float)cSettings.ExpTime;
            chanParams.ledColor = ToLED(cSettings.Color);
            chanParams.ledIntensity = (byte)255;
            chanParams.zOffset = cSettings.ZOffset;

            return chanParams;
        }
        public ChannelParams GetChannel(FovKey fov, AcquireSet settings)
        {
            // Takes the color's defaults from the FOV entry and then overrides exposure and Z
            // offset from the acquire set.
            ChannelParams chanParams = GetChannel((IFovChannel)fov.Get(settings.Color));

            chanParams.exposureTime = (float)settings.ExpTime;
            chanParams.zOffset = 0; ////NOTE: ZSTack acquisition always uses ZOffset == 0 for each plane...

            return chanParams;
        }
        /// <summary>
        /// GetAcquireSet() is called again for each field it supplies, and scoring method 1 is
        /// hard-coded.
        /// </summary>
        public AutoFocusParams GetFocus(FocusSetImpl.OEM settings)
        {
            ChannelColor color;
            AutoFocusParams params_;

            color = settings.GetAcquireSet().Color;

            params_ = new AutoFocusParams();
            params_.binning = (short)settings.GetAcquireSet().BinSize;
            params_.emissionColor = ToEM(color);
            params_.excitationColor = ToEX(color);
            params_.exposureTime = (float)settings.GetAcquireSet().ExpTime;
            params_.ledColor = ToLED(color);
            params_.ledIntensity = (byte)255;
            params_.scoringMethod = 1;
            params_.stepSize = settings.ZDelta;

            return params_;
        }
        /// <summary>
        /// Unlike the OEM overload, each optical element comes from its own setting, so EM, EX and
        /// LED need not match one channel color.
        /// </summary>
        public AutoFocusParams GetFocus(FocusSetObdavo settings)
        {
            AutoFocusParams params_ = new AutoFocusParams();
            params_.binning = (short)settings.BinSize;
            params_.emissionColor = ToEM(settings.EM);
            params_.excitationColor = ToEX(settings.EX);
            params_.exposureTime = (float)settings.ExpTime;
            params_.ledColor = ToLED(settings.LED);
            params_.ledIntensity = (byte)settings.Intensity;
            params_.scoringMethod = 1;
            params_.stepSize = settings.ZDelta;
            return params_;
        }
        #region Static Methods
        public static LightEngine.LED_COLOR ToLED(ChannelColor color)
        {
            return ToLED(NanoChannelParams.ToLED(color));
        }
        public static LightEngine.LED_COLOR ToLED(NANO_LED_COLOR color)
        {
            // Only green and red are matched; any other LED value, unknown ones included, maps to
            // YELLOW.
            if (color == NANO_LED_COLOR.LED_GREEN) return TalviTo.AnalyzerLib.LightEngine.LED_COLOR.GREEN;
            if (color == NANO_LED_COLOR.LED_RED) return TalviTo.AnalyzerLib.LightEngine.LED_COLOR.RED;
            return TalviTo.AnalyzerLib.LightEngine.LED_COLOR.YELLOW;
        }
        public static LightEngine.EXCITATION_FILTER_COLOR ToEX(ChannelColor color)
        {
            return ToEX(NanoChannelParams.ToEX(color));
        }
        public static LightEngine.EXCITATION_FILTER_COLOR ToEX(NANO_EXCITATION_FILTER color)
        {
            // Only the green filter is matched; every other value falls through to BLUE.
            if (color == NANO_EXCITATION_FILTER.EXCITATION_GREEN) return TalviTo.AnalyzerLib.LightEngine.EXCITATION_FILTER_COLOR.GREEN;
            return TalviTo.AnalyzerLib.LightEngine.EXCITATION_FILTER_COLOR.BLUE;
        }
        public static LightEngine.EMISSION_FILTER_COLOR ToEM(ChannelColor color)
        {
            return ToEM(NanoChannelParams.ToEM(color));
        }
        public static LightEngine.EMISSION_FILTER_COLOR ToEM(NANO_EMISSION_FILTER color)
        {
            // Six filters are matched explicitly, and any other value, unknown ones included,
            // returns Y_595_NM.
            if (color == NANO_EMISSION_FILTER.EMISSION_567NM) return TalviTo.AnalyzerLib.LightEngine.EMISSION_FILTER_COLOR.G_567_NM;
            if (color == NANO_EMISSION_FILTER.EMISSION_619NM) return TalviTo.AnalyzerLib.LightEngine.EMISSION_FILTER_COLOR.R_619_NM;
            if (color == NANO_EMISSION_FILTER.EMISSION_670NM) return TalviTo.AnalyzerLib.LightEngine.EMISSION_FILTER_COLOR.C_670_NM;
            if (color == NANO_EMISSION_FILTER.EMISSION_730NM) return TalviTo.AnalyzerLib.LightEngine.EMISSION_FILTER_COLOR.IR_730_NM;
            if (color == NANO_EMISSION_FILTER.EMISSION_850NM) return TalviTo.AnalyzerLib.LightEngine.EMISSION_FILTER_COLOR.IR_850_NM;
            if (color == NANO_EMISSION_FILTER.EMISSION_641NM) return TalviTo.AnalyzerLib.LightEngine.EMISSION_FILTER_COLOR.POI_641_NM;
            return TalviTo.AnalyzerLib.LightEngine.EMISSION_FILTER_COLOR.Y_595_NM;
        }
        #endregion
    }
}
