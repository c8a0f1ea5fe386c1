namespace TalviTo.NanoIO.Constants
{
	public enum NanoImageBitFormat
	{
		_8U = 8,
		_16U = 16,
		_32S = -2147483616,
		_32F = 32
	}
}
