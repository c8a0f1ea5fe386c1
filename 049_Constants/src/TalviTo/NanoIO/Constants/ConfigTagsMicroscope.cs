/*
 * Microscope setting tags, numbered 0 to 5 in declaration order.
 */
namespace TalviTo.NanoIO.Constants
{
	public enum ConfigTagsMicroscope
	{
		MicroscopeCount,
		Microscope,
		ID,
		ActiveID,
		ActiveName,
		ActiveLog
	}
}
