/*
 * Five channel names, numbered 0 to 4 in declaration order.
 */
namespace TalviTo.NanoIO.Constants
{
	public enum ChannelName
	{
		Alexa488,
		Cy3,
		Alexa594,
		Alexa647,
		Cy55
	}
}
