#define PIXELS_AS_UNSIGNED_SHORTS

using System;

namespace TalviTo.AnalyzerLib
{
    public class AutoFocusScorer
    {
#if PIXELS_AS_UNSIGNED_SHORTS
        private unsafe static void ScoreMethod1(ChannelResults autofocusResults, Int32 height, Int32 width, AFSliceResults slice)
        {
            UInt16* image = (UInt16*)autofocusResults.destination.ToPointer();
            Int64 sum = 0;
            UInt64 sof3x3 = 0;
            UInt16 localMin = UInt16.MaxValue;
            UInt16 localMax = 0;
            for (int yy = 2; yy < height - 2; yy++)
            {
                UInt16* row = image;
                row += width * yy + 2;
                for (int xx = 2; xx < width - 2; xx++)
                {
                    UInt16 p = *row;
                    sum += p;
                    UInt32 result = 0;
                    result += (UInt32)(4 * p);              // center 
                    result -= *(row - 2 * width);           // north
                    result -= *(row + 2 * width);           // south
                    result -= *(row - 2);                   // west
                    result -= *(row + 2);                   // east
                    result *= result;                //sof3x3 focus quality of 1 pixel    
                    sof3x3 += result;
                    if (localMin > p)
                        localMin = p;
                    if (localMax < p)
                        localMax = p;
                    row++;
                }
            }
            slice.minIntensity = localMin;
            slice.avgIntensity = (UInt16)((sum) / (height - 4) / (width - 4));
            slice.maxIntensity = localMax;
            slice.score = (Double)sof3x3 / (Double)sum;
        }

        private unsafe static void ScoreMethod2(ChannelResults autofocusResults, Int32 height, Int32 width, AFSliceResults slice)
        {
            UInt16* image = (UInt16*)autofocusResults.destination.ToPointer();
            Int64 sum = 0;
            UInt64 sof3x3 = 0;
            Int32 regionSize = 8;
            Int32 regionArraySize = regionSize * regionSize;
            UInt64[] regionScore = new UInt64[regionArraySize];
            Int32 regionRowSize = height / regionSize;
            Int32 regionColSize = width / regionSize;
            UInt16 localMin = UInt16.MaxValue;
            UInt16 localMax = 0;
            for (int yy = 2; yy < height - 2; yy++)
            {
                Int32 regy = Math.Min(yy / regionRowSize, regionSize - 1);
                UInt16* row = image;
                row += width * yy + 2;
                for (int xx = 2; xx < width - 2; xx++)
                {
                    Int32 regx = Math.Min(xx / regionColSize, regionSize - 1);
                    UInt16 p = *row;
                    sum += p;
                    UInt32 result = 0;
                    result += (UInt32)(4 * p);              // center 
                    result -= *(row - width);               // north
                    result -= *(row - 1);                   // west
                    result -= *(row + 1);                   // east
                    result -= *(row + width);               // south
                    result *= result;                //sof3x3 focus quality of 1 pixel
                    // Depend on integer overflow to preserver low-order bits that use to be truncated
                    regionScore[regy * regionSize + regx] += result;
                    if (localMin > p)
                        localMin = p;
                    if (localMax < p)
                        localMax = p;
                    row++;
                }
            }

            // Log plot converts exponential distribution to a more Gaussian distribution
            // and spreads out the large values that hog all the bits and crop of the low-order.
            Array.Sort(regionScore);
            UInt64 max = regionScore[regionArraySize - 1];
            UInt64 beforeMax = regionScore[regionArraySize - 2];
            UInt64 delta = max - beforeMax;

            if (delta > 0)
            {
                regionScore[regionArraySize - 1] = (UInt64)Math.Log10(delta) + beforeMax;
            }
            // The region sort above ensures the correct low-order bits are kept locally
            // and the low order bits are kept in the top 8x8 sum
            for (int i = 0; i < regionArraySize; i++) sof3x3 += regionScore[i];

            slice.minIntensity = localMin;
            slice.avgIntensity = (UInt16)((sum) / (height - 4) / (width - 4));
            slice.maxIntensity = localMax;
            slice.score = (Double)sof3x3 / (Double)sum;
        }
#endif
        public static Boolean Score(ChannelResults autofocusResults, Int32 height, Int32 width, Int32 method, AFSliceResults slice)
        {
            if (method == 1)
                ScoreMethod1(autofocusResults, height, width, slice);
            else if (method == 2)
#if PIXELS_AS_UNSIGNED_SHORTS
                ScoreMethod2(autofocusResults, height, width, slice);
#endif
            else
                return false;
            return true;
        }
    }
}
