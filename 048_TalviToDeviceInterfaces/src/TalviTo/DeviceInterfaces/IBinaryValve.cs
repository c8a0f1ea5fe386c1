/*
 * Declares a valve device addressed by valve numbers, singly or in arrays; GetStatus reports
 * states either as one int or as active and inactive arrays.
 */
namespace TalviTo.DeviceInterfaces
{
    public interface IBinaryValve
    {
        /// <summary>
        /// The Base Interface for all Devices
        /// </summary>
        DeviceBase baseObj { get; }

        DEVICE_RESULT GetStatus(out int CurrentStates);

        DEVICE_RESULT GetStatus(out int[] activeValves, out int[] inactiveValves);

        DEVICE_RESULT Activate(int[] valves);

        DEVICE_RESULT Activate(int Valve);

        DEVICE_RESULT Deactivate(int[] valves);

        DEVICE_RESULT Deactivate(int Valve);

        DEVICE_RESULT Open(int[] valves);

        DEVICE_RESULT Close(int[] valves);
    }
}
