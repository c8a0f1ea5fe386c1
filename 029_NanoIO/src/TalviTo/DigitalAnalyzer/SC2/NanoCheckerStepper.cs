/*
 * Walks the board's blocks in list order and the items within each block, one item per MoveNext,
 * using Items or ErrorItems as chosen by SetErrorType. Keeps the current item and a peeked next
 * item, so a caller can pass both to the board's GetOffsetTo(next, now). It starts before the
 * first block, with both indexes at −1, and MoveNext returns false once no next item remains.
 */
#region Using Directives

using System;

#endregion


namespace TalviTo.DigitalAnalyzer.SC2
{
    public class NanoCheckerStepper
    {
        #region Private Data Members

        private NanoCheckerBoard m_Board;                       // data provider
        private NanoCheckerBlock m_BlockCurrent;                // current block
        private int m_BlockIndex;                               // current block number
        private NanoCheckerItem  m_ItemCurrent;                 // current location to move to
        private NanoCheckerItem  m_ItemNext;                    // next location
        private int m_ItemIndex;                                // current item number within current block
        private bool m_ErrorBlock;                              // scanning error items?
        private String m_Error;

        private int m_StepCount;                                // number of steps taken
        /// <summary>
        /// Taken from DetermineActiveItemCount at construction, so it counts only normal items and
        /// does not follow later changes to the board.
        /// </summary>
        private int m_StepCountMax;                             // max number of steps; end of scan

        #endregion


        #region Constructors

        public NanoCheckerStepper(NanoCheckerBoard board) 
        {
            m_Board = board;
            m_StepCountMax = board.DetermineActiveItemCount();
            Reset();
        }

        #endregion


        #region Public Properties

        public NanoCheckerBlock BlockCurrent { get { return m_BlockCurrent; } }
        public int BlockIndex       { get { return m_BlockIndex; } }
        public NanoCheckerItem  ItemCurrent   { get { return m_ItemCurrent; } }
        public NanoCheckerItem  ItemNext      { get { return m_ItemNext; } }
        public int ItemIndex        { get { return m_ItemIndex; } }
        public bool ErrorBlock        { get { return m_ErrorBlock; } }
        public String Error           { get { return m_Error; } }

        public int StepCount { get { return m_StepCount; } }
        public int StepCountMax { get { return m_StepCountMax; } }

        #endregion

        #region Private Static Methods
        #endregion


        #region Private Methods

        /// <summary>
        /// Finds the item after the current position without moving: the next item in the same
        /// block, otherwise item 0 of the next block, and null at the end. Every later block must
        /// hold at least one item in the selected list, because item 0 is indexed directly.
        /// </summary>
        private NanoCheckerItem GetNextItem()
        {
            // item indexes
            //
            int nextBlockNum = m_BlockIndex;
            int nextItemNum  = m_ItemIndex;
            if (! this.HasNextItemInBlock())
            {
                if (! this.HasNextBlock())
                    return null;

                nextBlockNum++;
                nextItemNum = 0;
            }
            else
            {
                nextItemNum++;
            }

            // item's location
            if (! m_ErrorBlock)
                return m_Board.Blocks[nextBlockNum].Items[nextItemNum];
            else
                return m_Board.Blocks[nextBlockNum].ErrorItems[nextItemNum];
        }


        public bool HasNextBlock()
        {
            // m_BlockIndex is −1 before the start, so this is true on the first call whenever the
            // board has a block.
            return (m_BlockIndex + 1 < m_Board.Blocks.Count);
        }


        public bool HasNextItemInBlock()
        {
            // False before the first move because there is no current block yet, which makes the
            // walk begin at block 0.
            return ((m_BlockCurrent != null) && ((m_ItemIndex + 1) < (m_ErrorBlock ? m_BlockCurrent.ErrorItems.Count : m_BlockCurrent.Items.Count)));
        }


        private void Reset()
        {
            m_BlockCurrent = null;
            m_BlockIndex = -1;
            m_ItemCurrent  = null;
            m_ItemNext     = null;
            m_ItemIndex   = -1;
            m_ErrorBlock = false;
            m_Error      = "";
            m_StepCount  = 0;
        }

        #endregion

        #region Public Static Methods
        #endregion


        #region Public Methods

        public bool MoveNext()
        {
            // Only the first call primes m_ItemNext; later calls use the item peeked at the end of
            // the previous call.
            if (m_ItemIndex == -1 && m_BlockIndex == -1)
                m_ItemNext = this.GetNextItem();

            if (m_ItemNext == null)
                return false;

            //
            // move to the next item
            //
            m_ItemCurrent = m_ItemNext;
            // Advances the indexes the same way GetNextItem did, so they now point at
            // m_ItemCurrent.
            if (! this.HasNextItemInBlock())
            {
                m_BlockIndex++;
                m_BlockCurrent = m_Board.Blocks[m_BlockIndex];
                m_ItemIndex = 0;
            }
            else
            {
                m_ItemIndex++;
            }
            // peek at the next item
            m_ItemNext = this.GetNextItem();
            m_StepCount++;

            return true;
        }


        /// <summary>
        /// Switching lists keeps the current position and re-peeks the next item from the newly
        /// chosen list. For example, at item 2 of block 0, switching to error items makes
        /// ErrorItems[3] the next item if it exists, otherwise ErrorItems[0] of the next block.
        /// </summary>
        public void SetErrorType(bool bErrorType)
        {
            if (m_ErrorBlock != bErrorType)
            {
                m_ErrorBlock = bErrorType;
                m_ItemNext   = this.GetNextItem();
            }
        }

        #endregion
    }
}
