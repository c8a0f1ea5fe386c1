/*
 * Allocates unmanaged image memory with Marshal.AllocHGlobal and records every pointer, so
 * FreeImages, Dispose or the finalizer can release them all at once. Derived helpers allocate
 * through this class and report failures through the shared m_Error. The wrappers from
 * AllocNanoImage16 and GetImageRef16 point into this memory without copying, so they must not be
 * used after FreeImages.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using TalviTo.NanoCore;

namespace TalviTo.DigitalAnalyzer.SC2
{
  public class ImageBufferHelper : IDisposable
  {
    protected string m_Error;
    /// <summary>
    /// Every allocation made by this helper, freed only all together.
    /// </summary>
    private List<IntPtr> m_IntPtrs;
    private bool m_Disposed;

    public ImageBufferHelper()
    {
      m_Disposed = false;
      m_IntPtrs = new List<IntPtr>();
      m_Error = null;
    }

    public string Error { get { return m_Error; } }

    public IntPtr AllocImage16(int h, int w)
    {
      try
      {
        // The size is h*w*2 bytes, for example 2048x2048 gives 8,388,608 bytes.
        IntPtr image = Marshal.AllocHGlobal(h * w * Marshal.SizeOf(typeof(UInt16)));
        m_IntPtrs.Add(image);
        return image;
      }
      catch (Exception ex)
      {
        m_Error = "Failed to allocate image buffer: " + ex.Message;
        return IntPtr.Zero;
      }
    }

    public IntPtr AllocImageFloat(int h, int w)
    {
      try
      {
        IntPtr image = Marshal.AllocHGlobal(h * w * Marshal.SizeOf(typeof(float)));
        m_IntPtrs.Add(image);
        return image;
      }
      catch (Exception ex)
      {
        m_Error = "Failed to allocate image buffer: " + ex.Message;
        return IntPtr.Zero;
      }
    }

    unsafe public NanoImage AllocNanoImage16(int h, int w)
    {
      IntPtr image = AllocImage16(h, w);
      NanoImage nimg;
      // The header takes the width first and describes one 16-bit unsigned channel over the buffer
      // just allocated. The pixels stay in memory tracked by this helper.
      SafeIplImage iplImage = SafeIplImage.CreateNewHeader(w, h, SafeIplImage.k_IPL_DEPTH_16U, 1, image.ToPointer());
      nimg = new NanoImage(iplImage);

      return nimg;
    }

    public void FreeImages()
    {
      foreach (IntPtr ptr in m_IntPtrs)
      {
        Marshal.FreeHGlobal(ptr);
      }
      // The list is cleared so that a later call does not free the same pointers again.
      m_IntPtrs.Clear();
    }

    unsafe public static NanoImageRef GetImageRef16(NanoImage image)
    {
      NanoImageRef nimg = null;
      if (image != null)
      {
        nimg = new NanoImageRef(image.Height, image.Width);
        // The reference shares the source image's pixels. A null image gives a null reference.
        nimg.DataPtr = new IntPtr(image.ImageDataPtr);
        nimg.BitsPerPixel = 16;
      }
      return nimg;
    }

    public void Dispose()
    {
      Dispose(true);
      GC.SuppressFinalize(this);
    }
    private void Dispose(bool disposing)
    {
      // The flag turns repeated Dispose calls, or the finalizer running after Dispose, into a
      // no-op. Both paths free only the unmanaged buffers.
      if (!this.m_Disposed)
      {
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
