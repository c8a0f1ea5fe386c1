/*
 * Pairs a focus score with the Z position it was measured at, as a mutable snapshot; both
 * properties are virtual so a subclass can back them with other storage.
 */
namespace TalviTo.DigitalAnalyzer.SC2
{
	/// <summary>
	/// A snapshot of focus at a given imager state.
	/// </summary>
	public class NanoFocusRecord
	{
		#region Private Fields

        private double m_Score;
        private double m_Z;

		#endregion Private Fields

        public NanoFocusRecord()
		{
            // Both values default to zero.
            m_Score = 0;
            m_Z = 0;
		}

        public NanoFocusRecord(double score, double z)
        {
            m_Score = score;
            m_Z = z;
        }

        public virtual double Score
        {
            get { return m_Score; }
            set { m_Score = value; }
        }

        public virtual double Z
        {
            get { return m_Z; }
            set { m_Z = value; }
        }
	}
}
