/*
 * Admin page code-behind that derives from AuthPage; its Page_Load handler does nothing.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace WebAppModern.Admin
{
	public partial class AdminReagents: AuthPage
	{
		protected void Page_Load( object sender, EventArgs e )
		{

		}
	}
}
