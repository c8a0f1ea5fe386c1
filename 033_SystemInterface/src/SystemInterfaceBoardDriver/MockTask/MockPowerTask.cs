/*
 * Stands in for a power task without touching any hardware. It ignores the driver, raises one
 * progress callback, honours a pending cancellation, then reports no errors and echoes the
 * requested enable state.
 */
using System;
using nCounterHW.Shared.Types;
using SystemInterfaceBoardDriver.Concurrency;
using SystemInterfaceBoardDriver.Response;

namespace SystemInterfaceBoardDriver.MockTask
{
    internal class MockPowerTask : AsyncTask<PowerResponse>
    {
        public MockPowerTask(Action<PowerResponse> callback, IDriver driver, bool enable)
            : base(callback)
        {
            Enabled = enable;
        }

        private bool Enabled { get; set; }
        protected override void DoWork()
        {
            RaiseAsyncProgressCallback();
            // A pending cancellation throws here, before any response field is set.
            CancelToken.ThrowIfCancellationRequested();
            Response.Errors = null;
            Response.Enabled = Enabled;
        }
    }
}
