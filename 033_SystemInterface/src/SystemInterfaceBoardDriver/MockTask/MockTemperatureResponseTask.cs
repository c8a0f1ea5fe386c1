/*
 * Simulates a module temperature read. After progress and a cancellation check, the task writes
 * 32.5 degrees into every temperature slot of the response and logs a debug line.
 */
#region Using statements

using System;
using SystemInterfaceBoardDriver.Concurrency;
using SystemInterfaceBoardDriver.Response;
using SystemInterfaceBoardDriver.Tasks;
using log4net;

#endregion

namespace SystemInterfaceBoardDriver.MockTask
{
    internal class MockTemperatureResponseTask : AsyncTask<ModuleTemperatureResponse>
    {
        #region Fields
        /// <summary>
        /// Entries go to the logger named for ModuleTemperatureTask, not this class.
        /// </summary>
        private readonly ILog _logger = LogManager.GetLogger(typeof(ModuleTemperatureTask));
        #endregion

        #region Constructors

        public MockTemperatureResponseTask(Action<ModuleTemperatureResponse> callback, IDriver driver) : base(callback)
        {
        }
        #endregion

        #region WorkerMethod

        protected override void DoWork()
        {
            RaiseAsyncProgressCallback();
            CancelToken.ThrowIfCancellationRequested();
            // No module is given to the task, so all slots below TEMPERATURE_RESPONSE_NUM are
            // filled, and 32.5 passes IsValid.
            for (var i = 0; i < (Int32)SYSTEM_MODULE.TEMPERATURE_RESPONSE_NUM; ++i)
            {
                Response.SetTemperature((SYSTEM_MODULE)i, 32.5);
            }
            _logger.Debug("Mock temperature response.");
        }
        #endregion


    }
}
