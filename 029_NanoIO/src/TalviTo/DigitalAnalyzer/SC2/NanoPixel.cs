namespace TalviTo.DigitalAnalyzer.SC2
{
    /// <summary>
    /// Holds one image pixel as its x and y position plus its value in A/D units.
    /// </summary>
    public class NanoPixel
    {
        // Image x coordinate.
        private int m_X;

        // Image y coordinate.
        private int m_Y;

        // Pixel value in A/D units.
        private int m_ADU;
    
        public NanoPixel(int x, int y, int adu)
        {
            m_X = x;
            m_Y = y;
            m_ADU = adu;
        }

        /// <summary>
        /// All three fields are ints, so the copy stays independent of the source when either one
        /// is changed later.
        /// </summary>
        public NanoPixel(NanoPixel pixel)
        {
            m_X = pixel.m_X;
            m_Y = pixel.m_Y;
            m_ADU = pixel.m_ADU;
        }

        /// <summary>
        /// Image x coordinate.
        /// </summary>
        public int X   
        {
            get { return m_X; }
            set { m_X = value; }
        }

        /// <summary>
        /// Image y coordinate.
        /// </summary>
        public int Y    
        {
            get { return m_Y; }
            set { m_Y = value; }
        }

        /// <summary>
        /// Pixel value in A/D units.
        /// </summary>
        public int ADU  
        {
            get { return m_ADU; }
            set { m_ADU = value; }
        }
    }
}
