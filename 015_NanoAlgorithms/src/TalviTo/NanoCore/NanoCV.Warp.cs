namespace TalviTo.NanoCore
{
	public partial class NanoCV
	{
		/// <summary>
		/// Applies the 2x3 affine map to the image; pixels mapped from outside get fillValue.
		/// </summary>
		public static unsafe void WarpAffine(SafeIplImage src, SafeIplImage dst, SafeCvMat map, int flags, double fillValue)
		{
			global::CvScalar fill = new global::CvScalar();
			// All four scalar components get fillValue, so images of any channel count fill alike.
			for (int i = 0; i < 4; i++)
				fill.val[i] = fillValue;
			NanoWrapper.cvWarpAffine(src.ToPointer(), dst.ToPointer(), map.ToPointer(), flags, fill);
			NanoCxCore.ThrowOnError();
		}
	}
}
