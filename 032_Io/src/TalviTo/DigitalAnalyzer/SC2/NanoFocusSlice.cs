using TalviTo.AnalyzerLib;

namespace TalviTo.DigitalAnalyzer.SC2
{
	/// <summary>
	/// A NanoFocusRecord which incorporates the results from a single pass through the algorithm.
	/// </summary>
	public class NanoFocusSlice : NanoFocusRecord
	{
		#region Private Fields

        private AFSliceResults m_Results;

		#endregion Private Fields

        /// <summary>
        /// The base fields stay at zero here; the overridden Score and Z never read them.
        /// </summary>
        public NanoFocusSlice(AFSliceResults slice)
		{
            m_Results = slice;
		}

        public AFSliceResults Results
        {
            get { return m_Results; }
            set { m_Results = value; }
        }

        /// <summary>
        /// Score and Z go through Results, so assigning a new Results changes both.
        /// </summary>
        public override double Score
        {
            get { return m_Results.score; }
            set { m_Results.score = value; }
        }

        public override double Z
        {
            get { return m_Results.z; }
            set { m_Results.z = value; }
        }

		#region Methods
		/// <summary>
		/// Formats the slice results for debugging purposes.
		/// </summary>
        public override string ToString()
		{
            // Z=12.345 and score 0.5 print as "Z=12.35, Score=0.500"; intensities are rounded to
            // whole numbers.
            return string.Format("Z={0:0.00}, Score={1:0.000}, Max={2:0}, Avg={3:0}, Min={4:0}", 
				m_Results.z, m_Results.score, 
				m_Results.maxIntensity, 
				m_Results.avgIntensity, 
				m_Results.minIntensity);
		}
		#endregion Methods
	}
}
