/*
 * Holds one 2D point as two float coordinates, both zero on construction. Copy moves the values
 * from another instance into this one, so the two objects never share state.
 */
namespace TalviTo.NanoScout.NanoAlgorithms
{
    public class NanoEdge
    {
        private float m_CoordX;
        private float m_CoordY;

        public NanoEdge()
        {
            m_CoordX = 0;
            m_CoordY = 0;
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

        public void Copy(NanoEdge edge)
        {
            m_CoordX = edge.m_CoordX;
            m_CoordY = edge.m_CoordY;
        }
    }
}
