/*
 * Administration home page that hides admin-only entries from signed-in users whose role is
 * neither of the two privileged role types. The users link is hidden only when user management is
 * enabled, and when no user is signed in nothing is hidden by this code.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using TalviTo.Gen3.Core;
using TalviTo.Gen3.Services.SampleTrackingMgr;
using WebAppModern.Admin;
using TalviTo;
using TalviTo.Deployment;
using Telerik.Web.UI;


namespace WebAppModern
{
	public class AdministrationDefault : AuthPage
	{
		protected HtmlGenericControl pnlConfiguration;
		protected Label lblConfiguration;
		protected HtmlGenericControl pnlAdmin;
		protected HtmlAnchor pnlAdminSSL;
		protected HtmlAnchor pnlAdminFTP;
		protected HtmlAnchor pnlAdminUsers;
		protected HtmlAnchor lnkUploadConfiguration;

		protected void Page_Load(object sender, EventArgs e)
		{
			if ((UserSession.Current.User != null) &&
				((UserSession.Current.User.RoleInfo.RoleType != RoleClassType.Administrator) && (UserSession.Current.User.RoleInfo.RoleType != RoleClassType.TalviTo)))
			{
				pnlAdmin.Visible = false;
				lblConfiguration.Visible = false;
				if (System.Convert.ToBoolean(Application["UserManagementEnabled"]))
				{
					pnlAdminUsers.Visible = false;
				}
				lnkUploadConfiguration.Visible = false;
			}
		}
	}
}
