using System;
using TalviTo.Gen3.Services.SampleTrackingMgr;
using Telerik.Web.UI;

namespace WebAppModern
{
    public partial class ResetAdminPassword : AuthPage
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            // The page works only while the administrator password is blank. Once it is set, first
            // requests go to Default.aspx.
            if (!this.Page.IsPostBack)
            {
                //if the admin password is not blank this is
                //not a first time setup - go back to main page.
                if (!UserList.AdminPasswordIsBlank())
                {
                    Response.Redirect("Default.aspx");
                }
            }
        }

        /// <summary>
        /// Reset the admin users password for first login.
        /// </summary>
        /// <param name="sender">First login button object</param>
        /// <param name="e">event arguments</param>
        protected void ResetButton_Click(object sender, EventArgs e)
        {
            string err;
            // The blank check is repeated on postback because the redirect above runs only on the
            // first request. Without it, a postback could overwrite a password that is already
            // set.
            if (this.Page.IsValid && UserList.AdminPasswordIsBlank())
            {
                UserAccount acc = UserList.LoadSingleStatic("administrator");
                if (acc != null)
                {
                    // Trimmed here, unlike ResetPassword, so the stored password has no leading or
                    // trailing spaces.
                    acc.Password = this.txtPassword.Text.Trim();
                    UserList.SelectedUser = acc;
                    UserList.UpdateUser();
                    //Forcefully logging the administrator into the system after resetting the password;
                    UserList.Login("Admin/AdminManageUsers.aspx", out err);
                }
            }
        }
    }
}
