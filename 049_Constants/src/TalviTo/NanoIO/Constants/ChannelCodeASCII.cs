/*
 * Channel letters whose values are the ASCII codes of their own names, for example B is 66.
 */
namespace TalviTo.NanoIO.Constants
{
	public enum ChannelCodeASCII
	{
		B = 66,
		G = 71,
		Y = 89,
		R = 82,
		V = 86
	}
}
