/*
 * Holds an on/off map per device and turns it into either a bitfield built from PowerMasks or a
 * short text summary. GetEncodedState ORs the mask of each device marked true, so devices marked
 * false or absent leave their bits clear.
 */
using SystemInterfaceBoardDriver.Concurrency;
using SystemInterfaceBoardDriver.Tasks;
using System.Collections.Generic;

namespace SystemInterfaceBoardDriver.Response
{
    public class GetPowerResponse : AsyncResponse
    {
        public Dictionary<DEVICES, bool> Enabled { get; set; }

        public int GetEncodedState()
        {
            var encodedValue = 0;

            // Example: BARCODE_2 true and CAMERA true give 2 | 8 = 10. A true entry for a device
            // that has no case in PowerMasks.GetMask, such as ALL_SYSTEM_DEVICES, makes that call
            // throw.
            foreach (var pair in Enabled)
            {
                if (pair.Value)
                {
                    var mask = PowerMasks.GetMask(pair.Key);
                    encodedValue |= mask;
                }
            }

            return encodedValue;
        }

        private static string GetShortName(DEVICES device)
        {
            switch (device)
            {
                case DEVICES.BARCODE_1: return "BC1";
                case DEVICES.BARCODE_2: return "BC2";
                case DEVICES.NPOINT_CONTROLLER:return "Z";
                case DEVICES.CAMERA: return "CAM";
                case DEVICES.ILLUMINATION: return "LE";
                case DEVICES.MOTION_HEATER: return "HMX";
                case DEVICES.PUMP_MANIFOLD: return "PM";
                case DEVICES.LOGO: return "LG";
                case DEVICES.ALL_SYSTEM_DEVICES: return "All";
                default: return @"NA";
            }
        }
        public override string GetDataOverview()
        {
            // A null or empty map yields this fixed text rather than an empty string.
            if ((Enabled == null) || (Enabled.Count == 0))
            {
                return @"All=Unknown";
            }
            string outputString = string.Empty;
            foreach (KeyValuePair<DEVICES, bool> pair in Enabled)
            {
                // Each appended piece is non-empty, so an empty output means this is the first
                // entry. Pairs come out in dictionary order, for example "BC1=On, CAM=Off".
                var separator = (string.IsNullOrEmpty(outputString)) ? string.Empty : @", ";
                var state = pair.Value ? @"On" : @"Off";
                var device = pair.Key;
                outputString += string.Format("{0}{1}={2}", separator, GetShortName(device), state);
            }

            return outputString;
        }
    }
}
