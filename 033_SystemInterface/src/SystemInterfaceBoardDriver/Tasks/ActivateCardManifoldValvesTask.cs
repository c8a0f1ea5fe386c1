/*
 * Sends a VC command carrying three valve-set bytes to the card manifold and expects the same
 * three values echoed back. DoTypicalWork runs the exchange with the stored driver, and the reply
 * carries nothing to decode.
 */
using log4net;
using SystemInterfaceBoardDriver.Concurrency;
using System;

namespace SystemInterfaceBoardDriver.Tasks
{
    internal class ActivateCardManifoldValvesTask : AsyncTask<AsyncResponse>
    {
        private readonly ILog _logger = LogManager.GetLogger(typeof(ActivateCardManifoldValvesTask));

        public ActivateCardManifoldValvesTask(Action<AsyncResponse> callback, IDriver driver, byte valveSet1, byte valveSet2, byte valveSet3)
            : base(callback)
        {
            Driver = driver;
            ValveSet1 = valveSet1;
            ValveSet2 = valveSet2;
            ValveSet3 = valveSet3;
        }

        private byte ValveSet1 { get; set; }
        private byte ValveSet2 { get; set; }
        private byte ValveSet3 { get; set; }

        private IDriver Driver { get; set; }

        protected override void DoWork()
        {
            DoTypicalWork(Driver);
        }

        protected override SIBCommand EncodeCommand()
        {
            // Each byte is sent as decimal text, so 12 becomes "12" and the range is "0" to "255".
            // The order ValveSet1, ValveSet2, ValveSet3 must match the three expected echoed
            // parameters.
            return new SIBCommand(SIBCommandType.VC)
            {
                Parameters = new[] { ValveSet1.ToString(), ValveSet2.ToString(), ValveSet3.ToString() },
                TaskName = "ActivateCardManifoldValves",
                ExpectedResponseParameterCount = 3,
                VerifyEchoedParamters = true
            };
        }

        protected override void DecodeResponse(SIBResponse response)
        {
            // Nothing to do.
        }
    }
}
