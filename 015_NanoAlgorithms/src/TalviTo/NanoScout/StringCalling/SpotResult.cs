namespace TalviTo.NanoScout.StringCalling
{
	public class SpotResult
	{
		// Spot class IDs the spot finder gives
		public enum Classification
		{
			OK = 0,
			WarnDetection,
			WarnChannelSaturation,
			WarnSaturationExclusion,
			WarnSpotIntensityExclusion,
			WarnSpotAreaExclusion,
			/// <summary>
			/// Only this value is negative; the spot finder tests m_ClassID &gt;= 0.
			/// </summary>
			ErrorSpotAreaIgnored = -1
		}
	}
}
