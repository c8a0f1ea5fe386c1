/*
 * Holds single-channel z-scan settings for the steel-tool workflow. These are either one color or
 * an explicit emission-filter and LED pair, plus exposure time and intensity, a start position,
 * the plane count and spacing, and an offset from the tool to the card. Both parameter builders
 * branch on SingleMismatch. When it is set, the explicit filter and LED are used with a blank
 * excitation filter; otherwise the light path follows a color. The focus settings and focus flag
 * are excluded from XML, so a deserialized instance keeps the values the constructor gave them.
 */
using System.Windows.Forms;
using TalviTo.DigitalAnalyzer.SC2;
using TalviTo.DigitalAnalyzer.ServiceTool.Constants;
using TalviTo.IO;
using TalviTo.IO.Constants;
using TalviTo.IO.ConfigSC;

namespace TalviTo.DigitalAnalyzer.ServiceTool
{
    public class NanoZScanOptionsSteel: INanoZScanConfigSingle
    {
        ChannelColor m_SingleColor;
        int m_SingleExpIntensity;
        int m_SingleExpTime;
        bool m_SingleMismatch;
        NANO_EMISSION_FILTER m_SingleMismatchEM;
        NANO_LED_COLOR m_SingleMismatchLED;
        protected NanoCoordinate m_InitialPosition;
        protected AcquireSet m_FocusSettingsBasic;
        protected FocusSetImpl.OEM m_FocusSettingsOEM;
        protected int m_Binning;
        /// <summary>
        /// Added by NanoZScanSteelLogic to the best Z it finds, giving the posted card height; it
        /// is 0 unless set.
        /// </summary>
        double m_ZOffsetToCard;
        protected int m_ZPlaneCount;
        protected double m_ZPlaneDelta;
        protected bool m_FocusEnabled;
        public NanoZScanOptionsSteel()
        {
            // Same defaults as the multi-channel options except there is no channel array, since
            // ChannelCount is fixed at 1.
            m_InitialPosition = new NanoCoordinate();
            m_Binning = 1;
            m_FocusSettingsBasic = new AcquireSet();
            // Built from the basic set created just above, so these two lines must stay in this
            // order.
            m_FocusSettingsOEM = new FocusSetImpl.OEM(m_FocusSettingsBasic);
        }
        [System.Xml.Serialization.XmlIgnore]
        public int ChannelCount
        {
            get
            {
                // Fixed at 1, because these options describe exactly one channel.
                return 1;
            }
        }
        #region INanoZScanOptions Members

        public int Binning
        {
            get
            {
                return m_Binning;
            }
            set
            {
                m_Binning = value;
            }
        }
        public NanoCoordinate InitialPosition
        {
            get
            {
                return m_InitialPosition;
            }
            set
            {
                m_InitialPosition = value;
            }
        }
        /// <summary>
        /// Ignored by XML serialization, as are the two focus settings below, so a loaded
        /// configuration keeps the constructor values for all three.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public bool FocusEnabled
        {
            get
            {
                return m_FocusEnabled;
            }
            set
            {
                m_FocusEnabled = value;
            }
        }
        [System.Xml.Serialization.XmlIgnore]
        public AcquireSet FocusSettingsBasic
        {
            get
            {
                return m_FocusSettingsBasic;
            }
            set
            {
                m_FocusSettingsBasic = value;
            }
        }
        [System.Xml.Serialization.XmlIgnore]
        public FocusSetImpl.OEM FocusSettingsOEM
        {
            get
            {
                return m_FocusSettingsOEM;
            }
            set
            {
                m_FocusSettingsOEM = value;
            }
        }
        [System.Xml.Serialization.XmlIgnore]
        public bool SingleChannel
        {
            get
            {
                // Always true, which tells callers to use the single-channel members rather than a
                // channel array.
                return true;
            }
        }
        public ChannelColor SingleColor
        {
            get
            {
                return m_SingleColor;
            }
            set
            {
                m_SingleColor = value;
            }
        }
        /// <summary>
        /// The acquisition builder narrows this to a byte, while the focus builder passes it
        /// through as an int, so it should stay within 0 to 255.
        /// </summary>
        public int SingleExpIntensity
        {
            get
            {
                return m_SingleExpIntensity;
            }
            set
            {
                m_SingleExpIntensity = value;
            }
        }
        public int SingleExpTime
        {
            get
            {
                return m_SingleExpTime;
            }
            set
            {
                m_SingleExpTime = value;
            }
        }
        /// <summary>
        /// When true, SingleMismatchEM and SingleMismatchLED replace SingleColor in both parameter
        /// builders, and the excitation filter is set to blank.
        /// </summary>
        public bool SingleMismatch
        {
            get
            {
                return m_SingleMismatch;
            }
            set
            {
                m_SingleMismatch = value;
            }
        }
        public NANO_EMISSION_FILTER SingleMismatchEM
        {
            get
            {
                return m_SingleMismatchEM;
            }
            set
            {
                m_SingleMismatchEM = value;
            }
        }
        public NANO_LED_COLOR SingleMismatchLED
        {
            get
            {
                return m_SingleMismatchLED;
            }
            set
            {
                m_SingleMismatchLED = value;
            }
        }
        /// <summary>
        /// Serialized with the options; the steel workflow adds it to the best Z and posts the sum
        /// in um.
        /// </summary>
        public double ZOffsetToCard
        {
            get
            {
                return m_ZOffsetToCard;
            }
            set
            {
                m_ZOffsetToCard = value;
            }
        }
        public int ZPlaneCount
        {
            get
            {
                return m_ZPlaneCount;
            }
            set
            {
                m_ZPlaneCount = value;
            }
        }

        public double ZPlaneDelta
        {
            get
            {
                return m_ZPlaneDelta;
            }
            set
            {
                m_ZPlaneDelta = value;
            }
        }

        #endregion
        public TalviTo.AnalyzerLib.AcquireParams GetAcquireParamsOEM(ObdavoParamsConverter converter)
        {
            // A fresh ChannelParams is built, and it becomes the only channel in the result.
            TalviTo.AnalyzerLib.ChannelParams single = new TalviTo.AnalyzerLib.ChannelParams();
            if (SingleMismatch)
            {
                // Mismatch branch: the explicit emission filter and LED are used with a blank
                // excitation filter, and SingleColor is ignored.
                single.emissionColor = ObdavoParamsConverter.ToEM(SingleMismatchEM);
                single.excitationColor = TalviTo.AnalyzerLib.LightEngine.EXCITATION_FILTER_COLOR.BLANK;
                single.ledColor = ObdavoParamsConverter.ToLED(SingleMismatchLED);
            }
            else
            {
                ChannelColor channel = SingleColor;
                // Otherwise the one color sets emission, excitation and LED together.
                single.emissionColor = ObdavoParamsConverter.ToEM(channel);
                single.excitationColor = ObdavoParamsConverter.ToEX(channel);
                single.ledColor = ObdavoParamsConverter.ToLED(channel);
            }
            single.exposureTime = SingleExpTime;
            // In the default unchecked context, values above 255 wrap; for example, 300 becomes
            // 44.
            single.ledIntensity = (byte)SingleExpIntensity;
            single.zOffset = 0;
            // The collection initializer calls Add on the channelParams list that AcquireParams
            // already holds, so the constructor of AcquireParams must create that list.
            return new TalviTo.AnalyzerLib.AcquireParams() { channelParams = { single } };
        }
        public FocusSetObdavo GetFocusParamsOEM()
        {
            FocusSetObdavo focusSet = new FocusSetObdavo();
            // Bin size, exposure time, z delta and z range come from the focus settings in both
            // branches; only the light path and intensity differ.
            focusSet.BinSize = FocusSettingsBasic.BinSize;
            focusSet.ExpTime = FocusSettingsBasic.ExpTime;
            focusSet.ZDelta = FocusSettingsOEM.ZDelta;
            focusSet.ZRange = FocusSettingsOEM.ZRange;
            if (SingleMismatch)
            {
                // Mismatch branch: explicit emission filter and LED with a blank excitation
                // filter, and the intensity taken uncast from SingleExpIntensity.
                focusSet.EM = SingleMismatchEM;
                focusSet.EX = NANO_EXCITATION_FILTER.BLANK;
                focusSet.Intensity = SingleExpIntensity;
                focusSet.LED = SingleMismatchLED;
            }
            else
            {
                // This branch uses FocusSettingsBasic.Color rather than SingleColor, so focusing
                // and acquisition can use different colors.
                focusSet.EM = NanoChannelParams.ToEM(FocusSettingsBasic.Color);
                focusSet.EX = NanoChannelParams.ToEX(FocusSettingsBasic.Color);
                // Intensity is fixed at 255 in the color branch.
                focusSet.Intensity = 255;
                focusSet.LED = NanoChannelParams.ToLED(FocusSettingsBasic.Color);
            }
            return focusSet;
        }
    }
}
