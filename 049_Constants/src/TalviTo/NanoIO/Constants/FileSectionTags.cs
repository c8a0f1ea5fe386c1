/*
 * File section names: Header is 0, Column is 1 and Content is 2.
 */
namespace TalviTo.NanoIO.Constants
{
	public enum FileSectionTags
	{
		Header,
		Column,
		Content
	}
}
