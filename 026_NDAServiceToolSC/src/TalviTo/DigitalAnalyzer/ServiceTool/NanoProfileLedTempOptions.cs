/*
 * Holds settings for profiling LED temperature: LED color, iteration count, on and off times and
 * query period in milliseconds. The constructor assigns nothing, so every value starts at its type
 * default (zero for the integers) until set.
 */
using TalviTo.DigitalAnalyzer.SC2;

namespace TalviTo.DigitalAnalyzer.ServiceTool
{
    public class NanoProfileLedTempOptions
    {
        NANO_LED_COLOR m_LedColor;
        int m_Iterations;
        int m_TimeOnMS;
        int m_TimeOffMS;
        int m_QueryPeriodMS;

        public NanoProfileLedTempOptions()
        {
        }

        public NANO_LED_COLOR LedColor
        {
            get { return m_LedColor; }
            set { m_LedColor = value; }
        }
        public int Iterations
        {
            get { return m_Iterations; }
            set { m_Iterations = value; }
        }
        public int TimeOnMS
        {
            get { return m_TimeOnMS; }
            set { m_TimeOnMS = value; }
        }
        public int TimeOffMS
        {
            get { return m_TimeOffMS; }
            set { m_TimeOffMS = value; }
        }
        public int QueryPeriodMS
        {
            get { return m_QueryPeriodMS; }
            set { m_QueryPeriodMS = value; }
        }
    }
}
