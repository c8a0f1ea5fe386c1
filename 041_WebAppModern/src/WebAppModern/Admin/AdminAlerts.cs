/*
 * Admin alerts page that does nothing on load beyond the access check inherited from AuthPage.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using TalviTo.Gen3.Services.SampleTrackingMgr;
using WebAppModern;

namespace WebAppModern.Admin
{
	public class AdminAlerts : AuthPage
	{
		protected void Page_Load(System.Object sender, System.EventArgs e)
		{

		}
	}
}
