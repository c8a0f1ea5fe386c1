/*
 * Picks a fixed wavelength and power from the requested wavelength code "1", "2" or "3"; any other
 * code, including null, keeps the defaults set first. The driver argument is not used.
 */
using System;
using SystemInterfaceBoardDriver.Concurrency;
using SystemInterfaceBoardDriver.Response;

namespace SystemInterfaceBoardDriver.MockTask
{
    internal class MockOpticalPowerMeterWriteTask : AsyncTask<OpticalPowerMeterResponse>
    {
        public MockOpticalPowerMeterWriteTask( Action<OpticalPowerMeterResponse> callback, IDriver driver, string requestedWavelength )
            : base( callback )
        {
            RequestedWavelength = requestedWavelength;
        }

        private string RequestedWavelength { get; set; }
        protected override void DoWork()
        {
            RaiseAsyncProgressCallback();
            CancelToken.ThrowIfCancellationRequested();

            // These are the defaults for an unrecognized code, so "7" gives 624 nm and 98123456
            // nW, while "3" gives 462 nm with the same power.
            int wavelength = 624;
            int power = 98123456;

            if ( RequestedWavelength == "1" )
            {
                wavelength = 624;
                power = 15156875;
            }
            else if ( RequestedWavelength == "2" )
            {
                wavelength = 528;
                power = 23541122;
            }
            else if ( RequestedWavelength == "3" )
            {
                wavelength = 462;
                power = 98123456;
            }


            // Every branch yields nonzero values, so AmbientBaselinePerformed on this response
            // always returns false.
            Response.WavelengthMeasuredInNanometers = wavelength;
            Response.MeasuredPowerInNanoWatts = power;

            Response.Errors = null;
        }
    }
}
