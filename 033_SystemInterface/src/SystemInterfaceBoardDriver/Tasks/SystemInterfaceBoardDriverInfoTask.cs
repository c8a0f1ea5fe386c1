/*
 * Reads the board's firmware version string with the FW command and stores it on the response,
 * rejecting a missing or empty value.
 */
using System;
using log4net;
using SystemInterfaceBoardDriver.Concurrency;
using SystemInterfaceBoardDriver.Response;

namespace SystemInterfaceBoardDriver.Tasks
{
    internal class SystemInterfaceBoardDriverInfoTask : AsyncTask<SystemInterfaceBoardDriverInfoResponse>
    {
        #region Fields

        private readonly ILog _logger = LogManager.GetLogger(typeof(SystemInterfaceBoardDriverInfoTask));

        #endregion
        #region Constructors

        public SystemInterfaceBoardDriverInfoTask(
            Action<SystemInterfaceBoardDriverInfoResponse> callback, IDriver driver)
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
            // The reply must carry exactly one parameter, the version text.
            return new SIBCommand(SIBCommandType.FW)
            {
                Parameters = null,
                TaskName = "GetSystemBoardInformation",
                ExpectedResponseParameterCount = 1,
                VerifyEchoedParamters = false
            };
        }

        protected override void DecodeResponse(SIBResponse response)
        {
            string sVersion = response.Parameters[0];
            // A null or empty version is reported through LogAndThrowException rather than stored.
            if (string.IsNullOrEmpty(sVersion))
            {
                LogAndThrowException("Invalid empty FW version recieved");
            }

            Response.Version = sVersion;
        }

        #endregion
    }
}
