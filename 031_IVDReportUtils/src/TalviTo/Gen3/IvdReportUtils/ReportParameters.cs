/*
 * Carries the inputs and outcome for one sample's report. It holds the assay name and title, the
 * sample lane and attribute array from sample tracking, pass and reference flags, and an error
 * code and message. It has no logic of its own: every property reads or writes its backing field
 * directly, so callers fill it in and pass it along.
 */
using TalviTo.IO;
using TalviTo.Gen3.Services.SampleTrackingMgr;
using TalviTo.Gen3.Database;

namespace TalviTo.Gen3.IvdReportUtils
{
    public class ReportParameters
    {
        private string m_AssayTitle;
        private string m_Assay;
        private NanoLane m_SampleLane;
        /// <summary>
        /// The setter keeps the array reference it is given, so later changes to that array by the
        /// caller show through this property.
        /// </summary>
        private SampleAttribute[] m_SampleAttributes;
        /// <summary>
        /// Pass and Reference start false and ErrorCode starts at 0 until a caller sets them.
        /// </summary>
        private bool m_Pass = false;
        private bool m_Reference = false;
        private int m_ErrorCode = 0;
        private string m_Error;

        public ReportParameters() { }

        public string Assay
        {
            get { return m_Assay; }
            set { m_Assay = value; }
        }
        public string AssayTitle
        {
            get { return m_AssayTitle; }
            set { m_AssayTitle = value; }
        }
        public NanoLane SampleLane
        {
            get { return m_SampleLane; }
            set { m_SampleLane = value; }
        }
        public SampleAttribute[] SampleAttributes
        {
            get { return m_SampleAttributes; }
            set { m_SampleAttributes = value; }
        }
        public bool Pass
        {
            get { return m_Pass; }
            set { m_Pass = value; }
        }
        public bool Reference
        {
            get { return m_Reference; }
            set { m_Reference = value; }
        }
        public string Error
        {
            get { return m_Error; }
            set { m_Error = value; }
        }
        public int ErrorCode
        {
            get { return m_ErrorCode; }
            set { m_ErrorCode = value; }
        }
    }
}
