/*
 * Sends the CM command with the clamp motion request as its only parameter through DoTypicalWork,
 * which reports progress, checks cancellation, encodes, sends and verifies. The task faults unless
 * the reply holds exactly one parameter that echoes the request.
 */
using System;
using SystemInterfaceBoardDriver.Concurrency;

namespace SystemInterfaceBoardDriver.Tasks
{
    /// <summary>
    /// Activates clamp motion.
    /// </summary>
    internal class ActivateClampMotionTask : AsyncTask<AsyncResponse>
    {
        #region Fields

        private readonly log4net.ILog _logger = log4net.LogManager.GetLogger( typeof( ActivateClampMotionTask ) );

        #endregion Fields

        #region Constructors

        public ActivateClampMotionTask( Action<AsyncResponse> callback, IDriver driver, ClampMotionRequest motionRequest )
            : base( callback )
        {
            Driver = driver;
            MotionRequest = motionRequest;
        }

        #endregion Constructors

        #region Properties

        private IDriver Driver { get; set; }
        private ClampMotionRequest MotionRequest { get; set; }

        #endregion Properties

        #region Methods

        protected override void DoWork()
        {
            DoTypicalWork( Driver );
        }

        protected override SIBCommand EncodeCommand()
        {
            // The request goes out as the decimal text of its integer value, so a request with
            // value 2 sends "2", and the reply's parameters must equal that.
            return new SIBCommand( SIBCommandType.CM )
            {
                Parameters = new string[] { ( (int)MotionRequest ).ToString() },
                TaskName = "ActivateClampMotion",
                ExpectedResponseParameterCount = 1,
                VerifyEchoedParamters = true
            };
        }

        /// <summary>
        /// Empty overrides replace the base versions, which throw NotImplementedException; nothing
        /// from the reply is used beyond the verify step.
        /// </summary>
        protected override void DecodeResponse( SIBResponse response )
        {
        }

        protected override void HandleErrorCodes()
        {
        }

        #endregion Methods
    }
}
