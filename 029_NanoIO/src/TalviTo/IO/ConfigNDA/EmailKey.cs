/*
 * Holds mail delivery settings as public fields: the addresses, the subject, the SMTP server
 * details, and integer flags such as EnableSSL, Status and Timeout. A copy constructor duplicates
 * an instance.
 */
namespace TalviTo.IO.ConfigNDA
{
    public class EmailKey
    {
        public string AddressBCC;
        public string AddressCC;
        public string AddressFrom;
        public string AddressTest;
        public string AddressTo;
        public string Subject;
        public int AsyncSync;
        public int EnableSSL;
        public int Status;
        public int Timeout;
        public string SMTPDomain;
        public string SMTPPwd;
        public string SMTPServer;
        public string SMTPUser;
        public int SMTPPort;

        /// <summary>
        /// Only EnableSSL is set here, and it is set to the value it would have anyway; all strings
        /// start null and the other integers start at 0.
        /// </summary>
        public EmailKey()
        {
            EnableSSL = 0;
        }

        /// <summary>
        /// Copies all fifteen fields one by one. Every field is a string or an int, so the copy
        /// shares no mutable state with src.
        /// </summary>
        public EmailKey(EmailKey src)
        {
            AddressBCC   = src.AddressBCC;
            AddressCC    = src.AddressCC;
            AddressFrom  = src.AddressFrom;
            AddressTest  = src.AddressTest;
            AddressTo    = src.AddressTo;
            AsyncSync    = src.AsyncSync;
            EnableSSL    = src.EnableSSL;
            SMTPDomain   = src.SMTPDomain;
            SMTPPwd      = src.SMTPPwd;
            SMTPPort     = src.SMTPPort;
            SMTPServer   = src.SMTPServer;
            SMTPUser     = src.SMTPUser;
            Status       = src.Status;
            Subject      = src.Subject;
            Timeout      = src.Timeout;
        }
	}
}
