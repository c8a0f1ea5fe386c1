/*
 * Loads the stored SMTP settings into the form on first load and lets an administrator test or
 * save edited values. On first load the encryption drop-down index comes from EnableSSL and
 * SecurityProtocol, and every field is disabled while RunList reports the system busy. SendTest
 * and SaveSettings both check the form and then call GetNewSettings, which copies the identity
 * fields from the stored record and takes the SMTP fields from the controls. A test sends one
 * message through SmtpClientManager, while a save writes the record to the database and redirects.
 * A session entry carries a changed password from a test to a later GetNewSettings call.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using TalviTo.Gen3.Services.SampleTrackingMgr;
using System.Net;
using Telerik.Web.UI;
using TalviTo.Gen3.Database;

namespace WebAppModern.Admin
{
	public partial class AdminEmail : AuthPage
	{
        /// <summary>
        /// The page object is rebuilt on each request, so this holds a value only after the
        /// first-load branch or after GetNewSettings loads it on a postback.
        /// </summary>
        private SystemInformation SysInfo { get; set; }

		protected void Page_Load(object sender, EventArgs e)
		{
            if (!Page.IsPostBack)
            {
                SysInfo = ServiceLocator.Instance.Database.GetSystemInformation();
                SmtpServerText.Text = SysInfo.SmtpHost;
                SmtpPortText.Text = SysInfo.SmtpPort.ToString();
                EmailFromText.Text = SysInfo.SmtpFromAddress;
                // Index mapping: 0 means no encryption, 1 means SSL3, and 2 covers any other
                // protocol with SSL enabled.
                if (!SysInfo.EnableSSL)
                {
                    EncryptProtocol.SelectedIndex = 0;
                }
                else if(SecurityProtocolType.Ssl3 == SysInfo.SecurityProtocol)
                {
                    EncryptProtocol.SelectedIndex = 1;
                }
                else
                {
                    EncryptProtocol.SelectedIndex = 2;
                }
                SmtpUserNameText.Text = SysInfo.SmtpUser;
                PasswordOne.Text = SysInfo.SmtpPassword;
                PasswordTwo.Text = SysInfo.SmtpPassword;
                // While busy, the warning is shown and every input plus the Save button is
                // disabled.
                if (RunList.IsSystemBusy())
                {
                    pnlRunWarning.Visible = true;
                    EnableDisableForm(false);
                }
                else
                {
                    pnlRunWarning.Visible = false;
                    EnableDisableForm(true);
                    // This must run after EnableDisableForm, which has just enabled every field;
                    // with value "0" (no encryption) it disables the user and password fields
                    // again.
                    EnableDisableUserFields(EncryptProtocol.SelectedValue);
                }
            }
		}

        private void EnableDisableForm(bool Enable)
        {
            SmtpServerText.Enabled = Enable;
            SmtpPortText.Enabled = Enable;
            EmailFromText.Enabled = Enable;
            EncryptProtocol.Enabled = Enable;
            SmtpUserNameText.Enabled = Enable;
            PasswordOne.Enabled = Enable;
            PasswordTwo.Enabled = Enable;
            SaveButton.Enabled = Enable;
        }

        protected void SendTest(Object sender, EventArgs e)
        {
            // The port is checked before GetNewSettings because that method calls int.Parse on it,
            // and empty text would throw there.
            if(string.IsNullOrEmpty(SmtpPortText.Text))
            {
                ShowTestStatus("SMTP Port Is Required");
                return;
            }
            SystemInformation NewValues = GetNewSettings();
            if (string.IsNullOrWhiteSpace(NewValues.SmtpFromAddress))
            {
                ShowTestStatus("From Address Is Required");
                return;
            }
            if (string.IsNullOrEmpty(TestAddress.Text))
            {
                ShowTestStatus("Test Address Is Required");
                return;
            }
            if (string.IsNullOrWhiteSpace(NewValues.SmtpHost))
            {
                ShowTestStatus("SMTP Host Is Required");
                return;
            }
            // A user name and password are required only when an encryption option other than
            // index 0 is selected.
            if (NewValues.EnableSSL && string.IsNullOrWhiteSpace(NewValues.SmtpUser))
            {
                ShowTestStatus("SMTP User Is Required");
                return;
            }
            if (NewValues.EnableSSL && string.IsNullOrWhiteSpace(NewValues.SmtpPassword))
            {
                ShowTestStatus("Password Is Required");
                return;
            }
            // GetNewSettings has already loaded SysInfo if it was null, so this fallback to the
            // stored password has a record to read.
            if (string.IsNullOrWhiteSpace(NewValues.SmtpPassword))
            {
                NewValues.SmtpPassword = SysInfo.SmtpPassword;  // save what was there from the database
            }
            // A password that differs from the stored one goes into session, so the next
            // GetNewSettings call can use it if the password box comes back blank. That call then
            // removes the entry.
            if (SysInfo.SmtpPassword != NewValues.SmtpPassword)
            {   // update
                Session["AdminEmailPrevPass"] = NewValues.SmtpPassword;
            }
            // This replaces SysInfo for the rest of this request only. Nothing is written to the
            // database by a test.
            SysInfo = NewValues;                                // save the settings the user changed
            SmtpClientManager Mgr = new SmtpClientManager();
            Mgr.SetupClient(SysInfo);
            bool Fail = false;
            // Any exception from Send is caught and its message is shown. The Fail flag keeps the
            // success text from overwriting it.
            try
            {
                Mgr.Client.Send(SysInfo.SmtpFromAddress, TestAddress.Text, "Mail Test", "This is a test email");
            }
            catch(Exception TestError)
            {
                Fail = true;
                ShowTestStatus("Test failed due to error: " + TestError.Message);
            }
            if (!Fail)
            {
                ShowTestStatus("Test Email Sent");
            }
        }

        protected void CancelSettings(Object sender, EventArgs e)
        {
            Response.Redirect("../AdministrationHome.aspx");
        }

        protected void SaveSettings(Object sender, EventArgs e)
        {
            // Busy state is checked again at save time, because it can change after the page was
            // first shown.
            if (!RunList.IsSystemBusy())
            {
                if (string.IsNullOrEmpty(SmtpPortText.Text))
                {
                    ShowStatus("SMTP Port is Required");
                    return;
                }
                SystemInformation NewValues = GetNewSettings();
                if(string.IsNullOrWhiteSpace(NewValues.SmtpFromAddress))
                {
                    ShowStatus("From Address Is Required");
                    return;
                }
                if (string.IsNullOrWhiteSpace(NewValues.SmtpHost))
                {
                    ShowStatus("SMTP Host Is Required");
                    return;
                }
                if (NewValues.EnableSSL && string.IsNullOrWhiteSpace(NewValues.SmtpUser))
                {
                    ShowStatus("SMTP User Is Required");
                    return;
                }
                if (NewValues.EnableSSL && string.IsNullOrWhiteSpace(NewValues.SmtpPassword))
                {
                    ShowStatus("Password Is Required");
                    return;
                }
                // Validators declared in the markup are checked only after the manual checks, so a
                // missing field reports its own message first.
                if (Page.IsValid)
                {
                    ServiceLocator.Instance.Database.UpdateSystemInformation(NewValues);
                    // After a save the user returns to the administration home page.
                    Response.Redirect("../AdministrationHome.aspx");
                    pnlRunWarning.Visible = false;
                }
            }
            else
            {
                pnlRunWarning.Visible = true;
            }
        }

        /// <summary>
        /// Messages shown here appear in the status panel. Test results use a separate label.
        /// </summary>
        private void ShowStatus(string status)
        {
            StatusPanelWrapper.Visible = true;
            StatusLabel.Text = status;
        }

        private void ShowTestStatus(string status)
        {
            lblTestResult.Text = status;
        }

        /// <summary>
        /// Builds a new record that keeps Name, ID, UserInfo, the versions and CreatedDate from the
        /// stored record and stamps UpdatedDate with the current time. The SMTP fields come from
        /// the controls. EnableSSL is true for any encryption index except 0, and SecurityProtocol
        /// is always set to Tls12. Non-numeric port text makes int.Parse throw.
        /// </summary>
        private SystemInformation GetNewSettings()
        {
            if (null == SysInfo)
            {
                SysInfo = ServiceLocator.Instance.Database.GetSystemInformation();
            }
            SystemInformation NewSettings = new SystemInformation
            {
                Name = SysInfo.Name,
                ID = SysInfo.ID,
                UserInfo = SysInfo.UserInfo,
                SchemaVersion = SysInfo.SchemaVersion,
                SoftwareVersion = SysInfo.SoftwareVersion,
                CreatedDate = SysInfo.CreatedDate,
                UpdatedDate = System.DateTime.Now,
                SmtpHost = SmtpServerText.Text,
                SmtpPort = int.Parse(SmtpPortText.Text),
                SmtpFromAddress = EmailFromText.Text,
                SmtpUser = SmtpUserNameText.Text,
                SmtpPassword = PasswordOne.Text,
                EnableSSL = !(0 == EncryptProtocol.SelectedIndex),
                SecurityProtocol = SecurityProtocolType.Tls12
            };
            // A blank password is filled first from the session value left by SendTest and
            // otherwise from the stored record. For example, if the stored password is "a" and a
            // test ran with "b", a blank box yields "b".
            if (string.IsNullOrWhiteSpace(NewSettings.SmtpPassword))
            {   // there wasn't one, so set it to what it was before by storing it in the session
                string PrevPassword = Session["AdminEmailPrevPass"] as string;
                if(string.IsNullOrWhiteSpace(PrevPassword))
                {
                    NewSettings.SmtpPassword = SysInfo.SmtpPassword;
                }
                else
                {
                    NewSettings.SmtpPassword = PrevPassword;
                }
            }
            // clear the stored previous password - for another uses
            Session.Remove("AdminEmailPrevPass");
            // The PrevPass hidden field is emptied along with the session entry.
            PrevPass.Value = string.Empty;
            return NewSettings;
        }

        protected void EncryptProtocol_SelectedIndexChanged(object sender, DropDownListEventArgs e)
        {
            // The selected item's value is passed on, so item "0" disables the credential fields.
            EnableDisableUserFields(e.Value);
        }

        /// <summary>
        /// Value "0" (no encryption) disables the user name and both password boxes. Any other
        /// value enables them.
        /// </summary>
        private void EnableDisableUserFields(string Value)
        {
            if (Value == "0")
            {
                SmtpUserNameText.Enabled = false;
                PasswordOne.Enabled = false;
                PasswordTwo.Enabled = false;
            }
            else
            {
                SmtpUserNameText.Enabled = true;
                PasswordOne.Enabled = true;
                PasswordTwo.Enabled = true;
            }
        }
    }
}
