/*
 * Ignores the request and data arguments and fills the configuration response with fixed values
 * after reporting progress and checking cancellation.
 */
using System;
using SystemInterfaceBoardDriver.Concurrency;
using SystemInterfaceBoardDriver.Response;

namespace SystemInterfaceBoardDriver.MockTask
{
    internal class MockOpticalPowerMeterMemoryTask : AsyncTask<OpmConfigurationResponse>
    {
        public MockOpticalPowerMeterMemoryTask( Action<OpmConfigurationResponse> callback, IDriver driver, string configurationRequest, string configurationData )
        : base( callback ) { }

        protected override void DoWork()
        {
            RaiseAsyncProgressCallback();
            CancelToken.ThrowIfCancellationRequested();

            // Every run returns these same values, whatever configuration was requested.
            Response.CalibrationDate = "20141207";
            Response.ResponsivityInNanoAw = 52055590;
            Response.ResponsivityValuesCleared = true;
            Response.SerialNumber = "12345678";
            Response.WavelengthInNanometers = 350;

            Response.Errors = null;
        }
    }
}
