/*
 * Coordinates one scanning instrument from configuration through scanning. It loads settings,
 * connects a real or simulated scanner and system controller, starts the hardware, scans each
 * waiting cartridge slot in turn, and moves the stage safely between positions. Setup must succeed
 * before Initialize, and Initialize before Scan; m_FunctionalState records how far that has got.
 * Failed moves, startups and light engine tests go through Recover, which asks ErrorRecoveryHelper
 * for a work type and then retries, recovers motors or LEDs, or restarts hardware or software.
 * Messages go to a dated system log, the cartridge logger or the startup task, and progress and
 * alerts are posted through the scan task with time remaining from NanoScanTimeLogic.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;

using TalviTo.DigitalAnalyzer.IC2;
using TalviTo.DigitalAnalyzer.SC2.Constants;

using TalviTo.AnalyzerLib;
using static TalviTo.AnalyzerLib.LightEngine;

using TalviTo.IO;
using IONDA=TalviTo.IO.ConfigNDA;

using TalviTo.Gen3.Core;
using TalviTo.Gen3.CC;

using TalviTo.nCounter.Pipeline;

using nCounterHW.Shared.Types;


namespace TalviTo.DigitalAnalyzer.SC2
{
    /// <summary>
    /// Owns the scanner, the controllers, the loggers and the cartridge slot array; other
    /// controllers reach them through the internal properties.
    /// </summary>
    public class MainController
    {
        /// <summary>
        /// The declaration order matters: IsSetup compares with &gt;=, so a controller in
        /// Initialized also counts as set up.
        /// </summary>
        public enum FunctionalState { New, Setup, Initialized }

        NanoScanTask m_ScanTask;
        NanoStartupTask m_StartupTask;
        NanoScanTimeLogic m_TimeLogic;
        FunctionalState m_FunctionalState;

        /// <summary>
        /// Slots are indexed 0 to 5, while stage positions in alerts are one higher; PostScanAlert
        /// subtracts 1 to map back.
        /// </summary>
        CartridgeModel[] m_Cartridges;
        /// <summary>
        /// Slot currently being scanned. GetNextWaitingCartridge advances it, and status posts and
        /// the client failure message read it.
        /// </summary>
        int m_CurrentCartridgeIndex;
        CartridgeLogger m_CartridgeLogger;

        NanoScanner m_Scanner;
        ErrorRecoveryHelper m_ErrorRecovery;
        LightEngineTestHelper m_LightEngineTest;

        ImageController m_ImageController;
        FocusController m_FocusController;

        Settings m_Settings;

        string m_Error;
        string m_ClientMessage;

        string m_HWLogPath;

        /// <summary>
        /// True only inside MoveAbsZTimed. While it is set, MoveAbsCore times each move and writes
        /// it to the move time logger.
        /// </summary>
        bool m_TrackMoveAbsZ;

        NanoLogFile m_SystemLog;
        MoveTimeLogger m_MoveTimeLogger;

        NanoAnalysisController m_AnalysisController;
        LaneController m_ActiveLaneController;

        ISystemController m_SystemController;
        Logger m_RunLogger;

        internal MainController(NanoStartupTask startup, NanoScanTask scan)
        {
            m_ScanTask = scan;
            m_StartupTask = startup;
            m_FunctionalState = FunctionalState.New;

            m_Cartridges = new CartridgeModel[6];
            m_CurrentCartridgeIndex = 0;

            m_Scanner = null;
            m_ImageController = null;
            m_FocusController = null;
            m_Settings = null;

            m_Error = null;

            m_SystemLog = null;

            m_TrackMoveAbsZ = false;

            // The time logic receives the same array reference, so it sees the slot states that
            // Scan and CancelWaitingSlots change.
            m_TimeLogic = new NanoScanTimeLogic(m_Cartridges);

            m_HWLogPath = "C:\\TalviTo\\nCounter\\Logs\\";
        }


        #region Public Properties

        public ISystemController SystemController { get { return m_SystemController; } }

        public ErrorRecoveryHelper ErrorRecovery {  get { return m_ErrorRecovery; } }

        public ImageController ImageController { get { return m_ImageController; } }

        public FocusController FocusController { get { return m_FocusController; } }

        public NanoScanner Scanner { get { return m_Scanner; } }

        /// <summary>
        /// m_Settings stays null until Setup has read the settings, so this property needs Setup to
        /// have run first.
        /// </summary>
        public NanoScannerConfig Config { get { return m_Settings.Config; } }

        public string Error { get { return m_Error; } }

        #endregion


        #region internal Properties

        internal int ActiveCartridgeIndex { get { return m_CurrentCartridgeIndex; } }

        internal CartridgeModel[] Cartridges { get { return m_Cartridges; } }

        internal NanoScanTask ScanTask { get { return m_ScanTask; } }

        internal NanoStartupTask StartupTask { get { return m_StartupTask; } }

        internal Settings Settings { get { return m_Settings; } }

        internal string ClientMessage { get { return m_ClientMessage; } }

        internal NanoScanTimeLogic TimeLogic { get { return m_TimeLogic; } }

        internal bool IsInitialized { get { return m_FunctionalState == FunctionalState.Initialized; } }

        /// <summary>
        /// True in both Setup and Initialized because of the enum order.
        /// </summary>
        internal bool IsSetup { get { return m_FunctionalState >= FunctionalState.Setup; } }

        #endregion


        #region Public Methods
        public TalviTo.Gen3.Core.Logger RunLogger
        {
            get { return m_RunLogger; }
            // Also passes the logger to an attached cartridge logger, so both write to the same
            // run log; a cartridge logger attached later through SetCartridgeLogger is not updated
            // here.
            set
            {
                m_RunLogger = value;
                if (m_CartridgeLogger != null)
                {
                    m_CartridgeLogger.RunLogger = value;
                }
            }
        }

        /// <summary>
        /// Writes the commanded (stage) and actual (encoder) positions to the recovery messages. A
        /// null position is shown as "NA", and any exception is swallowed so that this logging
        /// never interrupts recovery.
        /// </summary>
        void LogMotorPositionsER()
        {
            try
            {
                NanoCoordinate pos;

                string sCommanded = "NA";
                pos = m_Scanner.GetStagePosition();
                if (pos != null)
                {
                    sCommanded = CartridgeLogger.ToString(pos);
                }

                string sAct = "NA";
                pos = m_Scanner.GetEncoderPosition();
                if (pos != null)
                {
                    sAct = CartridgeLogger.ToString(pos);
                }

                ReportToMSG("ER", "Commanded motor positions: " + sCommanded);
                ReportToMSG("ER", "Actual motor positions: " + sAct);
            }
            catch { }
        }

        /// <summary>
        /// Records an error that the recovery table does not handle, but only when error recovery
        /// is enabled in settings.
        /// </summary>
        void RecordUncoveredError(RESULT result)
        {
            if (!Settings.ErrorRecovery.Enabled)
            {
                return;
            }

            m_ErrorRecovery.LogUncoveredError(result);
            LogSystem(string.Format("Uncovered error added to Error Recovery log file: {0}", result));
        }

        /// <summary>
        /// Returns true when the caller should retry the failed task and false when it should give
        /// up. The scanner's current error level and code form an ErrorRecoveryEntry, and
        /// ErrorRecoveryHelper.Start picks the work type. Retry and preprocess types either reset a
        /// lost camera or re-enable the motors and handle LED faults. Restart types restart
        /// hardware or software and then mark the scanning cartridge for realignment. StopHW
        /// returns its own result. Any other work type falls through to true.
        /// </summary>
        internal bool Recover(NanoScannerTask scanTask)
        {
            if (!Settings.ErrorRecovery.Enabled)
            {
                return false;
            }

            // A pending user cancellation ends recovery before any hardware action, so the retry
            // loops in the callers stop.
            if (m_ScanTask.m_CancellationPending)
            {
                LogSystem("Error Recovery cancelled by user");
                return false;
            }

            LogSystem(string.Format("Starting error recovery for a failed {0}...", scanTask));
            ErrorRecoveryLevel erErrorLevel = m_Scanner.ErrorLevel;
            RESULT erErrorCode = m_Scanner.ErrorCode;
            // Motor positions are logged for every failed task except Startup.
            if (scanTask != NanoScannerTask.Startup)
            {
                LogMotorPositionsER();
            }
            ErrorRecoveryEntry erEntry = new ErrorRecoveryEntry(scanTask, erErrorLevel, erErrorCode);

            // The run logger is handed over on every call, so recovery follows a logger that was
            // replaced after the helper was created.
            m_ErrorRecovery.RunLogger = m_RunLogger;
            ERWorkType erWorkType = m_ErrorRecovery.Start(erEntry);
            if (erWorkType == ERWorkType.Error)
            {
                m_Error = m_ErrorRecovery.Error;
                LogSystem(string.Format("Failed to continue Error Recovery: {0}...", m_Error));
                return false;
            }
            else if (erWorkType == ERWorkType.RetryCmd || erWorkType == ERWorkType.PreprocessCmd)
            {
                // When the code is camera-related and the camera no longer responds, only the
                // camera is reset; motor and LED recovery are skipped on this path.
                if (Camera.IsCameraRelated(erErrorCode) && !m_Scanner.IsCameraAlive())
                {
                    return RecoverLostCameraConnection();
                }
                if (!RecoverMotors())
                {
                    LogSystem("Failed to continue Error Recovery: Failed to recover motors.");
                    return false;
                }
                // LED recovery is best effort: its outcome does not change the true returned at
                // the end.
                if (IsLEDToggle(erErrorCode))
                {
                    RecoverLEDToggle(erErrorCode);
                }
            }
            else if (erWorkType == ERWorkType.RestartHW)
            {
                if (RestartHW())
                {
                    return RecoverFromRestart();
                }
                LogSystem("Failed to continue Error Recovery: Failed to Restart HW.");
                return false;
            }
            else if (erWorkType == ERWorkType.RestartSW)
            {
                if (RestartSW())
                {
                    return RecoverFromRestart();
                }
                LogSystem("Failed to continue Error Recovery: Failed to Restart SW.");
                return false;
            }
            else if (erWorkType == ERWorkType.RebootOS)
            {
                m_Error = "Reboot OS method not implemented";
                return false; // system not designed to tolerate Windows restart
            }
            else if (erWorkType == ERWorkType.StopHW)
            {
                return StopHW();
            }

            return true;
        }

        bool IsLEDToggle(RESULT erErrorCode)
        {
            // Both sides are cast to int, so the codes are matched by numeric value.
            return unchecked((int)erErrorCode == (int)RESULT.RESULT_UNSCANNED_LED) ||
                   unchecked((int)erErrorCode == (int)RESULT.RESULT_LIGHT_ENGINE_NOT_OFF);
        }

        bool RecoverLostCameraConnection()
        {
            LogSystem("Recovering from a lost camera connection...");

            IRESULT iResult = m_Scanner.ResetCamera();
            if (iResult != IRESULT.OK)
            {
                LogSystem("Failed to continue Error Recovery: Failed to reset camera.");
                return false;
            }

            LogSystem("Camera connection recovery complete.");
            return true;
        }

        /// <summary>
        /// For an unscanned-LED error, runs up to 10 rounds. In each round every LED, in red, blue,
        /// green order, is switched on, held 1 ms and switched off; a failed LED adds a 1 s wait
        /// and a temperature log. For a light-engine-not-off error, turn-off is retried up to 10
        /// times, 1 s apart. Running out of rounds or an exception is only reported, never
        /// returned.
        /// </summary>
        void RecoverLEDToggle(RESULT erErrorCode)
        {
            ReportToMSG("ER", String.Format("Recovering from {0}...", erErrorCode));
            try
            {
                if (unchecked((int)erErrorCode == (int)RESULT.RESULT_UNSCANNED_LED))
                {
                    int iRetry = 0;
                    int iRetryMax = 10;
                    int iDelay = 1000;
                    while (iRetry < iRetryMax)
                    {
                        int iAnyCount = 0;
                        LED_COLOR[] lcColors = new LED_COLOR[3] { LED_COLOR.RED, LED_COLOR.BLUE, LED_COLOR.GREEN };
                        for (int iIndex = 0 ; iIndex < 3 ; iIndex++)
                        {
                            IRESULT iResult = m_Scanner.LightEngineTurnOnLed(lcColors[iIndex]);
                            if (iResult == IRESULT.OK)
                            {
                                iAnyCount++;
                            }

                            Thread.Sleep(1);

                            // force emergent off
                            // regardless of whether on succeeded
                            // to avoid interfering with future scans
                            m_Scanner.LightEngineTurnOff();

                            if (iResult != IRESULT.OK)
                            {
                                Thread.Sleep(iDelay);
                                double dTemp = m_Scanner.LightEngineGetTemperature(lcColors[iIndex]);
                                ReportToMSG("ER", String.Format("Failed to turn on {0} LED. Temp = {1:0.0}", lcColors[iIndex], dTemp));
                            }
                        }
                        // A round passes only if all three LEDs turned on. Example: red and blue
                        // succeed but green fails, so iAnyCount is 2 and a new round starts after
                        // 1 s.
                        if (iAnyCount >= 3)
                        {
                            return;
                        }

                        Thread.Sleep(iDelay);
                        iRetry++;
                    }
                }
                else if (unchecked((int)erErrorCode == (int)RESULT.RESULT_LIGHT_ENGINE_NOT_OFF))
                {
                    int iRetry = 0;
                    int iRetryMax = 10;
                    int iDelay = 1000;
                    while (iRetry < iRetryMax)
                    {
                        IRESULT iResult = m_Scanner.LightEngineTurnOff();
                        if (iResult == IRESULT.OK)
                        {
                            return;
                        }

                        Thread.Sleep(iDelay);
                        iRetry++;
                    }
                }

                ReportToMSG("ER", String.Format("LED Toggle loop maxed out during {0}", erErrorCode));
            }
            catch (System.Exception exAny)
            {
                ReportToMSG("ER", String.Format("LED Toggle exception: {0}", exAny.Message));
            }
        }

        /// <summary>
        /// Outside an active scan there is no cartridge to realign, so success is returned at once.
        /// </summary>
        bool RecoverFromRestart()
        {
            return !IsScanning() || TriggerRF();
        }

        /// <summary>
        /// Acts only on an axis reported OFF: it re-enables the axis and then checks that its
        /// position can be read, and a NaN position counts as failure. An axis that is already on
        /// passes unchanged.
        /// </summary>
        bool RecoverMotor(StageAxisType axisType)
        {
            if (m_Scanner.IsAxisEnabled(axisType) == ISTATE.OFF)
            {
                if (m_Scanner.EnableAxis(axisType) != IRESULT.OK)
                {
                    ReportToMSG("ER", String.Format("Failed to re-enable {0} axis", axisType));
                    return false;
                }

                ReportToMSG("ER", String.Format("Successfully re-enabled {0} axis", axisType));

                double dPos = m_Scanner.GetAxisPosition(axisType);
                if (!double.IsNaN(dPos))
                {
                    ReportToMSG("ER", String.Format("Commanded {0} position is {1:0.00}", axisType, dPos));
                }
                else
                {
                    ReportToMSG("ER", String.Format("Failed to query {0} position", axisType));
                    return false;
                }
            }

            return true;
        }

        bool RecoverMotors()
        {
            // Walks every StageAxisType value and stops at the first axis that cannot be
            // recovered.
            foreach (StageAxisType axisType in Enum.GetValues(typeof(StageAxisType)))
            {
                if (!RecoverMotor(axisType))
                {
                    return false;
                }
            }

            return true;
        }

        internal bool RestartHW()
        {
            if (!StopHW())
            {
                return false;
            }

            // HWRestartDelay is in seconds; for example, 5 gives a 5000 ms pause between stop and
            // start.
            Thread.Sleep(1000 * Settings.ErrorRecovery.HWRestartDelay);

            if (!StartHW())
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Does not stop the hardware itself. It reconnects the system controller through
        /// Reconnect, which keeps the scanner's connection settings, and then runs StartHW.
        /// </summary>
        internal bool RestartSW()
        {
            // reconnect
            IRESULT_CODE rRestart = Reconnect();
            if (rRestart != IRESULT_CODE.OK)
            {
                SetError(string.Format("Failed to reconnect scanner control interface: {0}", m_SystemController.Error));
                LogSystem(string.Format("Failure description: {0}", m_SystemController.Error));
                return false;
            }

            LogSystem(string.Format("Initialized AnalyzerLib: {0}", m_Scanner.GetVersion()));

            // restart hardware
            if (!StartHW())
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Marks the current cartridge's alignment as invalidated only when it is in the Scanning
        /// state. It always returns true, so RecoverFromRestart after a restart during a scan does
        /// not fail here.
        /// </summary>
        internal bool TriggerRF()
        {
            CartridgeModel cm = GetScanningCartridgeModel();
            if (cm != null && cm.m_State == CartridgeState.Scanning)
            {
                cm.m_AlignmentInvalidated = true;
            }

            return true;
        }

        /// <summary>
        /// Compares the expected dated log path with the path of the open log. On a mismatch (the
        /// first call, or a new date) it notes the switch, closes the old file and opens the new
        /// one in append mode, so later launches on the same date add to the same file. The switch
        /// note goes through LogSystemCore because LogSystem calls this method.
        /// </summary>
        void AssertSystemLogPathCurrent()
        {
            string datedPath = GetExpSystemLogFilePath();

            // only one log interval supported
            string actualPath = "";
            if (m_SystemLog != null)
            {
                actualPath = m_SystemLog.FilePath;
            }

            if (string.Compare(datedPath, actualPath) != 0)
            {
                if (m_SystemLog != null)
                {
                    LogSystemCore("Starting new log file");

                    m_SystemLog.Flush();
                    m_SystemLog.Close();
                }

                // system log should persist between scan launches
                NanoFileHelper.AssertFolderExists(datedPath);
                m_SystemLog = new NanoLogFile(datedPath);
                m_SystemLog.Open(FileMode.Append);
            }
        }

        /// <summary>
        /// Builds &lt;date&gt;_ScanController.log inside the folder that
        /// NanoFileHelper.GetDatedPath derives from the Logs folder and the same date string, so
        /// the file name and folder always share one date.
        /// </summary>
        string GetExpSystemLogFilePath()
        {
            NanoDateTime ndtNow = NanoDateTime.Now;
            string dateString = ndtNow.Date; // yyyy_MM_dd
            string sysLogName = dateString + "_ScanController.log";
            return NanoFileHelper.GetDatedPath(m_Settings.Folders.Logs, dateString) + @"\" + sysLogName;
        }

        /// <summary>
        /// Drops messages until StartSystemLog has opened a log. Each call first rolls the file if
        /// the date changed, then writes the message. It echoes the message to the cartridge logger
        /// if one exists, or else to the startup task before initialization is complete. Failures
        /// only set m_Error and never throw.
        /// </summary>
        internal void LogSystem(string message)
        {
            if (m_SystemLog == null)
            {
                return;
            }

            try
            {
                AssertSystemLogPathCurrent();
                LogSystemCore(message);

                if (m_CartridgeLogger != null)
                {
                    m_CartridgeLogger.LogInfoMSG("SYSTEM", message);
                }
                else if ((m_StartupTask != null) && (m_FunctionalState < MainController.FunctionalState.Initialized))
                {
                    m_StartupTask.ReportInfo("SYSTEM", message);
                }
            }
            catch (System.Exception exLog)
            {
                m_Error = "Could not write to system log: " + exLog.Message;
            }
        }

        /// <summary>
        /// Sends the message to the run logger as INFO, then appends it to the file with a
        /// timestamp and flushes after every line.
        /// </summary>
        void LogSystemCore(string message)
        {
            if (m_SystemLog == null)
            {
                return;
            }

            try
            {
                if (m_RunLogger != null)
                {
                    m_RunLogger.LogMessage(MessageType.INFO, message);
                }

                string sMessage = string.Format("{0} {1}", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), message);
                m_SystemLog.Append(sMessage);
                m_SystemLog.Flush();
            }
            catch (System.Exception exLog)
            {
                m_Error = "Could not write to system log: " + exLog.Message;
            }
        }

        internal void SetCartridgeLogger(CartridgeLogger cartLogger)
        {
            m_CartridgeLogger = cartLogger;
        }

        void StartSystemLog()
        {
            // needed to work with Archive period other than "D" (daily)
            AssertSystemLogPathCurrent();
        }

        /// <summary>
        /// Checks only slots below CartridgeCapacity. Each Waiting slot becomes Cancelled, has an
        /// abort-run action posted as an alert, and is logged with its 1-based slot number.
        /// </summary>
        void CancelWaitingSlots()
        {
            int cCap = m_Settings.Stage.CartridgeCapacity;
            for (int iIndex = 0 ; iIndex < cCap ; iIndex++)
            {
                CartridgeModel cm = m_Cartridges[iIndex];
                if ((cm != null) && (cm.m_State == CartridgeState.Waiting))
                {
                    cm.m_State = CartridgeState.Cancelled;

                    NanoScanActionInfo aInfo = NanoScanActionHelper.GetActionInfo(cm);
                    NanoScanActionHelper.ApplyAbortRun(aInfo);
                    PostScanAlert(aInfo);

                    LogSystem(string.Format("Removed Waiting cartridge from slot {0}", iIndex+1));
                }
            }
        }

        /// <summary>
        /// The light engine test runs only when the disk space check returns OK.
        /// </summary>
        internal ScanErrorType CheckHW(HWTestContextType context)
        {
            ScanErrorType stResult = IsDiskSpaceOK();
            if (stResult != ScanErrorType.OK)
            {
                return stResult;
            }

            return LightEngineTest(context);
        }

        public EdgeController GetEdgeController()
        {
            // Creates a new EdgeController on every call.
            return new EdgeController(this);
        }

        /// <summary>
        /// Round robin that starts after the current slot and stores each index it visits, so the
        /// slot of the returned cartridge becomes current. Example: with capacity 6 and current
        /// index 2 it checks 3, 4, 5, 0, 1, 2. After a full cycle with no Waiting slot it returns
        /// null and leaves the index where it started.
        /// </summary>
        CartridgeModel GetNextWaitingCartridge()
        {
            int cCap = m_Settings.Stage.CartridgeCapacity;
            for (int iCount = 0 ; iCount < cCap ; iCount++)
            {
                m_CurrentCartridgeIndex = (m_CurrentCartridgeIndex + 1) % cCap;

                CartridgeModel cm = m_Cartridges[m_CurrentCartridgeIndex];
                if (cm != null && cm.m_State == CartridgeState.Waiting)
                {
                    return cm;
                }
            }

            return null;
        }

        internal CartridgeModel GetScanningCartridgeModel()
        {
            // Bounds are checked against the array length, not CartridgeCapacity, and the slot
            // itself may be null.
            if ((m_CurrentCartridgeIndex >= 0) && (m_CurrentCartridgeIndex < m_Cartridges.Length))
            {
                return m_Cartridges[m_CurrentCartridgeIndex];
            }

            return null;
        }

        /// <summary>
        /// Reads the settings, prepares the time logic, opens the system log, creates the error
        /// recovery helper and its log, and builds the scanner and system controller. The state
        /// moves to Setup only if every step succeeds; an exception is logged, stored in m_Error,
        /// and leaves the state unchanged.
        /// </summary>
        internal bool Setup(bool bInitFluidics)
        {
            try
            {
                SettingsReader sReader = new SettingsReader();
                m_Settings = sReader.Read();
                // The log is not open yet at this point, so a settings read failure is available
                // only through m_Error.
                if (null == m_Settings)
                {
                    m_Error = sReader.Error;
                    return false;
                }

                if (!m_TimeLogic.Initialize(m_Settings))
                {
                    m_Error = m_TimeLogic.Error;
                    return false;
                }

                // The log path comes from m_Settings.Folders.Logs, so the log can be opened only
                // after the settings are loaded.
                StartSystemLog();
                LogSystem("Starting IC SW...");

                m_ErrorRecovery = new ErrorRecoveryHelper(Settings.ErrorRecovery);
                // A failure to create the recovery log is logged but does not stop Setup.
                if (!m_ErrorRecovery.CreateLog(this.Settings.Folders.Logs, this.Settings.Config.Settings.ScannerID))
                {
                    LogSystem(m_ErrorRecovery.Error);
                }
                LogSystem("Error Recovery Log Created...");

                if (!SetupOEMControllers(bInitFluidics))
                {
                    return false;
                }
            }
            catch (System.Exception exInit)
            {
                SetError("Unhandled setup exception", exInit.Message);
                return false;
            }

            m_FunctionalState = FunctionalState.Setup;

            return true;
        }

        /// <summary>
        /// Needs a completed Setup. It connects and starts the hardware through StartupIC,
        /// allocates the FOV buffers, and creates the focus controller, the light engine test
        /// helper and the move time logger. It returns None and sets Initialized only when all of
        /// these get through without an exception.
        /// </summary>
        internal NanoScanReasonType Initialize()
        {
            try
            {
                // New means Setup has not succeeded, so no scanner or system controller exists.
                if (m_FunctionalState == FunctionalState.New)
                {
                    LogSystem("System interface board not initialized.");
                    return NanoScanReasonType.StartupUnknownError;
                }

                // IC startup
                NanoScanReasonType result = StartupIC();
                if (result != NanoScanReasonType.None)
                {
                    return result;
                }

                LogSystem("Starting SC SW...");

                // fov buffers
                m_ImageController = new ImageController(this);
                if (!m_ImageController.InitializeBuffers())
                {
                    SetError(m_ImageController.Error);
                    return NanoScanReasonType.StartupUnknownError;
                }

                // auto focus and contrast
                m_FocusController = new FocusController(this, m_ImageController);

                // light engine test
                m_LightEngineTest = new LightEngineTestHelper(this, m_ImageController);
                if (!m_LightEngineTest.CreateLog(this.Settings.Folders.Logs, this.Settings.Config.Settings.ScannerID))
                {
                    LogSystem(m_LightEngineTest.Error);
                }
                // continue if log file fails

                m_MoveTimeLogger = new MoveTimeLogger();
                if (!m_MoveTimeLogger.CreateLog(this.Settings.Folders.Logs))
                {
                    LogSystem(m_MoveTimeLogger.Error);
                }
                // continue if log file fails
            }
            catch (System.Exception exInit)
            {
                SetError("Unhandled initialization exception", exInit.Message);
                LogSystem("Stack Trace: "+exInit.StackTrace);
                return NanoScanReasonType.StartupUnknownError;
            }

            m_FunctionalState = FunctionalState.Initialized;
            return NanoScanReasonType.None;
        }

        /// <summary>
        /// An ID fails if it is empty, if ScannerIO reports it as used today, or if another slot
        /// already holds it. Skipping slotIndex lets a slot keep its own ID when it is entered
        /// again. The slot comparison uses string.Equals, so it is ordinal and case-sensitive.
        /// </summary>
        public bool IsCartridgeIDUnique(string cartridgeID, int slotIndex)
        {
            if (string.IsNullOrEmpty(cartridgeID))
            {
                m_Error = "Invalid card ID.";
                return false;
            }

            if (m_Settings == null)
            {
                m_Error = "Invalid MainController Settings object.";
                return false;
            }

            if (m_Settings.ScannerIO == null)
            {
                m_Error = "Invalid MainController NanoScannerIO object.";
                return false;
            }

            if (!m_Settings.ScannerIO.IsCartridgeIDUnique(cartridgeID))
            {
                m_Error = string.Format("Cartridge ID has already been used today. {0}", m_Settings.ScannerIO.Error);
                return false;
            }

            // check previous entries
            for (int iIndex = 0 ; iIndex < 6 ; iIndex++) 
            {
                CartridgeModel cm = m_Cartridges[iIndex];
                if (iIndex != slotIndex && cm != null)
                {
                    if (cartridgeID.Equals(cm.m_Info.CartridgeID))
                    {
                        m_Error = string.Format("Cartridge ID has already been added.");
                        return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Checks the drive that holds the scan folder. A NaN from the query means failure and
        /// gives Fail. Below MinimumDiskSpace (in MB) gives LowDiskSpace; for example, 800 MB free
        /// with a minimum of 1000 fails.
        /// </summary>
        ScanErrorType IsDiskSpaceOK()
        {
            string sDiskRoot = Path.GetPathRoot(Path.GetFullPath(m_Settings.Folders.Scan)); // extract "C:\"
            double dFreeDiskSpaceMB = SystemHelper.GetFreeDiskSpaceMB(sDiskRoot);
            if (!double.IsNaN(dFreeDiskSpaceMB))
            {
                if (dFreeDiskSpaceMB < m_Settings.Config.Settings.MinimumDiskSpace)
                {
                    m_Error = string.Format("Free disk space too low: {0:N0} MB", dFreeDiskSpaceMB);
                    return ScanErrorType.LowDiskSpace;
                }
                return ScanErrorType.OK;
            }

            m_Error = "Failed to query free disk space";
            return ScanErrorType.Fail;
        }

        bool IsScanning()
        {
            return m_ScanTask.IsActive;
        }

        /// <summary>
        /// Runs up to RetryCount tests per round and restarts the hardware between rounds, up to
        /// HWRetryCount restarts. Example: with RetryCount 2 and HWRetryCount 1, two tests fail,
        /// the hardware restarts once, two more tests fail, and the result is NoLight after four
        /// tests. A passing test returns OK at once, and each failure leaves the helper's error in
        /// m_Error.
        /// </summary>
        ScanErrorType LightEngineTest(HWTestContextType context)
        {
            if (!Settings.LightEngineTest.Enabled)
            {
                return ScanErrorType.OK;
            }

            ReportToMSG("LET", "Testing Light Engine...");

            int iRestart = 0;
            while (true)
            {
                int iRetry;

                for (iRetry = 0 ; iRetry < Settings.LightEngineTest.RetryCount ; iRetry++)
                {
                    if (m_LightEngineTest.Start(iRestart, iRetry+1, context))
                    {
                        return ScanErrorType.OK;
                    }

                    SetError(m_LightEngineTest.Error);
                }

                // The check comes before the increment, so HWRetryCount 0 means no restart at all.
                if (iRestart >= Settings.LightEngineTest.HWRetryCount)
                {
                    break;
                }
                ++iRestart;

                int iRestartMethod = 0;
                if (iRestartMethod == 0)
                {
                    // If the hardware restart between rounds fails, the test ends as FailHW.
                    if (!RestartHW())
                    {
                        return ScanErrorType.FailHW;
                    }
                }
                else if (iRestartMethod == 1)
                {
                    // SW restart is not required because we get a new system object
                    IRESULT_CODE rStop = m_SystemController.SystemStop();
                    if (rStop != IRESULT_CODE.OK)
                    {
                        ConveySystemErrorToIC();
                        return ScanErrorType.FailHW;
                    }

                    if (!RestartSW())
                    {
                        return ScanErrorType.FailHW;
                    }
                }
                else
                {
                    m_Error = "Invalid restart method specified";
                    return ScanErrorType.Fail;
                }

                // User cancellation is checked after each restart and before the next round of
                // tests.
                if (m_ScanTask.m_CancellationPending)
                {
                    LogSystem("LET Recovery cancelled by user");
                    return ScanErrorType.FailUser;
                }

                // The result of RecoverFromRestart is ignored; the next round of tests decides the
                // outcome.
                RecoverFromRestart();
            }

            return ScanErrorType.NoLight;
        }

        internal IRESULT MoveAbs(MoveAxisType axisType, double X, double Y, double Z)
        {
            NanoCoordinate position = new NanoCoordinate(X, Y, Z);
            return MoveAbs(axisType, position);
        }

        /// <summary>
        /// X and Y are 0 because only the Z axis moves. The finally block clears the tracking flag
        /// even if the move throws.
        /// </summary>
        internal IRESULT MoveAbsZTimed(double Z)
        {
            try
            {
                NanoCoordinate position = new NanoCoordinate(0.0, 0.0, Z);
                m_TrackMoveAbsZ = true;
                return MoveAbs(MoveAxisType.Z, position);
            }
            finally
            {
                m_TrackMoveAbsZ = false;
            }
        }

        /// <summary>
        /// Resets the recovery state once per move, so all retries of this move share one recovery
        /// sequence. Each failure stores and logs a "Move error" message, and the move repeats
        /// while Recover returns true. The last result is returned when Recover gives up.
        /// </summary>
        internal IRESULT MoveAbs(MoveAxisType axisType, NanoCoordinate position)
        {
            m_ErrorRecovery.InitializeState();

            IRESULT iResult;
            do
            {
                iResult = MoveAbsCore(axisType, position);
                if (iResult == IRESULT.OK)
                {
                    break;
                }

                SetError(NanoScannerTask.Move);
                LogSystem(m_Error);
            }
            while (Recover(NanoScannerTask.Move));

            if (iResult != IRESULT.OK)
            {
                return iResult;
            }

            return IRESULT.OK;
        }

        internal IRESULT MoveAbsCore(MoveAxisType axisType, NanoCoordinate position)
        {
            IRESULT iResult = IRESULT.OK;

            Stopwatch sw = null;
            NanoCoordinate encPos = null;

            // Timing happens only for tracked Z moves: the encoder position before the move, the
            // target Z, the elapsed milliseconds and the result are logged together.
            if (m_TrackMoveAbsZ)
            {
                encPos = m_Scanner.GetEncoderPosition();
                sw = new Stopwatch();
                sw.Start();
            }

            iResult = m_Scanner.MoveAbsolute(axisType, position.X, position.Y, position.Z);

            if (m_TrackMoveAbsZ)
            {
                sw.Stop();
                m_MoveTimeLogger.LogMessage(encPos, position.Z, (int)sw.ElapsedMilliseconds, iResult);
            }

            return iResult;
        }

        /// <summary>
        /// Always resets Z after the XY move and returns the raw IRESULT; the overload below
        /// reports only success as a bool.
        /// </summary>
        public IRESULT MoveSafeTo(NanoCoordinate position)
        {
            return MoveSafeTo_Core(position, true);
        }

        public bool MoveSafeTo(NanoCoordinate position, bool bResetZ)
        {
            IRESULT iResult = MoveSafeTo_Core(position, bResetZ);
            return (iResult == IRESULT.OK);
        }

        /// <summary>
        /// If the stage is reported unsafe, Z first rises to Slot1.Z plus ObjectiveSafeZ (for
        /// example 2.0 + 3.5 = 5.5) before any XY travel; then XY moves, and Z moves last when
        /// bResetZ is set. A FAILED safety check aborts before any motion. After each failed step
        /// the scanner's Error replaces m_Error.
        /// </summary>
        IRESULT MoveSafeTo_Core(NanoCoordinate position, bool bResetZ)
        {
            IRESULT iResult = IRESULT.OK;

            ReportToMSG("Move", "Starting safe move...");

            ISTATE iState = m_Scanner.IsStageSafe();
            if (iState == ISTATE.FAILED)
            {
                m_Error = m_Scanner.Error;
                return IRESULT.FAILED;
            }

            if (iState == ISTATE.OFF)
            {
                double dSlotZ = m_Settings.Stage.Slot1.Z;
                double dSafeZ = dSlotZ + m_Settings.Stage.ObjectiveSafeZ;

                iResult = MoveAbsZTimed(dSafeZ);
                if (iResult != IRESULT.OK)
                {
                    m_Error = m_Scanner.Error;
                    return iResult;
                }
            }

            // The 0 passed for Z has no effect because only the XY axes are commanded.
            iResult = MoveAbs(MoveAxisType.XY, position.X, position.Y, 0);
            if (iResult != IRESULT.OK)
            {
                m_Error = m_Scanner.Error;
                return iResult;
            }

            if (bResetZ)
            {
                iResult = MoveAbsZTimed(position.Z);
                if (iResult != IRESULT.OK)
                {
                    m_Error = m_Scanner.Error;
                    return iResult;
                }
            }

            return IRESULT.OK;
        }

        /// <summary>
        /// The scanner's own safe-position move is used as the load position. On failure its Error
        /// is copied into m_Error.
        /// </summary>
        public IRESULT MoveToLoadPosition()
        {
            IRESULT iResult = m_Scanner.MoveToSafePosition();
            if (iResult != IRESULT.OK)
            {
                m_Error = m_Scanner.Error;
            }

            return iResult;
        }

        /// <summary>
        /// Reloads the user configuration into the existing settings object instead of replacing
        /// it.
        /// </summary>
        public bool RefreshUserSettings()
        {
            SettingsReader sReader = new SettingsReader();
            if (!sReader.RefreshConfig(m_Settings))
            {
                m_Error = sReader.Error;
                return false;
            }

            return true;
        }

        /// <summary>
        /// Routes a message by priority: to the cartridge logger if one is attached, otherwise to
        /// the system log once initialized, otherwise to the startup task.
        /// </summary>
        internal void ReportToMSG(string sName, string sMessage)
        {
            if (m_CartridgeLogger != null)
            {
                m_CartridgeLogger.LogInfoMSG(sName, sMessage);
            }
            else if (m_FunctionalState >= FunctionalState.Initialized)
            {
                LogSystem(sMessage);
            }
            else if (m_StartupTask != null)
            {
                m_StartupTask.ReportInfo(sName, sMessage);
            }
        }

        /// <summary>
        /// Scans every Waiting cartridge in slot order. Each failed cartridge is classified into an
        /// action that is posted as an alert. The finally block always tries to return the stage to
        /// the load position, cancels leftover Waiting slots on user cancellation, and builds a
        /// client message for an unexplained failure.
        /// </summary>
        internal bool Scan()
        {
            bool bSystemScanResult = false; // normal scan cycle

            try
            {
                LogSystem("Starting scan...");

                // This early return still runs the finally block, so the unload attempt and the
                // client message still happen.
                if (m_SystemController.IsDrawerOpen() == ISTATE_CODE.ON)
                {
                    SetError("Cannot scan with door open");
                    return false;
                }

                CartridgeModel cm = null;

                // GetNextWaitingCartridge advances before it checks, so with a capacity of 6 the
                // first slot examined is index 0.
                m_CurrentCartridgeIndex = 5;

                // The FOV state is applied once, before any cartridge is scanned.
                if (!m_ImageController.SetState(Settings.Fov))
                {
                    m_Error = m_ImageController.Error;
                    return false;
                }

                while ((cm = GetNextWaitingCartridge()) != null)
                {
                    LogSystem(string.Format("Scanning cartridge {0} in slot {1}", cm.m_Info.ToCartridgeKey(), cm.StagePosition));
                    CartridgeController cartController = new CartridgeController(this);
                    // The recovery helper is told the slot and cartridge key before the scan, so
                    // any recovery during this cartridge refers to them.
                    m_ErrorRecovery.SlotPosition = cm.StagePosition;
                    m_ErrorRecovery.CartridgeTag = cm.m_Info.ToCartridgeKey();

                    bSystemScanResult = cartController.ScanCartridge(cm);

                    NanoScanActionInfo aInfo = cartController.GetActionInfo();
                    // Failures are classified in this order: system not ready, then user
                    // cancellation, then abort of this cartridge, then an action still Unknown. An
                    // action already set by the cartridge controller is left as it is.
                    if (!bSystemScanResult)
                    {
                        if (m_SystemController.SystemIsReady() != IRESULT_CODE.OK)
                        {
                            NanoScanActionHelper.ApplySystemNotReady(aInfo);
                        }
                        else if (m_ScanTask.m_CancellationPending)
                        {
                            NanoScanActionHelper.ApplyAbortRun(aInfo);
                            // A user cancellation counts as a successful run, so no failure client
                            // message is built for it.
                            bSystemScanResult = true;
                            cm.m_State = CartridgeState.Cancelled;
                        }
                        else if (m_ScanTask.m_AbortCartridgePending)
                        {
                            NanoScanActionHelper.ApplyAbortCartridge(aInfo);
                            // The flag is cleared here, so only this cartridge is aborted and the
                            // loop moves on to the next one.
                            m_ScanTask.m_AbortCartridgePending = false;
                            cm.m_State = CartridgeState.Cancelled;
                        }
                        else if (aInfo.ActionType == NanoScanActionType.Unknown)
                        {
                            // An Unknown action becomes an error-recovery failure when recovery
                            // aborted or failed, and otherwise an unknown cartridge error carrying
                            // the cartridge controller's error as details.
                            if (m_ErrorRecovery.ErrorType == ERErrorType.Abort || m_ErrorRecovery.ErrorType == ERErrorType.AutoRecoveryFailed)
                            {
                                NanoScanActionHelper.ApplyErrorRecoveryFailed(aInfo);
                            }
                            else
                            {
                                NanoScanActionHelper.ApplyUnknownCartridgeError(aInfo);
                                aInfo.Details = cartController.Error;
                            }
                        }
                    }

                    PostScanAlert(aInfo);
                    // RunSkipped stops the loop, and the remaining slots stay Waiting unless
                    // cancellation is pending.
                    if (aInfo.ActionType == NanoScanActionType.RunSkipped)
                    {
                        break; // system halt - serious unknown error
                    }
                }
            }
            catch (System.Exception exScan)
            {
                bSystemScanResult = false;

                SetError("Unhandled scan exception: " + exScan.Message);
                LogSystem(exScan.StackTrace);
            }
            finally
            {
                // A failed unload makes the whole scan fail and sets the client message, even if
                // every cartridge succeeded.
                bool bLoaded = UnloadCartridges();
                if (!bLoaded)
                {
                    m_ClientMessage = "Failed to move stage to the load position";
                    bSystemScanResult = false;
                }

                if (m_ScanTask.m_CancellationPending)
                {
                    CancelWaitingSlots();
                }

                // The message names the last slot tried, for example index 2 as position 3, and is
                // built only when no client message is already stored.
                if (!bSystemScanResult && string.IsNullOrEmpty(m_ClientMessage))
                {
                    string msg = string.Format("Counting of cartridge in position {0} failed.", m_CurrentCartridgeIndex + 1);
                    m_ClientMessage = msg + "\n\n" + NanoStatusHelper.ClientMsg03 + "\n\n" + NanoStatusHelper.ClientMsg00;
                }
            }

            return bSystemScanResult;
        }

        /// <summary>
        /// Combines the task name with the scanner's Error but does not log it; MoveAbs logs
        /// m_Error right after.
        /// </summary>
        void SetError(NanoScannerTask task)
        {
            m_Error = string.Format("{0} error: {1}", task, Scanner.Error);
        }

        void SetError(string error)
        {
            LogSystem(error);
            m_Error = error;
        }

        /// <summary>
        /// Logs the message together with the detail, but stores only the detail in m_Error.
        /// </summary>
        void SetError(string message, string error)
        {
            LogSystem(message + ": " + error);
            m_Error = error;
        }

        /// <summary>
        /// Creates the HW log folder, then picks the scanner and the system controller from the
        /// SimulateHW mode. Any mode other than DisableIC uses the IC scanner, and DisableIC uses
        /// the file-based simulator. The system controller is simulated only under DisableIC;
        /// otherwise SystemLibrary is built, and PartialIC takes the per-device simulation flags
        /// from settings.
        /// </summary>
        bool SetupOEMControllers(bool bInitFluidics)
        {
            LogSystem("Connecting to system...");

            if (!Directory.Exists(m_HWLogPath))
            {
                LogSystem(string.Format("Creating HW log path {0}", m_HWLogPath));
                // The folder is created before either scanner is built, because both receive this
                // path.
                Directory.CreateDirectory(m_HWLogPath);
            }

            try
            {
                if (Settings.Config.Settings.SimulateHW != IONDA.SettingsKey.SimulationMode.DisableIC)
                {
                    m_Scanner = new NanoScannerIC(string.Empty, m_HWLogPath);
                    if (Settings.Config.Settings.SimulateHW == IONDA.SettingsKey.SimulationMode.PartialIC)
                    {
                        m_Scanner.Apply(m_Settings.Config);
                    }
                    ((NanoScannerIC)m_Scanner).ApplyOptions();
                }
                else
                {
                    string sSimBasePath = string.Format("{0}\\Sim\\", m_Settings.Folders.System);
                    m_Scanner = new NanoScannerSim(sSimBasePath, m_HWLogPath);
                    m_Scanner.Apply(m_Settings.Config);
                }

                if (Settings.Config.Settings.SimulateHW == IONDA.SettingsKey.SimulationMode.DisableIC)
                {
                    m_SystemController = new OEMControllerSimulate();
                }
                else
                {
                    TalviTo.SystemLib.SystemLibrary.LibraryOptions options = new SystemLib.SystemLibrary.LibraryOptions();
                    options.clientName = "Gen3";
                    if (Settings.Config.Settings.SimulateHW == IONDA.SettingsKey.SimulationMode.PartialIC)
                    {
                        options.simulatingBottleManager = this.Settings.Config.Simulation.Partial.BottleManager;
                        options.simulatingBottleReader = this.Settings.Config.Simulation.Partial.BottleReader;
                        options.simulatingCardReader = this.Settings.Config.Simulation.Partial.CardReader;
                        options.simulatingDrawer = this.Settings.Config.Simulation.Partial.Drawer;
                        options.simulatingFanControl = this.Settings.Config.Simulation.Partial.FanControl;
                        options.simulatingPowerManager = this.Settings.Config.Simulation.Partial.PowerManager;
                    }
                    else
                    {
                        options.simulatingBottleManager = false;
                        options.simulatingBottleReader = false;
                        options.simulatingCardReader = false;
                        options.simulatingDrawer = false;
                        options.simulatingFanControl = false;
                        options.simulatingPowerManager = false;
                        // Fluidics startup is set only in the full-hardware branch, so
                        // bInitFluidics has no effect under PartialIC.
                        options.manageFluidicsStartup = bInitFluidics;
                    }

                    TalviTo.SystemLib.SystemLibrary sysLibrary = new SystemLib.SystemLibrary(options);
                    m_SystemController = new OEMController(sysLibrary);
                }
            }
            catch (nCounterHW.Shared.Types.nCounterHWException hwException)
            {
                // Only nCounterHWException is caught here, and its Reason is recorded as an
                // uncovered error. Other exceptions reach the catch in Setup.
                RecordUncoveredError(hwException.Reason);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Connects the system controller, then tries StartHW. On failure a closed door is required
        /// first; otherwise the hardware is retried only if StartupRetryCount is above 0 and
        /// Recover approves another attempt. The loop ends with None on success, StartupDoorOpen,
        /// or StartupUnknownError.
        /// </summary>
        internal NanoScanReasonType StartupIC()
        {
            LogSystem("Connecting to scanner...");
            // The controller is null when SetupOEMControllers failed or threw before assigning it.
            if (m_SystemController == null)
            {
                m_Error = "Failed to initialize system control interface.";
                LogSystem(string.Format("Failure details: {0}", m_Error));
                return NanoScanReasonType.StartupUnknownError;
            }

            IRESULT_CODE iResult = m_SystemController.Connect();
            if (iResult != IRESULT_CODE.OK)
            {
                ConveySystemErrorToIC();

                SetError("Failed to initialize scanner control interface.");
                LogSystem(string.Format("Failure details: {0}", m_SystemController.Error));
                return NanoScanReasonType.StartupUnknownError;
            }

            LogSystem(string.Format("Initialized AnalyzerLib: {0}", m_Scanner.GetVersion()));

            bool bAttempting = true;
            // Reset once, so every Recover call in this loop shares one recovery state.
            m_ErrorRecovery.InitializeState();

            m_StartupTask.PostProgress(NanoStartupStatusType.StartHW, "Starting HW...");
            while (bAttempting)
            {
                if (StartHW())
                {
                    return NanoScanReasonType.None;
                }

                bAttempting = false;

                // recover
                if (m_Scanner.ErrorCode == RESULT.RESULT_DOOR_NOT_CLOSED)
                {
                    // An open door is reported with its own reason and never retried.
                    return NanoScanReasonType.StartupDoorOpen;
                }

                // default for all hardware related errors
                // retry count is 0 by default at installation
                if (Config.ErrorRecovery.StartupRetryCount > 0 && Recover(NanoScannerTask.Startup))
                {
                    // notify client that before restart and then retry the Initialize request
                    m_StartupTask.PostProgress(NanoStartupStatusType.RestartHW, "Restarting HW...");
                    bAttempting = true;
                }
            }

            return NanoScanReasonType.StartupUnknownError;
        }

        /// <summary>
        /// Saves the scanner's connection persistence before disconnecting and applies it again
        /// after the reconnect. A failure at either step passes the system error to the scanner and
        /// returns that code.
        /// </summary>
        IRESULT_CODE Reconnect()
        {
            IRESULT_CODE resSysCtlrResult;

            // disconnect
            NanoScannerIC.ConnectPersistance cp = m_Scanner.GetConnectPersistance();
            resSysCtlrResult = m_SystemController.Disconnect();
            if (resSysCtlrResult != IRESULT_CODE.OK)
            {
                ConveySystemErrorToIC();
                return resSysCtlrResult;
            }

            // reconnect
            resSysCtlrResult = m_SystemController.Connect();
            if (resSysCtlrResult != IRESULT_CODE.OK)
            {
                ConveySystemErrorToIC();
                return resSysCtlrResult;
            }

            m_Scanner.Apply(cp);
            return IRESULT_CODE.OK;
        }

        /// <summary>
        /// Passes the system controller's last error code to the scanner through
        /// ApplySystemErrorCode; Recover later reads m_Scanner.ErrorCode. Any code other than OK is
        /// also recorded as an uncovered error.
        /// </summary>
        void ConveySystemErrorToIC()
        {
            RESULT code = m_SystemController.GetLastErrorCode();
            m_Scanner.ApplySystemErrorCode(code);

            if (code != RESULT.RESULT_OK)
            {
                RecordUncoveredError(code);
            }
        }

        /// <summary>
        /// Starts the system, refreshes the scanner's metadata cache, and then reads and logs the
        /// limits of three stage axes. Any failure stops the sequence and returns false with
        /// m_Error set.
        /// </summary>
        internal bool StartHW()
        {
            LogSystem("Starting HW...");

            IRESULT_CODE resSysCtlrResult = m_SystemController.SystemStart();
            if (resSysCtlrResult != IRESULT_CODE.OK)
            {
                ConveySystemErrorToIC();

                SetError("Failed to start hardware.");
                LogSystem(string.Format("Failure details: {0}", m_SystemController.Error));
                return false;
            }

            IRESULT iResult;
            iResult = m_Scanner.UpdateMetaDataCache();
            if (iResult != IRESULT.OK)
            {
                SetError(string.Format("Failed to update metadata cache: {0}", m_Scanner.Error));
                LogSystem(string.Format("Failure description: {0}", m_Scanner.ErrorDescHW));
                return false;
            }

            NanoStageLimits limits = m_Scanner.GetStageLimits();
            for (int index = 0 ; index < 3 ; ++index)
            {
                // Axis values start at 1, so index 0 maps to axis value 1 and index 2 to axis
                // value 3.
                StageAxisType axis = (StageAxisType)(index+1);
                NanoMotorLimit limit = limits.GetLimit(axis);
                if( limit == null )
                {
                    SetError(string.Format("Failed to query stage limit {0}", axis));
                    return false;
                }

                LogSystem(ToString(limit, axis));
            }

            return true;
        }

        bool StopHW()
        {
            LogSystem("Stopping HW...");

            IRESULT_CODE resSysCtlrResult = m_SystemController.SystemStop();
            if (resSysCtlrResult != IRESULT_CODE.OK)
            {
                ConveySystemErrorToIC();
                SetError(string.Format("Failed to stop hardware: {0}", resSysCtlrResult));
                return false;
            }

            return true;
        }

        string ToString(NanoMotorLimit limit, StageAxisType axis)
        {
            return string.Format("Stage Limits in {0} are {1:0.0} to {2:0.0}", axis, limit.Lower, limit.Upper);
        }

        /// <summary>
        /// A stage already reported safe counts as unloaded without moving. An unsafe stage is
        /// moved to the load position only when the drawer is confirmed closed. A failed state
        /// query or an open drawer leaves the result false with m_Error set.
        /// </summary>
        internal bool UnloadCartridges()
        {
            bool bUnloaded = false;

            ISTATE iState = m_Scanner.IsStageSafe();
            if( iState == ISTATE.FAILED )
            {
                m_Error = "Failed to check stage state: " + m_Scanner.Error; 
            }
            else if( iState == ISTATE.ON )
            {
                // all cartridges have been identified as removed
                bUnloaded = true;
            }
            else if( iState == ISTATE.OFF )
            {
                ISTATE_CODE drawer = m_SystemController.IsDrawerOpen();
                if( drawer == ISTATE_CODE.FAILED )
                {
                    m_Error = "Failed to check drawer state: " + m_SystemController.Error;
                }
                else if( drawer == ISTATE_CODE.ON )
                {
                    m_Error = "Cannot unload stage with drawer open";
                }
                else
                {
                    LogSystem("Moving stage to the load position...");
                    
                    if (MoveToLoadPosition() == IRESULT.OK)
                    {
                        bUnloaded = true;
                    }
                }
            }

            return bUnloaded;
        }

        /// <summary>
        /// Always posts the time remaining. Without a pending pause it returns true at once.
        /// Otherwise it posts a Pause status, stores the stage position and blocks until the scan
        /// task resumes. Afterwards it fails on cancellation, on an open door, on a failed move
        /// back, or on a pending cartridge abort.
        /// </summary>
        internal bool WaitForResume(int timeoutPeriod)
        {
            PostScanTimeRemaining();

            if (!m_ScanTask.m_PausePending)
            {
                return true;
            }
            
            LogSystem("Paused scan at user's request");

            NanoScanStatusInfo nssInfo = new NanoScanStatusInfo();
            nssInfo.ActiveDeviceIndex = m_CurrentCartridgeIndex;
            nssInfo.EventType = NanoScanStatusType.Pause;
            nssInfo.Message = "Waiting for resume...";
            PostScanTimeRemaining(nssInfo);

            // The position is captured before waiting, so MoveSafeTo can bring the stage back to
            // it, Z included.
            NanoCoordinate scanPosition = m_Scanner.GetStagePosition();
            if (scanPosition == null)
            {
                m_Error = m_Scanner.Error;
                return false;
            }

            int timeElapsed = m_ScanTask.WaitForResume();

            // The elapsed time is in milliseconds, and integer division truncates: 4500 ms is
            // logged as 4 seconds.
            LogSystem(string.Format("Resumed scan after waiting for {0} seconds", timeElapsed/1000));

            if (m_ScanTask.m_CancellationPending)
            {
                m_Error = "Scanning cancelled by user";
                return false;
            }

            if (m_SystemController.IsDrawerOpen() == ISTATE_CODE.ON)
            {
                m_Error = "Door is not closed";
                return false;
            }

            if (!MoveSafeTo(scanPosition, true))
            {
                m_Error = "Stage could not move back into position";
                return false;
            }

            // A cartridge abort returns false without changing m_Error, and Scan handles the
            // abort.
            if (m_ScanTask.m_AbortCartridgePending)
            {
                return false;
            }

            return true;
        }

        public void LinkActiveAC(NanoAnalysisController analysisController)
        {
            m_AnalysisController = analysisController;
            // Each call adds another handler. The events go to whichever lane controller
            // RegisterForFovEvents last set.
            m_AnalysisController.FovProcessed += new NanoFovProcessedEventHandler(OnFovProcessed);
        }

        void OnFovProcessed(object sender, NanoFovProcessedEventArgs args)
        {
            m_ActiveLaneController.Apply(args);
        }

        internal void RegisterForFovEvents(LaneController surfController)
        {
            m_ActiveLaneController = surfController;
        }

        /// <summary>
        /// Sends the status through the scan task's progress report. The callers in
        /// PostScanTimeRemaining put the time remaining into the percent-complete argument. The
        /// cartridge logger also gets the event when its LogSTE flag is set.
        /// </summary>
        internal void PostScanProgress(NanoScanStatusInfo nssInfo, int nPctComplete)
        {
            ScanProgressChangedEventArgs eArgs = new ScanProgressChangedEventArgs(nPctComplete, null);
            eArgs.ScanStatusInfo = nssInfo;
            m_ScanTask.ReportProgress(eArgs);

            if ((m_CartridgeLogger != null) && m_CartridgeLogger.LogSTE)
            {
                m_CartridgeLogger.LogScanTimeEventArgs(eArgs);
            }
        }

        internal void PostScanTimeRemaining()
        {
            NanoScanStatusInfo nssInfo = new NanoScanStatusInfo(m_CurrentCartridgeIndex, "");
            PostScanTimeRemaining(nssInfo);
        }

        internal void PostScanTimeRemaining(string message)
        {
            NanoScanStatusInfo nssInfo = new NanoScanStatusInfo(m_CurrentCartridgeIndex, message);
            PostScanTimeRemaining(nssInfo);
        }

        /// <summary>
        /// Posts a cartridge action as a SystemAction status carrying a clone of the action info
        /// rather than the caller's instance. It also logs the action message, and the details when
        /// the action is known and has any.
        /// </summary>
        internal void PostScanAlert(NanoScanActionInfo aInfo)
        {
            // map back to 0-based, index-like domain
            int index = aInfo.StagePosition - 1;

            NanoScanStatusInfo nssInfo = new NanoScanStatusInfo(index, aInfo.Message);
            nssInfo.EventType = NanoScanStatusType.SystemAction;

            nssInfo.ActionInfo = aInfo.Clone() as NanoScanActionInfo;
            PostScanTimeRemaining(nssInfo);

            string message = NanoStatusHelper.GetActionMessage(aInfo);
            LogSystem(message);

            if( aInfo.ActionType != NanoScanActionType.Unknown &&
                !string.IsNullOrEmpty(aInfo.Details))
            {
                LogSystem(string.Format("Action details: {0}", aInfo.Details));
            }
        }


        /// <summary>
        /// Asks the time logic for the remaining scan time for this status and posts it as
        /// progress.
        /// </summary>
        void PostScanTimeRemaining(NanoScanStatusInfo nssInfo)
        {
            int nTimeRemainder = 0;

            m_TimeLogic.GetScanTimeRemaining(nssInfo, out nTimeRemainder);

            PostScanProgress(nssInfo, nTimeRemainder);
        }

        #endregion
    }
}
