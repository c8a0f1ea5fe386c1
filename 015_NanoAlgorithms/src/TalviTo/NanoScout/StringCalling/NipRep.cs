/*
 * Represents a reporter as an ID, a class ID, a string code and an optional list of spots, all set
 * through get/set methods. The spot list starts null and is whatever list the caller supplied, so
 * the accessors treat a missing list as empty.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using System.Collections.Generic;

namespace TalviTo.NanoScout.StringCalling
{
    public class NipRep : IDisposable
    {
        #region Private Member Variables
        private int m_ClassID;
        private int m_ID;
        private string m_Code;
        private List<NipSpot> m_Spots;
        #endregion

        public NipRep()
        {
            m_ClassID = 0;
            m_ID = 0;
            m_Code = null;
            m_Spots = null;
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

        public List<NipSpot> GetSpots()
        {
            return m_Spots;
        }

        public void SetSpots(List<NipSpot> value)
        {
            m_Spots = value;
        }

        /// <summary>
        /// Returns null both when no list is set and when index is past the end, so callers cannot
        /// tell those cases apart; a negative index still throws from List.
        /// </summary>
        public NipSpot GetSpot(int index)
        {
            List<NipSpot> spots = m_Spots;
            if (spots != null && index < spots.Count)
            {
                return m_Spots[index];
            }
            return null;
        }

        /// <summary>
        /// A null list counts as zero spots.
        /// </summary>
        public int GetSpotCount()
        {
            List<NipSpot> spots = m_Spots;
            if (spots != null)
            {
                return spots.Count;
            }
            return 0;
        }

        #region Disposal
        /// <summary>
        /// Clears the very list handed to SetSpots, so any other holder of that list sees it
        /// emptied; the spots themselves are not disposed.
        /// </summary>
        private void ReleaseResources()
        {
            List<NipSpot> spots = m_Spots;
            if (spots != null)
            {
                spots.Clear();
                spots = m_Spots;
                IDisposable spotsDisposable;
                if ((spotsDisposable = spots as IDisposable) != null)
                {
                    spotsDisposable.Dispose();
                }
            }
        }

        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            if (disposing)
            {
                ReleaseResources();
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion
    }
}
