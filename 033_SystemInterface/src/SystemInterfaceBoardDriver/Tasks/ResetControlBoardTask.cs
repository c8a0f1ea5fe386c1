/*
 * Resets the control board by sending the RS command with three fixed arguments and expecting no
 * reply parameters, so nothing is echoed, checked or decoded.
 */
using System;
using log4net;
using SystemInterfaceBoardDriver.Concurrency;

namespace SystemInterfaceBoardDriver.Tasks
{
    internal class ResetControlBoardTask : AsyncTask<AsyncResponse>
    {
        #region Fields

        private readonly ILog _logger = LogManager.GetLogger(typeof(ResetControlBoardTask));

        #endregion

        #region Constructors

        public ResetControlBoardTask(Action<AsyncResponse> callback, IDriver driver)
            : base(callback)
        {
            Driver = driver;
        }

        #endregion

        #region Properties

        private IDriver Driver { get; set; }

        #endregion

        #region Methods
        protected override void DoWork()
        {
            DoTypicalWork(Driver);
        }

        protected override SIBCommand EncodeCommand()
        {
            // The three argument strings are sent exactly as written; changing them changes what
            // the board receives with the reset request.
            return new SIBCommand(SIBCommandType.RS)
            {
                Parameters = new[] {"196", "52", "30"},
                TaskName = "ResetControlBoard",
                ExpectedResponseParameterCount = 0,
                VerifyEchoedParamters = false
            };
        }

        /// <summary>
        /// Empty because the reset reply carries no parameters to read.
        /// </summary>
        protected override void DecodeResponse(SIBResponse response)
        {
        }

        #endregion
    }
}
