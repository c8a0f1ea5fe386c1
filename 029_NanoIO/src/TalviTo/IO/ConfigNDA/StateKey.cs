/*
 * Records the hardware startup state and the build stage as two enums, which start at Normal and
 * Complete.
 */
namespace TalviTo.IO.ConfigNDA
{
    public class StateKey
    {
        /// <summary>
        /// The explicit numbers fix each member's integer value, so reordering or inserting members
        /// does not change the existing values.
        /// </summary>
        public enum HardwareStartupMode
        {
            Normal = 0,
            CriticalJamDuringOpenDrawer = 1,
            CriticalJamDuringCloseDrawer = 2,
            UpdateInProgress = 3,
            CriticalHardware = 4,
            CriticalClamp = 5,
            CriticalPump = 6,
            BottleRFIDError = 7 // a bottle tag not read at startup: startup still allowed (ServiceControl)
        }

        public enum HardwareBuildProcess
        {
            Complete = 0,
            Manufacturing = 1
        }

        public HardwareStartupMode StartupMode;
        public HardwareBuildProcess BuildProcess;

        public StateKey()
        {
            StartupMode = HardwareStartupMode.Normal;
            BuildProcess = HardwareBuildProcess.Complete;
        }
    }
}
