/*
 * Wraps a fixed-length int array with indexed access, clearing, copying and CSV output, as the
 * integer counterpart of NanoDoubleArray without its arithmetic. The length is fixed at
 * construction, and Copy requires an input of that length. The copy constructor and Clone allocate
 * a new array.
 */
using System;
using System.Xml.Serialization;


namespace TalviTo.IO
{
    public class NanoIntArray : ICloneable
    {
        protected int[] m_Values;


        public NanoIntArray(int cnt)
        {
            m_Values = new int[cnt];
            this.Clear();
        }


        public NanoIntArray(int[] values)
        {
            m_Values = new int[values.Length];
            this.Copy(values);
        }


        public NanoIntArray(NanoIntArray arr)
        {
            m_Values = new int[arr.m_Values.Length];
            this.Copy(arr.m_Values);
        }


        public virtual Object Clone()
        {
            return new NanoIntArray(this);
        }

        public int this[int index]
        {
            get
            {
                return m_Values[index];
            }
            set
            {
                m_Values[index] = value;
            }
        }


        [XmlIgnore]
        public int Count
        {
            get
            {
                return m_Values.Length;
            }
        }


        public void Clear()
        {
            for (int i = 0; i < this.Count; i++)
                m_Values[i] = 0;
        }


        public void Copy(int[] values)
        {
            // Checks the length first, so a mismatch throws with no element overwritten.
            if (values.Length != this.Count)
                throw new ArgumentException("Array Length must be " + this.Count);


            for (int i = 0; i < this.Count; i++)
                m_Values[i] = values[i];
        }


        public string GetBareCSV(string numFormat)
        {
            string ret = "";
            for (int i = 0; i < this.Count; i++)
            {
                // Formats with the current culture and appends a comma after every value, so {3,
                // 10} with "D2" gives "03,10,".
                ret += m_Values[i].ToString(numFormat) + ",";
            }

            return ret;
        }

    }
}
