namespace WebAppModern.Admin
{
    public partial class AdminManageUsers
    {
        protected global::System.Web.UI.WebControls.CheckBox chkRequireUserLogons;
        protected global::System.Web.UI.WebControls.Label lblSessionMinutes;
        protected global::Telerik.Web.UI.RadNumericTextBox numSessionTimeout;
        protected global::System.Web.UI.WebControls.Button btnUpdateSessionMinutes;
        protected global::System.Web.UI.WebControls.Button AddButton;
        protected global::Telerik.Web.UI.RadGrid grdUserList;
        protected global::System.Web.UI.WebControls.Panel StatusPanelWrapper;
        protected global::System.Web.UI.WebControls.Label StatusLabel;
    }
}
