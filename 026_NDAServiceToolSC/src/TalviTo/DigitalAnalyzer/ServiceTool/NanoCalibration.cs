/*
 * Derives fiducial calibration parameters from measured fid statistics and runs the scan that
 * produces them. NanoAutoCalMath takes a NanoAutoCalData holding the fid stats and the current
 * params, computes four channels of aim, new expected intensity and clipped max and min bounds,
 * and validates both input and output, leaving a message in Error on rejection.
 * NanoAutoCalibrationConfig supplies the per-channel multipliers and divisors plus scan and lane
 * settings. NanoAutoCalibrationOptions holds the final params for CSV and display output.
 * NanoAutoCalScanner starts an asynchronous scan of one cartridge and blocks, with cancellation,
 * until its completion event arrives.
 */
using System;
using System.Collections;
using TalviTo.IO;
using TalviTo.NanoScout;
using TalviTo.NanoCore;
using TalviTo.NanoScout.NanoAlgorithms;
using TalviTo.DigitalAnalyzer.SC2;
using TalviTo.DigitalAnalyzer.ServiceTool.Constants;
using System.ComponentModel;
using System.Threading;

namespace TalviTo.DigitalAnalyzer.ServiceTool
{
    /// <summary>
    /// Input and output bundle for NanoAutoCalMath.ComputeResults: FidStats and FidParams start
    /// null and must be set by the caller, while AIMs is filled in per channel by the computation.
    /// </summary>
    public class NanoAutoCalData
    {
        private NanoChannelValues m_AIMs;
        private NanoFidStats m_FidStats;
        private NanoFidCalParams m_FidParams;

        public NanoAutoCalData()
        {
            m_AIMs = new NanoChannelValues();
            m_FidStats = null;
            m_FidParams = null;
        }

        public NanoChannelValues AIMs
        {
            get { return m_AIMs; }
            set { m_AIMs = value; }
        }

        public NanoFidCalParams FidParams
        {
            get { return m_FidParams; }
            set { m_FidParams = value; }
        }

        public NanoFidStats FidStats
        {
            get { return m_FidStats; }
            set { m_FidStats = value; }
        }
    }

    /// <summary>
    /// Holds the constants the calibration formula uses, with defaults of 3.75 electrons per ADU,
    /// at least 3 fids and 4 channels. Exposures must be set per channel before ComputeResults,
    /// because each aim divides by it; a zero exposure makes the new expected value non-finite, and
    /// the output check then rejects it.
    /// </summary>
    public class NanoAutoCalMath
    {
        private float m_ElectronsPerADU;
        private int m_FidCountMin;
        private int m_ChannelCount;
        private NanoAutoCalibrationConfig m_Config;
        private NanoChannelValues m_Exposures;
        private String m_Error;

        public float ElectronsPerADU
        {
            get { return m_ElectronsPerADU; }
            set { m_ElectronsPerADU = value; }
        }

        public NanoChannelValues Exposures
        {
            get { return m_Exposures; }
            set { m_Exposures = value; }
        }

        public String Error
        {
            get { return m_Error; }
        } 

        public int FidCountMin
        {
            get { return m_FidCountMin; }
            set { m_FidCountMin = value; }
        }

        public NanoAutoCalMath(NanoAutoCalibrationConfig config)
        {
            m_Config = config;

            m_ElectronsPerADU = 3.75f;
            m_FidCountMin = 3;
            m_ChannelCount = 4;
            m_Exposures = new NanoChannelValues();
        }

        /// <summary>
        /// Accepts fid stats only when the average, deviation and median arrays each have exactly
        /// m_ChannelCount entries and at least FidCountMin fids were found. For example, 2 fids
        /// against the default minimum of 3 fails with "Too few fids found: 2/3."
        /// </summary>
        public bool IsValid(NanoFidStats fidsInfo)
        {
            if (fidsInfo == null)
            {
                m_Error = "NULL fid stats detected.";
                return false;
            }

            if (fidsInfo.ChnIbsAvg.Length != m_ChannelCount ||
                fidsInfo.ChnIbsStd.Length != m_ChannelCount ||
                fidsInfo.ChnIbsMed.Length != m_ChannelCount)
            {
                m_Error = String.Format("Invalid fid stats channel count detected.");
                return false;
            }

            if (fidsInfo.FidCnt < m_FidCountMin)
            {
                m_Error = String.Format("Too few fids found: {0}/{1}.", fidsInfo.FidCnt, m_FidCountMin);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Validates the three channel sets in order (expected, maximum, then minimum), stopping at
        /// the first failure and putting that set's label in front of the inner message.
        /// </summary>
        public bool IsValid(NanoFidCalParams fcParams)
        {
            if (fcParams == null)
            {
                m_Error = "Results cannot be NULL.";
                return false;
            }

            if (IsValid(fcParams.FidIntExp) == false)
            {
                m_Error = "EPMS: " + m_Error;
                return false;
            }

            if (IsValid(fcParams.FidIntMax) == false)
            {
                m_Error = "Maximum intensity: " + m_Error;
                return false;
            }

            if (IsValid(fcParams.FidIntMin) == false)
            {
                m_Error = "Minimum intensity: " + m_Error;
                return false;
            }

            return true;
        }

        /// <summary>
        /// Checks indices 0 to 3 and rejects any value that is NaN, infinite, zero or negative.
        /// </summary>
        public bool IsValid(NanoChannelValues values)
        {
            if (values == null)
            {
                m_Error = "Values cannot be NULL.";
                return false;
            }

            for (int i = 0; i < 4; i++)
            {
                if (Double.IsNaN(values[i]) ||
                    Double.IsInfinity(values[i]))
                {
                    m_Error = "Values not valid numbers.";
                    return false;
                }
                 
                if (values[i] <= 0)
                {
                    m_Error = "Values cannot be less than or equal to zero.";
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Returns new params, or null with the reason in Error. The input FidParams is only read,
        /// while data.AIMs is overwritten channel by channel even when the result is later
        /// rejected.
        /// </summary>
        public NanoFidCalParams ComputeResults(NanoAutoCalData data)
        {
            try
            {
                NanoFidStats fidsInfo = data.FidStats;
                NanoFidCalParams fidParams = data.FidParams;

                if (IsValid(fidsInfo) == false)
                    return null;

                NanoFidCalParams newFCParams = new NanoFidCalParams();

                for (int i = 0; i < 4; i++)
                {
                    // Worked example: a median of 1000, 3.75 electrons per ADU, an exposure of 100
                    // and a current expected intensity of 5 give aim = (1000*3.75/100)/5 = 7.5.
                    // The new expected value below is then 7.5*5 = 37.5, which is the median in
                    // electrons per unit of exposure.
                    double aim = ((fidsInfo.ChnIbsMed[i] * m_ElectronsPerADU) / Exposures[i]) / fidParams.FidIntExp[i];

                    // The bounds scale the median by the config: with multiplier 2 and divisor 4,
                    // a median of 1000 gives max 2000 and min 250.
                    double max = fidsInfo.ChnIbsMed[i] * m_Config.FidMaxMulipliers[i];
                    double min = fidsInfo.ChnIbsMed[i] / m_Config.FidMinDivisors[i];

                    double exp = aim * fidParams.FidIntExp[i];

                    // Max is capped at 4095, so a median of 3000 with multiplier 2 stores 4095
                    // instead of 6000. Min is floored at 0, and a min of 0 is then rejected by the
                    // output check, because every value must be positive.
                    if (max > 4095)
                        max = 4095;

                    if (min < 0)
                        min = 0;
                   
                    data.AIMs[i] = aim;
                    newFCParams.FidIntMax[i] = max;
                    newFCParams.FidIntMin[i] = min;
                    newFCParams.FidIntExp[i] = exp;
                }

                // The new params pass only if every channel of all three sets is a finite positive
                // number; for example, a zero divisor makes min infinite and the result null.
                if (IsValid(newFCParams) == false)
                    return null;

                return newFCParams;
            }
            catch (Exception ex)
            {
                // Any exception, including one from a null FidParams, is reported through Error as
                // a null result.
                m_Error = ex.Message;
                return null;
            }
        }

    }

    /// <summary>
    /// Settings for an auto-calibration run. The constructor sets empty file and folder names, an
    /// empty cartridge ID, slot 1, auto update on, and empty per-channel multiplier and divisor
    /// sets, which ComputeResults indexes for each of the four channels.
    /// </summary>
    public class NanoAutoCalibrationConfig
    {
        protected NanoChannelValues m_FidMinDivisors;
        protected NanoChannelValues m_FidMaxMulipliers;
        protected String m_APFFile;
        protected String m_APFFolder;
        protected String m_RLFFile;
        protected String m_RLFFolder;
        protected bool m_IgnoreScan;
        protected bool m_DeleteResults;
        protected bool m_DeleteImages;
        protected bool m_AutoUpdate;

        protected NanoLaneTag m_LaneTag;

        protected int m_Slot;
        protected int m_Iterations;
        protected int m_Fov;
        protected int m_FovStart;

        protected bool m_GYEnabled;
        protected bool m_GYOnly;
        protected double m_GYStartAt;
        protected double m_GYStepBy;
        protected double m_GYStopAt;

        public NanoAutoCalibrationConfig()
        {
            m_APFFile = "";
            m_APFFolder = "";
            m_RLFFile = "";
            m_RLFFolder = "";

            m_LaneTag = new NanoLaneTag();
            m_LaneTag.CartridgeID = "";

            m_DeleteImages = false;
            m_AutoUpdate = true;

            m_Slot = 1;

            m_FidMinDivisors = new NanoChannelValues();
            m_FidMaxMulipliers = new NanoChannelValues();
        }

        public String APFFile
        {
            get { return m_APFFile; }
            set { m_APFFile = value; }
        }

        [XmlNanoUserHidden]
        public String APFFolder
        {
            get { return m_APFFolder; }
            set { m_APFFolder = value; }
        }

        public String RLFFile
        {
            get { return m_RLFFile; }
            set { m_RLFFile = value; }
        }

        [XmlNanoUserHidden]
        public String RLFFolder
        {
            get { return m_RLFFolder; }
            set { m_RLFFolder = value; }
        }

        [XmlNanoUserHidden]
        public bool IgnoreScan
        {
            get { return m_IgnoreScan; }
            set { m_IgnoreScan = value; }
        }

        [XmlNanoUserHidden]
        public bool DeleteResults
        {
            get { return m_DeleteResults; }
            set { m_DeleteResults = value; }
        }

        [XmlNanoUserHidden]
        public bool DeleteImages
        {
            get { return m_DeleteImages; }
            set { m_DeleteImages = value; }
        }

        [XmlNanoUserHidden]
        public bool AutoUpdate
        {
            get { return m_AutoUpdate; }
            set { m_AutoUpdate = value; }
        }

        [XmlNanoUserHidden]
        public int CartridgeDate
        {
            // The cartridge date, the cartridge ID and the lane ID live in the shared lane tag
            // rather than in fields of their own, so these properties and GetLaneTag always agree.
            get { return m_LaneTag.Date; }
            set { m_LaneTag.Date = value; }
        }

        [XmlNanoUserHidden]
        public String CartridgeID
        {
            get { return m_LaneTag.CartridgeID; }
            set { m_LaneTag.CartridgeID = value; }
        }

        public int LaneID
        {
            get { return m_LaneTag.LaneID; }
            set { m_LaneTag.LaneID = value; }
        }

        public int Iterations
        {
            get { return m_Iterations; }
            set { m_Iterations = value; }
        }

        public int SlotPosition
        {
            get { return m_Slot; }
            set { m_Slot = value; }
        }

        public int Fov
        {
            get { return m_Fov; }
            set { m_Fov = value; }
        }

        public int FovStart
        {
            get { return m_FovStart; }
            set { m_FovStart = value; }
        }

        public NanoChannelValues FidMaxMulipliers
        {
            get { return m_FidMaxMulipliers; }
            set { m_FidMaxMulipliers = value; }
        }

        public NanoChannelValues FidMinDivisors
        {
            get { return m_FidMinDivisors; }
            set { m_FidMinDivisors = value; }
        }

        public bool GYEnabled
        {
            get { return m_GYEnabled; }
            set { m_GYEnabled = value; }
        }

        public bool GYOnly
        {
            get { return m_GYOnly; }
            set { m_GYOnly = value; }
        }

        public double GYStartAt
        {
            get { return m_GYStartAt; }
            set { m_GYStartAt = value; }
        }

        public double GYStepBy
        {
            get { return m_GYStepBy; }
            set { m_GYStepBy = value; }
        }

        public double GYStopAt
        {
            get { return m_GYStopAt; }
            set { m_GYStopAt = value; }
        }

        /// <summary>
        /// Returns the config's own lane tag instance, so edits made through it change
        /// CartridgeDate, CartridgeID and LaneID.
        /// </summary>
        public NanoLaneTag GetLaneTag()
        {
            return m_LaneTag;
        }
    }

    /// <summary>
    /// Holds the config plus the run's final fid calibration and best GY ratio; the constructor
    /// calls Clear, so FidCalFinal is non-null after construction.
    /// </summary>
    public class NanoAutoCalibrationOptions
    {
        private double m_FocusFieldIntensityMultiplier;
        private String m_FocusColor; 
        private NanoAutoCalibrationConfig m_Config;
        private String m_Error;
        private NanoFidCalParams m_FidCalFinal;
        private double m_GYRatioBest;

        public NanoAutoCalibrationOptions()
        {
            m_Config = new NanoAutoCalibrationConfig();
            Clear();
        }

        public NanoAutoCalibrationConfig Config
        {
            get { return m_Config; }
            set { m_Config = value; }
        }

        public String Error
        {
            get { return m_Error; }
            set { m_Error = value; }
        }

        public double FocusFieldIntensityMultiplier
        {
            get { return m_FocusFieldIntensityMultiplier; }
            set { m_FocusFieldIntensityMultiplier = value; }
        }

        public String FocusColor
        {
            get { return m_FocusColor; }
            set { m_FocusColor = value; }
        }

        public NanoFidCalParams FidCalFinal
        {
            get { return m_FidCalFinal; }
            set { m_FidCalFinal = value; }
        }

        public double GYRatioBest
        {
            get { return m_GYRatioBest; }
            set { m_GYRatioBest = value; }
        }

        public void Clear()
        {
            m_FidCalFinal = new NanoFidCalParams();
            m_GYRatioBest = 0.0;
        }

        /// <summary>
        /// Appends the best GY ratio to the parameter CSV, giving 13 comma-separated fields.
        /// </summary>
        public String GetResults()
        {
            String text = GetResults(m_FidCalFinal);
            text += String.Format(",{0:0.00}",m_GYRatioBest);
            return text;
        }

        /// <summary>
        /// Produces 12 comma-separated fields in Blue, Green, Yellow, Red order: four minimum
        /// intensities and four maximum intensities to one decimal, then four expected intensities
        /// to two decimals. The trailing comma after each of the first two groups joins all three
        /// into one row.
        /// </summary>
        public static String GetResults(NanoFidCalParams fcParams)
        {
            String text = String.Format("{0:0.0},{1:0.0},{2:0.0},{3:0.0}," ,
                fcParams.FidIntMin.Blue,
                fcParams.FidIntMin.Green,
                fcParams.FidIntMin.Yellow,
                fcParams.FidIntMin.Red);

            text += String.Format("{0:0.0},{1:0.0},{2:0.0},{3:0.0}," ,
                fcParams.FidIntMax.Blue,
                fcParams.FidIntMax.Green,
                fcParams.FidIntMax.Yellow,
                fcParams.FidIntMax.Red);

            text += String.Format("{0:0.00},{1:0.00},{2:0.00},{3:0.00}",
                fcParams.FidIntExp.Blue,
                fcParams.FidIntExp.Green,
                fcParams.FidIntExp.Yellow,
                fcParams.FidIntExp.Red);
 
            return text;
        }

        /// <summary>
        /// Every display row expects 0.00 and is marked as passing, so the rows show values without
        /// judging them.
        /// </summary>
        private NanoWorkflowResult GetResult(String name,double value)
        {
            NanoWorkflowResult result = new NanoWorkflowResult(name);
            result.ValueComputed = String.Format("{0:0.00}", value);
            result.ValueExpected = String.Format("{0:0.00}", 0.0);
            result.PassSpecification = true;

            return result;
        }

        /// <summary>
        /// Lists 12 rows, minimums then maximums then expected values, for channel indices 0 to 3;
        /// each name ends with the ChannelColor enum name for that index.
        /// </summary>
        public ArrayList GetResultsForDisplay()
        {
            ArrayList list = new ArrayList();
            
            NanoWorkflowResult result = null;

            for (int i = 0; i < 4; i++)
            {
                result = GetResult("FidMinIntensity" + (TalviTo.IO.Constants.ChannelColor)i, m_FidCalFinal.FidIntMin[i]);
                list.Add(result);
            }

            for (int i = 0; i < 4; i++)
            {
                result = GetResult("FidMaxIntensity" + (TalviTo.IO.Constants.ChannelColor)i, m_FidCalFinal.FidIntMax[i]);
                list.Add(result);
            }

            for (int i = 0; i < 4; i++)
            {
                result = GetResult("FidAvgEPMS" + (TalviTo.IO.Constants.ChannelColor)i, m_FidCalFinal.FidIntExp[i]);
                list.Add(result);
            }
          
            return list;
        }
    }


    /// <summary>
    /// Runs one cartridge scan through NanoScanController and turns its asynchronous completion
    /// into a blocking call. m_AsyncOp is the lock shared by the waiting thread and the completion
    /// handler, and m_CaptureComplete is the flag they hand over under that lock.
    /// </summary>
    public class NanoAutoCalScanner
    {
        private NanoWorkflowHelper m_Helper;
        private AsyncOperation m_AsyncOp;
        private NanoScanController m_ScanController;
        private AsyncCompletedEventHandler m_OnCompleted;
        private bool m_CaptureComplete;
        private String m_Error;
        private NanoReturnState m_ReturnState;

        public NanoAutoCalScanner(NanoWorkflowHelper helper)
        {
            m_Helper = helper;
            m_CaptureComplete = false;
            m_OnCompleted = new AsyncCompletedEventHandler(OnScanAsyncCompleted);
        }

        public String Error
        {
            get { return m_Error; }
        }

        /// <summary>
        /// Settings are refreshed first, then the handler is attached and the scan is queued and
        /// started; a failing step returns Failure with its Error copied. Otherwise the result is
        /// whatever the wait and the completion handler left in m_ReturnState, and the handler is
        /// detached on every path.
        /// </summary>
        public NanoReturnState DoScan(NanoCartridge cart, NanoScanController controller)
        {
            m_ScanController = controller;
            m_AsyncOp = AsyncOperationManager.CreateOperation(Guid.NewGuid());

            try
            {
                MainController mc = m_ScanController.GetMainController();
                if (mc.RefreshUserSettings() == false)
                {
                    m_Error = mc.Error;
                    return NanoReturnState.Failure;
                }

                m_ScanController.ScanCompleted += m_OnCompleted;

                if (m_ScanController.ScanAsyncAdd(cart) == false)
                {
                    m_Error = m_ScanController.Error;
                    return NanoReturnState.Failure;
                }

                if (m_ScanController.ScanAsync() == false)
                {
                    m_Error = m_ScanController.Error;
                    return NanoReturnState.Failure;
                }

                WaitForCompletion();
            }
            catch (Exception ex)
            {
                m_Error = String.Format("DoWorkflowScan: {0}", ex.Message);
                m_ReturnState = NanoReturnState.Exception;
            }
            finally
            {
                m_ScanController.ScanCompleted -= m_OnCompleted; 
            }

            return m_ReturnState;
        }

        /// <summary>
        /// Called with the lock held after a cancel request. Polls every 100 ms until the
        /// completion flag is set, and gives up once the counted time passes 5000 ms, that is,
        /// after the 51st wait. Each wait counts as a full 100 ms even when a pulse ends it sooner.
        /// </summary>
        private void WaitForCancel(bool bCapOrAna)
        {
            int timeLeft = 100;
            int timeTotal = 0;
            int timeMax = (5 * 1000);

            while (true)
            {
                if (m_CaptureComplete == true)
                    return;
 
                Monitor.Wait(m_AsyncOp, timeLeft);

                timeTotal += timeLeft;
                if (timeTotal > timeMax)
                    break;
            }
        }

        /// <summary>
        /// Monitor.Wait releases the lock for up to 500 ms so the completion handler can set the
        /// flag. A pulse loops back to re-check the flag, and a timeout is the only point where
        /// user cancellation is checked.
        /// </summary>
        private void WaitForCompletion()
        {
            lock (m_AsyncOp)
            {
                while (!m_CaptureComplete)
                {
                    if (Monitor.Wait(m_AsyncOp, 500))
                        continue;

                    if (m_Helper.Poster.CancellationPending)
                    {
                        // Reset so we don't trigger within the Scan...
                        m_Helper.Poster.CancellationPending = false;
                        // Cancel is recorded before the scan is cancelled, so the completion
                        // handler, which only fills an unset state, does not overwrite it.
                        m_ReturnState = NanoReturnState.Cancel;
                        m_ScanController.ScanAsyncCancel();
                        WaitForCancel(true);
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Posts the capture outcome and marks a failure only if no state has been set yet and the
        /// scan reported an error. It then sets the flag and pulses under the same lock the waiter
        /// holds.
        /// </summary>
        private void OnScanAsyncCompleted(object sender, AsyncCompletedEventArgs args)
        {
            m_Helper.Poster.PostCompletion("Capture", args.Cancelled, args.Error);

            if (m_ReturnState == NanoReturnState.Unknown && args.Error != null)
                m_ReturnState = NanoReturnState.Failure;

            lock (m_AsyncOp)
            {
                m_CaptureComplete = true;
                Monitor.Pulse(m_AsyncOp);
            }
        }
    }
};
