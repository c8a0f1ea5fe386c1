/*
 * Holds the per-lane scanning state: cartridge info, backbone type, field-of-view counts, z
 * statistics and a time estimate. The constructor resets the counters and flags and creates a
 * fresh IncStat. AvgGoodZ chooses between that statistic and the center position, and
 * GetTimeRemaining scales the time estimate by the share of fields of view not yet captured.
 */
using System;
using System.Xml.Serialization;

using TalviTo.IO;

using TalviTo.Utilities;
using TalviTo.IO.Constants;

namespace TalviTo.DigitalAnalyzer.SC2
{
	public class LaneModel
	{
		//
		// FIELDS
		//

		public int m_EstCountAF       = 0;
		public NanoCartridgeInfo m_CartInfo;
		public NanoCoordinate m_CenterPos;
		public NanoBackboneType m_Backbone;
		public int m_TimeEstimate;

		public int m_SampleNumber;
		public string m_SampleID;
		public int m_PhysicalIndex;
		public int m_EmptyBlockCount;

		public IncStat m_GoodFovZStat;

		public int m_SurfaceAttempts = 0;

		public DateTime m_TimeStarted = new DateTime();
		public double m_TempInit = 0;

		private int m_FovCount;
		public int m_FovCaptured;
		
		public bool m_Scanned;	
		public bool m_SurfaceFound;
		public bool m_ApplyRFFL;

		public string m_CustomSPF;

		//
		// CONSTRUCTORS
		//

		public LaneModel()
		{
			m_CartInfo      = null;
			m_Backbone   = NanoBackboneType.None;
			m_TimeEstimate  = 0;
			m_SampleNumber  = 0;
			m_SampleID      = "";
			m_FovCount      = 0;
			m_FovCaptured   = 0;
			m_Scanned       = false;
			m_SurfaceFound  = false;
			m_GoodFovZStat  = new IncStat();
			m_ApplyRFFL		= false;
			m_SurfaceAttempts = 0;
			m_EmptyBlockCount = 0;
			m_TempInit        = 0;

            m_CustomSPF = "";
		}

		//
		// PROPERTIES
		//

		public int FovCount 
		{ 
			get { return m_FovCount; }
			set { m_FovCount = value; }
		}

		public double AvgGoodZ
		{
			get
			{
				// The running average is used only once more than one good FOV has been recorded;
				// with zero or one, the center position's Z is returned.
				if(m_GoodFovZStat.ToCnt() > 1.0)
				{
					return m_GoodFovZStat.ToAvg();
				}

				return m_CenterPos.Z;
			}
		}

		//
		// METHODS
		//

		public int GetTimeRemaining()
		{
			// For example, FovCount 20, 5 captured and a 400 s estimate give frac 0.75 and 300
			// seconds.
			double frac = (double)(m_FovCount - m_FovCaptured) / (double)m_FovCount;
			int secs    = (int)(frac * m_TimeEstimate);

			// This clamps the result to 0 through m_TimeEstimate, so capturing more FOVs than
			// FovCount gives 0 rather than a negative time.
			secs = Math.Min(secs, m_TimeEstimate);
			secs = Math.Max(secs, 0);

			return secs;
		}
	} // class LaneModel
}
