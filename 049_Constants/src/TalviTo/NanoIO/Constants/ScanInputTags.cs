/*
 * Scan input tags counted up from 33001, so Magnification is 33002 and FocusAction is 33018.
 */
namespace TalviTo.NanoIO.Constants
{
	public enum ScanInputTags
	{
		NSystemType = 33001,
		Magnification,
		PixelSize,
		Orientation,
		Gain,
		DiaphragmBuffer,
		Offset,
		Binning,
		ScanPattern,
		ChannelCount,
		ChannelExposureTime,
		ChannelDyeID,
		ScanStatus,
		X,
		Y,
		Z,
		StagePosition,
		FocusAction
	}
}
