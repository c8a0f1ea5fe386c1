/*
 * Wraps the WCF client for the workflow manager service and turns its calls into status results,
 * so callers get a bool, a StateType or null instead of exceptions. Initialize reads the host and
 * retry count from the system configuration. Connect then creates a WorkflowMgrServiceClient,
 * opens it and keeps its channel in m_WorkflowClient. Every service operation first calls
 * IsConnected, which checks the channel state, pings it and reconnects up to the configured retry
 * count when needed. Failures are kept in the Error text and sent to the optional Logger. Until
 * Initialize or Connect has run, the retry count is zero and every gated operation fails.
 */
using System;
using System.ServiceModel;
using System.Collections.Generic;
using TalviTo.Gen3.Core;
using TalviTo.Gen3.Services;
using System.ServiceProcess;

namespace TalviTo.Gen3.Services
{
    using TalviTo.Gen3.Services.WorkflowMgr;

    ///<summary>
    /// Name: WorkflowProvider
    ///
    /// Description:
    /// WorkflowProvider used to operate the workflows services subsystem.
    ///</summary> 
    public class WorkflowProvider
    {
        // Public accessors

        #region Public Member Accessors


        ///<summary>
        /// Name: Error
        ///
        /// Description:
        /// Gets the error message.
        /// 
        /// Arguments:
        /// None
        /// 
        /// </summary>
        public string Error
        {
            // Holds the text of the most recent failure. A later success does not clear it, so
            // read it only right after a call reports failure.
            get { return m_Error; }
        } // END property Error


        ///<summary>
        /// Name: HostName
        ///
        /// Description:
        /// Gets the host name.
        /// 
        /// Arguments:
        /// None
        /// 
        /// </summary>
        public string HostName
        {
            get { return m_HostName; }
        } // END property HostName


        ///<summary>
        /// Name: Logger
        ///
        /// Description:
        /// Get/sets the system logger.
        /// 
        /// Arguments:
        /// None
        /// 
        /// </summary>
        public Logger Logger
        {
            get { return m_Logger; }
            // A null logger is allowed and silently disables logging.
            set { m_Logger = value; }
        } // END Logger

        /// <summary>
        /// Exposes the raw channel with no connection check or exception handling. After a
        /// reconnect, this returns the new channel object.
        /// </summary>
        public WorkflowMgrClient WorkflowClient
        {

            get { return m_WorkflowClient; }

        } // END property WorkflowClient


        #endregion // END Public Member Accessors

        // Private allocations

        #region Private Members


        string m_HostName;
        /// <summary>
        /// Last failure text. It is written by most methods and filled by reference by the
        /// configuration lookups.
        /// </summary>
        string m_Error;
        /// <summary>
        /// Number of reconnect attempts RecoverConnection makes. It is -1 when the lookup failed,
        /// and 0 before Initialize has run.
        /// </summary>
        int m_ConnectRetry;
        /// <summary>
        /// Channel taken from m_ServiceClient after a successful open. Every service call goes
        /// through it, and it is replaced only when a later Connect succeeds.
        /// </summary>
        WorkflowMgrClient m_WorkflowClient;
        /// <summary>
        /// Owner of the channel. It is set to null whenever the connection is closed or disposed.
        /// </summary>
        WorkflowMgrServiceClient m_ServiceClient;
        Logger m_Logger;

        #endregion // END Private Members


        #region Public Methods

        ///<summary>
        /// Name: WorkflowProvider constructor
        ///</summary> 
        public WorkflowProvider()
        {
        } // END WorkflowProvider constructor


        #endregion // END Public Methods

        #region Public Methods

        ///<summary>
        /// Name: LogMessage
        ///
        /// Description:
        /// Logs a message.
        /// 
        /// Arguments:
        /// None
        /// 
        /// </summary>
        internal void LogMessage(MessageType type, string msg)
        {
            // Logging is optional and never allowed to throw, so a broken logger cannot turn a
            // handled failure into an exception.
            if (m_Logger == null)
                return;

            try
            {
                m_Logger.LogMessage(type, msg);
            }
            catch
            {
                // suppress
            }
        } // END LogMessage

        #endregion


        #region Private Methods


        /// <summary>
        /// Returns the message from at most two levels down. For example, a wrapper whose inner
        /// exception itself has an inner exception yields that innermost message, while a lone
        /// exception yields its own message and null yields "No Exception".
        /// </summary>
        private string GetInnerException(Exception ex)
        {
            string err = "No Exception";

            if (ex == null)
                return err;

            err = ex.Message;

            if (ex.InnerException == null)
                return err;

            err = ex.InnerException.Message;

            if (ex.InnerException.InnerException == null)
                return err;

            err = ex.InnerException.InnerException.Message;

            return err;
        }

        private void SetError(string err)
        {
            this.m_Error = String.Format("{0}", err);
        }

        private void SetException(Exception ex, string err)
        {
            // Stores the caller's context followed by the full exception text (type, message and
            // stack trace), and logs it as an error.
            this.m_Error = String.Format("{0} {1}", err, ex.ToString());

            this.LogMessage(MessageType.Error, m_Error);
        }


        ///<summary>
        /// Name: LookupHost
        ///
        /// Description:
        /// Gets the host from the system configuration.
        ///</summary> 
        private string LookupHost()
        {
            SystemConfiguration config = null;

            // A failed lookup leaves its reason in m_Error by reference, which Initialize returns
            // with as its failure cause.
            config = WorkflowMgrServiceClient.GetConfiguration(ref m_Error);
            if (config == null || config.WorkflowServiceInfo == null)
                return null;

            return config.WorkflowServiceInfo.WcfService.Host;
        } // END LookupHost


        /// <summary>
        /// Reads the retry count in its own configuration lookup and returns -1 as the failure
        /// marker, which Initialize tests for.
        /// </summary>
        private int LookupConnectionRetry()
        {
            SystemConfiguration config = null;

            config = WorkflowMgrServiceClient.GetConfiguration(ref m_Error);
            if (config == null || config.WorkflowServiceInfo == null)
                return -1;

            return config.WorkflowServiceInfo.WcfService.ConnectRetry;
        }

        ///<summary>
        /// Name: DisposeConnection
        ///
        /// Description:
        /// Disconnects the communication channel. Called when Dispose is issued.
        ///</summary> 
        private bool DisposeConnection()
        {
            // Tears the connection down with Abort rather than Close, so it does not wait on the
            // remote side. That makes it usable on a faulted channel.
            String str = "";

            //  Services client was already released.
            //  Just destroy the communication channel object.
            if (m_ServiceClient == null)
            {
                str = "Workflow service socket connection already disposed.";
                LogMessage(MessageType.Status, str);

                return true;
            }

            try
            {
                str = "Aborting workflow service socket connection.";
                LogMessage(MessageType.Status, str);

                // Force abort current client object connection.
                m_ServiceClient.Abort();

                return true;
            }
            catch (Exception ex)
            {
                m_Error = String.Format("DisposeConnection: Exception={0}", ex.ToString());

                LogMessage(MessageType.Error, m_Error);

                return false;
            }
            finally
            {
                // Runs even if Abort throws, so the service client is always dropped and the next
                // Connect starts fresh.
                m_ServiceClient = null;
            }

        } // END DisposeConnection


        ///<summary>
        /// Name: CloseConnection
        ///
        /// Description:
        /// Closes the socket connection.
        ///</summary> 
        private bool CloseConnection()
        {
            // Not curently openned, just exit.
            if (m_ServiceClient == null)
                return true;

            try
            {
                // Can't close a closed socket, just dispose of it.
                if (this.IsCommunicationFaulted())
                {
                    // Close on a faulted channel throws, so a missing or faulted channel is
                    // aborted instead.
                    return this.DisposeConnection();
                }


                // The faulted communication state can be detected using the WorkflowMgrClient State.Faulted
                m_ServiceClient.Close();

                return true;
            }
            catch (Exception ex)
            {
                m_Error = ex.ToString();

                LogMessage(MessageType.Error, m_Error);

                return false;
            }
            finally
            {
                // As in DisposeConnection, the reference is cleared whether closing succeeded or
                // not.
                m_ServiceClient = null;
            }

        } // END Close

        /// <summary>
        /// Determine if a faulted state exist on the communication object or manager.
        /// </summary>
        /// <returns>True if communication is missing or faulted otherwise false.</returns>
        private bool IsCommunicationFaulted()
        {
            // Looks at the channel, not at m_ServiceClient. A missing channel counts as faulted.
            if (m_WorkflowClient == null)
            {
                return true;
            }

            if (this.m_WorkflowClient.State == CommunicationState.Faulted)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Accepts only a WorkflowMgrClient that is neither Closed nor Faulted. States such as
        /// Created or Opened pass, and every rejection reason goes to m_Error without logging.
        /// </summary>
        private bool CheckCommunicationState(object wcfServiceContractObj)
        {
            try
            {
                if (wcfServiceContractObj == null)
                {
                    m_Error = "Invalid client communication manager.";
                    return false;
                }

                if (wcfServiceContractObj is WorkflowMgrClient)
                {
                    WorkflowMgrClient client = (WorkflowMgrClient)wcfServiceContractObj;

                    if (client.State == CommunicationState.Closed)
                    {
                        m_Error = "Process manager client has closed.";
                        return false;
                    }

                    if (client.State == CommunicationState.Faulted)
                    {
                        m_Error = "Process manager client has faulted.";
                        return false;
                    }
                }
                else
                {
                    m_Error = "Invalid communication object type";
                    return false;
                }

                return true;
            }
            catch (Exception ex)
            {
                m_Error = ex.ToString();

                LogMessage(MessageType.Error, m_Error);

                return false;
            }
        } // END CheckCommunicationState


        ///<summary>
        /// Name: RecoverConnection
        ///
        /// Description:
        /// Retry connecting to service on loss of connection.
        ///</summary> 
        private bool RecoverConnection()
        {
            String str = "";

            try
            {
                str = String.Format("Attempting to re-establish workflow service connection.");
                LogMessage(MessageType.Info, str);

                // Attempts are numbered from 1 for the log text. With m_ConnectRetry = 3 there are
                // at most three Connect calls, and each one disposes the previous client first.
                for (int i = 1; i <= m_ConnectRetry; i++)
                {
                    if (this.Connect(m_HostName, i))
                        return true;

                    // Waits 100 ms after each failed attempt, including the last, before giving
                    // up.
                    System.Threading.Thread.Sleep(100);
                }

                m_Error = String.Format("All attempts in re-establishing a workflow service connection have failed.");
                LogMessage(MessageType.Warning, m_Error);

                return false;
            }
            catch (Exception ex)
            {
                m_Error = ex.ToString();

                LogMessage(MessageType.Error, m_Error);

                return false;
            }
        } // END RecoverConnection

        ///<summary>
        /// Name: Restart Services
        ///
        /// Description:
        /// Restart the services required by Gen3 
        ///</summary> 
        private bool RestartServices()
        {
            // Starts the database service first and the Gen3 host service only if that succeeded,
            // since success short-circuits the second call.
            String str = "";

            str = String.Format("Attempting to restart services.");
            LogMessage(MessageType.Status, str);

            bool success = true;

            try
            {
                success = this.ServiceStart("MSSQL$SQLEXPRESS");

                if (success)
                    success = this.ServiceStart("Gen3ServiceHost");
            }
            catch
            {
                success = false;
            }

            return success;

        } // END RestartServices

        private bool ServiceStart(string serviceName)
        {
            string str = "";

            if (String.IsNullOrEmpty(serviceName))
            {
                m_Error = "Service name cannot be empty.";
                return false;
            }

            try
            {
                ServiceController sc = new ServiceController(serviceName);

                // Only a Stopped service is started. Any other state, such as StartPending or
                // Paused, returns true without action.
                if (sc.Status == ServiceControllerStatus.Stopped)
                {
                    str = String.Format("Attempting to start service {0}.", serviceName);
                    LogMessage(MessageType.Status, str);

                    sc.Start();

                    // Waits up to one minute. On timeout it throws, which the catch below turns
                    // into false with the reason in m_Error.
                    sc.WaitForStatus(ServiceControllerStatus.Running, new TimeSpan(0, 1, 0));
                }

                return true;
            }
            catch (Exception e)
            {
                m_Error = String.Format("Exception trying to start service {0}: {1}", serviceName, e.ToString());
                return false;
            }
        } // END ServiceStart

        #endregion // END Private Methods


        #region Public Methods


        #region Initialize and Close/Disconnect


        ///<summary>
        /// Name: Initialize
        ///
        /// Description:
        /// Initializes the workflow provider.
        ///</summary> 
        public bool Initialize()
        {
            string str = "Enter";
            LogMessage(MessageType.Status, str);

            // An empty host ends initialization with the configuration lookup's reason already in
            // m_Error.
            m_HostName = this.LookupHost();
            if (String.IsNullOrEmpty(m_HostName))
                return false;

            m_ConnectRetry = this.LookupConnectionRetry();
            // A retry count of 0 is accepted; a failed first connect then makes no further
            // attempts.
            if (m_ConnectRetry == -1)
                return false;

            str = String.Format("Host={0}", m_HostName);
            LogMessage(MessageType.Status, str);

            // One direct attempt, followed by the retry loop only if it fails, so the worst case
            // is 1 + m_ConnectRetry attempts.
            bool success = this.Connect(m_HostName, 1);

            if (!success)
            {
                LogMessage(MessageType.Warning, m_Error);
                success = RecoverConnection();
            }

            return success;
        } // END Initialize

        /// <summary>
        /// Disconnect
        /// 
        /// Disconnect from the service communication.
        /// </summary>
        /// <returns></returns>
        public bool Disconnect()
        {
            // Aborts instead of closing gracefully, and it also succeeds when nothing is open.
            return this.DisposeConnection();
        }


        #endregion



        #region Lower Level Access

        ///<summary>
        /// Name: Connect
        ///
        /// Description:
        /// Connects to the communication server at the specified host and attempt.
        ///</summary> 
        public bool Connect(string hostName, int attempt)
        {
            String str = "";

            if (String.IsNullOrEmpty(hostName))
            {
                this.SetError("Host name invalid.");
                return false;
            }

            // Recorded before the attempt, so a later RecoverConnection retries this host even if
            // this call fails.
            m_HostName = hostName;

            bool success = false;

            try
            {
                //First clear out any lingering client 
                this.Disconnect();

                m_ServiceClient = new WorkflowMgrServiceClient();

                success = m_ServiceClient.OpenSecure(m_HostName);

                if (!success)
                {
                    // Includes the service client's own error text. The failed client stays in
                    // m_ServiceClient until the next Disconnect.
                    m_Error = String.Format("Workflow services connection failure for host={0} on attempt={1}. {2}", hostName, attempt, this.m_ServiceClient.Error);
                    this.LogMessage(MessageType.Warning, m_Error);
                    return success = false;
                }

                str = String.Format("Workflow services connection succeeded for host={0} on attempt={1}.", hostName, attempt);
                LogMessage(MessageType.Status, str);

                // The channel is replaced only on success, so after a failure m_WorkflowClient
                // still holds the previous channel.
                m_WorkflowClient = m_ServiceClient.WorkflowServiceClient;  // Client is actually a channel.
                return success = true;
            }

            catch (AddressAccessDeniedException e)
            {
                // m_Error gets a short message while the full exception goes to the log, here and
                // in the catch below.
                m_Error = String.Format("System secure connection denied.");
                LogMessage(MessageType.Error, e.ToString());
                return success = false;
            }
            catch (Exception ex)
            {
                m_Error = String.Format("System secure connection exception.");
                LogMessage(MessageType.Error, ex.ToString());
                return success = false;
            }
        } // END Connect

        /// <summary>
        /// Check connection state.
        /// </summary>
        /// <returns>False if communication is not valid</returns>
        public bool IsConnected()
        {
            // Starts with a local state check and then makes a round trip, because a WCF channel
            // can report Opened after the service is gone until a call is made on it.
            bool success = true;
            MessageType type = MessageType.Status;

            try
            {
                // Check current communication state.
                if (CheckCommunicationState(m_WorkflowClient) == false)
                {
                    type = MessageType.Error;
                    success = false;
                }

                if (success == true)
                {
                    try
                    {
                        // GetError serves as a cheap remote ping; its result is ignored.
                        this.m_WorkflowClient.GetError();
                    }
                    catch(Exception e)
                    {
                        type = MessageType.Error;
                        string msg = "An unexpected exception occured while testing the communication state.";
                        this.SetException(e, msg);
                        success = false;
                    }
                }


                // A failed check is logged and then repaired by RecoverConnection. A true result
                // can therefore mean a new channel was opened during this call.
                if (success == true)
                    return true;

                LogMessage(type, m_Error);
                return RecoverConnection();
            }
            catch (Exception e)
            {
                type = MessageType.Error;
                string msg = "An unexpected exception occured while testing the communication state.";
                this.SetException(e, msg);
                return false;
            }
        } // END IsConnected

        #endregion // END Lower Level Access

        #endregion // END Public Methods


        #region Public Interface

        #region Instrument

        /// <summary>
        /// Is the drawer locked?
        /// </summary>
        public StateType IsDrawerLocked()
        {
            // Pattern shared by the operations below: check or restore the connection, forward the
            // call, and on an exception keep the innermost message via GetInnerException, log it
            // and return the method's failure value.
            if (!this.IsConnected())
                return StateType.Fail;

            try
            {
                return m_WorkflowClient.IsDrawerLocked();
            }
            catch (Exception ex)
            {
                m_Error = GetInnerException(ex);
                LogMessage(MessageType.Error, m_Error);

                return StateType.Fail;
            }

        } // END IsDrawerLocked

        /// <summary>
        /// Is drawer open
        /// </summary>
        /// <returns></returns>
        public StateType IsDrawerOpen()
        {

            if (!this.IsConnected())
                return StateType.Fail;

            StateType state = StateType.No;

            try
            {
                state = m_WorkflowClient.IsDrawerOpen();

                // On a Fail reported by the service, the reason is fetched from the service into
                // m_Error but is not logged.
                if (state == StateType.Fail)
                    m_Error = m_WorkflowClient.GetError();

                return state;
            }
            catch (Exception ex)
            {
                m_Error = GetInnerException(ex);
                LogMessage(MessageType.Error, m_Error);

                return StateType.Fail;
            }


        } // END IsDrawerOpen

        /// <summary>
        /// Open the drawer.
        /// </summary>
        /// <returns></returns>
        public bool OpenDrawer()
        {
            LogMessage(MessageType.Status, "Enter");
            if (!this.IsConnected())
                return false;

            try
            {
                m_WorkflowClient.OpenDrawer();
                return true;
            }
            catch (Exception ex)
            {
                m_Error = GetInnerException(ex);
                LogMessage(MessageType.Error, m_Error);
                return false;
            }

        } // END OpenDrawer

        /// <summary>
        /// CloseDrawer
        /// 
        /// Close the drawer.
        /// </summary>
        /// <returns></returns>
        public bool CloseDrawer(bool readBarcode)
        {
            if (!this.IsConnected())
                return false;

            try
            {
                // readBarcode is passed through to the service unchanged.
                m_WorkflowClient.CloseDrawer(readBarcode);
                return true;
            }
            catch (Exception ex)
            {
                m_Error = GetInnerException(ex);
                LogMessage(MessageType.Error, m_Error);
                return false;
            }
        } // END CloseDrawer

        /// <summary>
        /// Indicate a jam will result
        /// </summary>
        public void SetCriticalJamOnClose()
        {
            if (!this.IsConnected())
                return;

            try
            {
                // Returns nothing, so a failed connection or call shows only through Error and the
                // log.
                m_WorkflowClient.SetCriticalJamOnClose();
            }
            catch (Exception ex)
            {
                m_Error = GetInnerException(ex);
                LogMessage(MessageType.Error, m_Error);
            }
        }

        #endregion // END Instrument


        #region Bottles

        /// <summary>
        /// IsBottlePresent
        /// 
        /// Checks for the presence of specific bottle.
        /// </summary>
        /// <returns></returns>
        public StateType IsBottlePresent(BottleType bt)
        {
            if (!this.IsConnected())
                return StateType.Fail;

            try
            {
                // Forwards the service's answer unchanged. Fail is returned both for service
                // failures and for local connection or exception failures.
                return m_WorkflowClient.IsBottlePresent(bt);

            }
            catch (Exception ex)
            {
                m_Error = GetInnerException(ex);
                LogMessage(MessageType.Error, m_Error);

                return StateType.Fail;
            }
        } // END IsBottlePresent

        /// <summary>
        /// Check for bottle low state.
        /// </summary> 
        public StateType IsBottleLow(BottleType bt)
        {
            if (!this.IsConnected())
                return StateType.Fail;

            try
            {
                return m_WorkflowClient.IsBottleLow(bt);

            }
            catch (Exception ex)
            {
                m_Error = GetInnerException(ex);
                LogMessage(MessageType.Error, m_Error);

                return StateType.Fail;
            }
        } // END IsBottleLow

        /// <summary>
        /// Check for waste bottle full state.
        /// </summary>
        public StateType IsWasteBottleFull()
        {
            if (!this.IsConnected())
                return StateType.Fail;

            try
            {
                return m_WorkflowClient.IsWasteBottleFull();
            }
            catch (Exception ex)
            {
                m_Error = GetInnerException(ex);
                LogMessage(MessageType.Error, m_Error);

                return StateType.Fail;
            }

        } // END IsWasteBottleFull

        /// <summary>
        /// Read the bottle barcode.
        /// </summary>
        public EventDataType ReadBarcode(BottleType bt, out string barcode)
        {
            // The out value is set before the connection check so that it is assigned on every
            // path and stays null on failure.
            barcode = null;
            EventDataType eventData = null;

            if (!this.IsConnected())
                return null;

            try
            {
                // The service fills barcode and also returns event data. A null result means a
                // failure on this side.
                eventData = m_WorkflowClient.ReadBarcode(out barcode, bt);
                return eventData;
            }
            catch (Exception ex)
            {
                m_Error = GetInnerException(ex);
                LogMessage(MessageType.Error, m_Error);

                return null;
            }

        } // END ReadBarcode

        /// <summary>
        /// Cancel bottle barcode read.
        /// </summary>
        public bool CancelBottleBarcodeRead()
        {
            bool success = false;

            if (!this.IsConnected())
                return false;

            try
            {
                success = m_WorkflowClient.CancelBottleBarcodeRead();
                if (!success)
                {
                    // On a false result the service's reason replaces m_Error without being
                    // logged; Shutdown and ConfigureInstrumentMobileService do the same.
                    m_Error = m_WorkflowClient.GetError();
                }
                return success;
            }
            catch (Exception ex)
            {
                m_Error = GetInnerException(ex);
                LogMessage(MessageType.Error, m_Error);
                return false;
            }
        }



        #endregion // END Bottles

        /// <summary>
        /// GetCurrentProcessingTime
        /// 
        /// Get current processing time object.
        /// 
        /// Return RunProcessTime object
        /// </summary>
        public RunProcessTime GetCurrentProcessingTime()
        {
            if (!this.IsConnected())
                return null;

            RunProcessTime runProcesstime = null;

            try
            {
                runProcesstime = m_WorkflowClient.GetCurrentProcessingTime();

                // A null time from the service is treated as a failure, and its reason is fetched
                // with GetError.
                if (runProcesstime == null)
                {
                    m_Error = m_WorkflowClient.GetError();
                    return null;
                }

                return runProcesstime;
            }
            catch (Exception ex)
            {
                m_Error = GetInnerException(ex);
                LogMessage(MessageType.Error, m_Error);

                return null;
            }
        } // END GetCurrentProcessingTime

        /// <summary>
        /// Startup connect to workflow foundation.
        /// </summary>
        public bool StartUp()
        {
            if (!this.IsConnected())
                return false;

            try
            {
                // Success here means only that the call returned without an exception, since
                // Startup returns no result. The run, drawer and service-run commands below work
                // the same way.
                m_WorkflowClient.Startup();
                return true;
            }
            catch (Exception ex)
            {
                m_Error = GetInnerException(ex);
                LogMessage(MessageType.Error, m_Error);
                return false;
            }
        }

        /// <summary>
        /// Shutdown workflow foundation.
        /// </summary>
        public bool Shutdown(bool hwShutdown)
        {
            if (!this.IsConnected())
                return false;

            bool success = true;

            try
            {
                success = m_WorkflowClient.Shutdown(hwShutdown);
                if (!success)
                {
                    m_Error = m_WorkflowClient.GetError();
                }
                return success;
            }
            catch (Exception ex)
            {
                m_Error = GetInnerException(ex);
                LogMessage(MessageType.Error, m_Error);

                return false;
            }
        }



        #region Runs

        /// <summary>
        /// Start the run.
        /// 
        /// Arguments:
        ///      string name  -  runId
        ///      string barcode - the barcode of the cartridge.  
        /// </summary>
        public bool StartRun(string name, string barcode, string user)
        {
            if (!this.IsConnected())
                return false;

            try
            {
                // The run is built here from its name, cartridge barcode and user before it is
                // sent.
                Run run = new Run(name, barcode, user);
                m_WorkflowClient.StartRun(run);
                return true;
            }
            catch (Exception ex)
            {
                m_Error = GetInnerException(ex);
                LogMessage(MessageType.Error, m_Error);
                return false;
            }
        }

        public bool AbortRun(string name, string user)
        {
            if (!this.IsConnected())
                return false;

            try
            {
                // An abort sends a Run carrying only the name and the user.
                Run run = new Run(name);
                run.User = user;
                m_WorkflowClient.AbortRun(run);
                return true;
            }
            catch (Exception ex)
            {
                m_Error = GetInnerException(ex);
                LogMessage(MessageType.Error, m_Error);
                return false;
            }
        }

        /// <summary>
        /// Resume the run.
        /// </summary>
        public bool ResumeRun()
        {
            if (!this.IsConnected())
                return false;

            try
            {
                m_WorkflowClient.ResumeRun();
                return true;
            }
            catch (Exception ex)
            {
                m_Error = GetInnerException(ex);
                LogMessage(MessageType.Error, m_Error);
                return false;
            }
        } // END ResumeRun

        /// <summary>
        /// Pause the run.
        /// </summary>
        public bool PauseRun()
        {
            if (!this.IsConnected())
                return false;

            try
            {
                m_WorkflowClient.PauseRun();
                return true;
            }
            catch (Exception ex)
            {
                m_Error = GetInnerException(ex);
                LogMessage(MessageType.Error, m_Error);
                return false;
            }
        } // END PauseRun

        ///<summary>
        /// Name: StartServiceRun, ResumeServiceRun, CancelServiceRun
        ///
        /// Description:
        /// These items handle starting, proceeding, and abort of the service cartridge
        ///</summary> 



        /// <summary>
        /// Start the service run.
        /// 
        /// Arguments:
        ///      Run run  -  the service run to start.
        /// </summary>
        public bool StartServiceRun(Run run)
        {
            if (!this.IsConnected())
                return false;

            try
            {
                // Unlike StartRun, the caller supplies the complete Run object.
                m_WorkflowClient.ServToolWorkflowStart(run);
                return true;

            }
            catch (Exception ex)
            {
                m_Error = GetInnerException(ex);
                LogMessage(MessageType.Error, m_Error);
                return false;
            }
        }


        /// <summary>
        /// Resume the service run.
        /// </summary>
        public bool ResumeServiceRun()
        {
            if (!this.IsConnected())
                return false;

            try
            {
                m_WorkflowClient.ServToolWorkflowResume();
                return true;
            }
            catch (Exception ex)
            {
                m_Error = GetInnerException(ex);
                LogMessage(MessageType.Error, m_Error);
                return false;
            }
        } // END ResumeServiceRun

        /// <summary>
        /// Cancel the service run.
        /// </summary>
        public bool CancelServiceRun()
        {
            if (!this.IsConnected())
                return false;

            try
            {
                m_WorkflowClient.ServToolWorkflowCancel();
                return true;
            }
            catch (Exception ex)
            {
                m_Error = GetInnerException(ex);
                LogMessage(MessageType.Error, m_Error);
                return false;
            }
        } // END CancelServiceRun


        ///<summary>
        /// Name: MapProcessType
        ///
        /// Description:
        /// This function maps the process types from the firmware to a more user friendly name
        ///</summary> 
        public static string MapProcessType(ProcessType pt)
        {
            // Static and independent of the connection. Five values get display names, two of
            // which both read "Cleaning"; every other value keeps its enum name, so Scan gives
            // "Scanning" while an unmapped member yields its own identifier.
            string processType = pt.ToString();

            if (pt == ProcessType.PostHyb)
            {
                processType = "Post-Hybridization";
            }
            else if (pt == ProcessType.Scan)
            {
                processType = "Scanning";
            }
            else if (pt == ProcessType.Analyze)
            {
                processType = "Analyzing";
            }
            else if (pt == ProcessType.ServiceProtocol)
            {
                processType = "Cleaning";
            }
            else if (pt == ProcessType.SystemResetScript)
            {
                processType = "Cleaning";
            }

            return processType;
        }

        #endregion


        #region Operations

        /// <summary>
        /// GetOperationStatus
        /// 
        /// Returns an EventData object that contains details about the current operation
        /// </summary>
        /// <returns>EventDataType</returns>
        public EventDataType GetOperationStatus()
        {
            if (!this.IsConnected())
                return null;

            try
            {
                return m_WorkflowClient.GetOperationStatus();
            }
            catch (Exception ex)
            {
                m_Error = GetInnerException(ex);
                LogMessage(MessageType.Error, m_Error);
                return null;
            }
        } // END GetOperationStatus

        /// <summary>
        /// IsSystemReady
        /// 
        /// Returns a value representing whether the system is in a state that allows for 
        /// new instrument action
        /// </summary>
        /// <returns>bool</returns>
        public bool IsSystemReady()
        {
            if (!this.IsConnected())
                return false;

            try
            {
                // A lost connection that cannot be restored also reads as not ready.
                return m_WorkflowClient.IsSystemReady();
            }
            catch (Exception ex)
            {
                m_Error = GetInnerException(ex);
                LogMessage(MessageType.Error, m_Error);
                return false;
            }
        } // END IsSystemReady

        /// <summary>
        /// GetSystemInformation
        /// 
        /// Returns a Dictionary listing various parameters and their values. This function could be useful for populating
        /// status displays.
        /// </summary>
        /// <returns>Dictionary of parameter names and values</returns>
        public Dictionary<string, string> GetSystemInformation()
        {
            if (!this.IsConnected())
                return null;

            try
            {
                // A null result means the connection or the call failed; an empty dictionary comes
                // from the service.
                return m_WorkflowClient.GetSystemInformation();
            }
            catch (Exception ex)
            {
                m_Error = GetInnerException(ex);
                LogMessage(MessageType.Error, m_Error);
                return null;
            }
        } // END GetSystemInformation

        public bool EmailRunUpdated(string run)
        {
            if (!this.IsConnected())
                return false;

            try
            {
                return m_WorkflowClient.EmailRunUpdated(run);
            }
            catch (Exception ex)
            {
                m_Error = GetInnerException(ex);
                LogMessage(MessageType.Error, m_Error);
                return false;
            }
        }
        #endregion


        #region ClearCriticalHardware


        /// <summary>
        /// This function removes the lock file that prevents access to the instrument
        /// with a CriticalHardware Error
        /// 
        /// Arguments:
        ///     string password - the password that is to be sent to the WorkflowMgr for authentication
        ///     
        /// Returns
        ///     The state reported by the WorkflowMgr, or Fail if it could not be reached.
        /// </summary> 
        public StateType ClearCriticalHardware(string password)
        {
            if (!this.IsConnected())
                return StateType.Fail;

            try
            {
                // The password is forwarded unchanged, and the service's StateType is returned as
                // is.
                return m_WorkflowClient.ClearCriticalHardware(password);
            }
            catch (Exception ex)
            {
                m_Error = GetInnerException(ex);
                LogMessage(MessageType.Error, m_Error);
                return StateType.Fail;
            }

        } // END ClearCriticalHardware


        /// <summary>
        /// VerifyOverrideCode
        /// 
        /// Returns whether or not the override code entered is valid.
        /// </summary>
        /// <returns>StateType (Yes, No, Fail)</returns>
        public StateType VerifyOverrideCode(string overrideCode)
        {
            if (!this.IsConnected())
                return StateType.Fail;

            try
            {
                // Yes and No come from the service; Fail also covers local connection or exception
                // failures.
                return m_WorkflowClient.VerifyOverrideCode(overrideCode);
            }
            catch (Exception ex)
            {
                m_Error = GetInnerException(ex);
                LogMessage(MessageType.Error, m_Error);
                return StateType.Fail;
            }

        } // END VerifyOverrideCode

        public bool RebootComputer()
        {
            if (!this.IsConnected())
                return false;

            try
            {
                // Returns the service's own answer, so false can mean either a refusal or a local
                // failure; Error tells them apart only for local failures.
                return m_WorkflowClient.RebootComputer();
            }
            catch (Exception ex)
            {
                m_Error = GetInnerException(ex);
                LogMessage(MessageType.Error, m_Error);
                return false;
            }
        } // END RebootComputer

        public bool ShutdownComputer()
        {
            if (!this.IsConnected())
                return false;

            try
            {
                return m_WorkflowClient.ShutdownComputer();
            }
            catch (Exception ex)
            {
                m_Error = GetInnerException(ex);
                LogMessage(MessageType.Error, m_Error);
                return false;
            }
        } // END ShutdownComputer

        #endregion // END ClearCriticalHardware



        /// <summary>
        /// ConfigureInstrumentMobileService
        /// 
        /// Configure the Instrument Mobile Service on the Instrument PC
        /// </summary>
        /// <returns>Boolean</returns>
        public bool ConfigureInstrumentMobileService(MobileServiceConfiguration configuration)
        {
            if (!this.IsConnected())
                return false;

            // Uses a single exit: the flag starts false, takes the service's answer, and is forced
            // false by the catch.
            bool isSuccess = false;

            try
            {
                isSuccess = m_WorkflowClient.ConfigureInstrumentMobileService(configuration);

                if (!isSuccess)
                {
                    m_Error = m_WorkflowClient.GetError();
                }
            }
            catch (Exception ex)
            {
                m_Error = GetInnerException(ex);
                LogMessage(MessageType.Error, m_Error);
                isSuccess = false;
            }

            return isSuccess;
        } // END ConfigureInstrumentMobileService

        /// <summary>
        /// GetInstrumentMobileServiceConfiguration
        /// 
        /// Get the Instrument Mobile Service configuration from the Instrument PC
        /// </summary>
        /// <returns>MobileServiceConfiguration object</returns>
        public MobileServiceConfiguration GetInstrumentMobileServiceConfiguration()
        {
            if (!this.IsConnected())
                return null;

            try
            {
                // null is returned both when the connection fails and when the call throws.
                return m_WorkflowClient.GetInstrumentMobileServiceConfiguration();
            }
            catch (Exception ex)
            {
                m_Error = GetInnerException(ex);
                LogMessage(MessageType.Error, m_Error);
                return null;
            }
        } // END GetInstrumentMobileServiceConfiguration

        #endregion // END Public Interface
    }
}
