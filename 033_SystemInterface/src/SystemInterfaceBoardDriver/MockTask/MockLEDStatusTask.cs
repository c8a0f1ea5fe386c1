/*
 * Simulates an LED status read. The scheduled task reports progress and honours cancellation but
 * sets no fields, so the caller receives the response exactly as it was constructed.
 */
#region Using statements

using System;
using SystemInterfaceBoardDriver.Concurrency;
using SystemInterfaceBoardDriver.Response;

#endregion

namespace SystemInterfaceBoardDriver.MockTask
{
    internal class MockLEDStatusTask : AsyncTask<LEDStatusResponse>
    {
        #region Constructors

        public MockLEDStatusTask(Action<LEDStatusResponse> callback, IDriver driver)
            : base(callback)
        {
        }

        #endregion
		
		#region Abstract Members

        protected override void DoWork()
        {
            RaiseAsyncProgressCallback();
            CancelToken.ThrowIfCancellationRequested();
        }

        #endregion

    }
}
