namespace TalviTo.AnalyzerLib
{
    #region namespaces

    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Threading;

    using log4net;
    using nCounterHW.Shared.Types;
    using SystemInterfaceBoardDriver;
    using SystemInterfaceBoardDriver.Concurrency;
    using SystemInterfaceBoardDriver.Response;

    #endregion

    /// <summary>
    /// Class for interacting with the Optical Power Meter.
    /// </summary>
    public class OpticalPowerMeter
    {
        #region declarations

        /// <summary>
        /// Logger
        /// </summary>
        private static readonly ILog Logger = LogManager.GetLogger(typeof(OpticalPowerMeter));

        /// <summary>
        /// Selectable OPM measurements.
        /// </summary>
        private enum OpmMeasurementSelection
        {
            /// <summary>Measure ambient light levels.</summary>
            AmbientBaseline,
            /// <summary>Measure red LED levels.</summary>
            RedLed,
            /// <summary>Measure green LED levels.</summary>
            GreenLed,
            /// <summary>Measure blue LED levels.</summary>
            BlueLed,
            /// <summary>No special selection, measure current state.</summary>
            NoSelection
        }

        /// <summary>
        /// Result returned when an OPM command fails.
        /// </summary>
        private const RESULT OpmCommandFailed = (RESULT)(-9814);

        /// <summary>
        /// Ambient light levels as the baseline for future measurements.
        /// </summary>
        private const String UseAmbientAsBaseline = "0";

        /// <summary>
        /// Red LED measurement request id (1).
        /// </summary>
        private const String MeasureRedLedPower = "1";

        /// <summary>
        /// Green LED measurement request id (2).
        /// </summary>
        private const String MeasureGreenLedPower = "2";

        /// <summary>
        /// Blue LED measurement request id (3).
        /// </summary>
        private const String MeasureBlueLedPower = "3";

        /// <summary>
        /// Request to clear all OPM responsivity values.
        /// </summary>
        private const String ClearAllResponsivityValuesRequest = "0";

        /// <summary>
        /// Id for the OPM serial number.
        /// </summary>
        private const String SerialNumberRequest = "1";

        /// <summary>
        /// Id for the OPM cal date.
        /// </summary>
        private const String CalibrationDateRequest = "2";

        /// <summary>
        /// Request value for Clearing all OPM calibration data.
        /// </summary>
        private const String ClearAllCalibrationData = "0";

        /// <summary>
        /// System Interface object
        /// </summary>
        static private SystemInterfaceBoardDriver.ISystemInterface SystemInterface;
        #endregion

        #region constructor

        /// <summary>
        /// Constructor for the OpticalPowerMeter class.
        /// </summary>
        /// <param name="simulate">Set simulation mode flag.</param>
        internal OpticalPowerMeter(bool simulate)
        {
            // The interface field is static, so every construction replaces it for all instances.
            // The last constructor call decides whether every OpticalPowerMeter talks to the mock
            // or the real board.
            SystemInterface = simulate ? new MockSystemInterfaceCreator().Create() : new SystemInterfaceCreator().Create();
        }
        #endregion

        /// <summary>
        /// Sets the OPM values to the ambient measurement.
        /// </summary>
        /// <returns>If success: RESULT.SUCCESS; else (if error): RESULT.FAIL.</returns>
        internal RESULT SetToAmbientMeasurement()
        {
            int wavelengthInNanometers, powerInNanowatts;
            bool ambientBaselinePerformed;
            // Success needs both a completed command and a response that reports the baseline was
            // taken. A completed command without that flag is still reported as OpmCommandFailed.
            if (GetOpticalPowerMeasurement(OpmMeasurementSelection.AmbientBaseline, out wavelengthInNanometers, out powerInNanowatts, out ambientBaselinePerformed) != RESULT.SUCCESS || !ambientBaselinePerformed)
            {
                return OpmCommandFailed;
            }

            return RESULT.SUCCESS;
        }

        /// <summary>
        /// Asynchronously retrieves the optical power measurement for a specified LED color.
        /// </summary>
        /// <param name="ledColor">LED color to read.</param>
        /// <param name="wavelengthInNanometers">The CZD-determined wavelength of measured LED value.</param>
        /// <param name="powerInNanowatts">The CZD-determined power of the measured LED value.</param>
        /// <returns>If success: returns RESULT.SUCCESS; else: returns RESULT.FAIL.</returns>
        /// <remarks>
        /// Color values are:  RED, GREENYELLOW, BLUE. No Inf support.
        /// </remarks>
        internal RESULT GetLedMeasurement(LightEngine.LED_COLOR ledColor, out int wavelengthInNanometers, out int powerInNanowatts)
        {
            // Colors other than RED, GREENYELLOW and BLUE keep NoSelection. That sends an empty
            // selection string, the same request the parameterless overload makes.
            OpmMeasurementSelection measurementSelection = OpmMeasurementSelection.NoSelection;
            switch (ledColor)
            {
                case LightEngine.LED_COLOR.RED:
                    measurementSelection = OpmMeasurementSelection.RedLed;
                    break;
                case LightEngine.LED_COLOR.GREENYELLOW:
                    measurementSelection = OpmMeasurementSelection.GreenLed;
                    break;
                case LightEngine.LED_COLOR.BLUE:
                    measurementSelection = OpmMeasurementSelection.BlueLed;
                    break;
            }

            bool ambientBaselinePerformed;
            // The baseline flag only has meaning for the ambient selection, so it is dropped here.
            RESULT result = GetOpticalPowerMeasurement(measurementSelection, out wavelengthInNanometers, out powerInNanowatts, out ambientBaselinePerformed);

            return result;
        }

        /// <summary>
        /// Asynchronously retrieves the optical power measurement of the light source in the current state.
        /// </summary>
        /// <param name="wavelengthInNanometers">Wavelength of measured in nanometers</param>
        /// <param name="powerInNanowatts">Power of light source in the current state.</param>
        /// <returns>If success: returns RESULT.SUCCESS; else: returns RESULT.FAIL.</returns>
        internal RESULT GetLedMeasurement(out int wavelengthInNanometers, out int powerInNanowatts)
        {
            bool ambientBaselinePerformed;
            RESULT result = GetOpticalPowerMeasurement(OpmMeasurementSelection.NoSelection, out wavelengthInNanometers, out powerInNanowatts, out ambientBaselinePerformed);

            return result;
        }

        /// <summary>
        /// Writes a responsivity value to the OPM for a given wavelength.
        /// </summary>
        /// <param name="wavelengthInNanometers">Wavelength in nanometers.</param>
        /// <param name="responsivityInNaw">Responsivity value in nW.</param>
        /// <returns>If success: returns RESULT.SUCCESS; otherwise, returns RESULT.FAIL.</returns>
        internal RESULT WriteResponsivityConfigurationValue(String wavelengthInNanometers, String responsivityInNaw)
        {
            return SetOPMConfiguration(wavelengthInNanometers, responsivityInNaw);
        }

        /// <summary>
        /// Writes the serial number to the OPM memory in standard [SN:XXXXXX] format.
        /// </summary>
        /// <param name="serialNumber">The OPM serial number string.</param>
        /// <returns>If success: returns RESULT.SUCCESS; otherwise, returns RESULT.FAIL.</returns>
        internal RESULT WriteSerialNumberConfigurationValue(String serialNumber)
        {
            return SetOPMConfiguration(SerialNumberRequest, serialNumber);
        }

        /// <summary>
        /// Writes the cal date to the OPM memory.
        /// </summary>
        /// <param name="formattedDate">The cal date in MM-dd-yyyy format.</param>
        /// <returns>If success: returns RESULT.SUCCESS; otherwise, returns RESULT.FAIL.</returns>
        internal RESULT WriteCalibrationDateConfigurationValue(String formattedDate)
        {
            return SetOPMConfiguration(CalibrationDateRequest, formattedDate);
        }

        /// <summary>
        /// Sends a Clear All request to the OPM
        /// </summary>
        /// <returns>If success: returns RESULT.SUCCESS; otherwise, returns RESULT.FAIL.</returns>
        internal RESULT ClearAllResponsivityConfigurationValues()
        {
            // Clear-all sends "0" as both request and data. The same string is also the ambient
            // selection id and the clear-calibration value, but each of those goes to a different
            // interface call.
            return SetOPMConfiguration(ClearAllResponsivityValuesRequest, ClearAllResponsivityValuesRequest);
        }

        /// <summary>
        /// Reads a responsivity value from the OPM.
        /// </summary>
        /// <param name="requestedWavelength">Wavelength for which responsivity is being requested.</param>
        /// <param name="responsivityWavelengthActual">The responsivity wavelength actual.</param>
        /// <param name="responsivity">Responsivity value.</param>
        /// <returns>If success: returns RESULT.SUCCESS; otherwise, returns RESULT.FAIL.</returns>
        internal RESULT ReadResponsivityConfigurationValue(Int32 requestedWavelength, out Int32 responsivityWavelengthActual, out Int32 responsivity)
        {
            // "0", "1" and "2" are the reserved request ids that GetOPMConfiguration dispatches
            // on. So a requested wavelength of 0, 1 or 2 returns success with both numeric outs
            // left at 0. Invariant culture keeps the digits in plain form on any locale, e.g. 630
            // becomes "630".
            string wavelength = requestedWavelength.ToString(CultureInfo.InvariantCulture);
            string responsivityString;
            bool responsivityValuesCleared;

            // For a wavelength request only the wavelength and responsivity outs carry data. The
            // string and the cleared flag stay at their defaults and are discarded.
            return GetOPMConfiguration(wavelength, out responsivityString, out responsivityWavelengthActual, out responsivity, out responsivityValuesCleared);
        }

        /// <summary>
        /// Reads the serial number value from the OPM.
        /// </summary>
        /// <param name="serialNumber">The serial number.</param>
        /// <returns>If success: returns RESULT.SUCCESS; otherwise, returns RESULT.FAIL.</returns>
        internal RESULT ReadSerialNumberConfigurationValue(out String serialNumber)
        {
            int wavelengthNa, responsivity;
            bool clearedFlag;

            // For the serial-number request only the string out is filled. The numeric outs stay 0
            // and are discarded.
            return GetOPMConfiguration(SerialNumberRequest, out serialNumber, out wavelengthNa, out responsivity, out clearedFlag);
        }

        /// <summary>
        /// Reads the cal date from the OPM.
        /// </summary>
        /// <param name="calibrationDate">The cal date.</param>
        /// <returns>If success: returns RESULT.SUCCESS; otherwise, returns RESULT.FAIL.</returns>
        internal RESULT ReadCalibrationDateConfigurationValue(out String calibrationDate)
        {
            int wavelengthNa, responsivity;
            bool clearedFlag;

            // As with the serial number, only the string out is filled for the date request.
            return GetOPMConfiguration(CalibrationDateRequest, out calibrationDate, out wavelengthNa, out responsivity, out clearedFlag);
        }

        /// <summary>
        /// Clears all OPM calibration values & resets cal flag.
        /// </summary>
        /// <returns>If success: returns RESULT.SUCCESS; otherwise, returns RESULT.FAIL.</returns>
        internal RESULT ClearAllCalibrationValues()
        {
            // Clearing is requested by sending "0" in all three calibration fields, through the
            // same call that writes a calibration point.
            return SetOpticalPowerCalibrationData(ClearAllCalibrationData, ClearAllCalibrationData, ClearAllCalibrationData);
        }

        /// <summary>
        /// Writes the cal point values to the OPM.
        /// </summary>
        /// <param name="refWavelengthInNanometers">The reference wavelength in nanometers.</param>
        /// <param name="refPowerInNanowatts">The reference power in nanowatts.</param>
        /// <param name="measuredPowerInNanowatts">The measured power in nanowatts.</param>
        /// <returns>If success: returns RESULT.SUCCESS; otherwise, returns RESULT.FAIL.</returns>
        internal RESULT WriteCalibrationPointValue(int refWavelengthInNanometers, int refPowerInNanowatts, int measuredPowerInNanowatts)
        {
            // Each value is sent as an invariant-culture decimal string, e.g. 630 nm, 1500 nW and
            // 1480 nW become "630", "1500" and "1480". Passing 0 for all three produces the same
            // arguments as ClearAllCalibrationValues.
            var val1 = refWavelengthInNanometers.ToString(CultureInfo.InvariantCulture);
            var val2 = refPowerInNanowatts.ToString(CultureInfo.InvariantCulture);
            var val3 = measuredPowerInNanowatts.ToString(CultureInfo.InvariantCulture);

            return SetOpticalPowerCalibrationData(val1, val2, val3);
        }

        /// <summary>
        /// Reads the cal point values from the OPM.
        /// </summary>
        /// <param name="calibrationPoint">The calibration point being requested.</param>
        /// <param name="refWavelengthInNanometers">The reference wavelength in nanometers.</param>
        /// <param name="refPowerInNanowatts">The reference power in nanowatts.</param>
        /// <param name="measuredPowerInNanowatts">The measured power in nanowatts.</param>
        /// <returns>If success: returns RESULT.SUCCESS; otherwise, returns RESULT.FAIL.</returns>
        internal RESULT ReadCalibrationPointValue(OpticalPowerMeterCalibrationPoint calibrationPoint, out int refWavelengthInNanometers, out int refPowerInNanowatts, out int measuredPowerInNanowatts)
        {
            return GetOpticalPowerCalibrationData(calibrationPoint, out refWavelengthInNanometers, out refPowerInNanowatts, out measuredPowerInNanowatts);
        }

        /// <summary>
        /// Gets the optical power measurement and wavelength for the currently selected LED
        /// or ambient measurement depending on the parameter passed.
        /// </summary>
        /// <param name="selection">Which measurement is being requested.</param>
        /// <param name="wavelengthInNanometers">The wavelength of the current OPM measurement.</param>
        /// <param name="powerInNanowatts">The power for the given point.</param>
        /// <param name="ambientBaselinePerformed"> flag set to true if ambient measurement was selection is performed. Returned only when  selection = "ambient measurement"</param>
        /// <returns>If success: returns RESULT.SUCCESS; or, RESULT.FAIL.</returns>
        private RESULT GetOpticalPowerMeasurement(OpmMeasurementSelection selection, out int wavelengthInNanometers, out int powerInNanowatts, out bool ambientBaselinePerformed)
        {
            // C# requires every out to be assigned on every path, including the catch. Presetting
            // here means callers see zeros and false on any failure.
            wavelengthInNanometers = 0;
            powerInNanowatts = 0;
            ambientBaselinePerformed = false;
            // No case below matches NoSelection, so for it the selection string stays empty.
            var selectString = string.Empty;

            switch (selection)
            {
                case OpmMeasurementSelection.AmbientBaseline:
                    selectString = UseAmbientAsBaseline;
                    break;
                case OpmMeasurementSelection.RedLed:
                    selectString = MeasureRedLedPower;
                    break;
                case OpmMeasurementSelection.GreenLed:
                    selectString = MeasureGreenLedPower;
                    break;
                case OpmMeasurementSelection.BlueLed:
                    selectString = MeasureBlueLedPower;
                    break;
            }

            try
            {
                // Out parameters cannot be used inside a lambda. The callback therefore writes to
                // these locals, and they are copied into the outs only after the wait ends.
                int wavelength = 0;
                int power = 0;
                bool baselinePerformed = false;
                bool completedSuccessfully = false;
                bool completedFailed = false;

                List<int> errors = new List<int>();

                SystemInterface.OpticalPowerMeterWrite(
                        response =>
                        {
                            switch (response.CurrentState)
                            {
                                case AsyncResponse.State.Completed:
                                    completedSuccessfully = true;
                                    break;
                                case AsyncResponse.State.Failed:
                                case AsyncResponse.State.TimedOut:
                                    completedFailed = true;
                                    break;
                            }
                            // The response's error list replaces the local one and is used only to
                            // build the failure message.
                            errors = response.Errors;
                            wavelength = response.WavelengthMeasuredInNanometers;
                            power = response.MeasuredPowerInNanoWatts;
                            baselinePerformed = response.AmbientBaselinePerformed();
                        },
                        selectString);

                // This loop makes the call synchronous for the caller. The thread polls about once
                // per millisecond and leaves only when the callback has reported Completed, Failed
                // or TimedOut. Other states seen by the callback only refresh the captured values.
                while (!completedSuccessfully && !completedFailed)
                {
                    Thread.Sleep(1);
                }

                // Values are copied only on Completed. On Failed or TimedOut the outs keep the
                // zeros and false set at the top.
                if (completedSuccessfully)
                {
                    wavelengthInNanometers = wavelength;
                    powerInNanowatts = power;
                    ambientBaselinePerformed = baselinePerformed;
                }
                else
                {
                    // Throwing routes the failure into the catch below, which logs it and returns
                    // OpmCommandFailed. The message is the response's error codes joined by
                    // commas, e.g. codes 12 and 40 give "12,40". An empty list gives an empty
                    // message.
                    throw new Exception(String.Join(",", errors.ToArray())); 
                }

                return RESULT.SUCCESS;
            }
            catch (Exception e)
            {
                // Every exception ends here, whether it comes from the interface call or from the
                // throw above. Callers only see the OpmCommandFailed code (-9814), and the error
                // codes appear only in the debug log.
                Logger.DebugFormat("Exception occurred during GetOpticalPowerMeasurement: " + e.Message);
                return OpmCommandFailed;
            }
        }

        /// <summary>
        /// Sets OPM configuration command parameters.
        /// </summary>
        /// <param name="configurationRequest">Configuration request parameter string.</param>
        /// <param name="configurationData">Configuration data parameter string.</param>
        /// <returns>If success: returns RESULT.SUCCESS; otherwise, returns RESULT.FAIL.</returns>
        private RESULT SetOPMConfiguration(string configurationRequest, string configurationData)
        {
            try
            {
                bool completedSuccessfully = false;
                bool completedFailed = false;

                List<int> errors = new List<int>();

                SystemInterface.OpticalPowerMeterMemory(
                        response =>
                        {
                            switch (response.CurrentState)
                            {
                                case AsyncResponse.State.Completed:
                                    completedSuccessfully = true;
                                    break;
                                case AsyncResponse.State.Failed:
                                case AsyncResponse.State.TimedOut:
                                    completedFailed = true;
                                    break;
                            }
                            errors = response.Errors;
                        },
                        configurationRequest,
                        configurationData);

                while (!completedSuccessfully && !completedFailed)
                {
                    Thread.Sleep(1);
                }

                // The loop only exits with one flag set, so checking the failed flag alone is
                // enough to tell success from failure.
                if (completedFailed)
                {
                    throw new Exception(String.Join(",", errors.ToArray()));
                }

                return RESULT.SUCCESS;
            }
            catch (Exception e)
            {
                Logger.DebugFormat("Exception occurred during SetOPMConfiguration: " + e.Message);
                return OpmCommandFailed;
            }
        }

        /// <summary>
        /// Gets the OPM configuration command parameters.
        /// </summary>
        /// <param name="configurationRequest">Configuration request parameter string.</param>
        /// <param name="configurationData">Variable returns configuration data parameter string.</param>
        /// <param name="responsivityWavelength">Responsitivity wavelength in nanometers.</param>
        /// <param name="responsivityValue">Responsitivity value in nanowatts.</param>
        /// <param name="responsivityValuesCleared">The responsivity values cleared.</param>
        /// <returns>If success: returns RESULT.SUCCESS; otherwise, returns RESULT.FAIL.</returns>
        private RESULT GetOPMConfiguration(string configurationRequest, out string configurationData, out int responsivityWavelength, out int responsivityValue, out bool responsivityValuesCleared)
        {
            // Outs are preset so a failure, or a request that does not fill them, returns an empty
            // string, zeros and false.
            configurationData = string.Empty;
            responsivityWavelength = 0;
            responsivityValue = 0;
            responsivityValuesCleared = false;

            try
            {
                int wavelength = 0;
                int responsivity = 0;
                bool valuesCleared = false;
                string serialNumber = string.Empty;
                string calibrationDate = string.Empty;

                bool completedSuccessfully = false;
                bool completedFailed = false;

                List<int> errors = new List<int>();

                // Reads go through the same memory call as writes, with an empty data string; the
                // request string alone selects what comes back.
                SystemInterface.OpticalPowerMeterMemory(
                        response =>
                        {
                            switch (response.CurrentState)
                            {
                                case AsyncResponse.State.Completed:
                                    completedSuccessfully = true;
                                    break;
                                case AsyncResponse.State.Failed:
                                case AsyncResponse.State.TimedOut:
                                    completedFailed = true;
                                    break;
                            }
                            // All response fields are captured whatever the request. The dispatch
                            // after the wait picks the ones that belong to it.
                            wavelength = response.WavelengthInNanometers;
                            responsivity = response.ResponsivityInNanoAw;
                            valuesCleared = response.ResponsivityValuesCleared;
                            serialNumber = response.SerialNumber;
                            calibrationDate = response.CalibrationDate;
                            errors = response.Errors;
                        },
                        configurationRequest,
                        string.Empty);

                while (!completedSuccessfully && !completedFailed)
                {
                    Thread.Sleep(1);
                }

                if (completedFailed)
                {
                    throw new Exception(String.Join(",", errors.ToArray()));  
                }

                // The request string alone decides which out value is filled. "0" gives the
                // cleared flag, "1" the serial number and "2" the calibration date. Any other
                // string is treated as a wavelength and gives wavelength and responsivity. Every
                // out not picked here keeps the default set at the top.
                if (configurationRequest == ClearAllResponsivityValuesRequest)
                {
                    responsivityValuesCleared = valuesCleared;
                }
                else if (configurationRequest == SerialNumberRequest)
                {
                    configurationData = serialNumber;
                }
                else if (configurationRequest == CalibrationDateRequest)
                {
                    configurationData = calibrationDate;
                }
                else
                {
                    responsivityWavelength = wavelength;
                    responsivityValue = responsivity;
                }

                return RESULT.SUCCESS;
            }
            catch (Exception e)
            {
                Logger.DebugFormat("Exception occurred during SetOPMConfiguration: " + e.Message);
                return OpmCommandFailed;
            }
        }

        /// <summary>
        /// Sets the calibration data to the optical power meter.
        /// </summary>
        /// <param name="val1">Request or wavelength.</param>
        /// <param name="val2">Requested or power.</param>
        /// <param name="val3">Null parameter or measured power.</param>
        /// <returns>If success: returns RESULT.SUCCESS; otherwise, returns RESULT.FAIL.</returns>
        private RESULT SetOpticalPowerCalibrationData(string val1, string val2, string val3)
        {
            try
            {
                bool completedSuccessfully = false;
                bool completedFailed = false;

                List<int> errors = new List<int>();

                SystemInterface.OpticalPowerMeterCalibration(
                        response =>
                        {
                            switch (response.CurrentState)
                            {
                                case AsyncResponse.State.Completed:
                                    completedSuccessfully = true;
                                    break;
                                case AsyncResponse.State.Failed:
                                case AsyncResponse.State.TimedOut:
                                    completedFailed = true;
                                    break;
                            }
                            errors = response.Errors;
                        },
                        val1,
                        val2,
                        val3);

                while (!completedSuccessfully && !completedFailed)
                {
                    Thread.Sleep(1);
                }

                if (completedFailed)
                {
                    throw new Exception(String.Join(",", errors.ToArray()));
                }

                return RESULT.SUCCESS;
            }
            catch (Exception e)
            {
                Logger.DebugFormat("Exception occurred during SetOpticalPowerCalibrationData: " + e.Message);
                return OpmCommandFailed;
            }
        }

        /// <summary>
        /// Gets the optical power calibration values for a specified calibration point.
        /// </summary>
        /// <param name="calibrationPoint">The calibration point being requested.</param>
        /// <param name="refWavelength">The reference wavelength.</param>
        /// <param name="refPower">The reference power.</param>
        /// <param name="measuredPower">The measured power.</param>
        /// <returns>If success: returns RESULT.SUCCESS; otherwise, returns RESULT.FAIL.</returns>
        private RESULT GetOpticalPowerCalibrationData(OpticalPowerMeterCalibrationPoint calibrationPoint, out int refWavelength, out int refPower, out int measuredPower)
        {
            refWavelength = 0;
            refPower = 0;
            measuredPower = 0;

            try
            {
                // Calibration points are numbered 1 to 6 in the order red, green, blue, with low
                // before high. A value outside these six cases stays 0 and is sent as "0".
                int calibrationPointAsInt = 0;
                switch (calibrationPoint)
                {
                    case OpticalPowerMeterCalibrationPoint.RedLow:
                        calibrationPointAsInt = 1;
                        break;
                    case OpticalPowerMeterCalibrationPoint.RedHigh:
                        calibrationPointAsInt = 2;
                        break;
                    case OpticalPowerMeterCalibrationPoint.GreenLow:
                        calibrationPointAsInt = 3;
                        break;
                    case OpticalPowerMeterCalibrationPoint.GreenHigh:
                        calibrationPointAsInt = 4;
                        break;
                    case OpticalPowerMeterCalibrationPoint.BlueLow:
                        calibrationPointAsInt = 5;
                        break;
                    case OpticalPowerMeterCalibrationPoint.BlueHigh:
                        calibrationPointAsInt = 6;
                        break;
                }

                // Setup request values
                var req = calibrationPointAsInt.ToString(CultureInfo.InvariantCulture);

                // A read passes the point number as the first field and leaves the other two
                // empty, whereas a write passes three numeric strings.
                string emptyString = string.Empty;
                string val2 = string.Empty;
                
                bool completedSuccessfully = false;
                bool completedFailed = false;
                List<int> errors = new List<int>();

                // Setup response values
                int wavelength = 0;
                int power = 0;
                int mPower = 0;

                SystemInterface.OpticalPowerMeterCalibration(
                        response =>
                        {
                            switch (response.CurrentState)
                            {
                                case AsyncResponse.State.Completed:
                                    completedSuccessfully = true;
                                    break;
                                case AsyncResponse.State.Failed:
                                case AsyncResponse.State.TimedOut:
                                    completedFailed = true;
                                    break;
                            }
                            errors = response.Errors;
                            wavelength = response.RefWavelengthInNanoMeters;
                            power = response.RefPowerInNanoWatts;
                            mPower = response.MeasuredPowerInNanoWatts;
                        },
                        req,
                        emptyString,
                        val2);

                // This is the same wait as in the other commands: only a terminal state reported
                // by the callback ends it.
                while (!completedSuccessfully && !completedFailed)
                {
                    Thread.Sleep(1);
                }

                if (completedSuccessfully)
                {
                    refWavelength = wavelength;
                    refPower = power;
                    measuredPower = mPower;
                }
                else
                {
                    throw new Exception(String.Join(",", errors.ToArray())); 
                }

                return RESULT.SUCCESS;
            }
            catch (Exception e)
            {
                Logger.DebugFormat("Exception occurred during GetOpticalPowerCalibrationData: " + e.Message);
                return OpmCommandFailed;
            }
        }
    }
}
