using TalviTo.Gen3.Services.SampleTrackingMgr;
using Telerik.Web.UI;
using System;
using System.Web.UI.WebControls;

namespace WebAppModern
{
    public partial class ResetPassword : AuthPage
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            // The id is the cache key made by ForgotPassword. It resolves to an account name until
            // it expires one hour after the request.
            if (!this.Page.IsPostBack)
            {
                //if the id (guid) is not null on the query string
                if (Request.QueryString["id"] != null)
                {
                    //if the cache does not have the guid as a key, or the user does not exist
                    if (Cache[Request.QueryString["id"]] == null
                        || UserList.LoadSingleStatic(Cache[Request.QueryString["id"]].ToString()) == null)
                    {
                        //An error occurred, display it
                        this.pnlReset.Visible = false;
                        // Expired, used or unknown keys, and accounts deleted since the request,
                        // show the error panel instead of the form.
                        this.pnlError.Visible = true;
                    }
                }
                //You got here without submitting your username
                else
                {
                    Response.Redirect("/Login.aspx");
                }
            }
        }

        protected void ResetButton_Click(object sender, EventArgs e)
        {
            //This check has to be there, due to the use of querystring parameters
            if (this.Page.IsValid && Request.QueryString["id"] != null)
            {
                //if the cache has the guid as a key, and the user exists
                if (Cache[Request.QueryString["id"]] != null
                    && UserList.LoadSingleStatic(Cache[Request.QueryString["id"]].ToString()) != null)
                {
                    // The checks are repeated on postback because the key can expire or be used
                    // between showing the form and submitting it.
                    UserList.SelectedUser = UserList.LoadSingleStatic(Cache[Request.QueryString["id"]].ToString());
                    UserList.SelectedUser.Password = this.txtPassword.Text;
                    UserList.UpdateUser();
                    // The key is removed after saving so each link works only once.
                    Cache.Remove(Request.QueryString["id"]);
                    Response.Redirect("/Login.aspx");
                }
            }
        }
    }
}
