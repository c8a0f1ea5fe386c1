namespace WebAppModern
{
    public partial class RunQueue
    {
        protected global::Telerik.Web.UI.RadAjaxLoadingPanel LoadingPanel;

        protected global::Telerik.Web.UI.RadAjaxPanel AjaxPanel1;

        protected global::System.Web.UI.WebControls.LinkButton lnkFilter;

        protected global::System.Web.UI.WebControls.Label lblFilterState;

        protected global::System.Web.UI.WebControls.Panel pnlFilter;

        protected global::System.Web.UI.WebControls.Label lblTextSearch;

        protected global::Telerik.Web.UI.RadTextBox txtTextSearch;

        protected global::System.Web.UI.WebControls.Label lblCreatedAfter;

        protected global::Telerik.Web.UI.RadDatePicker dtStart;

        protected global::System.Web.UI.WebControls.Label lblCreatedBefore;

        protected global::Telerik.Web.UI.RadDatePicker dtEnd;

        protected global::System.Web.UI.WebControls.Button btnClearFilter;

        protected global::System.Web.UI.WebControls.Button btnApplyFilter;

        protected global::System.Web.UI.WebControls.HiddenField hdnSortField;

        protected global::System.Web.UI.WebControls.HiddenField hdnSortDescending;

        protected global::Telerik.Web.UI.RadGrid grdRunList;

        protected global::System.Web.UI.Timer tmrRefresh;

        protected global::Telerik.Web.UI.RadWindow wndConfirmDelete;

        protected global::System.Web.UI.WebControls.HiddenField RunName;

        protected global::System.Web.UI.WebControls.Label lblConfirmDelete;

        protected global::System.Web.UI.WebControls.Button btnConfirmDelete;

        protected global::System.Web.UI.WebControls.Button btnCloseDelete;
    }
}
