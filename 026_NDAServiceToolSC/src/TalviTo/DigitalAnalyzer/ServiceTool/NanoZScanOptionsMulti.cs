/*
 * Holds multi-channel z-scan settings: a four-slot channel array, a start position, binning, focus
 * settings, and the plane count and spacing. Acquisition parameters are built by handing the whole
 * channel array to the converter. Focus parameters are built from the basic focus color, exposure
 * and bin size, plus the OEM z delta and range. Unlike the single-channel option classes, this
 * class leaves its focus settings visible to XML serialization.
 */
using System.Windows.Forms;
using TalviTo.DigitalAnalyzer.SC2;
using TalviTo.DigitalAnalyzer.ServiceTool.Constants;
using TalviTo.IO;
using TalviTo.IO.ConfigSC;

namespace TalviTo.DigitalAnalyzer.ServiceTool
{
    public class NanoZScanOptionsMulti: INanoZScanConfigMulti
    {
        protected ZChannel[] m_Channels;
        protected NanoCoordinate m_InitialPosition;
        protected AcquireSet m_FocusSettingsBasic;
        protected FocusSetImpl.OEM m_FocusSettingsOEM;
        protected int m_Binning;
        protected int m_ZPlaneCount;
        protected double m_ZPlaneDelta;
        protected bool m_FocusEnabled;
        public NanoZScanOptionsMulti()
        {
            // The four slots start out null. ChannelCount reports 4 whether or not any slot is
            // filled, and GetChannel returns null for a slot that was never filled.
            m_Channels = new ZChannel[4];
            m_InitialPosition = new NanoCoordinate();
            // Binning starts at 1, while plane count, plane delta and the focus flag stay at 0, 0
            // and false until they are set.
            m_Binning = 1;
            m_FocusSettingsBasic = new AcquireSet();
            // The OEM focus set is built from the basic set created on the line above, so the
            // basic set must exist first.
            m_FocusSettingsOEM = new FocusSetImpl.OEM(m_FocusSettingsBasic);
        }
        [System.Xml.Serialization.XmlIgnore]
        public int ChannelCount
        {
            get
            {
                // Follows the current array, so assigning a different array through Channels
                // changes this count, and a null array makes this getter throw.
                return m_Channels.Length;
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
        public ZChannel[] Channels
        {
            get
            {
                return m_Channels;
            }
            set
            {
                // Accepts an array of any length and replaces the four-slot default.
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
                // Always false, which marks this as the multi-channel configuration.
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
            // Passes the full array, null slots included, to the converter.
            return converter.GetAcquire(Channels);
        }
        public FocusSetObdavo GetFocusParamsOEM()
        {
            // Excitation, emission and LED all come from the single basic focus color. Unlike the
            // single-channel classes, this builder does not assign Intensity.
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
        public IFovChannel GetChannel(int chnIndex)
        {
            // chnIndex must lie between 0 and ChannelCount - 1; outside that range the array
            // access throws IndexOutOfRangeException.
            return m_Channels[chnIndex];
        }
    }
}
