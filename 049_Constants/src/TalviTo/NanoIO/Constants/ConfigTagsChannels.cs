/*
 * Setting tags for channel entries, numbered 0 to 5 in declaration order.
 */
using System;

namespace TalviTo.NanoIO.Constants
{
	public enum ConfigTagsChannels
	{
		ChannelCount,
		Active,
		Index,
		Tag,
		Name,
		Symbol
	}
}
