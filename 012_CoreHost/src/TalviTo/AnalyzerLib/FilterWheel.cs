using System;
using System.Diagnostics;
using System.Globalization;
using System.Threading;

using nCounterHW.Shared.Types;

using log4net;

using CMLCOMLib;
using TalviTo.Utility.MotionControl;
using static TalviTo.Utility.MotionControl.CopleyStepnet;
using SystemInterfaceBoardDriver;


namespace TalviTo.AnalyzerLib
{
    public class FilterWheel : IDisposable
    {
        private static readonly ILog Logger = LogManager.GetLogger(typeof(FilterWheel));

        /// <summary>
        /// Half-width of the match window around each slot's defined encoder position. Adjacent
        /// slots must be more than 0.040 apart, or their windows overlap and ReadSlotIndex reports
        /// the lower slot.
        /// </summary>
        private const double EncoderVariance = 0.020;
        
        private readonly IStage _motor;
        
        /// <summary>
        /// -1 means the slot is unknown. It never equals a valid slot 0..7, so the first move
        /// request is never skipped as already done.
        /// </summary>
        private int _lastCommandedFilterWheelPosition = -1;
        private int _currentFilterWheelPosition = -1;

        private bool _logLowLevelIO;
        private bool _initialized;
        private bool _simulate;
        /// <summary>
        /// Static, so the power state is shared by every FilterWheel instance.
        /// </summary>
        private static bool _powered;
        /// <summary>
        /// Static and shared. Each constructor replaces it for all instances: a mock interface in
        /// simulation, a real one otherwise.
        /// </summary>
        private static ISystemInterface SystemInterface;

        private Stopwatch _lastCommandedWatch = new Stopwatch();

        ////////////////////////////////////////////////////////////////////////////////
        #region Public Methods
        ////////////////////////////////////////////////////////////////////////////////

        public FilterWheel(bool simulation = false)
        {
            _simulate = simulation;
            _initialized = false;
            
			if (_simulate)
			{
				SystemInterface = new MockSystemInterfaceCreator().Create();
			}
			else
			{
				SystemInterface = new SystemInterfaceCreator().Create();
			}

            if (simulation)
			{
                _motor = new SimulatedStage();
			}
			else
			{
                // Enum.Parse throws if a setting string is not a member name, so a bad bit rate,
                // home method or profile type setting makes the constructor throw.
                var filterWheelMotorSettings = new CopleySettings
                {
                    Acceleration                      = Properties.Settings.Default.FilterWheelAcceleration,
                    CanPort                           = Properties.Settings.Default.CanNetworkPort,
                    CanNode                           = Properties.Settings.Default.FilterWheelCanNode,
                    CanBitRate                        = (CML_BIT_RATES)Enum.Parse(typeof(CML_BIT_RATES), Properties.Settings.Default.CanNetworkBitRate),
                    HomeAcceleration                  = Properties.Settings.Default.FilterWheelHomeAcceleration,
                    HomeMethod                        = (CML_HOME_METHOD)Enum.Parse(typeof(CML_HOME_METHOD), Properties.Settings.Default.FilterWheelHomeMethod),
                    HomeTimeoutMs                     = Properties.Settings.Default.FilterWheelHomeTimeoutMs,
                    HomeVelocityFast                  = Properties.Settings.Default.FilterWheelHomeVelocityFast,
                    HomeVelocitySlow                  = Properties.Settings.Default.FilterWheelHomeVelocitySlow,
                    Deceleration                      = Properties.Settings.Default.FilterWheelDeceleration,
                    Jerk                              = Properties.Settings.Default.FilterWheelJerk,
                    Lead                              = Properties.Settings.Default.FilterWheelLead,
                    MoveTimeoutMs                     = Properties.Settings.Default.FilterWheelMoveTimeoutMs,
                    NegativeSoftwareLimitUm           = Properties.Settings.Default.FilterWheelNegativeSoftwareLimitUm,
                    PositiveSoftwareLimitUm           = Properties.Settings.Default.FilterWheelPositiveSoftwareLimitUm,
                    ProfileType                       = (CML_PROFILE_TYPE)Enum.Parse(typeof(CML_PROFILE_TYPE), Properties.Settings.Default.FilterWheelProfileType),
                    Velocity                          = Properties.Settings.Default.FilterWheelVelocity,
                    PositionErrorWindow               = Properties.Settings.Default.FilterWheelPositionErrorWindow,
                    PositionWarnWindow                = Properties.Settings.Default.FilterWheelPositionWarnWindow,
                    SettlingTime                      = Properties.Settings.Default.FilterWheelSettlingTime,
                    SettlingWindow                    = Properties.Settings.Default.FilterWheelSettlingWindow,
                    CurrentLoopConfigurable           = false
                };
				CopleyStepnet motor = new CopleyStepnet(filterWheelMotorSettings);
				motor.LoggingLevel = CopleyStepnet.LoggingLevels.ALL;
				_motor = motor;
			}
            _motor.ShortName = "F";
        }

        ////////////////////////////////////////////////////////////////////////////////

        private void LogDebug(string sMessage)
        {
            // Debug text is written only when low-level I/O logging is on.
            if (_logLowLevelIO)

            {
                Logger.Debug(sMessage);
            }
        }

        #region Filter Wheel Positions
        ////////////////////////////////////////////////////////////////////////////////
        /// <summary>
        /// Retrieve the Motor Encoder Posiiton associated with the specified Filter Wheel Slot.
        /// Wheel locations are defined for Positions 0..7, createing a 'key' for the current Encoder
        /// values.  Since Encoder Values returned are floating point (double), a range is applied to
        /// each Filter Wheel Slot location.  See IsWheelAtIndex for the retrieved value 'checking' 
        /// mechanism.  Additionally, Filter Wheel Slots should be 45 Degrees apart, although this has
        /// been observed as not being true from a raw 'location' perspective.
        ///
        /// The Motor Encoder value pertaining to the specified wheel slot.
        ///
        /// API Return RESULT.  Success or:  FilterWheel_Fail_EncoderReadFailure
        /// </summary>
        /// <param name="slotIndex">Zero Based Filter Wheel Sot {0..7}</param>
        /// <param name="encoderLocation">REFERENCE: Location of the specified Wheel Slot</param>
        /// <returns></returns>

        private RESULT GetDefinedFilterPosition(int slotIndex, out double encoderLocation)
        {
            // An out-of-range slot yields the encoder-read failure code. MoveTo(int) checks the
            // same range first and returns Move_Filter_Not_Found instead.
            if (slotIndex < 0 || slotIndex > 7)
            {
                encoderLocation = 0.0;
                Logger.ErrorFormat("Invalid filter wheel index specified: {0}", slotIndex);
                return RESULT.FilterWheel_Fail_EncoderReadFailure;
            }

            double initialDefinedPosition = Properties.Settings.Default.FilterWheelPosition0;
            double increment = Properties.Settings.Default.FilterWheelPositionDelta;

            // Slots are evenly spaced from slot 0. For example, Position0 = 10.0 and Delta = 5.0
            // put slot 2 at 20.0.
            encoderLocation = initialDefinedPosition + ((double)slotIndex * increment);
            return RESULT.SUCCESS;
        }

        ////////////////////////////////////////////////////////////////////////////////
        /// <summary>
        /// Parameters used for determination of Filter Wheel Slot location based upon retrieved
        /// Encoder position.  Filter Wheel Slots are defined at arbitrary Encoder positions, from
        /// GetDefinedWheelPosition method/  Due to the fact that Encoder positions are floating 
        /// point values, but represent Filter Wheel Slots, the retrieved values are compared to 
        /// the slot's defined Encoder position, plus/minus, this range.
        ///
        /// Zero  based Index of the target Filter Wheel Slot
        /// Floating Point Encoder Position of the Filter Wheel
        ///
        /// Retrieved Slot position of the Filter Wheel
        ///
        ///  Success or:
        ///  FilterWheel_Fail_EncoderReadFailure (Vericfiation of Index failed)
        /// </summary>
        /// <param name="slotIndex">Zero Based Slot Index of queried Filter Wheel Slot</param>
        /// <param name="encoderPositionObs">Floating Point Wheel location</param>
        /// <returns></returns>

        private bool IsWheelAt(int slotIndex, double encoderPositionObs)
        {
            double definedEncoderValue;
            RESULT result = GetDefinedFilterPosition(slotIndex, out definedEncoderValue);
            if (result != RESULT.SUCCESS)
            {
                return false;
            }
            // Check if our encoder reading fits in the deversion for this filter wheel position.
            if ((definedEncoderValue - EncoderVariance) <= encoderPositionObs &&
                (definedEncoderValue + EncoderVariance) >= encoderPositionObs)
            {
                return true;
            }
            return false;
        }


        ////////////////////////////////////////////////////////////////////////////////
        /// <summary>
        /// Request the Fliter Wheel Motor Encoder value, the index associteed with the minimum
        /// specified wheel position.  Then determine the current Filter Wheel Slot Location using
        /// a bounded range comparison with the quireied Encoder position and the defined Wheel Slot
        /// Encoder value range.
        /// parameter slotIndex.
        ///
        /// REFERENCE: Current Filter Wheel Slot position
        ///
        /// Success or:
        /// FilterWheel_Fail_EncoderReadFailure,
        /// With Byte.Max (255) index Value
        /// FilterWheel_Fail_Invalid_Filter_255
        ///
        /// </summary>
        /// <param name="slotIndex">Ouput Paramenter.  Specified Slot's Zero Based Index</param>
        /// <returns>RESULT: SUCCESS, or FilterWheel_Fail_EncoderReadFailure</returns>
        ////////////////////////////////////////////////////////////////////////////////

        public RESULT ReadSlotIndex(out int slotIndex)
        {
            double encoderPositionObs = 0.0;
            RESULT rslt = RESULT.SUCCESS;
            // For a non-Copley motor no encoder is read and encoderPositionObs stays 0.0. The
            // result then depends only on whether slot 0's defined position lies within 0.020 of
            // zero.
            if (_motor is CopleyStepnet)
            {
                rslt = ((CopleyStepnet)_motor).WhereNow(out encoderPositionObs);
                if (rslt != RESULT.SUCCESS)
                {
                    Logger.Error("Failed to query filter wheel encoder location.");
                    slotIndex = 0;
                    return rslt;
                }
            }
            
            // Slots are tested in ascending order, and the first window that matches wins.
            if(IsWheelAt(0, encoderPositionObs))
            {
                slotIndex = 0;
            }
            else if(IsWheelAt(1, encoderPositionObs))
            {
                slotIndex = 1;
            }
            else if (IsWheelAt(2, encoderPositionObs))
            {
                slotIndex = 2;
            }
            else if (IsWheelAt(3, encoderPositionObs))
            {
                slotIndex = 3;
            }
            else if (IsWheelAt(4, encoderPositionObs))
            {
                slotIndex = 4;
            }
            else if (IsWheelAt(5, encoderPositionObs))
            {
                slotIndex = 5;
            }
            else if (IsWheelAt(6, encoderPositionObs))
            {
                slotIndex = 6;
            }
            else if (IsWheelAt(7, encoderPositionObs))
            {
                slotIndex = 7;
            }
            else
            {
                // Slot 0 is returned alongside the failure code, so callers must check the result
                // before trusting the slot.
                slotIndex = 0;
                return RESULT.FilterWheel_Fail_Invalid_Filter;
            }

            string msg = "Filter Wheel Motor currently at encoder Value " + encoderPositionObs.ToString(CultureInfo.InvariantCulture) + " Slot Index = ";
            msg += slotIndex.ToString(CultureInfo.InvariantCulture) + ", Variance = " + EncoderVariance.ToString(CultureInfo.InvariantCulture);
            this.LogDebug(msg);

            return rslt;
        }
        #endregion
        #endregion

        #region Copley Interface

        internal RESULT Init()
        {
            Logger.Debug("Starting Filter Wheel initialization.");
            RESULT rslt = RESULT.SUCCESS;
            if (_motor is CopleyStepnet)
            {
                rslt = ((CopleyStepnet)_motor).Init();
            }
            // Only Init sets _initialized. StartMoveTo checks it for every motor type, so Init
            // must succeed before Start or any move, even in simulation.
            _initialized = rslt == RESULT.SUCCESS;
            Logger.Debug("Finished Filter Wheel initialization.");
            return rslt;
        }

        internal RESULT Start()
        {
            Logger.Info("Starting Filter Wheel.");
            if (!_simulate) // When simulating, don't send any commands down to PCIe.
            {
                // The order is: enable the controller, start the drive, home, then move. Each step
                // returns on failure, so later steps never run after an earlier one failed.
                RESULT rslt = EnableFilterWheelController(true);
                if (rslt != RESULT.SUCCESS)
                {
                    Logger.Error("Failed to Enable the Filter Wheel Motor Controller.");
                    return rslt;
                }

                if (_motor is CopleyStepnet)
                {
                    rslt = ((CopleyStepnet)_motor).Start();
                }
                if (rslt != RESULT.SUCCESS)
                {
                    Logger.Error("Failed to Start the Filter Wheel Motor Controller.");
                    return rslt;
                }

                rslt = Home();
                if (rslt != RESULT.SUCCESS)
                {
                    Logger.Error("Failed to home Filter Wheel.");
                    return rslt;
                }
            }

            // This also runs in simulation, where the hardware steps above are skipped. It always
            // finishes by moving to the configured red slot.
            return MoveTo(Properties.Settings.Default.FilterWheelPositionIndexRed);
        }

        internal RESULT Stop()
        {
            Logger.Info("Stopping Filter Wheel - No Action Taken.");
            return RESULT.SUCCESS;
        }

        internal void Exit()
        {
            Logger.Info("Exiting Filter Wheel - Disposing Motor Object.");
            this.Dispose(true);
        }

        public RESULT Home()
        {
            try
            {
                // Only the hardware motor is checked for initialization. For the simulated stage
                // no home command is sent and SUCCESS is returned.
                if(_motor is CopleyStepnet)
                {
                    CheckInitialization();
                }
                
                Logger.Debug("Home the Filter Wheel Motor...");
                RESULT rslt = RESULT.SUCCESS;

                if (_motor is CopleyStepnet)
                {
                    rslt = ((CopleyStepnet)_motor).Home();
                }
                return rslt;
            }
            catch (Exception ex)
            {
                // Any exception, including the not-initialized check, is reported as
                // IOB_Fail_Home.
                Logger.Error(ex.Message);
                return RESULT.IOB_Fail_Home;
            }
        }

        internal static RESULT EnablePower(bool enable)
        {
            // Take advantage of Singleton to create SIL instance
            SystemInterface = new SystemInterfaceCreator().Create();
            RESULT rslt = SystemInterface.EnablePower(DEVICES.FilterWheel, enable);

            // _powered changes only when the request succeeds, so IsPowered reflects the last
            // successful enable or disable.
            if (rslt == RESULT.SUCCESS) { _powered = enable; }
            return rslt;
        }

        internal static bool IsPowered()
        {
            return _powered;
        }

        #endregion

        #region Movement Methods

        /// <summary>
        /// Issues the move without waiting for it. encoderIndexDelta tells WaitAfterMove how many
        /// slots the wheel was asked to travel, which selects its settle time.
        /// </summary>
        private RESULT StartMoveTo(int requestedSlotIndex, out int encoderIndexDelta)
        {
            encoderIndexDelta = 0;
            try
            {
                CheckInitialization();

                //  Don't touch the Filter Wheel Motor if this move request matches the current Filter Wheel position.

                if (_currentFilterWheelPosition == requestedSlotIndex)
                {
                    // Making last-commanded equal to current causes WaitAfterMove to return at its
                    // first check. No motor command is sent and the stopwatch is not restarted.
                    _lastCommandedFilterWheelPosition = _currentFilterWheelPosition;
                    return RESULT.SUCCESS;
                }
                
                // This is recorded before the slot lookup, so it stays set even if the lookup or
                // the move fails.
                _lastCommandedFilterWheelPosition = requestedSlotIndex;
                double targetEncoderPositionAbsolute;
                RESULT rslt = GetDefinedFilterPosition(requestedSlotIndex, out targetEncoderPositionAbsolute);
                if (rslt != RESULT.SUCCESS)
                {
                    return rslt;
                }
                
                var requestedSlotIndexStr = requestedSlotIndex.ToString(CultureInfo.InvariantCulture);
                this.LogDebug(String.Format("Moving Filter Wheel to slot index {0}, location {1:0.000}", requestedSlotIndexStr, targetEncoderPositionAbsolute));
                
                int runtimeSlotIndex;
                if(_motor is CopleyStepnet)
                {
                    // This should have already been done in the ADF code, but let's do it as well.
                    rslt = this.ReadSlotIndex(out runtimeSlotIndex);
                    if (rslt != RESULT.SUCCESS)
                    {
                        if( rslt == RESULT.FilterWheel_Fail_Invalid_Filter)
                        {
                            // An unreadable position is marked -1, so the delta (-1 - requested)
                            // is never zero and a move is always issued. For example, requesting
                            // slot 3 gives -4, which selects the Delta2 wait.
                            runtimeSlotIndex = -1;
                        }
                        else
                        {
                            return rslt;
                        }
                    }
    
                    // Let's just see how that relates to the called movement.
                    encoderIndexDelta = runtimeSlotIndex - requestedSlotIndex;
                    // A zero delta means the encoder already shows the requested slot, so the
                    // current position is updated without moving.
                    if(encoderIndexDelta != 0)
                    {
                        rslt = ((CopleyStepnet)_motor).StartMoveTo(targetEncoderPositionAbsolute);
                    }
                    else
                    {
                        // It's already in the location. Just log it and move on.
                        _currentFilterWheelPosition = _lastCommandedFilterWheelPosition;
                    }
    
                    // Always restart the stopwatch after a positional command.
                    _lastCommandedWatch.Restart();
                }
                
                
                return rslt;
            }
            catch (Exception ex)
            {
                Logger.Error(ex.Message);
                // Exceptions, including the not-initialized check, are reported as
                // MoveDidNotComplete.
                return RESULT.FilterWheel_Fail_MoveDidNotComplete;
            }
        }

        ////////////////////////////////////////////////////////////////////////////////

        public RESULT WaitAfterMove(int encoderIndexDelta)
        {
            RESULT rslt = RESULT.SUCCESS;
            int desiredWaitMs = 0;
            // This is read before Mwait, so it measures the time from the move command until this
            // method was entered.
            int elapsedMs = (int)_lastCommandedWatch.ElapsedMilliseconds;

            int WaitedMs = 0;

            // Simulation returns before any state update, so _currentFilterWheelPosition is not
            // refreshed here.
            if (_simulate) { return rslt; }


            // As new movements are requested, the filter wheel Slot index will not be updated until StartMove issued.
            // Detect this condition.
            if (_currentFilterWheelPosition == _lastCommandedFilterWheelPosition)
            {
                return RESULT.SUCCESS;
            }

            if (encoderIndexDelta != 0)
            {
                if (_motor is CopleyStepnet)
                {
                    rslt = ((CopleyStepnet)_motor).Mwait();

                    if (rslt != RESULT.SUCCESS)
                    {
                        Logger.ErrorFormat("Filter Wheel 'Wait after Move' Failure after Move to slot index {0}", _lastCommandedFilterWheelPosition);
                        return rslt;
                    }
                    int moveElapsedMs = (int)_lastCommandedWatch.ElapsedMilliseconds - elapsedMs;
                    // If the motor returned in less than 25 ms, then the motor likely is not at the commanded position, and is in fact at the base
                    // stop. We will not get the "record-time" wait in this example, the settle time was likely missed. The firmware then pulled away
                    // from the base stop at the low speed "set-point". 
                    // We need to detect this (low elapsedMs), in order for the Constant VBL, "Move to Slot Index" calling the "Wait After Move" 
                    // which reads the Slot Index. It's usually definitive as to which postition it thinks it's at. If unable to read base stop flag, 
                    // bail or fail the test (Invalid FW index).
                    if(moveElapsedMs < 25)
                    {
                        // Time already spent since the command is credited against the settle
                        // wait. For example, with elapsedMs = 40 and a Delta1 setting of 100, the
                        // sleep is 60 ms. When the move took 25 ms or more, WaitedMs stays 0 and
                        // the full wait applies.
                        WaitedMs = elapsedMs;
                    }
                }
                // The read result is written straight into the current position.
                rslt = ReadSlotIndex(out _currentFilterWheelPosition);
                if (rslt != RESULT.SUCCESS)
                {
                    Logger.ErrorFormat("Filter Wheel position Read Failure after Move to slot index {0}", _lastCommandedFilterWheelPosition);
                    // On failure ReadSlotIndex reports slot 0. Resetting to -1 keeps a later
                    // request for slot 0 from being skipped as already there.
                    _currentFilterWheelPosition = -1;
                    return rslt;
                }
                if (_currentFilterWheelPosition != _lastCommandedFilterWheelPosition)
                {
                    Logger.ErrorFormat("Unexpected Filter Wheel slot index - {0}", _currentFilterWheelPosition);
                    // The current position keeps the slot actually observed, so a later request
                    // for that slot is treated as already reached.
                    return RESULT.FilterWheel_Fail_MoveDidNotComplete;
                }
                
                encoderIndexDelta = Math.Abs(encoderIndexDelta);
                // A travel of more than one slot uses the Delta2 setting and a travel of exactly
                // one uses Delta1. The sleep blocks the calling thread.
                if (encoderIndexDelta > 1)
                {
                    desiredWaitMs = Properties.Settings.Default.FilterWheelWaitAfterDelta2;
                }
                else if (encoderIndexDelta == 1)
                {
                    desiredWaitMs = Properties.Settings.Default.FilterWheelWaitAfterDelta1;
                }

                int RemainingWaitMs = desiredWaitMs - WaitedMs;
                if (RemainingWaitMs > 0)
                {
                    Thread.Sleep(RemainingWaitMs);
                }
            }
            return RESULT.SUCCESS;
        }

        public RESULT MoveTo(LightEngine.EMISSION_FILTER_COLOR color, out int encoderIndexDelta)
        {
            // This only waits when the start succeeded. A failed start leaves the wheel state as
            // StartMoveTo set it.
            RESULT rslt = StartMoveTo(color, out encoderIndexDelta);
            if (rslt != RESULT.SUCCESS)
            {
                return rslt;
            }
            return WaitAfterMove(encoderIndexDelta);
        }

        public RESULT MoveTo(int slotIndex)
        {
            if (slotIndex < 0 || slotIndex > 7)
            {
                // This is checked here so an invalid index returns Move_Filter_Not_Found before
                // any state changes.
                return RESULT.FilterWheel_Fail_Move_Filter_Not_Found;
            }
            int encoderIndexDelta;
            RESULT rslt = StartMoveTo(slotIndex, out encoderIndexDelta);
            if (rslt != RESULT.SUCCESS)
            {
                return rslt;
            }
            return WaitAfterMove(encoderIndexDelta);
        }

        public RESULT StartMoveTo(LightEngine.EMISSION_FILTER_COLOR color, out int encoderIndexDelta)
        {
            int slotIndex = 0;
            encoderIndexDelta = 0;

            // Retrieve the Slot Index within the Settings Keys to look before issuing the move to target Wheel position.
            // NOTE:  'filterWheelPositionIndexCalibration' is assigned the encoder value for ND.  This was done 'downstream'
            // from the original prototype/LED Bracket project, and is maintained.

            switch (color)
            {
                case LightEngine.EMISSION_FILTER_COLOR.BLUE:
                    slotIndex = Properties.Settings.Default.FilterWheelPositionIndexBlue;
                    break;
                case LightEngine.EMISSION_FILTER_COLOR.GREEN:
                    slotIndex = Properties.Settings.Default.FilterWheelPositionIndexGreen;
                    break;
                case LightEngine.EMISSION_FILTER_COLOR.YELLOW:
                    slotIndex = Properties.Settings.Default.FilterWheelPositionIndexYellow;
                    break;
                case LightEngine.EMISSION_FILTER_COLOR.RED:
                    slotIndex = Properties.Settings.Default.FilterWheelPositionIndexRed;
                    break;
                case LightEngine.EMISSION_FILTER_COLOR.CLEAR:
                    slotIndex = Properties.Settings.Default.FilterWheelPositionIndexClear;
                    break;
                // Since requests for Calibration go through this move routine with Calibrator requesting ND (states the underlying reasoning is
                // becuase they don't have additional visibility into the requested assembly(ND)), then multiplex here for Calibration or ND
                // into the same Filter Wheel Slot Index (3).
                case LightEngine.EMISSION_FILTER_COLOR.CALIBRATION:
                    slotIndex = Properties.Settings.Default.FilterWheelPositionIndexND;
                    break;
                default:
                    Logger.ErrorFormat("Filter Wheel Move: Invalid channel color requested - {0}.", color);
                    return RESULT.FilterWheel_Fail_Move_Filter_Not_Found;
            }

            // Slot indexes from settings are not range-checked here. An out-of-range value fails
            // in GetDefinedFilterPosition with the encoder-read failure code.
            RESULT rslt = StartMoveTo(slotIndex, out encoderIndexDelta);
            if (rslt != RESULT.SUCCESS)
            {
                Logger.ErrorFormat("Filter Wheel Move Failure to position: {0}, {1}.", slotIndex, rslt);
                return rslt;
            }
            return RESULT.SUCCESS;
        }

        #endregion

        #region Copley Hardware/Board I/O
        ////////////////////////////////////////////////////////////////////////////////

        private void CheckInitialization()
        {
            if(!_initialized)
            {
                throw new Exception("Copley: Not initialized");
            }
        }
        #endregion

        #region Board Methods

        ////////////////////////////////////////////////////////////////////////////////

        public RESULT EnableFilterWheelController(bool enable)
        {
            // The interface is created on first use if no constructor or EnablePower call has set
            // it yet.
            if (SystemInterface == null)
            {
                SystemInterface = new SystemInterfaceCreator().Create();
            }
            return SystemInterface.EnableCopleyController(COPLEY_DEVICE.FilterWheel, enable);
        }
        #endregion

        ///////////////////////////////////////////////////////////////////////////
        #region IDisposable Members

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        ///////////////////////////////////////////////////////////////////////////

        protected virtual void Dispose(bool disposing)
        {
            // Managed resources are released only on the disposing path, and only when a motor
            // exists.
            if (disposing && _motor != null)
            {
                if (_motor is IDisposable)
                {
                    //We implemenet IDisposable and MotionControl.Stage implements IDisposable, but we only dispose CopleyStepnet Stage.
                    if (_motor is CopleyStepnet)
                    {
                        Logger.InfoFormat("Disposing Filter Wheel");
                        ((IDisposable)_motor).Dispose();
                    }
                }
            }
        }
        #endregion
    }
}
