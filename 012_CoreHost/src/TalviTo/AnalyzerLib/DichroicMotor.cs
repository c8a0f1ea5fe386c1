/*
 * Positions a dichroic mirror at one of three configured encoder positions, using a Copley stepper
 * controller on hardware or a simulated stage whose controller branches are skipped. Init must
 * succeed before Home or a move, or they return an error code; Start then enables the controller,
 * starts it and homes. A move has two halves. StartMoveTo turns a colour or index into an encoder
 * target and skips motion when the encoder already reads that target. WaitAfterMove waits, rereads
 * the encoder and checks the index. The last commanded and current indexes carry state between the
 * two halves.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Threading;
using CMLCOMLib;
using log4net;
using TalviTo.Utility.MotionControl;
using nCounterHW.Shared.Types;
using SystemInterfaceBoardDriver;

namespace TalviTo.AnalyzerLib
{
    /// <summary>
    /// Dichroic mirror motor control and positioning.
    /// </summary>
    public class DichroicMotor : IDisposable
    {
        /// <summary>
        /// Tolerance in encoder units on each side of a configured position; Read accepts readings
        /// within ±2, a window 4 units wide.
        /// </summary>
        private const double EncoderVariance = 2;

        private readonly IStage _motor;

        /// <summary>
        /// Both use -1 for unknown; WaitAfterMove returns at once when the two are equal, so their
        /// agreement marks the mirror as in place.
        /// </summary>
        private int _lastCommandedDichroicPosition = -1;
        private int _currentDichroicPosition = -1;

        /// <summary>
        /// LogDebug writes only when this is true.
        /// </summary>
        private bool _logLowLevelIO;        // Per-command controller IO logging.
        private bool _initialized;
        /// <summary>
        /// Maps each configured encoder position to its index 1-3, sorted by encoder value; built
        /// only for hardware and read only in the CopleyStepnet branch of StartMoveTo.
        /// </summary>
        private SortedList<double, int> _encPositionsByLocation;

        private static readonly ILog Logger = LogManager.GetLogger(typeof(DichroicMotor));
        private bool _simulate;        // True if simuated.
        /// <summary>
        /// Static, starts false and changes only when EnablePower succeeds.
        /// </summary>
        private static bool _powered;
        /// <summary>
        /// Static and shared by all instances, so constructing another DichroicMotor or calling
        /// EnablePower replaces the interface the others use.
        /// </summary>
        static ISystemInterface SystemInterface;

        /// <summary>
        /// In simulation the stage is a SimulatedStage and no encoder map is built; otherwise a
        /// CopleyStepnet is configured from settings, with Init and Start called later.
        /// </summary>
        public DichroicMotor(bool simulation = false)
        {
            _simulate = simulation;
            _initialized = false;

            SystemInterface = _simulate ?
                   new MockSystemInterfaceCreator().Create() : new SystemInterfaceCreator().Create();

            if (simulation)
            {
                _motor = new SimulatedStage();
            }
            else
            {
                // The Enum.Parse calls throw when a settings string names no enum member, which
                // makes construction fail.
                CopleyStepnet.CopleySettings copleySettings = new CopleyStepnet.CopleySettings
                {
                    Acceleration = TalviTo.AnalyzerLib.Properties.Settings.Default.DichroicAcceleration,
                    CanPort = TalviTo.AnalyzerLib.Properties.Settings.Default.CanNetworkPort,
                    CanNode = TalviTo.AnalyzerLib.Properties.Settings.Default.DichroicCanNode,
                    CanBitRate = (CML_BIT_RATES)Enum.Parse(typeof(CML_BIT_RATES), TalviTo.AnalyzerLib.Properties.Settings.Default.CanNetworkBitRate),
                    HomeMethod = (CML_HOME_METHOD)Enum.Parse(typeof(CML_HOME_METHOD), TalviTo.AnalyzerLib.Properties.Settings.Default.DichroicHomeMethod),
                    HomeAcceleration = TalviTo.AnalyzerLib.Properties.Settings.Default.DichroicHomeAcceleration,
                    HomeTimeoutMs = TalviTo.AnalyzerLib.Properties.Settings.Default.DichroicHomeTimeoutMs,
                    HomeVelocityFast = TalviTo.AnalyzerLib.Properties.Settings.Default.DichroicHomeVelocityFast,
                    HomeVelocitySlow = TalviTo.AnalyzerLib.Properties.Settings.Default.DichroicHomeVelocitySlow,
                    Deceleration = TalviTo.AnalyzerLib.Properties.Settings.Default.DichroicDeceleration,
                    Jerk = TalviTo.AnalyzerLib.Properties.Settings.Default.DichroicJerk,
                    Lead = TalviTo.AnalyzerLib.Properties.Settings.Default.DichroicLead,
                    MoveTimeoutMs = TalviTo.AnalyzerLib.Properties.Settings.Default.DichroicMoveTimeoutMs,
                    NegativeSoftwareLimitUm = TalviTo.AnalyzerLib.Properties.Settings.Default.DichroicNegativeSoftwareLimitUm,
                    PositiveSoftwareLimitUm = TalviTo.AnalyzerLib.Properties.Settings.Default.DichroicPositiveSoftwareLimitUm,
                    ProfileType = (CML_PROFILE_TYPE)Enum.Parse(typeof(CML_PROFILE_TYPE), TalviTo.AnalyzerLib.Properties.Settings.Default.DichroicProfileType),
                    Velocity = TalviTo.AnalyzerLib.Properties.Settings.Default.DichroicVelocity,
                    PositionErrorWindow = TalviTo.AnalyzerLib.Properties.Settings.Default.DichroicPositionErrorWindow,
                    PositionWarnWindow = TalviTo.AnalyzerLib.Properties.Settings.Default.DichroicPositionWarnWindow,
                    SettlingTime = TalviTo.AnalyzerLib.Properties.Settings.Default.DichroicSettlingTime,
                    SettlingWindow = TalviTo.AnalyzerLib.Properties.Settings.Default.DichroicSettlingWindow,
                    CurrentLoopConfigurable = false
                };
                CopleyStepnet motor = new CopleyStepnet(copleySettings);
                motor.LoggingLevel = CopleyStepnet.LoggingLevels.ALL;
                _motor = motor;

                // SortedList throws ArgumentException on duplicate keys, so two equal position
                // settings make the constructor fail.
                _encPositionsByLocation = new SortedList<double, int>()
                {
                    {TalviTo.AnalyzerLib.Properties.Settings.Default.DichroicPosition1, 1},
                    {TalviTo.AnalyzerLib.Properties.Settings.Default.DichroicPosition2, 2},
                    {TalviTo.AnalyzerLib.Properties.Settings.Default.DichroicPosition3, 3}
                };
            }
            _motor.ShortName = "D";
        }

        /// <summary>
        /// Utility to log IO if enabled.
        /// </summary>
        /// <param name="sMessage"></param>
        private void LogDebug(string sMessage)
        {
            if (_logLowLevelIO)
                Logger.Debug(sMessage);
        }

        /// <summary>
        /// Read current position.
        /// </summary>
        /// <param name="position"></param>
        /// <returns></returns>
        public RESULT Read(out int position)
        {
            // In simulation no encoder is read, so currPos stays 0. The position is then whichever
            // setting lies within the tolerance of 0, otherwise 0.
            double currPos = 0;
            RESULT result = RESULT.R_OK;
            if (_motor is CopleyStepnet)
            {
                result = ((CopleyStepnet)_motor).WhereNow(out currPos);
            }
            // Compare to Location list.
            if ((TalviTo.AnalyzerLib.Properties.Settings.Default.DichroicPosition1 - EncoderVariance <= currPos)
                && (TalviTo.AnalyzerLib.Properties.Settings.Default.DichroicPosition1 + EncoderVariance >= currPos))
            {
                // Windows are tested in the order 1, 2, 3 and the first match wins. For example,
                // if DichroicPosition1 were 1000, readings from 998 to 1002 would give 1; a
                // reading outside all three windows gives 0.
                position = 1;
            }
            else if ((TalviTo.AnalyzerLib.Properties.Settings.Default.DichroicPosition2 - EncoderVariance <= currPos)
                && (TalviTo.AnalyzerLib.Properties.Settings.Default.DichroicPosition2 + EncoderVariance >= currPos))
            {
                position = 2;
            }
            else if ((TalviTo.AnalyzerLib.Properties.Settings.Default.DichroicPosition3 - EncoderVariance <= currPos)
                && (TalviTo.AnalyzerLib.Properties.Settings.Default.DichroicPosition3 + EncoderVariance >= currPos))
            {
                position = 3;
            }
            else
            {
                // 0 marks a reading between positions; callers compare it with 1-3 and treat the
                // mismatch as a move to make or a fault.
                position = 0;
            }

            String sResponse = "Dichroic Motor currently at encoder Value " + currPos.ToString(CultureInfo.InvariantCulture) + " Position = ";
            sResponse += position.ToString(CultureInfo.InvariantCulture);
            sResponse += ", Variance = " + EncoderVariance.ToString(CultureInfo.InvariantCulture);

            LogDebug(sResponse);

            // The position is set even when WhereNow fails, so callers must check the result
            // before using it.
            return result;
        }

        /// <summary>
        /// Perform any initialization necessary for the subsystem to function.
        /// Do not require hardware to be attached or available, simply do what is needed in software.
        /// </summary>
        internal RESULT Init()
        {
            Logger.Debug("Starting Dichroic Motor initialization.");
            RESULT result = RESULT.R_OK;

            // Simulation has no controller to initialise, so it counts as initialised at once.
            if (_motor is CopleyStepnet)
            {
                result = ((CopleyStepnet)_motor).Init();
            }
            // Only a successful Init lets Home and StartMoveTo pass CheckInitialization.
            _initialized = result == RESULT.R_OK;
            Logger.Debug("Finished Dichroic Motor initialization.");

            return result;
        }

        internal RESULT Start()
        {
            Logger.Info("Starting Dichroic.");

            // In simulation nothing runs here, so Home is skipped and the current index stays -1.
            if (!_simulate)
            {
                // Steps run in the order enable, start, home; the first failure is logged and its
                // code returned, and later steps are not run.
                RESULT controllerResult = EnableDichroicController(true);
                if (controllerResult != RESULT.R_OK)
                {
                    Logger.Error("Failed to Enable the Dichroic Motor Controller.");
                    return controllerResult;
                }

                if (_motor is CopleyStepnet)
                {
                    controllerResult = ((CopleyStepnet)_motor).Start();
                }

                if (controllerResult != RESULT.R_OK)
                {
                    Logger.Error("Failed to Start the Dichroic Motor Controller.");
                    return controllerResult;
                }

                // Home the dichroic.
                controllerResult = Home();

                if (controllerResult != RESULT.R_OK)
                {
                    Logger.Error("Failed to home Dichroic.");
                    return controllerResult;
                }
            }

            return RESULT.R_OK;
        }

        internal RESULT Stop()
        {
            Logger.Info("Stopping Dichroic - No Action Taken.");

            return RESULT.R_OK;
        }

        internal void Exit()
        {
            Logger.Info("Exiting Dichroic - Disposing Motor Object.");
            Dispose(true);
        }

        /// <summary>
        /// Homes the dichroic motor to its
        /// home position as specified in the source motor object.
        /// </summary>
        public RESULT Home()
        {
            try
            {
                // Throws if Init has not succeeded; the catch turns that, and any motor exception,
                // into R_TMC_HOME.
                CheckInitialization();

                Logger.Debug("Home the Dichroic Motor...");
                RESULT result = RESULT.R_OK;
                if (_motor is CopleyStepnet)
                {
                    result = ((CopleyStepnet)_motor).Home();
                }
                // Clearing the cached index means the next StartMoveTo cannot take the early
                // return and must check the encoder. This happens even when homing returned an
                // error.
                _currentDichroicPosition = -1;

                return result;
            }
            catch (Exception ex)
            {
                Logger.Error(ex.Message);
                return RESULT.R_TMC_HOME;
            }
        }

        internal static RESULT EnablePower(bool enable)
        {
            // Creates a new hardware interface on every call and stores it in the shared static
            // field, replacing the one set by a constructor, including a mock in simulation.
            SystemInterface = new SystemInterfaceCreator().Create();

            // The shared flag changes only when the board reports success.
            RESULT result = SystemInterface.EnablePower(DEVICES.DICHROIC_MOTOR_POWER, enable);
            if (result == RESULT.R_OK)
            {
                _powered = enable;
            }

            return result;
        }
        internal static Boolean IsPowered()
        {
            return _powered;
        }

        /// <summary>
        /// Based on requested position, move dichroic to next location if
        /// that was the last-commanded destination. Otherwise, start move
        /// to new channel.
        /// </summary>
        private RESULT StartMoveTo(int requestedPositionIndex)
        {
            double absPos;
            string sDestination = requestedPositionIndex.ToString(CultureInfo.InvariantCulture);
            RESULT result;

            try
            {
                CheckInitialization();

                int currentDichroicIndex = _currentDichroicPosition;
                int requestedDichroicIndex = requestedPositionIndex;

                // If current index, return.
                if (currentDichroicIndex == requestedDichroicIndex)
                {
                    // To accommodate simulated command.
                    _lastCommandedDichroicPosition = _currentDichroicPosition;
                    // With last commanded equal to current, the following WaitAfterMove returns at
                    // once; this path skips both the encoder read and the index check.
                    return RESULT.R_OK;
                }

                // Recorded before the switch; WaitAfterMove later compares the encoder reading
                // against this index.
                _lastCommandedDichroicPosition = requestedDichroicIndex;

                // The dichroic requested position is a Position Index and
                // must be converted to encoder units.
                switch (requestedDichroicIndex)
                {
                    // Indexes 1-3 select the configured encoder target; any other index returns
                    // R_BAD_PARAMS without moving.
                    case 1:

                        // Convert to encoder units.
                        absPos = TalviTo.AnalyzerLib.Properties.Settings.Default.DichroicPosition1;

                        break;

                    case 2:

                        // Convert to encoder units.
                        absPos = TalviTo.AnalyzerLib.Properties.Settings.Default.DichroicPosition2;

                        break;

                    case 3:
                        // Convert to encoder units.
                        absPos = TalviTo.AnalyzerLib.Properties.Settings.Default.DichroicPosition3;

                        break;

                    default:
                        return RESULT.R_BAD_PARAMS;
                }

                LogDebug("Moving Dichroic Motor to position: " + sDestination);

                // Not current position.
                result = RESULT.R_OK;
                // Only hardware reaches the encoder check; in simulation the result stays R_OK,
                // nothing moves and the current index is not updated.
                if (_motor is CopleyStepnet)
                {
                    // Check position against encoders. If already at the same position, skip motor moves.

                    int iCurrPos;           // Current position index read from the encoder.
                    // Read maps the encoder to 0-3, so a mirror already at the target can skip the
                    // move even when the cached index is unknown, such as -1 after homing.
                    result = Read(out iCurrPos);
                    if (result != RESULT.R_OK)
                    {
                        return result;
                    }
                    // Find difference in curr & new.
                    int iDiff = _encPositionsByLocation.IndexOfValue(iCurrPos) - _encPositionsByLocation.IndexOfValue(requestedPositionIndex);
                    // The values in the list are unique, so the difference is zero only when the
                    // reading equals the request. A reading of 0 is not in the list, so
                    // IndexOfValue gives -1, which always differs from the requested index's 0-2,
                    // and the move starts.
                    if (iDiff != 0)
                    {
                        // Does not block; the current index stays as it was until WaitAfterMove
                        // reads the encoder.
                        result = ((CopleyStepnet)_motor).StartMoveTo(absPos);
                    }
                    else
                    {
                        // Mark dichroic as in position.
                        _currentDichroicPosition = _lastCommandedDichroicPosition;
                    }
                }

                return result;
            }
            catch (Exception ex)
            {
                Logger.Error(ex.Message);
                // Failures from CheckInitialization and controller exceptions both end up here.
                return RESULT.R_SYSTEM_FAULT;
            }
        }

        /// <summary>
        /// Wait until dichroic motor position is settled.
        /// </summary>
        /// <returns></returns>
        public RESULT WaitAfterMove()
        {
            // Simulation, and moves that were skipped or already in place, return R_OK at once.
            RESULT result = RESULT.R_OK;
            if (_simulate)
            {
                return result;
            }
            if (_currentDichroicPosition == _lastCommandedDichroicPosition)
            {
                return RESULT.R_OK;
            }
            try
            {
                if (_motor is CopleyStepnet)
                {
                    // Blocks until the controller reports the move finished.
                    result = ((CopleyStepnet)_motor).Mwait();
                    if (result != RESULT.R_OK)
                    {
                        Logger.ErrorFormat("Dichroic Wait After Move (to position {0}) failure.", _lastCommandedDichroicPosition);
                        return result;
                    }
                }
                // Reading straight into the field updates the cached index even when the check
                // below then fails, so the index is kept as it was read.
                result = Read(out _currentDichroicPosition);
                if (result != RESULT.R_OK)
                {
                    Logger.ErrorFormat("Dichroic position Read Failure after Move to position {0}", _lastCommandedDichroicPosition);
                    return result;
                }

                // For example, if 2 was commanded but the encoder lands outside every window, the
                // reading is 0 and R_SYSTEM_FAULT is returned.
                if (_currentDichroicPosition != _lastCommandedDichroicPosition)
                {
                    Logger.ErrorFormat("Unexpected Dichroic position - {0}", _currentDichroicPosition);
                    return RESULT.R_SYSTEM_FAULT;
                }

                // Wait for more settling.
                Thread.Sleep(TalviTo.AnalyzerLib.Properties.Settings.Default.DichroicPostMoveSettlingDelayMs);
            }
            catch (Exception ex)
            {
                Logger.Error("Error during WaitAfterMove() - " + ex.Message);
                // Any exception while waiting or reading is reported as a positioning timeout.
                return RESULT.R_TMC_TIMEOUT_POS;
            }

            // Reached after the extra settling delay, and only when the position check passed.
            return result;
        }

        /// <summary>
        /// Move dichroic to specified position and wait to reach position.
        /// </summary>
        /// <param name="channel"></param>
        /// <returns></returns>
        public RESULT MoveTo(LightEngine.LED_COLOR channel)
        {
            // Begin Motor move.
            RESULT result = StartMoveTo(channel);
            // A failed start returns before waiting, so nothing blocks on a move that never began.
            if (result != RESULT.R_OK)
            {
                return result;
            }
            // Wait for dichroic to settle. 
            return WaitAfterMove();
        }

        /// <summary>
        /// Move dichroic to specified position and wait to reach position.
        /// </summary>
        /// <param name="position"></param>
        /// <returns></returns>
        public RESULT MoveTo(int position)
        {
            // Only indexes 1-3 are accepted; any other returns R_SYSTEM_FAULT here, while the
            // private StartMoveTo would give R_BAD_PARAMS.
            if (position >= 1 && position <= 3)
            {
                // Begin Motor move.
                RESULT result = StartMoveTo(position);
                if (result != RESULT.R_OK)
                {
                    return result;
                }
                // Mark dichroic as in position.
                return WaitAfterMove();
            }
            else
            {
                return RESULT.R_SYSTEM_FAULT;
            }
        }

        /// <summary>
        /// Non-blocking move to color location.
        /// </summary>
        /// <param name="channel"></param>
        /// <returns></returns>
        public RESULT StartMoveTo(LightEngine.LED_COLOR channel)
        {
            int absPosIndex;

            // Each LED colour maps to an index 1-3 held in settings, not to an encoder value; an
            // index setting outside 1-3 makes the inner call return R_BAD_PARAMS.
            switch (channel)
            {
                // Convert to Absolute Position Index.
                case LightEngine.LED_COLOR.RED:
                    absPosIndex = TalviTo.AnalyzerLib.Properties.Settings.Default.DichroicPositionIndexRed;
                    break;

                case LightEngine.LED_COLOR.BLUE:
                    absPosIndex = TalviTo.AnalyzerLib.Properties.Settings.Default.DichroicPositionIndexBlue;
                    break;

                case LightEngine.LED_COLOR.GREENYELLOW:
                    absPosIndex = TalviTo.AnalyzerLib.Properties.Settings.Default.DichroicPositionIndexGreen;
                    break;

                default:
                    Logger.ErrorFormat("Dichroic Move: Invalid channel color requested - {0}.", channel);
                    // Any other colour is rejected before anything is moved or recorded.
                    return RESULT.R_SYSTEM_FAULT;
            }

            // Start Dichroic Move.
            RESULT result = StartMoveTo(absPosIndex);
            // The int argument resolves to the private index overload, which checks the encoder
            // and starts motion without waiting; callers pair this with WaitAfterMove.
            if (result != RESULT.R_OK)
            {
                Logger.ErrorFormat("Dichroic Move Failure to position: {0}.", absPosIndex);
                return result;
            }

            return RESULT.R_OK;
        }

        private void CheckInitialization()
        {
            // Callers catch this exception and turn it into their own result codes.
            if (!_initialized)
                throw new Exception("Copley: Not initialized");
        }

        public RESULT EnableDichroicController(bool enable)
        {
            // Uses the shared interface and creates a hardware one only if none exists; in
            // simulation the constructor's mock is used unless EnablePower has replaced it.
            if (SystemInterface == null)
            {
                SystemInterface = new SystemInterfaceCreator().Create();
            }
            return SystemInterface.EnableCopleyController(COPLEY_DEVICE.DICHROIC, enable);
        }

        #region IDisposable Members

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Only a CopleyStepnet is disposed, and the simulated stage is left alone; Exit
                // disposes it the same way.
                if (_motor != null && _motor is IDisposable && _motor is CopleyStepnet)
                {
                    Logger.InfoFormat("Disposing Dichroic");
                    ((IDisposable)_motor).Dispose();
                }
            }
        }

        #endregion
    }
}
