/*
 * Simulates a bottle level read for the mock interface. The scheduled task reports progress and
 * stops if cancelled; otherwise it returns the response's own all-prepared value as the sensor
 * state.
 */
#region Using statements

using System;
using SystemInterfaceBoardDriver.Concurrency;
using SystemInterfaceBoardDriver.Response;

#endregion

namespace SystemInterfaceBoardDriver.MockTask
{
    internal class MockBottleLevelStatusTask : AsyncTask<BottleLevelStatusResponse>
    {
        #region Constructors

        public MockBottleLevelStatusTask(Action<BottleLevelStatusResponse> callback,
                                 IDriver driver) : base(callback)
        {
        }
        #endregion
		
		#region Abstract Members

        /// <summary>
        /// Task method to update the bottle level response.
        /// </summary>
        protected override void DoWork()
        {
            RaiseAsyncProgressCallback();
            CancelToken.ThrowIfCancellationRequested();
            // The value comes from the response itself, so the mock result follows whatever that
            // member holds.
            Response.BottleLevelSensors = Response.AllBottleSensorsPreparedForNextRun;
        }

        #endregion
    }
}
