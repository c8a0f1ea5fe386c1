/*
 * Gives four doubles on NanoDoubleArray storage names per colour channel, Blue to Red at indexes 0
 * to 3, and adds a labelled CSV line. Clone goes through the copy constructor, so the clone gets
 * its own array.
 */
using System;

namespace TalviTo.IO
{
    public class NanoChannelValues : NanoDoubleArray
    {
        public NanoChannelValues() : base(4) {}


        public NanoChannelValues(double[] values) : base(values) {}


        public NanoChannelValues(NanoChannelValues obj) : base(obj) {}


        public override Object Clone()
        {
            return new NanoChannelValues(this);
        }
        

        public double Blue
        {
            get { return m_Values[0]; }
            set { m_Values[0] = value; }
        }


        public double Green
        {
            get { return m_Values[1]; }
            set { m_Values[1] = value; }
        }


        public double Yellow
        {
            get { return m_Values[2]; }
            set { m_Values[2] = value; }
        }


        public double Red
        {
            get { return m_Values[3]; }
            set { m_Values[3] = value; }
        }


        public string GetCSV(string prefix, string numFormat)
        {
            string ret = "";
            for (int i = 0; i < 4; i++)
            {
                // Loops four times whatever Count is. Each entry is prefix, the index cast to
                // Constants.ChannelColor, '=' and the value formatted in the current culture,
                // ending with ', ', so a trailing separator remains.
                ret += string.Format("{0}{1}={2}, ", prefix, (Constants.ChannelColor)i, m_Values[i].ToString(numFormat));
            }
            return ret;
        }


    }
}
