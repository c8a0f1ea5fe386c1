/*
 * Allocates unmanaged image memory for 16-bit and float pixels and records every pointer, so
 * FreeImages, Dispose or the finalizer can release them together. A failed allocation returns
 * IntPtr.Zero and leaves the reason in Error instead of throwing. GetImageRef16 wraps an existing
 * image's data without allocating.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using TalviTo.NanoCore;
using TalviTo.NanoIO.Constants;
using TalviTo.DigitalAnalyzer.SC2;

namespace TalviTo.Imaging
{
    public class ImageBufferHelper : IDisposable
    {
        protected string m_Error;
        private bool m_Disposed;
        /// <summary>
        /// Every pointer handed out by the allocators; FreeImages releases all of them and clears
        /// the list.
        /// </summary>
        private List<IntPtr> m_IntPtrs;

        public ImageBufferHelper()
        {
            m_Disposed = false;
            m_IntPtrs = new List<IntPtr>();
            m_Error = null;
        }

        public string Error
        {
            get { return m_Error; }
        }

        public IntPtr AllocImage16(int h, int w)
        {
            try
            {
                // Two bytes per pixel, so 1024 by 1024 takes 2,097,152 bytes.
                IntPtr p = Marshal.AllocHGlobal(h * w * Marshal.SizeOf(typeof(ushort)));
                m_IntPtrs.Add(p);
                return p;
            }
            catch (Exception e)
            {
                m_Error = string.Format("Failed to allocate image buffer: {0}", e.Message);
                return IntPtr.Zero;
            }
        }

        public IntPtr AllocImageFloat(int h, int w)
        {
            try
            {
                // Four bytes per pixel, twice the size of a 16-bit buffer with the same h and w.
                IntPtr p = Marshal.AllocHGlobal(h * w * Marshal.SizeOf(typeof(float)));
                m_IntPtrs.Add(p);
                return p;
            }
            catch (Exception e)
            {
                m_Error = string.Format("Failed to allocate image buffer: {0}", e.Message);
                return IntPtr.Zero;
            }
        }

        public NanoImage AllocNanoImage16(int h, int w)
        {
            IntPtr p = AllocImage16(h, w);
            return new NanoImage(h, w, TalviTo.NanoIO.Constants.NanoImageBitFormat.NanoImageBitFormat_U16, 1, p);
        }

        public void FreeImages()
        {
            foreach (IntPtr p in m_IntPtrs)
            {
                Marshal.FreeHGlobal(p);
            }
            m_IntPtrs.Clear();
        }
        
        public unsafe static NanoImageRef GetImageRef16(NanoImage image)
        {
            NanoImageRef img = null;

            // A null image gives a null reference; otherwise the new reference points at the
            // image's existing pixel data rather than a copy.
            if (image != null)
            {
                img = new NanoImageRef(image.Height, image.Width);
                img.DataPtr = new IntPtr(image.ImageDataPtr);
                img.BitsPerPixel = 16;
            }

            return img;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private void Dispose(bool disposing)
        {
            // m_Disposed keeps Dispose and the finalizer from freeing the same memory twice.
            if (!m_Disposed)
            {
                // Release unmanaged objects.
                FreeImages();

                m_Disposed = true;
            }
        }

        ~ImageBufferHelper()
        {
            Dispose(false);
        }
    }
}
