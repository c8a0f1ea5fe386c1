using System;
using System.Net;
using System.Net.Mail;

namespace TalviTo.Net
{
    /// <summary>
    /// Class for sending email.
    /// </summary>
    public class NanoEmailClient:IDisposable
    {
        private bool disposed = false;
        private string m_Error;
        private string m_HostName;
        private string m_User;
        private string m_Pwd;
        private int m_Port;
        private int m_TimeOut;
        private bool m_SendAsync;
        private bool m_EnableSSL;
        private SecurityProtocolType m_SecurityProtocol;


        public NanoEmailClient()
        {
            // This constructor starts Error as an empty string. The other constructor leaves it
            // null until a failure.
            m_Error = "";
            m_EnableSSL = false;
            m_SendAsync = false;
            // This is the default TLS mask; it only takes effect when EnableSSL is true.
            m_SecurityProtocol = SecurityProtocolType.Tls12 | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls;
        }

        public NanoEmailClient(string sHostname, int nPort, int nTimeOut, bool bSendAsync)
        {
            m_HostName = sHostname;            
            m_Port = nPort;
            m_TimeOut = nTimeOut;
            m_SendAsync = bSendAsync;
            m_SecurityProtocol = SecurityProtocolType.Tls12 | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls;
        }

        /// <summary>
        /// Nothing is held to release; this only records the disposed state.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!this.disposed)
            {
                disposed = true;
            }
        }

        public void Close()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        public void Dispose()
        {
            Close();
        }

        //--------------------------------------------------------------
        //Public properties
        public string Error
        {
            get
            {
                return m_Error;
            }
        }

        public string HostName
        {
            get
            {
                return m_HostName;
            }
            set
            {
                m_HostName = value;
            }
        }

        public string User
        {
            get
            {
                return m_User;
            }
            set
            {
                m_User = value;
            }
        }

        public string Pwd
        {
            get
            {
                return m_Pwd;
            }
            set
            {
                m_Pwd = value;
            }
        }

        public int Port
        {
            get
            {
                return m_Port;
            }
            set
            {
                m_Port = value;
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

        public bool SendAsync
        {
            get
            {
                return m_SendAsync;
            }
            set
            {
                m_SendAsync = value;
            }
        }

        public bool EnableSSL
        {
            get
            {
                return m_EnableSSL;
            }
            set
            {
                m_EnableSSL = value;
            }
        }

        public SecurityProtocolType SecurityProtocol
        {
            get
            {
                return m_SecurityProtocol;
            }
            set
            {
                m_SecurityProtocol = value;
            }
        }

        //--------------------------------------------------------------
        
        /// <summary>
        /// Sends email.
        /// </summary>
        /// <param name="fromAddress">From email address.</param>
        /// <param name="toAddresses">To email address. For multiple addresses, separate by a ';'.</param>
        /// <param name="ccAddresses">CC email address. For multiple addresses, separate by a ';'.</param>
        /// <param name="bccAddresses">BCC email address. For multiple addresses, separate by a ';'.</param>
        /// <param name="sSubject">Email subject.</param>
        /// <param name="sBody">Email body.</param>
        /// <param name="sAttachments">File locations for the files to be attached.</param>
        /// <returns>true for success, false for failure.</returns>
        public bool Send(string fromAddress, string toAddresses, string ccAddresses, string bccAddresses, string sSubject, string sBody, string sAttachments)
        {
            try
            {                
                if(String.IsNullOrEmpty(m_HostName))
                {
                    m_Error = String.Format("Hostname cannot be empty");
                    return false;
                }
                else if(String.IsNullOrEmpty(toAddresses))
                {
                    m_Error = String.Format("To address list cannot be empty");
                    return false;
                }

                /////////////////////////////////////////////////////////////////////////////
                MailMessage oMail = new MailMessage();
                bool bMailHandedOff = false;
                try
                {                    
                    //Add To Addresses                 
                    if (toAddresses != null)
                    {
                        toAddresses = toAddresses.Trim();
                        if (toAddresses.Length != 0)
                        {
                            // Entries are neither trimmed nor filtered. A trailing ';' yields an
                            // empty entry, new MailAddress throws on it, and Send returns false.
                            string[] sAddresses = toAddresses.Split(new Char[] { ';' });
                            foreach (string sAdd in sAddresses)
                            {
                                oMail.To.Add(new MailAddress(sAdd));
                            }
                        }
                    }

                    //Add CC Addresses                 
                    if (ccAddresses != null)
                    {
                        ccAddresses = ccAddresses.Trim();
                        if (ccAddresses.Length != 0)
                        {
                            string[] sAddresses = ccAddresses.Split(new Char[] { ';' });
                            foreach (string sAdd in sAddresses)
                            {
                                oMail.CC.Add(new MailAddress(sAdd));
                            }
                        }
                    }

                    //Add BCC Addresses                 
                    if (bccAddresses != null)
                    {
                        bccAddresses = bccAddresses.Trim();
                        if (bccAddresses.Length != 0)
                        {
                            string[] sAddresses = bccAddresses.Split(new Char[] { ';' });
                            foreach (string sAdd in sAddresses)
                            {
                                oMail.Bcc.Add(new MailAddress(sAdd));
                            }
                        }
                    }

                    //Set From
                    MailAddress mailFrom = new MailAddress(fromAddress);
                    oMail.From = mailFrom;

                    //Set Subject
                    oMail.Subject = sSubject;

                    //Set IsBodyHtml
                    oMail.IsBodyHtml = true;

                    //Set Body
                    oMail.Body = sBody;
                    oMail.Priority = MailPriority.High;

                    //Set Attachments
                    if (sAttachments != null)
                    {
                        sAttachments = sAttachments.Trim();
                        if (sAttachments.Length != 0)
                        {
                            string[] sFile = sAttachments.Split(new Char[] { ';' });
                            foreach (string sFileName in sFile)
                            {
                                // Each attachment opens its file, and a missing path throws and
                                // fails the whole send. Disposing the message releases the files.
                                oMail.Attachments.Add(new Attachment(sFileName));
                            }
                        }
                    }
                    /////////////////////////////////////////////////////////////////////////                    
                    SmtpClient smtpClient = new SmtpClient(m_HostName, m_Port);
                    smtpClient.DeliveryMethod = SmtpDeliveryMethod.Network;
                    smtpClient.EnableSsl = m_EnableSSL;
                    // Without SSL the process's default credentials are sent and User and Pwd are
                    // ignored. With SSL the lines below replace them with User and Pwd.
                    smtpClient.UseDefaultCredentials = !m_EnableSSL;
                    if (m_EnableSSL)
                    {
                        smtpClient.UseDefaultCredentials = false;
                        smtpClient.Credentials = new NetworkCredential(m_User, m_Pwd);
                       
                        // ServicePointManager.SecurityProtocol is process-wide. This changes the
                        // allowed TLS versions for every later connection in the process, not just
                        // this client.
                        ServicePointManager.SecurityProtocol = m_SecurityProtocol;
                    }

                    if (m_SendAsync)
                    {
                        // In async mode the message is disposed here once sending finishes. The
                        // finally block skips it so it is not released mid-send. Errors reach
                        // Error later, from another thread, after Send has already returned true.
                        smtpClient.SendCompleted += (sender, e) =>
                        {
                            if (e.Error != null)
                            {
                                m_Error = String.Format("Failed to send email - {0}", e.Error.Message);
                            }
                            oMail.Dispose();
                        };
                        smtpClient.SendAsync(oMail, null);
                        // This is set only after SendAsync returns. If SendAsync throws, the
                        // finally block still disposes the message.
                        bMailHandedOff = true;
                    }
                    else
                    {
                        // TimeOut, in milliseconds, is applied only on the synchronous path.
                        smtpClient.Timeout = m_TimeOut;
                        smtpClient.Send(oMail);
                    }
                }
                finally
                {
                    if (!bMailHandedOff)
                    {
                        oMail.Dispose();
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                // Any failure while building or sending the mail ends here with Error set,
                // including bad addresses.
                m_Error = String.Format("Failed to send email - {0}", ex.Message);
                return false;
            }
        }
    }
}
