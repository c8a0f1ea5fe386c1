/*
 * Carries the reference wavelength, reference power and measured power for an optical power meter
 * calibration; all start at zero.
 */
namespace SystemInterfaceBoardDriver.Response
{
    public class OPMCalibrationResponse : Concurrency.AsyncResponse
    {
        public OPMCalibrationResponse()
        {
            Errors = null;
        }

        public int RefWavelengthInNanoMeters { get; set; }
        public int RefPowerInNanoWatts { get; set; }
        public int MeasuredPowerInNanoWatts { get; set; }

    }

}
