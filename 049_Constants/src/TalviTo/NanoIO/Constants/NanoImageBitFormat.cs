/*
 * Pixel formats, most of them valued by bit depth; the last five members are aliases of _16U, so
 * all of them equal 16.
 */
namespace TalviTo.NanoIO.Constants
{
	public enum NanoImageBitFormat
	{
		_8U = 8,
		_16U = 16,
		_32S = -2147483616,
		_32F = 32,
		NanoImageBitFormat_U16 = _16U,
		NANO_IMG_FMT_16BPP_UNSIGNED = _16U,
		Bits16 = _16U,
		Bpp16 = _16U,
		UnsignedInt16 = _16U
	}
}
