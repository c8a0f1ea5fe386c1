/*
 * Enables or disables one heater and sets its target temperature with a single command. The heater
 * chooses the command type. The enabled flag and the temperature in tenths of a degree are sent,
 * and the first returned parameter must match the commanded enabled flag. Only heater-related
 * error codes fail the task.
 */
using System;
using log4net;
using SystemInterfaceBoardDriver.Concurrency;
using SystemInterfaceBoardDriver.Response;

namespace SystemInterfaceBoardDriver.Tasks
{
    internal class SetHeaterTemperatureTask : AsyncTask<AsyncResponse>
    {
        #region Fields

        private readonly ILog _logger = LogManager.GetLogger(typeof(SetHeaterTemperatureTask));

        #endregion

        #region Constructors

        public SetHeaterTemperatureTask(Action<AsyncResponse> callback, IDriver driver,
            HEATER heater, bool enable, double temperature)
            : base(callback)
        {
            Driver = driver;
            Heater = heater;
            Enable = enable;
            Temperature = temperature;
        }

        #endregion

        #region Properties

        private IDriver Driver { get; set; }
        private HEATER Heater { get; set; }
        private bool Enable { get; set; }
        private double Temperature { get; set; }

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
                Parameters = new[] {HeaterResponse.EncodeEnabledString(Enable), EncodeTemperature(Temperature)},
                TaskName = "SetHeaterTemperature",
                ExpectedResponseParameterCount = 2,
                VerifyEchoedParamters = false
            };
        }

        private string EncodeTemperature(double dTemperature)
        {
            // Reads the Temperature property, not the argument, scales to tenths and rounds half
            // to even: 37.25 gives 372.5, then 372, while 37.75 gives 377.5, then 378.
            return ((long)Math.Round((Temperature * 10), MidpointRounding.ToEven)).ToString();
        }

        protected override void DecodeResponse(SIBResponse response)
        {
            // Only parms[0], the enabled flag, is compared; the returned temperature is not
            // checked against the setpoint.
            var errorResponse = response.Parameters[0];
            var sValue = HeaterResponse.EncodeEnabledString(Enable);
            if (!sValue.Equals(errorResponse))
            {
                LogAndThrowException("Heater's enabled state does not match commanded state.");
            }
        }

        protected override void HandleErrorCodes()
        {
            if (Response.HasErrors)
            {
                // Error codes not classed by SystemInterfaceErrors.IsHeater are ignored. The first
                // heater error raises through ThrowIfHasErrors.
                foreach (var err in Response.Errors)
                {
                    if (SystemInterfaceErrors.IsHeater(err))
                    {
                        Response.ThrowIfHasErrors();
                    }
                }
            }
        }

        #endregion
    }
}
