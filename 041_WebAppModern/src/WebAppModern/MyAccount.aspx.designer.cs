namespace WebAppModern
{
    public partial class MyAccount
    {
        protected global::System.Web.UI.WebControls.HiddenField hdnDirty;
        protected global::System.Web.UI.WebControls.Label lblUserName;
        protected global::System.Web.UI.WebControls.Label txtUserName;
        protected global::System.Web.UI.WebControls.Label lblDisplayName;
        protected global::Telerik.Web.UI.RadTextBox txtDisplayName;
        protected global::System.Web.UI.WebControls.Label lblEmail;
        protected global::Telerik.Web.UI.RadTextBox txtEmail;
        protected global::System.Web.UI.WebControls.Label lblPassword;
        protected global::Telerik.Web.UI.RadTextBox txtPassword;
        protected global::System.Web.UI.WebControls.Label lblPasswordConfirm;
        protected global::Telerik.Web.UI.RadTextBox txtPasswordConfirm;
        protected global::System.Web.UI.WebControls.RegularExpressionValidator PasswordSymbolsValidator;
        protected global::System.Web.UI.WebControls.CompareValidator PasswordCompare;
        protected global::System.Web.UI.WebControls.CustomValidator PasswordCompareServer;
        protected global::System.Web.UI.WebControls.ValidationSummary valSummary;
        protected global::System.Web.UI.WebControls.Panel StatusPanelWrapper;
        protected global::System.Web.UI.WebControls.Label StatusLabel;
        protected global::System.Web.UI.WebControls.Button CloseButton;
        protected global::System.Web.UI.WebControls.Button SaveButton;
    }
}
