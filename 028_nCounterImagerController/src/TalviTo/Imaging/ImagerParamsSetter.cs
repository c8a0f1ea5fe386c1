/*
 * Caches the parameters last pushed to a NanoScanner and sends a new acquire, autofocus or camera
 * block only when it differs from the cached one. After a scanner call succeeds, the cache takes
 * the new object by reference. After a failure, the cache keeps the old value and the scanner's
 * error text is copied into Error. Because null never matches in the acquire and camera
 * comparisons, the first set of each is always sent.
 */
using TalviTo.AnalyzerLib;
using TalviTo.DigitalAnalyzer.IC2;
using TalviTo.IO.Constants;
using System;

namespace TalviTo.Imaging
{
    public class ImagerParamsSetter
    {
        private NanoScanner m_Scanner;
        private ImagerParams m_Params;
        private string m_Error;
        public ImagerParamsSetter(NanoScanner scanner)
        {
            m_Scanner = scanner;
            m_Params = new ImagerParams();
            m_Error = null;
        }

        public AcquireParams Acquire { get { return m_Params.Acquire; } }
        public AutoFocusParams AutoFocus { get { return m_Params.AutoFocus; } }
        public CameraParams Camera { get { return m_Params.Camera; } }
        public string Error { get { return m_Error; } }

        #region IsEqual
        /// <summary>
        /// A null on either side counts as different, so a null cached value forces a send.
        /// Channels are compared in list order, so the same channels in another order also count as
        /// a change.
        /// </summary>
        private bool Equals(AcquireParams a, AcquireParams b)
        {
            if (a == null || b == null)
                return false;

            if (a.channelParams.Count != b.channelParams.Count)
                return false;

            for (int i = 0; i < a.channelParams.Count; i++)
                if (!Equals(a.channelParams[i], b.channelParams[i]))
                    return false;
            return true;
        }
        /// <summary>
        /// Here two nulls count as equal. scoringMethod is not compared, so a change to it alone is
        /// not sent.
        /// </summary>
        private bool Equals(AutoFocusParams a, AutoFocusParams b)
        {
            if (a == null && b == null)
                return true;
            if (a == null || b == null)
                return false;

            if (a.binning != b.binning) return false;
            if (a.emissionColor != b.emissionColor) return false;
            if (a.excitationColor != b.excitationColor) return false;
            if (a.exposureTime != b.exposureTime) return false;
            if (a.ledColor != b.ledColor) return false;
            if (a.ledIntensity != b.ledIntensity) return false;
            if (a.stepSize != b.stepSize) return false;

            return true;
        }
        private bool Equals(CameraParams a, CameraParams b)
        {
            if (a == null || b == null)
                return false;

            if (a.binning != b.binning) return false;

            return true;
        }
        private bool Equals(ChannelParams a, ChannelParams b)
        {
            if (a == null || b == null)
                return false;

            if (a.emissionColor != b.emissionColor) return false;
            // Excitation is compared only when the cached channel uses the yellow LED; with green
            // or red, a different excitation filter alone does not trigger a resend.
            if (a.ledColor == LightEngine.LED_COLOR.YELLOW && a.excitationColor != b.excitationColor) return false;
            if (a.exposureTime != b.exposureTime) return false;
            if (a.ledColor != b.ledColor) return false;
            if (a.ledIntensity != b.ledIntensity) return false;
            if (a.zOffset != b.zOffset) return false;

            return true;
        }
        #endregion
        public bool SetParams(AcquireParams acqParams)
        {
            // A null acqParams never equals the cache, so it is passed straight to SetupAcquire.
            if (!Equals(m_Params.Acquire, acqParams))
            {
                if (m_Scanner.SetupAcquire(acqParams) != IRESULT.IRESULT_OK)
                {
                    m_Error = m_Scanner.Error;
                    return false;
                }
                m_Params.Acquire = acqParams;
            }

            return true;
        }
        public bool SetParams(AutoFocusParams afParams)
        {
            // Null means no autofocus change is wanted, so it succeeds without touching the
            // scanner or the cache.
            if (afParams == null)
            {
                return true;
            }

            if (!Equals(m_Params.AutoFocus, afParams))
            {
                if (m_Scanner.SetupFocus(afParams) != IRESULT.IRESULT_OK)
                {
                    m_Error = m_Scanner.Error;
                    return false;
                }
                m_Params.AutoFocus = afParams;
            }

            return true;
        }
        public bool SetParams(CameraParams camParams)
        {
            if (!Equals(m_Params.Camera, camParams))
            {
                if (m_Scanner.SetupCamera(camParams) != IRESULT.IRESULT_OK)
                {
                    m_Error = m_Scanner.Error;
                    return false;
                }
                m_Params.Camera = camParams;
            }

            return true;
        }
        /// <summary>
        /// Applies the blocks in the order acquire, autofocus, camera and stops at the first
        /// failure; blocks already sent stay applied and cached.
        /// </summary>
        public bool SetParams(ImagerParams imagerParams)
        {
            if (!SetParams(imagerParams.Acquire))
                return false;

            if (!SetParams(imagerParams.AutoFocus))
                return false;

            if (!SetParams(imagerParams.Camera))
                return false;

            return true;
        }
    }
}
