/*
 * Holds checker results as positioned items grouped into rectangular blocks, and lays out a
 * block's items as a grid. Each NanoCheckerItem pairs an absolute image index with an integer
 * action. Each NanoCheckerBlock keeps two item lists (normal and error), the absolute index of its
 * first item, its own index, size and ID. GetItemMatrix turns either list into a Width-by-Height
 * array keyed by each item's position relative to ItemIndexAbs.
 */
using System;
using System.Collections.Generic;
using TalviTo.NanoCore;
using TalviTo.NanoIO;
using System.Collections; // for ArrayList

namespace TalviTo.DigitalAnalyzer.SC2
{
    public class NanoCheckerItem
    {
        public NanoCheckerItem()
        {
            this.m_IndexAbs = new NanoImageIndex(0, 0);
            this.m_Action = 0;
        }

        /// <summary>
        /// The copy constructor builds a new index from the source's index instead of sharing the
        /// same index object, then copies the action value.
        /// </summary>
        public NanoCheckerItem(NanoCheckerItem item)
        {
            this.m_IndexAbs = new NanoImageIndex(item.IndexAbs);
            this.m_Action = item.m_Action;
        }

        public NanoImageIndex IndexAbs
        {
            get { return this.m_IndexAbs; }
            set { this.m_IndexAbs = value; }
        }


        public int Action
        {
            get { return this.m_Action; }
            set { this.m_Action = value; }
        }

        private NanoImageIndex m_IndexAbs;
        private int m_Action;
    }

    public class NanoCheckerBlock
    {
        /// <summary>
        /// Both item lists start null, so Items or ErrorItems must be assigned before GetItemMatrix
        /// is called on that list.
        /// </summary>
        public NanoCheckerBlock()
        {
            this.m_Items = null; 
            this.m_ErrorItems = null;
            this.m_ItemIndexAbs = new NanoImageIndex(0,0);
            this.m_Index = new NanoImageIndex(0,0);
            this.m_Size = new NanoImageSize(0,0);
            this.m_ID = 0;
        }

        public List<NanoCheckerItem> Items
        {
            get { return this.m_Items; }
            set { this.m_Items = value; }
        }
        public List<NanoCheckerItem> ErrorItems
        {
            get { return this.m_ErrorItems; }
            set { this.m_ErrorItems = value; }
        }

        public int Height
        {
            get { return this.m_Size.Height; }
            set { this.m_Size.Height = value; }
        }

        public int Width
        {
            get { return this.m_Size.Width; }
            set { this.m_Size.Width = value; }
        }

        public NanoImageIndex ItemIndexAbs
        {
            get { return this.m_ItemIndexAbs; }
            set { this.m_ItemIndexAbs = value; }
        }

        public NanoImageIndex Index
        {
            get { return this.m_Index; }
            set { this.m_Index = value; }
        }

        public int ID
        {
            get { return this.m_ID; }
            set { this.m_ID = value; }
        }

        /// <summary>
        /// Each item goes to its absolute index minus ItemIndexAbs. For example, an item at (12, 7)
        /// in a block whose ItemIndexAbs is (10, 5) lands in cell [2, 2]. Cells with no item stay
        /// null. An offset that is negative, or that reaches Width or Height, makes the array store
        /// throw. When two items share a cell, the later one in the list is kept.
        /// </summary>
        public NanoCheckerItem[,] GetItemMatrix(bool bErrorItems)
        {
            List<NanoCheckerItem> items = bErrorItems ? this.m_ErrorItems : this.m_Items;
            NanoCheckerItem[,] itemMatrix = new NanoCheckerItem[this.m_Size.Width, this.m_Size.Height];
            foreach (NanoCheckerItem item in items)
            {
                itemMatrix[item.IndexAbs.X - this.m_ItemIndexAbs.X, item.IndexAbs.Y - this.m_ItemIndexAbs.Y] = item;
            }
            return itemMatrix;
        }

        private List<NanoCheckerItem> m_Items;
        private List<NanoCheckerItem> m_ErrorItems;
        private NanoImageIndex m_ItemIndexAbs;
        private NanoImageIndex m_Index;
        private NanoImageSize m_Size;
        private int m_ID;
    }
}
