/*
 * Sets SystemReadinessStatus to 255 after reporting progress and checking cancellation, without
 * using the driver; unlike the valve and power tasks, it never assigns Errors.
 */
using System;
using SystemInterfaceBoardDriver.Concurrency;
using SystemInterfaceBoardDriver.Response;

namespace SystemInterfaceBoardDriver.MockTask
{
    internal class MockSystemReadinessStatusTask : AsyncTask<SystemReadinessResponse>
    {
        public MockSystemReadinessStatusTask( Action<SystemReadinessResponse> callback, IDriver driver )
        : base( callback ) { }

        protected override void DoWork()
        {
            RaiseAsyncProgressCallback();
            CancelToken.ThrowIfCancellationRequested();

            Response.SystemReadinessStatus = 255;
        }
    }
}
