/*
 * Defines device identifiers with fixed integer values 0 to 7. The uppercase members after them
 * are aliases with the same values, not extra devices.
 */
using log4net;
using TalviTo.AnalyzerLib;
using TalviTo.MicroFluidicsLib;
using TalviTo.Utility;
using nCounterHW.Shared.Types;
using SystemInterfaceBoardDriver;

namespace TalviTo.SystemLib {
    public enum CopleyDevice {
        StageX = 0,
        StageY = 1,
        Magnet1 = 2,
        Magnet2 = 3,
        BufferPump = 4,
        Immobilize = 5,
        FilterWheel = 6,
        /// <summary>
        /// Because the aliases share values with these members, ToString or Enum.GetName on a value
        /// may return either spelling, so comparing names as strings is unreliable.
        /// </summary>
        Dichroic = 7,
        // names the API test harness (016) uses
        STAGEX = StageX, STAGEY = StageY, MAGNET1 = Magnet1, MAGNET2 = Magnet2, PUMPBUFFER = BufferPump, PUMPIMMOBILIZE = Immobilize
    }
}
