/*
 * Holds one optical power meter reading, made up of a wavelength and a power.
 */
namespace SystemInterfaceBoardDriver.Response
{
    public class OpticalPowerMeterResponse : Concurrency.AsyncResponse
    {
        public OpticalPowerMeterResponse()
        {
            WavelengthMeasuredInNanometers = 0;
            MeasuredPowerInNanoWatts = 0;
            Errors = null;
        }

        public int WavelengthMeasuredInNanometers { get; set; }
        public int MeasuredPowerInNanoWatts { get; set; }

        public bool AmbientBaselinePerformed()
        {
            // A reading with both values at zero, which is also the state after construction, is
            // treated as the ambient baseline.
            return WavelengthMeasuredInNanometers == 0 && MeasuredPowerInNanoWatts == 0;
        }
    }

}
