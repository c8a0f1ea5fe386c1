/*
 * Provides no-op tasks for mock commands that return no data. When scheduled, both classes report
 * progress, stop if cancelled and clear Errors, leaving every other response field as constructed.
 */
#region Using statements

using System;
using SystemInterfaceBoardDriver.Concurrency;

#endregion

namespace SystemInterfaceBoardDriver.MockTask
{
    internal class MockTask : AsyncTask<AsyncResponse>
    {
        #region Constructors

        public MockTask(Action<AsyncResponse> callback, IDriver driver) : base(callback)
        {
        }

        #endregion
        #region Public Methods
        #endregion
		
		#region Abstract Members

        protected override void DoWork()
        {
            RaiseAsyncProgressCallback();
            CancelToken.ThrowIfCancellationRequested();
            Response.Errors = null;
        }

        #endregion

    }

    /// <summary>
    /// Generic form, used where the caller expects a specific response type such as
    /// ClampStatusResponse or FanStatusResponse; only Errors is touched.
    /// </summary>
    internal class MockTask<TResponse> : AsyncTask<TResponse> where TResponse : AsyncResponse
    {
        #region Constructors

        public MockTask(Action<TResponse> callback, IDriver driver) : base(callback)
        {
        }

        #endregion
        #region Public Methods
        #endregion
		
		#region Abstract Members

        protected override void DoWork()
        {
            RaiseAsyncProgressCallback();
            CancelToken.ThrowIfCancellationRequested();
            Response.Errors = null;
        }

        #endregion

    }
}
