/*
 * Delegates for cartridge and lane completion events, plus an enum of pipeline steps in which
 * NanoFailed is -1.
 */
using TalviTo.IO;
using TalviTo.NanoCore;

namespace TalviTo.nCounter.Pipeline
{
    public delegate void NanoCartridgeProcessedEventHandler(object sender, NanoCartridgeProcessedEventArgs args);
    public delegate void NanoLaneProcessedEventHandler(object sender, NanoLaneProcessedEventArgs args);

    public enum NanoProcessStep
    {
        NanoFailed = -1, NanoFovProcess, NanoEndLane, NanoEndCartridge, NanoStartLane
    }
}
