namespace WebAppModern
{
    public partial class _Default
    {
        protected global::Telerik.Web.UI.RadAjaxPanel ajaxRun;
        protected global::System.Web.UI.WebControls.FormView frmStatus;
        protected global::System.Web.UI.Timer tmrRunStatus;
        protected global::System.Web.UI.WebControls.ObjectDataSource dsRunInProgress;
    }
}
