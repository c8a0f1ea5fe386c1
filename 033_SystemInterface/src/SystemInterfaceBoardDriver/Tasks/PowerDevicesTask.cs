/*
 * Switches device power with one PM command that carries a bitfield, and defines each device's bit
 * in PowerMasks. Callers build the bitfield, for example with GetPowerResponse.GetEncodedState.
 * The task sends it as decimal text with VerifyEchoedParamters set and one reply parameter
 * expected.
 */
using log4net;
using SystemInterfaceBoardDriver.Concurrency;
using SystemInterfaceBoardDriver.Response;
using System;
using System.Threading;

namespace SystemInterfaceBoardDriver.Tasks
{
    class PowerDevicesTask : AsyncTask<PowerResponse>
    {
        readonly ILog _logger = LogManager.GetLogger(typeof(PowerDevicesTask));

        public PowerDevicesTask(Action<PowerResponse> callback, IDriver driver, int encodedState) : base(callback)
        {
            Driver = driver;
            EncodedState = encodedState;
        }
        private IDriver Driver { get; set; }
        private int EncodedState { get; set; }
        protected override void DoWork()
        {
            DoTypicalWork(Driver);
            // Blocks the worker thread for one second after the exchange, so DoWork does not
            // return before then.
            Thread.Sleep(1000);
        }

        protected override SIBCommand EncodeCommand()
        {
            // Example: camera plus illumination is 8 | 16 = 24, which is sent as "24".
            return new SIBCommand(SIBCommandType.PM)
            {
                Parameters = new[] { EncodedState.ToString() },
                TaskName = "PowerDevices",
                ExpectedResponseParameterCount = 1,
                VerifyEchoedParamters = true
            };
        }

        protected override void DecodeResponse(SIBResponse response) { }
    }

    /// <summary>
    /// Each mask is a distinct single bit, so masks can be ORed together and tested independently.
    /// </summary>
    public class PowerMasks
    {
        public const int Barcode1PowerByteValue = (1 << 0);
        public const int Barcode2PowerByteValue = (1 << 1);
        public const int NPointControllerPowerByteValue = (1 << 2);
        public const int CameraPowerByteValue = (1 << 3);
        public const int IlluminationPowerByteValue = (1 << 4);
        public const int MotionHeaterPowerByteValue = (1 << 5);
        public const int PumpManifoldPowerByteValue = (1 << 6);
        /// <summary>
        /// Bit 7 (128) has no device; the logo uses bit 8 (256).
        /// </summary>
        public const int TouchScreenLogoByteValue = (1 << 8);

        public const int AllDevicesOFF = 0;
        /// <summary>
        /// 383 is the OR of all eight masks: 1+2+4+8+16+32+64+256.
        /// </summary>
        public const int AllDevicesON = 383;

        static public int GetMask(DEVICES device)
        {
            switch (device)
            {
                case DEVICES.BARCODE_1         : return Barcode1PowerByteValue;
                case DEVICES.BARCODE_2         : return Barcode2PowerByteValue;
                case DEVICES.NPOINT_CONTROLLER : return NPointControllerPowerByteValue;
                case DEVICES.CAMERA            : return CameraPowerByteValue;
                case DEVICES.ILLUMINATION      : return IlluminationPowerByteValue;
                case DEVICES.MOTION_HEATER     : return MotionHeaterPowerByteValue;
                case DEVICES.PUMP_MANIFOLD     : return PumpManifoldPowerByteValue;
                case DEVICES.LOGO              : return TouchScreenLogoByteValue;
                // Any value without a case, ALL_SYSTEM_DEVICES included, throws here instead of
                // returning a mask.
                default: throw new Exception(@"Invalid DEVICES value: " + device);
            }
        }
    }
}
