/*
 * Collects one acquisition's per-channel results in a list that starts empty.
 */
using System.Collections.Generic;

namespace TalviTo.AnalyzerLib
{
    public class AcquireResults
    {
        public List<ChannelResults> channelResultsList = new List<ChannelResults>();
    }
}
