/*
 * Image file types numbered 0 to 2; IMAGE is an alias that equals TIF, which is 0.
 */
namespace TalviTo.NanoIO.Constants
{
	public enum NanoImageFileType
	{
		TIF,
		STK,
		Genetic,
		IMAGE = TIF
	}
}
