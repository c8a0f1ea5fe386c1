using System;
using System.Collections;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;

namespace TalviTo.NanoScout.StringCalling
{
    /// <summary>
    /// A value type to hold various spot fitting parameters for use in
    /// expectation maximization iterations.
    /// </summary>
    internal class NanoSpotModel
    {
        /// <summary>
        /// Per-spot fit state. m_IthEst and m_IthRad2 are per-pixel scratch values that are
        /// overwritten for every pixel visited. m_IntensityMin holds the background level and
        /// m_IntensityBS the background-subtracted Gaussian amplitude.
        /// </summary>
        public Int32 m_ChannelIndex;
        public NipSpot m_Spot;

        public Single m_EstimateSum;
        public Single m_EstResDotProd;
        public Single m_EstXDotProd;
        public Single m_EstYDotProd;
        public Single m_IntensityBS;
        public Single m_IntensityMin;
        public Single m_IthEst;
        public Single m_IthRad2;
        public Single m_RawOffsetX;
        public Single m_RawOffsetY;
        public Single m_ResidualSum;
        public Single m_X;
        public Single m_Y;
    }


    /// <summary>
    /// Estimate the standard, additive model of spot background signal using
    /// a process of expectation maximization.  With the optional bleed -
    /// through of additional emissive wavelengths, associated reporters
    /// interact until they contribute to a single spot's estimated intensity.
    /// </summary>
    internal class NanoSpotMixtureModel : IDisposable
    {
        public NanoImageProcessor m_Nip;

        private NipFOV m_NipFov;
        private ArrayList m_SpotModels;
        private ArrayList m_Spots;
        private Single[] m_LocalChannelIntensityMins;
        private Single[] m_SpotVarianceExpected;
        private Int32 m_ChCnt;
        private Int32 m_Height;
        private Int32 m_Width;
        private Int32 m_SearchRadius;
        private Boolean m_LogParameterUpdates;


        //---------------------------------------------------------------------
        /// <summary>
        /// The use of this modeling process requires three values that should
        /// be established about the overall lane acquisition process:
        ///     field of view, used to tailor the spot region;
        ///     spot or gaussian blur column vector, contains a quantitative model of device defocus; and
        ///     a bleed - through map indicating the cost of particular emissive wavelengths.  The corresponding cost/value indicate
        ///     correlation but not necessarily causation.
        /// </summary>
        /// <param name="fov">Active field of view.</param>
        /// <param name="spots">Active set of spot neighborhoods.</param>
        //---------------------------------------------------------------------
        public NanoSpotMixtureModel(NipFOV fov, ArrayList spots)
        {
            m_NipFov = fov;
            m_Spots = spots;
            Int32 chCnt = fov.Channels.Count;
            m_ChCnt = chCnt;
            m_Height = fov.Height;
            m_Width = fov.Width;

            Single[] intensityMins = new Single[chCnt];
            m_LocalChannelIntensityMins = intensityMins;

            Single[] dstVariance = new Single[chCnt];
            m_SpotVarianceExpected = dstVariance;

            m_SearchRadius = fov.m_MixureModelInclusionRadius;

            m_Nip = null;
            m_LogParameterUpdates = true;

            // store the expected value of variance that best fits the given optical device
            Single[] srcSigma = m_NipFov.m_SpotSigmaExpected;
            for (Int32 chIdx = 0; chIdx < chCnt; chIdx++)
            {
                Single srcSig = srcSigma[chIdx];
                Double doubleSig = srcSig;
                // Variance is sigma squared, computed in double. For example, sigma 1.5 gives a
                // variance of 2.25 for that channel.
                dstVariance[chIdx] = (Single)(doubleSig * doubleSig);
                // Starting at Single.MaxValue means the first spot or pixel compared always lowers
                // the channel minimum. Minima are only ever lowered and never reset between calls.
                intensityMins[chIdx] = Single.MaxValue;
            }
        } // ! NanoSpotMixtureModel constructor


        //---------------------------------------------------------------------
        /// <summary>
        /// Release any allocated memory and halt activity.
        /// </summary>
        //---------------------------------------------------------------------
        private void Cleanup()
        {
            m_NipFov = null;
            m_Spots = null;

            IDisposable disposableModels = m_SpotModels as IDisposable;
            if (disposableModels != null)
            {
                disposableModels.Dispose();
            }

            m_LocalChannelIntensityMins = null;
            m_SpotVarianceExpected = null;
        } // ! Cleanup


        //---------------------------------------------------------------------
        /// <summary>
        /// Sequester the results of the automated device defocus process in
        /// a compact value type.
        /// </summary>
        /// <param name="spot">A DLL type holding image acquisition and target identification results</param>
        /// <returns>A minimized structure for Gaussian expectation maximization</returns>
        //---------------------------------------------------------------------
        private NanoSpotModel GetSpotModel(NipSpot spot)
        {
            NanoSpotModel sm = new NanoSpotModel();
            sm.m_Spot = spot;
            sm.m_IntensityBS = (Single)spot.GetIntensityBS();
            // The background level is the total intensity minus the background-subtracted
            // intensity. For example, 1200 - 900 gives 300.
            sm.m_IntensityMin = (Single)spot.GetIntensity() - sm.m_IntensityBS;
            sm.m_X = spot.GetCentroidX();
            sm.m_Y = spot.GetCentroidY();
            Double tempX = sm.m_X;
            Double tempY = sm.m_Y;
            // This is the offset from the raw to the registered frame. Subtracting it from the
            // model position addresses raw pixels, and adding it to a raw pixel position maps that
            // pixel into the registered frame.
            sm.m_RawOffsetX = (Single)(tempX - spot.GetPreRegCentroidX());
            sm.m_RawOffsetY = (Single)(tempY - spot.GetPreRegCentroidY());
            sm.m_ChannelIndex = spot.m_ChannelIndex;

            return sm;
        } // ! GetSpotModel


        //---------------------------------------------------------------------
        /// <summary>
        /// If a Image processor has been provided, write log records for each
        /// of the models derived during expectation maximization.
        /// </summary>
        /// <param name="models">Active list of spot model reference values</param>
        /// <param name="iteration">The optimization step of the calling process</param>
        /// <returns>Always true</returns>
        //---------------------------------------------------------------------
        [return: MarshalAs(UnmanagedType.U1)]
        private Boolean LogModelParameters(ArrayList models, Int32 iteration)
        {
            Int32 modelCount = models.Count;
            // Any other model count writes nothing, but the method still returns true.
            if (modelCount == 7)	// hack to not log static, internal control lanes
            {
                Int32 modelIndex = 0;

                foreach (NanoSpotModel model in models)
                {
                    Single errorRatio = 0.0f;
                    if (iteration > 0)
                    {
                        Double tempResidualSum = model.m_ResidualSum;
                        // This is the share of observed signal left unexplained by the model. For
                        // example, residual 50 and estimate 450 give 0.1. At iteration 0 no sums
                        // exist yet, so 0 is logged.
                        errorRatio = (Single)(tempResidualSum / (model.m_EstimateSum + tempResidualSum));
                    }

                    // m_Nip must be assigned before a seven-model run is logged.
                    m_Nip.LogString(String.Format("{0},{1},{2},{3},{4},{5},{6},{7},{8},{9},"
                        , model.m_Spot.GetReporterID()
                        , modelCount
                        , modelIndex++
                        , iteration
                        , model.m_ChannelIndex
                        , model.m_IntensityBS
                        , model.m_IntensityMin
                        , model.m_X
                        , model.m_Y
                        , errorRatio
                        ));
                } // ! foreach model
            } // ! if models.Count

            return true;
        } // ! LogModelParameters


        //---------------------------------------------------------------------
        /// <summary>
        /// Adjust the Gaussian shape and intensity to best explain all bleed
        /// through emissions.
        /// </summary>
        /// <param name="iteration">The optimization step executed by the calling scope</param>
        /// <returns>True for success.</returns>
        //---------------------------------------------------------------------
		[return: MarshalAs(UnmanagedType.U1)]
		unsafe private Boolean RefineSpotModels(Int32 iteration)
        {
            foreach (NanoSpotModel sma in m_SpotModels)
            {
                // The accumulators restart every iteration, so each pass fits only the current
                // pixels.
                sma.m_EstimateSum = 0.0f;
                sma.m_EstResDotProd = 0.0f;
                sma.m_EstXDotProd = 0.0f;
                sma.m_EstYDotProd = 0.0f;
                sma.m_ResidualSum = 0.0f;
                Int32 chIdx = sma.m_ChannelIndex;

                // The scan starts from the channel-wide minimum, so the neighbourhood scan can
                // only lower it.
                Single spotMin = m_LocalChannelIntensityMins[chIdx];

                UInt16* rawPixels = (UInt16*)m_NipFov.Channels[chIdx].ImageOriginal.ImageDataPtr;

                Single spotX = sma.m_X - sma.m_RawOffsetX;
                Single spotY = sma.m_Y - sma.m_RawOffsetY;

                Single searchRadius = m_SearchRadius;

                // The window is clamped to the image, and the upper bounds are exclusive in the
                // loops. For example, spotX 10.4 with radius 3 gives minX 7 and maxX 14, and x
                // runs 7..13.
                Int32 minX = (Int32)Math.Max(spotX - searchRadius, 0.0);
                Int32 minY = (Int32)Math.Max(spotY - searchRadius, 0.0);
                Int32 maxX = (Int32)Math.Min(m_Width - 1, spotX + searchRadius + 1.0);
                Int32 maxY = (Int32)Math.Min(m_Height - 1, spotY + searchRadius + 1.0);

                // calculate the min intensity in the spot neighborhood
                if (iteration == 0)
                {
                    for (Int32 y = minY; y < maxY; y++)
                    {
                        for (Int32 x = minX; x < maxX; x++)
                        {
                            Single pixVal = *(rawPixels + m_Width * y + x);
                            if (pixVal < spotMin)
                            {
                                spotMin = pixVal;
                            }
                        }
                    }

                    // update the global min intensity
                    chIdx = sma.m_ChannelIndex;
                    if (spotMin < m_LocalChannelIntensityMins[chIdx])
                    {
                        m_LocalChannelIntensityMins[chIdx] = spotMin;
                    }
                }

                for (Int32 y = minY; y < maxY; y++)
                {
                    for (Int32 x = minX; x < maxX; x++)
                    {
                        Single ith = 0.0f;
                        // Raw pixels are 16-bit and stored row-major with a stride of m_Width.
                        UInt32 pixelDecoded = *(rawPixels + m_Width * y + x);
                        Double pixelAdjusted = pixelDecoded - (Double)spotMin;
                        Single estX = sma.m_RawOffsetX + x;
                        Single estY = sma.m_RawOffsetY + y;

                        foreach (NanoSpotModel smb in m_SpotModels)
                        {
                            // The map is indexed [emitting channel, observed channel]. Zero or
                            // negative entries exclude that model from this pixel entirely.
                            Single etR = m_NipFov.m_BleedThroughMap[smb.m_ChannelIndex, sma.m_ChannelIndex];

                            if (etR > 0.0f)
                            {
                                Double dY = estY - smb.m_Y;
                                Double dX = estX - smb.m_X;
                                Single ithR2 = (Single)(dX * dX + dY * dY);
                                // The diagonal of the bleed-through map must be positive.
                                // Otherwise sma's m_IthRad2 and m_IthEst keep values from an
                                // earlier pixel.
                                smb.m_IthRad2 = ithR2;
                                Single spotVar = m_SpotVarianceExpected[smb.m_ChannelIndex];
                                // This is the Gaussian amplitude * exp(-r²/(2·var)). For example,
                                // r² 2.25 with var 2.25 gives 0.607 times m_IntensityBS.
                                Single etX = (Single)(Math.Exp(ithR2 / spotVar * -0.5) * smb.m_IntensityBS);
                                if (sma == smb)
                                {
                                    sma.m_EstimateSum += etX;
                                    sma.m_IthEst = etX;
                                    sma.m_EstXDotProd += etX * estX;
                                    sma.m_EstYDotProd += etX * estY;
                                }
                                // ith is the mixture prediction for this pixel: every model's
                                // Gaussian weighted by its bleed-through into sma's channel.
                                ith += etX * etR;
                            } // ! if etR

                        } // ! foreach smb

                        // The residual is the background-subtracted pixel minus the full mixture
                        // prediction.
                        Single irc = (Single)(pixelAdjusted - ith);
                        Int32 searchRadius2 = m_SearchRadius;
                        // Only pixels inside the circle of radius m_SearchRadius around sma's own
                        // centre adjust sma. The square window's corners are excluded.
                        if (sma.m_IthRad2 < (searchRadius2 * searchRadius2))
                        {
                            Single etY = sma.m_IthEst;
                            // The residual is shared out in proportion to sma's part of the
                            // mixture prediction.
                            Single fit = etY / ith * irc;
                            sma.m_EstResDotProd += fit * etY;
                            sma.m_ResidualSum += fit;
                            sma.m_EstXDotProd += fit * estX;
                            sma.m_EstYDotProd += fit * estY;
                        } // ! if in search ring

                    } // ! for x

                } // ! for y

                // update member parameters
                Single tempIBS;
                // The amplitude moves by the residual-weighted mean of the model's own estimate.
                // For example, 200 / 400 + 900 gives 900.5. The floor of 1 keeps the amplitude
                // positive.
                Double tempIBS2 = (sma.m_EstResDotProd / sma.m_EstimateSum) + sma.m_IntensityBS;
                if (tempIBS2 < 1.0)
                {
                    tempIBS = 1.0f;
                }
                else
                {
                    tempIBS = (Single)tempIBS2;
                }
                sma.m_IntensityBS = tempIBS;

                sma.m_IntensityMin = spotMin;

                // The new centroid is the mean of pixel coordinates weighted by estimate plus
                // residual share. For example, sums of 4500 and 1500 over 450 + 50 give (9, 3).
                Double resSum = sma.m_ResidualSum + sma.m_EstimateSum;
                Single updatedSpotX = (Single)(sma.m_EstXDotProd / resSum);
                Single updatedSpotY = (Single)(sma.m_EstYDotProd / resSum);

                // Models are updated in place during the pass. Later models in the same pass
                // therefore see the new positions and amplitudes of earlier ones.
                sma.m_X = updatedSpotX;
                sma.m_Y = updatedSpotY;

            } // ! foreach sma

            // update expectation maximization models to discovered spots to make available outside this module
            foreach (NanoSpotModel updatedSma in m_SpotModels)
            {
                NipSpot nipSpot = updatedSma.m_Spot;
                // The casts to UInt32 truncate the fractional intensity. The total written is
                // background plus amplitude.
                nipSpot.SetIntensityBS((UInt32)(Double)updatedSma.m_IntensityBS);
                nipSpot.SetIntensity((UInt32)(updatedSma.m_IntensityMin + (Double)updatedSma.m_IntensityBS));
                nipSpot.SetCentroidX(updatedSma.m_X);
                nipSpot.SetCentroidY(updatedSma.m_Y);
            }

            return true;
        } // ! RefineSpotModels


        //---------------------------------------------------------------------
        /// <summary>
        /// Build a model for each spot and refine the models over the
        /// configured number of iterations.
        /// </summary>
        //---------------------------------------------------------------------
        [SuppressMessage("Microsoft.Reliability", "CA2000:DisposeObjectsBeforeLosingScope", Justification = "This class was only available internally.")]
        [return: MarshalAs(UnmanagedType.U1)]
        public Boolean RefineSpotModels()
        {
            // Models are rebuilt from the spots on every call, but channel minima carry over from
            // earlier calls.
            m_SpotModels = new ArrayList();

            foreach (NipSpot spot in m_Spots)
            {
                NanoSpotModel sm = GetSpotModel(spot);
                m_SpotModels.Add(sm);

                // Each spot's background seeds its channel minimum before any pixels are scanned.
                Single localMin = sm.m_IntensityMin;
                Int32 modelIdx = sm.m_ChannelIndex;
                if (localMin < m_LocalChannelIntensityMins[modelIdx])
                {
                    m_LocalChannelIntensityMins[modelIdx] = localMin;
                }
            }

            if (m_LogParameterUpdates)
            {
                LogModelParameters(m_SpotModels, 0);
            }

            // With zero iterations, only the initial models are logged and the spots are left
            // unchanged.
            Int32 minSep = m_NipFov.m_MixureModelIterations;
            for (Int32 iterIdx = 0; iterIdx < minSep; iterIdx++)
            {
                if (!RefineSpotModels(iterIdx))
                {
                    return false;
                }

                if (m_LogParameterUpdates)
                {
                    // Logging uses iterIdx + 1, so iteration 0 in the log always means the
                    // unrefined starting models.
                    LogModelParameters(m_SpotModels, iterIdx + 1);
                }
            }

            return true;
        } // ! RefineSpotModels


        //---------------------------------------------------------------------
        /// <summary>
        /// Dispose of remaining, managed resources of this object.
        /// </summary>
        //---------------------------------------------------------------------
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] Boolean disposing)
        {
            if (disposing)
            {
                Cleanup();
            }
        }

        //---------------------------------------------------------------------
        /// <summary>
        /// Dispose of remaining, managed resources of this object.
        /// </summary>
        //---------------------------------------------------------------------
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    } // ! NanoSpotMixtureModel
} // ! TalviTo.NanoScout.StringCalling
