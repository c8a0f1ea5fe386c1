/*
 * Holds the acquisition, autofocus and camera parameter sets for the imager, each null until
 * assigned.
 */
using TalviTo.AnalyzerLib;
using nCounterHW.Shared.Types;

namespace TalviTo.Imaging
{
    public class ImagerParams
    {
        public AcquireParams Acquire;
        public AutoFocusParams AutoFocus;
        public CameraParams Camera;

        public ImagerParams()
        {
            Acquire = null;
            AutoFocus = null;
            Camera = null;
        }
    }
}
