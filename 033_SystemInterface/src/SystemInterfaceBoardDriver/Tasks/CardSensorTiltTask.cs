/*
 * Reads the card tilt sensor, or resets it, with a CT command. Either form expects one integer
 * back, which is stored as CardTilt. The constructor passes a callback that does nothing, so this
 * task has no callback of its own.
 */
using log4net;
using SystemInterfaceBoardDriver.Concurrency;
using SystemInterfaceBoardDriver.Response;

namespace SystemInterfaceBoardDriver.Tasks
{
    internal class CardSensorTiltTask : AsyncTask<CardSensorTiltResponse>
    {
        private const string CardTiltCommand = "CT";
        private const string CardTiltSensorResetValue = "0";

        private readonly ILog _logger = LogManager.GetLogger(typeof(CardSensorTiltTask));

        public CardSensorTiltTask(IDriver driver, bool resetSensor) : base(x =>{})
        {
            Driver = driver;
            ResetSensor = resetSensor;
        }

        private IDriver Driver { get; set; }
        private bool ResetSensor { get; set; }

        protected override void DoWork()
        {
            DoTypicalWork(Driver);
        }

        protected override SIBCommand EncodeCommand()
        {
            var command = new SIBCommand(SIBCommandType.CT);
            // With ResetSensor set, the command carries the single parameter "0". Without it, no
            // parameter is sent and the task name marks a read. Echo checking stays off in both
            // cases, so the reply value is taken as the tilt reading and is not compared with what
            // was sent.
            if (ResetSensor)
            {
                command.Parameters = new[] { CardTiltSensorResetValue };
                command.TaskName = "ResetCardSensorTilt";
            }
            else
            {
                command.Parameters = null;
                command.TaskName = "GetCardSensorTilt";
            }

            command.ExpectedResponseParameterCount = 1;
            command.VerifyEchoedParamters = false;
            return command;
        }

        protected override void DecodeResponse(SIBResponse response)
        {
            string paramsList = response.Parameters[0];
            int value;
            if (!int.TryParse(paramsList, out value))
            {
                string error = "Could not translate card sensor tilt. Command: CT Value: " + paramsList;
                LogAndThrowException(error);
                // Returning here leaves CardTilt unset when the reply could not be parsed.
                return;
            }

            Response.CardTilt = value;
        }
    }
}
