/*
 * Answers pixel-index queries for an image stored row by row, where index = y * width + x. SetROI
 * clips a rectangle to the image and sets up a cursor, and GetROIIndexArray then uses up that
 * cursor to list the rectangle's indices. The three neighbor methods each split an index into
 * column and row and store them in m_X and m_Y. They then test those against the borders.
 * GetNeighbors and GetDiagonalNeighbors return the same reused array on every call, so callers
 * must read or copy it before the next call.
 */
using System;

namespace TalviTo.NanoScout.StringCalling
{
    class NanoHood : IDisposable
    {
        #region Members

        // Image size
        private int m_Height = 0;
        /// <summary>
        /// Width is the row stride in every index computation, and the neighbor methods divide by
        /// it, so it must be nonzero.
        /// </summary>
        private int m_Width = 0;

        // Position
        private int m_X = 0;
        /// <summary>
        /// m_X and m_Y hold the column and row of the last index given to a neighbor method, and
        /// every such call overwrites them.
        /// </summary>
        private int m_Y = 0;

        // Window params
        private int m_RoiHeight;
        /// <summary>
        /// These are the ROI sizes after clipping, and GetROIIndexArray sizes its result from them.
        /// </summary>
        private int m_RoiWidth;

        // iteration params
        private int m_RoiRemainingCols;
        /// <summary>
        /// The cursor holds the next pixel's flat index and the columns left in the current row and
        /// rows left in the ROI. m_RoiHasNext is true only from a successful SetROI until the walk
        /// ends.
        /// </summary>
        private int m_RoiRemainingRows;
        private int m_RoiInd;
        private bool m_RoiHasNext = false;


        /// <summary>
        /// These are reused result buffers of four slots each, and the methods hand back the buffer
        /// itself rather than a copy.
        /// </summary>
        private int[] m_NbIndices = null;
        private int[] m_NbIndicesDiag = null;

        #endregion

        #region Constructor/Destructor

        public NanoHood(int imageHeight, int imageWidth)
        {
            m_Height = imageHeight;
            m_Width = imageWidth;
            m_NbIndices = new int[4];
            m_NbIndicesDiag = new int[4];

            // With no ROI yet, both sizes are 0, so GetROIIndexArray returns an empty array.
            m_RoiHasNext = false;
        }

        /// <summary>
        /// Release the neighbor index arrays.
        /// </summary>
        private void ReleaseArrays()
        {
            m_NbIndices = null;
            m_NbIndicesDiag = null;
        }

        #endregion

        /// <summary>
        /// Walks the ROI in row-major order, one column per step, and jumps m_Width - m_RoiWidth
        /// ahead at each row end. Example: image width 10, with a 3-by-2 ROI at x 2, y 1, starts at
        /// 12 and gives 12, 13, 14. It then jumps to 15 - 3 + 10 = 22 and gives 22, 23, 24.
        /// </summary>
        public int[] GetROIIndexArray()
        {
            int roiWidth;
            int i;
            int indx;

            int[] retArray = new int[m_RoiWidth * m_RoiHeight];
            i = 0;

            // The walk clears m_RoiHasNext, so a second call without a new SetROI returns a
            // same-sized array left as zeros.
            if (m_RoiHasNext)
            {
                do
                {
                    retArray[i] = m_RoiInd;
                    i++;
                    indx = m_RoiInd + 1;
                    m_RoiInd = indx;
                    int cols = m_RoiRemainingCols - 1;
                    m_RoiRemainingCols = cols;
                    if (cols == 0)
                    {
                        int rows = m_RoiRemainingRows - 1;
                        m_RoiRemainingRows = rows;
                        if (rows != 0)
                        {
                            roiWidth = m_RoiWidth;
                            m_RoiInd = indx - roiWidth + m_Width;
                            m_RoiRemainingCols = roiWidth;
                        }
                        else
                        {
                            m_RoiHasNext = false;
                        }
                    }
                } while (m_RoiHasNext);
            }
            return retArray;
        }

        /// <summary>
        /// Set parameters for image iterator.
        /// </summary>
        public bool SetROI(
            int upperLeftX,
            int upperLeftY,
            int height,
            int width)
        {
            //
            // reset params
            //
            m_RoiHasNext = false;
            m_RoiWidth = width;
            m_RoiHeight = height;


            //
            // check border cases
            //
            if (upperLeftX < 0)
            {
                // A negative corner cuts the part left of the image off the width and moves the
                // corner to 0. For example, x -2 with width 5 leaves width 3 from column 0.
                m_RoiWidth = width + upperLeftX;
                upperLeftX = 0;
            }
            // Clips the right edge so the ROI ends at the last column. When the ROI already ends
            // there, the width is unchanged.
            if (upperLeftX + m_RoiWidth >= m_Width)
            {
                m_RoiWidth = m_Width-upperLeftX;
            }

            if (upperLeftY < 0)
            {
                m_RoiHeight = height + upperLeftY;
                upperLeftY = 0;
            }
            if (upperLeftY + m_RoiHeight >= m_Height)
            {
                m_RoiHeight = m_Height - upperLeftY;
            }

            //
            // verify new dims
            //
            if ((m_RoiHeight >= 1) && (m_RoiWidth >= 1))
            {
                // Only a ROI of at least one row and one column sets up the cursor. A rectangle
                // fully outside the image returns false with m_RoiHasNext false.
                m_RoiRemainingRows = m_RoiHeight;
                m_RoiRemainingCols = m_RoiWidth;
                m_RoiInd = m_Width * upperLeftY + upperLeftX;
                m_RoiHasNext = true;
                return true;
            }
            return false;
        }


        /// <summary>
        /// Get the four adjacent neighbor indices (up, right, down, left); -1 where there is none.
        /// </summary>
        public int[] GetNeighbors(int index)
        {
            // Splits index into row and column by integer division and gives -1 for each side at a
            // border. Example: width 10, height 5, index 0 gives -1, 1, 10, -1.
            int width = m_Width;
            
            int y = index / width;
            m_Y = y;
            
            int x = index - y * width;
            m_X = x;

            //
            // up
            //
            if (y > 0)
            {
                m_NbIndices[0] = index - width;
            }
            else
            {
                m_NbIndices[0] = -1;
            }

            //
            // right
            //
            if (m_X + 1 < m_Width)
            {
                m_NbIndices[1] = index + 1;
            }
            else
            {
                m_NbIndices[1] = -1;
            }

            //
            // down
            //
            if (m_Y + 1 < m_Height)
            {
                m_NbIndices[2] = width + index;
            }
            else
            {
                m_NbIndices[2] = -1;
            }

            //
            // left
            //
            if (m_X > 0)
            {
                m_NbIndices[3] = index - 1;
            }
            else
            {
                m_NbIndices[3] = -1;
            }

            return m_NbIndices;
        }


        /// <summary>
        /// Get as a list the non-negative neighboring indices.
        /// </summary>
        /// <param name="index">index of pixel whose neighbors are being found.</param>
        public int GetNeighborsOrdered(
            int index,
            int[] indices)
        {
            // Packs only the existing neighbors at the start of the caller's array and returns
            // their count, at most four, so the array needs four slots. The order up, left, right,
            // down puts them in ascending index order. Example: width 10, index 0 writes 1 and 10
            // and returns 2, leaving later entries as they were.
            int retLen = 0;

            //
            // x,y indices
            //
            int width = m_Width;
            int y = index / width;
            m_Y = y;

            int x = index - y * width;
            m_X = x;

            //
            // up
            //
            if (y > 0)
            {
                indices[0] = index - width;
                retLen = 1;
            }

            //
            // left
            //
            if (m_X > 0)
            {
                indices[retLen] = index - 1;
                retLen++;
            }

            //
            // right
            //
            if (m_X + 1 < m_Width)
            {
                indices[retLen] = index + 1;
                retLen++;
            }

            //
            // down
            //
            if (m_Y + 1 < m_Height)
            {
                indices[retLen] = width + index;
                retLen++;
            }

            return retLen;
        }

        /// <summary>
        /// second approach - add eight adjacency
        /// </summary>
        public int[] GetDiagonalNeighbors(int index)
        {
            //
            // -1, -1   -1, +1
            // +1, -1   +1, +1
            //

            int width = m_Width;
            
            // Slots run up-left, up-right, down-left, down-right. The outer test checks the row
            // step and the inner test the column step, and both must stay inside. Example: width
            // 10, height 5, index 9 gives -1, -1, 18, -1.
            int y = index / width;
            m_Y = y;
            
            int x = index - y * width;
            m_X = x;

            //
            // up
            //
            if (y > 0)
            {
                //
                // Up/Left
                //
                if (x > 0)
                {
                    m_NbIndicesDiag[0] = index - width - 1;
                }
                else
                {
                    m_NbIndicesDiag[0] = -1;
                }

                //
                // Up/Right
                //
                width = m_Width;
                if (this.m_X + 1 < width)
                {
                    m_NbIndicesDiag[1] = index -width + 1;
                }
                else
                {
                    m_NbIndicesDiag[1] = -1;
                }
            }
            else
            {
                m_NbIndicesDiag[0] = -1;
                m_NbIndicesDiag[1] = -1;
            }

            //
            // down
            //
            if (this.m_Y + 1 < m_Height)
            {
                if (this.m_X > 0)
                {
                    m_NbIndicesDiag[2] = index + m_Width - 1;
                }
                else
                {
                    m_NbIndicesDiag[2] = -1;
                }

                width = m_Width;
                if (this.m_X + 1 < width)
                {
                    m_NbIndicesDiag[3] = index + width + 1;
                }
                else
                {
                    m_NbIndicesDiag[3] = -1;
                }
            }
            else
            {
                // no down-left
                m_NbIndicesDiag[2] = -1;

                // no down-right
                m_NbIndicesDiag[3] = -1;
            }

            return m_NbIndicesDiag;
        }



        #region IDisposable
        /// <summary>
        /// Drops both neighbor buffers, so neighbor queries after disposal dereference null arrays.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                m_NbIndices = null;
                m_NbIndicesDiag = null;
            }
        } // Dispose()

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion
    }
}
