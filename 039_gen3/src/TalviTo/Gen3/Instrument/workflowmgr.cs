/*
 * Hosts the IWorkflowMgr WCF service as one shared instance that loads system configuration and a
 * file logger when constructed. Every other contract operation except GetError is then forwarded
 * to the ServiceControl singleton. Configuration, logger and controller sit in static fields, and
 * the controller is assigned only after ReadConfiguration succeeds. Startup, OpenDrawer,
 * CloseDrawer, StartRun and ServToolWorkflowStart first ask the controller to set its callback
 * channel before starting work. Construction and configuration failures are logged and kept as
 * text for GetError rather than thrown.
 */
using System;
using System.Diagnostics;
using System.Collections.Generic;
using System.ServiceModel;
using System.Web.Http;
using TalviTo.Gen3.Core;

namespace TalviTo.Gen3.Instrument
{
    /// <summary>
    /// Single instance mode makes one object serve all sessions. Reentrant lets an operation call
    /// out on a callback channel without deadlocking on its own lock.
    /// UseSynchronizationContext=false keeps calls off any host UI context. Exception details are
    /// sent to clients inside faults.
    /// </summary>
    [ServiceBehavior(IncludeExceptionDetailInFaults = true,
                     InstanceContextMode = InstanceContextMode.Single,
                     ConcurrencyMode = ConcurrencyMode.Reentrant,
                     UseSynchronizationContext = false)]
    public class WorkflowMgr : IWorkflowMgr
    {
        /// <summary>
        /// Component name passed to Logger.Initialize.
        /// </summary>
        static private readonly string m_ComponentName = "WorkflowService";

        /// <summary>
        /// Static, so GetConfiguration loads it once per AppDomain and every later call reuses it.
        /// </summary>
        static SystemConfiguration m_ConfigInfo = null;

        /// <summary>
        /// Last error text returned by GetError; stays null until some step records an error.
        /// </summary>
        String m_Error;

        static Logger m_Logger;

        /// <summary>
        /// Shared controller that the operations delegate to; null until a constructor gets past
        /// ReadConfiguration.
        /// </summary>
        static ServiceControl m_ServiceController = null;

        public WorkflowMgr()
        {
            string MethodName = "WorkflowMgr()";

            // Clears the shared logger, so LogMessage drops messages until ReadConfiguration
            // creates a new one.
            m_Logger = null;

            try
            {
                // Initialize System Configuration Info
                if (!ReadConfiguration())
                    return;

                // Reached only when configuration and logger are ready; on an early return this
                // field keeps whatever it held before.
                m_ServiceController = ServiceControl.Instance;
            }
            catch (System.Exception e)
            {
                // The exception is recorded and logged, and construction still completes normally.
                m_Error = e.ToString();
                LogMessage(MessageType.Error, m_Error, MethodName);
            }
        }

        /// <summary>
        /// Returns true only when configuration loaded and the logger initialized; any failure is
        /// reported and gives false.
        /// </summary>
        bool ReadConfiguration()
        {
            string MethodName = "ReadConfiguration";
            string SimulationMsg = "";

            try
            {
                m_ConfigInfo = GetConfiguration();
                if (m_ConfigInfo == null)
                {
                    // The logger does not exist yet, so the Windows event log receives the text
                    // that ReadSettings left in m_Error.
                    Logger.WriteToEventLog(m_Error, EventLogEntryType.Error);
                    return false;
                }

                // Created only after configuration exists, because its log folder comes from that
                // configuration.
                m_Logger = new Logger();
                if (!m_Logger.Initialize(m_ConfigInfo.FolderInfo.LogFolder, m_ComponentName))
                {
                    Logger.WriteToEventLog(m_Error, EventLogEntryType.Error);
                    return false;
                }

                // Records the simulation and process settings once at startup; the OEM field is a
                // fixed literal.
                SimulationMsg = String.Format("Simulation: OEM={0}, ReadBarcode={1}, PostHyb={2}, Scan={3}, Rescan={4}, SystemReset={5}",
                                "Unknown",
                                m_ConfigInfo.SimulateInfo.SimulateBarcodeRead,
                                m_ConfigInfo.SimulateInfo.SimulatePostHyb,
                                m_ConfigInfo.SimulateInfo.SimulateScan,
                                m_ConfigInfo.WorkflowServiceInfo.ScanProcessInfo.AllowRescan,
                                m_ConfigInfo.WorkflowServiceInfo.SystemResetProcessInfo.Include);

                LogMessage(MessageType.Info, SimulationMsg, MethodName);

                return true;
            }
            catch (System.Exception e)
            {
                m_Error = e.ToString();
                LogMessage(MessageType.Error, m_Error, MethodName);
                return false;
            }
        }

        /// <summary>
        /// Returns true on both branches, and every caller ignores the result.
        /// </summary>
        bool InitializeClientCallbackChannel()
        {
            if (m_ServiceController != null)
            {
                m_ServiceController.SetCallbackChannel();
                return true;
            }
            else
                return true;
        }

        /// <summary>
        /// Static, so other code can log through this service. It drops the message when no logger
        /// exists and swallows logging exceptions, so a logging failure never reaches the caller.
        /// </summary>
        public static void LogMessage(MessageType type, String msg, string methodName)
        {
            if (m_Logger == null)
            {
                return;
            }

            try
            {
                m_Logger.LogMessage(type, msg, methodName);
            }
            catch (System.Exception)
            {
            }
        }

        /// <summary>
        /// Same as the overload above, without a method name.
        /// </summary>
        public static void LogMessage(MessageType type, String msg)
        {
            if (m_Logger == null)
            {
                return;
            }

            try
            {
                m_Logger.LogMessage(type, msg);
            }
            catch (System.Exception)
            {
            }
        }

        public String GetError()
        {
            return m_Error;
        }

        public static Logger Logger {get {return m_Logger;} }

        #region "IWorkflowMgr interface"
        /// <summary>
        /// Not part of the IWorkflowMgr contract. It reads settings lazily and caches them,
        /// ReadSettings reports problems through m_Error, and a null result is retried on the next
        /// call.
        /// </summary>
        public SystemConfiguration GetConfiguration()
        {
            if (m_ConfigInfo == null)
            {
                m_ConfigInfo = SystemConfiguration.ReadSettings(ref m_Error);
            }
            return m_ConfigInfo;
        }

        /// <summary>
        /// One-way in the contract, so the client does not wait and exceptions here never reach it
        /// as faults.
        /// </summary>
        public void Startup()
        {
            InitializeClientCallbackChannel();
            m_ServiceController.Startup();
        }

        /// <summary>
        /// These members pass straight through to the controller; if construction left it null,
        /// they throw.
        /// </summary>
        public bool RebootComputer()
        {
            return m_ServiceController.RebootComputer();
        }

        public bool Shutdown(bool hwShutDown)
        {
            return m_ServiceController.Shutdown(hwShutDown);
        }

        public bool ShutdownComputer()
        {
            return m_ServiceController.ShutdownComputer();
        }

        public bool CancelBottleBarcodeRead()
        {
            return m_ServiceController.CancelBottleBarcodeRead();
        }

        public StateType ClearCriticalHardware(String overrideCode)
        {
            return m_ServiceController.ClearCriticalHardware(overrideCode);
        }

        public StateType VerifyOverrideCode(string overrideCode)
        {
            return m_ServiceController.VerifyOverrideCode(overrideCode);
        }

        /// <summary>
        /// The barcode comes back through the out parameter, alongside the returned event data.
        /// </summary>
        public EventDataType ReadBarcode(BottleType type, out String barcode)
        {
            return m_ServiceController.ReadBarcode(type, out barcode);
        }

        public StateType IsDrawerOpen()
        {
            return m_ServiceController.IsDrawerOpen();
        }

        public StateType IsDrawerLocked()
        {
            return m_ServiceController.IsDrawerLocked();
        }

        public StateType IsBottleLow(BottleType type)
        {
            return m_ServiceController.IsBottleLow(type);
        }

        public StateType IsWasteBottleFull()
        {
            return m_ServiceController.IsWasteBottleFull();
        }

        public StateType IsBottlePresent(BottleType type)
        {
            return m_ServiceController.IsBottlePresent(type);
        }

        public void OpenDrawer()
        {
            InitializeClientCallbackChannel();
            m_ServiceController.OpenDrawer();
        }

        public void CloseDrawer(bool readBarcode)
        {
            InitializeClientCallbackChannel();
            m_ServiceController.CloseDrawer(readBarcode);
        }

        public void SetCriticalJamOnClose()
        {
            m_ServiceController.SetCriticalJamOnClose();
        }

        public void StartRun(Run run)
        {
            InitializeClientCallbackChannel();
            m_ServiceController.StartRun(run);
        }

        public void AbortRun(Run run)
        {
            m_ServiceController.AbortRun(run);
        }

        public void ResumeRun()
        {
            m_ServiceController.ResumeRun();
        }
        public void PauseRun()
        {
            m_ServiceController.PauseRun();
        }

        public RunProcessTime GetCurrentProcessingTime()
        {
            return m_ServiceController.GetCurrentProcessingTime();
        }

        public void ServToolWorkflowStart(Run run)
        {
            InitializeClientCallbackChannel();
            m_ServiceController.ServToolWorkflowStart(run);
        }

        public void ServToolWorkflowCancel()
        {
            m_ServiceController.ServToolWorkflowCancel();
        }

        public void ServToolWorkflowPause()
        {
            m_ServiceController.ServToolWorkflowPause();
        }

        public void ServToolWorkflowResume()
        {
            m_ServiceController.ServToolWorkflowResume();
        }

        public Dictionary<string, string> GetSystemInformation()
        {
            return m_ServiceController.GetSystemInformation();
        }

        /// <summary>
        /// Opens the P&A valves for 10 seconds, and then turns off the pump
        /// 
        /// Only calls the HW service command to do ther work
        /// </summary>
        public bool OpenClamp()
        {
            return m_ServiceController.OpenClamp();
        }

        /// <summary>
        /// Closes the P&A valves and applies suction for 60 seconds when opening the 
        /// clamp, so that the clamp closes.
        /// 
        /// This method bypasses all the safety measures (checking that the door is closed, etc)
        /// 
        /// Only calls the HW service command to do ther work
        /// </summary>
        public bool CloseClamp()
        {
            return m_ServiceController.CloseClamp();
        }

        /// <summary>
        /// Returns whether the system is ready for a run.
        /// </summary>
        public bool IsSystemReady()
        {
            // Reads a controller property rather than calling a method.
            return m_ServiceController.IsSystemReady;
        }

		public EventDataType GetOperationStatus()
		{
			return m_ServiceController.OperationStatus;
		}

        /// <summary>
        /// Adds a Log Sought Email request to the email queue
        /// </summary>
        public bool EmailRunUpdated(string run)
        {
            return m_ServiceController.EmailRunUpdated(run);
        }

        /// <summary>
        /// Configure the Instrument Mobile Service instance
        /// </summary>
        public bool ConfigureInstrumentMobileService(MobileServiceConfiguration configuration)
        {
            // On failure, the controller's Error text is copied into m_Error so a later GetError
            // can report it; success leaves m_Error unchanged.
            bool status = m_ServiceController.ConfigureInstrumentMobileService(configuration);
            if (!status)
            {
                m_Error = m_ServiceController.Error;
            }
            return status;
        }

        /// <summary>
        /// Gets the Instrument Mobile Service (IMS) configuration.
        /// </summary>
        public MobileServiceConfiguration GetInstrumentMobileServiceConfiguration()
        {
            return m_ServiceController.GetInstrumentMobileServiceConfiguration();
        }

        #endregion

    }
}
