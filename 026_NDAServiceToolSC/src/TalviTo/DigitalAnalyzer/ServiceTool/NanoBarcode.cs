/*
 * Holds the outcome of one barcode read attempt: the iteration and count it belongs to, whether it
 * passed, the barcode text and the elapsed time. Clone returns a new object built by the private
 * copy constructor, which copies all five fields.
 */
using System;

namespace TalviTo.DigitalAnalyzer.ServiceTool
{
    public class NanoBarcode : ICloneable
    {
        private int m_Iteration;
        private int m_Count;
        private bool m_Pass;
        private string m_Barcode;
        private double m_ElapsedTime;

        public NanoBarcode()
        {
            Clear();
        }

        public NanoBarcode(int iteration, int count, bool pass, string barcode, double readtime)
        {
            m_Iteration = iteration;
            m_Count = count;
            m_Pass = pass;
            m_Barcode = barcode;
            m_ElapsedTime = readtime;
        }

        /// <summary>
        /// Copies the string reference; strings are immutable, so the clone cannot alter the
        /// original's barcode text.
        /// </summary>
        private NanoBarcode(NanoBarcode info)
        {
            m_Iteration = info.m_Iteration;
            m_Count = info.m_Count;
            m_Pass = info.m_Pass;
            m_Barcode = info.m_Barcode;
            m_ElapsedTime = info.m_ElapsedTime;
        }

        public object Clone()
        {
            return new NanoBarcode(this);
        }

        public int Iteration
        {
            get
            {
                return m_Iteration;
            }
            set
            {
                m_Iteration = value;
            }
        }

        public int Count
        {
            get
            {
                return m_Count;
            }
            set
            {
                m_Count = value;
            }
        }

        public bool Pass
        {
            get
            {
                return m_Pass;
            }
            set
            {
                m_Pass = value;
            }
        }
        public string Barcode
        {
            get
            {
                return m_Barcode;
            }
            set
            {
                m_Barcode = value;
            }
        }

        public double ElaspedTime
        {
            get
            {
                return m_ElapsedTime;
            }
            set
            {
                m_ElapsedTime = value;
            }
        }

        /// <summary>
        /// Sets iteration and count to zero, pass to false and the barcode to an empty string.
        /// </summary>
        public void Clear()
        {
            m_Iteration = 0;
            m_Count = 0;
            m_Pass = false;
            m_Barcode = "";
        }
    }
}
