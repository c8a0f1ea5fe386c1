/*
 * Describes one detected spot: IDs, channel index, raw and background-subtracted intensity, area,
 * current and pre-registration centroids, spread, pixel indices and neighbours. A copy made
 * through the copy constructor or any Clone path gets its own pixel-index list and no neighbours.
 * Spots compare by reporter ID, and the distance helpers use the current centroid only.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using TalviTo.IO.Constants;
using TalviTo.NanoIO.Utilities;

namespace TalviTo.NanoScout.StringCalling
{
    public class NipSpot : ICloneable, IComparable, IDisposable
    {
        #region Private Member Variables
        private int m_ID;
        private int m_ReporterID;
        public int m_ChannelIndex;
        public int m_ClassID;
        private UInt32 m_Intensity;
        private UInt32 m_IntensityBS;
        private UInt32 m_Area;
        protected float m_CentroidX;
        protected float m_CentroidY;
        /// <summary>
        /// The pre-registration centroid is kept apart from m_CentroidX/Y; it is copied on clone
        /// but is not used by the distance methods.
        /// </summary>
        protected float m_PreRegCentroidX;
        protected float m_PreRegCentroidY;
        private ArrayList m_Neighbors;
        private System.Collections.Generic.List<int> m_PixelIndices;
        private float m_SigmaX;
        private float m_SigmaY;
        public float m_MMFNormalizedResidual;
        public int m_PixelIndicesRegOffset;
        #endregion

        /// <summary>
        /// Copies every scalar field. m_PixelIndices gets a fresh list, so edits to the copy leave
        /// the source alone, and it stays null if the source's list was null. Neighbours are not
        /// copied, so a copy starts with none.
        /// </summary>
        public NipSpot(NipSpot nanospot)
        {
            m_ID = nanospot.m_ID;
            m_ClassID = nanospot.m_ClassID;
            m_ReporterID = nanospot.m_ReporterID;
            m_ChannelIndex = nanospot.m_ChannelIndex;
            m_Intensity = nanospot.m_Intensity;
            m_IntensityBS = nanospot.m_IntensityBS;
            m_Area = nanospot.m_Area;
            m_CentroidX = nanospot.m_CentroidX;
            m_CentroidY = nanospot.m_CentroidY;
            m_PreRegCentroidX = nanospot.m_PreRegCentroidX;
            m_PreRegCentroidY = nanospot.m_PreRegCentroidY;
            m_SigmaX = nanospot.m_SigmaX;
            m_SigmaY = nanospot.m_SigmaY;
            m_MMFNormalizedResidual = nanospot.m_MMFNormalizedResidual;
            m_PixelIndicesRegOffset = nanospot.m_PixelIndicesRegOffset;

            m_Neighbors = null;

            System.Collections.Generic.List<int> indices = nanospot.m_PixelIndices;
            if (indices != null)
            {
                m_PixelIndices = new System.Collections.Generic.List<int>(indices);
            }

        }

        public NipSpot()
        {
            m_ID = 0;
            m_ClassID = 0;
            m_ReporterID = 0;
            m_ChannelIndex = 0;
            m_Intensity = 0;
            m_IntensityBS = 0;
            m_Area = 0;
            m_CentroidX = 0.0f;
            m_CentroidY = 0.0f;
            m_PreRegCentroidX = 0.0f;
            m_PreRegCentroidY = 0.0f;
            m_SigmaX = 0.0f;
            m_SigmaY = 0.0f;
            m_MMFNormalizedResidual = 0.0f;
            m_PixelIndicesRegOffset = 0;
            m_Neighbors = null;
            // A new spot starts with an empty pixel-index list rather than null, unlike
            // m_Neighbors.
            m_PixelIndices = new System.Collections.Generic.List<int>(0);
        }

        #region Public Methods
        /// <summary>
        /// ICloneable.Clone goes through C(), which calls the virtual Clone(), so a subclass
        /// override of Clone() is reached from all three entry points unless C() is overridden as
        /// well.
        /// </summary>
        virtual public object C()
        {
            return Clone();
        }

        Object ICloneable.Clone()
        {
            return this.C();
        }

        public virtual NipSpot Clone()
        {
            return new NipSpot(this);
        }

        public float SigmaX
        {
            get { return m_SigmaX; }
            set { m_SigmaX = value; }
        }
        public float SigmaY
        {
            get { return m_SigmaY; }
            set { m_SigmaY = value; }
        }

        public int GetID()
        {
            return m_ID;
        }

        public void SetID(int value)
        {
            m_ID = value;
        }

        public int GetReporterID()
        {
            return m_ReporterID;
        }

        public void SetReporterID(int value)
        {
            m_ReporterID = value;
        }

        public int GetChannelIndex()
        {
            return m_ChannelIndex;
        }

        public void SetChannelIndex(int value)
        {
            m_ChannelIndex = value;
        }

        public UInt32 GetIntensity()
        {
            return m_Intensity;
        }

        public void SetIntensity(UInt32 value)
        {
            m_Intensity = value;
        }

        public UInt32 GetIntensityBS()
        {
            return m_IntensityBS;
        }

        public void SetIntensityBS(UInt32 value)
        {
            m_IntensityBS = value;
        }

        public UInt32 GetArea()
        {
            return m_Area;
        }

        public void SetArea(UInt32 value)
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

        public float GetPreRegCentroidX()
        {
            return m_PreRegCentroidX;
        }

        public void SetPreRegCentroidX(float value)
        {
            m_PreRegCentroidX = value;
        }

        public float GetPreRegCentroidY()
        {
            return m_PreRegCentroidY;
        }

        public void SetPreRegCentroidY(float value)
        {
            m_PreRegCentroidY = value;
        }

        public System.Collections.Generic.List<int> GetPixelIndices()
        {
            return m_PixelIndices;
        }

        /// <summary>
        /// Stores the given list itself, not a copy, so later changes by the caller show up in this
        /// spot and in distance-free code that reads the indices.
        /// </summary>
        public void SetPixelIndices(System.Collections.Generic.List<int> indicies)
        {
            m_PixelIndices = indicies;
        }

        public ArrayList GetNeighbors()
        {
            return m_Neighbors;
        }

        public void SetNeighbors(ArrayList nbs)
        {
            m_Neighbors = nbs;
        }

        /// <summary>
        /// Compares by reporter ID only, so two spots with the same reporter ID compare as equal.
        /// Because of the exact-type check, a subclass instance throws ArgumentException, and a
        /// null argument throws from GetType.
        /// </summary>
        virtual public int CompareTo(Object obj)
        {
            if (obj.GetType() == typeof(NipSpot))
            {
                NipSpot other = (NipSpot)obj;
                return m_ReporterID.CompareTo(other.m_ReporterID);
            }

            throw (new ArgumentException("Object is not a NipSpot"));
        }

        /// <summary>
        /// Same 0 to 3 mapping to R, G, B and Y as NipChannel. m_ChannelIndex is public, so an
        /// out-of-range value set directly only fails here.
        /// </summary>
        public ChannelCode GetChannelID()
        {
            switch (m_ChannelIndex)
            {
                case 0: return ChannelCode.R;
                case 1: return ChannelCode.G;
                case 2: return ChannelCode.B;
                case 3: return ChannelCode.Y;
                default: throw new ArgumentException();
            }
        }

        /// <summary>
        /// Total minus background-subtracted intensity: 500 and 380 give 120. Both values are
        /// unsigned, so if the subtracted value is the larger one, the result wraps to a large
        /// number in an unchecked context instead of going negative.
        /// </summary>
        public UInt32 GetBackgroundIntensity()
        {
            return m_Intensity - m_IntensityBS;
        }

        /// <summary>
        /// Differences are taken in float, then squared and summed in double before narrowing back
        /// to float: centroid (3,4) against (0,0) gives 9 + 16 = 25.
        /// </summary>
        public float GetDistanceSquared(float x, float y)
        {
            float xDistance = (float)(m_CentroidX - x);
            float yDistance = (float)(m_CentroidY - y);

            return (float)(((double)xDistance * xDistance) + ((double)yDistance * yDistance));
        }

        public float GetDistanceSquared(NipSpot spot)
        {
            // A null spot yields 0, the same result as a spot sitting on the same centroid.
            if (spot != null)
            {
                float xDistance = (float)(m_CentroidX - spot.m_CentroidX);
                float yDistance = (float)(m_CentroidY - spot.m_CentroidY);

                return (float)(((double)xDistance * xDistance) + ((double)yDistance * yDistance));
            }
            return 0.0f;
        }
        #endregion

        #region Disposal
        /// <summary>
        /// Disposes the neighbour and pixel-index lists only when those list objects implement
        /// IDisposable; the neighbouring spots themselves are left untouched.
        /// </summary>
        private void ReleaseResources()
        {
            var neighbors = m_Neighbors as IDisposable;
            if (neighbors != null)
            {
                neighbors.Dispose();
            }

            var pixelIndices = m_PixelIndices as IDisposable;
            if (pixelIndices != null)
            {
                pixelIndices.Dispose();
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
