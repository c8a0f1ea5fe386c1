/*
 * Setting tags for the reporter algorithm section, numbered 0 to 10; inserting a member shifts
 * every later value.
 */
using System;

namespace TalviTo.NanoIO.Constants
{
	public enum ConfigTagsAlgReporter
	{
		Name,
		Version,
		Path,
		MaxStringSize,
		SearchDistHorizontal,
		SearchDistVertical,
		SearchNameHorizontal,
		SearchNameVertical,
		FilterBleedThrough,
		SpotToSpotMin,
		SpotToSpotMax
	}
}
