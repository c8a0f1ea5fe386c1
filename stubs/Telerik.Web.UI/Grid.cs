// Stand-in for Telerik.Web.UI (Telerik UI for ASP.NET AJAX): RadGrid, rendered as a plain HTML table of its data source rows (a GridView).
// It asks the page for its rows (NeedDataSource) when it binds without a data source and on Rebind, and hands header clicks
// to the page as a SortCommand with the new sort order.
using System.Web.UI.WebControls;

namespace Telerik.Web.UI
{
    public class RadGrid : GridView
    {
        readonly GridTableView masterTableView;

        public RadGrid()
        {
            masterTableView = new GridTableView(this);
        }

        public event GridNeedDataSourceEventHandler NeedDataSource;

        public event GridSortCommandEventHandler SortCommand;

        public event GridItemEventHandler ItemDataBound;

        // a row's Update button: the row handed to the page in edit mode, then the grid leaves edit mode (the page stores the edit)
        public event GridCommandEventHandler UpdateCommand;

        protected override void OnRowEditing(GridViewEditEventArgs e) { EditIndex = e.NewEditIndex; }

        protected override void OnRowCancelingEdit(GridViewCancelEditEventArgs e) { EditIndex = -1; }

        protected override void OnRowUpdating(GridViewUpdateEventArgs e)
        {
            e.Cancel = true;
            if (UpdateCommand != null)
                UpdateCommand(this, new GridCommandEventArgs(new GridDataItem(masterTableView, Rows[e.RowIndex], Columns)));
            EditIndex = -1;
        }

        public int CurrentPageIndex { get { return PageIndex; } set { PageIndex = value; } }

        public new int VirtualItemCount { get; set; }

        // the rows shown
        public GridViewRowCollection Items { get { return Rows; } }

        // the rows whose check box (a CheckBox in a template column) is ticked
        public System.Collections.Generic.List<GridItem> SelectedItems
        {
            get
            {
                var items = new System.Collections.Generic.List<GridItem>();
                foreach (GridViewRow row in Rows)
                    foreach (TableCell cell in row.Cells)
                        foreach (System.Web.UI.Control c in cell.Controls)
                            if (c is CheckBox && ((CheckBox)c).Checked)
                                items.Add(new GridItem(masterTableView) { ItemIndex = row.RowIndex });
                return items;
            }
        }

        public void Rebind()
        {
            DataSource = null;
            DataBind();
        }

        bool bound;

        public new void DataBind()
        {
            if (DataSource == null && NeedDataSource != null)
                NeedDataSource(this, new GridNeedDataSourceEventArgs());
            base.DataBind();
            bound = true;
        }

        // a data source set without a DataBind call, or a grid the page has not bound on its first load, is bound before rendering
        protected override void OnPreRender(System.EventArgs e)
        {
            if (!bound && (DataSource != null || !Page.IsPostBack))
                DataBind();
            base.OnPreRender(e);
        }

        // a select method answering null (no rows, as SampleList.LoadFromSelectedRun for a run with no samples) comes from
        // Mono's ObjectDataSource as one null row; the grid shows it as no rows (its EmptyDataText)
        protected override void PerformDataBinding(System.Collections.IEnumerable data)
        {
            var rows = data as System.Collections.IList;
            base.PerformDataBinding(rows != null && rows.Count == 1 && rows[0] == null ? new object[0] : data);
        }

        // each row bound is handed to the page: a data row as a GridDataItem
        protected override void OnRowDataBound(GridViewRowEventArgs e)
        {
            base.OnRowDataBound(e);
            if (ItemDataBound != null)
                ItemDataBound(this, new GridItemEventArgs(e.Row.RowType == DataControlRowType.DataRow ? new GridDataItem(masterTableView, e.Row, Columns) : new GridItem(masterTableView)));
        }

        protected override void OnSorting(GridViewSortEventArgs e)
        {
            bool descending = ViewState["SortField"] as string == e.SortExpression && !(ViewState["SortDescending"] is bool && (bool)ViewState["SortDescending"]);
            ViewState["SortField"] = e.SortExpression;
            ViewState["SortDescending"] = descending;
            if (SortCommand != null)
                SortCommand(this, new GridSortCommandEventArgs(descending ? GridSortOrder.Descending : GridSortOrder.Ascending, e.SortExpression, new GridItem(masterTableView)));
        }
    }

    // the grid's table as a row hands it on: its data source, count and binding are the grid's
    public class GridTableView
    {
        readonly RadGrid grid;

        public GridTableView(RadGrid grid) { this.grid = grid; }

        public object DataSource { get { return grid.DataSource; } set { grid.DataSource = value; } }

        public int VirtualItemCount { get { return grid.VirtualItemCount; } set { grid.VirtualItemCount = value; } }

        public void Rebind() { grid.DataBind(); }

        // Telerik's two built-in columns (expand, row indicator) before the grid's own
        public DataControlField[] RenderColumns
        {
            get
            {
                var columns = new System.Collections.Generic.List<DataControlField> { new BoundField(), new BoundField() };
                foreach (DataControlField c in grid.Columns)
                    columns.Add(c);
                return columns.ToArray();
            }
        }
    }

    public class GridItem
    {
        public GridItem(GridTableView ownerTableView) { OwnerTableView = ownerTableView; }

        public GridTableView OwnerTableView { get; private set; }

        public int ItemIndex { get; set; }

        public virtual object DataItem { get { return null; } }

        public virtual bool IsInEditMode { get { return false; } }

        public virtual System.Web.UI.Control FindControl(string id) { return null; }
    }

    // a row that can be edited: its cells' editors by column
    public class GridEditableItem : GridItem
    {
        protected readonly GridViewRow row;
        protected readonly DataControlFieldCollection columns;

        public GridEditableItem(GridTableView ownerTableView, GridViewRow row, DataControlFieldCollection columns) : base(ownerTableView)
        {
            this.row = row;
            this.columns = columns;
            ItemIndex = row.RowIndex;
        }

        public override bool IsInEditMode { get { return (row.RowState & DataControlRowState.Edit) != 0; } }

        public override System.Web.UI.Control FindControl(string id) { return row.FindControl(id); }

        public GridEditManager EditManager { get { return new GridEditManager(row, columns); } }
    }

    public class GridEditManager
    {
        readonly GridViewRow row;
        readonly DataControlFieldCollection columns;

        public GridEditManager(GridViewRow row, DataControlFieldCollection columns) { this.row = row; this.columns = columns; }

        public IGridColumnEditor GetColumnEditor(IGridEditableColumn column)
        {
            return new GridTextColumnEditor(row.Cells[columns.IndexOf((DataControlField)column)]);
        }
    }

    public interface IGridEditableColumn { }

    public interface IGridColumnEditor { }

    // a bound column's cell: the text of its edit box, or of the cell when the column is read-only
    public class GridTextColumnEditor : IGridColumnEditor
    {
        readonly TableCell cell;

        public GridTextColumnEditor(TableCell cell) { this.cell = cell; }

        public string Text
        {
            get
            {
                foreach (System.Web.UI.Control c in cell.Controls)
                    if (c is TextBox)
                        return ((TextBox)c).Text;
                return cell.Text;
            }
        }
    }

    public class GridBoundColumn : BoundField, IGridEditableColumn { }

    public delegate void GridCommandEventHandler(object sender, GridCommandEventArgs e);

    public class GridCommandEventArgs : System.EventArgs
    {
        public GridCommandEventArgs(GridItem item) { Item = item; }

        public GridItem Item { get; private set; }
    }

    // a data row: its data and its cells by column (named by the column's header text)
    public class GridDataItem : GridEditableItem
    {
        public GridDataItem(GridTableView ownerTableView, GridViewRow row, DataControlFieldCollection columns) : base(ownerTableView, row, columns) { }

        public override object DataItem { get { return row.DataItem; } }

        public System.Web.UI.WebControls.TableCell this[string columnUniqueName]
        {
            get
            {
                for (int i = 0; i < columns.Count; i++)
                    if (columns[i].HeaderText == columnUniqueName)
                        return row.Cells[i];
                throw new System.ArgumentException("no column " + columnUniqueName);
            }
        }
    }

    public delegate void GridItemEventHandler(object sender, GridItemEventArgs e);

    public class GridItemEventArgs : System.EventArgs
    {
        public GridItemEventArgs(GridItem item) { Item = item; }

        public GridItem Item { get; private set; }
    }

    public enum GridSortOrder { None, Ascending, Descending }

    public delegate void GridNeedDataSourceEventHandler(object sender, GridNeedDataSourceEventArgs e);

    public class GridNeedDataSourceEventArgs : System.EventArgs { }

    public delegate void GridSortCommandEventHandler(object sender, GridSortCommandEventArgs e);

    public class GridSortCommandEventArgs : System.EventArgs
    {
        public GridSortCommandEventArgs(GridSortOrder newSortOrder, object commandArgument, GridItem item)
        {
            NewSortOrder = newSortOrder;
            CommandArgument = commandArgument;
            Item = item;
        }

        public GridSortOrder NewSortOrder { get; private set; }

        public object CommandArgument { get; private set; }

        public GridItem Item { get; private set; }
    }
}

