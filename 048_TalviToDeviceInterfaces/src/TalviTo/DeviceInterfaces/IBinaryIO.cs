/*
 * Declares a binary I/O device: Output writes per-line states on a port from an int-to-bool map,
 * and Input reads the listed lines into one.
 */
using System.Collections.Generic;

namespace TalviTo.DeviceInterfaces
{
    public interface IBinaryIO
    {
        /// <summary>
        /// The Base Interface for Devices
        /// </summary>
        DeviceBase baseObj { get; }

        int NUM_PORTS { get; }
        DEVICE_RESULT Output(int Port, Dictionary<int, bool> OutputDesired);
        DEVICE_RESULT Input(int Device, int Port, List<int> Lines, out Dictionary<int, bool> LineStates);
    }
}
