using System;


namespace TalviTo.DigitalAnalyzer.ServiceTool
{
    //
    //  Obtain MinMax of a stream of 16-bit values, clipped by small percentages (ClipPctHigh, etc.)
    //    by using a 16-bit histogram
    //
    public class ImageRange16
    {
        private const int RANGE16BIT = 65536;

        /// <summary>
        /// One bucket per 16-bit value, reused for every image.
        /// </summary>
        private int[] m_Hist16;                 // Internal histograph for 16-bit values

        /// <summary>
        /// These are fractions of the pixel count, not percentages; 0.01 clips 1%.
        /// </summary>
        public double      ClipPctHigh;         // Percent to ignore at the high end
        public double      ClipPctLow;          // Percent to ignore at the low end

        public int Min;                         // Minimum value found in image
        public int Max;                         // Maximum value found in image

        public ImageRange16()
        {
            m_Hist16    = new int[RANGE16BIT];
            ClipPctHigh = 0.01;
            ClipPctLow  = 0.01;

            // Min and Max start inverted, so the first value scanned replaces both.
            Min         = 65535;
            Max         = 0;
        }

        //  Zero out the counts in the whole histogram (65536 buckets)
        //
        private void ClearHist()
        {
            // The histogram is reused, so it must be cleared before each new image.
            for (int idx = RANGE16BIT; idx-- > 0;) 
                m_Hist16[idx] = 0;
        }

        //  Build a histogram of the specified length where each pixel is 16-bits deep
        //
        private unsafe void CalcHist(IntPtr data, int pxCnt)
        {
            ushort* pxPtr = (ushort*)data.ToPointer();

            for (int rem = pxCnt; rem-- > 0;)
                m_Hist16[*pxPtr++]++;
        }

        //  Calculate an adjusted minimum that removed the bottom ClipPctLow part of
        //    the values. This method assumes the Histogram has already been filled
        //    in.
        //
        private int CalcMin(int pxCnt)
        {
            // For example, 262144 pixels at 0.01 gives a limit of 2621. A limit of 0 is met at
            // bucket 0, so Min becomes 0.
            int           pxLowLimit = (int)(pxCnt * ClipPctLow);
            int           calcLow    = 65535;
            int           accSum     = 0;
            
            // The increment happens in the condition, so the body sees idx counting up from 0.
            for (int idx = -1; idx++ < RANGE16BIT;)
            {
                accSum += m_Hist16[idx];

                if (accSum >= pxLowLimit)
                {
                    calcLow = idx;
                    break;
                }
            }
            return calcLow;
        }

        //  Calculate an adjusted maximum that removed the top ClipPctHigh part of
        //    the values. This method assumes the Histogram has already been filled
        //    in.
        //
        private int CalcMax(int pxCnt)
        {
            int           pxHighLimit = (int)(pxCnt * ClipPctHigh);
            int           calcHigh    = 0;
            int           accSum      = 0;

            // The body sees idx counting down from 65535 to 0.
            for (int idx = RANGE16BIT; idx-- > 0;)
                {
                accSum += m_Hist16[idx];

                if (accSum >= pxHighLimit)
                {
                    calcHigh = idx;
                    break;
                }
            }
            return calcHigh;
        }

        /// <summary>
        /// The plain minimum and maximum of all pixels, with no clipping.
        /// </summary>
        public unsafe void GetRange(IntPtr data, int pxCnt)
        {
            int      calcLow  = 65535;
            int      calcHigh = 0;
            ushort  *pxPtr    = (ushort*)data.ToPointer();

            for (int rem = pxCnt; rem-- > 0;)
            {
                int thisValue = *pxPtr++;

                if (thisValue > calcHigh)
                    calcHigh = thisValue;
                if (thisValue < calcLow)
                    calcLow = thisValue;
            }
            Min = calcLow;
            Max = calcHigh;
        }

        //  Obtain a new minimum and maximum from the specified byte buffer
        //
        public void GetRangeClipped(IntPtr data, int pxCnt)
        {
            ClearHist();
            CalcHist(data, pxCnt);
            // CalcMin and CalcMax read the histogram, so it must first be rebuilt for this pxCnt.
            Min = CalcMin(pxCnt);
            Max = CalcMax(pxCnt);
        }
    }
}
