namespace TalviTo.NanoScout.StringCalling.Constants
{
	// OpenCV IplImage depths
	public enum iDepth
	{
		IPL_DEPTH_16U = 16,
		IPL_DEPTH_32F = 32,
		/// <summary>
		/// unchecked is needed because the value has the top bit set and is therefore above
		/// int.MaxValue.
		/// </summary>
		IPL_DEPTH_32S = unchecked((int)0x80000020)
	}

	// OpenCV cvSmooth types
	public enum SmoothType
	{
		BLUR_NO_SCALE = 0,
		BLUR,
		GAUSSIAN,
		MEDIAN
	}

	// What NanoImageSegmentor.SaveLabeledImage marks
	public enum LabeledImageVariant
	{
		Spots = 0,
		Flags
	}

	// Channel class IDs for a background the segmentor cannot use
	public enum NanoScoutMessageID
	{
		BG_FAIL_TOO_DARK = 1,
		BG_FAIL_TOO_LIGHT
	}
}
