/*
 * Answers a card manifold valve read without touching the driver. All three valve bytes are fixed
 * at zero; DoWork only reports progress, checks cancellation and clears Errors.
 */
using System;
using SystemInterfaceBoardDriver.Concurrency;
using SystemInterfaceBoardDriver.Response;

namespace SystemInterfaceBoardDriver.MockTask
{
    internal class MockGetCardValveTask : AsyncTask<ValveResponse>
    {
        public MockGetCardValveTask( Action<ValveResponse> callback, IDriver driver )
            : base( callback )
        {
            // The module must be set before byte3, because byte3's setter stores a value only when
            // the module is the card manifold.
            Response.module = SYSTEM_MODULE.CARD_MANIFOLD;
            Response.byte1 = 0;
            Response.byte2 = 0;
            Response.byte3 = 0;
        }

        protected override void DoWork()
        {
            RaiseAsyncProgressCallback();
            CancelToken.ThrowIfCancellationRequested();

            // Assigning null still runs the Errors setter, which hands an empty device list to
            // CopleyErrorsInterface when one is attached.
            Response.Errors = null;
        }
    }
}
