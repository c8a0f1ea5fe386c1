namespace TalviTo.DigitalAnalyzer.ServiceTool
{
	using System;

	using TalviTo.IO;

	// -------------------------------------------------------------------------------
	/// <summary>
	///  Result of the lane center measurements 
	/// </summary>
	// -------------------------------------------------------------------------------
	public class NanoLaneCentersResult
	{
		private NanoCoordinate[]	m_LaneCenters;
		private bool				m_IgnoreZ;

		// ---------------------------
		/// <summary>
		/// Constructor
		/// </summary>
		// ---------------------------
		public NanoLaneCentersResult(int slotCnt)
		{
			// Entries start null. The length stays slotCnt unless the setter replaces the array.
			m_LaneCenters = new NanoCoordinate[slotCnt];
			// Z is ignored by default. Callers set false to keep it.
			m_IgnoreZ = true;
		}

		// ---------------------------
		/// <summary>
		/// Array of lane center coordinates including X, Y, and Z
		/// </summary>
		// ---------------------------
		public NanoCoordinate[] LaneCenters
		{
			get { return m_LaneCenters; }
			set { m_LaneCenters = value; }
		}

		// ---------------------------
		/// <summary>
		/// Should the lane center Z value be ignored (set 0) during results formatting
		/// </summary>
		// ---------------------------
		public bool IgnoreZ
		{
			get { return m_IgnoreZ; }
			set { m_IgnoreZ = value; }
		}
	} // class
} // namespace
