/*
 * Metadata section tags: Version is 0 and Date is 1.
 */
using System;

namespace TalviTo.NanoIO.Constants
{
	public enum ConfigTagsMetaData
	{
		Version,
		Date
	}
}
