using System;
using log4net;
using SystemInterfaceBoardDriver.Concurrency;

namespace SystemInterfaceBoardDriver.Tasks
{
    /// <summary>
    /// This task combines the GetFanStateTask and the EnableFansTask into a
    /// single functional unit so that other code can easily control a single fan
    /// without the need to first query the fans current state, modify that one one fan,
    /// then re-command the entire set.
    /// </summary>
    internal class EnableFanTask : AsyncTask<AsyncResponse>
    {
        #region Fields

        private readonly ILog _logger = LogManager.GetLogger(typeof(EnableFanTask));

        #endregion

        #region Constructors
        public EnableFanTask(Action<AsyncResponse> callback, IDriver driver,
            SYSTEM_FAN fan, bool enable)
            : base(callback)
        {
            Driver = driver;
            Fan = fan;
            Enable = enable;
        }
        #endregion

        #region Properties

        private bool Enable { get; set; }
        private SYSTEM_FAN Fan { get; set; }
        private IDriver Driver { get; set; }

        #endregion

        #region Methods

        /// <summary>
        /// Reads all fan states, changes only Fan, then commands all three fans together. The
        /// command is sent even when the fan already has the requested state.
        /// </summary>
        protected override void DoWork()
        {
            RaiseAsyncProgressCallback();

            CancelToken.ThrowIfCancellationRequested();

            var query = new GetFanStatusTask(delegate(Response.FanStatusResponse fscOut)
            {
                // do nothing
            }, Driver);
            var queryResponse = query.RunSync();

            if (queryResponse.HasErrors || queryResponse.HasFailed)
            {
                throw new Exception("Failed to query current fan state.");
            }

            // Set changes the query response in place. The IsHigh reads below then return the
            // requested state for Fan and the read state for the other two fans.
            queryResponse.Set(Fan, Enable);

            // Fan states are passed by position as FAN_1, FAN_2, FAN_3.
            var cmd = new EnableFansTask(delegate(AsyncResponse asyncResponse)
            {
                // do nothing 
            }, Driver, queryResponse.IsHigh(SYSTEM_FAN.FAN_1),
                queryResponse.IsHigh(SYSTEM_FAN.FAN_2), queryResponse.IsHigh(SYSTEM_FAN.FAN_3));
            var cmdResponse = cmd.RunSync();
            if (cmdResponse.HasErrors || cmdResponse.HasFailed)
            {
                throw new Exception("Failed to command new fan states.");
            }
        }
        #endregion
    }
}
