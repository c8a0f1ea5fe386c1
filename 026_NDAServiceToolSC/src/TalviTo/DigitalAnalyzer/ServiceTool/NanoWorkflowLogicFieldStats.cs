/*
 * Holds the XML configuration root and gathers per-field fiducial statistics across lanes.
 * NanoConfigRoot serializes only nCounter, which pairs scanner and workflow configuration; its two
 * file objects are marked XmlIgnore. NanoMTXCollector takes one lane at a time through AddData,
 * which counts registration and focus-quality failures. For fields that qualify, it sums
 * per-channel fiducial intensity and EPMS into FovFidDataAvg. AverageData then turns those sums
 * into means, and Clear resets counts and sums for the next run.
 */
using System.Windows;
using TalviTo.IO;
using TalviTo.IO.Constants;
using TalviTo.DigitalAnalyzer.SC2;

namespace TalviTo.DigitalAnalyzer.ServiceTool
{
    public class NanoConfigRoot
    {
        [System.Xml.Serialization.XmlIgnore]
        public NanoScannerConfigFile ScannerConfigFile;
        [System.Xml.Serialization.XmlIgnore]
        public NanoWorkflowConfigFile WorkflowConfigFile;
        public NanoNCounterConfig nCounter;

        public NanoConfigRoot()
        {
        }
    }
    public class NanoNCounterConfig
    {
        public NanoScannerConfig DigitalAnalyzer;
        public NanoWorkflowConfig ServiceTool;

        public NanoNCounterConfig()
        {
        }
    }

    public class NanoMTXCollector
    {
        string m_Error;
        public string Error { get { return m_Error; } set { m_Error = value; } }
        public NanoMTXCollector()
        {
            // ChnMultipliers stays null until set. AddData indexes it for every qualifying field
            // that has a focus action, so it must hold four values before such a lane is added.
            m_ChnMultipliers = null;
            m_FocusQualityCutoff = 0;
            m_FovFidDataAvg = new NanoFovFidData();
            m_TotalFailFocusQuality = 0;
            m_TotalNotRegistered = 0;
            m_TotalQualified = 0;
            m_TotalFocusFields = 0;
            m_TotalQualifiedFocusFields = 0;
        }

        double[] m_ChnMultipliers;
        public double[] ChnMultipliers { get { return m_ChnMultipliers; } set { m_ChnMultipliers = value; } }
        float m_FocusQualityCutoff;
        public float FocusQualityCutoff { get { return m_FocusQualityCutoff; } set { m_FocusQualityCutoff = value; } }


        NanoFovFidData m_FovFidDataAvg;
        public NanoFovFidData FovFidDataAvg { get { return m_FovFidDataAvg; } set { m_FovFidDataAvg = value; } }
        int m_TotalNotRegistered;
        public int TotalNotRegistered { get { return m_TotalNotRegistered; } set { m_TotalNotRegistered = value; } }
        int m_TotalFailFocusQuality;
        public int TotalFailFocusQuality { get { return m_TotalFailFocusQuality; } set { m_TotalFailFocusQuality = value; } }
        int m_TotalQualified;
        public int TotalQualified { get { return m_TotalQualified; } set { m_TotalQualified = value; } }
        int m_TotalFocusFields;
        public int TotalFocusFields { get { return m_TotalFocusFields; } set { m_TotalFocusFields = value; } }
        int m_TotalQualifiedFocusFields;
        public int TotalQualifiedFocusFields { get { return m_TotalQualifiedFocusFields; } set { m_TotalQualifiedFocusFields = value; } }

        public void AverageData()
        {
            // Divides each channel's sum by the number of qualified fields; e.g. a sum of 3000
            // over 3 fields gives 1000. Call it once, after all AddData calls, because a second
            // call divides again.
            for (int i = 0; i < 4; i++)
            {
                m_FovFidDataAvg.FidIbsAvg[i] /= m_TotalQualified;
                m_FovFidDataAvg.FidEpms[i] /= m_TotalQualified;
            }
        }
        public bool AddData(NanoLane lane)
        {
            bool fq;
            foreach (NanoFovMetrix f in lane.FovList.Values)
            {
                fq = true;
                // A field can fail both checks. It is then counted in both totals but never as
                // qualified.
                if (f.Registered == 0)
                {
                    m_TotalNotRegistered++;
                    fq = false;
                }
                if (f.FocusQuality < m_FocusQualityCutoff)
                {
                    m_TotalFailFocusQuality++;
                    fq = false;
                }
                // Focus-action fields are counted here whether or not they qualify.
                // TotalQualifiedFocusFields counts only those that also qualify.
                if (f.FocusAction != NanoFocusAction.None)
                {
                    m_TotalFocusFields++;
                }
                if (fq == true)
                {
                    m_TotalQualified++;
                    if (f.FocusAction != NanoFocusAction.None)
                    {
                        m_TotalQualifiedFocusFields++;
                    }
                    NanoFovFidData data = new NanoFovFidData();
                    for (int i = 0; i < 4; i++)
                    {
                        data.FidIbsAvg[i] = (float)f.FiducialIntensityAvg[i];
                        data.FidEpms[i] = (float)f.FiducialEPMS[i];
                        // Values from focus-action fields are divided by that channel's multiplier
                        // before summing; e.g. intensity 1000 with multiplier 2 adds 500.
                        if (f.FocusAction != NanoFocusAction.None)
                        {
                            data.FidIbsAvg[i] /= m_ChnMultipliers[i];
                            data.FidEpms[i] /= m_ChnMultipliers[i];
                        }
                        m_FovFidDataAvg.FidIbsAvg[i] += data.FidIbsAvg[i];
                        m_FovFidDataAvg.FidEpms[i] += data.FidEpms[i];
                    }
                }
            }
            // Returns true for every lane; nothing here reports a failure.
            return (true);
        }
        public void Clear()
        {
            m_TotalNotRegistered = 0;
            m_TotalFailFocusQuality = 0;
            m_TotalQualified = 0;
            m_TotalFocusFields = 0;
            m_TotalQualifiedFocusFields = 0;
            // ChnMultipliers and FocusQualityCutoff keep their values, so the collector can be
            // reused with the same settings.
            m_FovFidDataAvg.Clear();
        }
    }
    public class NanoFovFidData
    {
        /// <summary>
        /// Each holds one value per channel, and the collector indexes channels 0 to 3.
        /// </summary>
        private NanoChannelValues m_FidIbsAvg, m_FidEpms;
        public NanoChannelValues FidIbsAvg { get { return m_FidIbsAvg; } set { m_FidIbsAvg = value; } }
        public NanoChannelValues FidEpms { get { return m_FidEpms; } set { m_FidEpms = value; } }

        public NanoFovFidData()
        {
            m_FidIbsAvg = new NanoChannelValues();
            m_FidEpms = new NanoChannelValues();
        }
        public void Clear()
        {
            m_FidIbsAvg.Clear();
            m_FidEpms.Clear();
        }
    }
}
