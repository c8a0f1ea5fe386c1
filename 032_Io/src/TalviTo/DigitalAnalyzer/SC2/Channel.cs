using System;
using System.Collections.Generic;
using System.Linq;

using TalviTo.NanoCore;
using TalviTo.AnalyzerLib;

namespace TalviTo.DigitalAnalyzer.SC2
{
  /// <summary>
  /// Results for data accquire, also contains shared TIP of buffers
  /// </summary>
  public class NanoAcquireResults
  {
    #region Public
    /// <summary>
    /// Constructor
    /// </summary>
    public NanoAcquireResults(int h, int w)
    {
      m_Channels = new List<Channel>();
      m_Height = h;
      m_Width = w;
    }

    /// <summary>
    /// Acquired image channels
    /// </summary>
    public List<Channel> Channels
    {
      get { return m_Channels; }
    }

    /// <summary>
    /// Destination image height
    /// </summary>
    public int Height
    {
      get { return m_Height; }
    }

    /// <summary>
    /// Destination image width
    /// </summary>
    public int Width
    {
      get { return m_Width; }
    }

    /// <summary>
    /// Copy the Tip channel buffer to the buffer provided
    /// </summary>
    /// <param name="buffer">Copy destination</param>
    /// <param name="iChannel">Chanel to copy from</param>
    /// <returns>true if success otherwise false</returns>
    /// <remarks>Channels indexes are not guaranteed to be in order</remarks>
    public unsafe bool CopyTo(NanoImage buffer, int iChannel)
    {
      // An index past the last channel returns false and leaves the destination untouched.
      if (iChannel >= m_Channels.Count)
      {
        return false;
      }
      // The source is read as Height*Width 16-bit pixels, so the channel buffer must hold at least
      // that many, e.g. 2048 x 2048 = 4194304 values.
      IntPtr pSrc = m_Channels[iChannel].Data;
      // The destination must also hold Height*Width 16-bit pixels; nothing here checks the
      // NanoImage's own size.
      ushort* pDst = (ushort*)buffer.ImageDataPtr;
      ushort* pVoid = (ushort*)pSrc.ToPointer();
      int count = (m_Height * m_Width);
      while (count-- > 0)
      {
        *pDst++ = *pVoid++;
      }
      return true;
    }

    /// <summary>
    /// Create a copy of accquire results
    /// allocates a buffer and returns a NanoImage class member of the buffer. Caller is responsible
    /// to free member UnmanagedBuffer from ImageBufferHelper.FreeUnmanagedBuffer()
    /// </summary>
    /// <param name="results">React results to copy</param>
    /// <param name="buffer">Buffer helper that manages the new NanoImage buffer</param>
    /// <param name="channel">Channel that need to copy to a NanoImage buffer</param>
    /// <returns>NanoImage buffer</returns>
    public static NanoImage Copy(NanoAcquireResults results, ImageBufferHelper buffer, int channel)
    {
      // The new buffer is sized from the results' own dimensions, so it matches the pixel count
      // CopyTo writes.
      IntPtr iptr = buffer.AllocImage16(results.Height, results.Width);
      NanoImage img = new NanoImage(results.Height, results.Width, 
        TalviTo.NanoIO.Constants.NanoImageBitFormat.Bits16, 1, iptr);
      results.CopyTo(img, channel);
      return img;
    }
      #endregion

    /// <summary>
    /// Holds a pointer to one channel's 16-bit pixel data of Height*Width values; this class
    /// neither allocates nor frees it.
    /// </summary>
    public class Channel
    {
      #region Public
      /// <summary>
      /// Constructor
      /// </summary>
      public Channel()
      {
      }
      #endregion

      #region Private
      public IntPtr Data;
      public double MeasuredIntensity;
      #endregion
    }

    /// <summary>
    /// Get the average pixel intensity for a given channel
    /// </summary>
    /// <param name="channel">Index channel</param>
    /// <returns>Average intensity</returns>
    public unsafe double GetAverage(int channel)
    {
      int count = (m_Height * m_Width);
      double sum = 0;
      ushort* pVoid = (ushort*)m_Channels[channel].Data.ToPointer();
      int remaining = count;
      while (remaining-- > 0)
      {
        sum += *pVoid++;
      }
      // With a zero height or width, count is 0 and the double division gives NaN rather than
      // throwing.
      return sum / count;
    }

    /// <summary>
    /// Subtract a bias value from each pixel of a given channel
    /// </summary>
    public unsafe void Subtract(int channel, double bias)
    {
      int count = (m_Height * m_Width);
      // The bias is truncated toward zero, e.g. 10.7 subtracts 10.
      int offset = (int)bias;
      ushort* pVoid = (ushort*)m_Channels[channel].Data.ToPointer();
      while (count-- > 0)
      {
        int val = *pVoid - offset;
        // Clamping at 0 keeps the ushort from wrapping, e.g. pixel 5 minus 10 gives 0, not 65531.
        if (val < 0)
        {
          val = 0;
        }
        *pVoid++ = (ushort)val;
      }
    }

    /// <summary>
    /// Convert to Obdavo interface type
    /// </summary>
    /// <returns>AcquireResults</returns>
    public TalviTo.AnalyzerLib.AcquireResults ToObdavo()
    {
      TalviTo.AnalyzerLib.AcquireResults results = new TalviTo.AnalyzerLib.AcquireResults();
      foreach (Channel channel in Channels)
      {
        ChannelResults obdavo_channel = new ChannelResults();
        // Only the data pointer is handed over; MeasuredIntensity is not carried into the result.
        obdavo_channel.destination = channel.Data;
        results.channelResultsList.Add(obdavo_channel);
      }
      return results;
    }

    #region Private
    private List<Channel> m_Channels;
    private int m_Height;
    private int m_Width;
    #endregion
    }
}
