/*
 * Writes the collected test report as an "ActivityStatus" tracking record. The record contains a
 * separator line, a heading and each entry from TestReportExtension on its own line.
 */
namespace EvnoLiaActivities.General
{
    using System;
    using System.Activities;
    using System.Activities.Tracking;

    public sealed class TestReportOutput : EvnoLiaNativeActivity
    {
        protected override void Execute(NativeActivityContext context)
        {
            try
            {
                this._Context = context;
                base.OutputStatus(base.ActivityInfo());

                // This text is sent only when no TestReportExtension is registered. An extension
                // with an empty list instead produces just the separator and the heading.
                string strOut = "No entries found.";
                if (this._Context.GetExtension<TestReportExtension>() != null)
                {
                    strOut = EvnoLiaNativeActivity.LOG_SEPARATOR + "\n";
                    strOut += "Fluidics Test Output:\n";
                    foreach (string strEntry in this._Context.GetExtension<TestReportExtension>().ReportEntries)
                    {
                        strOut = strOut + strEntry + "\n";
                    }
                }

                // The record is built directly rather than through OutputStatus, and Highlight is
                // set to false.
                CustomTrackingRecord statusRecord = new CustomTrackingRecord("ActivityStatus")
                {
                    Data = { { "Message", strOut }, { "Highlight", false } }
                };
                this._Context.Track(statusRecord);
            }
            catch (Exception e)
            {
                base.UnhandledError(e);
                throw;
            }
        }
    }
}
