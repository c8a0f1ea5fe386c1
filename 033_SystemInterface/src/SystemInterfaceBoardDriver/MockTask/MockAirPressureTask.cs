/*
 * Simulates an air pressure read: when scheduled, the task reports progress, then writes fixed
 * readings of 70.0 PSI for pressure and 71.0 PSI for vacuum.
 */
#region Using statements

using System;
using SystemInterfaceBoardDriver.Concurrency;
using SystemInterfaceBoardDriver.Response;

#endregion

namespace SystemInterfaceBoardDriver.MockTask
{
    internal class MockAirPressureTask : AsyncTask<AirPressureResponse>
    {
        #region Constructors

        public MockAirPressureTask(Action<AirPressureResponse> callback, IDriver driver) : base(callback)
        {
        }

        #endregion

        #region Public Methods
        #endregion
		
		#region Abstract Members

        protected override void DoWork()
        {
            RaiseAsyncProgressCallback();
            // Throwing here on cancellation skips both assignments, so the response gets no
            // pressures.
            CancelToken.ThrowIfCancellationRequested();
            Response.PressurePumpPressureInPSI = 70.0;
            Response.VacuumPumpPressureInPSI = 71.0;
        }

        #endregion

    }
}
