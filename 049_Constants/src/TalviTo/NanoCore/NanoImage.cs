/*
 * Wraps a native image handle together with metadata, cached minimum and maximum pixel values and
 * an error message, and derives new images from it: deep copies, a 270-degree rotation, a weighted
 * 8-bit-to-BGR conversion and linear rescaling to 8-bit or 32-bit output. Each deriving method
 * allocates a new SafeIplImage sized from the source, fills it through raw pointers or
 * NanoCxCore.ConvertScale, and wraps it in a new NanoImage that the caller then owns and must
 * dispose. Most property reads go through AssertIplImage, so after Dispose closes the handle and
 * nulls the field they throw ObjectDisposedException. Failures show up as a null or false return,
 * sometimes with m_Error set.
 */
using System;
using TalviTo.IO.Constants;
using TalviTo.NanoIO.Constants;


namespace TalviTo.NanoCore
{
    public class NanoImage : IDisposable
    {
        // Data Items

        private NanoImageMetaData m_MetaData = null;
        /// <summary>
        /// Owned handle: SafeRelease closes it, and every image method takes its dimensions, depth
        /// and pixel buffer from it.
        /// </summary>
        private SafeIplImage      m_IplImage = null; // Smart pointer
        /// <summary>
        /// Set when DetermineMinMaxProperties meets the wrong depth or SaveImageToFile catches an
        /// exception; each constructor resets it to null.
        /// </summary>
        private string            m_Error;
        /// <summary>
        /// Cached pixel extremes; they stay 0 until DetermineMinMaxProperties or the setters fill
        /// them, and they are not refreshed when pixels change.
        /// </summary>
        private int               m_Max;
        private int               m_Min;

        // Methods

        public NanoImage(SafeIplImage safeImage)
        {
            // The given handle becomes owned by this object, so disposing this NanoImage closes
            // it.
            m_IplImage = safeImage;
            m_Error = null;
            m_MetaData = new NanoImageMetaData();
        }

        /// <summary>
        /// Builds a header around a caller-supplied pixel buffer: CreateNewHeader stores data at
        /// the header offset that imageData reads, so every pixel access goes straight to that
        /// buffer, which must stay valid while this image is used.
        /// </summary>
        public unsafe NanoImage(int height, int width, NanoImageBitFormat bitFormat, int nChannels, IntPtr data)
        {
            // Parameters arrive as height, width but SafeIplImage takes width first, hence the
            // swapped order.
            m_IplImage = SafeIplImage.CreateNewHeader( width, height, (int)bitFormat, nChannels, data.ToPointer());
            m_Error = null;
            m_MetaData = new NanoImageMetaData();
        }

        public NanoImage(int height, int width)
        {
            // Allocates a one-channel 16-bit unsigned image, the layout DetermineMinMaxProperties
            // and RotateImage require.
            m_IplImage = SafeIplImage.CreateNew(width,height,SafeIplImage.k_IPL_DEPTH_16U,1);
            m_Error = null;
            m_MetaData = new NanoImageMetaData();
        }

        /// <summary>
        /// Nulling both fields after release makes a second Dispose do nothing and makes later
        /// guarded reads throw instead of touching freed memory.
        /// </summary>
        private void SafeRelease()
        {
            // Clean up metadata
            if (m_MetaData != null)
            {
                ((IDisposable)m_MetaData).Dispose();
                m_MetaData = null;
            }

            // Clean up safehandle
            if (m_IplImage != null)
            {
                m_IplImage.Close();
                m_IplImage = null;
            }
        }

        public NanoImageMetaData MetaData
        {
            get { return m_MetaData; }
            set { m_MetaData = value; }
        }

        public int Height
        {
            get 
            {
                AssertIplImage();
                return m_IplImage.height; 
            }
        }

        public int Width
        {
            get 
            {
                AssertIplImage();
                return m_IplImage.width; 
            }
        }

        public int PixelCount
        {
            get 
            {
                AssertIplImage();
                return m_IplImage.nPixels; 
            }
        }

        public NanoImageBitFormat BitFormat
        {
            get 
            {
                AssertIplImage();
                // The raw depth value is cast to the enum without any check.
                return (NanoImageBitFormat)m_IplImage.depth;
            }
        }

        public int ColorDepth
        {
            get 
            {
                AssertIplImage();
                // This is the channel count, not a bit depth; images from
                // Convert8BitImageTo24BitBGR report 3.
                return m_IplImage.nChannels;
            }
        }

        public int Min
        {
            get { return m_Min; }
            set { m_Min = value; }
        }

        public int Max
        {
            get { return m_Max; }
            set { m_Max = value; }
        }

        public SafeIplImage IplImagePtr
        {
            get 
            {
                AssertIplImage();
                return m_IplImage; 
            }
            // Replaces the handle that SafeRelease will later close; null clears it, after which
            // guarded reads throw.
            set 
            {
                if (value == null)
                {
                    m_IplImage = null;
                    return;
                }
                m_IplImage = value; 
            }
        }

        public unsafe void* ImageDataPtr
        {
            get 
            {
                AssertIplImage();
                return m_IplImage.imageData;
            }
        }

        /// <summary>
        /// Scans every pixel of a 16-bit image once and stores the smallest and largest values in
        /// Min and Max. With no handle or no buffer it returns false and leaves m_Error unchanged;
        /// a depth other than 16 also returns false but sets m_Error.
        /// </summary>
        public unsafe bool DetermineMinMaxProperties()
        {
            ushort* srcPtr; // AKA srcPtr
            ushort currentValue; // AKA cur_val

            int numberOfPixels;
            ushort minValue; // AKA min_val;
            ushort maxValue; // AKA max_val;

            if (m_IplImage == null || m_IplImage.imageData == null) return false;

            if (m_IplImage.depth != 16)
            {
                m_Error = "NanoImage::DetermineMinMaxProperties - Improper image type";
                return false;
            }

            // The buffer is read as width*height consecutive ushorts.
            numberOfPixels = m_IplImage.width*m_IplImage.height;
            // Starting min at 65535 and max at 0 lets any pixel replace them; pixels 7, 300, 12
            // give Min 7 and Max 300, while zero pixels leave Min 65535 and Max 0.
            minValue = ushort.MaxValue;
            maxValue = 0;
            srcPtr = (ushort*)m_IplImage.imageData;
            int n = numberOfPixels;
            while (n-- != 0)
            {
                currentValue = (ushort)(*srcPtr++);
                if (currentValue < minValue) minValue = currentValue;
                if (currentValue > maxValue) maxValue = currentValue;
            }
            m_Min = (int)minValue;
            m_Max = (int)maxValue;
            return true;
        }

        /// <summary>
        /// Turns a one-byte-per-pixel image into a new three-channel 8-bit image whose blue, green
        /// and red bytes are the source value times the matching weight; source 200 with weights 1,
        /// 0.5, 0 becomes B 200, G 100, R 0.
        /// </summary>
        public unsafe NanoImage Convert8BitImageTo24BitBGR(float weightB, float weightG, float weightR)
        {
            byte* dstPtrB;
            byte* dstPtrG;
            byte* dstPtrR;

            float scaledValue;
            byte* srcPtr;

            int numberOfPixels;

            // Clamping each weight to 0..1 keeps every product at or below 255, so the byte mask
            // below never wraps.
            if (weightB > 1.0f) weightB = 1.0f;
            if (weightG > 1.0f) weightG = 1.0f;
            if (weightR > 1.0f) weightR = 1.0f;
            if (weightB < 0.0f) weightB = 0.0f;
            if (weightG < 0.0f) weightG = 0.0f;
            if (weightR < 0.0f) weightR = 0.0f;

            if (m_IplImage == null) return null;

            AssertIplImage();
            int height = m_IplImage.height;

            AssertIplImage();
            int width = m_IplImage.width;

            // The destination has the source's width and height, depth 8 and 3 channels.
            SafeIplImage dstImage = SafeIplImage.CreateNew(m_IplImage, 8, 3);

            // The three pointers start on bytes 0, 1 and 2 of the first pixel and each step by 3,
            // writing interleaved B, G, R triples.
            dstPtrB = (byte*)dstImage.imageData;
            dstPtrG = dstPtrB + 1;
            dstPtrR = dstPtrG + 1;

            srcPtr = (byte*)m_IplImage.imageData;

            numberOfPixels = dstImage.height*dstImage.width;
            int n = numberOfPixels;
            while (n-- != 0)
            {
                // The uint cast truncates the product, so 201*0.5 = 100.5 is stored as 100.
                scaledValue = (float)(*srcPtr++);
                *dstPtrB = (byte)((uint)(scaledValue*weightB) & 0x00ff);
                dstPtrB += 3;
                *dstPtrG = (byte)((uint)(scaledValue*weightG) & 0x00ff);
                dstPtrG += 3;
                *dstPtrR = (byte)((uint)(scaledValue*weightR) & 0x00ff);
                dstPtrR += 3;
            }
            return new NanoImage(dstImage);
        }

        /// <summary>
        /// Deep copy: a new buffer with the same size, depth and channel count is filled byte by
        /// byte, so the two images share no pixels; returns null when there is no handle.
        /// </summary>
        public unsafe NanoImage CopyImage()
        {
            // Create a new image that is a duplicate of the current image
            if (m_IplImage == null) return null;

            int height = m_IplImage.height;

            int width = m_IplImage.width;

            SafeIplImage dstImage = SafeIplImage.CreateNew(m_IplImage, m_IplImage.depth, m_IplImage.nChannels);

            byte* srcPtr = (byte*)m_IplImage.imageData;
            byte* dstPtr = (byte*)dstImage.imageData;

            int numberOfPixels = width * height;
            // Bytes = pixels * channels * bytes per channel, the last taken from the low byte of
            // depth; a 10 by 10 image of depth 16 with one channel gives 100*1*2 = 200 bytes.
            int numberOfBytes = numberOfPixels * m_IplImage.nChannels * ((m_IplImage.depth & 0xFF) / 8);
            for (int i = 0; i < numberOfBytes; ++i)
            {
                *dstPtr++ = *srcPtr++;
            }
            return new NanoImage(dstImage);
        }

        /// <summary>
        /// Only 270 degrees on a 16-bit image is handled; any other angle or depth returns null.
        /// </summary>
        public unsafe NanoImage RotateImage(int degrees)
        {
            // Note: the only rotation supported is 270 degrees
            if (degrees != 270) return null;
            if (m_IplImage == null) return null;

            int height = m_IplImage.height;

            int width = m_IplImage.width;

            if (m_IplImage.depth != 16) return null;

            // CreateNew takes width first, so the new image is height pixels wide and width pixels
            // tall.
            SafeIplImage dstImage = SafeIplImage.CreateNew(height, width, SafeIplImage.k_IPL_DEPTH_16U, 1);

            ushort* srcPtr = (ushort*)m_IplImage.imageData;
            ushort* dstPtr = (ushort*)dstImage.imageData;
            ushort* tmpPtr;

            var xVal = 0;
            for (int y = 0; y < height; y++)
            {
                // For source row y the cursor starts one row past the end of the destination, in
                // column y, and moves up one destination row (height pixels) before each write.
                // Source pixel x of row y therefore lands in destination row width-1-x, column y.
                // With width 3 and height 2, row 0 writes indices 4, 2, 0.
                tmpPtr = dstPtr + (width * height) + xVal;
                int n = width;
                while (n-- != 0)
                {
                    tmpPtr -= height;
                    *tmpPtr = *srcPtr++;
                }
                xVal++;
            }
            return new NanoImage(dstImage);
        }

        /// <summary>
        /// Same as ScaleImageTo255 with the output format fixed to 8-bit.
        /// </summary>
        public NanoImage ScaleImageTo8Bit(int scaleMin, int scaleMax)
        {
            return ScaleImageTo255(scaleMin, scaleMax, 8);
        }

        /// <summary>
        /// Maps scaleMin..scaleMax linearly onto 0..255 in a new one-channel image of the requested
        /// format; any format other than 8 or 32 becomes 32.
        /// </summary>
        public NanoImage ScaleImageTo255(float scaleMin, float scaleMax, int format)
        {
            // Scale input 16U or 32F image to 8U or 32F

            SafeIplImage srcImage = m_IplImage;
            if (srcImage == null)
            {
                return null;
            }

            if (format != 8 && format != 32 )
            {
                format = 32;
            }

            SafeIplImage dstImage = SafeIplImage.CreateNew(srcImage, format, 1);

            // A negative lower bound is raised to 0, and a span under 1, including an inverted
            // one, falls back to 0..255, so the division below never divides by zero or by a
            // negative span.
            if (scaleMin < 0) scaleMin = 0;
            if(scaleMax-scaleMin < 1)
            {
                scaleMax = 255;
                scaleMin = 0;
            }

            // scale and shift satisfy scaleMin*scale+shift = 0 and scaleMax*scale+shift = 255; for
            // 100..1123, scale is 255/1023 ≈ 0.249 and shift ≈ -24.9.
            float scale = (float)(255.0 / (scaleMax - scaleMin));
            float shift = (float)(-scale * (double)scaleMin);

            NanoCxCore.ConvertScale(m_IplImage, dstImage, scale, shift);

            return new NanoImage(dstImage);
        }

        /// <summary>
        /// Any exception from NanoCxCore.SaveImage becomes a false return, with its message kept in
        /// m_Error.
        /// </summary>
        public bool SaveImageToFile(string fullpathname)
        {
            // Check for image size and source type
            try
            {
                NanoCxCore.SaveImage(fullpathname, m_IplImage);
            }
            catch(Exception exception)
            {
                m_Error = exception.Message;
                return false;
            }

            return true;
        }

        /// <summary>
        /// Guard shared by most accessors: a null field or a closed handle raises
        /// ObjectDisposedException before native memory is read.
        /// </summary>
        private void AssertIplImage()
        {
            if (m_IplImage == null || m_IplImage.IsClosed)
            {
                throw new ObjectDisposedException("Private SafeIplImage member has been disposed.");
            }
        }

        /// <summary>
        /// Writes into an existing 8-bit destination instead of allocating one. It returns false
        /// unless both images and handles exist, the source has depth 16, the destination has depth
        /// 8 and their widths and heights match. The range is clamped and scaled as in
        /// ScaleImageTo255.
        /// </summary>
        public static bool Scale16UTo8U(NanoImage src, NanoImage dst, float scaleMin, float scaleMax)
        {
            // min_val & max_val are limits in the src image to be convered to the new dst image, which has min 0, max 255

            SafeIplImage srcImage;
            SafeIplImage dstImage;
            float scale;
            float shift;

            if (src == null || dst == null) return false;

            srcImage = src.m_IplImage;
            dstImage = dst.m_IplImage;

            if (srcImage == null || dstImage == null) return false;

            if (srcImage.depth != 16 || dstImage.depth != 8) return false;

            if (srcImage.width != dstImage.width || srcImage.height != dstImage.height)
                return false;

            if (scaleMin < 0) scaleMin = 0;
            if (scaleMax - scaleMin < 1)
            {
                scaleMax = 255;
                scaleMin = 0;
            }

            scale = (float)(255.0 / (scaleMax - scaleMin));
            shift = (float)(-scale * (double)scaleMin);

            // Convert 16U to 8U
            NanoCxCore.ConvertScale(srcImage, dstImage, scale, shift);

            return true;
        }

        #region IDispoable Implementation
        // Implement IDisposable. 
        // Do not make this method virtual.
        // A derived class should not be able to override this method.
        public void Dispose()
        {
            Dispose(true);
            // This object will be cleaned up by the Dispose method.
            // Therefore, you should call GC.SupressFinalize to
            // take this object off the finalization queue
            // and prevent finalization code for this object
            // from executing a second time.
            GC.SuppressFinalize(this);
        }

        // Dispose(bool disposing) executes in two distinct scenarios.
        // If disposing equals true, the method has been called directly
        // or indirectly by a user's code. Managed and unmanaged resources
        // can be disposed.
        // If disposing equals false, the method has been called by the 
        // runtime from inside the finalizer and you should not reference 
        // other objects. Only unmanaged resources can be disposed.
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                // If disposing equals true, dispose all managed 
                // and unmanaged resources.
                // Dispose managed resources.

                SafeRelease();
            }
        }
        #endregion
    }
}
