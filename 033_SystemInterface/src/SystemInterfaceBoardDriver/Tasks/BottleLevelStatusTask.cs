/*
 * Queries the bottle level sensors with an LS command that takes no parameters and returns one
 * value, which is stored as an integer in the response.
 */
using log4net;
using SystemInterfaceBoardDriver.Concurrency;
using SystemInterfaceBoardDriver.Response;
using System;

namespace SystemInterfaceBoardDriver.Tasks
{
    internal class BottleLevelStatusTask : AsyncTask<BottleLevelStatusResponse>
    {
        private readonly ILog _logger = LogManager.GetLogger(typeof(BottleLevelStatusTask));

        public BottleLevelStatusTask(Action<BottleLevelStatusResponse> callback, IDriver driver)
            : base(callback)
        {
            Driver = driver;
        }

        private IDriver Driver { get; set; }

        protected override void DoWork()
        {
            DoTypicalWork(Driver);
        }

        protected override SIBCommand EncodeCommand()
        {
            return new SIBCommand(SIBCommandType.LS)
            {
                Parameters = null,
                TaskName = "GetBottleLevelStatus",
                ExpectedResponseParameterCount = 1,
                VerifyEchoedParamters = false
            };
        }

        protected override void DecodeResponse(SIBResponse response)
        {
            // The single parameter is stored whole in BottleLevelSensors, for example "5" becomes
            // 5. It is not split into separate sensors here.
            string paramsList = response.Parameters[0];
            int value;
            // Non-numeric text, or a number outside the int range, fails TryParse. The raw value
            // is then put into the error message so the log shows what the board sent.
            if (!int.TryParse(paramsList, out value))
            {
                string error = "Could not translate bottle level status. Raw value: " + paramsList;
                LogAndThrowException(error);
            }

            Response.BottleLevelSensors = value;
        }
    }
}
