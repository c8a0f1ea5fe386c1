/*
 * Simulates a driver info query: the scheduled task reports progress, honours cancellation, and
 * puts a fixed version string into the response.
 */
#region Using statements

using System;
using SystemInterfaceBoardDriver.Concurrency;
using SystemInterfaceBoardDriver.Response;

#endregion

namespace SystemInterfaceBoardDriver.MockTask
{
    internal class MockSystemInterfaceBoardDriverInfoTask : AsyncTask<SystemInterfaceBoardDriverInfoResponse>
    {
        #region Constructors
        /// <summary>
        /// Version text returned by every completed run of this task.
        /// </summary>
        private const string DefaultVersion = "0.2014";

        public MockSystemInterfaceBoardDriverInfoTask(Action<SystemInterfaceBoardDriverInfoResponse> callback,
                                 IDriver driver) : base(callback)
        {

        }
        #endregion

        #region Abstract Methods

        protected override void DoWork()
        {
            RaiseAsyncProgressCallback();
            CancelToken.ThrowIfCancellationRequested();

            // Set after the cancellation check, so a cancelled task leaves Version unset.
            Response.Version = DefaultVersion;
        }

        #endregion
    }
}
