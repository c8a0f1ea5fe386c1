using TalviTo.Gen3.Services.SampleTrackingMgr;
using Telerik.Web.UI.Calendar;
using Telerik.Web.UI;
using System;
using System.Web;
using System.Web.UI.WebControls;

namespace WebAppModern
{
    public partial class Login : AuthPage
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            // Logout clears the user cookie, the session user and the session, then redirects.
            // With user management off it goes to Default.aspx instead of Login.aspx.
            if (Request.QueryString["logout"] != null && Request.QueryString["logout"].ToString().ToLower() == "true")
            {
                CookieManager.Instance.DeleteUser(HttpContext.Current.Request.Cookies, HttpContext.Current.Response.Cookies);

                // The user is cleared explicitly because Session.Abandon takes effect only after
                // the current request ends.
                UserSession.Current.User = null;
                Session.Abandon();

                if (!Convert.ToBoolean(Application["UserManagementEnabled"]))
                {
                    Response.Redirect("/Default.aspx");
                }
                else
                {
                    Response.Redirect("/Login.aspx");
                }
            }
            else if (!Convert.ToBoolean(Application["UserManagementEnabled"]))
            {
                //If the destinaton is NOT the Admin Management Page...
                string destination = HttpContext.Current.Request.QueryString["destination"];
                //... and Destination is not null or empty...
                if (!string.IsNullOrEmpty(destination))
                {
                    //... and destination does not contain (ignore case) "adminmanageusers.aspx"...
                    if (destination.ToLower().IndexOf("adminmanageusers.aspx") == -1)
                    {
                        //If we're not logging out, and USer Management is disabled, move to Home page when
                        //they attempt to login with credentials
                        Response.Redirect("/Default.aspx");
                    }
                    //Note: if destination is Admin page, we allow them through here and let credentials check proceed below...
                }
                //Note: if Destination is empty, we allow them to login to Default.aspx which will work if NoUserManagement
            }

            // Pressing Enter in either box submits the sign-in.
            Form.DefaultButton = this.btnSignIn.UniqueID;
        }

        protected void btnSignIn_Click(object sender, EventArgs e)
        {
            // Both fields are trimmed, so leading or trailing spaces never reach the password
            // check.
            string userName = this.txtUserName.Text.Trim();
            string password = this.txtPassword.Text.Trim();
            string destination = HttpContext.Current.Request.QueryString["destination"];

            string err;
            if (!string.IsNullOrEmpty(userName))
            {
                UserList.SelectedUser = UserList.LoadSingleStatic(userName);
                if (UserList.SelectedUser != null)
                {
                    UserList.SelectedUser.Password = password;
                    //Do the C# login, setting any session/cookie objects as needed

                    if (!(UserList.Login(destination, out err)))
                    {
                        // err is shown only when Login returns false.
                        this.StatusPanelWrapper.Visible = true;
                        this.StatusLabel.Text = err;
                    }
                }
                else
                {
                    this.StatusPanelWrapper.Visible = true;
                    this.StatusLabel.Text = UserList.INVALID_CREDENTIALS;
                }
            }
            else
            {
                this.StatusPanelWrapper.Visible = true;
                // Reached only when the trimmed user name is empty. An empty password alone still
                // goes on to the login check.
                this.StatusLabel.Text = "Please enter a user name and password.";
            }
        }

        protected void btnForgotPassword_Click(object sender, EventArgs e)
        {
            Response.Redirect("ForgotPassword.aspx");
        }
    }
}
