/*
 * Builds a histogram of a 16-bit image's pixel values: the base is created with 0x1000 (4096)
 * bins, and UpdateFrom12Bit counts each pixel into the bin whose index equals its value.
 */
using System;
using TalviTo.NanoIO.Constants;
using TalviTo.Utilities;

namespace TalviTo.NanoCore {
    public class NanoImageHist32 : HistogramInt32 {
        public NanoImageHist32()
            : base(0x1000) {
        }

        unsafe public void UpdateFrom12Bit(NanoImage image) {
            if (image == null) {
                throw new System.ArgumentNullException("image");
            }
            if ((image.BitFormat != NanoImageBitFormat._16U)) {
                throw new System.ArgumentException("Must be an _16U image");
            }
            int[] values = Values;
            int pixelCount = image.PixelCount;
            int numberOfBins = NumberOfBins;
            ClearValues();
            ushort* pixels = (ushort*)image.ImageDataPtr;
            for (int pixelIndex = 0; pixelIndex < pixelCount; pixelIndex++) {
                int bin = pixels[pixelIndex];
                // Values at or past the bin count fold into the last bin, so with 4096 bins a
                // pixel of 5000 counts in bin 4095.
                if (bin >= numberOfBins) {
                    bin = numberOfBins - 0x1;
                }
                values[bin] = values[bin] + 1;
            }
        }
    }
}
