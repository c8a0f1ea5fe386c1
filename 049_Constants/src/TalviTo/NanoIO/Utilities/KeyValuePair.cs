/*
 * Pairs an int key with any object and orders pairs by key alone through CompareTo.
 */
using System;
using System.Collections.Generic;

namespace TalviTo.NanoIO.Utilities
{
    class KeyValuePair : IComparable
    {
        protected int m_Key; // The key
        private Object m_Value; // The data value

        // Methods
        public KeyValuePair(int key, Object value)
        {
            m_Key = key;
            m_Value = value;
        }

        public int GetKey()
        {
            return m_Key;
        }

        public Object GetValue()
        {
            return m_Value;
        }

        /// <summary>
        /// Returns the sign of the key difference: keys 5 and 3 give 1, and equal keys give 0. Any
        /// object that is not exactly a KeyValuePair raises ArgumentException.
        /// </summary>
        public virtual int CompareTo(Object obj)
        {
            KeyValuePair rhs;

            if (obj.GetType() == typeof(KeyValuePair))
            {
                rhs = (KeyValuePair)obj;
                int difference = m_Key - rhs.m_Key;
                if (difference > 0) return (1);
                else return (difference >= 0 ? 0 : (-1));
            }
            else
            {
                throw new ArgumentException("Object is not a KeyValuePair");
            }
        }
    }
}
