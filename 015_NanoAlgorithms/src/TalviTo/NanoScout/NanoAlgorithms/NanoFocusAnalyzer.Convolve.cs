using TalviTo.NanoCore;

namespace TalviTo.NanoScout.NanoAlgorithms
{
	public partial class NanoFocusAnalyzer
	{
		// Acceleration (Laplacian with the given aperture) of the image, as a 32-bit float image.
		private SafeIplImage Convolve(SafeIplImage image, int aperture)
		{
			// The float output keeps negative Laplacian responses. The caller owns dst and must
			// Close it.
			SafeIplImage src = SafeIplImage.CreateNew(image, 32, 1);
			SafeIplImage dst = SafeIplImage.CreateNew(image, 32, 1);
			NanoCxCore.ConvertScale(image, src, 1, 0);
			NanoCV.Laplace(src, dst, aperture);
			src.Close();
			return dst;
		}
	}
}
