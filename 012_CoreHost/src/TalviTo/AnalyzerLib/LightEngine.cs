/*
 * Drives the analyzer's light engine: three excitation LEDs switched through the system interface
 * board, the emission filter wheel, LED and module temperature reads, and the light engine power
 * supply. A simulate flag set at construction makes most hardware calls return success or fixed
 * values, and a separate flag skips only the filter wheel. A host constructs an instance, calls
 * Init and then Start, uses the public methods, and ends with Stop, which saves LED usage, and
 * Exit, which disposes the wheel. Each asynchronous board request uses a callback plus a polling
 * loop that blocks until the response completes. The response's error list is then checked for
 * over-current, multiple-LED and general light engine codes. Three instance flags record which LED
 * is on, while the power state and the board interface are static and shared by every instance.
 */
using log4net;
using nCounterHW.Shared.Types;
using TalviTo.AnalyzerLib.Properties;
using SystemInterfaceBoardDriver;
using SystemInterfaceBoardDriver.Concurrency;
using SystemInterfaceBoardDriver.Response;
using System;
using System.Collections.Generic;
using System.Threading;

namespace TalviTo.AnalyzerLib
{
    /// <summary>
    /// Analyzer light engine class.
    /// Emulation functionality is embedded in these class methods.
    /// </summary>
    public class LightEngine : IDisposable
    {
        #region Types

        /// <summary>Defines LED colors </summary>
        public enum LED_COLOR { BLUE, GREENYELLOW, RED, GREEN = GREENYELLOW, YELLOW = GREENYELLOW, LED_NONE = -1, WHITE = 3, EXT1 = GREENYELLOW /* the API test harness's (016) name */, GREENRED = GREENYELLOW, BACKGROUND = LED_NONE /* the service tool's (026) names */ };

        #endregion

        #region data members

        /// <summary>
        /// Class-wide log4net logger; unlike LogDebug it is not gated by _logLowLevelIO, so errors
        /// and info messages are always written.
        /// </summary>
        private static readonly ILog Logger = LogManager.GetLogger(typeof(LightEngine));

        /// <summary>Whether to log low-level device IO.</summary>
        private bool _logLowLevelIO = false;

        /// <summary>Simulate LightEngine on or off</summary>
        private readonly bool _simulate;

        /// <summary>Simulate Filter Wheel on or off</summary>
        private readonly bool _simulateFilterWheels;

        /// <summary> Tracks light engine power</summary>
        private static bool _powered = false;

        /// <summary>
        /// Board interface shared by all instances. Each constructor replaces it with a mock or a
        /// real one depending on its simulate flag, and EnablePower replaces it again with a real
        /// one from SystemInterfaceCreator. EnableLed, DisableLeds and the three-LED temperature
        /// read all go through this field.
        /// </summary>
        private static SystemInterfaceBoardDriver.ISystemInterface SystemInterface;

        /// <summary>Defines the emission filter colors </summary>
        public enum EMISSION_FILTER_COLOR
        {
            /// <summary>
            /// Members without an explicit value number from 0 in order, so BLUE is 0, GREEN 1,
            /// YELLOW 2, RED 3, CLEAR 4, CALIBRATION 8, INDETERMINATE 9 and POI_641_NM 13.
            /// </summary>
            BLUE,
            GREEN,
            YELLOW,
            RED,
            CLEAR,
            SHUTTER_1,
            SHUTTER_2,
            SHUTTER_3,
            CALIBRATION,
            INDETERMINATE,
            C_670_NM,
            IR_730_NM,
            IR_850_NM,
            POI_641_NM,
            /// <summary>
            /// From here on most names are aliases that share a value with a member above. G_567_NM
            /// equals GREEN (1), and NONE, OPEN and EMISSION_NONE all equal CLEAR (4). Switches and
            /// == comparisons cannot tell aliases apart.
            /// </summary>
            G_567_NM = GREEN,
            Y_595_NM = YELLOW,
            R_619_NM = RED,
            OPEN = CLEAR,
            EMISSION_NONE = CLEAR,
            /// <summary>
            /// X_RED through DYE_EMISSION_COLOR_0 take the explicit values 20 to 23, so no name
            /// uses 14 to 19.
            /// </summary>
            X_RED = 20,
            FAM = 21,
            WHITE = 22,
            DYE_EMISSION_COLOR_0 = 23,
            /// <summary>
            /// NEUTRAL equals CALIBRATION (8), which GetEmissionFilterColor reports when the wheel
            /// is at the configured ND slot.
            /// </summary>
            NEUTRAL = CALIBRATION,
            NONE = CLEAR
        }

        /// <summary>Defines the excitation filter colors </summary>
        public enum EXCITATION_FILTER_COLOR
        {
            /// <summary>
            /// GREEN is 0, YELLOW 1, INDETERMINATE 2, BLUE 3 and OPEN 4. EXCITATION_NONE, BLANK and
            /// INVALID below are aliases of OPEN or INDETERMINATE.
            /// </summary>
            GREEN,
            YELLOW,
            INDETERMINATE,
            BLUE,
            OPEN,
            EXCITATION_NONE = OPEN,
            BLANK = OPEN, INVALID = INDETERMINATE // the service tool's (026) names
        }

        /// <summary>
        /// Emission filter wheel, created in the constructor with only the filter-wheel simulation
        /// flag. Every filter read, move, start, stop and exit goes through it, and Dispose
        /// releases it.
        /// </summary>
        private FilterWheel _filterWheel;

        /// <summary>
        /// Set only after the board has accepted a RED enable with no error codes. EnableLed sets
        /// at most one of the three LED flags at a time, and DisableLeds clears all of them.
        /// </summary>
        private bool _redLedEnabled = false;

        /// <summary>
        /// Tracks LED_COLOR.GREENYELLOW, and therefore also GREEN, YELLOW, EXT1 and GREENRED, which
        /// share its value of 1.
        /// </summary>
        private bool _greenLedEnabled = false;

        /// <summary>
        /// Follows the same rules as _redLedEnabled, but for the blue LED.
        /// </summary>
        private bool _blueLedEnabled = false;

        /// <summary>
        /// Usage tracker taken from LedUsageTracker.Instance. EnableLed reports LedOn to it and
        /// DisableLeds reports LedOff for every color. Age reads hours from it, and Stop saves it.
        /// </summary>
        private readonly LedUsageTracker _ledUsageData;

        #endregion

        /// <summary>
        /// Logs debug output
        /// </summary>
        /// <param name="sMessage"></param>
        private void LogDebug(string sMessage)
        {
            // Gate for low-level traffic messages. _logLowLevelIO starts false, and messages sent
            // straight through Logger.Debug elsewhere are not affected by it.
            if (_logLowLevelIO)
            {
                Logger.Debug(sMessage);
            }
        }

        #region Public Object Methods

        /// <summary>Returns false if the LightEngine is not ready and true otherwise.</summary>
        public RESULT Ready(out Boolean readyState)
        {
            readyState = true;
            return RESULT.NO_ERROR;
        }

        /// <summary>Returns number of hours that the LED has been powered on</summary>
        public double Age(LED_COLOR channel)
        {
            // Reads accumulated on-time through GetLedHours. Aliases such as GREEN pass the same
            // value as GREENYELLOW, so they read the same channel.
            return GetLedHours(channel);
        }

        /// <summary>Resets the on time counter in the light engine</summary>
        public void AgeReset(LED_COLOR channel)
        {
            // Goes to LedUsageTracker.Instance directly, which is the same source the constructor
            // stored in _ledUsageData.
            LedUsageTracker.Instance.ResetLedUsageData(channel);
        }

        /// <summary>Updates the state of the analyzer class LED </summary>
        /// <param name="color">Color intensity of the LED </param>
        public RESULT TurnOn(LED_COLOR color)
        {
            // Starts as success, so in simulation the method returns NO_ERROR without touching the
            // board. An unsupported color that falls to the default case is only logged, and
            // retResult stays NO_ERROR.
            var retResult = RESULT.NO_ERROR;
            try
            {
                if (!_simulate)
                {
                    // The case labels cover every alias with value 0, 1 or 2, so
                    // TurnOn(LED_COLOR.YELLOW) reaches EnableLed as GREENYELLOW. WHITE (3),
                    // LED_NONE and BACKGROUND (-1) go to the default case.
                    switch (color)
                    {
                        case LED_COLOR.BLUE:
                        case LED_COLOR.RED:
                        case LED_COLOR.GREENYELLOW:
                            // EnableLed returns board error codes but throws on a failed response,
                            // and the catch below turns any throw into ERROR_SIB_STOP. A
                            // successful enable marks only this LED as on and clears the other two
                            // flags.
                            retResult = EnableLed(color);
                            if (retResult != RESULT.NO_ERROR)
                            {
                                Logger.ErrorFormat("Failed to enable the {0} LED.", color);
                            }
                            break;
                        default:
                            Logger.ErrorFormat("Invalid color intensity request: {0}", color);
                            break;
                    }
                }
            }
            catch (Exception e)
            {
                Logger.Error(e.Message);
                return RESULT.ERROR_SIB_STOP;
            }

            return retResult;
        }

        /// <summary>Turns off all LEDs</summary>
        public RESULT TurnOff()
        {
            try
            {
                if (!_simulate)
                {
                    // DisableLeds throws on an unsuccessful board response, and that surfaces here
                    // as ERROR_SIB_STOP. In simulation nothing is sent and NO_ERROR is returned.
                    DisableLeds();
                }
            }
            catch (Exception)
            {
                return RESULT.ERROR_SIB_STOP;
            }
            return RESULT.NO_ERROR;
        }

        /// <summary>Updates the state of the analyzer class LED at a given intensity</summary>
        /// <param name="channel">Color of the LED</param>
        /// <param name="ledIntensity">LED intensity</param>
        public RESULT SetIntensity(LED_COLOR channel, byte ledIntensity)
        {
            Logger.Info("SetIntensity() is not implemented for Gen III production.");
            return RESULT.NO_ERROR;
        }

        /// <summary>Not implemented; always returns 0.</summary>
        /// <param name="color">Requested LED color</param>
        /// <returns>always 0</returns>
        public byte GetIntensity(LED_COLOR color)
        {
            Logger.Info("GetIntensity() is not implemented for Gen III production.");
            return 0;
        }

        /// <summary>Returns the temperature in degrees C</summary>
        public RESULT ReadTemperature(out Double temperature)
        {
            // Zeroed first so that every return path, including the exception path, leaves a
            // defined value.
            temperature = 0.0;
            try
            {
                if (!_simulate)
                {
                    // Error codes from the module temperature read pass straight through. That
                    // method catches its own exceptions and reports them as UNSPECIFIED_ERROR, so
                    // the catch here rarely sees one.
                    return GetLightEngineTemperature(out temperature);
                }
                else
                {
                    // Fixed reading that is returned only in simulation.
                    temperature = 21.0;
                }
            }
            catch (Exception)
            {
                return RESULT.ERROR_SIB_STOP;
            }

            return RESULT.NO_ERROR;
        }

        /// <summary>Returns the temperature of the specified LED in degrees C</summary>
        public RESULT ReadTemperature(LED_COLOR color, out Double temperature)
        {
            temperature = 0.0;
            try
            {
                if (!_simulate)
                {
                    // Picks one LED from the three-LED read. In simulation this branch is skipped,
                    // and temperature is returned as 0.0 with NO_ERROR. Calling GetLedTemperature
                    // directly gives the simulated per-LED values instead.
                    return GetLedTemperature(color, out temperature);
                }
            }
            catch (Exception)
            {
                return RESULT.ERROR_SIB_STOP;
            }

            return RESULT.NO_ERROR;
        }

        /// <summary>Retrieves the color of the excitation</summary>
        public RESULT GetExcitationFilterColor(out LightEngine.EXCITATION_FILTER_COLOR color)
        {
            Logger.Info("GetExcitationFilterColor NOT IMPLEMENTED FOR GEN3 PRODUCTION!");
            color = LightEngine.EXCITATION_FILTER_COLOR.INDETERMINATE;
            return RESULT.NO_ERROR;
        }

        /// <summary>Retrieves the color of the emission filter</summary>
        public RESULT GetEmissionFilterColor(out LightEngine.EMISSION_FILTER_COLOR color)
        {
            // Simulation reports RED without touching the wheel.
            if (_simulate)
            {
                color = LightEngine.EMISSION_FILTER_COLOR.RED;
                return RESULT.NO_ERROR;
            }

            LogDebug("Getting current emission filter color...");
            int position;
            var result = _filterWheel.ReadSlotIndex(out position);

            // A failed slot read is returned unchanged, with color set to INDETERMINATE.
            if (result != RESULT.NO_ERROR)
            {
                color = LightEngine.EMISSION_FILTER_COLOR.INDETERMINATE;
                return result;
            }

            // Slot indexes come from configuration and are checked in this order, so if two
            // settings hold the same index the earlier color wins. Only these six colors, or
            // INDETERMINATE for an unmatched slot, can come back. Example: if
            // FilterWheelPositionIndexRed is 3, no earlier setting is 3 and the wheel reads 3,
            // color is RED.
            if (position == Settings.Default.FilterWheelPositionIndexBlue)
            {
                color = LightEngine.EMISSION_FILTER_COLOR.BLUE;
            }
            else if (position == Settings.Default.FilterWheelPositionIndexGreen)
            {
                color = LightEngine.EMISSION_FILTER_COLOR.GREEN;
            }
            else if (position == Settings.Default.FilterWheelPositionIndexYellow)
            {
                color = LightEngine.EMISSION_FILTER_COLOR.YELLOW;
            }
            else if (position == Settings.Default.FilterWheelPositionIndexRed)
            {
                color = LightEngine.EMISSION_FILTER_COLOR.RED;
            }
            else if (position == Settings.Default.FilterWheelPositionIndexClear)
            {
                color = LightEngine.EMISSION_FILTER_COLOR.CLEAR;
            }
            else if (position == Settings.Default.FilterWheelPositionIndexND)
            {
                color = LightEngine.EMISSION_FILTER_COLOR.CALIBRATION;
            }
            else
            {
                // An unmatched slot still ends in NO_ERROR, so callers must check the color as
                // well as the result.
                color = LightEngine.EMISSION_FILTER_COLOR.INDETERMINATE;
            }

            this.LogDebug(string.Format("Emission FW currently at {0} position.", color));
            return RESULT.NO_ERROR;
        }

        /// <summary>
        /// Gets the current position index for the emission filter wheel.
        /// </summary>
        /// <param name="position">Resulting position index (0-7) when successful.</param>
        /// <returns>Success or error code.</returns>
        private RESULT GetEmissionFilterPosition(out int position)
        {
            // In simulation the position is always 0. A comparison against the read-back position,
            // such as the one in SetFilterWheelEmissionPosition, therefore matches only index 0
            // there.
            if (_simulate)
            {
                position = 0;
                return RESULT.NO_ERROR;
            }

            LogDebug("Getting current emission filter position...");
            int currentPosition;
            var result = _filterWheel.ReadSlotIndex(out currentPosition);
            // On a failed read, position is also set to 0, so callers must check the result before
            // trusting the value.
            if (result != RESULT.NO_ERROR)
            {
                position = 0;
                return result;
            }

            position = currentPosition;
            Logger.DebugFormat("Emission FW currently at {0} position.", currentPosition);
            return RESULT.NO_ERROR;
        }

        /// <summary>Sets the filter to the specified color</summary>
        public RESULT SetFilterColor(LightEngine.EMISSION_FILTER_COLOR emissionColor)
        {
            RESULT retValue;

            // Full simulation and filter-wheel-only simulation both skip the move and report
            // success.
            if (_simulate)
            {
                retValue = RESULT.NO_ERROR;
            }
            else if (_simulateFilterWheels)
            {
                retValue = RESULT.NO_ERROR;
            }
            else
            {
                try
                {
                    // SetFilterWheelEmissionColor both moves and verifies the wheel. It returns
                    // codes for move and verify failures and throws on anything else, which is
                    // mapped below to ERROR_SIB_MOVE_EMISSION_FILTER_WHEEL.
                    retValue = SetFilterWheelEmissionColor(emissionColor);
                }
                catch (Exception ex)
                {
                    Logger.Error(ex.Message);
                    retValue = RESULT.ERROR_SIB_MOVE_EMISSION_FILTER_WHEEL;
                }
            }

            return retValue;
        }

        /// <summary>Sets the excitation and emission filters to the specified colors</summary>
        public RESULT SetFilterColors(LightEngine.EXCITATION_FILTER_COLOR excitationColor,
                                      LightEngine.EMISSION_FILTER_COLOR emissionColor)
        {
            RESULT retValue;

            // Uses the same simulation precedence as SetFilterColor, and moves and verifies the
            // emission wheel the same way.
            if (_simulate)
            {
                retValue = RESULT.NO_ERROR;
            }
            else if (_simulateFilterWheels)
            {
                retValue = RESULT.NO_ERROR;
            }
            else
            {
                try
                {
                    retValue = this.SetFilterWheelEmissionColor(emissionColor);
                    Logger.Info("Excitation Filter not used for GEN3 PRODUCTION.");
                }
                catch (Exception ex)
                {
                    Logger.Error(ex.Message);
                    retValue = RESULT.ERROR_SIB_MOVE_EMISSION_FILTER_WHEEL;
                }
            }

            return retValue;
        }


        /// <summary>Return LED hours usage</summary>
        /// <param name="color">Color of the LED</param>
        /// <returns>Returns the hours that LED has been in the on state.</returns>
        public double GetLedHours(LED_COLOR color)
        {
            // Reads from the tracker captured at construction.
            return _ledUsageData.GetLedHours(color);
        }
        #endregion

        #region Public Static Properties

        /// <summary>
        /// Enables or disables the light engine power supply.
        /// </summary>
        /// <param name="enable">true for enable and false for disable</param>
        /// <returns>Success or error code.</returns>
        internal static RESULT EnablePower(bool enable)
        {
            // Creates a real interface on every call and stores it in the shared static field, so
            // all instances use it afterwards, whatever the constructor chose.
            SystemInterface = new SystemInterfaceCreator().Create();
            var result = SystemInterface.EnablePower(DEVICES.LIGHT_ENGINE_POWER_SUPPLY, enable);
            if (result == RESULT.NO_ERROR)
            {
                // _powered changes only when the board accepts the request. Example: a rejected
                // EnablePower(false) leaves it true.
                _powered = enable;
            }

            return result;
        }

        internal static bool IsPowered()
        {
            // Reflects whichever ran last: a successful EnablePower, or the simulate flag of the
            // most recently constructed instance. Both write this shared static.
            return _powered;
        }

        #endregion Public Static Properties

        #region Constructor

        /// <summary>LightEngine Constructor</summary>
        /// <param name="simulate">Indicates whether to simulate the light engine.</param>
        /// <param name="simulateFilterWheels">Indicates whether to simulate the filter wheel.</param>
        internal LightEngine(bool simulate, bool simulateFilterWheels)
        {
            // Sets both the instance flag and the shared static _powered. A simulated engine
            // therefore reports as powered, and constructing a real one sets _powered to false
            // until EnablePower(true) succeeds.
            _powered = _simulate = simulate;
            // Uses a mock interface when simulating and a real one otherwise. This replaces the
            // interface that any earlier instance set.
            SystemInterface = _simulate ? new MockSystemInterfaceCreator().Create() : new SystemInterfaceCreator().Create();

            _simulateFilterWheels = simulateFilterWheels;
            // The wheel receives only the filter-wheel flag, not the full simulate flag.
            _filterWheel = new FilterWheel(_simulateFilterWheels);
            _ledUsageData = LedUsageTracker.Instance;
        }

        /// <summary>Standard initialization</summary>
        internal RESULT Init()
        {
            RESULT result;
            try
            {
                // Simulation skips all hardware initialization.
                if (_simulate)
                {
                    return RESULT.NO_ERROR;
                }

                // The wheel is initialized first. If that fails, Init returns before the
                // illumination board step.
                if (!_simulateFilterWheels)
                {
                    result = InitializeFilterWheel();
                    if (result != RESULT.NO_ERROR)
                    {
                        return result;
                    }
                }

                result = InitializeIlluminationBoard();
                if (result != RESULT.NO_ERROR)
                {
                    return result;
                }
            }
            catch (Exception ex)
            {
                // Any exception from either step becomes ERROR_SIB_INIT.
                Logger.Error(ex.Message);
                return RESULT.ERROR_SIB_INIT;
            }

            return result;
        }


        /// <summary>Perform start up device operations</summary>
        /// <returns>Success or error code.</returns>
        internal RESULT Start()
        {
            // Runs only against hardware: the wheel starts before the LEDs are forced off, and the
            // first failure is returned.
            if (!_simulate)
            {
                if (!_simulateFilterWheels)
                {
                    var result = _filterWheel.Start();
                    if (result != RESULT.NO_ERROR)
                    {
                        return result;
                    }
                }
                // DisableLeds sends the off command only if an LED flag is set. On a fresh
                // instance all flags are false, so this only clears the flags and reports LedOff
                // to the tracker. It throws on a failed board response, and Start does not catch
                // that.
                var disableResult = DisableLeds();
                if (disableResult != RESULT.NO_ERROR)
                {
                    return disableResult;
                }
            }
            return RESULT.NO_ERROR;
        }


        /// <summary>Perform clean up device opperations.</summary>
        /// <returns>Success or error code.</returns>
        internal RESULT Stop()
        {
            try
            {
                if (!_simulate)
                {
                    if (!_simulateFilterWheels)
                    {
                        // Uses the same order as Start: the wheel first, then the LEDs. Returning
                        // early on a wheel failure skips both the LED shutdown and the usage save.
                        var filterWheelStopResult = _filterWheel.Stop();
                        if (filterWheelStopResult != RESULT.NO_ERROR)
                        {
                            return filterWheelStopResult;
                        }
                    }
                    var stopDiableLeds = DisableLeds();
                    if (stopDiableLeds != RESULT.NO_ERROR)
                    {
                        return stopDiableLeds;
                    }
                    // Saved last, after DisableLeds has reported LedOff for every color.
                    _ledUsageData.SaveLedUsageData();
                }
            }
            catch (Exception ex)
            {
                // Any exception, including those thrown by DisableLeds, becomes ERROR_SIB_STOP.
                Logger.Error(ex.Message);
                return RESULT.ERROR_SIB_STOP;
            }
            return RESULT.NO_ERROR;
        }


        /// <summary>Cleans up the light engine before shutting down application</summary>
        internal void Exit()
        {
            try
            {
                // In simulation nothing is exited or disposed.
                if (!_simulate)
                {
                    if (!_simulateFilterWheels)
                    {
                        _filterWheel.Exit();
                    }
                    // Dispose releases the filter wheel after the wheel's own Exit has run.
                    Dispose();
                }
            }
            catch (Exception ex)
            {
                // Exit returns nothing, so errors are only logged and the caller cannot see them.
                Logger.Error(ex.Message);
            }
        }
        #endregion

        #region Private methods

        private RESULT InitializeFilterWheel()
        {
            Logger.Debug("Starting Filter Wheel initialization.");
            RESULT result = _filterWheel.Init();
            Logger.Debug("Finished Filter Wheel initialization.");
            return result;
        }


        private RESULT InitializeIlluminationBoard()
        {
            Logger.Debug("Illumination Board initialization - No Action Taken.");
            return RESULT.NO_ERROR;
        }

        /// <summary>
        /// Sets the emission filter color by pre-defined color (from config settings).
        /// </summary>
        /// <param name="color">The emission color of the fluorophore excited by the light engine.</param>
        /// <returns>Success or error code.</returns>
        private RESULT SetFilterWheelEmissionColor(LightEngine.EMISSION_FILTER_COLOR color)
        {
            try
            {
                Logger.DebugFormat("Setting Filter Wheel Emission Color: {0}", color);
                int position;
                // MoveTo reports the slot it moved to in position, but the check below reads the
                // wheel again rather than using that value.
                RESULT result = _filterWheel.MoveTo(color, out position);
                if (result != RESULT.NO_ERROR)
                {
                    Logger.Error("Failed to set filter color: " + color);
                    return result;
                }

                LightEngine.EMISSION_FILTER_COLOR actualColor;
                // The check reads the slot back through GetEmissionFilterColor and compares
                // colors. It can pass only for BLUE, GREEN, YELLOW, RED, CLEAR or CALIBRATION and
                // their aliases, such as OPEN or NEUTRAL, so any other requested color ends in
                // ERROR_SIB_VERIFY_FILTER. Example: moving to NONE passes when the wheel reads
                // back the configured clear index.
                if (this.GetEmissionFilterColor(out actualColor) == RESULT.NO_ERROR && actualColor == color)
                {
                    return RESULT.NO_ERROR;
                }

                Logger.Error("Failed to verify filter state.");
                return RESULT.ERROR_SIB_VERIFY_FILTER;
            }
            catch (Exception ex)
            {
                Logger.Error(ex.Message);
                // Every exception is replaced by one that names the color. SetFilterColor and
                // SetFilterColors catch it and return ERROR_SIB_MOVE_EMISSION_FILTER_WHEEL.
                throw new Exception("Unable to set Emission Filter color: " + color);
            }
        }

        /// <summary>
        /// Sets the emission filter color by position index of the filter wheel (0-7).
        /// </summary>
        /// <param name="index">The index (position) of the filter wheel.</param>
        /// <returns>Success or error code.</returns>
        public RESULT SetFilterWheelEmissionPosition(int index)
        {
            try
            {
                Logger.DebugFormat("Setting Filter Wheel Position: {0}", index);
                // An index with a magnitude above 7, such as 8, is rejected before the wheel
                // moves.
                if (Math.Abs(index) > 7)
                {
                    return RESULT.ERROR_SIB_MOVE_EMISSION_FILTER_WHEEL;
                }

                var result = _filterWheel.MoveTo(index);
                if (result != RESULT.NO_ERROR)
                {
                    Logger.Error("Failed to move filter wheel to index " + index);
                    return result;
                }

                int actualIndex;
                // The check reads the slot index again. A read error or a different index gives
                // ERROR_SIB_VERIFY_FILTER.
                if (GetEmissionFilterPosition(out actualIndex) == RESULT.NO_ERROR && actualIndex == index)
                {
                    return RESULT.NO_ERROR;
                }

                Logger.Error("Failed to verify filter wheel position.");
                return RESULT.ERROR_SIB_VERIFY_FILTER;
            }
            catch (Exception ex)
            {
                Logger.Error(ex.Message);
                // This public method throws, rather than returning a code, whenever the move or
                // the read-back throws.
                throw new Exception("Unable to set Emission Filter Position: " + index);
            }
        }

        /// <summary>Turns on requested color/intensity led</summary>
        /// <param name="channel">Required LED color intensity state</param>
        private RESULT EnableLed(LED_COLOR channel)
        {
            var ledColorState = SystemInterfaceBoardDriver.LED_COLOR.OFF;

            // Maps this class's enum onto the board driver's own LED_COLOR, with GREENYELLOW
            // mapped to the driver's GREEN.
            switch (channel)
            {
                case LED_COLOR.RED:
                    // If this LED is already flagged on, no board command is sent and the usage
                    // tracker is not touched.
                    if (_redLedEnabled)
                    {
                        LogDebug("Red LED already ON, no change required.");
                        return RESULT.NO_ERROR;
                    }
                    Logger.Info("Enabling RED LED.");
                    ledColorState = SystemInterfaceBoardDriver.LED_COLOR.RED;
                    break;
                case LED_COLOR.BLUE:
                    if (_blueLedEnabled)
                    {
                        LogDebug("Blue LED already ON, no change required.");
                        return RESULT.NO_ERROR;
                    }
                    Logger.Info("Enabling BLUE LED.");
                    ledColorState = SystemInterfaceBoardDriver.LED_COLOR.BLUE;
                    break;
                case LED_COLOR.GREENYELLOW:
                    if (_greenLedEnabled)
                    {
                        LogDebug("Green LED already ON, no change required.");
                        return RESULT.NO_ERROR;
                    }
                    Logger.Info("Enabling GREEN LED.");
                    ledColorState = SystemInterfaceBoardDriver.LED_COLOR.GREEN;
                    break;
                // Reached for WHITE and the -1 values. This throw is outside the try below, so it
                // is not wrapped again. TurnOn never reaches it, because its own switch filters
                // out those colors.
                default:
                    var errMsg = string.Format("Bad color enable request: {0}", ledColorState);
                    Logger.Error(errMsg);
                    throw new Exception(errMsg);
            }

            try
            {
                bool bComplete = false;
                AsyncResponse response = null;
                // The callback may fire before the request completes. Only a completed response is
                // kept, and only that sets bComplete.
                SystemInterface.ActivateLED(responseParam =>
                    {
                        if (responseParam.HasCompleted)
                        {
                            response = responseParam;
                            bComplete = true;
                        }
                    },
                    ledColorState);
                // Blocks the calling thread, polling every millisecond, until the completion
                // callback has run.
                while (!bComplete)
                {
                    Thread.Sleep(1);
                }

                // A failed response throws here, and the catch below throws again with the same
                // message.
                if (response.HasFailed)
                {
                    throw new Exception("Unsuccessful LED Enable!");
                }

                // Codes are checked in this order: multiple LEDs, which also turns the LEDs off;
                // then over-current, which cuts light engine power; then any remaining light
                // engine code. The first two take their corrective action before the general check
                // can return.
                RESULT result = HandleMultipleLedsOnError(response.Errors);
                if (result != RESULT.NO_ERROR)
                {
                    return result;
                }

                result = HandleOverCurrentError(response.Errors);
                if (result != RESULT.NO_ERROR)
                {
                    return result;
                }

                if (LightEngineError(response.Errors))
                {
                    return RESULT.ERROR_SIB_SET_LIGHT_ENGINE_LED;
                }

                // Flags and usage change only after all error checks pass. Enabling one LED clears
                // the other two flags, so at most one flag is ever true.
                switch (channel)
                {
                    case LED_COLOR.RED:
                        LogDebug("RED LED enabled successfully.");
                        _redLedEnabled = true;
                        _greenLedEnabled = _blueLedEnabled = false;
                        _ledUsageData.LedOn(LED_COLOR.RED);
                        break;
                    case LED_COLOR.GREENYELLOW:
                        LogDebug("GREEN LED enabled successfully.");
                        _greenLedEnabled = true;
                        _redLedEnabled = _blueLedEnabled = false;
                        _ledUsageData.LedOn(LED_COLOR.GREENYELLOW);
                        break;
                    case LED_COLOR.BLUE:
                        LogDebug("BLUE LED enabled successfully.");
                        _blueLedEnabled = true;
                        _redLedEnabled = _greenLedEnabled = false;
                        _ledUsageData.LedOn(LED_COLOR.BLUE);
                        break;
                }

                return result;
            }
            catch (Exception ex)
            {
                string err = string.Format(ex.Message);
                Logger.Error(err);
                throw new Exception(err);
            }
        }

        /// <summary>Turns all LEDs OFF (if any LED is ON)</summary>
        private RESULT DisableLeds()
        {
            try
            {
                // Sends OFF only when some flag says an LED is on. Otherwise only the flags and
                // the tracker are reset below.
                if (_redLedEnabled || _greenLedEnabled || _blueLedEnabled)
                {
                    bool bComplete = false;
                    AsyncResponse response = null;
                    SystemInterface.ActivateLED(responseParam =>
                        {
                            if (responseParam.HasCompleted)
                            {
                                response = responseParam;
                                bComplete = true;
                            }
                        },
                        SystemInterfaceBoardDriver.LED_COLOR.OFF);
                    // Uses the same blocking poll as EnableLed.
                    while (!bComplete)
                    {
                        Thread.Sleep(1);
                    }
                    if (response.HasFailed)
                    {
                        throw new Exception("Unsuccessful LED Disable!");
                    }

                    // Over-current is checked before the general light engine check so that power
                    // is cut first. An error return here leaves the flags set, so the next call
                    // sends OFF again.
                    var result = HandleOverCurrentError(response.Errors);
                    if (result != RESULT.NO_ERROR)
                    {
                        return result;
                    }
                    if (LightEngineError(response.Errors))
                    {
                        return RESULT.ERROR_SIB_CLEAR_LIGHT_ENGINE_LED;
                    }
                }
                else
                {
                    LogDebug("All LEDs already OFF, no change required.");
                }

                // Reached on success, or when nothing was on: all three flags are cleared and
                // LedOff is reported for each color.
                _redLedEnabled = _greenLedEnabled = _blueLedEnabled = false;
                _ledUsageData.LedOff(LED_COLOR.RED);
                _ledUsageData.LedOff(LED_COLOR.BLUE);
                _ledUsageData.LedOff(LED_COLOR.GREENYELLOW);
                return RESULT.NO_ERROR;
            }
            catch (Exception ex)
            {
                var err = ex.Message;
                Logger.Error(err);
                // Throws again with only the message, which Stop and TurnOff turn into
                // ERROR_SIB_STOP.
                throw new Exception(err);
            }
        }


        private RESULT GetLightEngineTemperature(out double temperatureInCelsius)
        {
            // Builds its own real interface rather than using the shared field. ReadTemperature
            // calls this only when not simulating.
            SystemInterfaceBoardDriver.ISystemInterface axeSystemInterface = new SystemInterfaceCreator().Create();
            temperatureInCelsius = 0.0;
            var result = RESULT.NO_ERROR;
            try
            {
                bool bComplete = false;
                ModuleTemperatureResponse response = null;
                axeSystemInterface.GetModuleTemperature(responseParam =>
                    {
                        if (responseParam.HasCompleted)
                        {
                            response = responseParam;
                            bComplete = true;
                        }
                    },
                    SYSTEM_MODULE.LIGHT_ENGINE);
                // Blocks in the same way as the LED requests until the module temperature response
                // completes.
                while (!bComplete)
                {
                    Thread.Sleep(1);
                }

                if (response.HasFailed)
                {
                    throw new Exception("Unsuccessful Light Engine Temperature Status retrieval");
                }

                // Get the temperature.
                bool isFound = false;
                double temp = 0.0;
                // If the response has no entry for the light engine, isFound is false and the
                // output stays 0.0, while the result can still be NO_ERROR.
                response.GetTemperature(
                    SYSTEM_MODULE.LIGHT_ENGINE,
                    out isFound,
                    out temp);
                if (isFound)
                {
                    temperatureInCelsius = temp;
                }

                // Check for errors.
                result = HandleOverCurrentError(response.Errors);
                if (result != RESULT.NO_ERROR)
                {
                    return result;
                }
                // The temperature is written before these checks, so an error result can still
                // come with a reading.
                if (LightEngineError(response.Errors))
                {
                    return RESULT.ERROR_SIB_READ_LIGHT_ENGINE_TEMPERATURE;
                }

                return result;
            }
            catch (Exception ex)
            {
                Logger.Error(ex.Message);
                // Every exception, including the one thrown for HasFailed, becomes
                // UNSPECIFIED_ERROR here.
                result = RESULT.UNSPECIFIED_ERROR;
            }

            return result;
        }



        /// <summary>
        /// Reads all three LED temperatures in one board request. Simulation returns fixed values
        /// of 20.1, 20.2 and 20.3 for blue, green and red.
        /// </summary>
        public RESULT GetLedTemperature(out double tempBlueC, out double tempGreenC, out double tempRedC)
        {
            tempBlueC = 0.0;
            tempGreenC = 0.0;
            tempRedC = 0.0;

            if (_simulate)
            {
                tempBlueC = 20.1;
                tempGreenC = 20.2;
                tempRedC = 20.3;
                return RESULT.NO_ERROR;
            }

            var result = RESULT.NO_ERROR;
            try
            {
                bool bComplete = false;
                LEDTemperatureResponse response = null;
                // Uses the shared interface, unlike GetLightEngineTemperature, which creates its
                // own.
                SystemInterface.GetLEDTemperature(responseParam =>
                    {
                        if (responseParam.HasCompleted)
                        {
                            response = responseParam;
                            bComplete = true;
                        }
                    });
                while (!bComplete)
                {
                    Thread.Sleep(1);
                }

                // The temperatures are copied before the error checks below, so an over-current or
                // light engine error still returns with the readings filled in.
                if (!response.HasFailed)
                {
                    // Get the temperatures.
                    tempBlueC = response.TemperatureCelsiusBlueLed;
                    tempGreenC = response.TemperatureCelsiusGreenLed;
                    tempRedC = response.TemperatureCelsiusRedLed;
                }
                else
                {
                    // Caught below and reported as ERROR_SIB_FAILED_LED_READING, the same code a
                    // light engine error gives.
                    throw new Exception("Unsuccessful LED Temperature Status retrieval");
                }

                // Check for errors.
                result = HandleOverCurrentError(response.Errors);
                // Over-current also cuts light engine power through HandleOverCurrentError before
                // this returns.
                if (result != RESULT.NO_ERROR)
                {
                    return result;
                }
                if (LightEngineError(response.Errors))
                {
                    return RESULT.ERROR_SIB_FAILED_LED_READING;
                }

                return result;
            }
            catch (Exception ex)
            {
                Logger.Error(ex.Message);
                result = RESULT.ERROR_SIB_FAILED_LED_READING;
            }

            return result;
        }


        /// <summary>
        /// Picks one value from the three-LED read, so aliases such as GREEN and YELLOW select the
        /// green reading. Example: in simulation GetLedTemperature(LED_COLOR.YELLOW, out t) gives
        /// 20.2. WHITE or LED_NONE match no case and leave 0.0 with the read's result.
        /// </summary>
        public RESULT GetLedTemperature(LED_COLOR channel, out double tempC)
        {
            tempC = 0.0;
            double tempBlueC = 0.0;
            double tempGreenC = 0.0;
            double tempRedC = 0.0;
            var result = GetLedTemperature(out tempBlueC, out tempGreenC, out tempRedC);
            // On any error tempC stays 0.0, even if the three-value read filled its outputs.
            if (result == RESULT.NO_ERROR)
            {
                switch (channel)
                {
                    case LED_COLOR.RED:
                        tempC = tempRedC;
                        break;
                    case LED_COLOR.BLUE:
                        tempC = tempBlueC;
                        break;
                    case LED_COLOR.GREENYELLOW:
                        tempC = tempGreenC;
                        break;
                }
            }
            return result;
        }

        #region Private method


        /// <summary>
        /// Returns true as soon as any code in the list is classified as a light engine error by
        /// SystemInterfaceErrors.IsLightEngine. An empty list gives false.
        /// </summary>
        private static bool LightEngineError(List<int> errorCodes)
        {
            foreach (var errorCode in errorCodes)
            {
                if (SystemInterfaceErrors.IsLightEngine(errorCode))
                {
                    return true;
                }
            }

            return false;
        }

        #region Error Handling Methods
        /// <summary>
        /// Checks the SIB error list response for an overcurrent error.
        /// </summary>
        /// <param name="sibErrors">The SIB errors populated on the AsyncResponse object.</param>
        /// <returns>Success or error message.  Will log critical failure if an overcurrent error is encountered.</returns>
        private RESULT HandleOverCurrentError(List<int> sibErrors)
        {
            // A null list counts as no error. On over-current the supply is switched off through
            // EnablePower(false), which also sets the shared _powered to false when the board
            // accepts it. The result of EnablePower is not returned.
            if (sibErrors != null && sibErrors.Contains((int)SystemInterfaceErrors.ErrorCode.IlluminationOverCurrent))
            {
                Logger.Error(SystemInterfaceErrors.ErrorCode.IlluminationOverCurrent);

                // Disable power
                EnablePower(false);
                return RESULT.ERROR_LIGHTENGINE_OVERCURRENT;
            }

            return RESULT.NO_ERROR;
        }

        private RESULT HandleMultipleLedsOnError(List<int> sibErrors)
        {
            // On a multiple-LEDs report the LEDs are turned off and ERROR_SIB_SET_LIGHT_ENGINE_LED
            // is returned, or EXCITATION_FILTER_SWITCH_INVALID_STATE if that turn-off returns an
            // error code. A throw from DisableLeds goes up to EnableLed's catch.
            if (sibErrors != null && sibErrors.Contains((int)SystemInterfaceErrors.ErrorCode.MultipleLedsOn))
            {
                Logger.Error(SystemInterfaceErrors.ErrorCode.MultipleLedsOn);

                // Disable LEDs
                RESULT disableLeds = DisableLeds();
                if (disableLeds != RESULT.NO_ERROR)
                {
                    return RESULT.EXCITATION_FILTER_SWITCH_INVALID_STATE;
                }
                return RESULT.ERROR_SIB_SET_LIGHT_ENGINE_LED;
            }

            return RESULT.NO_ERROR;
        }
        #endregion
        #endregion

        #endregion

        #region IDisposable Members


        /// <summary>
        /// Standard dispose pattern: the filter wheel is released through Dispose(true), and
        /// finalization is suppressed.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion

        protected virtual void Dispose(bool disposing)
        {
            // Only managed cleanup exists, and it runs only on the Dispose path. The null check
            // allows a second call from both Exit and a direct Dispose.
            if (disposing)
            {
                if (_filterWheel != null)
                {
                    _filterWheel.Dispose();
                }
            }
        }
    }
}
