/*
 * Reads one heater's enabled flag and temperature. The heater chooses the command type through
 * HeaterResponse.GetCommandType, and the reply's two parameters fill the response. Board errors
 * are raised only when the decoded temperature is also invalid.
 */
using System;
using log4net;
using SystemInterfaceBoardDriver.Concurrency;
using SystemInterfaceBoardDriver.Response;

namespace SystemInterfaceBoardDriver.Tasks
{
    internal class GetHeaterTemperatureTask : AsyncTask<HeaterResponse>
    {
        #region Fields

        private readonly ILog _logger = LogManager.GetLogger(typeof(GetHeaterTemperatureTask));

        #endregion

        #region Constructors

        /// <summary>
        /// Logging of the exchange is switched off because this task runs very often.
        /// </summary>
        public GetHeaterTemperatureTask(Action<HeaterResponse> callback, IDriver driver, HEATER heater)
            : base(callback)
        {
            Driver = driver;
            Heater = heater;

            // Stamped on the response at construction, so the caller can tell which heater a reply
            // belongs to even if decoding never runs.
            Response.Heater = Heater;

            // This task occurs at such high frequency it will overflow he log4net async buffers
            // causing the application to seem hung. 

            LogCommunication = false;
        }

        #endregion

        #region Properties

        private IDriver Driver { get; set; }
        private HEATER Heater { get; set; }

        #endregion

        #region Methods
        protected override void DoWork()
        {
            DoTypicalWork(Driver);
        }

        protected override SIBCommand EncodeCommand()
        {
            return new SIBCommand(HeaterResponse.GetCommandType(Heater))
            {
                Parameters = null,
                TaskName = "GetHeaterTemperature",
                ExpectedResponseParameterCount = 2,
                VerifyEchoedParamters = false
            };
        }

        protected override void DecodeResponse(SIBResponse response)
        {
            var parms = response.Parameters;
            Response.Enabled = HeaterResponse.DecodeEnabledString(parms[0]);
            Response.Temperature = Convert.ToDouble(parms[1]) / 10.0;
        }

        protected override void HandleErrorCodes()
        {
            // Error codes that come with a valid temperature reading are tolerated; they are
            // raised only when the reading itself fails IsTemperatureValid.
            if (Response.HasErrors && !Response.IsTemperatureValid())
            {
                _logger.Error("Failed to get heater status.");
                Response.ThrowIfHasErrors();
            }
        }

        #endregion
    }
}
