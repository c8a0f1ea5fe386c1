/*
 * Measures each channel's Z focus offset. NanoOffsetsLogic runs multi-channel z-scans at
 * configured XY positions. NanoOffsetsMath fits a Gaussian to each channel's focus scores, takes
 * each peak minus the Blue peak, and averages the per-position results. NanoOffsetsConfig supplies
 * the scan and focus settings and the expected offset windows. NanoOffsetsOptions holds the
 * averaged result and grades it for display. DoMeasureOffsets must run first, because it sets the
 * workflow, options and seed Z that CollectData relies on. Each position starts scanning at the
 * previous position's Blue peak, and the averaged offsets can be written into the scanner config
 * file.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using TalviTo.AnalyzerLib;
using TalviTo.DigitalAnalyzer.SC2;
using TalviTo.DigitalAnalyzer.ServiceTool.Constants;
using TalviTo.IO;
using TalviTo.IO.Constants;
using TalviTo.IO.ConfigNDA;
using TalviTo.IO.ConfigSC;
using TalviTo.NanoScout.NanoAlgorithms;
using System.Windows.Forms;

namespace TalviTo.DigitalAnalyzer.ServiceTool
{
    /// <summary>
    /// Carries the per-channel fit results of one z-scan, or the average of several: peak Z, offset
    /// from the Blue peak, sigma and R2. It also holds the start position and a bounds flag.
    /// </summary>
    public class NanoOffsetResults
    {
        public NanoOffsetResults()
        {
            m_PeakZ = new NanoChannelValues();
            m_Offset = new NanoChannelValues();
            m_Sigma = new NanoChannelValues();
            m_Res2 = new NanoChannelValues();
            m_InitPos = new NanoCoordinate();
            // Starts true; ComputePeak can only set it false.
            m_ValidBounds = true;
        }
        public NanoChannelValues PeakZ
        {
            get { return m_PeakZ; }
            set { m_PeakZ = value; }
        }
        public NanoChannelValues Offset
        {
            get { return m_Offset; }
            set { m_Offset = value; }
        }
        public NanoChannelValues Sigma
        {
            get { return m_Sigma; }
            set { m_Sigma = value; }
        }
        public NanoChannelValues Res2
        {
            get { return m_Res2; }
            set { m_Res2 = value; }
        }
        public NanoCoordinate InitPos
        {
            get { return m_InitPos; }
            set { m_InitPos = value; }
        }
        public bool ValidBounds
        {
            get { return m_ValidBounds; }
            set { m_ValidBounds = value; }
        }
        /// <summary>
        /// Resets the four channel value groups only; InitPos and ValidBounds keep their values.
        /// </summary>
        public void Clear()
        {
            m_PeakZ.Clear();
            m_Offset.Clear();
            m_Sigma.Clear();
            m_Res2.Clear();
        }
        /// <summary>
        /// Column order must match GetLogLineHeader: the start position, then peaks, offsets,
        /// sigmas and R2 values, each group with its own number format.
        /// </summary>
        public string GetLogLine()
        {
            string sLine = "";
            sLine += NanoConvert.ToBareCSV(m_InitPos);
            sLine += m_PeakZ.GetBareCSV("0.00");
            sLine += m_Offset.GetBareCSV("0.00");
            sLine += m_Sigma.GetBareCSV("0.000");
            sLine += m_Res2.GetBareCSV("0.0000");

            return sLine;
        }
        /// <summary>
        /// Builds three position columns, then Peak, Offset, Sigma and Res2 names for channel codes
        /// 0 to 3, grouped by quantity. Every name is followed by a comma, so the header ends with
        /// a trailing comma.
        /// </summary>
        public static string GetLogLineHeader()
        {
            string sLinePeaks = "";
            string sLineOffsets = "";
            string sLineSigmas = "";
            string sLineRes2s = "";
            for (int i = 0; i < 4; i++)
            {
                sLinePeaks += string.Format("Peak{0},", (ChannelCode)i);
                sLineOffsets += string.Format("Offset{0},", (ChannelCode)i);
                sLineSigmas += string.Format("Sigma{0},", (ChannelCode)i);
                sLineRes2s += string.Format("Res2{0},", (ChannelCode)i);
            }
            string sLine = "" +
                "InitX,InitY,IntZ," +
                sLinePeaks +
                sLineOffsets +
                sLineSigmas + 
                sLineRes2s;

            return sLine;
        }

        private NanoChannelValues m_PeakZ;
        private NanoChannelValues m_Offset;
        private NanoChannelValues m_Sigma;
        private NanoChannelValues m_Res2;

        private NanoCoordinate m_InitPos;
        private bool m_ValidBounds;
    }

    // ----------------------------------
    public class NanoOffsetsConfig : INanoZScanConfigMulti
    {
        /// <summary>
        /// Sets the default expected offset windows: -1 to 1 for Blue and -1 to 0 for the other
        /// three channels. FocusZRangeSmall defaults to 5, and the update prompt is on. InitZScan
        /// then fills in the scan defaults.
        /// </summary>
        public NanoOffsetsConfig()
        {
            m_OffsetExpectedLower = new NanoChannelValues();
            m_OffsetExpectedUpper = new NanoChannelValues();
            m_FocusZRangeSmall = 5;

            m_PromptUpdateConfig = 1;

            m_OffsetExpectedLower.Blue = -1;
            m_OffsetExpectedLower.Green = -1;
            m_OffsetExpectedLower.Red = -1;
            m_OffsetExpectedLower.Yellow = -1;
            m_OffsetExpectedUpper.Blue = 1;
            m_OffsetExpectedUpper.Green = 0;
            m_OffsetExpectedUpper.Red = 0;
            m_OffsetExpectedUpper.Yellow = 0;

            InitZScan();
        }

        /// <summary>
        /// Sets up four channels with their colours, exposure times and acquisition Order values.
        /// It also sets 40 planes 0.1 apart, an empty position list, a focus Z range of 20 with
        /// step 0.2, and red focus exposure 50 at bin size 4. DeltaPosition (0,500,0) is the step
        /// added to the scan position when a scan is retried or rejected.
        /// </summary>
        private void InitZScan()
        {
            m_Channels = new ZChannel[4];
            m_DeltaPosition = new NanoCoordinate();
            m_Positions = new List<NanoCoordinate>();
            m_FocusSettingsBasic = new AcquireSet();
            m_FocusSettingsOEM = new FocusSetImpl.OEM(m_FocusSettingsBasic);

            m_Binning = 2;

            m_Channels[0] = new ZChannel();
            m_Channels[0].Color = ChannelColor.Red;
            m_Channels[0].ExpTime = 200;
            m_Channels[0].Order = 0;
            m_Channels[0].ZOffset = 0;

            m_Channels[1] = new ZChannel();
            m_Channels[1].Color = ChannelColor.Yellow;
            m_Channels[1].ExpTime = 200;
            m_Channels[1].Order = 2;
            m_Channels[1].ZOffset = 0;

            m_Channels[2] = new ZChannel();
            m_Channels[2].Color = ChannelColor.Green;
            m_Channels[2].ExpTime = 400;
            m_Channels[2].Order = 1;
            m_Channels[2].ZOffset = 0;

            m_Channels[3] = new ZChannel();
            m_Channels[3].Color = ChannelColor.Blue;
            m_Channels[3].ExpTime = 400;
            m_Channels[3].Order = 3;
            m_Channels[3].ZOffset = 0;

            m_DeltaPosition = new NanoCoordinate(0, 500, 0);

            m_FocusEnabled = true;

            m_FocusSettingsOEM.ZDelta = 0.2;
            m_FocusSettingsOEM.ZRange = 20;
            m_FocusSettingsBasic.BinSize = 4;
            m_FocusSettingsBasic.Color = ChannelColor.Red;
            m_FocusSettingsBasic.ExpTime = 50;

            m_PromptAcceptZScan = 1;
            m_ZPlaneCount = 40;
            m_ZPlaneDelta = 0.1;
        }

        /// <summary>
        /// DoMeasureOffsets puts this into FocusSettingsOEM.ZRange for every position after the
        /// first, and restores the full range when it finishes.
        /// </summary>
        public double FocusZRangeSmall
        {
            get { return m_FocusZRangeSmall; }
            set { m_FocusZRangeSmall = value; }
        }

        [XmlNanoUserHidden]
        public int PromptUpdateConfig
        {
            get { return m_PromptUpdateConfig; }
            set { m_PromptUpdateConfig = value; }
        }
        [XmlNanoUserHidden]
        public NanoChannelValues OffsetExpectedLower
        {
            get { return m_OffsetExpectedLower; }
            set { m_OffsetExpectedLower = value; }
        }
        [XmlNanoUserHidden]
        public NanoChannelValues OffsetExpectedUpper
        {
            get { return m_OffsetExpectedUpper; }
            set { m_OffsetExpectedUpper = value; }
        }
        /// <summary>
        /// Derived from the channel array length and not serialized.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public int ChannelCount
        {
            get { return m_Channels.Length; }
        }
        [XmlNanoUserHidden]
        public int Binning
        {
            get { return m_Binning; }
            set { m_Binning = value; }
        }
        [XmlNanoUserHidden]
        public ZChannel[] Channels
        {
            get { return m_Channels; }
            set { m_Channels = value; }
        }
        public NanoCoordinate DeltaPosition
        {
            get { return m_DeltaPosition; }
            set { m_DeltaPosition = value; }
        }
        public List<NanoCoordinate> Positions
        {
            get { return m_Positions; }
            set { m_Positions = value; }
        }
        /// <summary>
        /// Zero or negative values, or values not below Positions.Count, mean all positions are
        /// used. With 5 positions and a value of 3, only the first 3 are scanned.
        /// </summary>
        public int PositionsToUse
        {
            get { return m_PositionsToUse; }
            set { m_PositionsToUse = value; }
        }
        public bool FocusEnabled
        {
            get { return m_FocusEnabled; }
            set { m_FocusEnabled = value; }
        }
        public AcquireSet FocusSettingsBasic
        {
            get { return m_FocusSettingsBasic; }
            set { m_FocusSettingsBasic = value; }
        }
        public FocusSetImpl.OEM FocusSettingsOEM
        {
            get { return m_FocusSettingsOEM; }
            set { m_FocusSettingsOEM = value; }
        }
        [XmlNanoUserHidden]
        public int PromptAcceptZScan
        {
            get { return m_PromptAcceptZScan; }
            set { m_PromptAcceptZScan = value; }
        }
        /// <summary>
        /// Always false: scans here always cover several channels.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public bool SingleChannel
        {
            get { return false; }
        }
        public int ZPlaneCount
        {
            get { return m_ZPlaneCount; }
            set { m_ZPlaneCount = value; }
        }
        public double ZPlaneDelta
        {
            get { return m_ZPlaneDelta; }
            set { m_ZPlaneDelta = value; }
        }
        public void Clear()
        {
            m_Positions.Clear();
        }
        public AcquireParams GetAcquireParamsOEM(ObdavoParamsConverter converter)
        {
            return converter.GetAcquire(this.Channels);
        }
        /// <summary>
        /// Derives emission, excitation and LED from the basic focus colour, takes bin size and
        /// exposure from the basic settings, and takes Z step and range from the OEM settings. The
        /// small-range override applied by DoMeasureOffsets therefore shows up here.
        /// </summary>
        public FocusSetObdavo GetFocusParamsOEM()
        {
            FocusSetObdavo focusParams = new FocusSetObdavo();

            focusParams.EM = NanoChannelParams.ToEM(this.FocusSettingsBasic.Color);
            focusParams.EX = NanoChannelParams.ToEX(this.FocusSettingsBasic.Color);
            focusParams.LED = NanoChannelParams.ToLED(this.FocusSettingsBasic.Color);
            focusParams.BinSize = this.FocusSettingsBasic.BinSize;
            focusParams.ExpTime = this.FocusSettingsBasic.ExpTime;
            focusParams.ZDelta = this.FocusSettingsOEM.ZDelta;
            focusParams.ZRange = this.FocusSettingsOEM.ZRange;

            return focusParams;
        }
        /// <summary>
        /// Has no bounds check: chnIndex must lie from 0 to ChannelCount-1, or an
        /// IndexOutOfRangeException is thrown.
        /// </summary>
        public IFovChannel GetChannel(int chnIndex)
        {
            return m_Channels[chnIndex];
        }

        /// member variables --------------------
        protected int m_PromptUpdateConfig;
        protected NanoChannelValues m_OffsetExpectedLower;
        protected NanoChannelValues m_OffsetExpectedUpper;
        protected double m_FocusZRangeSmall;

        protected ZChannel[] m_Channels;
        protected List<NanoCoordinate> m_Positions;
        protected int m_PositionsToUse;
        protected NanoCoordinate m_DeltaPosition;

        protected AcquireSet m_FocusSettingsBasic;
        protected FocusSetImpl.OEM m_FocusSettingsOEM;
        protected int m_PromptAcceptZScan;
        protected int m_Binning;
        protected int m_ZPlaneCount;
        protected double m_ZPlaneDelta;
        protected bool m_FocusEnabled;
    }

    // ----------------------------------
    public class NanoOffsetsOptions
    {
        /// <summary>
        /// Starts with an empty averaged result and a default configuration.
        /// </summary>
        public NanoOffsetsOptions()
        {
            m_ResultsOffsetAverage = new NanoOffsetResults();
            m_Config = new NanoOffsetsConfig();

        }
        public string Error
        {
            get { return m_Error; }
            set { m_Error = value; }
        }
        public NanoOffsetResults ResultsOffsetAverage
        {
            get { return m_ResultsOffsetAverage; }
            set { m_ResultsOffsetAverage = value; }
        }
        public NanoOffsetsConfig Config
        {
            get { return m_Config; }
            set { m_Config = value; }
        }

        public void Clear()
        {
            ClearResults();
        }
        public void ClearResults()
        {
            m_ResultsOffsetAverage.Clear();
        }
        /// <summary>
        /// Returns only the averaged offsets, not the peaks, sigmas or R2 values.
        /// </summary>
        public string GetResults()
        {
            string sLine = m_ResultsOffsetAverage.Offset.GetBareCSV("0.00");

            return sLine;
        }
        /// <summary>
        /// Builds one display row for each index 0 to 3, named through the ChannelColor cast. Each
        /// row shows the averaged offset and the configured expected window.
        /// </summary>
        public ArrayList GetResultsForDisplay()
        {
            ArrayList results = new ArrayList();

            string sName = "";
            double value;
            double lower;
            double upper;

            NanoWorkflowResult result;
            for (int i = 0; i < 4; i++)
            {
                sName = string.Format("Offset{0}", (ChannelColor)i);
                value = m_ResultsOffsetAverage.Offset[i];
                lower = m_Config.OffsetExpectedLower[i];
                upper = m_Config.OffsetExpectedUpper[i];
                result = new NanoWorkflowResult(sName);
                result.ValueComputed = string.Format("{0:0.00}", value);
                result.ValueExpected = string.Format("between {0:0.00} and {1:0.00}", lower, upper);

                if (i == 0) // B
                {
                    result.PassSpecification = true;
                }
                else
                {
                    // The window is open, so a value equal to a bound fails. With lower -1 and
                    // upper 0, an offset of -0.35 passes and 0.00 fails.
                    result.PassSpecification = (value > lower) && (value < upper);
                }

                results.Add(result);
            }
            return results;
        }

        private string m_Error;
        private NanoOffsetResults m_ResultsOffsetAverage;
        private NanoOffsetsConfig m_Config;
    }

    // ----------------------------------
    public class NanoOffsetsMath
    {
        /// <summary>
        /// Error and the log path stay null until a fit fails or SetLog is called.
        /// </summary>
        public NanoOffsetsMath()
        {
            m_Error = null;
            m_LogFilePath = null;
        }
        public string Error
        {
            get { return m_Error; }
        }

        /// <summary>
        /// Fits one channel four times, once per corner focus score, with Z position as x and the
        /// corner score as y. Points below 0.5 are trimmed before each fit. Peak Z, sigma and R2
        /// are averaged over the four fits into slot chnInd; for example, corner peaks 10.1, 10.3,
        /// 10.2 and 10.2 give PeakZ 10.2. A failed trim or solve sets Error and returns false. Each
        /// score entry needs at least four corner scores.
        /// </summary>
        private bool ComputePeak(List<NanoImageResults> scores, NanoOffsetResults results, int chnInd)
        {
            double peakZAvg = 0;
            double peakSigmaAvg = 0;
            double peakR2Avg = 0;
            int points = scores.Count;

            NanoGaussReg gaussReg = new NanoGaussReg(points);
            gaussReg.m_AutoSetBackground = false;

            int nRuns = 4;
            for (int r = 0; r < nRuns; r++)
            {
                // Re-initialised and refilled for every corner, so each fit starts from the full
                // list of scan points.
                gaussReg.InitalizePointsArray(points);

                for (int i = 0; i < points; i++)
                {
                    gaussReg.m_InputXY[i, 0] = (float)scores[i].ZPosition;
                    gaussReg.m_InputXY[i, 1] = (float)(scores[i].FocusScoreCorners[r]);
                }
                if (!gaussReg.TrimPointsBelow(0.5f))
                {
                    m_Error = gaussReg.Error;
                    return false;
                }
                NanoGaussParams gaussParams = gaussReg.Solve();
                if (gaussParams == null)
                {
                    m_Error = gaussReg.Error;
                    return false;
                }
                gaussReg.LogResults(m_LogFilePath);

                float sigmaMin = 0.05f;
                float sigmaMax = 1f;
                // A sigma outside 0.05 to 1 does not stop the fit. It records a message in Error,
                // clears ValidBounds and still counts the run in the averages.
                if ((gaussParams.m_EstSig < sigmaMin) || (gaussParams.m_EstSig > sigmaMax))
                {
                    m_Error = string.Format("Peak width is outside conservative bounds: ({0:0.00}-{1:0.00})",
                        sigmaMin, sigmaMax);
                    results.ValidBounds = false;
                }
                peakZAvg += gaussParams.m_EstXbar;
                peakSigmaAvg += gaussParams.m_EstSig;
                peakR2Avg += gaussParams.m_R2;
            }
            gaussReg.Dispose();

            results.PeakZ[chnInd] = peakZAvg / nRuns;
            results.Sigma[chnInd] = peakSigmaAvg / nRuns;
            results.Res2[chnInd] = peakR2Avg / nRuns;

            return true;
        }
        /// <summary>
        /// Ignores its input and is used when hardware is simulated. Peaks are random in [0,1),
        /// sigma and R2 are fixed, and offsets are computed the same way as in ComputeOffset.
        /// </summary>
        public NanoOffsetResults ComputeFakeOffset(List<NanoImageResults>[] channelScoreLists)
        {
            Random r = new Random();
            NanoOffsetResults results = new NanoOffsetResults();
            for (int chnInd = 0; chnInd < 4; chnInd++)
            {
                results.PeakZ[chnInd] = r.NextDouble();
                results.Sigma[chnInd] = 0.777;
                results.Res2[chnInd] = 0.111;
            }
            for (int i = 0; i < 4; i++)
            {
                results.Offset[i] = results.PeakZ[i] - results.PeakZ.Blue;
            }
            return results;

        }
        /// <summary>
        /// Fits channels 0 to 3 in order and returns null at the first failed fit, with Error
        /// already set. Each offset is that channel's peak minus the Blue peak, so Blue's own
        /// offset is 0. For example, Blue at 10.20 and Red at 10.45 give a Red offset of 0.25.
        /// Error is not cleared here, so after a successful run it may still hold a sigma warning.
        /// </summary>
        public NanoOffsetResults ComputeOffset(List<NanoImageResults>[] channelScoreLists)
        {
            try
            {
                NanoOffsetResults results = new NanoOffsetResults();

                for (int chnInd = 0; chnInd < 4; chnInd++)
                {
                    if (!ComputePeak(channelScoreLists[chnInd], results, chnInd))
                    {
                        return null;
                    }
                }
                for (int i = 0; i < 4; i++)
                {
                    results.Offset[i] = results.PeakZ[i] - results.PeakZ.Blue;
                }
                return results;
            }
            catch (Exception x)
            {
                // Exceptions, for example from fewer than four score lists, become a null result
                // with a message.
                m_Error = "Failed to compute offset: " + x.Message;
                return null;
            }
        }
        /// <summary>
        /// Sums each group over all results, then divides by the count; offsets 0.20 and 0.30
        /// average to 0.25. An empty list returns a new result with default values, never null.
        /// ValidBounds of the inputs is not carried into the average.
        /// </summary>
        public NanoOffsetResults ComputeOffsetAverage(List<NanoOffsetResults> results)
        {
            NanoOffsetResults avgResults = new NanoOffsetResults();

            int nResults = results.Count;
            if (nResults > 0)
            {
                foreach (NanoOffsetResults res1 in results)
                {
                    avgResults.InitPos.Add(res1.InitPos);
                    avgResults.Offset.Add(res1.Offset);
                    avgResults.PeakZ.Add(res1.PeakZ);
                    avgResults.Sigma.Add(res1.Sigma);
                    avgResults.Res2.Add(res1.Res2);
                }
                avgResults.InitPos.Divide(nResults);
                avgResults.Offset.Divide(nResults);
                avgResults.PeakZ.Divide(nResults);
                avgResults.Sigma.Divide(nResults);
                avgResults.Res2.Divide(nResults);
            }
            return avgResults;
        }
        /// <summary>
        /// Builds folder\stamp_tag.csv; for example, folder "out", stamp "S" and tag "Fit" give
        /// "out\S_Fit.csv". Each Gaussian fit later logs its results to this path.
        /// </summary>
        public void SetLog(string sFolder, string sDateTime, string sFileTag)
        {
            m_LogFilePath = string.Format("{0}\\{1}_{2}.csv", sFolder, sDateTime, sFileTag);
        }

        private string m_Error;
        private string m_LogFilePath;
    }

    // ----------------------------------
    public class NanoOffsetsLogic : NanoWorkflowLogicBase
    {
        /// <summary>
        /// Sets the workflow type and creates the math helper used for every position.
        /// </summary>
        public NanoOffsetsLogic(NanoWorkflowHelper helper) : 
            base(helper)
        {
            m_Type = NanoWorkflowType.MeasureOffsets;
            m_Math = new NanoOffsetsMath();
        }

        /// <summary>
        /// Measures offsets at one configured position. It scans using that position's XY with Z
        /// taken from the current seed. If the scan is cancelled, the user can retry one
        /// DeltaPosition step further on; other scan failures return the scanner's error. Accepted
        /// results are appended to offsetsList and logged with the position index, and their Blue
        /// peak becomes the seed for the next position.
        /// </summary>
        private NanoReturnState CollectData(List<NanoOffsetResults> offsetsList, int zPosIndex)
        {
            NanoZScannerMulti zScanner = new NanoZScannerMulti(m_Workflow, m_Helper);

            zScanner.SetupFolders();
            zScanner.CreateOffsetsLog();
            zScanner.Scorer = new NanoOffsetsScorer();

            NanoCoordinate deltaPos = m_Options.Config.DeltaPosition;
            NanoCoordinate zPosition = new NanoCoordinate(m_Options.Config.Positions[zPosIndex]);
            // Replacing Z with the seed starts each scan at the previous focus peak. The first
            // position uses Positions[0].Z; if its Blue peak is 12.34, position 1 starts scanning
            // at Z 12.34.
            zPosition.Z = m_SeedZ;

            NanoOffsetResults offsetResults = null;
            while (true)
            {
                Post(string.Format("Measuring offset at position {0}", NanoWorkflowHelper.ToCoordStr(zPosition)));

                NanoReturnState result = zScanner.Scan(m_Options.Config, zPosition);
                if (result != NanoReturnState.Success)
                {
                    if (result == NanoReturnState.Cancel)
                    {
                        Poster.CancellationPending = false; // clear for scan re-try

                        InputRequestedEventArgs args = new InputRequestedEventArgs();
                        args.Buttons = MessageBoxButtons.YesNo;
                        args.Message = string.Format("Start another zscan?");

                        NanoInputResponse response = m_Helper.WaitForResponse(args);
                        if (response == NanoInputResponse.Yes)
                        {
                            // Shifts the same coordinate object, so each retry moves one further
                            // DeltaPosition step from the last attempt.
                            zPosition.Add(deltaPos);
                            continue;
                        }
                        return NanoReturnState.Cancel;
                    }
                    m_Error = zScanner.Error;
                    return result;
                }
                if (m_Workflow.ScannerConfig.Settings.SimulateHW == SettingsKey.SimulationMode.Yes)
                {
                    Post("Simulating offsets (from simulated images)...");
                    offsetResults = m_Math.ComputeFakeOffset(zScanner.ChannelResults);
                }
                else
                {
                    Post("Computing offsets...");
                    offsetResults = m_Math.ComputeOffset(zScanner.ChannelResults);
                    if (offsetResults == null)
                    {
                        m_Error = m_Math.Error;
                        return NanoReturnState.Failure;
                    }
                }
                // Records the position actually scanned, including any DeltaPosition shifts made
                // by retries.
                offsetResults.InitPos = zPosition;

                Post(GetPeakSummary(offsetResults));
                Post(GetOffsetSummary(offsetResults));
                if (!offsetResults.ValidBounds)
                {
                    Post("Warning: peak parameters outside conservative bounds");
                }
                // Any nonzero value prompts. No moves to a new XY and scans again; Cancel or any
                // other answer aborts the measurement.
                if (m_Options.Config.PromptAcceptZScan != 0)
                {
                    InputRequestedEventArgs args = new InputRequestedEventArgs();
                    args.Buttons = MessageBoxButtons.YesNoCancel;
                    args.Message = string.Format("Accept ZScan for current position?");
                    NanoInputResponse response = m_Helper.WaitForResponse(args);
                    if (response != NanoInputResponse.Yes)
                    {
                        if (response == NanoInputResponse.No)
                        {
                            zPosition.Add(deltaPos);
                            continue; // pick another xy
                        }
                        return NanoReturnState.Cancel;

                    }
                }
                break;

            } //while(true)
            // Cancelling here returns before the result is stored or logged.
            if (m_Helper.WaitForDoor() == NanoReturnState.Cancel)
            {
                return NanoReturnState.Cancel;
            }
            offsetsList.Add(offsetResults);

            string sLine = string.Format("{0},", zPosIndex) + offsetResults.GetLogLine();
            LogResults(sLine);

            // Seeds the next position's scan with this position's Blue peak.
            m_SeedZ = offsetResults.PeakZ.Blue;

            return NanoReturnState.Success;
        }
        /// <summary>
        /// Main entry point. It sets up the logs, seeds Z from the first position and collects data
        /// for each position in use. It stops on any non-success result or pending cancellation.
        /// Otherwise it averages the per-position offsets, logs them and, after a prompt, writes
        /// them to the core config. An empty position list throws on Positions[0], and the
        /// exception is reported as Exception.
        /// </summary>
        public NanoReturnState DoMeasureOffsets(NanoWorkflow options)
        {
            m_Workflow = options;
            m_Options = options.OffsetsOptions;
            // Saved so the finally block can undo the small-range override, whether the method
            // returns early or throws.
            double zRangeFull = m_Options.Config.FocusSettingsOEM.ZRange;

            try
            {
                Apply(options);

                CreateLog("Peaks");
                LogResults("Iteration," + NanoOffsetResults.GetLogLineHeader());
                m_Math.SetLog(m_WorkflowFolder, DateTimeStamp, "Fit");

                m_Options.ClearResults();

                List<NanoOffsetResults> offsetsList = new List<NanoOffsetResults>();

                m_SeedZ = m_Options.Config.Positions[0].Z;

                int numPos = m_Options.Config.Positions.Count;
                if (numPos > m_Options.Config.PositionsToUse && m_Options.Config.PositionsToUse > 0)
                {
                    numPos = m_Options.Config.PositionsToUse;
                }

                // iterations
                for (int i = 0; i < numPos; i++)
                {
                    // The small range is set once and stays in effect for all later positions
                    // until the finally block restores it.
                    if (i == 1) // second...
                    {
                        m_Options.Config.FocusSettingsOEM.ZRange = m_Options.Config.FocusZRangeSmall;
                    }

                    NanoReturnState result = CollectData(offsetsList, i);
                    if (result != NanoReturnState.Success)
                    {
                        return result;
                    }
                    if (Poster.CancellationPending)
                    {
                        return NanoReturnState.Cancel;
                    }
                }

                Post(string.Format("Computing {0} workflow results...", m_Type));

                NanoOffsetResults offsetResultsAvg = m_Math.ComputeOffsetAverage(offsetsList);
                if (offsetResultsAvg == null)
                {
                    m_Error = string.Format("Failed to compute {0} workflow results: {1}", m_Type, m_Math.Error);
                    return NanoReturnState.Failure;
                }
                m_Options.ResultsOffsetAverage = offsetResultsAvg;

                LogFinalOffsets(offsetResultsAvg);
                Post(GetOffsetSummary(offsetResultsAvg));

                // Only the value 1 prompts here, unlike PromptAcceptZScan, where any nonzero value
                // prompts.
                if (m_Options.Config.PromptUpdateConfig == 1)
                {
                    InputRequestedEventArgs args = new InputRequestedEventArgs();
                    args.Buttons = MessageBoxButtons.YesNo;
                    args.Message = "Update Z-offsets in configuration?";
                    args.Details = offsetResultsAvg.Offset.GetCSV("", "0.00");

                    NanoInputResponse response = m_Helper.WaitForResponse(args);
                    if (response == NanoInputResponse.Yes)
                    {
                        Post("Updating Z-offsets in Core config...");
                        if (!UpdateCoreFOVConfig(offsetResultsAvg))
                        {
                            m_Error = string.Format("Failed to update Z-offsets in Core config: {0}", m_Error);
                            return NanoReturnState.Failure;
                        }
                    }
                }

            }
            catch (Exception x)
            {
                LogDoException(x, options.Status);
                return NanoReturnState.Exception;
            }
            finally
            {
                m_Options.Config.FocusSettingsOEM.ZRange = zRangeFull;
                CloseLog();
            }
            return NanoReturnState.Success;
        }

        /// util ------------------
        private string GetOffsetSummary(NanoOffsetResults resN)
        {
            // Shows the four offsets with two decimals.
            string sLine = string.Format("Offsets: {0}",
                    resN.Offset.GetCSV("", "0.00"));

            return sLine;
        }
        private string GetPeakSummary(NanoOffsetResults resN)
        {
            // Reports single values averaged across the four channels, not per-channel values.
            string sLine = string.Format("Peak: " +
                    "Z={0:0.00}, Sigma={1:0.000}, Res2={2:0.000}",
                    resN.PeakZ.Average(),
                    resN.Sigma.Average(),
                    resN.Res2.Average());

            return sLine;
        }
        private void LogFinalOffsets(NanoOffsetResults avgRes)
        {
            // The Avg row uses the same columns as the per-position rows. After a blank line come
            // a row of channel labels and an AverageOffset row in the same index order.
            LogResults("Avg," + avgRes.GetLogLine());
            LogResults("");

            // ordered labels as input to core config
            string lineLabels = "Channel,";
            for (int i = 0; i < 4; i++)
            {
                lineLabels += string.Format("{0},", (ChannelColor)i);
            }
            LogResults(lineLabels);

            // output offsets
            string sLine = "AverageOffset," + avgRes.Offset.GetBareCSV("0.00");
            LogResults(sLine);
        }
        private bool UpdateCoreFOVConfig(NanoOffsetResults offsetResults)
        {
            NanoScannerConfigFile configFile = null;
            try
            {
                // Rounds each offset to two decimals (0.246 becomes 0.25) and writes it into both
                // the config file's FOV channel and the workflow's in-memory config at the same
                // index. The file is then saved. The in-memory values are changed before the
                // write, so they stay changed if the write fails.
                configFile = NanoScannerConfigFile.NewInstance;
                FovKey fovKeys = configFile.ScannerConfig.Fov;
                NanoChannelValues newOffsets = offsetResults.Offset;
                for (int i = 0; i < newOffsets.Count; i++)
                {
                    // round to 2 decimal places...
                    double round2 = Math.Round(newOffsets[i], 2);

                    Post(string.Format("Changing Z-offset {0} from {1:0.00} to {2:0.00}",
                        fovKeys.Channels[i].Color, fovKeys.Channels[i].ZOffset, round2));
                    fovKeys.Channels[i].ZOffset = round2;

                    // update local copy of workflow
                    m_Workflow.ScannerConfig.Fov.Channels[i].ZOffset = round2;
                }
                if (!configFile.WriteConfigFile())
                {
                    m_Error = configFile.Error;
                    return false;
                }
            }
            catch (Exception x)
            {
                // Prefers the config file's own error once an instance exists; otherwise uses the
                // exception message.
                m_Error = (configFile != null) ? configFile.Error : x.Message;
                return false;
            }
            return true;
        }

        /// members ------------------
        private NanoOffsetsOptions m_Options;
        private NanoWorkflow m_Workflow;
        private NanoOffsetsMath m_Math;
        /// <summary>
        /// Holds the focus Z that the next position's scan starts from, taken from the last
        /// accepted Blue peak.
        /// </summary>
        private double m_SeedZ;
    }
}
