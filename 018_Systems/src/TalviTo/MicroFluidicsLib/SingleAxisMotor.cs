/*
 * Drives one magnet axis through a Copley stepper controller on a CAN network, or stands in for it
 * when Simulate is true. Setting DeviceIndex is the configuration step: ReadInData loads the
 * Magnet1 or Magnet2 settings, passes velocity, acceleration and deceleration through the property
 * setters, and in hardware mode builds the CopleyStepnet. Init then brings the controller up and
 * homes it. Motion, WhereNow and WaitAfterMove work on that controller. Most hardware calls first
 * re-point the controller at the right CAN node through SetCanNode. The system interface board
 * that powers the controllers is held in a static field, so all instances share it.
 */
using System;
using System.Threading;
using CMLCOMLib;
using TalviTo.DeviceInterfaces;
using nCounterHW.Shared.Types;
using TalviTo.Utility.MotionControl;
using SystemInterfaceBoardDriver;

namespace TalviTo.MicroFluidicsLib
{
	using log4net;

	public class SingleAxisMotor : ISingleAxisMotor
	{
        #region Vars

	    /// <summary>
	    /// One logger for the whole type; each failure path below also sends the same text to
	    /// baseObj.DoStatusMsg.
	    /// </summary>
	    private static readonly ILog Logger = LogManager.GetLogger(typeof(SingleAxisMotor));

        /// <summary>
        /// Each cached value is kept even in simulation or before the controller exists, so the
        /// getters return the last value set, not a value read from hardware.
        /// </summary>
        private double? _maxVelocity;

        private double? _acceleration;

        private double? _deceleration;

        /// <summary>
        /// Stays null until ReadInData runs with Simulate false; hardware-mode members that
        /// dereference it need DeviceIndex to be set first.
        /// </summary>
        private CopleyStepnet _stepNet = null;

        private const int ampsToMilliamps = 1000;

        /// <summary>
        /// Compared as the string "1" against DeviceIndex; any other index, including null or
        /// empty, is treated as Magnet2.
        /// </summary>
        private const int Magnet1 = 1;

        /// <summary>
        /// Static, so a single board interface is created lazily and then reused by every motor
        /// instance.
        /// </summary>
        private static ISystemInterface SystemInterface = null;

		#endregion

        #region Props

        public double? InitialVelocity
        {
            get { throw new System.NotSupportedException(); }
            set { throw new System.NotSupportedException(); }
        }

        /// <summary>
        /// The value is stored first; it is pushed to the controller only when it has a value,
        /// hardware mode is on and the controller already exists.
        /// </summary>
        public double? MaxVelocity
        {
            get { return _maxVelocity; }
            set
            {
                _maxVelocity = value;

                if (value.HasValue && !Simulate && _stepNet != null)
                {
                    SetCanNode();

                    // maxVelocity given in Counts/second
                    _stepNet.SetVelocity(value.Value * _stepNet.StepsPerUnit);
                }
            }
        }

        public double? Acceleration
        {
            get { return _acceleration; }
            set
            {
                _acceleration = value;

                if (value.HasValue && !Simulate && _stepNet != null)
                {
                    SetCanNode();

                    // Passed as given, without the StepsPerUnit scaling that MaxVelocity applies.
                    _stepNet.SetAcceleration(value.Value);
                }
            }
        }

        public double? Deceleration
        {
            get { return _deceleration; }
            set
            {
                _deceleration = value;

                if (value.HasValue && !Simulate && _stepNet != null)
                {
                    SetCanNode();
                    _stepNet.SetDeceleration(value.Value);
                }
            }
        }

        /// <summary>
        /// Reads the controller's peak current in amps and converts it to milliamps with
        /// truncation, so 1.2345 A gives 1234; in simulation it always returns 1000.
        /// </summary>
        public int? RunCurrent
        {
            get
            {
                double current = -1.0;
                if(!Simulate)
                {
                    SetCanNode();
                    _stepNet.GetPeakCurrent(out current);
                }
                else
                {
                    current = 1.0;
                }
                return (int) (current*ampsToMilliamps);
            }
            set { throw new System.NotSupportedException(); }
        }

        /// <summary>
        /// Same conversion as RunCurrent but from the continuous current setting, for example 0.5 A
        /// gives 500.
        /// </summary>
        public int? HoldCurrent
        {
            get
            {
                double current = -1.0;
                if(!Simulate)
                {
                    SetCanNode();
                    _stepNet.GetContinuousCurrent(out current);
                }
                else
                {
                    current = 1.0;
                }
                return (int) (current*ampsToMilliamps);
            }
            set { throw new System.NotSupportedException(); }
        }

        public int? AccelCurrent
        {
            get { throw new System.NotSupportedException(); }
            set { throw new System.NotSupportedException(); }
        }

        public int? DecelCurrent
        {
            get { throw new System.NotSupportedException(); }
            set { throw new System.NotSupportedException(); }
        }

        public int? StepResolution
        {
            get { throw new System.NotSupportedException(); }
            set { throw new System.NotSupportedException(); }
        }

        public string IOOne
        {
            get { throw new System.NotSupportedException(); }
            set { throw new System.NotSupportedException(); }
        }

        public string IOTwo
        {
            get { throw new System.NotSupportedException(); }
            set { throw new System.NotSupportedException(); }
        }

        public DeviceBase baseObj { get; private set; }

        public bool Simulate { get; set; }

        /// <summary>
        /// Setting this reloads all motion settings for the chosen magnet, so it must be set before
        /// Init in hardware mode.
        /// </summary>
        public string DeviceIndex
        {
            get { return baseObj.DeviceIndex; }
            set
            {
                baseObj.DeviceIndex = value;
                ReadInData();
            }
        }

        #endregion

        #region Constructor

        public SingleAxisMotor(bool simulate)
        {
            baseObj = new DeviceBase();

            Simulate = simulate;
            baseObj = new DeviceBase();
        }

        #endregion

        /// <summary>
        /// Chooses one settings block by DeviceIndex, with "1" selecting Magnet1 and anything else
        /// Magnet2. It applies speeds through the setters and builds a new controller from the same
        /// block. Enum.Parse throws ArgumentException if a configured bit rate, home method or
        /// profile type string does not name a member of its enum.
        /// </summary>
        private void ReadInData()
        {
            CopleyStepnet.CopleySettings cs;
            string shortName = "NA";
            if (baseObj.DeviceIndex == Magnet1.ToString())
            {
                shortName = "M1";

                cs = new CopleyStepnet.CopleySettings()
                {
                    Acceleration = Properties.Settings.Default.Magnet1Acceleration,
                    CanPort = Properties.Settings.Default.CanNetworkPort,
                    CanNode = Properties.Settings.Default.Magnet1CanNode,
                    CanBitRate = (CML_BIT_RATES)Enum.Parse(typeof(CML_BIT_RATES), Properties.Settings.Default.CanNetworkBitRate),
                    HomeMethod = (CML_HOME_METHOD)Enum.Parse(typeof(CML_HOME_METHOD), Properties.Settings.Default.Magnet1HomeMethod),
                    HomeAcceleration = Properties.Settings.Default.Magnet1HomeAcceleration,
                    HomeTimeoutMs = Properties.Settings.Default.Magnet1HomeTimeoutMs,
                    HomeVelocityFast = Properties.Settings.Default.Magnet1HomeVelocityFast,
                    HomeVelocitySlow = Properties.Settings.Default.Magnet1HomeVelocitySlow,
                    Jerk = Properties.Settings.Default.Magnet1Jerk,
                    Deceleration = Properties.Settings.Default.Magnet1Deceleration,
                    Lead = Properties.Settings.Default.Magnet1Lead,
                    MoveTimeoutMs = Properties.Settings.Default.Magnet1MoveTimeoutMs,
                    NegativeSoftwareLimitUm = Properties.Settings.Default.Magnet1NegativeSoftwareLimitUm,
                    PositiveSoftwareLimitUm = Properties.Settings.Default.Magnet1PositiveSoftwareLimitUm,
                    ProfileType = (CML_PROFILE_TYPE)Enum.Parse(typeof(CML_PROFILE_TYPE), Properties.Settings.Default.Magnet1ProfileType),
                    Velocity = Properties.Settings.Default.Magnet1Velocity,
                    PositionErrorWindow = Properties.Settings.Default.Magnet1PositionErrorWindow,
                    PositionWarnWindow = Properties.Settings.Default.Magnet1PositionWarnWindow,
                    SettlingTime = Properties.Settings.Default.Magnet1SettlingTime,
                    SettlingWindow = Properties.Settings.Default.Magnet1SettlingWindow,
                    CurrentLoopConfigurable = false
                };
            }
            else
            {
                shortName = "M2";

                cs = new CopleyStepnet.CopleySettings()
                {
                    Acceleration = Properties.Settings.Default.Magnet2Acceleration,
                    CanPort = Properties.Settings.Default.CanNetworkPort,
                    CanNode = Properties.Settings.Default.Magnet2CanNode,
                    CanBitRate = (CML_BIT_RATES)Enum.Parse(typeof(CML_BIT_RATES), Properties.Settings.Default.CanNetworkBitRate),
                    HomeAcceleration = Properties.Settings.Default.Magnet2HomeAcceleration,
                    HomeMethod = (CML_HOME_METHOD)Enum.Parse(typeof(CML_HOME_METHOD), Properties.Settings.Default.Magnet2HomeMethod),
                    HomeTimeoutMs = Properties.Settings.Default.Magnet2HomeTimeoutMs,
                    Deceleration = Properties.Settings.Default.Magnet2Deceleration,
                    HomeVelocityFast = Properties.Settings.Default.Magnet2HomeVelocityFast,
                    HomeVelocitySlow = Properties.Settings.Default.Magnet2HomeVelocitySlow,
                    Jerk = Properties.Settings.Default.Magnet2Jerk,
                    Lead = Properties.Settings.Default.Magnet2Lead,
                    MoveTimeoutMs = Properties.Settings.Default.Magnet2MoveTimeoutMs,
                    NegativeSoftwareLimitUm = Properties.Settings.Default.Magnet2NegativeSoftwareLimitUm,
                    PositiveSoftwareLimitUm = Properties.Settings.Default.Magnet2PositiveSoftwareLimitUm,
                    ProfileType = (CML_PROFILE_TYPE)Enum.Parse(typeof(CML_PROFILE_TYPE), Properties.Settings.Default.Magnet2ProfileType),
                    Velocity = Properties.Settings.Default.Magnet2Velocity,
                    PositionErrorWindow = Properties.Settings.Default.Magnet2PositionErrorWindow,
                    PositionWarnWindow = Properties.Settings.Default.Magnet2PositionWarnWindow,
                    SettlingTime = Properties.Settings.Default.Magnet2SettlingTime,
                    SettlingWindow = Properties.Settings.Default.Magnet2SettlingWindow,
                    CurrentLoopConfigurable = false
                };
            }

            // On the first call _stepNet is still null here, so these setters only cache the
            // values. On a later call they reach the controller built earlier, before it is
            // replaced below.
            MaxVelocity = cs.Velocity;
            Acceleration = cs.Acceleration;
            Deceleration = cs.Deceleration;

            if (!Simulate)
            {
                _stepNet = new CopleyStepnet(cs);
                _stepNet.ShortName = shortName;
            }
        }

        /// <summary>
        /// Runs the bring-up order init, enable the board output for this axis, init again, start,
        /// then home. Each of the checked steps stops at the first failure, and the early returns
        /// for init and start skip the "Home failed" message. In simulation nothing runs and the
        /// result is success.
        /// </summary>
        internal RESULT Init_Core()
        {
            RESULT retVal = RESULT.RESULT_SUCCESS;

            if (!Simulate)
            {
                _stepNet.Init();

                // Magnet1 maps to COPLEY_DEVICE_X and every other index to COPLEY_DEVICE_Y; the
                // same mapping is used in Motion.
                this.EnableSingleAxisMotorController(this.baseObj.DeviceIndex == Magnet1.ToString() ? COPLEY_DEVICE.COPLEY_DEVICE_X : COPLEY_DEVICE.COPLEY_DEVICE_Y, true);

                // Only this second init result decides whether bring-up continues.
                retVal = _stepNet.Init();
                if (retVal != RESULT.RESULT_SUCCESS)
                {
                    Logger.Error("Init failed.");
                    baseObj.DoStatusMsg("Init failed.");
                    return retVal;
                }

                retVal = _stepNet.Start();
                if(retVal != RESULT.RESULT_SUCCESS)
                {
                    Logger.Error("Start failed.");
                    baseObj.DoStatusMsg("Start failed.");
                    return retVal;
                }

                retVal = _stepNet.Home();

                if (retVal != RESULT.RESULT_SUCCESS)
                {
                    //If the homing fails we want to attempt again if the home method we used moves
                    //in the negative direction, because if the centriguge is trapping the hub/tube/magnets
                    //we may never find it. This will at least give us the option to still find it with the retry.
                    if (IsNegativeHomeMethods())
                    {
                        // Whatever the retry returns replaces the first homing result, so a
                        // successful retry makes the whole init succeed.
                        retVal = RetryHoming();
                    }
                    else
                    {
                        Logger.Info("The configured magnet homing methods do not support this retry logic.");
                    }
                }
            }

            // Reached with a failure only from homing, either the first attempt without a retry or
            // a failed retry.
            if (retVal != RESULT.RESULT_SUCCESS)
            {
                Logger.Error("Home failed.");
                baseObj.DoStatusMsg("Home failed.");
            }

            return retVal;
        }

        /// <summary>
        /// The retry is allowed only when both magnets are configured for the negative-limit
        /// method, even though only this axis is being homed.
        /// </summary>
        private bool IsNegativeHomeMethods()
        {
            //Check the home methods of both magnets.
            return IsNegativeHomeMethod(Properties.Settings.Default.Magnet1HomeMethod) && IsNegativeHomeMethod(Properties.Settings.Default.Magnet2HomeMethod);
        }
        
        private bool IsNegativeHomeMethod(string homeMethod)
        {
            // The match ignores case; a null setting compares unequal and yields false.
            return string.Equals(homeMethod, "CHOME_NEGATIVE_LIMIT", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Makes a small positive relative move while unreferenced moves are allowed, waits for it,
        /// then homes again. Any exception becomes RESULT_FAILURE.
        /// </summary>
        private RESULT RetryHoming()
        {
            RESULT retVal = RESULT.RESULT_SUCCESS;

            try
            {
                double posNegOffsetInUm = 15.0; //This is just a small arbitrary micron offset to move to inorder to avoid the current limit.
                // Truncated toward zero, for example StepsPerUnit of 10 gives 150 steps.
                var posOne = (long) (posNegOffsetInUm*_stepNet.StepsPerUnit);
                Logger.InfoFormat("Trying to move back inside the limits by {0} steps", posOne);
                
                //Move back inside the limits
                _stepNet.AllowUnreferencedMoves = true;
                retVal = _stepNet.RelativeMoveTo(posOne, true);
                if (retVal != RESULT.RESULT_SUCCESS)
                {
                    return retVal;
                }

                //Try to home again.
                Logger.Info("Trying to home again");
                retVal = _stepNet.Home();
            }
            catch (Exception)
            {
                retVal = RESULT.RESULT_FAILURE;
            }
            finally
            {
                // Runs on every path, including the early return after a failed move, so
                // unreferenced moves are never left enabled.
                _stepNet.AllowUnreferencedMoves = false;
            }

            return retVal;
        }

        /// <summary>
        /// Maps every non-success RESULT from the core routine to DR_FAILURE, so callers lose the
        /// specific failure code.
        /// </summary>
        public DEVICE_RESULT Init()
        {
            RESULT result = Init_Core();
            if (result != RESULT.RESULT_SUCCESS)
            {
                return DEVICE_RESULT.DR_FAILURE;
            }
            return DEVICE_RESULT.DR_SUCCESS;
        }

        /// <summary>
        /// Waits for any previous move to finish before anything else, converts position from units
        /// to steps, checks delay, powers the axis and issues an absolute or relative move. Only
        /// the move result decides success; the result of enabling the controller is not checked.
        /// </summary>
        public DEVICE_RESULT Motion(double position, int? delay, bool absolute = true, bool waitForMoveCompletion = false)
        {
            // App needs to wait for completion of previous command (RelativeMoveTo())
            DEVICE_RESULT retVal = WaitAfterMove();
            if (retVal != DEVICE_RESULT.DR_SUCCESS)
            {
                // A failed wait returns DR_TIMEOUT before the delay is checked or any new move is
                // sent.
                return retVal;
            }
            
            // Stays 0 in simulation, so the simulated path logs and moves to step 0.
            double position2 = 0;
            if (!Simulate)
            {
                SetCanNode();
                position2 = position * _stepNet.StepsPerUnit;
            }
            Logger.DebugFormat("Calculated position = {0}", position2);
            int positionInt = 0;
            int tempPosition = 0;

            if (absolute)
            {
                // The cast truncates toward zero, for example 2.5 units at 101 steps per unit
                // gives 252.5 and becomes 252, and -252.5 becomes -252.
                positionInt = (int)position2;
            }
            else
            {
                tempPosition = (int)position2;
            }

            // A null delay fails the lifted comparison anyway, so only a negative number is
            // rejected.
            if(delay < 0 && delay != null)
            {
                string msg = "Delay is out of range. Value: " + delay;
                Logger.Error(msg);
                baseObj.DoStatusMsg(msg);
                return DEVICE_RESULT.DR_INVALID_INPUT;
            }
            else
            {
                RESULT motionStatus = RESULT.RESULT_SUCCESS;
                if(!Simulate)
                {
                    this.EnableSingleAxisMotorController(this.baseObj.DeviceIndex == Magnet1.ToString() ? COPLEY_DEVICE.COPLEY_DEVICE_X : COPLEY_DEVICE.COPLEY_DEVICE_Y, true);

                    if (absolute)
                    {
                        motionStatus = _stepNet.MoveTo(positionInt, waitForMoveCompletion);
                    }
                    else
                    {
                        motionStatus = _stepNet.RelativeMoveTo(tempPosition, waitForMoveCompletion);
                    }
                }
                
                // The delay is applied only when the call also waited for the move, so it runs
                // after the move ends; otherwise it is ignored.
                if(delay != null)
                {
                    if(waitForMoveCompletion)
                    {
                        // Command is calling for completion wait after move, 
                        // delay before after move completes.
                        Thread.Sleep(delay.Value);
                    }
                }
                
                // Check returns
                DEVICE_RESULT motionMoveResult = motionStatus == RESULT.RESULT_SUCCESS ? DEVICE_RESULT.DR_SUCCESS : DEVICE_RESULT.DR_FAILURE;

                return motionMoveResult;
            }
        }

        /// <summary>
        /// In hardware mode pos comes straight from the controller, in its own units. In simulation
        /// it is always 0 and the call always succeeds.
        /// </summary>
        public DEVICE_RESULT WhereNow(out double pos)
        {
            DEVICE_RESULT retVal = DEVICE_RESULT.DR_SUCCESS;
            if(!Simulate)
            {
                SetCanNode();

                RESULT status = _stepNet.WhereNow(out pos);

                if(status != RESULT.RESULT_SUCCESS)
                {
                    retVal = DEVICE_RESULT.DR_FAILURE;
                }
            }
            else
            {
                pos = 0;
            }

            return retVal;
        }

        /// <summary>
        /// Creates the shared board interface on first use and turns this axis's controller output
        /// on or off through it.
        /// </summary>
        public RESULT EnableSingleAxisMotorController(COPLEY_DEVICE device, bool enable)
        {
            if(SystemInterface == null)
            {
                SystemInterface = new SystemInterfaceBoardDriver.SystemInterfaceCreator().Create();
            }

            return SystemInterface.EnableCopleyController(device, enable);
        }

        /// <summary>
        /// Any non-success from the controller's wait, including an invalid move, is reported as
        /// DR_TIMEOUT; in simulation it returns success at once.
        /// </summary>
        public DEVICE_RESULT WaitAfterMove()
        {
            if(!Simulate)
            {
                SetCanNode();

                // This method now also checks validity of the move as well
                if(_stepNet.Mwait() != RESULT.RESULT_SUCCESS)
                {
                    return DEVICE_RESULT.DR_TIMEOUT;
                }
                else
                {
                    return DEVICE_RESULT.DR_SUCCESS;
                }
            }
            else
            {
                return DEVICE_RESULT.DR_SUCCESS;
            }
        }

        /// <summary>
        /// This methods updates the CanNode based on what magnet we are trying to talk with.
        /// Had to put this hack in because if you swap out the magnets the CanNode will 
        /// think it is taling to the wrong magnet device.
        /// </summary>
        private void SetCanNode()
        {
            // Does nothing before a controller exists, as in simulation or before DeviceIndex is
            // set.
            if (_stepNet != null)
            {
                // Uses the same "1" test as ReadInData, so the node always matches the settings
                // block chosen there for the current index.
                if (baseObj.DeviceIndex == Magnet1.ToString())
                {
                    _stepNet.CanNode = (int)Properties.Settings.Default.Magnet1CanNode;
                }
                else
                {
                    _stepNet.CanNode = (int)Properties.Settings.Default.Magnet2CanNode;
                }
            }
        }
	}
}
