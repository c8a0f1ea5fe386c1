/*
 * Derives fiducial calibration limits from averaged fiducial EPMS and holds the settings and
 * results of that adjustment. ComputeResults converts each channel's EPMS and exposure into an
 * expected intensity in ADU. It then scales that intensity by the configured multiplier to get a
 * maximum and by the divisor to get a minimum. NanoAutoCalAdjConfig carries those per-channel
 * factors along with folder and cutoff settings. NanoAutoCalAdjOptions owns a config, a math
 * object and the final parameters, which its result methods turn into text and display rows.
 */
using System;
using System.Windows;
using TalviTo.IO;
using TalviTo.IO.Constants;
using TalviTo.NanoCore;

namespace TalviTo.DigitalAnalyzer.ServiceTool
{
    public class NanoAutoCalAdjMath
    {
        string m_Error;
        public string Error { get { return m_Error; } }
        float m_ElectronsPerADU;
        public float ElectronsPerADU { get { return m_ElectronsPerADU; } set { m_ElectronsPerADU = value; } }

        public NanoAutoCalAdjMath()
        {
            // Default conversion factor; ComputeResults divides EPMS times exposure by it.
            m_ElectronsPerADU = 3.75F;
        }
        public NanoFidCalParams ComputeResults(NanoFovFidData data, int[] exposures, NanoAutoCalAdjConfig config)
        {
            try
            {
                NanoChannelValues fidEpms = data.FidEpms;
                NanoFidCalParams fid = new NanoFidCalParams();
                for (int i = 0; i < 4; i++)
                {
                    // E.g. EPMS 2 and exposure 100 divided by 3.75 give about 53.33 ADU. A
                    // multiplier of 1.5 makes the maximum 80, and a divisor of 2 makes the minimum
                    // about 26.67. FidIntExp keeps the raw EPMS.
                    fid.FidIntMax[i] = (fidEpms[i] * exposures[i] / m_ElectronsPerADU) * config.FidMaxMulipliers[i];
                    fid.FidIntMin[i] = (fidEpms[i] * exposures[i] / m_ElectronsPerADU) / config.FidMinDivisors[i];
                    fid.FidIntExp[i] = fidEpms[i];
                }
                return (fid);
            }
            catch (Exception ex)
            { m_Error = ex.Message; }
            // If anything throws, such as an exposures array shorter than four, the message goes
            // to Error and null is returned.
            return (null);
        }
    }

    public class NanoAutoCalAdjConfig
    {
        #region Fields
        /// <summary>
        /// Holds one divisor and one multiplier per channel, both applied in ComputeResults.
        /// </summary>
        protected NanoChannelValues m_FidMinDivisors, m_FidMaxMulipliers;
        protected string m_APFFile, m_APFFolder, m_MtxFolder;
        protected float m_FocusQualityCutoff;
        protected bool m_AutoUpdate;
        #endregion

        #region Constructors
        public NanoAutoCalAdjConfig()
        {
            m_FidMinDivisors = new NanoChannelValues();
            m_FidMaxMulipliers = new NanoChannelValues();
            // AutoUpdate defaults to true. The other fields keep default values until set, so
            // FocusQualityCutoff starts at zero.
            m_AutoUpdate = true;
        }
        #endregion

        #region Properties
        public NanoChannelValues FidMaxMulipliers { get { return m_FidMaxMulipliers; } set { m_FidMaxMulipliers = value; } }
        public NanoChannelValues FidMinDivisors { get { return m_FidMinDivisors; } set { m_FidMinDivisors = value; } }
        public string APFFile { get { return m_APFFile; } set { m_APFFile = value; } }
        [XmlNanoUserHidden]
        public string APFFolder { get { return m_APFFolder; } set { m_APFFolder = value; } }
        public string MtxFolder { get { return m_MtxFolder; } set { m_MtxFolder = value; } }
        public float FocusQualityCutoff { get { return m_FocusQualityCutoff; } set { m_FocusQualityCutoff = value; } }
        [XmlNanoUserHidden]
        public bool AutoUpdate { get { return m_AutoUpdate; } set { m_AutoUpdate = value; } }
        #endregion
    }

    public class NanoAutoCalAdjOptions
    {
        #region Fields
        private double m_FocusFieldIntensityMultiplier;
        private string m_FocusColor;
        private int[] m_ExpTimes;

        string m_Error;
        public string Error { get { return m_Error; } set { m_Error = value; } }

        private NanoFidCalParams m_FidCalFinal;

        NanoAutoCalAdjMath m_Math;
        NanoAutoCalAdjConfig m_Config;
        #endregion

        #region Constructors
        public NanoAutoCalAdjOptions()
        {
            m_Config = new NanoAutoCalAdjConfig();
            m_Math = new NanoAutoCalAdjMath();
            m_FidCalFinal = new NanoFidCalParams();
            // Holds one slot per channel, all zero until set.
            m_ExpTimes = new int[4];
        }
        #endregion

        #region Properties
        public NanoAutoCalAdjConfig Config { get { return m_Config; } set { m_Config = value; } }
        public double FocusFieldIntensityMultiplier { get { return m_FocusFieldIntensityMultiplier; } set { m_FocusFieldIntensityMultiplier = value; } }
        public string FocusColor { get { return m_FocusColor; } set { m_FocusColor = value; } }
        public int[] ExpTimes { get { return m_ExpTimes; } set { m_ExpTimes = value; } }
        public NanoFidCalParams FidCalFinal { get { return m_FidCalFinal; } set { m_FidCalFinal = value; } }
        public NanoAutoCalAdjMath Math { get { return m_Math; } }
        #endregion

        public void Clear()
        {
            // Clear sets FidCalFinal to null, so it must be assigned again before GetResults or
            // GetResultsForDisplay reads it.
            m_FidCalFinal = null;
        }
        public string GetResults()
        {
            return (NanoAutoCalibrationOptions.GetResults(m_FidCalFinal));
        }

        private NanoWorkflowResult GetResult(string name, double value)
        {
            NanoWorkflowResult r;
            r = new NanoWorkflowResult(name);
            // Formats to two decimals, e.g. 3.14159 becomes "3.14". The expected value is "NA" and
            // the row always passes, so it only reports a value.
            r.ValueComputed = string.Format("{0:0.00}", value);
            r.ValueExpected = "NA";
            r.PassSpecification = true;
            return (r);
        }
        public System.Collections.ArrayList GetResultsForDisplay()
        {
            var list = new System.Collections.ArrayList();
            NanoWorkflowResult r = null;

            for (int i = 0; i < 4; i++)
            {
                // Adds one row per channel, named FidAvgEPMS followed by that index's ChannelColor
                // name, and shows the raw EPMS kept in FidIntExp.
                r = GetResult("FidAvgEPMS" + ((ChannelColor)i), m_FidCalFinal.FidIntExp[i]);
                list.Add(r);
            }
            return (list);
        }
    }
}
