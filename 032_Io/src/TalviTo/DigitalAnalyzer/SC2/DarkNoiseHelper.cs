/*
 * Builds a per-pixel dark reference from repeated frames and applies it to later multi-channel
 * acquisitions. Add sums channel 0 of each frame into one float buffer of height times width, and
 * FinalizeInput turns that sum into a per-pixel average minus the frame-wide mean, clamped at
 * zero. Correct needs SetExposureTimes first and runs FinalizeInput if frames were added since the
 * last run. It then hands every channel, with its exposure time, the dark exposure time and the
 * bias, to native RemoveNoise. Histogram, hot-pixel and maximum helpers read raw or dark data, and
 * Reset clears the buffer for a new dark set.
 */
using System;
using System.Runtime.InteropServices;
using TalviTo.IO;
using TalviTo.IO.ConfigSC;

namespace TalviTo.DigitalAnalyzer.SC2
  {
    public class DarkNoiseHelper
      {
        /// <summary>
        /// Allocates the float dark buffer of h by w pixels and sets the bias to P_MIN_INTENSITY.
        /// </summary>
        public DarkNoiseHelper (int h, int w)
          {
            InitDefaults(h, w);
          }
        /// <summary>
        /// Takes the buffer size from the key's image height and width.
        /// </summary>
        public DarkNoiseHelper(IO.ConfigSC.FovKey fov)
          {
            InitDefaults(fov.Image.Height, fov.Image.Width);
          }
        
        /// <summary>
        /// Holds the message from the last failed Correct; a successful Correct does not clear it,
        /// so it may show an earlier failure.
        /// </summary>
        public string Error
          {
            get { return m_Error ; }
          }

        /// <summary>
        /// Returns false and changes nothing when the frame size differs from the buffer; otherwise
        /// adds each 16-bit pixel of channel 0 only into the float sum, e.g. frames reading 100 and
        /// 102 at one pixel leave 202 there.
        /// </summary>
        public unsafe bool Add(NanoAcquireResults channel)
          {
            bool bReturn;
            if (channel.Height != m_H || channel.Width != m_W)
              {
                bReturn = false;
              }
            else
              {
                // The count is the divisor FinalizeInput uses to turn sums into averages.
                m_ImageCount++;
                // Clearing the flag makes the next Correct run FinalizeInput again over the new
                // data.
                m_InputComplete = false;
                IntPtr ipData = m_ImageData;

                void* ptr1 = ipData.ToPointer();
                float* pImage = (float*)ptr1;

                void* ptr2 = channel.Channels[0].Data.ToPointer();
                UInt16* pRaw = (UInt16*)ptr2;

                // Both buffers are walked as contiguous row-major arrays of h times w values, with
                // the two pointers advancing together.
                for ( int i = 0; i < m_H; i++ )
                  {
                    for ( int j = 0; j < m_W; j++ )
                      {
                        *(pImage) = *(pImage) + *(pRaw);
                        pImage++;
                        pRaw++;
                      }
                  }
                bReturn = true;
              }
            return bReturn;
          }

        /// <summary>
        /// Sums each run of 64 consecutive bins into one output bin, so output 0 covers inputs 0 to
        /// 63 and output 1 covers 64 to 127; the input must hold at least 4096 entries or indexing
        /// throws.
        /// </summary>
        public int[] BinTo64(int [] hist4096)
          {
            int iNumBins = 64;
            int j = 0;
            int[] vbins = new int[iNumBins];
            for ( int i = 0; i < iNumBins; i++ )
              {
                int iTotal = 0;
                for ( int jj = 0; jj < iNumBins; jj++ )
                  {
                    iTotal += hist4096[j];
                    j++;
                  }
                vbins[i] = iTotal;
              }
            return vbins;
          }
        
        // This takes the raw data and corrects it against the dark
        // The usual and simple operation is:
        // RawCorrected = RawData - (ExpTimeRaw/ExpTimeDrk) * DarkAvgd
        // The solution is not allowed to go past the bias.
        public unsafe bool Correct(NanoAcquireResults results)
          {
            bool bReturn = false;
            // The frame size must match the buffer, and the channel count must equal the number of
            // exposure times; m_ExpTimes starts null, so SetExposureTimes must run first.
            if (results.Height != m_H || results.Width != m_W)
              {
                m_Error = "Image dimension mismatch";
              }
            else if (results.Channels.Count != m_ExpTimes.Length)
              {
                m_Error = "Channel count mismatch";
              }
            else
              {
                // Averaging runs lazily, on the first Correct and again after any Add.
                if (m_InputComplete == false)
                  {
                    FinalizeInput();
                  }
                // Channels pair with exposure times by position: channel n uses m_ExpTimes[n].
                for (int irow = 0; irow < results.Channels.Count; irow++)
                  {
                    float ftimcol = m_ExpTimes[irow];
                    IntPtr ipDataT = results.Channels[irow].Data;
                    // The constant selects case 1, so each channel goes to native RemoveNoise
                    // along with the dark buffer, the dark exposure time and the bias.
                    const int method = 1;
                    switch (method)
                      {
                        case 1:
                          DarkImage di = new DarkImage();
                          di.Bias = m_Bias;
                          di.Data = m_ImageData;
                          di.ExpTime = m_DarkTime;
                          di.Height = m_H;
                          di.Width = m_W;
                          RemoveNoise(di, ipDataT, ftimcol);
                          break;
                        case 2:
                          float fScaleFactor = ftimcol / m_DarkTime;

                          void* ptr1 = m_ImageData.ToPointer();
                          float* pDark = (float*)ptr1;

                          void* ptr2 = ipDataT.ToPointer();
                          UInt16* pRaw = (UInt16*)ptr2;
                          int i = m_H * m_W;
                          while ( i-- > 0 )
                            {
                              UInt16 v16 = (*pRaw);
                              int l = ((int)v16) - ( int )(((*pDark) * fScaleFactor));
                              if (l < m_Bias)
                                {
                                  l = m_Bias;
                                }
                              *pRaw = (UInt16)l;
                              pRaw++;
                              pDark++;
                            }
                          break;
                      }
                  }
                // Reports success once every channel has been passed on; RemoveNoise returns
                // nothing to check.
                bReturn = true;
              }

            return bReturn;
          }

        /// <summary>
        /// Default bias floor that InitDefaults gives to m_Bias.
        /// </summary>
        private const int P_MIN_INTENSITY = 10;

        public unsafe void FinalizeInput()
          {
            // This averages the image data and reduces it prior
            // to correction.
            float fInv = m_ImageCount;
            float fmax = 0;
            float g;

            void* ptr1 = m_ImageData.ToPointer();
            float* pImage = (float*)ptr1;
            int irows = m_H * m_W;
            // First pass: each pixel sum becomes its average, and the averages are totalled in
            // fmax.
            while ( irows-- > 0 )
              {
                g = (*pImage) / fInv;
                fmax += g;
                *pImage = g;
                pImage++;
              }

            // fmax now holds the mean pixel value. For example, two frames summing to 40 and 20 in
            // a two-pixel image average to 20 and 10, giving a mean of 15.
            fmax /= m_H * m_W;

            void* ptr2 = m_ImageData.ToPointer();
            pImage = (float*)ptr2;
            irows = m_H * m_W;
            // Second pass: subtracts the mean and clamps at zero, so the example leaves 5 and 0 as
            // the per-pixel dark excess.
            while ( irows-- > 0 )
              {
                g = (*pImage) - fmax;
                if (g < 0)
                  {
                    g = 0;
                  }
                *pImage = g;
                pImage++;
              }
            // Keeps the mean that was removed from every pixel.
            m_DarkAvg = fmax;
            m_InputComplete = true;
          }

        /// <summary>
        /// Picks the topN brightest pixels of a 16-bit frame, using hist (a 4096-bin histogram of
        /// that frame) to set a threshold, and returns them sorted by ascending value so the
        /// brightest comes last.
        /// </summary>
        public unsafe NanoPixel[] GetHotPixels(IntPtr rawData, int[] hist, int topN)
          {
            void* ptr0 = rawData.ToPointer();
            UInt16* pRaw = (UInt16*)ptr0;

            NanoPixel[] pixels = new NanoPixel[topN];
            int[] values = new int[topN];
            int Length = hist.Length;
            int k = 0;
            int i = Length;
            int iTotal = 0;
            // Walks bins from the top, adding counts until at least topN pixels are covered; that
            // bin becomes threshold k. For example, counts of 1 at 4095 and 2 at 4000 with topN 2
            // give k = 4000. If the total never reaches topN, k stays 0.
            while ( i-- > 0 )
              {
                iTotal += hist[i];
                if (iTotal >= topN)
                  {
                    k = i;
                    break;
                  }
              }

            int j = 0;
            for ( int iy = 0; iy < m_H; iy++ )
              {
                for ( int ix = 0; ix < m_W; ix++ )
                  {
                    int t = *(pRaw);
                    pRaw++;
                    // Pixels above k always qualify; pixels equal to k qualify only while free
                    // slots remain.
                    if (t > k || (t == k && j < topN))
                      {
                        NanoPixel pixel = new NanoPixel(ix, iy, t);
                        int m = j;
                        // Once all slots are full, a linear search finds the smallest stored value
                        // to replace.
                        if (j == topN)
                          {
                            m = 0;
                            for ( int q = 1; q < topN; q++ )
                              {
                                if (values[q] < values[m])
                                  {
                                    m = q;
                                  }
                              }
                            // A candidate no brighter than the current minimum is dropped.
                            if (t <= values[m])
                              {
                                continue;
                              }
                          }
                        else
                          {
                            j++;
                          }
                        pixels[m] = pixel;
                        values[m] = t;
                      }
                  }
              }

            // Sorts values ascending and reorders pixels with them; slots never filled keep value
            // 0 and sort first.
            Array.Sort(values, pixels);
            return pixels;
          }

        /// <summary>
        /// Bins each dark buffer value, truncated to an int, into 4096 bins and drops anything
        /// outside 0 to 4095; before FinalizeInput the buffer holds raw sums, and after it the
        /// excess over the mean.
        /// </summary>
        public unsafe int[] GetHistogramOfDark()
          {
            int[] hist = new int [ P_HISTOGRAM_WIDTH ];
            void* ptr0 = m_ImageData.ToPointer();
            float* pm = (float*)ptr0;
            for ( int irows = 0; irows < m_H; irows++ )
              {
                for ( int icols = 0; icols < m_W; icols++ )
                  {
                    int j = (int)(*pm);
                    pm++;
                    if (j >= 0 && j < P_HISTOGRAM_WIDTH)
                      {
                        hist[j]++;
                      }
                  }
              }
            return hist;
          }

        /// <summary>
        /// Counts the chosen channel's 16-bit values into 4096 bins; values of 4096 or more are not
        /// counted.
        /// </summary>
        public unsafe int[] GetHistogramOfRaw(NanoAcquireResults results, int channel)
          {
            int[] hist = new int [ P_HISTOGRAM_WIDTH ];

            void* ptr0 = results.Channels[channel].Data.ToPointer();
            UInt16* pRaw = (UInt16*)ptr0;

            for ( int irows = 0; irows < m_H; irows++ )
              {
                for ( int b = 0; b < m_W; b++ )
                  {
                    int iVal = *pRaw;
                    pRaw++;
                    if (iVal >= 0 && iVal < P_HISTOGRAM_WIDTH)
                      {
                        hist[iVal]++;
                      }
                  }
              }
            return hist;
          }

        /// <summary>
        /// Scans channel 0 only, using this object's stored height and width, and returns 0 when
        /// every pixel is zero.
        /// </summary>
        public unsafe int GetMaxIntensity(NanoAcquireResults channel)
          {
            int iMaxIntensity = 0;

            void* ptr0 = channel.Channels[0].Data.ToPointer();
            UInt16* pRaw = (UInt16*)ptr0;

            for ( int irows = 0; irows < m_H; irows++ )
              {
                for ( int icols = 0; icols < m_W; icols++ )
                  {
                    int t = *(pRaw);
                    pRaw++;
                    if (t > iMaxIntensity)
                      {
                        iMaxIntensity = t;
                      }
                  }
              }
            return iMaxIntensity;
          }

        /// <summary>
        /// Shared by both constructors: allocates the buffer through ImageBufferHelper and leaves
        /// exposure times null until SetExposureTimes.
        /// </summary>
        private void InitDefaults(int h, int w)
          {
            m_ImageCount = 0;
            m_H = h;
            m_W = w;
            m_Buffer = new ImageBufferHelper();
            m_ImageData = m_Buffer.AllocImageFloat(h, w);
            m_InputComplete = false;
            m_ExpTimes = null;
            m_DarkTime = 0;
            m_DarkAvg = 0;
            m_Bias = P_MIN_INTENSITY;
            m_Error = "";
          }

        /// <summary>
        /// Zeroes the count and every buffer pixel and clears the finalized flag, keeping exposure
        /// times and bias, so a new dark set can be added.
        /// </summary>
        public unsafe void Reset()
          {
            m_ImageCount = 0;
            m_InputComplete = false;

            void* ptr = m_ImageData.ToPointer();
            float* ptr2 = (float*)ptr;
            for ( int irows = 0; irows < m_H; irows++ )
              {
                for ( int icols = 0; icols < m_W; icols++ )
                  {
                    *ptr2 = 0;
                    ptr2++;
                  }
              }
          }

        /// <summary>
        /// expTimes needs one entry per channel, in channel order; the array is stored by
        /// reference, so the caller's later edits show through. darkTime is stored as a float.
        /// </summary>
        public void SetExposureTimes(int[] expTimes, int darkTime)
          {
            m_ExpTimes = expTimes;
            m_DarkTime = darkTime;
          }

        // Private Methods

        [DllImport("NanoNativeHelper.dll", EntryPoint = "RemoveNoise", CallingConvention = CallingConvention.Cdecl)]
        private static extern void RemoveNoise(DarkImage noise, IntPtr raw, float expTime);

        // Private Classes

        [StructLayout(LayoutKind.Sequential)]
        private class DarkImage
          {
            /// <summary>
            /// DarkImage has sequential layout and reaches RemoveNoise marshaled as a struct, so
            /// the field order Data, Bias, ExpTime, Height, Width must stay as declared.
            /// </summary>
            public IntPtr Data;
            public float Bias;
            public float ExpTime;
            public int Height;
            public int Width;
          }

        // Private Constants

        private const int P_HISTOGRAM_WIDTH = 4096;

        // Private Variables

        private int m_ImageCount;
        /// <summary>
        /// Frame height and width, fixed at construction and checked against every acquisition.
        /// </summary>
        private int m_H;
        private int m_W;
        /// <summary>
        /// Holds h times w floats: running sums after Add, and the per-pixel excess over the mean
        /// after FinalizeInput.
        /// </summary>
        private IntPtr m_ImageData;
        private ImageBufferHelper m_Buffer;
        /// <summary>
        /// True once FinalizeInput has run; Add and Reset set it back to false.
        /// </summary>
        private bool m_InputComplete;

        private int[] m_ExpTimes;
        private float m_DarkTime;
        private float m_DarkAvg;
        /// <summary>
        /// Bias floor, passed to RemoveNoise as a float.
        /// </summary>
        private int m_Bias;
        private string m_Error;
      }
  }
