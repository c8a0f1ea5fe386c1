/*
 * Reads the fan bitfield with the same FA command that EnableFansTask sends, but without
 * parameters, and stores the single returned integer as FanStatusResponse.Status.
 */
using log4net;
using SystemInterfaceBoardDriver.Concurrency;
using System;
using SystemInterfaceBoardDriver.Response;

namespace SystemInterfaceBoardDriver.Tasks
{
    class GetFanStatusTask : AsyncTask<FanStatusResponse>
    {
        readonly ILog _logger = LogManager.GetLogger(typeof(GetFanStatusTask));

        public GetFanStatusTask(Action<FanStatusResponse> callback, IDriver driver) : base(callback)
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
            return new SIBCommand(SIBCommandType.FA)
            {
                Parameters = null,
                TaskName = "GetFanStatus",
                ExpectedResponseParameterCount = 1,
                VerifyEchoedParamters = false
            };
        }

        protected override void DecodeResponse(SIBResponse response)
        {
            // The value is stored without masking or range checks, and a non-integer parameter
            // makes Convert.ToInt32 throw.
            Response.Status = Convert.ToInt32(response.Parameters[0]);
        }
    }
}
