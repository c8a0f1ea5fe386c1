/*
 * Holds one cartridge's scanner output path, its parsed data and its per-lane jobs.
 */
using System.Collections.Generic;

using TalviTo.IO;


namespace TalviTo.nCounter.Pipeline
{
	public class NanoCartridgeJob
	{
		// Scanner output:
		public string FilePathCDF;

		// Parsed values:
		public NanoCartridge Cartridge;
		public NanoCartridgeTag Tag;
		public NanoFovTimeLog LogFile;
		/// <summary>
		/// Created empty by the constructor and ordered by lane tag, which sets the order archiving
		/// walks.
		/// </summary>
		public SortedList<NanoLaneTag, NanoLaneJob> LaneJobs;

		// Flags
		public bool EndSignaled;

		public NanoCartridgeJob()
		{
			FilePathCDF = null;
			Cartridge = null;
			Tag = null;
			LogFile = null;
			LaneJobs = new SortedList<NanoLaneTag, NanoLaneJob>();
			EndSignaled = false;
		}
	}
}
