/*
 * Code-behind for the mobile master page; its load handler is empty.
 */
using System;

namespace WebAppModern
{
    public partial class Site_Mobile : System.Web.UI.MasterPage
    {
        protected void Page_Load(object sender, EventArgs e)
        {
        }
    }
}
