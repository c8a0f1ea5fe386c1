using TalviTo.Gen3.Database;

namespace WebAppModern
{
    // What the download-logs page lists (its run type drop-down): the post-hyb runs (RunType.PostHyb, the run type id
    // RunList.RunListAdminDownload filters on) or the instrument's system logs, which are no run type.
    public enum RunTypeAdmin
    {
        /// <summary>
        /// Not a run type, so it takes no RunType value.
        /// </summary>
        Runs = RunType.PostHyb,
        SystemLogs = -1
    }
}
