/*
 * Holds power-measurement settings: an offset added to the stage's Slot1 coordinate to reach the
 * sensor, the iteration count (below 1 fails the run), a wait after each LED turns on, and the
 * number of days after calibration beyond which the meter counts as expired. With the default 330,
 * exactly 330 days still passes.
 */
using TalviTo.IO;

namespace TalviTo.DigitalAnalyzer.ServiceTool
{
    public class NanoMeasurePowerConfig
    {
        NanoCoordinate m_OffsetFromL1;
        int m_Iterations;
        int m_DelayMS;
        int m_CalDateDaysToExpire;

        public NanoMeasurePowerConfig()
        {
            m_OffsetFromL1 = new NanoCoordinate();
            m_Iterations = 1;
            m_DelayMS = 0;
            m_CalDateDaysToExpire = 330;
        }

        public NanoCoordinate OffsetFromL1
        {
            get { return m_OffsetFromL1; }
            set { m_OffsetFromL1 = value; }
        }
        public int Iterations
        {
            get { return m_Iterations; }
            set { m_Iterations = value; }
        }
        public int DelayMS
        {
            get { return m_DelayMS; }
            set { m_DelayMS = value; }
        }
        public int CalDateDaysToExpire
        {
            get { return m_CalDateDaysToExpire; }
            set { m_CalDateDaysToExpire = value; }
        }
    }
}
