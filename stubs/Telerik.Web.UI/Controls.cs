// Stand-in for Telerik.Web.UI (Telerik UI for ASP.NET AJAX): the controls the pages name, rendered as plain HTML controls (TextBox, Panel, DropDownList, ListBox, FileUpload).
namespace Telerik.Web.UI
{
    // a panel; a redirect from it is the page's redirect
    public class RadAjaxPanel : System.Web.UI.WebControls.Panel
    {
        public void Redirect(string url) { Page.Response.Redirect(url); }
    }

    public class RadAjaxLoadingPanel : System.Web.UI.WebControls.Panel { }

    public class RadCodeBlock : System.Web.UI.WebControls.PlaceHolder { }

    // a window: a panel with a title, shown when the page opens it
    public class RadWindow : System.Web.UI.WebControls.Panel
    {
        public string Title { get; set; }

        public bool VisibleOnPageLoad { get { return Visible; } set { Visible = value; } }

        protected override void RenderContents(System.Web.UI.HtmlTextWriter writer)
        {
            if (!string.IsNullOrEmpty(Title))
                writer.Write("<h3>" + System.Web.HttpUtility.HtmlEncode(Title) + "</h3>");
            base.RenderContents(writer);
        }
    }

    public class RadWindowManager : System.Web.UI.WebControls.Panel { }

    public class RadNumericTextBox : System.Web.UI.WebControls.TextBox { }

    // a date box: its text as a date, kept within MinDate and MaxDate, changes handed on with the new date
    public class RadDatePicker : System.Web.UI.WebControls.TextBox
    {
        public RadDatePicker()
        {
            MinDate = System.DateTime.MinValue;
            MaxDate = System.DateTime.MaxValue;
            TextChanged += (s, e) =>
            {
                if (SelectedDateChanged != null)
                    SelectedDateChanged(this, new Calendar.SelectedDateChangedEventArgs());
            };
        }

        public event Calendar.SelectedDateChangedEventHandler SelectedDateChanged;

        public System.DateTime MinDate { get; set; }

        public System.DateTime MaxDate { get; set; }

        public System.DateTime? SelectedDate
        {
            get
            {
                System.DateTime d;
                if (!System.DateTime.TryParse(Text, out d) || d < MinDate || d > MaxDate)
                    return null;
                return d;
            }
            set { Text = value.HasValue ? value.Value.ToString("yyyy-MM-dd") : string.Empty; }
        }
    }

    // A drop-down list whose change event hands on the selected value; its items as RadComboBox's, written in the view
    // as <Items><telerik:DropDownListItem Text="..." Value="..." /></Items> (parsed as children, the Items tags passed
    // over: a property look-up of Items would be ambiguous with the new Items)
    [System.Web.UI.ParseChildren(false), System.Web.UI.ControlBuilder(typeof(DropDownListItemBuilder))]
    public class RadDropDownList : System.Web.UI.WebControls.DropDownList
    {
        public new RadComboBoxItemCollection Items { get { return new RadComboBoxItemCollection(base.Items); } }

        protected override void AddParsedSubObject(object obj)
        {
            if (obj is DropDownListItem)
                base.Items.Add(new System.Web.UI.WebControls.ListItem(((DropDownListItem)obj).Text, ((DropDownListItem)obj).Value));
        }

        public new event DropDownListEventHandler SelectedIndexChanged;

        protected override void OnSelectedIndexChanged(System.EventArgs e)
        {
            base.OnSelectedIndexChanged(e);
            if (SelectedIndexChanged != null)
                SelectedIndexChanged(this, new DropDownListEventArgs(SelectedValue));
        }
    }

    public class DropDownListItem : System.Web.UI.Control
    {
        public string Text { get; set; }

        public string Value { get; set; }
    }

    public class DropDownListItemBuilder : System.Web.UI.ControlBuilder
    {
        public override System.Type GetChildControlType(string tagName, System.Collections.IDictionary attribs)
        {
            return tagName.EndsWith(":DropDownListItem", System.StringComparison.OrdinalIgnoreCase) ? typeof(DropDownListItem) : null;
        }
    }

    public delegate void DropDownListEventHandler(object sender, DropDownListEventArgs e);

    public class DropDownListEventArgs : System.EventArgs
    {
        public DropDownListEventArgs(string value) { Value = value; }

        public string Value { get; private set; }
    }

    // a file input: a file posted with the form is handed to the page as FileUploaded
    public class RadAsyncUpload : System.Web.UI.WebControls.FileUpload
    {
        public event FileUploadedEventHandler FileUploaded;

        protected override void OnLoad(System.EventArgs e)
        {
            base.OnLoad(e);
            if (Page.IsPostBack && HasFile && FileUploaded != null)
                FileUploaded(this, new FileUploadedEventArgs(new UploadedFile(PostedFile)));
        }
    }

    public delegate void FileUploadedEventHandler(object sender, FileUploadedEventArgs e);

    public class FileUploadedEventArgs : System.EventArgs
    {
        public FileUploadedEventArgs(UploadedFile file) { File = file; }

        public UploadedFile File { get; private set; }

        public UploadedFile UploadResult { get { return File; } }
    }

    public class UploadedFile
    {
        readonly System.Web.HttpPostedFile posted;

        public UploadedFile(System.Web.HttpPostedFile posted) { this.posted = posted; }

        public string FileName { get { return posted.FileName; } }

        public System.IO.Stream InputStream { get { return posted.InputStream; } }

        // the file's name without the client's folder
        public string GetName() { return System.IO.Path.GetFileName(posted.FileName.Replace('\\', '/')); }

        public void SaveAs(string fileName, bool overwrite)
        {
            if (overwrite || !System.IO.File.Exists(fileName))
                posted.SaveAs(fileName);
        }
    }
}

namespace Telerik.Web.UI.Calendar
{
    public delegate void SelectedDateChangedEventHandler(object sender, SelectedDateChangedEventArgs e);

    public class SelectedDateChangedEventArgs : System.EventArgs { }
}
