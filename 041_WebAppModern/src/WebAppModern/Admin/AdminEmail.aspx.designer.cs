namespace WebAppModern.Admin
{
    public partial class AdminEmail
    {
        protected global::System.Web.UI.WebControls.Panel pnlRunWarning;
        protected global::System.Web.UI.WebControls.Label lblFromAddress;
        protected global::Telerik.Web.UI.RadTextBox EmailFromText;
        protected global::System.Web.UI.WebControls.Label lblTestAddress;
        protected global::Telerik.Web.UI.RadTextBox TestAddress;
        protected global::System.Web.UI.WebControls.Label lblEmailServer;
        protected global::Telerik.Web.UI.RadTextBox SmtpServerText;
        protected global::System.Web.UI.WebControls.Button TestButton;
        protected global::System.Web.UI.WebControls.Label lblEmailPort;
        protected global::Telerik.Web.UI.RadNumericTextBox SmtpPortText;
        protected global::System.Web.UI.WebControls.Label lblTestResult;
        protected global::System.Web.UI.WebControls.Label lblEncryption;
        protected global::Telerik.Web.UI.RadDropDownList EncryptProtocol;
        protected global::System.Web.UI.WebControls.Label lblEmailUser;
        protected global::Telerik.Web.UI.RadTextBox SmtpUserNameText;
        protected global::System.Web.UI.WebControls.Label lblPassword;
        protected global::Telerik.Web.UI.RadTextBox PasswordOne;
        protected global::System.Web.UI.WebControls.Label lblConfirmPassword;
        protected global::Telerik.Web.UI.RadTextBox PasswordTwo;
        protected global::System.Web.UI.WebControls.Panel StatusPanelWrapper;
        protected global::System.Web.UI.WebControls.Label StatusLabel;
        protected global::System.Web.UI.WebControls.CompareValidator CompareValidator;
        protected global::System.Web.UI.WebControls.Button CancelButton;
        protected global::System.Web.UI.WebControls.Button SaveButton;
        protected global::System.Web.UI.HtmlControls.HtmlInputHidden PrevPass;
    }
}
