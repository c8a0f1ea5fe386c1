using System;
using System.Collections;
using TalviTo.IO.Constants;
using IOConstants = TalviTo.IO.Constants;

namespace TalviTo.NanoCore
{
    /// <summary>
    /// A reporter with an ID, class ID, code and its spots. Spots are kept in a SortedList keyed by
    /// each spot's code index, so index order follows the code index, not the order in which spots
    /// were added. The list stays null until a spot is added or a list is copied in.
    /// </summary>
    public class NanoReporter : ICloneable, IDisposable
    {
        #region Data Member Declarations

        int m_ClassID;
        int m_ID;
        string m_Code;
        SortedList m_Spots; // AKA vector<NanoSpot *> m_Spots
        #endregion

        #region Constructor/Destructor Declarations

        /// <summary>
        /// Copy constructor. The SortedList is copied into a new list, but its NanoSpot values are
        /// the same instances, so a spot changed through the copy is changed in the source too. A
        /// null list stays null.
        /// </summary>
        public NanoReporter(NanoReporter nanoreporter)
        {
            m_ClassID = nanoreporter.m_ClassID;
            m_ID = nanoreporter.m_ID;
            m_Code = nanoreporter.m_Code;
            if (nanoreporter.m_Spots != null)
                m_Spots = new SortedList(nanoreporter.m_Spots);
        }
        /// <summary>
        ///		The default c'tor
        /// </summary>
        public NanoReporter()
        {
            m_ClassID = 0;
            m_ID = 0;
            m_Code = null;
            m_Spots = null;
        }
        #endregion


        public virtual object C()
        {
            return Clone();
        }

        /// <summary>
        /// Goes through the virtual C, so an override of C or Clone also changes what ICloneable
        /// callers get.
        /// </summary>
        object ICloneable.Clone()
        {
            return C();
        }

        public virtual NanoReporter Clone()
        {
            return new NanoReporter(this);
        }

        /// <summary>
        /// Clear empties the list object itself, so any caller still holding it from GetSpots sees
        /// it empty. The spots themselves are not disposed.
        /// </summary>
        private void SafeRelease()
        {
            if (m_Spots != null)
            {
                m_Spots.Clear();
                if (m_Spots is IDisposable)
                {
                    ((IDisposable)m_Spots).Dispose();
                }
            }
        }

        public int GetClassID()
        {
            return m_ClassID;
        }

        public void SetClassID(int value)
        {
            m_ClassID = value;
        }

        public int GetID()
        {
            return m_ID;
        }

        public void SetID(int value)
        {
            m_ID = value;
        }

        public string GetCode()
        {
            return m_Code;
        }

        public void SetCode(string value)
        {
            m_Code = value;
        }

        /// <summary>
        /// Returns the live list, not a copy. It is null until a spot is added.
        /// </summary>
        public SortedList GetSpots()
        {
            return m_Spots;
        }

        /// <summary>
        /// Stores the reference as given, so later changes by the caller show up here. Dispose
        /// clears this same list.
        /// </summary>
        public void SetSpots(SortedList value)
        {
            m_Spots = value;
        }

        /// <summary>
        /// An index at or past the count, or no list at all, gives null. A negative index reaches
        /// GetByIndex, which throws ArgumentOutOfRangeException.
        /// </summary>
        public NanoSpot GetSpot(int index)
        {
            if (m_Spots != null && index < m_Spots.Count)
            {
                return (NanoSpot)m_Spots.GetByIndex(index);
            }
            return null;
        }

        public void AddSpot(NanoSpot value)
        {
            if (m_Spots == null)
                m_Spots = new SortedList();

            // A second spot with the same code index is dropped without notice, and the first one
            // added stays. A null value throws on GetCodeIndex.
            if (!m_Spots.ContainsKey(value.GetCodeIndex()))
                m_Spots.Add(value.GetCodeIndex(), value);
        }

        public int GetSpotCount()
        {
            if (m_Spots != null)
                return m_Spots.Count;
            return 0;
        }
        #region IDispoable
        public void Dispose()
        {
            Dispose(true);
            // This object will be cleaned up by the Dispose method.
            // Therefore, you should call GC.SupressFinalize to
            // take this object off the finalization queue
            // and prevent finalization code for this object
            // from executing a second time.
            GC.SuppressFinalize(this);
        }

        // Dispose(bool disposing) executes in two distinct scenarios.
        // If disposing equals true, the method has been called directly
        // or indirectly by a user's code. Managed and unmanaged resources
        // can be disposed.
        // If disposing equals false, the method has been called by the 
        // runtime from inside the finalizer and you should not reference 
        // other objects. Only unmanaged resources can be disposed.
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                // If disposing equals true, dispose all managed 
                // and unmanaged resources.
                // Dispose managed resources.
                SafeRelease();
            }
        }
        #endregion

    }
}
