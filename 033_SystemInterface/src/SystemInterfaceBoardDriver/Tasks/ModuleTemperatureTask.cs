/*
 * Reads the temperature of one system module. The module chooses one of six command types (TA to
 * TF), the single reply value is stored in tenths of a degree against that module, and only an
 * invalid reading makes the task fail. Board error codes are deliberately not raised.
 */
using System;
using log4net;
using SystemInterfaceBoardDriver.Concurrency;
using SystemInterfaceBoardDriver.Response;

namespace SystemInterfaceBoardDriver.Tasks
{
    /// <summary>
    /// Return temparature of system modules monitored by the system interface board driver.
    /// Sensors that verify:
    /// 1) Card manifold temperature
    /// 2) Pump manifold temperature
    /// 2) Illumination module temperature
    /// 2) Motion module temperature
    /// 2) Heater magnet temperature
    /// 2) System Control module temperature
    /// </summary>
    internal class ModuleTemperatureTask : AsyncTask<ModuleTemperatureResponse>
    {
        #region Fields

        private readonly ILog _logger = LogManager.GetLogger(typeof(ModuleTemperatureTask));

        #endregion
        #region Constructors

        public ModuleTemperatureTask(
            Action<ModuleTemperatureResponse> callback, IDriver driver, SYSTEM_MODULE module)
            : base(callback)
        {
            Driver = driver;
            Module = module;
        }
        #endregion

        #region Properties

        private IDriver Driver { get; set; }
        private SYSTEM_MODULE Module { get; set; }

        #endregion

        #region Methods
        protected override void DoWork()
        {
            DoTypicalWork(Driver);
        }

        /// <summary>
        /// Maps each module to its read command. Any value outside the six listed cases, such as an
        /// undefined cast integer, throws ArgumentException, so EncodeCommand fails before anything
        /// is sent.
        /// </summary>
        public static SIBCommandType GetCommandType(SYSTEM_MODULE module)
        {
            switch (module)
            {
                case SYSTEM_MODULE.CARD_MANIFOLD:
                    return SIBCommandType.TA;
                case SYSTEM_MODULE.PUMP_MANIFOLD:
                    return SIBCommandType.TB;
                case SYSTEM_MODULE.ILLUMINATION:
                    return SIBCommandType.TC;
                case SYSTEM_MODULE.STAGE_MOTION:
                    return SIBCommandType.TD;
                case SYSTEM_MODULE.HEATER_MAG:
                    return SIBCommandType.TE;
                case SYSTEM_MODULE.SYSTEM_CONTROL:
                    return SIBCommandType.TF;
                default:
                    throw new ArgumentException("Invalid SYSTEM_MODULE type: " + module);
            }
        }

        protected override SIBCommand EncodeCommand()
        {
            return new SIBCommand(GetCommandType(Module))
            {
                Parameters = null,
                TaskName = "GetModuleTemperature",
                ExpectedResponseParameterCount = 1,
                VerifyEchoedParamters = false
            };
        }

        protected override void DecodeResponse(SIBResponse response)
        {
            // Example: a reply of "412" parses to 412 and is stored as 41.2 °C for Module.
            // Unparseable text goes to LogAndThrowException instead.
            var sValue = response.Parameters[0];
            double dValue;
            if (!double.TryParse(sValue, out dValue))
            {
                LogAndThrowException("Failed to parse board temperature. Value: " + sValue);
            }

            Response.SetTemperature(Module, dValue / 10.0);
        }

        protected override void HandleErrorCodes()
        {
            // Ignore error codes as some can be warnings rather than errors. 

            var dTemperature = Response.GetTemperature(Module);
            // The range rule lives in ModuleTemperatureResponse.IsValid; the reading is formatted
            // to one decimal in the message.
            if (!ModuleTemperatureResponse.IsValid(dTemperature))
            {
                LogAndThrowException("Invalid board temperature. Value: " + dTemperature.ToString("0.0"));
            }
        }

        #endregion
    }
}
