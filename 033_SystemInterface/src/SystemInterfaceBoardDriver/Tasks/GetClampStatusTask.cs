/*
 * Queries the clamp motor with a CM command and turns the single returned integer into a
 * ClampMotorStatus through ClampStatusResponse.Decode. It also overrides error handling.
 */
using System;
using log4net;
using SystemInterfaceBoardDriver.Concurrency;
using SystemInterfaceBoardDriver.Response;

namespace SystemInterfaceBoardDriver.Tasks
{
    class GetClampStatusTask : AsyncTask<ClampStatusResponse>
    {
        readonly ILog _logger = LogManager.GetLogger(typeof(GetClampStatusTask));

        public GetClampStatusTask(Action<ClampStatusResponse> callback, IDriver driver) : base(callback)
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
            return new SIBCommand(SIBCommandType.CM)
            {
                Parameters = null,
                TaskName = "GetClampStatus",
                ExpectedResponseParameterCount = 1,
                VerifyEchoedParamters = false
            };
        }

        protected override void DecodeResponse(SIBResponse response)
        {
            // A non-numeric parameter makes Convert.ToInt32 throw before Decode runs.
            int status = Convert.ToInt32(response.Parameters[0]);
            Response.ClampStatus = ClampStatusResponse.Decode(status);
        }

        /// <summary>
        /// Errors reported by the board are rethrown only when the decoded status is Error or has
        /// value 0. With any other status the errors stay on the response and nothing is thrown
        /// here.
        /// </summary>
        protected override void HandleErrorCodes()
        {
            if (Response.HasErrors)
            {
                if ((Response.ClampStatus == ClampStatusResponse.ClampMotorStatus.Error) || (Response.ClampStatus == 0))
                {
                    _logger.Error(@"Failed to get clamp status.");
                    Response.ThrowIfHasErrors();
                }
            }
        }
    }
}
