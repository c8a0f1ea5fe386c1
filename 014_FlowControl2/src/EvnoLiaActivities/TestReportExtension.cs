using System.Activities;
using System.Collections.Generic;

namespace EvnoLiaActivities
{
    /// <summary>
    /// Report lines build up in insertion order; this class never clears them.
    /// </summary>
    public class TestReportExtension
    {
        // store all report entries as they are saved for eventual printing
        public List<string> ReportEntries = new List<string>();
    }
}
