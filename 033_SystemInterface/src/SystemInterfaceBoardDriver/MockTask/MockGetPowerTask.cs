/*
 * Answers a power status read without touching the driver. The Enabled dictionary stays empty, and
 * DoWork only reports progress, checks cancellation and clears Errors.
 */
using System;
using System.Collections.Generic;
using SystemInterfaceBoardDriver.Concurrency;
using SystemInterfaceBoardDriver.Response;

namespace SystemInterfaceBoardDriver.MockTask
{
    internal class MockGetPowerTask : AsyncTask<GetPowerResponse>
    {
        public MockGetPowerTask( Action<GetPowerResponse> callback, IDriver driver )
        : base( callback )
        {
            Response.Enabled = new Dictionary<DEVICES, bool>();
        }

        protected override void DoWork()
        {
            RaiseAsyncProgressCallback();
            CancelToken.ThrowIfCancellationRequested();

            Response.Errors = null;
        }
    }
}
