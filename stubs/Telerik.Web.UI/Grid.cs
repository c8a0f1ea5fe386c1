// Stand-in for Telerik.Web.UI (Telerik UI for ASP.NET AJAX): RadGrid, rendered as a plain HTML table of its data source rows (a GridView).
namespace Telerik.Web.UI
{
    public class RadGrid : System.Web.UI.WebControls.GridView
    {
        // a data source set without a DataBind call is bound before rendering, as RadGrid does
        protected override void OnPreRender(System.EventArgs e)
        {
            if (DataSource != null)
                DataBind();
            base.OnPreRender(e);
        }
    }
}
