/*
 * Setting tags for the imaging algorithm section, numbered 0 to 5 in declaration order.
 */
using System;

namespace TalviTo.NanoIO.Constants
{
	public enum ConfigTagsAlgImaging
	{
		Name,
		Version,
		Path,
		MaxSegPerCh,
		FiducalsPresent,
		UsePredefinedChannelTransforms
	}
}
