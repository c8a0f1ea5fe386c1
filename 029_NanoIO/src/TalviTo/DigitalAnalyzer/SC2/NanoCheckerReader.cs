/*
 * Loads a checkerboard scan definition from a section-based text file into a NanoCheckerBoard,
 * reading the sections in a fixed order. The Header section creates the board and its grid
 * settings. The Blocks section creates blocks sorted by scan order and registers the block types
 * they use. One BlockTypeN section per registered type, in ascending type number, then fills the
 * item lists. During parsing, blocks of the same type share one item list; once the board has
 * checked block sizes and set origins, each block gets its own copies shifted to absolute indexes.
 * Any failure leaves a message in Error and makes Read return false, and the reader is closed in
 * every case.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Collections;
using System.IO;
using TalviTo;
using TalviTo.IO;

#endregion


namespace TalviTo.DigitalAnalyzer.SC2
{
    public class NanoCheckerReader
    {
        #region Private Data Members

        /// <summary>
        /// Open only during Read; sections are consumed one after another, so the section readers
        /// must run in Header, Blocks, BlockType order.
        /// </summary>
        private NanoSSVReader m_Reader;
        /// <summary>
        /// Created by Read_Header; Read_Blocks needs its grid sizes for bounds checks.
        /// </summary>
        private NanoCheckerBoard m_Board;
        /// <summary>
        /// Maps each block type number to the item list shared by every block that refers to it;
        /// the ascending keys fix the order in which BlockType sections must appear.
        /// </summary>
        private SortedList<int, List<NanoCheckerItem>> m_BlockTypes;
        private String m_Error;

        #endregion


        #region Constructors

        public NanoCheckerReader() 
        { 
            m_Reader      = null;
            m_Board       = null;
            m_Error       = null;
            m_BlockTypes = null;
        }

        #endregion


        #region Public Properties

        public String Error    { get { return m_Error; } }
        public NanoCheckerBoard Board { get { return m_Board; } }

        #endregion

        #region Private Static Methods
        #endregion


        #region Private Methods

        private double GetDouble(String name, SortedList valueList)
        {
            // Looks up a required value and converts it with the invariant culture, so "0.5"
            // parses whatever the machine locale; a missing name or bad text throws an Exception
            // naming the field, which the calling section reader turns into Error.
            return GetDouble(name, GetValue(name, valueList));
        }


        private double GetDouble(String name, Object value)
        {
            try
            {
                return Convert.ToDouble(value, System.Globalization.CultureInfo.InvariantCulture);
            }
            catch (Exception)
            {
                throw new Exception(String.Format("\"{0}\" should be a double - {1}", name, (String)value));
            }
        }


        private int GetInt(String name, SortedList valueList)
        {
            return GetInt(name, GetValue(name, valueList));
        }


        private int GetInt(String name, Object value)
        {
            try
            {
                // Convert.ToInt32 on text accepts only whole numbers, so "2.5" ends in the named
                // error below.
                return Convert.ToInt32(value);
            }
            catch (Exception)
            {
                throw new Exception(String.Format("\"{0}\" should be an integer - {1}", name, (String)value));
            }
        }


        private String GetItemError(int blockType, int itemNum, String name, String rule)
        {
            // Produces messages such as: BlockType3 Item #2: "X" must be >=0.
            return String.Format("BlockType{0} Item #{1}: \"{2}\" {3}", blockType, itemNum, name, rule);
        }


        private Object GetValue(String name, SortedList valueList)
        {
            // The non-generic SortedList yields null for an absent key, which is turned into a
            // descriptive exception here.
            Object value = valueList[name];
            if (value == null)
                throw new Exception(String.Format("\"{0}\" value must be defined", name));
            return value;
        }


        #endregion

        #region Public Static Methods
        #endregion


        #region Public Methods

        /// <summary>
        /// Returns true only when every section parses, block sizes agree and items hold absolute
        /// indexes. Exceptions escaping a section reader, such as a repeated header name, are
        /// reported as "Could not read SPF".
        /// </summary>
        public bool Read(string filepath)
        {
            try
            {
                if (! File.Exists(filepath))
                {
                    m_Error = "File does not exist: " + filepath;
                    return false;
                }

                m_Reader = new NanoSSVReader(filepath, TalviTo.IO.Constants.SSVBracketType.Angled);

                //
                // - Read the sections:  Header, then Blocks, then BlockTypeX
                //
                if (! Read_Header())
                {
                    // Fallback texts cover any false return that left Error empty.
                    if (String.IsNullOrEmpty(m_Error))
                        m_Error = "Header section: unannotated error";
                    return false;
                }
                if (! Read_Blocks())
                {
                    if (String.IsNullOrEmpty(m_Error))
                        m_Error = "Blocks section: unannotated error";
                    return false;
                }
                // Read_BlockType sets Error on every false return, so no fallback is needed.
                if (! Read_BlockTypes())
                    return false;

                // Must come before UpdateItemState, which shifts items by the ItemIndexAbs values
                // set here.
                if (! m_Board.UpdateBlockState())
                {
                    m_Error = m_Board.Error;
                    return false;
                }
                UpdateItemState();
            }
            catch (Exception e)
            {
                m_Error = String.Format("Could not read SPF: {0}", e.Message);
                return false;
            }
            finally
            {
                // Runs on success, on a false return and on an exception alike.
                if (m_Reader != null)
                    m_Reader.Close();
            }
            return true;
        }


        /// <summary>
        /// Replace each block's items by copies with absolute item indexes.
        /// </summary>
        private void UpdateItemState()
        {
            // Blocks of the same type share one list from Read_Blocks, and a block whose TypeStd
            // equals TypeErr uses that list twice. Building a new list for each block keeps one
            // block's origin from being added to another block's items.
            foreach (NanoCheckerBlock iBlock in m_Board.Blocks)
            {
                iBlock.Items      = CopyItems(iBlock.Items,      iBlock.ItemIndexAbs);
                iBlock.ErrorItems = CopyItems(iBlock.ErrorItems, iBlock.ItemIndexAbs);
            }
        }


        private List<NanoCheckerItem> CopyItems(List<NanoCheckerItem> relItems, NanoImageIndex absOffset)
        {
            // Example: a relative item (1,2) in a block with origin (3,0) becomes (4,2); the input
            // list itself is not changed.
            List<NanoCheckerItem> absItems = new List<NanoCheckerItem>();
            NanoCheckerItem absItemNew;
            foreach (NanoCheckerItem relItem in relItems)
            {
                absItemNew = new NanoCheckerItem(relItem);
                absItemNew.IndexAbs.X += absOffset.X;
                absItemNew.IndexAbs.Y += absOffset.Y;
                absItems.Add(absItemNew);
            }
            return absItems;
        }


        /// <summary>
        /// Header must be the first section, with lines of the form Name,Value; every name read
        /// below is required.
        /// </summary>
        private bool Read_Header()
        {
            String section = null;
            String line    = null;

            section = m_Reader.MoveToNextSection();
            if (section == null)
            {
                m_Error = String.Format("Header section not found");
                return false;
            }
            if (! section.Equals("Header"))
            {
                m_Error = String.Format("Header section replaced by {0} section", section);
                return false;
            }

            //
            // Read the name column=value pairs into a sorted list
            //
            SortedList   headerList = new SortedList();
            while ((line = m_Reader.ReadLine()) != null)
            {
                String[] lineData = NanoSSVReader.ConvertCSVLineToArray(line);
                if (lineData == null)
                {
                    m_Error = String.Format("Header: Non-CSV line detected - {0}", line);
                    return false;
                }
                if (lineData.Length != 2)
                {
                    m_Error = String.Format("Header: line should have 2 columns - {0}", line);
                    return false;
                }
                if (String.IsNullOrEmpty(lineData[0]))
                {
                    m_Error = String.Format("Header: Name column cannot be empty - {0}", line);
                    return false;
                }
                // A repeated name makes SortedList.Add throw ArgumentException, which is outside
                // the try below and surfaces through the catch in Read.
                headerList.Add(lineData[0], lineData[1]);
            }

            try
            {
                String name = "";

                m_Board            = new NanoCheckerBoard();

                name = "Version";
                String value = (String)GetValue(name, headerList);
                // Exact text comparison, so "1.20" is rejected.
                if (! value.Equals("1.2"))
                {
                    m_Error = String.Format("Header: \"{0}\" must be 1.2", name);
                    return false;
                }

                name                     = "PatternName";
                m_Board.PatternName      = (String)GetValue(name, headerList);

                name                     = "AlphaBlending";
                m_Board.AlphaBlending    = GetInt(name, headerList);

                name                 = "BlockRows";
                // Block and item grid counts must be at least 1; they size the arrays built in
                // NanoCheckerBoard.
                m_Board.BlockGrid.Height = GetInt(name, headerList);
                if (m_Board.BlockGrid.Height < 1)
                {
                    m_Error = String.Format("Header: \"{0}\" must be > 0", name);
                    return false;
                }
                name                    = "BlockCols";
                m_Board.BlockGrid.Width = GetInt(name, headerList);
                if (m_Board.BlockGrid.Width < 1)
                {
                    m_Error = String.Format("Header: \"{0}\" must be > 0", name);
                    return false;
                }

                name                    = "GridRows";
                m_Board.ItemGrid.Height = GetInt(name, headerList);
                if (m_Board.ItemGrid.Height < 1)
                {
                    m_Error = String.Format("Header: \"{0}\" must be > 0", name);
                    return false;
                }
                name                  = "GridCols";
                m_Board.ItemGrid.Width = GetInt(name, headerList);
                if (m_Board.ItemGrid.Width < 1)
                {
                    m_Error = String.Format("Header: \"{0}\" must be > 0", name);
                    return false;
                }

                // Offset is the centre of the item grid and Stride the item spacing, both used by
                // the board's position methods.
                name                 = "GridOffsetX";
                m_Board.Offset.Width = GetDouble(name, headerList);
                name                = "GridOffsetY";
                m_Board.Offset.Height = GetDouble(name, headerList);

                name                       = "GridStrideX";
                m_Board.ItemStride.Width   = GetDouble(name, headerList);
                name                       = "GridStrideY";
                m_Board.ItemStride.Height  = GetDouble(name, headerList);

                // Margin widths for IgnoreFQ are taken without any range check.
                name                   = "IgnoreFQ_N";
                m_Board.IgnoreFQ_N     = GetInt(name, headerList);
                name                   = "IgnoreFQ_E";
                m_Board.IgnoreFQ_E     = GetInt(name, headerList);
                name                   = "IgnoreFQ_S";
                m_Board.IgnoreFQ_S     = GetInt(name, headerList);
                name                   = "IgnoreFQ_W";
                m_Board.IgnoreFQ_W     = GetInt(name, headerList);
            }
            catch (Exception e)
            {
                m_Error = String.Format("Header: {0}", e.Message);
                return false;
            }
            return true;
        }


        /// <summary>
        /// Process the contents of the Blocks section.
        /// </summary>
        private bool Read_Blocks()
        {
            String section = null;
            String line    = null;

            section = m_Reader.MoveToNextSection();
            if (section == null)
            {
                m_Error = String.Format("Blocks section not found");
                return false;
            }
            if (! section.Equals("Blocks"))
            {
                m_Error = String.Format("Blocks section replaced by {0} section", section);
                return false;
            }

            // Keyed by ScanOrder, so blocks come out sorted whatever the order of the lines.
            SortedList<int, NanoCheckerBlock> scanBlocks = new SortedList<int, NanoCheckerBlock>();
            m_BlockTypes                              = new SortedList<int, List<NanoCheckerItem>>();

            //
            // Skip past the header stuff
            //
            line = m_Reader.ReadLine();

            //
            // Read the block name=value pairs into a sorted list
            //
            while ((line = m_Reader.ReadLine()) != null)
            {
                String[] lineData = NanoSSVReader.ConvertCSVLineToArray(line);
                if (lineData == null)
                {
                    m_Error = String.Format("Blocks: Non-CSV line detected - {0}", line);
                    return false;
                }
                // Columns are X, Y, Height, Width, TypeStd, TypeErr and ScanOrder.
                if (lineData.Length != 7)
                {
                    m_Error = String.Format("Blocks: line should have 7 columns - {0}", line);
                    return false;
                }

                try
                {
                    NanoCheckerBlock curBlock = new NanoCheckerBlock();
                    String curName = "";
                    int curScanOrder = 0;

                    curName = "X";
                    curBlock.Index.X = this.GetInt(curName, lineData[0]);
                    if (curBlock.Index.X < 0)
                    {
                        m_Error = String.Format("Block #{0}: \"{1}\" must be >= 0", curBlock.ID, curName);
                        return false;
                    }
                    // Bounding X by BlockCols and Y by BlockRows keeps GetBlockMatrix in range
                    // when UpdateBlockState calls it.
                    if (curBlock.Index.X >= m_Board.BlockGrid.Width)
                    {
                        m_Error = String.Format("Block #{0}: \"{1}\" is out of range of {2}", 
                            curBlock.ID, curName, "BlockCols");
                        return false;
                    }

                    curName = "Y";
                    curBlock.Index.Y = this.GetInt(curName, lineData[1]);
                    if (curBlock.Index.Y < 0)
                    {
                        m_Error = String.Format("Block #{0}: \"{1}\" must be >= 0", curBlock.ID, curName);
                        return false;
                    }
                    if (curBlock.Index.Y >=m_Board.BlockGrid.Height)
                    {
                        m_Error = String.Format("Block #{0}: \"{1}\" is out of range of {2}", 
                            curBlock.ID, curName, "BlockRows");
                        return false;
                    }

                    // Zero sizes pass here; UpdateBlockState later checks them against their row
                    // and column.
                    curName = "Height";
                    curBlock.Height = this.GetInt(curName, lineData[2]);
                    if (curBlock.Height < 0)
                    {
                        m_Error = String.Format("Block #{0}: \"{1}\" must be >= 0", curBlock.ID, curName);
                        return false;
                    }

                    curName = "Width";
                    curBlock.Width = this.GetInt(curName, lineData[3]);
                    if (curBlock.Width < 0)
                    {
                        m_Error = String.Format("Block #{0}: \"{1}\" must be >= 0", curBlock.ID, curName);
                        return false;
                    }

                    curName = "TypeStd";
                    int tstd = this.GetInt(curName, lineData[4]);
                    if (tstd < 0)
                    {
                        m_Error = String.Format("Block #{0}: \"{1}\" must be >= 0", curBlock.ID, curName);
                        return false;
                    }
                    // The first reference to a type creates its empty list; the block holds the
                    // same list object, so it sees the items that Read_BlockType adds later.
                    if (! m_BlockTypes.ContainsKey(tstd))
                        m_BlockTypes.Add(tstd, new List<NanoCheckerItem>());
                    // link to typed items -- completed in Read_BlockType
                    curBlock.Items = m_BlockTypes[tstd];

                    curName = "TypeErr";
                    int terr = this.GetInt(curName, lineData[5]);
                    if (terr < 0)
                    {
                        m_Error = String.Format("Block #{0}: \"{1}\" must be >= 0", curBlock.ID, curName);
                        return false;
                    }
                    if (! m_BlockTypes.ContainsKey(terr))
                        m_BlockTypes.Add(terr, new List<NanoCheckerItem>());
                    // link to typed items -- completed in Read_BlockType
                    curBlock.ErrorItems = m_BlockTypes[terr];

                    curName = "ScanOrder";
                    curScanOrder = this.GetInt(curName, lineData[6]);
                    if (curScanOrder < 0)
                    {
                        m_Error = String.Format("Block #{0}: \"{1}\" must be >= 0", curBlock.ID, curName);
                        return false;
                    }
                    // Scan orders must be unique but need not be contiguous.
                    if (scanBlocks.ContainsKey(curScanOrder))
                    {
                        m_Error = String.Format("Block #{0}: \"{1}\" {2} already defined", curBlock.ID, curName, curScanOrder);
                        return false;
                    }
                    scanBlocks.Add(curScanOrder, curBlock);
                }
                catch (Exception e) 
                {
                    m_Error = String.Format("Blocks section: {0}", e.Message);
                    return false;
                }
            }

            //
            // copy block scanning order to the board
            //
            for (int iBlock = 0; iBlock < scanBlocks.Count; iBlock++)
            {
                // Example: scan orders 5, 2 and 9 give IDs 0, 1 and 2 to the blocks with orders 2,
                // 5 and 9, and Blocks ends up in that order.
                NanoCheckerBlock thisBlock = scanBlocks.Values[iBlock];
                thisBlock.ID               = iBlock;
                m_Board.Blocks.Add(thisBlock);
            }

            return true;
        }


        /// <summary>
        /// This will process each BlockTypeX section in ascending block type order.
        /// </summary>
        private bool Read_BlockTypes()
        {
            // Keys ascend, so types 1 and 3 require BlockType1 and then BlockType3 as the next
            // sections; any other section name in between fails.
            for (int iBlockType = 0; iBlockType < m_BlockTypes.Count; iBlockType++)
            {
                int blockType = m_BlockTypes.Keys[iBlockType];
                if (! Read_BlockType(blockType))
                    return false;
            }
            return true;
        }


        /// <summary>
        /// Reads one BlockTypeN section: a header line that is skipped, then rows of X, Y, Action
        /// and ScanOrder. X and Y are relative to the block origin until UpdateItemState shifts the
        /// copies.
        /// </summary>
        private bool Read_BlockType(int blockType)
        {
            String section      = null;
            String sectionExpect = String.Format("BlockType{0}", blockType);
            String line = null;

            section = m_Reader.MoveToNextSection();
            if (section == null)
            {
                m_Error = String.Format("{0} section not found", sectionExpect);
                return false;
            }
            if (! section.Equals(sectionExpect))
            {
                m_Error = String.Format("{0} section improperly replaced by {1} section", sectionExpect, section);
                return false;
            }

            //
            // Skip past header line
            //
            line = m_Reader.ReadLine();

            //
            // Read the scanning item data into a sorted list
            //
            int itemNum = 0;
            SortedList<int, NanoCheckerItem> scanItemList = new SortedList<int, NanoCheckerItem>();
            while ((line = m_Reader.ReadLine()) != null)
            {
                // Counts data rows from 1, for use in messages.
                itemNum++;
                String[] lineData = NanoSSVReader.ConvertCSVLineToArray(line);
                if (lineData == null)
                {
                    m_Error = String.Format("{0}: Non-CSV line detected - {1}", sectionExpect, line);
                    return false;
                }
                if (lineData.Length != 4)
                {
                    m_Error = String.Format("{0}: line should have 4 columns - {1}", sectionExpect, line);
                    return false;
                }

                // Make a temporary table of ordered scan items
                NanoCheckerItem curItem = new NanoCheckerItem();
                try
                {
                    String curName = "";
                    int curScanOrder = 0;

                    curName = "X";
                    // Stored in IndexAbs even though it is still relative to the block here.
                    curItem.IndexAbs.X = this.GetInt(curName, lineData[0]);
                    if (curItem.IndexAbs.X < 0)
                    {
                        m_Error = this.GetItemError(blockType, itemNum, curName, "must be >=0");
                        return false;
                    }

                    curName = "Y";
                    curItem.IndexAbs.Y = this.GetInt(curName, lineData[1]);
                    if (curItem.IndexAbs.Y < 0)
                    {
                        m_Error = this.GetItemError(blockType, itemNum, curName, "must be >=0");
                        return false;
                    }

                    curName = "Action";
                    curItem.Action = this.GetInt(curName, lineData[2]);
                    // Action must be 0, 1 or 2.
                    if (curItem.Action < 0 || curItem.Action > 2)
                    {
                        m_Error = this.GetItemError(blockType, itemNum, curName, "must be 0-2");
                        return false;
                    }

                    curName = "ScanOrder";
                    curScanOrder = this.GetInt(curName, lineData[3]);
                    if (curScanOrder < 0)
                    {
                        m_Error = this.GetItemError(blockType, itemNum, curName, "must be >=0");
                        return false;
                    }
                    // Scan orders must be unique within one section.
                    if (scanItemList.ContainsKey(curScanOrder))
                    {
                        m_Error = this.GetItemError(blockType, itemNum, curName, "is defined more than once");
                        return false;
                    }

                    scanItemList.Add(curScanOrder, curItem);
                }
                catch (Exception e)
                {
                    m_Error = String.Format("BlockType{0} Item #{1}: {2}", blockType, itemNum, e.Message);
                    return false;
                }
            }
            //
            // Add the temporary list to its corresponding block type holder
            //
            m_BlockTypes[blockType].AddRange(scanItemList.Values);
            return true;
        }


        #endregion

        #region Private Static Methods
        #endregion
    }
}
