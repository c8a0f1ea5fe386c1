/*
 * Gives managed, disposable ownership of a native image header through SafeHandle, with properties
 * that read header fields as ints or pointers at fixed byte offsets from the handle. The handle
 * counts as invalid while it is zero. The CreateNew and CreateNewHeader overloads here build on
 * the rest of this partial class: one copies dimensions from another image, and the other attaches
 * a caller-supplied pixel buffer to a fresh header.
 */
using System;
using System.Runtime.InteropServices;
using SafeHandle = System.Runtime.InteropServices.SafeHandle;
using TalviTo.NanoIO.Constants;

namespace TalviTo.NanoCore
{
    public partial class SafeIplImage : SafeHandle
    {
        private bool m_HeaderOnly;

        public override bool IsInvalid
        {
            get
            {
                return this.handle == IntPtr.Zero;
            }
        }

        /// <summary>
        /// Starts with a zero handle, which IsInvalid reports as invalid, and ownsHandle true; the
        /// finally block disposes the base if construction does not complete.
        /// </summary>
        private SafeIplImage() : base(IntPtr.Zero, true)
        {
            bool success = false;
            try
            {
                m_HeaderOnly = false;
                success = true;
            }
            finally
            {
                if (!success)
                {
                    base.Dispose(true); // invalid handles will not be released thus need to do manually.
                }
            }
        }

        public unsafe void* ToPointer()
        {
            return this.handle.ToPointer();
        }

        public unsafe void* imageData
        {
            get
            {
                // Reads a pointer-sized value at byte offset 68; CreateNewHeader writes the data
                // pointer to this same offset.
                return (void*)*((IntPtr*)((byte*)this.handle.ToPointer() + 68));
            }
        }
        public unsafe int height
        {
            get
            {
                return *(int*)((byte*)this.handle.ToPointer() + 44);
            }
        }
        public unsafe int width
        {
            get
            {
                return *(int*)((byte*)this.handle.ToPointer() + 40);
            }
        }
        public unsafe int depth
        {
            get
            {
                return *(int*)((byte*)this.handle.ToPointer() + 16);
            }
        }
        public unsafe int nChannels
        {
            get
            {
                return *(int*)((byte*)this.handle.ToPointer() + 8);
            }
        }
        public unsafe int nPixels
        {
            get
            {
                _IplImage* iplImage = (_IplImage*)this.handle.ToPointer();
                return (iplImage->height * iplImage->width);
            }
        }

        public static SafeIplImage CreateNew( SafeIplImage srcHW, int depth, int channels)
        {
            // Only width and height come from srcHW; depth and channel count come from the
            // arguments.
            return CreateNew(srcHW.width, srcHW.height, depth, channels);
        }

        public unsafe static SafeIplImage CreateNewHeader(int width, int height, int depth, int channels, void* data)
        {
            SafeIplImage image = CreateNewHeader(width, height, depth, channels);
            *((IntPtr*)((byte*)image.handle.ToPointer() + 68)) = (IntPtr)data;
            return image;
        }
    }
}
