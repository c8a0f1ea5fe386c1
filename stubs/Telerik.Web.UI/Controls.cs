// Stand-in for Telerik.Web.UI (Telerik UI for ASP.NET AJAX): the controls the login, account and Default pages name, rendered as plain TextBox and Panel.
namespace Telerik.Web.UI
{
    public class RadTextBox : System.Web.UI.WebControls.TextBox { }

    public class RadAjaxPanel : System.Web.UI.WebControls.Panel { }
}

namespace Telerik.Web.UI.Calendar
{
    public class SelectedDateChangedEventArgs : System.EventArgs { }
}
