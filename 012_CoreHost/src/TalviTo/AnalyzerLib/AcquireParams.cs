/*
 * Carries per-channel acquisition settings as a list of ChannelParams, and can be copied channel
 * by channel.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace TalviTo.AnalyzerLib
{
    public class AcquireParams: ICloneable
    {
        public List<ChannelParams> channelParams { get; set; }

        public AcquireParams()
        {
            this.channelParams = new List<ChannelParams>();
        }

        public AcquireParams(AcquireParams info)
        {
            // Clones each entry, so the copy shares no ChannelParams objects with the source; a
            // null list makes Select throw.
            this.channelParams = info.channelParams.Select(channelParameters => (ChannelParams)channelParameters.Clone()).ToList();
        }

        public object Clone()
        {
            return new AcquireParams(this);
        }
    }
}
