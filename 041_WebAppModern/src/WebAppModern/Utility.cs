/*
 * Reads settings from appSettings with fixed defaults, builds version and instrument labels from
 * the database's system information, and checks email address format. Every setting is looked up
 * on each call.
 */
using System;
using System.Configuration;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using TalviTo.Gen3.Services.SampleTrackingMgr;

namespace WebAppModern
{
    public class Utility
    {
        /// <summary>
        /// A boolean setting counts as on only for the exact lowercase text true. A missing key,
        /// True or 1 all give false.
        /// </summary>
        public static bool UserDefinedFOV()
        {
            return ((System.Configuration.ConfigurationManager.AppSettings["UserDefinedFOV"] != null) && ((System.Configuration.ConfigurationManager.AppSettings["UserDefinedFOV"] == "true")));
        }

        public static bool AdvancedLogDownload()
        {
            return ((System.Configuration.ConfigurationManager.AppSettings["AdvancedLogDownload"] != null) && ((System.Configuration.ConfigurationManager.AppSettings["AdvancedLogDownload"] == "true")));
        }

        public static bool DisplayErrorDetail()
        {
            return ((System.Configuration.ConfigurationManager.AppSettings["DisplayErrorDetail"] != null) && ((System.Configuration.ConfigurationManager.AppSettings["DisplayErrorDetail"] == "true")));
        }
        
        /// <summary>
        /// A missing key gives 194. A value that is present but not a whole number makes
        /// Convert.ToInt32 throw FormatException.
        /// </summary>
        public static int DefaultFOV()
        {
            int defaultFov = 194;
            if (System.Configuration.ConfigurationManager.AppSettings["DefaultFOV"] != null)
            {
                defaultFov = Convert.ToInt32(System.Configuration.ConfigurationManager.AppSettings["DefaultFOV"]);
            }
            return defaultFov;
        }

        public static string LockServiceHost()
        {
            string host = "localhost";

            if (System.Configuration.ConfigurationManager.AppSettings["LockServiceHost"] != null)
            {
                host = System.Configuration.ConfigurationManager.AppSettings["LockServiceHost"];
            }

            return host;
        }

        public static int LockServicePort()
        {
            // Falls back to 8090 when the key is absent. The same Convert.ToInt32 rule as
            // DefaultFOV applies.
            int port = 8090;
            if (System.Configuration.ConfigurationManager.AppSettings["LockServicePort"] != null)
            {
                port = Convert.ToInt32(System.Configuration.ConfigurationManager.AppSettings["LockServicePort"]);
            }
            return port;
        }
        
        public static bool RecipientDefaultReceiveData()
        {
            bool defaultRec = false;
            if (System.Configuration.ConfigurationManager.AppSettings["RecipientDefaultReceiveData"] != null)
            {
                defaultRec = (System.Configuration.ConfigurationManager.AppSettings["RecipientDefaultReceiveData"] == "true" ? true : false);
            }
            return defaultRec;
        }

        public static string CurrentVersion
        {
            get
            {
                // Gives VERSION followed by the software version, or VERSION ERR when no system
                // information is returned. Database exceptions are not caught here.
                string ver = "VERSION ";
                var info = ServiceLocator.Instance.Database.GetSystemInformation();

                if (info != null)
                {
                    ver += info.SoftwareVersion;
                }
                else
                {
                    ver += "ERR";
                }

                return ver;
            }
        }

        public static string InstrumentName
        {
            get
            {
                string ver = string.Empty;

                // Unlike CurrentVersion, any exception yields ERROR, and missing system
                // information yields an empty string.
                try
                {
                    var info = ServiceLocator.Instance.Database.GetSystemInformation();
                    if (info != null)
                    {
                        ver = info.Name;
                    }
                    return ver;
                }
                catch
                {
                    ver = "ERROR";
                    return ver;
                }
            }
        }

        public static bool ValidEmail(string email)
        {
            bool valid = false;
            if (!string.IsNullOrEmpty(email) &&
                System.Text.RegularExpressions.Regex.IsMatch(email, @"\w+([-+.]\w+)*@\w+([-.]\w+)*\.\w+([-.]\w+)*")
                && !System.Text.RegularExpressions.Regex.IsMatch(email, @"\s+(?=([^""]*""[^""]*"")*[^""]*$)"))
            {
                valid = true;
            }
            return valid;
        }
    }
}
