namespace TalviTo.NanoScout.NanoAlgorithms
{
	public class NanoGlueSlitFeature
	{
		/// <summary>
		/// The Glue Slit X value in um from the Slit Segment Image left edge
		/// </summary>
		public double m_X;
		public double m_Y;
		/// <summary>
		/// Whether the segment actually found a glue slit feature. If =false then X,Y values are invalid
		/// </summary>
		public bool m_Found;

		/// <summary>
		/// Starts with m_Found false, so X and Y count as invalid until a search sets it.
		/// </summary>
		public NanoGlueSlitFeature()
		{
			m_X = 0;
			m_Y = 0;
			m_Found = false;
		}
	}
}
