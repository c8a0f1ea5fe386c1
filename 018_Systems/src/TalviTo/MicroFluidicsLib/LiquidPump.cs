/*
 * Drives one of two liquid pumps, the buffer pump or the immobilize pump, chosen by a device index
 * of "1" or "2". Real pumps go through a CopleyStepnet motor drive, while simulated ones keep a
 * position in memory. Setting the index loads that pump's settings and builds the drive once;
 * InitPump then starts, enables and homes it. Motion turns a microlitre volume into signed steps,
 * checks the target against the configured step range and runs the move, plus any backlash
 * correction, on a worker thread. Per-index state and the system interface used for controller
 * enable, power and the pressure and temperature read are static, so every instance shares them.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Threading;
using CMLCOMLib;
using log4net;
using TalviTo.DeviceInterfaces;
using TalviTo.MicroFluidicsLib.Properties;
using TalviTo.Utility.MotionControl;
using nCounterHW.Shared.Types;
using SystemInterfaceBoardDriver;
using SystemInterfaceBoardDriver.Concurrency;

namespace TalviTo.MicroFluidicsLib
{
    public class LiquidPump : ILiquidPump
    {
        public enum PumpType { BufferPump = 1, ImmobilizePump = 2 }
        
        /// <summary>
        /// One logger for the whole class, named after the declaring type.
        /// </summary>
        private static readonly ILog Logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Keyed by DeviceIndex and static, so all LiquidPump instances set to the same index share
        /// one position, backlash setting and motion thread. GetPumpData adds an entry the first
        /// time an index is used.
        /// </summary>
        private static Dictionary<string,PumpData> PumpDataCollection = new Dictionary<string,PumpData>();
        /// <summary>
        /// Holds the last power state that EnablePower applied successfully; it is not read back
        /// from hardware.
        /// </summary>
        private static bool _powered;
        /// <summary>
        /// Static and shared by every instance: each constructor replaces it, and EnablePower
        /// replaces it with a non-mock interface even when pumps were built for simulation.
        /// </summary>
        private static ISystemInterface _systemInterface;
        public DeviceBase baseObj { get; private set; }

        /// <summary>
        /// Creates the entry on first use, so callers never get null. DeviceIndex must already be
        /// set, because it is the dictionary key.
        /// </summary>
        private PumpData GetPumpData()
        {
            PumpData pumpData = null;
            if ( !PumpDataCollection.TryGetValue( DeviceIndex, out pumpData ) )
            {
                pumpData = new PumpData();
                PumpDataCollection.Add( DeviceIndex, pumpData );
            }
            return pumpData;
        }

        /// <summary>
        /// Stored per device index rather than per instance. Motion copies it unchanged into
        /// MoveParameters.BacklashSteps, so it is treated as a step count.
        /// </summary>
        public int BacklashUnits { get { return GetPumpData().BacklashUnits; } set { GetPumpData().BacklashUnits = value; } }
        public int DeadVolume { get { return GetPumpData().DeadVolume; } set { GetPumpData().DeadVolume = value; } }

        private CopleyStepnet _stepNet;

        /// <summary>
        /// The setter also reloads configuration through ReadInData. SetPumpType must therefore run
        /// before InitPump, Motion or any call that reaches _stepNet.
        /// </summary>
        public string DeviceIndex
        {
            get
            {
                return baseObj.DeviceIndex;
            }
            set
            {
                baseObj.DeviceIndex = value;
                ReadInData();
            }
        }

        /// <summary>
        /// Only read or written in simulation: PumpMove adds step counts to it and Motion reads it
        /// in place of the drive position.
        /// </summary>
        private double CurrentLocation { get { return GetPumpData().CurrentLocation; } set { GetPumpData().CurrentLocation = value; } }
        private CML_HOME_METHOD HomeMethod { get; set; }
        /// <summary>
        /// MinUnits and MaxUnits bound the target step position that Motion computes; both limits
        /// are inclusive.
        /// </summary>
        private long MaxUnits { get; set; }
        private long MinUnits { get; set; }
        private long MaxVolume { get; set; }
        private double Velocity { get; set; }

        /// <summary>
        /// Which way the motor turns for a dispense; an aspiration is always sent the opposite way.
        /// </summary>
        public enum MotorDirection { Positive, Negative };
        private MotorDirection DispenseMotorDirection { get; set; }
        
        private bool Simulate { get; set; }
        
        /// <summary>
        /// Steps per unit used in simulation, where there is no drive to ask.
        /// </summary>
        private const double DefaultStepsPerUnit = 1.8;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="simulate">set to true is device is simulated</param>
        public LiquidPump(bool simulate)
        {
            // Because the field is static, building a simulated pump after a real one (or the
            // reverse) switches the interface for every existing instance too.
            _systemInterface = (simulate) ? (ISystemInterface)new MockSystemInterfaceCreator().Create() : new SystemInterfaceCreator().Create();
            baseObj = new DeviceBase();
            Simulate = simulate;
            // The drive is created later, by ReadInData, once DeviceIndex is assigned; until then
            // any non-simulated call that touches _stepNet has nothing to work with.
            _stepNet = null;
        }

        /// <summary>
        /// Read in the configurable user settings and save in the local object.
        /// </summary>
        private void ReadInData()
        {
            string ID = "NA";
            CopleyStepnet.CopleySettings settings;

            // Only "1" selects the buffer pump; any other index, including "2", falls through to
            // the immobilize settings. Both branches share the CAN port and bit rate and differ in
            // node and motion tuning.
            if (DeviceIndex == ((int)PumpType.BufferPump).ToString(CultureInfo.InvariantCulture))
            {
                ID = "BP";
                // Enum.Parse throws if a setting string does not name a member, so a bad
                // configuration value stops the load here.
                HomeMethod = (CML_HOME_METHOD)Enum.Parse(typeof(CML_HOME_METHOD), Settings.Default.BufferPumpHomeMethod);
                MinUnits = Settings.Default.BufferPumpMinUnits;
                MaxUnits = Settings.Default.BufferPumpMaxUnits;
                MaxVolume = Settings.Default.BufferPumpMaxVolume;
                DispenseMotorDirection = (MotorDirection)Enum.Parse(typeof(MotorDirection), Settings.Default.BufferPumpDispenseMotorDirection);
                settings = new CopleyStepnet.CopleySettings
                {
                    Acceleration = Settings.Default.BufferPumpAcceleration,
                    CanPort = Settings.Default.CanNetworkPort,
                    CanNode = Settings.Default.BufferPumpCanNode,
                    CanBitRate = (CML_BIT_RATES)Enum.Parse(typeof(CML_BIT_RATES), Settings.Default.CanNetworkBitRate),
                    HomeMethod = HomeMethod,
                    HomeTimeoutMs = Settings.Default.BufferPumpHomeTimeoutMs,
                    HomeAcceleration = Settings.Default.BufferPumpHomeAcceleration,
                    HomeVelocityFast = Settings.Default.BufferPumpHomeVelocityFast,
                    HomeVelocitySlow = Settings.Default.BufferPumpHomeVelocitySlow,
                    Deceleration = Settings.Default.BufferPumpDeceleration,
                    Jerk = Settings.Default.BufferPumpJerk,
                    Lead = Settings.Default.BufferPumpLead,
                    MoveTimeoutMs = Settings.Default.BufferPumpMoveTimeoutMs,
                    NegativeSoftwareLimitUm = Settings.Default.BufferPumpNegativeSoftwareLimitUm,
                    PositiveSoftwareLimitUm = Settings.Default.BufferPumpPositiveSoftwareLimitUm,
                    ProfileType = (CML_PROFILE_TYPE)Enum.Parse(typeof(CML_PROFILE_TYPE), Settings.Default.BufferPumpProfileType),
                    Velocity = this.Velocity, //CopleySettings COM object will set this from calling SetVelocity
                    PositionErrorWindow = Settings.Default.BufferPumpPositionErrorWindow,
                    PositionWarnWindow = Settings.Default.BufferPumpPositionWarnWindow,
                    SettlingTime = Settings.Default.BufferPumpSettlingTime,
                    SettlingWindow = Settings.Default.BufferPumpSettlingWindow,
                    CurrentLoopConfigurable = true,
                    CurrentLoopBoost = Settings.Default.BufferPumpCurrentLoopBoost,
                    CurrentLoopRun = Settings.Default.BufferPumpCurrentLoopRun,
                    CurrentLoopHold = Settings.Default.BufferPumpCurrentLoopHold,
                };
            }
            else
            {
                // The short name is used as the drive's ShortName when the drive is first created.
                ID = "IP";
                HomeMethod = (CML_HOME_METHOD)Enum.Parse(typeof(CML_HOME_METHOD), Settings.Default.ImmobilizePumpHomeMethod);
                MinUnits = Settings.Default.ImmobilizePumpMinUnits;
                MaxUnits = Settings.Default.ImmobilizePumpMaxUnits;
                MaxVolume = Settings.Default.ImmobilizePumpMaxVolume;
                DispenseMotorDirection = (MotorDirection)Enum.Parse(typeof(MotorDirection), Settings.Default.ImmobilizePumpDispenseMotorDirection);
                settings = new CopleyStepnet.CopleySettings
                {
                    Acceleration = Settings.Default.ImmobilizePumpAcceleration,
                    CanPort = Settings.Default.CanNetworkPort,
                    CanNode = Settings.Default.ImmobilizePumpCanNode,
                    CanBitRate = (CML_BIT_RATES)Enum.Parse(typeof(CML_BIT_RATES), Settings.Default.CanNetworkBitRate),
                    HomeMethod = HomeMethod,
                    HomeTimeoutMs = Settings.Default.ImmobilizePumpHomeTimeoutMs,
                    HomeAcceleration = Settings.Default.ImmobilizePumpHomeAcceleration,
                    HomeVelocityFast = Settings.Default.ImmobilizePumpHomeVelocityFast,
                    HomeVelocitySlow = Settings.Default.ImmobilizePumpHomeVelocitySlow,
                    Deceleration = Settings.Default.ImmobilizePumpDeceleration,
                    Jerk = Settings.Default.ImmobilizePumpJerk,
                    Lead = Settings.Default.ImmobilizePumpLead,
                    MoveTimeoutMs = Settings.Default.ImmobilizePumpMoveTimeoutMs,
                    NegativeSoftwareLimitUm = Settings.Default.ImmobilizePumpNegativeSoftwareLimitUm,
                    PositiveSoftwareLimitUm = Settings.Default.ImmobilizePumpPositiveSoftwareLimitUm,
                    ProfileType = (CML_PROFILE_TYPE)Enum.Parse(typeof(CML_PROFILE_TYPE), Settings.Default.ImmobilizePumpProfileType),
                    Velocity = this.Velocity,
                    PositionErrorWindow = Settings.Default.ImmobilizePumpPositionErrorWindow,
                    PositionWarnWindow = Settings.Default.ImmobilizePumpPositionWarnWindow,
                    SettlingTime = Settings.Default.ImmobilizePumpSettlingTime,
                    SettlingWindow = Settings.Default.ImmobilizePumpSettlingWindow,
                    CurrentLoopConfigurable = true,
                    CurrentLoopBoost = Settings.Default.ImmobilizePumpCurrentLoopBoost,
                    CurrentLoopRun = Settings.Default.ImmobilizePumpCurrentLoopRun,
                    CurrentLoopHold = Settings.Default.ImmobilizePumpCurrentLoopHold,
                };
            }
            // Protect against NULL exceptions in Simulation (since _stepNet was protected)
            if (!Simulate && _stepNet == null)
            {
                // The drive is built only once per instance. Later calls still refresh HomeMethod,
                // the limits and the dispense direction, but the settings object built here is
                // discarded. Changing the pump type afterwards does not rebuild the drive; only
                // the CAN node is switched by SetCanNode.
                _stepNet = new CopleyStepnet(settings);
                _stepNet.ShortName = ID;
            }
        }

        public void SetPumpType(PumpType pumpType)
        {
            // The enum's numeric value becomes the string index, so BufferPump gives "1" and
            // ImmobilizePump gives "2". Assigning it triggers ReadInData.
            DeviceIndex = ((int)pumpType).ToString(CultureInfo.InvariantCulture);
        }

        protected PumpType GetPumpType()
        {
            // Any index other than "1" or "2", including an unset one, raises
            // NullReferenceException with the message below.
            if (DeviceIndex == "1")
            {
                return PumpType.BufferPump;
            }
            else if (DeviceIndex == "2")
            {
                return PumpType.ImmobilizePump;
            }
            else
            {
                throw new NullReferenceException("DeviceIndex is not yet set");
            }
        }

        /// <summary>
        /// Order matters: Init, then Start, then enabling the motor controller (COPLEY_0 for the
        /// buffer pump, COPLEY_1 otherwise), then Home. The first failing step logs, posts a status
        /// message and returns its code. In simulation none of these run, res stays S_OK and the
        /// success line is logged.
        /// </summary>
        internal RESULT InitPump_Core()
        {
            RESULT res = RESULT.S_OK;

            if (!Simulate)
            {
                res = _stepNet.Init();
                if (res != RESULT.S_OK)
                {
                    Logger.Error("Init failed.");
                    baseObj.DoStatusMsg("Init failed.");
                    return res;
                }
                res = _stepNet.Start();
                if (res != RESULT.S_OK)
                {
                    Logger.Error("Start failed.");
                    baseObj.DoStatusMsg("Start failed.");
                    return res;
                }
                
                EnablePumpMotorController(DeviceIndex == ((int)PumpType.BufferPump).ToString(CultureInfo.InvariantCulture) ? COPLEY_DEVICE.COPLEY_0 : COPLEY_DEVICE.COPLEY_1, true);

                res = _stepNet.Home();
            }
            if (res != RESULT.S_OK)
            {
                Logger.Error("Home failed.");
                baseObj.DoStatusMsg("Home failed.");
                return res;
            }

            Logger.Info("Liquid Pump homing SUCCESS, Pump ID:" + DeviceIndex );
            return res;
        }

        public DEVICE_RESULT InitPump()
        {
            // Any non-OK code from the core routine collapses to E_FAILED, so callers lose which
            // step failed.
            RESULT res = InitPump_Core();
            
            if (res != RESULT.S_OK)
            {
                return DEVICE_RESULT.E_FAILED;
            }
            return DEVICE_RESULT.S_OK;
        }

        protected double GetStepsPerUnit()
        {
            // On hardware this asks the drive each time; in simulation it is the fixed 1.8.
            return !Simulate ? _stepNet.StepsPerUnit : DefaultStepsPerUnit;
        }

        protected double GetStepsFromMicroL(double volumeUL)
        {
            // Divides by 1000 so the factor is applied per millilitre. For example, 1000 µL with
            // 1.8 steps per unit gives 1.0 × 1.8 = 1.8, which rounds to 2, and 250 µL gives 0.45,
            // which rounds to 0.
            return Round((volumeUL / 1000.0) * GetStepsPerUnit());
        }

        protected double GetStepsFromMilliL(double volumeML)
        {
            // Motion uses this on the drive's reported position, so that position is scaled as if
            // it were in millilitres.
            return Round((volumeML) * GetStepsPerUnit());
        }

        protected double Round(double value)
        {
            /*
                For numbers that lie exactly half way between two integers, such as 351.5,
                this rounds away from zero, like Excel, giving 352 instead of 351.
            */
            return Math.Round(value, 0, MidpointRounding.AwayFromZero);
        }

        /// <summary>
        /// Gives the extra final move used to take up backlash, or 0 when no backlash is set or the
        /// move is a dispense. The sign is always opposite to the main move: with relativeSteps 100
        /// and backlash 5 it returns -5. PumpMove then moves 100 - (-5) = 105 and comes back by -5,
        /// ending at +100. A zero-step aspiration takes the else branch: -5 out and +5 back.
        /// </summary>
        private long GetBacklashSteps(long relativeSteps, bool bDispense, long backlashSteps)
        {
            if (backlashSteps == 0)
            {
                return 0;
            }
            if (bDispense)
            {
                return 0;
            }
            if (relativeSteps > 0)
            {
                return (-backlashSteps);
            }
            else
            {
                return backlashSteps;
            }
        }

        /// <summary>
        /// Only aspirations are counted. The source comes from the binary valve's last known state
        /// for this pump number, and nothing is recorded when that source is None. The volume is
        /// passed in microlitres, while the status line shows the running totals in millilitres.
        /// </summary>
        private void UpdateReagentUsage(int pumpNumber, bool bDispense, double volumeUL)
        {
            if (!bDispense)
            {
                ReagentSource source = BinaryValve.LastKnownState.GetReagentSource(pumpNumber);
                if (source != ReagentSource.None)
                {
                    ReagentUsageSet usage = ReagentUsageSet.Global;
                    usage.Record(volumeUL, source);
                    string strLogMessage = string.Format("ReagentUsage(mL), A={0:0.00}, B={1:0.00}, C={2:0.00}",
                        usage.A.mL, usage.B.mL, usage.C.mL);
                    baseObj.DoStatusMsg(strLogMessage);
                }
            }
        }

        /// <summary>
        /// Checks run in order: busy, velocity, position read, target range, delay. A later
        /// rejection still leaves the new velocity on the drive. The move then runs on a worker
        /// thread. Hardware errors come back as an exception after the thread finishes, not as a
        /// return code.
        /// </summary>
        public DEVICE_RESULT Motion(double volumeUl, double velocityInUlPerSec, bool dispense, bool waitForMoveCompletion, int delayInMs)
        {
            PumpData pumpData = GetPumpData();
            // The guard is per device index, and IsMoving stays true through the post-move delay,
            // so a second call during that sleep is also refused.
            if (pumpData.IsMoving)
            {
                Logger.Error("A move was attempted while another move had yet to complete.");
                baseObj.DoStatusMsg("A move was attempted while another move had yet to complete.");
                return DEVICE_RESULT.E_FAILED;
            }

            // Set velocity with local data; or just update hardware with default
            ReadInData();

            // Set CAN node for active pump
            SetCanNode();

            RESULT res = RESULT.S_OK;

            if (!Simulate)
            {
                // Set velocity first
                Logger.Info("Setting pump motor velocity = " + velocityInUlPerSec);
                // The µL/s rate goes through the same volume-to-steps conversion, so with 1.8
                // steps per unit, 500 µL/s becomes round(0.9) = 1.
                double velocity = GetStepsFromMicroL(velocityInUlPerSec);
                res = _stepNet.SetVelocity(velocity);
                if (res != RESULT.S_OK)
                {
                    Logger.Error("SetVelocity failed.");
                    baseObj.DoStatusMsg("SetVelocity failed.");
                    // A rejected velocity is reported as E_OUT_OF_RANGE, not E_FAILED.
                    return DEVICE_RESULT.E_OUT_OF_RANGE;
                }
            }

            double driveLocation = 0.0;
            if (!Simulate)
            {
                res = _stepNet.Where(out driveLocation);
            }
            else
            {
                driveLocation = CurrentLocation;
            }
            if (res != RESULT.S_OK)
            {
                Logger.Error("Where failed.");
                baseObj.DoStatusMsg("Where failed.");
                return DEVICE_RESULT.E_FAILED;
            }
            
            // The position is scaled with the millilitre conversion and rounded to whole steps, so
            // that it can be compared with MinUnits and MaxUnits.
            long currentSteps = (long)Round(GetStepsFromMilliL(driveLocation));
            Logger.Debug("Current Steps (prior to move) = " + currentSteps);

            long relativeSteps = (long)Round(GetStepsFromMicroL(volumeUl));
            // Dispense moves in DispenseMotorDirection and aspiration the other way. With a
            // Negative dispense direction, a 1000 µL dispense at 1.8 steps per unit becomes -2 and
            // an aspiration becomes +2.
            if (dispense)
            {
                if (DispenseMotorDirection == MotorDirection.Negative)
                {
                    relativeSteps = -1 * relativeSteps;
                }
            }
            else
            {
                if (DispenseMotorDirection == MotorDirection.Positive)
                {
                    relativeSteps = -1 * relativeSteps;
                }
            }
            
            long targetSteps = currentSteps + relativeSteps;
            // Worked case: current 100 and relative -30 give target 70. That passes if MinUnits is
            // 70 or lower and is rejected if MinUnits is 80. Backlash overshoot is not part of
            // this check.
            if ((targetSteps > MaxUnits) || (targetSteps < MinUnits))
            {
                string strErrorMsg = "Calculated final position (steps) is out of range: " + targetSteps;
                Logger.Error(strErrorMsg);
                baseObj.DoStatusMsg(strErrorMsg);
                return DEVICE_RESULT.E_OUT_OF_RANGE;
            }

            if (delayInMs < 0)
            {
                string strErrorMsg = "Delay is out of range. Value: " + delayInMs;
                Logger.Error(strErrorMsg);
                baseObj.DoStatusMsg(strErrorMsg);
                return DEVICE_RESULT.E_OUT_OF_RANGE;
            }

            // Usage is recorded before the move starts, so a move that later fails is still
            // counted.
            UpdateReagentUsage((int)GetPumpType(), dispense, volumeUl);

            MoveParameters moveParams = new MoveParameters();
            // The thread gets its own copy of the request values, so later changes to
            // BacklashUnits do not affect a move already queued.
            moveParams.BacklashSteps = this.BacklashUnits;
            moveParams.Delay = delayInMs;
            moveParams.Dispense = dispense;
            moveParams.RelativeSteps = relativeSteps;
            moveParams.WaitForMoveCompletion = waitForMoveCompletion;
            // The lambda captures this local, and PumpMove writes to it by ref, so Motion sees any
            // error text set by the worker once it has finished.
            object ResultOfMove = null;

            pumpData.MotionWorker = new Thread(() =>
            {
                PumpMove(moveParams, ref ResultOfMove);
            });
            Logger.InfoFormat("Move Parameters: Relative Units= {0}, Backlash Units= {1}, Delay= {2}, Dispense= {3}, Wait For Move Completion= {4}",
                        moveParams.RelativeSteps, moveParams.BacklashSteps, moveParams.Delay, moveParams.Dispense,
                        moveParams.WaitForMoveCompletion);

            Logger.Info("Starting pump thread.");
            pumpData.MotionWorker.Start();

            // Without waiting, the check below usually runs before the worker has set anything, so
            // errors from that move are only logged and posted as status. The same applies if
            // WaitForPump times out.
            if (waitForMoveCompletion)
            {
                Logger.Info("Waiting for Pump Move thread to complete all moves.");
                WaitForPump();
            }

            // Any non-empty error text from the worker is raised as a general Exception; an empty
            // string is ignored.
            if (ResultOfMove != null && !string.IsNullOrEmpty(ResultOfMove.ToString()))
            {
                throw new Exception("Exception during Pump motion: " + ResultOfMove);
            }
            return DEVICE_RESULT.S_OK;
        }

        /// <summary>
        /// Snapshot of one move request handed to the worker thread.
        /// </summary>
        private class MoveParameters
        {
            public long RelativeSteps { get; set; }
            public long BacklashSteps { get; set; }
            public int Delay { get; set; }
            public bool Dispense { get; set; }
            public bool WaitForMoveCompletion { get; set; }
        }

        /// <summary>
        /// Per-index state kept in the static PumpDataCollection; MotionWorker is the thread of the
        /// latest move.
        /// </summary>
        private class PumpData
        {
            public double CurrentLocation;
            public int DeadVolume;
            public int BacklashUnits;
            public Thread MotionWorker;

            public bool IsMoving
            {
                get
                {
                    // A finished or never-started worker counts as idle, so a new move can start.
                    return MotionWorker != null && MotionWorker.IsAlive;
                }
            }
        }

        /// <summary>
        /// Runs on the worker thread. The main move and the backlash move each block until the
        /// drive reports completion, whatever WaitForMoveCompletion says, and the delay sleep
        /// follows. The thread's lifetime covers the whole sequence, and callers use that as the
        /// busy signal.
        /// </summary>
        private void PumpMove(MoveParameters moveParams, ref object ResultOfMove)
        {
            long backlashSteps = GetBacklashSteps(moveParams.RelativeSteps, moveParams.Dispense, moveParams.BacklashSteps);

            long totalSteps = moveParams.RelativeSteps;
            // Subtracting the backlash value overshoots the target by that amount in the move's
            // own direction. The second move then comes back to the requested end point.
            totalSteps += -1 * backlashSteps;

            RESULT res = RESULT.S_OK;
            if (!Simulate)
            {
                const bool WaitForMoveComplete = true;
                Logger.Info("RelativeMoveBy (primary): " + totalSteps);
                res = _stepNet.RelativeMoveTo(totalSteps, WaitForMoveComplete);
            }
            else
            {
                CurrentLocation += totalSteps;
            }
            // The backlash move is attempted only if the main move succeeded, so a failed main
            // move leaves the pump short of the overshoot as well.
            if (res == RESULT.S_OK)
            {
                if (backlashSteps != 0)
                {
                    if (!Simulate)
                    {
                        const bool WaitForMoveComplete = true;
                        Logger.Info("RelativeMoveBy (backlash): " + backlashSteps);
                        res = _stepNet.RelativeMoveTo(backlashSteps, WaitForMoveComplete);
                    }
                    else
                    {
                        CurrentLocation += backlashSteps;
                    }
                    if (res != RESULT.S_OK)
                    {
                        string strErrorMsg = "Error from RelativeMoveBy (backlash): " + res;
                        Logger.ErrorFormat(strErrorMsg);
                        baseObj.DoStatusMsg(strErrorMsg);

                        ResultOfMove = strErrorMsg;
                    }
                }
            }
            else
            {
                string strErrorMsg = "Error from RelativeMoveBy (primary): " + res;
                Logger.ErrorFormat(strErrorMsg);
                baseObj.DoStatusMsg(strErrorMsg);

                ResultOfMove = strErrorMsg;
            }
            // The delay runs even after an error, so Motion waiting on this thread also waits out
            // the delay.
            Thread.Sleep(moveParams.Delay);
        }

        /// <summary>
        /// See if a move is complete
        /// </summary>
        /// <returns>True Pump is not moving, false otherwise</returns>
        public bool PumpIsIdle()
        {
            // Simulation checks the worker thread. Hardware asks the drive directly, which can
            // report idle during the worker's post-move delay while Motion would still refuse a
            // new move.
            if (Simulate)
            {
                return !GetPumpData().IsMoving;
            }
            SetCanNode();
            return !_stepNet.IsMoving;
        }

        /// <summary>
        /// Used to wait for pump completion. (Note: thread waiting with a timeout)
        /// </summary>
        public void WaitForPump()
        {
            // The join waits at most this configured time. On timeout the thread keeps running and
            // only an error is logged. With no worker for this index, the method returns at once.
            int waitForMove = Settings.Default.LiquidPumpMoveWaitDelayMs;
            PumpData moveData = GetPumpData();
            if (moveData.MotionWorker != null)
            {
                bool resultOfWait = moveData.MotionWorker.Join(waitForMove);
                if (!resultOfWait)
                {
                    Logger.Error("WaitForPump timed out.");
                    baseObj.DoStatusMsg("WaitForPump timed out.");
                }
            }
        }

        /// <summary>
        /// Gets temperature and pressure information
        /// </summary>
        /// <param name="pressureInPsia">pressure, psia</param>
        /// <param name="temperatureInDegrees">temperature, celsius</param>
        /// <returns>DEVICE_RESULT.S_OK if success, DEVICE_RESULT.E_FAILED if failure.</returns>
        public DEVICE_RESULT GetPumpInfo(out double pressureInPsia, out double temperatureInDegrees)
        {
            double tempBufferPump;
            double tempImmobilizePump;
            double pressureBufferPump;
            double pressureImmobilizePump;
            // One read returns both pumps' values; this picks the pair for the current index, with
            // anything other than "1" taking the immobilize pump's values. On failure the out
            // values keep the sentinel values from GetPumpInfoAll.
            DEVICE_RESULT result = GetPumpInfoAll(out pressureBufferPump, out tempBufferPump, out pressureImmobilizePump,
                out tempImmobilizePump);
            if (DeviceIndex == ((int) PumpType.BufferPump).ToString(CultureInfo.InvariantCulture))
            {
                temperatureInDegrees = tempBufferPump;
                pressureInPsia = pressureBufferPump;
            }
            else
            {
                temperatureInDegrees = tempImmobilizePump;
                pressureInPsia = pressureImmobilizePump;
            }
            return result;
        }

        /// <summary>
        /// Gets temperature and pressure for both pumps. The output values are set to out of range values if not able to read from the device.
        /// </summary>
        /// <param name="pressureBP">pressure, psia</param>
        /// <param name="pressureIP">pressure, psia</param>
        /// <param name="tempBP">temperature, celsius</param>
        /// <param name="tempIP">temperature, celsius</param>
        /// <returns>DEVICE_RESULT.S_OK if success, DEVICE_RESULT.E_FAILED if failure.</returns>
        public DEVICE_RESULT GetPumpInfoAll(out double pressureBP, out double tempBP, out double pressureIP, out double tempIP)
        {
            // Sentinels below any real reading (-274 °C is below absolute zero) mark values that
            // were never read. The locals are filled by the callback and copied out only on
            // success.
            double localTempBP = -274.0;
            double localTempIP = -274.0;
            tempBP = -274.0;
            tempIP = -274.0;
            double localPressureBP = -1000000.0;
            double localPressureIP = -1000000.0;
            pressureBP = -1000000.0;
            pressureIP = -1000000.0;
            
            try
            {
                bool completedSuccessfully = false;
                bool completedFailed = false;
                // The callback may run on another thread; it only sets the two flags on a success,
                // failure or time-out state, and other states are ignored.
                _systemInterface.GetFluidicPumpPressure(response =>
                {
                    switch (response.CurrentState)
                    {
                        case AsyncResponse.State.ExecutedSuccessfully:
                            localTempBP = response.BufferPumpTemperatureInDegreesC;
                            localPressureBP = response.BufferPumpPressureInPSI;
                            localTempIP = response.ImmobilizePumpTemperatureInDegreesC;
                            localPressureIP = response.ImmobilizePumpPressureInPSI;
                            completedSuccessfully = true;
                            break;
                        case AsyncResponse.State.ExecutionFailed:
                        case AsyncResponse.State.TimedOut:
                            completedFailed = true;
                            break;
                    }
                });
                // Polls every millisecond with no time limit of its own, so it returns only when
                // the interface reports success, failure or a time-out.
                while (!completedSuccessfully && !completedFailed)
                {
                    Thread.Sleep(1);
                }
                if (!completedSuccessfully)
                {
                    Logger.ErrorFormat("Failed to get the temperature and pressure for a liquid pump.");
                    baseObj.DoStatusMsg("Failed to get the temperature and pressure for a liquid pump.");
                    return DEVICE_RESULT.E_FAILED;
                }
                
                tempBP = localTempBP;
                tempIP = localTempIP;
                pressureBP = localPressureBP;
                pressureIP = localPressureIP;
            }
            catch (Exception ex)
            {
                // Only the message is carried into the new exception; the original exception type
                // and stack are not kept.
                string strErrorMessage = string.Format(ex.Message);
                Logger.Error(strErrorMessage);
                baseObj.DoStatusMsg(strErrorMessage);
                throw new Exception(strErrorMessage);
            }

            return DEVICE_RESULT.S_OK;
        }
        
        /// <summary>
        /// Immediate stop.
        /// </summary>
        /// <returns>DEVICE_RESULT.S_OK if success else error</returns>
        public DEVICE_RESULT Stop()
        {
            // Disables this pump's motor controller (COPLEY_0 for buffer, COPLEY_1 otherwise). The
            // controller's result is not passed back, and a running worker thread is left alone.
            if (DeviceIndex == ((int)PumpType.BufferPump).ToString(CultureInfo.InvariantCulture))
            {
                EnablePumpMotorController(COPLEY_DEVICE.COPLEY_0, false);
            }
            else
            {
                EnablePumpMotorController(COPLEY_DEVICE.COPLEY_1, false);
            }

            return DEVICE_RESULT.S_OK;
        }

        /// <summary>
        /// Returns the drive's position after switching to this pump's CAN node. A failed read
        /// gives 0 while the method still returns S_OK. In simulation it always gives 0, not
        /// CurrentLocation.
        /// </summary>
        public DEVICE_RESULT Where(out double pos)
        {
            double driveLocation = 0.0;
            RESULT res = RESULT.S_OK;
            if (!Simulate)
            {
                SetCanNode();
                res = _stepNet.Where(out driveLocation);
            }
            if (res != RESULT.S_OK)
            {
                pos = 0.0;
            }
            else
            {
                pos = driveLocation;
            }
            return DEVICE_RESULT.S_OK;
        }

        /// <summary>
        /// Same pattern as Where but uses the drive's WhereNow call; failures and simulation also
        /// give 0 with S_OK.
        /// </summary>
        public DEVICE_RESULT WhereNow(out double pos)
        {
            double driveLocation = 0.0;
            RESULT res = RESULT.S_OK;
            if (!Simulate)
            {
                SetCanNode();
                res = _stepNet.WhereNow(out driveLocation);
            }
            if (res != RESULT.S_OK)
            {
                pos = 0.0;
            }
            else
            {
                pos = driveLocation;
            }
            return DEVICE_RESULT.S_OK;
        }

        public RESULT EnablePumpMotorController(COPLEY_DEVICE device, bool enable)
        {
            // Creates a non-mock interface if none exists yet, even for a simulated pump.
            if (_systemInterface == null)
            {
                _systemInterface = new SystemInterfaceCreator().Create();
            }

            return _systemInterface.EnableCopleyController(device, enable);
        }

        #region Internal members

        // The SystemInterface singleton can't be the only one to maintain the CAN node value,
        // as there are some devices on the same system that need to set this node before communicating with
        // the CAN bus, CMO etc. So this prop is set in this file whenever a known pump is needed, in each method
        private void SetCanNode()
        {
            // No-op in simulation, where no drive exists. On hardware it picks the buffer node
            // only for index "1"; any other index gets the immobilize node.
            if (!Simulate)
            {
                if (DeviceIndex == ((int)PumpType.BufferPump).ToString(CultureInfo.InvariantCulture))
                {
                    _stepNet.CanNode = (int)Settings.Default.BufferPumpCanNode;
                }
                else
                {
                    _stepNet.CanNode = (int)Settings.Default.ImmobilizePumpCanNode;
                }
            }
        }

        /// <summary>
        /// Static and shared by both pumps, since one 24 V supply feeds them. It replaces the
        /// shared system interface with a new non-mock one, and _powered changes only when the
        /// supply call succeeds; otherwise an exception is thrown and the old state stays.
        /// </summary>
        internal static void EnablePower(bool enable)
        {
            _systemInterface = new SystemInterfaceCreator().Create();
            RESULT setResult = _systemInterface.EnablePower(DEVICES.PUMP_24V, enable);
            if (setResult == RESULT.S_OK)
            {
                _powered = enable;
            }
            else
            {
                throw new Exception("Failed Enabling power to the Liquid Pumps");
            }
        }

        /// <summary>
        /// Reports the last state EnablePower set successfully; before any call it is false.
        /// </summary>
        internal static bool IsPowered()
        {
            return _powered;
        }

        #endregion

    }
}
