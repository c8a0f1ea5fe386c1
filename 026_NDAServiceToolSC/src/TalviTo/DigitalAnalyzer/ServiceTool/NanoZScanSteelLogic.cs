/*
 * Runs the steel-tool z-scan. DoZScanSteel stores the workflow and its steel options and applies
 * the workflow. CollectData then scans one channel at the options' start position, scoring each
 * plane with a flatness scorer. It picks the Z whose four corner focus scores sum highest and
 * posts that Z along with the card Z, which is that Z plus ZOffsetToCard. Scanner failures carry
 * the scanner's error text, any exception is logged and reported as Exception, and the log is
 * closed on every path.
 */
using System;
using System.Collections.Generic;
using TalviTo.AnalyzerLib;
using TalviTo.DigitalAnalyzer.SC2;
using TalviTo.DigitalAnalyzer.ServiceTool.Constants;
using TalviTo.IO;
using TalviTo.IO.Constants;
using TalviTo.NanoScout.NanoAlgorithms;

namespace TalviTo.DigitalAnalyzer.ServiceTool
{
    public class NanoZScanSteelLogic: NanoWorkflowLogicBase
    {
        NanoWorkflow m_Workflow;
        NanoZScanOptionsSteel m_Options;
        public NanoZScanSteelLogic(NanoWorkflowHelper helper) :
            base(helper)
        {
            m_Type = NanoWorkflowType.ZScanSteel;
        }

        /// <summary>
        /// Sums the four corner scores of each plane and returns the Z of the plane with the
        /// largest sum. For example, sums of 1.4, 6.2, 6.2 and 0.9 pick index 1, and the Z of that
        /// plane is returned.
        /// </summary>
        double ComputeCornerPeaks(List<NanoImageResults> ZScanResults)
        {
            int zCount = ZScanResults.Count;
            double[] scores = new double[zCount];
            double[] heights = new double[zCount];
            for (int idx = 0; idx < zCount; ++idx)
            {
                double score = 0;
                for (int corner = 0; corner < 4; ++corner)
                {
                    NanoImageResults result = ZScanResults[idx];
                    heights[idx] = result.ZPosition;
                    score += result.FocusScoreCorners[corner];
                }
                scores[idx] = score;
            }
            int maxIndex = 0;
            // Starting at MinValue lets any finite sum win, and the strict comparison keeps the
            // first of several equal maxima. NaN sums never win; if no sum wins, index 0 is used.
            double maxScore = double.MinValue;
            for (int idx = 0; idx < zCount; ++idx)
            {
                if (scores[idx] > maxScore)
                {
                    maxIndex = idx;
                    maxScore = scores[idx];
                }
            }
            return heights[maxIndex];
        }

        NanoReturnState CollectData()
        {
            // Each plane is scored with a quadrant size of 256. The log header written below names
            // the columns: plane, Z, average intensity and the four corners.
            NanoFlatnessScorer flatScorer = new NanoFlatnessScorer();
            flatScorer.QuadrantSize = NanoDFTSize.Size256;
            NanoZScannerSingle zScanner = new NanoZScannerSingle(m_Workflow, m_Helper);
            zScanner.SetupFolders();
            zScanner.CreateLogFile("1Channel");
            zScanner.LogFile.Append("Plane,ZPos,AvgInt,NW,NE,SE,SW,");
            zScanner.Scorer = flatScorer;
            // The scan starts from a coordinate constructed from the options' InitialPosition.
            NanoCoordinate coordinate = new NanoCoordinate(m_Options.InitialPosition);
            m_WorkflowStatus.Value = String.Format("Measuring Z profile at position {0}",
                NanoWorkflowHelper.ToCoordStr(coordinate));
            Post(m_WorkflowStatus.Value);
            // On any status other than Success, the scanner's error text goes into m_Error and
            // that same status is returned, so a Cancel or Failure passes through unchanged.
            NanoReturnState status = zScanner.Scan(m_Options, coordinate);
            if (status != NanoReturnState.Success)
            {
                m_Error = zScanner.Error;
                return status;
            }
            Post("Computing Z best...");
            double zBest = 0;
            if (!ComputeZSteel(zScanner.ChannelResults,out zBest))
                return NanoReturnState.Failure;
            Post(string.Format("Observed Z position of Steel tool: {0:0.00} um", zBest));
            // For example, a zBest of 80.00 plus an offset of 42.50 gives 122.50. The value is
            // only posted, not stored or returned.
            double cardFocusHeight = zBest + m_Options.ZOffsetToCard;
            Post(String.Format("Expected Z position of card: {0:0.00} um", cardFocusHeight));
            return NanoReturnState.Success;
        }
        bool ComputeZSteel(List<NanoImageResults> ZScanResults, out double zBest)
        {
            zBest = 0;
            int minZCount = GetMinZCount();
            // Requiring at least one slice guarantees that the height lookup in ComputeCornerPeaks
            // has an element to return.
            if (ZScanResults.Count < minZCount)
            {
                m_Error = String.Format("At least {0} input Z slices required", minZCount);
                return false;
            }
            zBest = ComputeCornerPeaks(ZScanResults);
            if (double.IsNaN(zBest))
                return false;
            return true;
        }
        int GetMinZCount()
        {
            // One slice is the minimum the scan must produce.
            return 1;
        }
        public NanoReturnState DoZScanSteel(NanoWorkflow options)
        {
            try
            {
                // Both fields must be set before CollectData, which reads them.
                m_Workflow = options;
                m_Options = options.ZScanOptionsSteel;
                Apply(options);
                NanoReturnState status = CollectData();
                if (status != NanoReturnState.Success)
                    return status;
                return NanoReturnState.Success;
            }
            catch (Exception ex)
            {
                // The exception is logged against the workflow's status, and the run reports
                // Exception.
                LogDoException(ex, options.Status);
                return NanoReturnState.Exception;
            }
            finally
            {
                // Runs after success, failure and exception alike.
                CloseLog();
            }
        }
    }
}
