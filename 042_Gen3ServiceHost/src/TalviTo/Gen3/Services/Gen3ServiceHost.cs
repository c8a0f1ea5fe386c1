/*
 * Runs as a Windows service that, on start, loads the system configuration once and opens a
 * monthly CSV event log, then hosts up to two WCF services: a database host and a workflow host.
 * Each host is either secure, built in code as a net.tcp binding with transport security and
 * certificates, or non-secure, built entirely from the exe's .config file. The configuration, log
 * path, assembly name and both hosts are static, and m_Error passes the last failure text from
 * helpers back to their callers. Initialize must set m_ExeAssembly and m_LogFile before anything
 * is written to the CSV log, and OnStop closes whichever hosts exist.
 */
#region

using System;
using System.Configuration;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Reflection;
using System.ServiceModel;
using System.ServiceModel.Configuration;
using System.ServiceModel.Description;
using System.ServiceModel.Security;
using System.ServiceProcess;
using System.Threading;
using System.Xml;
using System.Security.Cryptography.X509Certificates;
using log4net;
using log4net.Config;
#endregion

namespace TalviTo.Gen3.Services
{
    /// <summary>
    /// Program creates one instance and runs it, and because the hosts and configuration are static
    /// they are reached the same way from any code in the process.
    /// </summary>
    [RunInstaller(true)]
    public class Gen3ServiceHost : ServiceBase
    {
        #region member data

        private IContainer components = null;

        /// <summary>
        /// Assembly name, set at the start of Initialize; it names the log subfolder and prefixes
        /// error text sent to the Windows event log.
        /// </summary>
        private static string m_ExeAssembly = null;
        /// <summary>
        /// Full path of this month's CSV log, set by SetupLogFile; until then AppendEventLog cannot
        /// open a writer and its failure goes to the Windows event log instead.
        /// </summary>
        private static string m_LogFile = null;

        //Debug
        private int m_nSleep = 10;

        /// <summary>
        /// Last error text, set by the configuration read, certificate loading and the Open
        /// helpers, and read by their callers when reporting a false result.
        /// </summary>
        private string m_Error;

        #endregion

        #region static member data

        /// <summary>
        /// Replaced through ref parameters by the Open helpers; OnStop closes whatever these fields
        /// hold.
        /// </summary>
        internal static ServiceHost m_ServiceHostDatabase = null;
        internal static ServiceHost m_ServiceHostWorkflow = null;
        /// <summary>
        /// Loaded once by GetConfiguration and read throughout startup; WriteHeader and the
        /// OpenXxxService methods assume it is non-null.
        /// </summary>
        private static Core.SystemConfiguration m_SysConfigInfo = null;

        #endregion

        #region Constructors

        public Gen3ServiceHost()
        {
            InitializeComponent();
            m_nSleep = 10; //Used for debug only
        }

        #endregion

        #region Configurations

        /// <summary>
        /// Reads the settings only on the first call and caches them; when the read returns null,
        /// Initialize reports m_Error and aborts startup.
        /// </summary>
        public Gen3.Core.SystemConfiguration GetConfiguration()
        {
            if (m_SysConfigInfo == null)
            {
                m_SysConfigInfo = Core.SystemConfiguration.ReadSettings(ref m_Error);
            }

            return m_SysConfigInfo;
        }

        #endregion

        #region Logging

        /// <summary>
        /// Opens the log in append mode and disposes it after each line, so every row reaches disk
        /// at once; any I/O failure is sent to the Windows Application log rather than thrown.
        /// </summary>
        public static void AppendEventLog(string msg)
        {
            string error = "";

            try
            {
                using (StreamWriter sw = new StreamWriter(m_LogFile, true))
                {
                    sw.WriteLine(msg);
                    sw.Flush();
                }
            }
            catch (System.Exception e)
            {
                error = string.Format("{0}-{1}", m_ExeAssembly, e.Message);
                WriteToEventLog(error, EventLogEntryType.Error);
            }

        }

        /// <summary>
        /// Prefixes the message with the local time as yyyyMMdd HH:mm:ss.fff and a comma, so each
        /// row has the timestamp as its first CSV column.
        /// </summary>
        public static void RecordEvent(string msg)
        {
            string error = "";

            try
            {
                string now = DateTime.Now.ToString("yyyyMMdd HH:mm:ss.fff");
                error = string.Format("{0}, {1}", now, msg);

                AppendEventLog(error);
            }
            catch (System.Exception e)
            {
                error = string.Format("{0}-{1}", m_ExeAssembly, e.Message);
                WriteToEventLog(error, EventLogEntryType.Error);
            }
        }

        /// <summary>
        /// Runs only when the log file does not exist yet, so with one file per month the header
        /// and configuration summary appear once per month; the first RecordEvent creates the file,
        /// and later restarts in the same month skip all of this.
        /// </summary>
        private void WriteHeader()
        {
            if (File.Exists(m_LogFile)) return;
    
            string error = "";
            string msg = "";

            // Column titles; RecordEvent still puts a timestamp in front of them like any other
            // row.
            error = "Event, Description";
            RecordEvent(error);

            error = string.Format("Initialize, {0} database service configuration file loaded", 
                                   Core.SystemConfiguration.Gen3RegKey);
            RecordEvent(error);
            error = string.Format("Debug={0}, StartupWaitTime={1}ms",
                                   m_SysConfigInfo.ServiceHostInfo.Debug,
                                   m_SysConfigInfo.ServiceHostInfo.StartupWaitTime);
            RecordEvent(error);
            error = string.Format("CertificateType={0}",
                                   m_SysConfigInfo.CertificateInfo.CertType);
            RecordEvent(error);

            msg = "Database";
            WriteServiceInfo(msg, m_SysConfigInfo.DatabaseServiceInfo.WcfService);
            msg = "Workflow";
            WriteServiceInfo(msg, m_SysConfigInfo.WorkflowServiceInfo.WcfService);
        }

        /// <summary>
        /// Writes three rows per service (summary, binding, reader quotas), using the ToString
        /// output of the configuration types.
        /// </summary>
        private void WriteServiceInfo(string service, Core.WcfService wcfService)
        {
            string error = "";

            error = string.Format("{0}, {1}", service,
                                   wcfService.ToString());
            RecordEvent(error);

            error = string.Format("{0}, NetTcpBinding={1}",service, 
                                   wcfService.NetTcpBinding.ToString());
            RecordEvent(error);

            error = string.Format("{0}, ReadQuotas={1}",service,
                                   wcfService.NetTcpBinding.ReaderQuotas.ToString());
            RecordEvent(error);
        }

        /// <summary>
        /// Dumps every service declared in the system.serviceModel section of the exe's .config:
        /// name, behavior, base addresses and endpoints, then a separator row and a blank row.
        /// </summary>
        private void WriteServiceConfigurations()
        {
            string error = "";

            System.Configuration.Configuration config = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
            var serviceModel = ServiceModelSectionGroup.GetSectionGroup(config);
            ServicesSection servicesSection = serviceModel.Services;

            foreach (ServiceElement svc in servicesSection.Services)
            {
                error = string.Format("****************Service={0}******************", svc.Name);
                RecordEvent(error);
                error = string.Format("Behavior={0}", svc.BehaviorConfiguration);
                RecordEvent(error);

                // A service element may omit the host element or its base addresses, so both are
                // checked before iterating.
                if (svc.Host != null)
                {
                    error = "";
                    if (svc.Host.BaseAddresses != null)
                    {
                        foreach (BaseAddressElement bse in svc.Host.BaseAddresses)
                        {
                            error += string.Format("BaseAddress={0}", bse.BaseAddress);
                            RecordEvent(error);
                        }
                    }
                }

                if (svc.Endpoints != null)
                {
                    error = "";
                    foreach (ServiceEndpointElement ep in svc.Endpoints)
                    {
                        error = string.Format("Endpoint: Name={0}, Binding={1}, BindingConfiguration={2}, Contract={3}",
                                               ep.Name, ep.Binding, ep.BindingConfiguration, ep.Contract);
                        RecordEvent(error);
                    }
                }

                error = string.Format("**********************************", svc.Name);
                RecordEvent(error);
                // Blank row keeps consecutive services visually apart in the CSV.
                RecordEvent("");
            }
        }

        #endregion

        #region service hosting

        /// <summary>
        /// Skips null hosts and hosts that are already closed, so calling it twice for the same
        /// host is harmless.
        /// </summary>
        protected void CloseServiceHost(ServiceHost sh)
        {
            if (sh != null && (sh.State != CommunicationState.Closed))
            {
                sh.Close();
                sh = null;
            }
        }

        /// <summary>
        /// Copies the five configured limits onto a new quotas object, replacing every binding
        /// default for depth, string, array, read and name-table sizes.
        /// </summary>
        protected void CreateNetTcpReadQuotas(NetTcpBinding netTcp, Gen3.Core.ReadQuotas rq)
        {
            netTcp.ReaderQuotas = new XmlDictionaryReaderQuotas();
            netTcp.ReaderQuotas.MaxDepth = rq.MaxDepth;
            netTcp.ReaderQuotas.MaxStringContentLength = rq.MaxStringContentLength;
            netTcp.ReaderQuotas.MaxArrayLength = rq.MaxArrayLength;
            netTcp.ReaderQuotas.MaxBytesPerRead = rq.MaxBytesPerRead;
            netTcp.ReaderQuotas.MaxNameTableCharCount = rq.MaxNameTableCharCount;
        }

        /// <summary>
        /// Builds the binding used by the secure hosts from the configured sizes and timeouts; each
        /// timeout is a count of minutes, so 5 gives 00:05:00, while -1 means TimeSpan.MaxValue.
        /// </summary>
        protected NetTcpBinding CreateNetTcpBinding(Gen3.Core.WcfService serviceInfo)
        {
            int interval = 0;

            NetTcpBinding netTcp = new NetTcpBinding();
            // The same binding name is used for both the database and workflow hosts.
            netTcp.Name = "nCounterTcpBinding";
            netTcp.MaxConnections = serviceInfo.NetTcpBinding.MaxConnections;
            netTcp.MaxBufferSize = serviceInfo.NetTcpBinding.MaxBufferSize;
            netTcp.MaxReceivedMessageSize = serviceInfo.NetTcpBinding.MaxReceivedMessageSize;
            netTcp.MaxBufferPoolSize = serviceInfo.NetTcpBinding.MaxBufferPoolSize;

            interval = serviceInfo.NetTcpBinding.OpenTimeout;
            // Only -1 is treated as unlimited; any other value, including 0, goes through
            // FromMinutes, so 0 yields a zero timeout.
            if (interval == -1)
            {
                netTcp.OpenTimeout = TimeSpan.MaxValue;
            }
            else
            {
                netTcp.OpenTimeout = TimeSpan.FromMinutes(interval);
            }

            interval = serviceInfo.NetTcpBinding.SendTimeout;
            if (interval == -1)
            {
                netTcp.SendTimeout = TimeSpan.MaxValue;
            }
            else
            {
                netTcp.SendTimeout = TimeSpan.FromMinutes(interval);
            }

            interval = serviceInfo.NetTcpBinding.ReceiveTimeout;
            if (interval == -1)
            {
                netTcp.ReceiveTimeout = TimeSpan.MaxValue;
            }
            else
            {
                netTcp.ReceiveTimeout = TimeSpan.FromMinutes(interval);
            }

            // Secure services use transport security with client certificates, which is why
            // OpenSecureDatabase and OpenSecureWorkflow must also attach a service certificate.
            if (!serviceInfo.IsSecure)
            {
                netTcp.Security.Mode = SecurityMode.None;
                netTcp.Security.Transport.ClientCredentialType = TcpClientCredentialType.None;
            }
            else
            {
                netTcp.Security.Mode = SecurityMode.Transport;
                netTcp.Security.Transport.ClientCredentialType = System.ServiceModel.TcpClientCredentialType.Certificate;
            }

            CreateNetTcpReadQuotas(netTcp, serviceInfo.NetTcpBinding.ReaderQuotas);
            return netTcp;
        }

        protected Uri[] CreateBaseAddresses(string host, int port, Type myServiceType)
        {
            string uri = string.Format("net.tcp://{0}:{1}/{2}", host, port, myServiceType.Name);
            Uri baseAddress = new Uri(uri);
            Uri[] baseAddresses = new Uri[] { baseAddress };
            return baseAddresses;
        }

        /// <summary>
        /// Combines PfxPath and PfxFile with a backslash and loads the PFX with its private key
        /// password; a missing file returns null with m_Error set, which the caller treats as
        /// failure.
        /// </summary>
        protected X509Certificate2 CreateServiceCertificateFromFile(Core.SystemCertificate certInfo )
        {
            string path = string.Format("{0}\\{1}", certInfo.PfxPath, certInfo.PfxFile);
            if (!File.Exists(path))
            {
                m_Error = string.Format("System certificate file '{0}' does not exist", path);
                return null;
            }

            X509Certificate2 cert = new X509Certificate2(path, certInfo.PrivateKeyPwd);
            return cert;
        }

        /// <summary>
        /// Searches LocalMachine\My by subject name with validOnly false, so expired or untrusted
        /// certificates also match, and the first match is used; when nothing matches, indexing the
        /// empty collection throws and the calling OpenSecure method catches it.
        /// </summary>
        protected X509Certificate2 CreateServiceCertificateFromStore(Core.SystemCertificate certInfo)
        {
            X509Store store = new X509Store(StoreName.My, StoreLocation.LocalMachine);
            store.Open(OpenFlags.ReadOnly);
            X509Certificate2Collection certs = store.Certificates.Find(X509FindType.FindBySubjectName, certInfo.Subject, false);
            store.Close();

            return certs[0];
        }

        /// <summary>
        /// Caps each host at 100 concurrent sessions and 100 concurrent calls in place of the WCF
        /// defaults.
        /// </summary>
        protected void AddServiceBehaviors(ServiceHost sh)
        {
            ServiceThrottlingBehavior stb = new ServiceThrottlingBehavior();
            stb.MaxConcurrentSessions = 100;
            stb.MaxConcurrentCalls = 100;

            sh.Description.Behaviors.Add(stb);
        }

        /// <summary>
        /// Replaces the database host: closes any existing one, builds the binding and a base
        /// address from this machine's DNS name and the configured port, adds two contracts,
        /// attaches the service certificate, sets client certificate checks and opens. Returns
        /// false with m_Error set on any failure, and exceptions are also written to the Windows
        /// event log.
        /// </summary>
        protected bool OpenSecureDatabase(
            ref ServiceHost sh, 
            Type myServiceType, 
            Core.DatabaseService serviceInfo,
            Core.SystemCertificate certInfo)
        {
            try
            {
                if (sh != null)
                {
                    sh.Close();
                }

                NetTcpBinding netTcp = CreateNetTcpBinding(serviceInfo.WcfService);
                // GetHostEntry("") resolves the local machine, so clients must reach the service
                // by this machine's host name.
                Uri[] baseAddresses = CreateBaseAddresses(
                    Dns.GetHostEntry("").HostName,
                    serviceInfo.WcfService.Port,
                    myServiceType);

                sh = new ServiceHost(myServiceType, baseAddresses);
                AddServiceBehaviors(sh);

                Type TContract = typeof(Database.ISystemAccountMgr);
                // An empty relative address puts each endpoint at the base address; both contracts
                // share one binding instance and so one listener.
                sh.AddServiceEndpoint(TContract, netTcp, "");

                TContract = typeof(Database.IProcessMgr);
                sh.AddServiceEndpoint(TContract, netTcp, "");

                // CertType is compared with the enum name as a string; any value other than "File"
                // takes the certificate store path.
                if (certInfo.CertType == Core.SystemCertificate.CertificateType.File.ToString())
                {
                    sh.Credentials.ServiceCertificate.Certificate =
                    CreateServiceCertificateFromFile(certInfo);
                }
                else
                {
                    sh.Credentials.ServiceCertificate.Certificate =
                    CreateServiceCertificateFromStore(certInfo);
                }
                // Only the file path returns null here; returning at this point leaves sh created
                // but not opened.
                if (sh.Credentials.ServiceCertificate.Certificate == null)
                {
                    m_Error = "Failed to create certificate.";
                    return false;
                }

                // PeerOrChainTrust accepts a client certificate that is in the trusted people
                // store or chains to a trusted root; with revocation set to NoCheck, no revocation
                // lookup is made.
                sh.Credentials.ClientCertificate.Authentication.CertificateValidationMode =
                X509CertificateValidationMode.PeerOrChainTrust;

                sh.Credentials.ClientCertificate.Authentication.RevocationMode =
                X509RevocationMode.NoCheck;

                sh.Open();
            }
            catch (Exception e)
            {
                m_Error = string.Format("Failed to open a secure {0} database service connection - {1}",
                                        Core.SystemConfiguration.Gen3RegKey,
                                        e.Message);
                Gen3ServiceHost.WriteToEventLog(m_Error, EventLogEntryType.Error);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Same sequence as OpenSecureDatabase, but the host exposes only the workflow contract,
        /// and its failure text names the workflow service.
        /// </summary>
        protected bool OpenSecureWorkflow(
            ref ServiceHost sh,
            Type myServiceType,
            Core.WorkflowService serviceInfo,
            Core.SystemCertificate certInfo)
        {
            try
            {
                if (sh != null)
                {
                    sh.Close();
                }
                NetTcpBinding netTcp = CreateNetTcpBinding(serviceInfo.WcfService);
                Uri[] baseAddresses = CreateBaseAddresses(
                    Dns.GetHostEntry("").HostName,
                    serviceInfo.WcfService.Port,
                    myServiceType);

                sh = new ServiceHost(myServiceType, baseAddresses);
                AddServiceBehaviors(sh);

                Type TContract = typeof(Instrument.IWorkflowMgr);
                sh.AddServiceEndpoint(TContract, netTcp, "");

                if (certInfo.CertType == Core.SystemCertificate.CertificateType.File.ToString())
                {
                    sh.Credentials.ServiceCertificate.Certificate =
                    CreateServiceCertificateFromFile(certInfo);
                }
                else
                {
                    sh.Credentials.ServiceCertificate.Certificate =
                    CreateServiceCertificateFromStore(certInfo);
                }
                if (sh.Credentials.ServiceCertificate.Certificate == null)
                {
                    m_Error = "Failed to create certificate.";
                    return false;
                }

                sh.Credentials.ClientCertificate.Authentication.CertificateValidationMode =
                X509CertificateValidationMode.PeerOrChainTrust;

                sh.Credentials.ClientCertificate.Authentication.RevocationMode =
                X509RevocationMode.NoCheck;

                sh.Open();
            }
            catch (Exception e)
            {
                m_Error = string.Format("Failed to open a secure {0} workflow service connection - {1}",
                                         Core.SystemConfiguration.Gen3RegKey,
                                         e.Message);
                Gen3ServiceHost.WriteToEventLog(m_Error, EventLogEntryType.Error);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Non-secure path: no base addresses are passed, so WCF takes the endpoints, addresses and
        /// bindings from the .config service element whose name matches the service type. Returns
        /// false with m_Error set, while the Windows event log receives only the exception message.
        /// </summary>
        protected bool Open(ref ServiceHost sh, Type myServiceType)
        {
            try
            {
                if (sh != null)
                {
                    sh.Close();
                }

                sh = new ServiceHost(myServiceType, new Uri[0]);
                // With no configured endpoints the loop body never runs, so Endpoints[0] is not
                // evaluated.
                foreach (ServiceEndpoint ep in sh.Description.Endpoints) ep.Binding = sh.Description.Endpoints[0].Binding; // one listener per address: Mono wants one binding instance for the contracts at an address
                sh.Open();
            }
            catch (Exception e)
            {
                m_Error = string.Format("Failed to open a non-secure {0} service connection - {1}",
                                        Core.SystemConfiguration.Gen3RegKey,
                                        e.Message);
                Gen3ServiceHost.WriteToEventLog(e.Message, EventLogEntryType.Error);
                return false;
            }
            return true;
        }

        #endregion

        #region the main part

        /// <summary>
        /// create a logfile folder YYYY-MM
        /// </summary>
        /// <param name="folder"></param>
        /// <returns></returns>
        private bool SetupLogFile(string folder)
        {
            try
            {
                // The folder is LogFolder\assembly name\yyyy-MM and the file is
                // yyyy-MM_EventLog.csv, so a new file is chosen only when this runs, i.e. at
                // service start.
                DateTime dt = DateTime.Now;
                string yyyymm = dt.ToString("yyyy-MM");
                string path = string.Format("{0}\\{1}\\{2}",folder, m_ExeAssembly, yyyymm);
                if (!Directory.Exists(path))
                {
                    Directory.CreateDirectory(path);
                }
                m_LogFile = string.Format("{0}\\{1}_EventLog.csv", path, yyyymm);
            }
            catch (System.Exception e)
            {
                m_Error = string.Format("Failed to setup ServiceHost logging - {0}", e.Message);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Returns false without logging when the database service is disabled; otherwise it
        /// chooses the secure or non-secure host by IsSecure, hosts SampleTrackingMgr either way,
        /// and writes one success or error row labelled with the path taken.
        /// </summary>
        private bool OpenDatabaseService()
        {
            bool rc = true;
            string error = "";
            string func = "OpenDatabaseService";

            if (!m_SysConfigInfo.DatabaseServiceInfo.WcfService.IsEnabled) return false;

            if (m_SysConfigInfo.DatabaseServiceInfo.WcfService.IsSecure)
            {
                func = "OpenSecureDatabase";
                rc = OpenSecureDatabase(ref m_ServiceHostDatabase,
                                        typeof(Database.SampleTrackingMgr),
                                        m_SysConfigInfo.DatabaseServiceInfo,
                                        m_SysConfigInfo.CertificateInfo);

                if (!rc)
                {
                    error = string.Format("{0}: Error={1}", func, m_Error);
                    Gen3ServiceHost.RecordEvent(error);
                    return false;
                }

                error = string.Format("{0}: {1} database service secure connection established.",
                                       func, Core.SystemConfiguration.Gen3RegKey);
                Gen3ServiceHost.RecordEvent(error);
            }
            else
            {
                func = "OpenDatabase";
                rc = Open(ref m_ServiceHostDatabase, typeof(Database.SampleTrackingMgr));

                if (!rc)
                {
                    error = string.Format("{0}: Error={1}", func, m_Error);
                    Gen3ServiceHost.RecordEvent(error);
                    return false;
                }

                error = string.Format("{0}: {1} database service connection established.",
                                       func, Core.SystemConfiguration.Gen3RegKey);
                Gen3ServiceHost.RecordEvent(error);
            }
            return true;
        }

        /// <summary>
        /// Same flow as OpenDatabaseService for the workflow host, which always uses WorkflowMgr as
        /// the service type.
        /// </summary>
        private bool OpenWorkflowService()
        {
            bool rc = true;
            string error = "";
            string func = "OpenWorkflowService";

            if ( !m_SysConfigInfo.WorkflowServiceInfo.WcfService.IsEnabled) return false;

            if (m_SysConfigInfo.WorkflowServiceInfo.WcfService.IsSecure)
            {
                func = "OpenSecureWorkflow";
                rc = OpenSecureWorkflow(ref m_ServiceHostWorkflow,
                                        typeof(Instrument.WorkflowMgr),
                                        m_SysConfigInfo.WorkflowServiceInfo,
                                        m_SysConfigInfo.CertificateInfo);

                if (!rc)
                {
                    error = string.Format("{0}: Error={1}", func, m_Error);
                    Gen3ServiceHost.RecordEvent(error);
                    return false;
                }

                error = string.Format("{0}: {1} workflow service secure connection established.",
                                       func, Core.SystemConfiguration.Gen3RegKey);
                Gen3ServiceHost.RecordEvent(error);
            }
            else
            {
                func = "OpenWorkflow";
                rc = Open(ref m_ServiceHostWorkflow, typeof(Instrument.WorkflowMgr));

                if (!rc)
                {
                    error = string.Format("{0}: Error={1}", func, m_Error);
                    Gen3ServiceHost.RecordEvent(error);
                    return false;
                }

                error = string.Format("{0}: {1} workflow service connection established.",
                                       func, Core.SystemConfiguration.Gen3RegKey);
                Gen3ServiceHost.RecordEvent(error);
            }
            return true;
        }

        /// <summary>
        /// Startup order matters: assembly name, then configuration, then log path, then header,
        /// because each step uses fields set by the ones before it. The results of opening the two
        /// hosts are ignored, so the service keeps running when one fails, and the failure shows
        /// only in the logs.
        /// </summary>
        private bool Initialize()
        {
            // Fixed pause of m_nSleep milliseconds, 10 as set in the constructor.
            Thread.Sleep(m_nSleep); //Debug

            m_ExeAssembly = Assembly.GetExecutingAssembly().GetName().Name;
            XmlConfigurator.Configure(); // Configure log4net using the .config file.

            m_SysConfigInfo = GetConfiguration();
            if (m_SysConfigInfo == null)
            {
                WriteToEventLog(m_Error, EventLogEntryType.Error);
                return false;
            }

            if (!SetupLogFile(m_SysConfigInfo.FolderInfo.LogFolder))
            {
                WriteToEventLog(m_Error, EventLogEntryType.Error);
                return false;
            }
            WriteHeader();

            // In debug mode the service waits StartupWaitTime milliseconds before opening any
            // host.
            if (m_SysConfigInfo.ServiceHostInfo.Debug)
            {
                Thread.Sleep(m_SysConfigInfo.ServiceHostInfo.StartupWaitTime);
            }

            // The .config dump is written only when CertType is not the name "None".
            if (m_SysConfigInfo.CertificateInfo.CertType != Core.SystemCertificate.CertificateType.None.ToString())
            {
                WriteServiceConfigurations();
            }

            // The database host opens before the workflow host; each opens independently, so one
            // failing does not stop the other.
            OpenDatabaseService();
            OpenWorkflowService();

            return true;
        }

        #endregion

        #region System Operation

        /// <summary>
        /// Run when service starts
        /// </summary>
        /// <param name="args"></param>
        protected override void OnStart(string[] args)
        {
            // Initialize runs synchronously and its result is ignored, so any startup wait delays
            // OnStart's return to the service control manager.
            Initialize();
        }

        /// <summary>
        /// Run when service stops
        /// </summary>
        protected override void OnStop()
        {
            // A host that was never created is null and is skipped by CloseServiceHost.
            CloseServiceHost(m_ServiceHostDatabase);
            CloseServiceHost(m_ServiceHostWorkflow);
        }

        #endregion

        #region Error Handling

        /// <summary>
        /// Writes to the Application log under the assembly's title as the source; every exception
        /// is swallowed, so a failure here (for example, a missing AssemblyTitle attribute) loses
        /// the message rather than throwing.
        /// </summary>
        internal static void WriteToEventLog(string sMsg, EventLogEntryType nType)
        {
            try
            {
                Assembly assembly = Assembly.GetExecutingAssembly();
                AssemblyTitleAttribute title = (AssemblyTitleAttribute)Attribute.GetCustomAttribute(assembly, typeof(AssemblyTitleAttribute));

                EventLog myLog = new EventLog();
                myLog.Log = "Application";
                myLog.Source = title.Title;
                myLog.WriteEntry(sMsg, nType);
            }
            catch (System.Exception) { }
        }

        #endregion

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.ServiceName = "Gen3ServiceHost";
        }

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #endregion

    }


}
