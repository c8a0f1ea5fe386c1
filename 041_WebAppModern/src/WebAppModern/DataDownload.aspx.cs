/*
 * Lists runs in a paged, filterable grid and streams a run's data files as a zip download. Filter
 * controls, the hidden sort fields and the grid's page index all feed GetRunList, which asks
 * RunList for a single page of runs. The grid fills through NeedDataSource, or directly in the
 * sort handler, and is refreshed by the filter buttons and by the timer. A first request whose
 * first query-string key is the download key sends the file, and in that case no page is rendered.
 */
using TalviTo.Gen3.Services.SampleTrackingMgr;
using Telerik.Web.UI.Calendar;
using Telerik.Web.UI;
using System;
using System.Linq;
using System.Web;
using System.Web.UI.WebControls;
using TalviTo.Gen3.Database;
using RunStatusFilters = TalviTo.Gen3.Database.RunStatusFilters;
using FileType = TalviTo.Gen3.Services.SampleTrackingMgr.FileType;

namespace WebAppModern
{
    public partial class DataDownload : AuthPage
    {
        const string DOWNLOAD = "download";

        protected void Page_Load(object sender, EventArgs e)
        {
            if (!Page.IsPostBack)
            {
                // Only the first query-string key is checked, so "?download=abc" loads run "abc",
                // while the same pair placed after another key is ignored.
                if(Request.QueryString.Count > 0 && Request.QueryString.Keys[0] == DOWNLOAD)
                {
                    string id = Request.QueryString[0];
                    var run = RunList.LoadRun(id);
                    this.DownloadFiles(run);
                }
                grdRunList.DataBind();   
                // The timer runs only when user management is off. A missing application value
                // converts to false, which leaves the timer on.
                tmrRefresh.Enabled = !Convert.ToBoolean(Application["UserManagementEnabled"]);
            }
            // This is set on every load, including postbacks, so pressing Enter in any filter
            // field applies the filter.
            Page.Form.DefaultButton = this.btnApplyFilter.UniqueID;
        }

        protected void lnkFilter_Click(object sender, EventArgs e)
        {
            pnlFilter.Visible = !pnlFilter.Visible;
        }

        protected void btnApplyFilter_Click(object sender, EventArgs e)
        {
            // Run type "1" counts as the empty state because the clear handler resets the list to
            // that value.
            if(String.IsNullOrEmpty(txtTextSearch.Text) && String.IsNullOrEmpty(ddStatus.SelectedValue) &&
                !dtStart.SelectedDate.HasValue && !dtEnd.SelectedDate.HasValue && ddRunType.SelectedValue == "1")
            {
                //means that all of the filter controls are in there default empty state, so do not
                //show that the filter is on
                this.lblFilterState.Text = "[off]";
            }
            else
            {
                this.lblFilterState.Text = "[on]";
            }

            // Returning to the first page keeps the grid from pointing past the last page when the
            // new filter returns fewer runs.
            this.grdRunList.CurrentPageIndex = 0;
            this.grdRunList.Rebind();
        }

        protected void btnClearFilter_Click(object sender, EventArgs e)
        {
            lblFilterState.Text = "[off]";
            txtTextSearch.Text = string.Empty;
            dtStart.SelectedDate = null;
            dtEnd.SelectedDate = null;
            ddStatus.SelectedIndex = 0;
            ddRunType.SelectedValue = 1.ToString();
            this.grdRunList.CurrentPageIndex = 0;
            this.grdRunList.Rebind();
        }

        private void DownloadFiles(Run run)
        {
            // An empty path skips the download, and the page goes on rendering normally.
            var filePath = FileHandler.DownloadFiles(FileType.DataFile, run, false);
            if (!string.IsNullOrEmpty(filePath))
            {
                var info = new System.IO.FileInfo(filePath);
                Response.Clear();
                Response.BufferOutput = false;
                Response.ContentType = "application/zip";
                // Spaces in the name become underscores, so "Run 1.zip" is offered as "Run_1.zip".
                Response.AddHeader("content-disposition", "attachment; filename=" + info.Name.Replace(" ", "_"));
                Response.WriteFile(filePath);
                HttpContext.Current.ApplicationInstance.CompleteRequest();

                // Ending the response stops the rest of the page from running, so no page markup
                // is appended after the file bytes.
                Response.End();
            }
        }

        protected void tmrRefresh_Tick(object sender, EventArgs e)
        {
            grdRunList.Rebind();
        }

        protected void grdRunList_ItemDataBound(object sender, Telerik.Web.UI.GridItemEventArgs e)
        {
            if (e.Item is GridDataItem)
            {
                GridDataItem item = (GridDataItem)e.Item;
                Run run = item.DataItem as Run;
                // The first control in the Download column's cell is taken to be the link.
                HyperLink hlDownloadControl = (HyperLink)item["Download"].Controls[0];

                if (hlDownloadControl != null && run != null && !RunList.RunHasRCCFiles(run.Name))
                {
                    //Hide the link because RCC files are not available.
                    hlDownloadControl.Text = "";
                }
            }
        }

        protected void grdRunList_SortCommand(object sender, GridSortCommandEventArgs e)
        {
            // Any other sort order leaves the stored direction unchanged.
            switch (e.NewSortOrder)
            {
                case GridSortOrder.Ascending:
                    hdnSortDescending.Value = "false";
                    break;
                case GridSortOrder.Descending:
                    hdnSortDescending.Value = "true";
                    break;
            }

            // An empty argument keeps the previously stored sort field.
            if (!String.IsNullOrEmpty(e.CommandArgument.ToString()))
            {
                hdnSortField.Value = e.CommandArgument.ToString();
            }

            RunQueryResults runs = this.GetRunList();

            e.Item.OwnerTableView.DataSource = runs.Runs.ToList();         
            // VirtualItemCount is the total across all pages, so the pager shows every page even
            // though only one page of rows is loaded.
            e.Item.OwnerTableView.VirtualItemCount = runs.TotalRecords;
            e.Item.OwnerTableView.Rebind();
        }

        protected void grdRunList_NeedDataSource(object sender, Telerik.Web.UI.GridNeedDataSourceEventArgs e)
        {
            RunQueryResults runs = this.GetRunList();

            grdRunList.DataSource = runs.Runs.ToList();
            grdRunList.VirtualItemCount = runs.TotalRecords;
        }

        private RunQueryResults GetRunList()
        {
            // When no date is picked, the default DateTime value (DateTime.MinValue) is passed in
            // its place.
            DateTime createDateStart = dtStart.SelectedDate != null ? Convert.ToDateTime(dtStart.SelectedDate) : new DateTime();
            DateTime createDateEnd = dtEnd.SelectedDate != null ? Convert.ToDateTime(dtEnd.SelectedDate) : new DateTime();

            int pageSize = this.grdRunList.PageSize;
            RunStatusFilters runStatus = RunStatusFilters.Any;
            if (!String.IsNullOrEmpty(ddStatus.SelectedValue))
            {
                // The dropdown value must match a RunStatusFilters name or number, or Enum.Parse
                // throws.
                runStatus = (RunStatusFilters)Enum.Parse(typeof(RunStatusFilters), ddStatus.SelectedValue);
            }

            RunQueryResults runs = RunList.RunListDataDownload(
                txtTextSearch.Text,
                createDateStart,
                createDateEnd,
                Convert.ToInt32(ddRunType.SelectedValue),
                runStatus,
                this.grdRunList.CurrentPageIndex,
                pageSize, 
                this.hdnSortField.Value, 
                this.hdnSortDescending.Value == "true");

            // A null result becomes an empty list, so the callers' ToList calls do not fail.
            if (runs == null)
            {
                runs = new RunQueryResults();
                runs.Runs = new Run[0];
            }

            return runs;
        }


        /// <summary>
        /// The two pickers bound each other: the start cannot come after the end. Clearing the end
        /// date lifts that limit.
        /// </summary>
        protected void dtEnd_SelectedDateChanged(object sender, SelectedDateChangedEventArgs e)
        {
            if (dtEnd.SelectedDate != null)
            {
                dtStart.MaxDate = Convert.ToDateTime(dtEnd.SelectedDate);
            }
            else
            {
                dtStart.MaxDate = DateTime.MaxValue;
            }
        }

        /// <summary>
        /// Likewise, the end cannot come before the start. Clearing the start date removes the
        /// lower bound.
        /// </summary>
        protected void dtStart_SelectedDateChanged(object sender, SelectedDateChangedEventArgs e)
        {
            if (dtStart.SelectedDate != null)
            {
                dtEnd.MinDate = Convert.ToDateTime(dtStart.SelectedDate);
            }
            else
            {
                dtEnd.MinDate = DateTime.MinValue;
            }
        }
    }
}
