/*
 * Answers a calibration request without using the driver or the three values. The response keeps
 * its default zero reference and measured values; DoWork only reports progress, checks
 * cancellation and clears Errors.
 */
using System;
using SystemInterfaceBoardDriver.Concurrency;
using SystemInterfaceBoardDriver.Response;

namespace SystemInterfaceBoardDriver.MockTask
{
    internal class MockOpticalPowerMeterCalibrationTask : AsyncTask<OPMCalibrationResponse>
    {
        public MockOpticalPowerMeterCalibrationTask( Action<OPMCalibrationResponse> callback, IDriver driver, string val1, string val2, string val3 )
        : base( callback ) { }

        protected override void DoWork()
        {
            RaiseAsyncProgressCallback();
            CancelToken.ThrowIfCancellationRequested();

            Response.Errors = null;
        }
    }
}
