/*
 * Appends one text entry to the ReportEntries collection of the workflow's TestReportExtension.
 * The entry is printed later by TestReportOutput.
 */
namespace EvnoLiaActivities.General
{
    using System;
    using System.Activities;
    using System.Activities.Tracking;

    public sealed class TestReportAdd : EvnoLiaNativeActivity
    {
        [RequiredArgument] public InArgument<string> EntryToAdd { get; set; }

        protected override void Execute(NativeActivityContext context)
        {
            try
            {
                this._Context = context;
                base.OutputStatus(base.ActivityInfo());

                if (this._Context.GetExtension<TestReportExtension>() != null)
                {
                    // Entries are added in execution order. If the extension is absent, the entry
                    // is dropped without error.
                    this._Context.GetExtension<TestReportExtension>().ReportEntries.Add(this.EntryToAdd.Get(this._Context));
                }
            }
            catch (Exception e)
            {
                base.UnhandledError(e);
                throw;
            }
        }
    }
}
