/*
 * Holds a checkerboard scan layout: a grid of blocks, each carrying item lists, laid over an item
 * grid with a physical stride and a centre offset. NanoCheckerReader fills the board, then calls
 * UpdateBlockState to check that block rows and columns agree in size and to give each block its
 * absolute item origin. After that the board turns item grid indexes into positions, tells whether
 * an item lies in an ignored edge margin, and builds matrices addressed by block or item index. A
 * failing method stores a message in Error and returns null or false.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using TalviTo;
using TalviTo.IO;

#endregion


namespace TalviTo.DigitalAnalyzer.SC2
{
    public class NanoCheckerBoard
    {
        #region Private Data Members

        /// <summary>
        /// Blocks in the order they were added; NanoCheckerReader adds them sorted by scan order,
        /// and NanoCheckerStepper walks them in this same order.
        /// </summary>
        private List<NanoCheckerBlock> m_Blocks;

        /// <summary>
        /// Number of block columns (Width) and rows (Height); it sizes the block matrix and the
        /// per-column and per-row size arrays in UpdateBlockState.
        /// </summary>
        private NanoImageSize m_BlockGrid  = new NanoImageSize(0, 0);
        /// <summary>
        /// Number of item columns and rows across the whole board; every absolute item index must
        /// fall inside it.
        /// </summary>
        private NanoImageSize m_ItemGrid   = new NanoImageSize(0, 0);
        /// <summary>
        /// Distance between neighbouring items in X and Y, used to turn index differences into
        /// position differences.
        /// </summary>
        private NanoSize      m_ItemStride = new NanoSize();
        /// <summary>
        /// Position of the centre of the item grid; GetOffsetToAnchor works back from it to item
        /// (0,0).
        /// </summary>
        private NanoSize      m_Offset     = new NanoSize();

        /// <summary>
        /// Last failure message, set by the matrix builders and UpdateBlockState and never cleared
        /// by this class.
        /// </summary>
        private String        m_Error      = null;

        private String        m_PatternName = null;
        private int           m_AlphaBlending = 0;

        /// <summary>
        /// Margin widths in items, used by IgnoreFQ: N and S cut rows from the high and low Y ends,
        /// E and W cut columns from the high and low X ends.
        /// </summary>
        private int m_IgnoreFQ_N = 0;
        private int m_IgnoreFQ_E = 0;
        private int m_IgnoreFQ_S = 0;
        private int m_IgnoreFQ_W = 0;
        #endregion


        #region Constructors

        public NanoCheckerBoard() 
        {
            m_Blocks = new List<NanoCheckerBlock>();
        }

        #endregion


        #region Public Properties

        public List<NanoCheckerBlock> Blocks   { get { return m_Blocks; } }

        public NanoImageSize BlockGrid  { get { return m_BlockGrid; } set { m_BlockGrid = value; } }
        public NanoImageSize ItemGrid   { get { return m_ItemGrid; } set { m_ItemGrid = value; } }
        public NanoSize      ItemStride { get { return m_ItemStride; } set { m_ItemStride = value; } }
        public NanoSize      Offset     { get { return m_Offset; } set { m_Offset = value; } }

        public String Error      { get { return m_Error; } }

        public String PatternName    { get { return m_PatternName; } set { m_PatternName = value; } }
        public int    AlphaBlending  { get { return m_AlphaBlending; } set { m_AlphaBlending = value; } }

        public int IgnoreFQ_N { get { return m_IgnoreFQ_N; } set { m_IgnoreFQ_N = value; } }
        public int IgnoreFQ_E { get { return m_IgnoreFQ_E; } set { m_IgnoreFQ_E = value; } }
        public int IgnoreFQ_S { get { return m_IgnoreFQ_S; } set { m_IgnoreFQ_S = value; } }
        public int IgnoreFQ_W { get { return m_IgnoreFQ_W; } set { m_IgnoreFQ_W = value; } }

        #endregion

        #region Private Static Methods
        #endregion


        #region Private Methods

        #endregion

        #region Public Static Methods
        #endregion


        #region Public Methods

        /// <summary>
        /// Count the items of all blocks.
        /// </summary>
        /// <returns>Number of items</returns>
        public int DetermineActiveItemCount()
        {
            int count = 0;
            for (int iBlock = 0; iBlock < m_Blocks.Count; iBlock++)
            {
                // Only Items are counted, not ErrorItems, so the stepper's StepCountMax reflects
                // the normal item lists.
                count += m_Blocks[iBlock].Items.Count;
            }
            return count;
        }


        /// <summary>
        /// Builds a [column,row] array of blocks from each block's Index; cells without a block
        /// stay null, and a later block with the same Index overwrites an earlier one.
        /// </summary>
        public NanoCheckerBlock[,] GetBlockMatrix()
        {
            NanoCheckerBlock[,] matrix = new NanoCheckerBlock[m_BlockGrid.Width, m_BlockGrid.Height];
            for (int iBlock = 0; iBlock < m_Blocks.Count; iBlock++)
            {
                NanoCheckerBlock block = m_Blocks[iBlock];
                // Only the upper bounds are tested here, and a single out-of-range block aborts
                // the whole matrix.
                if (block.Index.X < m_BlockGrid.Width && block.Index.Y < m_BlockGrid.Height)
                    matrix[block.Index.X, block.Index.Y] = block;
                else
                {
                    m_Error = "Block index out of bounds";
                    return null;
                }
            }
            return matrix;
        }


        /// <summary>
        /// Places every block's items at their absolute indexes, which mean something only after
        /// NanoCheckerReader has shifted them by the block origin; empty cells stay null.
        /// </summary>
        public NanoCheckerItem[,] GetItemMatrix()
        {
            NanoCheckerItem[,] matrix = new NanoCheckerItem[m_ItemGrid.Width, m_ItemGrid.Height];
            for (int iBlock = 0; iBlock < m_Blocks.Count; iBlock++)
            {
                NanoCheckerBlock thisBlock = m_Blocks[iBlock];
                foreach (NanoCheckerItem item in thisBlock.Items)
                {
                    int x = item.IndexAbs.X;
                    int y = item.IndexAbs.Y;
                    if (x < 0 || x >= m_ItemGrid.Width)
                    {
                        m_Error = "Item's X index is outside the grid";
                        return null;
                    }
                    if (y < 0 || y >= m_ItemGrid.Height)
                    {
                        m_Error = "Item's y index is outside the grid";
                        return null;
                    }
                    matrix[x, y] = item;
                }
            }
            return matrix;
        }


        public NanoSize GetScanArea()
        {
            // Total extent covered by the item grid, e.g. 10 columns at stride 0.5 give a width of
            // 5.
            return new NanoSize(m_ItemGrid.Width * m_ItemStride.Width, m_ItemGrid.Height * m_ItemStride.Height);
        }


        public NanoCoordinate GetOffsetTo(NanoCheckerItem item)
        {
            // The anchor is the position of item (0,0); the item's index times the stride is added
            // to it, e.g. anchor X 6, stride 2 and X index 4 give 14.
            NanoCoordinate absRef = GetOffsetToAnchor();
            
            absRef.X += item.IndexAbs.X * m_ItemStride.Width;              // x values are from left to right
            absRef.Y += item.IndexAbs.Y * m_ItemStride.Height;             // y values are from top to bottom

            return absRef;
        }


        /// <summary>
        /// Relative move between two items, independent of Offset; e.g. from X index 1 to 3 at
        /// stride 2 gives (4, 0, 0), and Z is always 0.
        /// </summary>
        public NanoCoordinate GetOffsetTo(NanoCheckerItem next, NanoCheckerItem now)
        {
            double diffx = (next.IndexAbs.X - now.IndexAbs.X) * m_ItemStride.Width;
            double diffy = (next.IndexAbs.Y - now.IndexAbs.Y) * m_ItemStride.Height;

            return new NanoCoordinate(diffx, diffy, 0);
        }


        /// <summary>
        /// Places the grid so that Offset is its centre by subtracting half the span from the first
        /// item to the last. Example: 5 columns, stride 2, OffsetX 10 give xMax 4 and 10 − 4·2/2 =
        /// 6, so items run from 6 to 14 around 10.
        /// </summary>
        public NanoCoordinate GetOffsetToAnchor()
        {
            NanoCoordinate absRefBottomLeft = new NanoCoordinate();

            // With a single item column or row the span is 0 and the anchor equals the offset on
            // that axis.
            int xMax = m_ItemGrid.Width - 1;
            int yMax = m_ItemGrid.Height - 1;

            absRefBottomLeft.X = m_Offset.Width - xMax * m_ItemStride.Width / 2;
            absRefBottomLeft.Y = m_Offset.Height - yMax * m_ItemStride.Height / 2;

            return absRefBottomLeft;
        }


        public bool IgnoreFQ(NanoCheckerItem item)
        {
            // Example: ItemGrid width 10 with IgnoreFQ_E 2 ignores X 8 and 9, and IgnoreFQ_W 1
            // ignores X 0; all margins at 0 ignore nothing.
            if (item.IndexAbs.X < m_IgnoreFQ_W)
                return true;
            if (item.IndexAbs.X >= m_ItemGrid.Width - m_IgnoreFQ_E)
                return true;
            if (item.IndexAbs.Y < m_IgnoreFQ_S)
                return true;
            if (item.IndexAbs.Y >= m_ItemGrid.Height - m_IgnoreFQ_N)
                return true;
            return false;
        }


        /// <summary>
        /// Checks block sizes and sets each block's ItemIndexAbs to its item origin, stopping at
        /// the first inconsistency with Error set. It must run before items are made absolute,
        /// because NanoCheckerReader shifts the copies by these origins.
        /// </summary>
        public bool UpdateBlockState()
        {
            // Column widths come from blocks in row 0 and row heights from blocks in column 0; an
            // entry with no such block stays 0.
            int[] cumulativeWidths  = new int[m_BlockGrid.Width];
            int[] cumulativeHeights = new int[m_BlockGrid.Height];

            // for each defined block, relative to the block grid, the left and bottom edge points
            foreach (NanoCheckerBlock block in m_Blocks)
            {
                if (block.Index.X == 0)
                {
                    cumulativeHeights[block.Index.Y] = block.Height;
                }
                if (block.Index.Y == 0)
                {
                    cumulativeWidths[block.Index.X] = block.Width;
                }
            }

            // every block must match the height of its row and the width of its column
            foreach (NanoCheckerBlock block in m_Blocks)
            {
                // A row with no block in column 0 keeps height 0, so any block in that row with a
                // non-zero height fails here.
                if (block.Height != cumulativeHeights[block.Index.Y])
                {
                    m_Error = String.Format("Inconsistant block height in row {0}", block.Index.Y);
                    return false;
                }
                if (block.Width != cumulativeWidths[block.Index.X])
                {
                    m_Error = String.Format("Inconsistant block width in column {0}", block.Index.X);
                    return false;
                }
            }

            //
            // Update all the block's absolute item indexes by an accumulation
            //
            NanoCheckerBlock[,] matrix = GetBlockMatrix();
            // Item row at which the current block row starts, summed over the heights of the rows
            // above.
            int y = 0;
            for (int iby = 0; iby < m_BlockGrid.Height; iby++)
            {
                // Item column restarts at 0 for each block row.
                int x = 0;
                for (int ibx = 0; ibx < m_BlockGrid.Width; ibx++)
                {
                    NanoCheckerBlock block = matrix[ibx, iby];
                    if (block == null)
                    {
                        m_Error = String.Format("Block at ({0},{1}) not defined", ibx, iby);
                        return false;
                    }
                    block.ItemIndexAbs.X = x;
                    block.ItemIndexAbs.Y  = y;
                    // Example: block columns 3 and 4 wide give the blocks in a row X origins 0 and
                    // 3, and x ends at 7.
                    x += cumulativeWidths[ibx];
                }
                // Each row's widths must add up to GridCols, e.g. 7 in the example above.
                if (x != m_ItemGrid.Width)
                {
                    m_Error = String.Format("Observed grid width of {0} does not match the specification of {1}", x, m_ItemGrid.Width);
                    return false;
                }
                y += cumulativeHeights[iby];
            }
            // Row heights must likewise add up to GridRows.
            if (y != m_ItemGrid.Height)
            {
                m_Error = String.Format("Observed grid height of {0} does not match the specification of {1}", y, m_ItemGrid.Height);
                return false;
            }
            return true;
        }
        #endregion
    }
}
