/*
 * Holds a readiness bitfield and answers, for each SystemReadinessPortion, whether all of that
 * portion's bits are set. GetDataOverview walks every enum value and joins each short name with R
 * or NR.
 */
using SystemInterfaceBoardDriver.Concurrency;
using System;

namespace SystemInterfaceBoardDriver.Response
{
    public class SystemReadinessResponse : AsyncResponse
    {
        public SystemReadinessResponse()
        {
            SystemReadinessStatus = 0;
            Errors = null;
        }

        /// <summary>
        /// Outside code can set this value but can read it only through IsSystemReady. The
        /// constructor starts it at 0, so no bits count as set until a caller assigns it.
        /// </summary>
        public int SystemReadinessStatus { private get; set; }

        public bool IsSystemReady(SystemReadinessPortion portion)
        {
            // Every bit of the portion must be set. With a portion worth 6 and a status of 4, 4 &
            // 6 = 4, which is not 6, so the answer is false.
            return (Convert.ToInt32(portion) & SystemReadinessStatus) == Convert.ToInt32(portion);
        }

        private static string GetShortName(SystemReadinessPortion portion)
        {
            switch (portion)
            {
                case SystemReadinessPortion.BarcodeReader1: return "BC1";
                case SystemReadinessPortion.BarcodeReader2: return "BC2";
                case SystemReadinessPortion.nPointController: return "Z";
                case SystemReadinessPortion.Camera: return "CAM";
                case SystemReadinessPortion.IlluminationPCBA: return "LE";
                case SystemReadinessPortion.YMotionHMXCard: return "HMX";
                case SystemReadinessPortion.PumpManifoldPCBA: return "PM";
                case SystemReadinessPortion.All: return "All";
                default: return @"NA";
            }
        }
        public override string GetDataOverview()
        {
            string outputString = string.Empty;

            // Enum.GetValues returns the members in ascending value order and includes All, which
            // reads R only when every bit of its value is set.
            foreach (SystemReadinessPortion portion in Enum.GetValues(typeof(SystemReadinessPortion)))
            {
                var separator = (string.IsNullOrEmpty(outputString)) ? string.Empty : @", ";
                var state = IsSystemReady(portion) ? @"R" : @"NR";
                outputString += string.Format("{0}{1}={2}",
                                              separator,
                                              GetShortName(portion),
                                              state);
            }
            return outputString;
        }
    }
}
