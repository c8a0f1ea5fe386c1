using System.Collections.Generic;
using TalviTo.DeviceInterfaces;

namespace TalviTo.MicroFluidicsLib {
    public partial class BinaryValve {
        // IBinaryValve: the number of valves now active, read from the manifolds as the other GetStatus does.
        public DEVICE_RESULT GetStatus(out int CurrentStates) {
            int[] activeValves, inactiveValves;
            DEVICE_RESULT result = GetStatus(out activeValves, out inactiveValves);
            // A failed read leaves activeValves null, so the count is 0 and the result carries the
            // failure.
            CurrentStates = activeValves == null ? 0 : activeValves.Length;
            return result;
        }
    }
}
