/*
 * Finds a pair of lane edges or slits along one axis from average image intensities sampled at
 * stage positions, and reports them as a NanoEdgeAlignment. The path-based FindRoughAlignment
 * reads an image stack, gives each frame a synthetic X or Y position and averages its pixels. It
 * then passes the score list to the list-based overload, which picks one finder from
 * Settings.AlgVersion, CaptureLayout and EdgeDirection. Most finders sort the scores along the
 * active axis, fit a model or search for intensity steps, compare the spacing they find with an
 * expected lane width or height, and set Valid. Settings, including the KnownAlignment object that
 * finders fill in place, and the Error text are the state shared between calls, and optional CSV
 * logs record the search.
 */
namespace TalviTo.NanoScout.NanoAlgorithms
{

    using System;
    using System.IO;
    using System.Collections;
    using System.Collections.Generic;

    using TalviTo.NanoIO;
    using TalviTo.NanoCore;
    using TalviTo.IO.ConfigSC;
    using TalviTo.Utilities;

    /// <summary>
    /// An instance carries state between calls. Error is written only when something fails and is
    /// never cleared on success, so it can hold a message from an earlier call.
    /// </summary>
    public class NanoEdgeDetector
    {
        /// <summary>
        /// This value and the next are compared with Settings.AlgVersion in
        /// FindRoughAlignment(ArrayList); any other version makes that method return null without
        /// setting Error.
        /// </summary>
        const int c_nEdgeAlgorithmVersion_Acceleration = 1;
        const int c_nEdgeAlgorithmVersion_Feature = 2;
        /// <summary>
        /// Minimum score count accepted by the feature finders. FindFeaturesNS_02 multiplies it by
        /// GlueSlitSubSegmentCount when sub-segment images are glued, so a count of 4 requires 24
        /// scores.
        /// </summary>
        const int MIN_SPAN_FOR_NS_EW = 6;

        string m_Error;
        /// <summary>
        /// Replaced wholesale through the Settings property. Only FindRoughAlignment(ArrayList)
        /// checks it for null; the other methods read it directly.
        /// </summary>
        NanoEdgeSettings m_Settings;

        public NanoEdgeDetector()
        {
            m_Error = "";
            m_Settings = new NanoEdgeSettings();
        }

        //////////////////////////////////////////////////////////////////////////
        // Error
        //
        public string Error
        {
            get { return m_Error; }
            set { m_Error = value; }
        }

        //////////////////////////////////////////////////////////////////////////
        // Settings
        //
        public NanoEdgeSettings Settings
        {
            get { return m_Settings; }
            set { m_Settings = value; }
        }

        //////////////////////////////////////////////////////////////////////////
        // FindRoughAlignment
        //
        public NanoEdgeAlignment FindRoughAlignment(string stackPath)
        {
            //
            // open stack, score the average intensity of the FOVs
            //
            int             ii;
            NanoEdgeScore    ballScore;
            NanoEdgeScore    slitScore;
            NanoImage       image;
            NanoImageFile   imgFile;

            ArrayList       scoreList;
            float           x0;
            float           y;
            int             total;

            // If the stack cannot be read, null is returned and Error is left unchanged.
            imgFile = new NanoImageFile(stackPath);
            if (!imgFile.Read())
            {
                return null;
            }

            // Frames get synthetic stage coordinates from these start values. In EW mode X falls
            // by 120 per frame: frame 0 is at 2840, frame 1 at 2720, frame 2 at 2600. In NS mode Y
            // rises by 90 per frame.
            x0 = 2840.0f;
            y  = -9493.0f;
            total = imgFile.ImageCount;
            scoreList = new ArrayList();

            for (ii = 0 ; ii < total ; ii++)
            {
                // The direction is tested for every frame, but it does not change during the loop,
                // so every frame takes the same branch.
                if (m_Settings.EdgeDirection == NanoEdgeDirection.EW)
                {
                    image = imgFile.GetNanoImage(ii);
                    ballScore = new NanoEdgeScore();
                    ballScore.X = x0;
                    ballScore.Y = y;
                    ballScore.AvgIntensity = GetAvgIntensity(image);
                    scoreList.Add(ballScore);
                    // The image is disposed as soon as its mean is taken, so at most one frame's
                    // pixels are held at a time.
                    if (image != null)
                    {
                        ((IDisposable)image).Dispose();
                    }
                    x0 = (float)((double)x0 - 120.0);
                }
                else
                {
                    // skip the 40% in the middle of the stack
                    if (((float)ii < (double)total * 0.3f) || ((float)ii > (double)total * 0.7f))
                    {
                        image = imgFile.GetNanoImage(ii);
                        slitScore = new NanoEdgeScore();
                        slitScore.X = x0;
                        slitScore.Y = y;
                        slitScore.AvgIntensity = GetAvgIntensity(image);
                        scoreList.Add(slitScore);
                        if (image != null)
                        {
                            ((IDisposable)image).Dispose();
                        }
                    }

                    // Y is incremented outside the skip test so that scored frames keep their true
                    // stack position.
                    y = (float)((double)y + 90.0);
                }
            }
            // The scores are in frame order here; the feature finders re-sort them by coordinate,
            // but FindAccelerationFeatures uses this order as given.
            return FindRoughAlignment(scoreList);
        }

        //////////////////////////////////////////////////////////////////////////
        // FindRoughAlignment
        //
        public NanoEdgeAlignment FindRoughAlignment(ArrayList scores)
        {
            //
            // scores: find the FOVs with good edges
            //
            NanoEdgeSettings    settings;

            // A null settings object is the only condition this overload reports through Error;
            // unknown versions fall through to the null at the end.
            settings = m_Settings;
            if (settings == null)
            {
                m_Error = NanoFormat.ErrorMessage(System.Reflection.MethodBase.GetCurrentMethod(),
                                                "Undefined settings object");
                return null;
            }

            switch (settings.AlgVersion)
            {
                case c_nEdgeAlgorithmVersion_Acceleration:
                    return FindAccelerationFeatures(scores);

                case c_nEdgeAlgorithmVersion_Feature:
                    // For version 2 the capture layout chooses the NS finder: v3 uses
                    // FindFeaturesNS_02, v2 returns an all-zero invalid NS alignment, v4 uses
                    // FindFeaturesNS_03, and any other layout uses FindFeaturesNS_01. EW always
                    // goes to FindFeaturesEW_01.
                    if (m_Settings.CaptureLayout == NanoEdgeCaptureLayout.FastEthernet_v3)
                    {
                        //EW is standard
                        if (m_Settings.EdgeDirection == NanoEdgeDirection.EW)
                        {
                            return FindFeaturesEW_01(scores);
                        }
                        else
                        {
                            return FindFeaturesNS_02(scores);
                        }
                    }
                    else if (m_Settings.CaptureLayout == NanoEdgeCaptureLayout.FastEthernet_v2)
                    {
                        // EW standard, NS fake
                        if (m_Settings.EdgeDirection == NanoEdgeDirection.EW)
                        {
                            return FindFeaturesEW_01(scores);
                        }
                        else
                        {
                            return GetFakeAlignmentNS();
                        }
                    }
                    else if (m_Settings.CaptureLayout == NanoEdgeCaptureLayout.FastEthernet_v4)
                    {
                        if (m_Settings.EdgeDirection == NanoEdgeDirection.EW)
                        {
                            return FindFeaturesEW_01(scores);
                        }
                        else
                        {
                            return FindFeaturesNS_03(scores);
                        }
                    }

                    // EW standard, NS standard
                    if (m_Settings.EdgeDirection == NanoEdgeDirection.EW)
                    {
                        return FindFeaturesEW_01(scores);
                    }
                    else
                    {
                        return FindFeaturesNS_01(scores);
                    }
            }

            // Reached only when AlgVersion matches neither constant.
            return null;
        }

        //////////////////////////////////////////////////////////////////////////
        // ScoreImage
        //
        public unsafe bool ScoreImage(
            NanoImage       image,
            float           x,  // x of center of image
            float           y,  // y of cetner of image
            int             nSegments,
            ArrayList       edgeScoreList)
        {
            // This overload handles only NS; for EW it returns false without touching
            // edgeScoreList.
            if (m_Settings.EdgeDirection == NanoEdgeDirection.EW)
            {
                return false;
            }

            int         ii;
            int         jj;
            NanoEdgeScore    scoreData;
            int         total;
            int         width;
            ushort      *pix;
            int         dx;
            int         height;
            double[]    intensity;
            int[]       cnt;
            // Per-segment running sums and pixel counts, indexed by column band.
            intensity = new double[nSegments];
            cnt = new int[nSegments];
            float       scanSpanNS;
            float       segSpanNS;
            float       yCtr;
            int         ctr;
            double      sum;
            height = image.Height;
            width = image.Width;
            // Column band width. nSegments must be between 1 and the image width, otherwise dx is
            // 0 and the division below throws. Example: width 100 and 4 segments give dx = 25, so
            // column 60 falls in band 2.
            dx = (width / nSegments);
            // The buffer is read as Height × Width contiguous 16-bit pixels, row after row, with
            // no row padding assumed.
            pix = (ushort*)image.ImageDataPtr;
            for (jj = height ; jj > 0 ; jj--)
            {
                for (ii = 0 ; ii < width ; ii++)
                {
                    ctr = ii / dx;
                    // Columns past nSegments × dx are clamped into the last band. With width 10
                    // and 4 segments, dx = 2 and columns 8 and 9 give 4, which clamps to band 3,
                    // so the last band absorbs the remainder.
                    ctr = (ctr < nSegments) ? ctr : nSegments - 1;
                    sum = *pix++;
                    intensity[ctr] += sum;
                    cnt[ctr] += 1;
                }
            }

            for (ii = 0 ; ii < nSegments ; ii++)
            {
                // Band order is reversed when placing segments on Y, so band 0 gets the highest Y.
                ctr = nSegments - 1 - ii; // position is flipped vertically
                sum = 0.0;
                total = cnt[ii];
                // A band with no pixels reports an average of 0 rather than dividing by zero.
                if (total > 0)
                {
                    sum = intensity[ii] / total;
                }
                scoreData = new NanoEdgeScore();
                if (m_Settings.EdgeDirection == NanoEdgeDirection.EW)
                {
                    return false;
                }
                else
                {
                    scanSpanNS = m_Settings.FovWidth;
                    segSpanNS = (float)((double)scanSpanNS / (double)nSegments);
                    // Segment centres span FovWidth around y. Example: FovWidth 400, 4 segments, y
                    // = 1000 gives segSpanNS = 100; band 0 maps to ctr 3 and yCtr = 1000 − 200 +
                    // 300 + 50 = 1150, and band 3 maps to 850.
                    yCtr = (float)(y - scanSpanNS * 0.5 + (double)ctr * segSpanNS + segSpanNS * 0.5);
                    scoreData.Y = yCtr;
                    scoreData.X = x;
                }
                scoreData.AvgIntensity = (float)sum;
                // One score per segment is appended to the caller's list, which may already hold
                // scores from other images.
                edgeScoreList.Add(scoreData);
            }
            return true;
        }

        //////////////////////////////////////////////////////////////////////////
        // ScoreImage
        //
        public NanoEdgeScore ScoreImage(
            NanoImage       image,
            float           x,  // x of center of image
            float           y)  // y of cetner of image
        {
            NanoEdgeScore    score;

            // Whole-image variant: a single score whose intensity is the mean of every pixel,
            // placed at the given centre.
            score = new NanoEdgeScore();
            score.X = x;
            score.Y = y;
            score.AvgIntensity = GetAvgIntensity(image);

            return score;
        }

        //////////////////////////////////////////////////////////////////////////
        // FindAccelerationFeatures
        //
        NanoEdgeAlignment FindAccelerationFeatures(ArrayList scores)
        {
            // Treats frames that are brighter than their neighbours as candidate edges, scores
            // every candidate pair by how close their spacing is to the lane size weighted by
            // their sharpness, and returns the best pair. Scores are used in input order, so they
            // must already be in positional order.
            int i, j;
            int lim;
            StreamWriter outFilePtr = null;
            int number_of_frames;

            //
            // find the two strongest edges, given the scores
            //
            NanoEdgeAlignment results = null;
            // A KnownAlignment in settings is reused and modified in place; otherwise a new object
            // is filled.
            results = m_Settings.KnownAlignment;
            if (results == null)
            {
                results = new NanoEdgeAlignment();
            }
            results.Valid = false;

            // start the search
            number_of_frames = scores.Count;

            NanoEdge edgeW, edgeE;
            int a, b;
            NanoEdgeScore edgeNearside;
            NanoEdgeScore edgeFarside;
            double metric = 0;
            double metric_norm;
            ArrayList arrayOfLevers = new ArrayList();
            ArrayList intensityOfLevers = new ArrayList();
            float[] intensities_smoothed;
            float[] gradients;
            float gradient_normalized;
            float[,] metrics;
            float data;
            int h;
            float variance = 0;
            float bestMetric = 0;
            int bestIndexLo = 0;
            int bestIndexHi = 0;
            NanoEdgeScore scorelvrhi;

            NanoEdgeScore scorelvrlo;
            float laneWidth;

            NanoEdge lslit;

            // NS measures spacing against LaneHeight and EW against LaneWidth.
            if (m_Settings.EdgeDirection == NanoEdgeDirection.NS)
            {
                laneWidth = m_Settings.LaneHeight;
            }
            else
            {
                laneWidth = m_Settings.LaneWidth;
            }
            // Expected spread of the spacing. Example: a lane of 1000 gives (0.1 × 1000)² = 10000.
            variance = (float)((double)laneWidth * laneWidth * 0.01f); // (10%)^2

            intensities_smoothed = new float[number_of_frames];
            // This is a plain copy of the input intensities; no smoothing is applied.
            for (i = number_of_frames; i > 0; i--)
            {
                intensities_smoothed[i - 1] = ((NanoEdgeScore)scores[i - 1]).AvgIntensity;
            }

            gradients = new float[number_of_frames];
            // Second difference 2·I[i] − I[i−1] − I[i+1] for interior frames; it is positive at
            // local peaks. Example: 100, 150, 100 gives 100 for the middle frame. Entries 0 and
            // N−1 stay 0.
            for (i = number_of_frames - 2; i > 0; i--)
            {
                // double difference to the neighbours
                gradients[i] =
                   (float)(intensities_smoothed[i] * 2.0
                            - intensities_smoothed[i - 1]
                            - intensities_smoothed[i + 1]);
            }


            intensityOfLevers.Clear();
            arrayOfLevers.Clear();
            lim = number_of_frames;
            j = lim;
            // Candidates are frames whose second difference exceeds 0.2 of their own intensity,
            // which means the frame exceeds its neighbours' mean by more than 10% of itself.
            // Example: 150 between two 100s gives 100/150 ≈ 0.67 and is kept. The end frames have
            // a difference of 0 and never qualify. The scan runs backwards, so candidates are
            // stored in descending frame order.
            if (lim > 0)
            {
                while (j > 0)
                {
                    j = j - 1;
                    gradient_normalized = (float)((double)gradients[j]
                                                / (double)intensities_smoothed[j]);
                    if (gradient_normalized > 0.2f)
                    {
                        arrayOfLevers.Add(j);
                        intensityOfLevers.Add(gradient_normalized);
                    }
                }
            }

            number_of_frames = arrayOfLevers.Count;
            // Fewer than two candidates gives null with no Error message.
            if (number_of_frames < 2)
            {
                return null;
            }

            // Pair scores fill only the upper triangle (j ≥ i); the rest stays 0.
            metrics = new float[number_of_frames, number_of_frames];
            i = 0;
            if (0 < number_of_frames)
            {
                do
                {
                    j = i;
                    if (i < number_of_frames)
                    {
                        do
                        {
                            b = (int)arrayOfLevers[i];
                            gradient_normalized = (float)intensityOfLevers[i];
                            edgeFarside = (NanoEdgeScore)scores[b];
                            a = (int)arrayOfLevers[j];
                            edgeNearside = (NanoEdgeScore)scores[a];
                            if (m_Settings.EdgeDirection == NanoEdgeDirection.NS)
                            {
                                // Distance between the two candidate frames along the active axis.
                                metric = (float)(Math.Abs((float)((double)edgeFarside.Y - edgeNearside.Y)));

                            }
                            else
                            {
                                metric = (float)(Math.Abs((float)((double)edgeFarside.X - edgeNearside.X)));
                            }
                            // Deviation of the spacing from the lane size.
                            metric = (float)(laneWidth - Math.Abs((float)metric));
                            // Gaussian weight of the deviation multiplied by the summed normalised
                            // gradients of both frames. Example: lane 1000 and spacing 900 give
                            // deviation 100 and a weight of exp(−10000 × 0.5 / 10000) ≈ 0.61. For
                            // a pair with itself, spacing 0 gives exp(−50), so self-pairs
                            // practically never win.
                            metric_norm = (float)((float)Math.Exp((double)(float)(metric * metric * -0.5 / variance)) *
                                           ((double)(float)intensityOfLevers[j] + gradient_normalized));
                            metrics[i, j] = (float)metric_norm;
                            j = j + 1;
                        }
                        while (j < number_of_frames);
                    }
                    i = i + 1;
                }
                while (i < number_of_frames);
            }

            // Arg-max over the triangle with a strict > test starting from 0, so the first maximum
            // wins. If no entry is above 0, both indices stay 0 and both edges come from the same
            // frame.
            bestMetric = 0;
            bestIndexHi = 0;
            bestIndexLo = 0;
            b = 0;
            if (0 < number_of_frames)
            {
                do
                {
                    h = b;
                    if (b < number_of_frames)
                    {
                        do
                        {
                            data = metrics[b, h];
                            if (data > bestMetric)
                            {
                                bestIndexHi = b;
                                bestIndexLo = h;
                                bestMetric = data;
                            }
                            h = h + 1;
                        }
                        while (h < number_of_frames);
                    }
                    b = b + 1;
                }
                while (b < number_of_frames);
            }

            // pick off the lever's x and y
            a = (int)arrayOfLevers[bestIndexLo];
            // Candidate indices are mapped back to frame indices and ordered so that a < b.
            b = (int)arrayOfLevers[bestIndexHi];
            if (a > b)
            {
                lim = a;
                a = b;
                b = lim;
            }
            scorelvrlo = (NanoEdgeScore)scores[a];
            scorelvrhi = (NanoEdgeScore)scores[b];

            // The higher frame index goes to EdgeN (NS) or EdgeW (EW). For scores from the stack
            // overload, Y rises and X falls with frame index, so EdgeN gets the larger Y and EdgeW
            // the smaller X, the same orientation FindFeaturesNS_01 and FindFeaturesEW_01 produce.
            if (m_Settings.EdgeDirection == NanoEdgeDirection.NS)
            {
                edgeW = new NanoEdge();
                edgeW.X = scorelvrhi.X;
                edgeW.Y = scorelvrhi.Y;
                results.EdgeN = edgeW;

                edgeE = new NanoEdge();
                edgeE.X = scorelvrlo.X;
                edgeE.Y = scorelvrlo.Y;
                results.EdgeS = edgeE;
            }
            else
            {
                lslit = new NanoEdge();
                lslit.X = scorelvrhi.X;
                lslit.Y = scorelvrhi.Y;
                results.EdgeW = lslit;

                lslit = new NanoEdge();
                lslit.X = scorelvrlo.X;
                lslit.Y = scorelvrlo.Y;
                results.EdgeE = lslit;
            }

            // log if needed
            if (m_Settings.LogProgress)
            {
                // The log goes to a fixed folder named by LogID: one row of copied intensity and
                // second difference per frame, then the parameters and the chosen pair. No
                // try/catch surrounds it, so an I/O exception here reaches the caller.
                outFilePtr = new StreamWriter(@"C:\Temp\~ned " + m_Settings.LogID + ".csv");

                i = 0;
                if (0 < scores.Count)
                {
                    do
                    {
                        outFilePtr.WriteLine
                        (
                            "{0},{1}",
                            intensities_smoothed[i],
                            gradients[i]
                        );
                        i = i + 1;
                    }
                    while (i < scores.Count);
                }

                outFilePtr.WriteLine("");
                outFilePtr.WriteLine("StepDirection,{0}", m_Settings.EdgeDirection);
                outFilePtr.WriteLine("lenExp,{0}", laneWidth);
                outFilePtr.WriteLine("lenVar,{0}", variance);
                outFilePtr.WriteLine("");
                outFilePtr.WriteLine("bestMetric,{0}", bestMetric);
                outFilePtr.WriteLine
                (
                "bestLo,{0},{1},{2}",
                a,
                scorelvrlo.X,
                scorelvrlo.Y
                );
                outFilePtr.WriteLine
                (
                "bestHi,{0},{1},{2}",
                b,
                scorelvrhi.X,
                scorelvrhi.Y
                );

                outFilePtr.Close();
            }

            return results;
        }

        //////////////////////////////////////////////////////////////////////////
        // FindFeaturesEW_01
        //
        NanoEdgeAlignment FindFeaturesEW_01(ArrayList scores)
        {
            int             ii;
            int             jj;
            int             kk;
            StreamWriter    writer;
            string          header;
            string          line;
            int             inPos;
            int             outPos;
            int             outerLimit;
            string[]        labels;
            double[,]       data;

            NanoEdgeAlignment          results;

            int             bestIn;
            int             bestOut;
            int             bestContainer;
            int             validCount;
            double          slitDist;
            double          val;
            double          diff;
            double          avgOnFeature;
            double          avgOffFeature;
            double          cntOnFeature;
            double          cntOffFeature;
            double          sumOnFeature;
            double          sumOffFeature;
            double          avgAll;
            double          resIn;
            double          resOut;
            double          resSum;
            double          normSqRtRes;
            double          widthPctDev;
            double          bestNormSqRtRes;
            double          bestWidthPctDev;
            double          minIntensity;
            double          maxIntensity;
            bool            nearEdge;
            float           widthPctDevF;
            ListStat        onStat;
            ListStat        offStat;
            ArrayList[]     calcs;
            int             dataCount;
            ArrayList       sortedScores;
            NanoEdgeScore   scoreData;
            NanoEdgeScore   scoreIn;
            NanoEdgeScore   scoreOut;

            // A KnownAlignment from settings is reused and modified in place; otherwise a new
            // alignment is built. Valid starts false.
            results = m_Settings.KnownAlignment;
            if (results == null)
            {
                results = new NanoEdgeAlignment();
            }
            results.Valid = false;

            dataCount = scores.Count;
            // Too few points sets Error and returns null. Note that the candidate loops below need
            // at least 10 points, so 6 to 9 points return an invalid alignment with zero edges and
            // no Error.
            if (dataCount < MIN_SPAN_FOR_NS_EW)
            {
                m_Error = NanoFormat.ErrorMessage(
                    System.Reflection.MethodBase.GetCurrentMethod(),
                    string.Format
                    (
                    "Only {0} of {1} required input points decalred",
                        dataCount,
                        MIN_SPAN_FOR_NS_EW
                    )
                );
                return null;
            }

            // Sorted by X ascending, so array index order is spatial order from here on.
            sortedScores = SortInputScores(scores, m_Settings.EdgeDirection);

            // do E-W scoring
            data = new double[dataCount, 2];
            // Column 0 holds X and column 1 holds the average intensity.
            ii = 0;
            if (0 < dataCount)
            {
                do
                {
                    scoreData = (NanoEdgeScore)sortedScores[ii];
                    data[ii, 0] = (double)scoreData.X;
                    data[ii, 1] = (double)scoreData.AvgIntensity;
                    ii = ii + 1;
                }
                while (ii < dataCount);
            }

            // Column names of the per-candidate diagnostics. calcs holds one list per label, and
            // the lists grow in step, one entry per candidate that passes both filters.
            labels = new string[]
            {
                "i_InOn",
                "j_InOff",
                "avgIn",
                "avgOut",
                "resIn",
                "resOut",
                "resSum",
                "normSqRtRes",
                "widthPctDev"
            };
            calcs = new ArrayList[labels.Length];
            for (kk = 0 ; kk < calcs.Length ; kk++)
            {
                calcs[kk] = new ArrayList();
            }

            validCount = 0;
            // Best values start at MaxValue so that the first accepted candidate becomes the
            // current best.
            bestNormSqRtRes = double.MaxValue;
            bestWidthPctDev = double.MaxValue;
            bestContainer = 0;
            bestIn = 0;
            bestOut = 0;
            // The global intensity range is used only in the final contrast test.
            minIntensity = double.MaxValue;
            maxIntensity = 0.0;
            for (ii = 0 ; ii < dataCount ; ii++)
            {
                val = data[ii, 1];
                if (val < minIntensity)
                {
                    minIntensity = val;
                }
                if (val > maxIntensity)
                {
                    maxIntensity = val;
                }
            }

            ////////////////////////////////////////////////////////////////////////
            // score every pair of edges
            //
            for (inPos = 3 ; inPos < dataCount - 3 ; inPos++)
            {
                // A candidate window is [inPos, outPos] with inPos ≥ 3, at least 3 points between
                // the edges, and at least 3 points left after outPos. Example: with 12 points
                // inPos runs 3–5 and outPos up to 8, giving the pairs (3,6), (3,7), (3,8), (4,7),
                // (4,8) and (5,8).
                for (outPos = inPos + 3 ; outPos < dataCount - 3 ; outPos++)
                {
                    // Points after outPos up to this index count as next to the far edge.
                    outerLimit = outPos + 3;
                    slitDist = Math.Abs(data[inPos, 0] - data[outPos, 0]);
                    widthPctDev = Math.Abs(slitDist - m_Settings.LaneWidth) / m_Settings.LaneWidth;
                    // Windows whose span differs from LaneWidth by more than half are dropped.
                    // Example: with LaneWidth 1000, a span of 1400 (0.4) is kept and 1600 (0.6) is
                    // skipped.
                    if (widthPctDev > 0.5)
                    {
                        continue;
                    }

                    // Every point falls in exactly one set: inside the window inclusive (on) or
                    // outside it (off).
                    offStat = new ListStat();
                    onStat = new ListStat();
                    for (kk = 0 ; kk < dataCount ; kk++)
                    {
                        val = data[kk, 1];
                        if (kk < inPos || kk > outPos)
                        {
                            offStat.Include(val);
                        }
                        else
                        {
                            onStat.Include(val);
                        }
                    }
                    cntOnFeature = onStat.ToCnt();
                    cntOffFeature = offStat.ToCnt();
                    sumOnFeature = onStat.ToSum();
                    sumOffFeature = offStat.ToSum();
                    avgOnFeature = onStat.ToMedian();
                    avgOffFeature = offStat.ToMedian();
                    // The window's median must not exceed the outside median, so only
                    // dark-on-bright features are scored.
                    if (avgOffFeature < avgOnFeature)
                    {
                        continue;
                    }

                    // Residuals against a two-level step model: inside points are compared with
                    // the on median, outside points with the off median.
                    resIn = 0.0;
                    resOut = 0.0;
                    for (kk = 0 ; kk < dataCount ; kk++)
                    {
                        val = data[kk, 1];
                        if (kk >= inPos && kk <= outPos)
                        {
                            diff = val - avgOnFeature;
                            resIn += diff * diff;
                        }
                        else
                        {
                            diff = val - avgOffFeature;
                            // brighter points right beside the edges count linearly
                            if (kk < inPos)
                            {
                                // Up to 3 points before inPos and up to 3 after outPos count as
                                // near an edge.
                                nearEdge = (kk >= inPos - 3);
                            }
                            else
                            {
                                nearEdge = (kk <= outerLimit);
                            }
                            // Near-edge points brighter than the outside median add their absolute
                            // deviation instead of its square, so a difference of 20 adds 20
                            // rather than 400, which lightens the penalty for bright fringes
                            // beside the edges.
                            if (nearEdge && val > avgOffFeature)
                            {
                                resOut += Math.Abs(diff);
                            }
                            else
                            {
                                resOut += diff * diff;
                            }
                        }
                    }

                    // Because every point is in one of the two sets, this is the mean of all
                    // intensities. Dividing by it makes the score independent of brightness.
                    // Example: a residual sum of 10000 and a mean of 500 give 100 / 500 = 0.2.
                    avgAll = (sumOffFeature + sumOnFeature) / (cntOffFeature + cntOnFeature);
                    resSum = resOut + resIn;
                    normSqRtRes = Math.Sqrt(resSum) / avgAll;
                    // Strict < keeps the earliest candidate on ties. bestContainer records which
                    // calcs row belongs to the winner, for logging.
                    if (normSqRtRes < bestNormSqRtRes)
                    {
                        bestIn = inPos;
                        bestOut = outPos;
                        bestContainer = validCount;
                        bestNormSqRtRes = normSqRtRes;
                        bestWidthPctDev = widthPctDev;
                    }
                    calcs[0].Add((double)inPos);
                    calcs[1].Add((double)outPos);
                    calcs[2].Add(avgOnFeature);
                    calcs[3].Add(avgOffFeature);
                    calcs[4].Add(resIn);
                    calcs[5].Add(resOut);
                    calcs[6].Add(resSum);
                    calcs[7].Add(normSqRtRes);
                    calcs[8].Add(widthPctDev);
                    validCount = validCount + 1;
                }
            }

            // build the return object
            results.EdgeW = new NanoEdge();
            // New edges are attached before the count check, so when there are no candidates the
            // caller gets a non-null invalid alignment with zero edges rather than null.
            results.EdgeE = new NanoEdge();
            results.Valid = false;
            if (validCount < 1)
            {
                return results;
            }

            // With sorted data and bestIn < bestOut, scoreIn normally has the smaller X and
            // becomes EdgeW.
            scoreIn = (NanoEdgeScore)sortedScores[bestIn];
            scoreOut = (NanoEdgeScore)sortedScores[bestOut];
            if (scoreIn.X > scoreOut.X)
            {
                scoreIn = scoreOut;
            }
            results.EdgeW.X = scoreIn.X;
            results.EdgeW.Y = scoreIn.Y;
            results.EdgeE.X = scoreOut.X;
            results.EdgeE.Y = scoreOut.Y;
            widthPctDevF = (float)bestWidthPctDev;
            results.WidthPctDev = widthPctDevF;
            // Valid needs the width deviation below LaneWidthPctDevCutoff and an intensity range
            // above 50. Example: intensities between 300 and 340 (range 40) are never valid.
            if (widthPctDevF < m_Settings.LaneWidthPctDevCutoff && maxIntensity - minIntensity > 50.0)
            {
                results.Valid = true;
            }

            if (m_Settings.LogProgress)
            {
                writer = null;
                try
                {
                    // CSV layout: header, the winning candidate's row, rows of X, intensity and an
                    // outside flag per point, a blank line, then the header again and every
                    // candidate. Failures are stored in Error while the alignment is still
                    // returned.
                    writer = new StreamWriter(m_Settings.LogPath + @"\" + m_Settings.LogID + "_ED_EW_Output.csv");
                    header = "";
                    for (kk = 0 ; kk < labels.Length ; kk++)
                    {
                        header += string.Format("{0},", labels[kk]);
                    }
                    writer.WriteLine(header);

                    line = "";
                    for (kk = 0 ; kk < calcs.Length ; kk++)
                    {
                        // bestContainer is valid here because at least one candidate exists once
                        // the count check has passed.
                        line += string.Format("{0},", (double)calcs[kk][bestContainer]);
                    }
                    writer.WriteLine(line);

                    writer.WriteLine();
                    line = "X,";
                    for (kk = 0 ; kk < dataCount ; kk++)
                    {
                        line += string.Format("{0},", data[kk, 0]);
                    }
                    writer.WriteLine(line);

                    line = "AvgInt,";
                    for (kk = 0 ; kk < dataCount ; kk++)
                    {
                        line += string.Format("{0},", data[kk, 1]);
                    }
                    writer.WriteLine(line);

                    line = "Outside,";
                    for (kk = 0 ; kk < dataCount ; kk++)
                    {
                        // 1 marks points outside the winning window and 0 marks points inside it.
                        int outside = (kk < bestIn || kk > bestOut) ? 1 : 0;
                        line += string.Format("{0},", outside);
                    }
                    writer.WriteLine(line);
                    writer.WriteLine();

                    writer.WriteLine(header);
                    for (jj = 0 ; jj < calcs[0].Count ; jj++)
                    {
                        line = "";
                        for (kk = 0 ; kk < calcs.Length ; kk++)
                        {
                            line += string.Format("{0},", (double)calcs[kk][jj]);
                        }
                        writer.WriteLine(line);
                    }
                }
                catch (Exception e)
                {
                    m_Error = NanoFormat.ErrorMessage(System.Reflection.MethodBase.GetCurrentMethod(), e.Message);
                }
                if (writer != null)
                {
                    writer.Close();
                }
            }

            return results;
        }

        //////////////////////////////////////////////////////////////////////////
        // FindFeaturesNS_01
        //
        NanoEdgeAlignment FindFeaturesNS_01(ArrayList scores)
        {
            int             ii;
            int             jj;
            int             kk;
            StreamWriter    writer;
            string          header;
            string          line;
            int             inPos;
            int             outPos;
            string[]        labels;
            float[,]        data;

            NanoEdgeAlignment          results;

            int             bestIn;
            int             bestOut;
            int             bestContainer;
            int             validCount;
            double          val;
            double          diff;
            double          sumI;
            double          sumIY;
            double          mean1;
            double          mean2;
            double[]        level;
            double          slitDist;
            double          heightPctDev;
            double          errSum;
            double          errPerObs;
            double          bestErr;
            double          bestHeightPctDev;
            double          expVariance;
            double          minIntensity;
            double          maxIntensity;
            double          sumAboveMin;
            float           heightPctDevF;
            ArrayList[]     calcs;
            int             dataCount;
            ArrayList       sortedScores;
            NanoEdgeScore   scoreData;
            NanoEdgeScore   scoreData1;
            NanoEdgeScore   scoreData2;

            //
            // find the N and S slits, given the NS-direction scores
            //
            results = m_Settings.KnownAlignment;
            // A KnownAlignment is reused and modified in place, as in the EW finder.
            if (results == null)
            {
                results = new NanoEdgeAlignment();
            }
            results.Valid = false;

            dataCount = scores.Count;
            // Fewer than 6 points sets Error and returns null; with 6 or more there is always at
            // least one index pair to test.
            if (dataCount < MIN_SPAN_FOR_NS_EW)
            {
                m_Error = NanoFormat.ErrorMessage(
                    System.Reflection.MethodBase.GetCurrentMethod(),
                    string.Format
                    (
                    "Only {0} of {1} required input points decalred",
                        dataCount,
                        MIN_SPAN_FOR_NS_EW
                    )
                );
                return null;
            }

            // Sorted by Y ascending; column 0 of data holds Y and column 1 intensity.
            sortedScores = SortInputScores(scores, m_Settings.EdgeDirection);

            // do N-S scoring
            data = new float[dataCount, 2];
            ii = 0;
            if (0 < dataCount)
            {
                do
                {
                    scoreData = (NanoEdgeScore)sortedScores[ii];
                    data[ii, 0] = scoreData.Y;
                    data[ii, 1] = scoreData.AvgIntensity;
                    ii = ii + 1;
                }
                while (ii < dataCount);
            }

            // Variance of the Gaussian peaks in the model, from the expected feature standard
            // deviation.
            expVariance = m_Settings.ExpFeatureStdDevNS * (double)m_Settings.ExpFeatureStdDevNS;
            minIntensity = double.MaxValue;
            maxIntensity = 0.0;
            sumAboveMin = 0.0;
            bestErr = double.MaxValue;
            bestHeightPctDev = double.MaxValue;
            bestContainer = 0;
            bestIn = 0;
            bestOut = 0;
            validCount = 0;

            labels = new string[]
            {
                "p1i",
                "p2j",
                "u1_3px",
                "u2_3px",
                "errSumPerObs",
                "LenPctDev"
            };
            calcs = new ArrayList[labels.Length];
            for (kk = 0 ; kk < calcs.Length ; kk++)
            {
                calcs[kk] = new ArrayList();
            }

            for (ii = 0 ; ii < dataCount ; ii++)
            {
                val = data[ii, 1];
                if (val < minIntensity)
                {
                    minIntensity = val;
                }
                if (val > maxIntensity)
                {
                    maxIntensity = val;
                }
            }
            // Total intensity above the minimum, used to normalise the fit error. If all
            // intensities are equal this is 0, errPerObs becomes infinite or NaN and never beats
            // bestErr, and the contrast test then keeps Valid false.
            for (ii = 0 ; ii < dataCount ; ii++)
            {
                sumAboveMin = data[ii, 1] - minIntensity + sumAboveMin;
            }

            ///////////////////////////////////////////////////////////////////////////
            // score all data
            //
            for (inPos = 1 ; inPos < dataCount - 1 ; inPos++)
            {
                // intensity weighted center of the 3 pixels around the first slit
                sumI = 0.0;
                // Example: Y of 100, 200, 300 with intensities 1, 2, 1 gives (100 + 400 + 300) / 4
                // = 200.
                sumIY = 0.0;
                for (kk = inPos - 1 ; kk <= inPos + 1 ; kk++)
                {
                    sumI = data[kk, 1] + sumI;
                    sumIY = (double)data[kk, 0] * data[kk, 1] + sumIY;
                }
                mean1 = sumIY / sumI;

                // Baseline plus the first peak: a unit-height Gaussian centred on mean1, added to
                // minIntensity at each sample.
                level = new double[dataCount];
                for (kk = 0 ; kk < dataCount ; kk++)
                {
                    diff = data[kk, 0] - mean1;
                    level[kk] = Math.Exp(diff * diff * -0.5 / expVariance) + minIntensity;
                }

                // The second slit is at least 2 samples past the first and has a neighbour on each
                // side, so the 3-point windows stay inside the array.
                for (outPos = inPos + 2 ; outPos < dataCount - 1 ; outPos++)
                {
                    slitDist = Math.Abs((float)((double)data[inPos, 0] - data[outPos, 0]));
                    // The span is checked against LaneHeight, and pairs more than 50% off are
                    // skipped. Example: LaneHeight 2000 and a span of 2600 give 0.3, which is
                    // kept.
                    heightPctDev = Math.Abs(slitDist - m_Settings.LaneHeight) / m_Settings.LaneHeight;
                    if (heightPctDev > 0.5)
                    {
                        continue;
                    }

                    // intensity weighted center of the 3 pixels around the second slit
                    sumI = 0.0;
                    sumIY = 0.0;
                    for (kk = outPos - 1 ; kk <= outPos + 1 ; kk++)
                    {
                        sumI = data[kk, 1] + sumI;
                        sumIY = (double)data[kk, 0] * data[kk, 1] + sumIY;
                    }
                    // Weighted centre of the second slit, computed the same way as mean1.
                    mean2 = sumIY / sumI;

                    errSum = 0.0;
                    for (kk = 0 ; kk < dataCount ; kk++)
                    {
                        diff = data[kk, 0] - mean2;
                        // Residual against the two-peak model: the second Gaussian plus the
                        // per-sample level of the first.
                        val = data[kk, 1] - (Math.Exp(diff * diff * -0.5 / expVariance) + level[kk]);
                        errSum = val * val + errSum;
                    }
                    // The squared error is divided by the intensity above the minimum rather than
                    // by the number of samples.
                    errPerObs = errSum / sumAboveMin;

                    // Each pair that passes the height filter is logged before the best test, so
                    // its row index equals validCount.
                    calcs[0].Add((double)inPos);
                    calcs[1].Add((double)outPos);
                    calcs[2].Add(mean1);
                    calcs[3].Add(mean2);
                    calcs[4].Add(errPerObs);
                    calcs[5].Add(heightPctDev);
                    // Strict < keeps the earliest pair on ties.
                    if (errPerObs < bestErr)
                    {
                        bestIn = inPos;
                        bestOut = outPos;
                        bestContainer = validCount;
                        bestErr = errPerObs;
                        bestHeightPctDev = heightPctDev;
                    }
                    validCount = validCount + 1;
                }
            }

            // Edges are attached before the count check, so an empty search returns zero edges
            // with Valid false.
            results.EdgeS = new NanoEdge();
            results.EdgeN = new NanoEdge();
            results.Valid = false;
            if (validCount < 1)
            {
                return results;
            }

            // build the return object and return it
            scoreData1 = (NanoEdgeScore)sortedScores[bestIn];
            scoreData2 = (NanoEdgeScore)sortedScores[bestOut];
            // The sample with the smaller Y becomes EdgeS and the other EdgeN. The edges use the
            // sample positions at bestIn and bestOut; the weighted centres mean1 and mean2 appear
            // only in the log.
            if (scoreData1.Y > scoreData2.Y)
            {
                scoreData1 = scoreData2;
            }
            results.EdgeS.X = scoreData1.X;
            results.EdgeS.Y = scoreData1.Y;
            results.EdgeN.X = scoreData2.X;
            results.EdgeN.Y = scoreData2.Y;
            heightPctDevF = (float)bestHeightPctDev;
            results.HeightPctDev = heightPctDevF;
            // Valid needs the height deviation below LaneHeightPctDevCutoff and an intensity range
            // above 50.
            if (heightPctDevF < m_Settings.LaneHeightPctDevCutoff && maxIntensity - minIntensity > 50.0)
            {
                results.Valid = true;
            }

            //
            // log if needed
            //
            if (m_Settings.LogProgress)
            {
                writer = null;
                try
                {
                    // Same CSV layout as the EW log, keyed by Y and written to a separate
                    // _ED_NS_Output file.
                    writer = new StreamWriter(m_Settings.LogPath + @"\" + m_Settings.LogID + "_ED_NS_Output.csv");
                    header = "";
                    for (kk = 0 ; kk < labels.Length ; kk++)
                    {
                        header += string.Format("{0},", labels[kk]);
                    }
                    writer.WriteLine(header);

                    line = "";
                    for (kk = 0 ; kk < calcs.Length ; kk++)
                    {
                        line += string.Format("{0},", (double)calcs[kk][bestContainer]);
                    }
                    writer.WriteLine(line);

                    writer.WriteLine();
                    line = "Y,";
                    for (kk = 0 ; kk < dataCount ; kk++)
                    {
                        line += string.Format("{0},", data[kk, 0]);
                    }
                    writer.WriteLine(line);

                    line = "AvgInt,";
                    for (kk = 0 ; kk < dataCount ; kk++)
                    {
                        line += string.Format("{0},", data[kk, 1]);
                    }
                    writer.WriteLine(line);

                    line = "Outside,";
                    for (kk = 0 ; kk < dataCount ; kk++)
                    {
                        // 1 marks samples outside the winning pair.
                        int outside = (kk < bestIn || kk > bestOut) ? 1 : 0;
                        line += string.Format("{0},", outside);
                    }
                    writer.WriteLine(line);
                    writer.WriteLine();

                    writer.WriteLine(header);
                    for (jj = 0 ; jj < calcs[0].Count ; jj++)
                    {
                        line = "";
                        for (kk = 0 ; kk < calcs.Length ; kk++)
                        {
                            line += string.Format("{0},", (double)calcs[kk][jj]);
                        }
                        writer.WriteLine(line);
                    }
                }
                catch (Exception e)
                {
                    m_Error = NanoFormat.ErrorMessage(System.Reflection.MethodBase.GetCurrentMethod(), e.Message);
                }
                if (writer != null)
                {
                    writer.Close();
                }
            }

            return results;
        }

        //////////////////////////////////////////////////////////////////////////
        // FindFeaturesNS_02
        //
        NanoEdgeAlignment FindFeaturesNS_02(ArrayList scores)
        {
            NanoEdgeAlignment results = null;
            // Finds one glue slit in each half of the Y-sorted scores and checks their separation
            // against twice GlueSlitToLaneCenterNS.
            results = m_Settings.KnownAlignment;
            if (results == null)
            {
                results = new NanoEdgeAlignment();
            }
            results.Valid = false;

            int number_of_frames = scores.Count;
            int minCount = MIN_SPAN_FOR_NS_EW;
            if (m_Settings.GlueSlitSubSegmentImages)
            {
                // Each half must hold enough points for its slit search.
                minCount = m_Settings.GlueSlitSubSegmentCount * MIN_SPAN_FOR_NS_EW;
            }

            // Fewer scores than required sets Error and returns null.
            if (number_of_frames < minCount)
            {
                m_Error = NanoFormat.ErrorMessage(System.Reflection.MethodBase.GetCurrentMethod(),
                    string.Format("Only {0} of {1} required input points decalred", number_of_frames, minCount));
                return null;
            }

            NanoGlueSlitFeature upperSlit;
            NanoGlueSlitFeature lowerSlit;

            // get the sorted score list that we'll work with
            ArrayList sortedScores = SortInputScores(scores, m_Settings.EdgeDirection);

            // Expected slit separation. Example: GlueSlitToLaneCenterNS of 3000 gives 6000.
            double expected = m_Settings.GlueSlitToLaneCenterNS * 2.0;

            if (m_Settings.GlueSlitSubSegmentImages)
            {
                // The first half (smaller Y) gives upperSlit and the second half lowerSlit. If the
                // score count is odd, GetTypedScoreList returns null and neither slit is found.
                upperSlit = FindSingleGlueSlit_v2(sortedScores, true);
                lowerSlit = FindSingleGlueSlit_v2(sortedScores, false);

                // foundCount ends up 0, 1 or 2.
                int foundCount = 0;
                if (upperSlit.m_Found)
                {
                    foundCount = 1;
                }
                if (lowerSlit.m_Found)
                {
                    foundCount = foundCount + 1;
                }

                // only one slit found: place the other one at the expected distance
                if (foundCount == 1)
                {
                    // A missing slit is placed at exactly the expected distance from the found
                    // one, so actual equals expected and HeightPctDev becomes 0. Example: upper at
                    // Y 1000 and expected 6000 put lower at 7000.
                    if (upperSlit.m_Found)
                    {
                        lowerSlit.m_Y = upperSlit.m_Y + expected;
                        lowerSlit.m_Found = true;
                    }
                    else
                    {
                        upperSlit.m_Y = lowerSlit.m_Y - expected;
                        upperSlit.m_Found = true;
                    }
                }
            }
            else
            {
                // Without sub-segments the simpler brightest-window search runs on each half, and
                // no missing slit is filled in.
                upperSlit = FindSingleGlueSlit_v0(sortedScores, true);
                lowerSlit = FindSingleGlueSlit_v0(sortedScores, false);
            }

            //
            // build the return object and return it
            //
            double actual = Math.Abs(upperSlit.m_Y - lowerSlit.m_Y);
            // Relative error of the separation. Example: 5700 measured against 6000 expected gives
            // 0.05.
            double diff = Math.Abs(actual - expected);
            double heightPctErr = diff / expected;

            results.EdgeN = new NanoEdge();
            results.EdgeS = new NanoEdge();
            results.Valid = false;

            // The slit with the smaller Y is swapped into upperSlit so that it becomes EdgeS.
            if (upperSlit.m_Y > lowerSlit.m_Y)
            {
                NanoGlueSlitFeature temp = upperSlit;
                upperSlit = lowerSlit;
                lowerSlit = temp;
            }

            results.EdgeS.X = (float)upperSlit.m_X;
            results.EdgeS.Y = (float)upperSlit.m_Y;
            results.EdgeN.X = (float)lowerSlit.m_X;
            results.EdgeN.Y = (float)lowerSlit.m_Y;
            results.HeightPctDev = (float)heightPctErr;

            // valid if both are found and we're within the cutoff
            if (results.HeightPctDev < m_Settings.LaneWidthPctDevCutoff && upperSlit.m_Found && lowerSlit.m_Found)
            {
                // Valid requires both slits found, counting one filled in above, and an error
                // below LaneWidthPctDevCutoff.
                results.Valid = true;
            }

            return results;
        }

        //////////////////////////////////////////////////////////////////////////
        // FindFeaturesNS_03
        //
        NanoEdgeAlignment FindFeaturesNS_03(ArrayList scores)
        {
            NanoEdgeAlignment results = null;
            // A KnownAlignment is reused and modified in place.
            results = m_Settings.KnownAlignment;
            if (results == null)
            {
                results = new NanoEdgeAlignment();
            }
            results.Valid = false;

            int number_of_frames = scores.Count;
            // Fewer than 6 scores sets Error and returns null.
            if (number_of_frames < MIN_SPAN_FOR_NS_EW)
            {
                m_Error = NanoFormat.ErrorMessage(System.Reflection.MethodBase.GetCurrentMethod(),
                    string.Format("Only {0} of {1} required input points decalred", number_of_frames, MIN_SPAN_FOR_NS_EW));
                return null;
            }

            // get the sorted score list that we'll work with
            ArrayList sortedScores = SortInputScores(scores, m_Settings.EdgeDirection);

            // find the biggest step
            int maxIndex = 0;
            NanoEdgeScore scoreData;
            float stepHeight = 0;
            float bestStepHeight = float.MinValue;
            // Looks for the largest rise over a two-sample span, I[i+1] − I[i−1], for every
            // interior i in Y order. bestStepHeight starts at MinValue, so with 6 or more points
            // some i ≥ 1 is always chosen, and the first maximum wins ties.
            for (int i = 1 ; i < (number_of_frames - 1) ; i++)
            {
                NanoEdgeScore scorePrev = (NanoEdgeScore)sortedScores[i - 1];
                NanoEdgeScore scoreNext = (NanoEdgeScore)sortedScores[i + 1];

                stepHeight = scoreNext.AvgIntensity - scorePrev.AvgIntensity;
                if (stepHeight > bestStepHeight)
                {
                    bestStepHeight = stepHeight;
                    maxIndex = i;
                }
            }

            // The Y of the steepest-rise sample anchors the lower edge, and the second edge is
            // placed a fixed distance below it.
            scoreData = (NanoEdgeScore)sortedScores[maxIndex];
            double lowerY = scoreData.Y;
            double upperY = lowerY - 17000;

            double measuredDiff = Math.Abs(upperY - lowerY);
            double error = Math.Abs(measuredDiff - 17000) / 17000.0;


            // build the return object and return it
            results.EdgeN = new NanoEdge();
            results.EdgeS = new NanoEdge();
            results.Valid = false;

            // ensure that S is closest to the bottom as measured by Y
            if (upperY > lowerY)
            {
                double temp = upperY;
                upperY = lowerY;
                lowerY = temp;
            }

            // Both edges take the X of the step sample; EdgeS gets the smaller Y.
            results.EdgeS.X = scoreData.X;
            results.EdgeS.Y = (float)upperY;
            results.EdgeN.X = scoreData.X;
            results.EdgeN.Y = (float)lowerY;

            float heightPctErr = (float)error;
            results.HeightPctDev = heightPctErr;

            // valid if we're within the cutoff
            if (results.HeightPctDev < m_Settings.LaneWidthPctDevCutoff)
            {
                results.Valid = true;
            }

            return results;
        }

        //////////////////////////////////////////////////////////////////////////
        // FindSingleGlueSlit_v2
        //
        NanoGlueSlitFeature FindSingleGlueSlit_v2(ArrayList sortedScores, bool firstHalf)
        {
            // Returns not-found unless every test passes; only a success sets m_X, m_Y and
            // m_Found.
            NanoGlueSlitFeature result = new NanoGlueSlitFeature();
            result.m_Found = false;

            // Works on one half of the sorted list; an odd count gives null and the slit is not
            // found.
            List<NanoEdgeScore> typedScores = GetTypedScoreList(sortedScores, firstHalf);
            if (typedScores == null)
            {
                return result;
            }

            int i, j;
            float tempForVal;

            // Upper median of the half, used as the reference level for deviations.
            float avgIntensity = GetMedianIntensity(typedScores);
            int outMaxStepPos = 0;
            int number_of_frames = typedScores.Count;
            // Absolute deviation of each sample from the median.
            float[] absIntensity = new float[number_of_frames];
            for (i = 0 ; i < number_of_frames ; i++)
            {
                absIntensity[i] = Math.Abs((float)((double)typedScores[i].AvgIntensity - avgIntensity));
            }

            // apply the sliding window
            float[] forward1DAvgScores = new float[number_of_frames];
            // Each pass sums the 22 deviations at indices i−22 to i−1, divides by 23 and stores
            // the result at i−11. Example: i = 22 sums indices 0–21 into slot 11. Slots 0–10 and
            // the last 11 stay 0. With fewer than 23 samples every slot is 0.
            for (i = 22 ; i < number_of_frames ; i++)
            {
                tempForVal = 0;
                for (j = i - 22 ; j < i ; j++)
                {
                    tempForVal += absIntensity[j];
                }
                forward1DAvgScores[i - 11] = tempForVal / 23f;
            }

            // get the best window average
            float bestAvg = float.MinValue;
            float nextAvg;
            // Arg-max of the window means with the first maximum winning. If all slots are 0,
            // index 0 wins and the check below reports not-found.
            for (i = 0 ; i < number_of_frames ; i++)
            {
                nextAvg = forward1DAvgScores[i];
                if (nextAvg > bestAvg)
                {
                    bestAvg = nextAvg;
                    outMaxStepPos = i;
                }
            }

            // there's a problem...
            if (outMaxStepPos == 0 || outMaxStepPos == (number_of_frames - 1))
            {
                return result;
            }

            // Largest rise I[i] − I[i−1] strictly before the window centre; inMaxStepPos stays 0
            // if the range is empty.
            int searchEnd = outMaxStepPos - 1;
            int inMaxStepPos = 0;
            float bestInMaxStep = float.MinValue;
            float thisValue;
            // find the biggest rising step before it
            for (i = 1 ; i <= searchEnd ; i++)
            {
                thisValue = (float)((double)typedScores[i].AvgIntensity - typedScores[i - 1].AvgIntensity);
                if (thisValue > bestInMaxStep)
                {
                    bestInMaxStep = thisValue;
                    inMaxStepPos = i;
                }
            }

            // find the biggest falling step after it
            int searchStart = outMaxStepPos + 1;
            int inLimit = typedScores.Count - 1;
            int outStepPos = 0;
            float bestOutMaxStep = float.MinValue;
            // Largest fall I[i] − I[i+1] after the centre, up to the second-to-last sample;
            // outStepPos stays 0 if the range is empty.
            for (i = searchStart ; i <= inLimit - 1 ; i++)
            {
                thisValue = (float)((double)typedScores[i].AvgIntensity - typedScores[i + 1].AvgIntensity);
                if (thisValue > bestOutMaxStep)
                {
                    bestOutMaxStep = thisValue;
                    outStepPos = i;
                }
            }

            // determine score
            float bestMaxValue = float.MinValue;
            // Peak intensity between the rise and the fall. If outStepPos is before inMaxStepPos
            // the loop does not run, the value stays MinValue, and the 750 test fails.
            for (j = inMaxStepPos ; j <= outStepPos ; j++)
            {
                NanoEdgeScore scoreFor = typedScores[j];
                if (scoreFor.AvgIntensity > bestMaxValue)
                {
                    bestMaxValue = scoreFor.AvgIntensity;
                }
            }
            double pos1 = typedScores[outStepPos].Y;
            double pos2 = typedScores[inMaxStepPos].Y;
            float testDiffPos = Math.Abs((float)(pos1 - pos2));
            // The rise and fall must be between 150 and 1000 apart in Y.
            if ((testDiffPos > 1000.0) || (testDiffPos < 150.0f))
            {
                return result;
            }

            // The brightest sample between the rise and the fall must reach 750.
            if (bestMaxValue < 750.0f)
            {
                return result;
            }

            // The reported position is the window centre, not the rise or fall position.
            result.m_X = typedScores[outMaxStepPos].X;
            result.m_Y = typedScores[outMaxStepPos].Y;
            result.m_Found = true;
            return result;
        }

        //////////////////////////////////////////////////////////////////////////
        // FindSingleGlueSlit_v1
        //
        NanoGlueSlitFeature FindSingleGlueSlit_v1(ArrayList sortedScores, bool firstHalf)
        {
            // Searches one half for a dark dip with bright shoulders on both sides and reports the
            // dip centre.
            NanoGlueSlitFeature result = new NanoGlueSlitFeature();
            result.m_Found = false;

            List<NanoEdgeScore> typedScores = GetTypedScoreList(sortedScores, firstHalf);
            if (typedScores == null)
            {
                return result;
            }

            int i;
            int outMaxStepPos = 0;
            float bestMaxStep = float.MaxValue;
            float stepHeight;
            // Upper median of the half, used to judge how dark the dip is.
            float avgIntensity = GetMedianIntensity(typedScores);
            int number_of_frames = typedScores.Count;

            // find the darkest 3-point average
            for (i = 1 ; i < (number_of_frames - 1) ; i++)
            {
                // Darkest 3-point mean over interior centres; bestMaxStep starts at MaxValue so
                // the first centre is taken, and strict < keeps the earliest on ties.
                stepHeight = (float)((typedScores[i + 1].AvgIntensity +
                    ((double)typedScores[i].AvgIntensity + typedScores[i - 1].AvgIntensity)) / 3.0);
                if (stepHeight < bestMaxStep)
                {
                    bestMaxStep = stepHeight;
                    outMaxStepPos = i;
                }
            }

            // there's a problem...
            if (outMaxStepPos == 0 || outMaxStepPos == (number_of_frames - 1))
            {
                return result;
            }

            // The dip must be at most half the median. Example: median 1000 and a dip of 450 pass,
            // a dip of 600 fails.
            if (bestMaxStep / (double)avgIntensity > 0.5)
            {
                return result;
            }

            int searchEnd = outMaxStepPos - 1;
            int inMaxStepPos = 0;
            float bestInMaxStep = float.MinValue;
            float thisValue;

            // find the brightest 3-point average before it
            for (i = 1 ; i <= searchEnd - 1 ; i++)
            {
                // Brightest 3-point mean before the dip; centres stop at outMaxStepPos − 2 so the
                // window ends before the dip. inMaxStepPos stays 0 if the range is empty.
                thisValue = (float)((typedScores[i + 1].AvgIntensity +
                    ((double)typedScores[i].AvgIntensity + typedScores[i - 1].AvgIntensity)) / 3.0);
                if (thisValue > bestInMaxStep)
                {
                    bestInMaxStep = thisValue;
                    inMaxStepPos = i;
                }
            }

            // find the brightest 3-point average after it
            int inLimit = typedScores.Count - 1;
            int searchStart = outMaxStepPos + 1;
            int outMaxStepPos2 = 0;
            float bestOutMaxStep = float.MinValue;
            float runningAverage;

            // Brightest 3-point mean after the dip, with centres from outMaxStepPos + 2 to the
            // second-to-last sample; outMaxStepPos2 stays 0 if the range is empty.
            for (i = searchStart + 1 ; i <= inLimit - 1 ; i++)
            {
                runningAverage = (float)((typedScores[i + 1].AvgIntensity +
                    ((double)typedScores[i].AvgIntensity + typedScores[i - 1].AvgIntensity)) / 3.0);
                if (runningAverage > bestOutMaxStep)
                {
                    bestOutMaxStep = runningAverage;
                    outMaxStepPos2 = i;
                }
            }

            // determine score
            double pos1 = typedScores[outMaxStepPos2].Y;
            // The two bright shoulders must be between 150 and 1000 apart in Y.
            float testDiffPos = Math.Abs((float)(pos1 - typedScores[inMaxStepPos].Y));
            if ((testDiffPos > 1000.0) || (testDiffPos < 150.0f))
            {
                return result;
            }

            // The single samples at both shoulder centres, not their 3-point means, must each
            // reach 750.
            if ((typedScores[inMaxStepPos].AvgIntensity < 750.0f) || (typedScores[outMaxStepPos2].AvgIntensity < 750.0f))
            {
                return result;
            }

            // The reported position is the dip centre.
            result.m_X = typedScores[outMaxStepPos].X;
            result.m_Y = typedScores[outMaxStepPos].Y;
            result.m_Found = true;
            return result;
        }

        //////////////////////////////////////////////////////////////////////////
        // FindSingleGlueSlit_v0
        //
        NanoGlueSlitFeature FindSingleGlueSlit_v0(ArrayList sortedScores, bool firstHalf)
        {
            int i;
            NanoGlueSlitFeature result = new NanoGlueSlitFeature();
            result.m_Found = false;

            // Brightest 3-point mean in one half. An odd count, via the null list, or fewer than 3
            // samples gives not-found.
            List<NanoEdgeScore> typedScores = GetTypedScoreList(sortedScores, firstHalf);
            if (typedScores == null)
            {
                return result;
            }

            int maxIndex = 0;
            float bestMaxStep = float.MinValue;
            int number_of_frames = typedScores.Count;
            float stepHeight;
            // Strict > keeps the first of equal maxima. Centres run from 1 to N−2, so a found
            // index is always interior.
            for (i = 1 ; i < (number_of_frames - 1) ; i ++)
            {
                NanoEdgeScore forward = typedScores[i + 1];
                NanoEdgeScore current = typedScores[i];
                NanoEdgeScore prev = typedScores[i - 1];

                stepHeight = (float)((forward.AvgIntensity + ((double)current.AvgIntensity + prev.AvgIntensity)) / 3.0);
                if (stepHeight > bestMaxStep)
                {
                    bestMaxStep = stepHeight;
                    maxIndex = i;
                }
            }

            // maxIndex stays 0 only when the loop never improves on MinValue, for example with
            // fewer than 3 samples.
            if (maxIndex == 0 || maxIndex == (number_of_frames - 1))
            {
                return result;
            }

            // The brightest window's centre sample gives the slit position.
            result.m_X = typedScores[maxIndex].X;
            result.m_Y = typedScores[maxIndex].Y;
            result.m_Found = true;
            return result;
        }

        //////////////////////////////////////////////////////////////////////////
        // GetTypedScoreList
        //
        // firstHalf: true - from [0] to [N / 2 - 1] inclusive; false: [N / 2] to [N - 1]
        //
        List<NanoEdgeScore> GetTypedScoreList(ArrayList sortedScores, bool firstHalf)
        {
            List<NanoEdgeScore> typed = new List<NanoEdgeScore>();

            int count = sortedScores.Count;
            // An odd count returns null, which every glue-slit search treats as not-found.
            if ((count % 2) == 1)
            {
                return null;
            }

            int start = 0;
            // Example: 24 scores give indices 0–11 for the first half and 12–23 for the second.
            int total = count / 2;      // /2 because we're segmenting this by glue slit
            int limit = total - 1;
            if (!firstHalf)
            {
                start = total;
                limit = count - 1;
            }

            // Order is kept, so each half stays sorted by the same key as the input.
            for (int i = start ; i <= limit ; i++)
            {
                typed.Add((NanoEdgeScore)sortedScores[i]);
            }

            return typed;
        }

        //////////////////////////////////////////////////////////////////////////
        // GetMedianIntensity
        //
        float GetMedianIntensity(List<NanoEdgeScore> scores)
        {
            int i;

            // The list must not be empty, or indexing the empty array throws.
            int count = scores.Count;
            float[] allInts = new float[count];
            for (i = 0 ; i < count ; i++)
            {
                allInts[i] = scores[i].AvgIntensity;
            }

            // this sorts the values in ascending order
            System.Array.Sort(allInts);

            // For an even count this takes the upper of the two middle values. Example: 1, 2, 3, 4
            // gives index 2, which holds 3.
            float value = allInts[count / 2];

            return value;
        }

        //////////////////////////////////////////////////////////////////////////
        // GetFakeAlignmentNS
        //
        NanoEdgeAlignment GetFakeAlignmentNS()
        {
            NanoEdgeAlignment results = null;
            // A KnownAlignment in settings has its N and S edges replaced by zero edges, with
            // Valid false and HeightPctDev 0.
            results = m_Settings.KnownAlignment;
            if (results == null)
            {
                results = new NanoEdgeAlignment();
            }
            results.Valid = false;

            results.EdgeS = new NanoEdge();
            results.EdgeN = new NanoEdge();
            results.Valid = false;
            results.EdgeS.X = 0.0f;
            results.EdgeS.Y = 0.0f;
            results.EdgeN.X = 0.0f;
            results.EdgeN.Y = 0.0f;
            results.HeightPctDev = 0.0f;

            return results;
        }

        //////////////////////////////////////////////////////////////////////////
        // GetAvgIntensity
        //
        unsafe float GetAvgIntensity(NanoImage image)
        {
            int ii;
            int jj;
            ushort *pix;
            float avg = 0.0f;
            float total = 0.0f;
            int height = image.Height;
            int width = image.Width;

            // Reads Height × Width contiguous 16-bit pixels, the same layout ScoreImage assumes.
            pix = (ushort*)image.ImageDataPtr;
            for (jj = height ; jj > 0 ; jj--)
            {
                for (ii = width ; ii > 0 ; ii--)
                {
                    // Incremental mean avg += (val − avg)/n, which keeps the value in pixel range
                    // instead of building a large sum. Example: 10, 20, 30 give 10, 15, 20.
                    float val = *pix++;
                    total = total + 1.0f;
                    // running mean
                    avg = (float)(((double)val - avg) / total + avg);
                }
            }

            return avg;
        }

        //////////////////////////////////////////////////////////////////////////
        // SortInputScores
        //
        ArrayList SortInputScores(ArrayList scores, NanoEdgeDirection edgeDir)
        {
            int i;
            int count = scores.Count;
            // Keys are X for EW and Y for any other direction.
            float[] keys = new float[count];
            NanoEdgeScore[] sorted = new NanoEdgeScore[count];

            for (i = 0 ; i < count ; i++)
            {
                sorted[i] = (NanoEdgeScore)scores[i];
                if (edgeDir == NanoEdgeDirection.EW)
                {
                    keys[i] = sorted[i].X;
                }
                else
                {
                    keys[i] = sorted[i].Y;
                }
            }

            // Sorts the score array by the parallel key array, ascending. Array.Sort is not
            // stable, so the order of scores with equal coordinates is not defined.
            System.Array.Sort<float, NanoEdgeScore>(keys, sorted);
            // Returns a new list; the caller's list keeps its original order.
            return new ArrayList(sorted);
        }

    } // class NanoEdgeDetector

} // namespace TalviTo.NanoScout.NanoAlgorithms
