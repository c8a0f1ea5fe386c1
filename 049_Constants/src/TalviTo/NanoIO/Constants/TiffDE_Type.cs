/*
 * TIFF field type codes: BYTE is 1, ASCII 2, SHORT 3, LONG 4 and RATIONAL 5, as in the TIFF
 * standard.
 */
namespace TalviTo.NanoIO.Constants
{
	internal enum TiffDE_Type
	{
		BYTE = 1,
		ASCII,
		SHORT,
		LONG,
		RATIONAL
	}
}
