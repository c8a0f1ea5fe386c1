using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using log4net;
using SystemInterfaceBoardDriver.Concurrency;
using SystemInterfaceBoardDriver.Response;

namespace SystemInterfaceBoardDriver.Tasks
{
    /// <summary>
    /// This class uses two commands:
    ///
    /// OC<ReferenceWavelengthIndex>,<ReferencePowerIndex>,<MeasuredPowerIndex>
    /// When issuing an OC command with a payload, the command turns the optical power meter SiB
    /// LEDs on, issues an OP command to the Optical Power Meter to take a measurement, then turns off.
    /// The index values for the three fields are all in the range of [0-4].
    ///
    /// ReferenceWavelengthIndex:
    /// The given index maps to the array of reference wavelength values under the OM command. Default is “0”
    /// LED0 is then turned on and the power measured.
    ///
    /// ReferencePowerIndex:
    /// The given index maps to the array of reference power values under the OM command. Default is “2”.
    /// This tells the Optical Power Meter what value it should expect to measure with LED0 on and a
    /// wavelength of 50mW (default value)- This is needed for the optical power meter to calibrate itself.
    /// When this value is reached, the SiB returns a “OCALOK” response. If Not, the SiB continues to
    /// increase the percentage of power applied to LED0, and check the response until the “OCALOK” response
    /// is received.
    ///
    /// MeasuredPowerIndex:
    /// This specifies whether the power reading for LED0 at 100% power is stored in Flash and used for
    /// power estimates of other wavelengths, or discarded. This allows the system to check calibration,
    /// without changing the actual calibration data. Possible values:
    ///     0 - Keep reading
    ///     1 - Store New Calibration. This is potentially dangerous as it will update the calibration data based
    ///         on the last reading. Should only be used in a controlled environment with an external power
    ///         meter.
    ///     2 - Store simple 0% calibration reading. Stores the current reading as the 0% power value, so if the
    ///         system is on in the ambient environment, it will still read 0 Power.
    ///
    /// When a payload command is issued, the SiB will respond with one of the following:
    ///
    ///     OCALOK,VALUE Success
    ///
    /// The ‘VALUE’ here is an integer representing the nanowatt value of the power reading based on the
    /// calibration. For example:
    ///     OC0,2,0
    /// Turn LED0 on, set 50mW As LED0 (defaults), take reading.
    ///     OCALOK,25342
    /// Power was 25.3uW.
    ///     OC0,3,0
    /// Turn LED0 on, reach Reference Level, and take reading.
    ///     OCALOK,55032
    /// Power level was 55uW.
    ///
    /// OC=<Reference WaveLengthIndex>,<ReferencePowerIndex>,<MeasuredPowerIndex>
    /// Reads the above parameters from memory. Should return the same as the last OC command issued. For example:
    ///     OC=0,2,0
    ///     OCALOK,0,2,0
    /// </summary>
    class OpticalPowerMeterCalibrationTask : AsyncTask<OPMCalibrationResponse>
    {
        private const string SeparatorString = ",";
        private const int OpmCommandDelayMs = 250;
        private const string OpticalPowerMeterCalibrationCommand = "OC";
        private const string OpticalPowerMeterCalibrationReadCommand = "OC=";
        readonly ILog _logger = LogManager.GetLogger(typeof(OpticalPowerMeterCalibrationTask));

        /// <summary>
        /// val1 to val3 are the three OC indices as text. Pass only val1 to read back, or all three
        /// to write.
        /// </summary>
        public OpticalPowerMeterCalibrationTask(Action<OPMCalibrationResponse> callback, IDriver driver, string val1, string val2, string val3) : base(callback)
        {
            Val1 = val1;
            Val2 = val2;
            Val3 = val3;
            Driver = driver;
        }
        private IDriver Driver { get; set; }
        private string Val1 { get; set; }
        private string Val2 { get; set; }
        private string Val3 { get; set; }

        protected override void DoWork()
        {
            RaiseAsyncProgressCallback();

            // Progress is raised first, but cancellation is still checked before any serial
            // traffic.
            CancelToken.ThrowIfCancellationRequested();

            List<int> errors = null;
            // Used as the write payload and in the log, e.g. "0,2,0".
            var inputValues =  string.Join(SeparatorString, Val1, Val2, Val3);
            // Only Val1 set: read path, which sends "OC=" followed by Val1.
            if (!string.IsNullOrEmpty(Val1) && string.IsNullOrEmpty(Val2) && string.IsNullOrEmpty(Val3))
            {
                // Every OPM command is preceded by a 250 ms pause. Keep it before each Driver
                // call.
                EnforceOpmDelay();

                string[] responses;
                Driver.Read(OpticalPowerMeterCalibrationReadCommand + Val1, out responses, out errors);
                // The reply must carry three fields, because they are indexed directly below.
                AssertResponseCount(responses, 3, @"OpticalPowerMeterCalibration", OpticalPowerMeterCalibrationReadCommand + Val1);

                Response.Errors = errors;
                var values = string.Join(SeparatorString, responses);
                var refWavelengthInNanoMeters = 0;
                var refPowerInNanoWatts = 0;
                var measuredPowerInNanoWatts = 0;

                // Parsing stops at the first failure. The failed field and all later ones stay 0,
                // while earlier ones keep their parsed values.
                if (!int.TryParse(responses[0], out refWavelengthInNanoMeters))
                {
                    _logger.Error(@"Failure parsing the RefWavelengthIndex. Command: " + OpticalPowerMeterCalibrationReadCommand + @" Response: " + values);
                }
                else if (!int.TryParse(responses[1], out refPowerInNanoWatts))
                {
                    _logger.Error(@"Failure parsing the RefPowerIndex. Command: " + OpticalPowerMeterCalibrationReadCommand + @" Response: " + values);
                }
                else if (!int.TryParse(responses[2], out measuredPowerInNanoWatts))
                {
                    _logger.Error(@"Failure parsing the MeasuredPowerIndex. Command: " + OpticalPowerMeterCalibrationReadCommand + @" Response: " + values);
                }

                // Assigned even after a parse failure, so a zero here can mean an unparsed field.
                Response.RefPowerInNanoWatts = refPowerInNanoWatts;
                Response.RefWavelengthInNanoMeters = refWavelengthInNanoMeters;
                Response.MeasuredPowerInNanoWatts = measuredPowerInNanoWatts;
            }
            else if (!string.IsNullOrEmpty(Val1) && !string.IsNullOrEmpty(Val2) && !string.IsNullOrEmpty(Val3))
            {
                EnforceOpmDelay();
                Driver.Write(OpticalPowerMeterCalibrationCommand, inputValues, out errors);
            }
            else
            {
                // Any other mix, such as Val2 without Val3, sends nothing, and Errors ends up
                // null.
                _logger.Error(@"Invalid input data for OpticalPowerMeterCalibration task: " + inputValues);
            }

            // On the read path this sets the same list again; on the invalid-input path it sets
            // null.
            Response.Errors = errors;
        }

        private void EnforceOpmDelay()
        {
            Thread.Sleep(OpmCommandDelayMs);
        }
    }
}
