/*
 * Configuration section names, from MetaData at 0 to ExperimentSetup at 9.
 */
namespace TalviTo.NanoIO.Constants
{
	public enum ConfigSectionTags
	{
		MetaData,
		Email,
		Services,
		Workstations,
		DataFolders,
		Microscope,
		Channels,
		AlgImaging,
		AlgReporter,
		ExperimentSetup
	}
}
