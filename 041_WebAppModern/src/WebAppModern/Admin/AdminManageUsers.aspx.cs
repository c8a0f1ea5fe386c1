using System;
using System.Web;
using TalviTo.Gen3.Core;
using System.Web.UI;
using System.Web.UI.WebControls;
using Telerik.Web.UI;

namespace WebAppModern.Admin
{
	public partial class AdminManageUsers : AuthPage
	{
		protected void Page_Load( object sender, EventArgs e )
		{
            if (!Page.IsPostBack)
            {
                LoadForm();
            }
            // Assigned on every request, postbacks included, so the grid has data whenever it
            // rebinds.
            grdUserList.DataSource = UserList.LoadNonTalviTo(UserSession.Current.User);
        }

        protected void AddButton_Click(object sender, EventArgs e)
        {
            // popup the add/edit user form
            Response.Redirect("AdminAddEditUser.aspx");
        }

        protected void chkRequireUserLogons_CheckedChanged(object sender, EventArgs e)
        {
            string message = null;

            if (chkRequireUserLogons.Checked)
            {
                // force require user logons to ON
                if (!SystemConfiguration.UpdateElementAttribute("//Security", "UserManagementEnabled", "true", ref message))
                    throw new Exception(message);
                Application["UserManagementEnabled"] = true;
                // Affects only the current session. A non-numeric timeout box throws from
                // Convert.ToInt32.
                Session.Timeout = Convert.ToInt32(numSessionTimeout.Text);                
            }
            else
            {
                // force require user logons to OFF
                if (!SystemConfiguration.UpdateElementAttribute("//Security", "UserManagementEnabled", "false", ref message))
                    throw new Exception(message);
                Application["UserManagementEnabled"] = false;
                Session.Timeout = 720;  // set to absolute maximum allowed, 12 hours
            }
            // A message can be set even when the update reports success, so it is checked again
            // here.
            if (message != null)
            {
                throw new Exception(message);
            }
        }

        protected void btnUpdateSessionMinutes_Click(object sender, EventArgs e)
        {
            string message = null;

            // update session minutes config setting
            SystemConfiguration.UpdateElementAttribute("//Security", "SessionTimeout", numSessionTimeout.Text, ref message);
            // Success is judged only by message, since the update's return value is not checked.
            if (message != null)
            {
                throw new Exception(message);
            }
            // Stored as text. LoadForm reads it back with ToString.
            Application["SessionTimeout"] = numSessionTimeout.Text;  // update application object

            // ensure updated display values match internal application state
            if (Convert.ToBoolean(Application["UserManagementEnabled"]))
            {
                // only set the timeout if we are enforcing user logons
                Session.Timeout = Convert.ToInt32(numSessionTimeout.Text);
            }
        }

        private void LoadForm()
        {
            // load configuration
            string message = null;

            SystemConfiguration.ReadSettings(ref message);  // ignore returned configuration because we only need the global application state (Application[] object)
            if (message != null)
            {
                throw new Exception(message);
            }

            // Populate display values with internal application state
            chkRequireUserLogons.Checked = Convert.ToBoolean(Application["UserManagementEnabled"]);
            // Throws NullReferenceException if ReadSettings did not put SessionTimeout into
            // Application state.
            numSessionTimeout.Text = Application["SessionTimeout"].ToString();
        }
	}
}
