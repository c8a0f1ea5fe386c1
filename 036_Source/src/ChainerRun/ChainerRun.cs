/*
 * Runs a chain of MSI packages, optionally inside an MSI transaction whose handle is passed as the
 * first command-line argument. Main reads the system and chainer configurations, opens a CSV
 * logger and joins the transaction if a handle was given. It then walks the MSI list: each file
 * has its action decided and is logged, and all but Ignore and Configuration types go to Execute,
 * which installs, upgrades or uninstalls and may then call Configure. The helpers share the static
 * m_Error and m_Logger, and the first failure becomes an exception that Main logs, writes to the
 * event log and rethrows.
 */
using System;
using Microsoft.Deployment.WindowsInstaller;
using TalviTo.Gen3.Core;
using TalviTo.Deployment;

namespace ChainerRun
{
    class Program 
    {
        #region Private Variables

        /// <summary>
        /// Holds the text of the latest failure. ReadSettings fills it by ref, and the logger,
        /// Execute and Configure assign it, so Main can raise an exception or write an event log
        /// entry with it.
        /// </summary>
        static string               m_Error     = null;
        /// <summary>
        /// Stays null until InitializeLogger runs, and UninitializeLogger sets it back to null.
        /// While it is null, LogMessage drops messages without error. Configure also hands it to
        /// SilverShield so that component writes to the same log.
        /// </summary>
        static Logger               m_Logger    = null;

        #endregion

        ///////////////////////////////////////////////////////////////
        #region Public Methods

        static void Main(string[] args)
        {
            string              message     = null;
            ActionResult        result      = ActionResult.Success;
            // Stays null when no handle argument is given, and in that case the commit step is
            // skipped.
            Transaction         trans       = null;

            try
            {
                //
                //	Retrieve the system configuration
                //
                SystemConfiguration sysCon = SystemConfiguration.ReadSettings(ref m_Error);
                // A missing system configuration is only reported to the event log and the run
                // continues. The default log folder is used, and a SilverShield package that needs
                // configuring will later fail in Configure.
                if (sysCon == null)
                {
                    Logger.WriteToEventLog(m_Error, System.Diagnostics.EventLogEntryType.Error);
                }

                //
                //	Retrieve the Talvito MSI Configuration
                //
                ChainerMsiConfiguration  chainerMsiConfig    = ChainerMsiConfiguration.ReadSettings(ref m_Error);
                // When this is null, the loop is skipped and only "No chained MSIs." is logged.
                if (chainerMsiConfig == null)
                {
                    Logger.WriteToEventLog(m_Error, System.Diagnostics.EventLogEntryType.Error);
                }
                
                //
				//	Initialize Logger
				//
                string      logFolder   = @"C:\TalviTo\Gen3\LogData";
                if (sysCon != null)
                {
                    logFolder       = sysCon.FolderInfo.LogFolder;
                }
				string      assemblyName = System.Reflection.Assembly.GetExecutingAssembly().GetName().Name;
				// For example, an executing assembly named ChainerRun produces ChainerRun.csv
				// inside the log folder.
				string      logFileName = String.Format("{0}.csv", assemblyName);
				// A failed Open is reported to the event log but does not stop the run. m_Logger
				// keeps the object that failed to open, and LogMessage swallows any exception that
				// object throws.
				bool        bOK         = InitializeLogger(logFolder, logFileName);
				if (bOK == false)
				{
					Logger.WriteToEventLog(m_Error, System.Diagnostics.EventLogEntryType.Error);
				}

                //
                //	Log and notify that app has started
                //
                StartLogging();
                
                //	MSI Session has a value
                if (args != null && args.Length > 0)
                {
                    // args[0] is parsed as a base-10 integer, so "1234" becomes handle 1234. A
                    // non-numeric argument throws a FormatException, which lands in the catch
                    // below. The transaction is created from the handle with ownership, then
                    // joined with the existing embedded UI.
                    IntPtr      handle  = new IntPtr(Convert.ToInt32(args[0], 10));
                    trans       = Transaction.FromHandle(handle, true);
                    trans.Join(TransactionAttributes.JoinExistingEmbeddedUI);
                }

                //	AppConfiguration has a value
                if (chainerMsiConfig != null)
                { 
                    //
                    //	Loop through all MSI Files
                    //
                    foreach (MsiFile msiFile in chainerMsiConfig.MsiFileList)
                    {
                        //	Determine Execution Action
                        MsiPropertyTable.DetermineExecutionAction(msiFile);

                        //	Log message
                        message = String.Format("{0}", msiFile.ToString());
                        // The log line for each package comes from the MsiFile's own ToString,
                        // after DetermineExecutionAction has possibly changed its InstallType.
                        LogMessage(MessageType.info, message);

                        //
                        //	Execute the desired task on the MSI file.
                        //
                        if (msiFile.InstallType != MSIType.Ignore && msiFile.InstallType != MSIType.Configuration)
                        {
                            // The first failing package stops the chain. The exception skips every
                            // later package and the commit, and its message is the m_Error that
                            // Execute or Configure set.
                            result      = Execute(msiFile, sysCon);
                            if (result != ActionResult.Success)
                            {
                                //	Stop processing command
                                throw new Exception(m_Error);
                            }
                        }
                    } //	All MSIs

                }   //  AppConfiguration
                else
                {
                    //	Log message
                    message = String.Format("No chained MSIs.");
                    LogMessage(MessageType.info, message);
                }

                //	If a WiX opened the application, then commit the changes.
                if (args != null && args.Length > 0 && trans != null)
                {
                    //	Log message
                    message		= String.Format("COMMIT Transaction.");
                    // This point is reached only when every processed package succeeded, so the
                    // commit covers the whole chain.
                    LogMessage(MessageType.info, message);

                    //	Commit transaction and close session
                    trans.Commit();
                    trans.Close();
                }

                //
                //	Log message
                //
                EndLogging();
            }
            catch (Exception ex)
            {
                // ex.ToString captures the type, message and stack trace, and that text becomes
                // both the log entry and the event log entry.
                m_Error		= ex.ToString();

                //	Log message
                LogMessage(MessageType.Exception, m_Error);

                //
                //	Log message
                //
                EndLogging();

                // The event log entry is written after EndLogging has closed the CSV logger, so
                // the failure is still recorded when file logging is unavailable.
                Logger.WriteToEventLog(m_Error, System.Diagnostics.EventLogEntryType.Error);

                //  We have to throw the exception to WiX
                throw ex;
            }
 
        }   //  Main()

        #endregion

        ///////////////////////////////////////////////////////////////
        #region Private Methods

        private static ActionResult Execute(MsiFile msiFile, SystemConfiguration sysCon)
        {
            // Execute dispatches on InstallType. Install runs the install and then Configure.
            // Upgrade runs only when SupportUpgrade is set, and then Configure. Any other type
            // takes the uninstall path. On failure it returns Failure with m_Error already set.
            string              message     = String.Empty;
            ActionResult        result      = ActionResult.Success;

            //	Install Type
            if (msiFile.InstallType == MSIType.Install)
            {
                //	Log message
                message     = String.Format("Installing {0}", msiFile.DisplayName);
                LogMessage(MessageType.info, message);

                //	Install MSI
                result      = ChainerMsiConfiguration.Install(msiFile);
                if (result != ActionResult.Success)
                {
                    m_Error = ChainerMsiConfiguration.Error;
                    LogMessage(MessageType.error, m_Error);
                    return ActionResult.Failure;
                }

                //	Log message
                message     = String.Format("{0} Installed", msiFile.DisplayName);
                LogMessage(MessageType.info, message);

                //	MSI might need configuration
                return Configure(msiFile, sysCon);		//	possibly throws exception
            }

            //	Upgrade Type
            if (msiFile.InstallType == MSIType.Upgrade)
            {
                // A package that does not support upgrade counts as success, so Main simply moves
                // on to the next one.
                if (!msiFile.SupportUpgrade)
                    return ActionResult.Success;

                //	Upgrade MSI
                result      = ChainerMsiConfiguration.Upgrade(msiFile);
                if (result != ActionResult.Success)
                {
                    m_Error = ChainerMsiConfiguration.Error;
                    LogMessage(MessageType.error, m_Error);
                    return ActionResult.Failure;
                }

                //	MSI might need configuration
                return Configure(msiFile, sysCon);		//	possibly throws exception

            }
            else	//	Uninstall Type
            {
                // Main filters out Ignore and Configuration, so any type other than Install or
                // Upgrade ends up here. It is uninstalled only when SupportUninstall is set.
                if(!msiFile.SupportUninstall)
					return ActionResult.Success;

                //	Uninstall MSI
                result = ChainerMsiConfiguration.Uninstall(msiFile);
                if (result != ActionResult.Success)
                {
                    m_Error = ChainerMsiConfiguration.Error;
                    LogMessage(MessageType.error, m_Error);
                }
                // The uninstall path returns the library's own result rather than mapping failures
                // to Failure. Main treats any non-Success value as a stop.
                return result;
            }
        }

        /// <summary>
        /// Returns Success without doing anything unless the package has Configure set and its
        /// DisplayName equals SilverShield.AppName. Only that package gets post-install work.
        /// </summary>
        private static ActionResult Configure(MsiFile msiFile, SystemConfiguration sysCon)
        {
            string              message     = String.Empty;
            ActionResult        result      = ActionResult.Success;

            //	Should MSI be configured
            if (!msiFile.Configure)
            {
                return ActionResult.Success;
            }

            if (msiFile.DisplayName == SilverShield.AppName)
            {
                //	Log message
                message         = String.Format("Configuring {0}", msiFile.DisplayName);
                LogMessage(MessageType.info, message);

                //	Configure MSI with MSI extra properties
                if (sysCon != null)
                {
                    // The shared logger is handed over so SilverShield's messages land in the same
                    // CSV file as this run's.
                    SilverShield.Logger             = m_Logger;
                    // The package's server config file and password hash are written into the
                    // shared sysCon.SSHServerInfo object before it is passed on. The object keeps
                    // these values afterwards.
                    sysCon.SSHServerInfo.ServerConfigFile   = msiFile.ServerConfigFile;
                    sysCon.SSHServerInfo.ServerPwdHash      = msiFile.ServerPwdHash;

                    result          = SilverShield.ConfigureSilverShield(sysCon.SSHServerInfo);
                    if (result != ActionResult.Success)
                    {
                        m_Error     = SilverShield.Error;
                        LogMessage(MessageType.error, m_Error);
                        return ActionResult.Failure;
                    }
                    else
                    {
                        //	Log message
                        message     = String.Format("{0} Configured", msiFile.DisplayName);
                        LogMessage(MessageType.info, message);
                    }
                }
                else
                {
                    //	Log message
                    message     = String.Format("Cannot configure {0}. Invalid SSHServer settings object.", msiFile.DisplayName);
                    LogMessage(MessageType.error, message);
                    // m_Error is set here because Main builds its exception from m_Error when this
                    // method returns Failure.
                    m_Error     = message;
                    return ActionResult.Failure;
                }
            }    
   
            return ActionResult.Success;
        }


        private static void EndLogging()
        {
            //
            //	Log message
            //
            string              message     = String.Format("END ChainerRun");
            LogMessage(MessageType.info, message);
            // The empty entry separates consecutive runs in the CSV. It must be written before
            // UninitializeLogger, because after that LogMessage drops everything.
            LogMessage(MessageType.info, String.Empty);

            //  Close loggin system
            UninitializeLogger();

        }   //  EndLogging()

        private static void StartLogging()
        {
            //
            // Log message
            //
            string              message = @"BEGIN ChainerRun";
            LogMessage(MessageType.info, message);
        }   //  StartLogging()

        /// <summary>
        /// Any existing logger is disposed first, so calling this more than once leaves only one
        /// open logger.
        /// </summary>
        private static bool InitializeLogger(string  folder, string  file)
        {
            //
            //	Turn off logging system
            //
            UninitializeLogger();

            //
            //  Logger for all support operations!
            //
            m_Logger    = new Logger();

            //
            //  Open the logging system with files created in the configured log folder and file names
            //
            if (m_Logger.Open(folder, file) == false)
            {
                //  Report the error
                m_Error = m_Logger.Error;
                // On failure, m_Error carries the logger's own error text for the event log.
                // m_Logger still holds the unopened object.
                return false;
            }

            return true;

        }   //  InitializeLogger()
        
        private static void UninitializeLogger()
        {
            //
            //	Turn off logging system
            //
            if (m_Logger != null)
            {
			    m_Logger.Dispose();
                m_Logger            = null;
            }

        }   //  UninitializeLogger()

        private static void LogMessage(MessageType type, string  msg)
        {
            // Every exception from the logger is swallowed, so a logging problem can never abort
            // the install chain or mask the original exception in Main's catch.
            try
            {
                string              output      = String.Format("{0}, {1}", type, msg);
                if (m_Logger != null)
                {
                    m_Logger.LogMessage(type, msg, includeStackTrace: false);
                }
            }
            catch (Exception)
            {

            }
        }   //  LogMessage()
        #endregion
    }   //  class Program


    public class CustomActions
    {
        /// <summary>
        /// Marks the method as an MSI custom action entry point. It only writes a line to the
        /// installer session log and reports Success.
        /// </summary>
        [CustomAction]
        public static ActionResult CustomAction1(Session session)
        {
            session.Log("Begin CustomAction1");

            return ActionResult.Success;
        }
    }
}
