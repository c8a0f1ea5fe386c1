/*
 * Reads the pump manifold valve state with a VP command and decodes the two returned parameters
 * into byte1 and byte2 of a ValveResponse.
 */
using log4net;
using SystemInterfaceBoardDriver.Concurrency;
using SystemInterfaceBoardDriver.Response;
using System;

namespace SystemInterfaceBoardDriver.Tasks
{
    class GetPumpValveTask : AsyncTask<ValveResponse>
    {
        readonly ILog _logger = LogManager.GetLogger(typeof(GetPumpValveTask));

        public GetPumpValveTask(Action<ValveResponse> callback, IDriver driver) : base(callback)
        {
            Driver = driver;
            // byte3 is zeroed here and never written again, because only two parameters are
            // expected and decoded. The module tag marks the result as the pump manifold.
            Response.module = SYSTEM_MODULE.PUMP_MANIFOLD;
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
            return new SIBCommand(SIBCommandType.VP)
            {
                Parameters = null,
                TaskName = "GetPumpValve",
                ExpectedResponseParameterCount = 2,
                VerifyEchoedParamters = false
            };
        }

        protected override void DecodeResponse(SIBResponse response)
        {
            // Parameter order decides which value lands in byte1 and which in byte2.
            Response.byte1 = ValveResponse.Decode(response.Parameters[0]);
            Response.byte2 = ValveResponse.Decode(response.Parameters[1]);
        }
    }
}
