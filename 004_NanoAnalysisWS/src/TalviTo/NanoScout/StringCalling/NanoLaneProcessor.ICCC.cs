using System;
using System.Collections;
using TalviTo.IO;
using TalviTo.IO.Constants;
using TalviTo.IO.ConfigIP;

namespace TalviTo.NanoScout.StringCalling
{
    // Inverse code count correction (ICCC) of a lane, built on the helpers of NanoLaneProcessor.
    public partial class NanoLaneProcessor
    {
        // code class whose high counts give the inverse (scanned backwards) rate
        private const string ICCCControlClass = "Positive";

        /// <summary>
        /// The return state is: InvliadInput for null arguments; Undefined, with the lane
        /// untouched, when the mode is Off or no Positive class, codes or pairs are found;
        /// DataOutOfBounds when no pair has enough forward counts; and Success once the inverse
        /// counts are removed.
        /// </summary>
        public ICCCReturnState ApplyICCC(NanoLane lane, ICCCKey settings)
        {
            m_ICCCSettings = settings;
            m_ICCCReturnState = ICCCReturnState.Undefined;
            if (lane == null || settings == null)
            {
                m_Error = "lane and ICCC settings cannot be null";
                return m_ICCCReturnState = ICCCReturnState.InvliadInput;
            }
            if (settings.CorrectionMode == InvCorrectionMode.Off)
                return m_ICCCReturnState;

            double rate = settings.FlatInverseRate;
            if (settings.CorrectionMode == InvCorrectionMode.DynamicPerLane)
            {
                int key = FindCodeClassKey(lane.CodeClassList, ICCCControlClass);
                if (key < 0) return m_ICCCReturnState;
                ArrayList fwd = FindCodesByKey(lane.CodeList, key);
                if (fwd == null) return m_ICCCReturnState;
                ArrayList pairs = FindInvCodePairs(lane.CodeList, fwd);
                if (pairs == null) return m_ICCCReturnState;
                SortInvCodePairs(pairs);

                // Only the first DynamicHighSpikeCount pairs in sorted order are considered. Pairs
                // skipped below still use up a place in n.
                int n = Math.Min(settings.DynamicHighSpikeCount, pairs.Count);
                double sumRate = 0, sumFwd = 0, sumRev = 0;
                int used = 0;
                for (int i = 0; i < n; i++)
                {
                    InvCodePair pair = (InvCodePair)pairs[i];
                    if (pair.Fwd.ValidCount < m_MinFwdCnt) continue;
                    sumRate += (double)pair.Rev.ValidCount / pair.Fwd.ValidCount;
                    sumFwd += pair.Fwd.ValidCount;
                    sumRev += pair.Rev.ValidCount;
                    used++;
                }
                if (used == 0)
                {
                    m_Error = string.Format("No {0} code with at least {1} counts to estimate the inverse rate", ICCCControlClass, m_MinFwdCnt);
                    return m_ICCCReturnState = ICCCReturnState.DataOutOfBounds;
                }
                // Example with pairs (fwd 1000, rev 10) and (fwd 100, rev 5). WeightedAverage
                // gives 15/1100 ≈ 0.0136. The plain mean gives (0.01 + 0.05)/2 = 0.03, so small
                // pairs weigh as much as large ones.
                rate = settings.DynamicSpikeMathMode == InvEstMathMode.WeightedAverage ? sumRev / sumFwd : sumRate / used;
            }
            // InverseRateObs keeps the rate before the cap; InverseRateApplied holds the rate
            // actually removed.
            lane.LaneMetrics.InverseRateObs = rate;
            if (settings.LimitInverseRate && rate > settings.InverseRateMax)
                rate = settings.InverseRateMax;

            RemoveInverseCounts(lane.CodeList, rate);
            lane.LaneMetrics.InverseRateApplied = rate;
            return m_ICCCReturnState = ICCCReturnState.Success;
        }
    }
}
