/*
 * Turns the three system fans on or off with one FA command whose single parameter packs the three
 * flags. DoWork hands the driver to the base DoTypicalWork, and this class supplies the command
 * through EncodeCommand and an empty DecodeResponse.
 */
using log4net;
using SystemInterfaceBoardDriver.Concurrency;
using System;
using SystemInterfaceBoardDriver.Response;

namespace SystemInterfaceBoardDriver.Tasks
{
    class EnableFansTask : AsyncTask<AsyncResponse>
    {
        readonly ILog _logger = LogManager.GetLogger(typeof(EnableFansTask));

        public EnableFansTask(Action<AsyncResponse> callback, IDriver driver, bool enable1, bool enable2, bool enable3) : base(callback)
        {
            Driver = driver;
            Enable1 = enable1;
            Enable2 = enable2;
            Enable3 = enable3;
        }

        private bool Enable1 { get; set; }
        private bool Enable2 { get; set; }
        private bool Enable3 { get; set; }
        private IDriver Driver { get; set; }

        protected override void DoWork()
        {
            DoTypicalWork(Driver);
        }

        private string EncodeState()
        {
            // The FanStatusResponse serves only as an encoder here: Set writes each fan's flag
            // into Status, and that integer becomes the text parameter.
            var fanResponse = new FanStatusResponse();
            fanResponse.Set(SYSTEM_FAN.FAN_1, Enable1);
            fanResponse.Set(SYSTEM_FAN.FAN_2, Enable2);
            fanResponse.Set(SYSTEM_FAN.FAN_3, Enable3);
            return fanResponse.Status.ToString();
        }

        protected override SIBCommand EncodeCommand()
        {
            return new SIBCommand(SIBCommandType.FA)
            {
                Parameters = new[] { EncodeState() },
                TaskName = "SetFanStatus",
                ExpectedResponseParameterCount = 1,
                VerifyEchoedParamters = true
            };
        }
        /// <summary>
        /// Nothing from the reply is copied into the response.
        /// </summary>
        protected override void DecodeResponse(SIBResponse response) { }
    }
}
