/*
 * Experiment definition field tags, numbered 0 to 6 in declaration order.
 */
namespace TalviTo.NanoIO.Constants
{
	public enum ExpDefinitionTags
	{
		Date,
		Name,
		Experimenter,
		Project,
		Description,
		DeviceLotID,
		SlideID
	}
}
