namespace TalviTo.Gen3.Database
{
    // What the web app's sample list (041 SampleList.LoadFromSelectedRun) keeps on each sample for its page:
    // the names of the sample's RCC and MTX files and the CSS classes of the FOV and comments columns.
    public partial class Sample
    {
        public string RCCFile { get; set; }

        public string MTXFile { get; set; }

        public string FOVVisibleClass { get; set; }

        public string FOVCommentsWidth { get; set; }

        public string FOVCommentsColumnWidth { get; set; }
    }

    // How the web app's run status (041 RunStatus) shows a run: its name for a link, its parent status,
    // and the stage it is in, named as RunStatus compares it (POST HYBRIDIZATION, SCAN, CLEANING).
    public partial class Run
    {
        /// <summary>
        /// The name is encoded so it can sit in a query string, e.g. "Run A&amp;B" becomes
        /// "Run+A%26B".
        /// </summary>
        public string URLEncodedName { get { return System.Web.HttpUtility.UrlEncode(Name); } }

        public string ParentStatusStr { get { return ParentStatus.ToString(); } }

        /// <summary>
        /// The status is matched on the start of its enum name and checked in this order. Every
        /// status beginning PostHyb, Scan or SystemReset maps to one stage; any other status is
        /// shown under its own name.
        /// </summary>
        public string CurrentProcess
        {
            get
            {
                string status = Status.ToString();
                if (status.StartsWith("PostHyb"))
                    return "Post Hybridization";
                if (status.StartsWith("Scan"))
                    return "Scan";
                if (status.StartsWith("SystemReset"))
                    return "Cleaning";
                return status;
            }
        }
    }
}
