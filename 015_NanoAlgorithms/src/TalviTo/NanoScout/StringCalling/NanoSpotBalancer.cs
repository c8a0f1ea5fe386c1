/*
 * Refines the centroids of detected spots in a multi-channel field of view by modelling each
 * spot's pixels as sums of two-dimensional Gaussian profiles, and tests whether one spot should be
 * split into two. Initialize must run first: through ApplyAlgorithmOptions it pulls thresholds,
 * the bleed-through map, per-channel sigmas and image pointers from the image processor.
 * RefineCentroid subtracts the modelled light of nearby same-channel or adjacent-channel
 * neighbours and then iterates a weighted centroid, or hands off to RefineCentroidMS, which fits
 * the spot and weighted neighbour copies jointly. ScoreMixtureModel fits one and then two
 * components, and on a clear gain rewrites the channel's spot list and label image. Per-spot pixel
 * buffers are shared fields reused on every call, so calls must not overlap; Uninitialize writes
 * residual images and timing, and Dispose frees the native pointer table.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.Linq;
using System.Collections.Generic;
using System.Runtime.InteropServices;

using TalviTo.NanoCore;
using TalviTo.NanoIO;

namespace TalviTo.NanoScout.StringCalling
{
    //The NanoSpotBalancer models a spot as a sum of a single gaussian and multiple neighboring sigmas
    internal unsafe class NanoSpotBalancer : IDisposable
    {
        /// <summary>
        /// Selects which routine writes into the residual images: SOURCE_MMF lets ScoreMixtureModel
        /// write them, and SOURCE_MMR lets RefineCentroid and RefineCentroidMS write them.
        /// </summary>
        private enum ResidualImageSource
        {
            SOURCE_MMF = 1,
            SOURCE_MMR = 2
        }

        private NanoImageProcessor m_Nip=null;
        private NipFOV m_NipFov = null;
        /// <summary>
        /// Native table of per-channel pointers to the 32-bit label image data, indexed by channel
        /// ID, allocated in ApplyAlgorithmOptions and freed in ReleaseResources.
        /// </summary>
        private int** m_ImageBinaryDataPts=null;
        private int m_Rows;
        private int m_Cols;
        int m_ChCount;
        private NipChannel m_Channel=null;

        /// <summary>
        /// Neighbours picked by ListInterferingNbs for the spot being refined; ListInterferingNbs
        /// only appends, so callers clear this list before each spot.
        /// </summary>
        private ArrayList m_InterferingNbs = new ArrayList();
        /// <summary>
        /// Component spots for the joint fit in RefineCentroidMS: the spot itself at index 0,
        /// followed by intensity-weighted copies of the interfering neighbours.
        /// </summary>
        private ArrayList m_MixtureSurrogates = new ArrayList();
        /// <summary>
        /// Holds the exception message when Uninitialize fails to write the residual file; it is
        /// null otherwise.
        /// </summary>
        public string Error { get { return m_Error; } }

        private string m_Error=null;
        private Stopwatch m_Stopwatch=null;
        /// <summary>
        /// One 16-bit single-channel image is created per entry, and there are four entries, only
        /// when m_SaveResidualImages is set; the entries are indexed by spot.m_ChannelIndex.
        /// </summary>
        private NanoImage[] m_ResidualImages=null;
        /// <summary>
        /// Gaussian sigma per channel index at magnification 1. Only RefineCentroid's neighbour
        /// subtraction reads these values; ScoreMixtureModel uses m_ChannelSpecificSigmas instead.
        /// </summary>
        float[] m_SigmasAt1x = { 1.2f, 1.25f, 1.3f, 1.3f };
        /// <summary>
        /// The five m_Pixels* arrays are parallel working buffers indexed by position in the
        /// current spot's pixel list, sized m_PixelsCapDefault, and overwritten for each spot.
        /// </summary>
        float[] m_PixelsIBS;
        float[] m_PixelsY;
        float[] m_PixelsX;
        float[] m_PixelsPSF;
        float[] m_PixelsRes;
        /// <summary>
        /// Per-channel expected sigmas taken from the settings. The neighbourhood radius everywhere
        /// uses element 0 times 5, while ScoreMixtureModel's PSF uses the spot's own channel entry.
        /// </summary>
        float[] m_ChannelSpecificSigmas = null;

        /// <summary>
        /// Bleed-through coefficients indexed [source channel, target channel]; the value stays
        /// null until ApplyAlgorithmOptions copies it from the settings.
        /// </summary>
        float[,] m_BleedThroughMap = null;

        float m_ExtraMagnification = 1.0f;
        /// <summary>
        /// Neighbours whose squared distance to the spot is not above this radius squared (1.0) are
        /// never counted as interfering.
        /// </summary>
        float m_BldThrToleranceRadius = 1.0f;
        /// <summary>
        /// The two split components must end farther apart than this squared distance; with the
        /// default 1.5 pixels, that means more than 2.25.
        /// </summary>
        float m_SplitDistanceThresSqr = 1.5f * 1.5f;
        /// <summary>
        /// A split is only kept when the normalized residual falls by more than this amount from
        /// the one-component fit to the two-component fit.
        /// </summary>
        float m_SplitResidualThres = 0.050f;
        /// <summary>
        /// Registered centroid minus pre-registration centroid for the current spot; subtracting it
        /// moves a neighbour's registered centroid into the pre-registration pixel frame that the
        /// pixel coordinates use.
        /// </summary>
        float m_BaseRegShiftX = 0.0f;
        float m_BaseRegShiftY = 0.0f;
 
        /// <summary>
        /// Capacity of the m_Pixels* buffers: spots with more pixels are skipped by both refine
        /// routines. m_PixelsCnt is the current spot's pixel count, and both PSF helpers read it.
        /// </summary>
        int m_PixelsCapDefault = 64;
        int m_PixelsCnt = 0;

        /// <summary>
        /// Stored as an int and compared against the enum values cast to int.
        /// </summary>
        int m_ResidualImageSource=(int)ResidualImageSource.SOURCE_MMR;
        bool m_SaveResidualImages = false;
        bool m_CaptureTimePoints = false;

        /// <summary>
        /// Stores the processor and resets every tuning value, flag and buffer to its default; no
        /// image or settings data is read until Initialize runs.
        /// </summary>
        public NanoSpotBalancer(NanoImageProcessor nip)
        {
            m_Nip = nip;

            m_ImageBinaryDataPts = null;
            m_ExtraMagnification = 1.0f;
            m_BldThrToleranceRadius = 1.0f;
            m_SplitDistanceThresSqr = 1.5f * 1.5f;
            m_SplitResidualThres = 0.05f;
            m_BaseRegShiftX = 0.0f;
            m_BaseRegShiftY = 0.0f;
            m_PixelsCapDefault = 64;
            m_PixelsCnt = 0;

            m_PixelsIBS = new float[m_PixelsCapDefault];
            m_PixelsY = new float[m_PixelsCapDefault];
            m_PixelsX = new float[m_PixelsCapDefault];
            m_PixelsPSF = new float[m_PixelsCapDefault];
            m_PixelsRes = new float[m_PixelsCapDefault];

            m_BleedThroughMap = null;
            m_ChannelSpecificSigmas = null;
            m_SaveResidualImages = false;
            m_ResidualImageSource = (int)ResidualImageSource.SOURCE_MMR;

            m_ResidualImages = null;

            m_CaptureTimePoints = false;

            m_UseBldThrNbs = true;
            m_UseIntraChNbs = true;
            m_UseMixtureSurrogates = false;
            m_InterferingNbs = new ArrayList();
            m_MixtureSurrogates = new ArrayList();

            // Parallel to the mixtureSpots list in ScoreMixtureModel: false marks a component
            // being fitted, and true marks a neighbour held fixed as an external light source.
            m_ExternalSources = new List<bool>(16);

            // The mixture buffers hold 128 pixels, and ScoreMixtureModel returns early for any
            // spot with more.
            m_MixPxX = new float[128];
            m_MixPxY = new float[128];
            m_MixPxIbs = new float[128];

            m_MixWorkCnt = 0;

            m_Error = null;
        }

        /// <summary>
        /// Drops the references, clears the lists, disposes the residual images from last to first,
        /// and frees the native pointer table.
        /// </summary>
        private void ReleaseResources()
        {
            m_Nip = null;
            m_NipFov = null;
            m_Channel = null;

            if (m_InterferingNbs != null)
            {
                m_InterferingNbs.Clear();
            }
            if (m_MixtureSurrogates != null)
            {
                m_MixtureSurrogates.Clear();
            }
            m_SigmasAt1x = null;
            if (m_ExternalSources != null)
            {
                m_ExternalSources.Clear();
            }
            m_MixPxX = null;
            m_MixPxY = null;
            m_MixPxIbs = null;
            if (m_ResidualImages != null)
            {
                for (int ri = m_ResidualImages.Length - 1; ri >= 0; ri--)
                {
                    if (m_ResidualImages[ri] != null)
                    {
                        m_ResidualImages[ri].Dispose();
                    }
                }

                m_ResidualImages = null;
            }

            // Nulling the pointer after freeing means a repeated release passes a null pointer
            // rather than freeing the same block a second time.
            Marshal.FreeHGlobal((IntPtr)m_ImageBinaryDataPts);
            m_ImageBinaryDataPts = null;
        }

        /// <summary>
        /// Must run after construction and before any refinement. It returns false when the
        /// processor, field of view, bleed-through map or sigmas are missing, and then creates
        /// residual images sized to the field of view if saving is enabled.
        /// </summary>
        public bool Initialize()
        {
            if (!ApplyAlgorithmOptions())
            {
                return false;
            }

            if (m_SaveResidualImages)
            {
                m_ResidualImages = new NanoImage[]
                {
                    null, null, null, null
                };

                // Fills the four slots from last to first, each with a new m_Cols by m_Rows 16-bit
                // single-channel image.
                int ri = m_ResidualImages.Length;
                while (--ri > -1)
                {
                    SafeIplImage resImgRawData = SafeIplImage.CreateNew(m_Cols, m_Rows, SafeIplImage.k_IPL_DEPTH_16U, 1);
                    m_ResidualImages[ri] = new NanoImage(resImgRawData);
                }

            }

            return true;
        }

        /// <summary>
        /// These flags pick which neighbour kinds ListInterferingNbs accepts: bleed-through
        /// neighbours from adjacent channels, and other spots in the spot's own channel.
        /// </summary>
        private bool m_UseBldThrNbs = true;
        private bool m_UseIntraChNbs = true;

        /// <summary>
        /// Appends to m_InterferingNbs each neighbour that is either another spot in the same
        /// channel or a spot in an adjacent channel with positive bleed-through into this one. A
        /// qualifying neighbour must also lie strictly between the tolerance radius and five times
        /// sigma[0], and must have a non-negative class ID. When mixture surrogates are enabled, it
        /// also appends a weighted copy of each accepted neighbour.
        /// </summary>
        public void ListInterferingNbs(NipSpot spot, ArrayList nbs)
        {
            NipSpot neighbor;
            int nbsCnt = nbs.Count;
            while (--nbsCnt > -1)
            {
                neighbor = (NipSpot)nbs[nbsCnt];

                // Only channels whose indices differ by exactly one count here, so a same-channel
                // neighbour is never a bleed-through neighbour, whatever the diagonal of the map
                // holds.
                bool bleedThroughNb = (((m_BleedThroughMap[neighbor.m_ChannelIndex, spot.m_ChannelIndex] > 0.0f) && (Math.Abs(neighbor.m_ChannelIndex - spot.m_ChannelIndex) == 1)) ? true : false); 
                // Comparing IDs keeps the spot itself out of its own neighbour list.
                bool nonSelfIntraChNb = ((spot.m_ChannelIndex == neighbor.m_ChannelIndex && neighbor.GetID() != spot.GetID()) ? true : false);

                if ((m_UseBldThrNbs && bleedThroughNb) || (m_UseIntraChNbs && nonSelfIntraChNb))
                {
                    float tolRadiusSqr = m_BldThrToleranceRadius * m_BldThrToleranceRadius;

                    bool pastTolRadius = (neighbor.GetDistanceSquared(spot) > tolRadiusSqr);

                    // The outer radius is five sigmas of channel 0; for example, a sigma of 1.2
                    // gives a radius of 6 and a squared limit of 36.
                    float nbrGeomRadiusSqr = m_ChannelSpecificSigmas[0] * 5.0f * m_ChannelSpecificSigmas[0] * 5.0f;
                    bool nearerNbh = (neighbor.GetDistanceSquared(spot) < nbrGeomRadiusSqr);

                    if (pastTolRadius && nearerNbh && (neighbor.m_ClassID > -1))
                    {
                        m_InterferingNbs.Add(neighbor);

                        // The surrogate's intensity is the neighbour's intensity times
                        // (coefficient minus 0.05), floored at 5. For example, 1000 at coefficient
                        // 0.3 gives 250, while any coefficient below 0.05 gives 5. Its centroid is
                        // shifted into the spot's pre-registration frame.
                        if (m_UseMixtureSurrogates)
                        {
                            NipSpot surrogate = new NipSpot();
                            double wIbs = (double)neighbor.GetIntensityBS() * ((double)m_BleedThroughMap[neighbor.m_ChannelIndex, spot.m_ChannelIndex] - 0.050f);
                            surrogate.SetIntensityBS((uint)(((5 > wIbs) ? 5 : wIbs)));
                            surrogate.SetCentroidX(neighbor.GetCentroidX() - m_BaseRegShiftX);
                            surrogate.SetCentroidY(neighbor.GetCentroidY() - m_BaseRegShiftY);
                            surrogate.SetID(0);

                            m_MixtureSurrogates.Add(surrogate);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns true without change for unclassified spots and oversized spots. Otherwise it
        /// cleans the spot's pixels of neighbour light, then runs up to three weighted-centroid
        /// passes and writes both the pre-registration and registered centroids back to the spot.
        /// </summary>
        public bool RefineCentroid(NipSpot spot, ArrayList nbs)
        {
            if (m_UseMixtureSurrogates)
            {
                return RefineCentroidMS(spot, nbs);
            }

            float x;
            float y;
            unsafe
            {
                x = (float)spot.GetCentroidX();
                y = (float)spot.GetCentroidY();

        // m_Channel must be set before FillPixelArrays, which reads the channel's original image
        // through it.
        m_Channel = m_NipFov.Channels[spot.m_ChannelIndex];

        // A negative class ID marks a spot that is left as is, and the call still reports success.
        if (spot.m_ClassID < 0)
        {
            return true;
        }

        if (m_Stopwatch != null)
        {
            m_Stopwatch.Start();
        }

        // centroidBIBSeff is the spot's background-subtracted intensity; originalBackground is the
        // remainder of the total intensity, used to restore absolute values in the residual image.
        float centroidBIBSeff = (float)spot.GetIntensityBS();
        float originalBackground = (float)spot.GetIntensity() - centroidBIBSeff;

        m_BaseRegShiftX = (float)(spot.GetCentroidX() - spot.GetPreRegCentroidX());
        m_BaseRegShiftY = (float)(spot.GetCentroidY() - spot.GetPreRegCentroidY());

        // Clearing first is required because ListInterferingNbs appends to the list.
        m_InterferingNbs.Clear();
        ListInterferingNbs(spot, nbs);

        List<int> pixelIndices = spot.GetPixelIndices();
        int pixelsCntSrc = pixelIndices.Count;
        m_PixelsCnt = pixelsCntSrc;

        int pixelCount = pixelsCntSrc;
        int interferingNeighborCount = m_InterferingNbs.Count;

        // Spots larger than the buffers are left unrefined; the stopwatch is stopped so its start
        // and stop calls stay paired.
        if (pixelCount > m_PixelsCapDefault)
        {
            if (m_Stopwatch != null)
            {
                m_Stopwatch.Stop();
            }
            return true;
        }

        ushort* residualImgData = null;
        if (m_SaveResidualImages && m_ResidualImageSource == (int)ResidualImageSource.SOURCE_MMR)
        {
            residualImgData = (ushort*)m_ResidualImages[spot.m_ChannelIndex].ImageDataPtr;
        }

        // Loads pixel coordinates and background-subtracted intensities into m_PixelsX, m_PixelsY
        // and m_PixelsIBS; every path of FillPixelArrays returns true.
        if (!FillPixelArrays(spot))
        {
            return false;
        }

        // psfInvBetas is -2 sigma squared. For example, with sigma 1.25 it is -3.125, so a pixel
        // at squared distance 2 from a neighbour gets exp(2 / -3.125), which is about 0.53 of that
        // neighbour's peak.
        float sigma = m_SigmasAt1x[spot.m_ChannelIndex] * m_ExtraMagnification;
        float psfInvBetas;
        float psf_denom;
        psf_denom = (-2.0f * sigma * sigma);
        psfInvBetas = psf_denom;

        int ii, jj;
        float pixelX, pixelY, pixelI;
        NipSpot nbSpot;
        float xDelta, yDelta;
        float xyPsf;

        float maxIntensity = 0.0f;
        float totalIntensity = 0.0f;

        // For each pixel, subtracts every interfering neighbour's modelled contribution: the
        // neighbour's intensity times its coefficient times the Gaussian at the pixel's distance
        // from the neighbour's centroid.
        ii = pixelCount;
        while (--ii > -1)
        {
            pixelX = m_PixelsX[ii];
            pixelY = m_PixelsY[ii];
            pixelI = m_PixelsIBS[ii];

            jj = interferingNeighborCount;
            while (--jj > -1)
            {
                nbSpot = (NipSpot)((m_InterferingNbs[jj]));

                xDelta = (float)(pixelX - (nbSpot.GetCentroidX() - m_BaseRegShiftX));
                yDelta = (float)(pixelY - (nbSpot.GetCentroidY() - m_BaseRegShiftY));

                xyPsf = (float)(Math.Exp((xDelta * xDelta + yDelta * yDelta) / psfInvBetas));

                // The map coefficient is lowered by 0.15 and clamped at zero, so 0.4 becomes 0.25
                // and 0.1 becomes 0. A same-channel neighbour always uses the full weight of 1.
                double bleedThroughCoef = (double)m_BleedThroughMap[nbSpot.m_ChannelIndex, spot.m_ChannelIndex];

                double correctedBleedIntensity = bleedThroughCoef - 0.15f;
                bleedThroughCoef = (float)((correctedBleedIntensity > 0.0) ? correctedBleedIntensity : 0.0);

                if (nbSpot.m_ChannelIndex == spot.m_ChannelIndex)
                {
                    bleedThroughCoef = 1.0f;
                }

                pixelI = (float)(pixelI - ((float)nbSpot.GetIntensityBS()  * bleedThroughCoef * xyPsf));
            }


            // A pixel left below half the spot's intensity is halved again, and anything not
            // positive is then clamped to 0. For example, with a spot intensity of 400, a pixel at
            // 150 becomes 75, and a pixel at -20 becomes 0.
            if (pixelI < centroidBIBSeff * 0.5f)
            {
                pixelI *= 0.5f;
            }

            if (pixelI <= 0.0f)
            {
                pixelI = 0.0f;
            }

            // The cleaned pixels replace the originals in m_PixelsIBS; their sum and maximum
            // become the normalizer and the model amplitude in the passes below.
            m_PixelsIBS[ii] = pixelI;

            totalIntensity += (float)pixelI;

            if (pixelI > maxIntensity)
            {
                maxIntensity = pixelI;
            }
        }

        // Writes each cleaned value plus the background at the pixel's offset-corrected image
        // index, truncated to 16 bits.
        if (residualImgData != null)
        {
            for (ii = pixelCount - 1; ii > -1; ii--)
            {
                residualImgData[(pixelIndices[ii] - spot.m_PixelIndicesRegOffset)] =
                    (ushort)(((ushort)(m_PixelsIBS[ii] + originalBackground)));
            }
        }

        float preRegCentroidX;
        float preRegCentroidY;
        float preRegCentroidXSum, preRegCentroidYSum;
            
        // At most three centroid passes run, and each starts from the spot's current
        // pre-registration centroid.
        int repeatCnt = 3;

        while (--repeatCnt > -1)
        {
            centroidBIBSeff = (float)spot.GetIntensityBS();
            preRegCentroidX = (float)spot.GetPreRegCentroidX();
            preRegCentroidY = (float)spot.GetPreRegCentroidY();

            preRegCentroidXSum = 0.0f;
            preRegCentroidYSum = 0.0f;
            float psfsSum = 0.0f;

            // The PSF here uses a fixed sigma of 1.2 times the magnification, not the channel's
            // sigma, and has a peak of 1 at the current centroid.
            CalcNormalizedPSF(preRegCentroidX, preRegCentroidY);

            ii = pixelCount;
            while (--ii > -1)
            {
                // The residual is the model (unit PSF times the maximum intensity) minus the data,
                // and psfsSum accumulates that residual weighted by the PSF.
                m_PixelsRes[ii] = (float)(m_PixelsPSF[ii] * maxIntensity - m_PixelsIBS[ii]);
                psfsSum += (float)(m_PixelsPSF[ii] * m_PixelsRes[ii]);
            }

            // The normalizer equals the sum of the pixel weights used below, so those weights sum
            // to exactly one: the sum of (data minus 0.95 times PSF times residual) is total minus
            // 0.95 times psfsSum. When it is not positive, the method returns and leaves the
            // current centroid.
            float pixValsDiffs = (float)((float)(totalIntensity)-(psfsSum * 0.95f));

            if (pixValsDiffs < float.Epsilon)
            {
                return true;
            }
            else
            {
                // The new centroid is the weighted mean of the pixel coordinates, where pixels the
                // model overshoots get less weight and pixels it undershoots get more.
                ii = pixelCount;
                while (--ii > -1)
                {
                    pixelX = m_PixelsX[ii];
                    pixelY = m_PixelsY[ii];
                    pixelI = m_PixelsIBS[ii];
                    m_PixelsRes[ii] = (float)(m_PixelsPSF[ii] * 0.95f * m_PixelsRes[ii]);

                    float pixelZ = (float)((pixelI - m_PixelsRes[ii]) / pixValsDiffs);
                    preRegCentroidXSum += (float)(pixelZ * pixelX);
                    preRegCentroidYSum += (float)(pixelZ * pixelY);
                }
            }

            // A new centroid is accepted only if it moved less than 2 pixels on both axes;
            // otherwise the passes stop and the last accepted centroid stays. The registered
            // centroid is the shift plus the new pre-registration centroid.
            if ( Math.Abs( (float)(spot.GetPreRegCentroidX() - preRegCentroidXSum ) ) < 2.0f
              && Math.Abs( (float)( spot.GetPreRegCentroidY() - preRegCentroidYSum)) < 2.0f )
            {
                spot.SetPreRegCentroidX(preRegCentroidXSum);
                spot.SetPreRegCentroidY(preRegCentroidYSum);
                spot.SetCentroidX((float)(m_BaseRegShiftX + preRegCentroidXSum));
                spot.SetCentroidY((float)(m_BaseRegShiftY+ preRegCentroidYSum));
            }
            else
            {
                break;
            }
        }

        // Logs the displacement, old minus new registered centroid, as a comma-separated line
        // tagged MMR.
        if (m_CaptureTimePoints)
        {
            x = (float)(x - (float)spot.GetCentroidX());
            y = (float)(y - (float)spot.GetCentroidY());
            m_Nip.LogString(String.Format("MMR,{0},{1},{2},{3}", spot.GetChannelID(), spot.GetID(), x, y));
        }

        if (m_Stopwatch != null)
        {
            m_Stopwatch.Stop();
        }

        return true;
    }
}

        /// <summary>
        /// Fills m_PixelsPSF for the first m_PixelsCnt pixels with a unit-peak Gaussian centred at
        /// (x, y), using sigma 1.2 times the magnification; it returns false only when that sigma
        /// is zero.
        /// </summary>
        private bool CalcNormalizedPSF(float x, float y)
        {
            int ii;
            float psf_denom;

            float sigma = m_ExtraMagnification * 1.2f;
            psf_denom = -2.0f * sigma * sigma;

            if (psf_denom == 0.0)
            {
                return false;
            }

            ii = m_PixelsCnt;
            while (--ii > -1)
            {
                float xDel = (float)(m_PixelsX[ii] - x);
                float yDel = (float)(m_PixelsY[ii] - y);

                m_PixelsPSF[ii] = (float)
                        Math.Exp(((xDel * xDel +
                                    yDel * yDel) /
                                    psf_denom));
            }

            return true;
        }

        /// <summary>
        /// Converts each pixel index, corrected by the spot's registration offset and clamped into
        /// the image, to x and y. It then stores the original image value minus the spot's
        /// background intensity. For example, with a width of 512, index 1030 gives y 2 and x 6.
        /// </summary>
        private unsafe bool FillPixelArrays(NipSpot spot)
        {
            int ii;

            float background;
            int pixelIndex;

            int x;
            int y;

            background = (float)spot.GetBackgroundIntensity();

            List<int> pixelIndices = spot.GetPixelIndices();
            int pixelCount = pixelIndices.Count;

            ushort* imgData = (ushort*)m_Channel.ImageOriginal.ImageDataPtr;
            int width = m_Channel.Width;
            int maxPointer = m_Channel.Height * width - 1;

            ii = pixelCount;
            while(--ii > -1)
            {
                pixelIndex = (int)(pixelIndices[ii] - (spot.m_PixelIndicesRegOffset));
                // Negative indices are clamped to 0 and indices past the last pixel to the last
                // pixel, so the image read below stays inside the buffer.
                if (pixelIndex < 0 || (pixelIndex > maxPointer))
                {
                    if (pixelIndex < maxPointer)
                    {
                        if (pixelIndex <= 0)
                        {
                            pixelIndex = 0;
                        }
                    }
                    else
                    {
                        pixelIndex = maxPointer;
                    }
                }

                y = pixelIndex / width;
                x = (int)(pixelIndex - (y * width));
                
                m_PixelsX[ii] = (float)(x);
                m_PixelsY[ii] = (float)(y);
                m_PixelsIBS[ii] = (float)(imgData[pixelIndex] - background);
            }

            return true;
        }

        private bool m_UseMixtureSurrogates = false;
        private List<bool> m_ExternalSources = null;

        float[] m_MixPxX;
        float[] m_MixPxY;
        float[] m_MixPxIbs;

        int m_MixWorkCnt = 0;

        /// <summary>
        /// Skips spots outside 12 to 128 pixels or brighter than 1000. Component 0 is a copy of the
        /// spot, and nearby same-channel neighbours are added as fixed sources. The first pass fits
        /// one component and stores its residual on the spot; if the spot is not near the edge, a
        /// second component is seeded and three more passes follow. If the components end far
        /// enough apart and the residual drops enough, the spot is split in the channel's spot list
        /// and label image. On return, mixtureSpots holds the fitted components after a split and
        /// is empty otherwise.
        /// </summary>
        public unsafe bool ScoreMixtureModel(NipSpot spot, ArrayList mixtureSpots)
        {
            NipSpot spot0 = null;
            NipSpot spot1 = null;

            NipChannel nipCh = m_NipFov.Channels[spot.m_ChannelIndex];

            List<int> pixelIndices = spot.GetPixelIndices();
            int pixelCount = pixelIndices.Count;

            if (pixelCount < 12 || pixelCount > m_MixPxIbs.Length)
            {
                return true;
            }
            else if (spot.GetIntensityBS() > 1000)
            {
                return true;
            }

            // Counts the spots that actually enter the fit.
            m_MixWorkCnt++;

            int x;
            int y;

            ushort* residualImgData = null;
            if (m_SaveResidualImages && m_ResidualImageSource == (int)ResidualImageSource.SOURCE_MMF)
            {
                residualImgData = (ushort*)m_ResidualImages[spot.m_ChannelIndex].ImageDataPtr;
            }

            // Kept index-aligned with mixtureSpots for the whole call.
            m_ExternalSources.Clear();

            if (mixtureSpots == null)
            {
                mixtureSpots = new ArrayList();
            }

            // For a null or empty list, a copy of the spot becomes component 0 and is marked as
            // fitted rather than external.
            if (mixtureSpots.Count < 1)
            {
                NipSpot mixtureSpot = new NipSpot(spot);
                mixtureSpots.Add(mixtureSpot);
                m_ExternalSources.Add(false);
            }

            // Same-channel neighbours other than the spot itself, within five sigma[0] of it, join
            // as external sources, and their centroids and intensities stay fixed.
            ArrayList nbs = spot.GetNeighbors();

            int nbsCnt = nbs.Count;
            while (--nbsCnt > -1)
            {
                NipSpot neighbor = (NipSpot)nbs[nbsCnt];

                bool nonSelfIntraChNb = ((spot.m_ChannelIndex == neighbor.m_ChannelIndex && neighbor.GetID() != spot.GetID()) ? true : false);

                if (nonSelfIntraChNb)
                {
                    float nbrGeomRadiusSqr = m_ChannelSpecificSigmas[0] * 5.0f * m_ChannelSpecificSigmas[0] * 5.0f;
                    bool nearerNbh = (neighbor.GetDistanceSquared(spot) < nbrGeomRadiusSqr);

                    if (nearerNbh)
                    {
                        mixtureSpots.Add(neighbor);
                        m_ExternalSources.Add(true);
                    }
                }
            }

            float centroidBIBSeff = (float)spot.GetIntensityBS();
            float originalBackground = (float)spot.GetIntensity() - centroidBIBSeff;

            ushort* imgData = (ushort*)nipCh.ImageOriginal.ImageDataPtr;

            int width = nipCh.Width;
            int height = nipCh.Height;

            int minPixelX = 0, maxPixelX = width;
            int minPixelY = 0, maxPixelY = height;

            // Coordinates come from the raw pixel index, while intensity is read at the
            // offset-corrected index clamped into the image and reduced by the spot's background.
            // minPixelX and minPixelY end up holding the largest x and y, and maxPixelX and
            // maxPixelY the smallest.
            int ii = pixelCount;
            while(--ii > -1)
            {
                y = (int)((pixelIndices[ii]) / width);
                x = (int)(pixelIndices[ii]) - (y * width);
                m_MixPxX[ii] = x;
                m_MixPxY[ii] = y;

                if (x > minPixelX)
                {
                    minPixelX = x;
                }

                if (x < maxPixelX)
                {
                    maxPixelX = x;
                }

                if (y > minPixelY)
                {
                    minPixelY = y;
                }

                if (y < maxPixelY)
                {
                    maxPixelY = y;
                }

                int mixPxIndex = Math.Max(0, Math.Min(width * height - 1, (int)(pixelIndices[ii] - (int)spot.m_PixelIndicesRegOffset)));
                m_MixPxIbs[ii] = (float)((ushort)(imgData[mixPxIndex])) - originalBackground;
            }

            // The spans are the spot's extents; for example, x values from 10 to 13 give a span of
            // 3.
            int spotSpanX = minPixelX - maxPixelX;
            int spotSpanY = minPixelY - maxPixelY;

            // psfInvParams is -2 sigma squared, using the channel's expected sigma scaled by the
            // magnification.
            float sigma = m_ChannelSpecificSigmas[spot.m_ChannelIndex] * m_ExtraMagnification;
            float psfInvParams = (float)(sigma * -2.0f * sigma);

            bool repeat = true;
            float normalizedResidualSummaryLast = 0.0f;
            bool gotSplit = false;

            int repeatCnt = 0;

            while (repeat)
            {
                ++repeatCnt;

                // The arrays are reallocated each pass because the second component is added after
                // pass one.
                int surrogateCnt = mixtureSpots.Count;
                float[] preRegCentroidXSum = new float[surrogateCnt];
                float[] preRegCentroidYSum = new float[surrogateCnt];

                float[] mixtureFractions = new float[surrogateCnt];
                float[] psfExtrema = new float[surrogateCnt];

                float[,] psfByMixturePxToPeak = new float[pixelCount, surrogateCnt];
                float[,] mixtureFractionByMixturePxToPeak = new float[pixelCount, surrogateCnt];

                NipSpot[] nipSpots = new NipSpot[surrogateCnt];

                int spIdx = surrogateCnt;
                while (--spIdx > -1)
                {
                    // Fitted components start their amplitude at 0 and have their pixel lists
                    // cleared; external sources start at their own intensity, so their amplitude
                    // never falls below it.
                    nipSpots[spIdx] = (NipSpot)mixtureSpots[spIdx];

                    preRegCentroidXSum[spIdx] = (float)nipSpots[spIdx].GetCentroidX();
                    preRegCentroidYSum[spIdx] = (float)nipSpots[spIdx].GetCentroidY();

                    if (!m_ExternalSources[spIdx])
                    {
                        psfExtrema[spIdx] = 0.0f;
                        nipSpots[spIdx].GetPixelIndices().Clear();
                    }
                    else
                    {
                        psfExtrema[spIdx] = (float)nipSpots[spIdx].GetIntensityBS();
                    }
                }

                int pxIdx = pixelCount;

                // Each pixel's intensity is shared among the components in proportion to their
                // Gaussian values at that pixel. For example, values 0.6 and 0.2 on a pixel of 80
                // give shares of 60 and 20. Each component sums its shares and keeps its largest
                // share as its amplitude.
                while (--pxIdx > -1)
                {
                    float pxIbs = m_MixPxIbs[pxIdx];
                    float pxPsfSum = 0.0f;

                    spIdx = surrogateCnt;

                    while (--spIdx > -1)
                    {
                        float pxPsfDeltaX = (float)(m_MixPxX[pxIdx] - preRegCentroidXSum[spIdx]);
                        float pxPsfDeltaY = (float)(m_MixPxY[pxIdx] - preRegCentroidYSum[spIdx]);

                        float psfXyVal = (float)(Math.Exp((float)(pxPsfDeltaX * pxPsfDeltaX + pxPsfDeltaY * pxPsfDeltaY) / psfInvParams));
                        psfByMixturePxToPeak[pxIdx, spIdx] = psfXyVal;
                        pxPsfSum += psfXyVal;
                    }

                    spIdx = surrogateCnt;
                    while (--spIdx > -1)
                    {
                        float mfx = (float)(psfByMixturePxToPeak[pxIdx, spIdx] * pxIbs / pxPsfSum);
                        mixtureFractionByMixturePxToPeak[pxIdx, spIdx] = mfx;
                        mixtureFractions[spIdx] = (float)(mixtureFractions[spIdx] + mfx);
                        if (mfx > psfExtrema[spIdx])
                        {
                            psfExtrema[spIdx] = mfx;
                        }
                    }
                }

                // The model at each pixel is the sum of each Gaussian times its amplitude. The
                // absolute residual is divided by the spot intensity and averaged over the pixels;
                // for example, a mean absolute residual of 20 on a spot of 400 gives 0.05.
                float normalizedResidualSummary = 0.0f;
                pxIdx = pixelCount;
                while (--pxIdx > -1)
                {
                    float pm = 0.0f;
                    spIdx = surrogateCnt;
                    while (--spIdx > -1)
                    {
                        pm += (float)(psfByMixturePxToPeak[pxIdx, spIdx] * psfExtrema[spIdx]);
                    }

                    // The absolute residual is written at the raw pixel index, without the
                    // registration offset, and truncated to 16 bits.
                    if (residualImgData != null)
                    {
                        int pxImIdx = (int)pixelIndices[pxIdx];
                        float res = (float)((m_MixPxIbs[pxIdx] - pm));
                        residualImgData[pxImIdx] = (ushort)Math.Abs(res);
                    }
                    float residual = (float)(m_MixPxIbs[pxIdx] - pm);

                    normalizedResidualSummary += (float)(Math.Abs(residual)) / centroidBIBSeff;
                }

                normalizedResidualSummary = (float)(normalizedResidualSummary / (float)pixelCount);
                // The first pass's residual is the single-component baseline kept on the spot;
                // later passes overwrite normalizedResidualSummaryLast, so after the last pass it
                // holds the final two-component residual.
                if (repeatCnt == 1)
                {
                    spot.m_MMFNormalizedResidual = normalizedResidualSummary;
                }
                else
                {
                    normalizedResidualSummaryLast = normalizedResidualSummary;
                }

                Array.Clear(preRegCentroidXSum, 0, surrogateCnt);
                Array.Clear(preRegCentroidYSum, 0, surrogateCnt);

                // The new centroid of each fitted component is the mean of the pixel coordinates
                // weighted by its shares divided by its share total, so the weights sum to one.
                pxIdx = pixelCount;
                while (--pxIdx > -1)
                {
                    float pxIdxX = m_MixPxX[pxIdx];
                    float pxIdxY = m_MixPxY[pxIdx];

                    spIdx = surrogateCnt;
                    while (--spIdx > -1)
                    {
                        if (m_ExternalSources[spIdx] == false)
                        {
                            float pca = (float)mixtureFractionByMixturePxToPeak[pxIdx, spIdx];

                            preRegCentroidXSum[spIdx] = (float)(pca / mixtureFractions[spIdx]) * pxIdxX + preRegCentroidXSum[spIdx];
                            preRegCentroidYSum[spIdx] = (float)(pca / mixtureFractions[spIdx]) * pxIdxY + preRegCentroidYSum[spIdx];
                        }
                    }
                }

                // Fitted components take the new centroid, the peak share as their
                // background-subtracted intensity, and the peak share plus background as their
                // total intensity.
                spIdx = surrogateCnt;
                while (--spIdx > -1)
                {
                    if (m_ExternalSources[spIdx] == false)
                    {
                        NipSpot subSpot = (NipSpot)mixtureSpots[spIdx];

                        subSpot.SetCentroidX(preRegCentroidXSum[spIdx]);
                        subSpot.SetCentroidY(preRegCentroidYSum[spIdx]);
                        subSpot.SetIntensityBS((uint)psfExtrema[spIdx]);
                        subSpot.SetIntensity((uint)((uint)(psfExtrema[spIdx] + originalBackground)));
                    }
                }

                // Pass four is the last pass.
                if (repeatCnt > 3)
                {
                    repeat = false;
                }

                // After the single fit, a second component is tried only if the spot's truncated
                // centroid lies strictly between 1 and the size minus 1 on the x axis or on the y
                // axis. For example, with a width of 512, x from 2 to 510 qualifies.
                if (repeatCnt == 1)
                {
                    int spotCentX = (int)(spot.GetCentroidX());
                    int spotCentY = (int)(spot.GetCentroidY());

                    repeat = false;

                    if (spotCentX > 1 && spotCentX < width - 1)
                    {
                        repeat = true;
                    }

                    if (spotCentY > 1 && spotCentY < height - 1)
                    {
                        repeat = true;
                    }

                    if (repeat)
                    {
                        float xCentShift = 1.0f;
                        float yCentShift = 1.0f;

                        // Components are seeded one pixel to either side along the longer extent:
                        // spans of x 4 and y 2 give 3 < 4, so the shift goes along x; otherwise it
                        // goes along y.
                        if (spotSpanY + 1 < spotSpanX)
                        {
                            yCentShift = 0.0f;
                        }
                        else
                        {
                            xCentShift = 0.0f;
                        }

                        // Component 0 is recentred at the spot plus the shift and the new
                        // component at the spot minus the shift, in both the registered and
                        // pre-registration frames.
                        spot0 = (NipSpot)mixtureSpots[0];

                        spot0.SetCentroidX((float)spot.GetCentroidX() + xCentShift);
                        spot0.SetCentroidY((float)spot.GetCentroidY() + yCentShift);
                        spot0.SetPreRegCentroidX((float)spot.GetPreRegCentroidX() + xCentShift);
                        spot0.SetPreRegCentroidY((float)spot.GetPreRegCentroidY() + yCentShift);

                        spot0.m_PixelIndicesRegOffset = spot.m_PixelIndicesRegOffset;

                        spot1 = new NipSpot();
                        spot1.SetCentroidX((float)spot.GetCentroidX() - xCentShift);
                        spot1.SetCentroidY((float)spot.GetCentroidY() - yCentShift);
                        spot1.SetPreRegCentroidX((float)spot.GetPreRegCentroidX() - xCentShift);
                        spot1.SetPreRegCentroidY((float)spot.GetPreRegCentroidY() - yCentShift);
                        spot1.m_PixelIndicesRegOffset = spot.m_PixelIndicesRegOffset;

                        mixtureSpots.Add(spot1);
                        m_ExternalSources.Add(false);
                    }
                }

                if (!repeat)
                {
                    // The split is kept only when the components end farther apart than the
                    // distance threshold and the residual falls by more than the residual
                    // threshold. For example, 0.12 falling to 0.05 is a drop of 0.07, which
                    // exceeds 0.05.
                    if (spot0 != null && spot1 != null && spot0.GetDistanceSquared(spot1) > m_SplitDistanceThresSqr)
                    {
                        if ((float)spot.m_MMFNormalizedResidual - normalizedResidualSummaryLast > m_SplitResidualThres)
                        {
                            gotSplit = true;

                            ArrayList dualIndexedValues = new ArrayList();

                            // Each pixel goes to the component with its largest share; a pixel
                            // with no positive share falls to index 0 with a fraction of 0.
                            for (int cp = 0; cp < pixelCount; cp++)
                            {
                                float highestMixtureFraction = 0.0f;
                                int spHighestMfIdx = 0;

                                for (int mp = surrogateCnt - 1; mp > -1; --mp)
                                {
                                    float pca = (float)mixtureFractionByMixturePxToPeak[cp, mp];

                                    if (pca > highestMixtureFraction)
                                    {
                                        highestMixtureFraction = pca;
                                        spHighestMfIdx = mp;
                                    }
                                }

                                DualIndexedPixelValue biValue = new DualIndexedPixelValue(cp, spHighestMfIdx, highestMixtureFraction);
                                dualIndexedValues.Add(biValue);
                            }

                            // New spot IDs start one past the current spot count. Component 0
                            // replaces the original at list position ID minus 1 and keeps its ID,
                            // and each other fitted component is appended with the next ID.
                            spIdx = nipCh.Spots.Count + 1;
                            int* ch3idp = (int*)nipCh.ImageBinary.ImageDataPtr;
                            List<int>[] affectedPixels = new List<int>[surrogateCnt];

                            for (int sv=0; sv<surrogateCnt; sv++)
                            {
                                if (!m_ExternalSources[sv])
                                {
                                    NipSpot subSpot = (NipSpot)mixtureSpots[sv];
                                    affectedPixels[sv] = subSpot.GetPixelIndices();
                                    affectedPixels[sv].Clear();

                                    if (sv != 0)
                                    {
                                        nipCh.Spots.Add(subSpot);
                                        subSpot.SetID(spIdx++);
                                    }
                                    else
                                    {
                                        nipCh.Spots[spot.GetID() - 1] = subSpot;
                                        subSpot.SetID(spot.GetID());
                                    }
                                }
                            }

                            // A pixel won by a fitted component gets that component's ID in the
                            // label image and joins its pixel list; a pixel won by an external
                            // neighbour gets label 0. The raw pixel index is used in both cases.
                            System.Collections.IEnumerator dualIndEnum = dualIndexedValues.GetEnumerator();
                            while (dualIndEnum.MoveNext())
                            {
                                DualIndexedPixelValue dualIndPxl = (DualIndexedPixelValue)(dualIndEnum.Current);
                                int pixelImageIndex = pixelIndices[dualIndPxl.m_IndexA];

                                int bestPxmIndex = dualIndPxl.m_IndexB;

                                if (!m_ExternalSources[bestPxmIndex])
                                {
                                    ch3idp[pixelImageIndex] = ((NipSpot)mixtureSpots[bestPxmIndex]).GetID();
                                    affectedPixels[bestPxmIndex].Add(pixelImageIndex);
                                }
                                else
                                {
                                    ch3idp[pixelImageIndex] = 0;
                                }
                            }

                            // Each fitted component's area becomes its pixel count, and its
                            // channel index is set to the channel's ID.
                            int spIdx2 = surrogateCnt;
                            while (--spIdx2 > -1)
                            {
                                if (!m_ExternalSources[spIdx2])
                                {
                                    NipSpot subSpot = (NipSpot)mixtureSpots[spIdx2];
                                    subSpot.SetArea((uint)affectedPixels[spIdx2].Count);
                                    subSpot.m_ChannelIndex = nipCh.ID;
                                }
                            }
                        }
                    }
                }
            }

            // Only fitted components are returned. Collecting from the end and re-adding from the
            // end keeps their original order.
            if (gotSplit)
            {
                ArrayList filteredSpots = new ArrayList();

                int spe = m_ExternalSources.Count;
                while (--spe > -1)
                {
                    if (!m_ExternalSources[spe])
                    {
                        filteredSpots.Add(mixtureSpots[spe]);
                    }
                }

                mixtureSpots.Clear();

                spe = filteredSpots.Count;
                while (--spe > -1)
                {
                    mixtureSpots.Add(filteredSpots[spe]);
                }
            }
            else
            {
                mixtureSpots.Clear();
            }

            return true;
        }

        /// <summary>
        /// Writes all residual images as pages of one stack file, then logs the total stopwatch
        /// time when time logging is on; m_Stopwatch is created under the same setting. It returns
        /// false and sets Error if writing throws.
        /// </summary>
        public unsafe bool Uninitialize()
        {
            if (m_SaveResidualImages)
            {
                try
                {
                    using (NanoImageFile resiIm = new NanoImageFile("C:\\temp\\residuals.stk"))
                    {
                        for (int ri = 0; ri < m_ResidualImages.Length; ri++)
                        {
                            resiIm.AddPage(m_ResidualImages[ri]);
                        }

                        resiIm.Write();
                        resiIm.ClearPageBuffer();
                    }


                    m_ResidualImages = null;
                }
            catch (Exception except)
            {
                m_Error = except.Message;
                return false;
            }
        }

            if (m_Nip.m_Settings.m_LogTimeEvents)
            {
                int rTime = (int)m_Stopwatch.ElapsedMilliseconds;
                m_Nip.LogString(String.Format("NanoSpotBalancer,{0},RefineTime", rTime));
            }

            return true;
        }

        /// <summary>
        /// Copies the split thresholds, field-of-view size, per-channel label pointers,
        /// bleed-through map and sigmas from the processor. It returns false at the first missing
        /// piece, so later fields may stay unset; the stopwatch exists only when time events are
        /// logged.
        /// </summary>
        private unsafe bool ApplyAlgorithmOptions()
        {
            NanoImageProcessor nip = m_Nip;
            if (nip == null)
            {
                return false;
            }

            m_SplitDistanceThresSqr = nip.m_Settings.m_SplitDistanceThresSqr;
            m_SplitResidualThres = nip.m_Settings.m_SplitResidualThres;

            NipFOV nipFov = nip.m_NipFov;
            m_NipFov = nipFov;
            if (nipFov == null)
            {
                return false;
            }

            m_Rows = nipFov.Height;
            m_Cols = m_NipFov.Width;

            int channelCount = m_NipFov.Channels.Count;
            m_ChCount = channelCount;

            // The table has one slot per channel and is indexed by channel ID, so channel IDs must
            // run from 0 to the count minus 1.
            m_ImageBinaryDataPts = (int**)Marshal.AllocHGlobal(channelCount * sizeof(int*));

            NipChannel ch;

            System.Collections.Generic.List<NipChannel>.Enumerator chEnum = m_NipFov.Channels.GetEnumerator();

            if (chEnum.MoveNext())
            {
                do
                {
                    ch = chEnum.Current;
                    m_ImageBinaryDataPts[ch.ID] = (int*)ch.ImageBinary.ImageDataPtr;
                }
                while (chEnum.MoveNext());
            }

            nip = m_Nip;
            float[,] bleedThroughMap = nip.m_Settings.m_BleedThroughMap;
            m_BleedThroughMap = bleedThroughMap;
            if (bleedThroughMap == null)
            {
                return false;
            }

            float[] sigmas = nip.m_Settings.m_SpotSigmaExpected;
            m_ChannelSpecificSigmas = sigmas;
            if (sigmas == null)
            {
                return false;
            }

            if (nip.m_Settings.m_LogTimeEvents)
            {
                m_Stopwatch = new Stopwatch();
            }

            return true;
        }


        /// <summary>
        /// Fits the spot and the neighbour surrogates jointly over three passes. Each pass models
        /// every component as its intensity times a Gaussian and shares the model's mismatch at
        /// each pixel among the components. Each component is then moved to the weighted mean of
        /// its adjusted values. The spot takes component 0's final position plus the registration
        /// shift.
        /// </summary>
        private unsafe bool RefineCentroidMS(NipSpot spot, ArrayList nbs)
        {
            float x;
            float y;

            x = (float)spot.GetCentroidX();
            y = (float)spot.GetCentroidY();

            NipChannel channel = m_NipFov.Channels[spot.m_ChannelIndex];

            if (spot.m_ClassID < 0)
            {
                return true;
            }

            if (m_Stopwatch != null)
            {
                m_Stopwatch.Start();
            }

            float centroidBIBSeff = (float)spot.GetIntensityBS();
            float originalBackground = (float)spot.GetIntensity() - centroidBIBSeff;

            m_BaseRegShiftX = (float)(spot.GetCentroidX()- spot.GetPreRegCentroidX());
            m_BaseRegShiftY = (float)(spot.GetCentroidY() - spot.GetPreRegCentroidY());

            m_InterferingNbs.Clear();
            m_MixtureSurrogates.Clear();

            // The spot's own surrogate is added before ListInterferingNbs appends neighbour
            // surrogates, so it is always index 0, at the pre-registration centroid with the
            // spot's intensity.
            NipSpot surrogate = new NipSpot();
            surrogate.SetIntensityBS((uint)centroidBIBSeff);
            surrogate.SetCentroidX(spot.GetCentroidX() - m_BaseRegShiftX);
            surrogate.SetCentroidY(spot.GetCentroidY() - m_BaseRegShiftY);
            surrogate.SetID(1);
            m_MixtureSurrogates.Add(surrogate);

            ListInterferingNbs(spot, nbs);

            List<int> pixelIndices = spot.GetPixelIndices();
            int pixelsCntSrc = pixelIndices.Count;
            m_PixelsCnt = pixelsCntSrc;

            int pixelCount = pixelsCntSrc;

            if (pixelCount > m_PixelsCapDefault)
            {
                if (m_Stopwatch != null)
                {
                    m_Stopwatch.Stop();
                }
                return true;
            }

            ushort* residualImgData = null;
            if (m_SaveResidualImages && m_ResidualImageSource == (int)ResidualImageSource.SOURCE_MMR)
            {
                residualImgData = (ushort*)m_ResidualImages[spot.m_ChannelIndex].ImageDataPtr;
            }



            // Pixels are loaded as in FillPixelArrays, with the same index clamping, but the
            // subtracted value is the spot's total minus background-subtracted intensity, and the
            // maximum is tracked.
            ushort* imgData = (ushort*)channel.ImageOriginal.ImageDataPtr;
            int width = channel.Width;
            int maxPointer = channel.Height * width - 1;

            int pixelIndex;
            int jj;

            float maxIntensity = 0.0f;

            jj = pixelCount;
            while (--jj > -1)
            {
                pixelIndex = (int)(pixelIndices[jj] - (spot.m_PixelIndicesRegOffset));
                if (pixelIndex < 0 || (pixelIndex > maxPointer))
                {
                    if (pixelIndex < maxPointer)
                    {
                        if (pixelIndex <= 0)
                        {
                            pixelIndex = 0;
                        }
                    }
                    else
                    {
                        pixelIndex = maxPointer;
                    }
                }

                int row = (int)(pixelIndex / width);

                m_PixelsX[jj] = (int)(pixelIndex - row * width);
                m_PixelsY[jj] = row;
                float pixelIbc = (float)(((float)imgData[pixelIndex]) - originalBackground);
                m_PixelsIBS[jj] = pixelIbc;

                if (pixelIbc > maxIntensity)
                {
                    maxIntensity = pixelIbc;
                }
            }

            // Adding the background back restores each pixel's value from the original image
            // before it is written.
            if (residualImgData != null)
            {
                jj = pixelCount;
                while (--jj > -1)
                {
                    residualImgData[(pixelIndices[jj] - spot.m_PixelIndicesRegOffset)] =
                        (ushort)(((ushort)(m_PixelsIBS[jj] + originalBackground)));
                }
            }


            // centroidChIbsrX collects, per pixel, the summed model of all components.
            float[] centroidChIbsrX = new float[pixelCount];
            float[] centroidChIbsrY = new float[pixelCount];

            int surrogateCnt = m_MixtureSurrogates.Count;

            float[] preRegCentroidXSum = new float[surrogateCnt];
            float[] preRegCentroidYSum = new float[surrogateCnt];

            float[] mixtureFractions = new float[surrogateCnt];
            float[] psfExtrema = new float[surrogateCnt];
            // One row per component holds that component's modelled value at each pixel, refilled
            // on every pass.
            float[][] mixtureFractionByMixturePxToPeak = new float[surrogateCnt][];
            NipSpot[] nipSpots = new NipSpot[surrogateCnt];

            int ss = surrogateCnt;
            while (--ss > -1)
            {
                mixtureFractionByMixturePxToPeak[ss] = new float[pixelCount];
                nipSpots[ss] = (NipSpot)m_MixtureSurrogates[ss];
            }

            int repeatCnt = 3;

            // Exactly three passes run, with no convergence test.
            while (--repeatCnt > -1)
            {
                Array.Clear(centroidChIbsrX, 0, pixelCount);
                Array.Clear(centroidChIbsrY, 0, pixelCount);

                int s = 0;
                while (s < surrogateCnt)
                {
                    float psfExtr = (float)nipSpots[s].GetIntensityBS();
                    float preRegCentroidX = (float)nipSpots[s].GetCentroidX();
                    float preRegCentroidY = (float)nipSpots[s].GetCentroidY();
                    float[] pixXyVals = mixtureFractionByMixturePxToPeak[s];
                    Array.Clear(pixXyVals, 0, pixelCount);
                    mixtureFractions[s] = 0.0f;
                    psfExtrema[s] = 0.0f;
                    // Each component's row is filled with its Gaussian, scaled so that it peaks at
                    // the component's intensity, using sigma 1.2 times the magnification.
                    CalcPeakSpecifiedPSF(preRegCentroidX, preRegCentroidY, psfExtr, pixXyVals);

                    jj = pixelCount;
                    while (--jj > -1)
                    {
                        centroidChIbsrX[jj] = (float)(pixXyVals[jj] + centroidChIbsrX[jj]);
                    }

                    ++s;
                }

                jj = pixelCount;
                while (--jj > -1)
                {
                    float pixelIbc = m_PixelsIBS[jj];
                    float pixelSum = (float)(centroidChIbsrX[jj] - pixelIbc);

                    int fv = 0;
                    if (0 < surrogateCnt)
                    {
                        // Each component's value v becomes v minus (v / model total) times 0.95
                        // times (model minus data), floored at 0.001 so that weights stay
                        // positive. For example, values 60 and 20 on data of 100 become 74.25 and
                        // 24.75.
                        double pss = (double)pixelSum * 0.95f;

                        do
                        {
                            float[] psfVals = mixtureFractionByMixturePxToPeak[fv];

                            float psfNorm = (float)(psfVals[jj]);
                            double psfNormDbl = psfNorm;
                            float resPsfValCache = (float)(psfNormDbl - (double)psfNorm / centroidChIbsrX[jj] * pss);

                            if (0.001f > resPsfValCache)
                            {
                                resPsfValCache = 0.001f;
                            }

                            psfVals[jj] = resPsfValCache;
                            mixtureFractions[fv] = mixtureFractions[fv] + resPsfValCache;

                            if (resPsfValCache > psfExtrema[fv])
                            {
                                psfExtrema[fv] = resPsfValCache;
                            }

                            ++fv;
                        } while (fv < surrogateCnt);
                    }
                }

                // Each component's centroid becomes the mean of the pixel coordinates weighted by
                // its adjusted values over their sum; the intensities stay unchanged for the next
                // pass.
                int si = 0;
                if (0 < surrogateCnt)
                {
                    do
                    {
                        preRegCentroidXSum[si] = 0.0f;
                        preRegCentroidYSum[si] = 0.0f;

                        float mixtureFractionAggregatePixel = mixtureFractions[si];
                        float[] mixtureFractionByMixturePxToPeakAtIt = mixtureFractionByMixturePxToPeak[si];

                        jj = pixelCount;
                        while (--jj > -1)
                        {
                            float pixelMixtureFraction = mixtureFractionByMixturePxToPeakAtIt[jj];
                            preRegCentroidXSum[si] = (float)(m_PixelsX[jj] * pixelMixtureFraction / mixtureFractionAggregatePixel + preRegCentroidXSum[si]);
                            preRegCentroidYSum[si] = (float)(m_PixelsY[jj] * pixelMixtureFraction / mixtureFractionAggregatePixel + preRegCentroidYSum[si]);
                        }

                        nipSpots[si].SetCentroidX((float)preRegCentroidXSum[si]);
                        nipSpots[si].SetCentroidY(preRegCentroidYSum[si]);

                        ++si;
                    } while (si < surrogateCnt);
                }
            }

            // Component 0 is the spot's surrogate, so adding the shift back gives the refined
            // registered centroid.
            float rcpx = (float)(nipSpots[0].GetCentroidX() + m_BaseRegShiftX);
            float rcpy = (float)(nipSpots[0].GetCentroidY() + m_BaseRegShiftY);

            spot.SetCentroidX(rcpx);
            spot.SetCentroidY(rcpy);

            if (m_CaptureTimePoints)
            {
                x = (float)(x - (float)spot.GetCentroidX());
                y = (float)(y - (float)spot.GetCentroidY());
                m_Nip.LogString(String.Format("MMR,{0},{1},{2},{3}", spot.GetChannelID(), spot.GetID(), x, y));
            }

            if (m_Stopwatch != null)
            {
                m_Stopwatch.Stop();
            }

            return true;
        }

        /// <summary>
        /// Like CalcNormalizedPSF, but scales the Gaussian by i0 and writes into the caller's
        /// array. For example, a pixel at the centre gets exactly i0.
        /// </summary>
        private bool CalcPeakSpecifiedPSF(float x, float y, float i0, float[] psfValues)
        {
            int jj;
            float psf_denom;

            float sigma = m_ExtraMagnification * 1.2f;
            psf_denom = -2.0f * sigma * sigma;

            if (psf_denom == 0.0)
            {
                return false;
            }

            jj = m_PixelsCnt;
            while (--jj > -1)
            {
                float xDel = (float)(m_PixelsX[jj] - x);
                float yDel = (float)(m_PixelsY[jj] - y);

                psfValues[jj] = (float)((float)(
                        Math.Exp(((xDel * xDel +
                                    yDel * yDel) /
                                    psf_denom))) * i0);
            }

            return true;
        }

        #region IDisposable Members

        /// <summary>
        /// Resources are released only when disposing is true.
        /// </summary>
        protected virtual void Dispose(bool disposing)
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
