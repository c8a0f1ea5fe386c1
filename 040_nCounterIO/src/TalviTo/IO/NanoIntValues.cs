/*
 * Integer version of the four-channel values: names indexes 0 to 3 of a NanoIntArray as Blue,
 * Green, Yellow and Red, and writes a labelled CSV line. Clone copies into a new array through the
 * copy constructor.
 */
using System;

namespace TalviTo.IO
{
    public class NanoIntValues : NanoIntArray
    {
        public NanoIntValues() : base(4) {}


        public NanoIntValues(int[] values) : base(values) {}


        public NanoIntValues(NanoIntValues obj) : base(obj) {}


        public override Object Clone()
        {
            return new NanoIntValues(this);
        }


        public int Blue
        {
            get { return m_Values[0]; }
            set { m_Values[0] = value; }
        }


        public int Green
        {
            get { return m_Values[1]; }
            set { m_Values[1] = value; }
        }


        public int Yellow
        {
            get { return m_Values[2]; }
            set { m_Values[2] = value; }
        }


        public int Red
        {
            get { return m_Values[3]; }
            set { m_Values[3] = value; }
        }


        public string GetCSV(string prefix, string numFormat)
        {
            string ret = "";
            for (int i = 0; i < 4; i++)
            {
                // Always emits four entries whatever Count is. Each entry is prefix, the index
                // cast to Constants.ChannelColor, '=' and the formatted value, followed by ', '.
                ret += string.Format("{0}{1}={2}, ", prefix, (Constants.ChannelColor)i, m_Values[i].ToString(numFormat));
            }
            return ret;
        }


    }
}
