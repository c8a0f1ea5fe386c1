/*
 * Reads temperature and pressure for the buffer and immobilize pumps with one FP command. The four
 * reply values are scaled, temperatures from hundredths of a degree and pressures from thousandths
 * of a PSI, into the response. Logging of the exchange is disabled because the task is polled
 * often.
 */
using System;
using log4net;
using SystemInterfaceBoardDriver.Concurrency;
using SystemInterfaceBoardDriver.Response;

namespace SystemInterfaceBoardDriver.Tasks
{
    internal class ReadFluidicPressureTask : AsyncTask<FluidicPumpResponse>
    {
        #region Constants

        /// <summary>
        /// Appears only in parse-failure messages; the command sent comes from SIBCommandType.FP.
        /// </summary>
        private const string GetFluidicPressureCommand = "FP";

        #endregion

        #region Fields

        private readonly ILog _logger = LogManager.GetLogger(typeof(ReadFluidicPressureTask));

        #endregion

        #region Constructors

        public ReadFluidicPressureTask(Action<FluidicPumpResponse> callback, IDriver driver)
            : base(callback)
        {
            Driver = driver;

            // This task occurs at such high frequency it will overflow he log4net async buffers
            // causing the application to seem hung. 

            LogCommunication = false;
        }

        #endregion

        #region Properties

        private IDriver Driver { get; set; }

        #endregion

        #region Methods
        protected override void DoWork()
        {
            DoTypicalWork(Driver);
        }

        protected override SIBCommand EncodeCommand()
        {
            return new SIBCommand(SIBCommandType.FP)
            {
                Parameters = null,
                TaskName = "GetFluidicPressure",
                ExpectedResponseParameterCount = 4,
                VerifyEchoedParamters = false
            };
        }

        /// <summary>
        /// Scale is hundredths, for example "2534" gives 25.34 °C; this differs from the tenths
        /// used by the heater and LED reads.
        /// </summary>
        private double DecodeTemperature(string sValue)
        {
            double dValue;
            if (!double.TryParse(sValue, out dValue))
            {
                var valErr = "Invalid temperature data has been returned. Command: " + GetFluidicPressureCommand +
                             " Temperature value: " + sValue;
                LogAndThrowException(valErr);
            }

            return dValue / 100.0;
        }

        /// <summary>
        /// Scale is thousandths, for example "14696" gives 14.696 PSI.
        /// </summary>
        private double DecodePressure(string sValue)
        {
            double dValue;
            if (!double.TryParse(sValue, out dValue))
            {
                var valErr = "Invalid pressure data has been returned. Command: " + GetFluidicPressureCommand +
                             " Pressure value: " + sValue;
                LogAndThrowException(valErr);
            }

            return dValue / 1000.0;
        }

        protected override void DecodeResponse(SIBResponse response)
        {
            // Reply order is buffer temperature, buffer pressure, immobilize temperature,
            // immobilize pressure; reordering these lines would swap the pumps' values.
            var parms = response.Parameters;

            Response.BufferPumpTemperatureInDegreesC = DecodeTemperature(parms[0]);
            Response.BufferPumpPressureInPSI = DecodePressure(parms[1]);

            Response.ImmobilizePumpTemperatureInDegreesC = DecodeTemperature(parms[2]);
            Response.ImmobilizePumpPressureInPSI = DecodePressure(parms[3]);
        }

        #endregion
    }
}
