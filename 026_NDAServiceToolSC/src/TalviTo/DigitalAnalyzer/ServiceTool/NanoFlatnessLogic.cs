/*
 * Measures how far a scan target is tilted and turns that into screw adjustments. For each
 * configured position, NanoFlatnessLogic.DoFlatness runs a single-channel Z scan and finds the Z
 * at which each of the four image corners scores best. NanoFlatnessMath turns those four peak
 * heights into a pitch and roll tilt for the position. The tilts are averaged and converted into
 * screw turns, which are stored in NanoFlatnessOptions. NanoFlatnessOptions formats them for
 * display and logging. NanoFlatnessMath.Setup must run before ComputeTilt or
 * ComputeScrewAdjustment, because it stores the options reference and the corner-to-corner
 * distances both of them use.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

using TalviTo.NanoScout.NanoAlgorithms;
using TalviTo.IO;
using XmlNanoUserHiddenAttribute = TalviTo.IO.XmlNanoUserHidden;
using TalviTo.IO.ConfigSC;
using TalviTo.IO.Constants;
using TalviTo.Utilities;
using TalviTo.DigitalAnalyzer.ServiceTool.Constants;
using TalviTo.DigitalAnalyzer.SC2;
using TalviTo.AnalyzerLib;

namespace TalviTo.DigitalAnalyzer.ServiceTool
{
    /// <summary>
    /// Scan settings for the flatness workflow. ChannelCount and SingleChannel are fixed at 1 and
    /// true, so exactly one illumination channel is described. It comes either from SingleColor or,
    /// when SingleMismatch is set, from the separate SingleMismatchEM and SingleMismatchLED values.
    /// </summary>
    public class NanoFlatnessConfig :
        INanoZScanConfigSingle
    {
        protected NanoFlatnessMathOptions m_MathOptions;
        /// <summary>
        /// CollectData compares this with 1. Only the value 1 makes the user confirm, and then
        /// close the door, before each position's Z scan.
        /// </summary>
        protected int m_PromptReady;
        protected double m_ExpectedTiltX;
        protected double m_ExpectedTiltY;

        ChannelColor m_SingleColor;
        int m_SingleExpIntensity;
        int m_SingleExpTime;
        /// <summary>
        /// When true, GetAcquireParamsOEM and GetFocusParamsOEM take the emission filter and LED
        /// from SingleMismatchEM and SingleMismatchLED and leave excitation at its enum default.
        /// When false, all three come from a single color.
        /// </summary>
        bool m_SingleMismatch;
        NANO_EMISSION_FILTER m_SingleMismatchEM;
        NANO_LED_COLOR m_SingleMismatchLED;

        // INanoZScanConfigBase Members
        // --------------------------------------------------
        protected List<NanoCoordinate> m_Positions;
        /// <summary>
        /// DoFlatness uses this as a cap on how many entries of m_Positions are scanned, taken from
        /// the start of the list. It applies only when it is positive and smaller than the list
        /// size; 0 or a negative value means scan them all.
        /// </summary>
        protected int m_PositionsToUse;
        /// <summary>
        /// Added to the current scan position each time the user rejects a Z scan, so every retry
        /// moves one more step away from the configured position.
        /// </summary>
        protected NanoCoordinate m_DeltaPosition;
        protected AcquireSet m_FocusSettingsBasic;
        protected FocusSetImpl.OEM m_FocusSettingsOEM;
        /// <summary>
        /// Any nonzero value makes CollectData ask Yes/No/Cancel after every Z scan; 0 accepts the
        /// first scan without asking.
        /// </summary>
        protected int m_PromptAcceptZScan;
        protected int m_Binning;
        protected int m_ZPlaneCount;
        protected double m_ZPlaneDelta;
        protected bool m_FocusEnabled;

        /// <summary>
        /// Builds every reference-type member up front, so a config that was never deserialized
        /// still has empty lists and settings objects rather than nulls.
        /// </summary>
        public NanoFlatnessConfig()
        {
            m_MathOptions = new NanoFlatnessMathOptions();
            InitZScan();
        }

        void InitZScan()
        {
            m_DeltaPosition = new NanoCoordinate();
            m_Positions = new List<NanoCoordinate>();
            m_FocusSettingsBasic = new AcquireSet();
            // The OEM focus settings are built from the basic AcquireSet created just above.
            // Assigning FocusSettingsBasic later only replaces that field and does not rebuild
            // FocusSettingsOEM.
            m_FocusSettingsOEM = new FocusSetImpl.OEM(m_FocusSettingsBasic);
            // A binning of 1 is the only nonzero default set here; the remaining numeric settings
            // start at 0 until they are configured.
            m_Binning = 1;
        }

        // INanoFlatnessConfig Members
        // --------------------------------------------------
        [XmlNanoUserHiddenAttribute]
        public NanoFlatnessMathOptions MathOptions { set { m_MathOptions = value; } get { return m_MathOptions; } }
        [XmlNanoUserHiddenAttribute]
        public double ExpectedTiltX { set { m_ExpectedTiltX = value; } get { return m_ExpectedTiltX; } }
        [XmlNanoUserHiddenAttribute]
        public double ExpectedTiltY { set { m_ExpectedTiltY = value; } get { return m_ExpectedTiltY; } }
        [XmlNanoUserHiddenAttribute]
        public int PromptReady { set { m_PromptReady = value; } get { return m_PromptReady; } }


        // INanoZScanConfigBase Members
        // --------------------------------------------------
        [System.Xml.Serialization.XmlIgnore]
        public int ChannelCount { get { return 1; } }
        [XmlNanoUserHiddenAttribute]
        public int Binning { set { m_Binning = value; } get { return m_Binning; } }
        public NanoCoordinate DeltaPosition { set { m_DeltaPosition = value; } get { return m_DeltaPosition; } }
        public List<NanoCoordinate> Positions { set { m_Positions = value; } get { return m_Positions; } }
        public int PositionsToUse { set { m_PositionsToUse = value; } get { return m_PositionsToUse; } }

        public bool FocusEnabled { set { m_FocusEnabled = value; } get { return m_FocusEnabled; } }
        public AcquireSet FocusSettingsBasic { set { m_FocusSettingsBasic = value; } get { return m_FocusSettingsBasic; } }
        public FocusSetImpl.OEM FocusSettingsOEM { set { m_FocusSettingsOEM = value; } get { return m_FocusSettingsOEM; } }
        [XmlNanoUserHiddenAttribute]
        public int PromptAcceptZScan { set { m_PromptAcceptZScan = value; } get { return m_PromptAcceptZScan; } }

        [System.Xml.Serialization.XmlIgnore]
        public bool SingleChannel { get { return true; } }
        public ChannelColor SingleColor { set { m_SingleColor = value; } get { return m_SingleColor; } }
        public int SingleExpIntensity { set { m_SingleExpIntensity = value; } get { return m_SingleExpIntensity; } }
        public int SingleExpTime { set { m_SingleExpTime = value; } get { return m_SingleExpTime; } }
        [XmlNanoUserHiddenAttribute]
        public bool SingleMismatch { set { m_SingleMismatch = value; } get { return m_SingleMismatch; } }
        public NANO_EMISSION_FILTER SingleMismatchEM { set { m_SingleMismatchEM = value; } get { return m_SingleMismatchEM; } }
        public NANO_LED_COLOR SingleMismatchLED { set { m_SingleMismatchLED = value; } get { return m_SingleMismatchLED; } }

        public int ZPlaneCount { set { m_ZPlaneCount = value; } get { return m_ZPlaneCount; } }
        public double ZPlaneDelta { set { m_ZPlaneDelta = value; } get { return m_ZPlaneDelta; } }

        // OEM Conversion Methods
        // --------------------------------------------------
        public AcquireParams GetAcquireParamsOEM(ObdavoParamsConverter converter)
        {
            // Builds the one channel that is acquired, matching ChannelCount of 1. Exposure time
            // is widened to float. Intensity is narrowed to byte, which keeps only the low 8 bits:
            // 200 stays 200, but 300 would become 44. Keep SingleExpIntensity in the range 0 to
            // 255.
            ChannelParams channelParams = new ChannelParams();
            if (SingleMismatch)
            {
                channelParams.emissionColor = ObdavoParamsConverter.ToEM(SingleMismatchEM);
                // Mismatch mode gives only an emission filter and an LED, so excitation is left at
                // the enum's default value.
                channelParams.excitationColor = default(LightEngine.EXCITATION_FILTER_COLOR);
                channelParams.ledColor = ObdavoParamsConverter.ToLED(SingleMismatchLED);
            }
            else
            {
                ChannelColor color = SingleColor;
                channelParams.emissionColor = ObdavoParamsConverter.ToEM(color);
                channelParams.excitationColor = ObdavoParamsConverter.ToEX(color);
                channelParams.ledColor = ObdavoParamsConverter.ToLED(color);
            }
            channelParams.exposureTime = (float)SingleExpTime;
            channelParams.ledIntensity = (byte)SingleExpIntensity;
            // The channel is acquired at the Z position the scanner supplies, with no extra
            // per-channel offset.
            channelParams.zOffset = 0;

            AcquireParams acquireParams = new AcquireParams();
            acquireParams.channelParams.Add(channelParams);
            return acquireParams;
        }

        /// <summary>
        /// Focus parameters combine bin size and exposure from FocusSettingsBasic with Z step and
        /// range from FocusSettingsOEM; the light source is then chosen by the same SingleMismatch
        /// switch as GetAcquireParamsOEM.
        /// </summary>
        public FocusSetObdavo GetFocusParamsOEM()
        {
            FocusSetObdavo obdavo = new FocusSetObdavo();
            obdavo.BinSize = FocusSettingsBasic.BinSize;
            obdavo.ExpTime = FocusSettingsBasic.ExpTime;
            obdavo.ZDelta = FocusSettingsOEM.ZDelta;
            obdavo.ZRange = FocusSettingsOEM.ZRange;
            if (SingleMismatch)
            {
                obdavo.EM = SingleMismatchEM;
                obdavo.EX = default(NANO_EXCITATION_FILTER);
                obdavo.Intensity = SingleExpIntensity;
                obdavo.LED = SingleMismatchLED;
            }
            else
            {
                obdavo.EM = NanoChannelParams.ToEM(FocusSettingsBasic.Color);
                obdavo.EX = NanoChannelParams.ToEX(FocusSettingsBasic.Color);
                // In color mode the focus intensity is fixed at 255 whatever SingleExpIntensity
                // holds. Mismatch mode uses SingleExpIntensity instead.
                obdavo.Intensity = 255;
                obdavo.LED = NanoChannelParams.ToLED(FocusSettingsBasic.Color);
            }
            return obdavo;
        }
    }

    /// <summary>
    /// Holds the flatness configuration together with its results. ComputeResults replaces
    /// ResultsTiltAverage and ResultsScrewAdjustment after each run. The Expected members are
    /// reference values that only the display comparison reads.
    /// </summary>
    public class NanoFlatnessOptions
    {
        NanoFlatnessConfig m_Config;
        System.Collections.ArrayList m_TiltResults;
        NanoTiltResults m_ResultsTiltAverage;
        /// <summary>
        /// ClearResults and ClearAverageResults do not reset the expected results, so reference
        /// values stay in place from one run to the next.
        /// </summary>
        NanoTiltResults m_ResultsTiltAverageExpected;
        NanoScrewAdjResults m_ResultsScrewAdj;
        NanoScrewAdjResults m_ResultsScrewAdjExpected;

        public NanoFlatnessOptions()
        {
            m_TiltResults = new System.Collections.ArrayList();
            m_ResultsTiltAverage = new NanoTiltResults();
            m_ResultsScrewAdj = new NanoScrewAdjResults();
            m_ResultsTiltAverageExpected = new NanoTiltResults();
            m_ResultsScrewAdjExpected = new NanoScrewAdjResults();
            m_Config = new NanoFlatnessConfig();
        }

        public NanoFlatnessConfig Config
        {
            set { m_Config = value; }
            get { return m_Config; }
        }
        public System.Collections.ArrayList TiltResults
        {
            set { m_TiltResults = value; }
            get { return m_TiltResults; }
        }
        public NanoTiltResults ResultsTiltAverage
        {
            set { m_ResultsTiltAverage = value; }
            get { return m_ResultsTiltAverage; }
        }
        public NanoTiltResults ResultsTiltAverageExpected
        {
            set { m_ResultsTiltAverageExpected = value; }
            get { return m_ResultsTiltAverageExpected; }
        }
        public NanoScrewAdjResults ResultsScrewAdjustment
        {
            set { m_ResultsScrewAdj = value; }
            get { return m_ResultsScrewAdj; }
        }
        public NanoScrewAdjResults ResultsScrewAdjustmentExpected
        {
            set { m_ResultsScrewAdjExpected = value; }
            get { return m_ResultsScrewAdjExpected; }
        }

        /// <summary>
        /// Unlike ClearResults, which DoFlatness calls at the start of every run, this also empties
        /// the position list. A later DoFlatness would then scan no positions until new ones are
        /// added.
        /// </summary>
        public void Clear()
        {
            ClearResults();
            m_Config.Positions.Clear();
        }
        public void ClearResults()
        {
            ClearTiltResults();
            ClearAverageResults();
        }
        public void ClearTiltResults()
        {
            m_TiltResults.Clear();
        }
        public void ClearAverageResults()
        {
            m_ResultsTiltAverage.Clear();
            m_ResultsScrewAdj.Clear();
        }

        /// <summary>
        /// Builds a pass/fail row for one tilt angle. It passes only when the observed angle lies
        /// strictly inside plus or minus the expected angle. With an expected 0.05, an observed
        /// -0.03 passes but exactly 0.05 or -0.05 fails. An expected value of 0 or less can never
        /// pass. The observed value always shows four decimals. The expected value shows two to
        /// four, so 0.05 is shown as "0.05" and 0.0125 as "0.0125".
        /// </summary>
        NanoWorkflowResult GetTiltResult(
            double tiltObs,
            double tiltExp,
            string displayName)
        {
            NanoWorkflowResult res = new NanoWorkflowResult(displayName);
            res.ValueComputed = string.Format("{0:0.0000}", tiltObs);
            res.ValueExpected = string.Format("{0:0.00##}", tiltExp);
            res.PassSpecification = false;
            if (tiltObs < tiltExp && tiltObs > -tiltExp)
            {
                res.PassSpecification = true;
            }
            return res;
        }
        /// <summary>
        /// Shows a screw turn count rounded to one decimal, together with its direction. Positive
        /// values are labelled CW. Zero and negative values are labelled CCW and shown as their
        /// absolute value, so 1.26 gives "1.3 CW", -0.44 gives "0.4 CCW" and 0 gives "0.0 CCW".
        /// These rows always pass and have no expected value.
        /// </summary>
        NanoWorkflowResult GetTurnsResult(
            double turns,
            string displayName)
        {
            NanoWorkflowResult res = new NanoWorkflowResult(displayName);
            if (turns > 0)
            {
                res.ValueComputed = string.Format("{0:0.0} CW", turns);
            }
            else
            {
                res.ValueComputed = string.Format("{0:0.0} CCW", System.Math.Abs(turns));
            }
            res.ValueExpected = "";
            res.PassSpecification = true;
            return res;
        }

        /// <summary>
        /// Passes when the observed tool height lies within the inclusive range ToolZMinMicrons to
        /// ToolZMaxMicrons, which default to -105 and 5. With those defaults, -40 and 5 pass and
        /// -110 fails. zHeightExp is only printed next to the limits and plays no part in the pass
        /// decision.
        /// </summary>
        NanoWorkflowResult GetZHeightResult(
            double zHeightObs,
            double zHeightExp,
            string displayName)
        {
            NanoWorkflowResult res = new NanoWorkflowResult(displayName);
            double zComp = zHeightObs;
            double zMin = m_Config.MathOptions.ToolZMinMicrons;
            double zMax = m_Config.MathOptions.ToolZMaxMicrons;
            res.ValueComputed = string.Format("{0:0.0}", zComp);
            res.ValueExpected = string.Format("{0:0} (Min={1:0} Max={2:0})", zHeightExp, zMin, zMax);
            res.PassSpecification = false;
            if (zComp >= zMin && zComp <= zMax)
            {
                res.PassSpecification = true;
            }
            return res;
        }

        /// <summary>
        /// Builds the result rows in a fixed order: pitch, roll, tool height, front turns,
        /// back-left turns and back-right turns. The tool height and back-right rows appear only in
        /// three-screw mode, so the list has 6 rows in that mode and 4 otherwise. The tool height
        /// is the average of the four corner peak Z values held in ResultsTiltAverage.ZPos.
        /// </summary>
        public System.Collections.ArrayList GetResultsForDisplay()
        {
            System.Collections.ArrayList res = new System.Collections.ArrayList();
            NanoWorkflowResult item = null;
            item = GetTiltResult(
                m_ResultsTiltAverage.AngleXDegrees,
                m_ResultsTiltAverageExpected.AngleXDegrees,
                "TiltX(pitch)");
            res.Add(item);
            item = GetTiltResult(
                m_ResultsTiltAverage.AngleYDegrees,
                m_ResultsTiltAverageExpected.AngleYDegrees,
                "TiltY(roll)");
            res.Add(item);
            if (m_Config.MathOptions.IsThreeScrewAdjustment)
            {
                item = GetZHeightResult(
                    m_ResultsTiltAverage.ZPos.Average(),
                    m_Config.MathOptions.GetExpectedToolHeightZ(),
                    "HeightZ(tool)");
                res.Add(item);
            }
            item = GetTurnsResult(
                m_ResultsScrewAdj.Front.Turns,
                "TurnsFront");
            res.Add(item);
            item = GetTurnsResult(
                m_ResultsScrewAdj.BackLeft.Turns,
                "TurnsBackLeft");
            res.Add(item);
            if (m_Config.MathOptions.IsThreeScrewAdjustment)
            {
                item = GetTurnsResult(
                    m_ResultsScrewAdj.BackRight.Turns,
                    "TurnsBackRight");
                res.Add(item);
            }
            return res;
        }

        /// <summary>
        /// Produces one comma-separated line in the order pitch, roll, back-left turns, back-right
        /// turns and front turns, which differs from the display order. The back-right value
        /// appears even in two-screw mode, where ComputeScrewAdjustment does not set it.
        /// </summary>
        public string GetResults()
        {
            string s = string.Format("{0:0.0000},{1:0.0000},{2:0.0},{3:0.0},{4:0.0}",
                m_ResultsTiltAverage.AngleXDegrees,
                m_ResultsTiltAverage.AngleYDegrees,
                m_ResultsScrewAdj.BackLeft.Turns,
                m_ResultsScrewAdj.BackRight.Turns,
                m_ResultsScrewAdj.Front.Turns);
            return s;
        }

        /// <summary>
        /// Logs the raw tilt differences with two decimals and the pitch and roll angles with four.
        /// </summary>
        public string GetResultsTiltAverages()
        {
            string s = string.Format("AverageTiltX={0:0.00}, ", m_ResultsTiltAverage.Tilt.X);
            s += string.Format("AverageTiltY={0:0.00}, ", m_ResultsTiltAverage.Tilt.Y);
            s += string.Format("AveragePitch={0:0.0000}, ", m_ResultsTiltAverage.AngleXDegrees);
            s += string.Format("AverageRoll={0:0.0000}", m_ResultsTiltAverage.AngleYDegrees);
            return s;
        }

        /// <summary>
        /// Logs the screw pitch alongside the turns so that a turn count can be converted back into
        /// a height change when reading the log.
        /// </summary>
        public string GetResultsScrewAdjustment()
        {
            string s = string.Format("ScrewPitch={0:0.00}, ", m_Config.MathOptions.ScrewPitch);
            s += string.Format("TurnsBackLeft={0:0.000}, ", m_ResultsScrewAdj.BackLeft.Turns);
            s += string.Format("TurnsBackRight={0:0.000}, ", m_ResultsScrewAdj.BackRight.Turns);
            s += string.Format("TurnsFront={0:0.000}, ", m_ResultsScrewAdj.Front.Turns);
            return s;
        }
    }

    /// <summary>
    /// Geometry and tuning for NanoFlatnessMath: screw positions, pivot distances, screw pitch, the
    /// size of the focus-score window, the peak-search windows and the tool height offset and
    /// limits. Defaults are an offset of 60, limits of -105 and 5, and 0 for the rest. ScrewPitch
    /// must be set to a nonzero value before ComputeScrewAdjustment, because every turn count
    /// divides by it.
    /// </summary>
    public class NanoFlatnessMathOptions
    {
        bool m_IsThreeScrewAdjustment;
        NanoCoordinate m_BackLeft;
        NanoCoordinate m_BackRight;
        NanoCoordinate m_Front;
        NanoSizeI m_ScoreSize;
        double m_BackLeftPivot;
        double m_FrontPivot;
        double m_ScrewPitch;
        double m_ToolOffsetMicrons;
        double m_FinalZCard;
        double m_ToolZMinMicrons;
        double m_ToolZMaxMicrons;
        /// <summary>
        /// Both windows are passed to NanoMath.FindPeak_MFDP for each corner. The larger of the
        /// two, plus 2, sets the minimum number of Z slices that ComputeTilt accepts.
        /// </summary>
        int m_PeakWindowMedian;
        int m_PeakWindowAverage;

        public NanoFlatnessMathOptions()
        {
            m_BackLeft = new NanoCoordinate();
            m_BackRight = new NanoCoordinate();
            m_Front = new NanoCoordinate();
            m_ScoreSize = new NanoSizeI();
            m_BackLeftPivot = 0;
            m_FrontPivot = 0;
            m_ToolOffsetMicrons = 60;
            m_FinalZCard = 0;
            m_ToolZMinMicrons = -105;
            m_ToolZMaxMicrons = 5;
        }

        public bool IsThreeScrewAdjustment
        {
            set { m_IsThreeScrewAdjustment = value; }
            get { return m_IsThreeScrewAdjustment; }
        }

        public NanoCoordinate BackLeft
        {
            set { m_BackLeft = value; }
            get { return m_BackLeft; }
        }

        public NanoCoordinate BackRight
        {
            set { m_BackRight = value; }
            get { return m_BackRight; }
        }

        public NanoCoordinate Front
        {
            set { m_Front = value; }
            get { return m_Front; }
        }

        public double BackLeftPivot
        {
            set { m_BackLeftPivot = value; }
            get { return m_BackLeftPivot; }
        }

        public double FrontPivot
        {
            set { m_FrontPivot = value; }
            get { return m_FrontPivot; }
        }

        public NanoSizeI ScoreSize
        {
            set { m_ScoreSize = value; }
            get { return m_ScoreSize; }
        }

        public double ScrewPitch
        {
            set { m_ScrewPitch = value; }
            get { return m_ScrewPitch; }
        }

        public double ToolOffsetMicrons
        {
            set { m_ToolOffsetMicrons = value; }
            get { return m_ToolOffsetMicrons; }
        }

        public double FinalZCard
        {
            set { m_FinalZCard = value; }
            get { return m_FinalZCard; }
        }

        public double ToolZMinMicrons
        {
            set { m_ToolZMinMicrons = value; }
            get { return m_ToolZMinMicrons; }
        }

        public double ToolZMaxMicrons
        {
            set { m_ToolZMaxMicrons = value; }
            get { return m_ToolZMaxMicrons; }
        }

        public int PeakWindowMedian
        {
            set { m_PeakWindowMedian = value; }
            get { return m_PeakWindowMedian; }
        }

        public int PeakWindowAverage
        {
            set { m_PeakWindowAverage = value; }
            get { return m_PeakWindowAverage; }
        }
        /// <summary>
        /// Target tool height: the negated tool offset plus FinalZCard. With the defaults of 60 and
        /// 0 it is -60; with FinalZCard set to 10 it is -50.
        /// </summary>
        public double GetExpectedToolHeightZ()
        {
            return -m_ToolOffsetMicrons + m_FinalZCard;
        }
    }

    /// <summary>
    /// Turns Z-scan focus scores into tilt and screw adjustments. Setup must be called first,
    /// because it stores the options and the corner distances that ComputeTilt, GetMinZCount and
    /// ComputeScrewAdjustment read. Error is set only when ComputeTilt gets too few slices.
    /// </summary>
    public class NanoFlatnessMath
    {
        NanoFlatnessMathOptions m_Options;
        string m_Error;
        /// <summary>
        /// Distance between opposite corner score windows along each axis, set by Setup. It is one
        /// image dimension minus one window, converted to the same units as PixelSize.
        /// </summary>
        NanoCoordinate m_FocusScoreDistance;

        public NanoFlatnessMath()
        {
            m_Error = null;
            m_FocusScoreDistance = new NanoCoordinate();
        }

        public string Error
        {
            get
            {
                return m_Error;
            }
        }

        /// <summary>
        /// Sets turns and height change for the front or back-left screw and leaves any other screw
        /// untouched. Front uses the X angle and FrontPivot; back-left uses the Y angle and
        /// BackLeftPivot. The formula is turns = tan(angle) × pivot ÷ ScrewPitch. For example, 0.1°
        /// gives tan of about 0.001745, and with a pivot of 100 and a pitch of 0.5 that is about
        /// 0.349 turns. DeltaHeight is tan(angle) times the screw's own X or Y coordinate.
        /// </summary>
        void Adjust(
            NanoScrewAdjResults.Screw screw,
            NanoCoordinate dist,
            NanoTiltResults tiltRes)
        {
            if (screw.ScrewType == NanoScrewAdjResults.SCREW_ENUM.Front)
            {
                screw.Turns =
                    System.Math.Tan(System.Math.PI * tiltRes.AngleXDegrees / 180) * m_Options.FrontPivot / m_Options.ScrewPitch;
                screw.DeltaHeight = System.Math.Tan(System.Math.PI * tiltRes.AngleXDegrees / 180) * m_Options.Front.X;
            }
            else if (screw.ScrewType == NanoScrewAdjResults.SCREW_ENUM.BackLeft)
            {
                screw.Turns =
                    System.Math.Tan(System.Math.PI * tiltRes.AngleYDegrees / 180) * m_Options.BackLeftPivot / m_Options.ScrewPitch;
                screw.DeltaHeight = System.Math.Tan(System.Math.PI * tiltRes.AngleYDegrees / 180) * m_Options.BackLeft.Y;
            }
        }

        /// <summary>
        /// For each of the four corner indices, this fills the reused arrays with each slice's Z
        /// and that corner's score, then asks FindPeak_MFDP for the Z of best focus. The arrays are
        /// completely overwritten for every corner, so slice order must match across corners. The
        /// peaks are then relabelled by FlipBothAxes.
        /// </summary>
        NanoCornerValues ComputeCornerPeaks(
            List<NanoImageResults> ZScanResults)
        {
            int count = ZScanResults.Count;
            double[] octArray = new double[count];
            double[] zValues = new double[count];
            NanoCornerValues focPeaks = new NanoCornerValues();
            for (int i = 0; i < 4; i++)
            {
                for (int j = 0; j < count; j++)
                {
                    NanoImageResults zSlice = ZScanResults[j];
                    zValues[j] = zSlice.ZPosition;
                    octArray[j] = zSlice.FocusScoreCorners[i];
                }
                focPeaks[i] = NanoMath.FindPeak_MFDP(
                    zValues,
                    octArray,
                    m_Options.PeakWindowMedian,
                    m_Options.PeakWindowAverage);
            }
            // Relabels the four peaks as if the image were rotated 180 degrees before ComputeTilt
            // reads them by compass name.
            FlipBothAxes(focPeaks);
            return focPeaks;
        }

        /// <summary>
        /// Two-screw mode sets only the front and back-left turns from the averaged angles.
        /// Three-screw mode also corrects the tool height. The two tilt height changes, scaled by
        /// 1000, are added to the average corner peak Z, and adding ToolOffsetMicrons gives toolZ.
        /// That toolZ, as a fraction of ScrewPitch×1000, is applied with the opposite sign to all
        /// three screws, so they move together to correct height.
        /// </summary>
        public NanoScrewAdjResults ComputeScrewAdjustment(
            NanoTiltResults tiltAvg)
        {
            NanoScrewAdjResults screwsAdj = new NanoScrewAdjResults();
            Adjust(
                screwsAdj.BackLeft,
                m_Options.BackLeft,
                tiltAvg);
            Adjust(
                screwsAdj.Front,
                m_Options.Front,
                tiltAvg);
            if (m_Options.IsThreeScrewAdjustment)
            {
                double frontDelta = screwsAdj.Front.DeltaHeight * 1000;
                double leftDelta = screwsAdj.BackLeft.DeltaHeight * 1000;
                double tiltDelta = frontDelta + leftDelta;
                double zPosAvg = tiltAvg.ZPos.Average();
                double zPosCorr = zPosAvg + tiltDelta;
                // Example: DeltaHeights of 0.002 and -0.001 give a tiltDelta of 1. An average Z of
                // -50 then gives -49, and adding an offset of 60 gives a toolZ of 11. With a pitch
                // of 0.5 that is -11/500 = -0.022 turns on every screw. A corrected Z equal to
                // minus the offset gives a toolZ of 0 and no height correction.
                double toolZ = zPosCorr + m_Options.ToolOffsetMicrons;

                double backRightDelta = -toolZ / (m_Options.ScrewPitch * 1000);
                screwsAdj.Front.Turns += backRightDelta;
                screwsAdj.BackLeft.Turns += backRightDelta;
                screwsAdj.BackRight.Turns = backRightDelta;
                screwsAdj.BackRight.DeltaHeight = toolZ /1000;
                return screwsAdj;
            }
            return screwsAdj;
        }

        /// <summary>
        /// Returns null, with Error set, when there are fewer slices than GetMinZCount. Tilt.X is
        /// 1000 × (the mean of the south peaks minus the mean of the north peaks); Tilt.Y is 1000 ×
        /// (the mean of the east peaks minus the mean of the west peaks). With NW=10, NE=12, SE=14
        /// and SW=12, both come to 1000 × (13 − 11) = 2000.
        /// </summary>
        public NanoTiltResults ComputeTilt(List<NanoImageResults> ZScanResults)
        {
            int minCount = GetMinZCount();
            if (ZScanResults.Count < minCount)
            {
                m_Error = string.Format("At least {0} input Z slices required", minCount);
                return null;
            }
            NanoCornerValues focPeaks =
                ComputeCornerPeaks(ZScanResults);
            if (focPeaks == null)
            {
                return null;
            }
            NanoTiltResults tiltResults = new NanoTiltResults();
            tiltResults.Tilt.X = 1000 * (((focPeaks.SW +
                                        focPeaks.SE) / 2) -
                                       ((focPeaks.NW +
                                        focPeaks.NE) / 2));
            tiltResults.Tilt.Y = 1000 * (((focPeaks.NE +
                                         focPeaks.SE) / 2) -
                                        ((focPeaks.NW +
                                         focPeaks.SW) / 2));
            // Each tangent divides the peak-height difference by the corner distance from Setup. A
            // Tilt.X of 2000 over a distance of 1000 gives 2000/1,000,000 = 0.002.
            tiltResults.TanPitch = tiltResults.Tilt.X / (1000 * m_FocusScoreDistance.X);
            tiltResults.TanRoll = tiltResults.Tilt.Y / (1000 * m_FocusScoreDistance.Y);

            // The relabelled corner peaks are kept so that their average can later serve as the
            // measured tool height.
            tiltResults.ZPos = focPeaks;
            return tiltResults;
        }

        /// <summary>
        /// Swaps diagonally opposite corners. NW=1, NE=2, SE=3, SW=4 becomes NW=3, NE=4, SE=1,
        /// SW=2.
        /// </summary>
        void FlipBothAxes(NanoCornerValues corners)
        {
            double tmp = corners.NW;
            corners.NW = corners.SE;
            corners.SE = tmp;

            tmp = corners.NE;
            corners.NE = corners.SW;
            corners.SW = tmp;
        }

        /// <summary>
        /// Each peak window needs enough slices around it. Windows of 5 and 3 require at least 7
        /// slices.
        /// </summary>
        public int GetMinZCount()
        {
            return System.Math.Max(
                m_Options.PeakWindowAverage,
                m_Options.PeakWindowMedian) + 2;
        }

        /// <summary>
        /// Stores the options by reference and converts the image geometry into distances. With a
        /// PixelSize of 6.5 and a Magnification of 10, one pixel is 0.65. An image Height of 2048
        /// with a 256 window then gives an X distance of 1792 × 0.65 = 1164.8. X is taken from
        /// image Height and Y from image Width.
        /// </summary>
        public void Setup(
            NanoFlatnessMathOptions options,
            FovImageInfo imageInfo)
        {
            m_Options = options;
            double pixelsInMicrons = imageInfo.PixelSize / imageInfo.Magnification;

            m_FocusScoreDistance.X = (imageInfo.Height - options.ScoreSize.Height) * pixelsInMicrons;
            m_FocusScoreDistance.Y = (imageInfo.Width - options.ScoreSize.Width) * pixelsInMicrons;
        }
    }

    /// <summary>
    /// Runs the flatness workflow. It Z-scans each position in turn, computes a tilt for each, and
    /// then averages them into screw adjustments stored in the workflow's FlatnessOptions.
    /// </summary>
    public class NanoFlatnessLogic : NanoWorkflowLogicBase
    {
        NanoWorkflow m_Workflow;
        NanoFlatnessOptions m_Options;
        NanoFlatnessMath m_Math;

        public NanoFlatnessLogic(
            NanoWorkflowHelper helper)
            : base(helper)
        {
            // m_Type appears in the "Computing ... workflow results" progress message.
            m_Type = Constants.NanoWorkflowType.MeasureFlatness;
            m_Math = new NanoFlatnessMath();
        }

        /// <summary>
        /// The score window must be square, and its size must be one of the values defined in
        /// NanoDFTSize, because CollectData casts the height directly to NanoDFTSize to set the
        /// scorer's quadrant size.
        /// </summary>
        bool CheckOptions()
        {
            int width = m_Options.Config.MathOptions.ScoreSize.Width;
            int height = m_Options.Config.MathOptions.ScoreSize.Height;
            if (width != height)
            {
                m_Error = "ImageScore[Width,Height] must equal";
                return false;
            }

            Array values = Enum.GetValues(typeof(NanoDFTSize));
            bool found = false;
            foreach (int value in values)
            {
                if (value == width)
                {
                    found = true;
                    break;
                }
            }
            if (!found)
            {
                m_Error = "Invalid ImageScore[Width,Height]";
                return false;
            }
            return true;
        }

        /// <summary>
        /// Scans one configured position and appends its tilt to tiltResults. Each call creates a
        /// new scanner with its own folders and log. Only the scan the user finally accepts is
        /// analysed.
        /// </summary>
        NanoReturnState CollectData(
            List<NanoTiltResults> tiltResults,
            int zPosIndex)
        {
            NanoFlatnessScorer scorer = new NanoFlatnessScorer();
            scorer.QuadrantSize = (NanoDFTSize)m_Options.Config.MathOptions.ScoreSize.Height;

            NanoZScannerSingle zScanner = new NanoZScannerSingle(
                m_Workflow,
                m_Helper);
            zScanner.SetupFolders();
            zScanner.CreateLogFile("1Channel");
            // Column header for the per-plane log: plane, Z, average intensity and the four corner
            // scores.
            zScanner.LogFile.Append("Plane,ZPos,AvgInt,NW,NE,SE,SW,");
            zScanner.Scorer = scorer;

            NanoCoordinate delta = m_Options.Config.DeltaPosition;
            NanoCoordinate pos = new NanoCoordinate(m_Options.Config.Positions[zPosIndex]);
            if (m_Options.Config.PromptReady == 1)
            { // user prompt to continue for each ZScan
                InputRequestedEventArgs args = new InputRequestedEventArgs();
                args.Buttons = MessageBoxButtons.OK;
                args.Message = string.Format("Click OK when you are ready to start the next zscan.");
                if (m_Helper.WaitForResponse(args) == NanoInputResponse.Cancel)
                {
                    return NanoReturnState.Cancel;
                }
                // door needs to be closed for zscan
                if (m_Helper.WaitForDoor() == NanoReturnState.Cancel)
                {
                    return NanoReturnState.Cancel;
                }
            }
            // Repeats the scan until it is accepted. Each No moves the position by DeltaPosition
            // again, so two rejections scan at the start position plus 2 × delta. Cancel ends the
            // workflow. With prompting off, the loop runs exactly once.
            while (true)
            {
                m_WorkflowStatus.Value = string.Format(
                    "Measuring tilt at position {0}",
                    NanoWorkflowHelper.ToCoordStr(pos));
                Post(m_WorkflowStatus.Value);
                LogResults(m_WorkflowStatus.Value);
                NanoReturnState res = zScanner.Scan(m_Options.Config, pos);
                // A failed scan ends this position with the scanner's status and error message,
                // without any tilt being computed.
                if (res != NanoReturnState.Success)
                {
                    m_Error = zScanner.Error;
                    return res;
                }

                if (m_Options.Config.PromptAcceptZScan != 0)
                {
                    InputRequestedEventArgs args = new InputRequestedEventArgs();
                    args.Buttons = MessageBoxButtons.YesNoCancel;
                    args.Message = string.Format("Accept ZScan for current position?");
                    NanoInputResponse response = m_Helper.WaitForResponse(args);
                    if (response == NanoInputResponse.Yes)
                    {
                        break;
                    }
                    else if (response == NanoInputResponse.No)
                    {
                        pos.Add(delta);
                    }
                    else
                    {
                        return NanoReturnState.Cancel;
                    }
                }
                else
                {
                    break;
                }
            }

            // door needs to be closed for analysis
            if (m_Helper.WaitForDoor() == NanoReturnState.Cancel)
            {
                return NanoReturnState.Cancel;
            }
            Post("Computing tilt...");
            // Only the slices from the last accepted scan go into the tilt calculation.
            NanoTiltResults tiltRes =
                m_Math.ComputeTilt(
                zScanner.ChannelResults);
            if (tiltRes == null)
            {
                m_Error = m_Math.Error;
                return NanoReturnState.Failure;
            }

            // Tilts are appended only on success, and any failure stops the run, so the list
            // follows the position order.
            tiltResults.Add(tiltRes);
            LogResults(tiltRes.GetTiltResult());

            return NanoReturnState.Success;
        }

        /// <summary>
        /// Averages the tilts of all scanned positions, stores and logs the average, then derives
        /// and stores the screw turns from it. On failure it copies m_Math.Error into m_Error and
        /// returns false.
        /// </summary>
        bool ComputeResults(List<NanoTiltResults> tiltResults)
        {
            NanoTiltResults tiltAvg =
                NanoTiltResults.ComputeAverage(tiltResults);
            if (tiltAvg == null)
            {
                m_Error = m_Math.Error;
                return false;
            }
            m_Options.ResultsTiltAverage = tiltAvg;
            LogResults(m_Options.GetResultsTiltAverages());

            NanoScrewAdjResults screwAdj =
                m_Math.ComputeScrewAdjustment(tiltAvg);
            if (screwAdj == null)
            {
                m_Error = m_Math.Error;
                return false;
            }
            m_Options.ResultsScrewAdjustment = screwAdj;
            LogResults(m_Options.GetResultsScrewAdjustment());

            return true;
        }

        /// <summary>
        /// Order matters here. Setup must run before any tilt is computed. Previous results are
        /// cleared before scanning, while the Expected values are left in place. Options are
        /// validated before any hardware movement. The finally block closes the log on every exit,
        /// including early returns and exceptions, and exceptions are logged and reported as
        /// NanoReturnState.Exception.
        /// </summary>
        public NanoReturnState DoFlatness(NanoWorkflow options)
        {
            try
            {
                m_Workflow = options;
                m_Options = options.FlatnessOptions;
                m_Math.Setup(
                    options.FlatnessOptions.Config.MathOptions,
                    options.ScannerConfig.Fov.Image);

                Apply(options);
                CreateLog("Peaks");
                options.FlatnessOptions.ClearResults();

                if (!CheckOptions())
                {
                    return NanoReturnState.Failure;
                }

                List<NanoTiltResults> tiltResults =
                    new List<NanoTiltResults>();

                // Example: with 5 positions, a PositionsToUse of 3 scans 3, while 0 or 8 scans all
                // 5.
                int count = m_Options.Config.Positions.Count;
                if (count > m_Options.Config.PositionsToUse &&
                    m_Options.Config.PositionsToUse > 0)
                {
                    count = m_Options.Config.PositionsToUse;
                }

                for (int i = 0; i < count; i++)
                {
                    NanoReturnState status = CollectData(
                        tiltResults,
                        i);
                    if (status != NanoReturnState.Success)
                    {
                        return status;
                    }

                    // Cancellation is checked only between positions, so a scan already under way
                    // runs to completion first.
                    if (Poster.CancellationPending)
                    {
                        return NanoReturnState.Cancel;
                    }
                }

                Post(string.Format(
                    "Computing {0} workflow results...",
                    m_Type));
                if (!ComputeResults(tiltResults))
                {
                    return NanoReturnState.Failure;
                }

                return NanoReturnState.Success;
            }
            catch (Exception e)
            {
                LogDoException(
                    e,
                    options.Status);
                return NanoReturnState.Exception;
            }
            finally
            {
                CloseLog();
            }
        }
    }
}
