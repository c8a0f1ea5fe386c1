using System;
using log4net;
using SystemInterfaceBoardDriver.Concurrency;
using SystemInterfaceBoardDriver.Response;

namespace SystemInterfaceBoardDriver.Tasks
{
    /// <summary>
    /// This task combines the GetPowerTask and the PowerDevicesTask into a
    /// single functional unit so that other code can easily turn on or off a single device
    /// without the need to first query the devices current power, modify that one one mask,
    /// then re-command the entire set.
    /// </summary>
    internal class PowerTask : AsyncTask<PowerResponse>
    {
        #region Fields

        private readonly ILog _logger = LogManager.GetLogger(typeof(PowerTask));

        #endregion
        #region Constructors

        public PowerTask(Action<PowerResponse> callback, IDriver driver, DEVICES device,
            bool enable)
            : base(callback)
        {
            Driver = driver;
            Device = device;
            Enable = enable;
        }

        #endregion

        #region Properties

        private IDriver Driver { get; set; }
        private DEVICES Device { get; set; }
        private bool Enable { get; set; }

        #endregion

        #region Methods
        /// <summary>
        /// Read-modify-write of the device power mask. For ALL_SYSTEM_DEVICES the query is skipped,
        /// because the whole mask is replaced anyway.
        /// </summary>
        protected override void DoWork()
        {
            RaiseAsyncProgressCallback();

            CancelToken.ThrowIfCancellationRequested();

            // Starts at zero so the ALL_SYSTEM_DEVICES path never depends on a read.
            var current = 0;

            if (Device != DEVICES.ALL_SYSTEM_DEVICES)
            {
                var query = new GetPowerTask(delegate(GetPowerResponse cscOut)
                {
                    // do nothing
                }, Driver);
                var queryResponse = query.RunSync();

                if (queryResponse.HasErrors || queryResponse.HasFailed)
                {
                    throw new Exception("Failed to query current device power states.");
                }

                current = queryResponse.GetEncodedState();
            }

            int mask;

            // ALL_SYSTEM_DEVICES bits do not exist as actual devices so clear all 
            // device (useful for closing) or turn on everything (useful for exposure)

            if (Device != DEVICES.ALL_SYSTEM_DEVICES)
            {
                // Example: current 0x0005 with mask 0x0002 gives 0x0007 when enabling. Disabling
                // leaves 0x0005 unchanged.
                mask = PowerMasks.GetMask(Device);
                if (Enable)
                {
                    current |= mask;
                }
                else
                {
                    current &= ~mask;
                }
            }
            else
            {
                if (Enable)
                {
                    // This is a fixed literal mask. A device bit outside this constant is not
                    // turned on by this path.
                    current = 0x017F;
                }
                else
                {
                    current = 0x0;
                }
            }

            // The command is always sent, even when the mask is unchanged.
            var cmd = new PowerDevicesTask(delegate(PowerResponse powOut)
            {
                // do nothing 
            }, Driver, current);
            var cmdResponse = cmd.RunSync();
            if (cmdResponse.HasErrors || cmdResponse.HasFailed)
            {
                throw new Exception("Failed to command new power states.");
            }
        }
        #endregion
    }
}
