/*
 * Gathers four optional edge points named N, E, S and W, together with height and width percentage
 * deviations and a validity flag. GetLaneCenter finds the midpoint from the west and east X values
 * and the south and north Y values. It returns null until all four edges are set. Import fills
 * either the east-west half or the north-south half from another alignment by copying values into
 * edges this object owns.
 */
using TalviTo.IO;

namespace TalviTo.NanoScout.NanoAlgorithms
{
    public class NanoEdgeAlignment
    {
        private NanoEdge m_EdgeN;
        private NanoEdge m_EdgeE;
        private NanoEdge m_EdgeS;
        private NanoEdge m_EdgeW;

        private float m_HeightPctDev;
        private float m_WidthPctDev;
        private bool m_Valid;

        /// <summary>
        /// All edges start null, so GetLaneCenter returns null until edges are assigned or
        /// imported.
        /// </summary>
        public NanoEdgeAlignment()
        {
            m_EdgeN = null;
            m_EdgeE = null;
            m_EdgeS = null;
            m_EdgeW = null;

            m_HeightPctDev = 0;
            m_WidthPctDev = 0;
            m_Valid = false;

        }

        public NanoEdge EdgeN
        {
            get { return m_EdgeN; }
            set { m_EdgeN = value; }
        }
        public NanoEdge EdgeE
        {
            get { return m_EdgeE; }
            set { m_EdgeE = value; }
        }
        public NanoEdge EdgeS
        {
            get { return m_EdgeS; }
            set { m_EdgeS = value; }
        }
        public NanoEdge EdgeW
        {
            get { return m_EdgeW; }
            set { m_EdgeW = value; }
        }
        public float HeightPctDev
        {
            get { return m_HeightPctDev; }
            set { m_HeightPctDev = value; }
        }
        public float WidthPctDev
        {
            get { return m_WidthPctDev; }
            set { m_WidthPctDev = value; }
        }
        public bool Valid
        {
            get { return m_Valid; }
            set { m_Valid = value; }
        }

        /// <summary>
        /// Adds half the west-to-east span to the west X; for example, W.X 10 and E.X 30 give width
        /// 20 and center 20. Both edges must be non-null.
        /// </summary>
        public double GetCenterEW()
        {
            double center_x = m_EdgeW.X;
            double width = m_EdgeE.X - center_x;

            center_x += (width * 0.5);

            return center_x;
        }

        /// <summary>
        /// Applies the same midpoint rule to Y; for example, S.Y 4 and N.Y 12 give height 8 and
        /// center 8.
        /// </summary>
        public double GetCenterNS()
        {
            double center_y = m_EdgeS.Y;
            double height = m_EdgeN.Y - center_y;

            center_y += (height * 0.5);

            return center_y;
        }

        public NanoCoordinate GetLaneCenter()
        {
            // The center getters dereference edges without checks, so all four edges are tested
            // here first.
            if (m_EdgeN != null && m_EdgeE != null && m_EdgeS != null && m_EdgeW != null)
            {
                NanoCoordinate target_center = new NanoCoordinate();
        
                target_center.X = GetCenterEW();
                target_center.Y = GetCenterNS();
                target_center.Z = 0;

                return target_center;
            }

            return null;
        }

        public void Import(NanoEdgeAlignment alignment, NanoEdgeDirection dir)
        {
            // Any direction other than EW takes the north-south path.
            if (dir == NanoEdgeDirection.EW)
            {
                ImportEW(alignment);
            }
            else
            {
                ImportNS(alignment);
            }
        }

        public void ImportEW(NanoEdgeAlignment alignment)
        {
            // Missing edges are created here so that Copy writes into this object's own instances
            // instead of sharing the source's edges.
            if (m_EdgeE == null)
            {
                m_EdgeE = new NanoEdge();
            }

            if (m_EdgeW == null)
            {
                m_EdgeW = new NanoEdge();
            }

            m_EdgeE.Copy(alignment.m_EdgeE);
            m_EdgeW.Copy(alignment.m_EdgeW);

            m_WidthPctDev = alignment.m_WidthPctDev;

            // Valid is overwritten on each import, so after importing both halves it holds the
            // flag from the second source.
            m_Valid = alignment.m_Valid;
        }

        public void ImportNS(NanoEdgeAlignment alignment)
        {
            if (m_EdgeN == null)
            {
                m_EdgeN = new NanoEdge();
            }

            if (m_EdgeS == null)
            {
                m_EdgeS = new NanoEdge();
            }

            m_EdgeN.Copy(alignment.m_EdgeN);
            m_EdgeS.Copy(alignment.m_EdgeS);

            m_HeightPctDev = alignment.m_HeightPctDev;

            m_Valid = alignment.m_Valid;
        }
    }
}
