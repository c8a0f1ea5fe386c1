/*
 * Image status values for current or last image in a lane, or last in a cartridge, numbered 0 to
 * 2.
 */
namespace TalviTo.NanoIO.Constants
{
	public enum NanoImageStatus
	{
		CurrentImageInLane,
		LastImageInLane,
		LastImageInCartridge
	}
}
