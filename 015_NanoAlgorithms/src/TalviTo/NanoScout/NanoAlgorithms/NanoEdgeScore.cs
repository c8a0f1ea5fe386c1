/*
 * Holds an average intensity together with an X and a Y coordinate as three floats. Each value is
 * read and written through plain properties, and the constructor sets all three to zero.
 */
namespace TalviTo.NanoScout.NanoAlgorithms
{
    public class NanoEdgeScore
    {
        private float m_AvgIntensity;
        private float m_CoordX;
        private float m_CoordY;

        public NanoEdgeScore()
        {
            m_AvgIntensity = 0;
            m_CoordX = 0;
            m_CoordY = 0;
        }

        public float AvgIntensity
        {
            get { return m_AvgIntensity; }
            set { m_AvgIntensity = value; }
        }

        public float X
        {
            get { return m_CoordX; }
            set { m_CoordX = value; }
        }

        public float Y
        {
            get { return m_CoordY; }
            set { m_CoordY = value; }
        }
    }
}
