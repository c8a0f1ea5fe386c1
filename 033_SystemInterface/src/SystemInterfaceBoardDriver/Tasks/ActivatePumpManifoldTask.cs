/*
 * Sends a VP command with two valve-set bytes for the pump manifold and expects both echoed back.
 * DoTypicalWork with the stored driver does the exchange, and nothing is decoded.
 */
using log4net;
using SystemInterfaceBoardDriver.Concurrency;
using System;

namespace SystemInterfaceBoardDriver.Tasks
{
    internal class ActivatePumpManifoldTask : AsyncTask<AsyncResponse>
    {
        private readonly ILog _logger = LogManager.GetLogger(typeof(ActivatePumpManifoldTask));

        public ActivatePumpManifoldTask(Action<AsyncResponse> callback, IDriver driver, byte valveSet1, byte valveSet2)
            : base(callback)
        {
            Driver = driver;
            ValveSet1 = valveSet1;
            ValveSet2 = valveSet2;
        }

        private byte ValveSet1 { get; set; }
        private byte ValveSet2 { get; set; }

        private IDriver Driver { get; set; }

        protected override void DoWork()
        {
            DoTypicalWork(Driver);
        }

        protected override SIBCommand EncodeCommand()
        {
            // Bytes go out as decimal text, so 7 becomes "7", in ValveSet1 then ValveSet2 order,
            // matching the two echoed parameters that are verified.
            return new SIBCommand(SIBCommandType.VP)
            {
                Parameters = new[] { ValveSet1.ToString(), ValveSet2.ToString() },
                TaskName = "ActivatePumpManifoldValves",
                ExpectedResponseParameterCount = 2,
                VerifyEchoedParamters = true
            };
        }

        protected override void DecodeResponse(SIBResponse response)
        {
            // Nothing to do.
        }
    }
}
