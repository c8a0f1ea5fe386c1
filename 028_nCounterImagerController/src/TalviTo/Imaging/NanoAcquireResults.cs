/*
 * Holds unmanaged 16-bit image buffers from an acquisition, one per channel, all sharing one
 * height and width, and works on them through raw pointers. CopyTo and Copy move a channel into a
 * NanoImage, GetAverage and Subtract scan or change pixels in place, and ToObdavo hands the same
 * pointers to an AcquireResults. Each routine reads exactly Height × Width UInt16 values, so every
 * channel's Data must point to at least that much memory.
 */
using TalviTo.AnalyzerLib;
using TalviTo.NanoCore;
using TalviTo.NanoIO.Constants;
using System;
using System.Collections.Generic;

namespace TalviTo.Imaging
{
    public class NanoAcquireResults
    {
        private List<Channel> m_Channels;
        private int m_Height;
        private int m_Width;

        public NanoAcquireResults(int h, int w)
        {
            m_Channels = new List<Channel>();
            m_Height = h;
            m_Width = w;
        }
        public List<Channel> Channels
        {
            get { return m_Channels; }
        }
        public int Height { get { return m_Height; } }
        public int Width { get { return m_Width; } }

        public unsafe bool CopyTo(NanoImage buffer, int iChannel)
        {
            // Only the upper bound is checked; the destination image must hold at least Height ×
            // Width 16-bit pixels.
            if (iChannel >= m_Channels.Count) return false;

            IntPtr ptr = m_Channels[iChannel].Data;
            UInt16 *dest = (UInt16*)buffer.ImageDataPtr;
            UInt16* src = (UInt16*)ptr.ToPointer();
            int count = m_Height * m_Width;
            while (count-- > 0) *dest++ = *src++;
            return true;
        }
        public static NanoImage Copy(NanoAcquireResults results, ImageBufferHelper buffer, int channel)
        {
            // allocate the raw image memory in controlled block (ImageBuffer)
            IntPtr dataPtr = buffer.AllocImage16(results.Height, results.Width);
            // The image memory comes from the caller's ImageBufferHelper, so that helper owns the
            // pixels, not this object.
            NanoImage image = new NanoImage(results.Height, results.Width, NanoImageBitFormat.NANO_IMG_FMT_16BPP_UNSIGNED, 1, dataPtr);

            results.CopyTo(image, channel);
            return image;
        }
        public unsafe double GetAverage(int channel)
        {
            int total = (this.m_Height * this.m_Width);
            int count = total;
            double sum = 0.0;
            UInt16* data = (UInt16 *)m_Channels[channel].Data.ToPointer();
            while(count-- > 0) sum += *data++;
            // The division is done in double, so an empty image (0 × w) gives 0.0 / 0, which is
            // NaN rather than an exception.
            return (sum/total);
        }
        public unsafe void Subtract(int channel, double bias)
        {
            int count = (this.m_Height * this.m_Width);
            // The bias is truncated toward zero, so 100.7 subtracts 100, and a pixel of 80 clamps
            // to 0 instead of wrapping.
            int bits = (int)bias;
            UInt16* data = (UInt16*)m_Channels[channel].Data.ToPointer();
            while (count-- > 0)
            {
                int i = *data - bits;
                if (i < 0)
                    i = 0;
                *data++ = (UInt16)i;
            }
        }
        public AcquireResults ToObdavo()
        {
            AcquireResults results = new AcquireResults();
            foreach(Channel channel in Channels)
            {
                ChannelResults channelResults = new ChannelResults();
                // The pointer is shared, not copied, so the result reads the same memory this
                // object and its later Subtract calls change.
                channelResults.destination = channel.Data;
                results.channelResultsList.Add(channelResults);
            }
            return results;
        }
        public class Channel
        {
            public IntPtr Data;
            public double MeasuredIntensity;
        }
    }
}
