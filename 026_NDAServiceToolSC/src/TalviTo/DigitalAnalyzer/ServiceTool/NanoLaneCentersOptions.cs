namespace TalviTo.DigitalAnalyzer.ServiceTool
{
	using System;
	using System.Collections;

	using TalviTo.IO;

	// --------------------------------------------------------------------------------
	/// <summary>
	/// Options for the Find Lane Centers workflow 
	/// </summary>
	// --------------------------------------------------------------------------------
	public class NanoLaneCentersOptions
	{
		private string					m_Error;
		private NanoLaneCentersResult	m_LaneCenterResults;
		private NanoLaneCentersConfig	m_Config;

		// --------------------------------
		/// <summary>
		/// Constructor
		/// </summary>
		// --------------------------------
		public NanoLaneCentersOptions()
		{
			// Six slots, each null until a result is assigned. ClearResults restores this state.
			m_LaneCenterResults = new NanoLaneCentersResult(6);
			m_Config = new NanoLaneCentersConfig();
		}

		// ---------------------------
		/// <summary>
		/// Center center edge detection configuration settings
		/// </summary>
		// ---------------------------
		public NanoLaneCentersConfig Config
		{
			get { return m_Config; }
			set { m_Config = value; }
		}

		// --------------------------
		/// <summary>
		/// Lane center results associated w/ this options object
		/// </summary>
		// --------------------------
		public NanoLaneCentersResult LaneCenterResults
		{
			get { return m_LaneCenterResults; }
			set { m_LaneCenterResults = value; }
		}

		// --------------------------
		/// <summary>
		/// Error message 
		/// </summary>
		// --------------------------
		public string Error
		{
			get { return m_Error; }
			set { m_Error = value; }
		}

		// --------------------------
		/// <summary>
		/// Clear all options
		/// </summary>
		// --------------------------
		public void Clear()
		{
			ClearResults();
		}

		// ---------------------------
		/// <summary>
		/// Get the results and transform them for display
		/// </summary>
		/// <returns>Collection of lane center results</returns>
		// ---------------------------
		public ArrayList GetResultsForDisplay()
		{
			ArrayList resultsCollection = new ArrayList();
			// Every entry must be non-null here, otherwise reading X throws. A fresh or cleared
			// result holds only nulls.
			for (int i = 0; i < m_LaneCenterResults.LaneCenters.Length; ++i)
			{
				// Labels are 1-based, so index 0 shows as Slot1.
				string laneFormat = string.Format("Slot{0}", i + 1);
				NanoWorkflowResult workflowResult = new NanoWorkflowResult(laneFormat);
				// specification for lane centers can currently pass in any condition
				NanoCoordinate laneCenter = m_LaneCenterResults.LaneCenters[i];
				// The display uses one decimal, while GetResults uses two.
				workflowResult.ValueComputed = string.Format("({0:0.0}, {1:0.0})", laneCenter.X, laneCenter.Y);
				workflowResult.ValueExpected = "NA";
				workflowResult.PassSpecification = true;
				resultsCollection.Add(workflowResult);
			}

			return resultsCollection;
		}

		// ---------------------------
		/// <summary>
		/// Get lane center results for display. Named to match the previous
		/// results interface on the previous classes
		/// </summary>
		/// <returns>Collection of lane center results</returns>
		// ---------------------------
		public string GetResults()
		{
			string results = "";

			foreach (NanoCoordinate laneCenter in m_LaneCenterResults.LaneCenters)
			{
				// Each pair ends with a comma, so one lane at (1.5, 2) gives "1.50,2.00,". No
				// lanes gives "".
				results += String.Format("{0:0.00},{1:0.00},", laneCenter.X, laneCenter.Y);
			}

			return results;
		} // GetResults()

		// --------------------------
		/// <summary>
		/// Clear all results
		/// </summary>
		// --------------------------
		public void ClearResults()
		{
			// A new object replaces the old one, so references taken earlier from
			// LaneCenterResults keep the old values.
			m_LaneCenterResults = new NanoLaneCentersResult(6);
		}
	} // class
} // namespace
