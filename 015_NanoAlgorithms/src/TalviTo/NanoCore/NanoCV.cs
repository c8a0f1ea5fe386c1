namespace TalviTo.NanoCore
{
    public partial class NanoCV
    {
        /// <summary>
        /// Applies Laplacian operator to image
        /// </summary>
        /// <param name="src"> Source image </param>
        /// <param name="dst"> Destination image </param>
        /// <param name="apertureSize"> Size of the extended Laplacian kernel </param>
        public static unsafe void Laplace(SafeIplImage src, SafeIplImage dst, int apertureSize)
        {
            NanoWrapper.cvLaplace(src.ToPointer(), dst.ToPointer(), apertureSize);
            // ThrowOnError follows each native call so a failure shows up at this call rather than
            // at a later one.
            NanoCxCore.ThrowOnError();
        } 


        /// <summary>
        /// Smooths the image in one of several ways.
        /// </summary>
        /// <param name="src">The source.</param>
        /// <param name="dst">The destination.</param>
        /// <param name="smoothtype">The type of smoothing desired.</param>
        /// <param name="param1">The first parameter of the smoothing operation.</param>
        /// <param name="param2">The second parameter of the smoothing operation.Ignore if not required for smoothing method</param>
        /// <param name="param3">The third parameter of the smoothing operation.Ignore if not required for smoothing method</param>
        public static unsafe void Smooth(SafeIplImage src, SafeIplImage dst, int smoothtype, int param1, int param2, double param3)
        {
            // param2 and param3 are always passed through, even when the chosen smoothing type
            // ignores them.
            NanoWrapper.cvSmooth(src.ToPointer(), dst.ToPointer(), smoothtype, param1, param2, param3);
            NanoCxCore.ThrowOnError();
        }

        /// <summary>
        /// Calculates the per-element difference between two images
        /// </summary>
        public static unsafe void Sub(SafeIplImage src1, SafeIplImage src2, SafeIplImage dst)
        {
            NanoWrapper.cvSub( src1.ToPointer(), src2.ToPointer(), dst.ToPointer(), 0);
            NanoCxCore.ThrowOnError();
        }

    }
}
