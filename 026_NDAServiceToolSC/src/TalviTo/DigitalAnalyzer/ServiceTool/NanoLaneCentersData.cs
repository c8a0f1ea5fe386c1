namespace TalviTo.DigitalAnalyzer.ServiceTool
{
	using TalviTo.IO;

	// -------------------------------------------------------------------------------
	/// <summary>
	/// Collection of lane center data used to calculate the null lane centers
	/// </summary>
	// -------------------------------------------------------------------------------
	public class NanoLaneCentersData
	{
		private NanoCoordinate[]		m_EDResults;
		private IC2.NanoStageLimits		m_StageLimits;

		// -----------------------------
		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="slotCnt">Number of slots in the digital analyzer</param>
		// -----------------------------
		public NanoLaneCentersData(int slotCnt)
		{
			// There is one entry per slot, and all entries are null until filled. The property has
			// no setter, so the length stays slotCnt while entries remain assignable.
			m_EDResults = new NanoCoordinate[slotCnt];
			// Stays null until a caller assigns stage limits.
			m_StageLimits = null;
		}

		// --------------------------
		/// <summary>
		/// Lane center edge detection calibrated X/Y positions
		/// </summary>
		// --------------------------
		public NanoCoordinate[] EDResults
		{
			get { return m_EDResults; }
		}

		// --------------------------
		/// <summary>
		/// Stage limits for the machine
		/// </summary>
		// --------------------------
		public IC2.NanoStageLimits StageLimits
		{
			get { return m_StageLimits; }
			set { m_StageLimits = value; }
		}
	} // class
} // namespace
