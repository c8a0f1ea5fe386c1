namespace WebAppModern
{
    public partial class ResetAdminPassword
    {
        protected global::System.Web.UI.WebControls.Label lblPassword;
        protected global::Telerik.Web.UI.RadTextBox txtPassword;
        protected global::System.Web.UI.WebControls.Label lblPasswordConfirm;
        protected global::Telerik.Web.UI.RadTextBox txtPasswordConfirm;
        protected global::System.Web.UI.WebControls.RegularExpressionValidator PasswordSymbolsValidator;
        protected global::System.Web.UI.WebControls.CompareValidator PasswordCompare;
        protected global::System.Web.UI.WebControls.RequiredFieldValidator PasswordRequiredValidator;
        protected global::System.Web.UI.WebControls.Button ResetButton;
    }
}
