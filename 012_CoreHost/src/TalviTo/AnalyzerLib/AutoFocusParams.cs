/*
 * Holds the camera, light, step and scoring settings for an autofocus run. A copy constructor and
 * Clone copy every property into a new instance.
 */
using System;

namespace TalviTo.AnalyzerLib
{
    public class AutoFocusParams
    {
        public AutoFocusParams()
        {
            // Only scoringMethod gets a non-default starting value; AutoFocusScorer.Score accepts
            // 1 and 2 and returns false for any other method.
            scoringMethod = 1;
        }

        /// <summary>
        /// Copies the eight properties one by one, so a property added later must also be added
        /// here or clones will drop it.
        /// </summary>
        public AutoFocusParams(AutoFocusParams info)
        {
            this.binning = info.binning;
            this.emissionColor = info.emissionColor;
            this.excitationColor = info.excitationColor;
            this.exposureTime = info.exposureTime;
            this.ledColor = info.ledColor;
            this.ledIntensity = info.ledIntensity;
            this.scoringMethod = info.scoringMethod;
            this.stepSize = info.stepSize;
        }

        /// <summary>
        /// Returns object, so callers cast the result back to AutoFocusParams.
        /// </summary>
        public object Clone()
        {
            return new AutoFocusParams(this);
        }

        public Int16 binning { get; set; }
        public Single exposureTime { get; set; }
        public Double stepSize { get; set; }
        public LightEngine.LED_COLOR ledColor { get; set; }
        public Byte ledIntensity { get; set; }
        public LightEngine.EXCITATION_FILTER_COLOR excitationColor { get; set; }
        public LightEngine.EMISSION_FILTER_COLOR emissionColor { get; set; }
        public int scoringMethod { get; set; }
    }
}
