/*
 * Coordinates the imager's fluidics, scanning, drawer and bottle hardware, analysis, reporting and
 * email parts for a run, and records each stage in the database. Initialize must run once after
 * construction. It loads the shared system configuration, opens the database provider and reads
 * the scanner configuration. It then brings up the scan controller, the system controller taken
 * from it, fluidics, analysis and reporting in that order, stopping at the first failure with
 * Error set. Callers drive a run through StartPostHyb, BuildNanoCartridge, AddCard and StartScan,
 * while scan and analysis events flow back into private handlers that update sample and run status
 * and start IVD report creation. Most methods report failure by return value, leave text in Error,
 * and log through a file logger or a run logger, either of which may be null.
 */
using System;
using System.ComponentModel;
using System.Text.RegularExpressions;
using System.Threading;

namespace TalviTo.Gen3.WC
{
    // Controller containing the core logic for the imager application.
    public partial class WorkflowController : IWorkflowController, IDisposable
    {
        /// <summary>
        /// Static, so every instance and the static SysConfigInfo property share one configuration.
        /// Initialize and RefreshSysConfigInfo both overwrite it, and a failed load leaves it null.
        /// </summary>
        static private Core.SystemConfiguration m_SysConfigInfo = null;

        /// <summary>
        /// Loaded from the scanner configuration file in Initialize. Its Settings.SimulateHW
        /// decides the scan controller's simulation flag, and its Folders.Results is the root
        /// folder for the sample result files recorded after lane analysis.
        /// </summary>
        private IO.NanoScannerConfig m_NanoScanConfig = null;       // Instrument help configuration object

        /// <summary>
        /// Created in the constructor and linked to the system controller during Initialize.
        /// Dispose disposes it and sets it to null, after which the post-hyb methods fall back to
        /// their null paths.
        /// </summary>
        private IFluidicsController m_FluidicsController = null;    // Imager fluidics controller
        /// <summary>
        /// Created in the constructor and the source of the system controller. It is set to null
        /// only by UninitializeScanController, which runs after a failed scanner startup; after
        /// that every scan method reports an invalid controller or returns false.
        /// </summary>
        private IScanController m_ScanController = null;            // Imager scan controller
        /// <summary>
        /// Not created in the constructor. InitializeSystemController takes it from the scan
        /// controller, so it stays null until Initialize reaches that step, and the drawer and
        /// bottle methods return FAIL while it is null.
        /// </summary>
        private CC.ISystemController m_SystemController = null;     // Imager sub-component controller
        /// <summary>
        /// Its CartridgeProcessed and LaneProcessed events drive the sample and run status updates
        /// and the IVD report creation handled further down.
        /// </summary>
        private IAnalysisController m_AnalysisController = null;    // Imager sub-component controller
        private RC.IReportController m_ReportController = null;     // Imager report controller

        /// <summary>
        /// Built in Initialize from the database provider and scanner configuration and handed to
        /// the scan progress checker. CardReportsCompletedHandler treats a null value as an error.
        /// </summary>
        private EmailManager m_EmailManager = null;                  // Email a list of recipients
        /// <summary>
        /// Receives every scan status that ScanProgressChangedHandler passes through
        /// CheckScanProgress. The status class it returns decides which sample or run status, if
        /// any, is written.
        /// </summary>
        private ScanProgressChecker m_ScanProgressChecker = null;   // Evaluates and tracks video frame scan status changes

        /// <summary>
        /// Static and public, so a second instance's Initialize replaces the strings for all
        /// instances. GetGen3String returns null until this has been built.
        /// </summary>
        public static Core.Gen3Strings StringResources = null;
        /// <summary>
        /// Overwritten by each failure and reset only in the constructor, never on success. Error
        /// therefore reports the most recent failure, which may come from an earlier call.
        /// </summary>
        private String m_Error = String.Empty;                       // Indicates last error encountered

        /// <summary>
        /// Created in the constructor but not usable until Initialize has called its Initialize.
        /// All status reads and writes made by the event handlers go through it.
        /// </summary>
        private Services.DatabaseProvider m_DBProvider = null;             // Database persistence controller

        /// <summary>
        /// Set from the run's user by StartPostHyb and StartScan. The analysis handlers look up the
        /// user account by this name when recording sample status, so samples are attributed to the
        /// user of the latest started run.
        /// </summary>
        private String m_CurrentUsername = null;

        /// <summary>
        /// LogMessage writes here, and its messages are dropped while this is null.
        /// </summary>
        private Core.Logger m_FileLogger = null;                     // Logs messages independent of Runs
        private Core.Logger m_RunLogger = null;                      // Logs messages associated with a Run

        /// <summary>
        /// A single CardInfo reused by every CreateIvdReports call, with only its Barcode and ID
        /// overwritten each time.
        /// </summary>
        private CardInfo m_CreateReportArgs = null;
        /// <summary>
        /// Created by InitializeReportController with a reference back to this controller.
        /// CreateIvdReports starts report creation through it.
        /// </summary>
        private CreateReportMgr m_CreateReportMgr = null;

        // Constructor
        public WorkflowController()
        {
            m_Error = String.Empty;
            m_DBProvider = null;
            m_EmailManager = null;

            // Builds every sub-controller except the system controller, email manager and scan
            // progress checker, which only Initialize creates. No hardware or database work
            // happens here.
            m_DBProvider = new Services.DatabaseProvider();
            m_FluidicsController = new FluidicsController();
            m_ScanController = new ScanController();
            m_AnalysisController = new AnalysisController();
            m_ReportController = new RC.ReportController();
        }

        // Public method to initialize WorkflowController
        public bool Initialize()
        {
            // LogMessage uses the file logger, so FileLogger has to be set before this call for
            // these initialization steps to appear in the log.
            const string methodName = "WorkflowController.Initialize";
            const string enterMsg = "Enter";

            Core.MessageType msgType = Core.MessageType.INFO;

            bool result = false;

            LogMessage(msgType, enterMsg, methodName);

            try
            {
                // GetConfiguration writes its failure text straight into m_Error through the ref
                // argument, so the null path needs no separate copy of the error.
                m_SysConfigInfo = Services.nCounterServiceClient.GetConfiguration(ref m_Error);
                if (m_SysConfigInfo == null)
                {
                    return false;
                }
                StringResources = new Core.Gen3Strings(m_SysConfigInfo.FolderInfo.ResourcesFolder);

                // The provider's own Error is copied here, and again after GetSystemInformation,
                // because later callers only read this controller's Error.
                result = m_DBProvider.Initialize();
                if (result == false)
                {
                    m_Error = m_DBProvider.Error;
                    return false;
                }
                // Supplies the system type and software version that InitializeAnalysisController
                // passes on to the analysis controller.
                Database.SystemInformation wcfSysInfo = m_DBProvider.GetSystemInformation();
                if (wcfSysInfo == null)
                {
                    m_Error = m_DBProvider.Error;
                    return false;
                }

                // On a null ScannerConfig, the configuration file object's Error becomes this
                // controller's error.
                IO.NanoScannerConfigFile scConfigFile = IO.NanoScannerConfigFile.NewInstance;
                m_NanoScanConfig = scConfigFile.ScannerConfig;
                if (m_NanoScanConfig == null)
                {
                    m_Error = scConfigFile.Error;
                    return false;
                }

                // Initialize scan controller
                result = InitializeScanController();
                // The order matters. InitializeSystemController obtains the system controller from
                // the scan controller, fluidics is then given that system controller, and analysis
                // needs the scanner configuration and system information loaded above.
                if (result == false)
                {
                    return false;
                }

                // Initialize system controller
                result = InitializeSystemController();
                if (result == false)
                {
                    return false;
                }

                // Initialize fluidics controller
                result = InitializeFluidicsController();
                if (result == false)
                {
                    return false;
                }

                // Initialize analysis controller
                result = InitializeAnalysisController(m_NanoScanConfig, wcfSysInfo);
                if (result == false)
                {
                    return false;
                }

                // Initialize report controller
                InitializeReportController();

                // Created only after every controller above has succeeded. The progress checker
                // built next receives this same manager and starts out on the file logger.
                m_EmailManager = new EmailManager(m_DBProvider, m_NanoScanConfig);
                m_EmailManager.Logger = m_FileLogger;

                // Initialize the scan progress checker object
                InitializeScanProgressChecker(m_EmailManager);

                return true;
            }
            catch (System.Exception ex)
            {
                m_Error = string.Format("{0} failed: {1}", methodName, ex.ToString());
                // Any exception, including one thrown by a sub-controller's Initialize, lands here
                // with the method name and the full exception text in Error. Controllers set up
                // before the failure stay as they are.
                return false;
            }
        }

        // Public readonly accessor for m_Error variable
        public string Error
        {
            get { return m_Error; }
        }

        // Instrument configuration information
        static public Core.SystemConfiguration SysConfigInfo
        {
            // Null until Initialize or RefreshSysConfigInfo has loaded the configuration
            // successfully, and null again after a failed refresh.
            get { return m_SysConfigInfo; }
        }

        // Instrument helper static method -- this should only be called if the
        // instrument configuration information needs to be refreshed form the database.
        static public bool RefreshSysConfigInfo(out String ConfigError)
        {
            bool result = false;
            ConfigError = String.Empty;
            // Replaces the shared value for every instance. A failed load stores null and puts its
            // text in ConfigError, not in any instance's Error, and StringResources is not rebuilt
            // here.
            m_SysConfigInfo = Services.nCounterServiceClient.GetConfiguration(ref ConfigError);
            if (m_SysConfigInfo != null)
            {
                result = true;
            }

            return result;
        }

        // Provides read/write access to the WorkflowController active registrant (event based) logger
        public Core.Logger FileLogger
        {
            get { return m_FileLogger; }
            set
            {
                // Pushes the logger into each existing sub-controller, replacing whatever it held,
                // including a run logger set earlier. The scan progress checker is not changed by
                // this setter.
                m_FileLogger = value;
                if (m_FluidicsController != null)
                {
                    m_FluidicsController.Logger = m_FileLogger;
                }
                if (m_ScanController != null)
                {
                    m_ScanController.Logger = m_FileLogger;
                }
                if (m_SystemController != null)
                {
                    m_SystemController.Logger = m_FileLogger;
                }
                if (m_AnalysisController != null)
                {
                    m_AnalysisController.Logger = m_FileLogger;
                }
                if (m_ReportController != null)
                {
                    m_ReportController.Logger = m_FileLogger;
                }
            }
        }

        // Provides read/write access to the WorkflowController active registrant (event based) logger
        public Core.Logger RunLogger
        {
            get { return m_RunLogger; }
            set
            {
                // Overwrites the sub-controller loggers that FileLogger set, so whichever setter
                // ran last decides where sub-controller messages go. Unlike FileLogger, this
                // setter also reaches the scan progress checker.
                m_RunLogger = value;
                if (m_FluidicsController != null)
                {
                    m_FluidicsController.Logger = m_RunLogger;
                }
                if (m_ScanProgressChecker != null)
                {
                    m_ScanProgressChecker.Logger = m_RunLogger;
                }
                if (m_ScanController != null)
                {
                    m_ScanController.Logger = m_RunLogger;
                }
                if (m_SystemController != null)
                {
                    m_SystemController.Logger = m_RunLogger;
                }
                if (m_AnalysisController != null)
                {
                    m_AnalysisController.Logger = m_RunLogger;
                }
                if (m_ReportController != null)
                {
                    m_ReportController.Logger = m_RunLogger;
                }
            }
        }

        // Provide read-only access to the ReportController created in the constructor
        public RC.IReportController ReportController
        {
            get { return m_ReportController; }
        }

        // Provide read-only access to the ScanController created in the constructor
        public IScanController ScanController
        {
            // Becomes null after a failed scanner startup, because StartupCompletedHandler
            // uninitializes the scan controller before raising StartupCompleted.
            get { return m_ScanController; }
        }

        // Provide read-only access to the SystemController created in the Initialize method
        public CC.ISystemController SystemController
        {
            // Null until Initialize has reached InitializeSystemController.
            get { return m_SystemController; }
        }

        // Provide read-only access to the FluidicsController created in the constructor
        public IFluidicsController FluidicsController
        {
            get { return m_FluidicsController; }
        }

        public string CurrentUsername
        {
            get { return m_CurrentUsername; }
            set
            {
                // Forwarded only to the report controller and email manager that exist at the
                // time. The email manager is created in Initialize and does not receive a name set
                // before then.
                m_CurrentUsername = value;
                if (m_ReportController != null)
                {
                    m_ReportController.CurrentUsername = m_CurrentUsername;
                }
                if (m_EmailManager != null)
                {
                    m_EmailManager.CurrentUsername = m_CurrentUsername;
                }
            }
        }

        /// <summary>
        /// Fails on a null consumable or on a null or empty barcode, writing a message that names
        /// the consumable class; for example, Card gives "Run Card barcode is invalid.".
        /// StartPostHyb checks Card, Cleaning, Elution and Immobilization in that order and stops
        /// at the first failure.
        /// </summary>
        private bool ValidateConsumable(Database.Consumable data, Services.SampleTrackingMgr.ConsumableClassType cct)
        {
            if (data == null)
            {
                m_Error = string.Format("{0} consumable is invalid.", cct);
                return false;
            }
            else if (string.IsNullOrEmpty(data.Barcode) == true)
            {
                m_Error = string.Format("Run {0} barcode is invalid.", cct);
                return false;
            }
            return true;
        }

        // Provide post-hybridization fluidics processing for a given set of registered cartridges
        public Core.MessageType StartPostHyb(Database.Run wcfRun)
        {
            // Everything is validated before any hardware is touched; then the current user is
            // set, the fluidics script is launched and PostHybProcessing is recorded. Only the
            // database call assigns result, so the finally block logs m_Error for every earlier
            // exit.
            const string methodName = "WorkflowController.StartPostHyb";
            string msg = string.Empty;

            bool result = false;
            Core.MessageType resultType = Core.MessageType.Success;

            try
            {
                if (wcfRun == null)
                {
                    m_Error = "Invalid run object.";
                    return resultType = Core.MessageType.ERROR;
                }
                if (ValidateConsumable(wcfRun.CardInfo, Services.SampleTrackingMgr.ConsumableClassType.Card) == false)
                {
                    return resultType = Core.MessageType.ERROR;
                }
                if (ValidateConsumable(wcfRun.CleaningInfo, Services.SampleTrackingMgr.ConsumableClassType.Cleaning) == false)
                {
                    return resultType = Core.MessageType.ERROR;
                }
                if (ValidateConsumable(wcfRun.ElutionInfo, Services.SampleTrackingMgr.ConsumableClassType.Elution) == false)
                {
                    return resultType = Core.MessageType.ERROR;
                }
                if (ValidateConsumable(wcfRun.ImmobilizationInfo, Services.SampleTrackingMgr.ConsumableClassType.Immobilization) == false)
                {
                    return resultType = Core.MessageType.ERROR;
                }
                if (wcfRun.UserInfo == null)
                {
                    m_Error = "Invalid user object.";
                    return resultType = Core.MessageType.ERROR;
                }
                if (wcfRun.PostHybInfo == null)
                {
                    m_Error = "Invalid protocol object.";
                    return resultType = Core.MessageType.ERROR;
                }
                if (wcfRun.PostHybInfo.ProtocolScript == null)
                {
                    m_Error = "Invalid protocol script object.";
                    return resultType = Core.MessageType.ERROR;
                }
                if (m_FluidicsController == null)
                {
                    m_Error = "Invalid fluidics controller object.";
                    return resultType = Core.MessageType.ERROR;
                }
                // Setting the property rather than the field also passes the name to the report
                // controller and the email manager.
                CurrentUsername = wcfRun.UserInfo.Name;

                string pipetteScriptPath = wcfRun.PostHybInfo.PostHybScriptFilePath;
                string pipetteRunName = wcfRun.Name;

                msg = string.Format("Started post-hyb for Run = {0}", pipetteRunName);
                LogRunMessage(Core.MessageType.INFO, msg, methodName);

                // Any result other than Success is returned unchanged, so a caller can receive a
                // MessageType other than ERROR, with the fluidics controller's error text in
                // Error.
                resultType = m_FluidicsController.FluidicsAsync(pipetteRunName, pipetteScriptPath);
                if (resultType != Core.MessageType.Success)
                {
                    m_Error = m_FluidicsController.Error;
                    return resultType;
                }
                // Notify the server of the activity
                result = m_DBProvider.PostHybProcessing(wcfRun, Services.SampleTrackingMgr.StatusClassType.PostHybProcessing);
                // A failed database notification is logged here and again by the finally block.
                // The method still returns Success, because fluidics has already been launched by
                // this point.
                if (result == false)
                {
                    m_Error = m_DBProvider.Error;
                    LogRunMessage(Core.MessageType.ERROR, m_Error, methodName);
                }

                msg = string.Format("Run is active.");
                LogRunMessage(Core.MessageType.INFO, msg, methodName);

                return resultType = Core.MessageType.Success;
            }
            finally
            {
                // There is no catch, so an exception propagates to the caller after this block
                // logs whatever m_Error held at that moment.
                if (result == false)
                {
                    LogRunMessage(Core.MessageType.ERROR, m_Error, methodName);
                }
            }
        }

        public void CancelPostHyb()
        {
            const string methodName = "WorkflowController.CancelPostHyb";
            string msg = "";

            // Does nothing when the controller is null. It cancels only while the controller
            // reports busy and otherwise just logs; any exception is absorbed after its error is
            // logged as Fatal, so the caller gets no failure signal.
            if (m_FluidicsController != null)
            {
                try
                {
                    if (m_FluidicsController.IsBusy == false)
                    {
                        msg = string.Format("Post-hybridization task is no longer active.");
                    }
                    else
                    {
                        msg = string.Format("Post-hybridization task being cancelled.");
                        m_FluidicsController.FluidicsAsyncCancel();
                    }
                    LogRunMessage(Core.MessageType.INFO, msg, methodName);
                }
                catch
                {
                    m_Error = m_FluidicsController.Error;
                    LogRunMessage(Core.MessageType.Fatal, m_Error, methodName);
                }
            }
        }

        public bool PausePostHyb()
        {
            const string methodName = "WorkflowController.PausePostHyb";
            string msg = "Started";

            LogRunMessage(Core.MessageType.INFO, msg, methodName);

            bool result = false;

            // With no fluidics controller, the method returns false without setting Error. The
            // final log line records the pause result either way.
            if (m_FluidicsController != null)
            {
                result = m_FluidicsController.FluidicsAsyncPause();
                if (result == false)
                {
                    m_Error = m_FluidicsController.Error;
                    LogRunMessage(Core.MessageType.ERROR, m_Error, methodName);
                }
            }
            msg = string.Format("Setting m_IsPaused to {0}.", result);
            LogRunMessage(Core.MessageType.INFO, msg, methodName);

            return result;
        }

        public bool ResumePostHyb()
        {
            const string methodName = "WorkflowController.ResumePostHyb";
            string msg = "Started";

            LogRunMessage(Core.MessageType.INFO, msg, methodName);

            bool result = false;

            if (m_FluidicsController != null)
            {
                result = m_FluidicsController.FluidicsAsyncResume();
                if (result == false)
                {
                    m_Error = m_FluidicsController.Error;
                    LogRunMessage(Core.MessageType.ERROR, m_Error, methodName);
                }
            }
            // The logged flags are derived from the resume result. Success logs paused false and
            // active true, and failure logs the reverse.
            msg = string.Format("Setting m_IsPaused to '{0}', m_IsRunActive to '{1}'.", !result, result);
            LogRunMessage(Core.MessageType.INFO, msg, methodName);

            return result;
        }

        public DigitalAnalyzer.SC2.Constants.CartridgeState GetCartridgeState(int slotIndex)
        {
            // Undefined covers both a missing scan controller and whatever the controller itself
            // reports for the slot. No error text is set on either path.
            if (m_ScanController == null)
            {
                return DigitalAnalyzer.SC2.Constants.CartridgeState.Undefined;
            }
            return m_ScanController.GetCartridgeState(slotIndex);
        }

        /// <summary>
        /// Accepts a cartridge of the kind BuildNanoCartridge returns. Unlike StartScan, it does
        /// not require the scan controller to report IsInitialized.
        /// </summary>
        public bool AddCard(IO.NanoCartridge cartridge)
        {
            const string methodName = "WorkflowController.AddCard";

            // Validate cartridge object
            if (cartridge == null)
            {
                m_Error = "Invalid NanoCartridge object.";
                LogRunMessage(Core.MessageType.ERROR, m_Error, methodName);
                return false;
            }
            if (String.IsNullOrEmpty(cartridge.Barcode) == true)
            {
                m_Error = "Invalid barcode.";
                LogRunMessage(Core.MessageType.ERROR, m_Error, methodName);
                return false;
            }

            if (m_ScanController == null)
            {
                m_Error = "Invalid scan controller object.";
                LogRunMessage(Core.MessageType.ERROR, m_Error, methodName);
                return false;
            }

            bool result = false;

            // Switches the scan controller to the run logger, so messages from the add go to the
            // run log rather than the file log.
            m_ScanController.Logger = m_RunLogger;
            result = m_ScanController.ScanAsyncAdd(cartridge);
            if (result == false)
            {
                m_Error = m_ScanController.Error;
                LogRunMessage(Core.MessageType.ERROR, m_Error, methodName);
                return false;
            }
            return true;
        }

        // Actions to be taken when starting a new run
        public bool StartScan(Database.Run wcfRun)
        {
            // Follows the same pattern as StartPostHyb: result starts false, and the finally block
            // logs m_Error on every failure path, including a failed scan start.
            const string methodName = "WorkflowController.StartScan";
            string msg = "";

            bool result = false;
            try
            {
                if (wcfRun == null)
                {
                    m_Error = "Invalid run object.";
                    return result = false;
                }
                if (wcfRun.CardInfo == null)
                {
                    m_Error = "Invalid card object.";
                    return result = false;
                }
                if (wcfRun.UserInfo == null)
                {
                    m_Error = "Invalid user object.";
                    return result = false;
                }
                if (m_ScanController == null)
                {
                    m_Error = "Invalid scan controller object.";
                    return result = false;
                }
                // A scanner whose startup failed has already been uninitialized and set to null,
                // so it fails the null check above rather than this one.
                if (m_ScanController.IsInitialized == false)
                {
                    m_Error = "Scan controller is not initialized.";
                    return result = false;
                }
                // The card barcode is used only in the log line. The scan itself is started
                // without arguments.
                CurrentUsername = wcfRun.UserInfo.Name;
                String barcode = wcfRun.CardInfo.Barcode;
                msg = string.Format("Started scan for barcode={0}, user={1}", barcode, m_CurrentUsername);
                LogRunMessage(Core.MessageType.INFO, msg, methodName);

                m_ScanController.Logger = m_RunLogger;
                result = m_ScanController.ScanAsync();
                if (result == false)
                {
                    m_Error = m_ScanController.Error;
                    return result = false;
                }
                msg = string.Format("Run is scanning.");
                LogRunMessage(Core.MessageType.INFO, msg, methodName);

                return result = true;
            }
            finally
            {
                if (result == false)
                {
                    LogRunMessage(Core.MessageType.ERROR, m_Error, methodName);
                }
            }
        }

        public void CancelScan()
        {
            const string methodName = "WorkflowController.CancelScan";
            string msg = "";

            // Behaves like CancelPostHyb. It cancels only while the scan controller is busy, and
            // an exception is logged as Fatal without reaching the caller.
            if (m_ScanController != null)
            {
                try
                {
                    if (m_ScanController.IsBusy == false)
                    {
                        msg = string.Format("Scan task is no longer active.");
                    }
                    else
                    {
                        msg = string.Format("Scan task is being cancelled.");
                        m_ScanController.ScanAsyncCancel();
                    }
                    LogRunMessage(Core.MessageType.INFO, msg, methodName);
                }
                catch
                {
                    m_Error = m_ScanController.Error;
                    LogRunMessage(Core.MessageType.Fatal, m_Error, methodName);
                }
            }
        }

        public bool RemoveCard()
        {
            const string methodName = "WorkflowController.RemoveCard";
            string msg = "Started";

            LogRunMessage(Core.MessageType.INFO, msg, methodName);

            bool result = false;
            if (m_ScanController == null)
            {
                return false;
            }
            try
            {
                // Always removes stage slot 0, the same index BuildNanoCartridge assigns to every
                // cartridge.
                int slotIndex = 0;
                result = m_ScanController.ScanAsyncRemove(slotIndex);
                if (result == false)
                {
                    m_Error = m_ScanController.Error;
                    LogRunMessage(Core.MessageType.ERROR, m_Error, methodName);
                }
            }
            catch
            {
            }
            // An exception from ScanAsyncRemove is absorbed without setting Error, which leaves
            // result false. A null controller also returns false without Error.
            return result;
        }

        public bool PauseScan()
        {
            const string methodName = "WorkflowController.PauseScan";
            string msg = "Started";

            LogRunMessage(Core.MessageType.INFO, msg, methodName);

            bool result = false;
            if (m_ScanController != null)
            {
                result = m_ScanController.ScanAsyncPause();
                if (result == false)
                {
                    m_Error = m_ScanController.Error;
                    LogRunMessage(Core.MessageType.ERROR, m_Error, methodName);
                }
            }
            // The paused message is logged even when the pause failed or no controller exists.
            // Only the return value shows the outcome.
            msg = string.Format("Run has paused scanning.");
            LogRunMessage(Core.MessageType.INFO, msg, methodName);

            return result;
        }

        public bool ResumeScan()
        {
            const string methodName = "WorkflowController.ResumeScan";
            string msg = "Started";

            LogRunMessage(Core.MessageType.INFO, msg, methodName);

            bool result = false;
            if (m_ScanController != null)
            {
                result = m_ScanController.ScanAsyncResume();
                if (result == false)
                {
                    m_Error = m_ScanController.Error;
                    LogRunMessage(Core.MessageType.ERROR, m_Error, methodName);
                }
            }
            // As with PauseScan, this message appears regardless of the result.
            msg = string.Format("Run has resumed.");
            LogRunMessage(Core.MessageType.INFO, msg, methodName);

            return result;
        }

        public CC.ISTATE_CODE IsDrawerOpen()
        {
            const string methodName = "WorkflowController.IsDrawOpen";
            string msg = "Started";

            if (m_SystemController == null)
            {
                m_Error = "Invalid system controller object.";
                LogMessage(Core.MessageType.ERROR, m_Error, methodName);
                return CC.ISTATE_CODE.FAIL;
            }
            // Only FAIL is treated as an error. Any other state code is logged and returned for
            // the caller to interpret.
            CC.ISTATE_CODE result = m_SystemController.IsDrawerOpen();
            msg = string.Format("State={0}", result);
            LogMessage(Core.MessageType.INFO, msg, methodName);

            if (result == CC.ISTATE_CODE.FAIL)
            {
                m_Error = m_SystemController.Error;
                LogMessage(Core.MessageType.ERROR, m_Error, methodName);
            }
            return result;
        }

        public CC.ISTATE_CODE IsDrawerLocked()
        {
            const string methodName = "WorkflowController.IsDrawerLocked";
            string msg = "Started";

            LogMessage(Core.MessageType.INFO, msg, methodName);

            if (m_SystemController == null)
            {
                m_Error = "Invalid system controller object.";
                LogMessage(Core.MessageType.ERROR, m_Error, methodName);
                return CC.ISTATE_CODE.FAIL;
            }
            // Same rule as IsDrawerOpen, but the resulting state itself is not logged.
            CC.ISTATE_CODE result = m_SystemController.IsDrawerLocked();
            if (result == CC.ISTATE_CODE.FAIL)
            {
                m_Error = m_SystemController.Error;
                LogMessage(Core.MessageType.ERROR, m_Error, methodName);
            }
            return result;
        }

        public CC.IRESULT_CODE OpenDrawer()
        {
            const string methodName = "WorkflowController.OpenDrawer";
            string msg = "Started";

            LogMessage(Core.MessageType.INFO, msg, methodName);

            if (m_SystemController == null)
            {
                m_Error = "Invalid system controller object.";
                LogMessage(Core.MessageType.ERROR, m_Error, methodName);
                return CC.IRESULT_CODE.FAIL;
            }
            // Any code other than OK counts as a failure here, a stricter test than the state
            // queries, which only flag FAIL.
            CC.IRESULT_CODE result = m_SystemController.OpenDrawer();

            if (result != CC.IRESULT_CODE.OK)
            {
                m_Error = m_SystemController.Error;
                LogMessage(Core.MessageType.ERROR, m_Error, methodName);
            }
            return result;
        }

        public CC.IRESULT_CODE CloseDrawer(bool bReadBarcode, ref string barcode)
        {
            const string methodName = "WorkflowController.CloseDrawer";
            string msg = String.Format("Started ReadBarcode={0}", bReadBarcode);

            LogMessage(Core.MessageType.INFO, msg, methodName);

            if (m_SystemController == null)
            {
                m_Error = "Invalid system controller object.";
                LogMessage(Core.MessageType.ERROR, m_Error, methodName);
                return CC.IRESULT_CODE.FAIL;
            }
            // barcode is passed by reference straight to the system controller. When the
            // controller is missing, it is left exactly as the caller passed it.
            CC.IRESULT_CODE result = m_SystemController.CloseDrawer(bReadBarcode, ref barcode);

            if (result != CC.IRESULT_CODE.OK)
            {
                m_Error = m_SystemController.Error;
                LogMessage(Core.MessageType.ERROR, m_Error, methodName);
            }
            return result;
        }

        public CC.IRESULT_CODE ReadBarcode(nCounterHW.Shared.Types.BOTTLE_TYPE type, out string barcode)
        {
            const string methodName = "WorkflowController.ReadBarcode";

            // Assigned first so that the out parameter holds null on every early return. The
            // missing-controller path sets Error without writing a log entry.
            barcode = null;

            if (m_SystemController == null)
            {
                m_Error = "Invalid system controller object.";
                return CC.IRESULT_CODE.FAIL;
            }
            CC.IRESULT_CODE result = m_SystemController.ReadBottleBarcode(type, out barcode);

            if (result != CC.IRESULT_CODE.OK)
            {
                m_Error = m_SystemController.Error;
                LogMessage(Core.MessageType.ERROR, m_Error, methodName);
                return result;
            }
            return CC.IRESULT_CODE.OK;
        }

        public CC.ISTATE_CODE IsBottleLow(nCounterHW.Shared.Types.BOTTLE_TYPE type)
        {
            const string methodName = "WorkflowController.IsBottleLow";

            if (m_SystemController == null)
            {
                m_Error = "Invalid system controller object.";
                LogMessage(Core.MessageType.ERROR, m_Error, methodName);
                return CC.ISTATE_CODE.FAIL;
            }
            // As with the other state queries, only FAIL copies the controller's error; other
            // states are returned unchanged.
            CC.ISTATE_CODE result = m_SystemController.IsBottleLow(type);
            if (result == CC.ISTATE_CODE.FAIL)
            {
                m_Error = m_SystemController.Error;
                LogMessage(Core.MessageType.ERROR, m_Error, methodName);
            }
            return result;
        }

        public CC.ISTATE_CODE IsWasteBottleFull()
        {
            const string methodName = "WorkflowController.IsWasteBottleFull";
            string msg = "Started";

            if (m_SystemController == null)
            {
                m_Error = "Invalid system controller object.";
                LogMessage(Core.MessageType.ERROR, m_Error, methodName);
                return CC.ISTATE_CODE.FAIL;
            }
            msg = string.Format("Started read sensor for waste bottle.");
            LogMessage(Core.MessageType.INFO, msg, methodName);

            CC.ISTATE_CODE result = m_SystemController.IsWasteBottleFull();
            if (result == CC.ISTATE_CODE.FAIL)
            {
                m_Error = m_SystemController.Error;
                LogMessage(Core.MessageType.ERROR, m_Error, methodName);
            }
            return result;
        }

        public CC.ISTATE_CODE IsBottlePresent(nCounterHW.Shared.Types.BOTTLE_TYPE type)
        {
            const string methodName = "WorkflowController.IsBottlePresent";
            string msg = "Started";

            if (m_SystemController == null)
            {
                m_Error = "Invalid system controller object.";
                LogMessage(Core.MessageType.ERROR, m_Error, methodName);
                return CC.ISTATE_CODE.FAIL;
            }
            // The bottle type enters the log line, so a failure can be traced to a specific
            // bottle.
            msg = string.Format("Started read sensor for bottle={0}.", type);
            LogMessage(Core.MessageType.INFO, msg, methodName);

            CC.ISTATE_CODE result = m_SystemController.IsBottlePresent(type);
            if (result == CC.ISTATE_CODE.FAIL)
            {
                m_Error = m_SystemController.Error;
                LogMessage(Core.MessageType.ERROR, m_Error, methodName);
            }
            return result;
        }

        #region "Dispose Logic"

        // Track whether Dispose has been called.
        bool m_IsDisposed = false;

        protected virtual void Dispose(bool isDisposing)
        {
            // Releases the report controller, analysis controller, email manager, scan progress
            // checker and fluidics in that order, and each helper skips a null reference. The scan
            // controller and system controller are not released here.
            if (m_IsDisposed == false)
            {
                if (isDisposing)
                {
                    // Call the framework uninitialize functions
                    UninitializeReportController();
                    UninitializeAnalysisController();
                    UninitializeEmailManager();

                    UninitializeScanProgressChecker();
                    UninitializeFluidicsController();
                }
            }
            // Set even when called with false, so every later call does nothing.
            m_IsDisposed = true;
        }

        public void Dispose()
        {
            // A second Dispose call is harmless because of the m_IsDisposed check.
            Dispose(true);
            // GC.SupressFinalize was specifically added by a Code Analysis suggestion to improve the managed code.
            GC.SuppressFinalize(this);
        }
        #endregion

        // Event listeners
        // Fluidics
        public event ProgressChangedEventHandler FluidicsProgressChanged
        {
            add
            {
                // Subscriptions pass straight through to the fluidics controller, so a handler
                // added while it is null is silently dropped. A remove made after Dispose has
                // nulled the controller does nothing.
                if (m_FluidicsController != null) m_FluidicsController.FluidicsProgressChanged += value;
            }
            remove
            {
                if (m_FluidicsController != null) m_FluidicsController.FluidicsProgressChanged -= value;
            }
        }

        public event AsyncCompletedEventHandler FluidicsCompleted
        {
            add
            {
                if (m_FluidicsController != null) m_FluidicsController.FluidicsCompleted += value;
            }
            remove
            {
                if (m_FluidicsController != null) m_FluidicsController.FluidicsCompleted -= value;
            }
        }

        // Scanner
        public event ProgressChangedEventHandler StartupProgressChanged
        {
            add
            {
                // The scanner events forward to the scan controller. After a failed startup has
                // nulled it, adds and removes are ignored.
                if (m_ScanController != null) m_ScanController.StartupProgressChanged += value;
            }
            remove
            {
                if (m_ScanController != null) m_ScanController.StartupProgressChanged -= value;
            }
        }

        /// <summary>
        /// Unlike the forwarded events, this one is raised by StartupCompletedHandler itself, so
        /// subscribers still learn of a failed startup after the scan controller has been released.
        /// </summary>
        public event AsyncCompletedEventHandler StartupCompleted;

        public event DigitalAnalyzer.SC2.ScanProgressChangedEventHandler ScanProgressChanged
        {
            add
            {
                if (m_ScanController != null) m_ScanController.ScanProgressChanged += value;
            }
            remove
            {
                if (m_ScanController != null) m_ScanController.ScanProgressChanged -= value;
            }
        }

        public event AsyncCompletedEventHandler ScanCompleted
        {
            add
            {
                if (m_ScanController != null) m_ScanController.ScanCompleted += value;
            }
            remove
            {
                if (m_ScanController != null) m_ScanController.ScanCompleted -= value;
            }
        }

        // Analysis
        public event nCounter.Pipeline.NanoCartridgeProcessedEventHandler CartridgeProcessed
        {
            add
            {
                // Forwarded to the analysis controller. Outside subscribers receive these
                // alongside the private handlers attached in AddAnalysisControllerEventListeners.
                if (m_AnalysisController != null) m_AnalysisController.CartridgeProcessed += value;
            }
            remove
            {
                if (m_AnalysisController != null) m_AnalysisController.CartridgeProcessed -= value;
            }
        }

        public event nCounter.Pipeline.NanoLaneProcessedEventHandler LaneProcessed
        {
            add
            {
                if (m_AnalysisController != null) m_AnalysisController.LaneProcessed += value;
            }
            remove
            {
                if (m_AnalysisController != null) m_AnalysisController.LaneProcessed -= value;
            }
        }
        public event EventHandler<RC.SampleReportCompletedEventArgs> SampleReportCompleted
        {
            add
            {
                if (m_ReportController != null) m_ReportController.SampleReportCompleted += value;
            }
            remove
            {
                if (m_ReportController != null) m_ReportController.SampleReportCompleted -= value;
            }
        }

        public event EventHandler<RC.CardReportsCompletedEventArgs> CardReportsCompleted
        {
            add
            {
                if (m_ReportController != null) m_ReportController.CardReportsCompleted += value;
            }
            remove
            {
                if (m_ReportController != null) m_ReportController.CardReportsCompleted -= value;
            }
        }

        // Event handlers
        private void FluidicsProgressChangedHandler(Object sender, ProgressChangedEventArgs e)
        {
            const string methodName = "WorkflowController.FluidicsProgressChangedHandler";
            string msg = "";

            Core.MessageType msgType = Core.MessageType.INFO;

            // Both guards log to the file log and return without setting Error.
            if (e == null)
            {
                msg = "Invalid event argument object.";
                msgType = Core.MessageType.ERROR;
                LogMessage(msgType, msg, methodName);
                return;
            }
            if (e.UserState == null)
            {
                msg = "Invalid user state object.";
                msgType = Core.MessageType.ERROR;
                LogMessage(msgType, msg, methodName);
                return;
            }

            Gen3.FC.FluidicsState fluidicsState = (FC.FluidicsState)e.UserState;
        }

        private void FluidicsCompletedHandler(Object sender, AsyncCompletedEventArgs e)
        {
        }

        private void StartupProgressChangedHandler(Object sender, ProgressChangedEventArgs e)
        {
        }

        private void StartupCompletedHandler(Object sender, AsyncCompletedEventArgs e)
        {
            const string methodName = "WorkflowController.StartupCompletedHandler";
            const string enterMsg = "Enter";
            LogMessage(Core.MessageType.INFO, enterMsg, methodName);

            // A non-null e.Error means startup failed. The controller is released (listeners
            // removed, disposed, set to null) before subscribers are told, so they already see
            // ScanController as null.
            if (e.Error != null)
            {
                // Remove the Scan Controller and its listeners since initialize had a problem
                UninitializeScanController();
            }

            // Alert the upper classes that the Scan Controller is Initialized
            if (StartupCompleted != null)
            {
                // Passes on the original sender and arguments, so subscribers can inspect e.Error
                // themselves.
                StartupCompleted(sender, e);
            }
        }

        private void ScanProgressChangedHandler(Object sender, DigitalAnalyzer.SC2.ScanProgressChangedEventArgs e)
        {
            // Updates without ScanStatusInfo are ignored and never reach the progress checker.
            if (e != null)
            {
                if (e.ScanStatusInfo != null)
                {
                    CheckScanProgress(e.ScanStatusInfo);
                }
            }
        }

        private void ScanCompletedHandler(Object sender, AsyncCompletedEventArgs e)
        {
        }

        /// <summary>
        /// Ready means the run for the card barcode exists, has a sample list, and every sample in
        /// it is AnalysisComplete; an empty list counts as ready. The finally block logs the
        /// verdict with the cartridge ID and, when not ready, the reason from m_Error.
        /// </summary>
        private bool IsReadyForIVDReport(CardInfo ci)
        {
            const string methodName = "WorkflowController.IsCartridgeReadyForIVDReport";
            string msg = "";

            bool result = false;
            Database.Run wcfRun = null;
            try
            {
                wcfRun = m_DBProvider.GetRunByFilter(Services.FilterType.CardBarcode, ci.Barcode);
                if (wcfRun == null)
                {
                    m_Error = m_DBProvider.Error;
                    return result = false;
                }
                if (wcfRun.SampleList == null)
                {
                    m_Error = string.Format("No samples associated with barcode {0}", ci.Barcode);
                    return result = false;
                }
                // Check for previous analysis failures and database saving failures
                bool allSamplesSuccess = true; //true = all samples ran OK so far
                foreach (Database.Sample sample in wcfRun.SampleList)
                {
                    if (sample.CurrentStatus != Database.StatusClassType.AnalysisComplete)
                    {
                        // Once any sample fails, the flag stays false; the loop carries on so that
                        // every sample's status is logged.
                        allSamplesSuccess &= false;
                        msg = string.Format("Skip report generation. Sample={0}, Lane={1}, Status={2} is NOT {3}.",
                                                      sample.Name, sample.LaneID, sample.CurrentStatus,
                                                      Database.StatusClassType.AnalysisComplete);
                        LogRunMessage(Core.MessageType.INFO, msg, methodName);
                    }
                    else
                    {
                        msg = string.Format("DONT Skip report generation. Sample={0}, Lane={1}, Status={2}.",
                                                      sample.Name, sample.LaneID, sample.CurrentStatus);
                        LogRunMessage(Core.MessageType.INFO, msg, methodName);
                    }
                }
                if (!allSamplesSuccess) //found at least 1 sample fault
                {
                    m_Error = string.Format("Not all samples have completed analysis.");
                    return result = false;
                }

                return result = true;
            }
            finally
            {
                if (result == false)
                {
                    msg = string.Format("Cartridge={0} NOT READY for creating IVD reports. {1}", ci.ID, m_Error);
                    LogRunMessage(Core.MessageType.ERROR, msg, methodName);
                }
                else
                {
                    msg = string.Format("Cartridge={0} READY for creating IVD reports.", ci.ID);
                    LogRunMessage(Core.MessageType.ERROR, msg, methodName);
                }
            }
        }

        private void CartridgeProcessedEventHandler(Object sender, nCounter.Pipeline.NanoCartridgeProcessedEventArgs e)
        {
            const string methodName = "WorkflowController.CartridgeProcessedEventHandler";
            string msg = "";

            // Each guard sets Error and logs. The handler has no return value, so failures here
            // show only in the logs and in Error.
            if ((e == null) || (e.Tag == null))
            {
                m_Error = String.Format("Invalid event data");
                LogRunMessage(Core.MessageType.ERROR, m_Error, methodName);
                return;
            }
            if (m_DBProvider == null)
            {
                m_Error = "Invalid database provider object.";
                LogMessage(Core.MessageType.ERROR, m_Error, methodName);
                return;
            }
            if (m_DBProvider.IsConnected() == false)
            {
                m_Error = m_DBProvider.Error;
                LogRunMessage(Core.MessageType.ERROR, m_Error, methodName);
                return;
            }
            if (m_NanoScanConfig == null)
            {
                m_Error = "Invalid scan configuration object.";
                LogRunMessage(Core.MessageType.ERROR, m_Error, methodName);
                return;
            }
            if (m_NanoScanConfig.Settings == null)
            {
                m_Error = "Invalid scan configuration settings object.";
                LogRunMessage(Core.MessageType.ERROR, m_Error, methodName);
                return;
            }
            try
            {
                CardInfo ci = new CardInfo(e);
                msg = string.Format("CartridgeID={0}, Barcode={1}", ci.ID, ci.Barcode);
                LogRunMessage(Core.MessageType.INFO, msg, methodName);

                // Only a return of 1 takes the IVD path; any other value is handled as a non-IVD
                // card.
                int isIVD = m_DBProvider.IsIVD(ci.Barcode);
                if (isIVD == 1) // true
                {
                    // An IVD card gets reports only when every sample is AnalysisComplete. A
                    // cartridge event that arrives before that creates no reports for this event.
                    if (!IsReadyForIVDReport(ci))
                    {
                        return;
                    }
                    CreateIvdReports(ci);
                }
                else
                {
                    Database.Run wcfRun = m_DBProvider.GetRunByFilter(Services.FilterType.CardBarcode, ci.Barcode);
                    if (wcfRun == null)
                    {
                        m_Error = String.Format("{0}", m_DBProvider.Error);
                        LogRunMessage(Core.MessageType.ERROR, m_Error, methodName);
                        return;
                    }
                    Services.SampleTrackingMgr.StatusClassType statusClassType = Services.SampleTrackingMgr.StatusClassType.AnalysisComplete;
                    // A run that ended in ScanAbort or ScanError keeps that status instead of
                    // being overwritten with AnalysisComplete.
                    if ((wcfRun.Status == Database.StatusClassType.ScanAbort) ||
                            (wcfRun.Status == Database.StatusClassType.ScanError))
                    {
                        msg = string.Format("DO NOT UPDATE {0} status from {1} to {2}.", wcfRun.Name, wcfRun.Status, statusClassType);
                        LogRunMessage(Core.MessageType.INFO, msg, methodName);
                    }
                    else
                    {
                        msg = string.Format("Updating {0} status from {1} to {2}.", wcfRun.Name, wcfRun.Status, statusClassType);
                        LogRunMessage(Core.MessageType.INFO, msg, methodName);
                        UpdateRunStatus(ci.Barcode, statusClassType);
                    }
                }
            }
            catch (System.Exception ex)
            {
                // Any exception, including one from the CardInfo constructor or from report
                // creation, is logged as Fatal and does not reach the analysis controller.
                m_Error = ex.ToString();
                LogRunMessage(Core.MessageType.Fatal, m_Error, methodName);
            }
        }

        private void LaneProcessedEventHandler(Object sender, nCounter.Pipeline.NanoLaneProcessedEventArgs e)
        {
            // Records one lane's analysis outcome on its sample. An error marks the sample
            // AnalysisError; otherwise the sample is marked AnalysisComplete together with its RCC
            // result file and MTX archive file.
            bool result = true;
            const string methodName = "WorkflowController.LaneProcessedEventHandler";
            String msg = "";

            Database.Sample wcfSample = null;
            
            Database.Run wcfRun = null;
            
            string sampleResultsFolder = "";

            if ((e == null) || (e.Tag == null))
            {
                m_Error = String.Format("Invalid event data");
                LogRunMessage(Core.MessageType.ERROR, m_Error, methodName);
                return;
            }
            if (m_DBProvider == null)
            {
                m_Error = "Invalid database provider object.";
                LogRunMessage(Core.MessageType.ERROR, m_Error, methodName);
                return;
            }
            if (m_DBProvider.IsConnected() == false)
            {
                m_Error = m_DBProvider.Error;
                LogRunMessage(Core.MessageType.ERROR, m_Error, methodName);
                return;
            }
            try
            {
                CardInfo ci = new CardInfo(e);
                // The run is fetched to confirm the card is known and for the log line below. The
                // sample itself is looked up by barcode and lane.
                wcfRun = m_DBProvider.GetRunByFilter(Services.FilterType.CardBarcode, ci.Barcode);
                if (wcfRun == null)
                {
                    m_Error = String.Format("{0}", m_DBProvider.Error);
                    LogRunMessage(Core.MessageType.ERROR, m_Error, methodName);
                    return;
                }
                wcfSample = m_DBProvider.GetSample(ci.Barcode, ci.LaneID);
                if (wcfSample == null)
                {
                    m_Error = String.Format("{0}", m_DBProvider.Error);
                    LogRunMessage(Core.MessageType.ERROR, m_Error, methodName);
                    return;
                }

                msg = String.Format("CurrentUser={0}", m_CurrentUsername);
                LogRunMessage(Core.MessageType.INFO, msg, methodName);
                // Attributes the record to m_CurrentUsername, the user of the last StartScan or
                // StartPostHyb. If no account contract results, the handler stops with the
                // provider's error.
                wcfSample.UserInfo = Instrument.UserAccountContract.From(m_DBProvider.GetUserAccount(m_CurrentUsername));
                if (wcfSample.UserInfo == null)
                {
                    m_Error = m_DBProvider.Error;
                    LogRunMessage(Core.MessageType.ERROR, m_Error, methodName);
                    return;
                }
                msg = String.Format("RunSet='{0}', CartridgeID={1}, Sample='{2}', Lane={3}", wcfRun.Name, ci.ID, wcfSample.Name, ci.LaneID);
                LogRunMessage(Core.MessageType.INFO, msg, methodName);

                // The error path skips the date parsing and file records below. UpdateSampleStatus
                // fetches the sample and user again on its own.
                if (e.Error != null) // null means ok
                {
                    UpdateSampleStatus(ci, Services.SampleTrackingMgr.StatusClassType.AnalysisError);
                    return;
                }

                // The tag date's text must begin with eight digits: characters 0-3 give the year,
                // 4-5 the month and 6-7 the day, the same layout BuildNanoCartridge writes. A
                // shorter string or an impossible month or day throws, and the catch logs it as
                // Fatal.
                string tagDate = e.Tag.Date.ToString();

                int year = System.Convert.ToInt32(tagDate.Substring(0, 4));
                int month = System.Convert.ToInt32(tagDate.Substring(4, 2));
                int day = System.Convert.ToInt32(tagDate.Substring(6, 2));

                DateTime date = new DateTime(year, month, day);

                //result folder
                sampleResultsFolder = m_NanoScanConfig.Folders.Results;

                // Both file records share the results folder, date, cartridge ID, sample name and
                // lane, and differ only in file type: RCC for the result and MTX for the archive.
                Database.SampleFile resultFile =
                    FileInfoProvider.GetSampleFile(sampleResultsFolder, date, ci.ID,
                                                   wcfSample.Name, ci.LaneID, Database.FileType.RCC);
                //the tarfile
                Database.SampleFile archiveFile =
                    FileInfoProvider.GetSampleFile(sampleResultsFolder, date, ci.ID, wcfSample.Name,
                                                   ci.LaneID, Database.FileType.MTX);

                wcfSample.CurrentStatus = Database.StatusClassType.AnalysisComplete;
                msg = String.Format("Recording '{0}' for sample='{1}'.", wcfSample.CurrentStatus, wcfSample.Name);
                LogRunMessage(Core.MessageType.INFO, msg, methodName);
                // AnalyzeComplete receives the sample, already set to AnalysisComplete, together
                // with both file records in one call.
                result = m_DBProvider.AnalyzeComplete(wcfSample, resultFile, archiveFile);
                if (result == false)
                {
                    m_Error = m_DBProvider.Error;
                    LogRunMessage(Core.MessageType.ERROR, m_Error, methodName);
                    return;
                }
            }
            catch (System.Exception ex)
            {
                // Exceptions are logged as Fatal, and the finally block below still runs, so every
                // path that entered the try waits the full 500 ms on the calling thread.
                m_Error = ex.ToString();
                LogRunMessage(Core.MessageType.Fatal, m_Error, methodName);
            }
            finally
            {
                // Give a few milliseconds for the database to save the session
                Thread.Sleep(500);
            }
        }

        private void SampleReportCompletedHandler(Object sender, RC.SampleReportCompletedEventArgs e)
        {
            const string methodName = "WorkflowController.SampleReportCompletedHandler";
            string msg = "";

            // Only logs the report event to the file log; a null argument produces a fixed
            // placeholder message.
            if (e != null)
            {
                msg = e.ToString();
            }
            else
            {
                msg = String.Format("No message");
            }
            LogMessage(Core.MessageType.INFO, msg, methodName);
        }

        private void CardReportsCompletedHandler(Object sender, RC.CardReportsCompletedEventArgs e)
        {
            const string methodName = "WorkflowController.CardReportsCompletedHandler";
            string msg = "";

            if (e == null)
            {
                m_Error = string.Format("Invalid event argument.");
                LogMessage(Core.MessageType.ERROR, m_Error, methodName);
                return;
            }
            if (m_EmailManager == null)
            {
                m_Error = string.Format("Invalid email mgr.");
                LogMessage(Core.MessageType.ERROR, m_Error, methodName);
                return;
            }
            // The completion text goes to the file log, not the run log.
            msg = e.ToString();
            LogMessage(Core.MessageType.INFO, msg, methodName);
        }

        public static string GetGen3String(Core.WorkflowType wt, string id, string[] args)
        {
            // Returns null before any instance has run Initialize far enough to build the static
            // StringResources.
            if (StringResources == null)
            {
                return null;
            }
            return StringResources.GetText(wt, id, args);
        }

        private void UninitializeEmailManager()
        {
            // Nulling the field after Dispose lets a repeated call, or
            // CardReportsCompletedHandler, see that the manager is gone.
            if (m_EmailManager != null)
            {
                m_EmailManager.Dispose();
                m_EmailManager = null;
            }
        }

        private bool InitializeFluidicsController()
        {
            const string methodName = "WorkflowController.InitializeFluidicsController";
            const string enterMsg = "Enter";
            LogMessage(Core.MessageType.INFO, enterMsg, methodName);

            // A missing system controller is only logged. The null is still passed on, and the
            // fluidics controller's Initialize decides the outcome.
            if (m_SystemController == null)
            {
                LogMessage(Core.MessageType.ERROR, "Invalid SystemController interface object.", methodName);
            }
            if (m_FluidicsController.Initialize(m_SystemController) == false)
            {
                m_Error = m_FluidicsController.Error;
                LogMessage(Core.MessageType.ERROR, m_Error, methodName);
                return false;
            }
            // Listeners are attached only after a successful Initialize, so a failed fluidics
            // start leaves no handlers to remove.
            AddFluidicsControllerEventListeners();

            return true;
        }

        private void UninitializeFluidicsController()
        {
            if (m_FluidicsController != null)
            {
                // Detaches this class's handlers first, then has the controller drop its own
                // listeners, then disposes it. The null field makes the post-hyb methods and
                // forwarded events fall back to their null paths.
                RemoveFluidicsControllerEventListeners();
                m_FluidicsController.RemoveEventListeners();
                m_FluidicsController.Dispose();
                m_FluidicsController = null;
            }
        }

        private void AddFluidicsControllerEventListeners()
        {
            const string methodName = "WorkflowController.AddFluidicsControllerEventListeners";
            const string enterMsg = "Enter";
            LogMessage(Core.MessageType.INFO, enterMsg, methodName);

            if (m_FluidicsController == null)
                return;
            m_FluidicsController.FluidicsProgressChanged += new ProgressChangedEventHandler(FluidicsProgressChangedHandler);
            m_FluidicsController.FluidicsCompleted += new AsyncCompletedEventHandler(FluidicsCompletedHandler);
        }

        private void RemoveFluidicsControllerEventListeners()
        {
            if (m_FluidicsController == null)
                return;
            // New delegate instances still remove the handlers added above, because delegate
            // equality compares target and method.
            m_FluidicsController.FluidicsProgressChanged -= new ProgressChangedEventHandler(FluidicsProgressChangedHandler);
            m_FluidicsController.FluidicsCompleted -= new AsyncCompletedEventHandler(FluidicsCompletedHandler);
        }

        private bool InitializeScanController()
        {
            const string methodName = "WorkflowController.InitializeScanController";
            const string enterMsg = "Enter";

            LogMessage(Core.MessageType.INFO, enterMsg, methodName);

            // Starts on the file logger; AddCard and StartScan later switch the scan controller to
            // the run logger.
            m_ScanController.Logger = m_FileLogger;

            // Add listeners before starting the motor subsystems
            AddScanControllerEventListeners();

            IO.ConfigNDA.SettingsKey.SimulationMode ssm = m_NanoScanConfig.Settings.SimulateHW;
            bool simulationMode = false;
            // Only SimulationMode.All sets the flag; every other SimulateHW value passes false.
            if (ssm == IO.ConfigNDA.SettingsKey.SimulationMode.All)
            {
                simulationMode = true;
            }
            // On a false return, Error holds the scan controller's text, and the listeners
            // attached above remain in place.
            if (m_ScanController.Initialize(simulationMode) == false)
            {
                m_Error = m_ScanController.Error;
                LogMessage(Core.MessageType.ERROR, m_Error, methodName);
                return false;
            }
            return true;
        }

        private void UninitializeScanController()
        {
            if (m_ScanController != null)
            {
                // Same teardown order as the fluidics controller: this class's handlers, then the
                // controller's own listeners, then Dispose and null.
                RemoveScanControllerEventListeners();
                m_ScanController.RemoveEventListeners();
                m_ScanController.Dispose();
                m_ScanController = null;
            }
        }

        private void InitializeScanProgressChecker(EmailManager em)
        {
            const string methodName = "WorkflowController.InitializeScanProgressChecker";
            const string enterMsg = "Enter";

            Core.MessageType msgType = Core.MessageType.INFO;

            LogMessage(msgType, enterMsg, methodName);

            try
            {
                // An exception is logged as Fatal but not returned, so Initialize still succeeds
                // with a null checker, and CheckScanProgress then ignores every scan status.
                m_ScanProgressChecker = new ScanProgressChecker(em);
                m_ScanProgressChecker.Logger = m_FileLogger;
            }
            catch (System.Exception ex)
            {
                m_Error = ex.ToString();
                msgType = Core.MessageType.Fatal;
                LogMessage(msgType, m_Error, methodName);
            }
        }

        private void UninitializeScanProgressChecker()
        {
            if (m_ScanProgressChecker != null)
            {
                m_ScanProgressChecker.Dispose();
                m_ScanProgressChecker = null;
            }
        }
        
        private void AddScanControllerEventListeners()
        {
            const string methodName = "WorkflowController.AddScanControllerEventListeners";
            const string enterMsg = "Enter";

            LogMessage(Core.MessageType.INFO, enterMsg, methodName);

            if (m_ScanController == null)
                return;
            m_ScanController.StartupProgressChanged += new ProgressChangedEventHandler(StartupProgressChangedHandler);
            m_ScanController.StartupCompleted += new AsyncCompletedEventHandler(StartupCompletedHandler);
            // ScanProgressChanged is the route by which scan status reaches CheckScanProgress and
            // the database.
            m_ScanController.ScanProgressChanged += new DigitalAnalyzer.SC2.ScanProgressChangedEventHandler(ScanProgressChangedHandler);
            m_ScanController.ScanCompleted += new AsyncCompletedEventHandler(ScanCompletedHandler);
        }

        private void RemoveScanControllerEventListeners()
        {
            if (m_ScanController == null)
                return;
            m_ScanController.StartupProgressChanged -= new ProgressChangedEventHandler(StartupProgressChangedHandler);
            m_ScanController.StartupCompleted -= new AsyncCompletedEventHandler(StartupCompletedHandler);
            m_ScanController.ScanProgressChanged -= new DigitalAnalyzer.SC2.ScanProgressChangedEventHandler(ScanProgressChangedHandler);
            m_ScanController.ScanCompleted -= new AsyncCompletedEventHandler(ScanCompletedHandler);
        }

        private bool InitializeSystemController()
        {
            // The flag is computed the same way as for the scan controller but is only written to
            // the log.
            IO.ConfigNDA.SettingsKey.SimulationMode ssm = m_NanoScanConfig.Settings.SimulateHW;
            bool simulationMode = false;
            if (ssm == IO.ConfigNDA.SettingsKey.SimulationMode.All)
            {
                simulationMode = true;
            }
            const string methodName = "SystemController.InitializeSystemController";
            string msg = String.Format("Simulate={0}", simulationMode);
            LogMessage(Core.MessageType.INFO, msg, methodName);

            try
            {
                // The scan controller supplies the system controller, so this step has to follow
                // InitializeScanController. An exception becomes Error and a false return, with no
                // log entry.
                m_SystemController = m_ScanController.GetSystemController();
                // Takes the current run logger, which may be null here. The FileLogger and
                // RunLogger setters replace it later.
                m_SystemController.Logger = m_RunLogger;
                return true;
            }
            catch (System.Exception ex)
            {
                m_Error = ex.ToString();
                return false;
            }
        }

        private bool InitializeAnalysisController(IO.NanoScannerConfig sConfig, Database.SystemInformation wcfSysInfo)
        {
            const string methodName = "WorkflowController.InitializeAnalysisController";
            const string enterMsg = "Enter";

            LogMessage(Core.MessageType.INFO, enterMsg, methodName);

            // Configured from the scanner settings and the system type and software version read
            // in Initialize. The database provider is assigned before Start, and the cartridge and
            // lane handlers are attached last.
            if (m_AnalysisController.Initialize(sConfig, wcfSysInfo.Type, wcfSysInfo.SoftwareVersion) == false)
            {
                m_Error = m_AnalysisController.Error;
                LogMessage(Core.MessageType.ERROR, m_Error, methodName);
                return false;
            }
            m_AnalysisController.DBProvider = m_DBProvider;
            m_AnalysisController.Start();
            AddAnalysisControllerEventListeners();
            return true;
        }

        private void UninitializeAnalysisController()
        {
            if (m_AnalysisController != null)
            {
                // Detaches this class's handlers and has the controller drop its own listeners
                // before the reference is cleared.
                RemoveAnalysisControllerEventListeners();
                m_AnalysisController.RemoveEventListeners();
                m_AnalysisController = null;
            }
        }

        private void AddAnalysisControllerEventListeners()
        {
            const string methodName = "WorkflowController.AddAnalysisControllerEventListeners";
            const string enterMsg = "Enter";
            LogMessage(Core.MessageType.INFO, enterMsg, methodName);
            
            if (m_AnalysisController != null)
            {
                m_AnalysisController.CartridgeProcessed += new nCounter.Pipeline.NanoCartridgeProcessedEventHandler(CartridgeProcessedEventHandler);
                m_AnalysisController.LaneProcessed += new nCounter.Pipeline.NanoLaneProcessedEventHandler(LaneProcessedEventHandler);
            }
        }

        private void RemoveAnalysisControllerEventListeners()
        {
            if (m_AnalysisController != null)
            {
                m_AnalysisController.CartridgeProcessed -= new nCounter.Pipeline.NanoCartridgeProcessedEventHandler(CartridgeProcessedEventHandler);
                m_AnalysisController.LaneProcessed -= new nCounter.Pipeline.NanoLaneProcessedEventHandler(LaneProcessedEventHandler);
            }
        }

        private void InitializeReportController()
        {
            const string methodName = "WorkflowController.InitializeReportController";
            const string enterMsg = "Enter";

            LogMessage(Core.MessageType.INFO, enterMsg, methodName);

            // The shared CardInfo and CreateReportMgr created here are what CreateIvdReports
            // relies on. Without this step that method would hit null references, which its catch
            // logs as Fatal.
            AddReportControllerEventListeners();
            m_CreateReportArgs = new CardInfo();
            m_CreateReportMgr = new CreateReportMgr(this);
        }

        private void UninitializeReportController()
        {
            if (m_ReportController != null)
            {
                RemoveReportControllerEventListeners();
                m_ReportController.Dispose();
                m_ReportController = null;
            }
        }
        
        private void AddReportControllerEventListeners()
        {
            const string methodName = "WorkflowController.AddReportControllerEventListeners";
            const string enterMsg = "Enter";

            LogMessage(Core.MessageType.INFO, enterMsg, methodName);

            if (m_ReportController != null)
            {
                m_ReportController.SampleReportCompleted += new EventHandler<RC.SampleReportCompletedEventArgs>(SampleReportCompletedHandler);
                m_ReportController.CardReportsCompleted += new EventHandler<RC.CardReportsCompletedEventArgs>(CardReportsCompletedHandler);
            }
        }

        private void RemoveReportControllerEventListeners()
        {
            if (m_ReportController != null)
            {
                m_ReportController.SampleReportCompleted -= new EventHandler<RC.SampleReportCompletedEventArgs>(SampleReportCompletedHandler);
                m_ReportController.CardReportsCompleted -= new EventHandler<RC.CardReportsCompletedEventArgs>(CardReportsCompletedHandler);
            }
        }

        // This is a helper method used to derive the lane id from the state information embedded in the processBarWindow status string
        private int GetLaneId(DigitalAnalyzer.SC2.NanoStatusInfo scanStatusInfo)
        {
            // Returns 0 for missing status info, for a value with no match, and for a regular
            // expression argument error.
            if (scanStatusInfo == null)
                return 0;

            int laneId = 0;

            string nsiValue = scanStatusInfo.Value;

            try
            {
                string value = String.Empty;
                // Matches "_L" followed by one or two digits at the very end. "X_L3" gives 3 and
                // "X_L12" gives 12, while "X_L123" or "X_L3a" give no match and leave 0.
                string pattern = @"_L(?<itemValue>\d{1,2})$";  //Lane Id pattern
                // A null Value makes Regex.Match throw ArgumentNullException, a subclass of
                // ArgumentException, so it is caught and 0 returned. Int32.Parse of at most two
                // digits cannot overflow.
                Match match = Regex.Match(nsiValue, pattern);
                if (match.Success == true)
                {
                    value = match.Groups["itemValue"].ToString();
                    laneId = Int32.Parse(value);
                }
            }
            catch (System.ArgumentException)
            {
                // ignore regular expression errors or missing match errors
            }
            return laneId;
        }

        public IO.NanoCartridge BuildNanoCartridge(Database.Run wcfRun)
        {
            const string methodName = "WorkflowController.BuildNanoCartridge";

            // The database connection is checked before the run argument, so a disconnected
            // provider's error is reported even for a null run.
            if (m_DBProvider.IsConnected() == false)
            {
                m_Error = m_DBProvider.Error;
                return null;
            }
            if (wcfRun == null)
            {
                m_Error = "Invalid run object.";
                return null;
            }
            if (wcfRun.CardInfo == null)
            {
                m_Error = "Invalid card object.";
                return null;
            }

            IO.NanoCartridge nanoCartridge = null;
            int sampleScanCount = 0;

            // Get the number of times this card has been scanned prior to adding it to the stage
            string barcode = wcfRun.CardInfo.Barcode;
            try
            {
                // A result of -1 yields 1, and any other count n yields n+1. A count of 0
                // therefore also gives 1, and 2 gives 3.
                sampleScanCount = m_DBProvider.GetCardSampleScanCount(barcode);
                if (sampleScanCount == -1)
                {
                    sampleScanCount = 1; // Else the number of scans was compeleted previously
                }
                else
                {
                    sampleScanCount++;
                }
            }
            catch (System.Exception ex)
            {
                m_Error = ex.ToString();
                LogRunMessage(Core.MessageType.Fatal, m_Error, methodName);
                return null;
            }

            // Initialize NanoCartridge parameters
            int stageIndex = 0;
            nanoCartridge = new IO.NanoCartridge();
            nanoCartridge.Barcode = barcode;
            // "{1:00}" pads the count to at least two digits: barcode B with count 3 gives "B-03",
            // count 12 gives "B-12", and count 100 gives "B-100".
            nanoCartridge.ID = String.Format("{0}-{1:00}", barcode, sampleScanCount);
            // Every cartridge is placed in stage slot 0, matching the fixed slot that RemoveCard
            // removes.
            nanoCartridge.Index = stageIndex;

            DateTime now = System.DateTime.Now;
            // Builds a yyyyMMdd string from the local clock; for example, month 3 and day 7 become
            // "03" and "07".
            string dateString = String.Format("{0}{1:00}{2:00}", now.Year, now.Month, now.Day);
            nanoCartridge.Date = dateString;

            Database.Sample wcfSample = null;
            string sampleName = String.Empty;
            int laneID = 0;

            // Initialize nanoLanes within the nanoCartridge
            try
            {
                // Any exception in the loop, including one from a null SampleList, sample user or
                // code set, returns null with the exception text in Error. A missing assay object
                // is the only case given its own message.
                for (int index = 0; index < wcfRun.SampleList.Length; index++)
                {
                    wcfSample = wcfRun.SampleList[index];
                    sampleName = wcfSample.Name;
                    laneID = wcfSample.LaneID;

                    // Build a temporary nanoSample object
                    IO.NanoSample nanoSample = new IO.NanoSample();
                    nanoSample.ID = sampleName;
                    nanoSample.Owner = wcfSample.UserInfo.Name;
                    nanoSample.SetDate(wcfSample.CreatedDate);
                    nanoSample.Comments = wcfSample.Comments;
                    nanoSample.GeneRLF = wcfSample.CodeSetInfo.Name;
                    if (wcfSample.CodeSetInfo.AssayInfo == null)
                    {
                        m_Error = string.Format("Invalid assay object for codeset {0}.", wcfSample.CodeSetInfo.Name);
                        LogRunMessage(Core.MessageType.ERROR, m_Error, methodName);
                        return null;
                    }
                    
                    nanoSample.AssayType = wcfSample.CodeSetInfo.AssayInfo.Title;


                    // Build a temporary nanoLane object
                    IO.NanoLane nanoLane = new IO.NanoLane();
                    nanoLane.ID = laneID;
                    nanoLane.FovCount = wcfSample.FovCount;
                    // The SPF name is set only when the assay's IVD field equals 1; for example,
                    // code set "CS" gives "CS.SPF". Other lanes keep the NanoLane default.
                    if (wcfSample.CodeSetInfo.AssayInfo.IVD == 1)
                    {
                        nanoLane.SPF = String.Format("{0}.SPF", wcfSample.CodeSetInfo.Name);
                    }
                    nanoLane.Sample = nanoSample;
                    nanoLane.SampleID = sampleName;

                    // Lanes are keyed by their lane ID, which comes from each sample's LaneID.
                    nanoCartridge.LaneList.Add(nanoLane.ID, nanoLane);
                }
            }
            catch (System.Exception ex)
            {
                m_Error = ex.ToString();
                LogRunMessage(Core.MessageType.Fatal, m_Error, methodName);
                return null;
            }
            return nanoCartridge;
        }

        private void CheckScanProgress(DigitalAnalyzer.SC2.NanoScanStatusInfo ssi)
        {
            const string methodName = "WorkflowController.CheckScanProgress";
            string msg = "";
            if (m_ScanProgressChecker == null)
            {
                return;
            }
            Services.SampleTrackingMgr.StatusClassType statusClassType = Services.SampleTrackingMgr.StatusClassType.None;

            // The checker is called before the null checks below, so it receives every status
            // passed in, even ones that lead to no database write.
            statusClassType = m_ScanProgressChecker.CheckScanProgress(ssi);

            if (ssi == null)
            {
                return;
            }
            if (ssi.ActionInfo == null)
            {
                return;
            }
            // A None result writes nothing and skips the log lines below.
            if (statusClassType == Services.SampleTrackingMgr.StatusClassType.None)
            {
                return;
            }
            DigitalAnalyzer.SC2.NanoScanActionInfo nai = ssi.ActionInfo;

            int stageIndex = nai.StagePosition;
            CardInfo ci = new CardInfo(nai);

            msg = String.Format("EventLevel={0}, ActionType={1}, StatusType={2}", nai.EventLevel, nai.ActionType, statusClassType);
            LogRunMessage(Core.MessageType.INFO, msg, methodName);

            msg = String.Format("Slot={0}, Barcode={1}, CartridgeID={2}, LaneID={3}",
                                    stageIndex,
                                    ci.Barcode,
                                    ci.ID,
                                    ci.LaneID);
            LogRunMessage(Core.MessageType.INFO, msg, methodName);

            // Update Sample status
            if ((nai.EventLevel == DigitalAnalyzer.SC2.Constants.NanoScanEventLevel.Lane)
                && (nai.LanePosition > 0))
            {
                // Lane-level events with a positive lane position update one sample, and
                // cartridge-level events update the whole run. Any other level, or a lane event at
                // position 0 or below, is only logged.
                UpdateSampleStatus(ci, statusClassType);
            }
            // Update Run status
            else if (nai.EventLevel == DigitalAnalyzer.SC2.Constants.NanoScanEventLevel.Cartridge)
            {
                UpdateRunStatus(ci.Barcode, statusClassType);
            }
        }

        // Using the cartridge barcode and lane, retrieve the sample object from the database and update
        // the status.
        private void UpdateSampleStatus(CardInfo ci, Services.SampleTrackingMgr.StatusClassType statusClassType)
        {
            const string methodName = "WorkflowController.UpdateSampleStatus";
            string msg = "";

            // None is ignored, so callers can pass the checker's result, or a fixed status,
            // without checking it first.
            if (statusClassType == Services.SampleTrackingMgr.StatusClassType.None)
            {
                return;
            }

            bool result = true;

            try
            {
                Database.Sample wcfSample = m_DBProvider.GetSample(ci.Barcode, ci.LaneID);
                if (wcfSample == null)
                {
                    m_Error = m_DBProvider.Error;
                    LogRunMessage(Core.MessageType.ERROR, m_Error, methodName);
                    return;
                }
                // The sample is attributed to m_CurrentUsername, and a failed account lookup stops
                // the update with the provider's error.
                wcfSample.UserInfo = Instrument.UserAccountContract.From(m_DBProvider.GetUserAccount(m_CurrentUsername));
                if (wcfSample.UserInfo == null)
                {
                    m_Error = m_DBProvider.Error;
                    LogRunMessage(Core.MessageType.ERROR, m_Error, methodName);
                    return;
                }

                msg = string.Format("Recording '{0}' for sample='{1}' as user '{2}'.",
                                        statusClassType, wcfSample.Name, wcfSample.UserInfo.Name);
                LogRunMessage(Core.MessageType.INFO, msg, methodName);

                // ScanComplete goes through ScanProcessing. Every other status goes through
                // SampleUpdate, whose null result means failure.
                if (statusClassType == Services.SampleTrackingMgr.StatusClassType.ScanComplete)
                {
                    result = m_DBProvider.ScanProcessing(wcfSample, Services.SampleTrackingMgr.StatusClassType.ScanComplete);
                    if (result == false)
                    {
                        m_Error = m_DBProvider.Error;
                        LogRunMessage(Core.MessageType.ERROR, m_Error, methodName);
                        return;
                    }
                }
                else
                {
                    wcfSample = m_DBProvider.SampleUpdate(wcfSample, statusClassType);
                    if (wcfSample == null)
                    {
                        m_Error = m_DBProvider.Error;
                        LogRunMessage(Core.MessageType.ERROR, m_Error, methodName);
                        return;
                    }
                }

            }
            catch (System.Exception ex)
            {
                m_Error = ex.ToString();
                LogRunMessage(Core.MessageType.Fatal, m_Error, methodName);
            }
        }

        // Using the cartridge barcode, retrieve the run object from the database and update
        // the status.
        private void UpdateRunStatus(String barcode, Services.SampleTrackingMgr.StatusClassType statusClassType)
        {
            const string methodName = "WorkflowController.UpdateRunStatus";
            string msg = "";

            if (statusClassType == Services.SampleTrackingMgr.StatusClassType.None)
            {
                return;
            }
            try
            {
                // The run is found by card barcode, and its previous status is logged before
                // RunUpdate writes the new one. A null from either call leaves the provider's
                // error in Error.
                Database.Run wcfRun = m_DBProvider.GetRunByFilter(Services.FilterType.CardBarcode, barcode);
                if (wcfRun == null)
                {
                    m_Error = m_DBProvider.Error;
                    LogRunMessage(Core.MessageType.ERROR, m_Error, methodName);
                    return;
                }
                msg = string.Format("Update status for run='{0}' from '{1}' to '{2}'.", wcfRun.Name, wcfRun.Status, statusClassType);
                LogRunMessage(Core.MessageType.INFO, msg, methodName);

                wcfRun = m_DBProvider.RunUpdate(wcfRun, statusClassType);
                if (wcfRun == null)
                {
                    m_Error = m_DBProvider.Error;
                    LogRunMessage(Core.MessageType.ERROR, m_Error, methodName);
                    return;
                }
            }
            catch (System.Exception ex)
            {
                m_Error = ex.ToString();
                LogRunMessage(Core.MessageType.Fatal, m_Error, methodName);
            }
        }
        private bool CreateIvdReports(CardInfo ci)
        {
            const string methodName = "WorkflowController.CreateIvdReports";

            bool result = true;
            try
            {
                // The same m_CreateReportArgs object is reused on every call with only Barcode and
                // ID overwritten. Any exception becomes a Fatal run-log entry and a false return.
                m_CreateReportArgs.Barcode = ci.Barcode;
                m_CreateReportArgs.ID = ci.ID;
                m_CreateReportMgr.StartCreateReport(m_CreateReportArgs);
            }
            catch (System.Exception ex)
            {
                result = false;
                m_Error = ex.ToString();
                LogRunMessage(Core.MessageType.Fatal, m_Error, methodName);
            }
            return result;
        }

        // Helper method to eventually move into Service.Utility library
        internal void LogMessage(Core.MessageType type, string msg, String methodName)
        {
            // Writes to the file logger. A null logger drops the message, and any logger exception
            // is absorbed so logging cannot interrupt the caller.
            if (m_FileLogger == null)
                return;
            try
            {

                m_FileLogger.LogMessage(type, msg, methodName);
            }
            catch (System.Exception)
            {
                // DO NOTHING
            }
        }

        private void LogRunMessage(Core.MessageType type, string msg, String methodName)
        {
            // Same as LogMessage but for the run logger, so run-related messages are lost while
            // RunLogger is unset.
            if (m_RunLogger == null)
                return;
            try
            {
                m_RunLogger.LogMessage(type, msg, methodName);
            }
            catch (System.Exception)
            {
                // DO NOTHING
            }
        }
    }
}
