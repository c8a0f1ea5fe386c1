using TalviTo.IO;

namespace TalviTo.NanoCore
{
    /// <summary>
    /// Class representing fiducial calibration parameters.
    /// </summary>
    public class NanoFidCalParams
    {
        // Maximum fiducial intensity as exposure time, one for each channel.
        private NanoChannelValues m_FidIntExp;

        // Maximum allowed fiducial intensity, one for each channel.
        private NanoChannelValues m_FidIntMax;

        // Minimum required fiducial intensity, one for each channel.
        private NanoChannelValues m_FidIntMin;

        // 16-bit electrons per ADU.
        private double m_ElecPerADU;

        // Expsoure time metric, either 0 (uninitialized), 1 (num electrons), or 2 (msec).
        private int m_FidIntExpMetric;

        /// <summary>
        /// Constructor.
        /// </summary>
        public NanoFidCalParams()
        {
            // Each channel set starts as a new empty object, so a fresh instance shares nothing
            // with other instances.
            m_FidIntExp = new NanoChannelValues();
            m_FidIntMax = new NanoChannelValues();
            m_FidIntMin = new NanoChannelValues();
            m_ElecPerADU = 0.0;
            // The metric starts at 1 (electrons), not at 0 (uninitialized).
            m_FidIntExpMetric = 1;
        }

        /// <summary>
        /// Copy constructor.
        /// </summary>
        /// <param name="fcParams">Fiducial calibration parameters to copy.</param>
        public NanoFidCalParams(NanoFidCalParams fcParams)
        {
            // Builds new NanoChannelValues objects instead of sharing the source's references.
            m_FidIntExp = new NanoChannelValues(fcParams.m_FidIntExp);
            m_FidIntMax = new NanoChannelValues(fcParams.m_FidIntMax);
            m_FidIntMin = new NanoChannelValues(fcParams.m_FidIntMin);
            m_ElecPerADU = fcParams.m_ElecPerADU;
            m_FidIntExpMetric = fcParams.m_FidIntExpMetric;
        }

        /// <summary>
        /// Maximum fiducial intensities as exposure times.
        /// </summary>
        public NanoChannelValues FidIntExp
        {
            // Stores the given reference as it is. Later changes through the caller's object show
            // up here, and null is accepted.
            set { m_FidIntExp = value; }
            get { return m_FidIntExp; }
        }

        /// <summary>
        /// Maximum allowed fiducial intensities.
        /// </summary>
        public NanoChannelValues FidIntMax
        {
            set { m_FidIntMax = value; }
            get { return m_FidIntMax; }
        }

        /// <summary>
        /// Minimum required fiducial intensities.
        /// </summary>
        public NanoChannelValues FidIntMin
        {
            set { m_FidIntMin = value; }
            get { return m_FidIntMin; }
        }

        /// <summary>
        /// 16-bit electrons per ADU.
        /// </summary>
        public double ElecPerADU
        {
            set { m_ElecPerADU = value; }
            get { return m_ElecPerADU; }
        }

        /// <summary>
        /// Expsoure time metric, either 0 (uninitialized), 1 (num electrons), or 2 (msec).
        /// </summary>
        public int FidIntExpMetric
        {
            set { m_FidIntExpMetric = value; }
            get { return m_FidIntExpMetric; }
        }

     }
}
