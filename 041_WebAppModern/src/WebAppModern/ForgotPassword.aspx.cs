using System;
using TalviTo.Gen3.Services.SampleTrackingMgr;
using SystemInformation = TalviTo.Gen3.Database.SystemInformation;
using System.Net.Mail;
using Telerik.Web.UI;
using System.Web.UI.WebControls;

namespace WebAppModern
{
    //this is an ASP page class
    public partial class ForgotPassword : AuthPage
    {
        //this is the ASP page load event
        protected void Page_Load(object sender, EventArgs e)
        {
        }

        //this is the button click event for the reset button.
        protected void btnResetPassword_Click(object sender, EventArgs e)
        {
            //get the user associated with the userid entered, or null
            UserAccount acc = UserList.LoadSingleStatic(this.txtForgotPassword.Text);

            //if acc is not null
            if (acc != null)
            {
                //if the account is not the reserved support account
                if (acc.Name.ToLower() != "talvito")
                {
                    //get the system information
                    SystemInformation sysInfo = ServiceLocator.Instance.Database.GetSystemInformation();
                    //is the sysInfo.SmtpHost set?
                    if (!string.IsNullOrEmpty(sysInfo.SmtpHost))
                    {
                        //create the string cache key
                        string cacheKey = CreateCacheKey(acc);
                        //send the message
                        SendMsg(acc, sysInfo, cacheKey);
                    }
                    //the smtp host in the sysInfo is empty or null
                    else
                    {
                        this.ShowStatus("Email is not configured.  Please contact your system administrator.");
                    }
                }
                //this means that the account is the reserved support account and they cannot reset
                //the password in this screen.
                else
                {
                    this.ShowStatus("Invalid account");
                }
            }
            //the account was null
            else
            {
                this.ShowStatus("User ID does not exist in the system, please contact the administrator to get set up as a user.");
            }
        }

        //this method sets up and displays the status message.
        private void ShowStatus(string Status)
        {
            this.StatusLabel.Text = Status;
            this.StatusPanelWrapper.Visible = true;
        }

        //this method sends the message with a password
        //reset link to the user.
        private void SendMsg(UserAccount account, SystemInformation sysInfo, string guid)
        {
            try
            {
                //get the support email
                UserList.GetTalviToEmail();
                //create an instance of smtp client manager
                SmtpClientManager manager = new SmtpClientManager();
                //create the mail message 
                MailMessage message = new MailMessage();
                //setup the to, from, subject
                message.To.Add(account.Email);
                message.From = new MailAddress(sysInfo.SmtpFromAddress);
                message.Subject = "TalviTo Password Reset";
                //set the body of the message concatenate it with instrument name.
                message.Body += "Please use the following link to reset your password on" + Utility.InstrumentName + ": \n\n"
                    + this.CreateResetLink(guid) + "\n\n"
                    + "If unused, this link will expire in one hour.";
                //setup the client
                manager.SetupClient(sysInfo);
                //send the message.
                manager.Client.Send(message);
                this.ShowStatus("Password reset e-mail message sent, please click the link in the email to reset your password within one hour.");
            }
            catch (Exception e)
            {
                Global.LogException(e);

                if (account.Name.ToLower() == "administrator")
                {
                    this.ShowStatus("Unable to send email.  Please contact your system administrator, or contact TalviTo support for a temporary password.");
                }
                else
                {
                    this.ShowStatus("Unable to send email.  Please contact your system administrator.");
                }
            }
        }

        //create a cache key from a system guuid
        private string CreateCacheKey(UserAccount account)
        {
            string cacheKey = System.Guid.NewGuid().ToString();

            Cache.Add(cacheKey, account.Name, null, DateTime.Now.AddHours(1),
                System.Web.Caching.Cache.NoSlidingExpiration,
                System.Web.Caching.CacheItemPriority.Normal, null);

            return cacheKey;
        }

        //create a reset link that will be set to the user for password reset.
        //dependent upon the cache key; it names the instrument's own machine name, as the run e-mails' links do,
        //not the host the request names.
        private string CreateResetLink(string guid)
        {
            string url;
            if (String.Compare(Request.Url.OriginalString.ToLower(), "https", true) > -1)
            {
                url = "https://" + Environment.MachineName + ":" + Request.Url.Port + "/ResetPassword.aspx?id=" + Server.UrlEncode(guid);

            }
            else
            {
                url = "http://" + Environment.MachineName + ":" + Request.Url.Port + "/ResetPassword.aspx?id=" + Server.UrlEncode(guid);
            }

            return url;
        }
    }
}
