/*
 * Names the four slots of a NanoDoubleArray as corners: NW, NE, SE and SW at indexes 0 to 3, going
 * clockwise from the north-west. The parameterless constructor sizes the array at four zeros, and
 * Clone builds a separate copy through the copy constructor.
 */
using System;
using System.Xml.Serialization;



namespace TalviTo.IO
{
    public class NanoCornerValues : NanoDoubleArray
    {
        public NanoCornerValues() : base(4) {}


        public NanoCornerValues(double[] values) : base(values) {}


        public NanoCornerValues(NanoCornerValues obj) : base(obj) {}


        public override Object Clone()
        {
            return new NanoCornerValues(this);
        }
        

        public double NW
        {
            get { return m_Values[0]; }
            set { m_Values[0] = value; }
        }


        public double NE
        {
            get { return m_Values[1]; }
            set { m_Values[1] = value; }
        }


        public double SE
        {
            get { return m_Values[2]; }
            set { m_Values[2] = value; }
        }


        public double SW
        {
            get { return m_Values[3]; }
            set { m_Values[3] = value; }
        }
    }
}
