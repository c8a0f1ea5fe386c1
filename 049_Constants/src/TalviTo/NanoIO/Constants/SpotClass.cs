/*
 * Spot classes: Valid is 1, Unclassified is 0, the negatives run from -1 to -7, and TooNearFid is
 * -10.
 */
namespace TalviTo.NanoIO.Constants
{
	public enum SpotClass
	{
		Valid = 1,
		Unclassified = 0,
		Invalid = -1,
		Fiducial = -2,
		BleedThrough = -3,
		Speckle = -4,
		Blob = -5,
		BesselNode = -6,
		BrightSpeckle = -7,
		TooNearFid = -10
	}
}
