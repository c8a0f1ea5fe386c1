/*
 * File filter levels, from Microscope at 0 through Fov at 3.
 */
namespace TalviTo.NanoIO.Constants
{
	public enum FileFilterType
	{
		Microscope,
		Slide,
		Lane,
		Fov
	}
}
