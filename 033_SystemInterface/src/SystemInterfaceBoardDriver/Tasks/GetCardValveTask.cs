/*
 * Reads the card manifold valve state with a VC command. Each of the three returned parameters
 * goes through ValveResponse.Decode into byte1, byte2 and byte3 of the response.
 */
using log4net;
using SystemInterfaceBoardDriver.Concurrency;
using System;
using SystemInterfaceBoardDriver.Response;

namespace SystemInterfaceBoardDriver.Tasks
{
    class GetCardValveTask : AsyncTask<ValveResponse>
    {
        readonly ILog _logger = LogManager.GetLogger(typeof(GetCardValveTask));

        public GetCardValveTask(Action<ValveResponse> callback, IDriver driver) : base(callback)
        {
            Driver = driver;
            // The module tag and zeroed bytes are set up front, so a response that is never
            // decoded still names the card manifold and reads as all zero.
            Response.module = SYSTEM_MODULE.CARD_MANIFOLD;
            Response.byte1 = 0;
            Response.byte2 = 0;
            Response.byte3 = 0;
        }

        private IDriver Driver { get; set; }

        protected override void DoWork()
        {
            DoTypicalWork(Driver);
        }

        protected override SIBCommand EncodeCommand()
        {
            return new SIBCommand(SIBCommandType.VC)
            {
                Parameters = null,
                TaskName = "GetCardValveState",
                ExpectedResponseParameterCount = 3,
                VerifyEchoedParamters = false
            };
        }

        protected override void DecodeResponse(SIBResponse response)
        {
            // Parameters are taken by position, so their order must match byte1, byte2 and byte3.
            Response.byte1 = ValveResponse.Decode(response.Parameters[0]);
            Response.byte2 = ValveResponse.Decode(response.Parameters[1]);
            Response.byte3 = ValveResponse.Decode(response.Parameters[2]);
        }
    }
}
