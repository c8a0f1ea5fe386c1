/*
 * Code-behind for a page that lists queued runs in a paged, sortable, filterable grid and lets the
 * user delete a run from a confirmation window. GetRunList reads the filter inputs and the two
 * hidden sort fields on every bind, so a handler that changes them only has to rebind the grid.
 * Deleting takes two requests. A ?deleteRun= link opens the window on first load and stores the
 * name in the RunName hidden field. The confirm button then reloads the run, takes a run-set lock,
 * deletes the run and releases the lock in a finally block.
 */
using System;
using Telerik.Web.UI;
using TalviTo.Gen3.Database;
using TalviTo.Gen3.Services.SampleTrackingMgr;
using System.Linq;
using ParentStatusEnum = TalviTo.Gen3.Database.ParentStatusEnum;

namespace WebAppModern
{
    public partial class RunQueue : AuthPage
    {
        /// <summary>
        /// Query-string key that opens the delete window for the named run, but only when it is the
        /// first key.
        /// </summary>
        const string DELETE = "deleteRun";

        protected void Page_Load(object sender, EventArgs e)
        {            
            // The delete window setup, the first bind and the timer flag happen only on the
            // initial GET; on postbacks the controls keep their state through view state.
            if (!this.Page.IsPostBack)
            {
                // QueryString - ?deleteRun=RunName
                if (Request.QueryString.Count > 0 && Request.QueryString.Keys[0] == DELETE)
                {
                    // Only the first query-string value is read; for ?deleteRun=Run7 the hidden
                    // field gets Run7, which btnConfirmDelete_Click reads back on the later
                    // request.
                    RunName.Value = Request.QueryString[0];
                    // The status is checked again in btnConfirmDelete_Click, because confirming
                    // happens on a separate, later request.
                    if(RunList.LoadRun(RunName.Value).ParentStatus != ParentStatusEnum.IN_PROGRESS)
                    {                        
                        // The label's markup text serves as the format template, and the run name
                        // is HTML-encoded before insertion because it comes from the query string.
                        lblConfirmDelete.Text = string.Format(lblConfirmDelete.Text, Server.HtmlEncode(RunName.Value));
                        btnCloseDelete.Text = "Cancel";
                        btnConfirmDelete.Visible = true;
                        wndConfirmDelete.Title = "Confirm Delete";
                    }
                    else
                    {
                        lblConfirmDelete.Text = string.Format("{0} cannot be deleted because it is Processing...", Server.HtmlEncode(RunName.Value));
                        btnConfirmDelete.Visible = false;
                        btnCloseDelete.Text = "Close";
                        wndConfirmDelete.Title = "Cannot Delete";
                    }
                    // VisibleOnPageLoad opens the RadWindow when the page renders; the close
                    // handler and a successful confirm set it back to false.
                    wndConfirmDelete.VisibleOnPageLoad = true;
                }
                
                // DataBind raises grdRunList_NeedDataSource, which queries the first page with an
                // empty filter. Convert.ToBoolean on a missing application value gives false, so
                // in that case the refresh timer is enabled.
                grdRunList.DataBind();
                // Enable timer if we are in Anonymous Mode
                tmrRefresh.Enabled = !Convert.ToBoolean(this.Application["UserManagementEnabled"]);

            }

            // Set the Page's Form Default Button to the Apply Filter button. 
            this.Page.Form.DefaultButton = btnApplyFilter.UniqueID;
        }

        protected void lnkFilter_Click(object sender, EventArgs e)
        {
            // The inputs keep their values while the panel is hidden, and GetRunList still reads
            // them, so an applied filter stays in effect.
            pnlFilter.Visible = !pnlFilter.Visible;
        }

        protected void tmrRefresh_Tick(object sender, EventArgs e)
        {
            // Each tick re-runs GetRunList with the current filter, sort and page index.
            grdRunList.Rebind();
        }

        protected void btnConfirmDelete_Click(object sender, EventArgs e)
        {
            // The run is reloaded by the name that Page_Load saved in the hidden field on the
            // first request.
            Run r = RunList.LoadRun(RunName.Value);

            if (r.ParentStatus != ParentStatusEnum.IN_PROGRESS)
            {
                try
                {
                    // Lock Run
                    string message = GetLock(r.ID, r.Name);
                    // An empty message means the lock was granted, or that the run had no positive
                    // ID and no lock was requested.
                    if (string.IsNullOrEmpty(message))
                    {
                        wndConfirmDelete.VisibleOnPageLoad = false;
                        // The window is closed before the delete so it does not reopen on this
                        // postback, and the rebind removes the deleted run from the grid.
                        RunList.DeleteRun(RunName.Value);
                        grdRunList.Rebind();
                    }
                    else
                    {
                        lblConfirmDelete.Text = string.Format("Run cannot be deleted... {0}", message);
                        btnConfirmDelete.Visible = false;
                        btnCloseDelete.Text = "Close";
                        wndConfirmDelete.Title = "Cannot Delete";
                    }
                }
                finally
                {
                    // Remove Run lock
                    ReleaseLock(r.Name);
                }
            }
            else
            {
                lblConfirmDelete.Text = string.Format("{0} cannot be deleted because it is Processing...", Server.HtmlEncode(RunName.Value));
                btnConfirmDelete.Visible = false;
                btnCloseDelete.Text = "Close";
                wndConfirmDelete.Title = "Cannot Delete";
            }
        }

        /// <summary>
        /// Returns an empty string when the lock is granted or RunID is not positive; otherwise
        /// returns LockManager's error text. The lock is requested by run name with the current
        /// session ID, and ReleaseLock passes the same pair.
        /// </summary>
        private string GetLock(int RunID, string RunName)
        {
            string message = string.Empty;
            string whoHasLock;
            string whenLocked;
            string error;
            if (RunID > 0 && !LockManager.Instance.GetRunSetLock(RunName, System.Web.HttpContext.Current.Session.SessionID, out whoHasLock, out whenLocked, out error))
            {
                message = error;
            }
            return message;
        }

        private void ReleaseLock(string RunName)
        {
            string error;
            LockManager.Instance.ReleaseRunSetLock(RunName, System.Web.HttpContext.Current.Session.SessionID, out error);
        }

        protected void btnCloseDelete_Click(object sender, EventArgs e)
        {
            wndConfirmDelete.VisibleOnPageLoad = false;
        }

        /// <summary>
        /// The [on]/[off] label only shows whether any filter field has a value; GetRunList applies
        /// the filter by reading the fields. Resetting the page index to 0 shows the new result set
        /// from its first page.
        /// </summary>
        protected void btnApplyFilter_Click(object sender, EventArgs e)
        {
            if (String.IsNullOrEmpty(txtTextSearch.Text) && !dtStart.SelectedDate.HasValue && !dtEnd.SelectedDate.HasValue)
            {
                // Hide the toggle Filter status
                lblFilterState.Text = "[off]";
            }
            else
            {
                lblFilterState.Text = "[on]";
            }

            grdRunList.CurrentPageIndex = 0;
            grdRunList.Rebind();
        }

        protected void btnClearFilter_Click(object sender, EventArgs e)
        {
            // With the fields cleared, GetRunList queries with an empty search text and default
            // dates.
            lblFilterState.Text = "[off]";

            txtTextSearch.Text = String.Empty;
            dtStart.SelectedDate = null;
            dtEnd.SelectedDate = null;

            grdRunList.CurrentPageIndex = 0;
            grdRunList.Rebind();
        }

        /// <summary>
        /// GetRunList passes the grid's page index and size to the query. VirtualItemCount carries
        /// the total so the pager can count pages: 95 records at a page size of 20 gives five
        /// pages.
        /// </summary>
        protected void grdRunList_NeedDataSource(object sender, GridNeedDataSourceEventArgs e)
        {
            RunQueryResults runs = GetRunList();
            grdRunList.DataSource = runs.Runs.ToList<Run>();
            grdRunList.VirtualItemCount = runs.TotalRecords;
        }

        /// <summary>
        /// The chosen sort is kept in hidden fields so that later rebinds from paging, filtering or
        /// the timer reuse it. A NewSortOrder of None leaves the direction unchanged, and an empty
        /// CommandArgument keeps the previous field.
        /// </summary>
        protected void grdRunList_SortCommand(object sender, GridSortCommandEventArgs e)
        {
            // Toggle between ASC and DESC. (2:DESC, 1:ASC)
            switch (e.NewSortOrder)
            {
                case Telerik.Web.UI.GridSortOrder.Ascending:
                    hdnSortDescending.Value = "false";
                    break;
                case Telerik.Web.UI.GridSortOrder.Descending:
                    hdnSortDescending.Value = "true";
                    break;
                default:
                    break;
            }

            if (!String.IsNullOrEmpty(e.CommandArgument.ToString()))
            {
                hdnSortField.Value = e.CommandArgument.ToString();
            }

            // Rows are fetched here and bound straight to the table view, using the hidden fields
            // just updated above.
            RunQueryResults runs = GetRunList();

            e.Item.OwnerTableView.DataSource = runs.Runs.ToList<Run>();
            e.Item.OwnerTableView.VirtualItemCount = runs.TotalRecords;
            
            e.Item.OwnerTableView.Rebind();
        }

        /// <summary>
        /// Builds the query from the search text, the two date pickers, the grid's current page and
        /// size, and the hidden sort fields. An unset picker becomes default(DateTime), equal to
        /// DateTime.MinValue, and is passed to RunListInQueue as is.
        /// </summary>
        private RunQueryResults GetRunList()
        {
            RunQueryResults runs;

            // Get values from filter fields
            DateTime startDate = ((dtStart.SelectedDate != null) ? Convert.ToDateTime(dtStart.SelectedDate) : new DateTime());
            DateTime endDate = ((dtEnd.SelectedDate != null) ? Convert.ToDateTime(dtEnd.SelectedDate) : new DateTime());
            int pageSize = grdRunList.PageSize;
            
            runs = RunList.RunListInQueue(txtTextSearch.Text,
                                          startDate,
                                          endDate,
                                          grdRunList.CurrentPageIndex,
                                          pageSize,
                                          hdnSortField.Value,
                                          (hdnSortDescending.Value == "true"));           

            // A null result is replaced by an empty set so callers can call ToList on Runs without
            // a null check.
            if (runs == null)
            {
                runs = new RunQueryResults();
                runs.Runs = new Run[0];
            }

            return runs;
        }

        /// <summary>
        /// Keeps the start picker from going past the chosen end date; clearing the end date lifts
        /// the limit to DateTime.MaxValue.
        /// </summary>
        protected void dtEnd_SelectedDateChanged(object sender, Telerik.Web.UI.Calendar.SelectedDateChangedEventArgs e)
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
        /// The end picker cannot go before the chosen start date, and clearing the start date
        /// resets its minimum to DateTime.MinValue.
        /// </summary>
        protected void dtStart_SelectedDateChanged(object sender, Telerik.Web.UI.Calendar.SelectedDateChangedEventArgs e)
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
