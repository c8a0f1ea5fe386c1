/*
 * Drives one motor axis through a CML amplifier object on a CANopen network, converting between
 * caller units and motor steps and returning RESULT codes instead of throwing for most failures.
 * Per-axis state (settings, amplifier object, scale factors, initialized flag) lives in a
 * dictionary keyed by CAN node and reached through AmpMaterialSingleton, so every instance
 * configured with the same node shares one entry, while a single static canOpenObj serves all
 * nodes. Callers must run Init, which records CanNode and registers the entry, then Start, which
 * opens the network, configures homing, tracking, profile and current settings, enables the drive
 * and sets the initialized flag. Nearly every public operation first passes CheckInitialization,
 * then moves, homes or queries the amplifier, and on error logs the exception along with the
 * amplifier's fault and event registers.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Threading;
using CMLCOMLib;
using log4net;
using nCounterHW.Shared.Types;

namespace TalviTo.Utility.MotionControl
{
    // A simple class to make sure everything releases when we're done        
    public class CopleyStepnet : IStage, IDisposable
    {
        #region Member Variables

        /// <summary>
        ///     Copley CML drivers use a special C++ object for network communication
        ///     internally.  We made this static such that the member variables are initialized once
        /// </summary>
        protected static canOpenObj _canNetwork = null;

        /// <summary>
        /// Settings handed to the constructor. Most methods read the shared entry's settings
        /// instead. This copy is read directly only by Init, when it registers the node, and by
        /// HomeTowardLimit, for its timeout estimate.
        /// </summary>
        protected CopleySettings _settings;

        private readonly ILog _logger = LogManager.GetLogger(typeof (CopleyStepnet));

        /// <summary>
        /// Restarted at the start of each Mwait so the completion log reports how long WaitMoveDone
        /// blocked.
        /// </summary>
        private Stopwatch _moveStopwatch = new Stopwatch();

        /// <summary>
        /// Set by Dispose(true) so a second Dispose returns at once.
        /// </summary>
        private bool _disposed = false;

        /// <summary>
        ///     Controls logging levels of this class.  Higher values produce more log output.
        ///     Verbose is for development, summary for acceptance testing, release for daily operation.
        /// </summary>
        public LoggingLevels LoggingLevel { get; set; }

        /// <summary>
        /// CAN node this instance addresses and the key for every AmpMaterial lookup. It stays 0
        /// until Init copies it from the settings.
        /// </summary>
        public int CanNode { get; set; }

        /// <summary>
        /// A datastructure (memory array or database) that maps the Can node to the material that the copley stepnet stage needs
        /// </summary>
        private ConcurrentDictionary<int, AmpSpecificMaterial> AmpMaterial
        {
            // The dictionary belongs to the singleton, so all instances read and write one shared
            // map, and Dispose leaves its entries in place.
            get { return AmpMaterialSingleton.Instance.AmpMaterial; }
            set { AmpMaterialSingleton.Instance.AmpMaterial = value; }
        }

        /// <summary>
        /// Per-node state shared by all instances using that node: the settings registered first
        /// for the node, the amplifier object, the step scale factors derived in Start, and the
        /// flag that CheckInitialization tests.
        /// </summary>
        public class AmpSpecificMaterial
        {
            // The amplifier specific settings for this instance
            public CopleySettings _settings;

            // Keep our own pointer to the amplifier specific object.  The amp data array contains one.
            public AmpObj _amp;

            /// <summary>
            /// Caller units per motor step, the reciprocal of _stepsPerUnit. It is 0 until Start
            /// computes it, so conversions made before Start yield 0.
            /// </summary>
            public double _unitsPerStep;

            /// <summary>
            /// Motor steps per caller unit, computed in Start from Lead and the motor's steps per
            /// revolution.
            /// </summary>
            public double _stepsPerUnit;

            /// <summary>
            /// Set true only at the end of a successful Start. While it is false,
            /// CheckInitialization makes the guarded operations throw, and the next Start performs
            /// a full InitializeExt.
            /// </summary>
            public bool _initialized;
        }
        #endregion

        #region Constructor

        /// <summary>
        ///     This class is used for hardware communication with a Copley Stepnet driver over
        ///     TCP/IP and CAN/CAN open.  It will eventually contain gantry control APIs and the
        ///     constructor will take information to decide how to connect.  Right now it is hardwired
        ///     to our current configuration.
        /// </summary>
        public CopleyStepnet(CopleySettings settings)
        {
            _settings = settings;

            // Moves and IsHomed require a referenced (homed) axis unless the caller later sets
            // this to true.
            AllowUnreferencedMoves = false;
            // Placeholder used as the prefix of every log line until the caller assigns ShortName.
            ShortName = "NA";

            LoggingLevel = LoggingLevels.Default;
        }

        /// <summary>
        ///     This class is used for hardware communication with a Copley Stepnet driver over
        ///     TCP/IP and CAN/CAN open.  It will eventually contain gantry control APIs and the
        ///     constructor will take information to decide how to connect.  Right now it is hardwired
        ///     to our current configuration.
        /// </summary>
        public CopleyStepnet(CopleySettings settings, bool flipAxis)
        {
            // Unlike the other constructor, this one leaves ShortName null, so log prefixes format
            // as empty text until the caller assigns a name.
            _settings = settings;

            // FlipAxis has a private setter, so this constructor is the only way to invert the
            // axis. When set, positions and relative distances are negated on the way to the
            // amplifier and again on the way back.
            FlipAxis = flipAxis;

            AllowUnreferencedMoves = false;

            LoggingLevel = LoggingLevels.Default;
        }

       
        #endregion

        #region Internal Methods
        private void LogDebug(string sMessage)
        {
            // Debug messages appear only at Verbose, the one level above Default.
            if (LoggingLevel > LoggingLevels.Default)
            {
                _logger.Debug(sMessage);
            }
        }

        private void LogInfo(string sMessage)
        {
            if (LoggingLevel >= LoggingLevels.Default) // info length messages not logged at Minimal because we want to skip the frequent position logging
            {
                _logger.Info(sMessage);
            }
        }

        /// <summary>
        /// Returns RESULT_OK when the position lies within the node's software limits, and a
        /// distinct code for each side otherwise. pos is in caller units, before any FlipAxis
        /// negation, so the limits apply in the caller's frame. Example: with limits [-500, 5000],
        /// pos 6000 returns the positive-side code and pos -600 the negative-side code. pos 5000 is
        /// allowed because the comparisons are strict.
        /// </summary>
        RESULT AssertInsideLimits(double pos)
        {
            double high = AmpMaterial[CanNode]._settings.PositiveSoftwareLimitUm;
            double low = AmpMaterial[CanNode]._settings.NegativeSoftwareLimitUm;

            // Check if limits are default 0
            if (high == low || AllowUnreferencedMoves)
            {
                // Equal limits, such as both left at 0, mean no limits are configured.
                // AllowUnreferencedMoves also skips the check, so any position passes.
                LogDebug(string.Format("{0}: Bypassing motor limit check.", ShortName));
                return RESULT.RESULT_OK;
            }

            if (pos > high)
            {
                _logger.DebugFormat("{0}: Requested Position: {1}, Positive Limit: {2}", ShortName, pos, high);
                _logger.ErrorFormat("{0}: position outside of + limit.", ShortName);
                return RESULT.RESS_POSITION_INSIDE_SOFT_LIMIT;
            }

            if (pos < low)
            {
                _logger.DebugFormat("{0}: Requested Position: {1}, Negative Limit: {2}", ShortName, pos, low);
                _logger.ErrorFormat("{0}: position outside to - limit.", ShortName);
                return RESULT.RESS_POSITION_OUTSIDE_SOFT_LIMIT;
            }

            return RESULT.RESULT_OK;
        }

        /// <summary>
        /// Prefix on every log line so messages from several axes can be told apart.
        /// </summary>
        public string ShortName { get; set; }


        public bool FlipAxis { get; private set; }

        /// <summary>
        /// Reports the node's shared limits. Equal values mean limit checking is off, which matches
        /// how AssertInsideLimits treats them.
        /// </summary>
        public void GetSWLimits(out double negLimit, out double posLimit)
        {
            negLimit = AmpMaterial[CanNode]._settings.NegativeSoftwareLimitUm;
            posLimit = AmpMaterial[CanNode]._settings.PositiveSoftwareLimitUm;
            if (negLimit == posLimit)
            {
                _logger.InfoFormat("{0}: Has no SW limits.", ShortName);
                return;
            }
            _logger.InfoFormat("{0}: Range = [{1},{2}]", ShortName, negLimit, posLimit);
        }

        /// <summary>
        /// Stores the limits even when they are equal, which disables checking in
        /// AssertInsideLimits; the equal case is only logged as an error. The settings object is
        /// shared per node, so every instance on the same node sees the new range.
        /// </summary>
        public void SetSWLimits(double negLimit, double posLimit)
        {
            if (negLimit == posLimit)
            {
                _logger.ErrorFormat("{0}: limits invalid! (negLimit= {1}, posLimit= {2}", ShortName, negLimit, posLimit);
            }
            else
            {
                _logger.InfoFormat("{0}: SetSWLimits Range = [{1},{2}]", ShortName, negLimit, posLimit);
            }
            AmpMaterial[CanNode]._settings.NegativeSoftwareLimitUm = negLimit;
            AmpMaterial[CanNode]._settings.PositiveSoftwareLimitUm = posLimit;
        }

        /// <summary>
        /// First of the two required calls. It registers this node's shared entry and sets CanNode,
        /// and turns any exception into STAGE_ERR_CONFIG. It does not touch the hardware, so Start
        /// must follow.
        /// </summary>
        public RESULT Init()
        {
            try
            {
                // Build our objects
                InitMotorAmplifierObject(_settings);
            }
            catch (Exception)
            {
                // Failure
                return RESULT.STAGE_ERR_CONFIG;
            }

            return RESULT.RESULT_OK;
        }

        /// <summary>
        /// Writes the homing method, acceleration and both velocities into the amplifier,
        /// converting units to steps. The settings group is read, changed and written back as a
        /// whole, as the other amplifier setting groups are below. UnitsToSteps multiplies by
        /// _stepsPerUnit, so Start must have computed the scale first.
        /// </summary>
        void ApplyHomeSettings(CML_HOME_METHOD homeMethod)
        {
            HomeSettingsObj homeSettings = AmpMaterial[CanNode]._amp.HomeSettings;

            homeSettings.HomeMethod = homeMethod;
            homeSettings.HomeAccel = UnitsToSteps(AmpMaterial[CanNode]._settings.HomeAcceleration / 1);
            homeSettings.HomeVelFast = UnitsToSteps(AmpMaterial[CanNode]._settings.HomeVelocityFast / 1);
            homeSettings.HomeVelSlow = UnitsToSteps(AmpMaterial[CanNode]._settings.HomeVelocitySlow / 1);

            AmpMaterial[CanNode]._amp.HomeSettings = homeSettings;

            _logger.InfoFormat("{0}: Home Method = {1}", ShortName, homeSettings.HomeMethod);
            _logger.InfoFormat("{0}: Home Acceleration = {1} units/sec^2 ({2} steps/sec^2).", ShortName,
                               AmpMaterial[CanNode]._settings.HomeAcceleration, homeSettings.HomeAccel);
            _logger.InfoFormat("{0}: Home Velocity Fast = {1} units/sec ({2} steps/sec).", ShortName,
                               AmpMaterial[CanNode]._settings.HomeVelocityFast, homeSettings.HomeVelFast);
            _logger.InfoFormat("{0}: Home Velocity Slow = {1} units/sec ({2} steps/sec).", ShortName,
                               AmpMaterial[CanNode]._settings.HomeVelocitySlow, homeSettings.HomeVelSlow);
        }


        /// <summary>
        /// Second required call, made after Init. It opens the shared CAN network if no instance
        /// has done so yet, then initializes or re-initializes this node's amplifier. Next it
        /// pushes homing, tracking, profile and optional current settings, enables the drive and
        /// marks the node initialized. Any exception, including a missing node entry when Init was
        /// skipped, is logged with the amplifier status and returned as STAGE_ERR_INITIALIZATION,
        /// leaving the initialized flag unchanged.
        /// </summary>
        public RESULT Start()
        {
            try
            {
                // _canNetwork is static, so only the first successful Start opens it, using that
                // instance's port and bit rate. Later Starts for other nodes reuse it, and their
                // own CanPort and CanBitRate are not applied.
                if (_canNetwork == null)
                {
                    _canNetwork = new canOpenObj();
                    _canNetwork.PortName = AmpMaterial[CanNode]._settings.CanPort;
                    _canNetwork.BitRate = AmpMaterial[CanNode]._settings.CanBitRate;
                    _canNetwork.Initialize();
                    _logger.InfoFormat("{0}: Initialized port to {1} @ bit rate {2}.", ShortName, AmpMaterial[CanNode]._settings.CanPort,
                                       AmpMaterial[CanNode]._settings.CanBitRate);
                }

                // The amplifier object is created once per node and kept in the shared entry
                // across Starts.
                if (AmpMaterial[CanNode]._amp == null)
                {
                    AmpMaterial[CanNode]._amp = new AmpObj();
                }

                // First Start for this node: the amplifier is attached to the network at the node
                // number from the registered settings.
                if (!AmpMaterial[CanNode]._initialized)
                {
                    //do a new init

                    ampSettingsObj settings = new ampSettingsObj();
                    settings.guardTime = 0;
                    settings.enableOnInit = false; // make sure nothing moves before we configure everything...?
                    AmpMaterial[CanNode]._amp.InitializeExt(_canNetwork, AmpMaterial[CanNode]._settings.CanNode, settings);

                    _logger.InfoFormat("{0}: Just initialized.", ShortName);
                }
                else
                {
                    //same init or re-init
                    if (AmpMaterial[CanNode]._amp.IsSoftwareEnabled && AmpMaterial[CanNode]._amp.IsHardwareEnabled && AmpMaterial[CanNode]._amp.IsReferenced)
                    {
                        // Already initialized, enabled in software and hardware, and referenced:
                        // only faults are cleared and configuration is skipped. Settings changed
                        // since the last Start are not pushed on this path, and the home reference
                        // is kept.
                        AmpMaterial[CanNode]._amp.ClearFaults();

                        _logger.InfoFormat("{0}: Just skipped initialization.", ShortName);
                        LogMotorStatus();
                        return RESULT.RESULT_OK;
                    }
                    else
                    {
                        // Initialized before but disabled or unreferenced: re-initialize, then
                        // fall through to the full configuration below.
                        AmpMaterial[CanNode]._amp.ReInit();

                        _logger.InfoFormat("{0}: Just Re-initialized.", ShortName);
                    }
                }

                _logger.InfoFormat("{0}: Initialized amplifier", ShortName);

                //Copley CML v2: new methods to adjust units of scaling
                _logger.InfoFormat("{0}: CountsPerUnit {1}.", ShortName, AmpMaterial[CanNode]._amp.CountsPerUnit);

                // Clear any fault conditions
                AmpMaterial[CanNode]._amp.ClearFaults();
                AmpMaterial[CanNode]._amp.Reset();

                // Stop motor guarding (prevents motor from creeping after move is complete)
                AmpMaterial[CanNode]._amp.StopGuarding();

                AmpMaterial[CanNode]._amp.ClearNodeGuardEvent();

                _logger.InfoFormat("{0}: After stop guarding.", ShortName);
                LogMotorStatus();

                //Copley CML v2: Steps/Unit moved to AmpObject
                int stepsPerRev = AmpMaterial[CanNode]._amp.MotorInfo.stepsPerRev;
                // A motor reporting 0 steps per revolution is treated as 1, so the scale factors
                // below do not become infinite.
                if (stepsPerRev == 0) stepsPerRev = 1;

                // Lead is the travel in caller units per revolution. Example: Lead 5000 and 40000
                // steps per revolution give 8 steps per unit and 0.125 units per step, so a
                // 10-unit target becomes 80 steps.
                AmpMaterial[CanNode]._stepsPerUnit = (1.0 / AmpMaterial[CanNode]._settings.Lead) * stepsPerRev;
                AmpMaterial[CanNode]._unitsPerStep = 1.0 / AmpMaterial[CanNode]._stepsPerUnit;

                _logger.InfoFormat("{0}: Steps/Unit = {1}.", ShortName, AmpMaterial[CanNode]._stepsPerUnit);
                _logger.InfoFormat("{0}: Units/Step = {1}.", ShortName, AmpMaterial[CanNode]._unitsPerStep);



                // Uses the homing method from the node's settings. HomeTowardLimit and SetHome
                // later replace it in the amplifier.
                ApplyHomeSettings(AmpMaterial[CanNode]._settings.HomeMethod);

                // The error, warning and settling windows are converted from units to steps, while
                // SettlingTime is passed through unscaled. The two velocity-warning values are
                // only read back and logged, not set here.
                TrackingWindowsObj trackingObject = AmpMaterial[CanNode]._amp.TrackingWindows;
                trackingObject.PositionErrorWindow = UnitsToSteps(AmpMaterial[CanNode]._settings.PositionErrorWindow);
                trackingObject.PositionWarnWindow = UnitsToSteps(AmpMaterial[CanNode]._settings.PositionWarnWindow);
                trackingObject.SettlingTime = AmpMaterial[CanNode]._settings.SettlingTime;
                trackingObject.SettlingWindow = UnitsToSteps(AmpMaterial[CanNode]._settings.SettlingWindow);
                AmpMaterial[CanNode]._amp.TrackingWindows = trackingObject;

                _logger.InfoFormat("{0}: PositionErrorWindow = {1} units ({2} steps)", ShortName,
                                   AmpMaterial[CanNode]._settings.PositionErrorWindow, trackingObject.PositionErrorWindow);
                _logger.InfoFormat("{0}: PositionWarnWindow = {1}  ({2} steps)", ShortName,
                                   AmpMaterial[CanNode]._settings.PositionWarnWindow, trackingObject.PositionWarnWindow);
                _logger.InfoFormat("{0}: SettlingWindow = {1}  ({2} steps)", ShortName,
                                   AmpMaterial[CanNode]._settings.SettlingWindow, trackingObject.SettlingWindow);
                _logger.InfoFormat("{0}: SettlingTime = {1}", ShortName, trackingObject.SettlingTime);
                _logger.InfoFormat("{0}: VelocityWarnWindow = {1}", ShortName, trackingObject.VelocityWarnWindow);
                _logger.InfoFormat("{0}: VelocityWarnTime = {1}", ShortName, trackingObject.VelocityWarnTime);

                // Velocity, acceleration, deceleration and jerk are all scaled by the same
                // steps-per-unit factor, turning units/sec into steps/sec and so on for the higher
                // derivatives.
                ProfileSettingsObj profileSets = AmpMaterial[CanNode]._amp.ProfileSettings;
                profileSets.ProfileType = AmpMaterial[CanNode]._settings.ProfileType;
                profileSets.ProfileVel = UnitsToSteps(AmpMaterial[CanNode]._settings.Velocity / 1);
                profileSets.ProfileAccel = UnitsToSteps(AmpMaterial[CanNode]._settings.Acceleration / 1);
                profileSets.ProfileDecel = UnitsToSteps(AmpMaterial[CanNode]._settings.Deceleration / 1);
                profileSets.ProfileJerk = UnitsToSteps(AmpMaterial[CanNode]._settings.Jerk / 1);

                AmpMaterial[CanNode]._amp.ProfileSettings = profileSets;

                _logger.InfoFormat("{0}: Profile Type = {1}", ShortName, profileSets.ProfileType);
                _logger.InfoFormat("{0}: Velocity = {1} units/sec ({2} steps/sec).", ShortName, AmpMaterial[CanNode]._settings.Velocity,
                                   profileSets.ProfileVel);
                _logger.InfoFormat("{0}: Acceleration = {1} units/sec^2 ({2} steps/sec^2).", ShortName, AmpMaterial[CanNode]._settings.Acceleration,
                                   profileSets.ProfileAccel);
                _logger.InfoFormat("{0}: Deceleration = {1} units/sec^2 ({2} steps/sec^2).", ShortName,
                                   AmpMaterial[CanNode]._settings.Deceleration, profileSets.ProfileDecel);
                _logger.InfoFormat("{0}: Jerk = {1} units/sec^3 ({2} steps/sec^3).", ShortName, AmpMaterial[CanNode]._settings.Jerk,
                                   profileSets.ProfileJerk);


                // Current limits are written only when the settings mark them configurable;
                // otherwise the amplifier keeps its existing values.
                if (AmpMaterial[CanNode]._settings.CurrentLoopConfigurable)
                {
                    CurrentLoopSettingsObj amp_crnt_setup = AmpMaterial[CanNode]._amp.CurrentLoopSettings;
                    double runCurrent = AmpMaterial[CanNode]._settings.CurrentLoopRun;
                    double holdCurrent = AmpMaterial[CanNode]._settings.CurrentLoopHold;
                    double boostCurrent = AmpMaterial[CanNode]._settings.CurrentLoopBoost;
                    // Amps are divided by .01 to give hundredths of an amp for the short fields,
                    // and the cast truncates toward zero. For example, 1.5 A becomes 150.
                    amp_crnt_setup.CrntLoopContCrntLim = (short)(runCurrent / .01);
                    amp_crnt_setup.CrntLoopStepHoldCrnt = (short)(holdCurrent / .01);
                    amp_crnt_setup.CrntLoopPeakCrntLim = (short)(boostCurrent / .01);
                    AmpMaterial[CanNode]._amp.CurrentLoopSettings = amp_crnt_setup;

                    _logger.InfoFormat("{0}: Run Current = {1:0.00} A.", ShortName, runCurrent);
                    _logger.InfoFormat("{0}: Hold Current = {1:0.00} A.", ShortName, holdCurrent);
                    _logger.InfoFormat("{0}: Boost Current = {1:0.00} A.", ShortName, boostCurrent);
                }

                // The drive is enabled only after every setting is in place, which matches
                // enableOnInit being false above.
                AmpMaterial[CanNode]._amp.Enable();

                _logger.InfoFormat("{0}: Software enabled: {1} Hardware enabled: {2}", ShortName,
                                   AmpMaterial[CanNode]._amp.IsSoftwareEnabled, AmpMaterial[CanNode]._amp.IsHardwareEnabled);


                _logger.InfoFormat("{0}: Initialization complete.", ShortName);
                LogMotorStatus();

                // Because the node is marked initialized last, a failure anywhere above leaves the
                // guarded operations blocked.
                AmpMaterial[CanNode]._initialized = true;
            }
            catch (Exception e)
            {
                _logger.Error(e.ToString());
                LogMotorStatus();
                return RESULT.STAGE_ERR_INITIALIZATION;
            }


            return RESULT.RESULT_OK;
        }

        /// <summary>
        /// Logs the amplifier's fault, event status, event latch and event mask registers in hex.
        /// It is skipped when the node has no amplifier object yet, but the AmpMaterial lookup
        /// still needs an entry for CanNode.
        /// </summary>
        public void LogMotorStatus()
        {
            if (AmpMaterial[CanNode]._amp != null)
            {
                _logger.InfoFormat("{0}: Status output for node: {1}", ShortName, CanNode);

                CML_AMP_FAULT faultCode = (CML_AMP_FAULT) 0;
                AmpMaterial[CanNode]._amp.ReadFaults(ref faultCode);
                _logger.InfoFormat("{0}: Faults: {1}", ShortName, faultCode.ToString("x"));

                CML_EVENT_STATUS eventStatus = (CML_EVENT_STATUS) 0;
                AmpMaterial[CanNode]._amp.ReadEventStatus(ref eventStatus);
                _logger.InfoFormat("{0}: eventStatus: {1}", ShortName, eventStatus.ToString("x"));

                CML_EVENT_STATUS eventLatch = (CML_EVENT_STATUS) 0;
                AmpMaterial[CanNode]._amp.ReadEventLatch(ref eventLatch);
                _logger.InfoFormat("{0}: eventLatch: {1}", ShortName, eventLatch.ToString("x"));

                CML_AMP_EVENT eventMask = (CML_AMP_EVENT) 0;
                AmpMaterial[CanNode]._amp.ReadEventMask(ref eventMask);
                _logger.InfoFormat("{0}: eventMask: {1}", ShortName, eventMask.ToString("x"));
            }
        }

        /// <summary>
        /// Logs the short message, then the full text including the stack trace.
        /// </summary>
        private void LogException(Exception ex)
        {
            _logger.Error(ex.Message);
            _logger.Error(ex.ToString());
        }

        /// <summary>
        ///     Set up the objects which we need for driving the 4 amplifiers
        /// </summary>
        private void InitMotorAmplifierObject(CopleySettings settings)
        {
            // Registers the shared entry for this node, creating the dictionary if the singleton
            // has none. If another instance already registered the same node, that entry and its
            // settings are kept and the settings passed here are not stored. All instances on one
            // node therefore run with the first registrant's values. Any exception is rethrown
            // with only its message, and Init turns it into STAGE_ERR_CONFIG.
            try
            {
                //Create a new data structure to track the material if we haven't already
                if (AmpMaterial == null)
                {
                    AmpMaterial = new ConcurrentDictionary<int, AmpSpecificMaterial>();
                }

                // CanNode must be set before the lookup below and before any later method indexes
                // AmpMaterial.
                CanNode = Convert.ToInt32(settings.CanNode);

                AmpSpecificMaterial ampMaterial;
                //reminder TryGetValue is thread safe
                if (!AmpMaterial.TryGetValue(CanNode, out ampMaterial))
                {
                    ampMaterial = new AmpSpecificMaterial();
                    ampMaterial._settings = settings;
                    ampMaterial._initialized = false;
                    AmpMaterial[CanNode] = ampMaterial;
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Error initializing Copley StepNet Motor:" + ex.Message);
            }
        }

        /// <summary>
        /// Software enables the stage amp
        /// </summary>
        /// <returns></returns>
        public RESULT Enable()
        {
            // Software-enables the drive. A node that was never started throws in
            // CheckInitialization, which yields STAGE_ERR_ENABLE.
            try
            {
                CheckInitialization();
                AmpMaterial[CanNode]._amp.Enable();
                _logger.InfoFormat("{0}: Software Enable.", ShortName);
                return RESULT.RESULT_OK;
            }
            catch (Exception ex)
            {
                LogException(ex);
                return RESULT.STAGE_ERR_ENABLE;
            }
        }

        /// <summary>
        /// Reports only the software enable state. On failure, enabled is false and
        /// STAGE_ERR_ENABLE is returned.
        /// </summary>
        public RESULT IsEnabled(out bool enabled)
        {
            try
            {
                CheckInitialization();
                enabled = AmpMaterial[CanNode]._amp.IsSoftwareEnabled;
                _logger.InfoFormat("{0}: IsEnabled = {1}.", ShortName, enabled);
                return RESULT.RESULT_OK;
            }
            catch (Exception ex)
            {
                LogException(ex);
                LogMotorStatus();
                enabled = false;
                return RESULT.STAGE_ERR_ENABLE;
            }
        }

        /// <summary>
        /// Starts an absolute move to pos caller units without waiting. The order matters: homing
        /// is checked first, then the limits in the caller's frame, then FlipAxis negation, then
        /// unit conversion. Example with FlipAxis set and 8 steps per unit: pos 100 passes the
        /// limit check as 100, becomes -100, and is sent as -800 steps.
        /// </summary>
        public RESULT StartMoveTo(double pos)
        {
            try
            {
                CheckInitialization();
                if (!IsHomed)
                {
                    return (RESULT.STAGE_MUST_BE_HOMED_TO_MOVE);
                }

                var rResult = AssertInsideLimits(pos);
                if (rResult != RESULT.RESULT_OK)
                {
                    return rResult;
                }

                if (FlipAxis)
                {
                    pos = -pos;
                }


                _logger.InfoFormat("{0}: Started Move To {1} units.", ShortName, pos);

                double targetPos = UnitsToSteps(pos);

                AmpMaterial[CanNode]._amp.MoveAbs(targetPos);
                return RESULT.RESULT_OK;
            }
            catch (Exception ex)
            {
                LogException(ex);
                LogMotorStatus();
                return RESULT.MM_MOVE_FAILED;
            }
        }

        /// <summary>
        /// Step-count variant. The step count is converted to units only for the limit check, then
        /// negated if FlipAxis is set and sent to MoveAbs as steps. Example at 0.125 units per
        /// step: 4000 steps is checked as 500 units.
        /// </summary>
        public RESULT StartMoveTo(long steps)
        {
            try
            {
                CheckInitialization();
                if (!IsHomed)
                {
                    return (RESULT.STAGE_MUST_BE_HOMED_TO_MOVE);
                }

                double pos = StepsToUnits(steps);
                var rResult = AssertInsideLimits(pos);
                if (rResult != RESULT.RESULT_OK)
                {
                    return rResult;
                }

                if (FlipAxis)
                {
                    steps = -steps;
                }

                _logger.InfoFormat("{0}: Started Move To {1} steps.", ShortName, steps);

                AmpMaterial[CanNode]._amp.MoveAbs(steps);
                return RESULT.RESULT_OK;
            }
            catch (Exception ex)
            {
                LogException(ex);
                LogMotorStatus();
                return RESULT.MM_MOVE_FAILED;
            }
        }

        /// <summary>
        /// Starts a move of pos steps relative to the current position. Unlike the absolute
        /// variants, no software-limit check runs here; only the homing requirement and FlipAxis
        /// negation apply.
        /// </summary>
        public RESULT StartRelativeMoveTo(long pos)
        {
            try
            {
                CheckInitialization();
                if (!IsHomed)
                {
                    return (RESULT.STAGE_MUST_BE_HOMED_TO_MOVE);
                }

                if (FlipAxis)
                {
                    pos = -pos;
                }

                _logger.InfoFormat("{0}: Started Move By {1}.", ShortName, pos);
                AmpMaterial[CanNode]._amp.MoveRel(pos);

                return RESULT.RESULT_OK;
            }
            catch (Exception ex)
            {
                LogException(ex);
                LogMotorStatus();
                return RESULT.MM_MOVE_FAILED;
            }
        }

        /// <summary>
        /// Replaces only the homing method and leaves the speeds untouched, then blocks in Mwait
        /// until any move in progress ends and returns Mwait's result.
        /// </summary>
        public RESULT SetHome(CML_HOME_METHOD homeMethod)
        {
            try
            {
                CheckInitialization();
                HomeSettingsObj homeSettings = AmpMaterial[CanNode]._amp.HomeSettings;
                homeSettings.HomeMethod = homeMethod;
                AmpMaterial[CanNode]._amp.HomeSettings = homeSettings;

                return Mwait();
            }
            catch (Exception ex)
            {
                LogException(ex);
                LogMotorStatus();
                return RESULT.STAGE_ERR_CONFIG;
            }
        }

        /// <summary>
        /// The value is written into the profile as given, without the UnitsToSteps scaling used by
        /// Start and SetVelocityScanning. The node's stored Velocity setting stays as it was.
        /// </summary>
        public RESULT SetVelocity(double velocity)
        {
            try
            {
                CheckInitialization();
                ProfileSettingsObj profileSets = AmpMaterial[CanNode]._amp.ProfileSettings;
                profileSets.ProfileVel = velocity;
                AmpMaterial[CanNode]._amp.ProfileSettings = profileSets;

                _logger.InfoFormat("{0}: Setting Velocity (units): {1}", ShortName, velocity);

                return Mwait();
            }
            catch (Exception ex)
            {
                LogException(ex);
                LogMotorStatus();
                return RESULT.STAGE_ERR_CONFIG;
            }
        }

        /// <summary>
        /// Converts velocity from units/sec to steps/sec and also stores it in the shared settings,
        /// so a later full Start on this node reapplies it. unitScale is 1, so the division leaves
        /// the value unchanged.
        /// </summary>
        public RESULT SetVelocityScanning(double velocity)
        {
            try
            {
                double unitScale = 1.0;

                CheckInitialization();

                ProfileSettingsObj profileSets = AmpMaterial[CanNode]._amp.ProfileSettings;

                AmpMaterial[CanNode]._settings.Velocity = velocity;
                profileSets.ProfileVel = UnitsToSteps(velocity / unitScale);

                AmpMaterial[CanNode]._amp.ProfileSettings = profileSets;

                _logger.InfoFormat("{0}: Setting Velocity = {1} units/sec ({2} steps/sec).", ShortName,
                                   AmpMaterial[CanNode]._settings.Velocity, profileSets.ProfileVel);
                return Mwait();
            }
            catch (Exception ex)
            {
                LogException(ex);
                LogMotorStatus();
                return RESULT.STAGE_ERR_CONFIG;
            }
        }

        /// <summary>
        /// Like SetVelocity, writes the acceleration unscaled, leaves the stored settings alone,
        /// then waits in Mwait.
        /// </summary>
        public RESULT SetAcceleration(double acceleration)
        {
            try
            {
                CheckInitialization();
                ProfileSettingsObj profileSets = AmpMaterial[CanNode]._amp.ProfileSettings;
                profileSets.ProfileAccel = acceleration;
                AmpMaterial[CanNode]._amp.ProfileSettings = profileSets;

                return Mwait();
            }
            catch (Exception ex)
            {
                LogException(ex);
                LogMotorStatus();
                return RESULT.STAGE_ERR_CONFIG;
            }
        }

        /// <summary>
        /// Same pattern as SetAcceleration, applied to deceleration.
        /// </summary>
        public RESULT SetDeceleration(double deceleration)
        {
            try
            {
                CheckInitialization();
                ProfileSettingsObj profileSets = AmpMaterial[CanNode]._amp.ProfileSettings;
                profileSets.ProfileDecel = deceleration;
                AmpMaterial[CanNode]._amp.ProfileSettings = profileSets;

                return Mwait();
            }
            catch (Exception ex)
            {
                LogException(ex);
                LogMotorStatus();
                return RESULT.STAGE_ERR_CONFIG;
            }
        }

        /// <summary>
        /// Reads the peak current value from the amplifier's info block. On failure, the output is
        /// -1 and STAGE_ERR_CONFIG is returned.
        /// </summary>
        public RESULT GetPeakCurrent(out double currentInAmps)
        {
            try
            {
                CheckInitialization();
                AmpInfoObj ampInfo = AmpMaterial[CanNode]._amp.AmpInfo;
                currentInAmps = ampInfo.crntPeak;
                return RESULT.RESULT_OK;
            }
            catch (Exception ex)
            {
                LogException(ex);
                LogMotorStatus();
                currentInAmps = -1;
                return RESULT.STAGE_ERR_CONFIG;
            }
        }

        /// <summary>
        /// Reads the continuous current value from the amplifier's info block, with the same -1
        /// output on failure.
        /// </summary>
        public RESULT GetContinuousCurrent(out double currentInAmps)
        {
            try
            {
                CheckInitialization();

                AmpInfoObj ampInfo = AmpMaterial[CanNode]._amp.AmpInfo;
                currentInAmps = ampInfo.crntCont;

                return RESULT.RESULT_OK;
            }
            catch (Exception ex)
            {
                LogException(ex);
                LogMotorStatus();
                currentInAmps = -1;
                return RESULT.STAGE_ERR_CONFIG;
            }
        }

        /// <summary>
        /// Blocking absolute move in units. Error codes from StartMoveTo pass through unchanged;
        /// otherwise the result is Mwait's.
        /// </summary>
        public RESULT MoveTo(double pos)
        {
            try
            {
                RESULT result = StartMoveTo(pos);
                if (result != RESULT.RESULT_OK)
                {
                    return result;
                }

                return Mwait();
            }
            catch (Exception ex)
            {
                LogException(ex);
                LogMotorStatus();
                return RESULT.MM_MOVE_FAILED;
            }
        }

        /// <summary>
        /// Does not wait for completion, unlike MoveTo(double).
        /// </summary>
        public RESULT MoveTo(long steps)
        {
            return MoveTo(steps, false);
        }

        /// <summary>
        /// Starts the step move and waits only when asked and when the start succeeded. A failed
        /// start returns its own code without waiting.
        /// </summary>
        public RESULT MoveTo(long steps, bool waitForMoveCompletion)
        {
            try
            {
                RESULT result = StartMoveTo(steps);
                if (result == RESULT.RESULT_OK)
                {
                    if (waitForMoveCompletion)
                    {
                        result = Mwait();
                    }
                }

                return result;
            }
            catch (Exception ex)
            {
                LogException(ex);
                LogMotorStatus();
                return RESULT.MM_MOVE_FAILED;
            }
        }

        /// <summary>
        /// Does not wait for completion.
        /// </summary>
        public RESULT RelativeMoveTo(long pos)
        {
            return RelativeMoveTo(pos, false);
        }

        /// <summary>
        /// Same pattern as MoveTo(long, bool) for relative moves. The extra CheckInitialization
        /// means an uninitialized node is reported as MM_MOVE_FAILED from the catch here.
        /// </summary>
        public RESULT RelativeMoveTo(long pos, bool waitForMoveCompletion)
        {
            try
            {
                CheckInitialization();
                RESULT result = StartRelativeMoveTo(pos);
                if (result == RESULT.RESULT_OK)
                {
                    if (waitForMoveCompletion)
                    {
                        result = Mwait();
                    }
                }
                return result;
            }
            catch (Exception ex)
            {
                LogException(ex);
                LogMotorStatus();
                return RESULT.MM_MOVE_FAILED;
            }
        }

        /// <summary>
        /// Blocks while Stepnet reports move in progress
        /// </summary>
        /// <returns></returns>
        public RESULT Mwait()
        {
            // The timeout is read before the try, so a missing node entry throws out of Mwait
            // instead of becoming a RESULT.
            int timeOut = AmpMaterial[CanNode]._settings.MoveTimeoutMs;
            double currentPosition;
            try
            {
                CheckInitialization();
                _moveStopwatch.Restart();
                LogDebug(string.Format("{0}: Waiting for Move Completion", ShortName));
                // Blocks on the amplifier for at most the node's MoveTimeoutMs.
                AmpMaterial[CanNode]._amp.WaitMoveDone(timeOut);
                LogInfo(string.Format("{0}: Move complete ({1} ms)", ShortName, _moveStopwatch.ElapsedMilliseconds));
                return RESULT.RESULT_OK;
            }
            catch (Exception ex)
            {
                // Every exception here, including a not-initialized one, is reported as
                // MM_MOVE_TIMEOUT. The encoder position is logged to help diagnosis, and WhereNow
                // catches its own errors, so it cannot throw out of this catch.
                WhereNow(out currentPosition);
                _logger.ErrorFormat("{0}: Move failed. Current position = {1} um. Timeout = {2} ms. ", ShortName, currentPosition, timeOut);
                LogException(ex);
                LogMotorStatus();
                return RESULT.MM_MOVE_TIMEOUT;
            }
        }

        /// <summary>
        /// Returns the last commanded position rather than the encoder reading. FlipAxis is undone
        /// before converting steps to units, so callers see the frame they command in. Example:
        /// commanded -800 steps with FlipAxis set and 0.125 units per step gives 100 units.
        /// </summary>
        public RESULT Where(out double commandedUnits)
        {
            try
            {
                CheckInitialization();
                double steps = AmpMaterial[CanNode]._amp.PositionCommand;
                if (FlipAxis)
                {
                    steps = -steps;
                }
                commandedUnits = StepsToUnits(steps);
                LogInfo(string.Format("{0}: Where (Last Commanded) = {1} units. {2} steps.", ShortName, commandedUnits, steps));
                return RESULT.RESULT_OK;
            }
            catch (Exception ex)
            {
                LogException(ex);
                LogMotorStatus();
                commandedUnits = 0;
                return RESULT.STAGE_ERR_WHERE;
            }
        }

        /// <summary>
        /// Logs the position unless LoggingLevel is Minimal, since this call is polled frequently.
        /// </summary>
        public RESULT WhereNow(out double pos)
        {
            bool bLogPos = LoggingLevel > LoggingLevels.Minimal;
            return WhereNow(out pos, bLogPos);
        }

        /// <summary>
        /// Reads the encoder position and maps it back to caller units the same way Where does. On
        /// failure, pos is 0 and STAGE_ERR_WHERE is returned.
        /// </summary>
        public RESULT WhereNow(out double pos, bool bLogPos)
        {
            try
            {
                //This poll produces over 300k log messages per day! Turn it off...

                CheckInitialization();
                double steps = AmpMaterial[CanNode]._amp.PositionActual;
                if (FlipAxis)
                {
                    steps = -steps;
                }
                pos = StepsToUnits(steps);

                if (bLogPos)
                {
                    _logger.InfoFormat("{0}: WhereNow (Encoder) = {1} units. {2} steps.", ShortName, pos, steps);
                }
                return RESULT.RESULT_OK;
            }
            catch (Exception ex)
            {
                LogException(ex);
                LogMotorStatus();
                pos = 0;
                return RESULT.STAGE_ERR_WHERE;
            }
        }

        /// <summary>
        /// Runs the configured homing method and blocks for up to HomeTimeoutMs. Success also
        /// requires the amplifier to report itself referenced afterward; otherwise the result is
        /// STAGE_ERR_HOMING.
        /// </summary>
        public RESULT Home()
        {
            try
            {
                CheckInitialization();
                AmpMaterial[CanNode]._amp.GoHome();

                _logger.InfoFormat("{0}: Started Motor Home.", ShortName);

                AmpMaterial[CanNode]._amp.WaitMoveDone(AmpMaterial[CanNode]._settings.HomeTimeoutMs);

                if (!AmpMaterial[CanNode]._amp.IsReferenced)
                    throw new Exception("Motor not referenced.");

                _logger.InfoFormat("{0}: Motor successfully Homed.", ShortName);

                return RESULT.RESULT_OK;
            }
            catch (Exception ex)
            {
                LogException(ex);
                LogMotorStatus();

                return RESULT.STAGE_ERR_HOMING;
            }
        }

        /// <summary>
        /// Homes toward the target limit and dectects exceess homes before it hits the search end
        /// </summary>
        /// <param name="limitType">Homing direction</param>
        /// <param name="bAtLimitSwitch">Reports if search and reached the limit switch</param>
        /// <param name="maxDistanceUM">States maximum allowable travel distance. Normally should be a little over distance to the home index from limit. This is not the same as the soft limits.</param>
        /// <param name="timeoutScale">A scale factor applied to the initial open loop move to timeout.</param>
        /// <returns>True if the stage found the home index without exceding maxDistanceUM. Otherwise False. </returns>
        public bool HomeTowardLimit(LimitType limitType, ref bool bAtLimitSwitch, double maxDistanceUM, double timeoutScale = 1.2)
        {
            // Zero is rejected with an exception rather than a false return. Negative values are
            // accepted and made positive below.
            if (maxDistanceUM == 0)
            {
                string s = string.Format("{0} HomeTowardLimit invalid max distance = 0", ShortName);
                throw new Exception(s);
            }

            // Direction alone selects the method: the fast index search toward the positive side
            // for Positive, otherwise toward the negative side.
            CML_HOME_METHOD homeMethod = (limitType == LimitType.Positive) ? CML_HOME_METHOD.CML_HOME_POS_INDEX_FAST : CML_HOME_METHOD.CML_HOME_NEG_INDEX_FAST;

            // The timeout estimate below is the travel time at HomeVelocityFast, taken from this
            // instance's own settings, multiplied by the scale. Example: a distance of 2000 at a
            // fast homing velocity of 1000 per second with scale 1.2 gives 2400 ms.
            maxDistanceUM = Math.Abs(maxDistanceUM);

            // Scales below 1 are raised to 1, so the estimate is never shorter than the plain
            // travel time at the fast homing speed.
            if (timeoutScale < 1.0)
            {
                timeoutScale = 1.0;
            }

            // estimated approx timeout
            long approxTimeOut_ms = (long)(maxDistanceUM / _settings.HomeVelocityFast * 1000.0 * timeoutScale);

            double startingPos_um = 0;
            try
            {
                CheckInitialization();

                // A first homing pass with CML_HOME_NEG_CAPTURE runs and is given 200 ms. Only
                // then is the direction's index method applied, and both calls rewrite the homing
                // speeds from the settings.
                ApplyHomeSettings(CML_HOME_METHOD.CML_HOME_NEG_CAPTURE);

                AmpMaterial[CanNode]._amp.GoHome();

                AmpMaterial[CanNode]._amp.WaitMoveDone(200);

                ApplyHomeSettings(homeMethod);

                // The start position is taken in caller units after the first pass, and the search
                // distance is measured from it.
                if (WhereNow(out startingPos_um) != RESULT.RESULT_OK)
                {
                    _logger.Debug("Failed to query starting position.");
                    return false;
                }

                _logger.DebugFormat("Starting position = {0} um, timeOut = {1} ms, maxDistance = {2} um.", startingPos_um, approxTimeOut_ms, maxDistanceUM);

                AmpMaterial[CanNode]._amp.GoHome();

                _logger.InfoFormat("{0}: Started Homing toward the {1} Limit.", ShortName, limitType);
            }
            catch (Exception ex)
            {
                string s = string.Format("{0} HomeTowardLimit exception = {1} ", ShortName, ex.Message);
                // Setup failures surface as exceptions carrying only the message, not as RESULT
                // codes or a false return.
                throw new Exception(s);
            }

            Stopwatch sw = Stopwatch.StartNew();

            int delay = 50;

            bool bFailed = false;

            // Polls every 50 ms while the amplifier reports a command in progress. The loop ends
            // early on exceeding the time estimate, on a failed position read, or on travel beyond
            // maxDistanceUM from the start. Positions are read without logging to keep the loop
            // quiet.
            while (IsMoving)
            {
                if (sw.ElapsedMilliseconds > approxTimeOut_ms)
                {
                    _logger.DebugFormat("HomeTowardLimit timmed out after {0} ms.", approxTimeOut_ms);
                    bFailed = true;
                    break;
                }

                double currentPos = 0;
                if (WhereNow(out currentPos, false) != RESULT.RESULT_OK)
                {
                    _logger.Debug("Failed to query current position.");
                    bFailed = true;
                    break;
                }

                if (Math.Abs(currentPos - startingPos_um) > maxDistanceUM)
                {
                    _logger.DebugFormat("HomeTowardLimit failed. Exceeded max search distance {0} um.", maxDistanceUM);
                    bFailed = true;
                    break;
                }

                Thread.Sleep(delay);
            }

            // Any early exit halts the motor and returns false, and a failed halt throws instead.
            // bAtLimitSwitch keeps the caller's value on this path.
            if (bFailed)
            {
                var r = Stop();
                if (r != RESULT.RESULT_OK)
                {
                    throw new Exception("Error stopping motor from moving beyond home index pulse.");
                }
                return false;
            }

            // Query if we saw the home index
            CML_AMP_EVENT ampEvent = (CML_AMP_EVENT) 0;
            // After a normal finish, the amplifier's event mask is read. The home-occurred bit
            // decides the result, and either limit bit sets bAtLimitSwitch.
            AmpMaterial[CanNode]._amp.ReadEventMask(ref ampEvent);

            bool bHomed = (int) (ampEvent & CML_AMP_EVENT.CML_AMP_EVENT_HOME_OCCURRED) != 0;

            bAtLimitSwitch = (int) (ampEvent & CML_AMP_EVENT.CML_AMP_EVENT_NEG_LIMIT_OCCURRED) != 0 ||
                             (int) (ampEvent & CML_AMP_EVENT.CML_AMP_EVENT_POS_LIMIT_OCCURRED) != 0;

            _logger.DebugFormat("HomeTowardLimit ({0}) completed after {1} ms, isHomed = {2}", homeMethod, sw.ElapsedMilliseconds, bHomed);

            return bHomed;
        }

        /// <summary>
        /// True when the node's amplifier exists and is referenced, and true in every case when
        /// AllowUnreferencedMoves is set. It returns false when no amplifier object exists. It
        /// throws, rather than returning false, when the node is not initialized, and the move
        /// methods catch that.
        /// </summary>
        public bool IsHomed
        {
            get
            {
                CheckInitialization();
                if (!(AmpMaterial[CanNode]._amp is CMLCOMLib.AmpObj))
                    return false;

                if (AllowUnreferencedMoves)
                {
                    _logger.DebugFormat("Bypass motor initialization check (AllowUnreferencedMoves = true).");
                    return true;
                }

                bool bStatus = AmpMaterial[CanNode]._amp.IsReferenced;

                if (!bStatus)
                {
                    _logger.DebugFormat("{0}: Motor not referenced.", ShortName);
                    LogMotorStatus();
                }

                return bStatus;
            }
        }

        /// <summary>
        /// Like IsHomed but ignores AllowUnreferencedMoves, so it reflects only the amplifier's
        /// reference state. bLogAllCases adds an info line on success.
        /// </summary>
        public bool IsStrictHomed(bool bLogAllCases)
        {
            CheckInitialization();
            if (!(AmpMaterial[CanNode]._amp is CMLCOMLib.AmpObj))
                return false;

            bool bStatus = AmpMaterial[CanNode]._amp.IsReferenced;

            if (bStatus)
            {
                if (bLogAllCases)
                    _logger.InfoFormat("{0}: Motor successfully Homed.", ShortName);
            }
            else
            {
                _logger.DebugFormat("{0}: Motor not referenced.", ShortName);
                LogMotorStatus();
            }
            return bStatus;
        }

        /// <summary>
        /// Reads the live event status and tests the command-in-progress flag. It skips
        /// CheckInitialization, so it needs an existing amplifier object for the node.
        /// </summary>
        public bool IsMoving
        {
            get
            {
                var status = CML_EVENT_STATUS.CML_EVENT_NONE;
                AmpMaterial[CanNode]._amp.ReadEventStatus(ref status);
                return status.HasFlag(CML_EVENT_STATUS.CML_EVENT_COMMAND_IN_PROGRESS);
            }
        }

        /// <summary>
        /// Halts the current move. HomeTowardLimit uses it to end a failed search.
        /// </summary>
        public RESULT Stop()
        {
            try
            {
                CheckInitialization();
                AmpMaterial[CanNode]._amp.HaltMove();
                _logger.InfoFormat("{0}: Halted Move.", ShortName);
                return RESULT.RESULT_OK;
            }
            catch (Exception ex)
            {
                LogException(ex);
                LogMotorStatus();
                return RESULT.MM_MOVE_FAILED;
            }
        }

        /// <summary>
        /// When true, both the software-limit check and the homing requirement in IsHomed are
        /// bypassed.
        /// </summary>
        public bool AllowUnreferencedMoves { get; set; }

        /// <summary>
        /// Zero until Start has run for the node.
        /// </summary>
        public double StepsPerUnit
        {
            get { return AmpMaterial[CanNode]._stepsPerUnit; }
        }

        #endregion

        #region IDisposable implementation

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Only flags this instance as disposed. The shared node entries and the static network
        /// object stay in place for other instances.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (_disposed)
            {
                return;
            }
            if (disposing)
            {
                //THOU SHALT NOT DISPOSE THE SINGLETON AMPMATERIAL!
                _disposed = true;
            }
        }
        #endregion

        /// <summary>
        ///     The stage needs to control direction for some reason.  Each subclass should use this method
        ///     to make the translation.
        /// </summary>
        protected double StepsToUnits(double steps)
        {
            // Multiplies by the node's shared scale; FlipAxis is applied by the callers, not here.
            return steps*AmpMaterial[CanNode]._unitsPerStep;
        }

        protected double UnitsToSteps(double units)
        {
            // Example: 10 units at 8 steps per unit returns 80.0, and callers pass that double
            // straight to the amplifier.
            return units*AmpMaterial[CanNode]._stepsPerUnit;
        }

        /// <summary>
        /// Throws when Start has not completed for this node. Nearly every public operation calls
        /// it first and turns the exception into its own RESULT code. A node missing from
        /// AmpMaterial throws from the lookup instead.
        /// </summary>
        private void CheckInitialization()
        {
            if (!AmpMaterial[CanNode]._initialized)
            {
                string s = string.Format("{0}: Not initialized", ShortName);
                throw new Exception(s);
            }
        }

        /// <summary>
        /// Ordered so that comparisons work: Minimal drops info and position logging, Default keeps
        /// info, and Verbose adds debug. ALL and Always share the values of Verbose and Default.
        /// </summary>
        public enum LoggingLevels
        {
            Minimal = -1,
            Default = 0,
            Verbose = 1,
            // names the analyzer code (012) uses
            ALL = Verbose,
            Always = Default
        }

        /// <summary>
        /// Per-node configuration. Distances and speeds are in caller units and are turned into
        /// steps through Lead once Start has run; the limits are compared in those same units.
        /// </summary>
        public class CopleySettings
        {
            // "ItalyMotorCanPort" "USB0"
            public string CanPort { get; set; }

            // "ItalyMotorCanNode" "5"
            public Int16 CanNode { get; set; }
            //"CAN_BIT_RATE_1000k"

            public CML_BIT_RATES CanBitRate { get; set; }

            public CML_HOME_METHOD HomeMethod { get; set; }

            public double HomeVelocityFast { get; set; }

            public double HomeVelocitySlow { get; set; }

            public double HomeAcceleration { get; set; }

            public CML_PROFILE_TYPE ProfileType { get; set; }

            public double Velocity { get; set; }

            public double Acceleration { get; set; }

            public double Deceleration { get; set; }

            public double Jerk { get; set; }

            /// <summary>
            /// Travel per motor revolution in caller units; Start divides by it to get steps per
            /// unit.
            /// </summary>
            public double Lead { get; set; }

            /// <summary>
            /// Milliseconds that Mwait lets WaitMoveDone block.
            /// </summary>
            public int MoveTimeoutMs { get; set; }

            /// <summary>
            /// Milliseconds that Home waits for the homing move.
            /// </summary>
            public Int32 HomeTimeoutMs { get; set; }

            public double NegativeSoftwareLimitUm { get; set; }

            public double PositiveSoftwareLimitUm { get; set; }

            public double PositionErrorWindow { get; set; }

            public double PositionWarnWindow { get; set; }

            /// <summary>
            /// Passed to the amplifier unscaled.
            /// </summary>
            public Int16 SettlingTime { get; set; }

            public double SettlingWindow { get; set; }

            /// <summary>
            /// Currents in amps, used only when CurrentLoopConfigurable is set; Start sends them in
            /// hundredths.
            /// </summary>
            public double CurrentLoopRun { get; set; }

            public double CurrentLoopHold { get; set; }
            public double CurrentLoopBoost { get; set; }
            public bool CurrentLoopConfigurable { get; set; }
        }

        /// <summary>
        /// Direction for HomeTowardLimit. Only Positive selects the positive search; any other
        /// value selects the negative one.
        /// </summary>
        public enum LimitType
        {
            Negative = -1,
            Positive = 1,
            NEGATIVE_LIMIT = Negative,
            POSITIVE_LIMIT = Positive
        }

        /// <summary>
        /// Empty. The static network object starts null and is created by the first successful
        /// Start.
        /// </summary>
        static CopleyStepnet()
        {
        }
    }
}
