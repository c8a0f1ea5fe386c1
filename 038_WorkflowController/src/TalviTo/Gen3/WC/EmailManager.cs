/*
 * Sends run-status notification emails over SMTP for workflow runs, optionally attaching zipped
 * card result files and the newest run log. SendNotification drives each send: it rereads the SMTP
 * settings from the database through Initialize, which rebuilds the NanoEmailManager, then builds
 * the subject and HTML body from the run, collects attachment paths in the temp folder and passes
 * everything to SendMessageAsync. When a send completes, SendCompletedEventHandler deletes the
 * attachment files listed on the finished message. Failures are reported as a false or null
 * return, with the reason left in m_Error and logged through the optional file logger.
 * SendNotification catches exceptions from its steps and returns false instead of throwing.
 */
using System;
using System.Net.Mail;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TalviTo.Gen3.Core;
using TalviTo.Gen3.Services;
using TalviTo.Gen3.Services.SampleTrackingMgr;
using Run = TalviTo.Gen3.Database.Run;
using SystemInformation = TalviTo.Gen3.Database.SystemInformation;
using Sample = TalviTo.Gen3.Database.Sample;
using SampleFile = TalviTo.Gen3.Database.SampleFile;
using SampleHistory = TalviTo.Gen3.Database.SampleHistory;
using RunFile = TalviTo.Gen3.Database.RunFile;
using TalviTo.Net;
using TalviTo.IO;
using System.IO;
using System.IO.Compression;


namespace TalviTo.Gen3.WC
{
    /// <summary>
    /// Email Manager Class
    /// </summary>
    public class EmailManager : IDisposable
    {
        #region Fields

        /// <summary>
        /// Supplies the ArchiveMTX setting; it is null when the one-argument constructor is used,
        /// and card results are then archived as RCC files.
        /// </summary>
        private NanoScannerConfig m_ScanConfig;
        /// <summary>
        /// Rebuilt on every Initialize call; this class subscribes to its SendCompleted event on
        /// creation and unsubscribes in DisposeNanoEmailManager.
        /// </summary>
        private NanoEmailManager m_NanoEmailManager;
        private DatabaseProvider m_DBProvider;
        /// <summary>
        /// LogMessage writes only to this logger; when it is null, all logging in this class is
        /// skipped.
        /// </summary>
        private Logger m_FileLogger = null;
        /// <summary>
        /// Stored and exposed through RunLogger, but LogMessage does not write to it.
        /// </summary>
        private Logger m_RunLogger = null;
        private string m_CurrentUsername;
        /// <summary>
        /// Guards Dispose so the nano email manager is released at most once.
        /// </summary>
        private bool m_IsDisposed = false;
        /// <summary>
        /// Holds the text of the most recent failure; each failing step overwrites it and nothing
        /// resets it on success, so read it only after a false or null result.
        /// </summary>
        private string m_Error = string.Empty;
        #endregion Fields
        #region Public Methods

        /// <summary>
        /// Constructor
        /// </summary>
        public EmailManager(DatabaseProvider dbProvider)
        {
            m_DBProvider = dbProvider;
            m_ScanConfig = null;
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public EmailManager(DatabaseProvider dbProvider, NanoScannerConfig nsc)
        {
            m_DBProvider = dbProvider;
            m_ScanConfig = nsc;
        }

        /// <summary>
        /// Initializes email manager with SMTP server connection info
        /// </summary>
        private bool Initialize()
        {
            const string METHOD_NAME = "EmailManager.Initialize";
            try
            {

                #region Validate parameters
                // Checks run in order and stop at the first failure with m_Error set and logged;
                // FolderInfo must exist because SendNotification reads its TempFolder right after
                // this method succeeds.
                if (m_DBProvider == null)
                {
                    m_Error = "Invalid database provider object.";
                    this.LogMessage(MessageType.Error, m_Error, METHOD_NAME);
                    return false;
                }

                if (WorkflowController.SysConfigInfo == null)
                {
                    m_Error = "Invalid system configuration object.";
                    this.LogMessage(MessageType.Error, m_Error, METHOD_NAME);
                    return false;
                }

                if (WorkflowController.SysConfigInfo.FolderInfo == null)
                {
                    m_Error = "Invalid system folder object.";
                    this.LogMessage(MessageType.Error, m_Error, METHOD_NAME);
                    return false;
                }

                if (WorkflowController.SysConfigInfo.CustomShellInfo == null)
                {
                    m_Error = "Invalid system customshell object.";
                    this.LogMessage(MessageType.Error, m_Error, METHOD_NAME);
                    return false;
                }


                #endregion

                // SMTP settings are read from the stored system information on every call, so
                // database changes take effect on the next notification without recreating this
                // object.
                SystemInformation sysInfo = m_DBProvider.GetSystemInformation();
                if (sysInfo == null)
                {
                    m_Error = m_DBProvider.Error;
                    this.LogMessage(MessageType.Error, m_Error, METHOD_NAME);
                    return false;
                }

                return InitializeNanoEmailManager(sysInfo);
            }
            catch (System.Exception ex)
            {
                // Any exception, including one from the database provider, becomes a false return
                // with the full exception text in m_Error.
                m_Error = ex.ToString();
                this.LogMessage(MessageType.Fatal, m_Error, METHOD_NAME);
                return false;
            }
        }
        /// <summary>
        /// Validates port and host, then replaces any existing NanoEmailManager with a new one
        /// built from sysInfo and subscribes to its SendCompleted event; when validation fails, the
        /// current instance is left untouched.
        /// </summary>
        private bool InitializeNanoEmailManager(SystemInformation sysInfo)
        {
            const string methodName = "EmailManager.InitializeNanoEmailManager";
            #region Validate parameters
            if (sysInfo == null)
            {
                m_Error = "Invalid SystemInformation object.";
                this.LogMessage(MessageType.Error, m_Error, methodName);
                return false;
            }

            // Only a zero or negative port is rejected here; larger values pass this check
            // unchanged.
            if (sysInfo.SmtpPort <= 0)
            {
                m_Error = string.Format("SMTP port is out of range. Port={0}", sysInfo.SmtpPort);
                this.LogMessage(MessageType.Error, m_Error, methodName);
                return false;
            }

            if (string.IsNullOrEmpty(sysInfo.SmtpHost))
            {
                m_Error = string.Format("Invalid SMPT host.");
                this.LogMessage(MessageType.Error, m_Error, methodName);
                return false;
            }
            #endregion

            // The old instance is unsubscribed and disposed first, so repeated sends do not leave
            // extra handlers attached.
            try
            {
                //cleanup email manager
                this.DisposeNanoEmailManager();

                //Obtain email parameters
                string emailFrom = sysInfo.SmtpFromAddress;
                string smtpUser = sysInfo.SmtpUser;
                string smtpPassword = sysInfo.SmtpPassword;
                bool enableSSL = sysInfo.EnableSSL;
                
                System.Net.SecurityProtocolType protocol = sysInfo.SecurityProtocol;

                // Built directly from the sysInfo host, port, credentials, SSL flag and security
                // protocol; the sender address is assigned as a property afterwards.
                m_NanoEmailManager = new NanoEmailManager(sysInfo.SmtpHost, sysInfo.SmtpPort, smtpUser, smtpPassword, "", enableSSL, protocol);
                m_NanoEmailManager.FromMailAddress = emailFrom;
                
                //Register event handler for send completion
                m_NanoEmailManager.SendCompleted += this.SendCompletedEventHandler;  
            }
            catch (System.Exception ex)
            {
                // If construction throws, m_NanoEmailManager stays null because the old instance
                // was already disposed, and the false return stops SendNotification before the
                // field is used.
                m_Error = ex.ToString();
                this.LogMessage(MessageType.Fatal, m_Error, methodName);
                return false;
            }

            return true;
        }
        /// <summary>
        /// Runs when the mail manager reports a finished send; it expects e.UserState to be the
        /// NanoMailMessage that was sent and removes that message's attachment files from disk.
        /// </summary>
        private void SendCompletedEventHandler(object sender, System.ComponentModel.AsyncCompletedEventArgs e)
        {
            const string methodName = "EmailManager.SendCompletedEventHandler";
            string msg = "Enter";
            this.LogMessage(MessageType.DEBUG, msg, methodName);

            try
            {
                #region Validate parameters
                if (e == null)
                {
                    m_Error = "Invalid completed event argument.";
                    this.LogMessage(MessageType.Error, m_Error, methodName);
                    return;
                }

                // A UserState of another type makes this cast throw InvalidCastException, which
                // the catch below logs as fatal; a null UserState reaches the null check instead.
                NanoMailMessage nanoMessage = (NanoMailMessage)e.UserState;
                if (nanoMessage == null)
                {
                    m_Error = "No MailMessage defined.";
                    this.LogMessage(MessageType.Error, m_Error, methodName);
                    return;
                }
                #endregion
                msg = "MailMessage defined";
                this.LogMessage(MessageType.DEBUG, msg, methodName);
                // If email sent, delete attachments                
                if (nanoMessage.AttachmentPaths != null)
                {
                    // e.Error and e.Cancelled are not examined, so the listed files are deleted
                    // after every completion whatever its outcome.
                    DeleteZipPath(nanoMessage.AttachmentPaths);
                }
            }
            catch (System.Exception ex)
            {
                m_Error = ex.ToString();
                this.LogMessage(MessageType.Fatal, m_Error, methodName);
            }
        }

        public string CurrentUsername
        {
            set { m_CurrentUsername = value; }
            get { return m_CurrentUsername; }
        }

        /// <summary>
        /// Returns m_Error, the last failure message recorded by any method of this instance.
        /// </summary>
        public string Error { get { return m_Error; } }
        
        /// <summary>
        /// Workflow controller logger.
        /// </summary>
        public Logger Logger {get { return m_FileLogger; } set { m_FileLogger = value; } }

        /// <summary>
        /// Run logger object.
        /// </summary>
        public Logger RunLogger { get { return m_RunLogger; } set { m_RunLogger = value; } }

        /// <summary>
        /// Sends one notification for wcfRun to the semicolon-separated addresses in
        /// notificationUsers, and returns true when SendMessageAsync reports success; completion is
        /// handled separately by SendCompletedEventHandler.
        /// </summary>
        public bool SendNotification(EmailStatusType est, Run wcfRun, string notificationUsers, bool IncludeAttachments=false)
        {
            const string methodName = "EmailManager.SendNotification";
            string msg = "Enter";
            bool bRet = true;
            List<string> attachments = new List<string>();

            msg = string.Format("EmailStatusType={0}", est);
            this.LogMessage(MessageType.DEBUG, msg, methodName);

            #region validate parameters
            // A null run fails without logging; only m_Error carries the reason.
            if (wcfRun == null)
            {
                m_Error = "Invalid run object.";
                return false;
            }
            #endregion

            // Reinitializes the SMTP connection for every notification; on failure, m_Error
            // already holds the reason that Initialize logged.
            bRet = Initialize();
            if(!bRet)
            {                
                return false;
            }

            try
            {
                // Addresses are split on ';' without trimming, so spaces around an address stay in
                // the entries passed on; a null notificationUsers throws here, and the catch below
                // turns that into false.
                String[] templist = notificationUsers.Split(';');
                if (templist == null || templist.Length == 0)
                {
                    m_Error = string.Format("Run {0} has no user configured for notification.", wcfRun.Name);
                    this.LogMessage(MessageType.Error, m_Error, methodName);
                    return false;
                }
                // Downloaded attachments are written into this shared temp folder and removed
                // later by SendCompletedEventHandler.
                string tmpLogFolder = WorkflowController.SysConfigInfo.FolderInfo.TempFolder;
                string subject = this.LookupSubject(est, wcfRun.Name);
                // Subject and body are built before any attachment work, so an exception while
                // building them ends the send before any file is downloaded.
                string body = this.LookupBody(est, wcfRun);
                // Card result archives are attached only for these three statuses and only when
                // IncludeAttachments is true; for example, est = CardScanned attaches nothing even
                // with IncludeAttachments set.
                if ((est == EmailStatusType.CardProcessed) ||
                    (est == EmailStatusType.AbortScan) ||
                    (est == EmailStatusType.ErrorScan))
                {
                    if (IncludeAttachments)
                    {
                        // Stays 0, which selects RCC files, when no scan configuration or settings
                        // object is available.
                        int archiveMTX = 0;

                        if (m_ScanConfig != null)
                        {
                            if (m_ScanConfig.Settings != null)
                            {
                                archiveMTX = m_ScanConfig.Settings.ArchiveMTX;
                            }
                        }
                        string attachment = GetEmailAttachmentForCardResults(tmpLogFolder, archiveMTX, wcfRun);
                        
                        // A missing results archive is logged but does not stop the email, which
                        // is then sent without that attachment.
                        if (string.IsNullOrEmpty(attachment))
                        {
                            m_Error = string.Format("No results attachment for run '{0}' with cartdridge ID '{1}'.", wcfRun.Name, wcfRun.CartridgeID);
                            this.LogMessage(MessageType.Error, m_Error, methodName);                            
                        }
                        else
                        {
                            attachments.Add(attachment);
                        }
                    }
                }

                // The run log is attached for a wider set of statuses, including the post-hyb
                // error and abort cases and the enum's zero value; for example, est = ErrorPostHyb
                // with IncludeAttachments true attaches only the log, because the block above does
                // not match.
                if ((est == EmailStatusType.CardProcessed) ||
                    (est == EmailStatusType.AbortScan) ||
                    (est == EmailStatusType.ErrorScan) ||
                    (est == EmailStatusType.ErrorPostHyb) ||
                    (est == EmailStatusType.AbortPostHyb) ||
                    (est == 0))
                {
                    if (IncludeAttachments)
                    {
                        // No log is attached while the run is still in PostHybProcessing status,
                        // whatever est is.
                        if (wcfRun.Status != Database.StatusClassType.PostHybProcessing)
                        {
                            string attachment = GetRunArchiveForEmailAttachment(tmpLogFolder, wcfRun);                            
                            if (string.IsNullOrEmpty(attachment))
                            {
                                m_Error = string.Format("No log attachment for run '{0}'.", wcfRun.Name);
                                this.LogMessage(MessageType.Error, m_Error, methodName);
                            }
                            else
                            {
                                attachments.Add(attachment);
                            }
                        }
                    }
                }

                //Send email                             
                bRet = m_NanoEmailManager.SendMessageAsync(templist, subject, body, attachments);
                // On failure, the mail manager's own error text replaces m_Error and overwrites
                // any attachment error recorded above.
                if(!bRet)
                {
                    m_Error = m_NanoEmailManager.Error;
                    this.LogMessage(MessageType.Error, m_Error, methodName); 
                    return false;
                }
                

                return true;
            }
            catch(System.Exception ex)
            {
                m_Error = ex.ToString();
                this.LogMessage(MessageType.Fatal, m_Error, methodName);
                return false;
            }
        }

        #endregion Public Methods
        #region IDispose
        /// <summary>
        /// Dispose of the nano email manager object.
        /// </summary>
        private void DisposeNanoEmailManager()
        {
            // Unsubscribes before disposing so the disposed manager keeps no reference to this
            // instance's handler; setting the field to null makes repeated calls do nothing.
            if (m_NanoEmailManager != null)
            {
                //un-regeister event handler
                m_NanoEmailManager.SendCompleted -= this.SendCompletedEventHandler;
                m_NanoEmailManager.Dispose();
                m_NanoEmailManager = null;
            }
        }
        /// <summary>
        /// isDisposing is true only when called from Dispose(); with false, the mail manager is
        /// left alone and the object is only marked disposed.
        /// </summary>
        protected virtual void Dispose(bool isDisposing)
        {
            if (!m_IsDisposed)
            {
                if (isDisposing)
                {
                    this.DisposeNanoEmailManager();
                }

                m_IsDisposed = true;
            }
        }

        public void Dispose()
        {
            Dispose(isDisposing: true);
            GC.SuppressFinalize(this);
        }
        #endregion IDispose

        #region Private Methods

        /// <summary>
        /// Log the msg and method supplied.
        /// </summary>
        /// <param name="type">MessageType</param>
        /// <param name="msg">message to log</param>
        /// <param name="methodName">method name where the msg originated</param>
        private void LogMessage(MessageType type, string msg, string methodName)
        {
            //Log only if enabled
            if (m_FileLogger == null) return;
            // Logging failures are swallowed so that a broken logger does not change the result of
            // the operation being logged.
            try
            {
                m_FileLogger.LogMessage(type, msg, methodName);
            }
            catch { }
        }



        /// <summary>
        /// Gets email attachment for card result files.
        /// Downloads all *.rcc or *.mtx files and archives them. 
        /// </summary>
        /// <param name="tempLogFolder">Email attachments will be initialy placed in this directory</param>
        /// <param name="archiveMTX">1 to archive MTX files, otherwise RCC files</param>
        /// <param name="wcfRun">Run object</param>
        /// <returns>Archive pathname</returns>
        private string GetEmailAttachmentForCardResults(string tempLogFolder, int archiveMTX, Run wcfRun)
        {
            const string methodName = "EmailManager.GetEmailAttachmentForCardResults";
            bool bRet = false;
            string outArchiveNameWithPath = null;
            // archiveMTX must be exactly 1 to select MTX; 0, 2 or any other value selects RCC.
            Services.SampleTrackingMgr.FileType fileType = (archiveMTX == 1 ? Services.SampleTrackingMgr.FileType.MTX : Services.SampleTrackingMgr.FileType.RCC);
            string searchString = "*.*";

            try
            {
                // The temp folder is created on demand because the downloads and the archive are
                // written there.
                if (!Directory.Exists(tempLogFolder))
                {
                    Directory.CreateDirectory(tempLogFolder);
                }

                // Result files are looked up by the run's cartridge ID, not by run name; a null
                // array means a database failure, while an empty array lets the method continue
                // with an empty file list.
                SampleFile[] sampleFiles = m_DBProvider.GetFilesByScanID(wcfRun.CartridgeID, fileType);
                if (sampleFiles == null)
                {
                    m_Error = m_DBProvider.Error;
                    this.LogMessage(MessageType.Error, m_Error, methodName);
                    return null;
                }
                //Download all card result files 
                ArrayList fileList = new ArrayList();
                string outResultFilePath = "";

                foreach (SampleFile sampFile in sampleFiles)
                {
                    // A single failed download abandons the whole archive and returns null; files
                    // already downloaded in this loop are left in the temp folder.
                    outResultFilePath = m_DBProvider.DownloadDocument(tempLogFolder, sampFile.DocumentID, sampFile.Name);
                    if (String.IsNullOrEmpty(outResultFilePath))
                    {
                        m_Error = m_DBProvider.Error;
                        this.LogMessage(MessageType.Error, m_Error, methodName);
                        return null;
                    }

                    fileList.Add(outResultFilePath);
                }


                //Create archived file
                string outResultFileName = "";
                // The cast maps the service FileType to the database FileType by numeric value, so
                // both enums must keep matching values for RCC and MTX.
                outResultFileName = FileInfoProvider.ArchiveFiles(tempLogFolder, wcfRun.Name, fileList, (Database.FileType)fileType, false, null);
                outArchiveNameWithPath = outResultFileName;

                // After archiving, every file with the result extension in the temp folder is
                // deleted, not only the ones downloaded here; for RCC, the pattern built from the
                // enum name is *.RCC.
                searchString = string.Format("*.{0}", fileType);
                bRet = Logger.DeleteAllFiles(tempLogFolder, searchString, ref m_Error);
                // A cleanup failure is only logged; the archive path is still returned and
                // attached.
                if (!bRet)
                {
                    this.LogMessage(MessageType.Error, m_Error, methodName);
                }


                return outArchiveNameWithPath;
            }
            catch (System.Exception ex)
            {
                m_Error = string.Format("Exception archiving card result files: {0}", ex.ToString());
                this.LogMessage(MessageType.Fatal, m_Error, methodName);
                return null;
            }
        }


        /// <summary>
        /// Gets the PreHyb archived log filename to be added to the email attachment list.
        /// </summary>        
        /// <param name="tmpLogFolder">Folder path to download zip file.</param>
        /// <param name="wcfRun">Run object</param>
        /// <returns>zip pathname</returns>  
        private string GetRunArchiveForEmailAttachment(string tmpLogFolder, Run wcfRun)
        {
            const string methodName = "EmailManager.GetEmailAttachmentForLogArchiveFile";
            string outRunArchiveNameWithPath = "";
            string outLogFileNameWithPath = "";
            string inMachineSN = "";
           

            try
            {
                #region Validate parameter
                if (wcfRun == null)
                {
                    m_Error = "Invalid run object.";
                    this.LogMessage(MessageType.Error, m_Error, methodName);
                    return null;
                }

                #endregion

                // Only LOG documents of the run are listed; a null or empty result skips the
                // download and returns an empty string, which SendNotification treats as a missing
                // log attachment.
                RunFile[] runDocs = m_DBProvider.ListRunDocuments(wcfRun, Services.SampleTrackingMgr.FileType.LOG);

                //Download the latest log file.
                outLogFileNameWithPath = tmpLogFolder;
                string inFileName = "";
                if (runDocs != null && runDocs.Length > 0)
                {
                    
                    //Latest version of log files is the one with the most recent CreatedDate.
                    RunFile runFile = runDocs.OrderByDescending(f => f.CreatedDate).First();

                    // The newest log is downloaded under a name prefixed with the instrument
                    // serial number; for example, serial SN1 and stored name run.log give
                    // SN1_run.log.
                    inFileName = string.Format("{0}_{1}", TalviTo.Gen3.Core.SystemConfiguration.QueryInstrumentSerialNumber(ref inMachineSN), runFile.Name);

                    outRunArchiveNameWithPath = m_DBProvider.DownloadDocument(outLogFileNameWithPath, runFile.DocumentID, inFileName);

                    // A failed download returns null while a run with no logs returns an empty
                    // string, so callers must treat both alike.
                    if (string.IsNullOrEmpty(outRunArchiveNameWithPath))
                    {
                        m_Error = m_DBProvider.Error;
                        this.LogMessage(MessageType.Error, m_Error, methodName);
                        return null;
                    }
                }


                return outRunArchiveNameWithPath;
            }
            catch (System.Exception ex)
            {
                m_Error = string.Format("Exception downloading run archive: {0}", ex.ToString());
                this.LogMessage(MessageType.Fatal, m_Error, methodName);
                return null;
            }
        }



        /// <summary>
        /// Deletes the PreHyb Archiving log file list
        /// </summary>
        /// <param name="zipPaths">List of PreHyb Archived logs with pathname</param>
        private void DeleteZipPath(List<string> zipPaths)
        {
            const string methodName = "EmailManager.DeleteZipPath";
            string msg = "Enter";
            this.LogMessage(MessageType.DEBUG, msg, methodName);

            #region Validate parameters
            // A null list is normal for messages sent without attachments and is logged only at
            // debug level.
            if (zipPaths == null)
            {
                msg = "Undefined list of zip filepaths. Email did not have an attachment.";
                this.LogMessage(MessageType.DEBUG, msg, methodName);
                return;
            }
            #endregion

            try
            {
                foreach (string path in zipPaths)
                {
                    // Missing files are logged and skipped, but an exception on one file ends the
                    // whole loop and leaves the remaining paths undeleted.
                    if (File.Exists(path))
                    {
                        msg = string.Format("Deleting file '{0}'", path);
                        File.Delete(path);
                    }
                    else
                    {
                        msg = string.Format("Zip file '{0}' does not exist.", path);
                    }

                    this.LogMessage(MessageType.DEBUG, msg, methodName);
                }
            }
            catch (System.Exception ex)
            {
                m_Error = string.Format("Exception deleting zip file paths: {0}", ex.ToString());
                this.LogMessage(MessageType.Fatal, m_Error, methodName);
            }

            return;
        }


        /// <summary>
        /// Return an email subject based on the email status.
        /// </summary>
        /// <param name="est">Email status</param>
        /// <param name="run">Run name</param>
        /// <returns>Email subject</returns>
        private string LookupSubject(EmailStatusType est, string run)
        {
            MessageID msgID = MessageID.None;
            string subject = string.Empty;            
            // The serial number fills the first placeholder of the looked-up subject and the run
            // name fills the second; m_Error is passed by ref here, so this call may overwrite the
            // last error text.
            string serialnumber = TalviTo.Gen3.Core.SystemConfiguration.QueryInstrumentSerialNumber(ref m_Error);

            string[] olist = { serialnumber, run };

            //Lookup email subject string using email status
            if (est == EmailStatusType.AbortScan) msgID = MessageID.WC50060;
            else if (est == EmailStatusType.ErrorScan) msgID = MessageID.WC50059;
            else if (est == EmailStatusType.CardScanned) msgID = MessageID.WC50081;
            else if (est == EmailStatusType.AbortPostHyb) msgID = MessageID.WC50058;
            else if (est == EmailStatusType.ErrorPostHyb) msgID = MessageID.WC50057;
            else if (est == EmailStatusType.CardPostHyb) msgID = MessageID.WC50056;
            else if (est == EmailStatusType.CardProcessed) msgID = MessageID.WC50062;
            else if (est == 0) msgID = MessageID.WC50088;   
            // Statuses with no mapped message ID fall back to a fixed subject; for example, a run
            // named R1 with an unlisted status gives Run processing update - R1.
            if (msgID == MessageID.None) subject = string.Format("Run processing update - {0}", run);
            else subject = WorkflowController.GetGen3String(WorkflowType.NanoWorkflow, msgID.ToString(), olist);
            
            return subject;
        }


        /// <summary>
        /// Returns an email body based on the email status.
        /// </summary>
        /// <param name="est">EmailStatusType email status</param>
        /// <param name="wcfRun">Run object</param>
        /// <returns>Email body</returns>
        private string LookupBody(EmailStatusType est, Run wcfRun)
        {
            const string methodName = "EmailManager.LookupBody";
            string body = string.Empty;
            string serialNo = "";
            
            if (wcfRun == null)
            {
                //should not reach here because of previous null check
                return string.Empty;
            }
            
            //Construct body based on status
            body = String.Format("<b><u>Run Details</u></b>");

            //Add bullets
            body += "<BR><UL>";

            //Name
            body += string.Format("<LI><b>Name:</b> {0}</LI>", System.Web.HttpUtility.HtmlEncode(wcfRun.Name));

            //Status
            if (((int)wcfRun.StatusInfo.Type == (int)StatusClassType.PostHybError) ||
                ((int)wcfRun.StatusInfo.Type == (int)StatusClassType.PostHybAbort) ||
                ((int)wcfRun.StatusInfo.Type == (int)StatusClassType.PostHybError) ||
                ((int)wcfRun.StatusInfo.Type == (int)StatusClassType.PostHybAbort))
            {
                // Post-hyb error and abort statuses are shown in red and all others in the default
                // color; run values are HTML-encoded because the body is sent as HTML.
                body += string.Format("<LI><b>Status:</b> <font color=\"red\">{0}</font></LI>", System.Web.HttpUtility.HtmlEncode(wcfRun.StatusInfo.Description));
            }
            else
            {
                body += string.Format("<LI><b>Status:</b> {0}</LI>", System.Web.HttpUtility.HtmlEncode(wcfRun.StatusInfo.Description));
            }

            //Created User name
            if (WorkflowController.SysConfigInfo.SecurityInfo.UserManagementEnabled == "true")
            {
                // UserManagementEnabled must equal the exact lowercase string true; any other
                // spelling, such as True, leaves out the user lines.
                body += string.Format("<LI><b>Created User:</b> {0}</LI>", System.Web.HttpUtility.HtmlEncode(wcfRun.UserInfo.Name));
            }


            //Read machine name if available
            string machineName = Environment.MachineName;
            string initiatedUser = wcfRun.InitiatedByUser;
            DateTime createdDate = wcfRun.CreatedDate;
            DateTime updatedDate = wcfRun.UpdatedDate;
            TimeSpan duration = updatedDate.Subtract(createdDate);
            // Run time is the span from creation to last update, stored as a DateTime and printed
            // as HH:mm:ss, so only the hour of day shows; for example, 26 h 30 min prints as
            // 02:30:00, and a negative span makes the constructor throw, which SendNotification
            // catches.
            DateTime runTime = new DateTime(duration.Ticks);

            #region nSpire
            string serialNumber = TalviTo.Gen3.Core.SystemConfiguration.QueryInstrumentSerialNumber(ref serialNo);
            #endregion

            if (wcfRun.SampleList == null)
            {
                // The sample list is fetched by run name and stored back on the run object, so
                // later users of wcfRun see it filled in.
                wcfRun.SampleList = m_DBProvider.GetSamplesByFilter(FilterType.RunName, wcfRun.Name);
            }
            
            if ((wcfRun.SampleList != null) && (wcfRun.SampleList.Length > 0))
            {
                Sample sample = wcfRun.SampleList[0];
                // When the first sample has a PostHybComplete history entry, its user and creation
                // time replace the run's values, so start time and run time are measured from that
                // entry to the run's last update.
                SampleHistory[] sampleHistory = m_DBProvider.GetSampleHistory(sample, StatusClassType.PostHybComplete);
                if(sampleHistory != null && sampleHistory.Length > 0)
                {
                    initiatedUser = sampleHistory[0].UserName;

                    createdDate = sampleHistory[0].CreatedDate;
                    duration = updatedDate.Subtract(createdDate);
                    runTime = new DateTime(duration.Ticks);
                }
            }

            if (WorkflowController.SysConfigInfo.SecurityInfo.UserManagementEnabled == "true")
            {
                body += string.Format("<LI><b>Initiated By User:</b> {0}</LI>", System.Web.HttpUtility.HtmlEncode(initiatedUser));
            }

            body += string.Format("<LI><b>Start Time:</b> {0}</LI>", createdDate.ToString("yyyyMMdd HH:mm:ss"));
            body += string.Format("<LI><b>Completed Time:</b> {0}</LI>", updatedDate.ToString("yyyyMMdd HH:mm:ss"));
            body += string.Format("<LI><b>Run Time:</b> {0}</LI>", runTime.ToString("HH:mm:ss"));

            if (wcfRun.InstrumentInfo != null && !String.IsNullOrEmpty(wcfRun.InstrumentInfo.Name))
            {
                // A non-empty instrument name on the run replaces the local machine name here; the
                // results link below still uses Environment.MachineName.
                machineName = wcfRun.InstrumentInfo.Name;
            }
            
            body += string.Format("<LI><b>Instrument Name:</b> {0}</LI>", System.Web.HttpUtility.HtmlEncode(machineName));
            // The serial number line is left out when the query returns null or an empty string.
            if (!string.IsNullOrEmpty(serialNumber))
            {
               body += string.Format("<LI><b>Serial #:</b> {0}</LI>", System.Web.HttpUtility.HtmlEncode(serialNumber));

            }
            
            //Close bullets
            body += "</UL><BR>";
            
            try
            {
                // WebLinkRunResults is used as a composite format string, with {0} receiving the
                // local machine name and {1} the URL-encoded run name; a malformed pattern throws
                // FormatException, which is caught below, and the body is then returned without
                // the link.
                string format = string.Format("{0}", WorkflowController.SysConfigInfo.WorkflowServiceInfo.WebLinkRunResults);
                string dynamicWeblink = string.Format(format, Environment.MachineName, System.Web.HttpUtility.UrlEncode(wcfRun.Name));
                string reportLinkText = String.Empty;
                string statusMsg = String.Empty;
                string[] olist = { dynamicWeblink };

                // Both strings are looked up before the status test; the status message is
                // appended only for PostHybError runs, and always ahead of the link text.
                statusMsg = WorkflowController.GetGen3String(WorkflowType.NanoWorkflow, MessageID.WC50063.ToString(), null);
                reportLinkText = WorkflowController.GetGen3String(WorkflowType.NanoWorkflow, MessageID.WC50061.ToString(), olist);

                //Before appending the link, append the status message for runs that ended in error
                if (((int)wcfRun.StatusInfo.Type == (int)StatusClassType.PostHybError) || ((int)wcfRun.StatusInfo.Type == (int)StatusClassType.PostHybError))
                {
                    body += statusMsg;

                }

                body += reportLinkText;
            }
            catch (System.Exception ex)
            {
                m_Error = ex.ToString();
                this.LogMessage(MessageType.Fatal, m_Error, methodName);
            }
            // Returns the body built so far even when the link section failed.
            return body;
        }
        #endregion Private Methods
    }
}
