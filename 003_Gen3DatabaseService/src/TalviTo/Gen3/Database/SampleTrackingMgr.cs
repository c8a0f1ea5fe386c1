using TalviTo.Gen3.Instrument;
using TalviTo.Gen3.Services.SampleTrackingMgr;
namespace TalviTo.Gen3.Database
{
    using System;
    using System.Collections.Generic;
    using System.Data.SqlClient;
    using System.Data.SqlTypes;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.ServiceModel;
    using System.Text.RegularExpressions;
    using System.Threading;
    using TalviTo.Gen3.Core;
    using TalviTo.Net;

    /// <summary>
    /// Host the run tracking services. Each client will have its own SampleTracking object which will spawn
    /// this objec unique to that connection/client.
    /// </summary>
    [ServiceBehavior(IncludeExceptionDetailInFaults = true, ConcurrencyMode = ConcurrencyMode.Single, InstanceContextMode = InstanceContextMode.PerSession)]
    public class SampleTrackingMgr : ISystemAccountMgr, IProcessMgr
    {
        /// <summary>
        /// Object holding system configuration information
        /// </summary>
        private static SystemConfiguration m_SysConfigInfo = null;

        /// <summary>
        /// Object holding database connection string
        /// </summary>
        private SystemConnection m_theConnection = null;

        /// <summary>
        /// Object holding System account data.
        /// </summary>
        private SystemAccountData m_SystemAccountInfo = null;

        /// <summary>
        /// Object holding System process data (run management).
        /// </summary>
        private SystemProcessData m_SystemProcessInfo = null;

        /// <summary>
        /// Object holding fix recombination manager - used for EqPts
        /// </summary>
        private RecombinationMgr m_recombinationMgr = null;

        /// <summary>
        /// Name of the log file
        /// </summary>
        private static string m_LogFile;

        /// <summary>
        /// Queue of log lines
        /// </summary>
        private static Queue<string> m_LogLineQueue;

        /// <summary>
        /// Logging output
        /// </summary>
        private static StreamWriter m_LogWriter;

        /// <summary>
        /// The last error message;
        /// </summary>
        private string m_Error;

        /// <summary>
        /// Holds the assembly name
        /// </summary>
        private static string m_ExeAssembly;

        /// <summary>
        /// IP Regex Validator
        /// </summary>
        static readonly Regex IpAddressRegex = new Regex(@"\b\d{1,3}\.\d{1,3}\.\d{1,3}\.\d{1,3}\b");

        /// <summary>
        /// Initializes a new instance of the <see cref="SampleTrackingMgr" /> class.
        /// Configure the sample tracking manager - this must be done before any
        /// other methods may be called.
        /// </summary>
        public SampleTrackingMgr()
        {
            m_Error = "";
            m_ExeAssembly = Assembly.GetExecutingAssembly().GetName().Name;

            m_SysConfigInfo = GetConfiguration();
            if (m_SysConfigInfo == null)
            {
                Helpers.WriteToEventLog(m_Error, EventLogEntryType.Error);
                return;
            }

            m_SystemAccountInfo = new SystemAccountData(m_SysConfigInfo.FolderInfo);
            m_SystemProcessInfo = new SystemProcessData(m_SysConfigInfo.FolderInfo);
            m_SystemProcessInfo.SystemTrackingMgr = this;
            m_recombinationMgr = new RecombinationMgr();
            m_recombinationMgr.SystemTrackingMgr = this;
            m_theConnection = new SystemConnection(m_SysConfigInfo.DatabaseInfo);
            if (!SetupLogFile(m_SysConfigInfo.FolderInfo.LogFolder))
            {
                Helpers.WriteToEventLog(m_Error, EventLogEntryType.Error);
                return;
            }

            WriteHeader();
        }

        /// <summary>
        /// Get the system configuration information.
        /// </summary>
        /// <returns>member holding configuration information.</returns>
        private SystemConfiguration GetConfiguration()
        {
            if (m_SysConfigInfo == null)
            {
                m_SysConfigInfo = SystemConfiguration.ReadSettings(ref m_Error);
            }

            return m_SysConfigInfo;
        }

        /// <summary>
        /// Write the config strings into the log file.  (This is a
        /// debug helper.)
        /// </summary>
        private void WriteHeader()
        {
            string logMsg = "";
            string funcName = "WriteHeader";

            try
            {
                if (File.Exists(m_LogFile))
                {
                    // Thread ID is a debug helper
                    logMsg = string.Format("ThreadID={0}", Thread.CurrentThread.ManagedThreadId);
                    RecordEvent(logMsg);
                }
                else
                {
                    logMsg = "Event, Description";
                    RecordEvent(logMsg);

                    // Thread ID is a debug helper
                    logMsg = string.Format("ThreadID={0}", Thread.CurrentThread.ManagedThreadId);
                    RecordEvent(logMsg);

                    SqlConnectionStringBuilder connBuilder = new SqlConnectionStringBuilder(m_theConnection.ConnectionString);
                    connBuilder.Remove("Password");
                    logMsg = string.Format("ConnectionString, {0}", connBuilder.ConnectionString);
                    RecordEvent(logMsg);
                }
            }
            catch (Exception e)
            {
                logMsg = string.Format("{0}-{1}: Exception={2}", m_ExeAssembly, funcName, e.Message);
                Helpers.WriteToEventLog(logMsg, EventLogEntryType.Error);
            }
        }

        /// <summary>
        /// Sets the up the log file for logging of load, warnings, and failures.
        /// </summary>
        /// <param name="folder">The base log folder.</param>
        /// <returns>true if successful, false if error</returns>
        private bool SetupLogFile(string folder)
        {
            m_LogLineQueue = new Queue<string>();

            try
            {
                DateTime now = DateTime.Now;

                string dateFromStr = now.ToString("yyyy-MM-dd");
                string monthStr = now.ToString("yyyy-MM");
                string dayStr = now.ToString("dd");
                string timeFromStr = DateTime.Now.ToString("HHmmss");

                string folderPath = string.Format(@"{0}\{1}\{2}", folder, m_ExeAssembly, monthStr);

                if (!Directory.Exists(folderPath))
                {
                    Directory.CreateDirectory(folderPath);
                }

                m_LogFile = string.Format(@"{0}\{1}_EventLog.csv", folderPath, dateFromStr);
            }
            catch (Exception e)
            {
                m_Error = string.Format("Failed to setup x5DatabaseService logging.", e.Message);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Logs a line (string) to file
        /// </summary>
        /// <param name="sLine">The string to log</param>
        /// <returns>true or false on log success.</returns>
        private static bool LogLine(string sLine)
        {
            if (string.IsNullOrEmpty(m_LogFile))
            {
                return true;
            }

            bool lockTaken = false;

            try
            {
                lock (m_LogLineQueue)
                {
                    m_LogLineQueue.Enqueue(sLine);
                }

                Monitor.TryEnter(m_LogFile, ref lockTaken);

                if (lockTaken)
                {
                    m_LogWriter = new StreamWriter(m_LogFile, append: true);

                    while (true)
                    {
                        string logLine = null;

                        lock (m_LogLineQueue)
                        {
                            if (m_LogLineQueue.Count > 0)
                            {
                                logLine = m_LogLineQueue.Dequeue();
                            }
                            else
                            {
                                break;
                            }
                        }

                        if (!string.IsNullOrEmpty(logLine))
                        {
                            m_LogWriter.WriteLine(logLine);
                        }
                    }
                    
                    m_LogWriter.Close();
                    m_LogWriter = null;
                }
            }
            catch (Exception e)
            {
                string logMsg = string.Empty;

                logMsg = string.Format("{0}-{1}", m_ExeAssembly, e.Message);
                Helpers.WriteToEventLog(logMsg, EventLogEntryType.Error);
                return false;
            }
            finally
            {
                if(lockTaken)
                {
                    Monitor.Exit(m_LogFile);
                }
            }

            return true;
        }

        /// <summary>
        /// Record an entry in the log file.
        /// </summary>
        /// <param name="msg">description of the event.</param>
        private static void AppendEventLog(string msg)
        {
            string sMsg = string.Empty;

            try
            {
                string sLine = string.Format("{0}, {1}", DateTime.Now.ToString(@"yyyyMMdd HH:mm:ss.fff"), msg);
                LogLine(sLine);
            }
            catch (Exception e)
            {
                sMsg = string.Format("{0}-{1}", m_ExeAssembly, e.Message);
                Helpers.WriteToEventLog(sMsg, EventLogEntryType.Error);
            }
        }

        /// <summary>
        /// Record an entry in the log file.
        /// </summary>
        /// <param name="msg">description of the event.</param>
        public static void RecordEvent(string msg)
        {
            string logMsg = string.Empty;
            string funcName = "RecordEvent";

            try
            {
                StackTrace stackTrace = new StackTrace();
                MethodBase method = stackTrace.GetFrame(2).GetMethod();

                string reflectedType = string.Empty;
                if (method.ReflectedType != null)
                    reflectedType = method.ReflectedType.FullName;

                string callerMethod = string.Format("{0}.{1}", reflectedType, method.Name);

                string eventLogMsg = string.Format("{0}--->{1}", callerMethod, msg);
                AppendEventLog(eventLogMsg);
            }
            catch (Exception e)
            {
                logMsg = string.Format("{0}-{1}: Exception={2}", m_ExeAssembly, funcName, e.Message);
                Helpers.WriteToEventLog(logMsg, EventLogEntryType.Error);
            }
        }

        /// <summary>
        /// Record an entry in the log file.
        /// </summary>
        /// <param name="msg">description to write to log</param>
        public void LogMessage(string msg)
        {
            try
            {
                StackTrace stackTrace = new StackTrace();
                MethodBase method = stackTrace.GetFrame(2).GetMethod();

                string reflectedType;
                if (method.ReflectedType != null)
                    reflectedType = method.ReflectedType.FullName;
                else
                    reflectedType = string.Empty;

                string caller = string.Format("{0}.{1}", reflectedType, method.Name);

                string logMsg = "";
                logMsg = string.Format("{0}--->{1}", caller, msg);
                AppendEventLog(logMsg);
            }
            catch
            {
                return;
            }
        }

        /// <summary>
        /// Get the last error message
        /// </summary>
        /// <returns>error message.</returns>
        public string GetError()
        {
            return m_Error;
        }

        /// <summary>
        /// Gets the last error message
        /// </summary>
        /// <returns>error message.</returns>
        public string GetProcessError()
        {
            return m_Error;
        }

        /// <summary>
        /// Gets the system configuration information.
        /// </summary>
        /// <value>The configuration information.</value>
        public static SystemConfiguration SysConfigInfo
        {
            get
            {
                return m_SysConfigInfo;
            }
        }

        /// <summary>
        /// Gets the system connection object.
        /// </summary>
        /// <value>The connection.</value>
        public SystemConnection Connection
        {
            get
            {
                return m_theConnection;
            }
        }

        /// <summary>
        /// Gets the system account data object.
        /// </summary>
        /// <value>The system account information.</value>
        public SystemAccountData SystemAccountInfo
        {
            get
            {
                return m_SystemAccountInfo;
            }
        }

        /// <summary>
        /// Validates the assay object.
        /// </summary>
        /// <param name="asyNew">The assay object to validate.</param>
        /// <returns>True if valid, False if not.</returns>
        private bool ValidateAssay(Assay asyNew)
        {
            if (asyNew == null)
            {
                m_Error = string.Format("Assay information is invalid.");
                return false;
            }

            if (string.IsNullOrEmpty(asyNew.Name))
            {
                m_Error = string.Format("Assay name is invalid.");
                return false;
            }

            if (string.IsNullOrEmpty(asyNew.Title))
            {
                m_Error = string.Format("Assay title is invalid.");
                return false;
            }

            if (asyNew.IVD != 0 && asyNew.IVD != 1)
            {
                m_Error = string.Format("Assay IVD flag is invalid.");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Add a system assay.
        /// </summary>
        /// <param name="assay">the new assay information.</param>
        /// <returns>true if successful; false if not.</returns>
        public bool AddAssay(Assay assay)
        {
            if (assay == null)
            {
                m_Error = string.Format("Invalid assay object");
                return false;
            }

            if (string.IsNullOrEmpty(assay.Name))
            {
                m_Error = string.Format("Assay name is invalid.");
                return false;
            }

            bool status = false;

            try
            {
                // open the connection
                if (!m_theConnection.Open())
                {
                    m_Error = m_theConnection.Error;
                    return false;
                }

                UserAccount nanoUser = GetUserAccount("TalviTo");

                if (!m_theConnection.Open())
                {
                    m_Error = m_theConnection.Error;
                    return false;
                }

                // Add the assay.
                SqlCommand cmd = m_theConnection.Connection.CreateCommand();
                status = m_SystemProcessInfo.AddSystemAssay(cmd, assay, nanoUser);
                if (!status)
                {
                    m_Error = m_SystemProcessInfo.Error;
                    RecordEvent($"Error={m_Error}");
                    return false;
                }

                return status;
            }
            finally
            {
                m_theConnection.Close();
            }
        }

        /// <summary>
        /// Delete an assay.
        /// </summary>
        /// <param name="name">The assays name.</param>
        /// <returns>true if successful; false if not.</returns>
        public bool DeleteAssay(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                m_Error = string.Format("Assay name is invalid.");
                return false;
            }

            bool status = false;

            try
            {
                // open the connection
                if (!m_theConnection.Open())
                {
                    m_Error = m_theConnection.Error;
                    return false;
                }

                // Delete the assay.
                SqlCommand cmd = m_theConnection.Connection.CreateCommand();
                status = m_SystemProcessInfo.DeleteSystemAssay(cmd, name);

                // Check if delete was successful.
                if (!status)
                {
                    m_Error = m_SystemProcessInfo.Error;
                    RecordEvent($"Error={m_Error}");
                    return false;
                }

                return true;
            }
            finally
            {
                m_theConnection.Close();
            }
        }

        /// <summary>
        /// Get a set of system assays by type filter.
        /// </summary>
        /// <param name="filter">The type filter.</param>
        /// <returns>A set of assays; null if error.</returns>
        public Assay[] GetAssays(AssayFilterType filter)
        {
            if (filter == AssayFilterType.None)
            {
                m_Error = string.Format("Invalid assay type filter {0}", AssayFilterType.None.ToString());
                return null;
            }

            try
            {
                // open the connection
                if (!m_theConnection.Open())
                {
                    m_Error = m_theConnection.Error;
                    return null;
                }

                // Get the assays
                SqlCommand cmd = m_theConnection.Connection.CreateCommand();
                Assay[] assays = m_SystemProcessInfo.GetSystemAssays(cmd, filter);

                // Check if query was successful.
                if (assays == null)
                {
                    m_Error = m_SystemProcessInfo.Error;
                }

                return assays;
            }
            finally
            {
                m_theConnection.Close();
            }
        }

        /// <summary>
        /// Get an assay object by name.
        /// </summary>
        /// <param name="assay">The assay.</param>
        /// <returns>The assay object; null if not found or if there was an error.</returns>
        public Assay GetAssay(string assay)
        {
            if (string.IsNullOrEmpty(assay))
            {
                m_Error = string.Format("Assay name cannot be empty.");
                return null;
            }

            try
            {
                // open the connection
                if (!m_theConnection.Open())
                {
                    m_Error = m_theConnection.Error;
                    return null;
                }

                // Get the assays
                SqlCommand cmd = m_theConnection.Connection.CreateCommand();
                Assay asyExists = m_SystemProcessInfo.GetSystemAssayByName(cmd, assay);

                // Check if query was successful.
                if (asyExists == null)
                {
                    m_Error = m_SystemProcessInfo.Error;
                }

                return asyExists;
            }
            finally
            {
                m_theConnection.Close();
            }
        }


        /// <summary>
        /// Gets the assay code sets.
        /// </summary>
        /// <param name="name">The assay name.</param>
        /// <returns>the code sets.</returns>
        public CodeSet[] GetAssayCodeSets(string name)
        {
            try
            {
                // open the connection
                if (!m_theConnection.Open())
                {
                    m_Error = m_theConnection.Error;
                    return null;
                }

                // Get the assays
                SqlCommand cmd = m_theConnection.Connection.CreateCommand();
                CodeSet[] codesetList = m_SystemProcessInfo.GetSystemCodeSetsByAssayName(cmd, name);

                // Check if query was successful.
                if (codesetList == null)
                {
                    m_Error = m_SystemProcessInfo.Error;
                }

                return codesetList;
            }
            finally
            {
                m_theConnection.Close();
            }
        }

        /// <summary>
        /// Validates the code set object.
        /// </summary>
        /// <param name="csNew">The codeset object.</param>
        /// <returns>true if valid, false if not.</returns>
        private bool ValidateCodeSet(CodeSet csNew)
        {
            if (csNew == null)
            {
                m_Error = string.Format("Codeset information is invalid.");
                return false;
            }

            if (string.IsNullOrEmpty(csNew.Name))
            {
                m_Error = string.Format("Codeset name is invalid.");
                return false;
            }

            if (csNew.DataResolution <= 0)
            {
                m_Error = string.Format("Codeset data resolution is invalid.");
                return false;
            }

            if (csNew.AssayInfo == null)
            {
                m_Error = string.Format("Assay information for codeset is invalid.");
                return false;
            }

            if (string.IsNullOrEmpty(csNew.AssayInfo.Name))
            {
                m_Error = string.Format("Assay name is invalid.");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Add a new system codeset.
        /// </summary>
        /// <param name="msg">The codeset update message.</param>
        /// <returns>true if successful; false if not.</returns>
        public DocumentResponse AddCodeSet(DocumentSaveMessage msg)
        {
            bool status = false;

            if (!ValidateMessage(msg))
            {
                RecordEvent($"Error={m_Error}");
                return new DocumentResponse() {Result = false, Error = m_Error};
            }

            if (string.IsNullOrEmpty(msg.Assay))
            {
                m_Error = "Invalid assay name.";
                RecordEvent($"Error={m_Error}");
                return new DocumentResponse() {Result = false, Error = m_Error};
            }

            try
            {
                // open the connection
                if (!m_theConnection.Open())
                {
                    m_Error = m_theConnection.Error;
                    return null;
                }

                // Add the codeset
                SqlCommand cmd = m_theConnection.Connection.CreateCommand();
                status = m_SystemProcessInfo.AddSystemCodeSet(cmd, msg);

                // Check if add was successful.
                if (!status)
                {
                    m_Error = m_SystemProcessInfo.Error;
                    RecordEvent($"Error={m_Error}");
                    return new DocumentResponse() { Result = false, Error = m_Error };
                }

                return new DocumentResponse() { Result = true, Error =  ""};
            }
            finally
            {
                m_theConnection.Close();
            }
        }

        /// <summary>
        /// Delete a codeset.
        /// </summary>
        /// <param name="name">The codeset name.</param>
        /// <returns>true if successful; false if not.</returns>
        public bool DeleteCodeSet(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                m_Error = string.Format("Codeset name is invalid.");
                return false;
            }

            bool status = false;

            try
            {
                // open the connection
                if (!m_theConnection.Open())
                {
                    m_Error = m_theConnection.Error;
                    return false;
                }

                // Delete the codeset
                SqlCommand cmd = m_theConnection.Connection.CreateCommand();
                status = m_SystemProcessInfo.DeleteSystemCodeSet(cmd, name);

                // Check if delete was successful.
                if (!status)
                {
                    m_Error = m_SystemProcessInfo.Error;
                    RecordEvent($"Error={m_Error}");
                    return false;
                }

                return true;
            }
            finally
            {
                m_theConnection.Close();
            }
        }

        /// <summary>
        /// Activate a codeset
        /// </summary>
        /// <param name="name">The codeset name.</param>
        /// <param name="bActivate">if true then activate the codeset, otherwise deactivate.</param>
        /// <returns>the updated codeset information; null if failed.</returns>
        public CodeSet ActivateCodeSet(string name, bool bActivate)
        {
            if (string.IsNullOrEmpty(name))
            {
                m_Error = string.Format("Codeset name is invalid.");
                return null;
            }

            CodeSet csActivated = null;

            try
            {
                // open the connection
                if (!m_theConnection.Open())
                {
                    m_Error = m_theConnection.Error;
                    return null;
                }

                // activate or deactivate the codeset
                SqlCommand cmd = m_theConnection.Connection.CreateCommand();
                csActivated = m_SystemProcessInfo.ActivateSystemCodeSet(cmd, name, bActivate);

                // Check if activation was successful.
                if (csActivated == null)
                {
                    m_Error = m_SystemProcessInfo.Error;
                    return null;
                }

                return csActivated;
            }
            finally
            {
                m_theConnection.Close();
            }
        }

        /// <summary>
        /// Get a list of codesets with a codeset type and active state filter.
        /// </summary>
        /// <param name="assayFilter">The assay type filter.</param>
        /// <param name="activeFilter">The active state filter.</param>
        /// <returns>a list of codesets; null if error.</returns>
        public CodeSet[] GetCodeSets(AssayFilterType assayFilter, ActiveFilterType activeFilter)
        {
            if (assayFilter == AssayFilterType.None)
            {
                m_Error = string.Format("Invalid assay type filter {0}", AssayFilterType.None.ToString());
                return null;
            }

            if (activeFilter == ActiveFilterType.None)
            {
                m_Error = string.Format("Invalid active type filter {0}", ActiveFilterType.None.ToString());
                return null;
            }

            try
            {
                // open the connection
                if (!m_theConnection.Open())
                {
                    m_Error = m_theConnection.Error;
                    return null;
                }

                // Get the codesets
                SqlCommand cmd = m_theConnection.Connection.CreateCommand();
                CodeSet[] codesetList = m_SystemProcessInfo.GetSystemCodeSets(cmd, assayFilter, activeFilter);

                // Check if query was successful.
                if (codesetList == null)
                {
                    m_Error = m_SystemProcessInfo.Error;
                }

                return codesetList;
            }
            finally
            {
                m_theConnection.Close();
            }
        }

        /// <summary>
        /// Get a codeset object by name.
        /// </summary>
        /// <param name="name">The codeset name.</param>
        /// <returns>The codeset object; null if not found or error has occured.</returns>
        public CodeSet GetCodeSet(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                m_Error = string.Format("Codeset cannot be empty.");
                return null;
            }

            try
            {
                // open the connection
                if (!m_theConnection.Open())
                {
                    m_Error = m_theConnection.Error;
                    return null;
                }

                // Get the codeset
                SqlCommand cmd = m_theConnection.Connection.CreateCommand();
                CodeSet codeset = m_SystemProcessInfo.GetSystemCodeSetByName(cmd, name);

                // Check if query was successful.
                if (codeset == null)
                {
                    m_Error = m_SystemProcessInfo.Error;
                }

                return codeset;
            }
            finally
            {
                m_theConnection.Close();
            }
        }


        /// <summary>
        /// Gets the code sets by ID.
        /// </summary>
        /// <param name="codesetID">The codeset ID.</param>
        /// <returns>the codeset object.</returns>
        public CodeSet GetCodeSetByID(int codesetID)
        {
            if (codesetID <= 0)
            {
                m_Error = string.Format("CodesetID cannot be less than 1.");
                return null;
            }

            try
            {
                // open the connection
                if (!m_theConnection.Open())
                {
                    m_Error = m_theConnection.Error;
                    return null;
                }

                // Get the codeset
                SqlCommand cmd = m_theConnection.Connection.CreateCommand();
                CodeSet codeset = m_SystemProcessInfo.GetSystemCodeSetById(cmd, codesetID);

                // Check if query was successful.
                if (codeset == null)
                {
                    m_Error = m_SystemProcessInfo.Error;
                }

                return codeset;
            }
            finally
            {
                m_theConnection.Close();
            }
        }

        public CodeSet UpdateCodeSet(CodeSet updatedCodeset)
        {
            if (updatedCodeset == null)
            {
                m_Error = string.Format("Codeset cannot be null.");
                return null;
            }

            try
            {
                // open the connection
                if (!m_theConnection.Open())
                {
                    m_Error = m_theConnection.Error;
                    return null;
                }

                // Get the codeset
                SqlCommand cmd = m_theConnection.Connection.CreateCommand();
                CodeSet codeset = m_SystemProcessInfo.UpdateSystemCodeSet(cmd, updatedCodeset);

                // Check if query was successful.
                if (codeset == null)
                {
                    m_Error = m_SystemProcessInfo.Error;
                }

                return codeset;
            }
            finally
            {
                m_theConnection.Close();
            }
        }

        /// <summary>
        /// Get a set of projects. NOTE: Not implemented.
        /// </summary>
        /// <returns>a list of projects; null if error.</returns>
        public Project[] GetProject()
        {
            try
            {
                // open the connection
                if (!m_theConnection.Open())
                {
                    m_Error = m_theConnection.Error;
                    return null;
                }

                Project[] prjList = null;
                m_theConnection.Connection.CreateCommand();

                // Check if query was successful.
                if (prjList == null)
                {
                    m_Error = m_SystemProcessInfo.Error;
                }

                return prjList;
            }
            finally
            {
                m_theConnection.Close();
            }
        }

        /// <summary>
        /// Get a project object by the project name.
        /// </summary>
        /// <param name="name">The project name.</param>
        /// <returns>The project object; null if not found or error.</returns>
        public Project GetProject(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                m_Error = string.Format("Project name cannot be empty.");
                return null;
            }

            try
            {
                // open the connection
                if (!m_theConnection.Open())
                {
                    m_Error = m_theConnection.Error;
                    return null;
                }

                Project prj = null;
                // Get the project
                SqlCommand cmd = m_theConnection.Connection.CreateCommand();
                prj = m_SystemProcessInfo.GetSystemProjectByName(cmd, name);

                // Check if query was successful.
                if (prj == null)
                {
                    m_Error = m_SystemProcessInfo.Error;
                }

                return prj;
            }
            finally
            {
                m_theConnection.Close();
            }
        }

        /// <summary>
        /// Add a new system project.
        /// </summary>
        /// <param name="project">The project information to add..</param>
        /// <returns>the added project object; null if error.</returns>
        public Project AddProject(Project project)
        {
            if (project == null)
            {
                m_Error = string.Format("Invalid project object.");
                return null;
            }

            if (project.UserInfo == null)
            {
                m_Error = string.Format("User information is invalid.");
                return null;
            }

            if (string.IsNullOrEmpty(project.Name))
            {
                m_Error = string.Format("Project name cannot be empty.");
                return null;
            }

            Project prjNew = null;

            try
            {
                // open the connection
                if (!m_theConnection.Open())
                {
                    m_Error = m_theConnection.Error;
                    return null;
                }

                // Add the project.
                SqlCommand cmd = m_theConnection.Connection.CreateCommand();
                prjNew = m_SystemProcessInfo.AddSystemProject(cmd, project);

                // Check if add was successful.
                if (prjNew == null)
                {
                    m_Error = m_SystemProcessInfo.Error;
                    return null;
                }
                return prjNew;
            }
            finally
            {
                m_theConnection.Close();
            }
        }

        /// <summary>
        /// Delete a system project.
        /// </summary>
        /// <param name="name">The project name.</param>
        /// <returns>true if successful; false if not.</returns>
        public bool DeleteProject(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                m_Error = string.Format("Project name is invalid.");
                return false;
            }

            bool status = false;

            try
            {
                // open the connection
                if (!m_theConnection.Open())
                {
                    m_Error = m_theConnection.Error;
                    return false;
                }

                m_theConnection.Connection.CreateCommand();

                // Check if delete was successful.
                if (!status)
                {
                    m_Error = m_SystemProcessInfo.Error;
                    return false;
                }

                return true;
            }
            finally
            {
                m_theConnection.Close();
            }
        }

        /// <summary>
        /// Update a system project.
        /// </summary>
        /// <param name="project">The project information to update..</param>
        /// <returns>the updated system project object.</returns>
        public Project UpdateProject(Project project)
        {
            if (project == null)
            {
                m_Error = string.Format("Invalid project object.");
                return null;
            }

            if (project.UserInfo != null)
            {
                project.UserInfo = GetUserAccount(project.UserInfo.Name);
                if (project.UserInfo == null)
                {
                    return null;
                }
            }

            try
            {
                // open the connection
                if (!m_theConnection.Open())
                {
                    m_Error = m_theConnection.Error;
                    return null;
                }

                // Update the project.
                SqlCommand cmd = m_theConnection.Connection.CreateCommand();
                Project prjUpdated = m_SystemProcessInfo.UpdateSystemProject(cmd, project);

                // Check if update was successful.
                if (prjUpdated == null)
                {
                    m_Error = m_SystemProcessInfo.Error;
                    return null;
                }

                return prjUpdated;
            }
            finally
            {
                m_theConnection.Close();
            }
        }

        /// <summary>
        /// Get a set of projects.
        /// </summary>
        /// <returns>a list of projects; null if error.</returns>
        public Project[] GetProjects()
        {
            try
            {
                // open the connection
                if (!m_theConnection.Open())
                {
                    m_Error = m_theConnection.Error;
                    return null;
                }

                Project[] prjList = null;
                // Get the projects
                SqlCommand cmd = m_theConnection.Connection.CreateCommand();
                prjList = m_SystemProcessInfo.GetSystemProjects(cmd);

                // Check if query was successful.
                if (prjList == null)
                {
                    m_Error = m_SystemProcessInfo.Error;
                }

                return prjList;
            }
            finally
            {
                m_theConnection.Close();
            }
        }

        #region SampleBatches

        /// <summary>
        /// Validates the run object.
        /// </summary>
        /// <param name="run">The run object to validate.</param>
        /// <returns>True if valid, False if not.</returns>
        private bool ValidateRun(Run run)
        {
            if (run == null)
            {
                m_Error = string.Format("Run information is invalid.");
                return false;
            }

            if (string.IsNullOrEmpty(run.Name))
            {
                m_Error = string.Format("Run name is invalid.");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Validate a system sample(s). Checks if each sample object is valid. If a sample
        /// is invalid then stop and return invalid state.
        /// </summary>
        /// <param name="samples">set of samples to validate.</param>
        /// <param name="bRun">true to validate run information.</param>
        /// <param name="bCodeSetName">true to validate codeset information.</param>
        /// <param name="bUserName">true to validate user account information.</param>
        /// <param name="bScanMode">true to validate scan information.</param>
        /// <returns>true if valid, false if not.</returns>
        private bool ValidateSamples(Sample[] samples, bool bRun, bool bCodeSetName, bool bUserName, bool bScanMode)
        {
            if (samples == null)
            {
                m_Error = string.Format("No sample information is defined.");
                return false;
            }

            foreach (Sample sample in samples)
            {
                if (!ValidateSample(sample, bRun, bCodeSetName, bUserName, bScanMode))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Updates a run batch and sample batches. Update sample batch header information and sample batch details.
        /// All sample and file data is updated and stored, if necessary. The batch run status must of type
        /// RunRegistered in order to be updated.
        /// </summary>
        /// <param name="run">The run batch information.</param>
        /// <returns>the updated run batch, null if error.</returns>
        public Run UpdateRun(Run run)
        {
            string logMsg = "";

            logMsg = string.Format("UpdateRun, Enter");
            RecordEvent(logMsg);

            // Validate run batch.
            if (!ValidateRun(run))
            {
                logMsg = string.Format("ValidateRun, Error={0}", m_Error);
                RecordEvent(logMsg);
                return null;
            }

            // Validate run batch-specific information.
            if (run.PostHybInfo == null)
            {
                m_Error = string.Format("Run post-hyb protocol is invalid.");
                return null;
            }

            if (run.PostHybInfo.ProtocolScript == null)
            {
                m_Error = string.Format("Run protocol script is invalid.");
                return null;
            }

            if (run.SampleList == null)
            {
                m_Error = string.Format("Run sample list is invalid.");
                logMsg = string.Format("ValidateRunSamples, Error={0}", m_Error);
                RecordEvent(logMsg);
                return null;
            }

            //Validate run status must be RunRegistered
            if (run.Status != StatusClassType.RunRegistered)
            {
                m_Error = string.Format(
                    "Run current status must be RunRegistered in order to update - {0}", run.Status);
                logMsg = string.Format("ValidateRunStatus, Error={0}", m_Error);
                RecordEvent(logMsg);
                return null;
            }

            Run runNew = null;

            try
            {
                // open the connection
                if (!m_theConnection.Open())
                {
                    m_Error = m_theConnection.Error;
                    return null;
                }

                // Update the sample batch information
                SqlCommand cmd = m_theConnection.Connection.CreateCommand();
                runNew = m_SystemProcessInfo.UpdateSystemRun(cmd, run);

                // Check if creation was successful.
                if (runNew == null)
                {
                    m_Error = m_SystemProcessInfo.Error;
                    return null;
                }
                return runNew;
            }
            finally
            {
                m_theConnection.Close();
            }
        }

        /// <summary>
        /// Returns the run batches with a specific project information.
        /// </summary>
        /// <param name="project">The project name.</param>
        /// <returns>a set of sample batches; null if error.</returns>
        public Run[] GetRunsByProject(string project)
        {
            // open the connection
            try
            {
                if (!m_theConnection.Open())
                {
                    m_Error = m_theConnection.Error;
                    return null;
                }

                // Open the query
                SqlCommand cmd = m_theConnection.Connection.CreateCommand();
                Run[] runList = m_SystemProcessInfo.GetSystemRunsByProject(cmd, project);

                // Check if query was successful.
                if (runList == null)
                {
                    m_Error = m_SystemProcessInfo.Error;
                }
                return runList;
            }
            finally
            {
                m_theConnection.Close();
            }
        }
        
        /// <summary>
        /// Returns all run batches stored.
        /// </summary>
        /// <returns>a set of sample batches; null if error.</returns>
        public Run[] GetRuns()
        {
            // open the connection
            try
            {
                if (!m_theConnection.Open())
                {
                    m_Error = m_theConnection.Error;
                    return null;
                }

                // Open the query
                SqlCommand cmd = m_theConnection.Connection.CreateCommand();
                Run[] runList = m_SystemProcessInfo.GetSystemRuns(cmd);

                // Check if query was successful.
                if (runList == null)
                {
                    m_Error = m_SystemProcessInfo.Error;
                    RecordEvent(m_Error);
                }
                return runList;
            }
            finally
            {
                m_theConnection.Close();
            }
        }

        /// <summary>
        /// Returns the run batches matching the run query filter.
        /// </summary>
        /// <returns>the query results; null if error.</returns>
        public RunQueryResults GetRunsByFilter(RunQueryFilter runFilter)
        {
            // open the connection
            try
            {
                if (!m_theConnection.Open())
                {
                    m_Error = m_theConnection.Error;
                    return null;
                }

                // Open the query
                SqlCommand cmd = m_theConnection.Connection.CreateCommand();
                RunQueryResults runList = m_SystemProcessInfo.GetSystemRuns(cmd, runFilter);

                // Check if query was successful.
                if (runList == null)
                {
                    m_Error = m_SystemProcessInfo.Error;
                    RecordEvent(m_Error);
                }
                return runList;
            }
            finally
            {
                m_theConnection.Close();
            }
        }

        /// <summary>
        /// Returns the run batches with a specific status type.
        /// </summary>
        /// <param name="sct">The run status class type.</param>
        /// <returns>a set of sample batches; null if error.</returns>
        public Run[] GetRunsByStatus(StatusClassType sct)
        {
            // open the connection
            try
            {
                if (!m_theConnection.Open())
                {
                    m_Error = m_theConnection.Error;
                    return null;
                }

                // Open the query
                SqlCommand cmd = m_theConnection.Connection.CreateCommand();
                Run[] runList = m_SystemProcessInfo.GetSystemRuns(cmd, sct);

                // Check if query was successful.
                if (runList == null)
                {
                    m_Error = m_SystemProcessInfo.Error;
                }
                return runList;
            }
            finally
            {
                m_theConnection.Close();
            }
        }

        /// <summary>
        /// Returns the run batches with a specific run type.
        /// </summary>
        /// <param name="rt">The run type.</param>
        /// <returns>a set of sample batches; null if error.</returns>
        public Run[] GetRunsByRunType(RunType rt)
        {
            // open the connection
            try
            {
                if (!m_theConnection.Open())
                {
                    m_Error = m_theConnection.Error;
                    return null;
                }

                // Open the query
                SqlCommand cmd = m_theConnection.Connection.CreateCommand();
                Run[] runList = m_SystemProcessInfo.GetSystemRuns(cmd, rt);

                // Check if query was successful.
                if (runList == null)
                {
                    m_Error = m_SystemProcessInfo.Error;
                }
                return runList;
            }
            finally
            {
                m_theConnection.Close();
            }
        }

        /// <summary>
        /// Get the run batch information by name.
        /// </summary>
        /// <param name="name">The run name to query.</param>
        /// <returns>The run batch information, null if it does not exist of if there was an error.</returns>
        public Run GetRun(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                m_Error = string.Format("Run name cannot be empty.");
                return null;
            }

            // open the connection
            try
            {
                if (!m_theConnection.Open())
                {
                    m_Error = m_theConnection.Error;
                    return null;
                }

                // Get the run.
                SqlCommand cmd = m_theConnection.Connection.CreateCommand();
                Run run = m_SystemProcessInfo.GetSystemRunByName(cmd, name, true);

                // Check if query was successful.
                if (run == null)
                {
                    m_Error = m_SystemProcessInfo.Error;
                }
                return run;
            }
            finally
            {
                m_theConnection.Close();
            }
        }

        /// <summary>
        /// Update the run batch comment.
        /// </summary>
        /// <param name="run">The run batch information.</param>
        /// <param name="newComment">the new run batch comment.</param>
        /// <returns>the updated run batch with the new comment, null if error.</returns>
        public Run UpdateRunComment(Run run, string newComment)
        {
            string logMsg = "";

            logMsg = string.Format("Enter");
            RecordEvent(logMsg);

            // Validate run batch.
            if (!ValidateRun(run))
            {
                logMsg = string.Format("ValidateRun, Error={0}", m_Error);
                RecordEvent(logMsg);
                return null;
            }

            Run runUpdated = null;

            // open the connection
            try
            {
                if (!m_theConnection.Open())
                {
                    m_Error = m_theConnection.Error;
                    return null;
                }

                // Update the batch run comment.
                SqlCommand cmd = m_theConnection.Connection.CreateCommand();
                runUpdated = m_SystemProcessInfo.UpdateSystemSampleBatchComment(cmd, run, newComment);

                // Check if update was successful.
                if (runUpdated == null)
                {
                    m_Error = m_SystemProcessInfo.Error;
                    RecordEvent($"Error={m_Error}");
                    return null;
                }
                return runUpdated;
            }
            finally
            {
                m_theConnection.Close();
            }
        }

        /// <summary>
        /// Update the run (batch) and sample status. This routine updates batch status without any additional processing.
        /// </summary>
        /// <param name="run">The run batch information to update.</param>
        /// <param name="newStatus">The updated batch run status.</param>
        /// <returns>the updated run batch, null if error.</returns>
        public Run UpdateRunStatus(Run run, StatusClassType newStatus)
        {
            string logMsg = "";

            logMsg = string.Format("Enter");
            RecordEvent(logMsg);

            // Validate run batch.
            if (!ValidateRun(run))
            {
                logMsg = string.Format("ValidateRun, Error={0}", m_Error);
                RecordEvent(logMsg);
                return null;
            }

            Run runUpdated = null;

            // open the connection
            try
            {
                if (!m_theConnection.Open())
                {
                    m_Error = m_theConnection.Error;
                    return null;
                }

                // Update the batch run status.
                SqlCommand cmd = m_theConnection.Connection.CreateCommand();
                runUpdated = m_SystemProcessInfo.UpdateSystemSampleBatchStatus(cmd, run, newStatus);

                // Check if update was successful.
                if (runUpdated == null)
                {
                    m_Error = m_SystemProcessInfo.Error;
                    RecordEvent($"Error={m_Error}");
                    return null;
                }
                return runUpdated;
            }
            finally
            {
                m_theConnection.Close();
            }
        }

        /// <summary>
        /// Get the run batch information by barcode.
        /// </summary>
        /// <param name="barcode">The cartridge barcode to query.</param>
        /// <returns>The run batch information, null if it does not exist of if there was an error.</returns>
        public Run GetRunByBarcode(string barcode)
        {
            if (string.IsNullOrEmpty(barcode))
            {
                m_Error = string.Format("Barcode cannot be empty.");
                return null;
            }

            // open the connection
            try
            {
                if (!m_theConnection.Open())
                {
                    m_Error = m_theConnection.Error;
                    return null;
                }

                // Get the run.
                SqlCommand cmd = m_theConnection.Connection.CreateCommand();
                Run run = m_SystemProcessInfo.GetSystemRunByBarcode(cmd, barcode, true);

                // Check if query was successful.
                if (run == null)
                {
                    m_Error = m_SystemProcessInfo.Error;
                }
                return run;
            }
            finally
            {
                m_theConnection.Close();
            }
        }

        /// <summary>
        /// Activate or Deactivate the run batch.
        /// </summary>
        /// <param name="name">The run batch name.</param>
        /// <param name="bActivate">if true activate the run batch and its samples, if false deactivate batch and its samples.</param>
        /// <returns>the updated run batch, null if error.</returns>
        public Run ActivateRun(string name, bool bActivate)
        {
            if (string.IsNullOrEmpty(name))
            {
                m_Error = string.Format("Run name is invalid.");
                return null;
            }

            Run runActivated = null;

            try
            {
                // open the connection
                if (!m_theConnection.Open())
                {
                    m_Error = m_theConnection.Error;
                    return null;
                }

                // activate or deactivate the run batch.
                SqlCommand cmd = m_theConnection.Connection.CreateCommand();
                runActivated = m_SystemProcessInfo.ActivateSystemRun(cmd, name, bActivate);

                // Check if activation was successful.
                if (runActivated == null)
                {
                    m_Error = m_SystemProcessInfo.Error;
                    return null;
                }

                return runActivated;
            }
            finally
            {
                m_theConnection.Close();
            }
        }

        /// <summary>
        /// Delete a system run batch. The run cannot be deleted if the run status is something other than RunRegistered.
        /// </summary>
        /// <param name="name">The run batch name.</param>
        /// <returns>true if successful; false if not.</returns>
        public bool DeleteRun(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                m_Error = string.Format("Run name is invalid.");
                return false;
            }

            bool status = false;

            try
            {
                // open the connection
                if (!m_theConnection.Open())
                {
                    m_Error = m_theConnection.Error;
                    return false;
                }

                // Delete the run batch.
                SqlCommand cmd = m_theConnection.Connection.CreateCommand();
                status = m_SystemProcessInfo.DeleteSystemRun(cmd, name);

                // Check if delete was successful.
                if (!status)
                {
                    m_Error = m_SystemProcessInfo.Error;
                    return false;
                }

                return true;
            }
            finally
            {
                m_theConnection.Close();
            }
        }

        /// <summary>
        /// Get the next run name.
        /// </summary>
        /// <param name="runPrefix"> BatchName of next sample batch</param>
        /// <returns>the next run batch name.</returns>
        public string GetNextRunName(string runPrefix)
        {
            string nextRunName = string.Empty;
            if (string.IsNullOrEmpty(runPrefix))
            {
                m_Error = string.Format("Run prefix is invalid.");
                return nextRunName;
            }

            try
            {
                // open the connection
                if (!m_theConnection.Open())
                {
                    m_Error = m_theConnection.Error;
                    return nextRunName;
                }

                // Get the next run batch prefix
                SqlCommand cmd = m_theConnection.Connection.CreateCommand();
                nextRunName = m_SystemProcessInfo.NextRunName(cmd, runPrefix);

                // Check if result is empty
                if (nextRunName == string.Empty)
                {
                    m_Error = m_SystemProcessInfo.Error;
                    RecordEvent(m_Error);
                    return nextRunName;
                }

                return nextRunName;
            }
            finally
            {
                m_theConnection.Close();
            }
        }

        #endregion

        #region Samples

        /// <summary>
        /// Validates the sample object.
        /// </summary>
        /// <param name="sampleNew">The sample object to validate.</param>
        /// <param name="bRun">true to validate run.</param>
        /// <param name="bCodeSetName">true to validate codeset name.</param>
        /// <param name="bUserName">true to validate user name.</param>
        /// <param name="bScanMode">true to validate scan mode.</param>
        /// <returns>True if valid, False if not.</returns>
        private bool ValidateSample(Sample sampleNew, bool bRun, bool bCodeSetName, bool bUserName, bool bScanMode)
        {
            if (sampleNew == null)
            {
                m_Error = string.Format("Sample information is invalid.");
                return false;
            }

            if (string.IsNullOrEmpty(sampleNew.Name))
            {
                m_Error = string.Format("Sample name cannot be empty");
                return false;
            }

            if (bRun)
            {
                if (sampleNew.RunInfo == null)
                {
                    m_Error = string.Format("Run information is invalid.");
                    return false;
                }

                if (string.IsNullOrEmpty(sampleNew.RunInfo.Name))
                {
                    m_Error = string.Format("Run name cannot be empty.");
                    return false;
                }
            }

            if (bCodeSetName)
            {
                if (sampleNew.CodeSetInfo == null)
                {
                    m_Error = string.Format("Codeset information is invalid.");
                    return false;
                }

                if (string.IsNullOrEmpty(sampleNew.CodeSetInfo.Name))
                {
                    m_Error = string.Format("Codeset name cannot be empty.");
                    return false;
                }
            }

            if (bUserName)
            {
                if (sampleNew.UserInfo == null)
                {
                    m_Error = string.Format("User information is invalid.");
                    return false;
                }

                if (string.IsNullOrEmpty(sampleNew.UserInfo.Name))
                {
                    m_Error = string.Format("User name cannot be empty.");
                    return false;
                }
            }

            if (bScanMode)
            {
                if (sampleNew.ScanInfo == null)
                {
                    m_Error = string.Format("Scan information is invalid.");
                    return false;
                }

                if (sampleNew.ScanInfo.Type == ScanType.None)
                {
                    m_Error = string.Format("Scan mode is invalid.");
                    return false;
                }
            }


            return true;
        }

        /// <summary>
        /// Update a system sample status. Based on the new sample status the sample's files
        /// may be purged. Cassette files are purged as soon as the analysis is complete. Results
        /// files are purged when the reporting phase has completed. Over time files will begin to
        /// be purged. Cassette files only exist for a couple of days; Report files can be purged for 30 days or
        /// more after the postHyb is complete.
        /// </summary>
        /// <param name="sample">The sample information to update.</param>
        /// <param name="newStatus">The new sample status.</param>
        /// <returns>the updated sample data.</returns>
        public Sample UpdateSampleStatus(Sample sample, StatusClassType newStatus)
        {
            if (!ValidateSample(sample, false, false, false, false))
            {
                return null;
            }

            Sample updatedSample = null;

            try
            {
                // open the connection
                if (!m_theConnection.Open())
                {
                    m_Error = m_theConnection.Error;
                    return null;
                }

                // Update the sample information
                SqlCommand cmd = m_theConnection.Connection.CreateCommand();
                updatedSample = m_SystemProcessInfo.UpdateSystemSampleStatus(cmd, sample, newStatus);

                // Check if update was successful.
                if (updatedSample == null)
                {
                    m_Error = m_SystemProcessInfo.Error;
                    RecordEvent($"UpdateSampleStatus: Error={m_Error}");
                    return null;
                }

                return updatedSample;
            }
            finally
            {
                m_theConnection.Close();
            }
        }

        public Sample GetSample(int id)
        {
            try
            {
                if (!m_theConnection.Open())
                {
                    m_Error = m_theConnection.Error;
                    return null;
                }

                // Open the query
                SqlCommand cmd = m_theConnection.Connection.CreateCommand();
                Sample sample = m_SystemProcessInfo.GetSystemSampleById(cmd, id);

                // Check if query was successful.
                if (sample == null)
                {
                    m_Error = m_SystemProcessInfo.Error;
                }
                return sample;
            }
            finally
            {
                m_theConnection.Close();
            }
        }

        /// <summary>
        /// Get a system sample by name. This query will return all samples with the given name.
        /// </summary>
        /// <param name="name">The sample name.</param>
        /// <returns>The set of samples with the given name, otherwise null.</returns>
        public Sample[] GetSamples(string name)
        {
            try
            {
                if (!m_theConnection.Open())
                {
                    m_Error = m_theConnection.Error;
                    return null;
                }

                // Open the query
                SqlCommand cmd = m_theConnection.Connection.CreateCommand();
                Sample[] sampleList = m_SystemProcessInfo.GetSystemSamples(cmd, name);

                // Check if query was successful.
                if (sampleList == null)
                {
                    m_Error = m_SystemProcessInfo.Error;
                }

                return sampleList;
            }
            finally
            {
                m_theConnection.Close();
            }
        }

        /// <summary>
        /// Returns a set of samples in the specified run batch.
        /// </summary>
        /// <param name="name">The run batch name.</param>
        /// <returns>a set of samples; null if error.</returns>
        public Sample[] GetSamplesByRunName(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                m_Error = string.Format("Sample batch name is invalid.");
                return null;
            }

            // open the connection
            try
            {
                if (!m_theConnection.Open())
                {
                    m_Error = m_theConnection.Error;
                    return null;
                }

                // Open the query
                SqlCommand cmd = m_theConnection.Connection.CreateCommand();
                Sample[] sampleList = m_SystemProcessInfo.GetSystemSamplesByRunName(cmd, name, true);

                // Check if query was successful.
                if (sampleList == null)
                {
                    m_Error = m_SystemProcessInfo.Error;
                }
                return sampleList;
            }
            finally
            {
                m_theConnection.Close();
            }
        }

        /// <summary>
        /// Returns a set of samples in the specified sample batch.
        /// </summary>
        /// <param name="barcode">The run batch cartridge barcode.</param>
        /// <returns>a set of samples; null if error.</returns>
        public Sample[] GetSamplesByCardBarcode(string barcode)
        {
            if (string.IsNullOrEmpty(barcode))
            {
                m_Error = string.Format("Card barcode is invalid.");
                return null;
            }

            // open the connection
            try
            {
                if (!m_theConnection.Open())
                {
                    m_Error = m_theConnection.Error;
                    return null;
                }

                // Open the query
                SqlCommand cmd = m_theConnection.Connection.CreateCommand();
                Sample[] sampleList = m_SystemProcessInfo.GetSystemSamplesByCardBarcode(cmd, barcode);

                // Check if query was successful.
                if (sampleList == null)
                {
                    m_Error = m_SystemProcessInfo.Error;
                }

                return sampleList;
            }
            finally
            {
                m_theConnection.Close();
            }
        }

        /// <summary>
        /// Returns a set of samples in the specified codeset.
        /// </summary>
        /// <param name="codeset">The codeset name.</param>
        /// <returns>a set of samples; null if error.</returns>
        public Sample[] GetSamplesByCodeSet(string codeset)
        {
            if (string.IsNullOrEmpty(codeset))
            {
                m_Error = string.Format("Codeset is invalid.");
                return null;
            }

            // open the connection
            try
            {
                if (!m_theConnection.Open())
                {
                    m_Error = m_theConnection.Error;
                    return null;
                }

                // Open the query
                SqlCommand cmd = m_theConnection.Connection.CreateCommand();
                Sample[] sampleList = m_SystemProcessInfo.GetSystemSamplesByCodeSet(cmd, codeset);

                // Check if query was successful.
                if (sampleList == null)
                {
                    m_Error = m_SystemProcessInfo.Error;
                }

                return sampleList;
            }
            finally
            {
                m_theConnection.Close();
            }
        }

        /// <summary>
        /// Returns a set of samples in the specified assay.
        /// </summary>
        /// <param name="assay">The assay name.</param>
        /// <returns>a set of samples; null if error.</returns>
        public Sample[] GetSamplesByAssay(string assay)
        {
            if (string.IsNullOrEmpty(assay))
            {
                m_Error = string.Format("Assay is invalid.");
                return null;
            }

            // open the connection
            try
            {
                if (!m_theConnection.Open())
                {
                    m_Error = m_theConnection.Error;
                    return null;
                }

                // Open the query
                SqlCommand cmd = m_theConnection.Connection.CreateCommand();
                Sample[] sampleList = m_SystemProcessInfo.GetSystemSamplesByAssay(cmd, assay);

                // Check if query was successful.
                if (sampleList == null)
                {
                    m_Error = m_SystemProcessInfo.Error;
                }
                return sampleList;
            }
            finally
            {
                m_theConnection.Close();
            }
        }

        /// <summary>
        /// Returns a set of samples with the specified assay type.
        /// </summary>
        /// <param name="filter">The assay type filter.</param>
        /// <returns>a set of samples; null if error.</returns>
        public Sample[] GetSamplesByAssayType(AssayFilterType filter)
        {
            if (filter == AssayFilterType.None)
            {
                m_Error = string.Format("Invalid assay type filter {0}", AssayFilterType.None.ToString());
                return null;
            }

            // open the connection
            try
            {
                if (!m_theConnection.Open())
                {
                    m_Error = m_theConnection.Error;
                    return null;
                }

                // Open the query
                SqlCommand cmd = m_theConnection.Connection.CreateCommand();
                Sample[] sampleList = m_SystemProcessInfo.GetSystemSamplesByAssayType(cmd, filter);

                // Check if query was successful.
                if (sampleList == null)
                {
                    m_Error = m_SystemProcessInfo.Error;
                }

                return sampleList;
            }
            finally
            {
                m_theConnection.Close();
            }
        }

        /// <summary>
        /// Returns a list of system sample history lines.
        /// </summary>
        /// <param name="sample">The sample information.</param>
        /// <returns>the list of system history lines.</returns>
        public SampleHistory[] GetSampleHistory(Sample sample)
        {
            if (!ValidateSample(sample, false, false, false, false))
            {
                return null;
            }

            try
            {
                // open the connection
                if (!m_theConnection.Open())
                {
                    m_Error = m_theConnection.Error;
                    return null;
                }

                // Get the sample history information.
                SqlCommand cmd = m_theConnection.Connection.CreateCommand();
                SampleHistory[] historyList = m_SystemProcessInfo.GetSystemSampleHistory(cmd, sample,
                    StatusClassType.None);
                if (historyList == null)
                {
                    m_Error = m_SystemProcessInfo.Error;
                }

                return historyList;
            }
            finally
            {
                m_theConnection.Close();
            }
        }

        string NextName(string origName, string sampleName)
        {
            char[] underscore = new char[] { '_' };
            var name = Path.GetFileNameWithoutExtension(origName);
            var ext = Path.GetExtension(origName);    
            var nameSplit = name.Split(underscore);

            var newName = "wasntSet.mtx";
            if (nameSplit.Length == 4)
            {
                newName = string.Format("{0}_{1}_{2}_{03}_01{4}",nameSplit[0], nameSplit[1], sampleName, nameSplit[3], ext);
            }
            else if (nameSplit.Length == 5)
            {
                int num = int.Parse(nameSplit.Last());
                newName = $"{nameSplit[0]}_{nameSplit[1]}_{sampleName}_{nameSplit[3]}_{++num:D2}{ext}";
            }
            return newName;
        }

        public int FixRlf(Sample sample)
        {
            // Special case - handle the NULL passed into the method for SampleID
            if (sample.ID == 0)
            {
                return 0;
            }

            if (!ValidateSample(sample, false, false, false, false))
            {
                LogMessage($"Sample {sample.Name} Failed Validation ");
                return -1;
            }

            try
            {
                // Get the latest MTX
                SampleFile[] mtxFilesList = GetSampleFilesBySampleID(sample.ID, FileType.MTX, DateFilterType.MostRecent);

                if (mtxFilesList == null || mtxFilesList.Length == 0)
                {
                    return 0;
                }

                SampleFile mtxFile = mtxFilesList.Last();
                if (mtxFile.CodesetID == sample.CodeSetInfo.ID)
                {
                    return 0;
                }

                sample.UpdatedDate = DateTime.Now;

                // get the last (latest) RCC
                mtxFilesList = GetSampleFilesBySampleID(sample.ID, FileType.RCC, DateFilterType.MostRecent);
                SampleFile rccFile = mtxFilesList.Last();

                CodeSet original = GetCodeSetByID( rccFile.CodesetID);
                CodeSet replacement = GetCodeSetByID(sample.CodeSetInfo.ID);
                LogMessage($"Changing Sample {sample.Name} From {original.Name} to {replacement.Name}");

                var tempFolderPath = @"c:\Temp\";
                var rccFilename = $"{tempFolderPath}{rccFile.Name}";
                var mtxFilename = $"{tempFolderPath}{mtxFile.Name}";

                sample.CurrentStatus = StatusClassType.SampleRegistered;

                RecombinationJob job = new RecombinationJob()
                {
                    MtxFile = mtxFile,
                    OriginalRccFile = rccFile,
                    OriginalRlfFile = original,
                    NewRlfFile = replacement,
                    NewRccFile = rccFilename,
                    NewMtxFile = mtxFilename,
                    SampleInfo = sample
                };

                if (!m_recombinationMgr.ReMapRlf(job))
                {
                    RecordEvent($"Remap Failed for sample {sample.Name}");
                    RecordEvent($"Remap Error: {m_recombinationMgr.Error}");
                    return -1;
                }

                // Save new Mtx file.
                string newMtxFileName = NextName(mtxFile.Name, sample.Name);
                SampleFile newMtxFile = new SampleFile()
                {
                    Filepath = tempFolderPath,
                    Name = newMtxFileName,
                    TypeInfo = new FileTypeInfo() {Type = FileType.MTX},
                };
                newMtxFile.DataStream = File.ReadAllBytes(job.NewMtxFile);
                File.Delete(job.NewMtxFile);

                // Save new Rcc file.
                string newRccFileName = NextName(rccFile.Name, sample.Name);
                SampleFile newRccFile = new SampleFile()
                {
                    Filepath = tempFolderPath,
                    Name = newRccFileName,
                    TypeInfo = new FileTypeInfo() { Type = FileType.RCC },
                };
                newRccFile.DataStream = File.ReadAllBytes(job.NewRccFile);
                File.Delete(job.NewRccFile);

                sample.CurrentStatus = StatusClassType.AnalysisComplete;

                if (!AnalyzeComplete(sample, newMtxFile, newRccFile))
                {
                    RecordEvent($"AnalyzeComplete failed: {m_Error}");
                    return -1;
                }

                try
                {
                    // open the connection
                    if (!m_theConnection.Open())
                    {
                        m_Error = m_theConnection.Error;
                        return -1;
                    }

                    SqlCommand cmd = m_theConnection.Connection.CreateCommand();
                    Sample sampleUpdated = m_SystemProcessInfo.UpdateSample(cmd, sample);

                    // Check if update was successful.
                    if (sampleUpdated == null)
                    {
                        m_Error = m_SystemProcessInfo.Error;
                        RecordEvent($"Sample={sample.Name}, Status={sample.CurrentStatus}, Error={m_Error}");
                        return -1;
                    }

                    return 1;
                }
                finally
                {
                    m_theConnection.Close();
                }
            }
            finally
            {
                m_theConnection.Close();
            }
        }

        /// <summary>
        /// Returns a list of system sample history lines by process.
        /// </summary>
        /// <param name="sample">The sample information.</param>
        /// <param name="status">The process status; one of ScriptingRunning, ScriptingComplete, or ScriptingError.</param>
        /// <returns>the list of system history lines for the process; if null, check error.</returns>
        public SampleHistory[] GetSampleHistoryByProcess(Sample sample, StatusClassType status)
        {
            if (!ValidateSample(sample, false, false, false, false))
            {
                return null;
            }

            try
            {
                // open the connection
                if (!m_theConnection.Open())
                {
                    m_Error = m_theConnection.Error;
                    return null;
                }

                // Get the sample history information.
                SqlCommand cmd = m_theConnection.Connection.CreateCommand();
                SampleHistory[] historyList = m_SystemProcessInfo.GetSystemSampleHistory(cmd, sample, status);
                if (historyList == null)
                {
                    m_Error = m_SystemProcessInfo.Error;
                }

                return historyList;
            }
            finally
            {
                m_theConnection.Close();
            }
        }


        #endregion

        #region SampleFiles

        /// <summary>
        /// Validates the file object.
        /// </summary>
        /// <param name="file">The file object to validate.</param>
        /// <returns>True if valid, False if not.</returns>
        private bool ValidateSampleFile(SampleFile file)
        {
            if (file == null)
            {
                m_Error = string.Format("File information is invalid.");
                return false;
            }

            if (string.IsNullOrEmpty(file.Name))
            {
                m_Error = string.Format("Name cannot be empty");
                return false;
            }

            if (file.TypeInfo == null)
            {
                m_Error = string.Format("File type information is invalid");
                return false;
            }

            if (file.DataStream == null)
            {
                m_Error = "Invalid document stream.";
                return false;
            }

            return true;
        }

        /// <summary>
        /// Validates the file object.
        /// </summary>
        /// <param name="file">The file object to validate.</param>
        /// <returns>True if valid, False if not.</returns>
        private bool ValidateRunFile(RunFile file)
        {
            if (file == null)
            {
                m_Error = string.Format("File information is invalid.");
                return false;
            }

            if (string.IsNullOrEmpty(file.Name))
            {
                m_Error = string.Format("Name cannot be empty");
                return false;
            }

            if (file.TypeInfo == null)
            {
                m_Error = string.Format("File type information is invalid");
                return false;
            }

            if (file.DataStream == null)
            {
                m_Error = "Invalid document stream.";
                return false;
            }

            return true;
        }

        /// <summary>
        /// Get the set of sample data files given run name.
        /// </summary>
        /// <param name="run">The run name.</param>
        /// <param name="fileType">The file type.</param>
        /// <param name="dateType">The date type (oldest or most recent).</param>
        /// <returns>the set of sample files, otherwise null.</returns>
        public SampleFile[] GetSampleFilesByRun(string run, FileType fileType, DateFilterType dateType)
        {
            if (string.IsNullOrEmpty(run))
            {
                m_Error = string.Format("Run name cannot be empty");
                return null;
            }

            try
            {
                // open the connection
                if (!m_theConnection.Open())
                {
                    m_Error = m_theConnection.Error;
                    return null;
                }

                // Open the query
                SqlCommand cmd = m_theConnection.Connection.CreateCommand();
                SampleFile[] fileList = m_SystemProcessInfo.GetSystemSampleFilesByRun(cmd, run, fileType, dateType);

                // Check if query was successful.
                if (fileList == null)
                {
                    m_Error = m_SystemProcessInfo.Error;
                    RecordEvent($"Error={m_Error}");
                }

                return fileList;
            }
            finally
            {
                m_theConnection.Close();
            }
        }

        /// <summary>
        /// Get the set of sample data files given card barcode.
        /// </summary>
        /// <param name="barcode">The card barcode.</param>
        /// <param name="fileType">The file type.</param>
        /// <param name="dateType">The date type (oldest or most recent).</param>
        /// <returns>the set of sample files, otherwise null.</returns>
        public SampleFile[] GetSampleFilesByBarcode(string barcode, FileType fileType, DateFilterType dateType)
        {
            if (string.IsNullOrEmpty(barcode))
            {
                m_Error = string.Format("Card barcode cannot be empty");
                return null;
            }

            try
            {
                // open the connection
                if (!m_theConnection.Open())
                {
                    m_Error = m_theConnection.Error;
                    return null;
                }

                // Open the query
                SqlCommand cmd = m_theConnection.Connection.CreateCommand();
                SampleFile[] fileList = m_SystemProcessInfo.GetSystemSampleFilesByBarcode(cmd, barcode, fileType, dateType);

                // Check if query was successful.
                if (fileList == null)
                {
                    m_Error = m_SystemProcessInfo.Error;
                    RecordEvent($"Error={m_Error}");
                }

                return fileList;
            }
            finally
            {
                m_theConnection.Close();
            }
        }

        /// <summary>
        /// Get the set of sample data files given the scan ID.
        /// </summary>
        /// <param name="scanID">The scan ID.</param>
        /// <param name="fileType">The file type.</param>
        /// <returns>the set of sample files; null if error.</returns>
        public SampleFile[] GetSampleFilesByScanID(string scanID, FileType fileType)
        {
            if (string.IsNullOrEmpty(scanID))
            {
                m_Error = string.Format("Scan ID cannot be empty");
                return null;
            }

            try
            {
                // open the connection
                if (!m_theConnection.Open())
                {
                    m_Error = m_theConnection.Error;
                    return null;
                }

                // Open the query
                SqlCommand cmd = m_theConnection.Connection.CreateCommand();
                SampleFile[] fileList = m_SystemProcessInfo.GetSystemSampleFilesByScanID(cmd, scanID, fileType);

                // Check if query was successful.
                if (fileList == null)
                {
                    m_Error = m_SystemProcessInfo.Error;
                    RecordEvent($"Error={m_Error}");
                }

                return fileList;
            }
            finally
            {
                m_theConnection.Close();
            }
        }

        /// <summary>
        /// Get the list of sample data files given the sample name.
        /// </summary>
        /// <param name="name">The sample name.</param>
        /// <param name="fileType">The file type.</param>
        /// <param name="dateType">The date type (oldest or most recent).</param>
        /// <returns>the list of sample files, otherwise null.</returns>
        public SampleFile[] GetSampleFilesBySampleName(string name, FileType fileType, DateFilterType dateType)
        {
            if (string.IsNullOrEmpty(name))
            {
                m_Error = string.Format("Sample name cannot be empty");
                return null;
            }

            try
            {
                // open the connection
                if (!m_theConnection.Open())
                {
                    m_Error = m_theConnection.Error;
                    return null;
                }

                // Open the query
                SqlCommand cmd = m_theConnection.Connection.CreateCommand();
                SampleFile[] fileList = m_SystemProcessInfo.GetSystemFilesBySampleName(cmd, name, fileType, dateType);

                // Check if query was successful.
                if (fileList == null)
                {
                    m_Error = m_SystemProcessInfo.Error;
                    RecordEvent($"Error={m_Error}");
                }

                return fileList;
            }
            finally
            {
                m_theConnection.Close();
            }
        }

        /// <summary>
        /// Get the set of sample data files given the sample id.
        /// </summary>
        /// <param name="id">The sample id.</param>
        /// <param name="fileType">The file type.</param>
        /// <param name="dateType">The date type (oldest or most recent).</param>
        /// <returns>the set of sample files, otherwise null.</returns>
        public SampleFile[] GetSampleFilesBySampleID(int id, FileType fileType, DateFilterType dateType)
        {
            try
            {
                // open the connection
                if (!m_theConnection.Open())
                {
                    m_Error = m_theConnection.Error;
                    return null;
                }

                // Open the query
                SqlCommand cmd = m_theConnection.Connection.CreateCommand();
                SampleFile[] fileList = m_SystemProcessInfo.GetSystemFilesBySampleID(cmd, id, fileType, dateType);

                // Check if query was successful.
                if (fileList == null)
                {
                    m_Error = m_SystemProcessInfo.Error;
                    RecordEvent($"Error={m_Error}");
                }

                return fileList;
            }
            finally
            {
                m_theConnection.Close();
            }
        }

        #endregion

        #region Instrument

        /// <summary>
        /// Validates the instrument object.
        /// </summary>
        /// <param name="instNew">The instrument object to validate.</param>
        /// <returns>True if valid, False if not.</returns>
        private bool ValidateInstrument(Instrument instNew)
        {
            if (instNew == null)
            {
                m_Error = string.Format("Instrument information is invalid.");
                return false;
            }

            if (string.IsNullOrEmpty(instNew.Name))
            {
                m_Error = string.Format("Instrument name is invalid.");
                return false;
            }

            if (string.IsNullOrEmpty(instNew.SerialNumber))
            {
                m_Error = string.Format("Instrument serial number is invalid.");
                return false;
            }

            if (instNew.InstrumentTypeInfo == null)
            {
                m_Error = string.Format("Instrument type information is invalid.");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Add an instrument.
        /// </summary>
        /// <param name="instNew">the new instrument information.</param>
        /// <returns>the newly added instrument object with new ID if added, null if error.</returns>
        public Instrument AddInstrument(Instrument instNew)
        {
            if (!ValidateInstrument(instNew))
            {
                return null;
            }

            Instrument addedInst = null;
            try
            {
                // open the connection
                if (!m_theConnection.Open())
                {
                    m_Error = m_theConnection.Error;
                    return null;
                }

                // Add the instrument
                SqlCommand cmd = m_theConnection.Connection.CreateCommand();
                addedInst = m_SystemProcessInfo.AddSystemInstrument(cmd, instNew);
                if (addedInst == null)
                {
                    m_Error = m_SystemProcessInfo.Error;
                    return null;
                }

                return addedInst;
            }
            finally
            {
                m_theConnection.Close();
            }
        }

        /// <summary>
        /// Update the instrument.
        /// </summary>
        /// <param name="instNew">The instrument information.</param>
        /// <returns>the updated instrument object.</returns>
        public Instrument UpdateInstrument(Instrument instNew)
        {
            if (!ValidateInstrument(instNew))
            {
                return null;
            }

            Instrument updatedInst = null;
            try
            {
                // open the connection
                if (!m_theConnection.Open())
                {
                    m_Error = m_theConnection.Error;
                    return null;
                }

                // Update the instrument.
                SqlCommand cmd = m_theConnection.Connection.CreateCommand();
                updatedInst = m_SystemProcessInfo.UpdateSystemInstrument(cmd, instNew);
                if (updatedInst == null)
                {
                    m_Error = m_SystemProcessInfo.Error;
                    return null;
                }

                return updatedInst;
            }
            finally
            {
                m_theConnection.Close();
            }
        }

        /// <summary>
        /// Get the instrument information by name.
        /// </summary>
        /// <param name="name">The instrument name to query.</param>
        /// <returns>The instrument information, null if it does not exist of if there was an error.</returns>
        public Instrument GetInstrument(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                m_Error = string.Format("Instrument name cannot be empty.");
                return null;
            }

            // open the connection
            try
            {
                if (!m_theConnection.Open())
                {
                    m_Error = m_theConnection.Error;
                    return null;
                }

                // Get the instrument
                SqlCommand cmd = m_theConnection.Connection.CreateCommand();
                Instrument inst = m_SystemProcessInfo.GetSystemInstrumentByName(cmd, name);

                // Check if query was successful.
                if (inst == null)
                {
                    m_Error = m_SystemProcessInfo.Error;
                }
                return inst;
            }
            finally
            {
                m_theConnection.Close();
            }
        }

        /// <summary>
        /// Get the list of instruments stored in the database.
        /// </summary>
        /// <returns>the list of instruments known; null if error.</returns>
        public Instrument[] GetInstruments()
        {
            // open the connection
            try
            {
                if (!m_theConnection.Open())
                {
                    m_Error = m_theConnection.Error;
                    return null;
                }

                // Open the query
                SqlCommand cmd = m_theConnection.Connection.CreateCommand();
                Instrument[] instList = m_SystemProcessInfo.GetSystemInstruments(cmd);

                // Check if query was successful.
                if (instList == null)
                {
                    m_Error = m_SystemProcessInfo.Error;
                }

                return instList;
            }
            finally
            {
                m_theConnection.Close();
            }
        }

        #endregion

        #region System Reference Data

        /// <summary>
        /// Gets the run type information.
        /// </summary>
        /// <returns>the list of run types; null if error occurred.</returns>
        public RunTypeInfo[] GetRunTypes()
        {
            // open the connection
            try
            {
                if (!m_theConnection.Open())
                {
                    m_Error = m_theConnection.Error;
                    return null;
                }

                // Open the query
                SqlCommand cmd = m_theConnection.Connection.CreateCommand();
                RunTypeInfo[] typesList = m_SystemProcessInfo.GetSystemRunTypes(cmd);

                // Check if query was successful.
                if (typesList == null)
                {
                    m_Error = m_SystemProcessInfo.Error;
                }

                return typesList;
            }
            finally
            {
                m_theConnection.Close();
            }
        }

        /// <summary>
        /// Gets the system status types.
        /// </summary>
        /// <returns>the concurrent list of system status types.</returns>
        public StatusType[] GetStatusTypes()
        {
            // open the connection
            try
            {
                if (!m_theConnection.Open())
                {
                    m_Error = m_theConnection.Error;
                    return null;
                }

                // Open the query
                SqlCommand cmd = m_theConnection.Connection.CreateCommand();
                StatusType[] statusList = m_SystemProcessInfo.GetSystemStatusTypes(cmd);

                // Check if query was successful.
                if (statusList == null)
                {
                    m_Error = m_SystemProcessInfo.Error;
                }

                return statusList;
            }
            finally
            {
                m_theConnection.Close();
            }
        }

        /// <summary>
        /// Gets the system file types.
        /// </summary>
        /// <returns>The concurrent list of system file types.</returns>
        public FileTypeInfo[] GetFileTypes()
        {
            // open the connection
            try
            {
                if (!m_theConnection.Open())
                {
                    m_Error = m_theConnection.Error;
                    return null;
                }

                // Open the query
                SqlCommand cmd = m_theConnection.Connection.CreateCommand();
                FileTypeInfo[] typesList = m_SystemProcessInfo.GetSystemFileTypes(cmd);

                // Check if query was successful.
                if (typesList == null)
                {
                    m_Error = m_SystemProcessInfo.Error;
                }

                return typesList;
            }
            finally
            {
                m_theConnection.Close();
            }
        }
        /// <summary>
        /// Gets the system consumable types.
        /// </summary>
        /// <returns>The concurrent list of system consumable type.</returns>
        public ConsumableType[] GetConsumableTypes()
        {
            // open the connection
            try
            {
                if (!m_theConnection.Open())
                {
                    m_Error = m_theConnection.Error;
                    return null;
                }

                // Open the query
                SqlCommand cmd = m_theConnection.Connection.CreateCommand();
                ConsumableType[] typesList = m_SystemProcessInfo.GetSystemConsumableTypes(cmd);

                // Check if query was successful.
                if (typesList == null)
                {
                    m_Error = m_SystemProcessInfo.Error;
                }

                return typesList;
            }
            finally
            {
                m_theConnection.Close();
            }
        }

        /// <summary>
        /// Get a specific consumable type.
        /// </summary>
        /// <param name="cct">The consumable type.</param>
        /// <returns>the consumable type.</returns>
        public ConsumableType GetConsumableType(ConsumableClassType cct)
        {
            // open the connection
            try
            {
                if (!m_theConnection.Open())
                {
                    m_Error = m_theConnection.Error;
                    return null;
                }

                // Open the query
                SqlCommand cmd = m_theConnection.Connection.CreateCommand();
                ConsumableType consumableType = m_SystemProcessInfo.GetSystemConsumableType(cmd, cct);

                // Check if read was successful.
                if (consumableType == null)
                {
                    m_Error = m_SystemProcessInfo.Error;
                }

                return consumableType;
            }
            finally
            {
                m_theConnection.Close();
            }
        }

        /// <summary>
        /// Gets the system scan types
        /// </summary>
        /// <returns>the concurrent list of system scan types.</returns>
        public ScanTypeInfo[] GetScanTypes()
        {
            // open the connection
            try
            {
                if (!m_theConnection.Open())
                {
                    m_Error = m_theConnection.Error;
                    return null;
                }

                // Open the query
                SqlCommand cmd = m_theConnection.Connection.CreateCommand();
                ScanTypeInfo[] scansList = m_SystemProcessInfo.GetSystemScanTypes(cmd);

                // Check if query was successful.
                if (scansList == null)
                {
                    m_Error = m_SystemProcessInfo.Error;
                }

                return scansList;
            }
            finally
            {
                m_theConnection.Close();
            }
        }

        /// <summary>
        /// Gets the system bottle types.
        /// </summary>
        /// <returns>the concurrent list of system bottle types.</returns>
        public BottleTypeInfo[] GetBottleTypes()
        {
            // open the connection
            try
            {
                if (!m_theConnection.Open())
                {
                    m_Error = m_theConnection.Error;
                    return null;
                }

                // Open the query
                SqlCommand cmd = m_theConnection.Connection.CreateCommand();
                BottleTypeInfo[] bottlesList = m_SystemProcessInfo.GetSystemBottleTypes(cmd);

                // Check if query was successful.
                if (bottlesList == null)
                {
                    m_Error = m_SystemProcessInfo.Error;
                }

                return bottlesList;
            }
            finally
            {
                m_theConnection.Close();
            }
        }
        #endregion

        #region Consumables

        public Consumable AddConsumable(Consumable data)
        {
            if (!ValidateConsumable(data))
            {
                return null;
            }

            Consumable addedConsumable = null;

            try
            {
                // open the connection
                if (!m_theConnection.Open())
                {
                    m_Error = m_theConnection.Error;
                    return null;
                }

                // Add the consumable
                SqlCommand cmd = m_theConnection.Connection.CreateCommand();
                addedConsumable = m_SystemProcessInfo.AddSystemConsumable(cmd, data);

                // Check if add was successful.
                if (addedConsumable == null)
                {
                    m_Error = m_SystemProcessInfo.Error;
                    RecordEvent($"Error={m_Error}");
                    return null;
                }

                return addedConsumable;
            }
            finally
            {
                m_theConnection.Close();
            }
        }

        /// <summary>
        /// Get a set of consumables.
        /// </summary>
        /// <param name="filter">Consumable type filter.</param>
        /// <param name="inst">instrument that contains consumable/bottle.</param>
        /// <returns>a set of consumables; null if error occurred.</returns>
        public Consumable[] GetConsumables(ConsumableClassType filter, Instrument inst)
        {
            if (filter == ConsumableClassType.None)
            {
                m_Error = string.Format("Invalid consumable type filter {0}", ConsumableClassType.None.ToString());
                return null;
            }

            if (inst == null)
            {
                m_Error = string.Format("Invalid instrument object.");
                return null;
            }

            try
            {
                // open the connection
                if (!m_theConnection.Open())
                {
                    m_Error = m_theConnection.Error;
                    return null;
                }

                // Get the consumables
                SqlCommand cmd = m_theConnection.Connection.CreateCommand();
                Consumable[] consumablesList = m_SystemProcessInfo.GetSystemConsumables(cmd, filter, inst);

                // Check if query was successful.
                if (consumablesList == null)
                {
                    m_Error = m_SystemProcessInfo.Error;
                }

                return consumablesList;
            }
            finally
            {
                m_theConnection.Close();
            }
        }

        /// <summary>
        /// Gets the consumable most recent or oldest.
        /// </summary>
        /// <param name="cct">Type of consumable to get.</param>
        /// <param name="dft">Filter of either oldest or most recent</param>
        /// <param name="inst">the instrument of the consumable.</param>
        /// <returns>the consumable; null if error occurred.</returns>
        public Consumable GetConsumable(ConsumableClassType cct, DateFilterType dft, Instrument inst)
        {
            if (cct == ConsumableClassType.None)
            {
                m_Error = string.Format("Invalid consumable type filter {0}", ConsumableClassType.None);
                return null;
            }

            if (dft != DateFilterType.MostRecent && dft != DateFilterType.Oldest)
            {
                m_Error = string.Format("Invalid date type filter {0}", dft);
                return null;
            }

            try
            {
                // open the connection
                if (!m_theConnection.Open())
                {
                    m_Error = m_theConnection.Error;
                    return null;
                }

                // Read from the database.
                SqlCommand cmd = m_theConnection.Connection.CreateCommand();
                Consumable data = m_SystemProcessInfo.GetSystemConsumable(cmd, cct, dft, inst);

                // Check if read was successful.
                if (data == null)
                {
                    m_Error = m_SystemProcessInfo.Error;
                }

                return data;
            }
            finally
            {
                m_theConnection.Close();
            }
        }

        /// <summary>
        /// Gets the consumable by barcde.
        /// </summary>
        /// <param name="cct">consumable class type filter.</param>
        /// <param name="barcode">the consumable barcode.</param>
        /// <returns>the consumable;null if error occurred.</returns>
        public Consumable GetConsumableByBarcode(ConsumableClassType cct, string barcode)
        {
            if (cct == ConsumableClassType.None)
            {
                m_Error = string.Format("Invalid consumable type filter {0}", ConsumableClassType.None);
                return null;
            }

            if (string.IsNullOrEmpty(barcode))
            {
                m_Error = string.Format("Invalid barcode.");
                return null;
            }

            string barString = barcode.Trim();
            try
            {
                // open the connection
                if (!m_theConnection.Open())
                {
                    m_Error = m_theConnection.Error;
                    return null;
                }

                // Read from the database.
                SqlCommand cmd = m_theConnection.Connection.CreateCommand();
                Consumable data = m_SystemProcessInfo.GetSystemConsumableByBarcodeAndType(cmd, barString, cct);

                // Check if read was successful.
                if (data == null)
                {
                    m_Error = m_SystemProcessInfo.Error;
                }

                return data;
            }
            finally
            {
                m_theConnection.Close();
            }
        }

        #endregion
        #region Bottles

        /// <summary>
        /// Adds the bottle monitor.
        /// </summary>
        /// <param name="data">The bottle monitor to add.</param>
        /// <returns>the added bottle monitor, null if error occurred.</returns>
        public BottleMonitor AddBottleMonitor(BottleMonitor data)
        {
            if (!ValidateBottleMonitor(data))
            {
                return null;
            }

            BottleMonitor addedBottleMonitor = null;

            try
            {
                // open the connection
                if (!m_theConnection.Open())
                {
                    m_Error = m_theConnection.Error;
                    return null;
                }

                // Add the bottle monitor
                SqlCommand cmd = m_theConnection.Connection.CreateCommand();
                addedBottleMonitor = m_SystemProcessInfo.AddSystemBottleMonitor(cmd, data);

                // Check if add was successful.
                if (addedBottleMonitor == null)
                {
                    m_Error = m_SystemProcessInfo.Error;
                    RecordEvent($"Error={m_Error}");
                    return null;
                }

                return addedBottleMonitor;
            }
            finally
            {
                m_theConnection.Close();
            }
        }

        /// <summary>
        /// Updates the bottle monitor.
        /// </summary>
        /// <param name="bm">The bottle monitor to update.</param>
        /// <returns>true if successful, false if not.</returns>
        public bool UpdateBottleMonitor(BottleMonitor bm)
        {
            if (bm == null)
            {
                m_Error = string.Format("Invalid bottle monitor object.");
                return false;
            }

            if (bm.BottleTypeInfo == null)
            {
                m_Error = string.Format("Invalid bottle type object.");
                return false;
            }

            if (bm.InstrumentInfo == null)
            {
                m_Error = string.Format("Invalid instrument object.");
                return false;
            }

            bool status = true;

            try
            {
                // open the connection
                if (!m_theConnection.Open())
                {
                    m_Error = m_theConnection.Error;
                    return false;
                }

                // update the bottle monitor
                SqlCommand cmd = m_theConnection.Connection.CreateCommand();
                status = m_SystemProcessInfo.UpdateSystemBottleMonitor(cmd, bm);

                // Check if update was successful.
                if (!status)
                {
                    m_Error = m_SystemProcessInfo.Error;
                    RecordEvent($"Error={m_Error}");
                    return false;
                }

                return status;
            }
            finally
            {
                m_theConnection.Close();
            }
        }

        /// <summary>
        /// Sets the override on the bottle monitor.
        /// </summary>
        /// <param name="bm">The bottle monitor to update.</param>
        /// <returns>true if successful, false if not.</returns>
        public bool SetOverrideBottleMonitor(BottleMonitor bm)
        {
            if (bm == null)
            {
                m_Error = string.Format("Invalid bottle monitor object.");
                return false;
            }

            if (bm.BottleTypeInfo == null)
            {
                m_Error = string.Format("Invalid bottle type object.");
                return false;
            }

            if (bm.InstrumentInfo == null)
            {
                m_Error = string.Format("Invalid instrument object.");
                return false;
            }

            bool status = true;

            try
            {
                // open the connection
                if (!m_theConnection.Open())
                {
                    m_Error = m_theConnection.Error;
                    return false;
                }

                // update the bottle monitor
                SqlCommand cmd = m_theConnection.Connection.CreateCommand();
                status = m_SystemProcessInfo.SetOverrideSystemBottleMonitor(cmd, bm);

                // Check if update was successful.
                if (!status)
                {
                    m_Error = m_SystemProcessInfo.Error;
                    RecordEvent($"Error={m_Error}");
                    return false;
                }

                return status;
            }
            finally
            {
                m_theConnection.Close();
            }
        }

        /// <summary>
        /// Gets the bottle monitors.
        /// </summary>
        /// <param name="filter">Bottle type filter.</param>
        /// <returns>the set of bottles; null if error.</returns>
        public BottleMonitor[] GetBottleMonitors(BottleClassType filter)
        {
            if (filter == BottleClassType.None)
            {
                m_Error = string.Format("Invalid bottle type filter {0}", ConsumableClassType.None.ToString());
                return null;
            }

            try
            {
                // open the connection
                if (!m_theConnection.Open())
                {
                    m_Error = m_theConnection.Error;
                    return null;
                }

                // Get the bottle monitors.
                SqlCommand cmd = m_theConnection.Connection.CreateCommand();
                BottleMonitor[] bottleList = m_SystemProcessInfo.GetSystemBottleMonitors(cmd, filter);

                // Check if query was successful.
                if (bottleList == null)
                {
                    m_Error = m_SystemProcessInfo.Error;
                }

                return bottleList;
            }
            finally
            {
                m_theConnection.Close();
            }
        }

        /// <summary>
        /// Gets the bottle monitors by instruments.
        /// </summary>
        /// <param name="inst">the instrument.</param>
        /// <returns>the set of bottle monitors; null if error.</returns>
        public BottleMonitor[] GetBottleMonitorsByInstrument(Instrument inst)
        {
            if (inst == null)
            {
                m_Error = string.Format("Invalid instrument object.");
                return null;
            }

            try
            {
                // open the connection
                if (!m_theConnection.Open())
                {
                    m_Error = m_theConnection.Error;
                    return null;
                }

                // Get the bottle monitors.
                SqlCommand cmd = m_theConnection.Connection.CreateCommand();
                BottleMonitor[] bottleList = m_SystemProcessInfo.GetSystemBottleMonitorsByInstrument(cmd, inst);

                // Check if query was successful.
                if (bottleList == null)
                {
                    m_Error = m_SystemProcessInfo.Error;
                }

                return bottleList;
            }
            finally
            {
                m_theConnection.Close();
            }
        }

        #endregion

        #region Barcode

        /// <summary>
        /// Validates the based on consumable type.
        /// </summary>
        /// <param name="barcode">The barcode object. Sets the IsValid flag as a result.</param>
        /// <param name="cct">the consumable type.</param>
        /// <returns>the consumable with expiration date and validity flag set; null if error.</returns>
        public Barcode ParseBarcode(string barcode, ConsumableClassType cct)
        {
            Barcode barcodeObj = null;
            try
            {
                barcodeObj = Helpers.AllocateBarcode();
                barcodeObj.Code = barcode.Trim();
                barcodeObj.DisposableType = cct;
                if (string.IsNullOrEmpty(barcodeObj.Code))
                {
                    barcodeObj.IsValid = ValidateBarcodeType.NotDefined;
                    return barcodeObj;
                }


                Helpers.ParseBarcode(barcodeObj);

                // If barcode is valid
                if ((barcodeObj.IsValid == ValidateBarcodeType.Valid) ||
                    (barcodeObj.IsValid == ValidateBarcodeType.Expired))
                {
                    // Get a consumable type
                    ConsumableType ct = GetConsumableType(cct);
                    if (ct != null)
                        // compare the bottle product code and lot to the product code and lot stored in config file
                    {

                        int prodCode = ct.ProductCode;
                        if (barcodeObj.ProductCode != prodCode)
                        {
                            barcodeObj.IsValid = ValidateBarcodeType.InvalidProductCode;
                        }
                    }

                    // Barcode is valid, now check if it already exists
                    Consumable exists = GetConsumableByBarcode(cct, barcodeObj.Code);
                    if (exists != null)
                    {
                        barcodeObj.IsValid = ValidateBarcodeType.Exists;
                    }
                }

                return barcodeObj;
            }
            catch (Exception exp)
            {
                m_Error = exp.ToString();
                return null;
            }
        }

        /// <summary>
        /// Validates the consumable object.
        /// </summary>
        /// <param name="data">The consumable object to validate.</param>
        /// <returns>True if valid, False if not.</returns>
        private bool ValidateConsumable(Consumable data)
        {
            if (data == null)
            {
                m_Error = string.Format("Consumable is invalid.");
                return false;
            }

            if (data.TypeInfo == null)
            {
                m_Error = string.Format("Consumable type information is invalid.");
                return false;
            }

            if (string.IsNullOrEmpty(data.Barcode))
            {
                m_Error = string.Format("Run {0} barcode is invalid.", data.TypeInfo.DisposableType);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Validates the bottle object.
        /// </summary>
        /// <param name="data">The bottle monitor object to validate.</param>
        /// <returns>True if valid, False if not.</returns>
        private bool ValidateBottleMonitor(BottleMonitor data)
        {
            if (data == null)
            {
                m_Error = string.Format("BottleMonitor is invalid.");
                return false;
            }

            if (data.BottleTypeInfo == null)
            {
                m_Error = string.Format("Bottle type information is invalid.");
                return false;
            }

            if (data.InstrumentInfo == null)
            {
                m_Error = string.Format("Instrument information is invalid.");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Validates the consumable object.
        /// </summary>
        /// <param name="data">The consumable object to validate.</param>
        /// <param name="cct">The consumable type.</param>
        /// <returns>True if valid, False if not.</returns>
        private bool ValidateConsumable(Consumable data, ConsumableClassType cct)
        {
            if (data == null)
            {
                m_Error = string.Format("{0} consumable is invalid.", cct);
                return false;
            }

            if (string.IsNullOrEmpty(data.Barcode))
            {
                m_Error = string.Format("Run {0} barcode is invalid.", cct);
                return false;
            }

            return true;
        }
        #endregion

        #region Process Control

        /// <summary>
        /// Create a system run batch. Create a sample batch and get a batch name automatically.
        /// </summary>
        /// <param name="run">The sample batch run information.</param>
        /// <returns>the created run batch.</returns>
        public Run CreateRun(Run run)
        {
            // Validate run batch.
            if (!ValidateRun(run))
            {
                return null;
            }

            // Validate run batch-specific information.
            if (run.PostHybInfo == null)
            {
                m_Error = string.Format("Run post-hyb protocol is invalid.");
                return null;
            }

            if (run.PostHybInfo.ProtocolScript == null)
            {
                m_Error = string.Format("Run protocol script is invalid.");
                return null;
            }

            if (run.UserInfo == null)
            {
                m_Error = string.Format("User information is invalid.");
                return null;
            }

            // Validate sample batch-specific information.
            if (run.SampleList != null && !ValidateSamples(run.SampleList, false, true, true, true))
            {
                return null;
            }

            Run runNew = null;

            try
            {
                // open the connection
                if (!m_theConnection.Open())
                {
                    m_Error = m_theConnection.Error;
                    return null;
                }

                // Create the sample batch name
                SqlCommand cmd = m_theConnection.Connection.CreateCommand();
                run.RunTypeID = m_SystemProcessInfo.GetRunTypeValue(RunType.PostHyb, cmd);
                runNew = m_SystemProcessInfo.CreateSystemRun(cmd, run);

                // Check if creation was successful.
                if (runNew == null)
                {
                    m_Error = m_SystemProcessInfo.Error;
                    RecordEvent($"Error={m_Error}");
                    return null;
                }
                return runNew;
            }
            finally
            {
                m_theConnection.Close();
            }
        }

        /// <summary>
        /// Creates the service run.
        /// </summary>
        /// <param name="run">the new run runs using the service protocol type.</param>
        /// <returns>the created run batch.</returns>
        public Run CreateServiceRun(Run run)
        {
            // Validate run batch.
            if (!ValidateRun(run))
            {
                return null;
            }

            // Validate run batch-specific information.
            if (run.PostHybInfo == null)
            {
                m_Error = string.Format("Run protocol is invalid.");
                return null;
            }

            if (run.PostHybInfo.ProtocolScript == null)
            {
                m_Error = string.Format("Run protocol script is invalid.");
                return null;
            }

            if (run.UserInfo == null)
            {
                m_Error = string.Format("User information is invalid.");
                return null;
            }

            Run runNew = null;

            try
            {
                // open the connection
                if (!m_theConnection.Open())
                {
                    m_Error = m_theConnection.Error;
                    return null;
                }

                // Create the sample batch name
                SqlCommand cmd = m_theConnection.Connection.CreateCommand();
                run.RunTypeID = m_SystemProcessInfo.GetRunTypeValue(RunType.Service, cmd);
                runNew = m_SystemProcessInfo.CreateSystemRun(cmd, run);

                // Check if creation was successful.
                if (runNew == null)
                {
                    m_Error = m_SystemProcessInfo.Error;
                    RecordEvent($"Error={m_Error}");
                    return null;
                }
                return runNew;
            }
            finally
            {
                m_theConnection.Close();
            }
        }

        /// <summary>
        /// Register a sample. This routine validates the sample then places the record in
        /// the database. It also updates the sample's status history. The previous QC
        /// values are copied and stored for this sample.
        /// </summary>
        /// <param name="sample">The sample information.</param>
        /// <returns>the sample stored in the database; null if error.</returns>
        public Sample RegisterSample(Sample sample)
        {
            if (!ValidateSample(sample, true, true, true, true))
            {
                return null;
            }

            Sample newSample = null;

            try
            {
                // open the connection
                if (!m_theConnection.Open())
                {
                    m_Error = m_theConnection.Error;
                    return null;
                }

                // Create the sample information
                SqlCommand cmd = m_theConnection.Connection.CreateCommand();
                newSample = m_SystemProcessInfo.RegisterSystemSample(cmd, sample);

                // Check if registration was successful.
                if (newSample == null)
                {
                    m_Error = m_SystemProcessInfo.Error;
                    RecordEvent($"RegisterSample: Error={m_Error}");
                    return null;
                }

                return newSample;
            }
            finally
            {
                m_theConnection.Close();
            }
        }


        /// <summary>
        /// Post-hyb process. To start a post-hyb process, call this function. The
        /// status of the run is updated as the process moves forward. Use GetRunStatus() to periodically
        /// check the status until the run status is ProcessingComplete or ProcessingError. The post-hyb
        /// step may be AbortAborted at any time by calling PostHybAbort().
        /// </summary>
        /// <param name="inst">The instrument.</param>
        /// <param name="run">the Run batch and all sample objects to process.</param>
        /// <returns>true if successful; false if not.</returns>
        public bool PostHybProcessing(Instrument inst, Run run)
        {
            if (inst == null)
            {
                m_Error = string.Format("Instrument is invalid.");
                return false;
            }

            if (!ValidateRun(run))
            {
                return false;
            }

            if (!ValidateConsumable(run.CardInfo, ConsumableClassType.Card))
            {
                return false;
            }

            if (!ValidateConsumable(run.CleaningInfo, ConsumableClassType.Cleaning))
            {
                return false;
            }

            if (!ValidateConsumable(run.ElutionInfo, ConsumableClassType.Elution))
            {
                return false;
            }

            if (!ValidateConsumable(run.ImmobilizationInfo, ConsumableClassType.Immobilization))
            {
                return false;
            }

            if (!ValidateSamples(run.SampleList, false, false, false, false))
            {
                return false;
            }

            try
            {
                // open the connection
                if (!m_theConnection.Open())
                {
                    m_Error = m_theConnection.Error;
                    return false;
                }
                // Reassign the run object with new values.
                SqlCommand cmd = m_theConnection.Connection.CreateCommand();
                bool status = m_SystemProcessInfo.SystemPostHybProcessing(cmd, inst, run);

                // Check if registration was successful.
                if (!status)
                {
                    m_Error = m_SystemProcessInfo.Error;
                    RecordEvent($"Error={m_Error}");
                }

                return status;
            }
            finally
            {
                m_theConnection.Close();
            }
        }

        /// <summary>
        /// Updates the status and runs post-hyb processing, if needed.
        /// </summary>
        /// <param name="run">the Run batch to update.</param>
        /// <param name="postHybStatus">the Run post-hyb state; if RunRegistered run post-hyb processing.</param>
        /// <returns>true if successful; false if not.</returns>
        public bool PostHybUpdate(Run run, StatusClassType postHybStatus)
        {
            string logMsg = "";

            logMsg = string.Format("PostHybUpdate, Enter Status={0}", postHybStatus);
            RecordEvent(logMsg);

            // Validate run batch.
            if (!ValidateRun(run))
            {
                logMsg = string.Format("ValidateRun, {0}", m_Error);
                RecordEvent(logMsg);
                return false;
            }

            //Validate run status must be RunRegistered, PostHybAbort, PostHybError, or PostHybComplete
            switch (postHybStatus)
            {
                case StatusClassType.RunRegistered:
                case StatusClassType.PostHybAbort:
                case StatusClassType.PostHybError:
                case StatusClassType.PostHybComplete:
                    break;
                default:
                    m_Error = string.Format(
                        "Invalid post-hyb update status. Run is either RunRegistered, PostHybAbort, PostHybError, or PostHybComplete.");
                    logMsg = string.Format("ValidatRunStatus, {0}", m_Error);
                    RecordEvent(logMsg);
                    return false;
            }

            bool status = true;

            try
            {
                // open the connection
                if (!m_theConnection.Open())
                {
                    m_Error = m_theConnection.Error;
                    return false;
                }

                // update the post-hyb status
                SqlCommand cmd = m_theConnection.Connection.CreateCommand();
                status = m_SystemProcessInfo.SystemPostHybUpdate(cmd, run, postHybStatus);

                // Check if update was successful.
                if (!status)
                {
                    m_Error = m_SystemProcessInfo.Error;
                    RecordEvent($"PostHybUpdate: Error={m_Error}");
                }

                return status;
            }
            finally
            {
                m_theConnection.Close();
            }
        }

        public bool ServiceRunUpdate(Run run, StatusClassType newStatus)
        {
            string logMsg = "";

            logMsg = string.Format("ServiceRunUpdate, Enter Status={0}", newStatus);
            RecordEvent(logMsg);

            // Validate run batch.
            if (!ValidateRun(run))
            {
                logMsg = string.Format("ValidateRun, {0}", m_Error);
                RecordEvent(logMsg);
                return false;
            }

            bool status = true;

            try
            {
                // open the connection
                if (!m_theConnection.Open())
                {
                    m_Error = m_theConnection.Error;
                    return false;
                }

                // update the service run status
                SqlCommand cmd = m_theConnection.Connection.CreateCommand();
                status = m_SystemProcessInfo.ServiceRunUpdate(cmd, run, newStatus);

                // Check if update was successful.
                if (!status)
                {
                    m_Error = m_SystemProcessInfo.Error;
                    RecordEvent($"ServiceRunUpdate: Error={m_Error}");
                }

                return status;
            }
            finally
            {
                m_theConnection.Close();
            }
        }

        public int GetCartridgeSampleScanCount(string barcode, string sample)
        {
            if (string.IsNullOrEmpty(barcode))
            {
                m_Error = string.Format("Cartridge barcode is invalid.");
                return -1;
            }

            if (string.IsNullOrEmpty(sample))
            {
                m_Error = string.Format("Sample name is invalid.");
                return -1;
            }

            try
            {
                // open the connection
                if (!m_theConnection.Open())
                {
                    m_Error = m_theConnection.Error;
                    return -1;
                }

                SqlCommand cmd = m_theConnection.Connection.CreateCommand();

                int scanCount = m_SystemProcessInfo.GetSystemSampleCartridgeScanCount(cmd, barcode, sample);

                // Check if query was successful.
                if (scanCount == -1)
                {
                    m_Error = m_SystemProcessInfo.Error;
                    RecordEvent($"GetCartridgeSampleScanCount: Error={m_Error}");
                }
                else
                {
                    string logMsg = $"GetCartridgeSampleScanCount: Barcode={barcode}, Sample={sample}, ScanCount={scanCount}";
                    RecordEvent(logMsg);
                }

                return scanCount;
            }
            finally
            {
                m_theConnection.Close();
            }
        }

        /// <summary>
        /// Scans the processing.
        /// </summary>
        /// <param name="imager">The imager instrument.</param>
        /// <param name="sample">The sample.</param>
        /// <returns>true if successful, false if not.</returns>
        public bool ScanProcessing(Instrument imager, Sample sample)
        {
            if (imager == null)
            {
                m_Error = string.Format("Imager is invalid.");
                return false;
            }

            if (!ValidateSample(sample, false, false, false, false))
            {
                return false;
            }

            try
            {
                // open the connection
                if (!m_theConnection.Open())
                {
                    m_Error = m_theConnection.Error;
                    return false;
                }
                SqlCommand cmd = m_theConnection.Connection.CreateCommand();

                // Reassign the sample object with new scan file information.
                bool status = m_SystemProcessInfo.SystemScanProcessing(cmd, imager, sample);

                // Check if registration was successful.
                if (!status)
                {
                    m_Error = m_SystemProcessInfo.Error;
                    RecordEvent($"ScanProcessing: Error={m_Error}");
                }

                return status;
            }
            finally
            {
                m_theConnection.Close();
            }
        }

        /// <summary>
        /// Analyzes the complete. Include the analysis metrics and the RCC file name and the
        /// temporary file path to the original RCC file. Store the file in the database then
        /// compress and move the file to a more permanent folder.
        /// </summary>
        /// <param name="sample">The sample.</param>
        /// <param name="mtxFile">The MTX file.</param>
        /// <param name="rccFile">The RCC file.</param>
        /// <returns>true if successful, false if not.</returns>
        public bool AnalyzeComplete(Sample sample, SampleFile mtxFile, SampleFile rccFile)
        {
            if (!ValidateSample(sample, false, false, false, false))
            {
                m_Error = "Invalid Sample";
                return false;
            }

            if (!ValidateSampleFile(mtxFile))
            {
                m_Error = "MTX File invalid";
                return false;
            }

            if (mtxFile.TypeInfo.Type != FileType.MTX)
            {
                m_Error = string.Format("Invalid file type. An {0} file must have type set to {1}.", FileType.MTX, FileType.MTX);
                RecordEvent($"Sample={sample.Name}, Status={sample.CurrentStatus}, Error={m_Error}");
                return false;
            }

            if (!ValidateSampleFile(rccFile))
            {
                m_Error = "RCC File invalid";
                return false;
            }

            if (rccFile.TypeInfo.Type != FileType.RCC)
            {
                m_Error = string.Format("Invalid file type. An {0} file must have type set to {1}.", FileType.RCC, FileType.RCC);
                RecordEvent($"Sample={sample.Name}, Status={sample.CurrentStatus}, Error={m_Error}");
                return false;
            }

            if (sample.CurrentStatus != StatusClassType.AnalysisComplete &&
                sample.CurrentStatus != StatusClassType.AnalysisError)
            {
                m_Error = string.Format(
                    "Invalid sample analysis status. Sample must AnalysisComplete or AnalysisError.");
                RecordEvent($"Sample={sample.Name}, Status={sample.CurrentStatus}, Error={m_Error}");
                return false;
            }

            try
            {
                // open the connection
                if (!m_theConnection.Open())
                {
                    m_Error = m_theConnection.Error;
                    return false;
                }

                bool status = false;

                SqlCommand cmd = m_theConnection.Connection.CreateCommand();

                // Reassign the sample object with new scan file information.
                status = m_SystemProcessInfo.SystemFileProcessComplete(cmd, sample, mtxFile, rccFile);

                // Check if registration was successful.
                if (!status)
                {
                    m_Error = m_SystemProcessInfo.Error;
                    RecordEvent($"Sample={sample.Name}, Status={sample.CurrentStatus}, Error={m_Error}");
                }

                return status;
            }
            catch (Exception e)
            {
                m_Error = "Exception " + e.ToString();
                return false;
            }
            finally
            {
                m_theConnection.Close();
            }
        }

        /// <summary>
        /// The sample FIFO, SVM, and path to the RCC file are updated and stored. Upon failure
        /// the sample is placed in an error state.
        /// </summary>
        /// <param name="run">run to update.</param>
        /// <param name="reportStatus">the new run report update status</param>
        /// <returns>true if successful, false if is not.</returns>
        public bool ReportUpdate(Run run, StatusClassType reportStatus)
        {
            string logMsg = "";

            logMsg = string.Format("Enter Status={0}", reportStatus);
            RecordEvent(logMsg);

            // Validate sample batch.
            if (!ValidateRun(run))
            {
                logMsg = string.Format("ValidateRun, {0}", m_Error);
                RecordEvent(logMsg);
                return false;
            }

            //Validate run status must be ReportComplete, ReportCompleteWithError, ReportError, or ReportProcessing
            switch (reportStatus)
            {
                case StatusClassType.ReportComplete:
                case StatusClassType.ReportCompleteWithError:
                case StatusClassType.ReportError:
                case StatusClassType.ReportProcessing:
                    break;
                default:
                    m_Error = string.Format("Invalid report update status.");
                    logMsg = string.Format("ValidateRunStatus, {0}", m_Error);
                    RecordEvent(logMsg);
                    return false;
            }

            bool status = true;

            try
            {
                // open the connection
                if (!m_theConnection.Open())
                {
                    m_Error = m_theConnection.Error;
                    return false;
                }

                SqlCommand cmd = m_theConnection.Connection.CreateCommand();

                // Update the run report status.
                status = m_SystemProcessInfo.SystemReportUpdate(cmd, run, reportStatus);

                // Check if update was successful.
                if (!status)
                {
                    m_Error = m_SystemProcessInfo.Error;
                    RecordEvent($"Error={m_Error}");
                }

                return status;
            }
            finally
            {
                m_theConnection.Close();
            }
        }

        /// <summary>
        /// Report complete. The sample report files and status is updated.
        /// </summary>
        /// <param name="sample">The sample.</param>
        /// <param name="pdfFile">The report PDF file.</param>
        /// <param name="xmlFile">The report XML file.</param>
        /// <returns>true if successful, false if not.</returns>
        public bool ReportComplete(Sample sample, SampleFile pdfFile, SampleFile xmlFile)
        {
            if (!ValidateSample(sample, false, false, false, false))
            {
                return false;
            }
            if (!ValidateSampleFile(pdfFile))
            {
                return false;
            }

            if (pdfFile.TypeInfo.Type != FileType.PDF)
            {
                m_Error = string.Format("Invalid file type. An {0} file must have type set to {1}.", FileType.PDF, FileType.PDF);
                RecordEvent($"Sample={sample.Name}, Status={sample.CurrentStatus}, Error={m_Error}");
                return false;
            }

            if (!ValidateSampleFile(xmlFile))
            {
                return false;
            }
            if (xmlFile.TypeInfo.Type != FileType.XML)
            {
                m_Error = string.Format("Invalid file type. An {0} file must have type set to {1}.", FileType.XML, FileType.XML);
                RecordEvent($"Sample={sample.Name}, Status={sample.CurrentStatus}, Error={m_Error}");
                return false;
            }

            if (sample.CurrentStatus != StatusClassType.ReportComplete &&
                sample.CurrentStatus != StatusClassType.ReportCompleteWithError &&
                sample.CurrentStatus != StatusClassType.ReportError)
            {
                m_Error =
                    string.Format(
                        "Invalid sample report status. Sample must ReportComplete, ReportCompleteWithError, or ReportError.");
                RecordEvent($"Sample={sample.Name}, Status={sample.CurrentStatus}, Error={m_Error}");
                return false;
            }

            try
            {
                // open the connection
                if (!m_theConnection.Open())
                {
                    m_Error = m_theConnection.Error;
                    return false;
                }

                bool status = false;

                SqlCommand cmd = m_theConnection.Connection.CreateCommand();

                // Store the report files with the sample.
                status = m_SystemProcessInfo.SystemFileProcessComplete(cmd, sample, pdfFile, xmlFile);

                // Check if update was successful.
                if (!status)
                {
                    m_Error = m_SystemProcessInfo.Error;
                    RecordEvent($"Sample={sample.Name}, Status={sample.CurrentStatus}, Error={m_Error}");
                }

                return status;
            }
            finally
            {
                m_theConnection.Close();
            }
        }

        /// <summary>
        /// Record the PDF or XLS report file.
        /// </summary>
        /// <param name="file">The PDF or XLS file.</param>
        /// <returns>true if successful; false if not.</returns>
        public bool RecordRunFile(RunFile file)
        {
            if (!ValidateRunFile(file))
            {
                return false;
            }

            try
            {
                // open the connection
                if (!m_theConnection.Open())
                {
                    m_Error = m_theConnection.Error;
                    return false;
                }

                bool status = false;

                SqlCommand cmd = m_theConnection.Connection.CreateCommand();

                // Store the run file.
                status = m_SystemProcessInfo.SystemRunFile(cmd, file);

                // Check if store was successful.
                if (!status)
                {
                    m_Error = m_SystemProcessInfo.Error;
                    RecordEvent($"file={file.Name}, runID={file.RunID}, Error={m_Error}");
                }

                return status;
            }
            finally
            {
                m_theConnection.Close();
            }
        }
        #endregion

        #region UserAccount

        /// <summary>
        /// Validates the user account object.
        /// </summary>
        /// <param name="user">The user account to validate.</param>
        /// <returns>True if valid, False if not.</returns>
        private bool ValidateUserAccount(UserAccount user)
        {
            if (user == null)
            {
                m_Error = string.Format("User account information is invalid.");
                return false;
            }

            if (string.IsNullOrEmpty(user.Name))
            {
                m_Error = string.Format("User name is invalid.");
                return false;
            }

            if (string.IsNullOrEmpty(user.Password))
            {
                m_Error = string.Format("User Password is invalid.");
                return false;
            }

            if (user.RoleInfo == null ||
                string.IsNullOrEmpty(user.RoleInfo.Name))
            {
                m_Error = string.Format("User account role information is invalid.");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Validate a username and password.
        /// </summary>
        /// <param name="username">The username for the account.</param>
        /// <param name="password">The password for the account.</param>
        /// <returns>The user account information, null if error or not found.</returns>
        public UserAccount Login(string username, string password)
        {
            string logMsg = "";

            logMsg = string.Format("user={0}", username);
            RecordEvent(logMsg);

            if (string.IsNullOrEmpty(username))
            {
                m_Error = string.Format("Username cannot be empty.");
                logMsg = string.Format("{0}", m_Error);
                RecordEvent(logMsg);
                return null;
            }

            if (string.IsNullOrEmpty(password))
            {
                m_Error = string.Format("Password cannot be empty.");
                logMsg = string.Format("{0}", m_Error);
                RecordEvent(logMsg);
                return null;
            }

            UserAccount user = null;
            try
            {
                // open the connection
                if (!m_theConnection.Open())
                {
                    m_Error = m_theConnection.Error;
                    logMsg = string.Format("{0}", m_Error);
                    RecordEvent(logMsg);
                    return null;
                }

                // Validate the account login information
                SqlCommand cmd = m_theConnection.Connection.CreateCommand();
                user = m_SystemAccountInfo.ValidateSystemAccount(cmd, username, password);
                if (user == null)
                {
                    m_Error = m_SystemAccountInfo.Error;
                    logMsg = string.Format("{0}", m_Error);
                    RecordEvent(logMsg);
                    return null;
                }

                logMsg = string.Format("userid={0} active={1}", user.ID, user.Active);
                RecordEvent(logMsg);

                if (user.Active == 0)
                {
                    m_Error = string.Format("User account {0} is not active.", user.Name);
                    logMsg = string.Format("{0}", m_Error);
                    RecordEvent(logMsg);
                    return null;
                }

                return user;
            }
            finally
            {
                m_theConnection.Close();
            }
        }

        /// <summary>
        /// Add a new system account.
        /// </summary>
        /// <param name="userNew">the new user account information.</param>
        /// <returns>the added or updated system user account; null if error occured.</returns>
        public UserAccount AddUserAccount(UserAccount userNew)
        {
            if (!ValidateUserAccount(userNew))
            {
                return null;
            }

            UserAccount updatedUser = null;

            try
            {
                // open the connection
                if (!m_theConnection.Open())
                {
                    m_Error = m_theConnection.Error;
                    return null;
                }

                // Add the user account.
                SqlCommand cmd = m_theConnection.Connection.CreateCommand();
                updatedUser = m_SystemAccountInfo.AddSystemAccount(cmd, userNew);

                // Check if add was successful.
                if (updatedUser == null)
                {
                    m_Error = m_SystemAccountInfo.Error;
                    return null;
                }

                return updatedUser;
            }
            finally
            {
                m_theConnection.Close();
            }
        }

        /// <summary>
        /// Delete a system user account.
        /// </summary>
        /// <param name="user">The system user account to delete.</param>
        /// <returns>true if successful; false if not.</returns>
        public bool DeleteUserAccount(UserAccount user)
        {
            if (user == null)
            {
                m_Error = string.Format("User account information is invalid.");
                return false;
            }

            if (string.IsNullOrEmpty(user.Name))
            {
                m_Error = string.Format("User name is invalid.");
                return false;
            }

            bool status = false;

            try
            {
                // open the connection
                if (!m_theConnection.Open())
                {
                    m_Error = m_theConnection.Error;
                    return false;
                }

                // Delete the user account.
                SqlCommand cmd = m_theConnection.Connection.CreateCommand();
                status = m_SystemAccountInfo.DeleteSystemAccount(cmd, user);

                // Check if delete was successful.
                if (!status)
                {
                    m_Error = m_SystemAccountInfo.Error;
                    return false;
                }

                return true;
            }
            finally
            {
                m_theConnection.Close();
            }
        }

        /// <summary>
        /// Update a system user account.
        /// </summary>
        /// <param name="user">The user to update.</param>
        /// <returns>the updated system user account; null if error.</returns>
        public UserAccount UpdateUserAccount(UserAccount user)
        {
            string logMsg = "";

            if (!ValidateUserAccount(user))
            {
                return null;
            }

            UserAccount userUpdated = null;

            try
            {
                // open the connection
                if (!m_theConnection.Open())
                {
                    m_Error = m_theConnection.Error;
                    return null;
                }

                // Update the account.
                SqlCommand cmd = m_theConnection.Connection.CreateCommand();
                userUpdated = m_SystemAccountInfo.UpdateSystemAccount(cmd, user);

                // Check if update was successful.
                if (userUpdated == null)
                {
                    m_Error = m_SystemAccountInfo.Error;
                    logMsg = string.Format("{0}", m_Error);
                    RecordEvent(logMsg);
                    return null;
                }
                return userUpdated;
            }
            finally
            {
                m_theConnection.Close();
            }
        }

        /// <summary>
        /// Activate or deactivate a system account.
        /// </summary>
        /// <param name="username">name of the account to update.</param>
        /// <param name="bActivate">if true, the account is activated; else it is deactivated.</param>
        /// <returns>the system user account; null if error or does not exist.</returns>
        public UserAccount ActivateUserAccount(string username, bool bActivate)
        {
            if (string.IsNullOrEmpty(username))
            {
                m_Error = string.Format("User name is invalid.");
                return null;
            }

            UserAccount userUpdated = null;

            try
            {
                // open the connection
                if (!m_theConnection.Open())
                {
                    m_Error = m_theConnection.Error;
                    return null;
                }

                // activate or deactivate the account
                SqlCommand cmd = m_theConnection.Connection.CreateCommand();
                userUpdated = m_SystemAccountInfo.ActivateSystemAccount(cmd, username, bActivate);

                // Check if activation was successful.
                if (userUpdated == null)
                {
                    m_Error = m_SystemAccountInfo.Error;
                    return null;
                }

                return userUpdated;
            }
            finally
            {
                m_theConnection.Close();
            }
        }

        /// <summary>
        /// Get a user account object by name.
        /// </summary>
        /// <param name="username">The user account name.</param>
        /// <returns>The user account object; null if not found or error.</returns>
        public UserAccount GetUserAccount(string username)
        {
            if (string.IsNullOrEmpty(username))
            {
                m_Error = string.Format("User name cannot be empty.");
                return null;
            }

            try
            {
                // open the connection
                if (!m_theConnection.Open())
                {
                    m_Error = m_theConnection.Error;
                    return null;
                }

                // Get the user
                SqlCommand cmd = m_theConnection.Connection.CreateCommand();
                UserAccount user = m_SystemAccountInfo.GetSystemAccountByName(cmd, username);

                // Check if query was successful.
                if (user == null)
                {
                    m_Error = m_SystemAccountInfo.Error;
                }

                return user;
            }
            finally
            {
                m_theConnection.Close();
            }
        }

        /// <summary>
        /// Get a user account object by id.
        /// </summary>
        /// <param name="id">The user id.</param>
        /// <returns>The user account object; null if not found or error.</returns>
        public UserAccount GetUserAccountByID(int id)
        {
            try
            {
                // open the connection
                if (!m_theConnection.Open())
                {
                    m_Error = m_theConnection.Error;
                    return null;
                }

                // Get the user
                SqlCommand cmd = m_theConnection.Connection.CreateCommand();
                UserAccount user = m_SystemAccountInfo.GetSystemAccountById(cmd, id);

                // Check if query was successful.
                if (user == null)
                {
                    m_Error = m_SystemAccountInfo.Error;
                }

                return user;
            }
            finally
            {
                m_theConnection.Close();
            }
        }

        /// <summary>
        /// Get a list of user accounts. 
        /// </summary>
        /// <returns>The concurrent list of system user accounts.</returns>
        public UserAccount[] GetUserAccounts()
        {
            try
            {
                // open the connection
                if (!m_theConnection.Open())
                {
                    m_Error = m_theConnection.Error;
                    return null;
                }

                // Open the query
                SqlCommand cmd = m_theConnection.Connection.CreateCommand();
                UserAccount[] userAccts = m_SystemAccountInfo.GetSystemAccounts(cmd);

                // Check if query was successful.
                if (userAccts == null)
                {
                    m_Error = m_SystemAccountInfo.Error;
                }

                return userAccts;
            }
            finally
            {
                m_theConnection.Close();
            }
        }

        /// <summary>
        /// Gets a role object by name.
        /// </summary>
        /// <param name="rolename">The role name.</param>
        /// <returns>The role object; null if not found or if error occurred.</returns>
        public Role GetRole(string rolename)
        {
            if (string.IsNullOrEmpty(rolename))
            {
                m_Error = string.Format("Role name cannot be empty.");
                return null;
            }

            try
            {
                // open the connection
                if (!m_theConnection.Open())
                {
                    m_Error = m_theConnection.Error;
                    return null;
                }

                // Get the role
                SqlCommand cmd = m_theConnection.Connection.CreateCommand();
                Role role = m_SystemAccountInfo.GetSystemRoleByName(cmd, rolename);

                // Check if query was successful.
                if (role == null)
                {
                    m_Error = m_SystemAccountInfo.Error;
                }

                return role;
            }
            finally
            {
                m_theConnection.Close();
            }
        }

        /// <summary>
        /// Gets a list of roles.
        /// </summary>
        /// <returns>The concurrent list of roles.</returns>
        public Role[] GetRoles()
        {
            try
            {
                // open the connection
                if (!m_theConnection.Open())
                {
                    m_Error = m_theConnection.Error;
                    return null;
                }

                // Open the query
                SqlCommand cmd = m_theConnection.Connection.CreateCommand();
                Role[] roleList = m_SystemAccountInfo.GetSystemRoles(cmd);

                // Check if query was successful.
                if (roleList == null)
                {
                    m_Error = m_SystemAccountInfo.Error;
                }

                return roleList;
            }
            finally
            {
                m_theConnection.Close();
            }
        }

        /// <summary>
        /// Gets a system alert object by name.
        /// </summary>
        /// <param name="alertname">The alert name.</param>
        /// <returns>the system alert; null if error.</returns>
        public Alert GetAlert(string alertname)
        {
            if (string.IsNullOrEmpty(alertname))
            {
                m_Error = string.Format("Alert name cannot be empty.");
                return null;
            }

            try
            {
                // open the connection
                if (!m_theConnection.Open())
                {
                    m_Error = m_theConnection.Error;
                    return null;
                }

                // Get the alert
                SqlCommand cmd = m_theConnection.Connection.CreateCommand();
                Alert alert = m_SystemAccountInfo.GetSystemAlertByName(cmd, alertname);

                // Check if query was successful.
                if (alert == null)
                {
                    m_Error = m_SystemAccountInfo.Error;
                }

                return alert;
            }
            finally
            {
                m_theConnection.Close();
            }
        }

        /// <summary>
        /// Gets the system alert.
        /// </summary>
        /// <returns>The concurrent list of system alerts; null if error.</returns>
        public Alert[] GetAlerts()
        {
            try
            {
                // open the connection
                if (!m_theConnection.Open())
                {
                    m_Error = m_theConnection.Error;
                    return null;
                }

                // Open the query
                SqlCommand cmd = m_theConnection.Connection.CreateCommand();
                Alert[] alertList = m_SystemAccountInfo.GetSystemAlerts(cmd);

                // Check if query was successful.
                if (alertList == null)
                {
                    m_Error = m_SystemAccountInfo.Error;
                }

                return alertList;
            }
            finally
            {
                m_theConnection.Close();
            }
        }

        /// <summary>
        /// Get a list of system alert types.
        /// </summary>
        /// <returns>the set of alert objects; null if error.</returns>
        public AlertType[] GetAlertTypes()
        {
            try
            {
                // open the connection
                if (!m_theConnection.Open())
                {
                    m_Error = m_theConnection.Error;
                    return null;
                }

                // Open the query
                SqlCommand cmd = m_theConnection.Connection.CreateCommand();
                AlertType[] alertList = m_SystemAccountInfo.GetSystemAlertTypes(cmd);

                // Check if query was successful.
                if (alertList == null)
                {
                    m_Error = m_SystemAccountInfo.Error;
                }

                return alertList;
            }
            finally
            {
                m_theConnection.Close();
            }
        }

        /// <summary>
        /// Gets a list of alerts for the specified user.
        /// </summary>
        /// <param name="usr">The user object.</param>
        /// <returns>The concurrent list of system alerts.</returns>
        public Alert[] GetUserAlerts(UserAccount usr)
        {
            try
            {
                if (usr == null)
                {
                    m_Error = string.Format("Invalid user account object.");
                    return null;
                }

                if (string.IsNullOrEmpty(usr.Name))
                {
                    m_Error = string.Format("Username cannot be empty.");
                    return null;
                }

                // open the connection
                if (!m_theConnection.Open())
                {
                    m_Error = m_theConnection.Error;
                    return null;
                }

                // Open the query
                SqlCommand cmd = m_theConnection.Connection.CreateCommand();
                Alert[] alertList = m_SystemAccountInfo.GetUserAlerts(cmd, usr);

                // Check if query was successful.
                if (alertList == null)
                {
                    m_Error = m_SystemAccountInfo.Error;
                }

                return alertList;
            }
            finally
            {
                m_theConnection.Close();
            }
        }

        /// <summary>
        /// Returns the privileges assigned to the role.
        /// </summary>
        /// <param name="role">the role object.</param>
        /// <returns>the concurrent list of system privileges; null if error.</returns>
        public Privilege[] GetRolePrivileges(Role role)
        {
            try
            {
                if (role == null)
                {
                    m_Error = string.Format("Invalid role object.");
                    return null;
                }

                if (string.IsNullOrEmpty(role.Name))
                {
                    m_Error = string.Format("Role name cannot be empty.");
                    return null;
                }

                // open the connection
                if (!m_theConnection.Open())
                {
                    m_Error = m_theConnection.Error;
                    return null;
                }

                // get the system privileges
                SqlCommand cmd = m_theConnection.Connection.CreateCommand();
                Privilege[] privList = m_SystemAccountInfo.GetRolePrivileges(cmd, role);

                // Check if query was successful.
                if (privList == null)
                {
                    m_Error = m_SystemAccountInfo.Error;
                }

                return privList;
            }
            finally
            {
                m_theConnection.Close();
            }
        }

        /// <summary>
        ///  Returns the privileges assigned to the user.
        /// </summary>
        /// <param name="usr">the user object.</param>
        /// <returns>the concurrent list of system privileges; null if error.</returns>
        public Privilege[] GetUserPrivileges(UserAccount usr)
        {
            try
            {
                if (usr == null)
                {
                    m_Error = string.Format("Invalid user account object.");
                    return null;
                }

                if (string.IsNullOrEmpty(usr.Name))
                {
                    m_Error = string.Format("Username cannot be empty.");
                    return null;
                }

                // open the connection
                if (!m_theConnection.Open())
                {
                    m_Error = m_theConnection.Error;
                    return null;
                }

                // Open the query
                SqlCommand cmd = m_theConnection.Connection.CreateCommand();
                Privilege[] privList = m_SystemAccountInfo.GetUserPrivileges(cmd, usr);

                // Check if query was successful.
                if (privList == null)
                {
                    m_Error = m_SystemAccountInfo.Error;
                }

                return privList;
            }
            finally
            {
                m_theConnection.Close();
            }
        }

        /// <summary>
        /// Returns the privileges assigned to the assay.
        /// </summary>
        /// <param name="asy">the assay object.</param>
        /// <returns>the concurrent list of system privileges; null if error.</returns>
        public Privilege[] GetAssayPrivileges(Assay asy)
        {
            try
            {
                if (asy == null)
                {
                    m_Error = string.Format("Invalid assay object.");
                    return null;
                }

                if (string.IsNullOrEmpty(asy.Name))
                {
                    m_Error = string.Format("Assay cannot be empty.");
                    return null;
                }

                // open the connection
                if (!m_theConnection.Open())
                {
                    m_Error = m_theConnection.Error;
                    return null;
                }

                // Open the query
                SqlCommand cmd = m_theConnection.Connection.CreateCommand();
                Privilege[] privList = m_SystemAccountInfo.GetAssayPrivileges(cmd, asy);

                // Check if query was successful.
                if (privList == null)
                {
                    m_Error = m_SystemAccountInfo.Error;
                }

                return privList;
            }
            finally
            {
                m_theConnection.Close();
            }
        }

        #endregion

        #region System Configuration

        /// <summary>
        /// Validates the system information object.
        /// </summary>
        /// <param name="info">The system information object to validate.</param>
        /// <returns>True if valid, False if not.</returns>
        private bool ValidateSystemInformation(SystemInformation info)
        {
            if (info == null)
            {
                m_Error = string.Format("System information is invalid.");
                return false;
            }

            if (string.IsNullOrEmpty(info.Name))
            {
                m_Error = string.Format("System name is invalid.");
                return false;
            }

            if (string.IsNullOrEmpty(info.SmtpHost))
            {
                m_Error = string.Format("System SMTP Host is invalid.");
                return false;
            }

            // If SSL is enabled, the SMTP user and password are required.
            if (info.EnableSSL)
            {
                if (string.IsNullOrEmpty(info.SmtpUser))
                {
                    m_Error = string.Format("System SMTP secure user is invalid.");
                    return false;
                }

                if (string.IsNullOrEmpty(info.SmtpPassword))
                {
                    m_Error = string.Format("System SMTP secure password is invalid.");
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Update the system information.
        /// </summary>
        /// <param name="info">The system information to update.</param>
        /// <returns>the updated system information object; null if error.</returns>
        public SystemInformation UpdateSystemInformation(SystemInformation info)
        {
            if (!ValidateSystemInformation(info))
            {
                return null;
            }

            SystemInformation infoUpdated = null;

            try
            {
                // open the connection
                if (!m_theConnection.Open())
                {
                    m_Error = m_theConnection.Error;
                    return null;
                }

                // Update the system information.
                SqlCommand cmd = m_theConnection.Connection.CreateCommand();
                infoUpdated = m_SystemAccountInfo.UpdateSystemInformation(cmd, info);

                // Check if update was successful.
                if (infoUpdated == null)
                {
                    m_Error = m_SystemAccountInfo.Error;
                    return null;
                }

                return infoUpdated;
            }
            finally
            {
                m_theConnection.Close();
            }
        }

        /// <summary>
        /// Get the system information.
        /// </summary>
        /// <returns>the system information object; null if error.</returns>
        public SystemInformation GetSystemInformation()
        {
            try
            {
                // open the connection
                if (!m_theConnection.Open())
                {
                    m_Error = m_theConnection.Error;
                    return null;
                }

                // Get the system information.
                SqlCommand cmd = m_theConnection.Connection.CreateCommand();
                SystemInformation infoOut = m_SystemAccountInfo.GetSystemInformation(cmd);

                // Check if query was successful.
                if (infoOut == null)
                {
                    m_Error = m_SystemAccountInfo.Error;
                }

                return infoOut;
            }
            finally
            {
                m_theConnection.Close();
            }
        }

        /// <summary>
        /// Set the system auto login account. This account will automatically be log in when the application
        /// starts.
        /// </summary>
        /// <param name="user">The user information object to log automatically log in.</param>
        /// <returns>true if successful; false if not.</returns>
        public bool SetAutoLogin(UserAccount user)
        {
            bool status = false;

            try
            {
                // open the connection
                if (!m_theConnection.Open())
                {
                    m_Error = m_theConnection.Error;
                    return false;
                }

                // Set the system auto login account.
                SqlCommand cmd = m_theConnection.Connection.CreateCommand();
                status = m_SystemAccountInfo.SetSystemAutoLogin(cmd, user);

                // Check if operation was successful.
                if (!status)
                {
                    m_Error = m_SystemAccountInfo.Error;
                    return false;
                }

                return true;
            }
            finally
            {
                m_theConnection.Close();
            }
        }

        #endregion

        #region Machine Information

        /// <summary>
        /// Get the machines datatime information
        /// </summary>
        /// <returns>The date and time information; null if error.</returns>
        public DateTimeInformation GetCurrentDateTimeInformation()
        {
            DateTimeInformation info = m_SystemAccountInfo.GetCurrentDateTimeInformation();
            if (info == null)
            {
                m_Error = m_SystemAccountInfo.Error;
            }
            return info;
        }

        /// <summary>
        /// Updates the Server's Time and Date using the passed in information
        /// </summary>
        /// <param name="newValue">The date information.</param>
        /// <returns>true if successful; false if error.</returns>
        public bool UpdateDateTimeInformation(DateTimeInformation newValue)
        {
            bool success = m_SystemAccountInfo.UpdateDateTimeInformation(newValue);
            if (!success)
            {
                m_Error = m_SystemAccountInfo.Error;
            }
            return success;
        }

        #endregion

        #region SSH Information

        /// <summary>
        /// Validates the ssh information object.
        /// </summary>
        /// <param name="info">The ssh information object to validate.</param>
        /// <returns>True if valid, False if not.</returns>
        private bool ValidateSSHInformation(SSHInformation info)
        {
            if (info == null)
            {
                m_Error = string.Format("SSH information is invalid.");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Get the ssh information. No longer supported.
        /// </summary>
        /// <returns>always null.</returns>
        public SSHInformation GetSSHInformation(string userName)
        {
            m_Error = string.Format("Get SSH Information is no longer supported.");
            return null;
        }

        /// <summary>
        /// Update the ssh information. No longer supported.
        /// </summary>
        /// <param name="sshInfo">The ssh information.</param>
        /// <returns>always false.</returns>
        public bool UpdateSSHInformation(SSHInformation sshInfo)
        {
            m_Error = string.Format("Update SSH is no longer supported.");
            return false;
        }

        #endregion

        #region IP Information

        /// <summary>
        /// Gets the ip information.
        /// </summary>
        /// <returns>the ip information; null if error.</returns>
        public IPInformation GetIPInformation()
        {
            IPInformation ipInfo = null;

            using (NanoNetworkInfo nntInfo = new NanoNetworkInfo())
            {
                // get the nano network info object for the DHCP or static IP enabled card
                if (!nntInfo.GetNetworkInfo())
                {
                    return new IPInformation() { IPAddress = nntInfo.Error };
                }

                NanoNetworkInterface nnTcpIpV4 = null;
                if ((nntInfo.NetInterfaceList != null) && (nntInfo.NetInterfaceList.Count > 0))
                {
                    nnTcpIpV4 = nntInfo.NetInterfaceList[0] as NanoNetworkInterface;
                }
                else if (nntInfo.NetInterfaceList != null)
                {
                    return new IPInformation() { IPAddress = "No Network Interfaces Found" };
                }

                if (nnTcpIpV4 == null)
                {
                    return new IPInformation() { IPAddress = "Null Info" };
                }

                ipInfo = new IPInformation()
                {
                    IPAddress = nnTcpIpV4.IPAddress,
                    Subnet = nnTcpIpV4.SubnetMask,
                    Gateway = (nnTcpIpV4.DefaultGateways != null && nnTcpIpV4.DefaultGateways.Count() > 0 ? nnTcpIpV4.DefaultGateways[0] : ""),
                    DNS1 = (nnTcpIpV4.DNSServers != null && nnTcpIpV4.DNSServers.Count() > 0 ? nnTcpIpV4.DNSServers[0] : ""),
                    DNS2 = (nnTcpIpV4.DNSServers != null && nnTcpIpV4.DNSServers.Count() > 1 ? nnTcpIpV4.DNSServers[1] : ""),
                    UseDynamicIP = nnTcpIpV4.DHCPEnabled
                };
            }

            return ipInfo;
        }

        /// <summary>
        /// Updates the ip information
        /// </summary>
        /// <param name="ipInfo">the ip information to enable.</param>
        /// <returns>true if successful; false if not.</returns>
        public bool UpdateIPInformation(IPInformation ipInfo)
        {
            string logMsg = "";

            if (!ValidateIPInformation(ipInfo))
            {
                logMsg = string.Format("Error={0}", m_Error);
                RecordEvent(logMsg);
                return false;
            }

            try
            {
                logMsg = string.Format("UseDynamicIP={0}, IPAddress={1}", ipInfo.UseDynamicIP, ipInfo.IPAddress);
                RecordEvent(logMsg);

                using (NanoNetworkInfo nntInfo = new NanoNetworkInfo())
                {
                    // get the nano network info object for the DHCP or static IP enabled card
                    if (!nntInfo.GetNetworkInfo())
                    {
                        return false;
                    }

                    NanoNetworkInterface nnTcpIpV4 = nntInfo.NetInterfaceList[0] as NanoNetworkInterface;
                    if (nnTcpIpV4 == null)
                    {
                        return false;
                    }

                    if (ipInfo.UseDynamicIP)
                    {
                        nntInfo.EnableDHCP(nnTcpIpV4.Description);
                    }
                    else
                    {
                        var dnsList = $"{ipInfo.DNS1},{ipInfo.DNS2}";
                        nntInfo.SetStaticIP(nnTcpIpV4.Description, ipInfo.IPAddress, ipInfo.Subnet, ipInfo.Gateway, dnsList);
                    }
                }
            }
            catch (Exception e)
            {
                m_Error = string.Format("Exception occurred attempting to update IP settings: Exception={0}", e.Message);
                logMsg = string.Format("{0}", m_Error);
                RecordEvent(logMsg);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Validates the ip information object.
        /// </summary>
        /// <param name="ipInfo">The ip information object to validate.</param>
        /// <returns>True if valid, False if not.</returns>
        private bool ValidateIPInformation(IPInformation ipInfo)
        {
            if (ipInfo == null)
            {
                m_Error = string.Format("IP information is invalid.");
                return false;
            }

            // If dynamic IP is not enabled then all fields must be valid/not null or empty.
            if (ipInfo.UseDynamicIP)
            {
                return true;
            }

            if (!IsValidIPAddressFormat(ipInfo.IPAddress))
            {
                m_Error = string.Format("IP Address is invalid ({0}).", ipInfo.IPAddress ?? "null");
                return false;
            }

            if (!IsValidIPAddressFormat(ipInfo.Subnet))
            {
                m_Error = string.Format("Subnet is invalid ({0}).", ipInfo.Subnet ?? "null");
                return false;
            }

            if (!IsValidIPAddressFormat(ipInfo.Gateway))
            {
                m_Error = string.Format("Gateway is invalid ({0}).", ipInfo.Gateway ?? "null");
                return false;
            }

            if (!IsValidIPAddressFormat(ipInfo.DNS1))
            {
                m_Error = string.Format("DNS1 is invalid ({0}).", ipInfo.DNS1 ?? "null");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Determines whether [is valid ip address format] [the specified ip address].
        /// </summary>
        /// <param name="ipAddressString">The ip address string.</param>
        /// <returns>
        ///   <c>true</c> if [is valid ip address format] [the specified ip address]; otherwise, <c>false</c>.
        /// </returns>
        private bool IsValidIPAddressFormat(string ipAddressString)
        {
            if (ipAddressString == null)
            {
                return false;
            }

            return IpAddressRegex.IsMatch(ipAddressString);
        }

        #endregion

        /// <summary>
        /// Validates the DocumentSaveMessage object
        /// </summary>
        /// <param name="msg">The DocumentSaveMessage to validate.</param>
        /// <returns>true if valid, false if not.</returns>
        private bool ValidateMessage(DocumentSaveMessage msg)
        {
            if (msg == null)
            {
                m_Error = "Invalid document save message.";
                return false;
            }

            if (msg.DataStream == null)
            {
                m_Error = "Invalid document stream.";
                return false;
            }

            if (string.IsNullOrEmpty(msg.Name))
            {
                m_Error = "Invalid document name.";
                return false;
            }

            return true;
        }

        /// <summary>
        /// Stores a document.
        /// </summary>
        /// <param name="msg">The document message containing the document to store.</param>
        /// <returns>a DocumentResponse object; null if error.</returns>
        public DocumentResponse SaveDocument(DocumentSaveMessage msg)
        {
            string queryRes = null;

            if (!ValidateMessage(msg))
            {
                RecordEvent($"Error={m_Error}");
                return new DocumentResponse() { Result = false, Error = m_Error };
            }

            try
            {
                using (DocumentData docData = new DocumentData(m_SysConfigInfo.DatabaseInfo))
                {

                    queryRes = docData.Save(msg);
                    if (queryRes == null)
                    {
                        m_Error = docData.Error;
                        RecordEvent($"Error={m_Error}");
                        return new DocumentResponse() { Result = false, Error = m_Error };
                    }

                    RecordEvent($"File={msg.Name}, Path={queryRes}");
                    return new DocumentResponse() { Result = true, Error = "" };
                }
            }
            catch (Exception e)
            {
                m_Error = e.Message;
                return new DocumentResponse() { Result = false, Error = m_Error };
            }
        }

        /// <summary>
        /// Open a document in a stream. The client will open the file path with this stream for reading.
        /// </summary>
        /// <param name="id">The document ID.</param>
        public Stream OpenDocument(int id)
        {
            Stream fs = null;
            using (DocumentData docData = new DocumentData(m_SysConfigInfo.DatabaseInfo))
            {
                fs = docData.Open(id);
                if (fs == null)
                {
                    m_Error = docData.Error;
                    RecordEvent($"Error={m_Error}");
                    return null;
                }

                return fs;
            }
        }

        /// <summary>
        /// Get a list of system file objects.
        /// </summary>
        /// <returns>the collection of file objects; null if error.</returns>
        public SampleFile[] ListDocuments(FileType fileType)
        {
            try
            {
                // open the connection
                if (!m_theConnection.Open())
                {
                    m_Error = m_theConnection.Error;
                    return null;
                }

                // Get the file objects
                SqlCommand cmd = m_theConnection.Connection.CreateCommand();
                SampleFile[] fileList = m_SystemProcessInfo.GetDocuments(cmd, fileType);

                // Check if query was successful.
                if (fileList == null)
                {
                    m_Error = m_SystemProcessInfo.Error;
                    RecordEvent($"Error={m_Error}");
                    return null;
                }

                return fileList;
            }
            finally
            {
                m_theConnection.Close();
            }
        }

        /// <summary>
        /// Get the run list of file objects for the given run.
        /// </summary>
        /// <param name="run">The run object.</param>
        /// <param name="fileType">Type of file to query.</param>
        /// <returns>the collection of run files; null if error.</returns>
        public RunFile[] ListRunDocuments(Run run, FileType fileType)
        {
            string logMsg = "";

            try
            {
                if (!ValidateRun(run))
                {
                    logMsg = string.Format("ValidateRun, {0}", m_Error);
                    RecordEvent(logMsg);
                    return null;
                }

                // open the connection
                if (!m_theConnection.Open())
                {
                    m_Error = m_theConnection.Error;
                    return null;
                }

                // Get the run files
                SqlCommand cmd = m_theConnection.Connection.CreateCommand();
                RunFile[] fileList = m_SystemProcessInfo.GetRunDocuments(cmd, run, fileType);

                // Check if query was successful.
                if (fileList == null)
                {
                    m_Error = m_SystemProcessInfo.Error;
                    RecordEvent($"Error={m_Error}");
                    return null;
                }

                return fileList;
            }
            finally
            {
                m_theConnection.Close();
            }
        }

        /// <summary>
        /// Get a system file.
        /// </summary>
        /// <param name="request">The file request.</param>
        /// <returns>the file download information; result false if error.</returns>
        public FileDownloadReturnMessage DownloadSystemFile(FileDownloadMessage request)
        {
            FileMetaData metaData = new FileMetaData("", "", SystemFileType.None);

            if (request == null)
            {
                m_Error = "Invalid file download request.";
                RecordEvent($"Error={m_Error}");
                return new FileDownloadReturnMessage() { Result = false, Error = m_Error, DownloadedFileMetadata = metaData };
            }

            if (request.FileMetaData == null)
            {
                m_Error = "Invalid file download meta data.";
                RecordEvent($"Error={m_Error}");
                return new FileDownloadReturnMessage() { Result = false, Error = m_Error, DownloadedFileMetadata = metaData };
            }

            SystemFileType fileType = request.FileMetaData.SystemFileType;
            string queryRes = string.Empty;

            if (fileType == SystemFileType.Config)
            {
                ConfigurationType configType = request.FileMetaData.ConfigType;
                metaData = new FileMetaData("", "", fileType, configType);

                ConfigFile cfg = Helpers.GetConfigFileByType(configType, ref m_Error);
                if (cfg == null)
                {
                    RecordEvent($"Error={m_Error}");
                    return new FileDownloadReturnMessage() { Result = false, Error = m_Error, DownloadedFileMetadata = metaData };
                }

                queryRes = cfg.File;
            }
            else if (fileType == SystemFileType.Log)
            {
                LogType logType = request.FileMetaData.LogType;
                metaData = new FileMetaData("", "", fileType, logType);

                ComponentFile logFileDetail = Helpers.GetComponentFileByLogType(logType, ref m_Error);
                if (logFileDetail == null)
                {
                    RecordEvent($"Error={m_Error}");
                    return new FileDownloadReturnMessage() { Result = false, Error = m_Error, DownloadedFileMetadata = metaData };
                }

                queryRes = logFileDetail.File;
            }
            else
            {
                metaData = new FileMetaData("", "", fileType, ConfigurationType.None);
                m_Error = "Invalid system file type meta data.";
                RecordEvent($"Error={m_Error}");
                return new FileDownloadReturnMessage() { Result = false, Error = m_Error, DownloadedFileMetadata = metaData };
            }

            Stream fs = null;
            using (DocumentData docData = new DocumentData())
            {
                fs = docData.Download(queryRes);

                if (fs == null)
                {
                    m_Error = docData.Error;
                    RecordEvent($"Error={m_Error}");
                    return new FileDownloadReturnMessage() { Result = false, Error = m_Error, DownloadedFileMetadata = metaData };
                }

                RecordEvent($"System File={queryRes}");

                metaData.LocalFileName = Path.GetFileName(queryRes);
                metaData.RemoteFileName = queryRes;
                return new FileDownloadReturnMessage() { Result = true, Error = "", DownloadedFileMetadata = metaData, FileByteStream = fs };
            }
        }

        /// <summary>
        /// Gets the script types.
        /// </summary>
        /// <returns>the script types.</returns>
        public ScriptTypeInfo[] GetScriptTypes()
        {
            try
            {
                // open the connection
                if (!m_theConnection.Open())
                {
                    m_Error = m_theConnection.Error;
                    return null;
                }

                ScriptTypeInfo[] scriptList = null;

                // Get the script types
                SqlCommand cmd = m_theConnection.Connection.CreateCommand();
                scriptList = m_SystemProcessInfo.GetSystemScriptTypes(cmd);

                // Check if query was successful.
                if (scriptList == null)
                {
                    m_Error = m_SystemProcessInfo.Error;
                }

                return scriptList;
            }
            finally
            {
                m_theConnection.Close();
            }
        }

        /// <summary>
        /// Gets the script group body by id.
        /// </summary>
        /// <param name="id">The script body id.</param>
        /// <returns>the script body.</returns>
        public ScriptGroup GetScriptGroupByID(int id)
        {
            try
            {
                // open the connection
                if (!m_theConnection.Open())
                {
                    m_Error = m_theConnection.Error;
                    return null;
                }

                ScriptGroup scriptData = null;

                // Get the script body
                SqlCommand cmd = m_theConnection.Connection.CreateCommand();
                scriptData = m_SystemProcessInfo.GetSystemScriptGroupByID(cmd, id);

                // Check if query was successful.
                if (scriptData == null)
                {
                    m_Error = m_SystemProcessInfo.Error;
                }

                return scriptData;
            }
            finally
            {
                m_theConnection.Close();
            }
        }

        /// <summary>
        /// Gets the script group by script type.
        /// </summary>
        /// <param name="st">The script type.</param>
        /// <returns>a list of script bodies; null if error.</returns>
        public ScriptGroup[] GetScriptGroupsByScriptType(ScriptType st)
        {
            try
            {
                // open the connection
                if (!m_theConnection.Open())
                {
                    m_Error = m_theConnection.Error;
                    return null;
                }

                ScriptGroup[] scriptList = null;

                // Get the script body
                SqlCommand cmd = m_theConnection.Connection.CreateCommand();
                scriptList = m_SystemProcessInfo.GetSystemScriptGroupByScriptType(cmd, st);

                // Check if query was successful.
                if (scriptList == null)
                {
                    m_Error = m_SystemProcessInfo.Error;
                }

                return scriptList;
            }
            finally
            {
                m_theConnection.Close();
            }
        }

        /// <summary>
        /// Gets the script groupss.
        /// </summary>
        /// <returns>the list of script groups; null if error.</returns>
        public ScriptGroup[] GetScriptGroups()
        {
            try
            {
                // open the connection
                if (!m_theConnection.Open())
                {
                    m_Error = m_theConnection.Error;
                    return null;
                }

                ScriptGroup[] scriptList = null;

                // Get the script body
                SqlCommand cmd = m_theConnection.Connection.CreateCommand();
                scriptList = m_SystemProcessInfo.GetSystemScriptGroups(cmd);

                // Check if query was successful.
                if (scriptList == null)
                {
                    m_Error = m_SystemProcessInfo.Error;
                }

                return scriptList;
            }
            finally
            {
                m_theConnection.Close();
            }
        }

        /// <summary>
        /// Gets the script groups by assay ID.
        /// </summary>
        /// <param name="assayID">The assay ID.</param>
        /// <returns>the list of scripts; null if error.</returns>
        public ScriptGroup[] GetScriptGroupsByAssayID(int assayID)
        {
            try
            {
                // open the connection
                if (!m_theConnection.Open())
                {
                    m_Error = m_theConnection.Error;
                    return null;
                }

                ScriptGroup[] scriptList = null;

                // Get the script body 
                SqlCommand cmd = m_theConnection.Connection.CreateCommand();
                scriptList = m_SystemProcessInfo.GetSystemScriptGroupsByAssayID(cmd, null, assayID);

                // Check if query was successful.
                if (scriptList == null)
                {
                    m_Error = m_SystemProcessInfo.Error;
                }

                return scriptList;
            }
            finally
            {
                m_theConnection.Close();
            }
        }

        /// <summary>
        /// Gets the script groups by name and assay identifier.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="assayID">The assay identifier.</param>
        /// <returns>a list of script packages; null if error.</returns>
        public ScriptGroup[] GetScriptGroupsByNameAndAssayID(string name, int assayID)
        {
            try
            {
                // open the connection
                if (!m_theConnection.Open())
                {
                    m_Error = m_theConnection.Error;
                    return null;
                }

                ScriptGroup[] scriptList = null;

                // Get the script body 
                SqlCommand cmd = m_theConnection.Connection.CreateCommand();
                scriptList = m_SystemProcessInfo.GetSystemScriptGroupsByAssayID(cmd, name, assayID);

                // Check if query was successful.
                if (scriptList == null)
                {
                    m_Error = m_SystemProcessInfo.Error;
                }

                return scriptList;
            }
            finally
            {
                m_theConnection.Close();
            }
        }

        /// <summary>
        /// Gets the script packages.
        /// </summary>
        /// <returns>the list of script packages; null if error.</returns>
        public ScriptPackage[] GetScriptPackages()
        {
            try
            {
                // open the connection
                if (!m_theConnection.Open())
                {
                    m_Error = m_theConnection.Error;
                    return null;
                }

                ScriptPackage[] scriptPackages = null;

                // Get the script bodys
                SqlCommand cmd = m_theConnection.Connection.CreateCommand();
                scriptPackages = m_SystemProcessInfo.GetSystemScriptPackages(cmd);

                return scriptPackages;
            }
            finally
            {
                m_theConnection.Close();
            }
        }

        /// <summary>
        /// Gets the script package by name.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <returns>a list of script packages; null if error.</returns>
        public ScriptPackage[] GetScriptPackagesByName(string name)
        {
            try
            {
                // open the connection
                if (!m_theConnection.Open())
                {
                    m_Error = m_theConnection.Error;
                    return null;
                }

                ScriptPackage[] scriptPackages = null;

                // Get the script body
                SqlCommand cmd = m_theConnection.Connection.CreateCommand();
                scriptPackages = m_SystemProcessInfo.GetSystemScriptPackagesByName(cmd, name);

                return scriptPackages;
            }
            finally
            {
                m_theConnection.Close();
            }
        }

        /// <summary>
        /// Gets the script files by group.
        /// </summary>
        /// <param name="sg">The script group.</param>
        /// <returns>the list of script files; null if error.</returns>
        public ScriptFile[] GetScriptFilesByGroup(ScriptGroup sg)
        {
            if (sg == null)
            {
                m_Error = "Invalid script group.";
                return null;
            }

            try
            {
                // open the connection
                if (!m_theConnection.Open())
                {
                    m_Error = m_theConnection.Error;
                    return null;
                }

                ScriptFile[] scriptList = null;

                // Get the script body
                SqlCommand cmd = m_theConnection.Connection.CreateCommand();
                scriptList = m_SystemProcessInfo.GetSystemScriptFilesByGroup(cmd, sg);

                // Check if query was successful.
                if (scriptList == null)
                {
                    m_Error = m_SystemProcessInfo.Error;
                }

                return scriptList;
            }
            finally
            {
                m_theConnection.Close();
            }

        }

        /// <summary>
        /// Gets the parameters from the protocol script used to create the ScriptGroup.
        /// </summary>
        /// <param name="sg">The script group for which you want the parameters.</param>
        /// <returns>a list of ScriptParameter objects; null if error.</returns>
        public ScriptParameter[] GetScriptGroupParameters(ScriptGroup sg)
        {
            if (sg == null)
            {
                m_Error = "Invalid script group.";
                return null;
            }

            ScriptFile[] scriptFileList = GetScriptFilesByGroup(sg);
            if (scriptFileList == null)
            {
                RecordEvent(m_Error);
                return null;
            }

            foreach(var file in scriptFileList)
            {
                if(string.Compare(file.Name, sg.Name, true) == 0)
                {
                    Stream scriptDocStream = OpenDocument(file.DocumentID);
                    if (scriptDocStream == null)
                    {
                        RecordEvent(m_Error);
                        return null;
                    }

                    try
                    {
                        var scriptDoc = Gen3ScriptPackage.Factories.ScriptFileFactory.CreateFromXamlStream(scriptDocStream);
                        var csParams = scriptDoc.GetParameters();

                        var result = new List<ScriptParameter>();
                        foreach(var p in csParams)
                        {
                            result.Add(new ScriptParameter(p.Name, p.DefaultValue.ToString()));
                        }

                        return result.ToArray();
                    }
                    catch (Exception exp)
                    {
                        m_Error = exp.ToString();
                        RecordEvent(m_Error);
                        return null;
                    }
                }
            }

            RecordEvent("No script group parameters.");
            return null;
        }

        /// <summary>
        /// Uploads a ScriptPackage.
        /// </summary>
        /// <param name="msg">The document message containing the ScriptPackage to upload - DataStream is the Content of the ScriptPackage archive file.</param>
        /// <returns>a DocumentResponse object; null if error.</returns>
        public DocumentResponse UploadScriptPackage(DocumentSaveMessage msg)
        {
            bool status = false;
            if (!ValidateMessage(msg))
            {
                RecordEvent($"Error={m_Error}");
                return new DocumentResponse() { Result = false, Error = m_Error };
            }

            // Use the MMB Folder, because the archived sample files have access permissions that cause errors when deleting them.
            var tempFolderPath = $"{ m_SysConfigInfo.FolderInfo.MMBFolder}\\{msg.Name}";
            if (!IsChildFolderOf(m_SysConfigInfo.FolderInfo.MMBFolder, tempFolderPath, msg.Name))
            {
                m_Error = "Invalid document name.";
                RecordEvent($"Error={m_Error}");
                return new DocumentResponse() { Result = false, Error = m_Error };
            }

            if (!Directory.Exists(tempFolderPath))
            {
                try
                {
                    Directory.CreateDirectory(tempFolderPath);
                }
                catch (Exception exp)
                {
                    m_Error = exp.ToString();
                    return new DocumentResponse() { Result = false, Error = m_Error };
                }
            }

            string pattern = @"*.*";

            try
            {
                string zipFilePath = $"{tempFolderPath}\\{msg.Name}.zip";
                using (var fileStream = new FileStream(zipFilePath, FileMode.Create))
                {
                    msg.DataStream.CopyTo(fileStream);
                    fileStream.Flush();
                    fileStream.Dispose();
                    fileStream.Close();
                }

                if (!m_theConnection.Open())
                {
                    m_Error = m_theConnection.Error;
                    return null;
                }

                RecordEvent("Add Script Pacakge.");

                SqlCommand cmd = m_theConnection.Connection.CreateCommand();
                status = AddSystemScriptPackage(cmd, msg.Name, zipFilePath);
                if (!status)
                {
                    RecordEvent($"Error={m_Error}");
                    return new DocumentResponse() { Result = false, Error = m_Error };
                }

                RecordEvent("Update Bottle Alert Volumes.");

                status = UpdateBottleAlertVolumes(cmd);
                if (!status)
                {
                    RecordEvent($"Error={m_Error}");
                    return new DocumentResponse() { Result = false, Error = m_Error };
                }

                return new DocumentResponse() { Result = true, Error = "" };
            }
            catch (Exception exp)
            {
                m_Error = exp.ToString();
                return new DocumentResponse() { Result = false, Error = m_Error };
            }
            finally
            {
                status = Logger.DeleteAllFiles(tempFolderPath, pattern, ref m_Error);
                if (!status)
                {
                    RecordEvent($"Error={m_Error}");
                }

                m_theConnection.Close();
            }
        }

        /// <summary>
        /// Determines whether the folder path names a folder directly inside the base folder.
        /// </summary>
        /// <param name="baseFolder">The base folder.</param>
        /// <param name="folderPath">The folder path built from the base folder and the name.</param>
        /// <param name="name">The folder name.</param>
        /// <returns>true if the folder lies directly inside the base folder; false if not.</returns>
        private static bool IsChildFolderOf(string baseFolder, string folderPath, string name)
        {
            try
            {
                if (name.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0)
                {
                    return false;
                }

                string fullPath = Path.GetFullPath(folderPath);
                string parent = Path.GetDirectoryName(fullPath);
                string fullBase = Path.GetFullPath(baseFolder + "\\");

                return parent != null &&
                       string.Equals(Path.GetFileName(fullPath), name, StringComparison.OrdinalIgnoreCase) &&
                       string.Equals(parent.TrimEnd('\\'), fullBase.TrimEnd('\\'), StringComparison.OrdinalIgnoreCase);
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Adds the system script package.
        /// </summary>
        /// <param name="cmd">the sql command.</param>
        /// <param name="packageName">the name of the package to add.</param>
        /// <param name="zipManifestFile">the local path to the zip manifest package.</param>
        /// <returns>true if successful; false if not.</returns>
        public bool AddSystemScriptPackage(SqlCommand cmd, string packageName, string zipManifestFile)
        {
            int id = -1;
            string filestream = null;
            byte[] txcontext = null;
            bool exceptionCaught = false;
            /// Get XAML FileTypeInfo
            FileTypeInfo xaml = m_SystemProcessInfo.GetFileTypeInfoByType(cmd, FileType.XAML);
            if (xaml == null)
            {
                return false;
            }

            ScriptTypeInfo scriptTypeInfo = null;

            /// Get Script types
            var stiList = m_SystemProcessInfo.GetSystemScriptTypes(cmd);
            if (stiList == null || stiList.Length == 0)
            {
                return false;
            }
            var st = new List<ScriptTypeInfo>(stiList);

            Privilege privilege = null;

            /// Get the privilege associated with the scriptgroup
            var privList = m_SystemAccountInfo.GetPrivileges(cmd);
            if ((privList == null) || (privList.Length == 0))
            {
                m_Error = m_SystemAccountInfo.Error;
                return false;
            }
            var privs = new List<Privilege>(privList);

            Assay[] assays = null;

            /// Get the Assays
            assays = m_SystemProcessInfo.GetSystemAssays(cmd, AssayFilterType.All);
            if (assays == null || assays.Length == 0)
            {
                m_Error = m_SystemProcessInfo.Error;
                return false;
            }

            Gen3ScriptPackage.Manifest manifestObj = null;
            try
            {
                manifestObj = Gen3ScriptPackage.Factories.ManifestFactory.Create(zipManifestFile);
            }
            catch (Exception exp)
            {
                m_Error = exp.ToString();
                return false;
            }

            var assayList = new List<Assay>(assays);
            var scriptAssayList = new List<Assay>();
            /// Verify that the assays exist
            foreach (var sg in manifestObj.ScriptPackage.ScriptGroups)
            {
                // If assays are listed then check that they are all installed
                if (sg.AssayTypes.Count > 0)
                {
                    foreach (var sgAssayType in sg.AssayTypes)
                    {
                        var assList = assayList.Where(s => s.Title == sgAssayType);
                        if (assList == null || assList.ToList().Count == 0)
                        {
                            m_Error =
                                $"The selected Script Package, {manifestObj.ScriptPackage.Name} v{manifestObj.ScriptPackage.Version}, contains a Protocol Script for an Assay ({sgAssayType}) that is not installed. Install the Assay and then re-upload the Script Package. \n\nThe upload has been cancelled.";
                            return false;
                        }

                        scriptAssayList.Add(assList.First());
                    }
                }
            }

            SqlTransaction transaction = null;

            try
            {
                transaction = cmd.Connection.BeginTransaction();
                cmd.Transaction = transaction;

                // Check if there is already an existing package.
                var spList = m_SystemProcessInfo.GetSystemScriptPackagesByName(cmd, manifestObj.ScriptPackage.Name);

                // Found an package with same name
                if (spList != null)
                {
                    var latestPackage = spList.OrderByDescending(package => package.Version, new Gen3ScriptPackage.VersionComparer()).First();

                    if (new Version(latestPackage.Version) >= new Version(manifestObj.ScriptPackage.Version))
                    {
                        m_Error =
                            $"The same or newer version of {manifestObj.ScriptPackage.Name} is already installed.";
                        return false;
                    }

                    // Found an item with same name
                    var packageScripts = m_SystemProcessInfo.GetScriptGroupsByPackageID(cmd, latestPackage.ID);

                    foreach (var script in packageScripts)
                    {
                        // Turn off the active flag in the existing script group so it's not displayed in the list.
                        script.Active = 0;
                        SQLEditor.BuildSqlCmdUpdateScriptGroup(cmd, script);
                        try
                        {
                            cmd.ExecuteNonQuery();
                        }
                        catch (Exception exp)
                        {
                            m_Error = $"Exception, Failed to update script group {script.Name} - {exp.ToString()}";
                            exceptionCaught = true;
                            return false;
                        }

                        var relatedScriptFiles = m_SystemProcessInfo.GetSystemScriptFilesByGroup(cmd, script);
                        foreach (var relatedScriptFile in relatedScriptFiles)
                        {
                            // Turn off the active flag in the existing script file so it's not displayed in the list.
                            relatedScriptFile.Active = 0;
                            SQLEditor.BuildSqlCmdUpdateScriptFile(cmd, relatedScriptFile);

                            try
                            {
                                cmd.ExecuteNonQuery();
                            }
                            catch (Exception exp)
                            {
                                m_Error = $"Exception, Failed to update script group {script.Name} - {exp.ToString()}";
                                exceptionCaught = true;
                                return false;
                            }
                        }
                    }
                }

                // update sql database
                ScriptPackage spData = Helpers.AllocateScriptPackage();
                spData.Name = manifestObj.ScriptPackage.Name;
                spData.Version = manifestObj.ScriptPackage.Version;
                SQLEditor.BuildSqlCmdInsertScriptPackage(cmd, spData, true);

                /// Add ScriptPackage to Database
                try
                {
                    spData.ID = (Int32)cmd.ExecuteScalar();
                    manifestObj.ScriptPackage.ScriptPackageId = spData.ID;
                }
                catch (Exception exp)
                {
                    m_Error = $"Exception, Failed to insert script package {packageName} - {exp.ToString()}";
                    exceptionCaught = true;
                    return false;
                }

                ScriptGroup sgData = null;

                foreach (var scriptGroup in manifestObj.ScriptPackage.ScriptGroups)
                {
                    var scriptGroupMatch = m_SystemProcessInfo.GetScriptGroupsByNameAndVersion(cmd, scriptGroup.Name, scriptGroup.Version);
                    if (scriptGroupMatch != null)
                    {
                        m_Error = $"The selected Script Package contains a Script with the same name and version as a Script that is already installed. This Package cannot be installed.   (Script: {scriptGroup.Name},  Version: {scriptGroup.Version})";
                        exceptionCaught = true;
                        return false;
                    }

                    sgData = Helpers.AllocateScriptGroup(true);

                    /// Get Privelege
                    privilege = privs.Single(s => s.Name == scriptGroup.Privilege);
                    sgData.PrivilegeInfo.ID = privilege.ID;
                    scriptTypeInfo = st.Single(s => s.Name == scriptGroup.ScriptType);
                    sgData.ScriptTypeID = scriptTypeInfo.ID;
                    sgData.ScriptPackageID = spData.ID;
                    sgData.Name = scriptGroup.Name;
                    sgData.DisplayName = scriptGroup.DisplayName; 
                    sgData.Version = scriptGroup.Version;
                    sgData.Active = scriptGroup.Active ? 1 : 0;
                    sgData.Description = scriptGroup.Description;
                    if (scriptGroup.BottleVolumes.Count > 0)
                    {
                        sgData.BottleMetaData[BottleClassType.Waste] = scriptGroup.BottleVolumes[BottleClassType.Waste.ToString()];
                        sgData.BottleMetaData[BottleClassType.Cleaning] = scriptGroup.BottleVolumes[BottleClassType.Cleaning.ToString()];
                        sgData.BottleMetaData[BottleClassType.Elution] = scriptGroup.BottleVolumes[BottleClassType.Elution.ToString()];
                        sgData.BottleMetaData[BottleClassType.Immobilization] = scriptGroup.BottleVolumes[BottleClassType.Immobilization.ToString()];
                    }

                    SQLEditor.BuildSqlCmdInsertScriptGroup(cmd, sgData, true);
                    try
                    {
                        sgData.ID = (Int32)cmd.ExecuteScalar();
                        scriptGroup.ScriptGroupId = sgData.ID;
                    }
                    catch (Exception exp)
                    {
                        m_Error = $"Exception, Failed to insert script group {packageName} - {exp.ToString()}";
                        exceptionCaught = true;
                        return false;
                    }

                    // Iterate over the script group assay types.
                    if (scriptGroup.AssayTypes.Count > 0)
                    {
                        foreach (var assay in scriptGroup.AssayTypes.Select(t => assayList.First(s => s.Title == t)))
                        {
                            SQLEditor.BuildSqlCmdInsertScriptGroupAssay(cmd, sgData.ID, assay.ID, false);
                            try
                            {
                                cmd.ExecuteNonQuery();
                            }
                            catch (Exception exp)
                            {
                                m_Error = $"Exception, Failed to insert script group assay {packageName} - {exp.ToString()}";
                                exceptionCaught = true;
                                return false;
                            }
                        }
                    }
                }

                // Iterate over the script files.
                string msgString = "";
                foreach (var scriptFile in manifestObj.ScriptPackage.ScriptFiles)
                {
                    msgString = $"{scriptFile.Name}-{manifestObj.ScriptPackage.Name}-{manifestObj.ScriptPackage.Version}";
                    SQLEditor.BuildSqlCmdInsertDocument(cmd, msgString, xaml.ID);

                    /// Insert the document record
                    filestream = null;
                    txcontext = null;

                    using (SqlDataReader dataReader = cmd.ExecuteReader())
                    {
                        dataReader.Read();
                        id = dataReader.GetInt32(0);
                        filestream = dataReader.GetString(1);
                        txcontext = dataReader.GetSqlBytes(2).Buffer;
                    }

                    using (var fs = new SqlFileStream(filestream, txcontext, FileAccess.Write))
                    {
                        scriptFile.GetXamlStream().CopyTo(fs);
                    }

                    var infoString = $"File={scriptFile.Name}, Time={scriptFile.Processtime.TotalSeconds}";
                    RecordEvent(infoString);

                    var sfData = Helpers.AllocateScriptFile();
                    sfData.Name = scriptFile.Name;
                    sfData.DocumentID = id;
                    sfData.ProcessTimeInSeconds = (int)scriptFile.Processtime.TotalSeconds;
                    SQLEditor.BuildSqlCmdInsertScriptFile(cmd, sfData, true);

                    /// Add ScriptFile
                    try
                    {
                        sfData.ID = (Int32)cmd.ExecuteScalar();
                        scriptFile.ScriptFileId = sfData.ID;
                    }
                    catch (Exception exp)
                    {
                        m_Error = $"Exception, Failed to insert script file {packageName} - {exp.ToString()}";
                        exceptionCaught = true;
                        return false;
                    }
                }

                foreach (var scriptFile in manifestObj.ScriptPackage.ScriptFiles)
                {
                    foreach (var scriptGroupId in scriptFile.ScriptGroupIds)
                    {
                        SQLEditor.BuildSqlCmdInsertScriptGroupFile(cmd, scriptGroupId, scriptFile.ScriptFileId, false);
                        try
                        {
                            cmd.ExecuteNonQuery();
                        }
                        catch (Exception exp)
                        {
                            m_Error = $"Exception, Failed to insert script file {packageName} - {exp.ToString()}";
                            exceptionCaught = true;
                            return false;
                        }
                    }
                }

                transaction.Commit();
                return true;
            }
            catch (Exception exp)
            {

                m_Error = $"Exception, Failed to insert script package {packageName} - {exp.ToString()}";
                RecordEvent(m_Error);
                exceptionCaught = true;
                return false;
            }
            finally
            {
                if (exceptionCaught && transaction != null)
                {
                    try
                    {
                        transaction.Rollback();
                    }
                    catch (SqlException rollbackException)
                    {
                        if (transaction.Connection != null)
                        {
                            m_Error = $"Failed to roll back the upload script package transaction - {rollbackException.ToString()}";
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Updates the bottle alert volumes.
        /// </summary>
        /// <param name="cmd">the sql command.</param>
        /// <returns>true if successful; false if not.</returns>
        public bool UpdateBottleAlertVolumes(SqlCommand cmd)
        {
            string logMsg = string.Empty;
            bool exceptCatch = false;
            BottleMonitor[] bottles = null;
            Instrument inst = null;
            SqlTransaction transaction = null;

            try
            {
                /// Get Bottles (All bottles available)
                inst = m_SystemProcessInfo.GetSystemInstrumentByName(cmd, Environment.MachineName);
                if (inst == null)
                {
                    m_Error = m_SystemProcessInfo.Error;
                    return false;
                }

                bottles = m_SystemProcessInfo.GetSystemBottleMonitorsByInstrument(cmd, inst);
                if (bottles == null)
                {
                    m_Error = m_SystemProcessInfo.Error;
                    return false;
                }

                /// Get MaxBottleVolumes
                var sgData = GetAlertVolumesForRun(cmd);
                if (sgData == null)
                {
                    return false;
                }

                transaction = cmd.Connection.BeginTransaction();
                cmd.Transaction = transaction;

                /// Assign Bottle Volumes
                foreach (BottleMonitor bm in bottles)
                {
                    bm.VolumeAlert = sgData.BottleMetaData[bm.BottleTypeInfo.Type];
                    SQLEditor.BuildSqlCmdUpdateBottleMonitor(cmd, bm);
                    try
                    {
                        cmd.ExecuteNonQuery();
                    }
                    catch (Exception exp)
                    {
                        m_Error = $"Failed to update bottle monitor {bm.BottleTypeInfo.Name} - {exp.ToString()}";
                        exceptCatch = true;
                        return false;
                    }
                }

                transaction.Commit();
                return true;
            }
            catch (Exception exp)
            {
                m_Error = $"Exception, Failed to update bottle monitor default bottle alert volumes - {exp.ToString()}";
                RecordEvent(m_Error);
                exceptCatch = true;
                return false;
            }
            finally
            {
                if (exceptCatch && transaction != null)
                {
                    try
                    {
                        transaction.Rollback();
                    }
                    catch (SqlException rollbackException)
                    {
                        if (transaction.Connection != null)
                        {
                            m_Error = $"Failed to roll back update bottle monitor default bottle alert volumes transaction - {rollbackException.ToString()}";
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Gets the maximum volumes for run.
        /// </summary>
        /// <returns>the max volumes for the run; null if error.</returns>
        public ScriptGroup GetMaxVolumesForRun()
        {
            try
            {
                if (!m_theConnection.Open())
                {
                    m_Error = m_theConnection.Error;
                    return null;
                }
                ScriptGroup sgData = null;

                SqlCommand cmd = m_theConnection.Connection.CreateCommand();
                sgData = GetBottleMaxVolumesForRun(cmd);

                if (sgData == null)
                {
                    RecordEvent(m_Error);
                }

                return sgData;
            }
            finally
            {
                m_theConnection.Close();
            }
        }

        /// <summary>
        /// Gets the alert volumes for run.
        /// </summary>
        /// <returns>the alert volumes for the run; null if error.</returns>
        public ScriptGroup GetAlertVolumesForRun()
        {
            try
            {
                if (!m_theConnection.Open())
                {
                    m_Error = m_theConnection.Error;
                    return null;
                }
                ScriptGroup sgData = null;
                SqlCommand cmd = m_theConnection.Connection.CreateCommand();
                sgData = GetAlertVolumesForRun(cmd);

                if (sgData == null)
                {
                    RecordEvent(m_Error);
                }

                return sgData;
            }
            finally
            {
                m_theConnection.Close();
            }
        }

        /// <summary>
        /// Gets the bottle maximum volumes for run.
        /// </summary>
        /// <param name="cmd">the sql command.</param>
        /// <returns>the max volumes for the run; null if error.</returns>
        public ScriptGroup GetBottleMaxVolumesForRun(SqlCommand cmd)
        {
            BottleClassType bt = BottleClassType.None;
            string logMsg = string.Empty;

            try
            {
                ScriptGroup preRunData = Helpers.AllocateScriptGroup(false);
                ScriptGroup postRunData = Helpers.AllocateScriptGroup(false);
                    
                var preRunList = m_SystemProcessInfo.GetSystemScriptGroupByScriptType(cmd, ScriptType.PostHyb);
                if (preRunList == null)
                {
                    m_Error = $"{m_SystemProcessInfo.Error}: Assigning ZERO volume for {ScriptType.PostHyb}.";
                    RecordEvent(m_Error);
                }

                var postRunList = m_SystemProcessInfo.GetSystemScriptGroupByScriptType(cmd, ScriptType.PostRun);
                if (postRunList == null)
                {
                    m_Error = $"{m_SystemProcessInfo.Error}: Assigning ZERO volume for {ScriptType.PostRun}.";
                    RecordEvent(m_Error);
                }

                if (preRunList != null)
                {
                    /// Get Prerun Volumes
                    foreach (ScriptGroup sg in preRunList)
                    {
                        bt = BottleClassType.Waste;
                        if (sg.BottleMetaData[bt] > preRunData.BottleMetaData[bt])
                        {
                            preRunData.BottleMetaData[bt] = sg.BottleMetaData[bt];
                        }

                        bt = BottleClassType.Cleaning;
                        if (sg.BottleMetaData[bt] > preRunData.BottleMetaData[bt])
                        {
                            preRunData.BottleMetaData[bt] = sg.BottleMetaData[bt];
                        }

                        bt = BottleClassType.Elution;
                        if (sg.BottleMetaData[bt] > preRunData.BottleMetaData[bt])
                        {
                            preRunData.BottleMetaData[bt] = sg.BottleMetaData[bt];
                        }

                        bt = BottleClassType.Immobilization;
                        if (sg.BottleMetaData[bt] > preRunData.BottleMetaData[bt])
                        {
                            preRunData.BottleMetaData[bt] = sg.BottleMetaData[bt];
                        }
                    }
                }

                logMsg = $"MaxVol PostHyb: Waste={preRunData.BottleMetaData[BottleClassType.Waste]}, Cleaning={preRunData.BottleMetaData[BottleClassType.Cleaning]}, Elution={preRunData.BottleMetaData[BottleClassType.Elution]}, Immobilization={preRunData.BottleMetaData[BottleClassType.Immobilization]}";
                RecordEvent(logMsg);

                if (postRunList != null)
                {
                    /// Get PostRun Volumes 
                    foreach (ScriptGroup sg in postRunList)
                    {
                        bt = BottleClassType.Waste;
                        if (sg.BottleMetaData[bt] > postRunData.BottleMetaData[bt])
                        {
                            postRunData.BottleMetaData[bt] = sg.BottleMetaData[bt];
                        }

                        bt = BottleClassType.Cleaning;
                        if (sg.BottleMetaData[bt] > postRunData.BottleMetaData[bt])
                        {
                            postRunData.BottleMetaData[bt] = sg.BottleMetaData[bt];
                        }

                        bt = BottleClassType.Elution;
                        if (sg.BottleMetaData[bt] > postRunData.BottleMetaData[bt])
                        {
                            postRunData.BottleMetaData[bt] = sg.BottleMetaData[bt];
                        }

                        bt = BottleClassType.Immobilization;
                        if (sg.BottleMetaData[bt] > postRunData.BottleMetaData[bt])
                        {
                            postRunData.BottleMetaData[bt] = sg.BottleMetaData[bt];
                        }
                    }
                }

                logMsg = $"MaxVol PostRun: Waste={postRunData.BottleMetaData[BottleClassType.Waste]}, Cleaning={postRunData.BottleMetaData[BottleClassType.Cleaning]}, Elution={postRunData.BottleMetaData[BottleClassType.Elution]}, Immobilization={postRunData.BottleMetaData[BottleClassType.Immobilization]}";
                RecordEvent(logMsg);

                /// Calculate total run volumes
                ScriptGroup sgData = Helpers.AllocateScriptGroup(false);
                bt = BottleClassType.Waste;
                sgData.BottleMetaData[bt] = preRunData.BottleMetaData[bt] + postRunData.BottleMetaData[bt];
                bt = BottleClassType.Cleaning;
                sgData.BottleMetaData[bt] = preRunData.BottleMetaData[bt] + postRunData.BottleMetaData[bt];
                bt = BottleClassType.Elution;
                sgData.BottleMetaData[bt] = preRunData.BottleMetaData[bt] + postRunData.BottleMetaData[bt];
                bt = BottleClassType.Immobilization;
                sgData.BottleMetaData[bt] = preRunData.BottleMetaData[bt] + postRunData.BottleMetaData[bt];

                logMsg = $"MaxVol Total: Waste={sgData.BottleMetaData[BottleClassType.Waste]}, Cleaning={sgData.BottleMetaData[BottleClassType.Cleaning]}, Elution={sgData.BottleMetaData[BottleClassType.Elution]}, Immobilization={sgData.BottleMetaData[BottleClassType.Immobilization]}";
                RecordEvent(logMsg);

                return sgData;
            }
            catch (Exception exp)
            {
                m_Error = $"Exception, Failed to get max bottle volumes for a run - {exp.ToString()}";
            }

            return null;
        }

        /// <summary>
        /// Gets the alert volumes for run.
        /// </summary>
        /// <param name="cmd">The command.</param>
        /// <returns>the alert volumes for the run; null if error.</returns>
        public ScriptGroup GetAlertVolumesForRun(SqlCommand cmd)
        {
            BottleClassType bt = BottleClassType.None;
            int factor = 1;
            string logMsg = string.Empty;

            try
            {
                ScriptGroup sgData = null;
                sgData = GetBottleMaxVolumesForRun(cmd);
                if (sgData == null)
                {
                    RecordEvent(m_Error);
                    return null;
                }

                bt = BottleClassType.Waste;
                factor = m_SysConfigInfo.InstrumentGuiInfo.BottleLevelInfo.WasteInfo.VolumeAlertFactor;
                sgData.BottleMetaData[bt] = factor * sgData.BottleMetaData[bt];

                bt = BottleClassType.Cleaning;
                factor = m_SysConfigInfo.InstrumentGuiInfo.BottleLevelInfo.CleaningInfo.VolumeAlertFactor;
                sgData.BottleMetaData[bt] = factor * sgData.BottleMetaData[bt];

                bt = BottleClassType.Elution;
                factor = m_SysConfigInfo.InstrumentGuiInfo.BottleLevelInfo.ElutionInfo.VolumeAlertFactor;
                sgData.BottleMetaData[bt] = factor * sgData.BottleMetaData[bt];

                bt = BottleClassType.Immobilization;
                factor = m_SysConfigInfo.InstrumentGuiInfo.BottleLevelInfo.ImmobilizationInfo.VolumeAlertFactor;
                sgData.BottleMetaData[bt] = factor * sgData.BottleMetaData[bt];

                logMsg = $"MaxVol Total: Waste={sgData.BottleMetaData[BottleClassType.Waste]}({m_SysConfigInfo.InstrumentGuiInfo.BottleLevelInfo.WasteInfo.VolumeAlertFactor}), Cleaning={sgData.BottleMetaData[BottleClassType.Cleaning]}({m_SysConfigInfo.InstrumentGuiInfo.BottleLevelInfo.CleaningInfo.VolumeAlertFactor}), Elution={sgData.BottleMetaData[BottleClassType.Elution]}({m_SysConfigInfo.InstrumentGuiInfo.BottleLevelInfo.ElutionInfo.VolumeAlertFactor}), Immobilization={sgData.BottleMetaData[BottleClassType.Immobilization]}({m_SysConfigInfo.InstrumentGuiInfo.BottleLevelInfo.ImmobilizationInfo.VolumeAlertFactor})";
                RecordEvent(logMsg);

                return sgData;
            }
            catch (Exception exp)
            {
                m_Error = $"Exception, Failed to get alert bottle volumes for a run - {exp.ToString()}";
            }

            return null;
        }
    }
}
