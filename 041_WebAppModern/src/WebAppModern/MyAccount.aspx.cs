/*
 * Lets the signed-in user edit their own display name, email and password. The session user is
 * copied into the form on the first request. On a valid save, the form is copied back into that
 * same object, which is handed to UserList for update before redirecting home.
 */
using TalviTo.Gen3.Services.SampleTrackingMgr;
using System;
using System.Web.UI.WebControls;
using System.Web.UI;

namespace WebAppModern
{
    public partial class MyAccount : AuthPage
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            if (!IsPostBack)
            {
                ObjectToForm();
            }
        }

        protected void CloseButton_Click(object sender, EventArgs e)
        {
            Response.Redirect("Default.aspx");
        }

        protected void SaveButton_Click(object sender, EventArgs e)
        {
            if (Page.IsValid)
            {
                FormToObject();
                // UpdateUser works on UserList.SelectedUser, so it must be set first.
                UserList.SelectedUser = UserSession.Current.User;
                UserList.UpdateUser();
                Response.Redirect("Default.aspx");
            }
        }

        private void ObjectToForm()
        {
            this.txtUserName.Text = UserSession.Current.User.Name;
            this.txtDisplayName.Text = UserSession.Current.User.DisplayName;
            this.txtEmail.Text = UserSession.Current.User.Email;
            // Both password boxes start with the stored password, so saving unchanged keeps it.
            this.txtPassword.Text = UserSession.Current.User.Password;
            this.txtPasswordConfirm.Text = UserSession.Current.User.Password;
        }

        private void FormToObject()
        {
            UserSession.Current.User.DisplayName = this.txtDisplayName.Text;
            UserSession.Current.User.Email = this.txtEmail.Text;

            if (!string.IsNullOrEmpty(this.txtPassword.Text))
            {
                UserSession.Current.User.Password = this.txtPassword.Text;
            }
            else
            {
                // A blank password box stores this fixed placeholder rather than an empty string.
                UserSession.Current.User.Password = "$$$$$$";
            }
        }

        protected void PasswordCompare_ServerValidate(object source, ServerValidateEventArgs args)
        {
            // The server-side check rejects mismatched passwords even when client-side validation
            // did not run, and it feeds Page.IsValid.
            args.IsValid = this.txtPassword.Text == this.txtPasswordConfirm.Text;
        }
    }
}
