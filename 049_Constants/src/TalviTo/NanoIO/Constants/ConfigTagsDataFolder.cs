/*
 * Folder and file-filter setting tags, numbered 0 to 7 in declaration order.
 */
namespace TalviTo.NanoIO.Constants
{
	public enum ConfigTagsDataFolder
	{
		InputDataFolder,
		OutputDataFolder,
		QueueDataFolder,
		LogDataFolder,
		FileFilterCount,
		FileFilter,
		SystemFilesFolder,
		LibraryDataFolder
	}
}
