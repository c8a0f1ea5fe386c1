/*
 * Groups a NipRep reference with a distance and two regression floats, all reset together by
 * Clear.
 */
using TalviTo.NanoCore;

namespace TalviTo.NanoScout.StringCalling
{
    /// <summary>
    /// Container class used in the NipRep building algorithm.
    /// </summary>
    class NipRepInfo
    {
        public NipRep m_Rep = null;
        public float m_DistToRegMax = 0.0f;
        public float m_RegressionSlope = 0.0f;
        public float m_RegressionCoeff = 0.0f;

        public NipRepInfo()
        {
            this.Clear();
        }

        /// <summary>
        /// Resets every field so one instance can be reused.
        /// </summary>
        public void Clear()
        {
            m_Rep = null;
            m_DistToRegMax = 0.0f;
            m_RegressionSlope = 0.0f;
            m_RegressionCoeff = 0.0f;
        }
    }
}
