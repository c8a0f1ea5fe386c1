/*
 * Stores an integer width and height as a mutable pair with value equality, copying, and a hash
 * consistent with that equality.
 */
using System;

namespace TalviTo.IO
{
    //  int sources
    public class NanoSizeI : ICloneable
    {
        private int m_Width;
        private int m_Height;

        //  constructors

        //  default
        public NanoSizeI()
        {
            m_Width = 0;
            m_Height = 0;
        }

        //  by values
        public NanoSizeI(int width, int height)
        {
            m_Width = width;
            m_Height = height;
        }

        //  init constructor - copy constructor
        public NanoSizeI(NanoSizeI info)
        {
            // A null source throws NullReferenceException here. Clone uses this constructor to
            // produce an independent instance.
            m_Width = info.m_Width;
            m_Height = info.m_Height;
        }

        //  clone
        public object Clone()
        {
            return new NanoSizeI(this);
        }

        //
        //  properties
        //

        //  width
        public int Width
        {
            get { return m_Width; }
            set { m_Width = value; }
        }
        //  height
        public int Height
        {
            get { return m_Height; }
            set { m_Height = value; }
        }

        public override bool Equals(object obj)
        {
            // The as cast makes null, and objects of any other type, compare unequal instead of
            // throwing.
            NanoSizeI objAsPart = obj as NanoSizeI;
            if (objAsPart == null)
                return false;
            else
                return m_Width == objAsPart.m_Width
                   && m_Height == objAsPart.m_Height;
        }

        public bool Equals(NanoSizeI p)
        {
            if (p == null)
                return false;
            else
            {
                return m_Width == p.m_Width
                   && m_Height == p.m_Height;
            }
        }

        public override int GetHashCode()
        {
            // XOR gives equal sizes equal hashes but is symmetric, so 3x5 and 5x3 both hash to 6,
            // and so does 6x0.
            return m_Width ^ m_Height;
        }
    }
}
