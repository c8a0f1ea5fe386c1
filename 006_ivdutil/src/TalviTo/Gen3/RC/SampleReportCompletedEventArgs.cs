/*
 * Event data that carries the one sample whose report has finished, exposes it read-only, and
 * formats its lane and ID as text for log messages.
 */
using System;
using TalviTo.Gen3.Core;
using TalviTo.Gen3.Services.SampleTrackingMgr;
using TalviTo.Gen3.Database;

namespace TalviTo.Gen3.RC
{
	/// <summary>
	/// SampleReportCompletedEventArgs class definition.
	/// </summary>
	public class SampleReportCompletedEventArgs: EventArgs
	{
		#region Variables
		private Sample m_Sample;
		#endregion

		#region Constructor
		public SampleReportCompletedEventArgs(Sample sample)
		{
			m_Sample = sample;
		}
		#endregion

		#region Properties
		public Sample Sample { get { return m_Sample; } }
		#endregion

		#region Public Methods
		public override string ToString()
		{
			// The constructor stores the sample without checking it, so a null sample only fails
			// here, when its LaneID is read.
			return string.Format("SampleReportCompletedEventArgs: lane: {0}, sample ID: {1}",
				m_Sample.LaneID, m_Sample.ID);
		}
		#endregion

	} // class
} // namespace-RC
