/*
 * Holds the dark-noise run settings that NanoDarkNoiseLogic reads: frames per cycle, number of
 * cycles, dark-mode exposure time and number of corrected test frames.
 */
namespace TalviTo.DigitalAnalyzer.ServiceTool
{
    public class NanoDarkNoiseOptions
    {
        int m_CaptureCount;
        int m_CaptureCycles;
        int m_ExposureTime;
        int m_TestCount;

        /// <summary>
        /// CaptureCycles is not set here, so it starts at zero; the dark-noise run needs it raised
        /// to at least one.
        /// </summary>
        public NanoDarkNoiseOptions()
        {
            m_CaptureCount = 0;
            m_ExposureTime = 0;
            m_TestCount = 0;
        }

        public int CaptureCount
        {
            get {return m_CaptureCount;}
            set {m_CaptureCount = value;}
        }
        public int CaptureCycles
        {
            get { return m_CaptureCycles; }
            set { m_CaptureCycles = value; }
        }
        public int ExposureTime
        {
            get {return m_ExposureTime;}
            set {m_ExposureTime = value;}
        }
      
        public int TestCount
        {
            get {return m_TestCount;}
            set {m_TestCount = value;}
        }
    }
}
