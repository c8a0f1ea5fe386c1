/*
 * Sets the oversampling ratios of the fluidic temperature and pressure sensors with one SF
 * command, which carries the temperature setting followed by the pressure setting.
 */
using System;
using log4net;
using SystemInterfaceBoardDriver.Concurrency;

namespace SystemInterfaceBoardDriver.Tasks
{
    internal class FluidicSensorsOverSamplingRatioTask : AsyncTask<AsyncResponse>
    {
        #region Fields

        private readonly ILog _logger = LogManager.GetLogger(typeof(FluidicSensorsOverSamplingRatioTask));

        #endregion

        #region Constructors

        /// <summary>
        /// Both settings are stored and sent unchanged; the constructor performs no range checks.
        /// </summary>
        public FluidicSensorsOverSamplingRatioTask(Action<AsyncResponse> callback, IDriver driver, OSR_SETTING temperature, OSR_SETTING pressure)
            : base(callback)
        {
            Temperature = temperature;
            Pressure = pressure;

            Driver = driver;
        }

        #endregion

        #region Properties

        private IDriver Driver { get; set; }
        private OSR_SETTING Temperature { get; set; }
        private OSR_SETTING Pressure { get; set; }

        #endregion

        #region Methods
        protected override void DoWork()
        {
            DoTypicalWork(Driver);
        }

        protected override SIBCommand EncodeCommand()
        {
            // Convert.ToInt32 sends each OSR_SETTING as its numeric enum value, and
            // VerifyEchoedParamters asks for the board's echo to be compared with these values.
            return new SIBCommand(SIBCommandType.SF)
            {
                Parameters = new[]
                {
                    Convert.ToInt32(Temperature).ToString(),
                    Convert.ToInt32(Pressure).ToString()
                },
                TaskName = "FluidicSensorsOverSamplingRatio",
                ExpectedResponseParameterCount = 1,
                VerifyEchoedParamters = true
            };
        }

        /// <summary>
        /// Nothing to read back beyond the echo, so the response carries only its status and
        /// errors.
        /// </summary>
        protected override void DecodeResponse(SIBResponse response)
        {
        }

        #endregion
    }
}
