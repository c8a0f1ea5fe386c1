/*
 * Configures a multi-channel z-scan for filter settling. NanoFilterSettlingConfig holds four
 * ZChannelFS channel settings, the binning, the z-plane count and the focus settings, and converts
 * them to OEM acquisition and focus parameters. Members marked XmlIgnore are left out of XML
 * serialization, so after loading they keep the values the constructor set.
 */
using System.Xml.Serialization;
using TalviTo.IO;
using TalviTo.IO.ConfigSC;
using static TalviTo.IO.ConfigSC.FocusSetImpl;
using TalviTo.AnalyzerLib;
using TalviTo.DigitalAnalyzer.SC2;
using ChannelColor = TalviTo.IO.Constants.ChannelColor;

namespace TalviTo.DigitalAnalyzer.ServiceTool
{
    /// <summary>
    /// Per-channel settings. Color, exposure time and order are serialized; ZOffset is not.
    /// </summary>
    public class ZChannelFS : IFovChannel
    {
        public ChannelColor Color
        {
            get;
            set;
        }

        public int ExpTime
        {
            get;
            set;
        }

        public int Order
        {
            get;
            set;
        }

        [XmlIgnore]
        public double ZOffset
        {
            get;
            set;
        }

        public ZChannelFS()
        {
            Color = ChannelColor.BLUE;
            ExpTime = 0;
            Order = 0;
            ZOffset = 0;
        }
    }

    public class NanoFilterSettlingConfig : INanoZScanConfigMulti
    {
        /// <summary>
        /// Channel settings; the whole array can be replaced through Channels.
        /// </summary>
        protected ZChannelFS[] m_Channels;

        protected NanoCoordinate m_InitialPosition;

        protected AcquireSet m_FocusSettingsBasic;

        protected OEM m_FocusSettingsOEM;

        protected int m_Binning;

        protected int m_ZPlaneCount;

        protected double m_ZPlaneDelta;

        protected bool m_FocusEnabled;

        public NanoFilterSettlingConfig()
        {
            InitZScan();
        }

        /// <summary>
        /// Sets the defaults: binning 2, 40 z planes with a plane delta of 0, focus enabled, and
        /// four channels. Blue and green use exposure 200, orange and red 400. The Order values
        /// (blue 0, orange 1, green 2, red 3) differ from the array positions, so Order and array
        /// index are not the same.
        /// </summary>
        private void InitZScan()
        {
            m_Channels = new ZChannelFS[4];
            m_InitialPosition = new NanoCoordinate();
            m_FocusSettingsBasic = new AcquireSet();
            // The OEM focus settings are built from the basic settings object created just above.
            // Assigning FocusSettingsBasic later through its setter does not rebuild them.
            m_FocusSettingsOEM = new OEM(m_FocusSettingsBasic);

            m_Binning = 2;

            m_Channels[0] = new ZChannelFS();
            m_Channels[0].Color = ChannelColor.BLUE;
            m_Channels[0].ExpTime = 200;
            m_Channels[0].Order = 0;
            m_Channels[0].ZOffset = 0;

            m_Channels[1] = new ZChannelFS();
            m_Channels[1].Color = ChannelColor.GREEN;
            m_Channels[1].ExpTime = 200;
            m_Channels[1].Order = 2;
            m_Channels[1].ZOffset = 0;

            m_Channels[2] = new ZChannelFS();
            m_Channels[2].Color = ChannelColor.ORANGE;
            m_Channels[2].ExpTime = 400;
            m_Channels[2].Order = 1;
            m_Channels[2].ZOffset = 0;

            m_Channels[3] = new ZChannelFS();
            m_Channels[3].Color = ChannelColor.RED;
            m_Channels[3].ExpTime = 400;
            m_Channels[3].Order = 3;
            m_Channels[3].ZOffset = 0;

            m_FocusEnabled = true;

            // Focus defaults: z step 0.2 over a range of 20.0, blue light at bin size 4 and
            // exposure 50.
            m_FocusSettingsOEM.ZDelta = 0.2;
            m_FocusSettingsOEM.ZRange = 20.0;


            m_FocusSettingsBasic.BinSize = 4;
            m_FocusSettingsBasic.Color = ChannelColor.BLUE;
            m_FocusSettingsBasic.ExpTime = 50;

            m_ZPlaneCount = 40;
            m_ZPlaneDelta = 0;
        }

        #region INanoZScanConfigMulti Members

        /// <summary>
        /// Follows the current Channels array, so assigning a different array through the setter
        /// changes the count.
        /// </summary>
        [XmlIgnore]
        public int ChannelCount
        {
            get
            {
                return m_Channels.Length;
            }
        }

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

        public ZChannelFS[] Channels
        {
            get
            {
                return m_Channels;
            }

            set
            {
                m_Channels = value;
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

        public OEM FocusSettingsOEM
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

        /// <summary>
        /// Always false, since this configuration scans several channels.
        /// </summary>
        [XmlIgnore]
        public bool SingleChannel
        {
            get
            {
                return false;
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

        [XmlIgnore]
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


        public void Clear()
        {
        }

        /// <summary>
        /// Passes the whole channel array to the converter and returns what the converter produces.
        /// </summary>
        public AcquireParams GetAcquireParamsOEM(ObdavoParamsConverter converter)
        {
            return converter.GetAcquire(Channels);
        }

        /// <summary>
        /// Combines the basic focus color, bin size and exposure with the OEM z step and range. EM,
        /// EX and LED are all derived from the single focus color. With the defaults this gives
        /// blue, bin 4, exposure 50, ZDelta 0.2 and ZRange 20.0.
        /// </summary>
        public FocusSetObdavo GetFocusParamsOEM()
        {
            return new FocusSetObdavo()
            {
                EM = NanoChannelParams.ToEM(FocusSettingsBasic.Color),
                EX = NanoChannelParams.ToEX(FocusSettingsBasic.Color),
                LED = NanoChannelParams.ToLED(FocusSettingsBasic.Color),
                BinSize = FocusSettingsBasic.BinSize,
                ExpTime = FocusSettingsBasic.ExpTime,
                ZDelta = FocusSettingsOEM.ZDelta,
                ZRange = FocusSettingsOEM.ZRange
            };
        }

        /// <summary>
        /// Indexes the channel array directly; an index outside 0 to ChannelCount-1 throws
        /// IndexOutOfRangeException.
        /// </summary>
        public IFovChannel GetChannel(int chnIndex)
        {
            return m_Channels[chnIndex];
        }

    }
}
