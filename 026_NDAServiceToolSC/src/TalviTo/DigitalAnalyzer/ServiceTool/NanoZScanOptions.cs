using TalviTo.DigitalAnalyzer.SC2;
using TalviTo.IO;
using TalviTo.IO.Constants;
using TalviTo.IO.ConfigSC;
using TalviTo.AnalyzerLib;
using System.Xml.Serialization;
using LightEngine = TalviTo.AnalyzerLib.LightEngine;


namespace TalviTo.DigitalAnalyzer.ServiceTool {

    /// <summary>
    /// One channel entry of a multi-channel z-scan. The defaults are blue, zero exposure, order 0
    /// and no z offset, so each field must be set before use.
    /// </summary>
    public class ZChannel : IFovChannel {

        public ZChannel() {
            Color = ChannelColor.BLUE;
            ExpTime = 0;
            Order = 0;
            ZOffset = 0.0;
        }

        public ChannelColor Color { get; set; }
        public int ExpTime { get; set; }
        public int Order { get; set; }
        public double ZOffset { get; set; }
    }

    /// <summary>
    /// Options for a z-scan that captures exactly one channel. ChannelCount and SingleChannel are
    /// fixed and marked XmlIgnore, so they are never written to or read from XML.
    /// </summary>
    public class NanoZScanOptionsSingle : INanoZScanConfigSingle, INanoZScanConfigBase {
        private ChannelColor m_SingleColor;
        private int m_SingleExpIntensity;
        private int m_SingleExpTime;
        private bool m_SingleMismatch;
        private NANO_EMISSION_FILTER m_SingleMismatchEM;
        private NANO_LED_COLOR m_SingleMismatchLED;
        //
        //    PROTECTED MEMBERS
        //
        protected NanoCoordinate m_InitialPosition;
        protected AcquireSet m_FocusSettingsBasic;
        protected FocusSetImpl.OEM m_FocusSettingsOEM;
        protected int m_Binning;
        protected int m_ZPlaneCount;
        protected double m_ZPlaneDelta;
        protected bool m_FocusEnabled;

        public NanoZScanOptionsSingle() {
            m_InitialPosition = new NanoCoordinate();
            // Binning defaults to 1. The plane count, plane delta and exposure values stay 0 until
            // they are set.
            m_Binning = 1;
            m_FocusSettingsBasic = new AcquireSet();
            // The OEM focus settings are built from the basic set, so the basic set has to be
            // created first.
            m_FocusSettingsOEM = new FocusSetImpl.OEM(m_FocusSettingsBasic);
        }

        //
        //    XML ACCESS
        //

        [XmlIgnore]
        public int ChannelCount {
            get { return 1; }// 1 - YES
        }

        public int Binning {
            get { return m_Binning; }
            set { m_Binning = value; }
        }

        public NanoCoordinate InitialPosition {
            get { return m_InitialPosition; }
            set { m_InitialPosition = value; }
        }

        //
        //    FOCUS SETTINGS
        //

        public bool FocusEnabled {
            get { return m_FocusEnabled; }
            set { m_FocusEnabled = value; }
        }

        public AcquireSet FocusSettingsBasic {
            get { return m_FocusSettingsBasic; }
            set { m_FocusSettingsBasic = value; }
        }

        public FocusSetImpl.OEM FocusSettingsOEM {
            get { return m_FocusSettingsOEM; }
            set { m_FocusSettingsOEM = value; }
        }

        //
        //    SINGLE
        //

        [XmlIgnore]
        public bool SingleChannel {
            get { return true; }// YES - always single
        }

        public ChannelColor SingleColor {
            get { return m_SingleColor; }
            set { m_SingleColor = value; }
        }

        public int SingleExpIntensity {
            get { return m_SingleExpIntensity; }
            set { m_SingleExpIntensity = value; }
        }

        public int SingleExpTime {
            get { return m_SingleExpTime; }
            set { m_SingleExpTime = value; }
        }

        public bool SingleMismatch {
            get { return m_SingleMismatch; }
            set { m_SingleMismatch = value; }
        }

        public NANO_EMISSION_FILTER SingleMismatchEM {
            get { return m_SingleMismatchEM; }
            set { m_SingleMismatchEM = value; }
        }

        public NANO_LED_COLOR SingleMismatchLED {
            get { return m_SingleMismatchLED; }
            set { m_SingleMismatchLED = value; }
        }

        //
        //    Z PLANE RELATED
        //
        public int ZPlaneCount {
            get { return m_ZPlaneCount; }
            set { m_ZPlaneCount = value; }
        }

        public double ZPlaneDelta {
            get { return m_ZPlaneDelta; }
            set { m_ZPlaneDelta = value; }
        }
        //
        //    USER METHODS
        //
        public AcquireParams GetAcquireParamsOEM(ObdavoParamsConverter converter) {

            //
            // There is an attempt to pick one of the combinations from the set (E_ex, E_led, E_em) = {
            //         ("Blue", "Blue", "Green"),
            //         ("Green", "Green", "Red"),
            //         ("Red", "Red", "Red1"),
            //         ("Yellow", "Green", "Red1"), }
            // corresponding to (mCh1FITC, mCh2Cy3, mCh3Cy5, mCh4Cy55). It is possible that there exists TWO
            // filters ("Red" and "Red1") that are available for the same fluorophor that is being excited
            // by "Green" light source. The "Yellow" combination is not used in the NanoScan but we did
            // set "Yellow" explicitly while trying not to use "Red" filter for "Yellow" color dye eventhough
            // the "Red" filter has the widest coverage. Instead, we intended to use
            // "Red1" filter due to availability in the late version of emission filter firmware. Of course,
            // the same firmware should contain "Green" filter for "Yellow" color dye.
            //
            ChannelParams channelParams = new ChannelParams();
            // With a mismatch, the emission filter and LED come straight from the user settings
            // and excitation is left INVALID. Otherwise all three are derived from the one channel
            // colour.
            if (this.SingleMismatch) {
                channelParams.emissionColor = ObdavoParamsConverter.ToEM(SingleMismatchEM);
                channelParams.excitationColor = LightEngine.EXCITATION_FILTER_COLOR.INVALID;     // Underfined by us
                channelParams.ledColor = ObdavoParamsConverter.ToLED(SingleMismatchLED);
            }
            else {
                ChannelColor channelColor = this.SingleColor;
                channelParams.emissionColor = ObdavoParamsConverter.ToEM(channelColor);
                channelParams.excitationColor = ObdavoParamsConverter.ToEX(channelColor);
                channelParams.ledColor = ObdavoParamsConverter.ToLED(channelColor);
            }

            channelParams.exposureTime = this.SingleExpTime;
            // The cast keeps only the low 8 bits, so 0..255 passes through unchanged and 300
            // becomes 44.
            channelParams.ledIntensity = (byte)this.SingleExpIntensity;
            // A single channel is acquired at the plane position itself, with no per-channel
            // offset.
            channelParams.zOffset = 0.0;

            AcquireParams acqParam = new AcquireParams();
            acqParam.channelParams.Add(channelParams);

            return acqParam;
        }

        /// <summary>
        /// Builds the focus parameters. Bin size and exposure come from the basic set, z delta and
        /// range from the OEM set, and the colour or intensity from one of the two paths below.
        /// </summary>
        public FocusSetObdavo GetFocusParamsOEM() {
            var focusParams = new FocusSetObdavo();

            //
            //    BASIC
            //
            focusParams.BinSize = FocusSettingsBasic.BinSize;
            focusParams.ExpTime = FocusSettingsBasic.ExpTime;

            //
            //    EXT OEM
            //
            focusParams.ZDelta = FocusSettingsOEM.ZDelta;
            focusParams.ZRange = FocusSettingsOEM.ZRange;

            //
            //    NON MATCHING COLOR (EM/EX)
            //
            if (this.SingleMismatch) {
                focusParams.EM = SingleMismatchEM;
                focusParams.EX = NANO_EXCITATION_FILTER.INVALID; //UNDEFINED SETTING HERE - LOOK FOR INHERITED SETTING
                // Only the mismatch path uses the user exposure intensity.
                focusParams.Intensity = SingleExpIntensity;
                focusParams.LED = SingleMismatchLED;
            }
            else {
                //
                //  MATCHING EM/EX
                //
                focusParams.EM = NanoChannelParams.ToEM(FocusSettingsBasic.Color);
                focusParams.EX = NanoChannelParams.ToEX(FocusSettingsBasic.Color);
                focusParams.Intensity = 255;
                focusParams.LED = NanoChannelParams.ToLED(FocusSettingsBasic.Color);
            }
            return focusParams;
        }
    }
}
