namespace WebAppModern
{
    public partial class ErrorPage
    {
        protected global::System.Web.UI.WebControls.Literal litTitle;
        protected global::System.Web.UI.WebControls.Literal litContact;
        protected global::System.Web.UI.WebControls.Literal litError;
    }
}
