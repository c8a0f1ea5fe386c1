using System;
using System.Collections.Generic;
using System.Net.Mail;
using System.Net;
using System.ComponentModel;
using System.IO;

namespace TalviTo.Net
{    
    /// <summary>
    /// Pairs a message with its attachment paths so both travel through SendAsync as one user
    /// state.
    /// </summary>
    public class NanoMailMessage
    {
        private List<string> m_AttachmentPaths;
        private MailMessage m_MailMessage;
        private object mylock = new object();

        public NanoMailMessage(MailMessage mm, List<string> attachmentPaths)
        {
            m_MailMessage = mm;
            m_AttachmentPaths = attachmentPaths;
        }

        public List<string> AttachmentPaths
        {
            get
            {
                // The lock covers only reading and replacing the list reference. The list's
                // contents and MailMessage are not guarded.
                lock (mylock)
                {
                    return m_AttachmentPaths;
                }
            }

            set
            {
                lock (mylock)
                {
                    m_AttachmentPaths = value;
                }                
            }
        }       

        public MailMessage MailMessage
        {
            get
            {                
                return m_MailMessage;
            }

            set
            {                
                m_MailMessage = value;
            }
        }       
    }

    public class NanoEmailManager : IDisposable
    {
        private SmtpClient m_SmtpClient;
        private string m_Error;
        private bool m_IsDisposed;
        private string m_Username;
        private string m_Password;
        private string m_Domain;
        private string m_FromMailAddress;
        private string m_ToMailAddress;
        private string m_CcMailAddress;
        private string m_BccMailAddress;
        private string m_Subject;
        private MailPriority m_MailPriority;
        private bool m_IsMailBodyHtml = true;
        private int m_TimeOut = 15000;

        public event SendCompletedEventHandler SendCompleted;

        public NanoEmailManager(string host, int port, 
                                string username, string password, string domain,
                                bool enableSsl, SecurityProtocolType secPtl)
        {
            // Credentials and TLS settings are fixed here. Later changes to Username, Password or
            // Domain are not copied to the SmtpClient.
            InitializeSmtpClient(host, port, username, password, domain, enableSsl, secPtl);
        }

        //-----------------------------------------------------------
        public string Username
        {
            get
            {
                return m_Username;
            }

            set
            {
                m_Username = value;
            }
        }

        public string Password
        {
            get
            {
                return m_Password;
            }

            set
            {
                m_Password = value;
            }
        }

        public string Domain
        {
            get
            {
                return m_Domain;
            }

            set
            {
                m_Domain = value;
            }
        }

        public string FromMailAddress
        {
            get
            {
                return m_FromMailAddress;
            }

            set
            {
                m_FromMailAddress = value;
            }
        }

        public string ToMailAddress
        {
            get
            {
                return m_ToMailAddress;
            }

            set
            {
                m_ToMailAddress = value;
            }
        }

        public string CcMailAddress
        {
            get
            {
                return m_CcMailAddress;
            }

            set
            {
                m_CcMailAddress = value;
            }
        }

        public string BccMailAddress
        {
            get
            {
                return m_BccMailAddress;
            }

            set
            {
                m_BccMailAddress = value;
            }
        }

        public string Subject
        {
            get
            {
                return m_Subject;
            }

            set
            {
                m_Subject = value;
            }
        }        

        public MailPriority MailPriority
        {
            get
            {
                return m_MailPriority;
            }

            set
            {
                m_MailPriority = value;
            }
        }

        public bool IsMailBodyHtml
        {
            get
            {
                return m_IsMailBodyHtml;
            }

            set
            {
                m_IsMailBodyHtml = value;
            }
        }

        public int TimeOut
        {
            get
            {
                return m_TimeOut;
            }

            set
            {
                m_TimeOut = value;
            }
        }

        public string Error
        {
            get
            {
                return m_Error;
            }
        }        
        //-----------------------------------------------------------

        protected virtual void Dispose(bool isDisposing)
        {
            // This only records the disposed state, so repeated calls are harmless.
            if (!m_IsDisposed)
            {
                m_IsDisposed = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }


        /// <summary>
        /// Send email.
        /// </summary>
        /// <param name="nmm">See <see cref="NanoMailMessage"/></param>
        /// <returns>true for success, false for failure.</returns>
        public bool SendMessage(NanoMailMessage nmm)
        {
            try
            {                
                if (m_SmtpClient == null)
                {
                    m_Error = "Invalid SmtpClient object.";
                    return false;
                }
                if (nmm == null)
                {
                    m_Error = "Invalid NanoMailMessage object.";
                    return false;
                }
                if (nmm.MailMessage == null)
                {
                    m_Error = "Invalid MailMessage object.";
                    return false;
                }
                // TimeOut is in milliseconds (default 15000, i.e. 15 s) and is applied per
                // synchronous send. The async path does not set it.
                m_SmtpClient.Timeout = m_TimeOut;
                try
                {
                    m_SmtpClient.Send(nmm.MailMessage);
                }
                finally
                {
                    // The message is disposed whether or not Send succeeds, so the same
                    // NanoMailMessage cannot be sent twice.
                    nmm.MailMessage.Dispose();
                }

                return true;
            }
            catch (Exception ex)
            {
                // ToString includes the stack trace and inner exceptions, so Error can be long.
                m_Error = "NanoEmailManager.SendMessage: " + ex.ToString();
                return false;
            }
        }

        /// <summary>
        /// Send email.
        /// </summary>
        /// <param name="emailAddressList">array of to addresses.</param>
        /// <param name="subjectText">See <see cref="Subject"/></param>
        /// <param name="bodyText">Body of the email message.</param>
        /// <param name="attachmentPath">Full path to the attachment.</param>
        /// <returns>true for success, false for failure.</returns>
        public bool SendMessage(string[] emailAddressList, string subjectText, string bodyText, string attachmentPath)
        {
            // A null or empty path means the mail has no attachments.
            List<string> attachmentPaths = null;
            if (!string.IsNullOrEmpty(attachmentPath))
            {
                attachmentPaths = new List<string>();
                attachmentPaths.Add(attachmentPath);
            }
            NanoMailMessage nmm = CreateMailMessage(emailAddressList, subjectText, bodyText, attachmentPaths);
            if (nmm == null)
            {
                return false;
            }
            return SendMessage(nmm);
        }

        /// <summary>
        /// Send email.
        /// </summary>
        /// <param name="emailAddressList">See <see cref="ToMailAddress"/></param>
        /// <param name="subjectText">See <see cref="Subject"/></param>
        /// <param name="bodyText">See <see cref="IsMailBodyHtml"/></param>
        /// <param name="fromMailAddress">From email address.</param>
        /// <param name="mailPriority">See <see cref="MailPriority"/></param>
        /// <param name="isMailBodyHtml">true if body text will be HTML, false otherwise.</param>
        /// <returns>true for success, false for failure.</returns>
        public bool SendMessage(string[] emailAddressList, 
                                string subjectText, 
                                string bodyText, 
                                string fromMailAddress, 
                                MailPriority mailPriority, 
                                bool isMailBodyHtml)
        {    
            NanoMailMessage nmm = CreateMailMessage(emailAddressList, subjectText, bodyText, null);
            if (nmm == null || nmm.MailMessage == null)
            {
                return false;
            }

            // This runs outside any try, so a null or malformed fromMailAddress throws to the
            // caller instead of setting Error. These lines override the From, Priority and
            // IsBodyHtml that CreateMailMessage took from the properties.
            nmm.MailMessage.From = new MailAddress(fromMailAddress);
            nmm.MailMessage.Priority = mailPriority;
            nmm.MailMessage.IsBodyHtml = isMailBodyHtml;

            return SendMessage(nmm);
        }

        //-------------------------------------

        /// <summary>
        /// Send email asynchronously.
        /// </summary>
        /// <param name="nmm">See <see cref="NanoMailMessage"/></param>
        /// <returns>true for success, false for failure.</returns>
        public bool SendMessageAsync(NanoMailMessage nmm)
        {
            try
            {                
                if (m_SmtpClient == null)
                {
                    m_Error = "Invalid SmtpClient object.";
                    return false;
                }
                if (nmm == null)
                {
                    m_Error = "Invalid NanoMailMessage object.";
                    return false;
                }
                if (nmm.MailMessage == null)
                {
                    m_Error = "Invalid MailMessage object.";
                    return false;
                }                                                
                // nmm is passed as the user state so SendCompletedEventHandler can find and
                // dispose the message. Returning true only means the send started. SmtpClient
                // allows one pending send, so a second call before completion throws and returns
                // false here.
                m_SmtpClient.SendAsync(nmm.MailMessage, nmm);

                return true;
            }
            catch (Exception ex)
            {
                m_Error = "NanoEmailManager.SendMessageAsync: " + ex.ToString();
                return false;
            }        
        }

        /// <summary>
        /// Send email asynchronously.
        /// </summary>
        /// <param name="emailAddressList">array of to addresses.</param>
        /// <param name="subjectText">See <see cref="Subject"/></param>
        /// <param name="bodyText">Body of the email message.</param>
        /// <param name="attachmentPaths">Full paths to the attachments.</param>
        /// <returns>true for success, false for failure.</returns>
        public bool SendMessageAsync(string[] emailAddressList, string subjectText, string bodyText, List<string> attachmentPaths)
        {
            NanoMailMessage nmm = CreateMailMessage(emailAddressList, subjectText, bodyText, attachmentPaths);
            if (nmm == null)
            {
                return false;
            }
            return SendMessageAsync(nmm);
        }

        /// <summary>
        /// Send email asynchronously.
        /// </summary>
        /// <param name="emailAddressList">array of to addresses.</param>
        /// <param name="subjectText">See <see cref="Subject"/></param>
        /// <param name="bodyText">Body of the email message.</param>
        /// <param name="attachmentPath">Full path to the attachment.</param>
        /// <returns>true for success, false for failure.</returns>
        public bool SendMessageAsync(string[] emailAddressList, string subjectText, string bodyText, string attachmentPath)
        {
            List<string> attachmentPaths = null;
            if (!string.IsNullOrEmpty(attachmentPath))
            {
                attachmentPaths = new List<string>();
                attachmentPaths.Add(attachmentPath);
            }
            NanoMailMessage nmm = CreateMailMessage(emailAddressList, subjectText, bodyText, attachmentPaths);
            if (nmm == null)
            {
                return false;
            }
            return SendMessageAsync(nmm);
        }
        //-------------------------------------

        private void InitializeSmtpClient(string host, int port, 
                                        string username, string password, string domain, 
                                        bool enableSsl, SecurityProtocolType secPtl)
        {
            m_SmtpClient = new SmtpClient();
            m_SmtpClient.Host = host;
            m_SmtpClient.Port = port;
            m_SmtpClient.EnableSsl = enableSsl;
            m_SmtpClient.DeliveryMethod = SmtpDeliveryMethod.Network;
            // Without SSL the process's default credentials are used, and username, password and
            // domain are ignored.
            m_SmtpClient.UseDefaultCredentials = !enableSsl;

            if (enableSsl)
            {
                m_SmtpClient.Credentials = new NetworkCredential(username, password, domain);

                // ServicePointManager.SecurityProtocol is process-wide, so secPtl applies to every
                // later connection in the process.
                ServicePointManager.SecurityProtocol = secPtl;
            }

            // This is subscribed once per manager, so every async send completion passes through
            // it.
            m_SmtpClient.SendCompleted += new SendCompletedEventHandler(SendCompletedEventHandler);
        }

        private NanoMailMessage CreateMailMessage(string[] emailAddressList, 
                                                    string subjectText, 
                                                    string bodyText, 
                                                    List<string> attachmentPaths)
        {
            if (emailAddressList == null)
            {
                m_Error = "NanoEmailManager.CreateMailMessage: Invalid email address list.";
                return null;
            }
            MailMessage mailMessage = new MailMessage();
            if (!AddRecipientAddressCollection(mailMessage, emailAddressList))
            {                
                return null;
            }

            // Without a FromMailAddress, From stays unset here.
            if (!string.IsNullOrEmpty(m_FromMailAddress))
            {
                mailMessage.From = new MailAddress(m_FromMailAddress);
            }
            mailMessage.Subject = subjectText;
            mailMessage.Body = bodyText;
            mailMessage.Priority = m_MailPriority;
            mailMessage.IsBodyHtml = m_IsMailBodyHtml;
    
            NanoMailMessage nmm = null;
            if (attachmentPaths != null && attachmentPaths.Count > 0)
            {   
                foreach (string path in attachmentPaths)
                {                    
                    // Paths that do not exist are skipped silently, so the mail can go out with
                    // fewer attachments than requested. nmm still keeps the full path list.
                    if (File.Exists(path))
                    {
                        Attachment attachment = new Attachment(path);
                        mailMessage.Attachments.Add(attachment);
                    }
                }
                //Keep for disposal after email is sent asynchronously.
                nmm = new NanoMailMessage(mailMessage,attachmentPaths);
            }
            else
            {
                nmm = new NanoMailMessage(mailMessage, null);
            }

            return nmm;
        }
        
        private bool AddRecipientAddressCollection(MailMessage mailMessage, string[] emailAddressList)
        {
            if (mailMessage == null)
            {
                return false;
            }

            if (emailAddressList == null)
            {
                return false;
            }

            try
            {
                foreach (string emailAddress in emailAddressList)
                {
                    // Null or empty entries are skipped, so a list made only of these yields a
                    // message with no recipient.
                    if (!string.IsNullOrEmpty(emailAddress))
                    {
                        // MailAddressCollection.Add parses the string and accepts several
                        // comma-separated addresses. A malformed one throws, leaving earlier
                        // addresses added and failing the whole call.
                        mailMessage.To.Add(emailAddress);
                    }
                }

                return true;
            }
            catch (Exception ex)
            {
                m_Error = "NanoEmailManager.AddRecipientAddressCollection: " + ex.ToString();
                return false;
            }
        }

        private void SendCompletedEventHandler(object sender, AsyncCompletedEventArgs e)
        {
            // The delegate is copied first so an unsubscribe on another thread cannot null it
            // between the check and the call.
            var handler = SendCompleted;
            try
            {                
                if (e == null)
                {
                    return;
                }
                // Only SendMessageAsync supplies a user state, and it is always a NanoMailMessage.
                // Any other state throws here, is caught, and subscribers are still notified.
                NanoMailMessage nmm = (NanoMailMessage)e.UserState;
                if (nmm == null)
                {
                    return;
                }
                if (nmm.MailMessage == null)
                {
                    return;
                }

                string subject = nmm.MailMessage.Subject;
                if (e != null && e.Error != null)
                {
                    m_Error = string.Format("Error occurred when sending mail [{0}]: {1}", subject, e.Error.ToString());
                }
                // Disposing releases the attachment files opened in CreateMailMessage.
                nmm.MailMessage.Dispose();
            }
            catch (Exception ex)
            {
                m_Error = ex.ToString();
            }
            finally
            {
                // Subscribers get the original event args in every case: completion, cancel,
                // error, early return or exception.
                if (handler != null)
                {
                    handler(this, e);
                }
            }
        }        
    }
}
