/*
 * Drives a three-axis stage and its sample drawer: X and Y through CopleyStepnet motors, Z through
 * an NPointStage, each wrapped in an Axis, or SimulatedStage objects when simulation is requested.
 * The expected order is construct, Init to load settings and build the axes, then Start. Start
 * starts Z, enables and starts X and Y, then runs InitializeStage, which picks a recovery path
 * from the door, park, clamp and drawer sensors and homes. Drawer moves run on a worker thread
 * while the caller samples a card tilt sensor through JamLogic. Other moves start the axes in turn
 * and wait on them in parallel tasks, and StageMode switches X limits and velocity.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using CMLCOMLib;
using TalviTo.AnalyzerLib.Properties;
using TalviTo.Utility.MotionControl;
using nCounterHW.Shared.Types;
using SystemInterfaceBoardDriver;
using SystemInterfaceBoardDriver.Concurrency;
using SystemInterfaceBoardDriver.Response;

namespace TalviTo.AnalyzerLib
{
    /// <summary>
    /// Owns the stage objects that Init creates and disposes them. The board interface and the
    /// power flag are static, so every instance shares them.
    /// </summary>
    public class XYZTable : IDisposable
    {

        #region Constructors

        /// <summary>
        /// Only records the simulation flags and wires up helpers; no stage object exists until
        /// Init runs. If either axis group is simulated, the static SystemInterface is set to a
        /// mock and powered starts true.
        /// </summary>
        internal XYZTable(bool simulateXY, bool simulateZ)
        {
            Logger.Info("Simulating XY = " + simulateXY);
            Logger.Info("Simulating Z  = " + simulateZ);
            _simulateXY = simulateXY;
            _simulateZ = simulateZ;
            // SensorManager and Clamp follow only the XY simulation flag, not the Z flag.
            _sensors = new SensorManager(_simulateXY);
            _clamp = Clamp.GetInstance(_simulateXY);
            // powered starts true under any simulation and false otherwise. Only EnablePower
            // changes it later, and only when its call succeeds.
            powered = simulateXY || simulateZ ? true : false;

            if (simulateXY || simulateZ)
            {
                // SystemInterface is a static field, so constructing a second XYZTable replaces
                // the interface the first one sees.
                SystemInterface = new MockSystemInterfaceCreator().Create();
            }
            else
            {
                SystemInterface = new SystemInterfaceCreator().Create();
            }

             // All three coordinates are NaN, and StartMoveTo skips any NaN axis, so moving to
             // this location before it is set moves nothing.
             cartridgeAccessLoc = new Position(double.NaN, double.NaN, double.NaN);

            Logger.Info("Cartridge Access Location = (" + cartridgeAccessLoc.X + "," + cartridgeAccessLoc.Y + "," + cartridgeAccessLoc.Z + ")");
            // Caps the post-move wait tasks queued by MultiAxisWait at MaxDegreeOfParallelism, ten
            // concurrent tasks, more than the three each call queues.
            _taskScheduler = new LimitedConcurrencyLevelTaskScheduler(MaxDegreeOfParallelism);
        }

        #endregion

        /// <summary>
        /// Selects the X software limits and X velocity. Functional uses the functional negative X
        /// limit, Drawer opens X to the full negative limit, and NotHomed gives each axis a
        /// symmetric range with unreferenced moves allowed.
        /// </summary>
        public enum StageMode
        {
            Functional,
            Drawer,
            NotHomed
            , // names the API test harness (016) uses: the drawer's full X travel, then back to the functional bounds
            STAGE_INTEREST = Drawer, STAGE_SAFE = Functional
        }

        /// <summary>
        /// Verdict JamLogic gives on the latest tilt readings; Possible makes the drawer watch loop
        /// sample faster.
        /// </summary>
        private enum JamStateEnum
        {
            None,
            Possible,
            Present
        }

        /// <summary>
        /// Carries the target X into the drawer worker thread and its RESULT back out. The default
        /// STAGE_ERROR is what the caller sees if the worker never assigns Result.
        /// </summary>
        private class MoveDrawerJob
        {
            public double Position;
            public RESULT Result;

            public MoveDrawerJob(double position)
            {
                Position = position;
                Result = RESULT.STAGE_ERROR;
            }
        }

        /// <summary>
        /// Keeps every tilt reading taken during one drawer move and judges the jam state from the
        /// most recent m_CheckPointCount of them.
        /// </summary>
        private class JamLogic
        {
            /// <summary>
            /// Grows by one entry per poll for the whole move. A new JamLogic is made for each
            /// move, so readings never carry over between moves.
            /// </summary>
            private List<int> m_Values = new List<int>();
            /// <summary>
            /// Reused as a scratch object: each reading is written to CardTilt so that CardJammed
            /// can apply its threshold to it.
            /// </summary>
            private CardSensorTiltResponse m_ResponseHelper = new CardSensorTiltResponse();
            private int m_CheckPointCount = 4;

            public void Add(int reading)
            {
                m_Values.Add(reading);
            }

            /// <summary>
            /// Walks back from the newest reading over at most four entries. Three or more jammed
            /// readings give Present, one or two give Possible, and none gives None. Example: if
            /// the latest four are jammed, clear, jammed, jammed, the count is 3, so Present. With
            /// only two readings, both jammed, the count is 2, so Possible.
            /// </summary>
            public JamStateEnum GetState()
            {
                int overThresholdCount = 0;

                for (int index = 0; index < m_CheckPointCount; index++)
                {
                    // Index 0 is the newest reading. Once fewer than four readings exist, item
                    // goes negative and the loop stops there.
                    int item = m_Values.Count - 1 - index;
                    if (item < 0)
                        break;

                    m_ResponseHelper.CardTilt = m_Values[item];
                    if (m_ResponseHelper.CardJammed())
                        overThresholdCount += 1;
                }

                // The threshold is m_CheckPointCount - 1, which is 3 for the default of 4, so one
                // clear reading among four still counts as a jam.
                if (overThresholdCount >= (m_CheckPointCount - 1))
                    return JamStateEnum.Present;
                if (overThresholdCount > 0)
                    return JamStateEnum.Possible;

                return JamStateEnum.None;
            }
        }


        /// <summary>
        /// Writes only when _logLowLevelIO is true. MultiAxisWait uses the same flag to decide
        /// whether to read back and log the axis positions.
        /// </summary>
        private void LogDebug(string sMessage)
        {
            if (_logLowLevelIO == true)
            {
                Logger.Debug(sMessage);
            }
        }

        #region IDisposable Implementation



        // Public implementation of Dispose pattern callable by consumers. 
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        // Protected implementation of Dispose pattern. 
        protected virtual void Dispose(bool disposing)
        {
            // Only the managed path releases anything, and only the real stage objects that were
            // created. Simulated axes and the static SystemInterface are left alone.
            if (disposing)
            {
                if (_xStage != null)
                {
                    _xStage.Dispose();
                }

                if (_yStage != null)
                {
                    _yStage.Dispose();
                }

                if (_zStage != null)
                {
                    _zStage.Dispose();
                }
            }
        }

        #endregion IDisposable Implementation

        /// <summary>
        /// Builds the axes. Settings are read first because both real and simulated X/Y stages take
        /// their limits from them. Any exception returns STAGE_INIT_FAILED and may leave some axes
        /// built and others null; this includes a settings string that Enum.Parse cannot match.
        /// </summary>
        internal RESULT Init()
        {
            Logger.Info("Initializing XYZ.");

            try
            {
                LoadXYMotorSettings();
                if (_simulateXY)
                {
                    xAxis = new Axis(new SimulatedStage(_xSettings.NegativeSoftwareLimitUm, _xSettings.PositiveSoftwareLimitUm));
                    yAxis = new Axis(new SimulatedStage(_ySettings.NegativeSoftwareLimitUm, _ySettings.PositiveSoftwareLimitUm));
                }
                else
                {
                    _xStage = new CopleyStepnet(_xSettings);
                    _xStage.LoggingLevel = CopleyStepnet.LoggingLevels.Always;
                    _xStage.Init();
                    xAxis = new Axis(_xStage);

                    // Only the Y stage gets the orientation flag from settings; X is built without
                    // it.
                    bool YAxisOrientationFlipped = Settings.Default.YStageAxisOrientationFlipped;
                    _yStage = new CopleyStepnet(_ySettings, YAxisOrientationFlipped);
                    _yStage.LoggingLevel = CopleyStepnet.LoggingLevels.Always;
                    _yStage.Init();
                    yAxis = new Axis(_yStage);
                }

                if (_simulateZ)
                {
                    // Simulated Z has a fixed range of -250 to 250 rather than values from
                    // settings.
                    zAxis = new Axis(new SimulatedStage(-250, 250));
                }
                else
                {
                    // Z settings are loaded only here, so _zSettings stays unset when Z is
                    // simulated.
                    LoadZMotorSettings();
                    _zStage = new NPointStage(_zSettings);
                    zAxis = new Axis(_zStage);
                }

                // Positions are loaded after the axes are made, so a failure earlier in Init
                // leaves them unset.
                LoadStagePositionSettings();

                xAxis.ShortName = "X";
                yAxis.ShortName = "Y";
                zAxis.ShortName = "Z";
                return RESULT.OK;
            }
            catch (Exception ex)
            {
                Logger.Error(ex.Message);
                return RESULT.STAGE_INIT_FAILED;
            }
        }

        /// <summary>
        /// Needs Init to have succeeded, since it uses the stage objects directly. Z starts first.
        /// For X and then Y, the board enables the controller before the stage starts, and any
        /// failure returns at once, leaving later axes untouched. With real X/Y, Start ends by
        /// running InitializeStage and so also homes; with simulated X/Y, no homing runs and
        /// IsHomed stays false.
        /// </summary>
        internal RESULT Start()
        {
            Logger.Info("Starting XYZ.");

            RESULT result = RESULT.OK;
            try
            {
                if (!_simulateZ)
                {
                    // A Z failure returns before any X/Y controller is enabled.
                    result = _zStage.Start();
                    if (result != RESULT.OK)
                    {
                        return result;
                    }
                }

                if (!_simulateXY)
                {
                    result = EnableAxisMotorController(COPLEY_DEVICE.COPLEY_DEVICE_X, true);
                    if (result != RESULT.OK)
                    {
                        return result;
                    }

                    // If _xStage was not built, result keeps the enable result, which is OK at
                    // this point.
                    if (_xStage != null)
                    {
                        result = _xStage.Start();
                    }

                    if (result != RESULT.OK)
                    {
                        Logger.Error("Failed to Start the X-Axis Motor Controller.");
                        return result;
                    }

                    result = EnableAxisMotorController(COPLEY_DEVICE.COPLEY_DEVICE_Y, true);
                    if (result != RESULT.OK)
                    {
                        return result;
                    }

                    if (_yStage != null)
                    {
                        result = _yStage.Start();
                    }

                    if (result != RESULT.OK)
                    {
                        Logger.Error("Failed to Start the Y-Axis Motor Controller.");
                        return result;
                    }

                    // InitializeStage's result becomes Start's result, so a sensor-based refusal
                    // such as STAGE_DOOR_OPEN surfaces from Start.
                    result = InitializeStage();
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Exception occurred during XYZTable.Start(). " + ex.Message);
                result = RESULT.STAGE_START_FAILED;
            }

            return result;
        }

        /// <summary>
        /// Stops Z and then the X/Y motors. StopDrawerMotion handles its own exceptions, so only an
        /// exception from the Z stop reaches the handler here, and it also skips the X/Y stop.
        /// </summary>
        internal RESULT Stop()
        {
            Logger.Info("Stopping XYZ - No Action Taken for XY, only Z.");

            RESULT result = RESULT.OK;
            try
            {
                if (!_simulateZ)
                {
                    _zStage.Stop();
                }

                StopDrawerMotion();

            }
            catch (Exception ex)
            {
                Logger.Error("Exception occurred during XYZTable.Stop(). " + ex.Message);
                result = RESULT.SYSTEM_INTERFACE_BOARD_ERROR;
            }

            return result;
        }

        /// <summary>
        /// Called from the drawer watch loop on the polling thread while the worker thread is still
        /// inside the move; this is how a jam or timeout halts the drawer. It stops Y as well as X,
        /// although drawer moves only command X.
        /// </summary>
        internal RESULT StopDrawerMotion()
        {
            Logger.Info("Stopping the drawer's X/Y motors.");

            RESULT result = RESULT.OK;
            try
            {
                if (!_simulateXY)
                {
                    _xStage.Stop();
                    _yStage.Stop();
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Exception occurred during XYZTable.StopDrawerMotion(). " + ex.Message);
                result = RESULT.SYSTEM_INTERFACE_BOARD_ERROR;
            }

            return result;
        }

        internal void Exit()
        {
            Logger.Info("Exiting XYZ - Disposing Motor Objects.");

            // Dispose of the stage objects.
            Dispose(true);

            return;
        }

        /// <summary>
        /// Maps a named drawer stop to an absolute X target from settings. OpenFull uses the X
        /// negative software limit, the edge of the Drawer mode bounds. Any other enum value yields
        /// NaN, which MoveDrawerTo turns into STAGE_ERROR.
        /// </summary>
        private double GetDrawerPosition(DrawerPosition enumPosition)
        {
            double position;

            if (enumPosition == DrawerPosition.Closed)
            {
                position = Settings.Default.ParkPositionXUm;
            }
            else if(enumPosition == DrawerPosition.BarcodeReadStop)
            {
                position = Settings.Default.XStageStopScanPositionUm;
            }
            else if(enumPosition == DrawerPosition.BarcodeReadStart)
            {
                position = Settings.Default.XStageStartScanPositionUm;
            }
            else if(enumPosition == DrawerPosition.OpenUser)
            {
                position = Settings.Default.OpenPositionXUm;
            }
            else if(enumPosition == DrawerPosition.OpenFull)
            {
                position = Settings.Default.XNegativeSoftwareLimitUm;
            }
            else
            {
                position = double.NaN;
            }

            return position;
        }

        /// <summary>
        /// Resolves the named target, reads the current X to tell opening from closing, and runs
        /// the watched move. After a successful close, it checks that the door sensor reads closed.
        /// If an opening move with jam stopping ends in a jam code, it tries to move the drawer to
        /// OpenUser without jam watching. It logs a failed eject and still returns the jam code.
        /// </summary>
        public RESULT MoveDrawerTo(DrawerPosition enumPosition, bool bStopOnJam)
        {
            Logger.Info("Moving drawer to: " + enumPosition);

            RESULT result;

            double position = GetDrawerPosition(enumPosition);
            if (double.IsNaN(position))
            {
                return RESULT.STAGE_ERROR;
            }

            bool bIsOpening = true;

            double dCurPos;
            result = xAxis.Where(out dCurPos);
            if (result != RESULT.OK)
            {
                return result;
            }

            // Opening means the target X is greater than the current X. Example: with current X
            // 1000 and target 5000, this is true, so a jam during that move triggers the auto
            // eject below.
            bIsOpening = position > dCurPos;


            result = MoveDrawerTo(position, bStopOnJam);

            if (result == RESULT.OK)
            {
                // DoorClosed throws if the sensor read fails; that exception is not caught here
                // and leaves this method.
                if (enumPosition == DrawerPosition.Closed && DoorClosed() == false)
                {
                    // Just for a sanity check.
                    Logger.Info("Door did not close during retraction of the drawer.");
                    return RESULT.DOOR_STILL_OPEN;
                }
            }
            else if (bIsOpening)
            {
                if (bStopOnJam)
                {
                    if (result == RESULT.XYZ_CARD_JAM_DETECTED || result == RESULT.XYZ_CARD_POSSIBLE_JAM_DETECTED) // auto ejection
                    {
                        Logger.Info("Auto ejecting drawer after observing a jam.");
                        position = GetDrawerPosition(DrawerPosition.OpenUser);
                        // The eject uses the private overload with bStopOnJam false, so its watch
                        // loop keeps sampling but never stops on tilt; only the timeout can end it
                        // early.
                        RESULT ejectResult = MoveDrawerTo(position, false);
                        if (ejectResult != RESULT.OK)
                        {
                            Logger.Error("Failed to auto ejecting drawer: " + ejectResult);
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Runs MoveDrawerTo_Core on a new thread and polls the card tilt sensor from this thread.
        /// It polls every CardJamCheckDelayMS, or every CardJamCheckDelayFastMS while the state is
        /// Possible. Present stops the X/Y motors and returns XYZ_CARD_JAM_DETECTED. Passing
        /// TimeoutDrawerMS stops them and returns SYSTEM_INTERFACE_BOARD_TIMEOUT_ERROR. Both of
        /// those paths return without joining the worker. Otherwise the worker's result is returned
        /// once the thread ends.
        /// </summary>
        private RESULT MoveDrawerTo(double xPosition, bool bStopOnJam)
        {
            try
            {
                Thread thread = new Thread(MoveDrawerTo_DoWork);
                MoveDrawerJob job = new MoveDrawerJob(xPosition);

                // start da thread.

                thread.Start(job);

                // Now start the watch routine.
                ISystemInterface si = new SystemInterfaceCreator().Create();
                JamLogic jamLogic = new JamLogic();

                // Setup a stop watch
                Stopwatch stopWatch = Stopwatch.StartNew();
                // Tilt readings come from the SystemInterface made just above through
                // SystemInterfaceCreator, not from the static field, so the sensor source does not
                // follow the simulation flags. The loop runs until the worker thread ends.
                while (thread.IsAlive)
                {
                    // check for jam
                    int reading = si.CheckCardSensorTiltValue();

                    // Every reading is stored, even with bStopOnJam false, but readings are judged
                    // only when jam stopping is on.
                    jamLogic.Add(reading);

                    if (bStopOnJam)
                    {

                        JamStateEnum jamState = jamLogic.GetState();

                        if (jamState == JamStateEnum.Present)
                        {
                            Logger.Error("Card Jam Detected - Stopping X/Y motors...");
                            RESULT jamResult = StopDrawerMotion();
                            if (jamResult != RESULT.OK)
                            {
                                return jamResult;
                            }

                            return RESULT.XYZ_CARD_JAM_DETECTED;
                        }
                        else if (jamState == JamStateEnum.Possible) // Inconclusive samples, collect more quickly.
                        {
                            Logger.Info("Card Jam possible - quickly collecting more readings...");
                            // The continue skips the timeout test on this pass; the test applies
                            // again on the next pass whose state is not Possible.
                            Thread.Sleep(CardJamCheckDelayFastMS);
                            continue;
                        }
                    }

                    // Example: at the 250 ms poll, about 720 normal passes fit within the 180000
                    // ms limit before the motors are stopped.
                    if (stopWatch.ElapsedMilliseconds > TimeoutDrawerMS)
                    {
                        Logger.Error("Drawer movement timeout - Stopping X/Y motors...");
                        StopDrawerMotion();
                        return RESULT.SYSTEM_INTERFACE_BOARD_TIMEOUT_ERROR;
                    }

                    Thread.Sleep(CardJamCheckDelayMS);
                }

                // Read only after the thread has ended, so the value MoveDrawerTo_DoWork assigned
                // is complete.
                return job.Result;
            }
            catch( Exception ex)
            {
                Logger.Error("Exception occurred during MoveDrawerTo(). " + ex.Message);
                return RESULT.DRAWER_MOVE_FAILED;
            }
        }

        /// <summary>
        /// Thread entry point. The parameter must be a MoveDrawerJob; otherwise nothing runs and
        /// the caller's job keeps its STAGE_ERROR default.
        /// </summary>
        private void MoveDrawerTo_DoWork(object jobObj)
        {
            MoveDrawerJob job = jobObj as MoveDrawerJob;
            if (job == null)
                return;

            job.Result = MoveDrawerTo_Core(job.Position);
        }

        /// <summary>
        /// Runs on the worker thread and blocks until the X move ends. It refuses to move unless
        /// homed, with the clamp reading open and the park sensor reading parked. It then switches
        /// to Drawer mode, so X may travel to the full negative limit at the drawer velocity. It
        /// does not switch back, so later moves keep Drawer bounds until SetStageMode is called
        /// again.
        /// </summary>
        private RESULT MoveDrawerTo_Core(double position)
        {
            if (_simulateXY)
                return RESULT.OK;

            // check whether we are Homed
            if (IsHomed != true)
            {
                return RESULT.XYZ_NOT_HOMED;
            }

            // We aren't allowed to move the drawer if the clamp is engaged.
            if (ClampOpen() != true)
            {
                Logger.Error("Cannot operate drawer with clamp engaged.");
                return RESULT.CLAMP_CLOSE_FAILED;
            }

            // Similarly, if the parking pin isn't set, the drawer shouldn't move.
            if (DrawerParked() != true)
            {
                Logger.Error("Cannot operate drawer without parking pin engaged.");
                return RESULT.DRAWER_NOT_PARKED;
            }

            // Set the reach limits.
            SetStageMode(StageMode.Drawer);

            Logger.InfoFormat("Moving drawer to X={0:0.00}", position);
            RESULT result = xAxis.StartMoveTo(position);
            if (result != RESULT.OK)
            {
                return result;
            }

            return xAxis.Mwait();
        }


        /// <summary>
        /// Uses the drawer-to-clamp sensor as the test for a retracted drawer. True gives OK, false
        /// gives DRAWER_STILL_EXTENDED, and a failed read returns that read's code.
        /// </summary>
        private RESULT VerifyDrawerIsRetracted()
        {
            bool bClampToDrawer;
            RESULT result = _sensors.IsDrawerToClamp(out bClampToDrawer);
            if (result != RESULT.OK)
            {
                return result;
            }

            if (bClampToDrawer == true)
            {
                return RESULT.OK;
            }

            return RESULT.DRAWER_STILL_EXTENDED;
        }

        /// <summary>
        /// Requires homing and the drawer-at-clamp sensor. It then starts all three axes toward
        /// _safePosition, and Wait blocks on them with no settling delays. With X/Y simulated, it
        /// returns OK without doing anything.
        /// </summary>
        public RESULT MoveToSafePosition()
        {
            if (_simulateXY)
                return RESULT.OK;

            // check whether we are Homed
            if (IsHomed != true)
            {
                return RESULT.XYZ_NOT_HOMED;
            }

            // Make sure the drawer is retracted.
            RESULT result = VerifyDrawerIsRetracted();
            if (result != RESULT.OK)
            {
                return result;
            }

            Logger.Info("Moving to safe position.");

            result = StartMoveTo(_safePosition.X, _safePosition.Y, _safePosition.Z);
            if (result != RESULT.OK)
            {
                return result;
            }

            return Wait();
        }

        /// <summary>
        /// Overload taking a Position; a NaN coordinate leaves that axis where it is.
        /// </summary>
        internal RESULT StartMoveTo(Position xyz)
        {
            return StartMoveTo(xyz.X, xyz.Y, xyz.Z);
        }

        /// <summary>
        /// Polls the board for stage error codes first, so an overcurrent or overtemperature report
        /// cuts power and blocks the move. Axes start in X, Y, Z order without waiting for each
        /// other, and a NaN coordinate skips its axis. On a failed start it returns at once and
        /// issues no stop for axes already started. Callers wait with Wait or MultiAxisWait.
        /// Example: (NaN, 2000, NaN) starts only Y.
        /// </summary>
        internal RESULT StartMoveTo(double x, double y, double z)
        {
            RESULT result;

            try
            {
                result = XyzTableOperationalCheck();

                if (result != RESULT.OK)
                {
                    return result;
                }

                LogDebug("Starting multi-axis move.");

                if (!double.IsNaN(x))
                {
                    result = xAxis.StartMoveTo(x);
                    if (result != RESULT.OK)
                    {
                        return result;
                    }
                }

                if (!double.IsNaN(y))
                {
                    result = yAxis.StartMoveTo(y);
                    if (result != RESULT.OK)
                    {
                        return result;
                    }
                }

                if (!double.IsNaN(z))
                {
                    result = zAxis.StartMoveTo(z);
                    if (result != RESULT.OK)
                    {
                        return result;
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.ErrorFormat("Failure during StartMoveTo(): {0}", ex.Message);
                return RESULT.XYZ_OTHER_FAILURE;
            }

            // When all three coordinates are NaN, this is the operational check's result, OK.
            return result;
        }

        /// <summary>
        /// Waits on all three axes with no settling delays, within the StagePostMoveTimeoutMs
        /// limit.
        /// </summary>
        internal RESULT Wait()
        {
            return MultiAxisWait(true, true, true, false);
        }

        internal RESULT WaitWithAxisSettlingDelays(bool waitForX, bool waitForY, bool waitForZ)
        {
            return MultiAxisWait(waitForX, waitForY, waitForZ, true);
        }

        internal RESULT WaitWithNoAxisSettlingDelays(bool waitForX, bool waitForY, bool waitForZ)
        {
            return MultiAxisWait(waitForX, waitForY, waitForZ, false);
        }

        /// <summary>
        /// Queues one task per axis on _taskScheduler; a task for an axis that is not waited on
        /// returns OK at once. Settling delays, when requested, are slept after each axis's Mwait
        /// inside its own task, so they overlap rather than add up. WaitAll bounds the whole wait
        /// by StagePostMoveTimeoutMs, and on timeout the tasks are left running. Results are
        /// checked X, then Y, then Z, and the first failure is returned. A task that throws makes
        /// WaitAll throw, which ends in XYZ_SETTLING_WAIT_TO_HALT_FAILED.
        /// </summary>
        internal RESULT MultiAxisWait(bool waitForX, bool waitForY, bool waitForZ, bool performAxisSettlingDelays)
        {
            LogDebug("Starting multi-axis wait.");

            try
            {
                // Start the 'wait' operations in separate threads to ensure that their execution isn't being delayed on a single thread, due to its dependents.
                Task<RESULT> xAxisTask = Task<RESULT>.Factory.StartNew(() =>
                                                                         {
                                                                             if (waitForX)
                                                                             {
                                                                                 RESULT xAxisResult = xAxis.Mwait();
                                                                                 if (performAxisSettlingDelays)
                                                                                 {
                                                                                     Thread.Sleep(Settings.Default.XStagePostMoveSettlingDelayMs);
                                                                                 }
                                                                                 return xAxisResult;
                                                                             }
                                                                             return RESULT.OK;
                                                                         }, CancellationToken.None, TaskCreationOptions.None, _taskScheduler);
                Task<RESULT> yAxisTask = Task<RESULT>.Factory.StartNew(() =>
                                                                     {
                                                                         if (waitForY)
                                                                         {
                                                                             RESULT yAxisResult = yAxis.Mwait();
                                                                             if (performAxisSettlingDelays)
                                                                             {
                                                                                 Thread.Sleep(Settings.Default.YStagePostMoveSettlingDelayMs);
                                                                             }
                                                                             return yAxisResult;
                                                                         }
                                                                         return RESULT.OK;
                                                                     }, CancellationToken.None, TaskCreationOptions.None, _taskScheduler);
                Task<RESULT> zAxisTask = Task<RESULT>.Factory.StartNew(() =>
                                                                     {
                                                                         if (waitForZ)
                                                                         {
                                                                             RESULT zAxisResult = zAxis.Mwait();
                                                                             if (performAxisSettlingDelays)
                                                                             {
                                                                                 Thread.Sleep(Settings.Default.ZStagePostMoveSettlingDelayMs);
                                                                             }
                                                                             return zAxisResult;
                                                                         }
                                                                         return RESULT.OK;
                                                                     }, CancellationToken.None, TaskCreationOptions.None, _taskScheduler);

                // Example: settling delays of 100, 50 and 200 ms run at the same time, so the wait
                // ends about 200 ms after the slowest Mwait, not 350 ms.
                bool bCompletedOnTime = Task.WaitAll(new Task[] { xAxisTask, yAxisTask, zAxisTask }, Settings.Default.StagePostMoveTimeoutMs);
                if (!bCompletedOnTime)
                {
                    Logger.Error("Timeout during post-move 'wait' task execution.");
                    return RESULT.XYZ_MWAIT_FAILURE;
                }

                // The read-back positions are only logged; their RESULT codes are ignored.
                if (_logLowLevelIO)
                {
                    double xPosition;
                    xAxis.WhereNow(out xPosition);

                    double yPosition;
                    yAxis.WhereNow(out yPosition);

                    double zPosition;
                    zAxis.WhereNow(out zPosition);

                    Logger.DebugFormat("Current Stage Position: X={0:0.00} uM, Y={1:0.00} uM, Z={2:0.00} uM", xPosition, yPosition, zPosition);
                }


                // Check on the task results
                RESULT result = xAxisTask.Result;
                // Reading Result does not block here, because WaitAll returned true and every task
                // has finished.
                if (result != RESULT.OK)
                {
                    Logger.ErrorFormat("X-axis Wait task failed - Result Code = {0}", result);
                    return result;
                }

                result = yAxisTask.Result;
                if (result != RESULT.OK)
                {
                    Logger.ErrorFormat("Y-axis Wait task failed - Result Code = {0}", result);
                    return result;
                }

                result = zAxisTask.Result;
                if (result != RESULT.OK)
                {
                    Logger.ErrorFormat("Z-axis Wait task failed - Result Code = {0}", result);
                    return result;
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Error during MultiAxisWait() - " + ex.Message);
                return RESULT.XYZ_SETTLING_WAIT_TO_HALT_FAILED;
            }

            return RESULT.OK;
        }
        /// <summary>
        /// Dereferences _xStage and _yStage, which exist only when X/Y are not simulated. Every
        /// caller in this class returns early under XY simulation before reaching it.
        /// </summary>
        public void SetStageMode(StageMode mode)
        {
            // SetOperationalBounds() must precede SetStageMotorParameters().
            SetOperationalBounds(mode);
            SetStageMotorParameters(mode);
        }

        /// <summary>
        /// Functional and Drawer differ only in X's negative limit; Y gets the same limits in both
        /// modes, and both modes forbid unreferenced moves. NotHomed widens each axis to a
        /// symmetric range and allows unreferenced moves. Any other value throws.
        /// </summary>
        public void SetOperationalBounds(StageMode mode)
        {
            if (mode == StageMode.Functional || mode == StageMode.Drawer)
            {
                if (mode == StageMode.Functional)
                {
                    Logger.Debug("SetOperationalBounds: Limit Mode = Functional");
                    _xStage.SetSWLimits(Settings.Default.XNegativeFunctionalSoftwareLimitUm, Settings.Default.XPositiveSoftwareLimitUm);
                }
                else if (mode == StageMode.Drawer)
                {
                    Logger.Debug("SetOperationalBounds: Limit Mode = Drawer");
                    _xStage.SetSWLimits(Settings.Default.XNegativeSoftwareLimitUm, Settings.Default.XPositiveSoftwareLimitUm);
                }

                _yStage.SetSWLimits(Settings.Default.YNegativeSoftwareLimitUm, Settings.Default.YPositiveSoftwareLimitUm);
                xAxis.AllowUnreferencedMoves = false;
                yAxis.AllowUnreferencedMoves = false;
            }
            else if (mode == StageMode.NotHomed)
            {
                Logger.Debug("SetOperationalBounds: Limit Mode = NotHomed");
                // Builds a range symmetric about zero from the larger limit magnitude. Example: X
                // limits of -90000 and 10000 give difX 90000, so X is bounded to -90000 through
                // 90000. The 1.00 factor leaves the value unchanged.
                double difX = 1.00 * Math.Max(Math.Abs(Settings.Default.XNegativeSoftwareLimitUm), Math.Abs(Settings.Default.XPositiveSoftwareLimitUm));
                double negX = -1.0 * difX;
                double posX = difX;
                _xStage.SetSWLimits(negX, posX);
                xAxis.AllowUnreferencedMoves = true;
                double difY = 1.00 * Math.Max(Math.Abs(Settings.Default.YNegativeSoftwareLimitUm), Math.Abs(Settings.Default.YPositiveSoftwareLimitUm));
                double negY = -1.0 * difY;
                double posY = difY;
                _yStage.SetSWLimits(negY, posY);
                yAxis.AllowUnreferencedMoves = true;
            }
            else
            {
                // Reachable only through a StageMode cast from an integer outside the three named
                // members, since the two aliases equal Drawer and Functional.
                throw (new Exception("LimitMode not defined"));
            }
        }

        /// <summary>
        /// Changes only the X velocity. Drawer and Functional each pick their own setting, and
        /// NotHomed matches no case, so the velocity stays as it was. Y velocity stays at the value
        /// set when _ySettings was built.
        /// </summary>
        public void SetStageMotorParameters(StageMode mode)
        {
            switch (mode)
            {
                case StageMode.Drawer:
                    _xStage.SetVelocityScanning(Settings.Default.XStageVelocityDrawer);
                    break;

                case StageMode.Functional:
                    _xStage.SetVelocityScanning(Settings.Default.XStageVelocityFunctional);
                    break;
            }
        }

        /// <summary>
        /// Returns a new Position built from the stored coordinates, so a caller that changes it
        /// does not alter _parkingPosition.
        /// </summary>
        public Position GetParkingPosition()
        {
            Position pos = new Position
            {
                X = _parkingPosition.X,
                Y = _parkingPosition.Y,
                Z = _parkingPosition.Z,
            };
            return pos;
        }

        /// <summary>
        /// Moves X and Z to park and waits on them, then moves Y alone, so Y reaches its park
        /// coordinate last. The park sensor decides the result. If it reads not parked, the result
        /// is DRAWER_NOT_PARKED whatever the Y wait returned. If it reads parked, the Y wait's
        /// result is returned. A failed sensor read throws out of this method.
        /// </summary>
        internal RESULT EngageParkingInterlock()
        {
            if (_simulateXY)
                return RESULT.OK;

            // check whether we are Homed
            if (IsHomed != true)
            {
                return RESULT.XYZ_NOT_HOMED;
            }

            // Y is NaN, so StartMoveTo leaves Y still during this first leg.
            Position pos = new Position
            {
                X = _parkingPosition.X,
                Y = double.NaN,
                Z = _parkingPosition.Z,
            };

            Logger.Info("Moving to X and Z parking position only.");

            // Mover to the X and Z parking position.
            RESULT result = StartMoveTo(pos);
            if (result != RESULT.OK)
            {
                return result;
            }

            result = WaitWithNoAxisSettlingDelays(true, false, true);
            if (result != RESULT.OK)
            {
                return result;
            }

            Position pos2 = new Position
            {
                X = double.NaN,
                Y = _parkingPosition.Y,
                Z = double.NaN,
            };

            Logger.Info("Moving to Y parking position only.");

            // Move ot the Y parking position.

            result = StartMoveTo(pos2);
            if (result != RESULT.OK)
            {
                return result;
            }

            result = WaitWithNoAxisSettlingDelays(false, true, false);

            // Check parking interlock status.
            Logger.Debug("Stage moves for parking are now complete.");
            Logger.Debug("Checking if drawer is indeed parked, as expected.");

            bool bDrawerParked = DrawerParked();

            Logger.Debug("Drawer Parked? " + (bDrawerParked ? "Parked - OK" : "Not Parked - ERROR"));

            if (!bDrawerParked)
            {
                return RESULT.DRAWER_NOT_PARKED;
            }

            return result;
        }

        /// <summary>
        /// Moves X, then Y, then Z, and waits on each move before the next starts. Drawer mode is
        /// set first, so X runs under the drawer limits and velocity. Functional mode is restored
        /// after Z starts but before Z's wait, so a failure in the X or Y steps returns with Drawer
        /// mode still applied.
        /// </summary>
        internal RESULT MoveToClampingPosition()
        {
            if (_simulateXY)
                return RESULT.OK;

            // check whether we are Homed
            if (IsHomed != true)
            {
                return RESULT.XYZ_NOT_HOMED;
            }

            // Make sure to set drawer mode to lock the drawer in place.
            SetStageMode(StageMode.Drawer);

            // Move to clamping location.
            Logger.Info("Moving stage to clamping position.");

            Logger.Info("Moving to X clamping position first.");
            RESULT result = xAxis.StartMoveTo(_clampingPosition.X);
            if (result != RESULT.OK)
            {
                return result;
            }

            result = xAxis.Mwait();
            if (result != RESULT.OK)
            {
                return result;
            }

            Logger.Info("Moving to Y clamping position next.");
            result = yAxis.StartMoveTo(_clampingPosition.Y);
            if (result != RESULT.OK)
            {
                return result;
            }

            result = yAxis.Mwait();
            if (result != RESULT.OK)
            {
                return result;
            }

            Logger.Info("Finally, move to Z clamping position.");
            result = zAxis.StartMoveTo(_clampingPosition.Z);
            if (result != RESULT.OK)
            {
                return result;
            }

            SetStageMode(StageMode.Functional);

            return zAxis.Mwait();
        }

        /// <summary>
        /// Blocking absolute move of X to the LoadJogXUm value cached during Init, after the
        /// simulation and homing checks.
        /// </summary>
        internal RESULT JogLoadX()
        {
            if (_simulateXY)
                return RESULT.OK;

            // check whether we are Homed
            if (IsHomed != true)
            {
                return RESULT.XYZ_NOT_HOMED;
            }

            Logger.Info("Jogging X axis.");

            return xAxis.MoveTo(_loadJogXUm);
        }

        /// <summary>
        /// Static. It replaces the shared SystemInterface with a new one from
        /// SystemInterfaceCreator before switching stage power, so afterwards every instance uses
        /// that interface, including one constructed with a mock. powered changes only when the
        /// board returns OK.
        /// </summary>
        internal static RESULT EnablePower(bool enable)
        {
            SystemInterface = new SystemInterfaceCreator().Create();
            RESULT result = SystemInterface.EnablePower(DEVICES.STAGE, enable);
            if (result == RESULT.OK)
            {
                powered = enable;
            }
            return result;
        }

        /// <summary>
        /// Reports the last power state set successfully, or the constructor's starting value; it
        /// does not query the board.
        /// </summary>
        internal static bool IsPowered()
        {
            return powered;
        }

        /// <summary>
        /// Builds both Copley settings objects from settings. Bit rate, home method and profile
        /// type are strings parsed into their enums; Enum.Parse throws on a string that matches no
        /// member, and Init turns that into STAGE_INIT_FAILED. X starts with its functional
        /// negative limit and functional velocity, which match StageMode.Functional.
        /// </summary>
        private void LoadXYMotorSettings()
        {
            _xSettings = new CopleyStepnet.CopleySettings
            {
                CanPort = Settings.Default.CanNetworkPort,
                CanNode = Settings.Default.XStageCanNode,
                CanBitRate = (CML_BIT_RATES)Enum.Parse(typeof(CML_BIT_RATES), Settings.Default.CanNetworkBitRate),

                HomeMethod = (CML_HOME_METHOD)Enum.Parse(typeof(CML_HOME_METHOD), Settings.Default.XStageHomeMethod),
                HomeAcceleration = Settings.Default.XStageHomeAcceleration,
                HomeVelocityFast = Settings.Default.XStageHomeVelocityFast,
                HomeVelocitySlow = Settings.Default.XStageHomeVelocitySlow,

                ProfileType = (CML_PROFILE_TYPE)Enum.Parse(typeof(CML_PROFILE_TYPE), Settings.Default.XStageProfileType),
                Velocity = Settings.Default.XStageVelocityFunctional,
                Acceleration = Settings.Default.XStageAcceleration,
                Deceleration = Settings.Default.XStageDeceleration,
                Jerk = Settings.Default.XStageJerk,
                Lead = Settings.Default.XStageLead,

                MoveTimeoutMs = Settings.Default.XStageMoveTimeoutMs,
                HomeTimeoutMs = Settings.Default.XStageHomeTimeoutMs,

                NegativeSoftwareLimitUm = Settings.Default.XNegativeFunctionalSoftwareLimitUm,
                PositiveSoftwareLimitUm = Settings.Default.XPositiveSoftwareLimitUm,

                PositionErrorWindow = Settings.Default.XStagePositionErrorWindow,
                PositionWarnWindow = Settings.Default.XStagePositionWarnWindow,
                SettlingTime = Settings.Default.XStageSettlingTime,
                SettlingWindow = Settings.Default.XStageSettlingWindow,

                CurrentLoopConfigurable = false
            };

            // Y mirrors X but takes its single YStageVelocity setting; no StageMode changes it
            // later.
            _ySettings = new CopleyStepnet.CopleySettings
            {
                CanPort = Settings.Default.CanNetworkPort,
                CanNode = Settings.Default.YStageCanNode,
                CanBitRate = (CML_BIT_RATES)Enum.Parse(typeof(CML_BIT_RATES), Settings.Default.CanNetworkBitRate),

                HomeMethod = (CML_HOME_METHOD)Enum.Parse(typeof(CML_HOME_METHOD), Settings.Default.YStageHomeMethod),
                HomeAcceleration = Settings.Default.YStageHomeAcceleration,
                HomeVelocityFast = Settings.Default.YStageHomeVelocityFast,
                HomeVelocitySlow = Settings.Default.YStageHomeVelocitySlow,

                ProfileType = (CML_PROFILE_TYPE)Enum.Parse(typeof(CML_PROFILE_TYPE), Settings.Default.YStageProfileType),
                Velocity = Settings.Default.YStageVelocity,
                Acceleration = Settings.Default.YStageAcceleration,
                Deceleration = Settings.Default.YStageDeceleration,
                Jerk = Settings.Default.YStageJerk,
                Lead = Settings.Default.YStageLead,

                MoveTimeoutMs = Settings.Default.YStageMoveTimeoutMs,
                HomeTimeoutMs = Settings.Default.YStageHomeTimeoutMs,

                NegativeSoftwareLimitUm = Settings.Default.YNegativeSoftwareLimitUm,
                PositiveSoftwareLimitUm = Settings.Default.YPositiveSoftwareLimitUm,

                PositionErrorWindow = Settings.Default.YStagePositionErrorWindow,
                PositionWarnWindow = Settings.Default.YStagePositionWarnWindow,
                SettlingTime = Settings.Default.YStageSettlingTime,
                SettlingWindow = Settings.Default.YStageSettlingWindow,


                CurrentLoopConfigurable = false,
            };
        }

        /// <summary>
        /// Copies the Z device, retry and timing settings into NPointStage.Settings; Init calls it
        /// only when Z is real.
        /// </summary>
        private void LoadZMotorSettings()
        {
            _zSettings = new NPointStage.Settings
            {
                DeviceSearchKey = Settings.Default.ZStageDeviceSearchKey,
                HomePositionUm = Settings.Default.ZStageHomePositionUm,
                MoveMaxRetries = Settings.Default.ZStageMoveMaxRetries,
                MoveRetryTimeoutMs = Settings.Default.ZStageMoveRetryTimeoutMs,
                MoveToleranceNm = Settings.Default.ZStageMoveToleranceNm,
                DeviceLatencyMs = Settings.Default.ZStageDeviceLatencyMs,
                DeviceBufferPurgeMs = Settings.Default.ZStageDeviceBufferPurgeMs,
                DeviceSpinUpMs = Settings.Default.ZStageDeviceSpinUpMs,
                ControlLoopMaxRetries = Settings.Default.ZStageControlLoopMaxRetries,
                ControlLoopRetryTimeoutMs = Settings.Default.ZStageControlLoopRetryTimeoutMs,
                ReadTimeoutMs = Settings.Default.ZStageReadTimeoutMs,
            };
        }

        /// <summary>
        /// Caches the clamping, open, parking and safe positions and the X jog target once per
        /// Init. Changes to those settings take effect only at the next Init. GetDrawerPosition, by
        /// contrast, reads its values from settings on each call.
        /// </summary>
        private void LoadStagePositionSettings()
        {
            _clampingPosition = new Position(Settings.Default.ClampingPositionXUm, Settings.Default.ClampingPositionYUm, Settings.Default.ClampingPositionZUm);
            _openPosition = new Position(Settings.Default.OpenPositionXUm, Settings.Default.OpenPositionYUm, Settings.Default.OpenPositionZUm);
            _parkingPosition = new Position(Settings.Default.ParkPositionXUm, Settings.Default.ParkPositionYUm, Settings.Default.ParkPositionZUm);
            _safePosition = new Position(Settings.Default.SafePositionXUm, Settings.Default.SafePositionYUm, Settings.Default.SafePositionZUm);

            _loadJogXUm = Settings.Default.LoadJogXUm;
        }

        /// <summary>
        /// Asks the board for driver info through a callback and busy-waits, sleeping 1 ms per
        /// pass, until the callback reports COMPLETE or one of the two error states. The response's
        /// error list is then checked for four codes in a fixed order: Ymc overcurrent, NPoint
        /// overcurrent, Ymc overtemperature, Hmx overtemperature. The first match cuts stage power
        /// and returns its code. A failed request throws and, like any exception here, maps to
        /// XYZ_MOTION_STATUS_3F_ERROR.
        /// </summary>
        private RESULT XyzTableOperationalCheck()
        {
            try
            {
                bool completedSuccessfully = false;
                bool completedFailed = false;
                List<int> errors = new List<int>();

                SystemInterface.GetSystemInterfaceBoardDriverInfo(delegate(SystemInterfaceBoardDriverInfoResponse response)
                {
                    switch (response.CurrentState)
                    {
                        // Success State
                        case AsyncResponse.State.COMPLETE:
                            completedSuccessfully = true;
                            break;

                        case AsyncResponse.State.TIMEOUT_ERROR:
                        case AsyncResponse.State.SYSTEM_INTERFACE_BOARD_ERROR:
                            completedFailed = true;
                            break;

                        case AsyncResponse.State.NOT_STARTED:
                            break;

                        case AsyncResponse.State.RUNNING:
                            break;
                    }

                    // Errors are taken on every callback, so the list checked is the one from the
                    // last callback before the loop saw a final state.
                    errors = response.Errors;
                });

                // NOT_STARTED and RUNNING leave both flags false, so this loop keeps going until a
                // final state arrives.
                while (!completedSuccessfully && !completedFailed)
                {
                    // This is a common implementation, but it is not preferred.
                    Thread.Sleep(1);
                }

                if (completedSuccessfully)
                {
                    RESULT yMovementStatusResult = HandleYmcOvercurrentError(errors);
                    if (yMovementStatusResult != RESULT.OK)
                    {
                        return yMovementStatusResult;
                    }

                    RESULT zMovementStatusResult = HandleNPointOvercurrentError(errors);
                    if (zMovementStatusResult != RESULT.OK)
                    {
                        return zMovementStatusResult;
                    }

                    RESULT yTempStatusResult = HandleYmcOvertemperatureError(errors);
                    if (yTempStatusResult != RESULT.OK)
                    {
                        return yTempStatusResult;
                    }

                    RESULT xTempStatusResult = HandleHmxOvertemperatureError(errors);
                    if (xTempStatusResult != RESULT.OK)
                    {
                        return xTempStatusResult;
                    }
                }
                else
                {
                    throw new Exception("Unsuccessful Firmware Version retrieval while attempting to check for XYZ Table Errors.");
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex.Message);
                return RESULT.XYZ_MOTION_STATUS_3F_ERROR;
            }

            return RESULT.OK;
        }

        /// <summary>
        /// Each of the four handlers works the same way. A null list or a missing code gives OK. A
        /// present code is logged, stage power is switched off, and the handler's code is returned
        /// whether or not the power-off succeeded.
        /// </summary>
        private RESULT HandleYmcOvercurrentError(List<int> sibErrors)
        {
            if (sibErrors != null && sibErrors.Contains((int)SystemInterfaceErrors.ErrorCode.YmcOverCurrent))
            {
                Logger.Error(SystemInterfaceErrors.ErrorCode.YmcOverCurrent);

                RESULT powerResult = EnablePower(false);

                if (powerResult != RESULT.OK)
                {
                    return RESULT.SYSTEM_INTERFACE_BOARD_UNKNOWN_ERROR;
                }
                return RESULT.SYSTEM_INTERFACE_BOARD_UNKNOWN_ERROR;
            }

            return RESULT.OK;
        }

        /// <summary>
        /// Maps the Y motion overtemperature code to STAGE_OVERTEMPERATURE_ERROR after the
        /// power-off attempt.
        /// </summary>
        private RESULT HandleYmcOvertemperatureError(List<int> sibErrors)
        {
            if (sibErrors != null && sibErrors.Contains((int)SystemInterfaceErrors.ErrorCode.YMotionOvertemp))
            {
                Logger.Error(SystemInterfaceErrors.ErrorCode.YMotionOvertemp);

                RESULT powerResult = EnablePower(false);

                if (powerResult != RESULT.OK)
                {
                    return RESULT.STAGE_OVERTEMPERATURE_ERROR;
                }
                return RESULT.STAGE_OVERTEMPERATURE_ERROR;
            }

            return RESULT.OK;
        }

        /// <summary>
        /// NPoint overcurrent is reported as SYSTEM_INTERFACE_BOARD_UNKNOWN_ERROR, the same code as
        /// Ymc overcurrent, so the RESULT alone does not tell the two apart.
        /// </summary>
        private RESULT HandleNPointOvercurrentError(List<int> sibErrors)
        {
            if (sibErrors != null && sibErrors.Contains((int)SystemInterfaceErrors.ErrorCode.NPointOverCurrent))
            {
                Logger.Error(SystemInterfaceErrors.ErrorCode.NPointOverCurrent);

                RESULT powerResult = EnablePower(false);

                if (powerResult != RESULT.OK)
                {
                    return RESULT.SYSTEM_INTERFACE_BOARD_UNKNOWN_ERROR;
                }
                return RESULT.SYSTEM_INTERFACE_BOARD_UNKNOWN_ERROR;
            }

            return RESULT.OK;
        }

        /// <summary>
        /// Hmx overtemperature shares STAGE_OVERTEMPERATURE_ERROR with the Y motion case. It is
        /// checked last, so it is reported only when none of the other three codes is present.
        /// </summary>
        private RESULT HandleHmxOvertemperatureError(List<int> sibErrors)
        {
            if (sibErrors != null && sibErrors.Contains((int)SystemInterfaceErrors.ErrorCode.HmxOvertemp))
            {
                Logger.Error(SystemInterfaceErrors.ErrorCode.HmxOvertemp);

                RESULT powerResult = EnablePower(false);

                if (powerResult != RESULT.OK)
                {
                    return RESULT.STAGE_OVERTEMPERATURE_ERROR;
                }
                return RESULT.STAGE_OVERTEMPERATURE_ERROR;
            }
            return RESULT.OK;
        }

    /// <summary>
    /// Set false at the start of Home and true only when every non-simulated axis has homed. The
    /// motion methods refuse to run while it is false.
    /// </summary>
    private bool IsHomed { get; set; }


		/// <summary>
		/// Creates the shared interface on first use if nothing has set it yet. Under simulation,
		/// the constructor has already set a mock, and that mock is used.
		/// </summary>
		public RESULT EnableAxisMotorController(COPLEY_DEVICE device, bool enable)
		{
		    if (SystemInterface == null)
                SystemInterface = new SystemInterfaceCreator().Create();
            return SystemInterface.EnableCopleyController(device, enable);
		}

        /// <summary>
        /// Requests the Y_MOTION module temperature and busy-waits on the callback, as
        /// XyzTableOperationalCheck does. On COMPLETE, the value is kept only when the response
        /// marks it valid; otherwise the output stays 0 and the result is still OK. A failed
        /// request gives STAGE_ERROR with output 0.
        /// </summary>
        public RESULT GetYMotionTemperature(out double temperatureInCelsius)
        {
            if (SystemInterface == null)
                SystemInterface = new SystemInterfaceCreator().Create();
            // Initialize the output value
            RESULT result = RESULT.OK;
            temperatureInCelsius = 0;
            bool validTemperature = false;
            double dummyTemperature = 0;
            try
            {
                bool completedSuccessfully = false;
                bool completedFailed = false;
                List<int> errors = new List<int>();

                SystemInterface.GetModuleTemperature(delegate(ModuleTemperatureResponse response)
                {
                    switch (response.CurrentState)
                    {
                        // Success State
                        case AsyncResponse.State.COMPLETE:
                            completedSuccessfully = true;
                            response.GetTemperature(SYSTEM_MODULE.Y_MOTION, out validTemperature, out dummyTemperature);
                            break;

                        case AsyncResponse.State.TIMEOUT_ERROR:
                        case AsyncResponse.State.SYSTEM_INTERFACE_BOARD_ERROR:
                            completedFailed = true;
                            break;

                        case AsyncResponse.State.NOT_STARTED:
                            break;

                        case AsyncResponse.State.RUNNING:
                            break;
                    }

                    errors = response.Errors;

                },SYSTEM_MODULE.Y_MOTION);

                while (!completedSuccessfully && !completedFailed)
                {
                    // This is a common implementation, but it is not preferred.
                    Thread.Sleep(1);
                }

                if (completedFailed)
                {
                    throw (new Exception("Unsuccessful Y Motion Temperature Status retrieval"));
                }

                if (validTemperature)
                {
                    temperatureInCelsius = dummyTemperature;
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex.Message);

                result = RESULT.STAGE_ERROR;
            }

            return result;
        }

        /// <summary>
        /// Homes X with its full and second-leg nominal distances from settings. It returns the
        /// failed-all code when X has no real stage, and OK under simulation.
        /// </summary>
        public RESULT HomeX()
        {
            if (_simulateXY)
                return RESULT.OK;

            if (_xStage != null)
            {
                Double nominalDistFullUM = Settings.Default.XStageHomeNominalDistanceFullUm;
                Double nominalDist2ndLegUM = Settings.Default.XStageHomeNominalDistance2ndLegUM;
                return Home(_xStage, nominalDistFullUM, nominalDist2ndLegUM);
            }

            return RESULT.XYZ_HOME_ERROR_FAILED_TO_HOME_ALL_AXIS;
        }

        /// <summary>
        /// Same as HomeX, using the Y stage and the Y distance settings.
        /// </summary>
        public RESULT HomeY()
        {
            if (_simulateXY)
                return RESULT.OK;

            if (_yStage != null)
            {
                Double nominalDistFullUM = Settings.Default.YStageHomeNominalDistanceFullUm;
                Double nominalDist2ndLegUM = Settings.Default.YStageHomeNominalDistance2ndLegUM;
                return Home(_yStage, nominalDistFullUM, nominalDist2ndLegUM);
            }

            return RESULT.XYZ_HOME_ERROR_FAILED_TO_HOME_ALL_AXIS;
        }

        #region Home Helper Functions

        /// <summary>
        /// Runs the first leg toward the positive limit, allowing 15% more travel than the nominal
        /// full distance; for example, a nominal 200000 um allows 230000 um. A failed attempt still
        /// counts as success when the motor reports it reached the limit; otherwise the motor
        /// status is logged and false is returned. An exception is logged at debug level and
        /// treated as a failed attempt, using whatever foundLimit the call left.
        /// </summary>
        private bool HomeFindFirstLeg(CopleyStepnet motor, Double nominalDistFullUM)
        {
            // Allow for a large maximal distance to travel.
            double adjustmentScalingFactor = 1.15;
            double adjustedNominalDistanceUM = nominalDistFullUM * adjustmentScalingFactor;

            bool foundLimit = false;
            bool successAttempt = false;
            try
            {
                const double overshootLimitsAmountDeg = 1.20;
                successAttempt = motor.HomeTowardLimit(CopleyStepnet.LimitType.POSITIVE_LIMIT, ref foundLimit, adjustedNominalDistanceUM, overshootLimitsAmountDeg);
            }
            catch (Exception ex)
            {
                Logger.Debug("Home special first leg error: " + ex.Message);
            }

            if (successAttempt == false)
            {
                if (foundLimit)
                {
                    Logger.Debug("Motor at limit, acceptable error on first leg.");
                    successAttempt = true;
                }
                else
                {
                    Logger.Error("Motor not at limit, unacceptable error on first leg.");
                    motor.LogMotorStatus();
                }
            }

            return successAttempt;
        }

        /// <summary>
        /// Rejects distances that are zero or negative, then runs the positive first leg. If the
        /// motor is not strictly homed after that leg, a negative second leg follows and must leave
        /// it strictly homed; otherwise an exception is raised and mapped to the failed-all code. A
        /// failed first leg returns XYZ_HOME_ERROR instead.
        /// </summary>
        private RESULT Home(CopleyStepnet motor, Double nominalDistFullUM, Double nominalDist2ndLegUM)
        {
            if (nominalDistFullUM <= 0 || nominalDist2ndLegUM <= 0)
            {
                Logger.Error("Nominal homing distance(s) cannot be less than zero.");
                return RESULT.XYZ_HOME_ERROR_FAILED_TO_HOME_ALL_AXIS;
            }

            try
            {
                Logger.Debug("Home segment 1: Home Positive");
                if (!HomeFindFirstLeg(motor, nominalDistFullUM))
                {
                    return RESULT.XYZ_HOME_ERROR;
                }

                // If the first leg alone leaves the motor strictly homed, the negative leg is
                // skipped.
                if (!motor.IsStrictHomed(true))
                {
                    const double adjustmentScalingFactor = 1.30;

                    double overshootLimitsAmountDeg = 1.5;

                    // Example: 1.5 / 1.30 gives an overshoot of about 1.154, while the distance
                    // below grows by the same factor, so a second-leg nominal of 20000 um becomes
                    // 26000 um.
                    overshootLimitsAmountDeg /= adjustmentScalingFactor;

                    Logger.Debug("Home segment 2: Home Negative");

                    bool foundLimits = false;

                    double nominalDistanceUMLeg2 = nominalDist2ndLegUM;

                    bool flippedAxis = motor.FlipAxis;

                    nominalDistanceUMLeg2 *= adjustmentScalingFactor;

                    bool success = motor.HomeTowardLimit(CopleyStepnet.LimitType.NEGATIVE_LIMIT, ref foundLimits, nominalDistanceUMLeg2, overshootLimitsAmountDeg);

                    if (!success)
                    {
                        return RESULT.XYZ_HOME_ERROR_FAILED_TO_HOME_ALL_AXIS;
                    }

                    if (!motor.IsStrictHomed(true))
                    {
                        throw (new Exception("Motor not referenced."));
                    }
                }

                return RESULT.OK;
            }
            catch (Exception ex)
            {
                Logger.Error(ex.Message);
                Logger.Error(ex.ToString());

                motor.LogMotorStatus();
                return RESULT.XYZ_HOME_ERROR_FAILED_TO_HOME_ALL_AXIS;
            }
        }

        /// <summary>
        /// Delegates Z homing to the NPointStage. Simulated Z returns OK, and a missing Z stage
        /// returns the failed-all code.
        /// </summary>
        public RESULT HomeZ()
        {
            if (_simulateZ)
                return RESULT.OK;

            if (_zStage != null)
            {
                return _zStage.Home();
            }

            return RESULT.XYZ_HOME_ERROR_FAILED_TO_HOME_ALL_AXIS;
        }

        #endregion

        /// <summary>
        /// Start-up recovery: sets NotHomed mode, reads the park, door, clamp-position and clamp
        /// sensors, and picks a path. Parked with the clamp open runs the drawer operate path,
        /// first retracting through the open-drawer path when the drawer is not at the clamp. Not
        /// parked with the door closed closes the clamp where needed and homes. A closed clamp
        /// while parked, an open clamp away from the clamp position, or an open door gives an
        /// error. Sensor failures throw and become STAGE_INITIALIZATION_FAILED, and the finally
        /// block restores Functional mode.
        /// </summary>
        public RESULT InitializeStage()
        {
            if (_simulateXY)
            {
                return RESULT.OK;
            }

            RESULT result;

            try
            {
                // NotHomed is applied before any recovery move, so the relative X and Y moves
                // below run with the symmetric limits and with unreferenced moves allowed.
                SetStageMode(StageMode.NotHomed);

                Logger.Debug("InitializeStage: Step 1");

                if (DrawerParked())
                {
                    Logger.Debug("InitializeStage: Step 2");

                    if (DrawerInClampPosition())
                    {
                        Logger.Debug("InitializeStage: Step 18");
                        if (ClampOpen())
                        {
                            Logger.Debug("InitializeStage: Step 19");
                            result = ProcessDrawerOperateState();
                        }
                        else
                        {
                            Logger.Debug("InitializeStage: Step 25");
                            Logger.Error("Error: Clamp is closed. Unsafe state! (25)");
                            result = RESULT.CLAMP_CLOSE_FAILED;
                        }
                    }
                    else
                    {
                        Logger.Debug("InitializeStage: Step 4");

                        if (ClampOpen())
                        {
                            Logger.Debug("InitializeStage: Step 7");
                            // ProcessDrawerOpenState returns nothing. Its failures arrive as
                            // exceptions and are caught by this method's handler.
                            ProcessDrawerOpenState();

                            Logger.Debug("InitializeStage: Step 19");
                            result = ProcessDrawerOperateState();
                        }
                        else
                        {
                            Logger.Debug("InitializeStage: Step 3");
                            Logger.Error("Error: Clamp is closed. Unsafe state! (3)");
                            result = RESULT.CLAMP_CLOSE_FAILED;
                        }
                    }
                }
                else
                {
                    Logger.Debug("InitializeStage: Step 5");
                    if (DoorClosed())
                    {
                        Logger.Debug("InitializeStage: Step 10");

                        if (DrawerInClampPosition())
                        {
                            Logger.Debug("InitializeStage: Step 15");

                            // When the clamp already reads closed here, no clamp command is sent
                            // and homing follows directly.
                            if (ClampOpen())
                            {
                                // A failed clamp close returns here; the finally block still
                                // restores Functional mode.
                                result = ProcessUnclampedState();
                                if (result != RESULT.OK)
                                {
                                    return result;
                                }
                            }

                            Logger.Debug("InitializeStage: Step 23");
                            result = ProcessHome24();
                        }
                        else
                        {
                            Logger.Debug("InitializeStage: Step 16");

                            // Away from the clamp position, the clamp must already read closed
                            // before homing is allowed.
                            if (ClampOpen() == false)
                            {
                                result = ProcessHome24();
                            }
                            else
                            {
                                Logger.Debug("InitializeStage: Step 17");
                                Logger.Error("Error: Clamp is open. Unsafe state! (17)");
                                result = RESULT.CLAMP_CLOSE_FAILED;
                            }
                        }
                    }
                    else
                    {
                        Logger.Debug("InitializeStage: Step 6");
                        Logger.Error("Error: Door is open. Unsafe state! (6)");
                        result = RESULT.STAGE_DOOR_OPEN;
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex.Message);
                result = RESULT.STAGE_INITIALIZATION_FAILED;
            }
            finally
            {
                // We are done with the initialization, set the status back to functional.
                SetStageMode(StageMode.Functional);
            }

            return result;
        }

        /// <summary>
        /// Switches to Functional mode before homing, so the axes home under the functional limits
        /// and X velocity. It also sets up the card jam sensor before Home runs.
        /// </summary>
        private RESULT ProcessHome24()
        {
            // switch the mode to referencing mode
            SetStageMode(StageMode.Functional);

            // setup the cardjam
            _sensors.SetupCardJamSensor();

            Logger.Debug("InitializeStage: Step 24");
            RESULT result = Home();
            if (result == RESULT.OK)
            {
                Logger.Debug("InitializeStage: Step 26");
            }

            return result;
        }

        /// <summary>
        /// Sends _clamp.Move(true) and then requires ClampOpen to read false. A failed command
        /// returns its own code, and a clamp still reading open returns CLAMP_CLOSE_FAILED.
        /// </summary>
        private RESULT ProcessUnclampedState()
        {
            Logger.Debug("InitializeStage: Step 21");

            Logger.Debug("InitializeStage: Step 22");
            RESULT result = _clamp.Move(true);

            if (result != RESULT.OK)
            {
                Logger.Error(ClampCloseFailureMessage);
                return result;
            }
            if (ClampOpen())
            {
                Logger.Error(ClampUnexpectedOpenFailureMessage);
                return RESULT.CLAMP_CLOSE_FAILED;
            }
            return RESULT.OK;
        }

        /// <summary>
        /// Moves Y 20000 um in the negative direction from where it is, then requires the park
        /// sensor to read not parked; for example, Y at 5000 moves to -15000. The clamp command and
        /// homing then follow. Any exception, including a still-parked reading, is rethrown
        /// wrapped, so InitializeStage reports STAGE_INITIALIZATION_FAILED.
        /// </summary>
        private RESULT ProcessDrawerOperateState()
        {
            RESULT result;
            try
            {
                Logger.Debug("InitializeStage: Step 20");

                double xPosBeforeParkCleared;
                result = yAxis.WhereNow(out xPosBeforeParkCleared);
                if (result != RESULT.OK)
                {
                    return result;
                }

                result = yAxis.MoveTo(xPosBeforeParkCleared - 20000);
                if (result != RESULT.OK)
                {
                    return result;
                }

                if (DrawerParked())
                {
                    Logger.Error(DrawerFailedToClearParkClampFailureMessage);
                    throw (new Exception(DrawerFailedToClearParkClampFailureMessage));
                }

                Logger.Info("Park clamp mechanism cleared.");
                Logger.Info("Process Drawer Operate State complete.");

                result = ProcessUnclampedState();

                if (result != RESULT.OK)
                {
                    return result;
                }

                Logger.Debug("InitializeStage: Step 23");
                result = ProcessHome24();

                if (result != RESULT.OK)
                {
                    return result;
                }
            }
            catch (Exception ex)
            {
                throw (new Exception("Failed to process Drawer Operate State.", ex));
            }

            return result;
        }

        /// <summary>
        /// Retracts an open drawer before the operate path runs. On the first pass, it steps X by
        /// +500 um until the drawer-at-clamp sensor trips, then adds DrawerMagnetToParkOffset. If
        /// the door then reads closed, it is done. If not, it caches the current X, steps X by -500
        /// um until a move fails, and repeats the loop; on this second pass X returns straight to
        /// the cached position. A door still open on the second pass throws. Any failure is
        /// rethrown wrapped.
        /// </summary>
        private void ProcessDrawerOpenState()
        {
            bool firstCycle = true;
            double xPosCachedForThisEntry = 0.0;
            try
            {
                while (true)
                {
                    double xPos;
                    bool bClampAligned = DrawerInClampPosition();
                    RESULT result;

                    if (firstCycle)
                    {
                        Logger.Debug("InitializeStage: Step 8");
                        // Has no step limit. It ends when the sensor trips, or when a move or
                        // position read fails, which throws. Example: starting at 3000, X visits
                        // 3500, 4000 and so on.
                        while (bClampAligned == false)
                        {
                            result = xAxis.WhereNow(out xPos);
                            if (result != RESULT.OK)
                            {
                                Logger.Error(XPositionCheckFailureMessage);
                                throw (new Exception(FailedToRetractDrawerMessage));
                            }

                            result = xAxis.MoveTo(xPos + 500);
                            if (result != RESULT.OK)
                            {
                                Logger.Error(FailedToRetractDrawerMessage);
                                throw (new Exception(FailedToRetractDrawerMessage));
                            }
                            if (DrawerInClampPosition())
                            {
                                bClampAligned = true;
                            }
                        }

                        Logger.Debug("InitializeStage: Step 27");
                        result = xAxis.WhereNow(out xPos);
                        if (result != RESULT.OK)
                        {
                            Logger.Error(XPositionCheckFailureMessage);
                            throw (new Exception(XPositionCheckFailureMessage));
                        }

                        // DrawerMagnetToParkOffset is added to the X where the clamp sensor first
                        // tripped.
                        result = xAxis.MoveTo(xPos + Settings.Default.DrawerMagnetToParkOffset);
                        if (result != RESULT.OK)
                        {
                            Logger.Error(XMoveFailureMessage);
                            throw (new Exception(XMoveFailureMessage));
                        }
                    }
                    else
                    {
                        Logger.Debug("Moving back to stored X position (xPosAfterParkOffsetApplied).");

                        result = xAxis.MoveTo(xPosCachedForThisEntry);
                        if (result != RESULT.OK)
                        {
                            throw (new Exception(XMoveFailureMessage));
                        }
                    }

                    Logger.Debug("InitializeStage: Step 14");

                    if (DoorClosed())
                    {
                        Logger.Info("Door is now closed properly.");
                        Logger.Info("Process Drawer Open State complete.");
                        break;
                    }
                    else
                    {
                        Logger.Debug("InitializeStage: Step 13");
                        Logger.Info("Door is unlocked.");
                        Logger.Info("Attempting to jog the door to allow it to close/lock fully.");

                        // Read from _xStage directly rather than through xAxis; this is the X the
                        // second pass returns to.
                        result = _xStage.WhereNow(out xPosCachedForThisEntry);

                        if (result != RESULT.OK)
                        {
                            Logger.Error(XPositionCheckFailureMessage);
                            throw (new Exception(XPositionCheckFailureMessage));
                        }

                        Logger.Debug("Stored xPosAfterParkOffsetApplied= " + xPosCachedForThisEntry);
                        Logger.Debug("InitializeStage: Step 11");

                        if (firstCycle)
                        {
                            firstCycle = false;

                            Logger.Debug("InitializeStage: Step 9");

                            // Apart from a position-read exception, a failed MoveTo is the only
                            // exit from this loop. The failure is logged below, and the outer loop
                            // then tries the cached position.
                            while (true)
                            {
                                result = xAxis.WhereNow(out xPos);
                                if (result != RESULT.OK)
                                {
                                    Logger.Error(XPositionCheckFailureMessage);
                                    throw (new Exception(XPositionCheckFailureMessage));
                                }

                                result = xAxis.MoveTo(xPos - 500);
                                if (result != RESULT.OK)
                                {
                                    break;
                                }
                            }

                            Logger.Error("Can no longer moved successfully towards -limit.");
                        }
                        else
                        {
                            Logger.Debug("InitializeStage: Step 12");
                            Logger.Error("Error: Unsafe state!");
                            throw (new Exception("Error: Unsafe state!"));
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                throw (new Exception("Failed to process Drawer Open State.", ex));
            }
        }

        /// <summary>
        /// These four sensor helpers turn a failed read into an exception instead of a RESULT, so a
        /// caller that does not catch it passes the failure upward.
        /// </summary>
        private bool DoorClosed()
        {
            bool bDoorClosed;
            RESULT result = _sensors.IsStageDoorClosed(out bDoorClosed);
            if (result != RESULT.OK)
            {
                throw (new Exception("Error: DoorClosed status check failure!"));
            }
            return bDoorClosed;
        }

        private bool DrawerParked()
        {
            bool bNestParked;
            RESULT result = _sensors.IsNestInParkPosition(out bNestParked);
            if (result != RESULT.OK)
            {
                throw (new Exception("Error: DrawerParked status check failure!"));
            }
            return bNestParked;
        }

        private bool DrawerInClampPosition()
        {
            bool bInClamp;
            RESULT result = _sensors.IsDrawerToClamp(out bInClamp);
            if (result != RESULT.OK)
            {
                throw (new Exception("Error: DrawerInClampPosition status check failure!"));
            }
            return bInClamp;
        }

        /// <summary>
        /// A clamp status of 1 means closed; every other value, including 0, is treated as open.
        /// </summary>
        private bool ClampOpen()
        {
            int val;
            RESULT result = _clamp.Status(out val);
            if (result != RESULT.OK)
            {
                throw (new Exception("Error: Clamp status check failure!"));
            }

            return (val == 1 ? false : true);
        }

        /// <summary>
        /// Ready to load means parked, door open, clamp open and the drawer away from the clamp
        /// position; simulated X/Y always reports ready. All four sensors are read before any is
        /// judged, and a failed read throws.
        /// </summary>
        public bool ReadyToLoad()
        {
            if (_simulateXY)
            {
                return true;
            }

            bool bDrawerParked = DrawerParked();
            bool bDoorClosed = DoorClosed();
            bool bClampOpen = ClampOpen();
            bool bDrawerClamped = DrawerInClampPosition();

            Logger.Debug("Checking 'Ready to Load' criteria.");
            Logger.Debug("Drawer Parked? " + (bDrawerParked ? "Parked - OK" : "Not Parked - ERROR"));
            Logger.Debug("Door Closed? " + (bDoorClosed ? "Closed - ERROR" : "Open - OK"));
            Logger.Debug("Clamp Open? " + (bClampOpen ? "Open - OK" : "Closed - ERROR"));
            Logger.Debug("Drawer in Clamping Position? " + (bDrawerClamped ? "In Clamp Position - ERROR" : "NOT in Clamp Position - OK"));

            return (bDrawerParked && !bDoorClosed && bClampOpen && !bDrawerClamped);
        }

        /// <summary>
        /// Ready to unload needs the drawer not parked, the door closed and the drawer at the clamp
        /// position; the clamp state is not checked.
        /// </summary>
        public bool ReadyToUnload()
        {
            if (_simulateXY)
            {
                return true;
            }

            bool bDrawerParked = DrawerParked();
            bool bDoorClosed = DoorClosed();
            bool bDrawerClamped = DrawerInClampPosition();

            Logger.Debug("Checking 'Ready to Unload' criteria.");
            Logger.Debug("Drawer Parked? " + (bDrawerParked ? "Parked - ERROR" : "Not Parked - OK"));
            Logger.Debug("Door Closed? " + (bDoorClosed ? "Closed - OK" : "Open - ERROR"));
            Logger.Debug("Drawer in Clamping Position? " + (bDrawerClamped ? "In Clamp Position - OK" : "NOT in Clamp Position - ERROR"));

            if (bDrawerParked == true || bDoorClosed == false || bDrawerClamped == false)
            {
                // Failed
                return false;
            }

            // Passed.
            return true;
        }

        /// <summary>
        /// Clears IsHomed, then homes Y before X, skipping any axis whose stage already reports
        /// homed, then homes Z the same way. Any failure returns at once with IsHomed still false;
        /// only a full pass sets it true. With X/Y simulated, only Z is considered.
        /// </summary>
        private RESULT Home()
        {
            Logger.Info("Homing XYZ.");
            IsHomed = false;

            RESULT result;

            if (!_simulateXY)
            {
                if (!_yStage.IsHomed)
                {
                    Logger.Info("Homing Y.");
                    result = HomeY();
                    if (result != RESULT.OK)
                    {
                        return result;
                    }
                }
                else
                {
                    Logger.Info("Y-axis is already HOMED.");
                }

                if (!_xStage.IsHomed)
                {
                    Logger.Info("Homing X.");
                    result = HomeX();
                    if (result != RESULT.OK)
                    {
                        return result;
                    }
                }
                else
                {
                    Logger.Info("X-axis is already HOMED.");
                }
            }

            if (!_simulateZ && !_zStage.IsHomed)
            {
                Logger.Info("Homing Z.");
                result = _zStage.Home();
                if (result != RESULT.OK)
                {
                    return result;
                }
            }

            IsHomed = true;
            return RESULT.OK;
        }

        /// <summary>
        /// Static, so the power state and board interface are shared by all instances. The
        /// constructor, EnablePower and the lazy creators all write SystemInterface.
        /// </summary>
        static private bool powered = false;
        static private ISystemInterface SystemInterface;

        private static readonly log4net.ILog Logger = log4net.LogManager.GetLogger(typeof(XYZTable));


        /// <summary>
        /// Polling intervals for the drawer watch loop: the normal rate, and the faster rate used
        /// while JamLogic reports Possible.
        /// </summary>
        private readonly int CardJamCheckDelayMS = 250;
        private readonly int CardJamCheckDelayFastMS = 25;
        private readonly int TimeoutDrawerMS = 180000; // 3 minutes

        /// <summary>
        /// Bound on the number of concurrent tasks _taskScheduler runs.
        /// </summary>
        private const int MaxDegreeOfParallelism = 10;

        private const string FailedToRetractDrawerMessage = "Failed to retract drawer from the open position.";
        private const string XPositionCheckFailureMessage = "Unable to determine current X position.";
        private const string XMoveFailureMessage = "X Axis move failure.";
        private const string ClampCloseFailureMessage = "Clamp close failure.";
        private const string ClampUnexpectedOpenFailureMessage = "Clamp is open after it was commanded to be closed.";
        private const string DrawerFailedToClearParkClampFailureMessage = "Failed to clear the park clamp.";

        private readonly SensorManager _sensors;
        private readonly Clamp _clamp;

        /// <summary>
        /// Public axes are null until Init runs; each wraps either a real stage or a
        /// SimulatedStage.
        /// </summary>
        public Axis xAxis;
        public Axis yAxis;
        public Axis zAxis;

        public Position cartridgeAccessLoc;

        /// <summary>
        /// Gates LogDebug output and the position read-back that MultiAxisWait logs.
        /// </summary>
        private bool _logLowLevelIO;

        /// <summary>
        /// Real stage objects, created only when the matching axis is not simulated. They stay null
        /// otherwise and are what Dispose releases.
        /// </summary>
        private CopleyStepnet _xStage;
        private CopleyStepnet _yStage;
        private NPointStage _zStage;

        private CopleyStepnet.CopleySettings _xSettings;
        private CopleyStepnet.CopleySettings _ySettings;
        private NPointStage.Settings _zSettings;

        /// <summary>
        /// Filled by LoadStagePositionSettings during Init.
        /// </summary>
        private Position _clampingPosition;
        private Position _parkingPosition;
        private Position _openPosition;
        private Position _safePosition;

        private double _loadJogXUm;
        
        /// <summary>
        /// Fixed at construction; the motion and homing methods check them before touching any
        /// stage.
        /// </summary>
        private readonly bool _simulateXY;
        private readonly bool _simulateZ;
        private readonly LimitedConcurrencyLevelTaskScheduler _taskScheduler;
    }
}
