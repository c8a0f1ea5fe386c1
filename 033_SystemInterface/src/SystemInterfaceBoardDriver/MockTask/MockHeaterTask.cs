/*
 * Simulates a heater temperature read; each completed run reports the heater enabled at 30.0
 * degrees with no errors.
 */
#region Using statements

using System;
using SystemInterfaceBoardDriver.Concurrency;
using SystemInterfaceBoardDriver.Response;

#endregion

namespace SystemInterfaceBoardDriver.MockTask
{
    internal class MockHeaterTask : AsyncTask<HeaterResponse>
    {
        #region Constructors

        public MockHeaterTask(Action<HeaterResponse> callback, IDriver driver) : base(callback)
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
            // Heater is left alone, so the value GetHeaterTemperature set before Start stays in
            // the response.
            Response.Errors = null;
            Response.Enabled = true;
            Response.Temperature = 30.0;
        }

        #endregion

    }
}
