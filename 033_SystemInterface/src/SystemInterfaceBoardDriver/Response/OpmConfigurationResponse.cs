/*
 * Holds an optical power meter's stored configuration. The constructor starts the numbers at zero,
 * the flag at false and the strings as empty rather than null, so readers need no null checks.
 */
namespace SystemInterfaceBoardDriver.Response
{
    public class OpmConfigurationResponse : Concurrency.AsyncResponse
    {
        public OpmConfigurationResponse()
        {
            WavelengthInNanometers = 0;
            ResponsivityInNanoAw = 0;
            ResponsivityValuesCleared = false;
            CalibrationDate = string.Empty;
            SerialNumber = string.Empty;
            Errors = null;
        }

        public int WavelengthInNanometers { get; set; }
        public int ResponsivityInNanoAw { get; set; }
        public bool ResponsivityValuesCleared { get; set; }
        public string CalibrationDate { get; set; }
        public string SerialNumber { get; set; }
    }

}
