/*
 * Workstation setting tags, numbered 0 to 2 in declaration order.
 */
namespace TalviTo.NanoIO.Constants
{
	public enum ConfigTagsWorkstations
	{
		FolderShareQueue,
		WorkstationCount,
		Workstation
	}
}
