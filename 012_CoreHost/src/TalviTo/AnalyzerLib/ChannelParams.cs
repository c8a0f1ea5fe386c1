using System;
using System.Linq;

namespace TalviTo.AnalyzerLib
{
    public class ChannelParams : ICloneable
    {
        public ChannelParams()
        { }

        public ChannelParams(ChannelParams info)
        { }

        /// <summary>
        /// Exposure time is stored in seconds.
        /// </summary>
        public float exposureTime { get; set; }
        // Length of time the led is turned on.  

        /// <summary>
        /// Offset is from the recommended image distance in microns.
        /// </summary>
        public Double zOffset
        {
            get;
            set;
        }

        public LightEngine.EXCITATION_FILTER_COLOR excitationColor
        {
            get;
            set;
        }

        public LightEngine.EMISSION_FILTER_COLOR emissionColor
        {
            get;
            set;
        }

        public LightEngine.LED_COLOR ledColor
        {
            get;
            set;
        }

        /// <summary>
        /// Byte allows up to 255 and the setter does not clamp, so callers must keep the value
        /// within range.
        /// </summary>
        public Byte ledIntensity { get; set; }           // 0-100 Maximum intensity.

        public object Clone()
        {
            return new ChannelParams(this);
        }
    }
}
