/*
 * Wraps a fixed-length double array with element-wise arithmetic, averaging and CSV output. A
 * constructor sets the length once and nothing later changes it. Copy and Add demand an input of
 * that same length. The copy constructor and Clone allocate a fresh array, so copies share no
 * storage with the source.
 */
using System;
using System.Xml.Serialization;


namespace TalviTo.IO
{
    public class NanoDoubleArray : ICloneable
    {
        protected double[] m_Values;


        public NanoDoubleArray(int cnt)
        {
            m_Values = new double[cnt];
            this.Clear();
        }


        public NanoDoubleArray(double[] values)
        {
            m_Values = new double[values.Length];
            this.Copy(values);
        }


        public NanoDoubleArray(NanoDoubleArray arr)
        {
            m_Values = new double[arr.m_Values.Length];
            this.Copy(arr.m_Values);
        }


        public virtual Object Clone()
        {
            return new NanoDoubleArray(this);
        }

        public double this[int index]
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


        public void Add(NanoDoubleArray values)
        {
            // A length mismatch throws before any element changes, so a failed Add leaves the
            // values intact.
            if (values.Count != this.Count)
                throw new ArgumentException("Array Length must be " + this.Count);


            for (int i = 0; i < this.Count; i++)
                m_Values[i] += values[i];
        }


        public double Average()
        {
            double dRet = 0.0;

            // An empty array returns 0.0 instead of dividing by a zero count; for example {1, 2,
            // 3, 6} sums to 12 and returns 3.
            if (this.Count > 0)
            {
                for (int i = 0; i < this.Count; i++)
                    dRet += m_Values[i];

                dRet /= this.Count;
            }

            return dRet;
        }


        public void Clear()
        {
            for (int i = 0; i < this.Count; i++)
                m_Values[i] = 0.0;
        }


        public void Copy(double[] values)
        {
            if (values.Length != this.Count)
                throw new ArgumentException("Array Length must be " + this.Count);


            for (int i = 0; i < this.Count; i++)
                m_Values[i] = values[i];
        }


        public void Divide(double value)
        {
            // A zero divisor follows floating-point rules, giving infinities or NaN rather than
            // throwing.
            for (int i = 0; i < this.Count; i++)
                m_Values[i] /= value;
        }


        public string GetBareCSV(string numFormat)
        {
            string ret = "";
            for (int i = 0; i < this.Count; i++)
            {
                // Uses the invariant culture so the decimal separator stays '.' inside a
                // comma-separated line; {1.5, 2} with "0.0" yields "1.5,2.0,", trailing comma
                // included.
                ret += m_Values[i].ToString(numFormat, System.Globalization.CultureInfo.InvariantCulture) + ",";
            }

            return ret;
        }

    }
}
