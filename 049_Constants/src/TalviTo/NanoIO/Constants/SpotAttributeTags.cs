/*
 * Spot attribute tags, from Empty at 0 through StringClass at 12.
 */
namespace TalviTo.NanoIO.Constants
{
	public enum SpotAttributeTags
	{
		Empty,
		FovID,
		DotID,
		ChannelID,
		Code,
		CodeIndex,
		Intensity,
		IntensityBS,
		Area,
		StringID,
		DotCoord,
		Dist2dot,
		StringClass
	}
}
