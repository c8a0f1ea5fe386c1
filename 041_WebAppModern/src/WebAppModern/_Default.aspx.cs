using System;
using System.Web.UI.WebControls;

// This is the main page of WebApp, it takes care of loading the current
// progress of the sample run that is currently being processed.

namespace WebAppModern
{
    public partial class _Default : AuthPage
    {
        /// <summary>
        /// When the page is first loaded check to see if there is
        /// a run in progress
        /// </summary>
        /// <param name="sender">Page Object</param>
        /// <param name="e">Data for the event</param>
        protected void Page_Load(object sender, EventArgs e)
        {
            if (!Page.IsPostBack)
            {
                this.dsRunInProgress.DataBind();
                this.LoadCurrentProgress();     
            }

            // Both panels must exist in the FormView's current template. FindControl returns null
            // otherwise, and setting Visible then throws.
            if (Convert.ToBoolean(Application["UserManagementEnabled"]))
            {
                Panel pnlLastRefresh = (Panel)frmStatus.FindControl("pnlLastRefresh");
                pnlLastRefresh.Visible = true;
                pnlLastRefresh = (Panel)frmStatus.FindControl("pnlLastRefreshRunning");
                pnlLastRefresh.Visible = true;
            }
        }

        /// <summary>
        /// Loads the current progress when the page is first loaded.
        /// </summary>
        private void LoadCurrentProgress()
        {
            // The status timer is enabled only when user management is off. With it on, the
            // last-refresh panels are shown instead.
            if (!Convert.ToBoolean(Application["UserManagementEnabled"]))
            {
                //get the status of the instrument
                RunStatus status = RunStatus.GetRunStatus();

                this.tmrRunStatus.Enabled = true;
                //if you are not in idle state then refresh to fit in the percentage bar
                if (status.Status != "INSTRUMENT IDLE")
                {
                    // While a run is in progress, the poll interval comes from the run's update
                    // and estimated-completion times.
                    tmrRunStatus.Interval = RunStatus.CalculateInterval(status.RunUpdated, status.EstimatedCompletion);
                }
                else
                {
                    // Timer.Interval is in milliseconds, so 30 seconds gives 30000.
                    tmrRunStatus.Interval = (int)TimeSpan.FromSeconds(30).TotalMilliseconds;
                }
            }
        }

        /// <summary>
        /// Navigate to the instrument's run profile
        /// </summary>
        /// <param name="sender">Run Profile Link</param>
        /// <param name="e">Event arguments</param>
        protected void lnkRunProfile_Click(object sender, EventArgs e)
        {
            RunStatus status = RunStatus.GetRunStatus();
            // When no link is available the click does nothing.
            if (!String.IsNullOrEmpty(status.NavLink))
            {
                //take you to the instrument in the application.
                Response.Redirect(status.NavLink);
            }
        }

        /// <summary>
        /// Tick Even for refreshing status panel
        /// </summary>
        /// <param name="sender">Timer Object</param>
        /// <param name="e">eventargs</param>
        protected void tmrRunStatus_Tick(object sender, EventArgs e)
        {
            // The data source is rebound before the FormView so the view shows the fresh status.
            this.dsRunInProgress.DataBind();
            this.frmStatus.DataBind();
        }
    }
}
