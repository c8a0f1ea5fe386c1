/*
 * Counts down a remaining time, kept in a TimeSpan. It is set from seconds or from hours, minutes
 * and seconds, and TickDown lowers it one second per call, stopping at zero. It can be formatted
 * as a time left with days folded into hours, or as a local 12-hour clock time of completion.
 */
using System;

namespace TalviTo.DigitalAnalyzer.SC2
{
    // Custom TimeSpan like TICK decrement methods, especially for time remaining.
    public class NanoScanTimeLeft
    {
        private TimeSpan m_TimeSpan;

        public NanoScanTimeLeft(int sec)
        {
            SetTotalSeconds(sec);
        }

        public NanoScanTimeLeft(int hours, int min, int sec)
        {
            m_TimeSpan = new TimeSpan(hours, min, sec);
        }

        #region Proterties

        // Segments
        public int Days { get { return m_TimeSpan.Days; } }
        public int Hours { get { return m_TimeSpan.Hours; } }
        public int Min { get { return m_TimeSpan.Minutes; } }
        public int Sec { get { return m_TimeSpan.Seconds; } }
        // Aggregations
        public int TotalHours { get { return m_TimeSpan.Hours + 24 * m_TimeSpan.Days; } }
        #endregion

        #region Methods
        public long GetTicks()
        {
            return m_TimeSpan.Ticks;
        }

        // Get time left, in full seconds
        public int GetTotalSeconds()
        {
            return (int)m_TimeSpan.TotalSeconds;
        }

        public void SetTotalSeconds(int seconds)
        {
            // A negative count gives a negative span, which TickDown then leaves unchanged.
            m_TimeSpan = new TimeSpan(TimeSpan.TicksPerSecond * seconds);
        }

        // Perform one second decrement
        public void TickDown()
        {
            // This guard keeps the countdown from going below zero. A remaining half second is
            // still subtracted, giving a negative span.
            if (m_TimeSpan.TotalSeconds > 0)
                m_TimeSpan = m_TimeSpan.Subtract(new TimeSpan(TimeSpan.TicksPerSecond));
        }

        public String ToCompletionTime()
        {
            DateTime completeAt = DateTime.Now.AddTicks(m_TimeSpan.Ticks);
            // The "h:mm tt" format gives local 12-hour time with an AM/PM designator.
            return completeAt.ToString("h:mm tt");
        }

        // Custom string for remaining run time
        public String ToTimeLeft()
        {
            // For example, 1 day, 2 hours, 5 minutes and 7 seconds formats as "26:05:07".
            return String.Format("{0:0}:{1:00}:{2:00}", TotalHours, Min, Sec);
        }
        #endregion

    }
}
