/*
 * Sends one PA command that switches an air pump on or off with a single encoded parameter and
 * expects that value echoed back. DoWork hands the encoding and the exchange to DoTypicalWork with
 * the stored driver, and DecodeResponse has nothing to read.
 */
using log4net;
using SystemInterfaceBoardDriver.Concurrency;
using System;

namespace SystemInterfaceBoardDriver.Tasks
{
    internal class ActivateAirPumpTask : AsyncTask<AsyncResponse>
    {
        private readonly ILog _logger = LogManager.GetLogger(typeof(ActivateAirPumpTask));

        public ActivateAirPumpTask(Action<AsyncResponse> callback, IDriver driver, PUMP pump, bool activate)
            : base(callback)
        {
            Pump = pump;
            Activate = activate;
            Driver = driver;
        }

        private PUMP Pump { get; set; }
        private bool Activate { get; set; }
        private IDriver Driver { get; set; }

        protected override void DoWork()
        {
            DoTypicalWork(Driver);
        }

        protected override SIBCommand EncodeCommand()
        {
            return new SIBCommand(SIBCommandType.PA)
            {
                Parameters = new[] { GetEncodedValue() },
                TaskName = "ActivateAirPump",
                ExpectedResponseParameterCount = 1,
                VerifyEchoedParamters = true 
            };
        }

        /// <summary>
        /// When Activate is false the result is "0" whatever Pump holds. When it is true,
        /// PUMP.Pressure gives "3" and any other pump gives "2".
        /// </summary>
        private string GetEncodedValue()
        {
            if (Activate)
            {
                return ((Pump == PUMP.Pressure) ? "3" : "2");
            }

            return "0";
        }

        protected override void DecodeResponse(SIBResponse response)
        {
            // Nothing to do.
        }
    }
}
