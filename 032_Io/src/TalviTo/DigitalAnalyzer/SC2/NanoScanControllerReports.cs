/*
 * Holds per-lane scan bookkeeping. LaneFov is a plain record of one field of view, holding its
 * checker item, coordinates, focus quality, timing and processing flags. LaneBlock groups a list
 * of these with a checker block and a Z plane, and derives summary figures from the list: the bad
 * count, the bad fraction, average and maximum focus quality, and the last processed FOV.
 * TriggerRF marks a block triggered and replaces its plane with a flat one at a given height.
 */
using System;
using System.Collections.Generic;
using TalviTo.IO;
using TalviTo.Gen3.Core;

namespace TalviTo.DigitalAnalyzer.SC2
{
    /// <summary>
    /// FOV data element
    /// </summary>
    public class LaneFov
    {
        NanoCheckerItem m_Item;
        NanoCoordinate m_Coords;
        string m_Name;
        double m_FocusQuality;
        bool m_Processed;
        bool m_Good;
        bool m_IgnoreFQ;
        int m_ID;
        DateTime m_TimeStart;
        double m_TimeFocus;
        double m_TimeCapture;

        /// <summary>
        /// All fields start empty, zero or false; m_TimeStart is left at default(DateTime).
        /// </summary>
        public LaneFov()
        {
            m_Item = null;
            m_Coords = null;
            m_Name = null;
            m_FocusQuality = 0;
            m_Processed = false;
            m_Good = false;
            m_IgnoreFQ = false;
            m_ID = 0;
            m_TimeFocus = 0;
            m_TimeCapture = 0;
        }

        public NanoCheckerItem Item
        {
            get
            {
                return m_Item;
            }
            set
            {
                m_Item = value;
            }
        }

        public NanoCoordinate Coords
        {
            get
            {
                return m_Coords;
            }
            set
            {
                m_Coords = value;
            }
        }

        public string Name
        {
            get
            {
                return m_Name;
            }
            set
            {
                m_Name = value;
            }
        }

        public double FocusQuality
        {
            get
            {
                return m_FocusQuality;
            }
            set
            {
                m_FocusQuality = value;
            }
        }

        public bool Processed
        {
            get
            {
                return m_Processed;
            }
            set
            {
                m_Processed = value;
            }
        }

        public bool Good
        {
            get
            {
                return m_Good;
            }
            set
            {
                m_Good = value;
            }
        }

        public bool IgnoreFQ
        {
            get
            {
                return m_IgnoreFQ;
            }
            set
            {
                m_IgnoreFQ = value;
            }
        }

        public int ID
        {
            get
            {
                return m_ID;
            }
            set
            {
                m_ID = value;
            }
        }

        /// <summary>
        /// Time that the FOV imaging has started. It does not include the XY time.
        /// </summary>
        public DateTime TimeStart
        {
            get
            {
                return m_TimeStart;
            }
            set
            {
                m_TimeStart = value;
            }
        }

        public double TimeFocus
        {
            get
            {
                return m_TimeFocus;
            }
            set
            {
                m_TimeFocus = value;
            }
        }

        public double TimeCapture
        {
            get
            {
                return m_TimeCapture;
            }
            set
            {
                m_TimeCapture = value;
            }
        }

    } // FOV DATA


    /// <summary>
    /// A block owns its FOV list; callers fill it through FovList, because the list reference
    /// itself cannot be replaced.
    /// </summary>
    public class LaneBlock
    {
        /// <summary>
        /// Container for block characteristics.
        /// </summary>
        public NanoCheckerBlock m_Checker;

        /// <summary>
        /// Optimized Z-plane for this block.
        /// </summary>
        public NanoZPlane m_ZPlane;

        /// <summary>
        /// Container for FOV data.
        /// </summary>
        List<LaneFov> m_FovList;

        /// <summary>
        /// Quality indication.
        /// </summary>
        public bool m_Good;

        /// <summary>
        /// Trigger state.
        /// </summary>
        bool m_Triggered;

        /// <summary>
        /// Finalized state (for time estimates).
        /// </summary>
        public bool m_Finalized;

        /// <summary>
        /// Skip state for retrying.
        /// </summary>
        public bool m_Skipped;

        public int m_Index;


        /// <summary>
        /// Default constructor.
        /// </summary>
        public LaneBlock()
        {
            // initializations
            m_Checker = null;
            // The plane is created here, so it stays non-null unless someone assigns the public
            // field.
            m_ZPlane = new NanoZPlane();

            m_FovList = new List<LaneFov>();
            m_Good = false;
            m_Triggered = false;
            m_Finalized = false;
            m_Skipped = false;
            m_Index = 0;
        }


        /// <summary>
        /// Queryable trigger state.
        /// </summary>
        public bool IsTriggered
        {
            get
            {
                return m_Triggered;
            }
        }


        /// <summary>
        /// Queryable fov list object.
        /// </summary>
        public List<LaneFov> FovList
        {
            get
            {
                return m_FovList;
            }
        }


        /// <summary>
        /// Returns bad FOV count for this lane.
        /// </summary>
        public int GetBadCount()
        {
            // Counts only processed FOVs that are neither Good nor flagged IgnoreFQ; for example,
            // 6 processed of 10, with 2 not Good and one of those IgnoreFQ, gives 1.
            int count = 0;
            foreach (LaneFov fov in m_FovList)
            {
                if (fov.Processed)
                {
                    if ((!fov.Good) && (!fov.IgnoreFQ))
                    {
                        count += 1;
                    }

                }
            }
            return count;
        }


        /// <summary>
        /// Returns percentage of bad FOVS processed
        /// </summary>
        public double GetBadPercent()
        {
            int bad;
            double percent;

            // The denominator is every FOV in the list, processed or not, and the result is a
            // fraction: 1 bad among 10 FOVs gives 0.1. An empty list returns 0 rather than
            // dividing by zero.
            int total = m_FovList.Count;
            if (total > 0)
            {
                bad = this.GetBadCount();
                percent = (((double)bad) / ((double)total));
            }
            else
            {
                percent = 0.0;
            }
            return percent;
        }

        /// <summary>
        /// Returns average focus quality for this lane.
        /// </summary>
        public double GetFocusQualityAvg()
        {
            double count = 0;
            double total = 0;
            // Averages over every FOV, processed or not; qualities of 2, 4 and 0 average to 2.
            foreach (LaneFov fov in m_FovList)
            {
                total += fov.FocusQuality;
                count += 1;
            }
            if (count > 0)
            {
                return ((double)total / count);
            }
            // With no FOVs the total is still 0, so an empty list yields 0.
            return total;
        }

        /// <summary>
        /// Returns max focus quality for this lane.
        /// </summary>
        public double GetFocusQualityMax()
        {
            // Because the search starts from 0, an empty list, or one with only zero or negative
            // qualities, yields 0.
            double max = 0;
            foreach (LaneFov fov in m_FovList)
            {
                if (fov.FocusQuality > max)
                {
                    max = fov.FocusQuality;
                }
            }
            return max;
        }

        public LaneFov GetLastProcessedFov()
        {
            // Walks backwards so that the highest-index processed FOV is found first; returns null
            // when no FOV has been processed.
            for (int i = m_FovList.Count - 1; i >= 0; i--)
            {
                if (m_FovList[i].Processed)
                {
                    return m_FovList[i];
                }
            }
            return null;
        }

        public void TriggerRF(double zPos)
        {
            // IsTriggered reports true from here on; this class provides no way to clear it.
            m_Triggered = true;

            // set zSlope to 0 to indicate a flat plane was used
            m_ZPlane.aX = 0;
            m_ZPlane.bY = 0;

            // With both slopes zero, the constant term zPos is the height of the plane everywhere.
            m_ZPlane.c = zPos;
        }



    } // BLOCK DATA


} // NAMESPACE
