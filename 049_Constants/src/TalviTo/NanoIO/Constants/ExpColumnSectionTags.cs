/*
 * Experiment file column names, from Date at 0 through NSystemType at 13, in declaration order.
 */
namespace TalviTo.NanoIO.Constants
{
	public enum ExpColumnSectionTags
	{
		Date,
		MicroscopeID,
		SlideID,
		LaneID,
		FovCount,
		Experimenter,
		Project,
		ExpName,
		DeviceID,
		DeviceLotID,
		FocusColor,
		ExpDescription,
		LaneDescription,
		NSystemType
	}
}
