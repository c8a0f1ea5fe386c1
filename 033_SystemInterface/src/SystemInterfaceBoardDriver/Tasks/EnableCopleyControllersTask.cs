/*
 * Sends the CC command with a caller-supplied integer that encodes which Copley controllers to
 * enable. DoTypicalWork reports progress, checks cancellation and sends, and it faults the task
 * unless the reply holds exactly one parameter equal to the value sent. After a successful
 * exchange, the worker blocks for one more second.
 */
using System;
using System.Threading;
using SystemInterfaceBoardDriver.Concurrency;

namespace SystemInterfaceBoardDriver.Tasks
{
    /// <summary>
    /// CommandAddress H - Enable/Disable Associated Devices
    /// </summary>
    /// <remarks>This task is synchronous.</remarks>
    internal class EnableCopleyControllersTask : AsyncTask<AsyncResponse>
    {
        #region Fields

        private readonly log4net.ILog _logger = log4net.LogManager.GetLogger( typeof( EnableCopleyControllersTask ) );
        #endregion Fields

        #region Constructors

        public EnableCopleyControllersTask( Action<AsyncResponse> callback, IDriver driver, int encodedState )
            : base( callback )
        {
            Driver = driver;
            EncodedState = encodedState;
        }

        #endregion Constructors

        #region Properties

        private int EncodedState { get; set; }
        private IDriver Driver { get; set; }

        #endregion Properties

        #region Methods

        /// <summary>
        /// Uses the same bit layout as CopleyStatusResponse, from 1 for the X stage up to 128 for
        /// the dichroic, and returns 0 for an unmapped device; STAGE_X and MAGNET_1 together would
        /// encode as 5.
        /// </summary>
        private static int GetMask( COPLEY_DEVICE device )
        {
            int mask = 0;

            if ( device == COPLEY_DEVICE.STAGE_X )
                mask = 1;
            else if ( device == COPLEY_DEVICE.STAGE_Y )
                mask = 2;
            else if ( device == COPLEY_DEVICE.MAGNET_1 )
                mask = 4;
            else if ( device == COPLEY_DEVICE.MAGNET_2 )
                mask = 8;
            else if ( device == COPLEY_DEVICE.BUFFER_PUMP )
                mask = 16;
            else if ( device == COPLEY_DEVICE.IMMOBILIZE )
                mask = 32;
            else if ( device == COPLEY_DEVICE.FILTER_WHEEL )
                mask = 64;
            else if ( device == COPLEY_DEVICE.DICHROIC )
                mask = 128;

            return mask;
        }

        protected override void DoWork()
        {
            DoTypicalWork( Driver );
            // Completion is reported only after DoWork returns, so the task stays in progress for
            // one more second after a successful exchange; a fault in DoTypicalWork skips this
            // wait.
            Thread.Sleep(1000);
        }

        protected override SIBCommand EncodeCommand()
        {
            // EncodedState is sent as decimal text, so 255 goes out as "255", and the reply must
            // echo that same string.
            return new SIBCommand( SIBCommandType.CC )
            {
                Parameters = new string[] { EncodedState.ToString() },
                TaskName = "EnableCopleyControllers",
                ExpectedResponseParameterCount = 1,
                VerifyEchoedParamters = true
            };
        }

        protected override void DecodeResponse( SIBResponse response )
        {
        }

        #endregion Methods
    }
}
