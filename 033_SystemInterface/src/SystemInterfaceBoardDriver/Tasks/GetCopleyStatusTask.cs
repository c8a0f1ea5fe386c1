/*
 * Reads a single integer status with a CC command and stores it unchanged in
 * CopleyStatusResponse.Status. No parameters are sent, and the reply must carry exactly one.
 */
using log4net;
using SystemInterfaceBoardDriver.Concurrency;
using SystemInterfaceBoardDriver.Response;
using System;

namespace SystemInterfaceBoardDriver.Tasks
{
    class GetCopleyStatusTask : AsyncTask<CopleyStatusResponse>
    {
        readonly ILog _logger = LogManager.GetLogger(typeof(GetCopleyStatusTask));

        public GetCopleyStatusTask(Action<CopleyStatusResponse> callback, IDriver driver) : base(callback)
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
            return new SIBCommand(SIBCommandType.CC)
            {
                Parameters = null,
                TaskName = "GetCopleyStatus",
                ExpectedResponseParameterCount = 1,
                VerifyEchoedParamters = false
            };
        }

        protected override void DecodeResponse(SIBResponse response)
        {
            // Convert.ToInt32 throws on text that is not an integer, so a garbled reply stops the
            // decode instead of leaving a default status.
            Response.Status = Convert.ToInt32(response.Parameters[0]);
        }
    }
}
