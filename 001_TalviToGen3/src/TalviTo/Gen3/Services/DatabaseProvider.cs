using System;
using System.Net;
using System.ServiceModel;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Linq;

using TalviTo.Gen3.Core;
using TalviTo.Gen3.Services.SampleTrackingMgr;

namespace TalviTo.Gen3.Services
{
    using TalviTo.Gen3.Database;
    using TalviTo.Gen3.Instrument;
    using Run = TalviTo.Gen3.Database.Run;
    using ActiveFilterType = TalviTo.Gen3.Services.SampleTrackingMgr.ActiveFilterType;
    using AssayFilterType = TalviTo.Gen3.Services.SampleTrackingMgr.AssayFilterType;
    using BottleClassType = TalviTo.Gen3.Database.BottleClassType;
    using ConfigurationType = TalviTo.Gen3.Database.ConfigurationType;
    using ConsumableClassType = TalviTo.Gen3.Services.SampleTrackingMgr.ConsumableClassType;
    using DateFilterType = TalviTo.Gen3.Services.SampleTrackingMgr.DateFilterType;
    using FileType = TalviTo.Gen3.Services.SampleTrackingMgr.FileType;
    using Role = TalviTo.Gen3.Services.SampleTrackingMgr.Role;
    using RunType = TalviTo.Gen3.Services.SampleTrackingMgr.RunType;
    using ScriptType = TalviTo.Gen3.Services.SampleTrackingMgr.ScriptType;
    using StatusClassType = TalviTo.Gen3.Services.SampleTrackingMgr.StatusClassType;
    using UserAccount = TalviTo.Gen3.Services.SampleTrackingMgr.UserAccount;
    ///<summary>
    ///The class DatabaseProvider encapsulates a client connection and interface to the DatabaseService (DBS)
    ///program.
    ///<para>
    ///The DBS is a WCF server that provides access to a local SQL data repository.
    ///The repository contains important run data information as well as lookup tables that the
    ///nCounter system uses to assembly run and sample parameters needed by analysis programs.
    ///</para>
    ///</summary>
    public class DatabaseProvider
    {
        /// <summary>
        /// Error message for last operation.
        /// </summary>
        private string m_Error;
        /// <summary>
        /// Error code for last operation.
        /// </summary>
        private string m_ErrorCode;
        /// <summary>
        /// Clears the last error message and error code.
        /// </summary>
        public void ResetError()
        {
            // Both fields are set to null rather than to empty strings, so a caller testing Error
            // for null sees no failure. UpdateDateTimeInformation calls this after a timeout, so
            // the connection check it runs leaves no message behind.
            m_Error = null;
            m_ErrorCode = null;
        }
        /// <summary>
        /// Host machine where DatabaseService program is running.
        /// </summary>
        private string m_HostName = null;
        /// <summary>
        /// Communication timeout and retry.
        /// </summary>
        private int m_ConnectRetry;
        /// <summary>
        /// System account service client reference.
        /// </summary>
        private SystemAccountMgrClient m_SysAccountClient = null;
        /// <summary>
        /// Process service client reference.
        /// </summary>
        private ProcessMgrClient m_ProcessClient = null;
        /// <summary>
        /// WCF aggregated client reference.
        /// </summary>
        private nCounterServiceClient m_ServiceClient = null;
        /// <summary>
        /// Current logged in user account.
        /// </summary>
        private UserAccount m_LoginUser = new UserAccount();
        /// <summary>
        /// The default constructor for DatabaseProvider.
        /// <para>
        ///Call this constructor when making a new
        ///DatabaseProvider object. Important: The method Initialize() must be called immediately following
        ///this constructor.
        ///</para>
        /// </summary>
        public DatabaseProvider()
        {
            // Only initial values are set here; no host lookup or connection happens. Until
            // Initialize or Connect runs, m_HostName stays null and m_ConnectRetry stays 0, which
            // makes RecoverConnection give up without a single attempt.
            m_ServiceClient = null;
            m_LoginUser = new UserAccount();
        }
        /// <summary>
        /// Gets error message set after every function invocation by the service client.
        /// </summary>
        public string Error { get { return m_Error; } }
        /// <summary>
        /// Service exposed error code.
        /// </summary>
        public string ErrorCode { get { return m_ErrorCode; } }
        /// <summary>
        /// Database service host used when connecting.
        /// </summary>
        public string HostName { get { return m_HostName; } }
        /// <summary>
        /// Current logged in user account.
        /// </summary>
        public UserAccount LoginUser { get { return m_LoginUser; } }
        /// <summary>
        /// For logging.
        /// </summary>
        private Logger m_Logger = null;
        /// <summary>
        /// For logging.
        /// </summary>
        public Logger Logger { get { return m_Logger; } set { m_Logger = value; } }
        /// <summary>
        /// Logs message using Logger.
        /// </summary>
        /// <param name="type">enum message type</param>
        /// <param name="msg">details of the log message</param>
        /// <param name="methodName">method name</param>
        internal void LogMessage(MessageType type, string msg, string methodName)
        {
            // Any exception thrown by the logger is swallowed, so a logging fault never turns a
            // database call into a failure. With no logger assigned, messages are dropped.
            try
            {
                if (m_Logger == null)
                    return;
                m_Logger.LogMessage(type, msg, methodName);
            }
            catch (Exception)
            {
                // Don't care if logging fails.
            }
        }
        /// <summary>
        /// Sets last error message and code in a single call for convenience.
        /// </summary>
        /// <param name="errCode">error code</param>
        /// <param name="err">error message</param>
        private void SetError(string errCode, string err, string method)
        {
            // Sets the code and the message without writing a log entry. Formatting through "{0}"
            // turns a null message from the service into an empty string, so Error is not null
            // after this call.
            m_ErrorCode = errCode;
            m_Error = string.Format("{0}", err);
        }
        private void SetException(Exception ex, string errCode, string err, string method)
        {
            // Error gets only the short text supplied by the caller. The full exception text, with
            // its stack trace, goes only to the log as an EXCEPTION entry, so the log is the place
            // to look for the cause.
            m_ErrorCode = errCode;
            m_Error = err;
            string exceptionMsg = string.Format("{0} {1}", err, ex.ToString());
            LogMessage(MessageType.EXCEPTION, exceptionMsg, method);
        }
        /// <summary>
        /// Finds the DatabaseService running host. Note, the DatabaseProvider is packaged
        /// as xcopy deploy with the Dll and separate config file Dll.dll.config.
        /// </summary>
        private string LookupHost()
        {
            // The configuration read receives m_Error by reference, so a failed read leaves its
            // message in Error. Null is returned when the configuration or its database service
            // section is missing, and Initialize then stops.
            SystemConfiguration conf = null;
            conf = nCounterServiceClient.GetConfiguration(ref m_Error, true);
            if (conf == null || conf.DatabaseServiceInfo == null)
                return null;
            return conf.DatabaseServiceInfo.WcfService.Host;
        }
        /// <summary>
        /// Finds the DatabaseService timout and retry value. Note, the DatabaseProvider is packaged
        /// as xcopy deploy with the Dll and separate config file Dll.dll.config.
        /// </summary>
        private int LookupConnectionRetry()
        {
            SystemConfiguration conf = null;
            // -1 is the marker for a missing configuration or database service section, and
            // Initialize treats it as failure. Any other value, including 0, becomes the number of
            // reconnect attempts RecoverConnection will make.
            conf = nCounterServiceClient.GetConfiguration(ref m_Error, true);
            if (conf == null || conf.DatabaseServiceInfo == null)
                return -1;
            return conf.DatabaseServiceInfo.WcfService.ConnectRetry;
        }
        /// <summary>
        /// Checks for empty or null collection.
        /// </summary>
        /// <param name="collection">collection to check.</param>
        /// <returns></returns>
        bool IsNullOrEmpty(Array collection)
        {
            // A null reference and a zero-length array both count as empty. GetUsers relies on
            // this to return an empty array, rather than null, when the service lists no accounts.
            return ((collection == null) || (collection.Length == 0));
        }
        /// <summary>
        /// Checks for empty or null collection.
        /// </summary>
        /// <param name="collection">collection to check.</param>
        /// <returns></returns>
        bool IsNullOrEmpty(List<object> collection)
        {
            // Same rule for a list of objects: null or a Count of 0 both count as empty.
            return ((collection == null) || (collection.Count == 0));
        }
        /// <summary>
        /// Aborts service communication.
        /// <para>
        /// This method is the very last method called
        /// at the end of a client session. It forcibly aborts any pending request made to the service. This method
        /// can be called at any time.
        /// </para>
        /// </summary>
        private bool DisposeConnection()
        {
            // Abort is used rather than Close, so any pending request is cut off at once instead
            // of being allowed to finish. Disconnect and Connect both go through this path.
            string srcTrace = "DatabaseProvider.DisposeConnection";
            string msg = "";

            // A null client means nothing is open. That counts as success, so Disconnect can be
            // called any number of times.
            if (m_ServiceClient == null)
            {
                msg = "Database service socket connection already disposed.";
                LogMessage(MessageType.INFO, msg, srcTrace);
                return true;
            }
            try
            {
                msg = "Aborting database service socket connection.";
                LogMessage(MessageType.INFO, msg, srcTrace);
                m_ServiceClient.Abort();
                return true;
            }
            catch (Exception ex)
            {
                // The exception text goes into Error, but ErrorCode keeps whatever value it had
                // before.
                m_Error = string.Format("DisposeConnection: Exception={0}", ex.ToString());
                LogMessage(MessageType.EXCEPTION, m_Error, srcTrace);
                return false;
            }
            finally
            {
                // The finally block runs on both the success and the exception path, so
                // m_ServiceClient is null after this method and the next Connect has to build a
                // new client.
                m_ServiceClient = null;
            }
        }
        /// <summary>
        /// Closes service communication.
        /// <para>
        /// This method is the very last method called
        /// at the end of a client session. It forcibly aborts any pending request made to the service. This method
        /// can be called at any time.
        /// </para>
        /// </summary>
        private bool CloseConnection()
        {
            // This is the graceful counterpart of DisposeConnection; it returns true at once when
            // no client exists.
            string srcTrace = "DatabaseProvider.CloseConnection";
            if (m_ServiceClient == null)
                return true;
            try
            {
                // A WCF channel in the Faulted state throws if Close is called on it. So a faulted
                // or missing sub-client sends this method down the abort path instead of calling
                // Close.
                if (IsCommunicationFaulted())
                    return DisposeConnection();
                m_ServiceClient.Close();
                return true;
            }
            catch (Exception ex)
            {
                // A failure while closing keeps the exception text in Error and logs it; ErrorCode
                // is not changed.
                m_Error = ex.ToString();
                LogMessage(MessageType.EXCEPTION, m_Error, srcTrace);
                return false;
            }
            finally
            {
                // The client reference is cleared on every path, the same as in DisposeConnection.
                m_ServiceClient = null;
            }
        }
        /// <summary>
        /// Tests state of client connection.
        /// </summary>
        private bool IsCommunicationFaulted()
        {
            // A missing sub-client is reported as faulted, so this returns true until Connect has
            // succeeded at least once.
            if (m_ProcessClient == null || m_SysAccountClient == null)
                return true;
            // Only the Faulted state counts here; a Closed channel is not reported by this check.
            if (m_ProcessClient.State == CommunicationState.Faulted ||
                m_SysAccountClient.State == CommunicationState.Faulted)
                return true;
            return false;
        }
        /// <summary>
        /// Checks for communication closed or faulted.
        /// </summary>
        /// <param name="wcfServiceContractObj">communication object to check.</param>
        /// <returns></returns>
        private bool CheckCommunicationState(object wcfServiceContractObj)
        {
            // Accepts only the two sub-client types; null or any other object fails with a
            // descriptive Error. For either type, Closed or Faulted fails and any other state
            // (Created, Opening, Opened, Closing) passes. Passing does not prove the channel can
            // answer, so IsConnected follows up with a real call.
            string srcTrace = "DatabaseProvider.CheckCommunicationState";
            SystemAccountMgrClient sysAcctMgrClient;
            ProcessMgrClient processMgrClient;
            try
            {
                // Null arrives here when Connect has never succeeded, because both sub-client
                // fields start out null.
                if (wcfServiceContractObj == null)
                {
                    m_Error = "Invalid client communication manager.";
                    return false;
                }
                // The type test picks which message is written. Both branches apply the same two
                // state rules.
                if (wcfServiceContractObj is SystemAccountMgrClient)
                {
                    sysAcctMgrClient = (SystemAccountMgrClient)wcfServiceContractObj;
                    if (sysAcctMgrClient.State == CommunicationState.Closed)
                    {
                        m_Error = "System account manager client has closed.";
                        return false;
                    }
                    if (sysAcctMgrClient.State == CommunicationState.Faulted)
                    {
                        m_Error = "System account manager client has faulted.";
                        return false;
                    }
                }
                else if (wcfServiceContractObj is ProcessMgrClient)
                {
                    processMgrClient = (ProcessMgrClient)wcfServiceContractObj;
                    if (processMgrClient.State == CommunicationState.Closed)
                    {
                        m_Error = "Process manager client has closed.";
                        return false;
                    }
                    if (processMgrClient.State == CommunicationState.Faulted)
                    {
                        m_Error = "Process manager client has faulted.";
                        return false;
                    }
                }
                else
                {
                    // Reached for any object that is neither a system-account client nor a process
                    // client.
                    m_Error = "Invalid communication object type";
                    return false;
                }
                return true;
            }
            catch (Exception ex)
            {
                // Any exception while inspecting the object gives false, with the exception text
                // in Error and a log entry.
                m_Error = ex.ToString();
                LogMessage(MessageType.EXCEPTION, m_Error, srcTrace);
                return false;
            }
        }
        /// <summary>
        /// Recovers a client connection.
        /// </summary>
        private bool RecoverConnection()
        {
            // Reconnects to the host last used by Connect. The attempt index is passed along only
            // for Connect's log messages.
            string srcTrace = "DatabaseProvider.RecoverConnection";
            string msg = "";
            try
            {
                msg = string.Format("Attempting to re-establish database service connection.");
                LogMessage(MessageType.WARNING, msg, srcTrace);
                // Makes m_ConnectRetry attempts and sleeps 100 ms after each failed one, the last
                // included. With a retry count of 3, attempts 1, 2 and 3 run and up to 300 ms is
                // spent sleeping before giving up. A count of 0 or less skips the loop and fails
                // at once.
                for (int attempt = 1; attempt <= m_ConnectRetry; attempt++)
                {
                    // Connect aborts any previous client before opening, so each attempt starts
                    // from a fresh channel.
                    if (Connect(m_HostName, attempt))
                        return true;
                    Thread.Sleep(100);
                }
                // Error is overwritten here, so the failure reason from each attempt survives only
                // in the log.
                m_Error = string.Format("All attempts in re-establishing a database service connection have failed.");
                LogMessage(MessageType.ERROR, m_Error, srcTrace);
                return false;
            }
            catch (Exception ex)
            {
                m_Error = ex.ToString();
                LogMessage(MessageType.EXCEPTION, m_Error, srcTrace);
                return false;
            }
        }
        /// <summary>
        /// Initializes client: 1) installed DLL deployment configuration, 2) Client connection to Database Service.
        /// </summary>
        public bool Initialize()
        {
            // Must run right after the constructor. It fills m_HostName and m_ConnectRetry, and
            // RecoverConnection later depends on both.
            string srcTrace = "DatabaseProvider.Initialize";
            string msg = "Enter";
            LogMessage(MessageType.INFO, msg, srcTrace);
            // An empty or missing host stops initialisation before any connection attempt. If the
            // configuration read failed, its reason is already in Error.
            m_HostName = LookupHost();
            if (string.IsNullOrEmpty(m_HostName))
                return false;
            m_ConnectRetry = LookupConnectionRetry();
            // The -1 marker from LookupConnectionRetry means no database service section was
            // found, so there is nothing to connect to.
            if (m_ConnectRetry == -1)
                return false;
            msg = string.Format("Host={0}", m_HostName);
            LogMessage(MessageType.INFO, msg, srcTrace);
            // The first connection is one attempt, numbered 1. Retries only happen later, through
            // IsConnected and RecoverConnection.
            bool res = Connect(m_HostName, 1);
            // On failure Error already holds the reason set by Connect; it is logged again here at
            // ERROR level.
            if (!res)
                LogMessage(MessageType.ERROR, m_Error, srcTrace);
            return res;
        }
        /// <summary>
        /// Disconnect client connection.
        /// </summary>
        public bool Disconnect()
        {
            // Public entry point that aborts the channel rather than closing it. It leaves
            // m_ServiceClient null on every path.
            return DisposeConnection();
        }
        /// <summary>
        /// Connects client to the Database Service running on host.
        /// </summary>
        /// <param name="hostName">host machine to connect to</param>
        /// <param name="attempt">connection attempt index</param>
        public bool Connect(string hostName, int attempt)
        {
            // The host given here replaces m_HostName before the connection is tried, even if the
            // attempt then fails, so later recovery targets this host.
            string srcTrace = "DatabaseProvider.Connect";
            string msg = "";
            string errCode = DBErrorCodes.ErrorConnection;

            // A null or empty host fails with the connection error code, and the existing client
            // is left untouched.
            if (string.IsNullOrEmpty(hostName))
            {
                SetError(errCode, "Host name invalid.", srcTrace);
                return false;
            }
            m_HostName = hostName;
            bool status = false;
            try
            {
                // Any existing client is aborted first, so a reconnect does not leave the previous
                // channel open.
                Disconnect();
                // A new aggregated client is created for each attempt. OpenSecure, below, does the
                // channel setup, and its own failure text is read from the client's Error
                // property.
                m_ServiceClient = new nCounterServiceClient();

                // Open a secure service client channel connection.
                status = m_ServiceClient.OpenSecure(m_HostName);
                // On this failure path only Error is set; ErrorCode keeps its earlier value.
                if (!status)
                {
                    // The attempt number goes into the message so that repeated recovery attempts
                    // can be told apart in the log.
                    m_Error = string.Format("Database services connection failure for host={0} on attempt={1}. {2}",
                        hostName, attempt, m_ServiceClient.Error);
                    LogMessage(MessageType.ERROR, m_Error, srcTrace);
                    return (status = false);
                }

                msg = string.Format("Database services connection succeeded for host={0} on attempt={1}.",
                    hostName, attempt);
                LogMessage(MessageType.INFO, msg, srcTrace);
                // The two sub-clients are taken from the aggregated client only after a successful
                // open. Every later service call goes through these two fields, not through
                // m_ServiceClient.
                m_SysAccountClient = m_ServiceClient.SystemAccountClient;
                m_ProcessClient = m_ServiceClient.ProcessServiceClient;
                return (status = true);
            }
            catch (AddressAccessDeniedException adae)
            {
                // WCF raises AddressAccessDeniedException when the process lacks the access rights
                // a required address needs. That case gets its own message, and the details go to
                // the log.
                m_Error = string.Format("System secure connection denied.");
                LogMessage(MessageType.EXCEPTION, adae.ToString(), srcTrace);
                return (status = false);
            }
            catch (Exception ex)
            {
                // Any other exception is reduced to a generic message in Error; the full text is
                // only in the log.
                m_Error = string.Format("System secure connection exception.");
                LogMessage(MessageType.EXCEPTION, ex.ToString(), srcTrace);
                return (status = false);
            }
        }
        /// <summary>
        /// Tests whether the client is connected. If communication is faulted,
        /// attempts to recover the connection.
        /// </summary>
        public bool IsConnected()
        {
            // Called at the start of almost every public method. True means both sub-clients
            // passed the state check and answered a cheap call, or that a reconnect succeeded.
            string srcTrace = "DatabaseProvider.IsConnected";
            string errCode = DBErrorCodes.ErrorConnection;
            bool isAlive = true;
            MessageType msgType = MessageType.INFO;
            string exceptionErr;

            try
            {
                // The system-account client is checked first, and the process client only if that
                // passed, so Error names the first one that failed.
                if (!CheckCommunicationState(m_SysAccountClient))
                {
                    msgType = MessageType.EXCEPTION;
                    isAlive = false;
                }
                else if (!CheckCommunicationState(m_ProcessClient))
                {
                    msgType = MessageType.EXCEPTION;
                    isAlive = false;
                }
                if (isAlive)
                {
                    try
                    {
                        //Just test to see if handle is alive.
                        m_ProcessClient.GetProcessError();
                        m_SysAccountClient.GetError();
                    }
                    catch (Exception ex)
                    {
                        msgType = MessageType.EXCEPTION;
                        exceptionErr = "An unexpected exception occured while testing the communication state.";
                        // SetException gives Error a fixed message and puts the exception details
                        // only in the log.
                        SetException(ex, errCode, exceptionErr, srcTrace);
                        isAlive = false;
                    }
                }
                // Both checks and both calls succeeded, so no recovery is needed and Error is left
                // as it was.
                if (isAlive)
                    return true;

                // At this point the service handle is not valid.
                m_ErrorCode = errCode;
                LogMessage(msgType, m_Error, srcTrace);

                // Attempt a database service reconnect.
                return RecoverConnection();
            }
            catch (Exception ex)
            {
                // An exception outside the inner checks ends the method without a recovery
                // attempt.
                msgType = MessageType.EXCEPTION;
                exceptionErr = "An unexpected exception occured while testing the communication state.";
                SetException(ex, errCode, exceptionErr, srcTrace);
                return false;
            }
        }
        /// <summary>
        /// List documents by run.
        /// </summary>
        /// <param name="ft">requested file type</param>
        public RunFile[] ListRunDocuments(Run run, FileType ft)
        {
            // Lists the documents attached to a run. The error code chosen here is used on both
            // failure paths, so a null reply and an exception report the same code.
            string srcTrace = "DatabaseProvider.ListRunDocuments";
            string errCode = DBErrorCodes.ErrorGetDocument;
            string msg = "";

            if (!IsConnected())
                return null;
            try
            {
                // Null from the service means failure, and the reason is fetched with a second
                // call, GetProcessError, on the same client. An empty array is passed through as
                // success.
                RunFile[] results = m_ProcessClient.ListRunDocuments(run, ft);
                if (results == null)
                {
                    SetError(errCode, m_ProcessClient.GetProcessError(), srcTrace);
                    return null;
                }
                return results;
            }
            catch (Exception ex)
            {
                msg = "Failed to get list of documents.";
                SetException(ex, errCode, msg, srcTrace);
            }
            return null;
        }
        /// <summary>
        /// List documents by type.
        /// </summary>
        /// <param name="ft">requested file type</param>
        public SampleFile[] ListDocuments(FileType ft)
        {
            // Same pattern as ListRunDocuments, but the documents are selected by file type alone
            // rather than by run.
            string srcTrace = "DatabaseProvider.ListDocuments";
            string errCode = DBErrorCodes.ErrorGetDocument;
            string msg = "";

            if (!IsConnected())
                return null;
            try
            {
                // Null is failure and an empty array is success, so callers must tell the two
                // apart.
                SampleFile[] results = m_ProcessClient.ListDocuments(ft);
                if (results == null)
                {
                    SetError(errCode, m_ProcessClient.GetProcessError(), srcTrace);
                    return null;
                }
                return results;
            }
            catch (Exception ex)
            {
                msg = "Failed to get list of documents.";
                SetException(ex, errCode, msg, srcTrace);
            }
            return null;
        }
        /// <summary>
        /// Open a document byte stream by document ID. Calling method is responsible for disposing the stream.
        /// </summary>
        /// <param name="docID">document id</param>
        public Stream OpenDocument(int docID)
        {
            // Returns the stream handed over by the service. The caller owns it and has to dispose
            // it.
            string srcTrace = "DatabaseProvider.OpenDocument";
            string errCode = DBErrorCodes.ErrorGetDocument;
            string msg = "";

            if (!IsConnected())
                return null;
            try
            {
                Stream results = m_ProcessClient.OpenDocument(docID);
                if (results == null)
                {
                    // The service's message is stored in Error and then applied again through
                    // SetError, which also sets the code.
                    m_Error = m_ProcessClient.GetProcessError();
                    SetError(errCode, m_Error, srcTrace);
                    return null;
                }
                return results;
            }
            catch (Exception ex)
            {
                msg = "Failed to get document by ID.";
                SetException(ex, errCode, msg, srcTrace);
            }
            return null;
        }
        /// <summary>
        /// Download a document by type to the local destination folder.
        /// </summary>
        /// <param name="destFolder">local destination folder</param>
        /// <param name="docID">document id</param>
        /// <param name="name">document local name</param>
        public string DownloadDocument(string destFolder, int docID, string name)
        {
            // Combines OpenDocument with a local copy. It creates the folder if needed, replaces
            // any file of the same name and returns the full path, or null on failure.
            string srcTrace = "DatabaseProvider.DownloadDocument";
            string errCode = DBErrorCodes.ErrorGetDocument;
            string msg = "";

            if (!IsConnected())
                return null;
            try
            {
                // Create the destination folder needed for writing the file stream.
                if (!Directory.Exists(destFolder))
                    Directory.CreateDirectory(destFolder);
                // The document stream is opened only after the folder exists, so a failure to
                // create the folder ends the call before any service request.
                Stream results = m_ProcessClient.OpenDocument(docID);
                if (results == null)
                {
                    m_Error = m_ProcessClient.GetProcessError();
                    SetError(errCode, m_Error, srcTrace);
                    return null;
                }
                // Folder and name are joined with a backslash; for example folder "out" and name
                // "a.rlf" give "out\a.rlf".
                string path = string.Format("{0}\\{1}", destFolder, name);
                // An existing file of the same name is deleted first, so the copy starts from an
                // empty file.
                if (File.Exists(path))
                    File.Delete(path);
                using (Stream file = File.Create(path))
                {
                    // CopyTo reads the service stream to its end and writes it into the new file.
                    results.CopyTo(file);
                    file.Flush();
                    file.Close();
                    file.Dispose();
                }
                return path;
            }
            catch (Exception ex)
            {
                msg = "Failed to get document by ID.";
                SetException(ex, errCode, msg, srcTrace);
            }
            return null;
        }
        /// <summary>
        /// Download a configuration by type to the local destination folder.
        /// </summary>
        /// <param name="destFolder">local destination folder</param>
        /// <param name="ct">configuration type</param>
        public string DownloadConfiguration(string destFolder, ConfigurationType ct)
        {
            // Asks the service for one configuration file as a Config-type system file. Empty
            // local and remote names leave the naming to the service, and its chosen LocalFileName
            // becomes the file name here.
            string srcTrace = "DatabaseProvider.DownloadConfiguration";
            string errCode = DBErrorCodes.ErrorGetDocument;
            string msg = "";

            if (!IsConnected())
                return null;
            try
            {
                // Create the destination folder needed for writing the file stream.
                if (!Directory.Exists(destFolder))
                    Directory.CreateDirectory(destFolder);

                // The initial response object is replaced by the service reply below, so only that
                // reply's fields matter.
                FileDownloadReturnMessage fdrm = new FileDownloadReturnMessage();
                FileMetaData fmd = new FileMetaData();
                fmd.SystemFileType = SystemFileType.Config;
                fmd.ConfigType = ct;
                fmd.LocalFileName = "";
                fmd.RemoteFileName = "";

                fdrm = m_ProcessClient.DownloadSystemFile(new FileDownloadMessage() { FileMetaData = fmd });
                // A false Result only copies the response's error text into Error; ErrorCode keeps
                // its earlier value.
                if (!fdrm.Result)
                {
                    m_Error = fdrm.Error;
                    return null;
                }
                // The name comes from the metadata the service returned, not from the request,
                // which sent empty names.
                string path = string.Format("{0}\\{1}", destFolder, fdrm.DownloadedFileMetadata.LocalFileName);
                if (File.Exists(path))
                    File.Delete(path);
                using (Stream file = File.Create(path))
                {
                    fdrm.FileByteStream.CopyTo(file);
                    file.Flush();
                    file.Close();
                    file.Dispose();
                }
                return path;
            }
            catch (Exception ex)
            {
                msg = "Failed to download configuration by type.";
                SetException(ex, errCode, msg, srcTrace);
            }
            return null;
        }

        /// <summary>
        /// Download a configuration by type to the local destination folder.
        /// </summary>
        /// <param name="destFolder">local destination folder</param>
        public List<string> DownloadConfiguration(string destFolder)
        {
            // Downloads one configuration file per configuration type into the folder and returns
            // the written paths.
            string srcTrace = "DatabaseProvider.DownloadConfiguration";
            string errCode = DBErrorCodes.ErrorGetDocument;
            string msg = "";
            List<string> configFiles = null;

            if (!IsConnected())
                return null;
            try
            {
                // Create the destination folder needed for writing the file stream.
                if (!Directory.Exists(destFolder))
                    Directory.CreateDirectory(destFolder);

                configFiles = new List<string>();

                // Walks every ConfigurationType value except None, in ascending value order, with
                // one download per value. The first failed download returns null at once, and
                // files already written for earlier types stay in the folder.
                foreach (ConfigurationType ct in Enum.GetValues(typeof(ConfigurationType)))
                {
                    if (ct == ConfigurationType.None)
                        continue;

                    FileDownloadReturnMessage fdrm = new FileDownloadReturnMessage();
                    FileMetaData fmd = new FileMetaData();
                    fmd.SystemFileType = SystemFileType.Config;
                    fmd.ConfigType = ct;
                    fmd.LocalFileName = "";
                    fmd.RemoteFileName = "";
                    // Each request differs only in ConfigType; the other metadata fields match the
                    // single-file overload.
                    fdrm = m_ProcessClient.DownloadSystemFile(new FileDownloadMessage() { FileMetaData = fmd });
                    if (!fdrm.Result)
                    {
                        m_Error = fdrm.Error;
                        return null;
                    }
                    string path = string.Format("{0}\\{1}", destFolder, fdrm.DownloadedFileMetadata.LocalFileName);
                    if (File.Exists(path))
                        File.Delete(path);
                    using (Stream file = File.Create(path))
                    {
                        fdrm.FileByteStream.CopyTo(file);
                        file.Flush();
                        file.Close();
                        file.Dispose();
                    }
                    // A path is added only after its file is written, so on success the list has
                    // one entry for each type other than None.
                    configFiles.Add(path);
                }
                return configFiles;
            }
            catch (Exception ex)
            {
                msg = "Failed to download configuration by type.";
                SetException(ex, errCode, msg, srcTrace);
            }
            return null;
        }
        /// <summary>
        /// Download a scan log by type to the local destination folder.
        /// </summary>
        /// <param name="destFolder">local destination folder</param>
        public List<string> DownloadScanLogs(string destFolder)
        {
            // Same loop as the configuration download, but over log types, asking for Log-type
            // system files.
            string srcTrace = "DatabaseProvider.DownloadScanLogs";
            string errCode = DBErrorCodes.ErrorGetDocument;
            string msg = "";
            List<string> logFiles = null;

            if (!IsConnected())
                return null;
            try
            {
                // Create the destination folder needed for writing the file stream.
                if (!Directory.Exists(destFolder))
                    Directory.CreateDirectory(destFolder);

                logFiles = new List<string>();

                // Every LogType value except None is fetched in ascending value order. The first
                // failure returns null and leaves the earlier files on disk.
                foreach (LogType lt in Enum.GetValues(typeof(LogType)))
                {
                    if (lt == LogType.None)
                        continue;

                    FileDownloadReturnMessage fdrm = new FileDownloadReturnMessage();
                    FileMetaData fmd = new FileMetaData();
                    fmd.SystemFileType = SystemFileType.Log;
                    // LogType, not ConfigType, selects the file on the service side for Log-type
                    // requests.
                    fmd.LogType = lt;
                    fmd.LocalFileName = "";
                    fmd.RemoteFileName = "";
                    fdrm = m_ProcessClient.DownloadSystemFile(new FileDownloadMessage() { FileMetaData = fmd });
                    if (!fdrm.Result)
                    {
                        m_Error = fdrm.Error;
                        return null;
                    }
                    string path = string.Format("{0}\\{1}", destFolder, fdrm.DownloadedFileMetadata.LocalFileName);

                    if (File.Exists(path))
                        File.Delete(path);
                    using (Stream file = File.Create(path))
                    {
                        fdrm.FileByteStream.CopyTo(file);
                        file.Flush();
                        file.Close();
                        file.Dispose();
                    }
                    // Paths are collected in the order the types were walked.
                    logFiles.Add(path);
                }
                return logFiles;
            }
            catch (Exception ex)
            {
                msg = "Failed to download scan logs by type.";
                SetException(ex, errCode, msg, srcTrace);
            }
            return null;
        }

        /// <summary>
        /// Update the system information.
        /// </summary>
        /// <param name="sysInfo">system information class instance</param>
        public bool UpdateSystemInformation(SystemInformation sysInfo)
        {
            // Calls the system-account client directly, with no IsConnected check and no exception
            // handling, so channel errors reach the caller as exceptions. The reply replaces only
            // the local parameter, so the caller's object is not refreshed; a null reply means
            // failure.
            sysInfo = m_SysAccountClient.UpdateSystemInformation(sysInfo);
            if (sysInfo == null)
            {
                // Only Error is set on this path; ErrorCode keeps its earlier value.
                m_Error = m_SysAccountClient.GetError();
                return false;
            }
            return true;
        }
        /// <summary>
        /// Query system information.
        /// </summary>
        public SystemInformation GetSystemInformation()
        {
            // Reads the system information record. A null reply is failure, with the code from
            // above and the service's message.
            string srcTrace = "DatabaseProvider.GetSystemInformation";
            string errCode = DBErrorCodes.ErrorGetSysInfo;
            string msg = "";

            if (!IsConnected())
                return null;
            try
            {
                SystemInformation results = null;
                results = m_SysAccountClient.GetSystemInformation();
                if (results == null)
                {
                    SetError(errCode, m_SysAccountClient.GetError(), srcTrace);
                    return null;
                }
                return results;
            }
            catch (Exception ex)
            {
                msg = "Failed to get system information.";
                SetException(ex, errCode, msg, srcTrace);
            }
            return null;
        }
        /// <summary>
        /// Get computer's IP information.
        /// </summary>
        public IPInformation GetIPInformation()
        {
            // Skips the IsConnected check and returns whatever the service returns, null included,
            // without setting an error for a null reply. Only exceptions are recorded.
            string srcTrace = "DatabaseProvider.GetIPInformation";
            string errCode = DBErrorCodes.ErrorGetSshInfo;
            string msg = string.Empty;

            try
            {
                return m_SysAccountClient.GetIPInformation();
            }
            catch (Exception ex)
            {
                msg = "Failed to get ip information.";
                SetException(ex, errCode, msg, srcTrace);
            }
            return null;
        }
        /// <summary>
        /// Update computer network interface/address information.
        /// </summary>
        /// <param name="ipInfo">updated network information</param>
        public bool UpdateIPInformation(IPInformation ipInfo)
        {
            // No connection check and no exception handling. On a false result the service's
            // message is copied into Error, but ErrorCode is left unchanged.
            bool res = m_SysAccountClient.UpdateIPInformation(ipInfo);
            if (!res)
                m_Error = m_SysAccountClient.GetError();
            return res;
        }
        /// <summary>
        /// Get SSH information.
        /// </summary>
        /// <param name="username">username to use for SSH connection test</param>
        public SSHInformation GetSSHInformation(string username)
        {
            // The user name is passed through to the service unchanged. A null reply is failure,
            // with the SSH error code and the service's message.
            string srcTrace = "DatabaseProvider.GetSSHInformation";
            string errCode = DBErrorCodes.ErrorGetSshInfo;
            string msg = "";

            if (!IsConnected())
                return null;
            try
            {
                SSHInformation results = null;
                results = m_SysAccountClient.GetSSHInformation(username);
                if (results == null)
                {
                    SetError(errCode, m_SysAccountClient.GetError(), srcTrace);
                    return null;
                }
                return results;
            }
            catch (Exception ex)
            {
                msg = "Failed to get SSH information.";
                SetException(ex, errCode, msg, srcTrace);
            }
            return null;
        }
        /// <summary>
        /// Update SSH information.
        /// </summary>
        /// <param name="sshInfo">SSH credentials</param>
        public bool UpdateSSHInformation(SSHInformation sshInfo)
        {
            // Like UpdateIPInformation, this runs without a connection check or a try block. A
            // false result sets only Error.
            bool results = m_SysAccountClient.UpdateSSHInformation(sshInfo);
            if (!results)
            {
                m_Error = m_SysAccountClient.GetError();
                return false;
            }
            return true;
        }
        /// <summary>
        /// Query system date information.
        /// </summary>
        public DateTimeInformation GetCurrentDateTimeInformation()
        {
            // Reads the current date and time settings. A null reply is failure, with the date
            // error code.
            string srcTrace = "DatabaseProvider.GetCurrentDateTimeInformation";
            string errCode = DBErrorCodes.ErrorGetDateInfo;
            string msg = "";

            if (!IsConnected())
                return null;
            try
            {
                DateTimeInformation results = null;
                results = m_SysAccountClient.GetCurrentDateTimeInformation();
                if (results == null)
                {
                    SetError(errCode, m_SysAccountClient.GetError(), srcTrace);
                    return null;
                }
                return results;
            }
            catch (Exception ex)
            {
                msg = "Failed to get date information.";
                SetException(ex, errCode, msg, srcTrace);
            }
            return null;
        }
        /// <summary>
        /// Update system date and time.
        /// </summary>
        /// <param name="dtInfo">system date and time</param>
        public bool UpdateDateTimeInformation(DateTimeInformation dtInfo)
        {
            // Calls the service without an IsConnected check first, and handles timeouts in a
            // special way.
            bool status = false;
            try
            {
                // status stays false if this call throws, so only the catch blocks below decide
                // the outcome in that case.
                status = m_SysAccountClient.UpdateDateTimeInformation(dtInfo);
            }
            catch (TimeoutException)
            {
                // A timeout counts as success. The channel is then checked, and reconnected if
                // needed, and any error left by that check is cleared so the caller sees no
                // failure.
                status = true;
                IsConnected();
                ResetError();
            }
            catch (Exception)
            {
                // Any exception other than a timeout is treated as failure.
                status = false;
            }
            if (!status)
            {
                try
                {
                    // Reading the service error is wrapped in its own try block because the
                    // channel may be unusable after the failed call. If it throws, Error keeps its
                    // earlier value.
                    m_Error = m_SysAccountClient.GetError();
                }
                catch (Exception)
                {
                }
                return false;
            }
            return true;
        }
        /// <summary>
        /// Add an instrument to the gen3 system.
        /// </summary>
        /// <param name="wcfInst">instrument class instance</param>
        public bool AddInstrumentBottleMonitors(Instrument wcfInst, BottleClassType bct)
        {
            // Seeds one bottle monitor for the given instrument from the local system
            // configuration and stores it. It runs without an IsConnected check; AddInstrument and
            // GetInstrument call it once for each bottle type.
            string srcTrace = "DatabaseProvider.AddInstrument";
            string errCode = DBErrorCodes.ErrorAddBottleMonitor;
            string msg = "";
            try
            {
                // GetConfiguration writes its failure text into m_Error by reference, and SetError
                // then keeps that text as the message.
                SystemConfiguration conf = nCounterServiceClient.GetConfiguration(ref m_Error, true);
                if (conf == null)
                {
                    SetError(errCode, m_Error, srcTrace);
                    return false;
                }
                // The bottle defaults are found by the enum value's name, so the configuration
                // needs a bottle entry whose type text matches, for example "SampleBottle".
                TalviTo.Gen3.Core.Bottle sampleBottle = conf.InstrumentGuiInfo.GetBottleByType(bct.ToString());
                if (sampleBottle == null)
                {
                    SetError(errCode, "Invalid bottle class type.", srcTrace);
                    return false;
                }

            
                BottleMonitor bmRef = null;
                // Volumes and day counts come from the configuration, the override flag starts
                // cleared, and the instrument clock is stamped with the local time, so later
                // lifetime adjustments count from now.
                bmRef = new BottleMonitor(bct);
                bmRef.VolumeLeft = sampleBottle.VolumeLeft;
                bmRef.VolumeLimit = sampleBottle.VolumeLimit;
                bmRef.VolumeAlert = sampleBottle.VolumeAlert;
                bmRef.OverrideSensorFailure = false;
                bmRef.DaysSinceReplaced = sampleBottle.DaysElapsed;
                bmRef.LifeTimeDaysLimit = sampleBottle.DaysLimit;
                bmRef.InstrumentTime = DateTime.Now;
                bmRef.InstrumentInfo = wcfInst;

                // The service returns the stored monitor, or null on failure.
                bmRef = m_ProcessClient.AddBottleMonitor(bmRef);
                if (bmRef == null)
                {
                    SetError(errCode, m_ProcessClient.GetProcessError(), srcTrace);
                    return false;
                }
                return true;
            }
            catch (Exception ex)
            {
                msg = "Failed to add instrument.";
                SetException(ex, errCode, msg, srcTrace);
            }
            return false;
        }

        /// <summary>
        /// Add an instrument to the gen3 system.
        /// </summary>
        /// <param name="wcfInst">instrument class instance</param>
        public Instrument AddInstrument(Instrument wcfInst)
        {
            // Registers an instrument and then its four bottle monitors, in the order sample,
            // ethanol, bleach, prime. The first failing step returns null, and the records already
            // stored stay in the repository.
            string srcTrace = "DatabaseProvider.AddInstrument";
            string errCode = DBErrorCodes.ErrorAddInstrument;
            string msg = "";
            string hardwareSerialNumber = null;
            bool status = true;

            if (!IsConnected())
                return null;
            try
            {
                // The serial number is read from the hardware, and an empty result stops the call
                // with the query's message in Error. ErrorCode is not set on that path.
                hardwareSerialNumber = SystemConfiguration.QueryInstrumentSerialNumber(ref m_Error);
                if (string.IsNullOrEmpty(hardwareSerialNumber))
                    return null;
                wcfInst.SerialNumber = hardwareSerialNumber; // Ensures a unique serial number for each instrument.
                // A null reply is failure; no bottle monitors are added in that case.
                Instrument results = m_ProcessClient.AddInstrument(wcfInst);
                if (results == null)
                {
                    SetError(errCode, m_ProcessClient.GetProcessError(), srcTrace);
                    return null;
                }

                // Add Sample Bottle
                status = AddInstrumentBottleMonitors(results, BottleClassType.SampleBottle);
                if (!status)
                {
                    // Error and ErrorCode were already set inside AddInstrumentBottleMonitors, so
                    // they are not touched here.
                    return null;
                }

                // Add Ethanol Bottle
                status = AddInstrumentBottleMonitors(results, BottleClassType.EthanolBottle);
                if (!status)
                {
                    return null;
                }


                // Add BleachBottle
                status = AddInstrumentBottleMonitors(results, BottleClassType.BleachBottle);
                if (!status)
                {
                    return null;
                }

                // Add PrimeBottle
                status = AddInstrumentBottleMonitors(results, BottleClassType.PrimeBottle);
                if (!status)
                {
                    return null;
                }

                return results;
            }
            catch (Exception ex)
            {
                msg = "Failed to add instrument.";
                SetException(ex, errCode, msg, srcTrace);
            }
            return null;
        }

        /// <summary>
        /// Updates an instrument update the gen3 system.
        /// </summary>
        /// <param name="wcfInst">instrument class instance</param>
        public Instrument UpdateInstrument(Instrument wcfInst)
        {
            // The caller's serial number is overwritten with the hardware value before sending, so
            // an update is always made under this machine's serial number.
            string srcTrace = "DatabaseProvider.UpdateInstrument";
            string errCode = DBErrorCodes.ErrorAddInstrument;
            string msg = "";
            string hardwareSerialNumber = null;

            if (!IsConnected())
                return null;
            try
            {
                hardwareSerialNumber = SystemConfiguration.QueryInstrumentSerialNumber(ref m_Error);
                if (string.IsNullOrEmpty(hardwareSerialNumber))
                    return null;
                wcfInst.SerialNumber = hardwareSerialNumber; // Ensures a unique serial number for each instrument.
                // The returned instrument is the stored version, and it is given back to the
                // caller.
                Instrument results = m_ProcessClient.UpdateInstrument(wcfInst);
                if (results == null)
                {
                    SetError(errCode, m_ProcessClient.GetProcessError(), srcTrace);
                    return null;
                }
                return results;
            }
            catch (Exception ex)
            {
                msg = "Failed to update instrument.";
                SetException(ex, errCode, msg, srcTrace);
            }
            return null;
        }
        /// <summary>
        /// Gets an instrument from the gen3 system.
        /// </summary>
        public Instrument GetInstrument()
        {
            // Finds this machine's instrument by its DNS host name. When the service has no such
            // record, a default one is created and registered with its four bottle monitors, so
            // the first call on a new machine writes to the repository.
            string srcTrace = "DatabaseProvider.GetInstrument";
            string errCode = DBErrorCodes.ErrorGetInstrument;
            string msg = "";
            bool status = true;

            if (!IsConnected())
                return null;
            try
            {
                string hostName = Dns.GetHostName();
                Instrument results = m_ProcessClient.GetInstrument(hostName);
                // Null is taken to mean "not registered yet" rather than an error, and the
                // service's error text is not read in this case.
                if (results == null)
                {
                    // Create default and associate type.
                    results = new Instrument();
                    // msg is reused as the error output of the serial query, so its text ends up
                    // inside Error if the serial number is missing.
                    string hardwareSerialNumber = SystemConfiguration.QueryInstrumentSerialNumber(ref msg);
                    if (string.IsNullOrEmpty(hardwareSerialNumber))
                    {
                        m_Error = string.Format("Instrument serial number is not defined. {0}", msg);
                        return null;
                    }
                    results.SerialNumber = hardwareSerialNumber; // Ensures a unique serial number for each instrument.
                    results.Name = hostName;
                    results.InstrumentTypeInfo = new InstrumentType();
                    // Records created here always get MAXdx as their hardware type.
                    results.InstrumentTypeInfo.HardwareType = InstrumentClassType.MAXdx;
                    
                    // Add the default instrument.
                    results = m_ProcessClient.AddInstrument(results);
                    if (results == null)
                    {
                        SetError(errCode, m_ProcessClient.GetProcessError(), srcTrace);
                        return null;
                    }
                    // Add Sample Bottle
                    status = AddInstrumentBottleMonitors(results, BottleClassType.SampleBottle);
                    if (!status)
                    {
                        return null;
                    }

                    // Add Ethanol Bottle
                    status = AddInstrumentBottleMonitors(results, BottleClassType.EthanolBottle);
                    if (!status)
                    {
                        return null;
                    }

                    // Add BleachBottle
                    status = AddInstrumentBottleMonitors(results, BottleClassType.BleachBottle);
                    if (!status)
                    {
                        return null;
                    }

                    // Add PrimeBottle
                    status = AddInstrumentBottleMonitors(results, BottleClassType.PrimeBottle);
                    if (!status)
                    {
                        return null;
                    }
                }
                // This is either the record that was found or the newly created one; callers
                // cannot tell which.
                return results;
            }
            catch (Exception ex)
            {
                msg = "Failed to get instrument.";
                SetException(ex, errCode, msg, srcTrace);
            }
            return null;
        }
        /// <summary>
        /// Gets an instrument from the gen3 system.
        /// </summary>
        /// <param name="name">instrument name</param>
        public Instrument GetInstrument(string name)
        {
            // Unlike the overload without parameters, a missing record is a failure here and
            // nothing is created.
            string srcTrace = "DatabaseProvider.GetInstrument";
            string errCode = DBErrorCodes.ErrorGetInstrument;
            string msg = "";

            if (!IsConnected())
                return null;
            try
            {
                Instrument results = m_ProcessClient.GetInstrument(name);
                if (results == null)
                {
                    SetError(errCode, m_ProcessClient.GetProcessError(), srcTrace);
                    return null;
                }
                return results;
            }
            catch (Exception ex)
            {
                msg = "Failed to get instrument by name.";
                SetException(ex, errCode, msg, srcTrace);
            }
            return null;
        }
        /// <summary>
        /// Gets a list of instruments in the gen3 system.
        /// </summary>
        public Instrument[] GetInstruments()
        {
            // Returns every registered instrument. Null is failure and an empty array passes
            // through.
            string srcTrace = "DatabaseProvider.GetInstruments";
            string errCode = DBErrorCodes.ErrorGetInstrument;
            string msg = "";

            if (!IsConnected())
                return null;
            try
            {
                Instrument[] results = m_ProcessClient.GetInstruments();
                if (results == null)
                {
                    SetError(errCode, m_ProcessClient.GetProcessError(), srcTrace);
                    return null;
                }
                return results;
            }
            catch (Exception ex)
            {
                msg = "Failed to get list of instruments.";
                SetException(ex, errCode, msg, srcTrace);
            }
            return null;
        }
        /// <summary>
        /// Update a codeset by activation flag.
        /// </summary>
        /// <param name="name">name to search on</param>
        /// <param name="activate">new activation state to set</param>
        public CodeSet ActivateCodeSet(string name, bool activate)
        {
            // The service sets the activation flag and returns the updated codeset; null signals
            // failure.
            string srcTrace = "DatabaseProvider.ActivateCodeSet";
            string errCode = DBErrorCodes.ErrorActivateCodeset;
            string msg = "";

            if (!IsConnected())
                return null;
            CodeSet results = null;

            try
            {
                results = m_ProcessClient.ActivateCodeSet(name, activate);
                if (results == null)
                {
                    SetError(errCode, m_ProcessClient.GetProcessError(), srcTrace);
                    return null;
                }
                return results;
            }
            catch (Exception ex)
            {
                msg = "Failed to activate codeset.";
                SetException(ex, errCode, msg, srcTrace);
            }
            return null;
        }
        /// <summary>
        /// Update a codeset with its new assay.
        /// </summary>
        /// <param name="CodeSetName">codeset name to search on</param>
        /// <param name="AssayName">new assay name to set</param>
        public bool UpdateCodeSetAssay(string CodeSetName, string AssayName)
        {
            // Two lookups come before the update: the codeset and the assay must both exist, and
            // each lookup makes its own IsConnected check. The assay object is put into the
            // codeset before the whole codeset is sent back.
            string srcTrace = "DatabaseProvider.ActivateCodeSet";
            string errCode = DBErrorCodes.ErrorUpdateCodeSetAssay;
            string msg = "";

            if (!IsConnected())
                return false;

            try
            {
                CodeSet cs = null;
                cs = this.GetCodeSet(CodeSetName);
                if (cs == null)
                {
                    // The error set by GetCodeSet is replaced by this fixed text and the
                    // codeset-assay update code.
                    SetError(errCode, "Invalid CodeSetName", srcTrace);
                    return false;
                }
                Assay assay = null;
                assay = this.GetAssay(AssayName);
                if (assay == null)
                {
                    // Same replacement for a failed assay lookup, so the caller sees which name
                    // was not found.
                    SetError(errCode, "Invalid AssayName", srcTrace);
                    return false;
                }
                cs.AssayInfo = assay;
                CodeSet results = null;
                // Sends the full codeset object, so any other fields it carries are written back
                // as they were read.
                results = m_ProcessClient.UpdateCodeSet(cs);
                if (results == null)
                {
                    SetError(errCode, m_ProcessClient.GetProcessError(), srcTrace);
                    return false;
                }
                return true;
            }
            catch (Exception ex)
            {
                msg = "Failed to update the codeset's assay.";
                SetException(ex, errCode, msg, srcTrace);
                return false;
            }
        }

        /// <summary>
        /// Get a codeset by name.
        /// </summary>
        /// <param name="name">codeset name</param>
        public CodeSet GetCodeSet(string name)
        {
            // Looks up one codeset by name. A null reply is failure with the service's message.
            string srcTrace = "DatabaseProvider.GetCodeSet";
            string errCode = DBErrorCodes.ErrorGetCodeset;
            string msg = "";

            if (!IsConnected())
                return null;
            CodeSet results = null;
            try
            {
                results = m_ProcessClient.GetCodeSet(name);
                if (results == null)
                {
                    SetError(errCode, m_ProcessClient.GetProcessError(), srcTrace);
                    return null;
                }
                return results;
            }
            catch (Exception ex)
            {
                msg = "Failed to detemine get codeset by name.";
                SetException(ex, errCode, msg, srcTrace);
            }
            return null;
        }
        /// <summary>
        /// Get a codeset by id.
        /// </summary>
        /// <param name="codesetID">codeset id</param>
        public CodeSet GetCodeSetByID(int codesetID)
        {
            // Same as GetCodeSet, but the lookup is by numeric ID.
            string srcTrace = "DatabaseProvider.GetCodeSet";
            string errCode = DBErrorCodes.ErrorGetCodeset;
            string msg = "";

            if (!IsConnected())
                return null;
            CodeSet results = null;
            try
            {
                results = m_ProcessClient.GetCodeSetByID(codesetID);
                if (results == null)
                {
                    SetError(errCode, m_ProcessClient.GetProcessError(), srcTrace);
                    return null;
                }
                return results;
            }
            catch (Exception ex)
            {
                msg = "Failed to detemine get codeset by name.";
                SetException(ex, errCode, msg, srcTrace);
            }
            return null;
        }
        /// <summary>
        /// Add a new codeset document to be stored on the database repository.
        /// </summary>
        /// <param name="file">codeset file used for document name and contents</param>
        /// <param name="assay">target assay type for the codeset</param>
        public bool AddCodeSet(string file, string assay)
        {
            // Uploads a codeset file from disk. The document name is the file name with its last
            // four characters removed.
            string srcTrace = "DatabaseProvider.AddCodeSet";
            string errCode = DBErrorCodes.ErrorAddCodeset;
            string msg = "";

            if (!IsConnected())
                return false;
            try
            {
                DocumentResponse results = null;
                string localName = Path.GetFileName(file);
                // Remove the .RCC extension first.
                string name = localName.Substring(0, localName.Length - 4);
                // The file stays open for the whole upload because the stream itself is sent as
                // the message body. The using block closes it on every path.
                using (Stream inFile = new FileStream(file, FileMode.Open))
                {
                    results = m_ProcessClient.AddCodeSet(
                        new DocumentSaveMessage()
                        {
                            Name = name,
                            Assay = assay,
                            DataStream = inFile
                        }
                    );
                    // A failed response sets only Error; ErrorCode keeps its earlier value.
                    if (!results.Result)
                    {
                        m_Error = results.Error;
                        return false;
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                msg = "Failed to add codeset.";
                SetException(ex, errCode, msg, srcTrace);
            }
            return false;
        }
        /// <summary>
        /// Add a new codeset document to be stored on the database repository.
        /// </summary>
        /// <param name="file">codeset file used for document name and contents</param>
        /// <param name="assay">target assay type for the codeset</param>
        /// <param name="name">codeset document name</param>
        public bool AddCodeSet(Stream file, string assay,string name)
        {
            // Stream overload: the caller supplies the name and owns the stream, which is neither
            // rewound nor disposed here.
            string srcTrace = "DatabaseProvider.AddCodeSet";
            string errCode = DBErrorCodes.ErrorAddCodeset;
            string msg = "";

            if (!IsConnected())
                return false;
            try
            {
                DocumentResponse results = null;
                results = m_ProcessClient.AddCodeSet(
                    new DocumentSaveMessage()
                    {
                        Name = name,
                        Assay = assay,
                        DataStream = file
                    }
                );
                // Same result handling as the file overload: only Error is set on failure.
                if (!results.Result)
                {
                    m_Error = results.Error;
                    return false;
                }
                return true;
            }
            catch (Exception ex)
            {
                msg = "Failed to add codeset.";
                SetException(ex, errCode, msg, srcTrace);
            }
            return false;
        }

        /// <summary>
        /// Get a list of codesets stored in the database repository.
        /// </summary>
        /// <param name="aft">assay filter</param>
        /// <param name="activeft">filter by active state</param>
        public CodeSet[] GetCodeSets(AssayFilterType aft, ActiveFilterType activeft)
        {
            // The assay filter and the active filter are both applied on the service side.
            string srcTrace = "DatabaseProvider.GetCodeSets";
            string errCode = DBErrorCodes.ErrorGetCodeset;
            string msg = "";

            if (!IsConnected())
                return null;
            CodeSet[] results = null;

            try
            {
                results = m_ProcessClient.GetCodeSets(aft, activeft);
                if (results == null)
                {
                    SetError(errCode, m_ProcessClient.GetProcessError(), srcTrace);
                    return null;
                }
                return results;
            }
            catch (Exception ex)
            {
                msg = "Failed to get list of codesets.";
                SetException(ex, errCode, msg, srcTrace);
            }
            return null;
        }
        /// <summary>
        /// Get a list of codesets stored in the database repository.
        /// </summary>
        /// <param name="assay">assay name filter</param>
        /// <param name="activeft">filter by active state</param>
        public CodeSet[] GetAssayCodeSets(string assay, ActiveFilterType activeft)
        {
            // Fetches every codeset for the named assay and applies the active filter here rather
            // than on the service side.
            string srcTrace = "DatabaseProvider.GetAssayCodeSets";
            string errCode = DBErrorCodes.ErrorGetCodeset;
            string msg = "";

            if (!IsConnected())
                return null;
            CodeSet[] results = null;
            List<CodeSet> filteredResults = null;

            try
            {

                results = m_ProcessClient.GetAssayCodeSets(assay);
                if (results == null)
                {
                    SetError(errCode, m_ProcessClient.GetProcessError(), srcTrace);
                    return null;
                }
                // If results do not need to be refiltered, then return results earlier.
                if (activeft == ActiveFilterType.All)
                    return results;
                // ActiveOnly keeps codesets whose Active is 1, and any other filter apart from All
                // keeps those whose Active is 0. For example, flags 1, 0, 1 under ActiveOnly keep
                // the first and third codesets.
                int activeFlagValue = (activeft == ActiveFilterType.ActiveOnly) ? 1 : 0;
                filteredResults = new List<CodeSet>();
                foreach (CodeSet cs in results)
                {
                    if (cs.Active == activeFlagValue)
                        filteredResults.Add(cs);
                }

                // An empty array is returned when nothing matches the flag; that is success, not
                // failure.
                return filteredResults.ToArray();
            }
            catch (Exception ex)
            {
                msg = string.Format("Failed to get list of codesets for assay {0}.", assay);
                SetException(ex, errCode, msg, srcTrace);
            }

            return null;
        }
        /// <summary>
        /// Get an assay by name.
        /// </summary>
        /// <param name="name">assay name</param>
        public Assay GetAssay(string name)
        {
            // Looks up one assay by name. A null reply is failure with the service's message.
            string srcTrace = "DatabaseProvider.GetAssay";
            string errCode = DBErrorCodes.ErrorGetAssay;
            string msg = "";

            if (!IsConnected())
                return null;
            Assay results = null;
            try
            {
                results = m_ProcessClient.GetAssay(name);
                if (results == null)
                {
                    SetError(errCode, m_ProcessClient.GetProcessError(), srcTrace);
                    return null;
                }
                return results;
            }
            catch (Exception ex)
            {
                msg = "Failed to detemine get assay by name.";
                SetException(ex, errCode, msg, srcTrace);
            }
            return null;
        }
        /// <summary>
        /// Get a list of assays.
        /// </summary>
        /// <param name="aft">query property filter</param>
        public Assay[] GetAssays(AssayFilterType aft)
        {
            // The filter is passed to the service unchanged. Null is failure and an empty array
            // passes through.
            string srcTrace = "DatabaseProvider.GetAssays";
            string errCode = DBErrorCodes.ErrorGetAssay;
            string msg = "";

            if (!IsConnected())
                return null;
            Assay[] results = null;
            try
            {
                results = m_ProcessClient.GetAssays(aft);
                if (results == null)
                {
                    SetError(errCode, m_ProcessClient.GetProcessError(), srcTrace);
                    return null;
                }
                return results;
            }
            catch (Exception ex)
            {
                msg = "Failed to get list of assays.";
                SetException(ex, errCode, msg, srcTrace);
            }
            return null;
        }
        /// <summary>
        /// Get list of privileges for assay.
        /// </summary>
        /// <param name="assay">assay instance</param>
        public Privilege[] GetAssayPrivileges(Assay assay)
        {
            // Privileges come from the system-account client, so the error text is read with
            // GetError rather than GetProcessError.
            string srcTrace = "DatabaseProvider.GetAssayPrivileges";
            string errCode = DBErrorCodes.ErrorGetPrivileges;
            string msg = "";

            if (!IsConnected())
                return null;
            Privilege[] results = null;
            try
            {
                results = m_SysAccountClient.GetAssayPrivileges(assay);
                if (results == null)
                {
                    SetError(errCode, m_SysAccountClient.GetError(), srcTrace);
                    return null;
                }
                return results;
            }
            catch (Exception ex)
            {
                msg = "Failed to get list of assay privileges.";
                SetException(ex, errCode, msg, srcTrace);
            }
            return null;
        }
        /// <summary>
        /// Get a list of projects stored in the database repository.
        /// </summary>
        public Project[] GetProjects()
        {
            // Returns all projects; null is failure and an empty array is success.
            string srcTrace = "DatabaseProvider.GetProjects";
            string errCode = DBErrorCodes.ErrorGetProject;
            string msg = "";

            if (!IsConnected())
                return null;
            Project[] results = null;
            try
            {
                results = m_ProcessClient.GetProjects();
                if (results == null)
                {
                    SetError(errCode, m_ProcessClient.GetProcessError(), srcTrace);
                    return null;
                }
                return results;
            }
            catch (Exception ex)
            {
                msg = "Failed to get list of projects.";
                SetException(ex, errCode, msg, srcTrace);
            }
            return null;
        }
        /// <summary>
        /// Get project by name.
        /// </summary>
        /// <param name="project">project name to query</param>
        public Project GetProject(string project)
        {
            // Looks up one project by name through the process client.
            string srcTrace = "DatabaseProvider.GetProject";
            string errCode = DBErrorCodes.ErrorGetProject;
            string msg = "";

            if (!IsConnected())
                return null;
            Project results = null;
            try
            {
                results = m_ProcessClient.GetProject(project);
                if (results == null)
                {
                    SetError(errCode, m_ProcessClient.GetProcessError(), srcTrace);
                    return null;
                }
                return results;
            }
            catch (Exception ex)
            {
                msg = "Failed to get project.";
                SetException(ex, errCode, msg, srcTrace);
            }
            return null;
        }
        /// <summary>
        /// Add a new project for candidate tracking.
        /// </summary>
        /// <param name="project">target project</param>
        public Project AddProject(Project project)
        {
            // The service returns the stored project, which may carry fields it filled in; null is
            // failure.
            string srcTrace = "DatabaseProvider.AddProject";
            string errCode = DBErrorCodes.ErrorAddProject;
            string msg = "";

            if (!IsConnected())
                return null;
            Project results = null;
            try
            {
                results = m_ProcessClient.AddProject(project);
                if (results == null)
                {
                    SetError(errCode, m_ProcessClient.GetProcessError(), srcTrace);
                    return null;
                }
                return results;
            }
            catch (Exception ex)
            {
                msg = "An unexpected exception occured adding a project.";
                SetException(ex, errCode, msg, srcTrace);
            }
            return null;
        }
        /// <summary>
        /// Update an existing project.
        /// </summary>
        /// <param name="project">target project</param>
        public Project UpdateProject(Project project)
        {
            // Sends the whole project object and returns the stored version.
            string srcTrace = "DatabaseProvider.UpdateProject";
            string errCode = DBErrorCodes.ErrorUpdateProject;
            string msg = "";

            if (!IsConnected())
                return null;
            Project results = null;
            try
            {
                results = m_ProcessClient.UpdateProject(project);
                if (results == null)
                {
                    SetError(errCode, m_ProcessClient.GetProcessError(), srcTrace);
                    return null;
                }
                return results;
            }
            catch (Exception ex)
            {
                msg = "An unexpected exception occured updating a project.";
                SetException(ex, errCode, msg, srcTrace);
            }
            return null;
        }
        /// <summary>
        /// Checks if run is for in vitro diagnostics.
        /// </summary>
        /// <param name="barcode">cartridge barcode id</param>
        public int IsIVD(string barcode)
        {
            // Returns the IVD value of the assay behind the run on this cartridge, and -1 for
            // every failure, so callers must test for -1 before treating the result as a flag.
            string srcTrace = "DatabaseProvider.IsIVD";
            string errCode = DBErrorCodes.ErrorGetIsIVD;
            string msg = "";

            if (!IsConnected())
                return -1;
            Run run = null;
            try
            {
                run = m_ProcessClient.GetRunByBarcode(barcode);
                if (run == null)
                {
                    SetError(errCode, m_ProcessClient.GetProcessError(), srcTrace);
                    return -1;
                }
                // A run with no samples cannot be traced to a codeset, so it fails with a fixed
                // message.
                if (run.SampleList == null || run.SampleList.Length == 0)
                {
                    SetError(errCode, "No samples associated with run.", srcTrace);
                    return -1;
                }
                // Sample list has the same assaydID multiplexed in the cartridge.
                Sample sample = run.SampleList[0];
                // The codeset is looked up by the sample's codeset name to reach its assay.
                CodeSet cs = m_ProcessClient.GetCodeSet(sample.CodeSetInfo.Name);
                if (cs == null)
                {
                    SetError(errCode, m_ProcessClient.GetProcessError(), srcTrace);
                    return -1;
                }
                // A codeset without an assay gives -1 with a fixed message.
                if (cs.AssayInfo == null)
                {
                    m_Error = "Failed to determine the run assay.";
                    SetError(errCode, m_Error, srcTrace);
                    return -1;
                }
                return cs.AssayInfo.IVD;
            }
            catch (Exception ex)
            {
                msg = "Failed to detemine if run is IVD.";
                SetException(ex, errCode, msg, srcTrace);
            }
            return -1;
        }
        /// <summary>
        /// Update a run by activation flag.
        /// </summary>
        /// <param name="name">name to search on</param>
        /// <param name="activate">new activation state to set</param>
        public Run ActivateRun(string name, bool activate)
        {
            // Sets the run's activation flag on the service side and returns the updated run.
            string srcTrace = "DatabaseProvider.ActivateRun";
            string errCode = DBErrorCodes.ErrorActivateRun;
            string msg = "";

            if (!IsConnected())
                return null;
            Run results = null;

            try
            {
                results = m_ProcessClient.ActivateRun(name, activate);
                if (results == null)
                {
                    SetError(errCode, m_ProcessClient.GetProcessError(), srcTrace);
                    return null;
                }
                return results;
            }
            catch (Exception ex)
            {
                msg = "Failed to detemine activate run.";
                SetException(ex, errCode, msg, srcTrace);
            }
            return null;
        }
        /// <summary>
        /// Get a list of runs stored in the database repository.
        /// </summary>
        public Run[] GetRuns()
        {
            // Returns every run; null is failure and an empty array passes through.
            string srcTrace = "DatabaseProvider.GetRuns";
            string errCode = DBErrorCodes.ErrorGetRun;
            string msg = "";

            if (!IsConnected())
                return null;
            Run[] results = null;
            try
            {
                results = m_ProcessClient.GetRuns();
                if (results == null)
                {
                    SetError(errCode, m_ProcessClient.GetProcessError(), srcTrace);
                    return null;
                }

                return results;
            }
            catch (Exception ex)
            {
                msg = "Failed to get list of runs.";
                SetException(ex, errCode, msg, srcTrace);
            }
            return null;
        }
        /// <summary>
        /// Get a list of runs within a filter stored in the database repository.
        /// </summary>
        public RunQueryResults GetRuns(RunQueryFilter runFilter)
        {
            // The query filter is passed as is, and the service returns its own result object.
            string srcTrace = "DatabaseProvider.GetRuns";
            string errCode = DBErrorCodes.ErrorGetRun;
            string msg = "";

            if (!IsConnected())
                return null;
            RunQueryResults results = null;
            try
            {
                results = m_ProcessClient.GetRunsByFilter(runFilter);
                if (results == null)
                {
                    SetError(errCode, m_ProcessClient.GetProcessError(), srcTrace);
                    return null;
                }

                return results;
            }
            catch (Exception ex)
            {
                msg = "Failed to get list of runs.";
                SetException(ex, errCode, msg, srcTrace);
            }
            return null;
        }
        /// <summary>
        /// Get a list of runs associated with a specific by project.
        /// </summary>
        /// <param name="project">project name</param>
        public Run[] GetRunsByProject(string project)
        {
            // Filters runs by project name on the service side.
            string srcTrace = "DatabaseProvider.GetRunsByProject";
            string errCode = DBErrorCodes.ErrorGetRun;
            string msg = "";

            if (!IsConnected())
                return null;
            Run[] results = null;
            try
            {
                results = m_ProcessClient.GetRunsByProject(project);
                if (results == null)
                {
                    SetError(errCode, m_ProcessClient.GetProcessError(), srcTrace);
                    return null;
                }

                return results;
            }
            catch (Exception ex)
            {
                msg = "Failed to get list of runs by project.";
                SetException(ex, errCode, msg, srcTrace);
            }
            return null;
        }
        /// <summary>
        /// Get a list of runs associated with a status type.
        /// </summary>
        /// <param name="sct">filter on this run status type</param>
        public Run[] GetRunsByStatus(StatusClassType sct)
        {
            // Filters runs by status on the service side.
            string srcTrace = "DatabaseProvider.GetRunsByStatus";
            string errCode = DBErrorCodes.ErrorGetRun;
            string msg = "";

            if (!IsConnected())
                return null;
            Run[] results = null;
            try
            {
                results = m_ProcessClient.GetRunsByStatus(sct);
                if (results == null)
                {
                    SetError(errCode, m_ProcessClient.GetProcessError(), srcTrace);
                    return null;
                }

                return results;
            }
            catch (Exception ex)
            {
                msg = "Failed to get list of runs.";
                SetException(ex, errCode, msg, srcTrace);
            }
            return null;
        }
        /// <summary>
        /// Get a list of runs associated with a run type.
        /// </summary>
        /// <param name="rt">run type property filter</param>
        public Run[] GetRunsByRunType(RunType rt)
        {
            // Filters runs by run type on the service side.
            string srcTrace = "DatabaseProvider.GetRunsByStatus";
            string errCode = DBErrorCodes.ErrorGetRun;
            string msg = "";

            if (!IsConnected())
                return null;
            Run[] results = null;
            try
            {
                results = m_ProcessClient.GetRunsByRunType(rt);
                if (results == null)
                {
                    SetError(errCode, m_ProcessClient.GetProcessError(), srcTrace);
                    return null;
                }

                return results;
            }
            catch (Exception ex)
            {
                msg = "Failed to get list of runs.";
                SetException(ex, errCode, msg, srcTrace);
            }
            return null;
        }
        /// <summary>
        /// Get a run stored in the database repository by Name or Cartridge Barcode.
        /// </summary>
        /// <param name="ft">Can be FilterType.CardBarcode or FilterType.RunName</param>
        /// <param name="filter">run identification value</param>
        public Run GetRunByFilter(FilterType ft, string filter)
        {
            // Only CardBarcode and RunName are accepted. Any other filter type returns null with
            // Error set and ErrorCode unchanged.
            string srcTrace = "DatabaseProvider.GetRunByFilter";
            string errCode = DBErrorCodes.ErrorGetRun;
            string msg = "";

            if (!IsConnected())
                return null;
            Run results = null;
            try
            {
                if (ft == FilterType.CardBarcode)
                {
                    results = m_ProcessClient.GetRunByBarcode(filter);
                }
                else if (ft == FilterType.RunName)
                {
                    results = m_ProcessClient.GetRun(filter);
                }
                else
                {
                    m_Error = "Invalid filter type.";
                    return null;
                }
                if (results == null)
                {
                    SetError(errCode, m_ProcessClient.GetProcessError(), srcTrace);
                    return null;
                }
                return results;
            }
            catch (Exception ex)
            {
                msg = "Failed to detemine get run.";
                SetException(ex, errCode, msg, srcTrace);
            }
            return null;
        }
        /// <summary>
        /// Get the last process time of a run.
        /// </summary>
        /// <param name="name">value to search on</param>
        /// <param name="sct">run state for the search</param>
        public DateTime GetRunProcessStartTime(string name, StatusClassType sct)
        {
            // Returns the newest CreatedDate among the history entries for the run's first sample
            // in the given status. DateTime.MinValue is returned when the run, its samples or the
            // history are missing.
            string srcTrace = "DatabaseProvider.GetRunProcessStartTime";
            string errCode = DBErrorCodes.ErrorGetRun;

            string msg = "";

            if (!IsConnected())
                return DateTime.MinValue;
            SampleHistory[] sh = null;
            Run run = null;
            Sample sample = null;
            DateTime st = DateTime.MinValue;

            try
            {
                // The nested lookups each run their own IsConnected check and set Error on
                // failure, so a MinValue result comes with their message.
                run = GetRunByFilter(FilterType.RunName, name);
                if (run == null || run.SampleList == null || run.SampleList.Length == 0)
                {
                    return DateTime.MinValue;
                }
                sample = run.SampleList[0];
                sh = GetSampleHistory(sample, sct);
                if (sh == null)
                    return DateTime.MinValue;
                // Keeps the latest entry: entries created at 09:00 and 11:30 give 11:30, and an
                // empty history leaves MinValue.
                foreach (SampleHistory s in sh)
                {
                    if (s.CreatedDate > st)
                        st = s.CreatedDate;
                }

                return st;
            }
            catch (Exception ex)
            {
                msg = "Failed to determine run process start time.";
                SetException(ex, errCode, msg, srcTrace);
            }
            return DateTime.MinValue;
        }
        /// <summary>
        /// Delete an object stored in the database repository by name.
        /// </summary>
        /// <param name="ft">Can be an FilterType.UserName, FilterType.ProjectName, FilterType.CodeSetName, FilterType.RunName</param>
        /// <param name="filter">object identification value</param>
        public bool DeleteObjectByFilter(FilterType ft, string filter)
        {
            // Chooses the delete call from the filter type. RunName, CodeSetName, AssayName and
            // ProjectName go to the process client, and UserName goes to the system-account
            // client.
            string srcTrace = "DatabaseProvider.DeleteObjectByFilter";
            string errCode = DBErrorCodes.ErrorDeleteObject;
            string msg = "";

            if (!IsConnected())
                return false;

            bool status = false;
            try
            {
                if (ft == FilterType.RunName)
                {
                    status = m_ProcessClient.DeleteRun(filter);
                }
                else if (ft == FilterType.CodeSetName)
                {
                    status = m_ProcessClient.DeleteCodeSet(filter);
                }
                else if (ft == FilterType.AssayName)
                {
                    status = m_ProcessClient.DeleteAssay(filter);
                }
                else if (ft == FilterType.ProjectName)
                {
                    status = m_ProcessClient.DeleteProject(filter);
                }
                else if (ft == FilterType.UserName)
                {
                    // A user is deleted by looking the account up first and deleting the object
                    // returned. Its failure is reported with the system-account client's error,
                    // not the process client's.
                    UserAccount user = m_SysAccountClient.GetUserAccount(filter);
                    status = m_SysAccountClient.DeleteUserAccount(user);
                    if (!status)
                    {
                        SetError(errCode, m_SysAccountClient.GetError(), srcTrace);
                        return false;
                    }
                }
                // For a filter type with no branch, status stays false, so the call fails here
                // with the process client's last error.
                if (!status)
                {
                    SetError(errCode, m_ProcessClient.GetProcessError(), srcTrace);
                    return false;
                }

                return true;

            }
            catch (Exception ex)
            {
                msg = "Failed to detemine delete object.";
                SetException(ex, errCode, msg, srcTrace);
            }
            return false;
        }
        /// <summary>
        /// Returns the next run name based on the input run format prefix
        /// </summary>
        /// <param name="runPrefix">Prefix for the run name</param>
        public string GetNextRunName(string runPrefix)
        {
            // The empty string is the value returned both on failure and when not connected. The
            // service's message is stored, but the empty name is still returned.
            string srcTrace = "DatabaseProvider.GetNextRunName";
            string errCode = DBErrorCodes.ErrorGetNextRunName;
            string msg = string.Empty;
            string nextRunName = string.Empty;

            if (!IsConnected())
                return nextRunName;

            try
            {
                nextRunName = m_ProcessClient.GetNextRunName(runPrefix);
                if (nextRunName == string.Empty)
                {
                    SetError(errCode, m_ProcessClient.GetProcessError(), srcTrace);
                }

                return nextRunName;
            }
            catch (Exception ex)
            {
                msg = "Failed to get next run name.";
                SetException(ex, errCode, msg, srcTrace);
            }

            return nextRunName;
        }
        /// <summary>
        /// Get a card scan count by cartirdge barcode.
        /// </summary>
        /// <param name="barcode">cartridge barcode id</param>
        public int GetCardSampleScanCount(string barcode)
        {
            // A missing or empty sample list returns -1. Otherwise the count is asked for using
            // the first sample's name, and whatever number the service returns is passed through.
            string srcTrace = "DatabaseProvider.GetCardSampleScanCount";
            string errCode = DBErrorCodes.ErrorGetScanCount;
            string msg = "";

            if (!IsConnected())
                return -1;
            int scanCount = -1;
            Sample[] samples = null;
            try
            {
                samples = m_ProcessClient.GetSamplesByCardBarcode(barcode);
                if (samples == null || samples.Length == 0)
                {
                    SetError(errCode, m_ProcessClient.GetProcessError(), srcTrace);
                    return -1;
                }

                // Dev Note: the scan count is per sample.
                // Select the first sample in the Samples array since they are
                // the same when filter by cartridge barcode.
                string SampleName = samples[0].Name;

                
                // The count is looked up by cartridge barcode together with that sample name.
                scanCount = m_ProcessClient.GetCartridgeSampleScanCount(barcode, SampleName);
                return scanCount;

            }
            catch (Exception ex)
            {
                msg = "Failed to get scan count.";
                SetException(ex, errCode, msg, srcTrace);
            }
            return -1;
        }
        /// <summary>
        /// Get a sample by Cartridge Barcode and LaneID.
        /// </summary>
        /// <param name="barcode">Cartridge barcode</param>
        /// <param name="laneID">Lane ID</param>
        public Sample GetSample(string barcode, int laneID)
        {
            // Scans every sample on the cartridge and returns the first one whose lane ID matches.
            string srcTrace = "DatabaseProvider.GetSample";
            string errCode = DBErrorCodes.ErrorGetSample;
            string msg = "No sample associated with lane {0} in cartridge {1}.";

            if (!IsConnected())
                return null;
            try
            {
                // If the service returns null, the foreach below throws and the catch records the
                // exception.
                Sample[] samples = m_ProcessClient.GetSamplesByCardBarcode(barcode);
                foreach (Sample s in samples)
                {
                    if (s.LaneID == laneID)
                        return s;

                }
                msg = string.Format(msg, laneID, barcode);
                // When no lane matches, the code is set and Error is taken from the service's last
                // error.
                SetError(errCode, m_ProcessClient.GetProcessError(), srcTrace);
            }
            catch (Exception ex)
            {
                msg = "Failed to get sample by barcode.";
                SetException(ex, errCode, msg, srcTrace);
            }
            return null;
        }
        /// <summary>
        /// Get a list of samples in the database repository by filter.
        /// </summary>
        /// <param name="ft">filter type</param>
        /// <param name="filter">property to filter on</param>
        public Sample[] GetSamplesByFilter(FilterType ft, string filter)
        {
            // Supports five filter types: assay name, codeset name, card barcode, run name and
            // sample name. Any other type returns null with only Error set.
            string srcTrace = "DatabaseProvider.GetSamplesByFilter";
            string errCode = DBErrorCodes.ErrorGetSamples;
            string msg = "";

            if (!IsConnected())
                return null;
            Sample[] results = null;
            try
            {
                if (ft == FilterType.AssayName)
                {
                    results = m_ProcessClient.GetSamplesByAssay(filter);
                }
                else if (ft == FilterType.CodeSetName)
                {
                    results = m_ProcessClient.GetSamplesByCodeSet(filter);
                }
                else if (ft == FilterType.CardBarcode)
                {
                    results = m_ProcessClient.GetSamplesByCardBarcode(filter);
                }
                else if (ft == FilterType.RunName)
                {
                    results = m_ProcessClient.GetSamplesByRunName(filter);
                }
                else if (ft == FilterType.SampleName) // Substring match.
                {
                    results = m_ProcessClient.GetSamples(filter);
                }
                else
                {
                    m_Error = "Invalid filter type.";
                    return null;
                }

                // The same null check covers every branch, so each service call follows the
                // null-means-failure rule.
                if (results == null)
                {
                    SetError(errCode, m_ProcessClient.GetProcessError(), srcTrace);
                    return null;
                }
                return results;
            }
            catch (Exception ex)
            {
                msg = "Failed to get list of samples.";
                SetException(ex, errCode, msg, srcTrace);
            }
            return null;
        }
        /// <summary>
        /// Get samples by the requested assay.
        /// </summary>
        /// <param name="aft">assay property filter</param>
        public Sample[] GetSamplesByAssayType(AssayFilterType aft)
        {
            // The assay filter is passed to the service unchanged.
            string srcTrace = "DatabaseProvider.GetSamplesByAssayType";
            string errCode = DBErrorCodes.ErrorGetSamples;
            string msg = "";

            if (!IsConnected())
                return null;
            Sample[] results = null;
            try
            {
                results = m_ProcessClient.GetSamplesByAssayType(aft);
                if (results == null)
                {
                    SetError(errCode, m_ProcessClient.GetProcessError(), srcTrace);
                    return null;
                }
                return results;
            }
            catch (Exception ex)
            {
                msg = "Failed to get list of samples by assay type.";
                SetException(ex, errCode, msg, srcTrace);
            }
            return null;
        }
        /// <summary>
        /// Get tips by the requested sample and process.
        /// </summary>
        /// <param name="sample">target sample</param>
        /// <param name="sct">requested process type</param>
        public SampleHistory[] GetSampleHistory(Sample sample, StatusClassType sct)
        {
            // Returns the history entries of the sample for one status type.
            // GetRunProcessStartTime relies on this overload.
            string srcTrace = "DatabaseProvider.GetSampleHistory";
            string errCode = DBErrorCodes.ErrorGetSampleHistory;
            string msg = "";

            if (!IsConnected())
                return null;
            SampleHistory[] results = null;
            try
            {
                results = m_ProcessClient.GetSampleHistoryByProcess(sample, sct);
                if (results == null)
                {
                    SetError(errCode, m_ProcessClient.GetProcessError(), srcTrace);
                    return null;
                }
                return results;
            }
            catch (Exception ex)
            {
                msg = "Failed to get list of sample history.";
                SetException(ex, errCode, msg, srcTrace);
            }
            return null;
        }
        /// <summary>
        /// Get tips by all process types.
        /// </summary>
        /// <param name="sample">target sample</param>
        public SampleHistory[] GetSampleHistory(Sample sample)
        {
            // Returns the sample's history across all status types.
            string srcTrace = "DatabaseProvider.GetSampleHistory";
            string errCode = DBErrorCodes.ErrorGetSampleHistory;
            string msg = "";

            if (!IsConnected())
                return null;
            SampleHistory[] results = null;
            try
            {
                results = m_ProcessClient.GetSampleHistory(sample);
                if (results == null)
                {
                    SetError(errCode, m_ProcessClient.GetProcessError(), srcTrace);
                    return null;
                }
                return results;
            }
            catch (Exception ex)
            {
                msg = "Failed to get list of sample history.";
                SetException(ex, errCode, msg, srcTrace);
            }
            return null;
        }
        /// <summary>
        /// Repairs RCC ASCII character encoding.
        /// </summary>
        /// <param name="sample">target sample</param>
        public int FixRlf(Sample sample)
        {
            // Returns the service's integer result unchanged, with -1 for a lost connection or an
            // exception. The value the service returns is not inspected here.
            string srcTrace = "DatabaseProvider.FixRlf";
            string errCode = DBErrorCodes.ErrorGetSamples;
            string msg = "";
            if (!IsConnected())
                return -1;
            try
            {
                return m_ProcessClient.FixRlf(sample);
            }
            catch (Exception ex)
            {
                msg = "Failed to get list of sample history.";
                SetException(ex, errCode, msg, srcTrace);
            }
            return -1;
        }
        /// <summary>
        /// Get a list of sample documents by sample id.
        /// </summary>
        /// <param name="id">query value</param>
        /// <param name="ft">file type to filter on</param>
        /// <param name="dft">apply date filter</param>
        public SampleFile[] GetFilesBySampleID(int id, FileType ft, DateFilterType dft)
        {
            // Lists the files of one sample, filtered by file type and date filter on the service
            // side.
            string srcTrace = "DatabaseProvider.GetSampleFilesBySampleID";
            string errCode = DBErrorCodes.ErrorGetFiles;
            string msg = "";
            if (!IsConnected())
                return null;
            SampleFile[] results = null;
            try
            {
                results = m_ProcessClient.GetSampleFilesBySampleID(id, ft, dft);
                if (results == null)
                {
                    SetError(errCode, m_ProcessClient.GetProcessError(), srcTrace);
                    return null;
                }
                return results;
            }
            catch (Exception ex)
            {
                msg = "Failed to get files by sample id.";
                SetException(ex, errCode, msg, srcTrace);
            }
            return null;
        }
        /// <summary>
        /// Get a list of sample documents by cartridge barcode, run name, or sample.
        /// </summary>
        /// <param name="filterType">query type</param>
        /// <param name="filter">query value</param>
        /// <param name="ft">file type to filter on</param>
        /// <param name="dft">apply date filter</param>
        public SampleFile[] GetFilesByFilter(FilterType filterType, string filter, FileType ft, DateFilterType dft)
        {
            // Accepts CardBarcode, RunName or SampleName. Any other filter type returns null with
            // only Error set.
            string srcTrace = "DatabaseProvider.GetFilesByFilter";
            string errCode = DBErrorCodes.ErrorGetFiles;
            string msg = "";

            if (!IsConnected())
                return null;
            SampleFile[] results = null;
            try
            {
                if (filterType == FilterType.CardBarcode)
                {
                    results = m_ProcessClient.GetSampleFilesByBarcode(filter, ft, dft);
                }
                else if (filterType == FilterType.RunName)
                {
                    results = m_ProcessClient.GetSampleFilesByRun(filter, ft, dft);
                }
                else if (filterType == FilterType.SampleName)
                {
                    results = m_ProcessClient.GetSampleFilesBySampleName(filter, ft, dft);
                }
                else
                {
                    m_Error = "Invalid filter type.";
                    return null;
                }
                if (results == null)
                {
                    SetError(errCode, m_ProcessClient.GetProcessError(), srcTrace);
                    return null;
                }
                return results;
            }
            catch (Exception ex)
            {
                msg = "Failed to get files.";
                SetException(ex, errCode, msg, srcTrace);
            }
            return null;
        }
        /// <summary>
        /// Gets a run document by scanID.
        /// </summary>
        /// <param name="scanID">query scanID value</param>
        /// <param name="ft">file type to filter on</param>
        public SampleFile[] GetFilesByScanID(string scanID, FileType ft)
        {
            // Looks up files by scan ID and file type. Null is failure and an empty array passes
            // through.
            string srcTrace = "DatabaseProvider.GetFilesByScanID";
            string errCode = DBErrorCodes.ErrorGetFiles;
            string msg = "";

            if (!IsConnected())
                return null;
            SampleFile[] results = null;
            try
            {
                results = m_ProcessClient.GetSampleFilesByScanID(scanID,ft);
                if (results == null)
                {
                    SetError(errCode, m_ProcessClient.GetProcessError(), srcTrace);
                    return null;
                }
                return results;
            }
            catch (Exception ex)
            {
                msg = "Failed to get files by scan ID.";
                SetException(ex, errCode, msg, srcTrace);
            }
            return null;
        }
        /// <summary>
        /// Add a new user account to the database repository.
        /// </summary>
        /// <param name="user">user account class instance</param>
        public UserAccount AddUserAccount(UserAccount user)
        {
            // Adds an account through the system-account client and returns the stored account;
            // null is failure.
            string srcTrace = "DatabaseProvider.AddUserAccount";
            string errCode = DBErrorCodes.ErrorAddUser;
            string msg = "";

            if (!IsConnected())
                return null;
            UserAccount results = null;
            try
            {
                results = m_SysAccountClient.AddUserAccount(user);
                if (results == null)
                {
                    SetError(errCode, m_SysAccountClient.GetError(), srcTrace);
                    return null;
                }
                return results;
            }
            catch (Exception ex)
            {
                msg = "An unexpected exception occured adding a user account.";
                SetException(ex, errCode, msg, srcTrace);
            }
            return null;
        }
        /// <summary>
        /// Update an existing user account.
        /// </summary>
        /// <param name="user">user account class instance</param>
        public UserAccount UpdateUserAccount(UserAccount user)
        {
            // Sends the account and returns the stored version; null is failure.
            string srcTrace = "DatabaseProvider.UpdateUserAccount";
            string errCode = DBErrorCodes.ErrorUpdateUser;
            string msg = "";

            if (!IsConnected())
                return null;
            UserAccount results = null;
            try
            {
                results = m_SysAccountClient.UpdateUserAccount(user);
                if (results == null)
                {
                    SetError(errCode, m_SysAccountClient.GetError(), srcTrace);
                    return null;
                }
                return results;
            }
            catch (Exception ex)
            {
                msg = "An unexpected exception occured updating a user account.";
                SetException(ex, errCode, msg, srcTrace);
            }
            return null;
        }
        /// <summary>
        /// When user successfully logs in to Button program set auto login.
        /// </summary>
        /// <param name="userAccount">user account class instance</param>
        public bool SetAutoLogin(UserAccount userAccount)
        {
            // A false result copies the service's message into Error but leaves ErrorCode
            // unchanged.
            string srcTrace = "DatabaseProvider.SetAutoLogin";
            string errCode = DBErrorCodes.ErrorGetUserAccount;
            string msg = "";
            bool status = true;

            if (!IsConnected())
                return false;
            try
            {
                status = m_SysAccountClient.SetAutoLogin(userAccount);
                if (!status)
                    m_Error = m_SysAccountClient.GetError();
                return status;
            }
            catch(Exception ex)
            {
                msg = "An unexpected exception occured while updating user account.";
                SetException(ex, errCode, msg, srcTrace);
            }
            return false;
        }
        /// <summary>
        /// Login to the database repository as registered user.
        /// </summary>
        /// <param name="user">account name</param>
        /// <param name="pwd">account password</param>
        public bool Login(string user, string pwd)
        {
            // On success the returned account becomes LoginUser. On failure LoginUser is replaced
            // with null, so a failed login clears any earlier user.
            string srcTrace = "DatabaseProvider.Login";
            string errCode = DBErrorCodes.ErrorLogin;
            string msg = "";

            if (!IsConnected())
                return false;
            try
            {
                m_LoginUser = m_SysAccountClient.Login(user, pwd);
                if (m_LoginUser == null)
                {
                    SetError(errCode, m_SysAccountClient.GetError(), srcTrace);
                    return false;
                }
                return true;
            }
            catch (Exception ex)
            {
                msg = "An unexpected exception occured logging in.";
                SetException(ex, errCode, msg, srcTrace);
            }
            return false;
        }
        /// <summary>
        /// Validates a user login in to the database repository as registered user.
        /// </summary>
        /// <param name="user">account name</param>
        /// <param name="pwd">account password</param>
        public bool ValidateLogin(string user, string pwd)
        {
            // Makes the same service call as Login, but the account goes into a local variable, so
            // LoginUser is left unchanged.
            string srcTrace = "DatabaseProvider.ValidateLogin";
            string errCode = DBErrorCodes.ErrorLogin;
            string msg = "";

            if (!IsConnected())
                return false;
            try
            {
                UserAccount account = m_SysAccountClient.Login(user, pwd);
                if (account == null)
                {
                    SetError(errCode, m_SysAccountClient.GetError(), srcTrace);
                    return false;
                }
                return true;
            }
            catch (Exception ex)
            {
                msg = "An unexpected exception occured logging in.";
                SetException(ex, errCode, msg, srcTrace);
            }
            return false;
        }
        /// <summary>
        /// Get a list of user accounts from the database repository. Removes super user account.
        /// </summary>
        public UserAccount[] GetUsers()
        {
            // Defaults to leaving administrator accounts out.
            return GetUsers(true);
        }
        /// <summary>
        /// Get a list of user accounts from the database repository.
        /// </summary>
        /// <param name="omitSuperUsers">filter out superusers</param>
        public UserAccount[] GetUsers(Boolean omitSuperUsers)
        {
            // Returns active accounts, optionally without administrators. An empty array means the
            // service listed none; null means failure.
            string srcTrace = "DatabaseProvider.GetUsers";
            string errCode = DBErrorCodes.ErrorGetUserAccount;
            string msg = "";

            if (!IsConnected())
                return null;
            List<UserAccount> accounts = new List<UserAccount>();
            try
            {
                UserAccount[] results;
                results = m_SysAccountClient.GetUserAccounts();
                if (IsNullOrEmpty(results))
                {
                    // Return empty list.
                    return accounts.ToArray();
                }
                accounts.AddRange(results);
                // Only accounts whose Active is 1 are kept. For example, one inactive account, one
                // active administrator and one active normal account give two accounts, or one
                // when administrators are left out.
                List<UserAccount> activeUserAccounts = accounts.FindAll(u => u.Active == 1);
                if (!omitSuperUsers)
                    return activeUserAccounts.ToArray();
                List<UserAccount> filteredActiveUserAccounts;
                // With omitSuperUsers set, accounts whose role type is Administrator are dropped.
                filteredActiveUserAccounts = activeUserAccounts.FindAll(u => u.RoleInfo.RoleType != TalviTo.Gen3.Services.SampleTrackingMgr.RoleClassType.Administrator);
                return filteredActiveUserAccounts.ToArray();
            }
            catch (Exception ex)
            {
                msg = "An unexpected exception occured while querying all user accounts.";
                SetException(ex, errCode, msg, srcTrace);
            }
            return null;
        }
        /// <summary>
        /// Add a new user account.
        /// </summary>
        /// <param name="newUser">user account</param>
        public bool AddUser(UserAccount newUser)
        {
            // Adds an account. If the service reports that the name already exists, the stored
            // account is updated and reactivated instead.
            string srcTrace = "DatabaseProvider.AddUser";
            string errCode = DBErrorCodes.ErrorGetUserAccount;
            string msg = "";

            if (!IsConnected())
                return false;
            try
            {
                // Dev Note: Password is encrypted in the client service side.
                UserAccount results = m_SysAccountClient.AddUserAccount(newUser);
                m_Error = m_SysAccountClient.GetError();
                // The duplicate case is detected from the text of the service error, so this
                // depends on the service using the words "already exists".
                if (m_Error.Contains("already exists"))
                {
                    // The stored account is reactivated, and its email, password, privileges and
                    // role are replaced with the new values before the update.
                    results = m_SysAccountClient.GetUserAccount(newUser.Name);
                    results.Active = 1;
                    results.Email = newUser.Email;
                    results.Password = newUser.Password;
                    results.Privileges = newUser.Privileges;
                    results.RoleInfo = newUser.RoleInfo;
                    results = m_SysAccountClient.UpdateUserAccount(results);
                    m_Error = m_SysAccountClient.GetError();
                }
                // Success is judged only from the final object. Error is overwritten with the
                // service's last message whether or not the call succeeded.
                return (results != null);
            }

            catch (Exception ex)
            {
                msg = "An unexpected exception occured while adding user account.";
                SetException(ex, errCode, msg, srcTrace);
            }
            return false;
        }
        /// <summary>
        /// Update an user account.
        /// </summary>
        /// <param name="userAccount">user account</param>
        public bool UpdateUser(UserAccount userAccount)
        {
            // The reply replaces only the local parameter, so the caller's object is not
            // refreshed. Error always receives the service's last message.
            string srcTrace = "DatabaseProvider.UpdateUser";
            string errCode = DBErrorCodes.ErrorGetUserAccount;
            string msg = "";

            if (!IsConnected())
                return false;
            try
            {
                // Dev Note: Password is encrypted in the client service side.
                userAccount = m_SysAccountClient.UpdateUserAccount(userAccount);
                m_Error = m_SysAccountClient.GetError();
                return (userAccount != null);
            }

            catch (Exception ex)
            {
                msg = "An unexpected exception occured while updating user account.";
                SetException(ex, errCode, msg, srcTrace);
            }
            return false;
        }
        /// <summary>
        /// Get an user account stored in the database repository by filter.
        /// </summary>
        /// <param name="user">account name</param>
        public UserAccount GetUserAccount(string user)
        {
            // Looks up one account by name. A null reply is failure with the system-account
            // client's message.
            string srcTrace = "DatabaseProvider.GetUserAcount";
            string errCode = DBErrorCodes.ErrorGetUserAccount;
            string msg = "";

            if (!IsConnected())
                return null;
            UserAccount results = null;
            try
            {
                results = m_SysAccountClient.GetUserAccount(user);
                if (results == null)
                {
                    SetError(errCode, m_SysAccountClient.GetError(), srcTrace);
                    return null;
                }
                return results;
            }
            catch (Exception ex)
            {
                msg = "An unexpected exception occured querying a user account.";
                SetException(ex, errCode, msg, srcTrace);
            }
            return null;
        }
        /// <summary>
        /// Get a list of user accounts stored in the gen3 system.
        /// </summary>
        public UserAccount[] GetUserAccounts()
        {
            // Unlike GetUsers, this returns the raw list with inactive and administrator accounts
            // included.
            string srcTrace = "DatabaseProvider.GetUserAccounts";
            string errCode = DBErrorCodes.ErrorGetUserAccount;
            string msg = "";

            if (!IsConnected())
                return null;
            UserAccount[] results = null;
            try
            {
                results = m_SysAccountClient.GetUserAccounts();
                if (results == null)
                {
                    SetError(errCode, m_SysAccountClient.GetError(), srcTrace);
                    return null;
                }
                return results;
            }
            catch (Exception ex)
            {
                msg = "Failed to get list of users.";
                SetException(ex, errCode, msg, srcTrace);
            }
            return null;
        }
        /// <summary>
        /// Gets an role by name.
        /// </summary>
        /// <param name="name">role name</param>
        public Role GetRole(string name)
        {
            // Looks up one role by name through the system-account client.
            string srcTrace = "DatabaseProvider.GetRoles";
            string errCode = DBErrorCodes.ErrorGetRoles;
            string msg = "";

            if (!IsConnected())
                return null;
            Role results = null;

            try
            {
                results = m_SysAccountClient.GetRole(name);
                if (results == null)
                {
                    SetError(errCode, m_SysAccountClient.GetError(), srcTrace);
                    return null;
                }
                return results;
            }
            catch (Exception ex)
            {
                msg = "Failed to get role.";
                SetException(ex, errCode, msg, srcTrace);
            }
            return null;
        }
        /// <summary>
        /// Gets a list of roles installed on the Gen3 system.
        /// </summary>
        public Role[] GetRoles()
        {
            // Returns every role; null is failure and an empty array passes through.
            string srcTrace = "DatabaseProvider.GetRoles";
            string errCode = DBErrorCodes.ErrorGetRoles;
            string msg = "";

            if (!IsConnected())
                return null;
            Role[] results = null;

            try
            {
                results = m_SysAccountClient.GetRoles();
                if (results == null)
                {
                    SetError(errCode, m_SysAccountClient.GetError(), srcTrace);
                    return null;
                }
                return results;
            }
            catch (Exception ex)
            {
                msg = "Failed to get list of roles.";
                SetException(ex, errCode, msg, srcTrace);
            }
            return null;
        }
        /// <summary>
        /// Gets a list of privileges for user.
        /// </summary>
        /// <param name="user">user account instance reference</param>
        public Privilege[] GetUserPrivileges(UserAccount user)
        {
            // Privileges for one user account; null is failure.
            string srcTrace = "DatabaseProvider.GetUserPrivileges";
            string errCode = DBErrorCodes.ErrorGetPrivileges;
            string msg = "";

            if (!IsConnected())
                return null;
            Privilege[] results = null;
            try
            {
                results = m_SysAccountClient.GetUserPrivileges(user);
                if (results == null)
                {
                    SetError(errCode, m_SysAccountClient.GetError(), srcTrace);
                    return null;
                }
                return results;
            }
            catch (Exception ex)
            {
                msg = "Failed to get list of user privileges.";
                SetException(ex, errCode, msg, srcTrace);
            }
            return null;
        }
        /// <summary>
        /// Gets a list of privileges for role.
        /// </summary>
        /// <param name="role">user role instance reference</param>
        public Privilege[] GetRolePrivileges(Role role)
        {
            // Privileges for one role; same error handling as GetUserPrivileges.
            string srcTrace = "DatabaseProvider.GetUserPrivileges";
            string errCode = DBErrorCodes.ErrorGetPrivileges;
            string msg = "";

            if (!IsConnected())
                return null;
            Privilege[] results = null;
            try
            {
                results = m_SysAccountClient.GetRolePrivileges(role);
                if (results == null)
                {
                    SetError(errCode, m_SysAccountClient.GetError(), srcTrace);
                    return null;
                }
                return results;
            }
            catch (Exception ex)
            {
                msg = "Failed to get list of role privileges.";
                SetException(ex, errCode, msg, srcTrace);
            }
            return null;
        }
        /// <summary>
        /// Get a list of alert types from the database repository.
        /// </summary>
        public AlertType[] GetAlertTypes()
        {
            // Returns the alert types the system-account client knows about.
            string srcTrace = "DatabaseProvider.GetAlertTypes";
            string errCode = DBErrorCodes.ErrorGetAlertTypes;
            string msg = "";

            if (!IsConnected())
                return null;
            AlertType[] results = null;
            try
            {
                results = m_SysAccountClient.GetAlertTypes();
                if (results == null)
                {
                    SetError(errCode, m_SysAccountClient.GetError(), srcTrace);
                    return null;
                }
                return results;
            }
            catch (Exception ex)
            {
                msg = "Failed to get list of alert types.";
                SetException(ex, errCode, msg, srcTrace);
            }
            return null;
        }
        /// <summary>
        /// Get a list of alerts.
        /// </summary>
        public Alert[] GetAlerts()
        {
            // Returns all alerts; null is failure and an empty array passes through.
            string srcTrace = "DatabaseProvider.GetAlerts";
            string errCode = DBErrorCodes.ErrorGetAlerts;
            string msg = "";

            if (!IsConnected())
                return null;
            Alert[] results = null;
            try
            {
                results = m_SysAccountClient.GetAlerts();
                if (results == null)
                {
                    SetError(errCode, m_SysAccountClient.GetError(), srcTrace);
                    return null;
                }
                return results;
            }
            catch (Exception ex)
            {
                msg = "Failed to get list of alerts.";
                SetException(ex, errCode, msg, srcTrace);
            }
            return null;
        }
        /// <summary>
        /// Get a list of alerts for user.
        /// </summary>
        /// <param name="user">user account instance reference</param>
        public Alert[] GetUserAlerts(UserAccount user)
        {
            // Returns the alerts for one user account.
            string srcTrace = "DatabaseProvider.GetUserAlerts";
            string errCode = DBErrorCodes.ErrorGetUserAlerts;
            string msg = "";

            if (!IsConnected())
                return null;
            Alert[] results = null;
            try
            {
                results = m_SysAccountClient.GetUserAlerts(user);
                if (results == null)
                {
                    SetError(errCode, m_SysAccountClient.GetError(), srcTrace);
                    return null;
                }
                return results;
            }
            catch (Exception ex)
            {
                msg = "Failed to get list of user alerts.";
                SetException(ex, errCode, msg, srcTrace);
            }
            return null;
        }
        /// <summary>
        /// Convert a string of multiple semi colon user login names to email addresses.
        /// </summary>
        public string[] GetEmailAddresses(string emails)
        {
            // Null or empty input returns null, not an empty array.
            if (string.IsNullOrEmpty(emails))
                return null;
            string[] emailAddresses = null;
            char[] delimeter = new char[] { ';' };
            UserAccount user = null;
            try
            {
                // Each name between semicolons is looked up on its own, each with its own
                // connection check. Names with no account or no email are skipped. For example
                // "u1;u2;u3", where u2 has no email, gives two addresses in input order.
                string[] nameArray = emails.Split(delimeter);
                ArrayList temp = new ArrayList();
                for (int i = 0; i < nameArray.Length; i++)
                {
                    user = GetUserAccount(nameArray[i]);
                    if (user != null)
                    {
                        if (!string.IsNullOrEmpty(user.Email))
                            temp.Add(user.Email);
                    }
                }
                // The collected addresses are copied into a string array.
                emailAddresses = (string[])temp.ToArray(typeof(string));
            }
            catch (Exception ex)
            {
                // Any exception leaves the result null with only Error set.
                m_Error = ex.ToString();
            }
            return emailAddresses;
        }
        /// <summary>
        /// Add a consumable to the gen3 system.
        /// </summary>
        /// <param name="data">consumable instance</param>
        public Consumable AddConsumable(Consumable data)
        {
            // Stores a consumable and returns the stored record; null is failure.
            string srcTrace = "DatabaseProvider.AddConsumable";
            string errCode = DBErrorCodes.ErrorAddConsumable;
            string msg = "";

            if (!IsConnected())
                return null;
            try
            {
                Consumable results = m_ProcessClient.AddConsumable(data);
                if (results == null)
                {
                    SetError(errCode, m_ProcessClient.GetProcessError(), srcTrace);
                    return null;
                }
                return results;
            }
            catch (Exception ex)
            {
                msg = "Failed to add consumable.";
                SetException(ex, errCode, msg, srcTrace);
            }
            return null;
        }
        /// <summary>
        /// Check if consumable exists by barcode.
        /// </summary>
        /// <param name="barcode">ref reagent barcode</param>
        /// <param name="cct">target consumable type</param>
        public bool ConsumableExists(string barcode, ConsumableClassType cct)
        {
            // A failed lookup of any kind, not only a missing record, reads as false.
            if (!IsConnected())
                return false;
            Consumable results = GetConsumableByBarcode(cct, barcode);
            if (results == null)
                return false;
            return true;
        }
        /// <summary>
        /// Get a list of consumable types.
        /// </summary>
        public ConsumableType[] GetConsumableTypes()
        {
            // Returns every consumable type; null is failure.
            string srcTrace = "DatabaseProvider.GetConsumableTypes";
            string errCode = DBErrorCodes.ErrorGetConsumableType;
            string msg = "";

            if (!IsConnected())
                return null;
            ConsumableType[] results = null;
            try
            {
                results = m_ProcessClient.GetConsumableTypes();
                if (results == null)
                {
                    SetError(errCode, m_ProcessClient.GetProcessError(), srcTrace);
                    return null;
                }
                return results;
            }
            catch (Exception ex)
            {
                msg = "Failed to get list of consumable types.";
                SetException(ex, errCode, msg, srcTrace);
            }
            return null;
        }
        /// <summary>
        /// Get a consumable type by type.
        /// </summary>
        /// <param name="cct">target consumable type</param>
        public ConsumableType GetConsumableType(ConsumableClassType cct)
        {
            // Looks up the consumable type for one class; null is failure.
            string srcTrace = "DatabaseProvider.GetConsumableType";
            string errCode = DBErrorCodes.ErrorGetConsumableType;
            string msg = "";

            if (!IsConnected())
                return null;
            ConsumableType results = null;
            try
            {
                results = m_ProcessClient.GetConsumableType(cct);
                if (results == null)
                {
                    SetError(errCode, m_ProcessClient.GetProcessError(), srcTrace);
                    return null;
                }
                return results;
            }
            catch (Exception ex)
            {
                msg = "Failed to get list of consumable type.";
                SetException(ex, errCode, msg, srcTrace);
            }
            return null;
        }
        /// <summary>
        /// Get a list of consumable with target type.
        /// </summary>
        /// <param name="cct">target consumable type</param>
        public Consumable[] GetConsumables(ConsumableClassType cct)
        {
            // Consumables are limited to this machine's instrument, so this call may create the
            // instrument record through GetInstrument.
            string srcTrace = "DatabaseProvider.GetConsumables";
            string errCode = DBErrorCodes.ErrorGetConsumable;
            string msg = "";

            if (!IsConnected())
                return null;
            Consumable[] results = null;
            try
            {
                Instrument inst = GetInstrument();
                if (inst == null)
                {
                    SetError(errCode, m_ProcessClient.GetProcessError(), srcTrace);
                    return null;
                }

                results = m_ProcessClient.GetConsumables(cct, inst);
                if (results == null)
                {
                    SetError(errCode, m_ProcessClient.GetProcessError(), srcTrace);
                    return null;
                }
                return results;
            }
            catch (Exception ex)
            {
                msg = "Failed to get list of consumables by type.";
                SetException(ex, errCode, msg, srcTrace);
            }
            return null;
        }
        /// <summary>
        /// Rollback the latest bottle monitor changes for target bottle type.
        /// </summary>
        /// <param name="bm">target bottle monitor</param>
        public bool RollbackBottleMonitor(BottleMonitor bm)
        {
            // No fields are changed here; the monitor is stored exactly as it was passed in.
            string srcTrace = "DatabaseProvider.RollbackBottleMonitor";
            string errCode = DBErrorCodes.ErrorGetConsumable;
            string msg = "";

            if (!IsConnected())
                return false;
            bool status = false;
            try
            {
                status = m_ProcessClient.UpdateBottleMonitor(bm);
                if (!status)
                {
                    SetError(errCode, m_ProcessClient.GetProcessError(), srcTrace);
                    return false;
                }
                return true;
            }
            catch (Exception ex)
            {
                msg = "Failed to rollback bottle monitor.";
                SetException(ex, errCode, msg, srcTrace);
            }
            return false;

        }
        /// <summary>
        /// Reset the latest bottle monitor changes for target bottle type, as valid bottle swap.
        /// </summary>
        /// <param name="bm">target bottle monitor</param>
        public bool ResetBottleMonitor(BottleMonitor bm)
        {
            // Treats the bottle as newly replaced: the override flag is cleared, the day count is
            // zeroed, the instrument clock is restamped and VolumeLeft is refilled to VolumeLimit
            // before storing. The caller's object is changed even if the update fails.
            string srcTrace = "DatabaseProvider.ResetBottleMonitor";
            string errCode = DBErrorCodes.ErrorGetConsumable;
            string msg = "";

            if (!IsConnected())
                return false;
            bool status = false;
            try
            {
                bm.OverrideSensorFailure = false;
                bm.DaysSinceReplaced = 0;
                bm.InstrumentTime = DateTime.Now;
                bm.VolumeLeft = bm.VolumeLimit;
                status = m_ProcessClient.UpdateBottleMonitor(bm);
                if (!status)
                {
                    SetError(errCode, m_ProcessClient.GetProcessError(), srcTrace);
                    return false;
                }
                return true;
            }
            catch (Exception ex)
            {
                msg = "Failed to reset bottle monitor.";
                SetException(ex, errCode, msg, srcTrace);
            }
            return false;
        }
        /// <summary>
        /// Commits the latest bottle monitor changes for target bottle type.
        /// </summary>
        /// <param name="bm">target bottle monitor</param>
        public bool CommitBottleMonitor(BottleMonitor bm)
        {
            // The monitor itself is not updated here; only the bottle's reference barcode is
            // recorded as a consumable. Sample bottles and monitors without a barcode are skipped
            // and count as success.
            string srcTrace = "DatabaseProvider.CommitBottleMonitor";
            string errCode = DBErrorCodes.ErrorGetConsumable;
            string msg = "";

            if (!IsConnected())
                return false;
            try
            {
                if (bm.BottleTypeInfo.Type != BottleClassType.SampleBottle && bm.BarcodeInfo != null)
                {
                    // Now add or update the consumable ref barcodes.
                    ConsumableClassType cct = MapBottleTypeToConsumableType(bm.BottleTypeInfo.Type);
                    // The service-side enum value is cast to the database enum by number, so the
                    // two enums must keep matching values.
                    Consumable csm = new Consumable(bm.BarcodeInfo.Code, (TalviTo.Gen3.Database.ConsumableClassType)cct);
                    csm.InstrumentInfo = bm.InstrumentInfo;
                    // AddConsumable runs its own connection check and sets Error on failure.
                    // SetError below then replaces both the code and the message.
                    csm = this.AddConsumable(csm);
                    if (csm == null)
                    {
                        SetError(errCode, m_ProcessClient.GetProcessError(), srcTrace);
                        return false;
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                msg = "Failed to commit bottle monitor.";
                SetException(ex, errCode, msg, srcTrace);
            }
            return false;

        }
        /// <summary>
        /// Sets the override sensor failure bottle monitor for target bottle type.
        /// </summary>
        /// <param name="bm">target bottle monitor</param>
        public bool SetOverrideBottleMonitor(BottleMonitor bm)
        {
            // The override flag is set by the service; this method only passes the monitor along.
            string srcTrace = "DatabaseProvider.SetOverrideBottleMonitor";
            string errCode = DBErrorCodes.ErrorGetConsumable;
            string msg = "";

            if (!IsConnected())
                return false;
            bool status = false;
            try
            {
                status = m_ProcessClient.SetOverrideBottleMonitor(bm);
                if (!status)
                {
                    SetError(errCode, m_ProcessClient.GetProcessError(), srcTrace);
                    return false;
                }
                return true;
            }
            catch (Exception ex)
            {
                msg = "Failed to update bottle monitor.";
                SetException(ex, errCode, msg, srcTrace);
            }
            return false;

        }
        /// <summary>
        /// Decrease bottle volume by script group.
        /// </summary>
        /// <param name="sgID">script group id</param>
        public bool DecreaseBottleMonitors(int sgID)
        {
            // Looks up the script group and passes its per-bottle volumes to the dictionary
            // overload. A missing group returns false with the lookup's error.
            string srcTrace = "DatabaseProvider.DecreaseBottleMonitors";
            string errCode = DBErrorCodes.ErrorGetConsumable;
            string msg = "";

            try
            {
                ScriptGroup sg = this.GetScriptGroupByID(sgID);
                if (sg == null)
                    return false;
                return DecreaseBottleMonitors(sg.BottleMetaData);
            }
            catch (Exception ex)
            {
                msg = "Failed to decrease bottle monitor usage.";
                SetException(ex, errCode, msg, srcTrace);
            }
            return false;
        }
        /// <summary>
        /// Decrease bottle volume using the script group meta type.
        /// </summary>
        /// <param name="volumesUsedML">volume used per bottle type</param>
        public bool DecreaseBottleMonitors(Dictionary<BottleClassType, float> volumesUsedML)
        {
            // Subtracts the volume used in one run from every bottle monitor of this machine's
            // instrument.
            string srcTrace = "DatabaseProvider.DecreaseBottleMonitors";
            string errCode = DBErrorCodes.ErrorGetConsumable;
            string msg = "";

            if (!IsConnected())
                return false;

            bool status = false;
            try
            {
                Instrument inst = this.GetInstrument();
                if (inst == null)
                {
                    SetError(errCode, m_ProcessClient.GetProcessError(), srcTrace);
                    return false;
                }
                // Monitors are read fresh from the service so the subtraction starts from the
                // stored volumes.
                BottleMonitor[] bmList = m_ProcessClient.GetBottleMonitorsByInstrument(inst);
                if (bmList == null)
                {
                    SetError(errCode, m_ProcessClient.GetProcessError(), srcTrace);
                    return false;
                }
                BottleClassType reagentType;
                float deltaVal = 0.0F;
                string msgTrace;
                foreach (BottleMonitor bm in bmList)
                {
                    reagentType = bm.BottleTypeInfo.Type;
                    // Every monitor's bottle type must be a key of the dictionary. A missing key
                    // throws KeyNotFoundException, which the catch turns into false, and monitors
                    // already updated in this loop stay updated.
                    deltaVal = volumesUsedML[reagentType];
                    msgTrace = string.Format("VolumeUsed={0:0.0}, Reagent={1}", deltaVal, reagentType);
                    LogMessage(MessageType.INFO, msgTrace, srcTrace);
                    // The result is clamped at zero: 5.0 left minus 7.5 used stores 0, not -2.5.
                    bm.VolumeLeft -= deltaVal;
                    if (bm.VolumeLeft < 0)
                        bm.VolumeLeft = 0;
                    status = m_ProcessClient.UpdateBottleMonitor(bm);
                    if (!status)
                    {
                        SetError(errCode, m_ProcessClient.GetProcessError(), srcTrace);
                        return false;
                    }
                }
                // status holds the last update's result, so an instrument with no monitors returns
                // false without an error message.
                return status;
            }
            catch (Exception ex)
            {
                msg = "Failed to decrease bottle monitor usage.";
                SetException(ex, errCode, msg, srcTrace);
            }
            return false;

        }
        /// <summary>
        /// Adjust the lifetime of the bottle per the clock.
        /// </summary>
        /// <param name="bct">target bottle type</param>
        public bool AdjustReagentLifeTime(BottleClassType bct)
        {
            // Adds the whole days elapsed since each matching monitor's InstrumentTime to its
            // DaysSinceReplaced.
            string srcTrace = "DatabaseProvider.AdjustReagentLifeTime";
            string errCode = DBErrorCodes.ErrorGetConsumable;
            string msg = "";

            if (!IsConnected())
                return false;
            bool status = false;
            try
            {
                Instrument inst = GetInstrument();
                if (inst == null)
                {
                    // GetInstrument already set Error; its message is kept and this method's code
                    // is applied.
                    SetError(errCode, m_Error, srcTrace);
                    return false;
                }
                BottleMonitor[] bm = m_ProcessClient.GetBottleMonitorsByInstrument(inst);
                if (bm == null)
                {
                    SetError(errCode, m_ProcessClient.GetProcessError(), srcTrace);
                    return false;
                }

                TimeSpan span;
                foreach (BottleMonitor bms in bm)
                {
                    if (bms.BottleTypeInfo.Type == bct)
                    {
                        // Only whole days count. 3 days and 5 hours since the last stamp adds 3
                        // and restamps to now, so the 5 hours are not carried forward. Under one
                        // day nothing changes, and the stamp is kept so time keeps adding up.
                        span = DateTime.Now - bms.InstrumentTime;
                        if (span.Days > 0)
                        {
                            bms.DaysSinceReplaced += span.Days;
                            bms.InstrumentTime = DateTime.Now;
                            status = m_ProcessClient.UpdateBottleMonitor(bms);
                            if (!status)
                            {
                                SetError(errCode, m_ProcessClient.GetProcessError(), srcTrace);
                                return false;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                msg = "Failed to adjust bottle monitor usage.";
                SetException(ex, errCode, msg, srcTrace);
                return false;
            }

            // Also returns true when nothing needed adjusting or no monitor matched the type.
            return true;

        }
        /// <summary>
        /// Increment the life time of the bottle monitor.
        /// </summary>
        /// <param name="bct">target bottle type</param>
        public bool IncrementReagentLifeTime(BottleClassType bct)
        {
            // Adds exactly one day per call to each matching monitor, whatever time has passed,
            // and restamps its clock.
            string srcTrace = "DatabaseProvider.IncrementReagentLifeTime";
            string errCode = DBErrorCodes.ErrorGetConsumable;
            string msg = "";

            if (!IsConnected())
                return false;
            bool status = false;
            try
            {
                Instrument inst = GetInstrument();
                if (inst == null)
                {
                    SetError(errCode, m_ProcessClient.GetProcessError(), srcTrace);
                    return false;
                }
                BottleMonitor[] bm = m_ProcessClient.GetBottleMonitorsByInstrument(inst);
                if (bm == null)
                {
                    SetError(errCode, m_ProcessClient.GetProcessError(), srcTrace);
                    return false;
                }
                foreach (BottleMonitor bms in bm)
                {
                    if (bms.BottleTypeInfo.Type == bct)
                    {
                        // Each matching monitor is stored right away; a failure stops the loop and
                        // leaves earlier monitors updated.
                        bms.DaysSinceReplaced += 1;
                        bms.InstrumentTime = DateTime.Now;
                        status = m_ProcessClient.UpdateBottleMonitor(bms);
                        if (!status)
                        {
                            SetError(errCode, m_ProcessClient.GetProcessError(), srcTrace);
                            return false;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                msg = "Failed to increment bottle monitor usage.";
                SetException(ex, errCode, msg, srcTrace);
                return false;
            }

            return true;
        }
        /// <summary>
        /// Determines if reagent is expires per target reagent type.
        /// </summary>
        /// <param name="bct">target reagent type</param>
        public bool IsReagentExpired(BottleClassType bct)
        {
            // Returns false both for a reagent that has not expired and for any failure, so Error
            // must be checked to tell them apart.
            string srcTrace = "DatabaseProvider.IsReagentExpired";
            string errCode = DBErrorCodes.ErrorGetConsumable;
            string msg = "";

            if (!IsConnected())
                return false;
            try
            {
                Instrument inst = GetInstrument();
                if (inst == null)
                {
                    SetError(errCode, m_ProcessClient.GetProcessError(), srcTrace);
                    return false;
                }
                BottleMonitor[] bm = m_ProcessClient.GetBottleMonitorsByInstrument(inst);
                if (bm == null)
                {
                    SetError(errCode, m_ProcessClient.GetProcessError(), srcTrace);
                    return false;
                }
                int testDays;
                int maxDays;
                foreach (BottleMonitor bms in bm)
                {
                    if (bms.BottleTypeInfo.Type == bct)
                    {
                        testDays = bms.DaysSinceReplaced;
                        maxDays = bms.LifeTimeDaysLimit;
                        // The test is strictly greater: with a 30-day limit, 30 days is still
                        // valid and 31 is expired. The first expired matching monitor ends the
                        // search.
                        if (testDays > maxDays)
                            return true;
                    }
                }
            }
            catch (Exception ex)
            {
                msg = "Failed to to check if reagent is expired.";
                SetException(ex, errCode, msg, srcTrace);
                return false;
            }

            return false;
        }
        /// <summary>
        /// Get bottle monitors by type for the instrument used by this client.
        /// </summary>
        /// <param name="bct">target bottle type</param>
        public BottleMonitor[] GetBottleMonitors(BottleClassType bct)
        {
            // The database enum is cast to the service enum by numeric value before the call.
            string srcTrace = "DatabaseProvider.GetBottleMonitors";
            string errCode = DBErrorCodes.ErrorGetConsumable;
            string msg = "";

            if (!IsConnected())
                return null;
            BottleMonitor[] results = null;
            try
            {
                results = m_ProcessClient.GetBottleMonitors((TalviTo.Gen3.Services.SampleTrackingMgr.BottleClassType)bct);
                if (results == null)
                {
                    SetError(errCode, m_ProcessClient.GetProcessError(), srcTrace);
                    return null;
                }
                return results;
            }
            catch (Exception ex)
            {
                msg = "Failed to get list of bottles by type.";
                SetException(ex, errCode, msg, srcTrace);
            }
            return null;
        }

        /// <summary>
        /// Calculates the number of runs remaning based on bottle volume remaning and run volume usage.
        /// </summary>
        /// <param name="bottleValue">bottle volume attribute</param>
        /// <param name="maxVol">volume used per run</param>
        private int DetermineBottleValue(float bottleValue, float maxVol)
        {
            // The volume and the quotient are both rounded to three decimals before being cut to
            // an int, so tiny float errors do not drop a whole run. 89.9999 mL at 30 mL per run
            // rounds to 90.0 and gives 3 runs instead of 2; 250 mL at 30 mL gives 8.333 and so 8.
            int runCount = 0;
            double preCutValue = 0;
            double temp = 0;
            double cutA = 0;

            try
            {
                preCutValue = Math.Round( (double)bottleValue, 3);

                // Callers pass only per-run volumes above zero, which keeps this division finite.
                cutA = preCutValue / maxVol;

                temp = Math.Round(cutA, 3);

                // The cast drops the fractional part, so partial runs never count.
                runCount = (int)temp;
            }
            catch (Exception)
            {
            }

            // Any exception leaves the count at 0.
            return runCount;

        }
        /// <summary>
        /// Get a list of bottle monitors by instrument associated with this client.
        /// </summary>
        public BottleMonitor[] GetBottleMonitorsByInstrument()
        {
            // Besides fetching the monitors, fills in their run-based figures from the per-run
            // maximum volumes.
            string srcTrace = "DatabaseProvider.GetBottleMonitorsByInstrument";
            string errCode = DBErrorCodes.ErrorGetConsumable;
            string msg = "";

            if (!IsConnected())
                return null;
            BottleMonitor[] results = null;
            Instrument inst = null;
            try
            {
                inst = this.GetInstrument();
                if (inst == null)
                {
                    SetError(errCode, m_ProcessClient.GetProcessError(), srcTrace);
                    return null;
                }
                results = m_ProcessClient.GetBottleMonitorsByInstrument(inst);
                if (results == null)
                {
                    SetError(errCode, m_ProcessClient.GetProcessError(), srcTrace);
                    return null;
                }


                // Calculate the Runs Left
                ScriptGroup sg = GetMaxVolumesForRun();
                // Without the per-run volumes no run counts can be worked out, so the whole call
                // fails.
                if (sg == null || sg.BottleMetaData == null)
                {
                    SetError(errCode, m_ProcessClient.GetProcessError(), srcTrace);
                    return null;
                }

                float volume = 0.0F;
                BottleClassType rt = BottleClassType.None;

 
               
                foreach (BottleMonitor bm in results)
                {
                    // RunsLeft is reset first, so a bottle type with no positive per-run volume
                    // reports 0 runs left. RunsLimit and RunsAlertLimit keep the values received
                    // from the service in that case.
                    bm.RunsLeft = 0;

                    rt = bm.BottleTypeInfo.Type;
                    // Reading a bottle type that is missing from the volume table throws, which
                    // sends the call to the catch and returns null.
                    volume = sg.BottleMetaData[rt];
                    if (volume > 0)
                    {
                        // Each limit is converted with the same per-run volume: VolumeLimit 300,
                        // VolumeAlert 60 and VolumeLeft 250 at 30 per run give 10, 2 and 8.
                        bm.RunsLimit = DetermineBottleValue(bm.VolumeLimit, volume);
                        bm.RunsAlertLimit = DetermineBottleValue(bm.VolumeAlert, volume);
                        bm.RunsLeft = DetermineBottleValue(bm.VolumeLeft, volume);
                    }

                }
                return results;
            }
            catch (Exception ex)
            {
                msg = "Failed to get list of bottles by type.";
                SetException(ex, errCode, msg, srcTrace);
            }
            return null;
        }
        /// <summary>
        /// Get a list of bottle monitors by instrument associated with this client.
        /// </summary>
        public BottleMonitor[] GetBottleMonitorsByInstrument(string instName)
        {
            // Same calculation for an instrument found by name. Unlike the version without
            // parameters, this one never creates an instrument.
            string srcTrace = "DatabaseProvider.GetBottleMonitorsByInstrument";
            string errCode = DBErrorCodes.ErrorGetConsumable;
            string msg = "";

            if (!IsConnected())
                return null;
            BottleMonitor[] results = null;
            Instrument inst = null;
            try
            {
                inst = this.GetInstrument(instName);
                if (inst == null)
                {
                    SetError(errCode, m_ProcessClient.GetProcessError(), srcTrace);
                    return null;
                }
                results = m_ProcessClient.GetBottleMonitorsByInstrument(inst);
                if (results == null)
                {
                    SetError(errCode, m_ProcessClient.GetProcessError(), srcTrace);
                    return null;
                }

                // Calculate the Runs Left
                ScriptGroup sg = GetMaxVolumesForRun();
                if (sg == null || sg.BottleMetaData == null)
                {
                    SetError(errCode, m_ProcessClient.GetProcessError(), srcTrace);
                    return null;
                }

                float volume = 0.0F;
                BottleClassType rt = BottleClassType.None;



                foreach (BottleMonitor bm in results)
                {
                    bm.RunsLeft = 0;

                    rt = bm.BottleTypeInfo.Type;
                    // Same table lookup as the other overload; a missing bottle type ends in the
                    // catch.
                    volume = sg.BottleMetaData[rt];
                    if (volume > 0)
                    {
                        bm.RunsLimit = DetermineBottleValue(bm.VolumeLimit, volume);
                        bm.RunsAlertLimit = DetermineBottleValue(bm.VolumeAlert, volume);
                        bm.RunsLeft = DetermineBottleValue(bm.VolumeLeft, volume);
                    }

                }
                return results;
            }
            catch (Exception ex)
            {
                msg = "Failed to get list of bottles by type.";
                SetException(ex, errCode, msg, srcTrace);
            }
            return null;
        }
        /// <summary>
        /// Get consumable by type and most recent date (ie, NewestDate).
        /// </summary>
        /// <param name="cct">target consumable type</param>
        /// <param name="dft">target date filter</param>
        public Consumable GetConsumable(ConsumableClassType cct, DateFilterType dft)
        {
            // The date filter selects which consumable of the type is returned, limited to this
            // machine's instrument.
            string srcTrace = "DatabaseProvider.GetConsumable";
            string errCode = DBErrorCodes.ErrorGetConsumable;
            string msg = "";

            if (!IsConnected())
                return null;
            Consumable results = null;
            try
            {
                Instrument inst = GetInstrument();
                if (inst == null)
                {
                    SetError(errCode, m_ProcessClient.GetProcessError(), srcTrace);
                    return null;
                }

                results = m_ProcessClient.GetConsumable(cct, dft, inst);
                if (results == null)
                {
                    SetError(errCode, m_ProcessClient.GetProcessError(), srcTrace);
                    return null;
                }
                return results;
            }
            catch (Exception ex)
            {
                msg = "Failed to get consumable by type and date match.";
                SetException(ex, errCode, msg, srcTrace);
            }
            return null;
        }
        /// <summary>
        /// Get consumable by type and barcode id.
        /// </summary>
        /// <param name="cct">target consumable type</param>
        /// <param name="barcode">target reagent barcode</param>
        public Consumable GetConsumableByBarcode(ConsumableClassType cct, string barcode)
        {
            // Looks up a consumable by type and barcode; ConsumableExists relies on a null reply
            // here.
            string srcTrace = "DatabaseProvider.GetConsumableByBarcode";
            string errCode = DBErrorCodes.ErrorGetConsumable;
            string msg = "";

            if (!IsConnected())
                return null;
            Consumable results = null;
            try
            {
                results = m_ProcessClient.GetConsumableByBarcode(cct, barcode);
                if (results == null)
                {
                    SetError(errCode, m_ProcessClient.GetProcessError(), srcTrace);
                    return null;
                }
                return results;
            }
            catch (Exception ex)
            {
                msg = "Failed to get consumable by type and barcode.";
                SetException(ex, errCode, msg, srcTrace);
            }
            return null;
        }
        /// <summary>
        /// Get parsed by type reagent barcode id.
        /// </summary>
        /// <param name="cct">target consumable type</param>
        /// <param name="barcode">unparsed reagent barcode</param>
        public Barcode ParseBarcode(ConsumableClassType cct, string barcode)
        {
            // barcode must not be null: it is trimmed before the try block, so a null value throws
            // to the caller.
            string srcTrace = "DatabaseProvider.ParseBarcode";
            string errCode = DBErrorCodes.ErrorGetConsumable;
            string msg = "";

            if (!IsConnected())
                return null;
            Barcode results = null;
            string ScrubBarcode = barcode.Trim();
            try
            {
                // Leading and trailing whitespace has been removed before the service parses the
                // barcode for the given type.
                results = m_ProcessClient.ParseBarcode(ScrubBarcode, cct);
                if (results == null)
                {
                    SetError(errCode, m_ProcessClient.GetProcessError(), srcTrace);
                    return null;
                }
                return results;
            }
            catch (Exception ex)
            {
                msg = "Failed to parse barcode by type and barcode.";
                SetException(ex, errCode, msg, srcTrace);
            }
            return null;
        }
        /// <summary>
        /// Get a list of file types stored in the database repository.
        /// </summary>
        public FileTypeInfo[] GetFileTypes()
        {
            // Returns every file type record; null is failure.
            string srcTrace = "DatabaseProvider.GetFileTypes";
            string errCode = DBErrorCodes.ErrorGetFileType;
            string msg = "";

            if (!IsConnected())
                return null;
            FileTypeInfo[] results = null;
            try
            {
                results = m_ProcessClient.GetFileTypes();
                if (results == null)
                {
                    SetError(errCode, m_ProcessClient.GetProcessError(), srcTrace);
                    return null;
                }
                return results;
            }
            catch (Exception ex)
            {
                msg = "Failed to get list of file types.";
                SetException(ex, errCode, msg, srcTrace);
            }
            return null;
        }
        /// <summary>
        /// Get a list of status types stored in the database repository.
        /// </summary>
        public StatusType[] GetStatusTypes()
        {
            // Returns every status type record; null is failure.
            string srcTrace = "DatabaseProvider.GetStatusTypes";
            string errCode = DBErrorCodes.ErrorGetStatusType;
            string msg = "";

            if (!IsConnected())
                return null;
            StatusType[] results = null;
            try
            {
                results = m_ProcessClient.GetStatusTypes();
                if (results == null)
                {
                    SetError(errCode, m_ProcessClient.GetProcessError(), srcTrace);
                    return null;
                }
                return results;
            }
            catch (Exception ex)
            {
                msg = "Failed to get list of status types.";
                SetException(ex, errCode, msg, srcTrace);
            }
            return null;
        }
        /// <summary>
        /// Get status type by type.
        /// </summary>
        /// <param name="sct">target status type</param>
        public StatusType GetStatusTypeByType(StatusClassType sct)
        {
            // Fetches all status types and picks the first whose Type matches. The service enum is
            // cast to the database enum by numeric value for the comparison.
            string srcTrace = "DatabaseProvider.GetStatusTypeByType";
            string errCode = DBErrorCodes.ErrorGetStatusType;
            string msg = "";

            if (!IsConnected())
                return null;
            StatusType[] results = null;
            StatusType result = null;
            try
            {
                results = m_ProcessClient.GetStatusTypes();
                if (results == null)
                {
                    SetError(errCode, m_ProcessClient.GetProcessError(), srcTrace);
                    return null;
                }
                result = results.FirstOrDefault(item => item.Type == (TalviTo.Gen3.Database.StatusClassType)sct);
                // No match is a failure, with a message naming the requested type.
                if (result == null)
                {
                    msg = string.Format("Failed to find status type {0}.", sct);
                    SetError(errCode, msg, srcTrace);
                    return null;
                }
                return result;
            }
            catch (Exception ex)
            {
                msg = "Failed to get list of status type.";
                SetException(ex, errCode, msg, srcTrace);
            }
            return null;
        }
        /// <summary>
        /// Get a list of scan types stored in the database repository.
        /// </summary>
        public ScanTypeInfo[] GetScanTypes()
        {
            // Returns every scan type record; null is failure.
            string srcTrace = "DatabaseProvider.GetScanTypes";
            string errCode = DBErrorCodes.ErrorGetScanType;
            string msg = "";

            if (!IsConnected())
                return null;
            ScanTypeInfo[] results = null;
            try
            {
                results = m_ProcessClient.GetScanTypes();
                if (results == null)
                {
                    SetError(errCode, m_ProcessClient.GetProcessError(), srcTrace);
                    return null;
                }
                return results;
            }
            catch (Exception ex)
            {
                msg = "Failed to get list of scan types.";
                SetException(ex, errCode, msg, srcTrace);
            }
            return null;
        }
        /// <summary>
        /// Get a list of bottle types.
        /// </summary>
        public BottleTypeInfo[] GetBottleTypes()
        {
            // Returns every bottle type record; null is failure.
            string srcTrace = "DatabaseProvider.GetBottleTypes";
            string errCode = DBErrorCodes.ErrorGetBottleType;
            string msg = "";

            if (!IsConnected())
                return null;
            BottleTypeInfo[] results = null;
            try
            {
                results = m_ProcessClient.GetBottleTypes();
                if (results == null)
                {
                    SetError(errCode, m_ProcessClient.GetProcessError(), srcTrace);
                    return null;
                }
                return results;
            }
            catch (Exception ex)
            {
                msg = "Failed to get list of bottle types.";
                SetException(ex, errCode, msg, srcTrace);
            }
            return null;
        }
        /// <summary>
        /// Records information in a sample history instance and updates the status of the sample.
        /// </summary>
        /// <param name="wcfSample">sample state to update</param>
        /// <param name="sct">sample status type</param>
        public Sample SampleUpdate(Sample wcfSample, StatusClassType sct)
        {
            // errCode starts empty and is set inside the try, before the service call, so an
            // exception from that call still reports the sample update code.
            string srcTrace = "DatabaseProvider.SampleUpdate";
            string errCode = "";
            string msg = "";
            Sample dbSample = null;

            if (!IsConnected())
                return null;
            try
            {
                errCode = DBErrorCodes.ErrorSampleUpdate;
                // The service records the status change and returns the stored sample.
                dbSample = m_ProcessClient.UpdateSampleStatus(wcfSample, sct);
                if (dbSample == null)
                {
                    SetError(errCode, m_ProcessClient.GetProcessError(), srcTrace);
                    return null;
                }

                return dbSample;
            }
            catch (Exception ex)
            {
                msg = "Failed record sample update event.";
                SetException(ex, errCode, msg, srcTrace);
            }
            return null;
        }
        /// <summary>
        /// Records information in a service run instance.
        /// </summary>
        /// <param name="wcfRun">run state to create</param>
        public Run ServiceRunCreate(Run wcfRun)
        {
            // Creates a service run on the service side and returns the stored run; null is
            // failure.
            string srcTrace = "DatabaseProvider.ServiceRunCreate";
            string errCode = DBErrorCodes.ErrorServiceRunCreate;
            string msg = string.Empty;
            Run dbRun = null;

            if (!IsConnected())
                return null;

            try
            {
                dbRun = m_ProcessClient.CreateServiceRun(wcfRun);
                if (dbRun == null)
                {
                    SetError(errCode, m_ProcessClient.GetProcessError(), srcTrace);
                    return null;
                }
                return dbRun;
            }
            catch (Exception ex)
            {
                msg = "Failed record service run create event.";
                SetException(ex, errCode, msg, srcTrace);
            }

            return null;
        }

        /// <summary>
        /// Records information in a sample run instance.
        /// </summary>
        /// <param name="wcfRun">run state to create</param>
        public Run RunCreate(Run wcfRun)
        {
            // Creates a sample run and returns the stored version with any fields the service
            // filled in.
            string srcTrace = "DatabaseProvider.RunCreate";
            string errCode = "";
            string msg = "";
            Run dbRun = null;

            if (!IsConnected())
                return null;

            try
            {
                errCode = DBErrorCodes.ErrorRunCreate;
                dbRun = m_ProcessClient.CreateRun(wcfRun);
                if (dbRun == null)
                {
                    SetError(errCode, m_ProcessClient.GetProcessError(), srcTrace);
                    return null;
                }
                return dbRun;
            }
            catch (Exception ex)
            {
                msg = "Failed record run create event.";
                SetException(ex, errCode, msg, srcTrace);
            }

            return null;
        }

        /// <summary>
        /// Records information in a sample run instance using external user comment.
        /// </summary>
        /// <param name="wcfRun">run state to update</param>
        /// <param name="cmt">user comment</param>
        public Run RunUpdateComment(Run wcfRun, string cmt)
        {
            // Sends the run together with the comment and returns the stored run.
            string srcTrace = "DatabaseProvider.RunUpdate";
            string errCode = "";
            string msg = "";
            Run dbRun = null;

            if (!IsConnected())
                return null;
            try
            {
                errCode = DBErrorCodes.ErrorRunUpdate;
                dbRun = m_ProcessClient.UpdateRunComment(wcfRun, cmt);
                if (dbRun == null)
                {
                    SetError(errCode, m_ProcessClient.GetProcessError(), srcTrace);
                    return null;
                }

                return dbRun;
            }
            catch (Exception ex)
            {
                msg = "Failed record run update event.";
                SetException(ex, errCode, msg, srcTrace);
            }

            return null;
        }
        /// <summary>
        /// Records information in a sample run instance.
        /// </summary>
        /// <param name="wcfRun">run state to update</param>
        /// <param name="sct">run status type</param>
        public Run RunUpdate(Run wcfRun, StatusClassType sct)
        {
            // Moves the run to the given status on the service side and returns the stored run.
            string srcTrace = "DatabaseProvider.RunUpdate";
            string errCode = "";
            string msg = "";
            Run dbRun = null;

            if (!IsConnected())
                return null;
            try
            {
                errCode = DBErrorCodes.ErrorRunUpdate;
                dbRun = m_ProcessClient.UpdateRunStatus(wcfRun, sct);
                if (dbRun == null)
                {
                    SetError(errCode, m_ProcessClient.GetProcessError(), srcTrace);
                    return null;
                }

                return dbRun;
            }
            catch (Exception ex)
            {
                msg = "Failed record run update event.";
                SetException(ex, errCode, msg, srcTrace);
            }

            return null;
        }
        /// <summary>
        /// Records information in a sample run instance.
        /// </summary>
        /// <param name="wcfRun">run state to update</param>
        public Run RunUpdate(Run wcfRun)
        {
            // Writes the whole run object back without a status change.
            string srcTrace = "DatabaseProvider.RunUpdate";
            string errCode = "";
            string msg = "";
            Run dbRun = null;

            if (!IsConnected())
                return null;
            try
            {
                errCode = DBErrorCodes.ErrorRunUpdate;
                dbRun = m_ProcessClient.UpdateRun(wcfRun);
                if (dbRun == null)
                {
                    SetError(errCode, m_ProcessClient.GetProcessError(), srcTrace);
                    return null;
                }

                return dbRun;
            }
            catch (Exception ex)
            {
                msg = "Failed to update run.";
                SetException(ex, errCode, msg, srcTrace);
            }

            return null;
        }

        /// <summary>
        /// Records information in a service run instance.
        /// </summary>
        /// <param name="wcfRun">run state to update</param>
        /// <param name="newRunStatus">new run status type</param>
        public bool ServiceRunUpdate(Run wcfRun, StatusClassType newRunStatus)
        {
            // Returns the service's boolean; a false result also records the service error with
            // the service-run update code.
            string srcTrace = "DatabaseProvider.ServiceRunUpdate";
            string errCode = DBErrorCodes.ErrorServiceRunUpdate;
            string msg = string.Empty;
            bool status = false;

            if (!IsConnected())
                return status;
            
            try
            {
                status = m_ProcessClient.ServiceRunUpdate(wcfRun,newRunStatus);
                if (!status)
                {
                    SetError(errCode, m_ProcessClient.GetProcessError(), srcTrace);
                    return status;
                }
                return status;
            }
            catch (Exception ex)
            {
                msg = "Failed to update service run.";
                SetException(ex, errCode, msg, srcTrace);
            }

            return status;
        }

        /// <summary>
        /// Records information about the run during post hyb processing.
        /// </summary>
        /// <param name="wcfRun">run to process</param>
        /// <param name="sct">run status type</param>
        public bool PostHybProcessing(Run wcfRun, StatusClassType sct)
        {
            // PostHybProcessing starts processing on this machine's instrument. Every other status
            // is sent as an update under the completion error code.
            string srcTrace = "DatabaseProvider.PostHybProcessing";
            string errCode = "";
            string msg = "";
            bool status = false;

            if (!IsConnected())
                return false;
            try
            {
                if (sct == StatusClassType.PostHybProcessing)
                {
                    errCode = DBErrorCodes.ErrorPostHybStart;

                    // Sets the process instrument.
                    Instrument inst = GetInstrument();
                    if (inst == null)
                    {
                        SetError(errCode, m_ProcessClient.GetProcessError(), srcTrace);
                        return false;
                    }
                    status = m_ProcessClient.PostHybProcessing(inst, wcfRun);
                    if (!status)
                    {
                        SetError(errCode, m_ProcessClient.GetProcessError(), srcTrace);
                        return false;
                    }
                }
                else
                {
                    //Must be PostHybComplete
                    errCode = DBErrorCodes.ErrorPostHybComplete;
                    // Any status other than PostHybProcessing goes to this update call.
                    status = m_ProcessClient.PostHybUpdate(wcfRun, sct);
                    if (!status)
                    {
                        SetError(errCode, m_ProcessClient.GetProcessError(), srcTrace);
                        return false;
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                msg = "Failed record post-hyb processing event.";
                SetException(ex, errCode, msg, srcTrace);
            }

            return false;
        }

        /// <summary>
        /// Records information about the sample during scan processing.
        /// </summary>
        /// <param name="wcfSample">sample to process</param>
        /// <param name="sct">sample status type</param>
        public bool ScanProcessing(Sample wcfSample, StatusClassType sct)
        {
            // Only the ScanProcessing status does anything; any other status returns true without
            // a service call.
            string srcTrace = "DatabaseProvider.ScanProcessing";
            string errCode = "";
            string msg = "";
            bool status = false;

            if (!IsConnected())
                return false;
            try
            {
                if (sct == StatusClassType.ScanProcessing)
                {
                    errCode = DBErrorCodes.ErrorScanStart;

                    // Sets the scan instrument.
                    Instrument inst = GetInstrument();
                    if (inst == null)
                    {
                        SetError(errCode, m_ProcessClient.GetProcessError(), srcTrace);
                        return false;
                    }
                    status = m_ProcessClient.ScanProcessing(inst, wcfSample);
                    if (!status)
                    {
                        SetError(errCode, m_ProcessClient.GetProcessError(), srcTrace);
                        return false;
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                msg = "Failed record scanprocessing event.";
                SetException(ex, errCode, msg, srcTrace);
            }

            return false;
        }
        /// <summary>
        /// Records information about the sample when analysis has completed.
        /// </summary>
        /// <param name="wcfSample">sample to update</param>
        /// <param name="mtxFile">sample matrix file</param>
        /// <param name="rccFile">sample run folder file</param>
        public bool AnalyzeComplete(Sample wcfSample, SampleFile mtxFile, SampleFile rccFile)
        {
            // Loads both files fully into memory, sends them with the sample and, once the service
            // accepts them, deletes the local copies.
            string srcTrace = "DatabaseProvider.AnalyzeComplete";
            string errCode = "";
            string msg = "";
            bool status = false;

            if (!IsConnected())
                return false;
            try
            {
                // The files are read before errCode is set, so a missing file is reported through
                // the catch with an empty error code.
                mtxFile.DataStream = File.ReadAllBytes(mtxFile.Filepath);
                rccFile.DataStream = File.ReadAllBytes(rccFile.Filepath);
                errCode = DBErrorCodes.ErrorAnalyzeComplete;
                status = m_ProcessClient.AnalyzeComplete(wcfSample, mtxFile, rccFile);
                if (!status)
                {
                    SetError(errCode, m_ProcessClient.GetProcessError(), srcTrace);
                    return false;
                }
                // Deletion runs only after the service has stored the data, so a failed upload
                // leaves the local files in place. Logger.DeleteFile reports its failure text
                // through m_Error.
                if (!Logger.DeleteFile(mtxFile.Filepath, ref m_Error))
                {
                    SetError(errCode, m_Error, srcTrace);
                    return false;
                }
                if (!Logger.DeleteFile(rccFile.Filepath, ref m_Error))
                {
                    SetError(errCode, m_Error, srcTrace);
                    return false;
                }
                return true;
            }
            catch (Exception ex)
            {
                msg = "Failed record analyze event.";
                SetException(ex, errCode, msg, srcTrace);
            }

            return false;
        }
        /// <summary>
        /// Records information about the run during report generation.
        /// </summary>
        /// <param name="wcfRun">run to process</param>
        /// <param name="sct">run status type</param>
        public bool ReportUpdate(Run wcfRun, StatusClassType sct)
        {
            // Passes the run and status to the service; false is failure with the report update
            // code.
            string srcTrace = "DatabaseProvider.ReportUpdate";
            string errCode = "";
            string msg = "";
            bool status = false;

            if (!IsConnected())
                return false;
            try
            {
                errCode = DBErrorCodes.ErrorReportUpdate;
                status = m_ProcessClient.ReportUpdate(wcfRun, sct);
                if (!status)
                {
                    SetError(errCode, m_ProcessClient.GetProcessError(), srcTrace);
                    return false;
                }

                return true;
            }
            catch (Exception ex)
            {
                msg = "Failed record report event.";
                SetException(ex, errCode, msg, srcTrace);
            }

            return false;
        }

        /// <summary>
        /// Records information about the sample when report generation has completed.
        /// </summary>
        /// <param name="wcfSample">sample to update</param>
        /// <param name="pdfFile">sample report pdf file</param>
        /// <param name="xmlFile">sample report xml file</param>
        public bool ReportComplete(Sample wcfSample, SampleFile pdfFile, SampleFile xmlFile)
        {
            // Unlike AnalyzeComplete, the files are passed as given; nothing is read from disk or
            // deleted here.
            string srcTrace = "DatabaseProvider.ReportComplete";
            string errCode = "";
            string msg = "";
            bool status = false;

            if (!IsConnected())
                return false;
            try
            {
                errCode = DBErrorCodes.ErrorReportComplete;
                status = m_ProcessClient.ReportComplete(wcfSample, pdfFile, xmlFile);
                if (!status)
                {
                    SetError(errCode, m_ProcessClient.GetProcessError(), srcTrace);
                    return false;
                }
                return true;
            }
            catch (Exception ex)
            {
                msg = "Failed record report event.";
                SetException(ex, errCode, msg, srcTrace);
            }
            return false;
        }
        /// <summary>
        /// Record the sample of run folder in the database repository.
        /// </summary>
        /// <param name="wcfRun">target run instance</param>
        /// <param name="archiveName">run folder archive</param>
        /// <param name="runArchiveStream">memory stream of in run archive content</param>
        public bool RecordRunArchiveFile(Run wcfRun, string archiveName, MemoryStream runArchiveStream)
        {
            // Builds a RunFile of type RunArchive, with the archive name as both its name and
            // path, linked to the run by ID.
            string srcTrace = "DatabaseProvider.RecordRunArchiveFile";
            string errCode = DBErrorCodes.ErrorRunFile;
            string msg = "";
            string error = "";
            bool status = false;

            if (!IsConnected())
                return false;
            try
            {
                RunFile rf = null;
                msg = string.Format("Recording run archive file: {0}", archiveName);
                LogMessage(MessageType.INFO, msg, srcTrace);
                rf = new RunFile();
                rf.Name = archiveName;
                rf.Filepath = archiveName;
                rf.RunID = wcfRun.ID;
                rf.TypeInfo = new FileTypeInfo();
                rf.TypeInfo.Type = TalviTo.Gen3.Database.FileType.RunArchive;
                // ToArray copies the whole buffer, whatever the stream's current position, so the
                // caller need not rewind it.
                rf.DataStream = runArchiveStream.ToArray();
                status = m_ProcessClient.RecordRunFile(rf);
                if (!status)
                {
                    SetError(errCode, m_ProcessClient.GetProcessError(), srcTrace);
                    // The failure is logged here as well as recorded in Error.
                    LogMessage(MessageType.ERROR, m_Error, srcTrace);
                    return false;
                }
                return true;
            }
            catch (Exception ex)
            {
                msg = "Failed record run archive file event.";
                SetException(ex, errCode, msg, srcTrace);
            }
            return false;
        }
        /// <summary>
        /// Get run bottle volumes meta data.
        /// </summary>
        public ScriptGroup GetMaxVolumesForRun()
        {
            // The returned script group carries BottleMetaData, the per-bottle volume table that
            // the bottle monitor methods use for run counts.
            string srcTrace = "DatabaseProvider.GetMaxVolumesForRun";
            string errCode = DBErrorCodes.ErrorGetScript;
            string msg = "";

            if (!IsConnected())
                return null;
            ScriptGroup results = null;
            try
            {
                results = m_ProcessClient.GetMaxVolumesForRun();
                if (results == null)
                {
                    SetError(errCode, m_ProcessClient.GetProcessError(), srcTrace);
                    return null;
                }
                return results;
            }
            catch (Exception ex)
            {
                msg = "Failed to get max run volumes.";
                SetException(ex, errCode, msg, srcTrace);
            }
            return null;
        }
        /// <summary>
        /// Get run bottle volumes Alert limits
        /// </summary>
        public ScriptGroup GetAlertVolumesForRun()
        {
            // Same as GetMaxVolumesForRun, but for the alert volume limits.
            string srcTrace = "DatabaseProvider.GetAlertVolumesForRun";
            string errCode = DBErrorCodes.ErrorGetScript;
            string msg = "";

            if (!IsConnected())
                return null;
            ScriptGroup results = null;
            try
            {
                results = m_ProcessClient.GetAlertVolumesForRun();
                if (results == null)
                {
                    SetError(errCode, m_ProcessClient.GetProcessError(), srcTrace);
                    return null;
                }
                return results;
            }
            catch (Exception ex)
            {
                msg = "Failed to get alert run volumes.";
                SetException(ex, errCode, msg, srcTrace);
            }
            return null;
        }

        /// <summary>
        /// get the script types
        /// </summary>
        public ScriptTypeInfo[] GetScriptTypes()
        {
            // Returns every script type record; null is failure.
            string srcTrace = "DatabaseProvider.GetScriptTypes";
            string errCode = DBErrorCodes.ErrorGetScript;
            string msg = "";

            if (!IsConnected())
                return null;
            ScriptTypeInfo[] results = null;
            try
            {
                results = m_ProcessClient.GetScriptTypes();
                if (results == null)
                {
                    SetError(errCode, m_ProcessClient.GetProcessError(), srcTrace);
                    return null;
                }
                return results;
            }
            catch (Exception ex)
            {
                msg = "Failed to get list of script types.";
                SetException(ex, errCode, msg, srcTrace);
            }
            return null;
        }
        /// <summary>
        /// Get the parameters belonging to a script group.
        /// </summary>
        public ScriptParameter[] GetScriptGroupParameters(ScriptGroup sg)
        {
            // Returns the parameters of the given script group.
            string srcTrace = "DatabaseProvider.GetScriptGroupParameters";
            string errCode = DBErrorCodes.ErrorGetScript;
            string msg = "";

            if (!IsConnected())
                return null;
            ScriptParameter[] results = null;
            try
            {
                results = m_ProcessClient.GetScriptGroupParameters(sg);
                if (results == null)
                {
                    SetError(errCode, m_ProcessClient.GetProcessError(), srcTrace);
                    return null;
                }
                return results;
            }
            catch (Exception ex)
            {
                msg = "Failed to get list of scripts parameters.";
                SetException(ex, errCode, msg, srcTrace);
            }
            return null;
        }
        /// <summary>
        /// Get the script files belonging to a script group.
        /// </summary>
        public ScriptFile[] GetScriptFilesByGroups(ScriptGroup sg)
        {
            // Returns the script files of the given group; GetScriptProcessTime searches this list
            // by name.
            string srcTrace = "DatabaseProvider.GetScriptFilesByGroups";
            string errCode = DBErrorCodes.ErrorGetScript;
            string msg = "";

            if (!IsConnected())
                return null;
            ScriptFile[] results = null;
            try
            {
                results = m_ProcessClient.GetScriptFilesByGroup(sg);
                if (results == null)
                {
                    SetError(errCode, m_ProcessClient.GetProcessError(), srcTrace);
                    return null;
                }
                return results;
            }
            catch (Exception ex)
            {
                msg = "Failed to get list of scripts files.";
                SetException(ex, errCode, msg, srcTrace);
            }
            return null;
        }
        /// <summary>
        /// Get a script group by ID.
        /// </summary>
        /// <param name="id">unique script group id</param>
        /// <returns></returns>
        public ScriptGroup GetScriptGroupByID(int id)
        {
            // Looks up one script group by ID; DecreaseBottleMonitors uses it to reach the group's
            // volumes.
            string srcTrace = "DatabaseProvider.GetScriptGroupByID";
            string errCode = DBErrorCodes.ErrorGetScript;
            string msg = "";

            if (!IsConnected())
                return null;
            ScriptGroup results = null;
            try
            {
                results = m_ProcessClient.GetScriptGroupByID(id);
                if (results == null)
                {
                    SetError(errCode, m_ProcessClient.GetProcessError(), srcTrace);
                    return null;
                }
                return results;
            }
            catch (Exception ex)
            {
                msg = "Failed to get script group.";
                SetException(ex, errCode, msg, srcTrace);
            }
            return null;
        }
        /// <summary>
        /// Get a list of script groups.
        /// </summary>
        public ScriptGroup[] GetScriptGroups()
        {
            // Returns every script group; null is failure.
            string srcTrace = "DatabaseProvider.GetScriptGroups";
            string errCode = DBErrorCodes.ErrorGetScript;
            string msg = "";

            if (!IsConnected())
                return null;
            ScriptGroup[] results = null;
            try
            {
                results = m_ProcessClient.GetScriptGroups();
                if (results == null)
                {
                    SetError(errCode, m_ProcessClient.GetProcessError(), srcTrace);
                    return null;
                }
                return results;
            }
            catch (Exception ex)
            {
                msg = "Failed to get list of script groups.";
                SetException(ex, errCode, msg, srcTrace);
            }
            return null;
        }

        /// <summary>
        /// Get a list of script groups by script type.
        /// </summary>
        public ScriptGroup[] GetScriptGroupsByScriptType(ScriptType st)
        {
            // Groups of one script type. GetScriptGroupByNameAndType filters this list by name.
            string srcTrace = "DatabaseProvider.GetScriptGroupsByScriptType";
            string errCode = DBErrorCodes.ErrorGetScript;
            string msg = "";

            if (!IsConnected())
                return null;
            ScriptGroup[] results = null;
            try
            {
                results = m_ProcessClient.GetScriptGroupsByScriptType(st);
                if (results == null)
                {
                    SetError(errCode, m_ProcessClient.GetProcessError(), srcTrace);
                    return null;
                }
                return results;
            }
            catch (Exception ex)
            {
                msg = "Failed to get list of script groups.";
                SetException(ex, errCode, msg, srcTrace);
            }
            return null;
        }
        /// <summary>
        /// Get a list of script groups by assay.
        /// </summary>
        public ScriptGroup[] GetScriptGroupsByNameAndAssay(string scriptName, Assay assay)
        {
            // An empty or null script name widens the search to every group of the assay. The
            // assay's ID is read inside the try, so a null assay ends in the catch.
            string srcTrace = "DatabaseProvider.GetScriptGroupsByNameAndAssay";
            string errCode = DBErrorCodes.ErrorGetScript;
            string msg = "";

            if (!IsConnected())
                return null;
            ScriptGroup[] results = null;
            try
            {
                if (string.IsNullOrEmpty(scriptName))
                {
                    results = m_ProcessClient.GetScriptGroupsByAssayID(assay.ID);

                }
                else
                {
                    results = m_ProcessClient.GetScriptGroupsByNameAndAssayID(scriptName, assay.ID);
                }

                if (results == null)
                {
                    SetError(errCode, m_ProcessClient.GetProcessError(), srcTrace);
                    return null;
                }
                return results;
            }
            catch (Exception ex)
            {
                msg = "Failed to get list of script groups by assay ID.";
                SetException(ex, errCode, msg, srcTrace);
            }
            return null;
        }
        /// <summary>
        /// Get a script group by scriptname and script type
        /// </summary>
        public ScriptGroup GetScriptGroupByNameAndType(string scriptName, ScriptType st)
        {
            // Fetches all groups of the type and requires exactly one with the given name.
            ScriptGroup result = null;
            try
            {
                ScriptGroup[] sgList = this.GetScriptGroupsByScriptType(st);
                if (sgList == null)
                    return null;

                List<ScriptGroup> sg = sgList.ToList<ScriptGroup>();
                try
                {
                    // Single throws when no group, or more than one, has the name. Either case
                    // returns null with the exception text in Error.
                    result = sg.Single(s => s.Name == scriptName);
                    return result;
                }
                catch (Exception ex)
                {
                    m_Error = ex.ToString();
                    return null;

                }
            }
            catch (Exception ex)
            {
                m_Error = ex.ToString();
                return null;
            }

        }
        /// <summary>
        /// Get the script processing time by script name and script type.
        /// </summary>
        public int GetScriptProcessTime(string scriptName, ScriptType st)
        {
            // Every failure gives -1, so a real duration is 0 or more only if the stored value is.
            try
            {
                ScriptGroup sg = this.GetScriptGroupByNameAndType(scriptName, st);
                if (sg == null)
                    return -1;
                ScriptFile[] sfList = this.GetScriptFilesByGroups(sg);
                if (sfList == null)
                    return -1;

                List<ScriptFile> sf = sfList.ToList<ScriptFile>();
                ScriptFile result;
                try
                {
                    // The script file is matched by the group's name and exactly one must match;
                    // its ProcessTimeInSeconds is the result.
                    result = sf.Single(s => s.Name == sg.Name);
                    return result.ProcessTimeInSeconds;
                }
                catch (Exception ex)
                {
                    m_Error = ex.ToString();
                    return -1;

                }
            }
            catch (Exception ex)
            {
                m_Error = ex.ToString();
                return -1;
            }

        }


        /// <summary>
        /// Get a list of installed script packages.
        /// </summary>
        public ScriptPackage[] GetScriptPackages()
        {
            // Returns every installed script package; null is failure.
            string srcTrace = "DatabaseProvider.GetScriptPackages";
            string errCode = DBErrorCodes.ErrorGetScript;
            string msg = "";

            if (!IsConnected())
                return null;
            ScriptPackage[] results = null;
            try
            {
                results = m_ProcessClient.GetScriptPackages();
                if (results == null)
                {
                    SetError(errCode, m_ProcessClient.GetProcessError(), srcTrace);
                    return null;
                }
                return results;
            }
            catch (Exception ex)
            {
                msg = "Failed to get list of script packages.";
                SetException(ex, errCode, msg, srcTrace);
            }
            return null;
        }
        /// <summary>
        /// Gets a list of script packages by package name.
        /// </summary>
        /// <param name="name">name of script package</param>
        public ScriptPackage[] GetScriptPackagesByName(string name)
        {
            // Packages matching the name; an empty array is success and null is failure.
            string srcTrace = "DatabaseProvider.GetScriptPackagesByName";
            string errCode = DBErrorCodes.ErrorGetScript;
            string msg = "";

            if (!IsConnected())
                return null;
            ScriptPackage[] results = null;
            try
            {
                results = m_ProcessClient.GetScriptPackagesByName(name);
                if (results == null)
                {
                    SetError(errCode, m_ProcessClient.GetProcessError(), srcTrace);
                    return null;
                }
                return results;
            }
            catch (Exception ex)
            {
                msg = "Failed to get script packages.";
                SetException(ex, errCode, msg, srcTrace);
            }
            return null;
        }
        /// <summary>
        /// Adds an assay.
        /// </summary>
        /// <returns>true on success, else false with Error property set.</returns>
        public bool AddAssay(string name, string title, bool IVD)
        {
            // Builds an active assay with a generated description and run-creation page path, IVD
            // stored as 1 or 0, and fixed version fields. The service's boolean is returned as is,
            // with no error text read on false.
            string srcTrace = "DatabaseProvider.UploadScriptPackage";
            string errCode = DBErrorCodes.ErrorUploadScriptPackage;
            string msg = "";

            if (!IsConnected())
                return false;
            try
            {
                int ivdVal = 0;
                if (IVD)
                {
                    ivdVal = 1;
                }

                Assay assayIn = new Assay();
                assayIn.Active = 1;
                assayIn.CreatedDate = DateTime.Now;
                assayIn.Description = "General purpose assay for " + name + " codesets";
                assayIn.IVD = ivdVal;
                assayIn.Name = name;
                // For a name "X" the page path becomes "~/CreateRunX.aspx".
                assayIn.RunCreationURL = "~/CreateRun" + name + ".aspx";
                assayIn.Title = title;
                assayIn.Version = "01";
                // The version and card version bounds are fixed strings set on every assay created
                // here.
                assayIn.VersionCardLower = "3120";
                assayIn.VersionCardUpper = "3199";

                return m_ProcessClient.AddAssay(assayIn);



            }
            catch (Exception ex)
            {
                msg = "Failed to add assay.";
                SetException(ex, errCode, msg, srcTrace);
            }
            return false;
        }

        /// <summary>
        /// Add a new script package stored on the database repository.
        /// </summary>
        /// <param name="file">package file (zip archive)</param>
        public bool UploadScriptPackage(string file)
        {
            // The name is the file name without its extension, so "pkg.zip" becomes "pkg". The
            // file is opened read-only and streamed as the message body.
            string srcTrace = "DatabaseProvider.UploadScriptPackage";
            string errCode = DBErrorCodes.ErrorUploadScriptPackage;
            string msg = "";

            if (!IsConnected())
                return false;
            try
            {
                DocumentResponse results = null;
                string localName = Path.GetFileName(file);
                string name = Path.GetFileNameWithoutExtension(file);
                using (FileStream inFile = new FileStream(file, FileMode.Open, FileAccess.Read))
                {
                    results = m_ProcessClient.UploadScriptPackage(
                        new DocumentSaveMessage()
                        {
                            Name = name,
                            DataStream = inFile
                        }
                    );
                    // A failed response sets only Error; the using block still closes the file.
                    if (!results.Result)
                    {
                        m_Error = results.Error;
                        return false;
                    }
                    inFile.Dispose();
                    inFile.Close();
                }
                return true;
            }
            catch (Exception ex)
            {
                msg = "Failed to upload script package.";
                SetException(ex, errCode, msg, srcTrace);
            }
            return false;
        }
        /// <summary>
        /// Maps bottle type to consumable type.
        /// </summary>
        /// <param name="bct">reagent bottle type</param>
        public static ConsumableClassType MapBottleTypeToConsumableType(BottleClassType bct)
        {
            // Sample bottles, and any type other than ethanol, bleach and prime, have no
            // reference-barcode consumable and map to None. CommitBottleMonitor skips sample
            // bottles before calling this.
            if (bct == BottleClassType.EthanolBottle)
                return ConsumableClassType.EthanolBottleRefBarcode;
            else if (bct == BottleClassType.BleachBottle)
                return ConsumableClassType.BleachBottleRefBarcode;
            else if (bct == BottleClassType.PrimeBottle)
                return ConsumableClassType.PrimeBottleRefBarcode;

            return ConsumableClassType.None;
        }
    }
}
