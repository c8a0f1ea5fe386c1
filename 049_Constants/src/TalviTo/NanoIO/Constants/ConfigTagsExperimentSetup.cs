/*
 * Experiment setup tags that pair each count entry with its item entry, numbered 0 to 7.
 */
namespace TalviTo.NanoIO.Constants
{
	public enum ConfigTagsExperimentSetup
	{
		ExperimenterCount,
		Experimenter,
		ProjectCount,
		Project,
		FovCounts,
		FovCount,
		SystemLibraryCount,
		SystemLibrary
	}
}
