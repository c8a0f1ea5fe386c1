/*
 * Base page that checks access before any derived page's load handlers run, since the checks come
 * before base.OnLoad raises the Load event. Response.Redirect ends the request by default, so a
 * denied user never reaches the page's own code.
 */
using System;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using TalviTo.Gen3.Services.SampleTrackingMgr;
namespace WebAppModern
{
	public class AuthPage : System.Web.UI.Page
	{

		protected override void OnLoad (EventArgs e)
		{
			string strUrl = System.Web.HttpContext.Current.Request.Url.AbsolutePath;
			// With user management on, UrlAccessManager decides per URL; with it off, only the
			// manage-users and add/edit-user pages are guarded, both by role.
			if (System.Convert.ToBoolean(Application["UserManagementEnabled"]))
			{
				if (!UrlAccessManager.Instance.UserHasAccessToUrl(UserSession.Current.User, strUrl))
				{
					RedirectLogin(strUrl);
				}
			}
			else
			{
				if (strUrl.ToLower().IndexOf("adminmanageusers.aspx") > -1)
				{
					if (((UserSession.Current.User == null) ||
						((UserSession.Current.User.RoleInfo.RoleType != RoleClassType.Administrator) && (UserSession.Current.User.RoleInfo.RoleType != RoleClassType.TalviTo))))
					{
						// A blank admin password sends the user to the reset page instead of the
						// login page.
						if (!WebAppModern.UserList.AdminPasswordIsBlank())
						{
							RedirectLogin("Admin/AdminManageUsers.aspx");
						}
						else
						{
							Response.Redirect("/ResetAdminPassword.aspx");
						}
					}
				}
				else
				{
					if (strUrl.ToLower().IndexOf("adminaddedituser.aspx") > -1)
					{
						if (((UserSession.Current.User == null) ||
							((UserSession.Current.User.RoleInfo.RoleType != RoleClassType.Administrator) && (UserSession.Current.User.RoleInfo.RoleType != RoleClassType.TalviTo))))
						{
							Response.Redirect("/AdministrationHome.aspx");
						}
					}
				}
			}
			
			base.OnLoad(e);
		}

		private void RedirectLogin(String Destination)
		{
			// The destination and the current query string are URL-encoded so they travel as one
			// destination value; for /Admin/X.aspx with query a=1 the result is
			// ~/Login.aspx?destination=%2fAdmin%2fX.aspx%3fa%3d1.
			StringBuilder sb = new StringBuilder();
			sb.Append("~/Login.aspx?destination=" + HttpUtility.UrlEncode(Destination));
			if (HttpContext.Current.Request.QueryString != null)
			{
				if (HttpContext.Current.Request.QueryString.Count > 0)
				{
					sb.Append(HttpUtility.UrlEncode("?" + HttpContext.Current.Request.QueryString));
				}
			}
			Response.Redirect(sb.ToString());
		}
	}
}
