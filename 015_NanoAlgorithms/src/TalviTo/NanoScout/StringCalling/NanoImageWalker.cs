/*
 * Copies a rectangle of pixels centered on a spot's centroid from an image's integer pixel buffer
 * into a preallocated array. SetNanoImage stores the buffer pointer and the image size and
 * invalidates any window. SetROI checks and stores the window. FillDataArray then copies it row by
 * row into Data, and DataCnt gives the entry count. Data is sized once for the constructor's
 * largest radii and reused by every fill.
 */
using System;
using TalviTo.NanoCore;


namespace TalviTo.NanoScout.StringCalling
{
    public class NanoImageWalker : IDisposable
    {
        #region Members

        /// <summary>
        /// Pixels are read as ints, row-major with m_ImageWidth per row, and Dispose never releases
        /// this pointer.
        /// </summary>
        unsafe private int* m_IntImageData = null;
        private int m_ImageHeight;
        private int m_ImageWidth;

        // Window params
        private int m_RoiHeight;
        private int m_RoiWidth;
        private int m_RoiIndStartX;
        private int m_RoiIndStartY;
        /// <summary>
        /// True only after a successful SetROI, until SetNanoImage is given a non-null image or the
        /// private SetROI fails.
        /// </summary>
        private bool m_RoiIsValid = false;

        // preallocate data needed
        private int[] m_Data;
        private int m_MaxRadiusX;
        private int m_MaxRadiusY;
        private int m_DataCnt;
        #endregion // members

        #region Constructor
        public NanoImageWalker(int maxRadiusX, int maxRadiusY)
        {
            m_MaxRadiusX = maxRadiusX;
            m_MaxRadiusY = maxRadiusY;
            // A radius r spans 2r + 1 pixels, so radii 3 and 2 give 7 * 5 = 35 entries.
            m_Data = new int[ (maxRadiusX*2 + 1) * (maxRadiusY*2 + 1) ];
            m_DataCnt = 0;
        } //c'tor

        private void ReleaseData()
        {
            m_Data = null;
        }
        #endregion // ctors

        #region Properties
        public int[] Data
        {
            get { return m_Data; }
        } //array

        public int DataCnt
        {
            get { return m_DataCnt; }
        }

        public int MaxRadiusX
        {
            get { return m_MaxRadiusX; }
        }

        public int MaxRadiusY
        {
            get { return m_MaxRadiusY; }
        }
        #endregion // Properties

        /// <summary>
        /// With no valid window, nothing is copied and the result is true. DataCnt is set before
        /// any check, so after a false return it can count entries that were never written.
        /// </summary>
        unsafe public bool FillDataArray()
        {
            if (m_RoiIsValid)
            {
                int counter = 0;
                int y = 0;
                int height = m_RoiHeight;
                int imgW = m_RoiWidth * height;

                m_DataCnt = imgW;
                if (imgW > m_Data.Length)
                    return false;

                while (y < height)
                {
                    int x = 0;
                    int imgY = m_RoiIndStartY + y;
                    if ((imgY < 0) || (imgY >= m_ImageHeight))
                        return false;

                    int offset = m_ImageWidth * imgY;

                    while (x < m_RoiWidth)
                    {
                        int realX = m_RoiIndStartX + x;
                        if ((realX < 0) || (realX >= m_ImageWidth))
                            return false;

                        // The pointer read has no bounds check of its own, which is why the row
                        // and column are tested first.
                        m_Data[counter] = m_IntImageData[offset + realX];

                        counter++;
                        x++;
                    }
                    y++;
                }
            }
            return true;
        }

        /// <summary>
        /// Set NanoImage.
        /// </summary>
        unsafe public bool SetNanoImage(NanoImage image)
        {
            // A null image returns false before touching anything, so any earlier window stays
            // valid.
            if (null == image)
                return false;

            m_ImageHeight = image.Height;
            m_ImageWidth = image.Width;

            // A window checked against the previous image must not be used with this one.
            m_RoiIsValid = false;


            void* p = image.ImageDataPtr;
            m_IntImageData = (int*)p;

            // The pointer is stored even when null, and the result reports whether it was.
            return (p == null) ? false : true; 
        }


        /// <summary>
        /// Set walker region of interest.
        /// </summary>
        private bool SetROI(int centroidX, int centroidY, int radiusX, int radiusY)
        {
            // Cleared first, so every early return leaves no valid window. Radii from 1 up to the
            // maxima keep the window within Data.
            m_RoiIsValid = false;

            if ((radiusX > m_MaxRadiusX) || (radiusY > m_MaxRadiusY))
                return false;

            if (radiusX < 1 || radiusY < 1)
                return false;

            m_RoiWidth = (radiusX << 1) + 1;
            m_RoiHeight = (radiusY << 1) + 1;


            // Coarse reject of centroids beyond twice the image size; the exact edge tests follow.
            if (centroidX > (m_ImageWidth << 1))
                return false;

            if (centroidY > (m_ImageHeight << 1))
                return false;


            int indStartX = centroidX - radiusX;
            int indStartY = centroidY - radiusY;

            if (indStartX < 0)
                return false;
            // The window must end before the last column. With image width 20 and radius 2,
            // centroid 16 passes since 14 + 5 = 19, while centroid 17 fails since 15 + 5 = 20.
            if (indStartX + m_RoiWidth >= m_ImageWidth)
                return false;

            if (indStartY < 0)
                return false;
            if (indStartY + m_RoiHeight >= m_ImageHeight)
                return false;

            m_RoiIndStartX = indStartX;
            m_RoiIndStartY = indStartY;
            m_RoiIsValid = true;
            return true;
        }

        /// <summary>
        /// Set walker region of interest.
        /// </summary>
        public bool SetROI(NipSpot spot, int radiusX, int radiusY)
        {
            // A NaN centroid returns before the private SetROI and leaves any earlier window
            // valid. Other values are truncated toward zero, so 12.7 becomes 12.
            float dX = spot.GetCentroidX();
            float dY = spot.GetCentroidY();

            if (float.IsNaN(dX) || float.IsNaN(dY))
                return false;

            return SetROI((int)dX, (int)dY, radiusX, radiusY);
        } // SetROI


        #region Dispose

        /// <summary>
        /// Drops the data buffer, so Data returns null afterward.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                m_Data = null;
            }
        } // Dispose()

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion //Dispose

    }
}
