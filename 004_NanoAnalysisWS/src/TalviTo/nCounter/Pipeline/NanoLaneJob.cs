using System.Collections.Generic;

using TalviTo.NanoCore;
using TalviTo.IO;

namespace TalviTo.nCounter.Pipeline
{
	/// <summary>
	/// A wrapper class for a lane to process.
	/// </summary>
	public class NanoLaneJob
	{
		/// <summary>
		/// The path to the lane (well or barcode) APF file
		/// </summary>
		public string FilePathAPF;

		/// <summary>
		/// The lane's algorithm parameters
		/// </summary>
		public NanoAlgorithmOptions AlgOptions;

		/// <summary>
		/// The RCC (output) file
		/// </summary>
		public NanoRCCFile RCC;

		/// <summary>
		/// The lane identifier tag
		/// </summary>
		public NanoLaneTag Tag;

		/// <summary>
		/// A queue of FOV image tags identifying FOVs to process
		/// </summary>
		public Queue<NanoFovImageTag> ImageTags;

		/// <summary>
		/// Flag indicating whether the end was signaled
		/// </summary>
		public bool EndSignaled;

		/// <summary>
		/// Flag indicating whether the lane has been processed.
		/// </summary>
		public bool Processed;

		/// <summary>
		/// The default constructor for a lane job.
		/// </summary>
		public NanoLaneJob()
		{
			// The queue starts empty rather than null, so tags can be enqueued as soon as the job
			// exists. Both flags start false.
			ImageTags = new Queue<NanoFovImageTag>();
			EndSignaled = false;
			Processed = false;
		}

		/// <summary>
		/// Gets the GeneRLF in use by this lane (expected filename for knowing what plex for dx is used)
		/// </summary>
		/// <returns>The full string name of the RLF (filename not path)</returns>
		public string GetGeneRLF()
		{
			// Throws NullReferenceException if RCC, its Lane or its Sample is unset, so RCC must
			// be assigned before this is called.
			return this.RCC.Lane.Sample.GeneRLF;
		}
	}
}
