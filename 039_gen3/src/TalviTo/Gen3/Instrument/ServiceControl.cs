/*
 * Coordinates one instrument for a remote client: it drives runs through post-hyb fluidics,
 * scanning and a system reset, runs service-tool protocols, and handles startup, drawer, clamp and
 * barcode requests. The static constructor builds the only instance, and Initialize brings up
 * configuration, database, backup, the workflow controller, two FC.MFCController instances and two
 * status trackers in a fixed order. Client calls such as StartRun and ServToolWorkflowStart start
 * background tasks. Hardware events come back through the On* handlers, which update run and
 * sample status in the database, start the next stage and pass EventDataType objects through
 * ForwardEvent to the WCF callback channel. State is kept in static fields that all handlers
 * share; m_Error carries the reason for the most recent failure, and several stopping points of a
 * run close it through RecordRunLogFile.
 */
using System;
using System.ComponentModel;
using System.Threading;
using System.Threading.Tasks;
using System.IO;
using System.Linq;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.ServiceModel;
using System.ServiceProcess;
using System.Net.Mail;
using System.Diagnostics;
using System.Xml.Serialization;

using Newtonsoft.Json;
using nCounterHW.Shared.Types;
using EvnoLiaActivities;
using TalviTo.IO;
using TalviTo.Net;
using TalviTo.Net.Constants;
using TalviTo.Gen3.Instrument;
using TalviTo.Gen3.Core;
using TalviTo.Gen3.CC;
using TalviTo.Gen3.WC;
using TalviTo.Gen3.Services;
using uLogger = TalviTo.Gen3.Core.Logger;
using SCProcessingStatus = TalviTo.DigitalAnalyzer.SC2.Constants.NanoScanStatusType;
using SCProcessingStatusType = TalviTo.DigitalAnalyzer.SC2.Constants.NanoScanStatusType;
using SystemSimulate = TalviTo.Gen3.CC.SystemSimulate;
using SCResultCode = TalviTo.DigitalAnalyzer.SC2.Constants.NanoScanReasonType;
using RefreshStatus = TalviTo.Gen3.WC.WorkflowController.RefreshStatus;
using SampleDocType = TalviTo.Gen3.Services.SampleTrackingMgr.SampleDocType;
using BottleVolumeMLType = TalviTo.Gen3.Services.SampleTrackingMgr.BottleVolumeMLType;
using SampleTrackingMgr = TalviTo.Gen3.Database;
using ConfigNDA = TalviTo.IO.ConfigNDA;

namespace TalviTo.Gen3.Instrument
{
    /// <summary>
    /// The constructor is private and the static constructor creates the one instance, so every
    /// caller goes through Instance and shares the same static controllers, trackers and run state.
    /// </summary>
    public class ServiceControl
    {
        /// <summary>
        /// Becomes true only when OnStartupCompleted ends with Success. Drawer-close faults and
        /// SetCriticalHardware set it back to false, and HandleFluidicsCompletedEvent reads it to
        /// decide whether a system reset may follow a failed or aborted post-hyb.
        /// </summary>
        private bool m_IsSystemReady;
        /// <summary>
        /// Holds the reason for the most recent failure. Many helpers return only a bool or null
        /// and leave their reason here, so a caller must read it right after the failing call,
        /// before another step overwrites it.
        /// </summary>
        private string m_Error;
        public static readonly string m_ComponentName;
        private static ServiceControl m_theInstance;
        /// <summary>
        /// Stays null until SetCallbackChannel runs inside a client operation. ForwardEvent drops
        /// every event while it is null, which includes events raised while the constructor is
        /// running.
        /// </summary>
        private static IWorkflowMgrCallback m_Callback;
        /// <summary>
        /// Static, but assigned by the instance constructor after the static constructor has nulled
        /// it. StartProcess locks on it so that DoWorkRun never runs for two runs at once.
        /// </summary>
        private static object m_Locker;
        /// <summary>
        /// Replaced by each StartRun and ServToolWorkflowStart and passed as the token of the
        /// started task. AbortRun, ServToolWorkflowCancel and HandleFluidicsCompletedEvent cancel
        /// it, and StartSystemReset then reads IsCancellationRequested to extend the time estimate.
        /// It is null until the first run or service protocol has been started.
        /// </summary>
        private static CancellationTokenSource m_CancellationTokenSource;
        /// <summary>
        /// The most recently started background task, whether for a run, a service protocol or a
        /// drawer move. IsTaskActive inspects it so that a new run or service protocol is refused
        /// while the task is still running.
        /// </summary>
        private static Task m_theTask;
        /// <summary>
        /// Loaded by Initialize and replaced from WorkflowController.SysConfigInfo after each
        /// successful refresh in StartRun and ServToolWorkflowStart. Timings, folders, simulation
        /// flags and upload settings are all read from here.
        /// </summary>
        private static SystemConfiguration m_SysConfigInfo;
        private static WC.WorkflowController m_theController;
        /// <summary>
        /// Runs service-tool protocols. It is a separate instance from the system-reset controller,
        /// so each has its own completion handler and a service protocol's events never reach the
        /// run handlers.
        /// </summary>
        private static FC.MFCController m_theServiceToolController;
        /// <summary>
        /// Runs the system-reset scripts after a post-hyb failure or after imaging. Its completion
        /// goes to OnSystemResetCompleted, which restores the run status and closes the run log.
        /// </summary>
        private static FC.MFCController m_theSystemResetController;
        private static DatabaseProvider m_DBProvider;
        /// <summary>
        /// Startup outcome read by clients through OperationStatus. It begins as a
        /// hardware-initialization error and only OnStartupCompleted rewrites it to Success.
        /// </summary>
        private EventDataType m_OperationStatus;
        private object m_SystemReadyLock;
        /// <summary>
        /// Instance field, unlike most state here. InitializeBackupService creates it once, and
        /// RecordRunLogFile asks it to back up each finished run when backup is enabled.
        /// </summary>
        private BackupMgr m_BackupServiceMgr;
        /// <summary>
        /// The run being processed. InitializeRunState, StartSystemReset and StartServiceWorkflow
        /// replace it; scan and completion handlers read its name, ID, status and card info long
        /// after the starting call has returned.
        /// </summary>
        private static Run m_theRun;
        /// <summary>
        /// Tracks timing and events for post-hyb, scan and system reset. It is built in Peek mode,
        /// so PeekEvent returns the current event without removing it, and handlers read and write
        /// it in turn.
        /// </summary>
        private static RunProcessingStatus m_RunStatus;
        /// <summary>
        /// Tracks service-tool protocols in Dequeue mode; progress events queued by
        /// OnServiceFluidicsProgressChanged are handed in batches to OnServiceProtocolProgress.
        /// </summary>
        private static RunProcessingStatus m_ServiceProtocolStatus;
        /// <summary>
        /// Per-run log file. It exists from StartRun or ServToolWorkflowStart until
        /// UninitializeRunLogger; while it is null every LogRun* call is a silent no-op.
        /// </summary>
        private static Logger m_RunLogger;
        /// <summary>
        /// Created only at the very end of a successful Initialize. Completion handlers call its
        /// SendStatusUpdate after each stage.
        /// </summary>
        private static InstrumentMobileService m_instrumentMobileService;

        /// <summary>
        /// Signature of the callbacks the two RunProcessingStatus trackers invoke to hand over the
        /// events they hold.
        /// </summary>
        public delegate void ProtocolProcessingProgress(EventDataType[] ledt);

        /// <summary>
        /// Called only from the static constructor. It seeds m_OperationStatus as a
        /// hardware-initialization error so that, if Initialize fails, clients see that error with
        /// m_Error as its message. A successful Initialize leaves the error seed in place until
        /// OnStartupCompleted rewrites it.
        /// </summary>
        private ServiceControl()
        {
            m_OperationStatus = new EventDataType();
            m_OperationStatus.EventResult = ResultType.Error;
            m_OperationStatus.UserAction = UserActionType.Error_HardwareInitialization;
            m_Locker = new object();
            m_SystemReadyLock = new object();

            // Initialize runs while the static constructor is still running, so anything it
            // triggers synchronously, such as Startup, cannot yet reach a client callback.
            bool bInit = Initialize();
            if (!bInit)
            {   // set the operation status error message
                m_OperationStatus.EventMessage = m_Error;
            }
        }

        /// <summary>
        /// Runs once, before the type is first used. It nulls every static field first and only
        /// then creates the instance, so whatever the instance constructor and Initialize assign
        /// afterwards is kept. The instance exists even when Initialize fails; callers see the
        /// failure through OperationStatus and Error rather than through a missing instance.
        /// </summary>
        static ServiceControl()
        {
            m_ComponentName = "ServiceControl";
            m_theInstance = null;
            m_Callback = null;
            m_Locker = null;
            m_CancellationTokenSource = null;
            m_theTask = null;
            m_SysConfigInfo = null;
            m_theController = null;
            m_theServiceToolController = null;
            m_theSystemResetController = null;
            m_DBProvider = null;
            m_theRun = null;
            m_RunLogger = null;
            m_instrumentMobileService = null;

            string method = "ServiceControl()";
            string logMsg = "";
            if (m_theInstance == null)
            {
                logMsg = "Service control singleton created.";
                WorkflowMgr.LogMessage(MessageType.Status, logMsg, method);

                m_theInstance = new ServiceControl();
            }
        }

        /// <summary>
        /// OperationContext.Current is set only while a WCF operation is running, so this must be
        /// called from inside a client operation. Each call replaces the stored channel, so events
        /// go only to the client that called last.
        /// </summary>
        public void SetCallbackChannel()
        {
            m_Callback = OperationContext.Current.GetCallbackChannel<IWorkflowMgrCallback>();
        }

        /// <summary>
        /// Brings up the parts in dependency order: configuration, database provider, backup (after
        /// the database), workflow controller, then the two FC.MFCController instances that need
        /// the workflow controller's SystemController, then the status trackers. It stops at the
        /// first failing step and returns false with m_Error set, leaving later parts null. Steps
        /// whose object already exists return true without rebuilding it.
        /// </summary>
        public bool Initialize()
        {
            string method = "Initialize";
            string logMsg = "";
            MessageType logType = MessageType.Error;
            bool bRes = true;

            // after the departmental server has been started ..
            // at this point we can try the host-server's configuration file
            //
            m_SysConfigInfo = nCounterServiceClient.GetConfiguration(ref m_Error);
            // Every later step reads this configuration, so a null here stops initialization
            // before any other part is built.
            if(m_SysConfigInfo == null) {
                bRes = false;
                logMsg = string.Format("Failed to get system configuration. Error={0}.", m_Error);
                WorkflowMgr.LogMessage(MessageType.Error, logMsg, method);
                return bRes;
            }

            // after the system configureation has been determined ..
            // we can start initializing the software modules
            bRes = InitializeDatabaseProvider();                    // database provider depends on the departmental server
            if(!bRes) {
                return bRes = false;
            }

            // for legacy reasons, should be after database provider initialization
            //
            bRes = InitializeBackupService();
            if(!bRes) {
                return bRes = false;
            }

            // If the configuration does not leave hardware startup to the GUI, this step also
            // begins hardware startup; the result arrives later in OnStartupCompleted.
            bRes = InitializeWorkflowController();                  // workflow controller depends on the departmental server
            if(!bRes) {
                return bRes = false;
            }

            bRes = InitializeServiceController();                   // service controller depends on the departmental server
            if(!bRes) {
                return bRes = false;
            }

            bRes = InitializeSystemResetController();                   // service controller depends on the departmental server
            if (!bRes)
            {
                return bRes = false;
            }

            bRes = InitializeProcessingStatus();
            if (!bRes)
            {
                return bRes = false;
            }

            // Built last, so it exists only when every earlier step succeeded. The completion
            // handlers call it without a null check.
            m_instrumentMobileService = new InstrumentMobileService(this, m_DBProvider);

            return bRes = true;
        }

        public static ServiceControl Instance
        {
            get { return m_theInstance; }
        }

        public static WC.WorkflowController WorkController
        {
            get { return m_theController; }
        }

        public static DatabaseProvider DBProvider
        {
            get { return m_DBProvider; }
        }

        /// <summary>
        /// Writes take m_SystemReadyLock through Monitor.Enter with the lockTaken flag, so Exit
        /// runs only when the lock was actually acquired. Reads return the field directly.
        /// </summary>
        public bool IsSystemReady
        {
            get {
                return m_IsSystemReady;
            }

            set
            {
                bool lockTaken = false;
                try
                {
                    System.Threading.Monitor.Enter(m_SystemReadyLock, ref lockTaken);
                    m_IsSystemReady = value;
                }
                finally
                {
                    if (lockTaken)
                    {
                        System.Threading.Monitor.Exit(m_SystemReadyLock);
                    }
                }
            }
        }

        public EventDataType OperationStatus
        {
            get { return m_OperationStatus; }
        }

        public string Error
        {
            get {
                return m_Error;
            }
        }

        // LOGGER Functions --------------------
        private bool InitializeRunLogger(string folder, string runName)
        {
            // Any logger left from an earlier run is closed first, so only one run log is open at
            // a time.
            UninitializeRunLogger(runName);

            m_RunLogger = new Logger();

            // On failure the logger's error text is copied into m_Error. StartRun and
            // ServToolWorkflowStart continue after this call whatever it returns.
            if (!m_RunLogger.InitializeRunLog(folder, runName))
            {
                m_Error = m_RunLogger.Error;
                return false;
            }
            return true;
        }

        /// <summary>
        /// Writes a closing line into the run log before disposing it, then nulls the field so that
        /// later LogRun* calls do nothing until a new logger is created.
        /// </summary>
        private void UninitializeRunLogger(string runName)
        {
            string method = "UninitializeRunLogger";
            string logMsg = "";

            if (m_RunLogger != null)
            {
                logMsg = string.Format("Disposing run log file for '{0}'", runName);
                LogRunMessage(logMsg, method);
                m_RunLogger.Dispose();
                m_RunLogger = null;
            }
        }

        /// <summary>
        /// Ends a run. It appends run history, starts a backup if enabled, closes the run log, zips
        /// it into a database run archive, deletes the local log once stored, optionally uploads
        /// the same zip, and sends the e-mail notification. It returns false when the archive
        /// cannot be built or stored, or on an exception. Backup, upload and e-mail failures are
        /// only logged. The finally block always clears m_RunStatus's event queue so that the next
        /// run does not peek a stale event.
        /// </summary>
        private bool RecordRunLogFile(SampleTrackingMgr.Run wcfRun)
        {
            string method = "RecordRunLogFile";
            string logMsg = "";

            // A null run is reported to the run log, which only works if a logger still exists.
            if (wcfRun == null)
            {
                LogRunError("Invalid run object.", method);
                return false;
            }

            // Checked before any work, so a missing logger means no history, backup, archive or
            // e-mail for this run.
            if (m_RunLogger == null)
            {
                m_Error = "Invalid run logger object.";
                WorkflowMgr.LogMessage(MessageType.Error, m_Error, method);
                return false;
            }

            try
            {
                //Determine if retaining the Run Data is enabled
                bool retainRunData = true;

                // retainRunData is fixed to true here, so run history is appended for every run
                // that reaches this point.
                if (retainRunData)
                {
                    AppendToRunHistory(wcfRun);
                }

                //Determine if the Back Up feature is enabled. 
                
                //The Backup service checks if the back up feature is enabled before starting any backup action. 
                //But checking here as well as either eliminates the unnecessary backup instantiation or eliminates a more complex restructuring of the order of operations
                if (m_SysConfigInfo.BackupInfo.IsEnabled)
                {
                    // Backup takes a list of run names; this path always passes a list with a
                    // single entry.
                    logMsg = String.Format("Start backup for run {0}.", wcfRun.Name);
                    WorkflowMgr.LogMessage(MessageType.Status, logMsg, method);

                    List<string> runNames = new List<string>(); 
                    runNames.Add(wcfRun.Name);

                    // Causes the side effect of ESTABLISHING A CONNECTION WITH THE SERVER.
                    m_BackupServiceMgr.Backup(runNames);
                }
                else
                {
                    logMsg = String.Format("Backup run data feature is disabled.");
                    WorkflowMgr.LogMessage(MessageType.Status, logMsg, method);
                }
                
                // Capture the run log file before uninitializing the run logger.
                string runLogFilePath = m_RunLogger.FilePath;
                // The file path is captured first because UninitializeRunLogger nulls m_RunLogger.
                // Closing the log before zipping also means its closing line is already in the
                // archived file.
                UninitializeRunLogger(wcfRun.Name);

                // Put the run log file in a zip archive
                RunArchive runArchive = new RunArchive(RunArchive.RunArchiveType.PostHyb, wcfRun.Name, wcfRun.ID, runLogFilePath);
                if (runArchive.IsValid)
                {
                    // One zip stream is stored in the database and then uploaded, so both copies
                    // hold the same bytes. The using block disposes it on every exit path,
                    // including the early returns.
                    using (MemoryStream archiveStream = runArchive.ToZipStream())
                    {
                        if (archiveStream == null)
                        {
                            m_Error = runArchive.Error;
                            WorkflowMgr.LogMessage(MessageType.Error, m_Error, method);
                            return false;
                        }

                        if (m_DBProvider.RecordRunArchiveFile(wcfRun, runArchive.ArchiveName, archiveStream))
                        {
                            // Local log files are deleted only after the database accepted the
                            // archive, so a failed store keeps them on disk.
                            runArchive.DeleteRunLogs();
                            logMsg = string.Format("Recorded run log file '{0}'.", runLogFilePath);
                            WorkflowMgr.LogMessage(MessageType.Status, logMsg, method);
                        }
                        else
                        {
                            m_Error = m_DBProvider.Error;
                            WorkflowMgr.LogMessage(MessageType.Error, m_Error, method);
                            return false;
                        }

                        // upload the run log archive to the SFTP server
                        if (m_SysConfigInfo.UploadRunLogInfo.IsEnabled)
                        {
                            string serialNum = "";
                            // The serial number picks the remote folder. When it is empty the
                            // archive goes straight to RemoteRoot; otherwise it goes into a
                            // subfolder named after it. For example, RemoteRoot "logs" and serial
                            // "ABC" give Path.Combine result "logs\ABC".
                            string ssn = SystemConfiguration.QueryInstrumentSerialNumber(ref serialNum);
                            string remoteRoot = m_SysConfigInfo.UploadRunLogInfo.RemoteRoot;
                            if (!string.IsNullOrEmpty(ssn))
                            {
                                remoteRoot = Path.Combine(m_SysConfigInfo.UploadRunLogInfo.RemoteRoot, ssn);
                            }

                            // Host, fingerprint, port, user and password all come from the upload
                            // section of the current configuration.
                            NanoSFTPClientConnectionArgs connArgs = new NanoSFTPClientConnectionArgs(m_SysConfigInfo.UploadRunLogInfo.HostAddress,
                                                                                                     m_SysConfigInfo.UploadRunLogInfo.HostFingerprint,
                                                                                                     m_SysConfigInfo.UploadRunLogInfo.Port,
                                                                                                     m_SysConfigInfo.UploadRunLogInfo.User,
                                                                                                     m_SysConfigInfo.UploadRunLogInfo.Password);

                            TalviTo.Net.NanoSFTPClient client = new TalviTo.Net.NanoSFTPClient();
                            // An upload failure is logged at Status level with the client's error
                            // text and does not change the return value.
                            if ((archiveStream != null) && (client.UploadRunLogArchive(connArgs, runArchive.ArchiveName, remoteRoot, archiveStream)))
                            {
                                logMsg = string.Format("Uploaded run log file '{0}'.", runLogFilePath);
                                WorkflowMgr.LogMessage(MessageType.Status, logMsg, method);
                            }
                            else
                            {
                                logMsg = string.Format("Upload run log file '{0}' failed. Client error: {1}", runLogFilePath, client.GetError());
                                WorkflowMgr.LogMessage(MessageType.Status, logMsg, method);
                            }
                        }
                        else
                        {
                            logMsg = String.Format("Upload run log to SFTP feature is disabled.");
                            WorkflowMgr.LogMessage(MessageType.Status, logMsg, method);
                        }
                    }
                }
                else
                {
                    m_Error = runArchive.Error;
                    WorkflowMgr.LogMessage(MessageType.Error, m_Error, method);
                    return false;
                }
                // send the email notification about the updated run ..
                logMsg = string.Format("Sending email notification for run {0} with status {1}.", wcfRun.Name, wcfRun.Status);
                WorkflowMgr.LogMessage(MessageType.Status, logMsg, method);

                // A failed notification is logged, but the method still returns true because the
                // archive was already stored.
                if (!Helpers.SendEmailForRun(m_DBProvider, wcfRun, ref m_Error))
                {
                    WorkflowMgr.LogMessage(MessageType.Error, m_Error, method);
                }
            }
            catch(Exception ex) {
                LogException(ex, method);
                return false;
            }
            finally 
            {
                // flush the event queue
                if (m_RunStatus != null)
                {
                    // Runs on every exit, including the early returns and exceptions.
                    m_RunStatus.ClearEventQueue();
                }
            }

            return true;
        }

        // LOG Functions -----------------------
        //
        private void LogError(string message)
        {
            // Records the message both as m_Error and in the service log, with no run log
            // involved.
            m_Error = message;
            WorkflowMgr.LogMessage(MessageType.Error, message);
        }

        private void LogException(Exception ex)
        {
            string exceptionMsg = ex.ToString();
            m_Error = exceptionMsg;
            WorkflowMgr.LogMessage(MessageType.Exception, exceptionMsg);
        }

        /// <summary>
        /// Uses the full exception text, stack included, as m_Error.
        /// </summary>
        private void LogException(Exception ex, string method) 
        {
            string exceptionMsg = ex.ToString();
            m_Error = exceptionMsg;
            WorkflowMgr.LogMessage(MessageType.Exception, exceptionMsg, method);
        }

        private void LogStatus(string message)
        {
            WorkflowMgr.LogMessage(MessageType.Info, message);
        }

        // LOG RUN Functions -------------------
        
        private void LogRunMessage(MessageType type, string msg, string methodName)
        {
	        // m_Error is updated for errors and exceptions even when no run logger exists, so
	        // callers can still read the reason afterwards.
	        if(type == MessageType.Error || type == MessageType.Exception) {
                m_Error = msg;
	        }

            if (m_RunLogger == null)
            {
                // do nothing, no error condition
                return;
            }

	        // Any exception from the logger is swallowed, so writing a log line can never abort a
	        // workflow step.
	        try {
                m_RunLogger.LogMessage(type, msg, methodName);
	        }
	        catch(Exception) {}
        }

        private void LogRunMessage(string msg, string method) 
        {
            LogRunMessage(MessageType.Status, msg, method);
        }

        private void LogRunError(string msg, string method)
        {
            LogRunMessage(MessageType.Error, msg, method);
        }

        private void LogRunException(Exception ex, string method)
        {
            LogRunMessage(MessageType.Exception, ex.ToString(), method);
        }

        /// <summary>
        /// Writes a header line for the run report blocks, passing true as LogMessage's second
        /// argument. Nothing is written when no run logger exists, and logger exceptions are
        /// swallowed.
        /// </summary>
        private void LogLineOfHeader(string sMessage)
        {
            if (m_RunLogger == null)
            {
                // do nothing, no error condition
                return;
            }
            try
            {
                m_RunLogger.LogMessage(sMessage, true);
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Writes a run summary between START and END markers: names, barcodes, protocol and
        /// package version, non-waste bottle state, and one line per sample. The finally block
        /// always writes the END marker and a blank line, even when a null property throws part
        /// way. In that case the exception text goes to the run log and the remaining lines are
        /// skipped.
        /// </summary>
        private void LogRunReport(SampleTrackingMgr.Run run)
        {
            string method = "LogRunReport";
            string logMsg = "";

            logMsg = "******************** START RUN REPORT ********************";
            LogLineOfHeader(logMsg);

            try
            {
                if (run == null)
                {
                    LogRunError("Invalid run object", method);
                    return;
                }

                logMsg = String.Format("RunName={0}", run.Name);
                LogLineOfHeader(logMsg);

                logMsg = String.Format("InitiatedBy={0}", run.UserInfo.Name);
                LogLineOfHeader(logMsg);

                logMsg = String.Format("Status={0}", run.Status);
                LogLineOfHeader(logMsg);

                logMsg = String.Format("CardBarcode={0}", run.CardInfo.Barcode);
                LogLineOfHeader(logMsg);

                logMsg = String.Format("CleaningBarcode={0}", run.CleaningInfo.Barcode);
                LogLineOfHeader(logMsg);

                logMsg = String.Format("ElutionBarcode={0}", run.ElutionInfo.Barcode);
                LogLineOfHeader(logMsg);

                logMsg = String.Format("ImmobilizationBarcode={0}", run.ImmobilizationInfo.Barcode);
                LogLineOfHeader(logMsg);

                logMsg = String.Format("ProtocolName={0}", run.PostHybInfo.ProtocolScript.Name);
                LogLineOfHeader(logMsg);

                logMsg = String.Format("ProtocolVersion={0}", run.PostHybInfo.ProtocolScript.Version);
                LogLineOfHeader(logMsg);

                // The script package is found by a linear search over all packages for the
                // protocol script's package ID. When none matches, the version stays "NA".
                Services.SampleTrackingMgr.ScriptPackage scriptPkg = null;
                string scriptPkgVersion = "NA";
                int scriptPkgId = run.PostHybInfo.ProtocolScript.ScriptPackageID;
                Services.SampleTrackingMgr.ScriptPackage[] scriptPkgList = m_DBProvider.GetScriptPackages();
                foreach (Services.SampleTrackingMgr.ScriptPackage scriptPkgVar in scriptPkgList)
                {
                    if (scriptPkgVar.ID == scriptPkgId)
                    {
                        scriptPkg = scriptPkgVar;
                        scriptPkgVersion = scriptPkg.Version;
                        break;
                    }
                }
                logMsg = String.Format("ProtocolPackageVersion={0}", scriptPkgVersion);
                LogLineOfHeader(logMsg);

                // bottle monitor information
                SampleTrackingMgr.BottleMonitor[] bottleMonitors = m_DBProvider.GetBottleMonitorsByInstrument();
                // A null bottle list skips this section. Waste bottles are left out, since only
                // reagent bottles have barcode, expiry and volume details to report.
                if (bottleMonitors != null)
                {
                    foreach (SampleTrackingMgr.BottleMonitor bottleMonitor in bottleMonitors)
                    {
                        if (bottleMonitor.BottleTypeInfo.Type != SampleTrackingMgr.BottleClassType.Waste)
                        {
                            SampleTrackingMgr.Barcode barcodeInfo = bottleMonitor.BarcodeInfo;
                            // The expiry is built as the text "20" followed by the stored year, a
                            // dash and the month, with no zero padding.
                            string expDate = string.Format("20{0}-{1}", barcodeInfo.ExpirationYear, barcodeInfo.ExpirationMonth);
                            logMsg = String.Format("Bottle={0} Barcode={1} ExpirationDate={2} IsExpired={3} OverrideSensorFailure={4} VolumeLeft={5}ml",
                                                   bottleMonitor.BottleTypeInfo.Type, barcodeInfo.Code, expDate, barcodeInfo.IsExpired,
                                                   bottleMonitor.OverrideSensorFailure, bottleMonitor.VolumeLeft);
                            LogLineOfHeader(logMsg);
                        }
                    }
                }

                // A run that arrives without samples gets them from the database by run name. They
                // are stored on the run object, so later code that uses the same object sees them;
                // if the lookup fails, the sample lines are skipped.
                if (run.SampleList == null)
                {
                    run.SampleList = m_DBProvider.GetSamplesByFilter(FilterType.RunName, run.Name);
                    if (run.SampleList == null)
                    {
                        LogRunError(m_DBProvider.Error, method);
                        return;
                    }
                }

                foreach (SampleTrackingMgr.Sample sample in run.SampleList)
                {
                    logMsg = String.Format("Sample={0} Lane={1} CodeSet={2} ScanMode={3} FOV={4}", sample.Name, sample.LaneID, sample.CodeSetInfo.Name, sample.ScanInfo.Name, sample.FovCount);
                    LogLineOfHeader(logMsg);
                }
            }
            catch (Exception ex)
            {
                LogRunException(ex, method);
                return;
            }
            finally 
            {
                logMsg = "******************** END RUN REPORT ********************";
                LogLineOfHeader(logMsg);
                logMsg = "";
                LogLineOfHeader(logMsg);
            }
        }

        /// <summary>
        /// Writes version pairs, site, serial number, machine name, software and schema versions,
        /// the run name and a results link between START and END markers. As in LogRunReport, the
        /// finally block always closes the block, and a null sysInfo logs an error and writes only
        /// the markers.
        /// </summary>
        private void LogHeaderReport(SampleTrackingMgr.SystemInformation sysInfo, Dictionary<string, string> versionInfo, string runName)
        {
            // for the legacy nCounter software
            //
            string method = "LogHeaderReport";
            string logMsg = "";
            string inStr = "";

            logMsg = "******************** START HEADER REPORT ********************";
            LogLineOfHeader(logMsg);

            try
            {
                if (sysInfo == null)
                {
                    LogRunError("Invalid system information object", method);
                    return;
                }

                if (versionInfo != null)
                {
                    foreach (string key in versionInfo.Keys)
                    {
                        logMsg = String.Format("{0}={1}", key, versionInfo[key]);
                        LogLineOfHeader(logMsg);
                    }
                }

                logMsg = String.Format("Site Name={0}", sysInfo.Name);
                LogLineOfHeader(logMsg);

                // inStr only receives the query's error text and is not used further.
                logMsg = String.Format("Serial #={0}", SystemConfiguration.QueryInstrumentSerialNumber(ref inStr));
                LogLineOfHeader(logMsg);

                logMsg = String.Format("Computer Name={0}", Environment.MachineName);
                LogLineOfHeader(logMsg);

                logMsg = String.Format("SW Version={0}", sysInfo.SoftwareVersion);
                LogLineOfHeader(logMsg);

                logMsg = String.Format("Database Version={0}", sysInfo.SchemaVersion);
                LogLineOfHeader(logMsg);

                logMsg = String.Format("Run Name={0}", runName);
                LogLineOfHeader(logMsg);

                // The configured pattern is a format string in which {0} is replaced by the
                // machine name and {1} by the run name. A malformed pattern throws
                // FormatException, which ends up in the run log through the catch.
                string pattern = WC.WorkflowController.SysConfigInfo.WorkflowServiceInfo.WebLinkRunResults;
                logMsg = string.Format(pattern, Environment.MachineName, runName);
                LogLineOfHeader(logMsg);
            }
            catch (Exception ex)
            {
                LogRunException(ex, method);
                return;
            }
            finally
            {
                logMsg = "******************** END HEADER REPORT ********************";
                LogLineOfHeader(logMsg);
                logMsg = "";
                LogLineOfHeader(logMsg);
            }
        }

        /// <summary>
        /// Records the run in a run history file under the configured log folder. Failures go only
        /// to the run log and are never thrown, so RecordRunLogFile goes on to the backup and
        /// archive steps either way.
        /// </summary>
        public void AppendToRunHistory(SampleTrackingMgr.Run wcfRun)
        {
            //
            // Expected to contain the old data from the nruns.mdb widget database
            //
            string method = "AppendToRunHistory";
            try
            {
                LogRunMessage("Appending information to the Run History file.", method);
                RunHistoryFile runHistFile = new RunHistoryFile(m_SysConfigInfo.FolderInfo.LogFolder);
                if (!runHistFile.Record(wcfRun)) {
                    LogRunError(runHistFile.Error, method);
                    return;
                }
            }
            catch (Exception ex)
            {
                LogRunException(ex, method);
            }
        }

        // INITIALIZE Functions ----------------
        //

        private bool InitializeRunState(SampleTrackingMgr.Run wcfRun)
        {
            // Checks that the run has a card, card barcode, post-hyb protocol and script. It then
            // sets m_theRun, registers the cartridge with the controller unless scanning is
            // simulated, and works out the time budget for the tracker. Every failure sets m_Error
            // and is written once to the run log by the finally block, using the logType chosen on
            // that path.
            string method = "InitializeRunState";
            string logMsg = "";
            MessageType logType = MessageType.Status;
            bool bRes = false;

            try
            {
                // invalid inputs
                //
                if (wcfRun == null)
                {
                    m_Error = "Invalid run object.";
                    logType = MessageType.Error;
                    return bRes = false;
                }

                if (wcfRun.CardInfo == null)
                {
                    m_Error = "Invalid card object.";
                    logType = MessageType.Error;
                    return bRes = false;
                }

                if (string.IsNullOrEmpty(wcfRun.CardInfo.Barcode))
                {
                    m_Error = "Invalid card barcode.";
                    logType = MessageType.Error;
                    return bRes = false;
                }

                if (wcfRun.PostHybInfo == null)
                {
                    m_Error = "Invalid post-hyb protocol object.";
                    logType = MessageType.Error;
                    return bRes = false;
                }

                if (wcfRun.PostHybInfo.ProtocolScript == null)
                {
                    m_Error = "Invalid post-hyb protocol script object.";
                    logType = MessageType.Error;
                    return bRes = false;
                }

                // m_theRun is replaced before the hardware steps, so scan handlers see this run's
                // name even if a later step fails.
                m_theRun = new Run(wcfRun.Name);

                // Stays 0 in scan simulation, because no cartridge is built there.
                int scanTimeEstimate = 0;
                // card scan
                //
                if (!m_SysConfigInfo.SimulateInfo.SimulateScan)
                {
                    // initialize run state
                    //
                    NanoCartridge cartridge = m_theController.BuildNanoCartridge(wcfRun);
                    if (cartridge == null) {
                        m_Error = m_theController.Error;
                        logType = MessageType.Error;
                        return bRes = false;
                    }

                    // process the nanocartridge, this will include the WorkflowParameters
                    // (Sample Thermistor Reading, Shutdown, FailTest) - all unknown at this point
                    if (!m_theController.AddCard(cartridge)) {
                        m_Error = m_theController.Error;
                        logType = MessageType.Error;
                        return bRes = false;
                    }

                    // The cartridge's own estimate becomes the scan share of the total time.
                    scanTimeEstimate = cartridge.ScanTimeEstimate;
                }

                // Decide the process time using the input status
                //
                ProcessType processType = ProcessType.None;
                int totalTime = 0;
                int protocolTime = 0;

                // System-reset time is the longest single script, not the sum of all of them.
                // Scripts estimated at 300 and 500 give 500, because only one reset script runs
                // after a stage.
                int systemResetTime = 0;
                if (m_SysConfigInfo.WorkflowServiceInfo.SystemResetProcessInfo.Include)
                {
                    foreach (SystemResetScript srScript in m_SysConfigInfo.WorkflowServiceInfo.SystemResetProcessInfo.ScriptList)
                    {
                        int time = m_DBProvider.GetScriptProcessTime(srScript.Name, (Services.SampleTrackingMgr.ScriptType)SampleTrackingMgr.ScriptType.PostRun);
                        if (time > systemResetTime)
                        {
                            systemResetTime = time;
                        }
                    }
                }

                // The run's database status picks the process. A run ready for post-hyb is charged
                // protocol, scan and reset time; any other run is treated as scan-only.
                if (Helpers.ReadyForPostHyb((Services.SampleTrackingMgr.StatusClassType)wcfRun.Status))
                {
                    processType = ProcessType.PostHyb;
                    
                    protocolTime = wcfRun.PostHybInfo.TotalTime;
                    if (m_SysConfigInfo.SimulateInfo.SimulateScan)
                    {
                        totalTime = (protocolTime + systemResetTime);
                    }
                    else
                    {
                        // For example, protocol time 3600, scan estimate 1800 and reset 600 give a
                        // total of 6000; the scan-only branch with the same numbers gives 2400.
                        totalTime = (protocolTime + scanTimeEstimate + systemResetTime);
                    }
                }
                else
                {
                    processType = ProcessType.Scan;
                    protocolTime = 0;
                    totalTime = (scanTimeEstimate + systemResetTime);
                }

                logMsg = String.Format("TotalTime={0}, PostHybTime={1}, ScanTime={2}, SystemResetTime={3}", 
                                        totalTime, protocolTime, scanTimeEstimate, systemResetTime);
                LogRunMessage(logMsg, method);

                // The tracker keeps each share separately so that later updates, such as
                // UpdateForRunAborted, can change one part of the estimate.
                m_RunStatus.InitializeTimer(wcfRun.Name, processType, protocolTime, scanTimeEstimate, systemResetTime, totalTime);

                return bRes = true;
            }
            catch(Exception ex) {
                m_Error = ex.ToString();
                logType = MessageType.Exception;
                return bRes = false;
            }
            finally {
                if(!bRes) {
                    LogRunMessage(logType, m_Error, method);
                }
            }
        }

        /// <summary>
        /// Returns false when no task has been started or the last one has finished.
        /// Task.IsCompleted is also true for faulted and cancelled tasks, so a task that ended
        /// badly does not block the next request.
        /// </summary>
        private bool IsTaskActive()
        {
            if (m_theTask == null)
            {
                return false;
            }

            if (m_theTask.IsCompleted)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Builds the two trackers. The post-hyb tracker takes its interval from configuration,
        /// forwards one event at a time and peeks, so the latest event stays readable. The service
        /// tracker takes both interval and event count from configuration and dequeues. The
        /// starting values of 1 are overwritten from configuration before use, except the post-hyb
        /// forward count, which stays 1.
        /// </summary>
        private bool InitializeProcessingStatus()
        {
            string logMsg;
            string method = "InitializeProcessingStatus";
            MessageType logType = MessageType.Status;

            int postHybStatusInterval = 1;
            int postHybForwardEventCount = 1;

            postHybStatusInterval = m_SysConfigInfo.WorkflowServiceInfo.PostHybProcessInfo.StatusInterval;           
            // Peek mode leaves the current event in the queue, which is what PeekEvent callers
            // across post-hyb, scan and reset rely on.
            m_RunStatus = new RunProcessingStatus(postHybStatusInterval, postHybForwardEventCount, RunProcessingStatus.EventReturnMethod.Peek);
            m_RunStatus.protocolProcessingProgress = new ProtocolProcessingProgress(OnPostHybProgress);

            logMsg = String.Format("Workflow POST-HYB process status initialized with interval={0}ms.", postHybStatusInterval);
            logType = MessageType.Status;
            WorkflowMgr.LogMessage(logType, logMsg, method);

            int serviceStatusInterval = 1;
            int serviceForwardEventCount = 1;

            serviceStatusInterval = m_SysConfigInfo.WorkflowServiceInfo.ServiceToolProcessInfo.StatusInterval;
            serviceForwardEventCount = m_SysConfigInfo.WorkflowServiceInfo.ServiceToolProcessInfo.ForwardEventCount;

            // Dequeue mode removes events as they are handed over, so each service progress event
            // reaches OnServiceProtocolProgress only once.
            m_ServiceProtocolStatus = new RunProcessingStatus(serviceStatusInterval, serviceForwardEventCount, RunProcessingStatus.EventReturnMethod.Dequeue);
            m_ServiceProtocolStatus.protocolProcessingProgress = new ProtocolProcessingProgress(OnServiceProtocolProgress);

            logMsg = String.Format("Workflow SERVICE-TOOL process status initialized with interval={0}ms, eventCount={1}.", serviceStatusInterval, serviceForwardEventCount);
            logType = MessageType.Status;
            WorkflowMgr.LogMessage(logType, logMsg, method);

            return true;
        }

        /// <summary>
        /// Creates the database provider with the service logger and initializes it; on failure its
        /// error becomes m_Error. An already-built provider is kept and reported as success, though
        /// m_Error still receives the "already initialized" text.
        /// </summary>
        private bool InitializeDatabaseProvider()
        {
            string logMsg;
            string method = "InitializeDatabaseProvider";
            MessageType logType = MessageType.Status;

            // provider already initialized
            // 
            if (m_DBProvider != null)
            {
                m_Error = "Database provider already initialized.";
                WorkflowMgr.LogMessage(logType, m_Error, method);
                return true;
            }

            // The provider shares the service logger until a run redirects logging elsewhere.
            m_DBProvider = new DatabaseProvider();
            m_DBProvider.Logger = WorkflowMgr.Logger;

            if (!m_DBProvider.Initialize())
            {
                m_Error = m_DBProvider.Error;
                logType = MessageType.Error;
                WorkflowMgr.LogMessage(logType, m_Error, method);
                return false;
            }

            logMsg = string.Format("Database provider initialized for host {0}.", m_DBProvider.HostName);
            logType = MessageType.Status;
            WorkflowMgr.LogMessage(logType, logMsg, method);

            return true;
        }

        /// <summary>
        /// Attaches the startup handlers. InitializeWorkflowController calls this before the
        /// controller's Initialize so that startup events are already observed.
        /// </summary>
        private bool InitializeStartupEventListeners()
        {
            WorkflowMgr.LogMessage(MessageType.Status, "Enter");

            m_theController.StartupProgressChanged += new ProgressChangedEventHandler(OnStartupProgressChanged);
            m_theController.StartupCompleted += new AsyncCompletedEventHandler(OnStartupCompleted);

            return true;
        }

        /// <summary>
        /// Attaches the fluidics, scan, lane and cartridge handlers. InitializeWorkflowController
        /// calls this only after the controller's Initialize.
        /// </summary>
        private bool InitializeEventListeners()
        {
            WorkflowMgr.LogMessage(MessageType.Status, "Enter");

            m_theController.FluidicsProgressChanged += new ProgressChangedEventHandler(OnFluidicsProgressChanged);
            m_theController.FluidicsCompleted += new AsyncCompletedEventHandler(OnFluidicsCompleted);

            m_theController.ScanProgressChanged += new TalviTo.DigitalAnalyzer.SC2.ScanProgressChangedEventHandler(OnScanProgressChanged);
            m_theController.ScanCompleted += new AsyncCompletedEventHandler(OnScanCompleted);

            m_theController.LaneProcessed += new TalviTo.nCounter.Pipeline.NanoLaneProcessedEventHandler(OnLaneProcessed);
            m_theController.CartridgeProcessed += new TalviTo.nCounter.Pipeline.NanoCartridgeProcessedEventHandler(OnCartridgeProcessed);

            return true;
        }

        private bool InitializeServiceToolEventListeners()
        {
            m_theServiceToolController.FluidicsProgressChanged += new ProgressChangedEventHandler(OnServiceFluidicsProgressChanged);
            m_theServiceToolController.FluidicsCompleted += new AsyncCompletedEventHandler(OnServiceFluidicsCompleted);

            return true;
        }

        private bool InitializeSystemResetEventListeners()
        {
            m_theSystemResetController.FluidicsProgressChanged += new ProgressChangedEventHandler(OnSystemResetProgressChanged);
            m_theSystemResetController.FluidicsCompleted += new AsyncCompletedEventHandler(OnSystemResetCompleted);

            return true;
        }

        /// <summary>
        /// Creates the backup manager and attaches its progress and completion handlers before
        /// checking Initialized, so the handlers stay attached even when it fails. A failure stops
        /// Initialize with the manager's error in m_Error.
        /// </summary>
        private bool InitializeBackupService()
        {
            string logMsg;
            string method = "InitializeBackupService";
            MessageType logType = MessageType.Status;

            // backup manager already initialized
            // 
            if (m_BackupServiceMgr != null)
            {
                m_Error = "Backup service already initialized.";
                WorkflowMgr.LogMessage(logType, m_Error, method);
                return true;
            }

            // The instance is kept even when it reports as not initialized, so a later Initialize
            // call takes the "already initialized" branch.
            m_BackupServiceMgr = new BackupMgr();
            m_BackupServiceMgr.BackupProgress += Backup_Received;
            m_BackupServiceMgr.BackupComplete += Backup_Complete;

            if(!m_BackupServiceMgr.Initialized) {
                m_Error = m_BackupServiceMgr.GetError();
                logType = MessageType.Error;
                WorkflowMgr.LogMessage(logType, m_Error, method);
                return false;
            }

            logMsg = String.Format("Backup service initialized.");
            logType = MessageType.Status;
            WorkflowMgr.LogMessage(logType, logMsg, method);

            return true;
        }

        /// <summary>
        /// Creates the workflow controller, attaches the startup handlers, initializes it and then
        /// attaches the remaining handlers. Unless the configuration leaves hardware startup to the
        /// GUI, it also calls Startup. Any false from Startup fails this step, including Startup's
        /// "already initialized" case.
        /// </summary>
        private bool InitializeWorkflowController()
        {
            string logMsg;
            string method = "InitializeWorkflowController";
            MessageType logType = MessageType.Status;

            // controller already initialized
            // 
            if (m_theController != null)
            {
                logMsg = "Workflow controller already initialized.";
                WorkflowMgr.LogMessage(logType, logMsg, method);
                return true;
            }

            try
            {
                logMsg = string.Format("Workflow controller initializing....");
                WorkflowMgr.LogMessage(logType, logMsg, method);

                // The new controller logs to the service log; DoWorkRun later points its RunLogger
                // at the run log for the length of a run.
                m_theController = new WC.WorkflowController();
                m_theController.FileLogger = WorkflowMgr.Logger;

                InitializeStartupEventListeners();
                if (!m_theController.Initialize())
                {
                    m_Error = m_theController.Error;
                    logType = MessageType.Error;
                    WorkflowMgr.LogMessage(logType, m_Error, method);
                    return false;
                }

                // Moved initializeevent listeners from 
                // BEFORE m_theController.Initialize() to AFTER m_theController.Initialize()
                // Purpose of the move : The ScanController instance being referenced by Parent.Parent.Schanner
                // when AddEventHandlers() method is called(called by InitializeEventListeners()) has 
                // m_context as null , namely the callback handlers are not added.
                // The ScanController Startup is called eventually causing the m_context 
                // to be initialzied leading to the ScanController being of type :DriverAsyncContext.
                // It should also be noted that the m_theController.Initialize() only acts upon the first call
                // and is not expected to be called from the code path again.
                // The above contributed to the startup issue.
                InitializeEventListeners();

                logMsg = string.Format("Workflow controller initialized.");
                logType = MessageType.Status;
                WorkflowMgr.LogMessage(logType, logMsg, method);

                // When InitiateInGUI is true, hardware startup is left to a client's later call to
                // Startup.
                if (!m_SysConfigInfo.WorkflowServiceInfo.StartupProcessInfo.InitiateInGUI)
                {
                    logMsg = string.Format("Initializing HW from the service.");
                    logType = MessageType.Status;
                    WorkflowMgr.LogMessage(logType, logMsg, method);

                    // Startup only begins the asynchronous startup. Success here means it began,
                    // and the outcome is reported later by OnStartupCompleted.
                    if (!Startup())
                    {
                        logType = MessageType.Error;
                        WorkflowMgr.LogMessage(logType, m_Error, method);
                        return false;
                    }
                }
                else
                {
                    logMsg = string.Format("Initializing HW from the GUI.");
                    logType = MessageType.Status;
                    WorkflowMgr.LogMessage(logType, logMsg, method);
                }

                return true;
            }
            catch (Exception ex)
            {
                LogException(ex, method);
                return false;
            }
        }

        /// <summary>
        /// Creates the service-tool controller on top of the workflow controller's
        /// SystemController, so it must run after InitializeWorkflowController. Its fluidics events
        /// are wired to the service handlers only after it initialized successfully.
        /// </summary>
        private bool InitializeServiceController()
        {
            string logMsg;
            string method = "InitializeServiceController";
            MessageType logType = MessageType.Status;

            // controller already initialized
            // 
            if (m_theServiceToolController != null)
            {
                logMsg = "Service controller already initialized.";
                WorkflowMgr.LogMessage(logType, logMsg, method);
                return true;
            }

            try {
                m_theServiceToolController = new FC.MFCController();
                m_theServiceToolController.Logger = WorkflowMgr.Logger;

                // A null m_theController here throws, and the catch reports it through m_Error.
                if (!m_theServiceToolController.Initialize(m_theController.SystemController)) {
                    m_Error = m_theServiceToolController.Error;
                    logType = MessageType.Error;
                    WorkflowMgr.LogMessage(logType, m_Error, method);
                    return false;
                }

                InitializeServiceToolEventListeners();
                
                logMsg = string.Format("Service Tool controller initialized.");
                logType = MessageType.Status;
                WorkflowMgr.LogMessage(logType, logMsg, method);
                
                return true;
            }
            catch(Exception ex) {
                LogException(ex, method);
                return false;
            }
        }

        /// <summary>
        /// Same steps as InitializeServiceController, but for the system-reset controller. Its
        /// fluidics events go to the system-reset handlers.
        /// </summary>
        private bool InitializeSystemResetController()
        {
            string logMsg;
            string method = "InitializeServiceController";
            MessageType logType = MessageType.Status;

            // controller already initialized
            // 
            if (m_theSystemResetController != null)
            {
                logMsg = "Service controller already initialized.";
                WorkflowMgr.LogMessage(logType, logMsg, method);
                return true;
            }

            try
            {
                m_theSystemResetController = new FC.MFCController();
                m_theSystemResetController.Logger = WorkflowMgr.Logger;

                if (!m_theSystemResetController.Initialize(m_theController.SystemController))
                {
                    m_Error = m_theSystemResetController.Error;
                    logType = MessageType.Error;
                    WorkflowMgr.LogMessage(logType, m_Error, method);
                    return false;
                }

                InitializeSystemResetEventListeners();

                logMsg = string.Format("System Reset controller initialized.");
                logType = MessageType.Status;
                WorkflowMgr.LogMessage(logType, logMsg, method);

                return true;
            }
            catch (Exception ex)
            {
                LogException(ex, method);
                return false;
            }
        }
        // When an instrument start up results in an error, there are no process
        // to verify the status of all the runs, thus resulting in a stale status
        // When the start completed event happens, we shall verify what was the
        // status of all the reuns in the run table and then verify what runs have a 
        // faulty status - We are interested in :
        // 201 : PostHyb InProgress-An PostHyb process was ongoing.
        // 301 : "Scan InProgress"
        // 600 : ServiceToolProcess InProgress
        // After finding the run such that they have a status as above -
        // Set the Run Status as below:
        // 203 : Error in PostHyb
        // 303 : Error in Scan
        // 602 : ServiceToolProcess Error
        // Once the Run status, has been set to the above Error.
        // Find out the Runs for which the run status is Error and
        // also log file is available at the machine
        // If the above conditions are TRUE, update the DB with a run archive - esentially the run log.
        private bool CorrectInconsistentRunStatus()
        {
            // Called from OnStartupCompleted. It gathers runs left in PostHybProcessing,
            // ScanProcessing or ServicePending, sets each to its matching error status, fixes the
            // status of its samples, and archives an orphan post-hyb log into the database when
            // exactly one is found. It returns false if any run update or archive failed. An
            // exception also returns the current value, so a failure here never stops startup.
            string method = "ServiceControl.CorrectInconsistentRunStatus";
            string code = DBErrorCodes.ErrorRunUpdate;
            string message = String.Empty;
            bool runArchiveSaved = true;
            SampleTrackingMgr.Run[] runs = null;
            List<SampleTrackingMgr.Run> inconsistentRuns = null;
            SampleTrackingMgr.Run updatedRun = null;
            SampleTrackingMgr.StatusClassType newRunStatus;
            try
            {
                WorkflowMgr.LogMessage(MessageType.Info, "Checking for runs with an inconsistent status.", method);
                // A null result from any of the three status queries is skipped, so one failed
                // query does not prevent correcting the others.
                inconsistentRuns = new List<SampleTrackingMgr.Run>();
                //PostHyb InProgress-An PostHyb process was ongoing.
                runs = DBProvider.GetRunsByStatus((Services.SampleTrackingMgr.StatusClassType)SampleTrackingMgr.StatusClassType.PostHybProcessing);
                if (runs != null)
                {
                    inconsistentRuns.AddRange(runs);
                }

                //"Scan InProgress"
                runs = DBProvider.GetRunsByStatus((Services.SampleTrackingMgr.StatusClassType)SampleTrackingMgr.StatusClassType.ScanProcessing);
                if (runs != null)
                {
                    inconsistentRuns.AddRange(runs);
                }

                //ServiceToolProcess InProgress
                runs = DBProvider.GetRunsByStatus((Services.SampleTrackingMgr.StatusClassType)SampleTrackingMgr.StatusClassType.ServicePending);
                if (runs != null)
                {
                    inconsistentRuns.AddRange(runs);
                }

                // Logged at Info level so that startup logs always show how many runs needed
                // correcting, including zero.
                WorkflowMgr.LogMessage(MessageType.Info, String.Format("Inconsistent runs found:{0}", inconsistentRuns.Count), method);
                // Each run's current status picks the new status and the archive type; runs with
                // any other status are skipped.
                foreach (SampleTrackingMgr.Run run in inconsistentRuns)
                {
                    TalviTo.Gen3.Core.RunArchive.RunArchiveType archiveType;
                    if (run.Status == SampleTrackingMgr.StatusClassType.PostHybProcessing)
                    {
                        newRunStatus = SampleTrackingMgr.StatusClassType.PostHybError;
                        archiveType = TalviTo.Gen3.Core.RunArchive.RunArchiveType.PostHyb;
                    }
                    else if (run.Status == SampleTrackingMgr.StatusClassType.ScanProcessing)
                    {
                        newRunStatus = SampleTrackingMgr.StatusClassType.ScanError;
                        archiveType = TalviTo.Gen3.Core.RunArchive.RunArchiveType.PostHyb;
                    }
                    else if (run.Status == SampleTrackingMgr.StatusClassType.SystemResetProcessing)
                    {
                        newRunStatus = SampleTrackingMgr.StatusClassType.PostHybComplete;
                        archiveType = TalviTo.Gen3.Core.RunArchive.RunArchiveType.PostHyb;
                    }
                    else if (run.Status == SampleTrackingMgr.StatusClassType.ServicePending)
                    {
                        newRunStatus = SampleTrackingMgr.StatusClassType.ServiceError;
                        archiveType = TalviTo.Gen3.Core.RunArchive.RunArchiveType.Service;
                    }
                    else
                    {
                        continue;
                    }
                    // Set the Run Status as below:
                    // PostHyb_InProgress(201) -> set run to PostHyb_Error(203)
                    // Scan_InProgress (301) -> set run to Scan_Error (303)
                    // ServiceToolProcess (600) -> set run to ServiceError (602)
                    updatedRun = DBProvider.RunUpdate(run, (Services.SampleTrackingMgr.StatusClassType)newRunStatus);
                    // A null from RunUpdate means the database refused the change; that run is
                    // skipped (see the else branch), and no samples or archive are handled for it.
                    if (updatedRun != null)
                    {
                        WorkflowMgr.LogMessage(MessageType.Info,
                                               String.Format("Updated run:{0} from status:{1} to:{2}", run.Name, run.Status, updatedRun.Status),
                                               method);


                        //While the Run Status has been updated, also need to update the sample table - status of the samples as well
                        SampleTrackingMgr.Sample[] samples = DBProvider.GetSamplesByFilter(FilterType.RunName, updatedRun.Name);
                        // Samples still processing take the run's new error status, and samples
                        // that had finished post-hyb become ScanAbort. Samples in any other status
                        // are left as they are.
                        if (samples != null)
                        {
                            foreach (SampleTrackingMgr.Sample sample in samples)
                            {
                                if (sample.CurrentStatus == SampleTrackingMgr.StatusClassType.PostHybProcessing || sample.CurrentStatus == SampleTrackingMgr.StatusClassType.ScanProcessing)
                                {
                                    DBProvider.SampleUpdate(sample, (Services.SampleTrackingMgr.StatusClassType)newRunStatus);
                                    WorkflowMgr.LogMessage(MessageType.Info,
                                                                String.Format("Updated status of Sample:{0} to {1}", sample.Name, newRunStatus.ToString()),
                                                                method);

                                }
                                else if (sample.CurrentStatus == SampleTrackingMgr.StatusClassType.PostHybComplete)
                                {
                                    DBProvider.SampleUpdate(sample, (Services.SampleTrackingMgr.StatusClassType)SampleTrackingMgr.StatusClassType.ScanAbort);
                                    WorkflowMgr.LogMessage(MessageType.Info,
                                                                String.Format("Updated status of Sample:{0} to {1}", sample.Name, SampleTrackingMgr.StatusClassType.ScanAbort.ToString()),
                                                                method);

                                }
                            }
                        }

                        // Once the Run status, has been set to the above Error.
                        // Find out the Runs for which the run status is Error and
                        // also log file is available at the machine
                        // If the above conditions are TRUE, update the DB with a run archive -
                        // essentially the run log copy from the nCounterSW/<foldername> to 
                        // the location held in the database

                        //Log filename:CseControlSetA_2020-10-30_1
                        string logFolderPath = Path.Combine(WC.WorkflowController.SysConfigInfo.FolderInfo.LogFolder,
                                                        DownloadLogFolderType.PostHyb.ToString());
                        // The pattern is the run name, an underscore, four characters, a dash,
                        // anything, a dash, anything, an underscore, anything, then ".csv". It is
                        // searched only in the top level of the PostHyb log folder.
                        string logFileName = String.Format("{0}_????-*-*_*.csv", run.Name);
                        string[] files = Directory.GetFiles(logFolderPath, logFileName, System.IO.SearchOption.TopDirectoryOnly);
                        // Exactly one match is required. With no match or several matches no
                        // archive is built, and only the no-match outcome is logged as "No Run log
                        // found".
                        if (files != null && files.Length == 1)
                        {
                            WorkflowMgr.LogMessage(MessageType.Info, String.Format("Run log found for: {0}", run.Name), method);
                            FileInfo fileInfo = new FileInfo(files[0]);
                            //The Archive name is the same as the one created and stored in 
                            RunArchive runArchive = new RunArchive(archiveType,
                                                                   updatedRun.Name,
                                                                   updatedRun.ID,
                                                                   files[0]);
                            if (runArchive != null && runArchive.IsValid)
                            {
                                using (MemoryStream archiveStream = runArchive.ToZipStream())
                                {
                                    if (archiveStream != null)
                                    {
                                        if (DBProvider.RecordRunArchiveFile(updatedRun, runArchive.ArchiveName, archiveStream))
                                        {
                                            WorkflowMgr.LogMessage(MessageType.Info, String.Format("Run archive saved successfully:{0}", runArchive.ArchiveName), method);
                                            // The local log is deleted only after the database
                                            // stored the archive, so a failed store leaves it for
                                            // the next startup.
                                            runArchive.DeleteRunLogs();
                                        }
                                        else
                                        {
                                            WorkflowMgr.LogMessage(MessageType.Error, String.Format("Run archive error:{0}", DBProvider.Error), method);
                                            runArchiveSaved = false;
                                        }
                                    }
                                }
                            }
                            else
                            {
                                WorkflowMgr.LogMessage(MessageType.Error, String.Format("Failed to create Run Archive for: {0}", run.Name), method);
                                runArchiveSaved = false;
                            }
                        }
                        else
                        {
                            WorkflowMgr.LogMessage(MessageType.Info, String.Format("No Run log found for: {0}", run.Name), method);
                        }
                    }
                    else
                    {
                        // Logged as Info, although the run stays unchanged and the method will
                        // return false. The loop then goes on to the next run.
                        WorkflowMgr.LogMessage(MessageType.Info, String.Format("Failed to update status for run:{0}, Error:{1}", run.Name, DBProvider.Error), method);
                        message = DBProvider.Error;
                        runArchiveSaved = false;
                        continue;
                    }
                }

                return runArchiveSaved;
            }
            catch (Exception ex)
            {
                message = "Failed to check/correct inconsistent run status: " + ex.Message;
                //Do not return False, if the process failed for correcting the value in the Run Table, as this - prevents the startup to complete-
                //This would mean that the instrument cannot start at all.
                return runArchiveSaved;
            }
        }

        // PROGRESS Handlers -------------------
        //
        private void OnServiceProtocolProgress(EventDataType[] ledt)
        {
            // The service tracker's delegate. It receives a batch of dequeued events, writes each
            // one into the run log, and sends the whole array to the client in one callback. Any
            // exception goes to the run log rather than back to the tracker.
            string method = "OnServiceProtocolProgress";
            try
            {
                if (ledt == null)
                {
                    return;
                }

                string logMsg;
                foreach (EventDataType eData in ledt)
                {
                    logMsg = string.Format("Highlight={0}, Message={1}", eData.Highlight, eData.EventMessage);
                    LogRunMessage(logMsg, method);
                }
                m_Callback.ServiceProtocolProgressUpdate(ledt);
            }
            catch(Exception ex) {
                LogRunException(ex, method);
            }
        }

        private void OnPostHybProgress(EventDataType[] ledt)
        {
            string method = "OnPostHybProgress";
            try {
                // Only the first event of the array is used; with the post-hyb tracker forwarding
                // one event at a time, that is the only one.
                if (ledt != null && ledt.Length > 0)
                {
                    EventDataType eData = ledt[0];
                    // While the tracker is paused, timer updates are not sent, so the client keeps
                    // showing the paused state.
                    if (!m_RunStatus.Paused)
                    {
                        ForwardEvent(eData, false);
                    }
                }
            }
            catch (Exception ex)
            {
                LogRunException(ex, method);
                return;
            }
        }

        /// <summary>
        /// Routes one event to the client callback that matches its CurrentProcess. isComplete
        /// picks the completion callback over the progress callback. Completion events of run
        /// stages are also written to the run log, and those of startup and drawer moves to the
        /// service log. Nothing is sent when there is no callback channel or no event.
        /// </summary>
        private void ForwardEvent(EventDataType edt, bool isComplete) 
        {
            string method = "ForwardEvent";
            if (m_Callback == null)
            {
                return;
            }

            if (edt == null)
            {
                return;
            }

            switch (edt.CurrentProcess)
            {
                // Startup completion is logged to the service log because no run log exists at
                // startup.
                case ProcessType.Startup:
                    if (isComplete)
                    {
                        m_Callback.StartupComplete(edt);
                        WorkflowMgr.LogMessage(MessageType.Status, edt.LogMessage(), method);
                    }
                    else
                    {
                        m_Callback.StartupProgressUpdate(edt);
                    }
                    break;

                case ProcessType.PostHyb:
                    if (isComplete)
                    {
                        m_Callback.PostHybComplete(edt);
                        LogRunMessage(edt.LogMessage(), method);
                    }
                    else
                    {
                        m_Callback.PostHybProgressUpdate(edt);
                    }
                    break;

                case ProcessType.Scan:
                    if (isComplete)
                    {
                        m_Callback.ScanComplete(edt);
                        LogRunMessage(edt.LogMessage(), method);
                    }
                    else
                    {
                        m_Callback.ScanProgressUpdate(edt);
                    }
                    break;

                // Drawer moves report only their completion. The "please wait" progress events
                // built by DoOpenDrawer and DoCloseDrawer are dropped here.
                case ProcessType.OpenDrawer:
                    if (isComplete)
                    {
                        m_Callback.OpenDrawerComplete(edt);
                        WorkflowMgr.LogMessage(MessageType.Status, edt.LogMessage(), method);
                    }
                    break;

                case ProcessType.CloseDrawer:
                    if (isComplete)
                    {
                        m_Callback.CloseDrawerComplete(edt);
                        WorkflowMgr.LogMessage(MessageType.Status, edt.LogMessage(), method);
                    }
                    break;

                case ProcessType.CloseDrawerReadBarcode:
                    if (isComplete)
                    {
                        m_Callback.CloseDrawerComplete(edt);
                        WorkflowMgr.LogMessage(MessageType.Status, edt.LogMessage(), method);
                    }
                    break;

                // Analyze maps lane progress to LaneProcessed and the cartridge's completion to
                // CartridgeProcessed.
                case ProcessType.Analyze:
                    if (isComplete)
                    {
                        m_Callback.CartridgeProcessed(edt);
                        LogRunMessage(edt.LogMessage(), method);
                    }
                    else
                    {
                        m_Callback.LaneProcessed(edt);
                    }
                    break;

                // Service progress is wrapped in a single-element array because the client
                // callback takes a batch, the same shape OnServiceProtocolProgress sends.
                case ProcessType.ServiceProtocol:
                    if (isComplete)
                    {
                        m_Callback.ServiceProtocolComplete(edt);
                        LogRunMessage(edt.LogMessage(), method);
                    }
                    else
                    {
                        List<EventDataType> listEDT = new List<EventDataType>();
                        listEDT.Add(edt);
                        m_Callback.ServiceProtocolProgressUpdate(listEDT.ToArray<EventDataType>());
                    }
                    break;

                // System-reset events reuse the service protocol callbacks, so the client sees
                // reset scripts as service protocols.
                case ProcessType.SystemResetScript:
                    if (isComplete)
                    {
                        m_Callback.ServiceProtocolComplete(edt);
                        LogRunMessage(edt.LogMessage(), method);
                    }
                    else
                    {
                        List<EventDataType> listEDT = new List<EventDataType>();
                        listEDT.Add(edt);
                        m_Callback.ServiceProtocolProgressUpdate(listEDT.ToArray<EventDataType>());
                    }
                    break;

                // Barcode reads are never forwarded; ReadBarcode returns its result to the caller
                // directly.
                case ProcessType.ReadBarcode:
                    // do not forward this event to the GUI
                    // instead return the result directly from ReadBarcode method call
                    break;
            }
        }

        // CLIENT Interface Functions ---------
        //
        private void StartSystemReset(SampleTrackingMgr.Run wcfRun, CardInfo ci, SystemResetScript.ProcessType processType)
        {
            // Starts the reset script configured for processType on the system-reset controller.
            // It looks the script group up by name, downloads its files into m_RunStatus's folder,
            // starts it, marks the run SystemResetProcessing, and sends a progress event with an
            // updated estimate. On success the run continues in OnSystemResetCompleted. On an
            // error or exception the finally block sends a failed completion, deletes the script
            // files and records the run log, which ends the run.
            string method = "StartSystemReset";
            MessageType logType = MessageType.Status;
            ResultType resultType = ResultType.None;
            ProcessType currentProcess = ProcessType.SystemResetScript;
            string message = "Starting system reset protocol.";

            EventDataType edt = null;
            string wfpFilePath = "";
            try
            {
                // m_theRun keeps the name, ID and card info that OnSystemResetCompleted uses after
                // the script finishes, and it reads m_theRun.StatusType back as the status to
                // write to the database.
                m_theRun = new Run(wcfRun.Name, (Services.SampleTrackingMgr.StatusClassType)wcfRun.Status, wcfRun.ID, ci);

                //-----------------------------------------------
                // validate
                //
                List<SystemResetScript> scriptList = m_SysConfigInfo.WorkflowServiceInfo.SystemResetProcessInfo.ScriptList;
                // A missing script for this process type stops the reset with the helper's error
                // as the message.
                SystemResetScript srScript = Helpers.GetSystemResetScriptByType(scriptList, processType, ref m_Error);
                if (srScript == null)
                {
                    message = m_Error;
                    logType = MessageType.Error;
                    resultType = ResultType.Error;
                    return;
                }

                // get the script
                SampleTrackingMgr.ScriptGroup[] scriptGroupList = m_DBProvider.GetScriptGroupsByScriptType((Services.SampleTrackingMgr.ScriptType)SampleTrackingMgr.ScriptType.PostRun);
                // Script groups are looked up among PostRun scripts; a null list means the
                // database call failed.
                if (scriptGroupList == null)
                {
                    message = m_DBProvider.Error;
                    logType = MessageType.Error;
                    resultType = ResultType.Error;
                    return;
                }

                // find the script group by name
                SampleTrackingMgr.ScriptGroup scriptGroup = null;
                try
                {
                    // Single throws when no group or more than one group has the script's name.
                    // Both cases become an error, so script group names must be unique within
                    // PostRun scripts.
                    scriptGroup = scriptGroupList.ToList().Single(s => s.Name == srScript.Name);
                }
                catch(Exception ex)
                {
                    message = ex.ToString();
                    logType = MessageType.Error;
                    resultType = ResultType.Error;
                    return;
                }

                // Files go into the post-hyb tracker's script folder. CleanupPostFluidicsScript
                // and CleanupScriptGroupFiles later use that same folder and script ID.
                wfpFilePath = SerializeScriptGroupFiles(scriptGroup, m_RunStatus);
                if (string.IsNullOrEmpty(wfpFilePath))
                {
                    message = m_Error;
                    logType = MessageType.Error;
                    resultType = ResultType.Error;
                    return;
                }

                // it will override sample thermistor reading, equipment health :
                // so no longer necessary to transfer this information back to the database after a system reset
                LogRunMessage("No script parameters", method);

                // The controller writes into the run log for the length of the script.
                m_theSystemResetController.Logger = m_RunLogger;

                message = String.Format("Starting {0} system reset workflow '{1}'", processType, Path.GetFileName(wfpFilePath));
                LogRunMessage(message, method);
                // start the system reset
                //
                logType = m_theSystemResetController.FluidicsAsync(wcfRun.Name, wfpFilePath, null);
                // Any non-Success start result is turned into a ResultType. Only Error and
                // Exception trigger the cleanup in the finally block.
                if (logType != MessageType.Success)
                {
                    message = m_theSystemResetController.Error;
                    resultType = Helpers.MapMessageTypeToResultType(logType);
                    return;
                }

                // update run status to system-reset : 701 = SystemReset_InProgress
                SampleTrackingMgr.StatusClassType newStatus = SampleTrackingMgr.StatusClassType.SystemResetProcessing;
                // The status changes only after the script has started, so a failed start leaves
                // the run's database status as it was.
                m_DBProvider.RunUpdate(wcfRun, (Services.SampleTrackingMgr.StatusClassType)newStatus);

                message = string.Format("Updating {0} status from {1} to {2}", m_theRun.Name, m_theRun.StatusType, newStatus);
                LogRunMessage(message, method);

                // The event currently held by the tracker is reused, so the client sees the run's
                // running time figures carried into the reset stage.
                EventDataType processEDT = m_RunStatus.PeekEvent();
                // current-process = system-reset(700)
                processEDT.RunName = wcfRun.Name;
                processEDT.EventMessage = message;
                processEDT.EventResult = resultType;
                processEDT.CurrentProcess = currentProcess;
                //Note on appending time for System Reset to existing processing time:
                //When the script type stipulated is “SystemReset", The estimated time to completion (ETC) remains the same.
                //This ETC is sum of the estimated time for:
                // Fluidics (System resets) + scan Time
                //Time taken for PostHyb when user aborts the workflow dirctly translates into the size of Scan Time to be appended to PostHyb when system reset starts in CanncellationTokenSource-p

                //Wtih the introduction of ABORT, the PostHyb duration will be included in the Fluidics Script
                //Note, the assumption that the post hyb time is only a fraction of the overall ETC is still valid
                //For the humble user, the ETC must be within acceptable limits - as it will be dynamically computed and show the “CURRENT ESTIMATED TIME TO COMPLETION”
                //How much time the script give those numbers was hard coded in the earlier case, as the PostHyb WFP used to run always on postHyb Abort and user had the knowledge
                //that this would occur. However with the Plate washing introduced the behaviour has been made configurable in the system configuration file

                if (m_CancellationTokenSource.IsCancellationRequested)
                {
                    // The token is cancelled by an abort or by HandleFluidicsCompletedEvent before
                    // a post-hyb reset. In that case the reset script's own estimate is passed to
                    // UpdateForRunAborted, so the client's completion estimate reflects the reset
                    // rather than the remaining protocol.
                    int estimatedSystemResetTime = DBProvider.GetScriptProcessTime(srScript.Name, (Services.SampleTrackingMgr.ScriptType)SampleTrackingMgr.ScriptType.PostRun);
                    message = string.Format("User or Auto aborted - updating estimated time to completion. SystemResetScript={0} TotalTime={1}sec", srScript.Name, estimatedSystemResetTime);
                    LogRunMessage(MessageType.Info, message, method);
                    processEDT.ProcssingTime.UpdateForRunAborted(estimatedSystemResetTime);
                }
                
                // Instead of just forwarding this edt to GUI directly do the following:
                // Call ForwardEvent() first, ForwardEvent() detects which process type is currently being logged. And calls appropriate callbacks
                ForwardEvent(processEDT, false);

                edt = m_RunStatus.PeekEvent();
                LogRunMessage(MessageType.Info, edt.LogMessage(), method);

                // The protocol timer starts only after the progress event has been sent, and the
                // reset start time is then recorded on the tracker.
                m_RunStatus.StartTimerProtocol();
                m_RunStatus.SetResetStartTime();
            }
            catch (Exception ex)
            {
                m_Error = ex.ToString();
                message = m_Error;
                logType = MessageType.Exception;
                resultType = ResultType.Error;
                return;
            }
            finally
            {
                // Runs only for Error or Exception results. A successful start leaves all clean-up
                // to OnSystemResetCompleted.
                if (resultType == ResultType.Error || resultType == ResultType.Exception)
                {
                    LogRunMessage(logType, message, method);
                    // Needs m_RunLogger to still exist, because its file path goes into the event
                    // before RecordRunLogFile closes the log.
                    edt = Helpers.SetCallbackData(wcfRun.Name, message, resultType, currentProcess);
                    edt.RunLogFilePath = m_RunLogger.FilePath;
                    ForwardEvent(edt, true);
                    
                    CleanupScriptGroupFiles(m_RunStatus);

                    // The card ID goes on the run record so that the archive and the e-mail
                    // identify the cartridge.
                    wcfRun.CartridgeID = ci.ID;
                    RecordRunLogFile(wcfRun);
                }
            }

        }

        /// <summary>
        /// Checks and casts the progress data but neither logs nor forwards it. During a reset the
        /// client sees only the start event and the completion event.
        /// </summary>
        private void OnSystemResetProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            if (e == null)
            {
                return;
            }

            if (e.UserState == null)
            {
                return;
            }

            FC.FluidicsState fsData = (FC.FluidicsState)e.UserState;

            string method = "OnSystemResetProgressChanged";

            // NOTE: system reset progress changed is unhandled
            //
            string logMsg = string.Format("System reset progress changed.");
        }

        /// <summary>
        /// Completes a system reset. It stops the timer and builds the completion event from the
        /// last tracked event and the script's result, marking any error or exception as
        /// Error_Hardware. It then releases bottles and script files, waits a second, writes
        /// m_theRun's status back to the database and updates the mobile service. The finally block
        /// waits again, sends the completion, records the run log and applies any critical-hardware
        /// state.
        /// </summary>
        private void OnSystemResetCompleted(object sender, AsyncCompletedEventArgs e)
        {
            if (e == null)
            {
                return;
            }

            if (e.UserState == null)
            {
                return;
            }

            FC.FluidicsState fsData = (FC.FluidicsState)e.UserState;

            string method = "OnSystemResetCompleted";
            string logMsg = "";

            string runName = fsData.Run;
            MessageType logType = fsData.Type;
            ProcessType currentProcess = ProcessType.SystemResetScript;
            SampleTrackingMgr.Run wcfRun = null;
            EventDataType edt = null;

            try
            {
                // The timer stops first so that the copied timing figures are final.
                m_RunStatus.StopTimerRunProtocol();

                // When the tracker holds no event, an empty one is used so that the completion can
                // still be built.
                EventDataType processEDT = m_RunStatus.PeekEvent();
                if (processEDT == null)
                {
                    processEDT = new EventDataType();
                }

                edt = new EventDataType(processEDT);
                edt.RunName = m_theRun.Name;
                edt.RunLogFilePath = m_RunLogger.FilePath;
                edt.EventMessage = fsData.Message;
                edt.CurrentProcess = currentProcess;
                edt.EventResult = Helpers.MapMessageTypeToResultType(fsData.Type);
                edt.UserAction = Helpers.MapUserActionType(fsData.FailTest);
                // Any error or exception is treated as a hardware fault, whatever the fail-test
                // mapping gave, so SetCriticalHardware in the finally block will block the next
                // startup.
                if (edt.EventResult == ResultType.Error || edt.EventResult == ResultType.Exception)
                {
                    edt.UserAction = UserActionType.Error_Hardware;
                }
                LogRunMessage(logType, edt.LogMessage(), method);

                // clean up
                CleanupPostFluidicsScript(m_RunStatus, edt);

                // The run is read fresh from the database so that RunUpdate works on its current
                // status.
                wcfRun = m_DBProvider.GetRunByFilter(FilterType.RunName, m_theRun.Name);
                if (wcfRun == null)
                {
                    LogRunError(m_DBProvider.Error, method);
                    return;
                }

                // On rare availability, the SystemReset script takes extremly short amount of time 
                // around a second or so. This would result in the exception thrown by the
                // nCounter DB Provider library since the PostHyb_To_Scan StatusClassType transition
                // is not successful - this 
                // The below sleep of 1 second fixes this issue
                Thread.Sleep(1000);

                // update run status to Scan_Pending : 302
                logMsg = string.Format("Updating {0} status from {1} to {2}", m_theRun.Name, wcfRun.Status, m_theRun.StatusType);
                LogRunMessage(logMsg, method);

                // A failed restore is logged, and the stale run object is kept for the log record.
                SampleTrackingMgr.Run updatedRun = m_DBProvider.RunUpdate(wcfRun, m_theRun.StatusType);
                if (updatedRun == null)
                {
                    LogRunError(m_DBProvider.Error, method);
                }
                else
                {
                    wcfRun = updatedRun;
                }

                //Although the Ending event for Systen Reset is from the Fluidics Script Event,
                //The Status of the RUN to be sent is "Presumed as Error". Normally if the status were Success, a status override is possible
                //by the backend server. So its okay to push the Status Update even if it is error.
                m_instrumentMobileService.SendStatusUpdate();
            }
            catch (Exception ex)
            {
                LogException(ex, method);
            }
            finally
            {
                // Everything in the finally block runs even when the try block returned early or
                // threw, so the client always gets a completion and the run log is always
                // archived. The inner catch makes sure a failure here cannot escape the event
                // handler.
                try
                {
                    //possibly that this wait is not needed, as the Run Completion is set to true once the process state
                    //recieves a completion state from the MFC controller
                    Thread.Sleep(1000);

                    // edt can be null when the try block failed before it was built; ForwardEvent
                    // then sends nothing.
                    ForwardEvent(edt, true);

                    logMsg = string.Format("Sending {0} results for Run={1}, CartridgeID={2}.", SampleTrackingMgr.FileType.RCC, m_theRun.Name, m_theRun.CardInfo.ID);
                    LogRunMessage(logMsg, method);

                    // When the database lookup failed, a minimal run with only name and ID is
                    // built so that the log can still be archived.
                    if (wcfRun == null)
                    {
                        wcfRun = new SampleTrackingMgr.Run(m_theRun.Name);
                        wcfRun.ID = m_theRun.ID;
                    }
                    wcfRun.CartridgeID = m_theRun.CardInfo.ID;
                    RecordRunLogFile(wcfRun);

                    //The System Reset scripts do have scripts that have reads
                    //One of examples being the fluidics_10 where the SST sensor in share is probled
                    //Which would result in the Error being returned. This is similar to the PostHyb Error
                    //where sample remains Infeasible. The Critical hardware state is now set based on the
                    //UserAction Property of the Event Data Type.

                    //Critical hardware status should have no bearing on the overall run state of the system
                    //as the sample is irrecoverable anyway. Hardware Critical error is only intended to block 
                    //other events for the next run.

                    //Possibly - This should also address the exceptions thrown from the system hanging on to the TIP
                    //without losing any of the run data as the result - i.e., its preserved until another run is complete
                    SetCriticalHardware(edt.UserAction);
                }
                catch (Exception ex)
                {
                    WorkflowMgr.LogMessage(MessageType.Exception, ex.ToString(), method);
                }
            }

        }

        private void OnServiceFluidicsProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            if (e == null)
            {
                return;
            }

            if (e.UserState == null)
            {
                return;
            }

            FC.FluidicsState fsData = (FC.FluidicsState)e.UserState;

            string method = "OnServiceFluidicsProgressChanged";
            ProcessType process = ProcessType.ServiceProtocol;

            try
            {
                if (fsData.FailTest != null)
                {
                    LogRunMessage(fsData.FailTest.ToString(), method);
                }

                EventDataType edt = Helpers.SetCallbackData(fsData, process);
                // Each progress report is queued on the service tracker, which hands it to
                // OnServiceProtocolProgress on its own schedule instead of forwarding it here.
                m_ServiceProtocolStatus.QueueEvent(edt);

                // A Pause from the script stops the service timer so that the remaining-time
                // figure does not count down while the protocol waits.
                if (edt.EventResult == ResultType.Pause)
                {
                    LogRunMessage(MessageType.Event, "Pause event received. Script time stopped.", method);
                    m_ServiceProtocolStatus.PauseTimerProtocol();
                }
            } catch (Exception ex)
            {
                LogRunException(ex, method);
            }
        }

        /// <summary>
        /// Completes a service protocol. The status is ServiceComplete unless the event carries an
        /// exception or a failed test, in which case it is ServiceError. For example, no error but
        /// FailTest.TestFailed gives ServiceError. It then updates the service run, stops the
        /// timer, releases bottles and files, sends the completion, closes the run log and stores
        /// it as a Service archive. No run history, backup, upload or e-mail happens on this path.
        /// </summary>
        private void OnServiceFluidicsCompleted(object sender, AsyncCompletedEventArgs e) 
        {
            if (e == null)
            {
                return;
            }

            if (e.UserState == null)
            {
                return;
            }

            FC.FluidicsState fsData = (FC.FluidicsState)e.UserState;

            string method = "OnServiceFluidicsCompleted";
            string logMsg = "";

            string runName = fsData.Run;
            MessageType logType = fsData.Type;

            ProcessType process = ProcessType.ServiceProtocol;
            EventDataType edt = Helpers.SetCallbackData(fsData, process);
            // The log path is read before the try block and before UninitializeRunLogger nulls the
            // logger, because the archive step below needs it.
            edt.RunLogFilePath = m_RunLogger.FilePath;

            try
            {
                SampleTrackingMgr.StatusClassType status = SampleTrackingMgr.StatusClassType.ServiceComplete;
                if (e.Error != null)
                {
                    status = SampleTrackingMgr.StatusClassType.ServiceError;
                }

                if (fsData.FailTest != null)
                {
                    if (fsData.FailTest.TestFailed)
                    {
                        status = SampleTrackingMgr.StatusClassType.ServiceError;
                    }

                    logMsg = fsData.FailTest.ToString();
                    LogRunMessage(logType, logMsg, method);
                }

                // The service run is identified by name only; ServiceRunUpdate finds the record
                // from that.
                SampleTrackingMgr.Run wcfRun = new SampleTrackingMgr.Run(m_theRun.Name);

                if (!m_DBProvider.ServiceRunUpdate(wcfRun, (Services.SampleTrackingMgr.StatusClassType)status))
                {
                    LogRunError(m_DBProvider.Error, method);
                }

                m_ServiceProtocolStatus.StopTimerProtocol();

                logMsg = String.Format("{0}-{1}: {2}", edt.RunName, edt.CurrentProcess, edt.EventMessage);
                LogRunMessage(logType, logMsg, method);
                
                // Bottle usage and script files are handled by the service tracker's script ID and
                // folder, not the post-hyb tracker's.
                CleanupPostFluidicsScript(m_ServiceProtocolStatus, edt);

                ForwardEvent(edt, true);

                // The logger is closed before the archive is built, so its closing line is part of
                // the stored file.
                UninitializeRunLogger(edt.RunName);

                // create run archive to save within the database
                SampleTrackingMgr.Run archiveRun = new SampleTrackingMgr.Run(m_theRun.Name);
                archiveRun.ID = m_theRun.ID;
                // Uses the ID kept on m_theRun by StartServiceWorkflow, since the minimal run
                // object above has none.
                RunArchive runArchive = new RunArchive(RunArchive.RunArchiveType.Service, archiveRun.Name, archiveRun.ID, edt.RunLogFilePath);
                if (runArchive.IsValid)
                {
                    using (MemoryStream archiveStream = runArchive.ToZipStream())
                    {
                        // A null stream and a refused store share one branch, so in the
                        // null-stream case m_Error takes the provider's error text.
                        if (archiveStream != null && m_DBProvider.RecordRunArchiveFile(archiveRun, runArchive.ArchiveName, archiveStream))
                        {
                            runArchive.DeleteRunLogs();
                            logMsg = string.Format("Recorded service run log files '{0}'.", edt.RunLogFilePath);
                            WorkflowMgr.LogMessage(MessageType.Status, logMsg, method);
                        }
                        else
                        {
                            m_Error = m_DBProvider.Error;
                            WorkflowMgr.LogMessage(MessageType.Error, m_Error, method);
                        }
                    }
                }
                else
                {
                    m_Error = runArchive.Error;
                    WorkflowMgr.LogMessage(MessageType.Error, m_Error, method);
                }
            }
            catch (Exception ex)
            {
                m_Error = ex.ToString();
                logMsg = m_Error;
                logType = MessageType.Exception;
                return;
            }
        }

        /// <summary>
        /// Post-hyb progress from the fluidics controller. Fail-test details go to the run log, and
        /// the tracker's current event receives the message, process, result and user action. Only
        /// a Pause result is forwarded at once, after stopping the protocol timer; other updates
        /// are left in the tracked event.
        /// </summary>
        private void OnFluidicsProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            if (e == null)
            {
                return;
            }

            if (e.UserState == null)
            {
                return;
            }

            FC.FluidicsState fsData = (FC.FluidicsState)e.UserState;
            
            string method = "OnFluidicsProgressChanged";
            string logMsg = string.Format("Fluidics progress changed.");

            try
            {
                if (fsData.FailTest != null)
				{
					logMsg = fsData.FailTest.ToString();
					LogRunMessage(logMsg, method);
				}

                // The event returned by PeekEvent is edited directly rather than copied.
                EventDataType edt = m_RunStatus.PeekEvent();
                edt.EventMessage = fsData.Message;
                edt.CurrentProcess = ProcessType.PostHyb;
                edt.EventResult = Helpers.MapMessageTypeToResultType(fsData.Type);
                edt.UserAction = Helpers.MapUserActionType(fsData.FailTest);

                if (edt.EventResult == ResultType.Pause)
                {
                    LogRunMessage(MessageType.Event, "Pause event received. Protocol time stopped.", method);
                    m_RunStatus.PauseTimerProtocol();
                    ForwardEvent(edt, false);
                }
            }
            catch (Exception ex)
            {
                LogRunException(ex, method);
            }
        }

        // WORKFLOW Functions ---
        //
        private void CleanupPostFluidicsScript(RunProcessingStatus runProcStatus, EventDataType fsEDT) 
        {
			// Shared end step for post-hyb, system-reset and service scripts. It logs the script
			// group's volumes, reduces bottle levels according to the script result, and deletes
			// the downloaded script folder. runProcStatus must carry the ScriptID and ScriptFolder
			// set by SerializeScriptGroupFiles.
			string method = "CleanupPostFluidicsScript";
            string logMsg;

            // DEBUG - log the script group volumes
            //
            SampleTrackingMgr.ScriptGroup scriptGroup = m_DBProvider.GetScriptGroupByID(runProcStatus.ScriptID);
            SampleTrackingMgr.ScriptGroup mutableScriptGroup;
            // A copy of the script group is taken and only used to log its volumes; nothing is
            // written back.
            if (scriptGroup != null)
            {   // copy and use setter/getter functions to adjust values
                mutableScriptGroup = new SampleTrackingMgr.ScriptGroup(scriptGroup);
                logMsg = mutableScriptGroup.GetVolumes();
                LogRunMessage(logMsg, method);
            }

            // The script result decides whether the per-script amounts or the observed usage are
            // deducted.
            bool bResult = DecreaseBottleMonitors(runProcStatus.ScriptID, fsEDT.EventResult);
            if (!bResult)
            {
                LogRunError(m_DBProvider.Error, method);
            }

            logMsg = string.Format("DECREASED bottle usage for run {0}", fsEDT.RunName);
            LogRunMessage(logMsg, method);

            // clean up protocol script files
            CleanupScriptGroupFiles(runProcStatus);
        }

        /// <summary>
        /// Decides where a post-hyb run goes once its fluidics finish. A failed test gives
        /// PostHybError, or PostHybPending when the test marks the run READY; an exception gives
        /// PostHybError, a cancel gives PostHybAbort, and otherwise PostHybComplete. The status is
        /// recorded, the completion is sent and files are released. A complete run then scans, or
        /// stops in scan simulation. Any other end status stops when the system is not ready or the
        /// drawer is open, and otherwise goes on to a PostHyb system reset.
        /// </summary>
        private void HandleFluidicsCompletedEvent(AsyncCompletedEventArgs e)
        {
            string method = "HandleFluidicsCompletedEvent";
            string logMsg = "";
            bool bResult = true;
            SampleTrackingMgr.StatusClassType endStatus = SampleTrackingMgr.StatusClassType.None;

            // Invalid arguments are reported to the run log only; no completion event is sent.
            if (e == null)
            {
                LogRunError("Invalid event argument object.", method);
                return;
            }

            if (e.UserState == null)
            {
                LogRunError("Invalid user state object.", method);
                return;
            }
            FC.FluidicsState fsData = (FC.FluidicsState)e.UserState;
            MessageType logType = fsData.Type;

            SampleTrackingMgr.Run wcfRun = null;
            CardInfo newCardInfo = null;
            try
            {
                // start post-fluidics handling
                //
                if (fsData.FailTest != null)
				{
					logMsg = fsData.FailTest.ToString();
					LogRunMessage(logType, logMsg, method);
				}
                
                // The run is loaded by the name carried in the fluidics state, not from m_theRun.
                wcfRun = m_DBProvider.GetRunByFilter(FilterType.RunName, fsData.Run);
                if (wcfRun == null)
                {
                    LogRunError(m_DBProvider.Error, method);
                    return;
                }

                if (wcfRun.CardInfo == null)
                {
                    logMsg = String.Format("Invalid card barcode object for run {0}.", wcfRun.Name);
                    LogRunError(logMsg, method);
                    return;
                }

                // Only the barcode and run name are copied; StartSystemReset uses this object as
                // the card info for the reset.
                newCardInfo = new CardInfo();
                newCardInfo.Barcode = wcfRun.CardInfo.Barcode;
                newCardInfo.Run = wcfRun.Name;

                // assign user credentials to database objects before forwarding the event
                //
                if (!AssignClientUser(wcfRun, m_theController.CurrentUsername))
                {
                    LogRunError(m_Error, method);
                    return;
                }

                // A failed test is checked before the exception and cancel cases, so it wins when
                // several apply.
                if ((fsData.FailTest != null) && (fsData.FailTest.TestFailed))
                {   // No CSV file has been generated there will be errors, if this has to 
                    // go for scanning. Set this to Post Hyb error.
                    endStatus = SampleTrackingMgr.StatusClassType.PostHybError;
                    logMsg = string.Format("Run {0} completed with FAILTEST: {1}",
                                            wcfRun.Name,
                                            fsData.FailTest.ToString());
                    // The fail test's RunStatus can soften the outcome to PostHybPending. Every
                    // status other than PostHybComplete still takes the system-reset branch below.
                    if (fsData.FailTest.RunStatus == FailTestExtension.RUN_STATUS.READY)
                    {
                        endStatus = SampleTrackingMgr.StatusClassType.PostHybPending;
                    }
                    else if (fsData.FailTest.RunStatus == FailTestExtension.RUN_STATUS.ERROR)
                    {
                        endStatus = SampleTrackingMgr.StatusClassType.PostHybError;
                    }
                }
                else if (e.Error != null)
                {
                    logMsg = string.Format("Run {0} exception={1}", wcfRun.Name, e.Error.ToString());
                    endStatus = SampleTrackingMgr.StatusClassType.PostHybError;
                }
                else if (e.Cancelled)
                {
                    logMsg = string.Format("Run {0} cancelled", wcfRun.Name);
                    endStatus = SampleTrackingMgr.StatusClassType.PostHybAbort;
                }
                else
                {
                    logMsg = string.Format("Run {0} success", wcfRun.Name);
                    endStatus = SampleTrackingMgr.StatusClassType.PostHybComplete;
                }
                LogRunMessage(logMsg, method);

                // A failed status write is logged, and the run still goes on to the next step.
                bResult = m_DBProvider.PostHybProcessing(wcfRun, (Services.SampleTrackingMgr.StatusClassType)endStatus);
                if (!bResult)
                {
                    LogRunError(m_DBProvider.Error, method);
                }

                // enum value must be in sync with sample table status
                logMsg = string.Format("Run {0} recorded with {1}.", wcfRun.Name, endStatus);
                LogRunMessage(logMsg, method);

                // refetch the updated run (Effectively now Apply sample status)
                wcfRun = m_DBProvider.GetRunByFilter(FilterType.RunName, wcfRun.Name);
                // The run is read again so that later steps see the statuses PostHybProcessing
                // just applied.
                if (wcfRun == null)
                {
                    LogRunError(m_DBProvider.Error, method);
                    return;
                }

                // forward the event
                //
                EventDataType eventEDT = Helpers.SetCallbackData(fsData, ProcessType.PostHyb);
                logMsg = string.Format("{0}", eventEDT.EventMessage);
                LogRunMessage(logType, logMsg, method);

                // copy timing details before cleaning up the timer and then continuing
                EventDataType processEDT = m_RunStatus.PeekEvent();
                // Timing is copied from the tracked event before cleanup, so the completion shows
                // the real protocol times.
                eventEDT.ProcssingTime = processEDT.ProcssingTime;
                eventEDT.RunLogFilePath = m_RunLogger.FilePath;

                // The completion is sent before cleanup and before any scan starts, so the client
                // sees the post-hyb end first.
                ForwardEvent(eventEDT, true);

                // clean up resources
                CleanupPostFluidicsScript(m_RunStatus, eventEDT);

                // Only PostHybComplete goes on to scanning; every other end status is handled in
                // the else branch.
                if (endStatus == SampleTrackingMgr.StatusClassType.PostHybComplete)
                {
                    // In scan simulation the run ends here, and its log is archived right away.
                    if (m_SysConfigInfo.SimulateInfo.SimulateScan)
                    {
                        logMsg = string.Format("STOP after PostHybComplete. System is in scan simulation mode.");
                        LogRunMessage(logMsg, method);

                        // archive the log file in order to collect all information
                        RecordRunLogFile(wcfRun);
                    }
                    else
                    {
                        logMsg = string.Format("CONTINUE to Scan after PostHybComplete.");
                        LogRunMessage(logMsg, method);

                        // start scan and run lane-processed callbacks ..
                        // wrap that in a try-block in order to capture the error message before recording the run log
                        if (!StartScan(wcfRun))
                        {
                            logMsg = string.Format("STOP after PostHybComplete. TRANSITION ERROR between PostHybComplete and ScanProcessing.");
                            LogRunError(logMsg, method);

                            // archive the log file in order to collect all information
                            RecordRunLogFile(wcfRun);
                        }
                    }
                }
                else
                {
                    // A run that stopped early only goes on to a reset when the instrument is
                    // ready and the drawer is reported as not open. Any other drawer state,
                    // including a failed query, counts as closed.
                    StateType drawerState = IsDrawerOpen();
                    // IsSystemReady is false after a drawer-close fault or a critical-hardware
                    // state, which rules out the fluidics moves of a reset.
                    if (!IsSystemReady || drawerState == StateType.Yes)
                    {
                        logMsg = string.Format("TERMINATE after PostHybAbort or PostHybError. Drawer is OPEN.");
                        if (!IsSystemReady)
                        {
                            logMsg = string.Format("TERMINATE after PostHybAbort or PostHybError. Drawer failed to Open or Close while paused.");
                        }

                        LogRunError(logMsg, method);

                        // archive the log file in order to collect all information
                        RecordRunLogFile(wcfRun);
                    }
                    else
                    {
                        logMsg = string.Format("CONTINUE to SystemReset after PostHybAbort or PostHybError.");
                        LogRunMessage(logType, logMsg, method);

                        // Cancelling first makes StartSystemReset replace the remaining estimate
                        // with the reset script's time.
                        m_CancellationTokenSource.Cancel();
                        // The card info built above is passed, so the reset and its completion
                        // refer to this run's cartridge.
                        StartSystemReset(wcfRun, newCardInfo, SystemResetScript.ProcessType.PostHyb);
                    }
                }
            }
            catch (Exception ex)
            {
                LogException(ex, method);
            }
        }

        private void OnFluidicsCompleted(object sender, AsyncCompletedEventArgs e)
        {
          
            if (e == null)
            {
                return;
            }

            if (e.UserState == null)
            {
                return;
            }

            FC.FluidicsState fsData = (FC.FluidicsState)e.UserState;

            string method = "OnFluidicsCompleted";

            
            try
            {

                // The protocol timer stops before the handling starts, so the time figures stop
                // advancing when fluidics end.
                m_RunStatus.StopTimerRunProtocol();
                
                HandleFluidicsCompletedEvent(e);
                // Sent after HandleFluidicsCompletedEvent, so the mobile service sees the status
                // after any scan or reset has already started.
                m_instrumentMobileService.SendStatusUpdate();
            }
            catch (Exception ex)
            {
                LogRunException(ex, method);
            }
            
        }

        /// <summary>
        /// Scan progress. SystemAction events are only logged: cartridge started, cartridge
        /// completed, and lane started. Any other event type updates the tracker with the device's
        /// remaining time and the percentage, and the returned event is forwarded as Scan progress.
        /// </summary>
        private void OnScanProgressChanged(object sender, DigitalAnalyzer.SC2.ScanProgressChangedEventArgs e)
        {
            if (e == null)
            {
                return;
            }

            // Events without status or action details are ignored.
            if (e.ScanStatusInfo == null)
            {
                return;
            }

            DigitalAnalyzer.SC2.NanoScanStatusInfo statusInfo = e.ScanStatusInfo;
            DigitalAnalyzer.SC2.NanoScanActionInfo actionInfo = statusInfo.ActionInfo;
            if (actionInfo == null)
            {
                return;
            }

            string method = "OnScanProgressChanged";
            string logMsg = string.Format("Scan progress changed.");

            ProcessType process = ProcessType.Scan;
            ResultType result = ResultType.Message;
            EventDataType edt = null;

            try
            {
                string run = m_theRun.Name;
                string cartridgeID = actionInfo.CartridgeID;
                int percentComplete = e.ProgressPercentage;
                // Math.Abs makes the remaining ticks positive, so a remaining time reported as -5
                // seconds is treated as 5 seconds.
                TimeSpan runTimeLeft = TimeSpan.FromTicks(Math.Abs(statusInfo.TimeLeftRun.GetTicks()));
                TimeSpan deviceTimeLeft = TimeSpan.FromTicks(Math.Abs(statusInfo.TimeLeftDevice.GetTicks()));

                // do not forward security ticket events
                //
                if (statusInfo.EventType == SCProcessingStatusType.SystemAction)
                {
                    // SystemAction events of other action types, and cartridge events with other
                    // levels or states, are ignored.
                    if (actionInfo.ActionType == TalviTo.DigitalAnalyzer.SC2.Constants.NanoScanActionType.Cartridge)
                    {
                        if ((actionInfo.EventLevel == TalviTo.DigitalAnalyzer.SC2.Constants.NanoScanEventLevel.Cartridge) &&
                            (actionInfo.EventState == TalviTo.DigitalAnalyzer.SC2.Constants.NanoScanEventState.Complete))
                        {
                            logMsg = string.Format("Run {0} for card {1} completed scan. PercentComplete={2}", run, cartridgeID, percentComplete);
                            LogRunMessage(logMsg, method);
                        }
                        else if ((actionInfo.EventLevel == TalviTo.DigitalAnalyzer.SC2.Constants.NanoScanEventLevel.Cartridge) &&
                                 (actionInfo.EventState == TalviTo.DigitalAnalyzer.SC2.Constants.NanoScanEventState.Started))
                        {
                            logMsg = string.Format("Run {0} for card {1} started scan. PercentComplete={2}", run, cartridgeID, percentComplete);
                            LogRunMessage(logMsg, method);
                        }
                        else if ((actionInfo.EventLevel == TalviTo.DigitalAnalyzer.SC2.Constants.NanoScanEventLevel.Lane) &&
                                 (actionInfo.EventState == TalviTo.DigitalAnalyzer.SC2.Constants.NanoScanEventState.Started))
                        {
                            logMsg = string.Format("Sample {0} for lane {1} started scan. PercentComplete={2}", actionInfo.SampleID, actionInfo.LanePosition, percentComplete);
                            LogRunMessage(logMsg, method);
                        }
                    }
                }
                else
                {
                    // update the event data ..
                    edt = m_RunStatus.Update(deviceTimeLeft.Ticks, percentComplete);
                    // A null from Update means no event is due; nothing is forwarded then.
                    if (edt != null)
                    {
                        edt.CurrentProcess = process;
                        edt.EventResult = result;
                        edt.EventMessage = logMsg;
                        edt.RunName = run;

                        ForwardEvent(edt, false);
                    }
                }
            }
            catch (Exception ex)
            {
                LogRunException(ex, method);
            }
        }

        /// <summary>
        /// Maps the scan outcome to a result: an exception becomes Exception, a cancel becomes
        /// Cancel, and otherwise Success. It sends a Scan completion built from the tracked event
        /// and updates the mobile service. The run log is not closed here.
        /// </summary>
        private void OnScanCompleted(object sender, AsyncCompletedEventArgs e)
        {
            string method = "OnScanCompleted";
            string logMsg = "";

            MessageType logType = MessageType.Status;

            ProcessType process = ProcessType.Scan;
            ResultType result = ResultType.Message;
            EventDataType edt = null;

            try
            {
                string runName = m_theRun.Name;

                // e is used without a null check, so a null argument goes straight to the catch.
                if (e.Error != null)
                {
                    logType = MessageType.Exception;
                    result = ResultType.Exception;

                    logMsg = e.Error.Message;
                }
                else if (e.Cancelled)
                {
                    logType = MessageType.Cancel;
                    result = ResultType.Cancel;

                    logMsg = string.Format("Scan process cancelled for run '{0}'.", runName);
                }
                else
                {
                    logType = MessageType.Status;
                    result = ResultType.Success;

                    logMsg = string.Format("Scan process completed for run '{0}'.", runName);
                }

                LogRunMessage(logType, logMsg, method);

                // forward the process event-data to the higher level
                //
                edt = m_RunStatus.PeekEvent();
                // A new event is built from the tracked one, so timing figures are kept while
                // process, result and message are replaced.
                EventDataType eventEDT = new EventDataType(edt, edt.RunName, process, result, logMsg);
                ForwardEvent(eventEDT, true);

                m_instrumentMobileService.SendStatusUpdate();
            }
            catch (Exception ex)
            {
                LogRunException(ex, method);
            }
        }

        /// <summary>
        /// Ignores the details in the event argument and sends the same waiting message, with an
        /// empty run name, each time.
        /// </summary>
        private void OnStartupProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            string method = "OnStartupProgressChanged";
            string logMsg = string.Format("Waiting for instrument to initialize.");

            string runName = "";
            MessageType logType = MessageType.Status;

            ProcessType process = ProcessType.Startup;
            ResultType result = ResultType.Message;
            EventDataType edt = null;

            try
            {
                WorkflowMgr.LogMessage(logType, logMsg, method);

                edt = Helpers.SetCallbackData(runName, logMsg, result, process);
                ForwardEvent(edt, false);
            }
            catch (Exception ex)
            {
                LogException(ex, method);
            }
        }

        /// <summary>
        /// Completes hardware startup. It resets m_OperationStatus to the error defaults, waits the
        /// configured time, logs version details, corrects stale runs, sets the result from
        /// e.Error, lets a startup simulation override it, and sends the Startup completion. The
        /// finally block sets OperationStatus, IsSystemReady and UserAction from the final result,
        /// so an exception leaves the system not ready.
        /// </summary>
        private void OnStartupCompleted(object sender, AsyncCompletedEventArgs e)
        {
            string method = "OnStartupCompleted";
            string logMsg;
            string runName = "";
            ResultType result = ResultType.Success;

            // The error defaults are set before anything else, so they stay in place if the try
            // block throws.
            m_OperationStatus.CurrentProcess = ProcessType.Startup;
            m_OperationStatus.EventResult = ResultType.Error;
            m_OperationStatus.UserAction = UserActionType.Error_HardwareInitialization;
            m_OperationStatus.EventMessage = string.Empty;

            try
            {
                // A missing StartupProcessInfo skips the wait.
                if (m_SysConfigInfo.WorkflowServiceInfo.StartupProcessInfo != null)
                {
                    logMsg = String.Format("Wait {0}ms before forwarding completion event.", m_SysConfigInfo.WorkflowServiceInfo.StartupProcessInfo.OnCompleteWaitTime);
                    WorkflowMgr.LogMessage(MessageType.Status, logMsg, method);
                    // Blocks this event thread for the configured milliseconds before the
                    // completion is forwarded.
                    Thread.Sleep(m_SysConfigInfo.WorkflowServiceInfo.StartupProcessInfo.OnCompleteWaitTime);
                }

                // DEBUG - check the current status ..
                Dictionary<string, string> versionInfo = GetSystemInformation();
                if (versionInfo != null)
                {
                    foreach (string key in versionInfo.Keys)
                    {
                        logMsg = string.Format("{0}={1}", key, versionInfo[key]);
                        WorkflowMgr.LogMessage(MessageType.Status, logMsg, method);
                    }
                }

                // Some legacy assumptions imply that runs in an inconsistent run 
                // state should be flagged as Error.
                // 
                // These include 201 (PostHyb), 301 (Scan), and 600.  
                // One condition for this to run was thie following:
                // A user has any experience with the nCounter Digital Analyzer 
                // log out of the Windows account while forgetting to stop 
                // primary scan functions 
                if (!CorrectInconsistentRunStatus())
                {
                    logMsg = "Check for inconsistent run state failed.";
                    WorkflowMgr.LogMessage(MessageType.Error, logMsg, method);
                }

                // A failure from CorrectInconsistentRunStatus is only logged; only e.Error decides
                // the startup result.
                if (e.Error == null)
                {
                    logMsg = "Instrument startup completed.";
                    result = ResultType.Success;
                }
                else
                {
                    m_Error = e.Error.Message;
                    result = ResultType.Error;

                    if (e.UserState != null)
                    {
                        // When present, UserState is cast to the scan result code so that the
                        // failure reason can be logged.
                        SCResultCode scReason = (SCResultCode)e.UserState;
                        logMsg = string.Format("Instrument startup failed. Reason={0}, Error={1}", scReason, m_Error);
                    }
                    else
                    {
                        logMsg = string.Format("Instrument startup failed. Error={0}", m_Error);
                    }
                }

                m_OperationStatus.EventMessage = logMsg;
                WorkflowMgr.LogMessage(MessageType.Status, m_OperationStatus.EventMessage, method);

                // Generic mock up function for Add-on setup : Success/ failure
                // This needs to go soon after the hardware scan - has to be tested for OLF with a failure to reproduce
                SystemSimulate systemSimulate = TalviTo.Gen3.CC.OEMControllerSimulate.GetSimulation(ref m_Error);
                // The simulation is read from configuration each time. When its startup simulation
                // is enabled, its Result flag replaces the hardware result. For example, an
                // enabled simulation with Result false reports Error after a successful hardware
                // startup.
                if ((systemSimulate != null) && (systemSimulate.StartupInfo != null))
                {
                    logMsg = string.Format("Startup simulation={0}", systemSimulate.StartupInfo.IsEnabled);
                    WorkflowMgr.LogMessage(MessageType.Status, logMsg, method);
                    if (systemSimulate.StartupInfo.IsEnabled)
                    {
                        result = systemSimulate.StartupInfo.Result ? ResultType.Success : ResultType.Error;
                    }
                }

                EventDataType edt = Helpers.SetCallbackData(runName, m_OperationStatus.EventMessage, result, m_OperationStatus.CurrentProcess);
                // Success clears the user action; any other result asks the user to deal with a
                // hardware-initialization error.
                edt.UserAction = (result == ResultType.Success) ? UserActionType.None : UserActionType.Error_HardwareInitialization;
                ForwardEvent(edt, true);
            }
            catch (Exception ex)
            {
                result = ResultType.Exception;
                LogException(ex, method);
            }
            finally
            {
                m_OperationStatus.EventResult = result;
                // The client's readiness flag follows only the final result, so a failed startup
                // blocks runs that check it.
                IsSystemReady = (m_OperationStatus.EventResult == ResultType.Success) ? true : false;
                m_OperationStatus.UserAction = (m_OperationStatus.EventResult == ResultType.Success) ? UserActionType.None : UserActionType.Error_HardwareInitialization;
            }
        }

        /// <summary>
        /// Only logs which run, cartridge, sample and lane were processed. Nothing is forwarded and
        /// no database change is made.
        /// </summary>
        private void OnLaneProcessed(object sender, TalviTo.nCounter.Pipeline.NanoLaneProcessedEventArgs e)
        {
            if (e == null)
            {
                return;
            }

            if (e.Tag == null)
            {
                return;
            }

            string method = "OnLaneProcessed";
            string logMsg = "";
            MessageType logType = MessageType.Status;

            try
            {
                // The card's barcode, ID and lane come from the event argument.
                CardInfo ci = new CardInfo(e);

                SampleTrackingMgr.Run wcfRun = m_DBProvider.GetRunByFilter(FilterType.CardBarcode, ci.Barcode);
                if (wcfRun == null)
                {
                    LogRunError(m_DBProvider.Error, method);
                    return;
                }

                // The sample is found by card barcode and lane, so each lane on a cartridge maps
                // to one sample.
                SampleTrackingMgr.Sample wcfSample = m_DBProvider.GetSample(ci.Barcode, ci.LaneID);
                if (wcfSample == null)
                {
                    LogRunError(m_DBProvider.Error, method);
                    return;
                }

                logMsg = string.Format("Lane processed for run={0}, cartridgeID={1}, sample={2}, lane={3}", wcfRun.Name, ci.ID, wcfSample.Name, ci.LaneID);
                LogRunMessage(logType, logMsg, method);
            }
            catch (Exception ex)
            {
                LogRunException(ex, method);
            }
        }

        /// <summary>
        /// Handles the end of cartridge processing. It finds the run by card barcode, sends an
        /// Analyze completion built from the tracked event, then starts the PostImaging system
        /// reset on this same thread.
        /// </summary>
        private void OnCartridgeProcessed(object sender, TalviTo.nCounter.Pipeline.NanoCartridgeProcessedEventArgs e)
        {
            if (e == null)
            {
                return;
            }

            if (e.Tag == null)
            {
                return;
            }

            object userData = e.Tag;
            string method = "OnCartridgeProcessed";
            string logMsg = "";
            MessageType logType = MessageType.Status;

            ResultType resultType = ResultType.Success;
            EventDataType edt = null;
            SampleTrackingMgr.Run wcfRun = null;

            try
            {
                // start system reset (assume scan already updated run status = 302)
                CardInfo ci = new CardInfo(e);

                // The run is found by card barcode rather than from m_theRun.
                wcfRun = m_DBProvider.GetRunByFilter(FilterType.CardBarcode, ci.Barcode);
                if (wcfRun == null)
                {
                    LogRunError(m_DBProvider.Error, method);
                    return;
                }

                logMsg = string.Format("Cartridge processed for run={0}, cartridgeID={1}", wcfRun.Name, ci.ID);
                LogRunMessage(logType, logMsg, method);

                edt = m_RunStatus.PeekEvent();
                EventDataType eventEDT = new EventDataType(edt, wcfRun.Name, ProcessType.Analyze, resultType, logMsg);
                ForwardEvent(eventEDT, true);

                // The reset's completion handler is what finally records the run log after
                // imaging.
                StartSystemReset(wcfRun, ci, SystemResetScript.ProcessType.PostImaging);
            }
            catch (Exception ex)
            {
                LogRunException(ex, method);
            }
        }

        /// <summary>
        /// Backup progress; only Error and Exception results are written, and only into the run
        /// log.
        /// </summary>
        private void Backup_Received(Object sender, BackupArgs args)
        {
            string method = "Backup_Received";
            string logMsg = "";

            if (args != null)
            {
                // The text after "run=" is the message the backup manager attached, not a run
                // name.
                if ((args.Result == Services.ResultType.Error) ||
                    (args.Result == Services.ResultType.Exception))
                {
                    logMsg = string.Format("Backup error for run={0}", args.Message);
                    LogRunMessage(logMsg, method);
                }
            }
        }

        /// <summary>
        /// Backup completion is written to the service log, since the run log may already be
        /// closed.
        /// </summary>
        private void Backup_Complete(Object sender, BackupArgs args)
        {
            string method = "";
            string logMsg = "";
            if (args != null)
            {
                logMsg = string.Format("End backup for run {0}.", args.Name);
                WorkflowMgr.LogMessage(MessageType.Status, logMsg);
            }
        }

        // INTERNAL Functions ------------------
        //
        private void StartProcess(Run run)
        {
            // Runs on the task started by StartRun. The Monitor lock on m_Locker, with the
            // lockTaken flag, keeps DoWorkRun from overlapping for two runs, and any exception is
            // caught and logged here instead of faulting the task.
            string method = "StartProcess";
            try
            {
                bool lockTaken = false;
                try
                {
                    System.Threading.Monitor.Enter(m_Locker, ref lockTaken);
                    DoWorkRun(run);
                }
                finally
                {
                    if (lockTaken)
                    {
                        System.Threading.Monitor.Exit(m_Locker);
                    }
                }
            }
            catch (Exception ex) 
            {
                LogException(ex, method);
            }
        }

        /// <summary>
        /// The run's first step on the background task. It points the controller and tracker
        /// loggers at the run log, loads the run, assigns the user, sets the card barcode, prepares
        /// the run state, and then starts post-hyb or a scan according to the run's status. When
        /// the result ends as Error, the finally block records the run log.
        /// </summary>
        private void DoWorkRun(Run run)
        {
            string method = "DoWorkRun";
            string logMsg = "";
            ResultType result = ResultType.Message;
            MessageType logType = MessageType.Status;
            EventDataType eData = null;
            SampleTrackingMgr.Run wcfRun = null;

            try
            {
                // Redirect the engine logger to the run log
                m_theController.RunLogger = m_RunLogger;
                // From here on, controller and tracker messages go into this run's log file.
                m_RunStatus.RunLogger = m_RunLogger;

                // Each failure before the run state is ready is sent as a PostHyb completion, so
                // the client sees the run end.
                wcfRun = m_DBProvider.GetRunByFilter(FilterType.RunName, run.Name);
                if (wcfRun == null)
                {
                    logMsg = m_DBProvider.Error;
                    result = ResultType.Error;
                    LogRunError(logMsg, method);
                    eData = Helpers.SetCallbackData(run.Name, logMsg, result, ProcessType.PostHyb);
                    ForwardEvent(eData, true);
                    return;
                }

                // Add the client user credentials
                if (!AssignClientUser(wcfRun, run.User))
                {
                    logMsg = m_Error;
                    result = ResultType.Error;
                    LogRunError(logMsg, method);
                    eData = Helpers.SetCallbackData(run.Name, logMsg, result, ProcessType.PostHyb);
                    ForwardEvent(eData, true);
                    return;
                }

                // assign the cartridge barcode with run name
                //
                if (wcfRun.CardInfo == null)
                {
                    wcfRun.CardInfo = new SampleTrackingMgr.Consumable();
                }

                // When no barcode was read, the run name stands in as the card barcode. For
                // example, run "R1" without a barcode gets barcode "R1".
                if (!string.IsNullOrEmpty(run.Barcode))
                {
                    wcfRun.CardInfo.Barcode = run.Barcode;
                }
                else
                {   // update run attribute cartridgeid with run name
                    // populate CARTRIDGEID with RUN_NAME if barcode was not read
                    wcfRun.CardInfo.Barcode = run.Name;
                }

                // InitializeRunState has already logged its failure; this only sends the
                // completion.
                if (!InitializeRunState(wcfRun))
                {
                    logMsg = m_Error;
                    result = ResultType.Error;
                    eData = Helpers.SetCallbackData(run.Name, logMsg, result, ProcessType.PostHyb);
                    ForwardEvent(eData, true);
                    return;
                }

                // Decide workflow based on input run status
                //
                if (Helpers.ReadyForPostHyb((Services.SampleTrackingMgr.StatusClassType)wcfRun.Status))
                {
                    // StartPostHyb sends its own failure completion; here the card is removed from
                    // the controller and the mapped result decides whether the run log is
                    // recorded.
                    logType = StartPostHyb(wcfRun);
                    if (logType != MessageType.Success)
                    {
                        result = Helpers.MapMessageTypeToResultType(logType);
                        // The cartridge added by InitializeRunState is removed so that it does not
                        // stay registered after a failed start.
                        m_theController.RemoveCard();
                        return;
                    }
                    m_instrumentMobileService.SendStatusUpdate(); 
                }
                else
                {
                    // Runs that are not ready for post-hyb are expected to be ready for scanning.
                    // StartScan checks this and reports the failure.
                    if (!StartScan(wcfRun))
                    {
                        result = ResultType.Error;
                        m_theController.RemoveCard();
                        LogRunError(m_Error, method);
                        return;
                    }
                }
            }
            finally 
            {
                // wcfRun is null when the first database lookup failed. RecordRunLogFile then logs
                // "Invalid run object" and returns false.
                if (result == ResultType.Error)
                {
                    RecordRunLogFile(wcfRun);
                }
            }
        }

        /// <summary>
        /// Rejects a missing consumable or one with an empty barcode. The message names the run and
        /// the consumable class.
        /// </summary>
        private bool ValidateConsumable(string run, SampleTrackingMgr.Consumable data, SampleTrackingMgr.ConsumableClassType cct)
        {
            if (data == null)
            {
                m_Error = string.Format("Run {0} has invalid {1} object.", run, cct);
                return false;
            }

            if (string.IsNullOrEmpty(data.Barcode))
            {
                m_Error = string.Format("Run {0} has invalid {1} barcode.", run, cct);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Fills the run's cleaning, elution and immobilization consumables from the database,
        /// without a date filter. It stops at the first one missing, so consumables already
        /// assigned stay on the run.
        /// </summary>
        private bool AssignReagentInfo(SampleTrackingMgr.Run wcfRun)
        {
            try
            {
                wcfRun.CleaningInfo = m_DBProvider.GetConsumable((Services.SampleTrackingMgr.ConsumableClassType)SampleTrackingMgr.ConsumableClassType.Cleaning, (Services.SampleTrackingMgr.DateFilterType)SampleTrackingMgr.DateFilterType.None);
                if (wcfRun.CleaningInfo == null)
                {
                    m_Error = m_DBProvider.Error;
                    return false;
                }

                wcfRun.ElutionInfo = m_DBProvider.GetConsumable((Services.SampleTrackingMgr.ConsumableClassType)SampleTrackingMgr.ConsumableClassType.Elution, (Services.SampleTrackingMgr.DateFilterType)SampleTrackingMgr.DateFilterType.None);
                if (wcfRun.ElutionInfo == null)
                {
                    m_Error = m_DBProvider.Error;
                    return false;
                }

                wcfRun.ImmobilizationInfo = m_DBProvider.GetConsumable((Services.SampleTrackingMgr.ConsumableClassType)SampleTrackingMgr.ConsumableClassType.Immobilization, (Services.SampleTrackingMgr.DateFilterType)SampleTrackingMgr.DateFilterType.None);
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
        /// Loads the user's account and assigns it to the run and to every sample, then records the
        /// user on the workflow controller. wcfRun.SampleList must not be null, because the loop
        /// reads it without a check.
        /// </summary>
        private bool AssignClientUser (SampleTrackingMgr.Run wcfRun, string user)
        {
            // A missing account fails the call with the provider's error in m_Error.
            Services.SampleTrackingMgr.UserAccount userAccount = m_DBProvider.GetUserAccount(user);
            if (userAccount == null)
            {
                m_Error = m_DBProvider.Error;
                return false;
            }

            // assign the run user account
            wcfRun.UserInfo = UserAccountContract.From(userAccount);

            // assign the sample user accounts
            // 
            foreach (SampleTrackingMgr.Sample sampleVar in wcfRun.SampleList)
            {
                sampleVar.UserInfo = UserAccountContract.From(userAccount);
            }

            // Later completion handlers pass this name back to AssignClientUser, so it decides who
            // is recorded on the run's later steps.
            m_theController.CurrentUsername = user;

            return true;
        }

        /// <summary>
        /// A successful script deducts the script group's stored reagent amounts. Any other result
        /// deducts the usage observed while the script ran, taken from ReagentUsageSet.Global, with
        /// Waste charged the total volume.
        /// </summary>
        private bool DecreaseBottleMonitors(int scriptID, ResultType scriptResult)
        {
            bool success = (scriptResult == ResultType.Success);
            if (success || (scriptResult == ResultType.Success))
            {
                // normal protocol completion
                return m_DBProvider.DecreaseBottleMonitors(scriptID);
            }
            else
            {   // we might not know the exact reagent volumes used for the operation
                // ReagentUsageSet.Global is cleared by SerializeScriptGroupFiles before each
                // script, so the observed figures cover only the latest script.
                ReagentUsageSet reagentSet = ReagentUsageSet.Global;

                Dictionary<SampleTrackingMgr.BottleClassType, float> usedVolumes = new Dictionary<SampleTrackingMgr.BottleClassType, float>();
                usedVolumes.Add(SampleTrackingMgr.BottleClassType.Elution, (float) reagentSet.A.mL);
                usedVolumes.Add(SampleTrackingMgr.BottleClassType.Immobilization, (float) reagentSet.B.mL);
                usedVolumes.Add(SampleTrackingMgr.BottleClassType.Cleaning, (float) reagentSet.C.mL);
                // Waste is raised by the sum of the observed volumes, since it collects what the
                // other bottles gave.
                usedVolumes.Add(SampleTrackingMgr.BottleClassType.Waste, (float) reagentSet.GetTotalVolumeML());

                WorkflowMgr.LogMessage(MessageType.Status, "Using observed reagent usage volumes.");
                return m_DBProvider.DecreaseBottleMonitors(usedVolumes);
            }
        }

        /// <summary>
        /// Downloads every file of the script group into a folder named after the group ID under
        /// ServiceProtocolsFolder, and returns the path of the entry file, named after the group.
        /// For example, group 12 named "Wash" gives "...\ScriptGroupID_12\Wash.XAML". On failure it
        /// returns null with m_Error set.
        /// </summary>
        private string SerializeScriptGroupFiles(SampleTrackingMgr.ScriptGroup wcfScriptGroup, RunProcessingStatus rps)
        {
            string method = "SerializeScriptGroupFiles";
            string logMsg;
            string wfpFilePath = null;

			// Observed reagent usage starts from zero for each script, which
			// DecreaseBottleMonitors relies on after a failed script.
			ReagentUsageSet.Global.ClearAll();

            // DOWNLOAD .xaml files from the database using the document table
            //
            SampleTrackingMgr.ScriptFile[] scriptFileList = m_DBProvider.GetScriptFilesByGroups(wcfScriptGroup);
            if (scriptFileList == null)
            {
                m_Error = m_DBProvider.Error;
                return null;
            }

            // ScriptID and ScriptFolder are stored on the tracker so that the clean-up step can
            // find the same script group and folder later.
            rps.ScriptID = wcfScriptGroup.ID;
            // The folder is set before any download, so CleanupScriptGroupFiles deletes a partly
            // downloaded folder as well.
            rps.ScriptFolder = string.Format("{0}\\ScriptGroupID_{1}", m_SysConfigInfo.FolderInfo.ServiceProtocolsFolder, wcfScriptGroup.ID);

            logMsg = string.Format("ScriptGroupID: {0}", wcfScriptGroup.ID);
            LogRunMessage(logMsg, method); 

            string docFilePath;
            string xamlScriptFileName;

            //For sequencing QC reasons (refer to the "Check for XAML Duplicates" method to understand more)
            //a simple collection of all the "xamlScriptFileName's" in the Script Group are collected
            //so that the corrective action such as renaming the duplicates can be taken, the full file path
            //in its current folder. Now, this saves the effort of renaming the same XAML file that is:
            //part of a different ScriptGroup.
            //Added a new helper class UniqueXamlNames to collect the same
            UniqueXamlNames uniqueXamlNames = new UniqueXamlNames();
            foreach (SampleTrackingMgr.ScriptFile scriptFile in scriptFileList)
            {
                // Each file is saved as its script name plus the XAML extension. Two script files
                // with the same name are saved to the same path.
                xamlScriptFileName = String.Format("{0}.{1}", scriptFile.Name, SampleTrackingMgr.FileType.XAML);
                // The first failed download stops the whole group; files already downloaded stay
                // until the clean-up step runs.
                docFilePath = m_DBProvider.DownloadDocument(rps.ScriptFolder, scriptFile.DocumentID, xamlScriptFileName);
                if (string.IsNullOrEmpty(docFilePath))
                {
                    m_Error = m_DBProvider.Error;
                    return null;
                }
                
                // Counting names lets repeated names appear once in the log while the count
                // records how often each occurred.
                uniqueXamlNames.Tally(xamlScriptFileName);
            }

            //Log the collected consolidated list XAML Scripts for reference.
            for (int i = 0; i < uniqueXamlNames.Count; i++)
            {
                xamlScriptFileName = uniqueXamlNames.GetNameAt(i);
                logMsg = string.Format("ScriptFile: {0}", xamlScriptFileName);
                LogRunMessage(logMsg, method);
            }

            // The entry file must be among the downloaded files; otherwise the group cannot run
            // and the method returns null.
            wfpFilePath = String.Format("{0}\\{1}.XAML", rps.ScriptFolder, wcfScriptGroup.Name);
            if (!File.Exists(wfpFilePath))
            {
                m_Error = string.Format("Script file {0} does not exist.", wfpFilePath);
                return null;
            }

            return wfpFilePath;
        }

        /// <summary>
        /// Deletes the tracker's script folder and everything in it. A missing folder or path
        /// throws, and the exception goes to the run log instead of the caller.
        /// </summary>
        private void CleanupScriptGroupFiles(RunProcessingStatus runProcStatus)
        {
            string method = "CleanupScriptFiles";

            try
            {
                Directory.Delete(runProcStatus.ScriptFolder, true);
            }
            catch (Exception ex)
            {
                LogRunException(ex, method);
            }
        }

        /// <summary>
        /// Checks that the run has card, cleaning, elution and immobilization consumables, a user,
        /// and a post-hyb protocol with a script. It then refuses a card barcode already recorded,
        /// writes the run report, downloads the script files, starts post-hyb, starts the timer and
        /// sends the first progress event. On an error or exception the finally block sets m_Error,
        /// logs it and deletes the script files.
        /// </summary>
        private MessageType DoPostHyb(SampleTrackingMgr.Run wcfRun)
        {
            string method = "DoPostHyb";
            string cartridgeBarcode;
            string logMsg = "";
            MessageType logType = MessageType.Status;
            ResultType result = ResultType.Success;
            
            try
            {
                // check for valid run data
                //
                string run = wcfRun.Name;

                // The checks run in a fixed order and the first failure is the one reported.
                if (!ValidateConsumable(run, wcfRun.CardInfo, SampleTrackingMgr.ConsumableClassType.Card))
                {
                    logMsg = m_Error;
                    logType = MessageType.Error;
                    result = ResultType.Error;
                    return logType;
                }

                if (!ValidateConsumable(run, wcfRun.CleaningInfo, SampleTrackingMgr.ConsumableClassType.Cleaning))
                {
                    logMsg = m_Error;
                    logType = MessageType.Error;
                    result = ResultType.Error;
                    return logType;
                }

                if (!ValidateConsumable(run, wcfRun.ElutionInfo, SampleTrackingMgr.ConsumableClassType.Elution))
                {
                    logMsg = m_Error;
                    logType = MessageType.Error;
                    result = ResultType.Error;
                    return logType;
                }

                if (!ValidateConsumable(run, wcfRun.ImmobilizationInfo, SampleTrackingMgr.ConsumableClassType.Immobilization))
                {
                    logMsg = m_Error;
                    logType = MessageType.Error;
                    result = ResultType.Error;
                    return logType;
                }

                if (wcfRun.UserInfo == null)
                {
                    logMsg = string.Format("Run {0} has invalid user object.", run);
                    logType = MessageType.Error;
                    result = ResultType.Error;
                    return logType;
                }

                if (wcfRun.PostHybInfo == null)
                {
                    logMsg = string.Format("Run {0} has invalid post hyb object.", run);
                    logType = MessageType.Error;
                    result = ResultType.Error;
                    return logType;
                }

                if (wcfRun.PostHybInfo.ProtocolScript == null)
                {
                    logMsg = string.Format("Run {0} has invalid post hyb script object.", run);
                    logType = MessageType.Error;
                    result = ResultType.Error;
                    return logType;
                }

                // client is read from the validated user but is not passed on.
                string client = wcfRun.UserInfo.Name;
                cartridgeBarcode = wcfRun.CardInfo.Barcode;

                // the same card barcode cannot be processed twice
                if (m_DBProvider.ConsumableExists(cartridgeBarcode, (Services.SampleTrackingMgr.ConsumableClassType)SampleTrackingMgr.ConsumableClassType.Card))
                {
                    logMsg = string.Format("Card barcode {0} already exists.", cartridgeBarcode);
                    logType = MessageType.Error;
                    result = ResultType.Error;
                    return logType;
                }

                // write run report to log file
                LogRunReport(wcfRun);

                // serialize post-hyb protocol
                wcfRun.PostHybInfo.PostHybScriptFilePath = SerializeScriptGroupFiles(wcfRun.PostHybInfo.ProtocolScript, m_RunStatus);
                // The downloaded script path is stored on the run, where the controller's
                // StartPostHyb can read it.
                if (string.IsNullOrEmpty(wcfRun.PostHybInfo.PostHybScriptFilePath))
                {
                    logMsg = m_Error;
                    logType = MessageType.Error;
                    result = ResultType.Error;
                    return logType;
                }
               
                // start post-hyb protocol
                //
                logType = m_theController.StartPostHyb(wcfRun);
                // A non-Success start returns the controller's message type, and the caller maps
                // it to a result.
                if (logType != MessageType.Success)
                {
                    logMsg = m_theController.Error;
                    result = Helpers.MapMessageTypeToResultType(logType);
                    return logType;
                }

                // The timer starts only after the controller accepted the protocol, so a failed
                // start does not leave a running clock.
                m_RunStatus.StartTimerProtocol();
                EventDataType edt = m_RunStatus.PeekEvent();
                if (edt != null)
                {
                    edt.CurrentProcess = ProcessType.PostHyb;
                    ForwardEvent(edt, false);
                }

                return MessageType.Success;
            }
            catch (Exception ex)
            {
                logMsg = ex.ToString();
                logType = MessageType.Exception;
                result = ResultType.Exception;
                return logType;
            }
            finally
            {
                // Only Error and Exception results are cleaned up. Other non-Success types
                // returned by the controller skip this block.
                if (result == ResultType.Error || result == ResultType.Exception)
                {
                    m_Error = logMsg;
                    LogRunMessage(logType, logMsg, method);

                    // delete the script group files ..
                    CleanupScriptGroupFiles(m_RunStatus);
                }
            }
        }

        /// <summary>
        /// Checks the card and the user, logs the start details, and asks the controller to scan.
        /// Any failure sets m_Error from the finally block and logs it.
        /// </summary>
        private bool DoScan(SampleTrackingMgr.Run wcfRun)
        {
            string method = "DoScan";
            string logMsg = "";
            string run;
            string barcode;
            string user;
            MessageType logType = MessageType.Status;
            ResultType result = ResultType.Success;
            
            try
            {
                run = wcfRun.Name;

                if (wcfRun.CardInfo == null)
                {
                    logMsg = string.Format("Run {0} has invalid card object.", run);
                    logType = MessageType.Error;
                    result = ResultType.Error;
                    return false;
                }

                if (wcfRun.UserInfo == null)
                {
                    logMsg = string.Format("Run {0} has invalid user object.", run);
                    logType = MessageType.Error;
                    result = ResultType.Error;
                    return false;
                }

                barcode = wcfRun.CardInfo.Barcode;
                user = wcfRun.UserInfo.Name;

                logMsg = string.Format("Starting scan for run={0}, barcode={1}, status={2}, user={3}.", run, barcode, wcfRun.Status, user);
                LogRunMessage(logType, logMsg, method);

                // The scan runs asynchronously; its progress and completion arrive in
                // OnScanProgressChanged and OnScanCompleted.
                if (!m_theController.StartScan(wcfRun))
                {
                    logMsg = m_theController.Error;
                    logType = MessageType.Error;
                    result = ResultType.Error;
                    return false;
                }
                return true;
            }
            catch (Exception ex)
            {
                logMsg = ex.ToString();
                logType = MessageType.Exception;
                result = ResultType.Exception;
                return false;
            }
            finally
            {
                // m_Error is written in the finally block, so StartScan can log the reason after
                // this returns false.
                if (result == ResultType.Error || result == ResultType.Exception)
                {
                    m_Error = logMsg;
                    LogRunMessage(logType, logMsg, method);
                }
            }
        }

        /// <summary>
        /// Guards and starts post-hyb. Simulation returns Success without starting a protocol.
        /// Otherwise the run must be ready for post-hyb and have its reagents assigned before
        /// DoPostHyb. Error and Exception results send a failed PostHyb completion from the finally
        /// block. There is no catch, so exceptions go up to DoWorkRun and StartProcess.
        /// </summary>
        private MessageType StartPostHyb(SampleTrackingMgr.Run wcfRun)
        {
            string method = "StartPostHyb";
            string logMsg = "Enter";
            MessageType logType = MessageType.Status;
            ResultType result = ResultType.None;
            ProcessType process = ProcessType.PostHyb;
            EventDataType edt = null;

            try
            {
                // In post-hyb simulation no protocol is started, whatever the cancellation state.
                if (m_SysConfigInfo.SimulateInfo.SimulatePostHyb)
                {
                    if (m_CancellationTokenSource.IsCancellationRequested)
                    {
                        return MessageType.Success;
                    }

                    logMsg = "Simulation mode for post-hyb.";
                    LogRunMessage(logType, logMsg, method);

                    return MessageType.Success;
                }

                // assign reagent volume information
                //
                if (!Helpers.ReadyForPostHyb((Services.SampleTrackingMgr.StatusClassType)wcfRun.Status))
                {
                    logMsg = string.Format("Run {0} is not ready for post-hyb processing ({1}).", wcfRun.Name, wcfRun.Status);
                    result = ResultType.Error;
                    return MessageType.Error;
                }

                // Reagents are assigned just before DoPostHyb, which checks that all three are
                // present.
                if (!AssignReagentInfo(wcfRun))
                {
                    logMsg = m_Error;
                    result = ResultType.Error;
                    return MessageType.Error;
                }

                // DoPostHyb has already logged and cleaned up; this keeps its message for the
                // completion event.
                logType = DoPostHyb(wcfRun);
                if (logType != MessageType.Success)
                {
                    logMsg = m_Error;
                    result = Helpers.MapMessageTypeToResultType(logType);
                    return logType;
                }

                // this will send all events or error code from the DB provider to the SmartClient
                return MessageType.Success;
            }
            finally
            {
                // Every failure path sets result to Error or to the mapped type; only Error and
                // Exception send the completion.
                if (result == ResultType.Error || result == ResultType.Exception)
                {
                    LogRunMessage(logType, logMsg, method);
                    edt = Helpers.SetCallbackData(wcfRun.Name, logMsg, result, process);
                    ForwardEvent(edt, true);
                }
            }
        }

        /// <summary>
        /// Starts a scan on a run that is ready for scanning. On failure it logs m_Error and sends
        /// a completion tagged as PostHyb, so the client receives it through PostHybComplete.
        /// </summary>
        private bool StartScan(SampleTrackingMgr.Run wcfRun)
        {
            string method = "StartScan";
            string logMsg = "Enter";

            MessageType logType = MessageType.Status;
            ResultType result = ResultType.None;
            ProcessType process = ProcessType.Scan;

            // Logged before the try block, so the run log shows every call, including ones that
            // fail right away.
            LogRunMessage(logType, logMsg, method);
            EventDataType edt = null;

            try
            {
                // The run's database status must allow a scan; otherwise m_Error names the status
                // that was found.
                if (!Helpers.ReadyForScan((Services.SampleTrackingMgr.StatusClassType)wcfRun.Status))
                {
                    m_Error = string.Format("Run {0} is not ready for scan processing ({1}).", wcfRun.Name, wcfRun.Status);
                    result = ResultType.Error;
                    return false;
                }

                if (!DoScan(wcfRun))
                {
                    result = ResultType.Error;
                    return false;
                }

                return true;
            }
            finally
            {
                if (result == ResultType.Error)
                {
                    LogRunError(m_Error, method);
                    // The process is changed to PostHyb for the failure event, so a failed scan
                    // start reaches the client the same way as a post-hyb failure.
                    process = ProcessType.PostHyb;
                    edt = Helpers.SetCallbackData(wcfRun.Name, m_Error, result, process);
                    ForwardEvent(edt, true);
                }
            }
        }

        /// <summary>
        /// Moves the drawer on a thread-pool task. Storing it in m_theTask makes StartRun and
        /// ServToolWorkflowStart treat the move as a busy task until it ends.
        /// </summary>
        private void StartOpenDrawer()
        {
            string method = "";
            try
            {
                method = "StartOpenDrawer";
                CancellationTokenSource cts = new CancellationTokenSource();
                CancellationToken token = cts.Token;
                // The token source is local to this method, so nothing outside can cancel this
                // task.
                m_theTask = Task.Factory.StartNew(() =>
                {
                    DoOpenDrawer();
                }, token, TaskCreationOptions.None, TaskScheduler.Default);
            }
            catch (Exception ex)
            {
                LogException(ex, method);
            }
        }

        /// <summary>
        /// Sends a "please wait" progress event, waits one second and opens the drawer. A jam
        /// detected while opening becomes a critical-hardware state that blocks the next startup.
        /// The finally block always sends a completion built from the result code, even after an
        /// exception.
        /// </summary>
        private void DoOpenDrawer()
        {
            string method = "DoOpenDrawer";
            string logMsg = "";
            MessageType logType = MessageType.Status;
            ResultType result = ResultType.None;
            ProcessType process = ProcessType.OpenDrawer;

            IRESULT_CODE irc = TalviTo.Gen3.CC.IRESULT_CODE.OK;
            EventDataType edt = null;

            try
            {
                logMsg = string.Format("Please wait while opening the drawer.");
                WorkflowMgr.LogMessage(logType, logMsg, method);
                edt = Helpers.SetCallbackData(string.Empty, logMsg, result, process);
                ForwardEvent(edt, false);
                
                // The one-second pause comes before the hardware command.
                Thread.Sleep(1000);
                irc = m_theController.OpenDrawer();
                if (irc != IRESULT_CODE.OK)
                {
                    logMsg = string.Format("{0}. ResultCode={1}", m_theController.Error, irc);
                    logType = MessageType.Error;
                    result = ResultType.Error;
                    // Only a jam while opening is made critical; other open errors are reported
                    // without changing the startup mode.
                    if (irc == IRESULT_CODE.JamSensorOnOpenError)
                    {
                        SetCriticalHardware(UserActionType.Error_JamSensor_OnOpen);
                    }
                }
                else
                {
                    logMsg = string.Format("Drawer is open.");
                    logType = MessageType.Status;
                    result = ResultType.Success;
                }

                WorkflowMgr.LogMessage(logType, logMsg, method);
            }
            finally
            {
                // The completion is built from the result code, so its outcome follows irc even
                // when the try block threw.
                edt = Helpers.SetCallbackData(logMsg, process, irc);
                ForwardEvent(edt, true);
            }
        }

        private void StartCloseDrawer(bool bReadBarcode)
        {
            string method = "";
            try
            {
                method = "StartCloseDrawer";
                CancellationTokenSource cts = new CancellationTokenSource();
                CancellationToken token = cts.Token;
                m_theTask = Task.Factory.StartNew(() =>
                {
                    DoCloseDrawer(bReadBarcode);
                }, token, TaskCreationOptions.None, TaskScheduler.Default);
            }
            catch (Exception ex)
            {
                LogException(ex, method);
            }
        }

        /// <summary>
        /// Sends a "please wait" event, waits one second and closes the drawer, optionally reading
        /// the cartridge barcode. A jam or close error marks the system as not ready without making
        /// it critical. On success the read text is trimmed into the barcode. The finally block
        /// always sends the completion with the barcode, which is null after a failure.
        /// </summary>
        private void DoCloseDrawer(bool bReadBarcode)
        {
            string method = "DoCloseDrawer";
            string logMsg = "";
            MessageType logType = MessageType.Status;
            ResultType result = ResultType.None;
            ProcessType process = ProcessType.CloseDrawer;
            EventDataType edt = null;
            string barcode = null;
            string text = string.Empty;
            IRESULT_CODE irc = TalviTo.Gen3.CC.IRESULT_CODE.OK;

            try
            {
                // The process type tells the client which kind of close finished; both kinds reach
                // CloseDrawerComplete.
                if (bReadBarcode)
                {
                    process = ProcessType.CloseDrawerReadBarcode;
                }
                else
                {
                    process = ProcessType.CloseDrawer;
                }

                logMsg = string.Format("Please wait while closing drawer. ReadBarcode={0}", bReadBarcode);
                WorkflowMgr.LogMessage(logType, logMsg, method);
                edt = Helpers.SetCallbackData(string.Empty, logMsg, result, process);
                ForwardEvent(edt, false);
                
                Thread.Sleep(1000);
                irc = m_theController.CloseDrawer(bReadBarcode, ref text);

                if (irc != IRESULT_CODE.OK)
                {
                    logMsg = string.Format("{0}. ResultCode={1}", m_theController.Error, irc);
                    logType = MessageType.Error;
                    result = ResultType.Error;
                    // A not-ready system makes HandleFluidicsCompletedEvent stop an early-ended
                    // run instead of starting a reset, until a later startup succeeds.
                    if ((irc == IRESULT_CODE.JamSensorOnCloseError) || (irc == IRESULT_CODE.DrawerCloseError))
                    {
                        IsSystemReady = false;
                    }
                }
                else
                {
                    // The text is trimmed even when no barcode was requested, but the log then
                    // says it was ignored.
                    barcode = text.Trim();
                    if (!bReadBarcode)
                    {
                        logMsg = string.Format("Draw is closed. Ignore barcode read.");
                    }
                    else
                    {
                        logMsg = string.Format("Draw is closed. Barcode={0}", barcode);
                    }

                    logType = MessageType.Status;
                    result = ResultType.Success;
                }

                WorkflowMgr.LogMessage(logType, logMsg, method);
            } 
            finally
            {
                edt = Helpers.SetCallbackData(logMsg, process, irc);
                edt.Barcode = barcode;
                ForwardEvent(edt, true);
            }
        }

        // INSTRUMENT INTERFACE Functions -----
        //
        public bool Startup()
        {
            // Begins hardware startup. It refuses while a critical startup mode is set, except
            // Normal or BottleRFIDError, and refuses when the controller or its scan controller is
            // missing. An already initialized instrument gets a Success completion but the method
            // returns false. Otherwise it starts the asynchronous startup, whose result comes
            // later in OnStartupCompleted. Every refusal sends a Startup completion.
            string method = "Startup";
            string logMsg = "";
            bool result = false;

            MessageType logType = MessageType.Status;
            ResultType resultType = ResultType.None;
            ProcessType processType = ProcessType.Startup;
            EventDataType eventDataType = null;

            logMsg = string.Format("Starting instrument initialization.");
            logType = MessageType.Status;
            WorkflowMgr.LogMessage(logType, logMsg, method);

            // Figure out base on startup status
            NanoScannerConfigFile scannerConfig = NanoScannerConfigFile.NewInstance;
            // The startup mode is read fresh from the scanner configuration file, where
            // SetCriticalHardware writes it, so a critical state survives restarts until
            // ClearCriticalHardware resets it.
            if (scannerConfig.ScannerConfig.State.StartupMode != ConfigNDA.StateKey.HardwareStartupMode.Normal &&
                scannerConfig.ScannerConfig.State.StartupMode != ConfigNDA.StateKey.HardwareStartupMode.BottleRFIDError) // startup is allowed with a bottle RFID error
            {
                logMsg = string.Format("Instrument initialization blocked due to critical error flag: {0}",
                    scannerConfig.ScannerConfig.State.StartupMode.ToString());
                resultType = ResultType.Error;
                logType = MessageType.Error;
                WorkflowMgr.LogMessage(logType, logMsg, method);

                // use default settings for userAction
                eventDataType = Helpers.SetCallbackData(string.Empty, logMsg, resultType, processType);
                // The user action is taken from the stored mode, so the client can show which
                // critical fault needs an override.
                eventDataType.UserAction = Helpers.MapUserActionType(scannerConfig.ScannerConfig.State.StartupMode);
                ForwardEvent(eventDataType, true);

                return false;
            }

            // validate worfklow controller object (none when its construction failed: the initialization error is sent)
            if (m_theController == null || m_theController.ScanController == null)
            {
                // Without a controller, the message from the failed initialization, kept in
                // m_OperationStatus, is sent.
                logMsg = m_theController == null ? m_OperationStatus.EventMessage : "Instrument startup failed.";
                resultType = ResultType.Error;
                logType = MessageType.Error;
                WorkflowMgr.LogMessage(logType, logMsg, method);

                eventDataType = Helpers.SetCallbackData(string.Empty, logMsg, resultType, processType);
                eventDataType.UserAction = UserActionType.Error_HardwareInitialization;
                ForwardEvent(eventDataType, true);
                return false;
            }

            // check if already initialized
            //
            if (m_theController.ScanController.IsInitialized)
            {
                logMsg = "Instrument is already initialized.";
                resultType = ResultType.Success;
                logType = MessageType.Status;
                WorkflowMgr.LogMessage(logType, logMsg, method);

                eventDataType = Helpers.SetCallbackData(string.Empty, logMsg, resultType, processType);
                ForwardEvent(eventDataType, true);
                // Returns false even though Success was sent; InitializeWorkflowController treats
                // that false as a failed initialization.
                return false;
            }

            result = m_theController.ScanController.StartupAsync();
            if (!result)
            {
                logMsg = m_theController.ScanController.Error;
                resultType = ResultType.Error;
                logType = MessageType.Error;
                WorkflowMgr.LogMessage(logType, logMsg, method);

                eventDataType = Helpers.SetCallbackData(string.Empty, logMsg, resultType, processType);
                ForwardEvent(eventDataType, true);

                return false;
            }

            // true only means startup began; callers must wait for the Startup completion event.
            return true;
        }

        public bool RebootComputer()
        {
            string method = "RebootComputer";
            string logMsg = "";
            bool result = true;

            try
            {
                logMsg = string.Format("Rebooting computer...");
                WorkflowMgr.LogMessage(MessageType.Status, logMsg, method);

                // Asks the service manager for a reboot. A refusal or an exception becomes m_Error
                // and returns false.
                NanoServiceMgr serviceMgr = new NanoServiceMgr();
                result = serviceMgr.Shutdown(NanoShutdownType.REBOOT);
                if (!result)
                {
                    m_Error = "Computer reboot failed: " + serviceMgr.Error;
                    WorkflowMgr.LogMessage(MessageType.Error, m_Error, method);
                    return false;
                }

                return true;
            }
            catch (Exception ex)
            {
                m_Error = string.Format("Computer reboot failed. Exception={0}.", ex.ToString());
                WorkflowMgr.LogMessage(MessageType.Exception, m_Error, method);
                return false;
            }
        }

        public bool Shutdown(bool hwShutDown)
        {
            string method = "Shutdown";
            string logMsg = "";
            bool result = true;
            try
            {
                logMsg = string.Format("Shutting down instrument.");
                WorkflowMgr.LogMessage(MessageType.Status, logMsg, method);

                // Reaching through a null m_theController throws, and the catch reports it in
                // m_Error.
                if (m_theController.ScanController == null)
                {
                    m_Error = "Instrument shutdown failed. Invalid scan controller object.";
                    WorkflowMgr.LogMessage(MessageType.Error, m_Error, method);
                    return false;
                }

                // hwShutDown is passed straight to the scan controller's Shutdown.
                result = m_theController.ScanController.Shutdown(hwShutDown);
                if (!result)
                {
                    m_Error = m_theController.ScanController.Error;
                    WorkflowMgr.LogMessage(MessageType.Error, m_Error, method);
                    return false;
                }
                return true;
            }
            catch (Exception ex)
            {
                m_Error = string.Format("Instrument shutdown failed. Exception={0}.", ex.ToString());
                WorkflowMgr.LogMessage(MessageType.Exception, m_Error, method);
                return false;
            }
        }

        public bool ShutdownComputer()
        {
            string method = "ShutdownComputer";
            string logMsg = "";
            bool result = true;
            try
            {
                logMsg = string.Format("Shutting down computer...");
                WorkflowMgr.LogMessage(MessageType.Status, logMsg, method);

                NanoServiceMgr serviceMgr = new NanoServiceMgr();
                // Same as RebootComputer but with HALT, so the computer powers down instead of
                // restarting.
                result = serviceMgr.Shutdown(NanoShutdownType.HALT);
                if (!result)
                {
                    m_Error = "Computer shutdown failed: " + serviceMgr.Error;
                    WorkflowMgr.LogMessage(MessageType.Error, m_Error, method);
                    return false;
                }
                return true;
            }
            catch (Exception ex)
            {
                m_Error = string.Format("Computer shutdown failed. Exception={0}.", ex.ToString());
                WorkflowMgr.LogMessage(MessageType.Exception, m_Error, method);
                return false;
            }
        }

        public bool CancelBottleBarcodeRead()
        {
            string method = "CancelBottleBarcodeRead";
            string logMsg = "";

            logMsg = string.Format("Cancelling bottle barcode read.");
            WorkflowMgr.LogMessage(MessageType.Status, logMsg, method);

            if (m_theController.SystemController == null)
            {
                m_Error = "Invalid system controller object.";
                WorkflowMgr.LogMessage(MessageType.Error, m_Error, method);
                return false;
            }

            // Any result other than OK is a failure, with the system controller's error copied
            // into m_Error.
            if (m_theController.SystemController.CancelBottleBarcodeRead() != IRESULT_CODE.OK)
            {
                m_Error = m_theController.SystemController.Error;
                WorkflowMgr.LogMessage(MessageType.Error, m_Error, method);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Reads a bottle barcode synchronously and returns the outcome to the caller instead of
        /// through the callback, which is why ForwardEvent ignores ReadBarcode. The barcode is
        /// trimmed whether or not the read succeeded.
        /// </summary>
        public EventDataType ReadBarcode(BottleType type, out string barcode)
        {
            string method = "ReadBarcode";
            string logMsg = "";
            IRESULT_CODE irc = TalviTo.Gen3.CC.IRESULT_CODE.OK;

            string bc = string.Empty;
            BOTTLE_TYPE bottle = Helpers.MapBottleType(type);
            
            // The client's bottle type is mapped to the controller's type before the read.
            irc = m_theController.ReadBarcode(bottle, out bc);

            // copy barcode
            barcode = bc.Trim();

            // On failure the controller's error goes into the returned event's message; on success
            // the message is empty.
            if (irc != IRESULT_CODE.OK)
            {
                logMsg = m_theController.Error;
                WorkflowMgr.LogMessage(MessageType.Error, logMsg, method);
            }

            return Helpers.SetCallbackData(logMsg, ProcessType.ReadBarcode, irc);
        }

        /// <summary>
        /// Returns as soon as the task starts; the result arrives as an OpenDrawer completion
        /// event.
        /// </summary>
        public void OpenDrawer()
        {
            StartOpenDrawer();
        }

        /// <summary>
        /// Returns as soon as the task starts; the outcome and any barcode arrive as a CloseDrawer
        /// completion event.
        /// </summary>
        public void CloseDrawer(bool bReadBarcode)
        {
            string method = "CloseDrawer";
            string logMsg = "";

            logMsg = string.Format("Closing drawer. ReadBarcode={0}", bReadBarcode);
            WorkflowMgr.LogMessage(MessageType.Status, logMsg, method);

            StartCloseDrawer(bReadBarcode);
        }

        /// <summary>
        /// Lets a client record a drawer jam on close as a critical state, the same way a detected
        /// jam on open is recorded.
        /// </summary>
        public void SetCriticalJamOnClose()
        {
            SetCriticalHardware(UserActionType.Error_JamSensor_OnClose);
        }

        /// <summary>
        /// Maps hardware, pump, clamp and both drawer-jam user actions to a critical startup mode
        /// and writes it to the scanner configuration file, which makes Startup refuse until the
        /// mode is cleared. It also marks the system not ready. Any other user action returns
        /// without changing anything.
        /// </summary>
        public void SetCriticalHardware(UserActionType uat)
        {
            ConfigNDA.StateKey.HardwareStartupMode criticalState = ConfigNDA.StateKey.HardwareStartupMode.Normal;
            if (uat == UserActionType.Error_Hardware)
            {
                criticalState = ConfigNDA.StateKey.HardwareStartupMode.CriticalHardware;
            }
            else if (uat == UserActionType.Error_Pump)
            {
                criticalState = ConfigNDA.StateKey.HardwareStartupMode.CriticalPump;
            }
            else if (uat == UserActionType.Error_Clamp)
            {
                criticalState = ConfigNDA.StateKey.HardwareStartupMode.CriticalClamp; // need to allow the use to access some of the activities
            }
            else if (uat == UserActionType.Error_JamSensor_OnOpen)
            {
                criticalState = ConfigNDA.StateKey.HardwareStartupMode.CriticalJamDuringOpenDrawer;
            }
            else if (uat == UserActionType.Error_JamSensor_OnClose)
            {
                criticalState = ConfigNDA.StateKey.HardwareStartupMode.CriticalJamDuringCloseDrawer;
            }
            else
            {
                // do not set a critical hardware state
                return;
            }

            // Readiness is cleared before the file write, so the system is blocked even if writing
            // the file fails.
            IsSystemReady = false;
            NanoScannerConfigFile scannerConfig = NanoScannerConfigFile.NewInstance;
            scannerConfig.ScannerConfig.State.StartupMode = criticalState;
            // A write failure is only logged, leaving the critical state in memory only until the
            // process restarts.
            if (!scannerConfig.WriteConfigFile())
            {
                WorkflowMgr.LogMessage(MessageType.Error, scannerConfig.Error);
            }
        }

        /// <summary>
        /// Only a Yes from VerifyOverrideCode resets the startup mode to Normal; No and Fail are
        /// returned without touching the file.
        /// </summary>
        public StateType ClearCriticalHardware(string overrideCode)
        {
            StateType stateTyp = VerifyOverrideCode(overrideCode);
            if (stateTyp == StateType.Yes)
            {
                NanoScannerConfigFile scannerConfig = NanoScannerConfigFile.NewInstance;
                scannerConfig.ScannerConfig.State.StartupMode = ConfigNDA.StateKey.HardwareStartupMode.Normal;
                if (!scannerConfig.WriteConfigFile())
                {
                    WorkflowMgr.LogMessage(MessageType.Error, scannerConfig.Error);
                    stateTyp = StateType.Fail;
                }
                //This will always happen.
                //May be accomodating the system to progress in case of sensor failure when the drawer is not in use
                stateTyp = StateType.Yes;
            }
            return stateTyp;
        }

        /// <summary>
        /// Checks an override code against the instrument serial number. The result is Fail when
        /// the serial cannot be read or an exception occurs, No when the code is rejected, and Yes
        /// when it is accepted.
        /// </summary>
        public StateType VerifyOverrideCode(string overrideCode)
        {
            try
            {
                string error = String.Empty;
                // The serial number binds the override code to this instrument, so it must be
                // readable first.
                string serialNum = SystemConfiguration.QueryInstrumentSerialNumber(ref error);
                if (String.IsNullOrEmpty(serialNum))
                {
                    WorkflowMgr.LogMessage(MessageType.Error,
                                           String.Concat("Failed to query serial number: ", error));
                    return StateType.Fail;
                }

                // The rejection reason and the serial number are logged so that a refused code can
                // be checked afterwards.
                if (!CryptographyHelper.IsOverrideValid(overrideCode, serialNum, out error))
                {
                    WorkflowMgr.LogMessage(MessageType.Error, "Invalid override password.");
                    WorkflowMgr.LogMessage(MessageType.Error, String.Concat("Reason: ", error));
                    WorkflowMgr.LogMessage(MessageType.Error, String.Concat("Instrument serial number: ", serialNum));
                    return StateType.No;
                }

                return StateType.Yes;
            }
            catch (Exception ex)
            {
                WorkflowMgr.LogMessage(MessageType.Error,
                                       String.Concat("Failed to validate override password: ", ex.Message));
            }

            return StateType.Fail;
        }

        public StateType IsDrawerOpen()
        {
            // A missing controller is reported as a FAIL state rather than throwing.
            ISTATE_CODE ic = m_theController == null ? ISTATE_CODE.FAIL : m_theController.IsDrawerOpen();
            return Helpers.MapStateCodeTypeToStateType(ic);
        }

        public StateType IsDrawerLocked()
        {
            ISTATE_CODE ic = m_theController.IsDrawerLocked();
            return Helpers.MapStateCodeTypeToStateType(ic);
        }

        /// <summary>
        /// The client's bottle type is mapped to the controller's type, and the controller's state
        /// code to the client's StateType.
        /// </summary>
        public StateType IsBottleLow(BottleType type)
        {
            BOTTLE_TYPE bt = Helpers.MapBottleType(type);
            ISTATE_CODE ic = m_theController.IsBottleLow(bt);
            return Helpers.MapStateCodeTypeToStateType(ic);
        }

        public StateType IsWasteBottleFull()
        {
            ISTATE_CODE ic = m_theController.IsWasteBottleFull();
            return Helpers.MapStateCodeTypeToStateType(ic);
        }

        public StateType IsBottlePresent(BottleType type)
        {
            BOTTLE_TYPE bt = Helpers.MapBottleType(type);
            ISTATE_CODE ic = m_theController.IsBottlePresent(bt);
            return Helpers.MapStateCodeTypeToStateType(ic);
        }

        /// <summary>
        /// Returns a copy of the current run's timing figures. It returns null when there is no
        /// tracker, no event, or no timing, when the run cannot be found, or when the run is
        /// already complete, so that figures left from a finished run are never reported.
        /// </summary>
        public RunProcessTime GetCurrentProcessingTime()
        {
            EventDataType eData = null;
            try
            {
                if (m_RunStatus == null)
                {
                    LogError("Invalid post hyb status object.");
                    return null;
                }

                eData = m_RunStatus.PeekEvent();
                if (eData == null)
                {
                    return null;
                }

                if (eData.ProcssingTime == null)
                {
                    LogError("Invalid run process time object.");
                    return null;
                }

                // if this object is stale, then no need to continue
                // 
                SampleTrackingMgr.Run wcfRun = m_DBProvider.GetRunByFilter(FilterType.RunName, eData.RunName);
                if (wcfRun == null)
                {
                    LogError(string.Format("Unable to locate Run {0} as an active task.", eData.RunName));
                    return null;
                }

                // The database status decides whether the run is still active, not the tracker,
                // which keeps its last event after a run ends.
                if (Helpers.IsRunComplete((Services.SampleTrackingMgr.StatusClassType)wcfRun.Status))
                {
                    LogStatus(string.Format("Run {0} task is no longer active.", eData.RunName));
                    return null;
                }

                return new RunProcessTime(eData.ProcssingTime);
            }
            catch (Exception ex)
            {
                LogException(ex);
                return null;
            }
        }

        /// <summary>
        /// Starts a run. It refuses while a task is busy, refreshes the configuration and refuses
        /// if that fails, opens the run log and writes the header, then runs StartProcess on a new
        /// task with a new cancellation token. Refusals are only logged; no event is sent to the
        /// client.
        /// </summary>
        public void StartRun(Run run)
        {
            string method = "StartRun";
            string logMsg = "";
            MessageType logType = MessageType.Status;

            try
            {
                // A busy task can be a run, a service protocol or a drawer move, since all of them
                // use m_theTask.
                if (IsTaskActive())
                {
                    logMsg = string.Format("Task is busy. TaskID={0}, TaskState={1}.", m_theTask.Id, m_theTask.Status);
                    WorkflowMgr.LogMessage(logType, logMsg, method);
                    return;
                }

                // update the central config info on-demand
                RefreshStatus refreshStatus = nCounterServiceClient.RefreshConfiguration(ref logMsg);
                // logMsg receives the refresh error, which becomes part of m_Error when the
                // refresh fails.
                if (refreshStatus == RefreshStatus.Refreshed)
                {
                    m_SysConfigInfo = WC.WorkflowController.SysConfigInfo;
                }
                else
                {
                    m_Error = string.Format("Failed to refresh system configuration. Error message: {0}", logMsg);
                    logType = MessageType.Error;
                    WorkflowMgr.LogMessage(logType, m_Error);
                    return;
                }

                // initialize logging using run folder ..
                InitializeRunLogger(m_SysConfigInfo.FolderInfo.LogFolder, run.Name);
                // The header is written before the task starts, so it comes first in the run log.
                LogHeaderReport(m_DBProvider.GetSystemInformation(), GetSystemInformation(), run.Name);

                // The new token source replaces the previous run's, so an earlier cancel does not
                // carry over.
                m_CancellationTokenSource = new CancellationTokenSource();
                CancellationToken token = m_CancellationTokenSource.Token;
                m_theTask = Task.Factory.StartNew(() =>
                {
                    StartProcess(run);
                }, token, TaskCreationOptions.None, TaskScheduler.Default);
            }
            catch (Exception ex)
            {
                LogException(ex, method);
            }
        }

        /// <summary>
        /// Cancels the current run: it stops the timers, cancels the token, records the aborting
        /// user on the controller, and cancels both post-hyb and scan whichever one is running.
        /// m_RunStatus and m_CancellationTokenSource must already exist, which first happens with
        /// InitializeProcessingStatus and StartRun.
        /// </summary>
        public void AbortRun(Run run)
        {
            string method = "AbortRun";
            string logMsg = "User cancelled operation.";
            MessageType logType = MessageType.Status;

            LogRunMessage(logType, logMsg, method);

            // stop the timers
            m_RunStatus.StopTimerRunProtocol();
            // The token is cancelled before the controller is told, so when the post-hyb
            // completion handler starts a reset, it already sees the cancellation and extends the
            // estimate.
            m_CancellationTokenSource.Cancel();
            if (run != null)
            {
                logMsg = string.Format("Run being aborted by user '{0}'.", run.User);
                LogRunMessage(logMsg, method);
                // HandleFluidicsCompletedEvent later assigns this user to the run, so the abort is
                // attributed to the user who requested it.
                m_theController.CurrentUsername = run.User;
            }
            else
            {
                logMsg = string.Format("Run being aborted with no user credentials.");
                LogRunError(logMsg, method);
            }

            m_theController.CancelPostHyb();
            m_theController.CancelScan();
        }

        public void ResumeRun()
        {
            string method = "ResumeRun";
            string logMsg = "User resumed operation.";

            LogRunMessage(logMsg, method);
            LogRunMessage(MessageType.Event, "Resume event received. Protocol time started.", method);
            // The timer resumes before the controller, so it is running even if the controller
            // refuses to resume; the refusal is only logged.
            m_RunStatus.ResumeTimerProtocol();

            bool bResult = m_theController.ResumePostHyb();
            if (!bResult)
            {
                LogRunError(m_theController.Error, method);
            }
        }

        public void PauseRun()
        {
            string method = "PauseRun";
            string logMsg = "User paused operation.";

            LogRunMessage(logMsg, method);
            // The protocol timer is not paused here; that happens when the Pause event arrives in
            // OnFluidicsProgressChanged.
            m_theController.PausePostHyb();
            m_theController.PauseScan();
   
        }

        /// <summary>
        /// Starts a service-tool protocol. It uses the same busy check, configuration refresh and
        /// run log setup as StartRun, but writes no header. It creates a ServicePending service run
        /// record, with the user, the instrument and the chosen script group, before running
        /// StartServiceWorkflow on a new task. A failed record is sent to the client as a
        /// ServiceProtocol completion.
        /// </summary>
        public void ServToolWorkflowStart(Run run)
        {
            string method = "ServToolWorkflowStart";
            string logMsg = "";
            MessageType logType = MessageType.Status;

            try
            {
                if (IsTaskActive())
                {
                    logMsg = string.Format("Task is busy. TaskID={0}, TaskState={1}.", m_theTask.Id, m_theTask.Status);
                    WorkflowMgr.LogMessage(logType, logMsg, method);
                    return;
                }

                // update the central config info on-demand
                RefreshStatus refreshStatus = nCounterServiceClient.RefreshConfiguration(ref logMsg);
                if (refreshStatus == RefreshStatus.Refreshed)
                {
                    m_SysConfigInfo = WC.WorkflowController.SysConfigInfo;
                }
                else 
                {
                    m_Error = string.Format("Failed to refresh system configuration. Error message: {0}", logMsg);
                    logType = MessageType.Error;
                    WorkflowMgr.LogMessage(logType, m_Error);
                    return;
                }

                // initialize logging using run folder ..
                InitializeRunLogger(m_SysConfigInfo.FolderInfo.LogFolder, run.Name);

                // run.ScriptInfo is read here without a check; StartServiceWorkflow checks it
                // again later.
                logMsg = string.Format("Starting Run={0} ScriptGroupID={1}.", run.Name, run.ScriptInfo.ID);
                LogRunMessage(logType, logMsg, method);

                SampleTrackingMgr.Run wcfRun = new SampleTrackingMgr.Run(run.Name);
                wcfRun.UserInfo = UserAccountContract.From(m_DBProvider.GetUserAccount(run.User));
                wcfRun.Active = 1;
                // ServicePending is one of the statuses CorrectInconsistentRunStatus turns into
                // ServiceError if the service is interrupted before completing.
                wcfRun.Status = SampleTrackingMgr.StatusClassType.ServicePending;
                wcfRun.Comments = "Service Tool Run";
                wcfRun.InstrumentInfo = m_DBProvider.GetInstrument();
                wcfRun.PostHybInfo = new SampleTrackingMgr.PostHybProtocol();
                wcfRun.PostHybInfo.ProtocolScript = m_DBProvider.GetScriptGroupByID(run.ScriptInfo.ID); // get details for the script id ..

                // The record must exist before the protocol starts, because the completion
                // handlers update it by run name.
                SampleTrackingMgr.Run serviceRun = m_DBProvider.ServiceRunCreate(wcfRun);
                if (serviceRun == null)
                {
                    logMsg = string.Format("Failed to write the Service Run record. Run:{0} ({1}).", run.Name, m_DBProvider.Error);
                    WorkflowMgr.LogMessage(logType, logMsg, method);

                    EventDataType eventEDT = Helpers.SetCallbackData(run.Name, logMsg, ResultType.Error, ProcessType.ServiceProtocol);
                    ForwardEvent(eventEDT, true);
                    return;
                }

                // Starts without the m_Locker lock, so only the IsTaskActive check keeps it apart
                // from a run.
                m_CancellationTokenSource = new CancellationTokenSource();
                CancellationToken token = m_CancellationTokenSource.Token;
                m_theTask = Task.Factory.StartNew(() =>
                {
                    StartServiceWorkflow(run);
                }, token, TaskCreationOptions.None, TaskScheduler.Default);
            }
            catch (Exception ex)
            {
                LogException(ex, method);
            }
        }

        /// <summary>
        /// Runs on the service task. It loads the service run, keeps its name and ID in m_theRun,
        /// downloads the script group into the service tracker's folder, builds the workflow
        /// parameters, redirects the controller log, starts the timer and then the protocol. The
        /// outcome arrives in OnServiceFluidicsCompleted. On an error or exception the finally
        /// block sends a failed completion, deletes the script files and closes the run log; the
        /// run stays ServicePending in the database.
        /// </summary>
        private void StartServiceWorkflow(Run run)
        {
            string method = "StartServiceWorkflow";
            MessageType logType = MessageType.Status;
            ResultType result = ResultType.None;
            ProcessType process = ProcessType.ServiceProtocol;
            string logMsg = "Starting service protocol.";
            EventDataType edt = null;
            string wfpFilePath = "";
            try
            {
                // get the selected script
                if (run.ScriptInfo == null)
                {
                    logMsg = "Invalid script information";
                    logType = MessageType.Error;
                    result = ResultType.Error;
                    return;
                }

                // On this failure a PostHyb completion is sent here, and the finally block then
                // sends a ServiceProtocol completion as well.
                SampleTrackingMgr.Run wcfRun = m_DBProvider.GetRunByFilter(FilterType.RunName, run.Name);
                if(wcfRun == null) {
                    logMsg = m_DBProvider.Error;
                    result = ResultType.Error;
                    logType = MessageType.Error;
                    LogRunMessage(logType, logMsg, method);

                    edt = Helpers.SetCallbackData(run.Name, logMsg, result, ProcessType.PostHyb);
                    ForwardEvent(edt, true);
                    return;
                }

                // The completion handler needs this ID to store the service log archive.
                m_theRun = new Run(wcfRun.Name);
                m_theRun.ID = wcfRun.ID;

                SampleTrackingMgr.ScriptGroup scriptGroup = m_DBProvider.GetScriptGroupByID(run.ScriptInfo.ID);
                if (scriptGroup == null)
                {
                    logMsg = m_DBProvider.Error;
                    logType = MessageType.Error;
                    result = ResultType.Error;
                    return;
                }

                // The service tracker holds its own script ID and folder, so a service protocol
                // never touches the post-hyb tracker's files.
                wfpFilePath = SerializeScriptGroupFiles(scriptGroup, m_ServiceProtocolStatus);
                if (string.IsNullOrEmpty(wfpFilePath))
                {
                    logMsg = m_Error;
                    logType = MessageType.Error;
                    result = ResultType.Error;
                    return;
                }

                WorkflowParameters workflowParameters = null;
                // Each script parameter is added under its name. With no parameters, null is
                // passed to the controller.
                if (run.ScriptInfo.Parameters != null)
                {
                    workflowParameters = new WorkflowParameters();
                    foreach (ScriptParameter anScriptParameter in run.ScriptInfo.Parameters)
                    {
                        workflowParameters.Data.Add(anScriptParameter.Name, anScriptParameter.Value);
                    }
                    logMsg = workflowParameters.ToString();
                }
                else
                {
                    logMsg = "No script parameters";
                }
                LogRunMessage(logMsg, method);

                m_theServiceToolController.Logger = m_RunLogger;

                // The timer starts before the protocol, so an immediate failure leaves it running
                // until ServToolWorkflowCancel or the next start.
                m_ServiceProtocolStatus.StartTimerProtocol();
                logMsg = String.Format("Starting protocol '{0}'", Path.GetFileName(wfpFilePath));
                LogRunMessage(logMsg, method);
                logType = m_theServiceToolController.FluidicsAsync(run.Name, wfpFilePath, workflowParameters);
                if (logType != MessageType.Success)
                {
                    logMsg = m_theServiceToolController.Error;
                    result = Helpers.MapMessageTypeToResultType(logType);
                    return;
                }

                // this will send all events or error code from the DB provider to the SmartClient
                return;
            }
            catch (Exception ex)
            {
                m_Error = ex.ToString();
                logMsg = m_Error;
                logType = MessageType.Exception;
                result = ResultType.Error;
            }
            finally
            {
                // Only Error and Exception results reach this clean-up; a successful start returns
                // with the logger still open for the completion handler.
                if (result == ResultType.Error || result == ResultType.Exception)
                {
                    LogRunMessage(logType, logMsg, method);
                    edt = Helpers.SetCallbackData(run.Name, logMsg, result, process);
                    edt.RunLogFilePath = m_RunLogger.FilePath;
                    ForwardEvent(edt, true);
                    CleanupScriptGroupFiles(m_ServiceProtocolStatus);
                    // The logger is closed without being archived.
                    UninitializeRunLogger(run.Name);
                }
            }
        }

        /// <summary>
        /// Cancels a service protocol: it stops the timer, cancels the token, asks the service
        /// controller to cancel, and sends a progress event saying the task is being cancelled. The
        /// final outcome comes later through OnServiceFluidicsCompleted.
        /// </summary>
        public void ServToolWorkflowCancel()
        {
            string method = "ServToolWorkflowCancel";
            string logMsg = "User cancelled operation.";
            MessageType logType = MessageType.Status;
			ResultType result = ResultType.Message;
			ProcessType process = ProcessType.ServiceProtocol;

            LogRunMessage(logMsg, method);

            m_ServiceProtocolStatus.StopTimerProtocol();
            // m_CancellationTokenSource must already exist, which first happens with StartRun or
            // ServToolWorkflowStart.
            m_CancellationTokenSource.Cancel();

            logMsg = string.Format("Service task is being cancelled.");

            if (m_theServiceToolController != null)
			{
                m_theServiceToolController.FluidicsAsyncCancel();

                // Sent as progress, not completion, so the client keeps waiting for the real end
                // of the protocol.
                EventDataType edt =  Helpers.SetCallbackData(string.Empty, logMsg, result, process);
                ForwardEvent(edt, false);
			}
        }

        /// <summary>
        /// Unlike PauseRun, the timer is paused here directly, before the controller pauses the
        /// protocol.
        /// </summary>
        public void ServToolWorkflowPause()
        {
            string method = "ServToolWorkflowPause";
            string logMsg = "User paused operation.";

            LogRunMessage(logMsg, method);

            m_ServiceProtocolStatus.PauseTimerProtocol();
    
            if (m_theServiceToolController != null)
            {
                m_theServiceToolController.FluidicsAsyncPause();
            }
        }

        /// <summary>
        /// The timer resumes before the controller is asked, in the same order as ResumeRun.
        /// </summary>
        public void ServToolWorkflowResume()
        {
            string method = "ServToolWorkflowResume";
            string logMsg = "User resumed operation.";

            LogRunMessage(logMsg, method);
            m_ServiceProtocolStatus.ResumeTimerProtocol();
                
            if (m_theServiceToolController != null)
            {
                m_theServiceToolController.FluidicsAsyncResume();
            }
        }

        /// <summary>
        /// Any result other than OK is a failure, with the system controller's error copied into
        /// m_Error.
        /// </summary>
        public bool OpenClamp()
        {
            string method = "OpenClamp";
            string logMsg = "";
            MessageType logType = MessageType.Status;

            logMsg = string.Format("Opening clamp.");
            WorkflowMgr.LogMessage(logType, logMsg, method);

            if (m_theController.SystemController == null)
            {
                m_Error = "Invalid system controller object.";
                WorkflowMgr.LogMessage(MessageType.Error, m_Error, method);
                return false;
            }

            if (m_theController.SystemController.OpenClamp() != IRESULT_CODE.OK)
            {
                m_Error = m_theController.SystemController.Error;
                WorkflowMgr.LogMessage(MessageType.Error, m_Error, method);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Same checks as OpenClamp, with the close command.
        /// </summary>
        public bool CloseClamp()
        {
            string method = "CloseClamp";
            string logMsg = "";
            MessageType logType = MessageType.Status;

            logMsg = string.Format("Closing clamp.");
            WorkflowMgr.LogMessage(logType, logMsg, method);

            if (m_theController.SystemController == null)
            {
                m_Error = "Invalid system controller object.";
                WorkflowMgr.LogMessage(MessageType.Error, m_Error, method);
                return false;
            }

            if (m_theController.SystemController.CloseClamp() != IRESULT_CODE.OK)
            {
                m_Error = m_theController.SystemController.Error;
                WorkflowMgr.LogMessage(MessageType.Error, m_Error, method);
                return false;
            }
 
            return true;
        }
       
        /// <summary>
        /// Builds name-to-version pairs for the startup log and the run header: user management
        /// flag, firmware, operating system, web server, database server, and the file version of
        /// each listed component. The configuration is fetched fresh, with the cached one as a
        /// fallback. Dictionary.Add throws when a component Type repeats, or equals one of the
        /// fixed keys, so those Types must be unique.
        /// </summary>
        public Dictionary<string, string> GetSystemInformation()
        {
            Dictionary<string, string> versionInfo = new Dictionary<string, string>();
            string key = string.Empty;
            string value = string.Empty;

            //Use the instrumentated GetConfiguration() call to avoid incorrect pass by value results
            //Need a way to obtain the instrument serial number hot plugging
            //Use GetConfiguration instrumented with write of cached data and force overwrite on demand
            SystemConfiguration sysConfigInfo = nCounterServiceClient.GetConfiguration(ref m_Error, true);
            
            //Should never have to be null, becasue GetConfiguration() would return a default configuration
            //if the service that provides the data has failed, but the software on this machine is healthy and good
            if (sysConfigInfo == null)
            {   // fall back to the current settings
                // Falls back to the configuration loaded at Initialize or at the last refresh.
                sysConfigInfo = m_SysConfigInfo;
            }

            // include ALL fields in the encryption scheme
            key = "UserManagementEnabled";
            value = sysConfigInfo.SecurityInfo.UserManagementEnabled;
            versionInfo.Add(key, value);

            key = "FirmwareVersion";
            // GetFirmwareVersion returns null without a system controller, so the value for this
            // key can be null.
            value = GetFirmwareVersion();
            versionInfo.Add(key, value);

            key = "OperatingSystemVersion";
            value = "Not Defined";
            OperatingSystem osInfo = Environment.OSVersion;
            if (osInfo != null)
            {
                value = osInfo.VersionString;
            }
            versionInfo.Add(key, value);

            key = "IISVersion";
            value = "Not Defined";
            // A version that cannot be found stays "Not Defined"; otherwise only the major and
            // minor parts are kept, for example "10.0".
            Version iisVersion = Helpers.GetIISVersion(ref m_Error);
            if (iisVersion != null)
            {
                value = string.Format("{0}.{1}", iisVersion.Major, iisVersion.Minor);
            }
            versionInfo.Add(key, value);

            // The connection string is built from this configuration's database section and used
            // only for the version query.
            string connectionString = Helpers.GetConnectionString(sysConfigInfo.DatabaseInfo);
            key = "SQLServerVersion";
            value = "Not Defined";
            value = Helpers.GetSQLServerVersion(connectionString, ref m_Error);
            versionInfo.Add(key, value);

            // legacy version numbers
            foreach (ComponentFile compFile in sysConfigInfo.ComponentFileList)
            {
                // The component's Type becomes the key, so the listed components decide what the
                // header shows.
                key = compFile.Type;
                value = "Not Defined";
                try
                {
                    // A missing or unreadable file keeps "Not Defined" instead of failing the
                    // whole list.
                    value = FileVersionInfo.GetVersionInfo(compFile.File).FileVersion;
                }
                catch (Exception)
                {
                    // keep value="Not Defined"
                }
                versionInfo.Add(key, value);
            }
            return versionInfo; 
        }

        /// <summary>
        /// Returns the controller's firmware version, or null with m_Error set when no system
        /// controller exists.
        /// </summary>
        public string GetFirmwareVersion()
        {
            string method = "GetFirmwareVersion";
            if (m_theController == null || m_theController.SystemController == null)
            {
                m_Error = "Invalid system controller object.";
                WorkflowMgr.LogMessage(MessageType.Error, m_Error, method);
                return null;
            }
            string firmwareVersion = "Not Defined";

            m_theController.SystemController.GetFirmwareVersion(out firmwareVersion);
            return firmwareVersion;
        }

        // legacy support for outdated client ------------
        //
        public bool EmailRunUpdated(string run)
        {
            string method = "EmailRunUpdated";
            SampleTrackingMgr.Run wcfRun = m_DBProvider.GetRunByFilter(FilterType.RunName, run);

            // 1-20-2015: the usage of cartID was different in 6.0.2 release
            // - and it would allow multiple runs per cartridge ID
            // - *need to set this anyway for legacy reasons (may not be worth doing this)*
            wcfRun.CartridgeID = wcfRun.CardInfo.Barcode;


            // The e-mail helper reports its failure through m_Error.
            if (!Helpers.SendEmailForRun(m_DBProvider, wcfRun, ref m_Error))
            {
                WorkflowMgr.LogMessage(MessageType.Error, m_Error, method);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Configures the instruments mobile service by settings its configuration
        /// to that of the configuration passed in.
        /// </summary>
        /// <param name="configuration">The configuration to use for the mobile service</param>
        /// <returns>True if the configuration of the mobile service was successful</returns>
        public bool ConfigureInstrumentMobileService(MobileServiceConfiguration configuration)
        {
            // m_instrumentMobileService is null when Initialize stopped early. The resulting
            // exception is caught and reported through m_Error, so the call returns false instead
            // of throwing.
            bool success = false;

            try
            {
                // Reconfigure the service.
                success = m_instrumentMobileService.Reconfigure(configuration, false);

                // The service's own error text is copied so that clients read it through Error.
                if (!success)
                {
                    m_Error = m_instrumentMobileService.Error;
                }
            }
            catch (Exception ex)
            {
                success = false;
                m_Error = ex.Message;
            }

            return success;
        }

        /// <summary>
        /// Retrieves the configuration being used by the instrument's mobile service.
        /// </summary>
        /// <returns>The configuration used by the instruments mobile service</returns>
        public MobileServiceConfiguration GetInstrumentMobileServiceConfiguration()
        {
            // Reads the forced fresh configuration rather than the running service, so the result
            // shows the stored settings. When the configuration cannot be read, null is returned
            // and m_Error holds the reason.
            MobileServiceConfiguration configuration = null;

            try
            {

                SystemConfiguration sysConfigInfo = nCounterServiceClient.GetConfiguration(ref m_Error, true);
                if (sysConfigInfo != null)
                {
                    configuration = new MobileServiceConfiguration
                    {
                        IsEnabled = sysConfigInfo.InstrumentMobileService.IsEnabled,
                        PublishStatus = sysConfigInfo.InstrumentMobileService.PublishStatus,
                        PushNotifications = sysConfigInfo.InstrumentMobileService.PushNotifications,
                        ServerPassword = sysConfigInfo.InstrumentMobileService.ServerPassword
                    };
                }

            }
            catch (Exception ex)
            {
                configuration = null;
                m_Error = ex.Message;
            }

            return configuration;
        }

        //Unique Xaml Names is a helper class that keeps the copied .xaml file names apart
        //Having a different Script Group that puts .xaml files of the same file name is "justified".
        // However, the linear copy of the .xaml/.wfp\.wfa files
        // must be mindful to not use the same file name for each.
        private class UniqueXamlNames
        {
            /// <summary>
            /// Names and counts are kept in parallel lists, so index i in one matches index i in
            /// the other, in first-seen order.
            /// </summary>
            private List<string> m_Names;
            private List<int> m_Counts;

            public UniqueXamlNames()
            {
                m_Names = new List<string>();
                m_Counts = new List<int>();
            }

            public int Count
            {
                get { return m_Names.Count; }
            }

            /// <summary>
            /// The index must be below Count; otherwise List throws ArgumentOutOfRangeException.
            /// </summary>
            public int GetCountAt(int index)
            {
                return m_Counts[index];
            }

            public string GetNameAt(int index)
            {
                return m_Names[index];
            }

            /// <summary>
            /// A linear, case-sensitive search finds an existing name. A new name is appended with
            /// count 1; a repeated one has its count raised. For example, tallying "A.XAML",
            /// "B.XAML", "A.XAML" gives names A and B with counts 2 and 1.
            /// </summary>
            public void Tally(string xamlName)
            {
                int index = m_Names.IndexOf(xamlName);
                if (index < 0)
                {
                    m_Names.Add(xamlName);
                    m_Counts.Add(1);
                }
                else
                {
                    m_Counts[index]++;
                }
            }
        }
    }
}
