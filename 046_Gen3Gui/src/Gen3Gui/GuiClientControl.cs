/*
 * Acts as the GUI's one shared gateway to the instrument. A single instance, built by the static
 * constructor, holds a database provider and a workflow provider, while static fields carry the
 * system configuration, localized strings and per-run flags. Initialize must run first: it loads
 * the configuration that most members dereference, loads the strings, deals with competing
 * processes and the instrument service, initializes both providers and starts the reagent-life
 * timer. Bottle checks combine monitor records from the database with live sensor queries through
 * the workflow provider. Run setup, barcode handling, file download, zipping and log e-mailing
 * build on the same two providers. Failures are reported by returning false, null, an empty string
 * or StateType.UnKnown, with the text left in m_Error and read through Error.
 */
using TalviTo.Gen3.Core;
using TalviTo.Gen3.Services;
using TalviTo.Gen3.Services.SampleTrackingMgr;
using ScriptGroup = TalviTo.Gen3.Database.ScriptGroup;
using BottleMonitor = TalviTo.Gen3.Database.BottleMonitor;
using Barcode = TalviTo.Gen3.Database.Barcode;
using SystemInformation = TalviTo.Gen3.Database.SystemInformation;
using TalviTo.Gen3.Services.WorkflowMgr;
using TalviTo.IO;
using TalviTo.IO.Filtering;
using TalviTo.Net;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Net.Mail;
using System.IO;
using System.Diagnostics;
using System.Net;
using System.Threading;
using System.Windows.Threading;
using CodeSet = TalviTo.Gen3.Database.CodeSet;
using Consumable = TalviTo.Gen3.Database.Consumable;
using ConsumableType = TalviTo.Gen3.Database.ConsumableType;
using RunFile = TalviTo.Gen3.Database.RunFile;
using Sample = TalviTo.Gen3.Database.Sample;
using SampleFile = TalviTo.Gen3.Database.SampleFile;
using Run = TalviTo.Gen3.Database.Run;
using BottleClassType = TalviTo.Gen3.Database.BottleClassType;
using ValidateBarcodeType = TalviTo.Gen3.Database.ValidateBarcodeType;
using StatusClassType = TalviTo.Gen3.Database.StatusClassType;
using ConsumableClassType = TalviTo.Gen3.Database.ConsumableClassType;
using UserAccount = TalviTo.Gen3.Database.UserAccount;
using ResultType = TalviTo.Gen3.Services.WorkflowMgr.ResultType;
using ScanType = TalviTo.Gen3.Database.ScanType;



namespace Gen3Gui
{
    /// <summary>
    /// Holds the current card and run state (DatabaseRun, CardBarcode) next to the providers.
    /// Static helpers such as EmailEnabled, SendLogs and MoveToDisk reach the providers and the
    /// logger through the shared instance.
    /// </summary>
    public class GuiClientControl
    {
        #region Constants

        /// <summary>
        /// Application name passed to Logger.Initialize, together with the log folder, when the log
        /// is first opened.
        /// </summary>
        private const string APP_NAME = "InstrumentApp";

        /// <summary>
        /// Patterns for DateTime.ToString. In them, hh is the hour on the 12-hour clock and tt,
        /// where present, adds the AM/PM designator.
        /// </summary>
        public const string ProcessTimeOnlyFormat = "hh:mm:ss";
        public const string ProcessTimeFormat     = "M/dd hh:mm tt";   
        public const string ProcessTimeFormat2    = "M/dd   hh:mm:ss tt";
        public const string ProcessTimeFormat3    = "M/dd/yyyy   hh:mm:ss tt";
        #endregion

        #region Private Members

        /// <summary>
        /// Last error text. A method that fails copies the provider's error or an exception string
        /// here, then returns false, null, an empty string or UnKnown; callers read it through
        /// Error. Only CheckBottleSensor clears it on entry. Elsewhere it may still hold text from
        /// an earlier call after a success, which matters for IsErrorNoFiles.
        /// </summary>
        private string              m_Error;
        /// <summary>
        /// Counts how many times CheckForConflictingApps has shown the conflicting-process message.
        /// Nothing in this class resets it, so the limit of three prompts applies across all calls
        /// on the instance.
        /// </summary>
        private int                 m_RetryCount;
        private DatabaseProvider    m_DBProvider;
        private WorkflowProvider    m_WFProvider;
        /// <summary>
        /// Set once by the static constructor and returned by Instance.
        /// </summary>
        private static GuiClientControl instance = null;
        #endregion

        #region Public Members

        /// <summary>
        /// Loaded by AssertSystemConfiguration during Initialize. The folder properties, Gui,
        /// DownloadData, the jam limit and many methods dereference it without a null check, so
        /// they throw until it is loaded.
        /// </summary>
        public static SystemConfiguration SysConfig = null;
        /// <summary>
        /// Created in Initialize from the configured resources folder. GetGen3String returns null
        /// while it is unset, but MapProcessType, CheckForRemovableDrive and other users
        /// dereference it directly.
        /// </summary>
        public static Gen3Strings StringResources = null;
        /// <summary>
        /// Root of the removable drive found by CheckForRemovableDrive, for example E:\. It is null
        /// or empty when no drive was found.
        /// </summary>
        public static string DriveUSB;
        #endregion

        #region Private Members

        /// <summary>
        /// Shared logger, created on first use of Log and then handed to both providers.
        /// </summary>
        private static Logger GuiLogger = null;

        public static bool ReadBarcode = false;
        private Run m_DatabaseRun = null;
        private string m_CardBarcode = null;
        /// <summary>
        /// Written by the constructor and the IsDrawerOpen setter. The IsDrawerOpen getter does not
        /// read it and asks the workflow provider each time instead.
        /// </summary>
        private StateType m_IsDrawerOpen = StateType .UnKnown;
        /// <summary>
        /// Reset to zero by ClearRunState and compared with the configured retry count by
        /// IsCloseDrawerJamLimit.
        /// </summary>
        public static int OnCloseDrawerJamCount = 0;// keep track of consecutive drawer jams on closeDrawer. Used at EndOfProcess for gui control logic.
        /// <summary>
        /// Reset to false by ClearRunState, along with the jam count.
        /// </summary>
        public static bool IsCheckStickerLimit = false;
        /// <summary>
        /// Created and started by InitializeTimers and null until then, so StartReagentLifeTimer
        /// must not be called earlier.
        /// </summary>
        private DispatcherTimer m_ReagentLifeTimer = null;
        public static BottleMonitor[] BottleMonitorList = null;


        #endregion

        #region Constructor

        /// <summary>
        /// Only creates the two providers. They cannot be used until Initialize calls their own
        /// Initialize methods.
        /// </summary>
        private GuiClientControl()
        {
            m_DBProvider = new DatabaseProvider();
            m_WFProvider = new WorkflowProvider();

            // The drawer is taken as closed at start-up. This stored value is not what the
            // IsDrawerOpen getter returns.
            m_IsDrawerOpen = StateType.Complete;
        }


        /// <summary>
        /// Static field initializers run before this body, so instance is null here and the check
        /// always passes. The runtime runs this body once, before the class is first used, which
        /// gives the process a single instance.
        /// </summary>
        static GuiClientControl()
        {
            if (instance == null)
            {
                instance = new GuiClientControl();
            }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Releases only the shared logger. The providers and the reagent timer are left as they
        /// are, and GuiLogger keeps its reference.
        /// </summary>
        public void Dispose()
        {
            if (GuiLogger != null)
            {
                GuiLogger.Dispose();
            }
        }
        public static GuiClientControl Instance
        {
            get { return instance; }
        }

        public string Error
        {
            get { return m_Error; }
        }

        public WorkflowProvider WFProvider
        {
            get { return m_WFProvider; }
        }


        public DatabaseProvider DBProvider
        {
            get { return m_DBProvider; }
        }

        public Run DatabaseRun
        {
            get { return m_DatabaseRun; }
            set { m_DatabaseRun = value; }
        }

        public string CardBarcode
        {
            get { return m_CardBarcode; }
            set { m_CardBarcode = value; }
        }

        /// <summary>
        /// Each read asks the workflow provider for the live drawer state. On UnKnown the
        /// provider's error is copied into m_Error; other states leave m_Error untouched.
        /// </summary>
        public StateType IsDrawerOpen
        {
            get
            {
                StateType stateType = m_WFProvider.IsDrawerOpen();

                if (stateType == StateType.UnKnown)
                {
                    m_Error = m_WFProvider.Error;
                }

                return stateType;
            }
            set { m_IsDrawerOpen = value; }
          
        }

        /// <summary>
        /// The folder properties read SysConfig on every call, so they reflect whatever
        /// configuration object is loaded at the time. They throw NullReferenceException before the
        /// configuration is loaded.
        /// </summary>
        public string TempFolder
        {
            get { return SysConfig.FolderInfo.TempFolder; }
        }

        public string LogFolder
        {
            get { return SysConfig.FolderInfo.LogFolder; }
        }

        public string UploadRLFFolder
        {
            get { return SysConfig.FolderInfo.UploadRLFData; }
        }
        public string UploadScriptPackagesFolder
        {
            get { return SysConfig.FolderInfo.UploadScriptPackages; }
        }

        public string DownloadRCCFolder
        {
            get { return SysConfig.FolderInfo.DownloadRCCData; }
        }

        public string DownloadLogFolder
        {
            get { return SysConfig.FolderInfo.DownloadLogData; }
        }

        /// <summary>
        /// Static shortcuts into the loaded configuration, with the same precondition as the folder
        /// properties.
        /// </summary>
        public static InstrumentGui Gui
        {
            get { return SysConfig.InstrumentGuiInfo; }
        }
        public static DownloadData DownloadData
        {
            get { return SysConfig.InstrumentGuiInfo.DownloadDataInfo; }
        }

        /// <summary>
        /// Creates the logger on first access. LogFolder comes from SysConfig, so the configuration
        /// must be loaded before anything logs. If Logger.Initialize fails, an exception carrying
        /// the logger's error is thrown. After a successful start the same logger is given to both
        /// providers, so their messages land in the same log.
        /// </summary>
        public Logger Log
        {
            get
            {
                if (GuiLogger != null)
                {
                    return GuiLogger;
                }

                GuiLogger = new Logger();
                if (!GuiLogger.Initialize(LogFolder, APP_NAME))
                {
                    throw new System.Exception(GuiLogger.Error);
                }

                if (m_WFProvider != null)
                {
                    m_WFProvider.Logger = GuiLogger;
                }
                if (m_DBProvider != null)
                {
                    m_DBProvider.Logger = GuiLogger;
                }

                return GuiLogger;
            }
        }

        /// <summary>
        /// Starts or stops the timer built in InitializeTimers. Calling it before InitializeTimers
        /// dereferences a null timer.
        /// </summary>
        public void StartReagentLifeTimer(bool bStart)
        {
            if (bStart)
            {
                m_ReagentLifeTimer.Start();
            }
            else
            {
                m_ReagentLifeTimer.Stop();
            }
        }

        /// <summary>
        /// Hands the expiry decision for the given bottle class to the database provider.
        /// </summary>
        public bool IsReagentLifeExpired(BottleClassType bct)
        {
            return m_DBProvider.IsReagentExpired(bct);
        }

        /// <summary>
        /// Builds the reagent-life timer for the immobilization bottle from the configured
        /// MonitorInterval. It then asks the database to adjust the stored life time once and only
        /// afterwards starts ticking. If the adjustment fails, the timer is created and wired but
        /// left stopped, m_Error holds the provider's error, and Initialize reports failure.
        /// </summary>
        private  bool InitializeTimers()
        {
            int interval = 0;

            interval = SysConfig.InstrumentGuiInfo.BottleLevelInfo.ImmobilizationInfo.MonitorInterval;
            m_ReagentLifeTimer = new DispatcherTimer();
            m_ReagentLifeTimer.Tick += ReagentLifeTimer_Tick;
            // The five-argument TimeSpan takes days, hours, minutes, seconds and milliseconds, so
            // MonitorInterval is in milliseconds. For example, 60000 gives one tick a minute.
            m_ReagentLifeTimer.Interval = new TimeSpan(0, 0, 0, 0, interval);

            bool bRet = m_DBProvider.AdjustReagentLifeTime(BottleClassType.Immobilization);
            if (!bRet)
            {
                m_Error = m_DBProvider.Error;
                return false;
            }

            StartReagentLifeTimer(true);

            return true;

        }

        /// <summary>
        /// Runs on the dispatcher of the thread that created the timer. Each tick asks the database
        /// to add to the immobilization reagent's life time. A failure is logged as an error; an
        /// exception is logged as a crash and swallowed, so it does not reach the dispatcher loop
        /// and the timer keeps ticking.
        /// </summary>
        private void ReagentLifeTimer_Tick(object sender, EventArgs e)
        {
            string sMethod = "ReagentLifeTimer_Tick";
            bool bRet = false;
            try
            {
                bRet = m_DBProvider.IncrementReagentLifeTime(BottleClassType.Immobilization);
                if (!bRet)
                {
                    Log.LogMessage(MessageType.Error, m_DBProvider.Error, sMethod);
                }
            }
            catch (System.Exception ex)
            {
                Log.LogMessage(MessageType.Crash, ex.ToString(), sMethod);
            }
        }

        /// <summary>
        /// Folds whole days into hours: 1 day, 3 hours and 20 minutes gives 27. A negative span
        /// gives 0, since its Days and Hours are negative. Minutes and seconds are ignored here.
        /// </summary>
        public static int GetTotalElapsedHours(TimeSpan elapsedTime)
        {
            int elapsedHours = elapsedTime.Days * 24 + elapsedTime.Hours;
            if (elapsedHours < 0)
            {
                elapsedHours = 0;
            }
            return elapsedHours;
        }

        /// <summary>
        /// Text form built on the day-folded hour count. For example, 1 day 3:20:05 gives 27 Hours,
        /// 20 Minutes, 5 Seconds.
        /// </summary>
        public static string GetTotalElapsedTime(TimeSpan elapsedTime)
        {
            string sElapsedTime = "";

            int elapsedHours = GetTotalElapsedHours(elapsedTime);

            sElapsedTime = string.Format("{0} Hours, {1} Minutes, {2} Seconds", elapsedHours, elapsedTime.Minutes, elapsedTime.Seconds);

            return sElapsedTime;
        }

        /// <summary>
        /// Clock form of the same value with two-digit padding, so 1 day 3:20:05 gives 27:20:05.
        /// The padding is only a minimum width, so 100 hours gives 100:00:00.
        /// </summary>
        public static string GetTotalElapsedTime2(TimeSpan elapsedTime)
        {
            string sElapsedTime = "";

            int elapsedHours = GetTotalElapsedHours(elapsedTime);

            sElapsedTime = string.Format("{0:00}:{1:00}:{2:00}", elapsedHours, elapsedTime.Minutes, elapsedTime.Seconds);

            return sElapsedTime;
        }

  


        /// <summary>
        /// Folds hours and days into the minute count by truncating TotalMinutes: 1 hour 15 minutes
        /// 5 seconds gives 75 Minutes, 5 Seconds. Under a minute the minute part is dropped, so 1
        /// second gives 1 Second. Exactly one minute uses the singular, 1 Minute.
        /// </summary>
        public static string GetTotalElapsedTime3(TimeSpan elapsedTime)
        {
            string sElapsedTime = "";

            int Minutes = (int)elapsedTime.TotalMinutes;
            string minutes = string.Empty;
            if (Minutes == 0)
            {
                minutes = string.Empty;
            }
            else if (Minutes == 1)
            {
                minutes = string.Format("{0} Minute, ", Minutes);
            }
            else
            {
                minutes = string.Format("{0} Minutes, ", Minutes);
            }

            string seconds = elapsedTime.Seconds == 1 ? string.Format("{0} Second", elapsedTime.Seconds) : string.Format("{0} Seconds", elapsedTime.Seconds);

            sElapsedTime = string.Format("{0}{1}", minutes, seconds);

            return sElapsedTime;
        }

        /// <summary>
        /// Returns the local time that lies elapsedTime before now, in the given pattern. For
        /// example, 90 minutes elapsed at 14:30 shows 13:00.
        /// </summary>
        public static string GetTimeOfCompletion(TimeSpan elapsedTime, string format)
        {
            DateTime now = DateTime.Now;
            now = now - elapsedTime;

            return now.ToString(format);
        }

        //added 4/28/16 for BCL bottle expiration
        public static bool IsBottleStabilityExpired(BottleMonitor bm)
        {
            // Only immobilization bottles can expire by age. Remaining days are the lifetime limit
            // minus the days since replacement, and expiry needs a negative result. With a limit
            // of 30, 30 days since replacement is not expired and 31 is.
            if (bm.BottleTypeInfo.Type == BottleClassType.Immobilization)
            {
                int tempDaysRemaining = bm.LifeTimeDaysLimit - bm.DaysSinceReplaced;
                if (tempDaysRemaining < 0)
                {
                    return true;
                }
            }

            return false;
        }

        //added 4/28/16. Calculate DaysRemaining for bottle Stability.
        public int DaysUntilEndOfLife()
        {
            // Returns the days left for the first immobilization monitor found, or 0 when that
            // count is zero or below. It returns -1 when the monitor list cannot be read or has no
            // immobilization bottle. With a limit of 30 and 30 days since replacement it returns
            // 0, while IsBottleStabilityExpired still reports that bottle as not expired.
            string sMethod = "DaysUntilEndOfLife";
            int tempDaysRemaining = -1;

            BottleMonitor[] bottleMonitorList = m_DBProvider.GetBottleMonitorsByInstrument();
            if (bottleMonitorList == null)
            {
                Log.LogMessage(MessageType.Error, m_DBProvider.Error, sMethod);
                return tempDaysRemaining;
            }

            foreach (BottleMonitor tempBM in bottleMonitorList)
            {
                if (tempBM.BottleTypeInfo.Type == BottleClassType.Immobilization)
                {
                    tempDaysRemaining = tempBM.LifeTimeDaysLimit - tempBM.DaysSinceReplaced;
                    if (tempDaysRemaining <= 0)
                    {
                        return 0;
                    }

                    return tempDaysRemaining;
                }
            }

            return -1;
        }

        /// <summary>
        /// Checks one bottle against its monitor record and sensor reading. A wash bottle fails
        /// when its sensor is triggered or no runs are left. Other bottles that have a barcode fail
        /// when the barcode is unknown or the immobilization lifetime has passed. A triggered
        /// sensor then fails the bottle unless OverrideSensorFailure is set. The override therefore
        /// only changes the outcome for non-wash bottles, because a wash bottle with a triggered
        /// sensor has already returned false.
        /// </summary>
        public static bool AreBottlesValid(BottleMonitor bm, BottleItem bi)
        {    
            if (bm.BottleTypeInfo.Type == BottleClassType.Wash)
            {
                if (bi.Sensor)  //bi.Sensor == 1 if either sensor triggered Low or Full. Normal value is 0 (not full or not low)
                {
                    return false;
                }

                if (bm.RunsLeft <= 0)
                    return false;
            }

            // A non-wash bottle without a barcode record skips both the barcode check and the age
            // check.
            if (bm.BottleTypeInfo.Type != BottleClassType.Wash)
            {
                if (bm.BarcodeInfo != null)
                {
                    if (bm.BarcodeInfo.IsValid == ValidateBarcodeType.BarcodeUnknown)
                    {
                        return false;
                    }

                    //Added 4/28/16 for BCL Bottle expiration
                    if (IsBottleStabilityExpired(bm))
                    {
                        return false;
                    }
                }
            }

            if (bi.Sensor)
            {
                if (!bm.OverrideSensorFailure)
                {
                    return false;
                }
            }

            return true;
        }

        //If "override" checkbox has been checked, return warning state.
        public StateType WarnIfLevelSensorIgnored()
        {
            // Returns Warning if any bottle monitor has the sensor override set, and Complete if
            // none has. It returns UnKnown when the list cannot be read; in that case the
            // provider's error is logged but not stored in m_Error.
            string sMethod = "WarnIfLevelSensorIgnored";
            
            BottleMonitor[] bottleMonitorList = m_DBProvider.GetBottleMonitorsByInstrument();
            if (bottleMonitorList == null)
            {
                Log.LogMessage(MessageType.Error, m_DBProvider.Error, sMethod);
                return StateType.UnKnown;
            }

            foreach (BottleMonitor tempBM in bottleMonitorList)
            {
                if (tempBM.OverrideSensorFailure)
                {
                    return StateType.Warning;
                }
            }

            return StateType.Complete;
        }

        //if Bottle is Alert state or needs replacing, warn user to replace. 
        public StateType IsBottleAlert()
        {
            // Walks the monitors and returns Warning at the first one that needs attention. The
            // checks run in this order: a live sensor result other than Complete (skipped when the
            // override is set), the monitor's own IsAlert flag, fewer than one run left, and, for
            // non-wash bottles, an unknown or invalid barcode or an expired lifetime. UnKnown
            // means the list could not be read; Complete means every monitor passed.
            string sMethod = "IsBottleAlert";
            StateType stateType = StateType.Complete;
            BottleMonitor[] bottleMonitorList = m_DBProvider.GetBottleMonitorsByInstrument();

            if (bottleMonitorList == null)
            {
                Log.LogMessage(MessageType.Error, m_DBProvider.Error, sMethod);
                return StateType.UnKnown;
            }

            Barcode barcode = null;

            foreach (BottleMonitor tempBM in bottleMonitorList)
            {
                barcode = tempBM.BarcodeInfo;
                // Reset for each bottle, so a sensor result from an earlier monitor cannot carry
                // over when the current one has its override set.
                stateType = StateType.Complete;

                //Added 4/28/16 CheckBottleSensor should notneed IsSensor bool to compare to 0 or 1 b/c AppSensor value is returend by SensorCheck called on instru.
                if (!tempBM.OverrideSensorFailure)
                {
                    // Queries the instrument, so each bottle without the override costs one sensor
                    // call. An UnKnown sensor result also counts as a warning below.
                    stateType = CheckBottleSensor(tempBM.BottleTypeInfo.Type);
                }

                //draw back of this is, if user is replacing hybtray or drain, then this will trigger a bottle sensor issue. Need to trigger notification only if user is replacing bottles, not other consumables.
                if (stateType != StateType.Complete || tempBM.IsAlert)
                {
                    return StateType.Warning;
                }

                //User replaced Lot with new full lot. (RunsLeft <= value)
                if (tempBM.RunsLeft < 1)
                {
                    return StateType.Warning;
                }

                if (tempBM.BottleTypeInfo.Type != BottleClassType.Wash)
                {
                    if (barcode != null && barcode.IsValid == ValidateBarcodeType.BarcodeUnknown)
                    {
                        return StateType.Warning;
                    }

                    if (barcode != null && barcode.IsValid == ValidateBarcodeType.BarcodeInvalid)
                    {
                        return StateType.Warning;
                    }

                    //Added 4/28/16 for BCL Bottle expiration
                    if (IsBottleStabilityExpired(tempBM))
                    {
                        return StateType.Warning;
                    }
                }
            }

            return StateType .Complete;


        }

        /// <summary>
        /// Returns true as soon as a non-wash bottle without the override gives a sensor result
        /// other than Complete, including UnKnown when the instrument query fails. It returns false
        /// when no bottle does, and also when the monitor list cannot be read, so a read failure
        /// looks like no trigger to the caller.
        /// </summary>
        public bool IsLevelSensorTriggered()
        {
            string sMethod = "IsLevelSensorTriggered";
            StateType stateType = StateType.Complete;

            BottleMonitor[] bottleMonitorList = m_DBProvider.GetBottleMonitorsByInstrument();
            if (bottleMonitorList == null)
            {
                Log.LogMessage(MessageType.Error, m_DBProvider.Error, sMethod);
                return false;
            }

            foreach (BottleMonitor tempBM in bottleMonitorList)
            {
                if (tempBM.BottleTypeInfo.Type != BottleClassType.Wash)
                {
                    //mod for never attempt to SensorCheck if AppSensor is true.
                    if (!tempBM.OverrideSensorFailure)
                    {
                        stateType = CheckBottleSensor(tempBM.BottleTypeInfo.Type);
                        if (stateType != StateType.Complete)
                        {
                            return true;
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Maps the database bottle class to the instrument bottle type and reads the matching
        /// sensor: the full sensor for the waste bottle and the low sensor for all others. m_Error
        /// is cleared first, so after the call it is either empty or describes this check's UnKnown
        /// result.
        /// </summary>
        public StateType CheckBottleSensor(BottleClassType bct)
        {
            m_Error = string.Empty;

            StateType stateType = StateType.Complete;    
            BottleType btct = Helpers.MapBottleType(bct);

            if (btct == BottleType.Waste)
            {
                stateType = m_WFProvider.IsWasteBottleFull();
            }
            else
            {
                stateType = m_WFProvider.IsBottleLow(btct);
            }

            if (stateType == StateType.UnKnown)
            {
                m_Error = string.Format("Failed to check {0} bottle level. {1}", btct, m_WFProvider.Error);
            }

            return stateType;
        }

        //Called in Maintenance(Bottle Monitor Window) PreviewMouseLeftButtonUp event for all Bottle Buttons, but does not appear to be called in GUI Control Window.
        public StateType CheckBottlePresent(BottleClassType bct)
        {
            // Asks the instrument whether the bottle is present. Unlike CheckBottleSensor it does
            // not clear m_Error first, so on any result other than UnKnown, m_Error keeps what it
            // held before.
            StateType stateType = StateType.Complete;
            BottleType btct = Helpers.MapBottleType(bct);

            stateType = m_WFProvider.IsBottlePresent(btct);
            if (stateType == StateType.UnKnown)
            {
                m_Error = string.Format("Failed to check if {0} bottle present. {1}", btct, m_WFProvider.Error);
                return StateType.UnKnown;
            }

            return stateType;
        }

        /// <summary>
        /// Looks up the in-memory monitor for the bottle class from the bottle monitor window and
        /// asks the database to roll it back. It then writes an audit line with the VolumeLeft on
        /// that object after the call. A missing monitor or a failed rollback sets m_Error, logs it
        /// and returns false.
        /// </summary>
        public bool RollbackBottleLogic(BottleClassType bct)
        {
            string sLogMsg = string.Empty;

            BottleMonitor bm = Gen3Gui.Windows.MonitorBottlesWindow.LookupBottleMonitor(bct);
            if (bm == null)
            {
                m_Error = string.Format("Invalid {0} bottle monitor.", bct);
                Log.LogMessage(MessageType.Error, m_Error);
                return false;
            }

            bool bRet = m_DBProvider.RollbackBottleMonitor(bm);

            if (!bRet)
            {
                m_Error = m_DBProvider.Error;
                Log.LogMessage(MessageType.Error, m_Error);
                return false;
            }

            sLogMsg = string.Format("Rollback bottle volume: {0}={1},", bct, bm.VolumeLeft);//Changed 7/15/16 instr did not log
            Log.LogMessage(MessageType.Audit, sLogMsg);
            return true;
        }

        /// <summary>
        /// Resets a bottle's monitor in the database, then restores several fields on the in-memory
        /// monitor from a copy taken beforehand. The audit text is built before the restore, so it
        /// records the VolumeLeft the reset left on the object.
        /// </summary>
        public bool ResetBottleLogic(BottleClassType bct)
        {
            BottleMonitor bm = null;
            string sLogMsg = string.Empty;

            bm = Gen3Gui.Windows.MonitorBottlesWindow.LookupBottleMonitor(bct);
            if (bm == null)
            {
                m_Error = string.Format("Invalid {0} bottle monitor.", bct);
                Log.LogMessage(MessageType.Error, m_Error);
                return false;
            }

            // Snapshot made with BottleMonitor's copy constructor before the reset, so the fields
            // below can be copied back afterwards.
            BottleMonitor bmOld = new BottleMonitor(bm);

            bool bRet = m_DBProvider.ResetBottleMonitor(bm);

            if (!bRet)
            {
                m_Error = m_DBProvider.Error;
                Log.LogMessage(MessageType.Error, m_Error);
                return false;
            }

            sLogMsg = string.Format("Reset bottle volume: {0}={1}", bct, bm.VolumeLeft);

            // OverrideSensorFailure, DaysSinceReplaced, InstrumentTime and VolumeLeft are set back
            // on the in-memory object only; no database call follows in this method.
            bm.OverrideSensorFailure = bmOld.OverrideSensorFailure;//NA is 0 

            
            bm.DaysSinceReplaced = bmOld.DaysSinceReplaced;
            bm.InstrumentTime = bmOld.InstrumentTime;
            bm.VolumeLeft = bmOld.VolumeLeft;

            Log.LogMessage(MessageType.Audit, sLogMsg);

            return true;
        }


        /// <summary>
        /// Reloads the current run from the database by name. Whatever the lookup returns replaces
        /// the field, including null when the run is not found. Nothing happens when there is no
        /// current run.
        /// </summary>
        public void SyncRunInfo()
        {
            if (m_DatabaseRun != null)
            {
                m_DatabaseRun = m_DBProvider.GetRunByFilter(FilterType.RunName, m_DatabaseRun.Name);
            }
        }
        /// <summary>
        /// Clears per-card state before a new card: the sticker-limit flag, the close-drawer jam
        /// count and the barcode. DatabaseRun becomes a new empty Run with an empty Consumable as
        /// its card, so later reads of DatabaseRun.CardInfo find an object rather than null.
        /// </summary>
        public void ClearRunState()
        {
            IsCheckStickerLimit = false;
            OnCloseDrawerJamCount = 0;
            m_DatabaseRun = new Run();
            m_DatabaseRun.CardInfo = new Consumable();
            m_CardBarcode = "";
        }





        /// <summary>
        /// Looks up localized text for the workflow and message id, with args filled in. It returns
        /// null instead of throwing when called before Initialize has loaded the strings.
        /// </summary>
        public static string GetGen3String(WorkflowType wt, string id, string[] args)
        {
            if (StringResources == null)
            {
                return null;
            }

            return StringResources.GetText(wt, id, args);
        }

        /// <summary>
        /// Maps a barcode validation result to the error id shown to the user. An unreadable
        /// sticker gives CardStickerNotRead only when the AutoBarcode setting is NONE, in any
        /// letter case. An unset setting counts as Auto and, like any other value, gives the
        /// auto-generation variant. NotUnique and BarcodeInvalid have fixed ids, and every other
        /// result, Valid included, gives ErrorID.Unknown.
        /// </summary>
        public static ErrorID GetBarcodeReadErrorID(ValidateBarcodeType vbt)
        {
            ErrorID errorId = ErrorID.Unknown;

            switch(vbt)
            {
                case ValidateBarcodeType.BarcodeUnknown:
                    string sStrategy = SysConfig.InstrumentGuiInfo.QuickStartInfo.AutoBarcode ?? "Auto";
                    if (sStrategy.Equals("NONE", StringComparison.CurrentCultureIgnoreCase))
                    {
                        errorId = ErrorID.CardStickerNotRead;
                    }
                    else
                    {
                        errorId = ErrorID.CardStickerNotRead_AutoGeneration;
                    }
                    break;
                case ValidateBarcodeType.NotUnique:
                    errorId = ErrorID.CardStickerReadFail;
                    break;
                case ValidateBarcodeType.BarcodeInvalid:
                    errorId = ErrorID.CardStickerUnsupported;
                    break;
            }

            return errorId;

        }

        /// <summary>
        /// Start/Stop windows service via Service Control Manager (SCM)
        /// AKA - No more RIDICULOUS web service to start windows service
        ///       that doesn't time out
        /// </summary>
        /// <param name="bStart">True=start, False=stop</param>
        /// <param name="srvc">Service to start or stop</param>
        /// <param name="err">return: error string</param>
        /// <returns>True = success</returns>
        public static bool StartStopService(bool bStart, string srvc, bool bForce, ref string err)
        {
            // Works through the service control manager wrapper. It returns true whenever the
            // service ends in the requested state or there is nothing to do: not installed,
            // already running without force, or already stopped. In those cases err still gets an
            // explanatory note, which Initialize writes to the log. Starting with bForce on a
            // running service stops it and starts it again. Any exception returns false with the
            // full exception text.
            bool bRet = false;

            try
            {
                using (NanoServiceMgr scm = new NanoServiceMgr())
                {
                    if (!scm.IsServiceInstalled(srvc))
                    {
                        err = string.Format("Service '{0}' is NOT installed. StartService={1}.", srvc, bStart);
                        return true; // just return TRUE
                    }

                    // START?
                    if (bStart)
                    {
                        if (scm.IsServiceRunning(srvc))
                        {
                            // Forced restart: if the stop fails, the method returns false before
                            // any start is attempted.
                            if (bForce)
                            {
                                bRet = scm.ServiceStop(srvc);
                                if (!bRet)
                                {
                                    err = scm.Error;
                                    return false;
                                }
                            }
                            else
                            {
                                err = string.Format("Service '{0}' is already running. StartService={1}.", srvc, bStart);
                                return true;
                            }
                        }
                        bRet = scm.ServiceStart(srvc);
                        if (!bRet)
                        {
                            err = scm.Error;
                        }
                        return bRet;
                    }

                    // STOP
                    if (!scm.IsServiceRunning(srvc))
                    {
                        err = string.Format("Service '{0}' is already stopped. StartService={1}.", srvc, bStart);
                        return true; // just return TRUE
                    }
                    bRet = scm.ServiceStop(srvc);
                    if (!bRet)
                    {
                        err = scm.Error;
                    }
                    return bRet;
                }
            }
            catch (Exception ex)
            {
                err = ex.ToString();
                return false;
            }
        }

        /// <summary>
        /// Keeps asking user to insert usb drive until they give up
        /// </summary>
        /// <param name="parent">Parent window for dialogs</param>
        /// <returns>True if usb drive found, false=user gave up</returns>
        public static bool CheckForRemovableDrive(System.Windows.Window parent)
        {
            // Loops until a ready removable drive is found and stores its root in DriveUSB. Only
            // an explicit No in the confirm dialog ends the loop with false; Yes, or a dialog
            // closed without an answer (null), searches again. DriveUSB is cleared first, so a
            // cancel leaves it null or empty.
            string sTitle = StringResources.GetText(TalviTo.Gen3.Core.WorkflowType.Application, ControlElementType.Instrument);
            string yesButtonText = StringResources.GetText(TalviTo.Gen3.Core.WorkflowType.Application, ControlElementType.Button);
            string noButtonText = StringResources.GetText(TalviTo.Gen3.Core.WorkflowType.Application, ControlElementType.Cancel);

            DriveUSB = string.Empty;

            do
            {
                DriveUSB = FindRemovableDrive();
                if (string.IsNullOrEmpty(DriveUSB))
                {
                    string sBody = StringResources.GetText(TalviTo.Gen3.Core.WorkflowType.Gen3Error, (ErrorID.USBDriveNotFound).ToString()) ;
                    bool? bRetVal = Gen3Gui.Windows.MainWindow.ShowConfirm(parent, sTitle, sBody, yesButtonText, noButtonText);
                    if (bRetVal.HasValue && !bRetVal.Value)
                    {
                        // User changed their mind - that's ok
                        return false;
                    }
                    continue;
                }
                break;
            } while (true);
            
            return true;

        }

        /// <summary>
        /// Returns the root name of the first drive that is both removable and ready, in the order
        /// DriveInfo.GetDrives lists them, for example E:\. It returns null when there is none,
        /// which callers test with IsNullOrEmpty.
        /// </summary>
        public static string FindRemovableDrive()
        {
            string drive_name = null;
            DriveInfo[] list_drives = DriveInfo.GetDrives();
            foreach (DriveInfo drive in list_drives)
            {
                if (drive.DriveType == DriveType.Removable &&
                    drive.IsReady)
                {
                    drive_name = drive.Name;
                    break;
                }
            }

            return drive_name;
        }

        /// <summary>
        /// Zips the given files into folder as nameKey_ft.ZIP. For nameKey Run7_A and FileType RCC
        /// that is folder\Run7_A_RCC.ZIP, and the filter Run7_A_*.RCC is passed to the archiver.
        /// The password is applied only when secureArchive is true and pwd is non-empty. With
        /// deflate, CreateZipFileDeflated is used, given the folder with a trailing backslash and
        /// copying to temp; otherwise CreateZipFile gets the bare list. The computed path is
        /// returned; no result from the archiver is examined here.
        /// </summary>
        public string ArchiveFiles(string folder, string nameKey, List<string> files, FileType ft, bool secureArchive = false, string pwd = null, bool deflate = false)
        {
            string dst = string.Format("{0}\\{1}_{2}.ZIP", folder, nameKey, ft);

            string filter = string.Format("{0}_*.{1}", nameKey, ft);

            using (NanoArchiveFile NAF = new NanoArchiveFile(folder, dst, filter))
            {
                if (secureArchive && !string.IsNullOrEmpty(pwd))
                {
                    NAF.Password = pwd;
                }

                NAF.ArchiveType = TalviTo.IO.Constants.ArchiveFileType.ArchiveZip;
                if (deflate)
                {
                    NAF.CreateZipFileDeflated(folder + "\\", new ArrayList(files), true);
                }
                else
                {
                    NAF.CreateZipFile(files.ToArray());
                }
            }

            return dst;
        }

        /// <summary>
        /// Static variant for system logs. The name is run, then the current time as
        /// yyyyMMdd_HHmmss, then _SYSLOGS.ZIP, and no file filter is passed. The password is used
        /// whenever it is non-empty, and the deflated method is always used, with CopyToTemp passed
        /// through.
        /// </summary>
        public static string ArchiveFiles(string folder, string run, ArrayList files, string pwd, bool CopyToTemp = true)
        {
            string dst = string.Format("{0}\\{1}_{2}{3}", folder, run, DateTime.Now.ToString("yyyyMMdd_HHmmss"), "_SYSLOGS.ZIP");

            string filter = null;

            using (NanoArchiveFile NAF = new NanoArchiveFile(folder, dst, filter))
            {
                if (!string.IsNullOrEmpty(pwd))
                {
                    NAF.Password = pwd;
                }

                NAF.ArchiveType = TalviTo.IO.Constants.ArchiveFileType.ArchiveZip;

                NAF.CreateZipFileDeflated(folder + "\\", files, CopyToTemp);
            }

            return dst;
        }

        /// <summary>
        /// Exports only the current month's logs. For each subfolder of srcLogFolder it looks for a
        /// folder named by the current year and month (yyyy-MM). If that exists, it is exported to
        /// TempFolder\ServiceLogs\&lt;subfolder&gt;\&lt;month&gt;, and that folder is handed with
        /// the shared list to Logger.AddFilesToZip. Subfolders without a current-month folder are
        /// skipped. The first export failure or any exception returns null with m_Error set.
        /// </summary>
        private List<string> GetServiceLogs(string dstLogFolder, string srcLogFolder)
        {
            string err = "";
            List<string> files = new List<string>();

            try
            {
                string dst = "";
                string src = "";
                string sCurMonth = System.DateTime.Now.ToString("yyyy-MM");
                string sFolder = string.Format("{0}\\{1}", TempFolder, DownloadLogFolderType.ServiceLogs);
                if (!Directory.Exists(sFolder))
                {
                    Directory.CreateDirectory(sFolder);
                }

                DirectoryInfo diSrc = new DirectoryInfo(srcLogFolder);
                DirectoryInfo diDst = new DirectoryInfo(sFolder);

                DirectoryInfo[] subDir = diSrc.GetDirectories();
                foreach (DirectoryInfo di in subDir)
                {
                    src = string.Format(@"{0}\{1}", di.FullName, sCurMonth);
                    dst = string.Format(@"{0}\{1}\{2}", sFolder, di.Name, sCurMonth);
                    if (Directory.Exists(src))
                    {
                        if (!Logger.ExportLogs(src, dst, ref err))
                        {
                            m_Error = string.Format("Failed to export service logs: {0}", err);
                            return null;
                        }
                        Logger.AddFilesToZip(dst, 0, files);
                    }
                }

                return files;
            }
            catch (Exception ex)
            {
                m_Error = string.Format("Exception exporting service logs: {0}", ex.ToString());
                return null;
            }
        }
        /// <summary>
        /// Finds the run by name, lists its CSV documents and downloads each into TempFolder,
        /// returning the local paths. A failed run lookup or any failed download returns null with
        /// the provider's error in m_Error. A null document list gives an empty list instead.
        /// </summary>
        public List<string> GetRunLogsArchive(string run, FileType ft)
        {
            string sFile = "";

            List<string> files = new List<string>();

            try
            {
                Run rn = m_DBProvider.GetRunByFilter(FilterType.RunName, run);
                if (rn == null)
                {
                    m_Error = m_DBProvider.Error;
                    return null;
                }

                RunFile[] runFiles = m_DBProvider.ListRunDocuments(rn, FileType.CSV);
                if (runFiles != null)
                {
                    // Sorted by CreatedDate descending, so the returned list starts with the
                    // newest log.
                    IEnumerable<RunFile> sortedRun = from r in runFiles
                                                     orderby r.CreatedDate descending
                                                     select r;

         
                    foreach (RunFile runFile in sortedRun)
                    {
                        sFile = m_DBProvider.DownloadDocument(TempFolder, runFile.DocumentID, runFile.Name);
                        if (string.IsNullOrEmpty(sFile))
                        {
                            m_Error = m_DBProvider.Error;
                            return null;
                        }

                        files.Add(sFile);
                    }
                }

                return files;
            }
            catch (Exception ex)
            {
                m_Error = string.Format("Exception exporting run logs: {0}", ex.ToString());
                return null;
            }
        }

        /// <summary>
        /// Downloads every sample file of type ft uploaded for the run into DataLogFolder and
        /// returns the local paths. A null file list or any failed download returns null with the
        /// provider's error in m_Error, so one bad file discards the whole set. An empty file list
        /// gives an empty result.
        /// </summary>
        public List<string> GetRunDataFiles(string DataLogFolder, string run, FileType ft)
        {
            try
            {
                SampleFile[] files = m_DBProvider.GetFilesByFilter(FilterType.RunName, run, ft, DateFilterType.ByUploaded);
                if (files == null)
                {
                    m_Error = m_DBProvider.Error;
                    return null;
                }

                List<string> dataFiles = new List<string>();

                string sFile = "";
                foreach (SampleFile file in files)
                {
                    sFile = m_DBProvider.DownloadDocument(DataLogFolder, file.DocumentID, file.Name);
                    if (string.IsNullOrEmpty(sFile))
                    {
                        m_Error = m_DBProvider.Error;
                        return null;
                    }

                    dataFiles.Add(sFile);
                }

                return dataFiles;
            }
            catch (Exception ex)
            {
                m_Error = string.Format("Exception exporting run data files: {0}", ex.ToString());
                return null;
            }
        }

        /// <summary>
        /// Recognizes a failure whose stored text contains "No files", so callers can tell an empty
        /// result from other errors. The test is case-sensitive and depends on the wording of the
        /// provider's error.
        /// </summary>
        public bool IsErrorNoFiles()
        {
            if (!string.IsNullOrEmpty(m_Error) && m_Error.Contains("No files"))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Downloads the run's result files into TempFolder\RCCFiles for RCC, or
        /// TempFolder\RLFFiles for any other type. It zips them into TempFolder under the run name
        /// plus a timestamp, then deletes files matching *.ft from the staging folder. For run R7
        /// and RCC the archive is TempFolder\R7_&lt;yyyy-MM-dd_HHmmss&gt;_RCC.ZIP. Returns null
        /// when the download fails, with m_Error already set, or on an exception.
        /// </summary>
        public string GetRunResultsArchive(string run, FileType ft)
        {
            string resultFile = null;
            string sFilter = "*.*";

            DownloadLogFolderType dlft = (ft == FileType.RCC) ? DownloadLogFolderType.RCCFiles : DownloadLogFolderType.RLFFiles;

            try
            {
                string DataLogFolder = string.Format(@"{0}\{1}", TempFolder, dlft);
                if (!Directory.Exists(DataLogFolder))
                {
                    Directory.CreateDirectory(DataLogFolder);
                }

                List<string> files = GetRunDataFiles(DataLogFolder, run, ft);
                if (files == null)
                {
                    return null;
                }

                bool bRet = false;
                string sResultFile = "";
                string nameKey = string.Concat(run, "_", DateTime.Now.ToString("yyyy-MM-dd_HHmmss"));

                sResultFile = ArchiveFiles(TempFolder, nameKey, files, ft, false, null, false);


                resultFile = sResultFile;
                sFilter = string.Format("*.{0}", ft);
                // The delete writes into m_Error by reference, so m_Error may change even when an
                // archive path is returned.
                bRet = Logger.DeleteAllFiles(DataLogFolder, sFilter, ref m_Error);
                return resultFile;
            }
            catch (Exception ex)
            {
                m_Error = string.Format("Exception archiving card result files: {0}", ex.ToString());
                return null;
            }
        }

        //adjust the length of the quickstart barcode sticker to the length of the quickstart
        public string GetNextQuickStartBarcode(string barcode)
        {
            // look up the next barcode
            string results = null;
            // Finds the smallest positive number, zero-padded to the length of the given barcode,
            // that is not yet used as a disposable consumable. For a 6-character barcode the
            // candidates are 000001, 000002 and so on. A number wider than the padding just grows
            // longer. Length is read before the try, so a null barcode throws to the caller; an
            // exception inside the loop returns null with m_Error set.
            int next = 1;
            int length = barcode.Length;

            try
            {
                bool exists = false;
                while (true)
                {
                    results = next.ToString("D" + length.ToString());
                    // Casting one enum to another converts by underlying value. This relies on
                    // Disposable having the same number in both ConsumableClassType enums, and the
                    // same holds for the other cross-enum casts in this class.
                    exists = m_DBProvider.ConsumableExists(results, (TalviTo.Gen3.Services.SampleTrackingMgr.ConsumableClassType)ConsumableClassType.Disposable);
                    if(!exists)
                    {
                        break;
                    }
                    ++next;
                }
            return results;
            }
            catch (Exception ex)
            {
                m_Error = ex.ToString();
                return null;
            }
        }

        /// <summary>
        /// Asks the database for the next run name for the prefix and stores it in qsi.RunName. An
        /// empty name counts as failure and copies the provider's error; an exception returns false
        /// with its text.
        /// </summary>
        public bool GetNextQuickStartRun(QuickStartItem qsi)
        {
            string sRunName = string.Empty;
            try
            {
                sRunName = m_DBProvider.GetNextRunName(qsi.RunPrefix);
                if (sRunName == string.Empty)
                {
                    m_Error = m_DBProvider.Error;
                    return false;
                }

                qsi.RunName = sRunName;
                return true;
            }
            catch (Exception ex)
            {
                m_Error = ex.ToString();
                return false;
            }

        }


        /// <summary>
        /// Builds an unsaved run from quick-start settings. The named code set and user must both
        /// exist. The run starts active in Hybridization status with the given script group, and
        /// its card is a disposable consumable carrying the quick-start barcode. Returns null with
        /// m_Error set when a lookup fails or any step throws.
        /// </summary>
        public Run CreateQuickRunTemplate(QuickStartItem qsi, ScriptGroup sg)
        {
            Run quickRun = null;

            try
            {
                CodeSet codeSet = null;
                codeSet = m_DBProvider.GetCodeSet(qsi.Codeset);
                if (codeSet == null)
                {
                    m_Error = m_DBProvider.Error;
                    return null;
                }

                UserAccount user = null;
                user = m_DBProvider.GetUserAccount(qsi.User);
                if (user == null)
                {
                    m_Error = m_DBProvider.Error;
                    return null;
                }

                quickRun = new Run(qsi.RunName);
                quickRun.Active = (int)BitEnumType.ON;

                quickRun.Status = StatusClassType.Hybridization;

                quickRun.Comments = qsi.Comments == null ? string.Empty : qsi.Comments;


                //default to logged-in user
                if (!string.IsNullOrEmpty(user.Email))
                {
                    // Notification fields are filled only when the user has an e-mail address.
                    // Each holds the user's name when its option is on and is empty otherwise;
                    // with no address, both stay unset.
                    quickRun.NotificationProgress = string.Empty;
                    if (qsi.NotificationProgress)
                    {
                        quickRun.NotificationProgress = user.Name;
                    }

                    quickRun.NotificationReport = string.Empty;
                    if (qsi.NotificationReport)
                    {
                        quickRun.NotificationReport = user.Name;
                    }

                }
                

                quickRun.UserInfo = user;
                quickRun.PostHybInfo.ProtocolScript = sg;

                ConsumableType consumableType = new ConsumableType();
                consumableType.DisposableType = ConsumableClassType.Disposable;
                quickRun.CardInfo = new Consumable(qsi.CardBarcode, consumableType);

                string sSampleName = string.Empty;

                Sample wcfSample = null;
                // One sample per lane: the array is zero-based while lane ids run from 1 to
                // SampleCount. A SampleCount of 0 gives a run with no samples.
                quickRun.SampleList = new Sample[qsi.SampleCount];
                for (int i = 1; i <= qsi.SampleCount; i++)
                {

                    wcfSample = new Sample();
                    
                    // With increment on, numbers below 10 are padded to two digits. Prefix S gives
                    // S01 to S09, then S10, S11 and onward, and S100 for the hundredth sample.
                    // With increment off, every sample gets the same prefix plus suffix.
                    if(qsi.SampleIncrement)
                    {
                        if(i < 10)
                        {
                            sSampleName = string.Format("{0}0{1}", qsi.SamplePrefix, i);
                        }
                        else
                        {
                            sSampleName = string.Format("{0}{1}", qsi.SamplePrefix, i);
                        }
                    }
                    else
                    {

                        sSampleName = string.Format("{0}{1}", qsi.SamplePrefix, qsi.SampleSuffix);
                    }

                    wcfSample.Name = sSampleName;

                    wcfSample.Comments = qsi.Comments == null ? string.Empty : qsi.Comments;
                    wcfSample.CodeSetInfo = codeSet;
                    wcfSample.UserInfo = user;
                    wcfSample.Active = (int)BitEnumType.ON;
                    wcfSample.LaneID = i;

                    // Every sample gets the quick-start FOV count and Fast scan mode.
                    // GetRunScanMode and GetRunScanResolution later read these values back from
                    // the first sample.
                    wcfSample.FovCount = qsi.Fov;
                    wcfSample.ScanInfo.Type = ScanType.Fast;
                    wcfSample.ScanInfo.Name = ScanType.Fast.ToString();

                    quickRun.SampleList[i - 1] = wcfSample;
                }


                return quickRun;
            }
            catch (Exception ex)
            { 
                m_Error = ex.ToString();
                return null;
            }

        }

        /// <summary>
        /// Stamps the user on the run and on each sample, then creates the run only if none with
        /// that name exists. An existing run is left untouched and the method returns true. After
        /// creation, the template's card is put on the returned run and the simulated post-hyb
        /// steps run.
        /// </summary>
        public bool CreateQuickRun(Run wcfRun, UserAccount wcfUser)
        {
            string sMethod = "CreateQuickRun";
            bool bRet = true;

            try
            {
                wcfRun.UserInfo = wcfUser;
                foreach (Sample sample in wcfRun.SampleList)
                {
                    sample.UserInfo = wcfUser;
                }

                Run run = m_DBProvider.GetRunByFilter(FilterType.RunName, wcfRun.Name);
                if (run == null)
                {
                    run = m_DBProvider.RunCreate(wcfRun);
                    if (run == null)
                    {
                        m_Error = m_DBProvider.Error;
                        return false;
                    }

                    // Copies the card from the template onto the run returned by RunCreate before
                    // the run is passed on.
                    run.CardInfo = wcfRun.CardInfo;


                    
                    bRet = SimulatePostHyb(run);
                    if (!bRet)
                    {
                        return false;
                    }

                }

                return true;
            }
            catch (Exception ex)
            {
                m_Error = ex.ToString();
                Log.LogMessage(MessageType.Crash, m_Error, sMethod);

                return false;
            }
        }
        /// <summary>
        /// Returns the next run name for the given script name. On failure the result is empty and
        /// m_Error gives the reason.
        /// </summary>
        public string GetNextServiceRunName(string ScriptName)
        {
            string sRunName = string.Empty;
            try
            {
                sRunName = m_DBProvider.GetNextRunName(ScriptName);
                if (sRunName == string.Empty)
                {
                    m_Error = m_DBProvider.Error;
                }

                return sRunName;
            }
            catch (Exception ex)
            {
                m_Error = ex.ToString();
                return sRunName;
            }

        }


        /// <summary>
        /// Does nothing unless post-hyb simulation is turned on in the configuration. When it is,
        /// the method attaches reagent consumables, then moves the run through Washing and then
        /// Scanning processing. It stops at the first failure with the provider's error in m_Error.
        /// </summary>
        private bool SimulatePostHyb(Run wcfRun) 
        {
            bool bRet = true;

            if (SysConfig.SimulateInfo.SimulatePostHyb)
            {
                bRet = AssignReagentInfo(wcfRun);
                if (!bRet)
                {
                    m_Error = m_DBProvider.Error;
                    return false;
                }

                bRet = m_DBProvider.PostHybProcessing(wcfRun, (TalviTo.Gen3.Services.SampleTrackingMgr.StatusClassType)StatusClassType.Washing);
                if (!bRet)
                {
                    m_Error = m_DBProvider.Error;
                    return false;
                }

                bRet = m_DBProvider.PostHybProcessing(wcfRun, (TalviTo.Gen3.Services.SampleTrackingMgr.StatusClassType)StatusClassType.Scanning);
                if (!bRet)
                {
                    m_Error = m_DBProvider.Error;
                    return false;
                }
            }

            return true;
        }

        //not required if CodeSet script doesn't use ReagentInfo on the QStart script
        private bool AssignReagentInfo(Run wcfRun)
        {
            // Loads the cleaning, elution and immobilization reagent consumables in that order and
            // attaches each to the run. The first null result stops with the provider's error, so
            // later reagents are not fetched.
            try
            {
                wcfRun.CleaningInfo = m_DBProvider.GetConsumable((TalviTo.Gen3.Services.SampleTrackingMgr.ConsumableClassType)ConsumableClassType.Cleaning, DateFilterType.ByUploaded);
                if (wcfRun.CleaningInfo == null)
                {
                    m_Error = m_DBProvider.Error;
                    return false;
                }

                wcfRun.ElutionInfo = m_DBProvider.GetConsumable((TalviTo.Gen3.Services.SampleTrackingMgr.ConsumableClassType)ConsumableClassType.Elution, DateFilterType.ByUploaded);
                if (wcfRun.ElutionInfo == null)
                {
                    m_Error = m_DBProvider.Error;
                    return false;
                }

                wcfRun.ImmobilizationInfo = m_DBProvider.GetConsumable((TalviTo.Gen3.Services.SampleTrackingMgr.ConsumableClassType)ConsumableClassType.Immobilization, DateFilterType.ByUploaded);
                if (wcfRun.ImmobilizationInfo == null)
                {
                    m_Error = m_DBProvider.Error;
                    return false;
                }

                return true;
            }
            catch (Exception ex)
            {
                m_Error = ex.ToString();
                return false;
            }
        }

        /// <summary>
        /// Reads the configuration file only while SysConfig is not yet loaded, so later calls
        /// reuse the first result. A failed read throws with the reader's error, or with a generic
        /// message when the reader gave none.
        /// </summary>
        private void AssertSystemConfiguration()
        {
            if (SysConfig == null)
            {
                string err = string.Empty;
                SysConfig = SystemConfiguration.ReadSettings(ref err);
                if (SysConfig == null)
                {
                    if (string.IsNullOrEmpty(err))
                    {
                        err = "Failed to read SystemConfiguration file.";
                    }
                    throw new System.Exception(err);
                }

            }

        }
        /// <summary>
        /// Start-up sequence whose order matters. The configuration must be loaded before strings,
        /// logging and folder access. Conflicting processes are checked before the instrument
        /// service is started, and their presence forces that service to restart. The database and
        /// workflow providers come next, and the reagent timer last, since it uses the database
        /// provider. Any failure returns false with m_Error set; an exception is caught and its
        /// text stored.
        /// </summary>
        public bool Initialize()
        {
            string sMethod = "Initialize";
            bool bRet = false;

            try
            {
                // assert configuration is read - throws exception if can't be read
                AssertSystemConfiguration();

                StringResources = new Gen3Strings(SysConfig.FolderInfo.ResourcesFolder);


                // A true result means other listed applications were found; the running service is
                // then restarted instead of being left as it is.
                bool bForce = CheckForConflictingApps();

                string sService = SysConfig.CustomShellInfo.ServiceName;
                bRet = StartStopService(true, sService, bForce, ref m_Error);
                if (!bRet)
                {
                    return false;
                }

                // On success m_Error holds StartStopService's note, such as already running, and
                // it is logged here as information.
                Log.LogMessage(MessageType.info, m_Error, sMethod);

                bRet = m_DBProvider.Initialize();
                if (!bRet)
                {
                    m_Error = m_DBProvider.Error;
                    return false;
                }

                bRet = m_WFProvider.Initialize();
                if (!bRet)
                {
                    m_Error = m_WFProvider.Error;
                    return false;
                }

                bRet = InitializeTimers();
                if (!bRet)
                {
                    Log.LogMessage(MessageType.Error, m_Error, sMethod);
                    return false;
                }

                return true;
            }

            catch (Exception ex)
            {
                m_Error = ex.ToString();
                return false;
            }
  
        }

        /// <summary>
        /// Returns localized display text for the prime, drain, clean and card-slot process types;
        /// any other type is shown by its enum name. It needs StringResources, which is
        /// dereferenced without a check.
        /// </summary>
        public static string MapProcessType(ProcessType pt)
        {
            string sProcess = pt.ToString();

            if (pt == ProcessType.Prime)
            {
                sProcess = StringResources.GetText(TalviTo.Gen3.Core.WorkflowType.StateMachine, (MessageID.LocationPrime).ToString());
            }
            else if (pt == ProcessType.Drain)
            {
                sProcess = StringResources.GetText(TalviTo.Gen3.Core.WorkflowType.StateMachine, (MessageID.LocationDrain).ToString());
            }
            else if (pt == ProcessType.Clean)
            {
                sProcess = StringResources.GetText(TalviTo.Gen3.Core.WorkflowType.StateMachine, (MessageID.LocationClean).ToString());
            }
            else if (pt == ProcessType.IsCardInSlotA)
            {
                sProcess = StringResources.GetText(TalviTo.Gen3.Core.WorkflowType.StateMachine, (MessageID.LocationA).ToString());
            }
            else if (pt == ProcessType.IsCardInSlotB)
            {
                sProcess = StringResources.GetText(TalviTo.Gen3.Core.WorkflowType.StateMachine, (MessageID.LocationB).ToString());
            }

            return sProcess;
        }

        /// <summary>
        /// True once consecutive jams on close reach the configured retry count. With a setting of
        /// 3, counts 0 to 2 give false and 3 or more give true.
        /// </summary>
        public static bool IsCloseDrawerJamLimit
        {
            get 
            {
                if (OnCloseDrawerJamCount < SysConfig.InstrumentGuiInfo.DrawerInfo.JamOnCloseRetryBeforeFail)
                {
                    return false;
                }

                return true;
            }
        }

        /// <summary>
        /// Runs at start-up. First it kills other processes that share this process's name, waits
        /// three seconds, and if more than one still exists tells the user and shuts the
        /// application down. Then it looks for each configured conflicting process name, lists the
        /// ones found as HTML list items, shows them and checks again. After three prompts, counted
        /// by m_RetryCount, the application is shut down. The re-check's own return value is
        /// discarded, so the returned flag reflects this call's scan.
        /// </summary>
        public bool CheckForConflictingApps()
        {
            bool bConflicts = false;
            string sAppName = string.Empty;

            Process currentProcess = Process.GetCurrentProcess();
            string localAppName = currentProcess.ProcessName;

            Process[] localByName = Process.GetProcessesByName(localAppName);
            if (localByName.Length > 1)
            {
                Log.LogMessage(MessageType.DEBUG, "Multiple Gen3Gui processes found. Attempting to kill the others.");
                Log.LogMessage(MessageType.DEBUG, string.Format("This process ID:{0}", currentProcess.Id));

                foreach (Process prcs in localByName)
                {
                    Log.LogMessage(MessageType.DEBUG, string.Format("Checking process id:{0}", prcs.Id));

                    if (prcs.Id != currentProcess.Id)
                    {
                        Log.LogMessage(MessageType.DEBUG, string.Format("Killing process id:{0}", prcs.Id));
                        prcs.Kill();
                    }
                }
            }

            // Gives killed processes time to exit before they are counted again.
            Thread.Sleep(3000);

            localByName = Process.GetProcessesByName(localAppName);
            Log.LogMessage(MessageType.DEBUG, string.Format("Number of Gen3Gui processes:{0}", localByName.Length));

            if (localByName.Length > 1)
            {
                Gen3Gui.Windows.MainWindow.ShowMessage(null, "Startup", "<b>This application is already running.</b>");
                // Shutdown asks the application to close; this method still returns to its caller
                // afterwards.
                System.Windows.Application.Current.Shutdown();
                return bConflicts;
            }

            foreach (ConflictingProcess conflict in SysConfig.ConflictingProcessList)
            {
                Process[] prcList = Process.GetProcessesByName(conflict.ProcessName);
                if (prcList.Length > 0)
                {
                    bConflicts = true;
                    sAppName += string.Format("<li>{0}</li>", conflict.ProcessName);
                }
            }

            if (bConflicts)
            {
                if (m_RetryCount < 3)
                {
                    m_RetryCount++;
                    Gen3Gui.Windows.MainWindow.ShowMessage(null, "Conflicting Processes", string.Format("<b>The following applications must be closed before continuing</b><ul>{0}</ul>", sAppName));
                    CheckForConflictingApps();
                }
                else
                {
                    System.Windows.Application.Current.Shutdown();
                }                
            }

            return bConflicts;
        }

        /// <summary>
        /// Handles the barcode read after the drawer closes and picks the next screen through st.
        /// Simulation returns a generated quick-start barcode and QuickStart. A failed read gives
        /// BarcodeUnknown and OpenDrawer. Otherwise the trimmed code is parsed: Valid goes to
        /// QuickStart, Unknown or Invalid go to OpenDrawer, and NotUnique looks up the run already
        /// using the card. The finally block copies the barcode's code into CardBarcode on every
        /// exit, including an exception.
        /// </summary>
        public Barcode CloseDrawCompleteBarcodeBusinessLogic(EventDataType edt, ref ScreenType st)
        {
            string sLogMsg = string.Empty;
            string[] args = null;

            //this is hard-coded right now
            ConsumableClassType cct = ConsumableClassType.Disposable;

            // Starts as Valid, so the simulated path returns a valid barcode without parsing.
            Barcode barcode = new Barcode();
            barcode.IsValid = ValidateBarcodeType.Valid; 

            try
            {
                if (SysConfig.SimulateInfo.SimulateBarcodeRead)
                {
                    barcode.Code = SysConfig.InstrumentGuiInfo.QuickStartInfo.CardBarcode;

                    //adjust the length of the quickstart sticker barcode to the length of the quickstart 
                    barcode.Code = GetNextQuickStartBarcode(barcode.Code);

                    m_CardBarcode = barcode.Code;
                    st = ScreenType.QuickStart;
                    return barcode;
                }

                ErrorID eid;
                if (edt.EventResult != ResultType.Success)
                {
                    barcode.IsValid = ValidateBarcodeType.BarcodeUnknown;
                    eid = GetBarcodeReadErrorID(barcode.IsValid);
                    // The read-failure message comes through GetBarcodeReadErrorID, so it depends
                    // on the AutoBarcode setting.
                    m_Error = StringResources.GetText(TalviTo.Gen3.Core.WorkflowType.Gen3Error, (eid).ToString());
                    st = ScreenType.OpenDrawer;
                    return barcode;
                }




                barcode.Code = edt.Barcode.Trim();
                // The parsed object replaces the local barcode, so its code and validity now come
                // from the provider.
                barcode = m_DBProvider.ParseBarcode((TalviTo.Gen3.Services.SampleTrackingMgr.ConsumableClassType)cct, barcode.Code);

                sLogMsg = barcode.LogMessage();
                Log.LogMessage(sLogMsg, true);

                if (barcode.IsValid == ValidateBarcodeType.Valid)
                {
                    st = ScreenType.QuickStart;
                    return barcode;
                }

                eid = GetBarcodeReadErrorID(barcode.IsValid);
                args = new string[] { cct.ToString() };
                // The sticker type name is the message argument. For NotUnique this message is
                // replaced below, except in the rescan branch and the plain OpenDrawer branch,
                // where it stays in m_Error.
                m_Error = StringResources.GetText(TalviTo.Gen3.Core.WorkflowType.Gen3Error, (eid).ToString(), args);

                if (barcode.IsValid != ValidateBarcodeType.NotUnique)
                {
                    st = ScreenType.OpenDrawer;
                    return barcode;
                }

                // A card barcode already in use is looked up by card barcode. This overwrites
                // DatabaseRun, with null when no run carries that barcode.
                m_DatabaseRun = m_DBProvider.GetRunByFilter(FilterType.CardBarcode, barcode.Code);
                if (m_DatabaseRun != null)
                {
                    // A run in one of these statuses cannot take the card again, and the user is
                    // sent back to the drawer. A run in any other status may be rescanned when the
                    // configuration allows it.
                    if (m_DatabaseRun.Status == StatusClassType.Prov ||
                        m_DatabaseRun.Status == StatusClassType.ProvAbort ||
                        m_DatabaseRun.Status == StatusClassType.Washing ||
                        m_DatabaseRun.Status == StatusClassType.Complete)
                    {
                        args = new string[] { barcode.Code, m_DatabaseRun.Name};
                        m_Error = StringResources.GetText(TalviTo.Gen3.Core.WorkflowType.Gen3Error, (ErrorID.CardBarcodeExistsError).ToString(), args);
                        st = ScreenType.OpenDrawer;
                    }
                    else if (SysConfig.WorkflowServiceInfo.ScanProcessInfo.AllowRescan)
                    {
                        st = ScreenType.RescanCancelConfirmation;
                    }
                    else
                    {
                        st = ScreenType.OpenDrawer;
                    }
                }
                else
                {
                    args = new string[] { barcode.Code };
                    m_Error = StringResources.GetText(TalviTo.Gen3.Core.WorkflowType.Gen3Error, (ErrorID.CardBarcodeNeverUsedError).ToString(), args);
                    st = ScreenType.OpenDrawer;
                }

                return barcode;
            }
            finally
            {
                m_CardBarcode = barcode.Code;
            }
        }

        /// <summary>
        /// Returns the scan type of the first sample. It returns Standard when the run or its
        /// sample list is null or the list is empty.
        /// </summary>
        public ScanType GetRunScanMode(Run wcfRun)
        {
            ScanType scanType = ScanType.Standard;

            if (wcfRun == null || wcfRun.SampleList == null)
            {
                return scanType;
            }

            foreach (Sample sample in wcfRun.SampleList)
            {
                scanType = sample.ScanInfo.Type;
                break;
            }

            return scanType;

        }

        /// <summary>
        /// Returns the FOV count of the first sample, or -1 for a null run, a null sample list or
        /// an empty list.
        /// </summary>
        public int GetRunScanResolution(Run wcfRun)
        {
            if (wcfRun == null || wcfRun.SampleList == null)
            {
                return -1;
            }

            foreach (Sample sample in wcfRun.SampleList)
            {
                return sample.FovCount;
            }

            return -1;

        }

        /// <summary>
        /// Checks that the ClearLane and ClearSampleHeader system-reset scripts are both listed in
        /// the configuration and stored in the database as stand-alone script groups, stopping at
        /// the first one missing. The form return bRet = false assigns before returning, so the
        /// finally block sees the failure and logs m_Error once. A missing configuration entry
        /// leaves the text written by Helpers.GetSystemResetScriptByType.
        /// </summary>
        public bool AreSystemResetScriptsInstalled()
        {
            bool bRet = true;

            ScriptType scptType = ScriptType.StandAlone;
            SystemResetScript.ProcessType procType;
            ScriptGroup tempSG = null;
            SystemResetScript tempSrScript = null;
            List<SystemResetScript> scriptList = SysConfig.WorkflowServiceInfo.SystemResetProcessInfo.ScriptList;

            try
            {
                procType = SystemResetScript.ProcessType.ClearLane;
                tempSrScript = Helpers.GetSystemResetScriptByType(scriptList, procType, ref m_Error);
                if (tempSrScript == null)
                {
                    return bRet = false;
                }

                tempSG = m_DBProvider.GetScriptGroupByNameAndType(tempSrScript.Name, scptType);
                if (tempSG == null)
                {
                    m_Error = string.Format("Failed to locate {0} script '{1}' in the database. {2}.", scptType, tempSrScript.Name, m_DBProvider.Error);
                    return bRet = false;
                }

                procType = SystemResetScript.ProcessType.ClearSampleHeader;
                tempSrScript = Helpers.GetSystemResetScriptByType(scriptList, procType, ref m_Error);
                if (tempSrScript == null)
                {
                    return bRet = false;
                }

                tempSG = m_DBProvider.GetScriptGroupByNameAndType(tempSrScript.Name, scptType);
                if (tempSG == null)
                {
                    m_Error = string.Format("Failed to locate {0} script '{1}' in the database. {2}.", scptType, tempSrScript.Name, m_DBProvider.Error);
                    return bRet = false;
                }

                return bRet = true;
            }
            catch (Exception ex)
            {
                m_Error = ex.ToString();
                return bRet = false;
            }
            finally
            {
                if (!bRet)
                {
                    Log.LogMessage(MessageType.Error, m_Error);
                }
            }

        }

        /// <summary>
        /// E-mail counts as set up when the system information has both an SMTP host and a sender
        /// address, each non-empty. Fresh system information is read on each call.
        /// </summary>
        public static bool EmailEnabled()
        {
            if (instance != null)
            {
                SystemInformation sysInfo = instance.m_DBProvider.GetSystemInformation();

                if (sysInfo.SmtpHost != null && sysInfo.SmtpFromAddress != null && sysInfo.SmtpHost.Length > 0 && sysInfo.SmtpFromAddress.Length > 0)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Zips the system logs and mails the archive to the fixed support recipient, with site,
        /// machine and current-user details, then deletes the archive after a successful send.
        /// Returns an empty string on success or when there were no logs to zip; otherwise it
        /// returns a failure message that is also logged as a crash.
        /// </summary>
        public static string SendLogs()
        {
            string sLogMsg = "";

            SystemInformation sysInfo = instance.m_DBProvider.GetSystemInformation();

            string zf = CreateZipFileSystemLogs();

            if (zf != null && !string.IsNullOrEmpty(zf))
            {
                try
                {
                    String to = "support@instrument-vendor.example";

                    MailMessage message = new MailMessage();
                    // The attachment holds a stream on the zip until it is disposed, which happens
                    // after a successful send and before the file is deleted.
                    Attachment data = new Attachment(zf);
                    message.Attachments.Add(data);
                    message.To.Add(to);
                    message.From = new MailAddress(sysInfo.SmtpFromAddress);
                    // The machine name stands in as the instrument serial number in both the
                    // subject and the body.
                    message.Subject = sysInfo.Name + ", " + Environment.MachineName;
                    message.Body = message.Body + "Date: " + DateTime.Now.ToString("dd-MMM-yyyy");
                    message.Body = message.Body + "\nInstrument Serial Number: " + Environment.MachineName;
                    message.Body = message.Body + "\nInstitute/Site Name: " + sysInfo.Name;
                    message.Body += "\n-----\n";

                    message.Body += "\nCurrent User";
                    message.Body = message.Body + "\nName: " + sysInfo.UserInfo.DisplayName;
                    message.Body = message.Body + "\nContact: " + sysInfo.UserInfo.Email;
                    message.Body += "\n-----\nProblem Statement: Critical Error - See log files";

                    SmtpClient client = instance.SetupSMTPClient(sysInfo);
                    try
                    {
                        client.Send(message);
                        data.Dispose();
                        instance.Log.LogMessage(MessageType.info, "Sent message to " + message.To[0].Address);
                    }
                    catch (Exception ex)
                    {
                        sLogMsg = "Failed to send message: " + ex.Message + "[:] from:" + message.From.ToString();
                        instance.Log.LogMessage(MessageType.Crash, sLogMsg);
                        return sLogMsg;
                    }

                    // Deleting the archive is best effort. A failure leaves the file in the
                    // temporary folder and does not change the result.
                    try
                    {
                        File.Delete(zf);
                    }
                    catch
                    {

                    }


                }
                catch (Exception)
                {
                    // Errors while building the message end here with a generic configuration
                    // hint; examples are an unusable sender address or a missing zip file.
                    sLogMsg = "Failed to send message: Check mail server configuration and try again.";
                    instance.Log.LogMessage(MessageType.Crash, sLogMsg);
                    return sLogMsg;
                }
            }

            return sLogMsg;
        }

        /// <summary>
        /// Applies only the settings that are present: the host when non-empty, the port when
        /// positive, and credentials only when both user and password are set. Anything not set
        /// keeps the SmtpClient default. SSL follows the system information.
        /// </summary>
        private SmtpClient SetupSMTPClient(SystemInformation sysInfo)
        {
            SmtpClient smtp = new SmtpClient();

            if (!string.IsNullOrEmpty(sysInfo.SmtpHost))
                smtp.Host = sysInfo.SmtpHost;

            if (sysInfo.SmtpPort > 0)
                smtp.Port = sysInfo.SmtpPort;

            if (!string.IsNullOrEmpty(sysInfo.SmtpUser) && !string.IsNullOrEmpty(sysInfo.SmtpPassword))
                smtp.Credentials = new NetworkCredential(sysInfo.SmtpUser, sysInfo.SmtpPassword);

            smtp.EnableSsl = sysInfo.EnableSSL;

            // Sets the process-wide ServicePointManager protocol, so it affects every later
            // connection that uses it, not just this client.
            ServicePointManager.SecurityProtocol = sysInfo.SecurityProtocol;

            return smtp;
        }

        /// <summary>
        /// Moves a downloaded file onto the removable drive when download-to-USB is on; when it is
        /// off nothing is moved and true is returned. An empty source logs the instance's current
        /// error and returns true, so a batch download carries on. An existing destination file is
        /// kept and the source left in place. Only a failed move returns false, with a localized
        /// CardFileNotCopied message in err.
        /// </summary>
        public static bool MoveToDisk(string src, string drivePath, ref string err)
        {
            if (!DownloadData.DownloadToUSB)
            {
                return true;
            }

            if (string.IsNullOrEmpty(src))
            {
                instance.Log.LogMessage(MessageType.Error, instance.Error, "");
                return true; // continue with download
            }

            string fileName = Path.GetFileName(src);
            string dst = string.Format(@"{0}\{1}", drivePath, fileName);
            if (File.Exists(dst))
                return true;
            try
            {
                File.Move(src, dst);
                return true;
            }
            catch (System.Exception)
            {
                err = StringResources.GetText(TalviTo.Gen3.Core.WorkflowType.Gen3Error, (ErrorID.CardFileNotCopied).ToString());
                return false;
            }
        }

        /// <summary>
        /// Builds the system-log archive in a fixed temporary folder. Logs are staged in a
        /// subfolder named after the machine, which is emptied first if it holds leftovers. Windows
        /// event logs are added under EventLogs when they export, then every system log is copied
        /// in. The archive is written in the parent temp folder under the machine name, with the
        /// password from GetArchivePwd, and the staging folder is emptied again. Returns null when
        /// there are no system logs.
        /// </summary>
        public static string CreateZipFileSystemLogs()
        {
            string sTempFolder = @"C:/TalviTo/Gen3/Temp";

            List<SystemLog> slogs = SystemLog.GetLogs(false, null, null);

            if (slogs == null || !slogs.Any())
            {
                return null;
            }

            string sMachine = Environment.MachineName;

            Directory.CreateDirectory(sTempFolder);

            // The fixed path uses forward slashes; they are turned into backslashes before the
            // machine folder is appended.
            string sOutTemp = Path.Combine(sTempFolder.Replace("/", @"\"), sMachine);

            DirectoryInfo folder = Directory.CreateDirectory(sOutTemp);

            FileInfo[] files = folder.GetFiles("*.*", SearchOption.AllDirectories);

            if (files.Length > 0)
                PurgeTempFolder(sOutTemp);

            ArrayList zipedFiles = new ArrayList();

            List<SystemLog> eventLogs = ExportEventLogs(sOutTemp);

            if (eventLogs != null)
            {
                foreach (var sl in eventLogs)
                {
                    string sf = sl.CopyTo(sOutTemp, sOutTemp, "EventLogs");
                    zipedFiles.Add(sf);
                }
            }

            foreach (var sl in slogs)
            {
                string sf = sl.CopyTo(sOutTemp, @"C:\TalviTo\", "");
                zipedFiles.Add(sf);
            }

            DirectoryInfo parentFolder = new DirectoryInfo(sOutTemp);
            // CopyToTemp is false; the files are already staged in the machine folder.
            string sArchive = ArchiveFiles(parentFolder.Parent.FullName, sMachine, zipedFiles, GetArchivePwd(), false);

            FileInfo temp = new FileInfo(sArchive);
            PurgeTempFolder(sOutTemp);

            return sArchive;
        }

        /// <summary>
        /// Reads the archive password from a freshly fetched configuration, not from SysConfig. A
        /// failed fetch throws with the client's error. That exception passes through
        /// CreateZipFileSystemLogs and out of SendLogs, whose try blocks begin only after the zip
        /// is made.
        /// </summary>
        public static string GetArchivePwd()
        {
            string err = null;
            SystemConfiguration cfg = nCounterServiceClient.GetConfiguration(ref err, false);
            if (null == cfg)
            {
                throw new Exception(err);
            }

            return cfg.CustomShellInfo.ArchivePwd;
        }

        /// <summary>
        /// Exports the Application and then the System event log into the folder. Each is limited
        /// to the configured number of days and detail level, with the configured event ids
        /// excluded, and the two files are wrapped as SystemLog entries. Any exception returns
        /// null, which CreateZipFileSystemLogs treats as no event logs.
        /// </summary>
        private static List<SystemLog> ExportEventLogs(string sTempFolder)
        {
            string[] arrFiles = new string[2];

            try
            {
                string eventLog = Path.Combine(sTempFolder, SystemSettings.ExportEventLog.FileNameApp);

                NanoEventIdExcluder exApp = new NanoEventIdExcluder();

                exApp.DateRange = TimeSpan.FromDays(SystemSettings.ExportEventLog.Days);
                exApp.DetailLevel = SystemSettings.ExportEventLog.DetailLevel;
                exApp.EventIDsToExclude = new List<int>(SystemSettings.ExportEventLog.ExcludeApplicationIds);


                NanoEventLog.ExportViaQuery(NanoEventLogType.Application, eventLog, exApp);
                arrFiles[0] = eventLog;

                string systemEventLog = Path.Combine(sTempFolder, SystemSettings.ExportEventLog.ExportFileNameSys);

                NanoEventIdExcluder exSys = new NanoEventIdExcluder();

                exSys.DateRange = TimeSpan.FromDays(SystemSettings.ExportEventLog.Days);
                exSys.DetailLevel = SystemSettings.ExportEventLog.DetailLevel;
                exSys.EventIDsToExclude = new List<int>(SystemSettings.ExportEventLog.ExcludeSystemIds);

                NanoEventLog.ExportViaQuery(NanoEventLogType.System, systemEventLog, exSys);
                arrFiles[1] = systemEventLog;

                List<SystemLog> sLogs = new List<SystemLog>();
                SystemLog.WrapEventLogsInto(arrFiles, sLogs);
                return sLogs;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Deletes every file below the folder after clearing its attributes, since File.Delete
        /// fails on read-only files. It then tries to remove the subfolders; the folder itself is
        /// kept.
        /// </summary>
        static private void PurgeTempFolder(string tempFolder)
        {
            foreach (string file in Directory.EnumerateFiles(tempFolder, "*.*", SearchOption.AllDirectories))
            {
                File.SetAttributes(file, FileAttributes.Normal);
                File.Delete(file);
            }

            DeleteSysLogFolders(tempFolder);
        }

        /// <summary>
        /// Tries each subfolder on its own with a non-recursive Directory.Delete and ignores any
        /// failure, such as a folder that is not yet empty.
        /// </summary>
        static private void DeleteSysLogFolders(string Folder)
        {
            DirectoryInfo dInfo = new DirectoryInfo(Folder);

            foreach (DirectoryInfo subDir in dInfo.EnumerateDirectories("*", SearchOption.AllDirectories))
            {
                try
                {
                    Directory.Delete(subDir.FullName);
                }
                catch
                {
                }
            }
        }

        #endregion
    }
}
