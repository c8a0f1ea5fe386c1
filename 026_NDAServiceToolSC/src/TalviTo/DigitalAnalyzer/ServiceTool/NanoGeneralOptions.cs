/*
 * Holds settings shared across workflows, read here by the flatness scan's safe-Z check. Clear
 * sets the defaults: IgnoreSafeZ 0 (safe Z used), clip percentages 0.0005 high and 0.01 low,
 * startup-progress logging 0 and image saving 1. The constructor calls Clear, so a new object and
 * a cleared one match.
 */
namespace TalviTo.DigitalAnalyzer.ServiceTool
{
    public class NanoGeneralOptions
    {
        int m_IgnoreSafeZ;
        double m_ImageClipPctHigh;
        double m_ImageClipPctLow;
        int m_SaveImages;
        int m_LogStartupProgress;

        public NanoGeneralOptions()
        {
            Clear();
        }

        public int IgnoreSafeZ
		{
			get {return m_IgnoreSafeZ;}
			set {m_IgnoreSafeZ = value;}
		}
        public double ImageClipPctHigh
        {
            get { return m_ImageClipPctHigh; }
            set { m_ImageClipPctHigh = value; }
        }
        public double ImageClipPctLow
        {
            get { return m_ImageClipPctLow; }
            set { m_ImageClipPctLow = value; }
        }
        public int LogStartupProgress
        {
            get { return m_LogStartupProgress; }
            set { m_LogStartupProgress = value; }
        }
		public int SaveImages
		{
			get {return m_SaveImages;}
			set {m_SaveImages = value;}
		}
        public void Clear()
        {
            m_IgnoreSafeZ = 0;
            m_ImageClipPctHigh = 0.0005;
            m_ImageClipPctLow = 0.01;
            m_LogStartupProgress =0;
            m_SaveImages = 1;
        }
    }
}
