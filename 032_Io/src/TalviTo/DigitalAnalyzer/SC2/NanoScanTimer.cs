using System;
using System.Collections.Generic;
using System.Linq;

using TalviTo.IO;
using TalviTo.Utilities;
using TalviTo.DigitalAnalyzer.SC2.Constants;
using ActionType = TalviTo.DigitalAnalyzer.SC2.Constants.NanoCheckerActions;

namespace TalviTo.DigitalAnalyzer.SC2
{
    internal class NanoScanTimeStat
    {
        /// <summary>
        /// Static, so it is shared by every instance. NanoScanTimeFilter.Initialize overwrites it
        /// from config, and that also affects stats that already exist.
        /// </summary>
        internal static double ROLLOVER_COUNT = 100;
        private double m_OrigSec;
        private IncStat m_IncSec;
        private IncStat m_IncSecPrevSet; 

        public NanoScanTimeStat()
        {
            m_OrigSec = 0.0;
            m_IncSec = new IncStat();
            m_IncSecPrevSet = null; 
        }

        public NanoScanTimeStat(double timeOrigSec)
        {
            m_OrigSec = timeOrigSec;
            m_IncSec = new IncStat();
            // The seed value counts as the first sample, so later averages include it.
            m_IncSec.Include( timeOrigSec );
            m_IncSecPrevSet = null; 
        }

        public double GetSeconds()
        {
            double cnt = m_IncSec.ToCnt();
            if ( cnt >= 1.0 )
            {
                // Weights each set's ToAvg by its ToCnt. Example: 100 samples averaging 2.0 and 20
                // averaging 2.6 give (200 + 52) / 120 = 2.1.
                if ( m_IncSecPrevSet != null )
                {
                    double cnt_prev = m_IncSecPrevSet.ToCnt();
                    double w_prev = cnt_prev * m_IncSecPrevSet.ToAvg();
                    double w_curr = cnt * m_IncSec.ToAvg();
                    return (w_prev + w_curr) / (cnt_prev + cnt);
                }
                else
                {
                    return m_IncSec.ToAvg();
                }
            }
            else
            {
                // No samples yet, which only happens after the default constructor, so the
                // original value (0) is returned.
                return m_OrigSec; 
            }
        }

        public void RecordTime(double timeSec)
        {
            double pctOff = 0.0;
            // With an original near zero, every sample is accepted.
            if (m_OrigSec > double.Epsilon)
            {
                pctOff = Math.Abs((timeSec - m_OrigSec) / m_OrigSec);
            }
            // Drops samples that are off from the original by 200% or more. Example: with an
            // original of 1.0, anything from 3.0 up is rejected.
            if (pctOff < 2)
            {
                // Keep current stat
                // Make a new one if we have hit the max counts
                if (this.m_IncSec.ToCnt() >= ROLLOVER_COUNT)
                {
                    // The previous set is replaced, not merged, so the estimate spans at most two
                    // sets, up to twice ROLLOVER_COUNT samples.
                    m_IncSecPrevSet = m_IncSec;
                    m_IncSec = new IncStat();
                }
                // Add the data point
                m_IncSec.Include(timeSec);
            }
        }
    }

    /// <summary>
    /// All values are in seconds.
    /// </summary>
    internal class NanoScanTimeParts
    {
        /// <summary>
        /// Time to acquire images for a single AF stack
        /// =AF.FocusTime
        /// </summary>
        public double SecAF { get; set; }

        /// <summary>
        /// Time to acquire an image of a single FOV
        /// =Fov.CapTime
        /// </summary>
        public double SecCap { get; set; }

        /// <summary>
        /// Time to acquire an image of a single FOV, and then switch to the next FOV
        /// =Fov.CapTimeNextFOV
        /// </summary>
        public double SecCapPAF { get; set; }


        /// <summary>
        /// Time to acquire a rough-focus stack
        /// </summary>
        public double SecRF { get; set; }

        /// <summary>
        /// Time to run edge-detect
        /// </summary>
        public double SecED { get; set; }
        /// <summary>
        /// Time to run surface-detect
        /// </summary>
        public double SecSD { get; set; }
    }

    /// <summary>
    /// These overheads can be applied to any camera (all Fov's are captured at the same width/height.)
    /// </summary>
    internal class NanoScanTimeOverheads
    {
        /// <summary>
        /// Values are in milliseconds, as produced by NanoScanTimeMath.GetOverheads.
        /// </summary>
        public int AF { get; set; }
        public int Fov { get; set; }
        public int FovSwitch { get; set; }
    }


    /// <summary>
    /// Smooths the reported time left. Inside a window it counts down from the last accepted values
    /// on the wall clock. It resets to the device values when they drift past the thresholds, when
    /// the window changes, or when an update is forced.
    /// </summary>
    internal class NanoScanTimeFilter
    {
        #region private data
        private DateTime m_WindowStartTime;

        private int m_SecondsBetweenUpdates;
        private int m_SecondsDeltaAutoMin;
        private int m_SecondsDeltaTransitionMax;
        private int m_SecondsTimeMin;

        private int m_TimeCartLast;
        private int m_TimeRunLast;

        private string m_LogFilePath;
        private bool m_ExternalUpdateTriggered;
        private bool m_LogActions;
        #endregion
        #region constructor
        internal NanoScanTimeFilter()
        {
            // The defaults apply until Initialize is called: a 15 s window, a 90 s impulse limit,
            // a 30 s transition limit and a 60 s minimum.
            this.m_SecondsBetweenUpdates = 15;
            this.m_SecondsDeltaAutoMin = 90;
            this.m_SecondsDeltaTransitionMax = 30;
            this.m_SecondsTimeMin = 60;
            this.m_TimeCartLast = 0;
            this.m_TimeRunLast = 0;
            this.m_LogFilePath = @"C:\TalviTo\nCounter\LogData\TimeTracker.log";
            this.m_ExternalUpdateTriggered = false;
            this.m_LogActions = false;
        }
        #endregion
        // -----------------
        #region internal methods
        internal void FilterTimeRemaining(NanoScanStatusInfo nssInfo, int cartCount)
        {
            int timeCartSecs = nssInfo.TimeLeftDevice.GetTotalSeconds();
            int timeRunSecs = nssInfo.TimeLeftRun.GetTotalSeconds();

            bool useCurrentWindow = false;
            bool updateReporting = false;

            DateTime now = DateTime.Now;
            TimeSpan elapsedInWindowTS = now - this.m_WindowStartTime;

            // m_WindowStartTime starts as DateTime.MinValue, so the first call always opens a new
            // window.
            if (elapsedInWindowTS.TotalSeconds > this.m_SecondsBetweenUpdates)
            {
                // ok to change to a new window
                useCurrentWindow = true;
            }
            if (m_ExternalUpdateTriggered)
            {
                // force update
                m_ExternalUpdateTriggered = false;
                // The flag is consumed here, so a trigger forces only one update.
                updateReporting = true;
            }

            // Below the minimum, the device values pass straight through on every call.
            if (timeCartSecs < this.m_SecondsTimeMin)
            {
                // hide the minimum time of <20 seconds
                updateReporting = true;
            }

            // Clock down estimates

            int estCartSecs = m_TimeCartLast - (int)elapsedInWindowTS.TotalSeconds;
            // Example: 600 s last accepted and 10 s into the window gives an estimate of 590 s.
            if (estCartSecs < 0) { estCartSecs = 0; }
            int estRunSecs = m_TimeRunLast - (int)elapsedInWindowTS.TotalSeconds;
            if (estRunSecs < 0) { estRunSecs = 0; }

            // test for large deltas

            int dtRun = Math.Abs(timeRunSecs - estRunSecs);
            int dtCart = Math.Abs(timeCartSecs - estCartSecs);
            // The run limit scales with the number of active cartridges. With 3 cartridges the run
            // value may drift 270 s before an automatic reset.
            if (dtCart > this.m_SecondsDeltaAutoMin
                || dtRun > (cartCount * this.m_SecondsDeltaAutoMin))
            {
                updateReporting = true;
                // Summary: force update
                if (m_LogActions)
                {
                    Log(String.Format("{0}, Auto update triggered: dtc={1}, dtr={2}",
                        now, dtCart, dtRun));
                }
            }

            // At a window change, a smaller drift also resets the clock: 30 s for the cartridge,
            // or 90 s for the run with 3 cartridges. Example: an estimate of 590 s against a
            // device value of 640 s resets to 640 s.
            if (useCurrentWindow)
            {
                // delta must be within delta acceptance by 2*cart was 5*cart
                if (dtCart > this.m_SecondsDeltaTransitionMax
                    || dtRun > (cartCount * this.m_SecondsDeltaTransitionMax))
                {
                    updateReporting = true;
                    // Summary: force update
                    if (m_LogActions)
                    {
                        Log(String.Format("{0}, New window update triggered: dtc={1}, dtr={2}",
                            now, dtCart, dtRun));
                    }
                }
            }

            //
            // Now we know if we are bringing the clock down or resetting it (or forcing a reset like a "SCAN_START")
            //
            if (!updateReporting)
            {
                // We have a good estimate for how many seconds left, so use it
                timeRunSecs = estRunSecs;
                timeCartSecs = estCartSecs;
            }

            // The window restarts with whatever values are being reported, either the device
            // values or the countdown.
            if (updateReporting || useCurrentWindow)
            {
                // SCAN_START, data too different, or time to tick-down clock
                // Summary: Update window and outcome
                this.m_WindowStartTime = now;
                this.m_TimeRunLast = timeRunSecs;
                this.m_TimeCartLast = timeCartSecs;
            }

            //
            // Always send results on to the target NanoScanTimeInfo
            //
            nssInfo.TimeLeftDevice.SetTotalSeconds(timeCartSecs);
            nssInfo.TimeLeftRun.SetTotalSeconds(timeRunSecs);
        }

        /// <summary>
        /// This must run before FilterTimeRemaining if the config values are to take effect.
        /// </summary>
        public void Initialize(TalviTo.IO.ConfigSC.ScanTimeKey scanTimeKey)
        {
            m_LogActions = scanTimeKey.LogFiltering;
            // Initialize the period between reporting windows
            m_SecondsBetweenUpdates = scanTimeKey.WindowPeriod;
            // Initialize the max delta allowed after an event trigger
            m_SecondsDeltaAutoMin = scanTimeKey.WindowImpulseMax;
            // Initialize the max delta allowed while transitioning to the next reporting window
            m_SecondsDeltaTransitionMax = scanTimeKey.WindowTransitionMax;
            // Initialize the minimum time time before we hide it as <20 seconds.
            m_SecondsTimeMin = scanTimeKey.WindowTimeMin;

            // Initialize the rollover value for the statistics
            NanoScanTimeStat.ROLLOVER_COUNT = scanTimeKey.StatRolloverCount;

            if (m_LogActions)
            {
                this.Log("Time, action");
            }
        }

        /// <summary>
        /// The file is opened, appended to and closed for each message. Any failure is swallowed,
        /// so logging never throws to the caller.
        /// </summary>
        private void Log(string sMessage)
        {
            System.IO.StreamWriter sw = null;
            try
            {
                sw = new System.IO.StreamWriter(m_LogFilePath, true);
                sw.WriteLine(sMessage);
                sw.Flush();
            }
            catch { }
            if (sw != null) { sw.Close(); }
        }

        /// <summary>
        /// On the next FilterTimeRemaining, the device values pass through and the window restarts.
        /// </summary>
        internal void TriggerUpdate()
        {
            this.m_ExternalUpdateTriggered = true;
        }
        #endregion
    }

    //
    //  Data is correlated to Fov ID/Count
    //  => that's how we update it
    //
    internal class NanoScanTimeWatcher
    {
        #region private data
        private NanoScanTimeStat m_IncAF;
        private NanoScanTimeStat m_IncCap;
        private NanoScanTimeStat m_IncCapPAF;
        private NanoScanTimeStat m_IncRF;
        private NanoScanTimeStat m_IncED;
        private NanoScanTimeStat m_IncSD;

        #endregion
        #region constructor

        public NanoScanTimeWatcher()
        {
            // Seeds every stat with 0 until Initialize is called with real parts.
            this.Initialize( new NanoScanTimeParts() ); 
        }
        #endregion
        // -----------------
        #region public methods

        public bool Initialize(NanoScanTimeParts parts)
        {
            m_IncED = new NanoScanTimeStat(parts.SecED);
            m_IncSD = new NanoScanTimeStat(parts.SecSD);
            m_IncCap = new NanoScanTimeStat(parts.SecCap);
            m_IncCapPAF = new NanoScanTimeStat(parts.SecCapPAF); 
            m_IncAF = new NanoScanTimeStat(parts.SecAF);
            m_IncRF = new NanoScanTimeStat(parts.SecRF);
            return true;
        }

        public void RecordCap(double timeSecCap, double timeSecAF)
        {
            // A nonzero AF time means the FOV had an AF stack, so its capture time goes to the
            // CapPAF stat instead of the plain capture stat.
            if (timeSecAF > double.Epsilon)
            {
                this.m_IncAF.RecordTime(timeSecAF);
                this.m_IncCapPAF.RecordTime(timeSecCap);
            }
            else
            {
                this.m_IncCap.RecordTime(timeSecCap);
            }
        }

        public void RecordRF(double timeSec)
        {
            this.m_IncRF.RecordTime(timeSec);
        }

        public void RecordED(double timeSec)
        {
            this.m_IncED.RecordTime(timeSec);
        }

        public void RecordSD(double timeSec)
        {
            this.m_IncSD.RecordTime(timeSec);
        }

        public void UpdateParts(NanoScanTimeParts parts)
        {
            // Overwrites all six fields with the learned or seeded values.
            parts.SecAF = this.m_IncAF.GetSeconds();
            parts.SecCap = this.m_IncCap.GetSeconds();
            parts.SecCapPAF = this.m_IncCapPAF.GetSeconds();
            parts.SecED = this.m_IncED.GetSeconds();
            parts.SecRF = this.m_IncRF.GetSeconds();
            parts.SecSD = this.m_IncSD.GetSeconds();
        }
        #endregion
    }

    internal class NanoScanTimeLogic
    {
        private Settings m_Settings;
        private CartridgeModel[] m_CartridgeModels;
        private NanoScanTimeFilter m_Filter;
        private NanoScanTimeMath m_Math;
        private NanoScanTimeWatcher m_Watcher;
        private string m_Error;
        private string m_LogFilePath;

        public NanoScanTimeLogic(CartridgeModel[] cartridges)
        {
            this.m_LogFilePath = @"C:\TalviTo\nCounter\LogData\TimeRefiner.log"; 
            m_CartridgeModels = cartridges;
            this.m_Filter = new NanoScanTimeFilter();
            this.m_Watcher = new NanoScanTimeWatcher();
            this.m_Math = null;
            this.m_Settings = null;
        }

        public string Error
        {
            get { return this.m_Error; }
        }

        public NanoScanTimeFilter Filter
        {
            get { return this.m_Filter;  }
        }

        public NanoScanTimeWatcher Watcher
        {
            get { return this.m_Watcher;  } 
        }

        /// <summary>
        /// Initialize must have run first, because m_Settings is read here. The run total sums
        /// Waiting and Scanning cartridges. The device time and percent come from a Scanning
        /// cartridge, and the last one in the array wins if several are scanning.
        /// </summary>
        public void GetScanTimeRemaining(NanoScanStatusInfo nssInfo, out int pctComplete)
        {
            int cartCount = 0;
            int timeCartTotal = 0;
            int timeCartRemaining = 0;
            pctComplete = 0;
            for (int cId = 0; cId < m_CartridgeModels.Length; cId++)
            {
                CartridgeModel cart = m_CartridgeModels[cId];
                if (cart != null)
                {
                    if (cart.m_State == CartridgeState.Waiting
                        || cart.m_State == CartridgeState.Scanning)
                    {
                        int cartTimeLeft = cart.GetTimeRemaining();
                        timeCartTotal += cartTimeLeft;
                        if (cart.m_State == CartridgeState.Scanning)
                        {
                            timeCartRemaining = cartTimeLeft;
                            // The cartridge fraction is scaled by 100 and truncated.
                            pctComplete = (int)((100.0 * cart.GetPercentComplete()));
                        }
                        cartCount++;
                    }
                }
            }

            nssInfo.TimeLeftRun = new NanoScanTimeLeft(timeCartTotal);
            nssInfo.TimeLeftDevice = new NanoScanTimeLeft(timeCartRemaining); 

            // When windowing is disabled, the raw sums are reported.
            if (m_Settings.Config.ScanTime.WindowEnabled)
            {
                this.m_Filter.FilterTimeRemaining(nssInfo, cartCount);
            }
        }

        public bool Initialize(Settings settings)
        {
            this.m_Settings = settings;
            this.m_Math = new NanoScanTimeMath(settings);
            this.m_Filter.Initialize(this.m_Settings.Config.ScanTime);
            this.m_Watcher.Initialize( this.m_Math.Parts );

            if (this.m_Settings.Config.ScanTime.LogRefinement)
            {
                Log("DateTime, ohFov(ms), ohAF(ms), ohFovSwitch(ms)");
            }
            return true;
        }

        public bool IsTimeForRefinement(int fovID)
        {
            // Requires a nonzero RefinementUpdatePeriod when refinement is enabled. With a period
            // of 50, IDs 0, 50, 100 and so on return true.
            if (this.m_Settings.Config.ScanTime.RefinementEnabled
                && (fovID % this.m_Settings.Config.ScanTime.RefinementUpdatePeriod) == 0)
            {
                return true; 
            }
            return false; 
        }

        public void LogEstOverheads(NanoLogFile logFile)
        {
            NanoScanTimeParts parts = new NanoScanTimeParts();
            this.m_Watcher.UpdateParts(parts);
            NanoScanTimeOverheads ests = this.m_Math.GetOverheads(parts);
            logFile.Append(String.Format("Overheads(ms): Fov={0}, AF={1}, FovSwitch={2}",
                ests.Fov, ests.AF, ests.FovSwitch)); 
        }

        public int SetTimeEstimate(CartridgeModel cartridge)
        {
            int timeTotalSec = this.m_Math.SetTimeEstimate(cartridge);
            if (timeTotalSec < 0)
            {
                // The error text is copied only on a negative result.
                this.m_Error = this.m_Math.Error;
            }
            return timeTotalSec;
        }



        public void UpdateEstimates()
        {
            // Learned times go into the shared parts first, so each lane estimate below uses them.
            this.m_Watcher.UpdateParts(m_Math.Parts);

            for (int cId = 0; cId < m_CartridgeModels.Length; cId++)
            {
                CartridgeModel cart = m_CartridgeModels[cId];
                if (cart != null)
                {
                    if (cart.m_State == CartridgeState.Waiting
                        || cart.m_State == CartridgeState.Scanning)
                    {
                        // Re-estimates lanes only. The cartridge's ED and SD remaining times are
                        // not changed here.
                        m_Math.UpdateEstimate(cart);
                    }
                }
            }

            if (this.m_Settings.Config.ScanTime.LogRefinement)
            {
                LogEstOverheads(); 
            }
        }

        private void Log(string sMessage)
        {
            System.IO.StreamWriter sw = null;
            try
            {
                sw = new System.IO.StreamWriter(m_LogFilePath, true);
                sw.WriteLine(sMessage);
                sw.Flush();
            }
            catch { }
            if (sw != null) { sw.Close(); }
        }

        private void LogEstOverheads()
        {
            NanoScanTimeParts parts = new NanoScanTimeParts();
            this.m_Watcher.UpdateParts(parts);
            NanoScanTimeOverheads ests = this.m_Math.GetOverheads(parts);
            this.Log( String.Format( "{0}, {1}, {2}, {3}",
                DateTime.Now, ests.Fov, ests.AF, ests.FovSwitch ) );
        }
    }

    internal class NanoScanTimeMath
    {
        #region private data
        private NanoScanTimeParts m_Parts;
        private Settings m_Settings; 
        private string m_Error;
        #endregion
        #region constructor
        public NanoScanTimeMath(Settings settings)
        {
            this.m_Parts = new NanoScanTimeParts();
            this.m_Settings = settings; 
            this.Initialize();
        }
        #endregion
        // ---------------
        #region public methods
        public string Error
        {
            get { return this.m_Error; }
        }

        public NanoScanTimeParts Parts
        {
            get { return this.m_Parts;  }
        }

        /// <summary>
        /// Provides a dependent version of the overhead calculations that is consistent with
        /// the calculations in SetTimeEstimate(...). These overheads are the time in per-slice
        /// AF or FovSwitch that are not camera exposure or edgedetect transition times.
        /// 
        /// Use these overheads (Fov.overhead, AF.overhead, Fov.switch) to adjust the parameters
        /// in settings.config. 
        /// </summary>
        /// <param name="parts"></param>
        /// <returns></returns>
        public NanoScanTimeOverheads GetOverheads(NanoScanTimeParts parts)
        {
            NanoScanTimeOverheads ovhds = new NanoScanTimeOverheads();
            ovhds.AF = this.GetAFOverheadMS( parts.SecAF );
            ovhds.Fov = this.GetCapOverheadMS( parts.SecCap );
            // The difference between the two capture times, in milliseconds. Example: 0.53 s and
            // 0.48 s give 50 ms.
            ovhds.FovSwitch = (int)(1000.0 * ( parts.SecCapPAF - parts.SecCap ) );
            return ovhds;
        }

        public int  SetTimeEstimate(CartridgeModel cartridge)
        {
            int totalTimeSec = 0;
            // init (in seconds) for edge detect and surface detect
            cartridge.m_TimeRemainingED = (int)m_Parts.SecED;
            // ED and SD are counted once per cartridge, in whole seconds.
            cartridge.m_TimeRemainingSD = (int)m_Parts.SecSD;
            // each cartridge include the edgedetect and surfacedetect time
            totalTimeSec = cartridge.m_TimeRemainingED + cartridge.m_TimeRemainingSD;
            // sum all enabled lanes
            for (int i = 0; i < cartridge.m_Lanes.Length; i++)
            {
                LaneModel lane = cartridge.m_Lanes[i]; 
                // Null lanes are skipped.
                if (lane != null)
                {
                    this.SetTimeEstimate(lane);
                    totalTimeSec += lane.m_TimeEstimate;
                }
            }
            return totalTimeSec; 
        }

        public void UpdateEstimate(CartridgeModel cartridge)
        {
            // sum all enabled lanes
            for (int i = 0; i < cartridge.m_Lanes.Length; i++)
            {
                LaneModel lane = cartridge.m_Lanes[i];
                if (lane != null)
                {
                    this.UpdateEstimate(lane);
                }
            }
        }
        #endregion
        // -------------
        #region private methods

        //
        //
        // Derived Time part overheads
        //
        //
        private int GetAFOverheadMS( double secAF )
        {
            // the part is a time "sum" of "exp(ms)" + "overhead"
            // simplify to just one part
            int totalMS = (int)(secAF * 1000.0);
            // figure out the actual number of slices
            int overheadPerSliceMS =
                (totalMS - GetTotalAFTimeMS(0)) / GetSliceCount(this.m_Settings.AutoFocus.SettingsOEM);
            // Subtracts the exposure-only stack time and spreads the rest over the slices.
            // Example: 15 slices at 20 ms is 300 ms, and a learned 1.2 s gives (1200 - 300) / 15 =
            // 60 ms per slice.
            return overheadPerSliceMS; 
        }

        private int GetCapOverheadMS( double secCap )
        {
            // the part is a time "sum" of "exp(ms)" + "overhead"
            // simplify to just one part
            int totalMS = (int)( secCap * 1000.0 ); 
            // one image per FOV, figure out the actual per-image overhead (in ms)
            int overheadPerImageMS = totalMS - GetTotalFovExpTimeMS();
            // One image per channel per FOV, so every channel exposure is subtracted.
            return overheadPerImageMS;
        }



        //
        // Detailed Time functions 
        //
        private int GetSliceCount(TalviTo.IO.ConfigSC.FocusSetImpl.OEM focusSettings)
        {
            // Truncated, with signs ignored. Example: a range of 30 and a step of 2 give 15, and a
            // range of 31 also gives 15.
            return (int)(Math.Abs(focusSettings.ZRange / focusSettings.ZDelta)); 
        }

        private int GetTotalFovExpTimeMS()
        {
            // FOC, Cy3, Cy5, DAPI, Alexa
            int totalMS = 0;
            // Adds up every configured channel, because each FOV captures all of them.
            for (int i = 0; i < this.m_Settings.Fov.Channels.Length; i++)
            {
                totalMS += this.m_Settings.Fov.Channels[i].ExpTime;
            }
            return totalMS;
        }

        private int GetTotalAFTimeMS(int overheadPerSliceMS)
        {
            TalviTo.IO.ConfigSC.FocusSetImpl.OEM afSettings = this.m_Settings.AutoFocus.SettingsOEM;
            return this.GetTotalFocusTimeMS(overheadPerSliceMS, afSettings);
        }


        private int GetTotalRFTimeMS(int overheadPerSliceMS)
        {
            TalviTo.IO.ConfigSC.FocusSetImpl.OEM rfSettings = this.m_Settings.RoughFocus.SettingsOEM;
            return this.GetTotalFocusTimeMS(overheadPerSliceMS, rfSettings);
        }

        private int GetTotalFocusTimeMS(int overheadPerSliceMS, TalviTo.IO.ConfigSC.FocusSetImpl.OEM focusSettings)
        {
            int expMS = focusSettings.GetAcquireSet().ExpTime + overheadPerSliceMS;
            // (exposure + overhead) × slices. Example: (20 + 60) × 15 = 1200 ms.
            int totalMS = expMS * this.GetSliceCount( focusSettings );
            // wait after stack is intentionally not added because it's a short one-time wait
            return totalMS;
        }



        private void Initialize()
        {
            // Fov part includes (not AF): overhead=80ms (could be 80 or 90), FOC,Cy3,Cy5,Alexa,DAPI

            // ED
            int secED = 0;
            // ED and SD count only when enabled. Negative estimates become 0 and fractions are
            // truncated.
            if (this.m_Settings.EdgeDetection.Enabled)
            {
                secED = (int)this.m_Settings.EdgeDetection.TimeEstimate;
                secED = secED > 0 ? secED : 0; 
            }
            this.m_Parts.SecED = secED; 

            // SD
            int secSD = 0;
            if (this.m_Settings.SurfaceDetection.Enabled)
            {
                secSD = (int)this.m_Settings.SurfaceDetection.TimeEstimate;
                secSD = secSD > 0 ? secSD : 0;
            }
            this.m_Parts.SecSD = secSD; 

            // Calc Fov.CapTime, Fov.CapSwitchTime
            int overheadPerImageMS = this.m_Settings.Fov.OverheadTimePerAcquisition;

            // add exposure time to prepare to acquire
            overheadPerImageMS += this.GetTotalFovExpTimeMS(); 

            // store it
            this.m_Parts.SecCap = (double)(overheadPerImageMS) / 1000.0;
            // Example: an 80 ms overhead plus 400 ms of exposures gives 0.48 s for a capture. A 50
            // ms switch makes the capture after AF 0.53 s.
            this.m_Parts.SecCapPAF = this.m_Parts.SecCap + ( (double)(this.m_Settings.Fov.OverheadTimePerAcqSwitch) / 1000.0 ); 

            // AF part includes: overhead=0/30/60/90, 15 slices, AF-per-slice (because all slices are same exposure)
            int totalMS = GetTotalAFTimeMS( this.m_Settings.Fov.OverheadTimePerFocusSlice );
            // AF and RF share the same per-slice overhead, and each uses its own exposure and
            // slice count.
            this.m_Parts.SecAF = totalMS / 1000.0;

            // add an RF calc; don't have it with the logic yet, so persist in the Math object for now.
            int totalRFMS = GetTotalRFTimeMS(this.m_Settings.Fov.OverheadTimePerFocusSlice);
            this.m_Parts.SecRF = totalRFMS / 1000.0;
        }

        private bool SetTimeEstimate(LaneModel lane)
        {
            if (this.SetActionCounts(lane))
            {
                this.UpdateEstimate(lane);
                return true; 
            }
            return false;
        }

        private bool SetActionCounts(LaneModel lane)
        {
            NanoCheckerBoard chkDef = this.m_Settings.Local.CheckerBoardDefault;

            // Uses the default board unless it has fewer active items than the lane needs. Then it
            // uses the max board, and fails if even that is too small.
            if (chkDef.DetermineActiveItemCount() < lane.FovCount)
            {
                chkDef = this.m_Settings.Local.CheckerBoardMax;

                if (chkDef.DetermineActiveItemCount() < lane.FovCount)
                {
                    this.m_Error = "Too many FOV defined";
                    return false;
                }
            }

            List<NanoCheckerBlock> blocks = chkDef.Blocks;
            int nActiveLane = 0;
            int nAfCnt = 0;
            for (int iBlock = 0; iBlock < blocks.Count; iBlock++)
            {
                NanoCheckerBlock blck = blocks[iBlock];
                foreach (NanoCheckerItem item in blck.Items)
                {
                    // Walks the blocks in order and counts AF actions among the first FovCount
                    // items.
                    if (item.Action == (int)ActionType.AF)
                    {
                        nAfCnt++;
                    }
                    if (++nActiveLane >= lane.FovCount)
                    {
                        // m_EstCountAF is written only on success.
                        lane.m_EstCountAF = nAfCnt;
                        return true;
                    }
                }
            }
            m_Error = "Not enough FOV defined for the lane";
            return false;
        }
        
        /// <summary>
        /// The AF logic is by lane. Finer granularity than by cartridge.
        /// </summary>
        /// <param name="lane"></param>
        private void UpdateEstimate(LaneModel lane)
        {
            double timeTotal = 0.0; // given in seconds
            // Always RF once the next lane is detected
            timeTotal += this.m_Parts.SecRF; 
            // AF stacks
            timeTotal += (double)(lane.m_EstCountAF) * this.m_Parts.SecAF;
            // Normal FOVs
            timeTotal += (double)(lane.FovCount - lane.m_EstCountAF) * this.m_Parts.SecCap;
            // FOVs with AF use the after-AF capture time instead of the plain one. Example: 3 s
            // RF, 5 AF at 1.2 s and 100 FOVs gives 3 + 6 + 95 × 0.48 + 5 × 0.53 = 57.25, which is
            // stored as 57.
            timeTotal += (double)(lane.m_EstCountAF) * this.m_Parts.SecCapPAF;
            // save it in the lane
            lane.m_TimeEstimate = (int)timeTotal; 
        }
        #endregion
    }
}
