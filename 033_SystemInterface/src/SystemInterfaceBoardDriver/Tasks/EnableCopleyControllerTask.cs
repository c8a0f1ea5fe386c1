/*
 * Changes the enable state of one Copley controller, or turns them all off, without the caller
 * handling the whole state word. DoWork runs GetCopleyStatusTask synchronously to read the current
 * state word, sets or clears that device's bit (or zeroes the word), and then runs
 * EncodeCommand-free EnableCopleyControllersTask synchronously with the new word. The second
 * command is sent only when the word actually changes. A failure in either step is raised as an
 * exception from DoWork.
 */
using System;
using log4net;
using SystemInterfaceBoardDriver.Concurrency;
using SystemInterfaceBoardDriver.Response;

namespace SystemInterfaceBoardDriver.Tasks
{
    /// <summary>
    /// This task combines the GetCopleyStatusTask and the EnableCopleyControllersTask into a
    /// single functional unit so that other code can easily control a single copley controller
    /// without the need to first query the controllers current state, modify that one channel,
    /// then re-command the entire set.
    /// </summary>
    internal class EnableCopleyControllerTask : AsyncTask<AsyncResponse>
    {
        #region Constants

        private const string EnableCopleyControllerCommand = "CC";

        #endregion

        #region Fields

        private readonly ILog _logger = LogManager.GetLogger(typeof(EnableCopleyControllerTask));

        #endregion

        #region Constructors
        /// <summary>
        /// Changes one device's bit: enable true sets it, false clears it, and the other
        /// controllers keep their current state.
        /// </summary>
        public EnableCopleyControllerTask(Action<AsyncResponse> callback, IDriver driver,
            COPLEY_DEVICE device, bool enable)
            : base(callback)
        {
            Driver = driver;
            Device = device;
            Enable = enable;
        }

        /// <summary>
        /// Disable-all form: Device and Enable keep their defaults, and DoWork ignores them because
        /// DisableAll forces the commanded word to zero.
        /// </summary>
        public EnableCopleyControllerTask(Action<AsyncResponse> callback, IDriver driver)
            : base(callback)
        {
            Driver = driver;
            DisableAll = true;
        }
        #endregion

        #region Properties

        /// <summary>
        /// Set only by the two-argument constructor.
        /// </summary>
        private readonly bool DisableAll;

        private bool Enable { get; set; }
        private COPLEY_DEVICE Device { get; set; }
        private IDriver Driver { get; set; }

        #endregion

        #region Methods

        protected override void DoWork()
        {
            RaiseAsyncProgressCallback();

            CancelToken.ThrowIfCancellationRequested();

            // The callbacks are empty because the results are read from the RunSync return values.
            var query = new GetCopleyStatusTask(delegate(CopleyStatusResponse cscOut)
            {
                // do nothing
            }, Driver);
            var queryResponse = query.RunSync();

            if (queryResponse.HasErrors || queryResponse.HasFailed)
            {
                throw new Exception("Failed to query current copley controller states.");
            }

            var current = queryResponse.Status;

            var bOldState = current;

            // Example: with a mask of 0x4 and a current word of 0x3, enabling gives 0x7 and
            // disabling leaves 0x3.
            var mask = (int) CopleyStatusResponse.GetMask(Device);
            // A zero mask leaves the word unchanged unless DisableAll is set, so nothing is sent
            // for such a device.
            if ((0 != mask) || DisableAll)
            {
                if (Enable)
                {
                    bOldState = mask | current;
                }
                else
                {
                    bOldState = current & ~mask;
                }

                // Applied last, so it overrides whatever the Enable branch computed.
                if (DisableAll)
                {
                    bOldState = 0;
                }
            }
            // bOldState now holds the word to command; when it equals the current state the board
            // is not written at all.
            if (bOldState != current)
            {
                var cmd = new EnableCopleyControllersTask(delegate(AsyncResponse asyncResponse)
                {
                    // do nothing
                }, Driver, bOldState);
                var cmdResponse= cmd.RunSync();

                if (cmdResponse.HasErrors || cmdResponse.HasFailed)
                {
                    throw new Exception("Failed to command new copley controllers state.");
                }
            }
        }
        #endregion
    }
}
