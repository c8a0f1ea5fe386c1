/*
 * Builds an averaged dark frame from repeated 16-bit captures and uses it to remove dark noise
 * from later images, with helpers for histograms, hot pixels and peak intensity. Add sums the
 * first channel of each frame into a float buffer. FinalizeInput turns that sum into a per-pixel
 * mean with the frame-wide mean subtracted, and Correct passes that frame, its exposure time and a
 * bias floor to a native routine once per channel. SetExposureTimes must be called before Correct,
 * which reads the per-channel exposure list. Reset clears the accumulator for a new series, and
 * every pixel loop relies on images matching the height and width given at construction.
 */
using System;
using System.Runtime.InteropServices;
using TalviTo.IO.ConfigSC;
using TalviTo.DigitalAnalyzer.SC2;

namespace TalviTo.Imaging
{
    public class DarkNoiseHelper
    {
        /// <summary>
        /// Sequential layout fixes the field order that the native RemoveNoise call receives;
        /// because this is a class, it is marshalled by reference, so reordering or retyping these
        /// fields changes what the native side reads.
        /// </summary>
        [StructLayoutAttribute(LayoutKind.Sequential)]
        class DarkImage
        {
            public IntPtr Data;
            public float Bias;
            public float ExpTime;
            public int Height;
            public int Width;
        }

        [DllImport("NanoNativeHelper.dll", CallingConvention = CallingConvention.Cdecl)]
        extern static void RemoveNoise(DarkImage noise, IntPtr raw, float expTime);

        private int m_ImageCount;
        private int m_H;
        private int m_W;
        private IntPtr m_ImageData;
        private ImageBufferHelper m_Buffer;
        private bool m_InputComplete;
        /// <summary>
        /// One exposure time per channel; its length is the channel count that Correct requires.
        /// </summary>
        private int[] m_ExpTimes;
        private float m_DarkTime;
        private float m_DarkAvg;
        /// <summary>
        /// Lower bound handed to the native call as Bias; it defaults to 10.
        /// </summary>
        private int m_Bias;
        private string m_Error;

        public DarkNoiseHelper(int h, int w)
        {
            InitDefaults(h, w);
        }

        public DarkNoiseHelper(FovKey fov)
        {
            InitDefaults(fov.Image.Height, fov.Image.Width);
        }

        public string Error
        {
            get { return m_Error; }
        }

        public bool Add(NanoAcquireResults channel)
        {
            // Mismatched sizes are rejected without touching m_Error or the image count.
            if (channel.Height != m_H || channel.Width != m_W)
            {
                return false;
            }

            m_ImageCount++;
            // Marks the average as stale so the next Correct recomputes it through FinalizeInput.
            m_InputComplete = false;

            unsafe
            {
                float* darkData = (float*)m_ImageData.ToPointer();
                // Only the first channel is accumulated; each 16-bit pixel is added into the
                // matching float sum.
                ushort* rawData = (ushort*)channel.Channels[0].Data.ToPointer();
                for (int y = 0; y < m_H; y++)
                {
                    for (int x = 0; x < m_W; x++)
                    {
                        *darkData++ += *rawData++;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Collapses 4096 bins into 64 by summing runs of 64 consecutive bins, so output bin 1
        /// holds bins 64 to 127; the input needs at least 4096 entries or the read goes out of
        /// range.
        /// </summary>
        public int[] BinTo64(int[] hist4096)
        {
            int bins = 64;
            int n = 0;

            int[] newHist = new int[bins];

            for (int B = 0; B < bins; B++)
            {
                int count = 0;
                for (int b = 0; b < bins; b++)
                {
                    count += hist4096[n++];
                }
                newHist[B] = count;
            }

            return newHist;
        }
        
        public bool Correct(NanoAcquireResults results)
        {
            // Make sure image is compatible with accumulated image.
            if (results.Height != m_H || results.Width != m_W)
            {
                m_Error = "Image dimension mismatch";
                return false;
            }
            // m_ExpTimes must be set by SetExposureTimes first; while it is null, this Length read
            // throws.
            if (results.Channels.Count != m_ExpTimes.Length)
            {
                m_Error = "Channel count mismatch";
                return false;
            }

            // Dng Subtraction mode
            const int ClipWriteBack = 1;

            // Averaging runs here only if Add has been called since the last finalize.
            if (!m_InputComplete)
            {
                FinalizeInput();
            }

            // Go through each image buffer
            for (int i = 0; i < results.Channels.Count; i++)
            {
                float expTime = m_ExpTimes[i];
                IntPtr rawData = results.Channels[i].Data;

                // There are 2 types of "corrected" images... 
                if (ClipWriteBack == 1)
                {
                    // ClipWriteBack is the constant 1, so every channel takes this native call. It
                    // receives the raw 16-bit pointer together with the dark frame, the dark
                    // exposure time m_DarkTime and the channel's own exposure time.
                    DarkImage img = new DarkImage();
                    img.Bias = m_Bias;
                    img.Data = m_ImageData;
                    img.ExpTime = m_DarkTime;
                    img.Height = m_H;
                    img.Width = m_W;
                    RemoveNoise(img, rawData, expTime);
                }
                else if (ClipWriteBack == 2)
                {
                    float tScaler = expTime / m_DarkTime;
                    unsafe
                    {
                        float* darkData = (float*)m_ImageData.ToPointer();
                        ushort* rawData2 = (ushort*)rawData.ToPointer();
                        int n = m_H * m_W;
                        while (n-- > 0)
                        {
                            int new_raw = (*rawData2) - (int)((*darkData++) * tScaler);
                            if (new_raw < m_Bias)
                            {
                                new_raw = m_Bias;
                            }
                            *rawData2++ = (ushort)(new_raw);
                        }
                    }
                }
            }
            return true;
        }

        public void FinalizeInput()
        {
            // With no frames added, fC is 0 and the float division yields infinity or NaN instead
            // of throwing.
            float fC = this.m_ImageCount;
            float darkSum = 0f;

            // Compute average image and accumulated dark
            unsafe
            {
                float* data = (float*)m_ImageData.ToPointer();
                int n = m_H * m_W;
                float avg_dark;

                while (n-- > 0)
                {
                    // Each sum becomes a mean, and darkSum collects the means to get the
                    // frame-wide mean.
                    avg_dark = *data / fC;
                    darkSum += avg_dark;
                    *data++ = avg_dark;
                }

                // Compute average
                darkSum /= (m_H * m_W);

                // Remove excess by making avg=0
                data = (float*)m_ImageData.ToPointer();
                n = m_H * m_W;
                while (n-- > 0)
                {
                    // Example: a pixel with mean 10 in a frame whose mean is 4 becomes 6, while a
                    // pixel with mean 3 goes to -1 and is clamped to 0.
                    float temp = *data - darkSum;
                    if (temp < 0)
                    {
                        temp = 0;
                    }
                    *data = temp;
                    data++;
                }
            }

            m_DarkAvg = darkSum;
            m_InputComplete = true;
        }
        
        /// <summary>
        /// Returns up to topN pixels with the highest raw values, sorted by ascending value; hist
        /// is read as a count of pixels per value.
        /// </summary>
        public unsafe NanoPixel[] GetHotPixels(IntPtr rawData, int[] hist, int topN)
        {
            NanoPixel[] pixels = new NanoPixel[topN];
            int[] uints = new int[topN];

            int nCounts = hist.Length;
            int intTh = 0;
            int nCount = nCounts;
            int accum = 0;
            // Walks from the top bin down until at least topN counts lie at or above it, and that
            // bin becomes the cutoff. Example: 2 counts at 4095 and 3 at 4000 with topN 4 give a
            // cutoff of 4000. If the total never reaches topN, the cutoff stays 0.
            while (nCount-- > 0)
            {
                accum += hist[nCount];
                if (accum >= topN)
                {
                    intTh = nCount;
                    break;
                }
            }

            // Find TopN pixels in Images
            int n = 0;
            ushort* data = (ushort*)rawData.ToPointer();

            for (int y = 0; y < m_H; y++)
            {
                for (int x = 0; x < m_W; x++)
                {
                    int val = *data++;
                    // Pixels below the cutoff are skipped; a pixel equal to the cutoff enters only
                    // while slots are still free.
                    if (val > intTh || (val == intTh && n < topN))
                    {
                        NanoPixel np = new NanoPixel(x, y, val);
                        int m = n;
                        // Once all topN slots are filled, the slot with the smallest value is
                        // found and replaced only by a strictly larger pixel.
                        if (n == topN)
                        {
                            m = 0;
                            for (int q = 1; q < topN; q++)
                            {
                                if (uints[q] < uints[m])
                                {
                                    m = q;
                                }
                            }
                            if (val <= uints[m])
                            {
                                continue;
                            }
                        }
                        else
                        {
                            n++;
                        }
                        pixels[m] = np;
                        uints[m] = val;
                    }
                }
            }

            // Sort version of uints and pixels both. (so we can select some pixels, 
            // like top-10% entries)
            Array.Sort(uints, pixels);
            // The sort above uses uints as keys and reorders pixels in step with them; unfilled
            // slots keep value 0 and a null pixel, so they sort to the front.
            return pixels;
        }

        public unsafe int[] GetHistogramOfDark()
        {
            int[] newHist = new int[4096];
            float* data = (float*)m_ImageData.ToPointer();
            for (int y = 0; y < m_H; y++)
            {
                for (int x = 0; x < m_W; x++)
                {
                    // Float means are truncated toward zero, so 12.9 is counted in bin 12; values
                    // at or above 4096 are dropped.
                    int intIndex = (int)(*data++);
                    if (intIndex >= 0 && intIndex < 4096)
                    {
                        newHist[intIndex]++;
                    }
                }
            }
            return newHist;
        }

        public unsafe int[] GetHistogramOfRaw(NanoAcquireResults results, int channel)
        {
            int[] newHist = new int[4096];
            ushort* data = (ushort*)results.Channels[channel].Data.ToPointer();
            for (int y = 0; y < m_H; y++)
            {
                for (int x = 0; x < m_W; x++)
                {
                    // Raw values of 4096 or more fall outside the histogram and are not counted.
                    int intIndex = *data++;
                    if (intIndex >= 0 && intIndex < 4096)
                    {
                        newHist[intIndex]++;
                    }
                }
            }
            return newHist;
        }

        public unsafe int GetMaxIntensity(NanoAcquireResults channel)
        {
            int max = 0;
            // Only the first channel is scanned, and an all-zero image returns 0.
            ushort* data = (ushort*)channel.Channels[0].Data.ToPointer();
            for (int y = 0; y < m_H; y++)
            {
                for (int x = 0; x < m_W; x++)
                {
                    int val = *data++;
                    if (val > max)
                    {
                        max = val;
                    }
                }
            }
            return max;
        }

        private void InitDefaults(int h, int w)
        {
            m_ImageCount = 0;

            m_H = h;
            m_W = w;
            m_Buffer = new ImageBufferHelper();
            // The accumulator belongs to a private ImageBufferHelper, so its memory lives until
            // that helper is disposed or finalized.
            m_ImageData = m_Buffer.AllocImageFloat(h, w);
            m_InputComplete = false;
            
            m_ExpTimes = null;
            m_DarkTime = 0;
            m_DarkAvg = 0;
            m_Bias = 10;
            m_Error = "";
        }
        
        public unsafe void Reset()
        {
            m_ImageCount = 0;
            m_InputComplete = false;

            // AllocHGlobal leaves memory uninitialized, so zeroing every float here gives Add a
            // clean sum to start from.
            float* image = (float*)m_ImageData.ToPointer();
            for (int y = 0; y < m_H; y++)
            {
                for (int x = 0; x < m_W; x++)
                {
                    *image++ = 0f;
                }
            }
        }

        public void SetExposureTimes(int[] expTimes, int darkTime)
        {
            // The array is stored, not copied, and darkTime becomes the dark frame's exposure time
            // handed to the native call.
            m_ExpTimes = expTimes;
            m_DarkTime = darkTime;
        }
    }
}
