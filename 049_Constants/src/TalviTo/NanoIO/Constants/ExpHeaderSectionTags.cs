/*
 * Experiment header tags: FileVersion is 0 and ColumnCount is 1.
 */
namespace TalviTo.NanoIO.Constants
{
	public enum ExpHeaderSectionTags
	{
		FileVersion,
		ColumnCount
	}
}
