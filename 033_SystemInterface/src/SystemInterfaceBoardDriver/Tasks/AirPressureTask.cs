/*
 * Reads the pressure and vacuum readings with an AP command that takes no parameters and returns
 * two, then stores them in PSI in the response. LogCommunication is cleared for this task.
 */
using log4net;
using SystemInterfaceBoardDriver.Concurrency;
using SystemInterfaceBoardDriver.Response;
using System;

namespace SystemInterfaceBoardDriver.Tasks
{
    internal class AirPressureTask : AsyncTask<AirPressureResponse>
    {
        private readonly ILog _logger = LogManager.GetLogger(typeof(AirPressureTask));

        public AirPressureTask(Action<AirPressureResponse> callback, IDriver driver)
            : base(callback)
        {
            Driver = driver;
            LogCommunication = false;
        }

        private IDriver Driver { get; set; }

        protected override void DoWork()
        {
            DoTypicalWork(Driver);
        }

        protected override SIBCommand EncodeCommand()
        {
            return new SIBCommand(SIBCommandType.AP)
            {
                Parameters = null,
                TaskName = "GetAirPressure",
                ExpectedResponseParameterCount = 2,
                VerifyEchoedParamters = false
            };
        }

        protected override void DecodeResponse(SIBResponse response)
        {
            var parameters = response.Parameters;
            Response.PressurePumpPressureInPSI = Convert.ToDouble(parameters[0]) / 10.0;
            Response.VacuumPumpPressureInPSI = Convert.ToDouble(parameters[1]) / 10.0;
        }
    }
}
