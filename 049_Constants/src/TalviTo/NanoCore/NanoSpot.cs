/*
 * Holds one detected spot: identifiers tying it to a code index, a reporter and a colour channel,
 * two intensities, an area, a centroid and a distance value, all read and written through plain
 * accessors. Copies are made field by field in the copy constructor, which Clone, C and
 * ICloneable.Clone all reach. Spots sort by reporter ID through CompareTo, and GetDistanceSquared
 * compares centroids. Dispose releases nothing because SafeRelease is empty, yet it lets
 * NanoMalloc.DeleteContents treat spots like other disposables.
 */
using System;
using IOConstants = TalviTo.IO.Constants;

namespace TalviTo.NanoCore
{
    public class NanoSpot : ICloneable, IDisposable, IComparable
    {
        // Data Items
        public int m_ClassID;

        int m_ID;
        /// <summary>
        /// NanoReporter.AddSpot uses this as its SortedList key, so a second spot with the same
        /// code index is not added to that reporter.
        /// </summary>
        int m_CodeIndex;
        /// <summary>
        /// CompareTo looks at this field alone.
        /// </summary>
        int m_ReporterID;
        TalviTo.IO.Constants.ChannelCode m_ChannelID;
        uint m_Intensity;
        uint m_IntensityBS;
        uint m_Area;
        float m_CentroidX;
        float m_CentroidY;
        /// <summary>
        /// Only stored and copied here; GetDistanceSquared does not update it.
        /// </summary>
        float m_Distance2Spot;

        // Methods
        public NanoSpot(NanoSpot nanospot)
        {
            // Every field is a value type, so the copy shares no state with the source.
            m_ID = nanospot.m_ID;
            m_CodeIndex = nanospot.m_CodeIndex;
            m_ClassID = nanospot.m_ClassID;
            m_ReporterID = nanospot.m_ReporterID;
            m_ChannelID = nanospot.m_ChannelID;
            m_Intensity = nanospot.m_Intensity;
            m_IntensityBS = nanospot.m_IntensityBS;
            m_Area = nanospot.m_Area;
            m_CentroidX = nanospot.m_CentroidX;
            m_CentroidY = nanospot.m_CentroidY;
            m_Distance2Spot = nanospot.m_Distance2Spot;
        }

        public NanoSpot()
        {
            m_ID = 0;
            m_CodeIndex = 0;
            m_ClassID = 0;
            m_ReporterID = 0;
            m_ChannelID = IOConstants.ChannelCode.B;
            m_Intensity = 0;
            m_IntensityBS = 0;
            m_Area = 0;
            m_CentroidX = 0;
            m_CentroidY = 0;
            m_Distance2Spot = 0;
        }

        /// <summary>
        /// Sits between ICloneable.Clone and the typed Clone, so a subclass overriding either one
        /// changes what ICloneable callers receive.
        /// </summary>
        public virtual object C()
        {
            return Clone();
        }

        object ICloneable.Clone()
        {
            return C();
        }

        public virtual NanoSpot Clone()
        {
            return new NanoSpot(this);
        }

        /// <summary>
        /// Empty, so Dispose has no effect beyond suppressing finalization.
        /// </summary>
        private void SafeRelease()
        {
        }

        public int GetID()
        {
            return m_ID;
        }

        public void SetID(int value)
        {
            m_ID = value;
        }

        public int GetCodeIndex()
        {
            return m_CodeIndex;
        }

        public void SetCodeIndex(int value)
        {
            m_CodeIndex = value;
        }

        public int GetReporterID()
        {
            return m_ReporterID;
        }

        public void SetReporterID(int value)
        {
            m_ReporterID = value;
        }

        public IOConstants.ChannelCode GetChannelID()
        {
            return m_ChannelID;
        }

        /// <summary>
        /// Codes 0, 1, 2, 3 map to B, G, Y, R in that order; any other value leaves the channel
        /// unchanged.
        /// </summary>
        public void SetChannelID(int value)
        {
            switch (value)
            {
                case 0: m_ChannelID = IOConstants.ChannelCode.B; break;
                case 1: m_ChannelID = IOConstants.ChannelCode.G; break;
                case 2: m_ChannelID = IOConstants.ChannelCode.Y; break;
                case 3: m_ChannelID = IOConstants.ChannelCode.R; break;
            }
        }

        public void SetChannelID(IOConstants.ChannelCode value)
        {
            m_ChannelID = value;
        }

        /// <summary>
        /// Matches the character codes of upper-case 'B', 'G', 'R' and 'Y' only; lower-case letters
        /// or any other value leave the channel unchanged.
        /// </summary>
        public void SetChannelIDAscii(int asciiValue)
        {
            switch (asciiValue)
            {
                case (int)('B'):
                    m_ChannelID = IOConstants.ChannelCode.B;
                    break;
                case (int)('G'):
                    m_ChannelID = IOConstants.ChannelCode.G;
                    break;
                case (int)('R'):
                    m_ChannelID = IOConstants.ChannelCode.R;
                    break;
                case (int)('Y'):
                    m_ChannelID = IOConstants.ChannelCode.Y;
                    break;
            }
        }

        public uint GetIntensity()
        {
            return m_Intensity;
        }

        public void SetIntensity(uint value)
        {
            m_Intensity = value;
        }

        public uint GetIntensityBS()
        {
            return m_IntensityBS;
        }

        public void SetIntensityBS(uint value)
        {
            m_IntensityBS = value;
        }

        public uint GetArea()
        {
            return m_Area;
        }

        public void SetArea(uint value)
        {
            m_Area = value;
        }

        public float GetCentroidX()
        {
            return m_CentroidX;
        }

        public void SetCentroidX(float value)
        {
            m_CentroidX = value;
        }

        public float GetCentroidY()
        {
            return m_CentroidY;
        }

        public void SetCentroidY(float value)
        {
            m_CentroidY = value;
        }

        public float GetDistance2Spot()
        {
            return m_Distance2Spot;
        }

        public void SetDistance2Spot(float value)
        {
            m_Distance2Spot = value;
        }

        /// <summary>
        /// Orders spots by reporter ID alone, so two spots with equal reporter IDs compare as 0
        /// whatever their position or channel. The exact type check rejects instances of subclasses
        /// with ArgumentException.
        /// </summary>
        public virtual int CompareTo(Object obj)
        {

            NanoSpot rhs;

            if (obj.GetType() == typeof(NanoSpot))
            {
                rhs = obj as NanoSpot;
                return this.m_ReporterID.CompareTo(rhs.m_ReporterID);
            }
            else
            {
                throw new ArgumentException("Object is not a NanoSpot");
            }
        }

        /// <summary>
        /// Squared Euclidean distance between centroids, with no square root: (1,2) and (4,6) give
        /// 9+16 = 25. The squares are summed in double and then narrowed to float. A null spot
        /// returns 0, the same result as a spot at an identical centroid.
        /// </summary>
        public float GetDistanceSquared(NanoSpot spot)
        {
            if (spot != null)
            {
                float deltaX = (float)(this.m_CentroidX - spot.m_CentroidX);
                float deltaY = (float)(this.m_CentroidY - spot.m_CentroidY);
                double dy = deltaY;
                double dx = deltaX;
                return (((float)((dx * dx) + (dy * dy))));
            }
            return 0.0f;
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
