using System;

namespace TalviTo.AnalyzerLib
{
    /// <summary>
    /// Acquisition function results consisting of image buffer and calculated intensity.
    /// </summary>
    public class ChannelResults
    {
        public ChannelResults()
        {
        }

        /// <summary>
        /// Pointer to 8-bit grauyscale image.
        /// </summary>
        public IntPtr destination { get; set; }   // Image Buffer, ManagedImage->Pointer.

        /// <summary>
        /// Calculated intensity adjusted for measured illumination.
        /// </summary>
        public double measuredIntensity { get; set; }

    }
}
