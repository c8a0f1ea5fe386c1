using System.Collections.Generic;

namespace SystemInterfaceBoardDriver
{
    /// <summary>
    /// Every Send, Read and Write has an overload with an extra bLog flag. Both overloads of a pair
    /// need to behave alike apart from that flag.
    /// </summary>
    public interface IDriver
    {
        SIBResponse Send(SIBMessage message);

        SIBResponse Send(SIBMessage message, bool bLog);

        void Read(string command, out string[] readResponse, out List<int> errors);

        void Read(string command, out string[] readResponse, out List<int> errors, bool bLog);

        void Write(string command, string value, out List<int> errors);

        void Write(string command, string value, out List<int> errors, bool bLog);
    }

    /// <summary>
    /// Indentifiers of heaters in system. 
    /// </summary>
    public enum HEATER
    {
        /// <summary>
        /// The A heater
        /// </summary>
        HEATER_A = 0,

        /// <summary>
        /// The B heater
        /// </summary>
        HEATER_B = 1,
        // names the fluidics library (018) uses
        H_A = HEATER_A,
        H_B = HEATER_B
    }

    /// <summary>
    /// Instruments are controlled via a series of devices (motors, heaters, pumps, 
    /// cameras and LEDs). Their ability to be turned on/off is represented by an integer
    /// with a collection of bit fields. Each bit represents a device that will be set or 
    /// cleared. Also see PowerMasks.
    /// </summary>
    public enum DEVICES
    {
        /// <summary>
        /// The values run from 0 to 8 in declaration order. They are positions, not masks. Adding a
        /// member in the middle shifts every later value and every alias that points at it.
        /// </summary>
        BARCODE_1 = 0,        // First channel
        BARCODE_2,            // Second channel
        NPOINT_CONTROLLER,    // Piezo system channel
        CAMERA,               // Camera system channel
        ILLUMINATION,         // Illumination system channel
        MOTION_HEATER,        // Channel N
        PUMP_MANIFOLD,        // Channel N
        LOGO,                 // Logo channel
        /// <summary>
        /// This is 8, one past LOGO (7).
        /// </summary>
        ALL_SYSTEM_DEVICES,    // Represents all of the channels above this line.
        // names the fluidics library (018) uses: pumps are on the pump manifold rail, card manifold and heaters on the heater rail
        MANIFOLD_PUMP = PUMP_MANIFOLD,
        BP = PUMP_MANIFOLD,
        PUMP_24V = PUMP_MANIFOLD,
        MANIFOLD_CARD = MOTION_HEATER,
        CM = MOTION_HEATER,
        HEATER = MOTION_HEATER,
        // names the analyzer code (012) uses: motors are on the motion rail
        PIEZO = NPOINT_CONTROLLER,
        Camera = CAMERA,
        LIGHT_ENGINE_POWER_SUPPLY = ILLUMINATION,
        STAGE = MOTION_HEATER,
        StageXYZ = MOTION_HEATER,
        CLAMP_MOTOR_POWER = MOTION_HEATER,
        FilterWheel = MOTION_HEATER,
        DICHROIC_MOTOR_POWER = MOTION_HEATER,
        DichroicLElaser = MOTION_HEATER,
        // names the system library (023) uses
        CARD_READER = BARCODE_1,
        BOTTLE_READER = BARCODE_2,
        Z_MOTOR = NPOINT_CONTROLLER,
        IMAGER = CAMERA,
        OPTICS = ILLUMINATION,
        MOTORS_AND_DRAWER = MOTION_HEATER,
        FLUIDICS = PUMP_MANIFOLD,
        LOGO1 = LOGO,
        /// <summary>
        /// POWER1 is ALL_SYSTEM_DEVICES (8), not a separate channel.
        /// </summary>
        POWER1 = ALL_SYSTEM_DEVICES
    };
}
