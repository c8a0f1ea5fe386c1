/*
 * File write modes: Overwrite is 0 and WriteNewOnly is 1.
 */
namespace TalviTo.NanoIO.Constants
{
	public enum NanoImageFileWriteMode
	{
		Overwrite,
		WriteNewOnly
	}
}
