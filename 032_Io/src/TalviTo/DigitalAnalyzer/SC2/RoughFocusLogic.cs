/*
 * Inspects a rough-focus z stack for a second surface beyond the best-scoring slice and, when one
 * passes every test, moves the focus result onto it. CheckForOtherSurface copies each record's z
 * and score into parallel arrays, rejects stacks whose ends run downward or whose best peak sits
 * too close to the far end, then takes the highest score past a configured offset as the second
 * peak. It builds background statistics from the far slices and checks the second peak's strength,
 * a neighbour's strength and its distance from the first peak before accepting it.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using TalviTo.AnalyzerLib;
using TalviTo.IO;
using TalviTo.Utilities;

namespace TalviTo.DigitalAnalyzer.SC2
{
    public class RoughFocusLogic
    {
        #region Nested Types
        public enum OutcomeType
        {
            Unknown,
            InvalidSortOrder,
            Peak1TooFarRight,
            Peak2TooFaint,
            Peak2BadDistance,
            Peak2NowBest,
        }

        /// <summary>
        /// Every field starts as NaN so that values not reached before an early return show as NaN
        /// in the log line.
        /// </summary>
        public class Metrics
        {
            public double Peak1Z;
            public double Peak2Z;
            public double Peak1Score;
            public double Peak2Score;
            public double BkgAvg;
            public double BkgStd;
            public OutcomeType Outcome;

            public Metrics()
            {
                this.Peak1Z = double.NaN;
                this.Peak2Z = double.NaN;
                this.Peak1Score = double.NaN;
                this.Peak2Score = double.NaN;
                this.BkgAvg = double.NaN;
                this.BkgStd = double.NaN;
                Outcome = OutcomeType.Unknown;
            }

            public string GetLogLine()
            {
                return String.Format(
                    "P1z={0:0.0}, P2z={1:0.0}, P1s={2:0.00}, P2s={3:0.00}, BkgAvg={4:0.00}, BkgStd={5:0.00}, Outcome={6}",
                    this.Peak1Z, this.Peak2Z, this.Peak1Score, this.Peak2Score, this.BkgAvg, this.BkgStd, this.Outcome);
            }
        }
        #endregion
        // --------------------
        #region Constructor
        public RoughFocusLogic( NanoScannerConfig config )
        {
            this.m_Config = config;
            this.m_Messages = new List<string>(); 
        }
        #endregion
        // ---------------
        #region Public Methods

        public Metrics CheckForOtherSurface(NanoFocusArgs args)
        {
            ArrayList records = args.FocusRecords;

            Metrics metrics = new Metrics();

            // Collect the correlated arrays
            double[] zPosns = new double[records.Count];
            double[] zScores = new double[records.Count];
            // Slices take z and score from their AF results, while other records supply their own
            // Z and Score; index i matches in both arrays.
            for (int i = 0; i < records.Count; i++)
            {
                NanoFocusRecord record = records[i] as NanoFocusRecord;
                if (record is NanoFocusSlice)
                {
                    NanoFocusSlice slice = record as NanoFocusSlice;
                    AFSliceResults results = slice.Results;
                    zPosns[i] = results.z;
                    zScores[i] = results.score;
                }
                else
                {
                    zPosns[i] = record.Z;
                    zScores[i] = record.Score;
                }
            }

            // Check for invalid condition before work starts
            bool bIsSorted = true;

            // Only the first and last z are compared, so order in between is not checked; an empty
            // record list makes this index throw.
            double zFirst = zPosns[0];
            double zLast = zPosns[zPosns.Length - 1];

            if (zFirst > zLast)
            {
                bIsSorted = false;
            }

            if (!bIsSorted)
            {
                metrics.Outcome = OutcomeType.InvalidSortOrder;
                return metrics;
            }

            //
            // Get best peak
            //
            int iPeak1 = args.FocusRecordBestIndex;
            // The best index comes from the caller and must lie within the record list.
            double zPeak1 = zPosns[iPeak1];

            metrics.Peak1Z = zPeak1; 
            metrics.Peak1Score = zScores[iPeak1];

            // Too little travel above the best peak leaves no room for another surface. Example:
            // zLast=100, zPeak1=95, NoSearchBuffer=10 gives 5 < 10, so Peak1TooFarRight.
            if (zLast - zPeak1 < m_Config.RoughFocusLogic.NoSearchBuffer)
            {
                metrics.Outcome = OutcomeType.Peak1TooFarRight;
                return metrics;
            }

            //
            // Now find the other surface
            //

            int iPeak2 = -1;
            // Starts at negative infinity so that the first slice past the offset always becomes
            // the candidate; on ties the earlier slice is kept because the test is strictly
            // greater.
            double scorePeak2 = double.NegativeInfinity;
            //
            // Find the peak score AFTER the search region.
            //
            for (int i = iPeak1 + 1; i < zPosns.Length; i++)
            {
                double offset = zPosns[i];
                offset -= zPeak1;
                // Slices within StartSearchOffset of peak 1 still show its surface and are left
                // out of the search.
                if (offset > m_Config.RoughFocusLogic.StartSearchOffset)
                {
                    {
                        if (zScores[i] > scorePeak2)
                        {
                            iPeak2 = i;
                            scorePeak2 = zScores[i];
                        }
                    }
                }
                else
                {
                    // raw images painting the front surface
                }
            }
            double zPeak2 = zPosns[iPeak2]; 
            metrics.Peak2Z = zPeak2; 
            metrics.Peak2Score = scorePeak2;

            //
            // Find the background stats
            //
            IncStat stat = new IncStat();
            // Which one should we use: wing1 or wing2?
            // WING1 - just the offset from peak 1
            int Wing1or2 = 2;
            if (Wing1or2 == 1)
            {
                // Search region option
                for (int i = iPeak1 + 1; i < zPosns.Length; i++)
                {
                    double offset = zPosns[i] - zPeak1; 
                    if (offset > m_Config.RoughFocusLogic.StartSearchOffset)
                    {
                        if (i != iPeak2 - 1 && i != iPeak2 + 1)
                        {
                            stat.Include(zScores[i]);
                        }
                    }
                    else
                    {
                        // Don't include, these were too close to be defined as background
                    }
                }
            }
            else
            {
                // WING2 - offset from peak1 and peak2
                double gapFromPeak = 1.5; 
                // Background uses slices past the search offset whose z is more than 1.5 from peak
                // 2, so peak 2 and its close slices are excluded. Example: peak 2 at z=40 drops
                // slices at 39 and 41 but keeps 38.
                for (int i = iPeak1 + 1; i < zPosns.Length; i++)
                {
                    double offset = zPosns[i] - zPeak1; 
                    if (offset > m_Config.RoughFocusLogic.StartSearchOffset)
                    {
                        double gapZ = Math.Abs(zPosns[i] - zPeak2); 
                        if (gapZ > gapFromPeak)
                        {
                            stat.Include(zScores[i]);
                        }
                        else
                        {
                            // Don't include, these were too close to be defined as background
                        }
                    }
                    else
                    {
                        // Don't include, these were too close to be defined as background
                    }
                }
            }
            metrics.BkgAvg = stat.ToAvg(); 
            metrics.BkgStd = stat.ToStd();

            // Ensure peak is not too faint surrounded by all the noise (an outlier must participate in N standard deviations from background)
            double bkgThld = stat.ToAvg() + (m_Config.RoughFocusLogic.NStdDev * stat.ToStd()); 
            // The peak must clear mean plus NStdDev standard deviations. Example: BkgAvg 0.20,
            // BkgStd 0.05, NStdDev 3 gives a threshold of 0.35, so a score of 0.30 is too faint.
            if (scorePeak2 < bkgThld)
            {
                metrics.Outcome = OutcomeType.Peak2TooFaint;
                return metrics;
            }

            // Add a second check of the other peak to the output
            // If the peak had a neighbor that was in the noise then it's an outlier
            bool includeNeighbor = true; 
            // A real surface spans more than one slice, so at least one adjacent slice must also
            // reach the threshold; an isolated spike counts as too faint. Each neighbour is
            // checked only when it exists, so peaks at either end of the stack test just one side.
            if (includeNeighbor)
            {
                int neighbors = 0; 
                if (iPeak2 > 0)
                {
                    if (zScores[iPeak2 - 1] >= bkgThld)
                    {
                        neighbors += 1;
                    }
                }
                if (iPeak2 < (zScores.Length - 1))
                {
                    if (zScores[iPeak2 + 1] >= bkgThld)
                    {
                        neighbors += 1;
                    }
                }
                if (neighbors < 1)
                {
                    metrics.Outcome = OutcomeType.Peak2TooFaint;
                    return metrics;
                }
            }

            // Ensure peak2 is at expected distance from peak one.
            double dz = zPeak2 - zPeak1; 
            // The gap must match the glue height within tolerance, bounds included. Example:
            // GlueHeight 50 and tolerance 5 accept dz from 45 to 55.
            if (dz < (m_Config.Lane.GlueHeight - m_Config.RoughFocusLogic.GlueHeightTolerance)
                || dz > (m_Config.Lane.GlueHeight + m_Config.RoughFocusLogic.GlueHeightTolerance))
            {
                metrics.Outcome = OutcomeType.Peak2BadDistance; 
                return metrics; 
            }

            // Use second peak
            metrics.Outcome = OutcomeType.Peak2NowBest;
            // Only this outcome writes back to args, changing the best index and focus z the
            // caller sees; every earlier return leaves args as they came in.
            args.FocusRecordBestIndex = iPeak2;
            args.ZFocusPos = zPeak2;

            return metrics; 
        }
        #endregion

        #region Private Methods
        #endregion
        // ----------------

        #region Private Types
        private NanoScannerConfig m_Config;
        private List<string> m_Messages; 
        #endregion
    }
}
