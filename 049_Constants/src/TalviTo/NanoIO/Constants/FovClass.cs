/*
 * Field-of-view classes: Valid is 1, Unclassified is 0, and the other five are negative, from -1
 * to -5.
 */
namespace TalviTo.NanoIO.Constants
{
	public enum FovClass
	{
		Valid = 1,
		Unclassified = 0,
		Invalid = -1,
		LowBackgroundIntensity = -2,
		HighBackgroundIntensity = -3,
		OverPopulated = -4,
		LargeGlueBlob = -5
	}
}
