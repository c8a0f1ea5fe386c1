/*
 * Groups one spot slot per channel with an intensity ratio for every channel pair, plus distance
 * and ratio statistics that other code fills in. Disposal only drops the array references.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using TalviTo.IO.Constants;
using TalviTo.NanoIO.Utilities;

namespace TalviTo.NanoScout.StringCalling
{
    public class NipFid : IDisposable
    {
        public NipSpot[] m_Spots;
        public float[] m_IntensityRatios;
        public float[] m_IntensityRatiosNormalized;
        public float m_MaxInterSpotDistSq;
        public float m_NormIbsRatio_Avg;
        public float m_NormIbsRatio_Std;

        public NipFid(int channelCount)
        {
            m_MaxInterSpotDistSq = 0.0f;
            m_NormIbsRatio_Avg = 0.0f;
            m_NormIbsRatio_Std = 0.0f;
            m_Spots = new NipSpot[channelCount];
            // One ratio per unordered channel pair, n(n-1)/2: four channels give 4*3/2 = 6 ratios,
            // and a single channel gives none.
            int ratioCount = ((channelCount - 1) * channelCount) / 2;
            m_IntensityRatios = new float[ratioCount];
            m_IntensityRatiosNormalized = new float[ratioCount];
        }

        #region Disposal
        private void ReleaseResources()
        {
            m_Spots = null;
            m_IntensityRatios = null;
            m_IntensityRatiosNormalized = null;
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
