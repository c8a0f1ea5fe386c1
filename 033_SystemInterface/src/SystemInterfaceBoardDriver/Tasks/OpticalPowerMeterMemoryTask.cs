using log4net;
using SystemInterfaceBoardDriver.Concurrency;
using SystemInterfaceBoardDriver.Response;
using System;
using System.Collections.Generic;
using System.Threading;

namespace SystemInterfaceBoardDriver.Tasks
{
    /// <summary>
    /// OM<ConfigRequest>,<ConfigData>
    /// Commands to store and retrieve configurations. The array in the SiB contains 16 memory
    /// locations, and uses the following organization:
    /// [0] – Number of entries in the array. Defaults to 3.
    /// [1] – Pointer to current position in array to add responsivity (Defaults to 3),
    /// [2] – If 0, at the time command is received, this field clears the [3 - (n -1)] positions in the
    ///       array, removing all stored responsivity readings. (n is the size of the array in number of
    ///       integers, e.g. 16). The size of the data area depends on memory size, and baseline
    ///       FLASH memory implementation will be for at least 16.
    /// [3] - The serial number of the optical power meter. This starts out at 0 and can be set with an:
    ///        OM3,<number>
    /// [4] - The date of the last calibration: OM4,<YYYYMMDD>
    /// [5+] – 1[1300][2530] - A 1300nm LED has a responsivity of 2530 nAW when viewed with the
    ///         Si photodiode.
    ///
    /// OM=<ConfigRequest>
    /// Returns the requested configuration index and the associated value
    /// </summary>
    class OpticalPowerMeterMemoryTask : AsyncTask<OpmConfigurationResponse>
    {
        private const string SeparatorString = ",";
        private const int OpmCommandDelayMs = 250;
        private const string OpticalPowerMeterMemoryWriteCommand = "OM";
        private const string OpticalPowerMeterMemoryReadCommand = "OM=";

        /// <summary>
        /// Only request indices 0, 1 and 2 get special handling. Any other index is read as a
        /// wavelength in nm, with its responsivity as the value.
        /// </summary>
        private const int ClearResponsivityData = 0;
        private const int SerialNumber = 1;
        private const int CalibrationDate = 2;

        readonly ILog _logger = LogManager.GetLogger(typeof(OpticalPowerMeterMemoryTask));

        public OpticalPowerMeterMemoryTask(Action<OpmConfigurationResponse> callback,
                                           IDriver driver,
                                           string configurationRequest,
                                           string configurationData) : base(callback)
        {
            ConfigurationRequest = configurationRequest;
            ConfigurationData = configurationData;
            Driver = driver;
        }

        private IDriver Driver { get; set; }
        private string ConfigurationRequest { get; set; }
        private string ConfigurationData { get; set; }

        protected override void DoWork()
        {
            RaiseAsyncProgressCallback();

            CancelToken.ThrowIfCancellationRequested();

            List<int> errors = null;
            // With no data this is a read ("OM=" plus the request). With data it is a write.
            if (string.IsNullOrEmpty(ConfigurationData))
            {
                EnforceOpmDelay();
                string[] responses;
                Driver.Read(OpticalPowerMeterMemoryReadCommand + ConfigurationRequest, out responses, out errors);
                // The reply must hold two fields: the index and its value.
                AssertResponseCount(responses, 2, @"OpticalPowerMeterMemory", OpticalPowerMeterMemoryReadCommand + ConfigurationRequest);

                Response.Errors = errors;
                var configurationRequestIndex = 0;
                // If the index fails to parse, nothing but Errors is set on the response.
                if (!int.TryParse(responses[0], out configurationRequestIndex))
                {
                    _logger.Error(@"Failure parsing the ConfigurationRequestIndex. Command: " + OpticalPowerMeterMemoryReadCommand + @" Response: " + string.Join(SeparatorString, responses));
                }
                else
                {
                    var configurationDataIndex = 0;
                    if (!int.TryParse(responses[1], out configurationDataIndex))
                    {
                        _logger.Error(@"Failure parsing the ConfigurationDataIndex. Command: " + OpticalPowerMeterMemoryReadCommand + @" Response: " + string.Join(SeparatorString, responses));
                    }
                    else
                    {
                        switch (configurationRequestIndex)
                        {
                            case ClearResponsivityData:
                                // Reports cleared only when the board returns 0 for this index.
                                Response.ResponsivityValuesCleared = (configurationDataIndex == 0);
                                break;

                            case SerialNumber:
                                // Stored as the decimal text of the integer, so leading zeros are
                                // lost.
                                Response.SerialNumber = configurationDataIndex.ToString();
                                break;

                            case CalibrationDate:
                                Response.CalibrationDate = configurationDataIndex.ToString();
                                break;

                            default:
                                // Here the request index itself is the wavelength, e.g. 1300, and
                                // the value is the responsivity.
                                Response.WavelengthInNanometers = configurationRequestIndex;
                                Response.ResponsivityInNanoAw = configurationDataIndex;
                                break;
                        }
                    }
                }

            }
            else
            {
                // For example, request "3" with data "1234" gives the payload "3,1234".
                var requestedConfigurationAndData = ConfigurationRequest + SeparatorString + ConfigurationData;
                EnforceOpmDelay();
                Driver.Write(OpticalPowerMeterMemoryWriteCommand, requestedConfigurationAndData, out errors);
            }

            // On the write path only the write's errors are reported.
            Response.Errors = errors;
        }

        private void EnforceOpmDelay()
        {
            Thread.Sleep(OpmCommandDelayMs);
        }
    }
}
