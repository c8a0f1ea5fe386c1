using log4net;
using SystemInterfaceBoardDriver.Concurrency;
using SystemInterfaceBoardDriver.Response;
using System;
using System.Collections.Generic;
using System.Threading;

namespace SystemInterfaceBoardDriver.Tasks
{
    /// <summary>
    /// Write command:
    /// {OP<RequestedWavelength>}
    /// The command accepts a nanometer wavelength as an argument. If it is not passed, the command
    /// simply returns the last result without turning the LED on or off.
    ///
    /// If the wavelength is valid, the board turns the specified LED on, performs a reading, and then
    /// turns the LED off. The command returns two values:
    /// {OP1300[[VALUE]<WavelengthMeasured>]},[VALUE]<MeasuredValue>
    ///
    /// WavelengthMeasured is an integer value of the nanometer value passed in.
    ///
    /// MeasuredValue is an integer value of nano-watts reported. The Optical Power Meter LED control
    /// array locations are built as follows:
    ///     [array location][nm wavelength][nAW for SI sensor]
    ///     [0] 1300 2530
    ///     [1] 1500 0
    ///     [2] 1550 0
    ///     [3] 1550 0
    ///     [4] 1650 0
    ///
    /// If the value passed is not in the list, the command returns an “OPBADVAL” response and does
    /// not change the LED settings. If the value is 0, the function assumes an incorrect return from
    /// the UART and sets the LED power based on the last successful command.
    ///
    /// If the command is issued with no argument, the command simply performs the #OP command on
    /// the same wavelength as the last time it was issued.
    ///
    /// Read Command
    ///     #OP
    /// If the OP command has been issued once already after a power cycle, #OP commands the SiB to:
    /// 1. Stores a current copy of the last wavelength tested with the #OP command
    /// 2. Issues the #OP Write command with that wavelength
    /// 3. Returns the saved wavelength and the resulting power level
    ///
    /// If the #OP command has not been issued after a power cycle (thus, there is no lastWavelength
    /// stored in memory from previously issued #OP commands), it sets the wavelength to 1300nm by
    /// issuing the#OP1300 command, and returns the response from that command:
    ///     {OP1300[VALUE]1300},[VALUE]<nanoWattsValue>
    ///
    /// where, 1300 is the value in nanometers of the wavelength tested, and nanoWattsValue is an
    /// integer value of nano-watts concluded to be emitted by the LED at 1300 (2530 by default)
    /// </summary>
    class OpticalPowerMeterWriteTask : AsyncTask<OpticalPowerMeterResponse>
    {
        private const string SeparatorString = ",";
        private const int OpmCommandDelayMs = 250;
        private const string OpticalPowerMeterWriteCommand = "OP";
        readonly ILog _logger = LogManager.GetLogger(typeof(OpticalPowerMeterWriteTask));

        public OpticalPowerMeterWriteTask(Action<OpticalPowerMeterResponse> callback,
                                          IDriver driver,
                                          string requestedWavelength) : base(callback)
        {
            RequestedWavelength = requestedWavelength;
            Driver = driver;
        }

        private IDriver Driver { get; set; }
        private string RequestedWavelength { get; set; }

        protected override void DoWork()
        {
            RaiseAsyncProgressCallback();

            CancelToken.ThrowIfCancellationRequested();

            List<int> errors = null;
            // With a wavelength, OP is written first to trigger a measurement. The read below
            // always follows to collect the result.
            if (!string.IsNullOrEmpty(RequestedWavelength))
            {
                EnforceOpmDelay();
                 // These errors are replaced by those of the read below, so only the read's errors
                 // reach the response.
                 Driver.Write(OpticalPowerMeterWriteCommand, RequestedWavelength, out errors);
            }

            // The 250 ms pause also separates the write from the read.
            EnforceOpmDelay();
            string[] responses;
            Driver.Read(OpticalPowerMeterWriteCommand, out responses, out errors);
            // The reply must carry two fields: the wavelength, then the power.
            AssertResponseCount(responses, 2, @"OpticalPowerMeterWrite", OpticalPowerMeterWriteCommand);

            int value;
            // Each field is parsed on its own. A failed field leaves its response property
            // untouched.
            if (!int.TryParse(responses[0], out value))
            {
                _logger.Error(@"Failure parsing the RequestedWavelengthIndex. Command: " + OpticalPowerMeterWriteCommand + @" Response: " + string.Join(SeparatorString, responses));
            }
            else
            {
                Response.WavelengthMeasuredInNanometers = value;
            }

            if (!int.TryParse(responses[1], out value))
            {
                _logger.Error(@"Failure parsing the MeasuredValueIndex. Command: " + OpticalPowerMeterWriteCommand + @" Response: " + string.Join(SeparatorString, responses));
            }
            else
            {
                Response.MeasuredPowerInNanoWatts = value;
            }

            Response.Errors = errors;
        }

        private void EnforceOpmDelay()
        {
           Thread.Sleep(OpmCommandDelayMs);
        }
    }
}
