/*
 * Double-precision counterpart of the integer size pair, using the same copy, clone and
 * value-equality pattern.
 */
using System;

namespace TalviTo.IO
{
    public class NanoSize : ICloneable
    {
        private double m_Width;
        private double m_Height;

        //  constructors

        //  default
        public NanoSize()
        {
            m_Width = 0.0;
            m_Height = 0.0;
        }

        //  by values
        public NanoSize(double width, double height)
        {
            m_Width = width;
            m_Height = height;
        }

        //  init constructor - copy constructor
        public NanoSize(NanoSize info)
        {
            m_Width = info.m_Width;
            m_Height = info.m_Height;
        }

        //  clone
        public object Clone()
        {
            return new NanoSize(this);
        }

        //
        //  properties
        //

        //  width
        public double Width
        {
            get { return m_Width; }
            set { m_Width = value; }
        }
        //  height
        public double Height
        {
            get { return m_Height; }
            set { m_Height = value; }
        }

        public override bool Equals(object obj)
        {
            // Null or any non-NanoSize object gives false. Matches go through the typed Equals, so
            // both overloads share one comparison.
            NanoSize objAsPart = obj as NanoSize;
            if (objAsPart == null)
                return false;
            else
                return Equals(objAsPart);
        }

        public bool Equals(NanoSize p)
        {
            if (p == null)
                return false;
            else
            {
                // This uses exact == on doubles: 0.0 and -0.0 match, while a NaN dimension makes
                // an instance unequal even to its own clone.
                return m_Width == p.m_Width
                   && m_Height == p.m_Height;
            }
        }
        public override int GetHashCode()
        {
            // Each dimension is truncated toward zero before the XOR, so 2.7x1.0 and 2.2x1.9 both
            // hash to 3. Equal sizes still share a hash.
            return (int)m_Width ^ (int)m_Height;
        }


    }
}
