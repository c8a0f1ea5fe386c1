/*
 * Tracks progress of a run made of three timed phases, post-hyb, scan and system reset, against a
 * total protocol time. Construction records the start time, works out each phase's percentage of
 * the total and an estimated completion time, then calls Update once. Afterwards Update is called
 * as time passes, or UpdateForScan during a scan where only a percentage is known; both refresh
 * TimeRemaining, PercentComplete and the per-phase Current*Percent figures. Paused seconds push
 * the completion estimate later and are subtracted from elapsed time, so pauses do not count as
 * progress.
 */
using System;
using System.Runtime.Serialization;


namespace TalviTo.Gen3.Instrument
{
    [DataContract]
    public class RunProcessTime
    {
        /// <summary>
        /// Planned phase lengths in seconds; they set the Total*Percent shares, and the reset
        /// length is added to the scan estimate and used to time reset progress.
        /// </summary>
        int m_PostHybTimeInSeconds;
        int m_ScanTimeInSeconds;
        int m_SystemResetTimeInSeconds;
        /// <summary>
        /// Set by Initialize to the same value as TotalSystemResetPercent, but kept in its own
        /// field and exposed through PercentSystemReset.
        /// </summary>
        int m_PercentSystemReset;

        DateTime m_ProtocolStartTime;  // When the protocol starts
        DateTime m_SystemResetStartTime;  // When the system reset starts
        /// <summary>
        /// Grows only through Update with bPaused true, and is subtracted from wall-clock elapsed
        /// time in UpdatePercentComplete.
        /// </summary>
        TimeSpan m_PausedTime;   // How long the run was paused
        TimeSpan m_ElapsedTime;  // How long the run has been running
        /// <summary>
        /// Starts as the given total, but UpdatePercentComplete recomputes it as
        /// EstimatedTimeComplete minus the start time, so pauses lengthen it.
        /// </summary>
        TimeSpan m_TotalProtocolTime;

        [DataMember]
        public DateTime EstimatedTimeComplete { get; set; }

        [DataMember]
        public TimeSpan TimeRemaining { get; set; }

        [DataMember]
        public int PercentComplete { get; set; }

        /// <summary>
        /// Each phase's share of the whole run as a whole percent; the three shares mark cumulative
        /// boundaries that UpdateProcessPercentComplete uses to turn overall progress into
        /// per-phase progress.
        /// </summary>
        [DataMember]
        public int TotalPostHybPercent { get; set; }

        [DataMember]
        public int TotalScanPercent { get; set; }
        [DataMember]
        public int TotalSystemResetPercent { get; set; }

        /// <summary>
        /// Progress within a single phase, held between 0 and 100 by UpdateProcessPercentComplete.
        /// </summary>
        [DataMember]
        public int CurrentPostHybPercent { get; set; }

        [DataMember]
        public int CurrentScanPercent { get; set; }

        [DataMember]
        public int CurrentSystemResetPercent { get; set; }


        public RunProcessTime()
        {
            Initialize(0, 0, 0, 0);
        }


        public RunProcessTime(int phts, int sts, int srts, int tts)
        {
            Initialize(phts, sts, srts, tts);
        }

        /// <summary>
        /// Carries over the estimate, remaining time, phase lengths, total and all percentages; the
        /// start times, paused time and elapsed time are not copied and keep their default values
        /// in the new object.
        /// </summary>
        public RunProcessTime(RunProcessTime input)
        {
            EstimatedTimeComplete = new DateTime(input.EstimatedTimeComplete.Ticks);
            TimeRemaining = TimeSpan.FromTicks(input.TimeRemaining.Ticks);
            PercentComplete = input.PercentComplete;

            m_PostHybTimeInSeconds = input.m_PostHybTimeInSeconds;
            m_ScanTimeInSeconds = input.m_ScanTimeInSeconds;
            m_SystemResetTimeInSeconds = input.m_SystemResetTimeInSeconds;
            m_TotalProtocolTime = input.m_TotalProtocolTime;
            TotalPostHybPercent = input.TotalPostHybPercent;
            TotalScanPercent = input.TotalScanPercent;
            TotalSystemResetPercent = input.TotalSystemResetPercent;
            CurrentPostHybPercent = input.CurrentPostHybPercent;
            CurrentScanPercent = input.CurrentScanPercent;
            CurrentSystemResetPercent = input.CurrentSystemResetPercent;
        }


        void Initialize(int phts, int sts, int srts, int tts)
        {
            EstimatedTimeComplete = new DateTime();
            TimeRemaining = new TimeSpan();
            PercentComplete = 0;
            CurrentPostHybPercent = 0;
            CurrentScanPercent = 0;
            CurrentSystemResetPercent = 0;
            m_ProtocolStartTime = DateTime.Now;
            m_SystemResetStartTime = DateTime.Now;
            m_PausedTime = new TimeSpan();
            m_PostHybTimeInSeconds = phts;
            m_ScanTimeInSeconds = sts;
            m_SystemResetTimeInSeconds = srts;
            m_TotalProtocolTime = TimeSpan.FromSeconds(tts);
            // A total of zero or less skips the shares, leaving them at their current values,
            // which are 0 for a new object, and avoids dividing by zero.
            if (m_TotalProtocolTime.TotalSeconds > 0)
            {
                // Calculate percentages based on different phases of the run
                TotalPostHybPercent = Convert.ToInt32(Math.Round(m_PostHybTimeInSeconds / m_TotalProtocolTime.TotalSeconds * 100));
                // Example: post-hyb 1800, scan 1200 and reset 600 of a 3600-second total give 50,
                // 33 and 17 (33.3 and 16.67 rounded). Math.Round rounds exact halves to even, so
                // 12.5 becomes 12.
                TotalScanPercent = Convert.ToInt32(Math.Round(m_ScanTimeInSeconds / m_TotalProtocolTime.TotalSeconds * 100));
                m_PercentSystemReset = Convert.ToInt32(Math.Round(m_SystemResetTimeInSeconds / m_TotalProtocolTime.TotalSeconds * 100));
                TotalSystemResetPercent = m_PercentSystemReset;
            }

            // The first estimate is the start plus the full protocol length; Update later shifts
            // it by any paused seconds.
            EstimatedTimeComplete = m_ProtocolStartTime.AddSeconds(tts);

            // Because the start is now, this sets TimeRemaining to roughly the full protocol
            // length before the first real update.
            Update(ProcessType.None, false, 0);
        }


        public TimeSpan TotalTime
        {
            get { return m_TotalProtocolTime; }
            set { m_TotalProtocolTime = value; }
        }


        public int PostHybTimeInSeconds
        {
            get { return m_PostHybTimeInSeconds; }
            set { m_PostHybTimeInSeconds = value; }
        }


        public int ScanTimeInSeconds
        {
            get { return m_ScanTimeInSeconds; }
            set { m_ScanTimeInSeconds = value; }
        }


        public int SystemResetTimeInSeconds
        {
            get { return m_SystemResetTimeInSeconds; }
            set { m_SystemResetTimeInSeconds = value; }
        }


        public int PercentSystemReset
        {
            get { return m_PercentSystemReset; }
            set { m_PercentSystemReset = value; }
        }


        /// <summary>
        /// Whole seconds, with any fraction truncated.
        /// </summary>
        public int TotalPausedTime
        {
            get { return (int)m_PausedTime.TotalSeconds; }
        }

        public int RemainingDays
        {
            get { return TimeRemaining.Days; }
        }

        public int RemainingHours
        {
            get { return TimeRemaining.Hours; }
        }

        public int RemainingMin
        {
            get { return TimeRemaining.Minutes; }
        }

        public int RemainingSec
        {
            get { return TimeRemaining.Seconds; }
        }

        /// <summary>
        /// Days are folded into hours, so 1 day 3 hours gives 27; ToTimeLeft uses this to show runs
        /// longer than a day.
        /// </summary>
        public int RemainingTotalHours
        {
            get { return TimeRemaining.Hours + 24 * TimeRemaining.Days; }
        }

        /// <summary>
        /// Call this when the reset begins, because the SystemResetScript branch times reset
        /// progress from this moment; until then it holds the construction time.
        /// </summary>
        public void SetResetStartTime()
        {
            m_SystemResetStartTime = DateTime.Now;
        }


        /// <summary>
        /// seconds is used only when bPaused is true: it adds to paused time and moves the estimate
        /// later by the same amount, so a 60-second pause moves completion 60 seconds out.
        /// </summary>
        public void Update(ProcessType pt, bool bPaused, int seconds)
        {
            if (bPaused)
            {
                m_PausedTime += TimeSpan.FromSeconds(seconds);

                // Adjust expected completion time
                EstimatedTimeComplete = EstimatedTimeComplete.AddSeconds(seconds);
            }

            TimeSpan ts = EstimatedTimeComplete - DateTime.Now;
            long remTicks = ts.Ticks;
            // Once the estimate has passed, the remaining time stays at zero instead of going
            // negative.
            if (remTicks < 0)
            {
                remTicks = 0;
            }

            TimeRemaining = TimeSpan.FromTicks(remTicks);

            UpdatePercentComplete(pt);
        }

        // For the Scan - no known timing when completed, so use percentages
        // and add in expected system reset time.
        public void UpdateForScan(long remainingTicks, int scanPercentComplete)
        {
            // The sign of remainingTicks is dropped, and the planned reset time is added so the
            // remaining time and the estimate also cover the reset that follows the scan.
            long expectedTicks = Math.Abs(remainingTicks);
            expectedTicks += TimeSpan.FromSeconds(m_SystemResetTimeInSeconds).Ticks;
            TimeRemaining = TimeSpan.FromTicks(expectedTicks);
            EstimatedTimeComplete = DateTime.Now.AddTicks(expectedTicks);

            double postHybPercent = TotalPostHybPercent;
            double scanPercent = TotalScanPercent;

            // Scan progress is scaled to the scan's share of the run: with TotalScanPercent 40, a
            // scan 50% done adds 20.
            double scanPercentCompleteDouble = ((double)scanPercentComplete) / 100 * scanPercent;
            // Zero percent with nothing remaining counts as a finished scan, so the whole scan
            // share is added.
            if (scanPercentComplete == 0 && expectedTicks == 0)
            {
                scanPercentCompleteDouble = scanPercent;
            }

            // Post-hyb counts as done. With 0.5 added, 30 + 20.3 + 0.5 = 50.8 gives 51, while an
            // exact half such as 30 + 20 + 0.5 = 50.5 rounds to even and gives 50.
            PercentComplete = Convert.ToInt32(Math.Round(postHybPercent + scanPercentCompleteDouble + 0.5));
            if (PercentComplete > 100)
            {
                PercentComplete = 100;
            }

            UpdateProcessPercentComplete(ProcessType.Scan);
        }


        public void UpdatePercentComplete(ProcessType pt)
        {
            // Elapsed time is now minus the start plus paused time, so pauses are left out;
            // Math.Abs turns a negative difference positive.
            long remTicks = DateTime.Now.Ticks - (m_ProtocolStartTime.Ticks + m_PausedTime.Ticks);
            remTicks = Math.Abs(remTicks);
            TimeSpan ts = TimeSpan.FromTicks(remTicks);
            m_ElapsedTime = TimeSpan.FromTicks(remTicks);

            // Current location in run relative to start time
            double curSeconds = ts.TotalSeconds;

            // Total run time based on total run time in seconds
            m_TotalProtocolTime = EstimatedTimeComplete - m_ProtocolStartTime;
            double tpt = m_TotalProtocolTime.TotalSeconds;
            // Example: start 10:00 with a 5-minute pause, so the estimate has moved from 11:00 to
            // 11:05; at 10:30 that is 25 of 65 minutes, 38.5%, truncated to 38.
            PercentComplete = (int)((curSeconds / tpt) * 100);
            if (PercentComplete > 100)
            {
                PercentComplete = 100;
            }
            UpdateProcessPercentComplete(pt);
        }


        /// <summary>
        /// Phase boundaries are cumulative: post-hyb ends at TotalPostHybPercent, scan ends at that
        /// plus TotalScanPercent, and the reset fills the rest. A phase the overall figure has
        /// already passed is set to 100 whatever pt is.
        /// </summary>
        void UpdateProcessPercentComplete(ProcessType pt)
        {
            if (PercentComplete > TotalPostHybPercent)
            {
                CurrentPostHybPercent = 100;
            }

            if (pt == ProcessType.PostHyb)
            {
                // Example: overall 25 with TotalPostHybPercent 50 gives 50. Above 100, the overall
                // figure is pulled back to the post-hyb boundary, so it cannot move into the scan
                // range while post-hyb is current.
                CurrentPostHybPercent = Convert.ToInt32(Math.Round(
                    (Convert.ToDecimal(PercentComplete) / Convert.ToDecimal(TotalPostHybPercent)) * 100, 0));
                if (CurrentPostHybPercent < 0)
                {
                    CurrentPostHybPercent = 0;
                }
                else if (CurrentPostHybPercent > 100)
                {
                    CurrentPostHybPercent = 100;
                    PercentComplete = TotalPostHybPercent;
                }
            }

            if (PercentComplete > TotalScanPercent + TotalPostHybPercent)
            {
                CurrentScanPercent = 100;
            }

            if (pt == ProcessType.Scan)
            {
                // Scan progress is measured from the post-hyb boundary: overall 70 with shares 50
                // and 40 gives (70 - 50) / 40 = 50%.
                CurrentScanPercent = Convert.ToInt32(Math.Round(
                    (Convert.ToDecimal(PercentComplete - TotalPostHybPercent) / Convert.ToDecimal(TotalScanPercent)) * 100, 0));
                if (CurrentScanPercent < 0)
                {
                    CurrentScanPercent = 0;
                }
                else if (CurrentScanPercent > 100)
                {
                    CurrentScanPercent = 100;
                }
            }

            if (pt == ProcessType.SystemResetScript)
            {
                // Reset progress is timed from SetResetStartTime against the planned reset length
                // rather than derived from the overall figure.
                long remTicks = DateTime.Now.Ticks - m_SystemResetStartTime.Ticks;
                remTicks = Math.Abs(remTicks);
                TimeSpan elapsedTime = TimeSpan.FromTicks(remTicks);

                // Current location in reset relative to start time
                double curSeconds = elapsedTime.TotalSeconds;

                double totalSeconds = m_SystemResetTimeInSeconds;
                double percentComplete = (curSeconds / totalSeconds) * 100;
                CurrentSystemResetPercent = (int)percentComplete;
                if (CurrentSystemResetPercent < 0)
                {
                    CurrentSystemResetPercent = 0;
                }
                else if (CurrentSystemResetPercent > 100)
                {
                    CurrentSystemResetPercent = 100;
                }
                // Overall progress is rebuilt as the two earlier shares plus the reset share
                // scaled by reset progress and floored: shares 50, 33 and 17 with the reset half
                // done give 83 + floor(8.5) = 91.
                PercentComplete = TotalPostHybPercent + TotalScanPercent;
                PercentComplete = PercentComplete + Convert.ToInt32(Math.Floor((percentComplete / 100) * TotalSystemResetPercent));
                if (PercentComplete > 100)
                {
                    PercentComplete = 100;
                }
            }
        }


        /// <summary>
        /// Replaces the planned reset length, raising a negative value to 0, and moves the estimate
        /// to now plus that length; TimeRemaining and the percentages are left as they are.
        /// </summary>
        public void UpdateForRunAborted(int systemResetTimeInSeconds)
        {
            m_SystemResetTimeInSeconds = systemResetTimeInSeconds;
            if (m_SystemResetTimeInSeconds < 0)
            {
                m_SystemResetTimeInSeconds = 0;
            }
            EstimatedTimeComplete = DateTime.Now + TimeSpan.FromSeconds(m_SystemResetTimeInSeconds);
        }


        /// <summary>
        /// Recomputes EstimatedTimeComplete from now plus TimeRemaining, so the call changes state,
        /// and returns it as hour, minutes and AM/PM text.
        /// </summary>
        public string ToCompletionTime()
        {
            DateTime dt;

            dt = DateTime.Now;
            EstimatedTimeComplete = dt.AddTicks(TimeRemaining.Ticks);

            return EstimatedTimeComplete.ToString("h:mm tt");
        }


        public string ToTimeLeft()
        {
            // 27 hours, 5 minutes and 9 seconds remaining prints 27:05:09.
            return String.Format("{0:0}:{1:00}:{2:00}", RemainingTotalHours,
                RemainingMin, RemainingSec);
        }

        public string LogMessage()
        {
            string resultString = "";
            try
            {
                // PercentComplete is clamped to 0..100 in place, so logging changes the stored
                // value.
                if (PercentComplete < 0)
                {
                    PercentComplete = 0;
                }
                if (PercentComplete > 100)
                {
                    PercentComplete = 100;
                }
                resultString = String.Format(" PC={0}", PercentComplete);
                resultString += String.Format(" PPHyb={0}", TotalPostHybPercent);
                resultString += String.Format(" PScan={0}", TotalScanPercent);
                resultString += String.Format(" PSR={0}", TotalSystemResetPercent);
                resultString += String.Format(" CPPH={0}", CurrentPostHybPercent);
                resultString += String.Format(" CPScan={0}", CurrentScanPercent);
                resultString += String.Format(" CPSR={0}", CurrentSystemResetPercent);
                resultString += String.Format(" ETC={0}", EstimatedTimeComplete.ToString("yyyyMMdd HH:mm:ss"));
                resultString += String.Format(" TL={0}sec", (int)TimeRemaining.TotalSeconds);
                // ET is the pause-adjusted elapsed time from the most recent UpdatePercentComplete
                // call.
                resultString += String.Format(" ET={0}sec", (int)m_ElapsedTime.TotalSeconds);
            }
            catch (Exception eException)
            {
                resultString = eException.ToString();
            }
            return (resultString);
        }
    }
}
