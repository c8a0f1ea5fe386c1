/*
 * Holds a one-shot flag and per-channel image pointers that make NanoScannerSim's next Acquire
 * copy those images.
 */
using System.Collections.Generic;

namespace TalviTo.DigitalAnalyzer.IC2
{
	public class ReuseImageTrigger
	{
		public bool Triggered;
		public List<System.IntPtr> ChannelImageData;

		public ReuseImageTrigger()
		{
			Triggered = false;
			ChannelImageData = null;
		}
	}
}
