using System;

namespace TalviTo.NanoCore
{
    // The pieces of the SafeHandle wrappers that create and release the native OpenCV images and matrices.
    public partial class SafeIplImage
    {
        /// <summary>
        /// Same value as OpenCV's IPL_DEPTH_16U.
        /// </summary>
        public const int k_IPL_DEPTH_16U = 16;

        /// <summary>
        /// The returned handle owns both the header and the pixel buffer. A null result with no
        /// recorded error returns null.
        /// </summary>
        public unsafe static SafeIplImage CreateNew(int width, int height, int depth, int channels)
        {
            SafeIplImage image = null;
            global::_IplImage* nativeImage = global::Module1.cvCreateImage(new global::CvSize(width, height), depth, channels);
            if (nativeImage != null)
            {
                image = new SafeIplImage();
                image.SetHandle(new IntPtr(nativeImage));
            }
            NanoCxCore.ThrowOnError();
            return image;
        }

        public unsafe static SafeIplImage CreateNewHeader(int width, int height, int depth, int channels)
        {
            SafeIplImage image = null;
            global::_IplImage* nativeImage = global::Module1.cvCreateImageHeader(new global::CvSize(width, height), depth, channels);
            if (nativeImage != null)
            {
                image = new SafeIplImage();
                image.m_HeaderOnly = true;
                image.SetHandle(new IntPtr(nativeImage));
            }
            NanoCxCore.ThrowOnError();
            return image;
        }

        /// <summary>
        /// Picks the release call by m_HeaderOnly, so a header made by CreateNewHeader never frees
        /// a buffer it does not own. The cvRelease functions take the address of a pointer, so a
        /// local copy is passed. Always reports success.
        /// </summary>
        protected unsafe override bool ReleaseHandle()
        {
            global::_IplImage* nativeImage = (global::_IplImage*)handle.ToPointer();
            if (m_HeaderOnly)
                global::Module1.cvReleaseImageHeader(&nativeImage);
            else
                global::Module1.cvReleaseImage(&nativeImage);
            return true;
        }
    }

    public partial class SafeCvMat
    {
        protected unsafe override bool ReleaseHandle()
        {
            global::CvMat* nativeMatrix = (global::CvMat*)handle.ToPointer();
            global::Module1.cvReleaseMat(&nativeMatrix);
            return true;
        }

        // cvSetReal2D: writes the value in the matrix's element type (32F or 64F).
        public unsafe void SetDouble(int row, int col, double value)
        {
            byte* header = (byte*)handle.ToPointer();
            // The row stride in bytes is the int at offset 4 of the header. Example: a stride of
            // 80 puts row 2 at data + 160. Row and column are not bounds-checked.
            byte* rowStart = (byte*)data + row * *(int*)(header + 4);
            // The low three bits of the type word give the depth. Only CV_64FC1 (6) is written as
            // a double; every other depth is written as float.
            if ((*(int*)header & 7) == NanoCxCore.CV_64FC1)
                ((double*)rowStart)[col] = value;
            else
                ((float*)rowStart)[col] = (float)value;
        }
    }

    public partial class NanoCxCore
    {
        public const int CV_64FC1 = 6;
        private const int CV_ErrModeSilent = 2;

        // Errors are left in the error status, which ThrowOnError reports.
        public static void Configure()
        {
            // Silent mode leaves errors in the status for ThrowOnError to report. Clearing the
            // status first keeps an earlier error from surfacing at the next check.
            SetErrorMode(CV_ErrModeSilent);
            ClearErrStatus();
            s_Configured = true;
        }
    }
}
