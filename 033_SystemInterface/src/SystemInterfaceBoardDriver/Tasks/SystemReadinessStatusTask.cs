/*
 * Reads the board's readiness status with the SR command and stores the single reply value as an
 * integer. How that value is interpreted is left to SystemReadinessResponse.
 */
using System;
using log4net;
using SystemInterfaceBoardDriver.Concurrency;
using SystemInterfaceBoardDriver.Response;

namespace SystemInterfaceBoardDriver.Tasks
{
    internal class SystemReadinessStatusTask : AsyncTask<SystemReadinessResponse>
    {
        #region Fields

        private readonly ILog _logger = LogManager.GetLogger(typeof(SystemReadinessStatusTask));

        #endregion

        #region Constructors

        public SystemReadinessStatusTask(Action<SystemReadinessResponse> callback, IDriver driver)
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
            return new SIBCommand(SIBCommandType.SR)
            {
                Parameters = null,
                TaskName = "GetSystemReadinessStatus",
                ExpectedResponseParameterCount = 1,
                VerifyEchoedParamters = false
            };
        }

        protected override void DecodeResponse(SIBResponse response)
        {
            // Convert.ToInt32 throws FormatException on non-numeric text and OverflowException on
            // values outside the int range.
            Response.SystemReadinessStatus = Convert.ToInt32(response.Parameters[0]);
        }

        #endregion
    }
}
