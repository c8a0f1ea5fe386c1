/*
 * Holds a camera binning value; Clone returns a new instance carrying the same binning.
 */
using System;

namespace TalviTo.AnalyzerLib
{
    public class CameraParams : ICloneable
    {
        public CameraParams()
        {            
        }

        public object Clone()
        {
            return new CameraParams { binning = this.binning };
        }

        public Int16 binning { get; set; }       
    }
}
