/*
 * Allocates and hands out native 16-bit image buffers for acquisition, using the base class
 * allocator, which tracks every pointer and frees them together. Two four-channel frame buffers
 * take turns as FOV targets. Binned views for bins 1, 2 and 4 reuse existing memory: the
 * single-channel views share one extra allocation, and the multi-channel views share the first FOV
 * buffer. InitializeBuffers must run once before any getter is used. The getters return null and
 * set Error when given an unsupported bin.
 */
using System;
using System.Collections.Generic;

namespace TalviTo.DigitalAnalyzer.SC2
{
  public class AcquireBufferHelper : ImageBufferHelper
  {
    private int m_FovIndex;
    /// <summary>
    /// Keyed by bin size. The keys of this list also decide which bins IsSupported accepts.
    /// </summary>
    private SortedList<int, NanoAcquireResults> m_CaptureBuffers;
    private SortedList<int, NanoAcquireResults> m_MultiBuffers;

    /// <summary>
    /// Two FOV buffers that GetNextFov hands out in turn.
    /// </summary>
    private NanoAcquireResults[] m_FovBuffers;

    public AcquireBufferHelper()
    {
      m_FovIndex = 0;
      m_FovBuffers = new NanoAcquireResults[2];
      m_CaptureBuffers = new SortedList<int, NanoAcquireResults>();
      m_MultiBuffers = new SortedList<int, NanoAcquireResults>();
    }

    public NanoAcquireResults GetNextFov()
    {
      // The index starts at 0, so the first call returns buffer 1, then buffer 0, then buffer 1,
      // and so on.
      m_FovIndex = (m_FovIndex + 1) % 2;
      return m_FovBuffers[m_FovIndex];
    }

    public NanoAcquireResults GetSingleChannel(int binning)
    {
      if (!IsSupported(binning))
      {
        return null;
      }

      return m_CaptureBuffers[binning];
    }

    public NanoAcquireResults GetMultiChannel(int binning)
    {
      if (!IsSupported(binning))
      {
        return null;
      }

      // The views in this list point at FOV buffer 0's channels, so pixels written through either
      // one are visible through the other.
      return m_MultiBuffers[binning];
    }

    /// <summary>
    /// Allocates one h*w 16-bit buffer per channel. On failure it returns null; Error has already
    /// been set by AllocImage16, and the channels allocated so far stay tracked for FreeImages.
    /// </summary>
    private NanoAcquireResults InitializeBuffer(int h, int w, int channels)
    {
      NanoAcquireResults results = new NanoAcquireResults(h, w);
      for (int i = 0; i < channels; i++)
      {
        NanoAcquireResults.Channel channel = new NanoAcquireResults.Channel();
        channel.Data = AllocImage16(h, w);
        if (channel.Data == IntPtr.Zero)
        {
          return null;
        }
        results.Channels.Add(channel);
      }

      return results;
    }

    public bool InitializeBuffers(int h, int w)
    {
      try
      {
        // Two buffers for multiple channels of 4 images
        m_FovBuffers[0] = InitializeBuffer(h, w, 4);
        if (m_FovBuffers[0] == null)
        {
          return false;
        }
        m_FovBuffers[1] = InitializeBuffer(h, w, 4);
        if (m_FovBuffers[1] == null)
        {
          return false;
        }

        // One Buffer for the single channel images
        if (!InitializeSingleChannels(h,w))
        {
          return false;
        }

        // The multi-channel views wrap only FOV buffer 0, never buffer 1.
        if (!InitializeMultiChannels(m_FovBuffers[0]))
        {
          return false;
        }
      }
      catch (Exception ex)
      {
        m_Error = "Failed to allocate image buffers: " + ex.Message;
        return false;
      }
      return true;
    }

    private bool InitializeSingleChannels(int h, int w)
    {
      try
      {
        NanoAcquireResults wrapped = InitializeBuffer(h, w, 1);
        // The keys are added rather than assigned, so a second initialization throws on the
        // duplicate key and returns false. A null from InitializeBuffer makes Rewrap throw and
        // ends up in the same catch.
        m_CaptureBuffers.Add(1, Rewrap(wrapped, 1));
        m_CaptureBuffers.Add(2, Rewrap(wrapped, 2));
        m_CaptureBuffers.Add(4, Rewrap(wrapped, 4));

      }
      catch (Exception ex)
      {
        m_Error = "Failed to allocate single channel buffers: " + ex.Message;
        return false;
      }
      return true;
    }

    private bool InitializeMultiChannels(NanoAcquireResults fovResults)
    {
      try
      {
        m_MultiBuffers.Add(1, Rewrap(fovResults, 1));
        m_MultiBuffers.Add(2, Rewrap(fovResults, 2));
        m_MultiBuffers.Add(4, Rewrap(fovResults, 4));

      }
      catch (Exception ex)
      {
        m_Error = "Failed to allocate single channel buffers: " + ex.Message;
        return false;
      }
      return true;
    }

    private bool IsSupported(int binning)
    {
      // The supported bins are exactly the keys added by InitializeSingleChannels, so every bin is
      // rejected before initialization.
      if (!m_CaptureBuffers.ContainsKey(binning))
      {
        m_Error = "Invalid bin size, must be 1, 2, or 4";
        return false;
      }
      return true;
    }

    private NanoAcquireResults Rewrap(NanoAcquireResults results, int binning)
    {
      // Builds a header whose dimensions are divided by the bin using integer division (2048x2048
      // at bin 4 gives 512x512). The header points at the same data pointers without copying, so
      // the binned image occupies the front of the full-size allocation.
      NanoAcquireResults wrapped = new NanoAcquireResults(results.Height / binning, results.Width / binning);
      for (int i = 0; i < results.Channels.Count; i++)
      {
        NanoAcquireResults.Channel channel = new NanoAcquireResults.Channel();
        channel.Data = results.Channels[i].Data;
        wrapped.Channels.Add(channel);
      }
      return wrapped;
    }
  }
}
