using System;
using System.Web;
using System.Web.UI.WebControls;

//This page is essentially a generic error page that displays
//pertinent information regarding the error. It also offers
//contact information in case of an error.

namespace WebAppModern
{
    public partial class ErrorPage : AuthPage
    {
        //This event handler loads the error message from the 
        //user's session and stores it in the error literal
        //to allow the user to send the error message to 
        //support. It makes sure that the control does 
        //not have anything in it before setting the string.
        protected void Page_Load(object sender, EventArgs e)
        {
            try
            {
                if (string.IsNullOrEmpty(litError.Text))
                {
                    if (Utility.DisplayErrorDetail())
                    {
                        litError.Text = HttpContext.Current.Session["LastError"].ToString();
                        HttpContext.Current.Session["LastError"] = null;
                    }
                }
            }
            catch (Exception) {}
        }
    }
}
