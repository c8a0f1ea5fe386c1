namespace TalviTo.DigitalAnalyzer.ServiceTool
{
	using System;

	using TalviTo.IO;

	// --------------------------------------------------------------------------------
	/// <summary>
	/// Implements the math functions associates w/ finding the lane
	/// centers of the digital analyzer
	/// </summary>
	// --------------------------------------------------------------------------------
	public class NanoLaneCentersMath
	{
		private string		m_Error;

		// --------------------------------
		/// <summary>
		/// Constructor
		/// </summary>
		// --------------------------------
		public NanoLaneCentersMath()
		{
			m_Error = null;
		}

		// --------------------------------
		/// <summary>
		/// Error message
		/// </summary>
		// ------------------------------
		public string Error
		{
			get { return m_Error; }
		}

		// --------------------------------
		/// <summary>
		/// Calculate the lane center distances using the data supplied
		/// </summary>
		/// <param name="data">Lane center distance data</param>
		/// <returns>Lane center distance computation results</returns>
		// --------------------------------
		public NanoLaneCentersResult ComputeResults(NanoLaneCentersData data)
		{
			try
			{
				// Only the first edge detection result is used. A null data, an empty array or a
				// null first entry throws and is caught below.
				NanoCoordinate center = data.EDResults[0];
				int numSlot = 1;

				NanoLaneCentersResult results = new NanoLaneCentersResult(numSlot);

				NanoCoordinate outCoord = new NanoCoordinate();
				// Math.Round to one decimal uses round-half-to-even, so 12.25 becomes 12.2.
				outCoord.X = Math.Round(center.X, 1);
				outCoord.Y = Math.Round(center.Y, 1);
				results.LaneCenters[0] = outCoord;

				return results;
			}
			catch (Exception ex)
			{
				// Error keeps the last failure. A later success does not reset it.
				m_Error = "Failed to compute results: " + ex.Message;
				return null;
			}
		}
	}

}
