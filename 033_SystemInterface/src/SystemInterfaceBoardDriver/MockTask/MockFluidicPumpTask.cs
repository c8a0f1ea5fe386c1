/*
 * Simulates a fluidic pump read. The scheduled task reports progress, stops if cancelled, then
 * fills the response with fixed buffer and immobilize pump pressures and temperatures and no
 * errors.
 */
#region Using statements

using System;
using SystemInterfaceBoardDriver.Concurrency;
using SystemInterfaceBoardDriver.Response;

#endregion

namespace SystemInterfaceBoardDriver.MockTask
{
    internal class MockFluidicPumpTask : AsyncTask<FluidicPumpResponse>
    {
        #region Constructors

        public MockFluidicPumpTask(Action<FluidicPumpResponse> callback, IDriver driver) : base(callback)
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
            // Every completed run returns the same numbers: 8 and 9.5 PSI, 30.5 and 31.25 degrees
            // C.
            Response.Errors = null;
            Response.BufferPumpPressureInPSI = 8;                   
            Response.ImmobilizePumpPressureInPSI = 9.5;
            Response.BufferPumpTemperatureInDegreesC = 30.5;
            Response.ImmobilizePumpTemperatureInDegreesC = 31.25;
        }

        #endregion

    }
}
