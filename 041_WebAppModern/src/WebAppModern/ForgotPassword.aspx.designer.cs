namespace WebAppModern
{
    public partial class ForgotPassword
    {
        protected global::System.Web.UI.WebControls.Panel pnlMain;
        protected global::System.Web.UI.WebControls.Label lblForgotPassword;
        protected global::Telerik.Web.UI.RadTextBox txtForgotPassword;
        protected global::System.Web.UI.WebControls.Button btnResetPassword;
        protected global::System.Web.UI.WebControls.RequiredFieldValidator reqUserName;
        protected global::System.Web.UI.WebControls.Panel StatusPanelWrapper;
        protected global::System.Web.UI.WebControls.Label StatusLabel;
    }
}
