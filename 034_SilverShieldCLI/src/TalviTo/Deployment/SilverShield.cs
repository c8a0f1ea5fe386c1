/*
 * Configures a local SilverSHielD SFTP service from an installer action, both by rewriting its XML
 * configuration and by running its command-line tool. ConfigureSilverShield checks that the
 * product, the tool and the config file exist, and creates the home directory. It then stops the
 * service, writes the admin password hash through a temporary file, and starts the service again.
 * Next it adds the backup user and that user's virtual directory, and finally sets the run state
 * from IsEnabled. The user and directory methods build switch strings, quote values with QuoteArg
 * and pass them to RunSilverShieldCLI; they report failure by returning false and leaving text in
 * the shared static Error. Progress goes to Logger when one is set.
 */
using Microsoft.Deployment.WindowsInstaller;
using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Xml.Linq;
using TalviTo.Gen3.Core;

namespace TalviTo.Deployment
{
    //=========================================================================
    // SSH Command Type
    // * Notice that the stuff below are just *
    // * translations of the cli's switches  *
    // * Careful when modifying :)           *
    //-------------------------------------------------------------------------
    public enum SSHCommandType
    {
        /// <summary>
        /// Each member's ToString() is sent verbatim as the -c value, so renaming a member changes
        /// the command the tool receives.
        /// </summary>
        adduser,
        deleteuser,
        edituser,
        addvdir,
        deletevdir
    }


    //=========================================================================
    // SSH Packaging
    // * Stuff to manage MSI packaging for SilverSHielD service   *
    //-------------------------------------------------------------------------
    public class SilverShield
	{
        /// <summary>
        /// Used as the lookup key for MsiPropertyTable.IsInstalled and inside error messages.
        /// </summary>
        public static string AppName = "SilverSHielD";
        /// <summary>
        /// Holds the text of the most recent failure and is also passed by ref into Helpers calls;
        /// nothing here clears it, so read it only after a false or Failure result.
        /// </summary>
        private static string m_Error;
        private static Logger m_Logger;
        public static string Error
        {
            get
            {
                return SilverShield.m_Error;
            }
        }

        /// <summary>
        /// Optional sink; while it is null, LogMessage drops every message.
        /// </summary>
        public static Logger Logger
        {
            get
            {
                return SilverShield.m_Logger;
            }
            set
            {
                SilverShield.m_Logger = value;
            }
        }

        /// <summary>
        /// Any exception thrown by the logger is swallowed, so a broken logger can never abort
        /// configuration or a CLI command.
        /// </summary>
        private static void LogMessage(MessageType type, string msg)
        {
            try
            {
                if (SilverShield.m_Logger != null)
                {
                    SilverShield.m_Logger.LogMessage(type, msg, false);
                }
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Wraps a value in double quotes so the receiving process parses it back as one argument,
        /// where backslashes are literal unless they precede a quote. Null becomes an empty quoted
        /// argument, so the switch before it still gets a value.
        /// </summary>
        private static string QuoteArg(string value)
        {
            if (value == null)
            {
                value = string.Empty;
            }

            StringBuilder sb = new StringBuilder("\"");
            int slashes = 0;
            foreach (char c in value)
            {
                // A run of backslashes is only counted here; how many to emit depends on the
                // character that ends the run.
                if (c == '\\')
                {
                    slashes++;
                    continue;
                }
                // Before a quote, the run is doubled and one more backslash escapes the quote;
                // otherwise it is emitted unchanged. For example, x\"y has one pending slash, so 3
                // backslashes are written before the quote, giving x\\\"y.
                sb.Append('\\', c == '"' ? slashes * 2 + 1 : slashes);
                sb.Append(c);
                slashes = 0;
            }
            // A trailing run is doubled so the closing quote is not escaped; for example, C:\dir\
            // becomes "C:\dir\\".
            sb.Append('\\', slashes * 2);
            sb.Append('"');
            return sb.ToString();
        }

        /// <summary>
        /// Starts the tool hidden with stdout redirected and logs all of its output as one
        /// Information message. ReadToEnd blocks until the child closes stdout, so ssh.Timeout
        /// applies only to the wait that follows. Callers turn the thrown exception into Error
        /// text.
        /// </summary>
        private static void RunSilverShieldCLI(SSHServer ssh, string args)
        {
            ProcessStartInfo psi = new ProcessStartInfo(ssh.CLI);            
            psi.CreateNoWindow = true;
            psi.UseShellExecute = false; 
            psi.Arguments = args;
            psi.RedirectStandardOutput = true;
            Process proc = Process.Start(psi);
            LogMessage(MessageType.Information, proc.StandardOutput.ReadToEnd());
            // Because of short-circuiting, ExitCode is read only when WaitForExit reports that the
            // process ended; a timeout or any non-zero exit code throws.
            if (proc.WaitForExit(ssh.Timeout) == false || proc.ExitCode != 0)
            {
                throw new Exception(string.Format("SSH command line tool did not complete successfully. '{0}'", ssh.CLI));
            }
        }

        //------------------------------------------------------------------
        // Common call to configure the SilverSHielD services
        //------------------------------------------------------------------
        public static ActionResult ConfigureSilverShield(SSHServer ssh)
        {
            string mssg = string.Empty;
            bool restart = false;
            // A null result is treated as not installed; all three checks below return before any
            // service or file is touched.
            if (MsiPropertyTable.IsInstalled(SilverShield.AppName) == null)
            {
                m_Error = string.Format("{0} is not installed.", SilverShield.AppName);
                return ActionResult.Failure;
            }

            if (File.Exists(ssh.CLI) == false)
            {
                m_Error = string.Format("SSH command line tool does not exist. '{0}'", ssh.CLI);
                return ActionResult.Failure;
            }

            if (File.Exists(ssh.ServerConfigFile) == false)
            {
                m_Error = string.Format("The {0} configuration file doesn't exist.", ssh.Service);
                return ActionResult.Failure;
            }

            //check if user's home directory exists
            try
            {
                // The directory is created only when it is absent, and any exception from either
                // call becomes a Failure with the full exception text.
                if (Directory.Exists(ssh.HomeDir) == false)
                {
                    Directory.CreateDirectory(ssh.HomeDir);
                }
            }
            catch(Exception ex)
            {
                m_Error = string.Format("Exception creating SilverShield user home directory. {0}", ex.ToString());
                return ActionResult.Failure;
            }

            //----------------------------------------------------
            // Set server admin password hash in it's config file
            //----------------------------------------------------
            mssg = string.Format("Setting Admin Pwd Hash - START.");
            LogMessage(MessageType.Information, mssg);
            
            //we need to stop the service if running
            if (Helpers.IsServiceRunning(ssh.Service, ref m_Error) == true)
            {
                mssg = string.Format("Setting Admin Pwd Hash - stopping service.");
                LogMessage(MessageType.Information, mssg);
                restart = Helpers.StartStopService(false, ssh.Service, ssh.Timeout, ref m_Error);
                if (restart == false)
                {
                    m_Error = string.Format("Stopping SSH Service, Error={0}", m_Error);
                    return ActionResult.Failure;
                }
            }
            
            //get server's configuration file
            //set admin's password hash entry
            try
            {
                mssg = string.Format("Setting Admin Pwd Hash - loading configuration file.");
                LogMessage(MessageType.Information, mssg);
                XElement root = XElement.Load(ssh.ServerConfigFile);
                string entry = "AdminPassHash";
                // Element() matches only a direct child of the root, so the entry is updated or
                // appended at that level.
                XElement e = root.Element(entry);
                if (e != null)
                {
                    //change entry's value
                    e.Value = ssh.ServerPwdHash;
                }
                else
                {
                    //create entry with specific value
                    XElement eNew = new XElement(entry, ssh.ServerPwdHash);
                    // A missing entry is appended as the last child of the root.
                    root.Add(eNew);
                }
                
                //save configuration file
                mssg = string.Format("Setting Admin Pwd Hash - saving configuration file.");
                LogMessage(MessageType.Information, mssg);
                // The file is written beside the original with a tmp prefix, for example
                // C:\cfg\server.xml becomes C:\cfg\tmpserver.xml. An exception during Save
                // therefore leaves the original file untouched.
                string xfile = string.Format("{0}\\tmp{1}", (Path.GetDirectoryName(ssh.ServerConfigFile)), Path.GetFileName(ssh.ServerConfigFile));
                root.Save(xfile);

                //move updated file over the server file
                File.Delete(ssh.ServerConfigFile);
                // The original is deleted first, then the temporary file is renamed into its
                // place.
                File.Move(xfile, ssh.ServerConfigFile);
            }
            catch(Exception ex)
            {
                m_Error = string.Format("Exception updating SilverShield server pwd hash. {0}", ex.ToString());
                return ActionResult.Failure;
            }
            mssg = string.Format("Setting Admin Pwd Hash - END.");
            LogMessage(MessageType.Information, mssg);
            
            //---------------
            // Add backup user
            //---------------
            mssg = string.Format("Adding User - START.");
            LogMessage(MessageType.Information, mssg);
            
            //start back up server if stopped
            if (Helpers.IsServiceRunning(ssh.Service, ref m_Error) == false)
            {
                mssg = string.Format("Adding User - stopping service.");
                LogMessage(MessageType.Information, mssg);
                restart = Helpers.StartStopService(true, ssh.Service, ssh.Timeout, ref m_Error);
                if (restart == false)
                {
                    m_Error = string.Format("Starting SSH Service, Error={0}", m_Error);
                    return ActionResult.Failure;
                }
            }
            
            //add backup user
            mssg = string.Format("Adding User - user={0}.", ssh.BackupUser);
            LogMessage(MessageType.Information, mssg); 
            // The backup user's name is passed as its password as well.
            if (AddUser(ssh, ssh.BackupUser, ssh.BackupUser) == false)
            {
                return ActionResult.Failure;
            }

            //add virtual dir
            mssg = string.Format("Adding User - add virtual directory.");
            LogMessage(MessageType.Information, mssg); 
            // The virtual directory is added only after the user exists, because the command names
            // that user.
            if (AddVirtualDirectory(ssh, ssh.BackupUser, ssh.BackupVirtualDir, ssh.BackupActualDir) == false)
            {                
                return ActionResult.Failure;
            }

            mssg = string.Format("Adding User - starting service.");
            LogMessage(MessageType.Information, mssg);
            // This applies the final state: when IsEnabled is false, the service that was just
            // started to add the user is stopped again.
            restart = Helpers.StartStopService(ssh.IsEnabled, ssh.Service, ssh.Timeout, ref m_Error);
            if (restart == false)
            {
                m_Error = string.Format("StartStop SSH Service, Error={0}", m_Error);
                return ActionResult.Failure;
            }

            mssg = string.Format("Adding User - END.");
            LogMessage(MessageType.Information, mssg);
            
            return ActionResult.Success;
        }

        //------------------------------------
        // Add/Edit/Remove SilverSHielD users
        //------------------------------------
        public static bool AddUser(SSHServer ssh, string user, string pwd)
        {
            // Every user added here gets ssh.HomeDir as its home directory, fixed access masks,
            // and password and SFTP access enabled. On failure, only the exception Message is
            // kept.
            string args = "";
            try
            {
                args = string.Format("-s {0} ", ssh.LocalHost);                
                args += string.Format("-p {0} ", QuoteArg(ssh.ServerPwd));                
                args += string.Format("-c {0} ", SSHCommandType.adduser.ToString());                
                args += string.Format("-username {0} ", QuoteArg(user));                
                args += string.Format("-userpwd {0} ", QuoteArg(pwd));                
                args += string.Format("-homedir {0} ", QuoteArg(ssh.HomeDir));                
                args += string.Format("-fileaccmask 10000 ");                
                args += string.Format("-diraccmask 1000 ");                
                args += string.Format("-allowpwd true ");                
                args += string.Format("-allowsftp true ");                
                // This is the last switch, so it has no trailing space; the literal carries its
                // own quotes because it bypasses QuoteArg.
                args += string.Format("-description \"SPRINT export data\"");                

                RunSilverShieldCLI(ssh, args);
                
                return true;
            }
            catch (Exception e)
            {
                m_Error = string.Format("Exception adding SFTP user {0}: {1}", user, e.Message);
                return false;
            }
        }

        /// <summary>
        /// Unlike AddUser, this checks that the product is installed before running the tool. It
        /// sends edituser with only the password switch, so other user settings are not passed.
        /// </summary>
        public static bool EditUserPwd(SSHServer ssh, string user, string pwd)
        {
            if (MsiPropertyTable.IsInstalled(SilverShield.AppName) == null)
            {
                m_Error = string.Format("{0} is not installed.", SilverShield.AppName);
                return false;
            }

            string args = "";
            try
            {
                args = string.Format("-s {0} ", ssh.LocalHost);
                args += string.Format("-p {0} ", QuoteArg(ssh.ServerPwd));
                args += string.Format("-c {0} ", SSHCommandType.edituser.ToString());
                args += string.Format("-username {0} ", QuoteArg(user));
                args += string.Format("-userpwd {0} ", QuoteArg(pwd));

                RunSilverShieldCLI(ssh, args);

                return true;
            }
            catch (Exception e)
            {
                m_Error = string.Format("Exception adding SFTP user {0}: {1}", user, e.Message);
                return false;
            }
        }

        /// <summary>
        /// The target directory is created before the tool runs, and a failure there is caught by
        /// the same handler as a CLI failure.
        /// </summary>
        public static bool EditUserHomeDir(SSHServer ssh, string user, string homeDir)
        {
            if (MsiPropertyTable.IsInstalled(SilverShield.AppName) == null)
            {
                m_Error = string.Format("{0} is not installed.", SilverShield.AppName);
                return false;
            }

            string args = "";
            try
            {
                if (Directory.Exists(homeDir) == false)
                {
                    Directory.CreateDirectory(homeDir);
                }

                args = string.Format("-s {0} ", ssh.LocalHost);
                args += string.Format("-p {0} ", QuoteArg(ssh.ServerPwd));
                args += string.Format("-c {0} ", SSHCommandType.edituser.ToString());
                args += string.Format("-username {0} ", QuoteArg(user));
                args += string.Format("-homedir {0} ", QuoteArg(homeDir));

                RunSilverShieldCLI(ssh, args);

                return true;
            }
            catch (Exception e)
            {
                m_Error = string.Format("Exception adding SFTP user {0}: {1}", user, e.Message);
                return false;
            }
        }

        /// <summary>
        /// The username is the last switch, so no trailing space follows it.
        /// </summary>
        public static bool DeleteUser(SSHServer ssh, string user)
        {
            string args = "";
            try
            {
                args = string.Format("-s {0} ", ssh.LocalHost);
                args += string.Format("-p {0} ", QuoteArg(ssh.ServerPwd));
                args += string.Format("-c {0} ", SSHCommandType.deleteuser.ToString());
                args += string.Format("-username {0}", QuoteArg(user));

                RunSilverShieldCLI(ssh, args);

                return true;
            }
            catch (Exception e)
            {
                m_Error = string.Format("Exception deleting SFTP user {0}: {1}", user, e.Message);
                return false;
            }
        }


        /// <summary>
        /// Maps virDir for the user onto actDir with fixed masks and makevisible false. The caller
        /// must add the user first.
        /// </summary>
        public static bool AddVirtualDirectory(SSHServer ssh, string user, string virDir, string actDir)
        {
            string args = "";
            try
            {
                args = string.Format("-s {0} ", ssh.LocalHost);
                args += string.Format("-p {0} ", QuoteArg(ssh.ServerPwd));
                args += string.Format("-c {0} ", SSHCommandType.addvdir.ToString());
                args += string.Format("-username {0} ", QuoteArg(user));
                args += string.Format("-virtualdir {0} ", QuoteArg(virDir));
                args += string.Format("-actualdir {0} ", QuoteArg(actDir));
                args += string.Format("-fileaccmask 10000 ");
                args += string.Format("-diraccmask 1000 ");
                args += string.Format("-makevisible false");

                RunSilverShieldCLI(ssh, args);

                return true;
            }
            catch (Exception e)
            {
                m_Error = string.Format("Exception adding SFTP user virtual directory {0}: {1}", user, e.Message);
                return false;
            }
        }

        /// <summary>
        /// Identifies the mapping to remove only by user and virtual path, with no actual directory
        /// argument.
        /// </summary>
        public static bool DeleteVirtualDirectory(SSHServer ssh, string user, string virDir)
        {
            string args = "";
            try
            {
                args = string.Format("-s {0} ", ssh.LocalHost);
                args += string.Format("-p {0} ", QuoteArg(ssh.ServerPwd));
                args += string.Format("-c {0} ", SSHCommandType.deletevdir.ToString());
                args += string.Format("-username {0} ", QuoteArg(user));
                args += string.Format("-virtualdir {0}", QuoteArg(virDir));

                RunSilverShieldCLI(ssh, args);

                return true;
            }
            catch (Exception e)
            {
                m_Error = string.Format("Exception deleting SFTP user virtual directory {0}: {1}", user, e.Message);
                return false;
            }
        }

        //--------------------------
        // Service Support Functions
        //--------------------------
        public static bool EnableServer(SSHServer ssh)
        {
            // Following the calls in ConfigureSilverShield, true starts the service and false
            // stops it, so IsEnabled sets the run state. Any error text lands in Error.
            return Helpers.StartStopService(ssh.IsEnabled, ssh.Service, ssh.Timeout, ref m_Error);
        }

        public static bool IsServerEnabled(SSHServer ssh)
        {
            // As a side effect, this overwrites ssh.StartupType. Any value other than the Disabled
            // name, including an unrecognized one, counts as enabled.
            ssh.StartupType = Helpers.GetServiceStartupType(ssh.Service, ref m_Error);
            if (ssh.StartupType != Helpers.ServiceStartupType.Disabled.ToString())
                return true;
            return false;
        }
    }
}
