/*
 * Byte sizes of TIFF field types; BYTE and ASCII share the value 1.
 */
namespace TalviTo.NanoIO.Constants
{
	internal enum TiffDE_BytesPerType
	{
		BYTE = 1,
		ASCII = 1,
		SHORT = 2,
		LONG = 4,
		RATIONAL = 8
	}
}
