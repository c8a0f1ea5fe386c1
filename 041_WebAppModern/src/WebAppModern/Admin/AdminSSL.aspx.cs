/*
 * Shows and changes the web site's HTTP and HTTPS bindings and its SSL certificate from an admin
 * page, using an SSL helper over the IIS ServerManager. LoadForm reads the site's current bindings
 * and sets which enable/disable buttons are shown. A button click or certificate upload does not
 * change IIS directly: DelayedAction only records the protocol, operation name and redirect URL in
 * hidden fields and swaps the visible panels. The static ExeSiteChange web method does the binding
 * work, taking the protocol and the operation name that DelayedAction stored with op.ToString().
 */
using System;
using Microsoft.Web.Administration;
using Binding = Microsoft.Web.Administration.Binding;
using Telerik.Web.UI;
using System.IO;
using System.Web.Services;
using System.Web.UI.WebControls;
using TalviTo.Gen3.Core;


namespace WebAppModern.Admin
{
    public class AdminSSL : AuthPage
    {
        protected Panel pnlChangeSite;
        protected HiddenField hdnRedirectURL;
        protected HiddenField hdnOperationProtocol;
        protected HiddenField hdnOperationMethod;
        protected Panel pnlInProcess;
        protected Label StatusLabel;
        protected Panel pnlMain;
        protected Label lblUnsecureSite;
        protected Label lblUnsecureStatus;
        protected Button btnEnableUnsecureSite;
        protected Button btnDisableUnsecureSite;
        protected Label lblSecureSite;
        protected Label lblCertStatus;
        protected Button btnDisableSecureSite;
        protected Label lblCertPassword;
        protected RadTextBox txtCertPassword;
        protected RadAsyncUpload btnUploadCert;
        protected Panel pnlCertStatus;
        protected Label lblCertResult;
        protected Label lblClientError;

        protected void Page_Load(object sender, EventArgs e)
        {
            if (!Page.IsPostBack)
            {
                this.LoadForm();
            }
        }

        /// <summary>
        /// Starts every control in the "site not found" state, then turns controls on from the
        /// bindings the site actually has. A site with only an https binding ends with the
        /// enable-unsecure button shown and the disable-secure button disabled. A site with both
        /// bindings ends with both disable buttons enabled.
        /// </summary>
        private void LoadForm()
        {
            // set initial text assuming an error in locating the site
            this.lblUnsecureStatus.Text = "Unavailable";
            this.btnEnableUnsecureSite.Visible = false;
            this.btnEnableUnsecureSite.Enabled = false;
            this.btnDisableUnsecureSite.Visible = false;
            this.btnDisableUnsecureSite.Enabled = false;
            this.btnDisableSecureSite.Enabled = false;
            this.lblCertStatus.Text = "Unavailable"; 
            this.btnUploadCert.Enabled = false;

            SSL ssl = new SSL();
            ServerManager mgr = new ServerManager();
            Site site = ssl.OpenSite(mgr);
            // A null site leaves the "Unavailable" defaults from above in place, and certificate
            // upload stays disabled.
            if (site != null)
            {
                // assume item is available since we can locate the site
                this.btnEnableUnsecureSite.Enabled = true;
                this.btnEnableUnsecureSite.Visible = true;
                this.btnUploadCert.Enabled = true;

                // check bindings to see what is enabled
                foreach (Binding item in site.Bindings)
                {
                    // Each http binding hides the enable button and shows the disable button; an
                    // https binding only turns on the disable-secure button.
                    if (item.Protocol == "http")
                    {
                        this.lblUnsecureStatus.Text = "Running";
                        
                        this.btnEnableUnsecureSite.Visible = false;
                        this.btnEnableUnsecureSite.Enabled = false;
                        this.btnDisableUnsecureSite.Enabled = true;
                        this.btnDisableUnsecureSite.Visible = true;
                    }
                    else if (item.Protocol == "https")
                    {
                        this.btnDisableSecureSite.Enabled = true;
                        this.btnDisableSecureSite.Visible = true;
                    }
                }

                // ensure the proper button display if neither are present
                if (this.btnEnableUnsecureSite.Visible)
                {
                    this.btnDisableSecureSite.Enabled = false;
                }
                // Disable-secure still disabled means no https binding was found, so http is the
                // only binding and may not be removed either.
                if (!this.btnDisableSecureSite.Enabled)
                {
                    this.btnDisableUnsecureSite.Enabled = false;
                }

                // The certificate status only changes from "Unavailable" when the site was found
                // and GetCert returns a certificate.
                if (ssl.GetCert() != null)
                {
                    this.lblCertStatus.Text = "Installed";
                }
            }
        }

        /// <summary>
        /// Reads the uploaded file into memory, replaces the installed certificate with it, and
        /// then queues an https AddBinding through DelayedAction. If the site cannot be opened,
        /// nothing happens and the status panel stays hidden.
        /// </summary>
        protected void uplCert_FileUploaded(object sender, FileUploadedEventArgs e)
        {
            this.pnlCertStatus.Visible = false;

            SSL ssl = new SSL();
            ServerManager mgr = new ServerManager();
            Site site = ssl.OpenSite(mgr);
            if (site != null)
            {
                try
                {
                    // populate byte array
                    byte[] bytes;
                    using (MemoryStream stream = new MemoryStream())
                    {
                        e.File.InputStream.CopyTo(stream);
                        bytes = stream.ToArray();
                    }

                    // An empty upload throws here, so the catch below shows the error panel and no
                    // certificate is removed.
                    if (bytes.Length > 0)
                    {
                        // remove the binding and cert
                        ssl.RemoveCert();

                        // install new cert
                        ssl.AddCert(bytes, this.txtCertPassword.Text);
                    }
                    else
                    {
                        throw new Exception("No data found in uploaded certificate.");
                    }

                    DelayedAction("https", SSL.Operation.AddBinding);
                }
                catch (Exception ex)
                {
                    this.pnlCertStatus.Visible = true;
                    Global.LogException(ex);
                    this.lblCertResult.Text = "Error receiving certificate";
                }
            }
        }

        protected void btnEnableUnsecureSite_Click(object sender, EventArgs e)
        {
            DelayedAction("http", SSL.Operation.AddBinding);
        }

        protected void btnDisableUnsecureSite_Click(object sender, EventArgs e)
        {
            DelayedAction("http", SSL.Operation.RemoveBinding);
        }

        protected void btnDisableSecureSite_Click(object sender, EventArgs e)
        {
            DelayedAction("https", SSL.Operation.RemoveBinding);
        }

        /// <summary>
        /// Only sets up the pending change and never calls IIS itself; the main panel is hidden
        /// while the change panels are shown.
        /// </summary>
        private void DelayedAction(string Protocol, SSL.Operation op)
        {
            // set the necessary fields and display will maintain for transition
            this.hdnOperationMethod.Value = op.ToString();
            this.hdnOperationProtocol.Value = Protocol;
            this.hdnRedirectURL.Value = this.Request.Url.OriginalString;

            if (op == SSL.Operation.RemoveBinding)
            {
                if (this.CurrentProtocol() == "https" && Protocol == "https")
                {
                    // going to the unsecure site after this is done so change the URL
                    this.hdnRedirectURL.Value = this.Request.Url.OriginalString.Replace("https", "http");
                }
                else if (this.CurrentProtocol() == "http" && Protocol == "http")
                {
                    // going to the secure site after this is done so change the URL
                    this.hdnRedirectURL.Value = this.Request.Url.OriginalString.Replace("http", "https");
                }
            }

            // always remove these specif ports (if they exist) after replacing the http/s
            this.hdnRedirectURL.Value = this.hdnRedirectURL.Value.Replace(":80", "");
            this.hdnRedirectURL.Value = this.hdnRedirectURL.Value.Replace(":443", "");

            this.pnlChangeSite.Visible = true;
            this.pnlInProcess.Visible = true;
            
            this.pnlMain.Visible = false;
        }

        /// <summary>
        /// Returns "http", "https" or "" when neither is found. "http:" is tested first because an
        /// https URL contains "http" but not "http:".
        /// </summary>
        private string CurrentProtocol()
        {
            // determine what protocol is in the URL
            string protocol = "";
            if (this.Request.Url.OriginalString.ToLower().IndexOf("http:") != -1)
            {
                protocol = "http";
            }
            else if (this.Request.Url.OriginalString.ToLower().IndexOf("https") != -1)
            {
                protocol = "https";
            }

            return protocol;
        }

        [WebMethod(EnableSession = true)]
        public static void ExeSiteChange(string p_Protocol, string p_Operation)
        {
            //Checking if the user is an administrator before proceeding
            
            string msg = null;
            TalviTo.Gen3.Core.SystemConfiguration config = SystemConfiguration.ReadSettings(ref msg);
            bool status = config.SecurityInfo.UserManagementEnabled == "true";

            if (status == false || UserSession.Current.Permissions.Administor)
            {
                SSL ssl = new SSL();
                // Enum.Parse throws if p_Operation is not the name of an Operation member.
                SSL.Operation op = (SSL.Operation)System.Enum.Parse(typeof(SSL.Operation), p_Operation);

                // remove the binding and cert
                if (p_Protocol == "http")
                {
                    ssl.RemoveBinding(p_Protocol);
                }
                else
                {
                    if (op == SSL.Operation.RemoveBinding)
                    {
                        ssl.RemoveCert();
                    }
                    ssl.RemoveBinding(p_Protocol);
                }

                if (op == SSL.Operation.AddBinding)
                {
                    // add it back
                    if (p_Protocol == "http")
                    {
                        ssl.AddUnsecureBinding();
                    }
                    else
                    {
                        ssl.AddSecureBinding();
                    }
                }
            }
        }
    }
}
