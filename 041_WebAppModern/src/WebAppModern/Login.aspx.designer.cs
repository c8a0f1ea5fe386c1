namespace WebAppModern
{
    public partial class Login
    {
        protected global::System.Web.UI.WebControls.Label lblUserName;
        protected global::Telerik.Web.UI.RadTextBox txtUserName;
        protected global::System.Web.UI.WebControls.Label lblPassword;
        protected global::Telerik.Web.UI.RadTextBox txtPassword;
        protected global::System.Web.UI.WebControls.Button btnSignIn;
        protected global::System.Web.UI.WebControls.Button btnForgotPassword;
        protected global::System.Web.UI.WebControls.Panel StatusPanelWrapper;
        protected global::System.Web.UI.WebControls.Label StatusLabel;
    }
}
