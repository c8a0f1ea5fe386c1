using static Gen3Gui.GuiClientControl;
using TalviTo.Gen3.Core;

namespace Gen3Gui
{
    /// <summary>
    /// Helper class for Gen3List data model
    /// </summary>
    public class RunItem
    {
        /// <summary>
        /// The run name
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Created date time of the run
        /// </summary>
        public string Date { get; set; }

        /// <summary>
        /// The number of samples
        /// </summary>
        public string SampleCount { get; set; }

        /// <summary>
        /// Run Owner
        /// </summary>
        public string Owner { get; set; }

        /// <summary>
        /// Run status
        /// </summary>
        public string Status { get; set; }

        /// <summary>
        /// This is the filter that is used to identify the various runs.
        /// </summary>
        public DateType DateFilter { get; set; }

        /// <summary>
        /// Column header label for the run status
        /// </summary>
        public static string StatusLabel
        {
            // Read on every access rather than cached, so each header reflects the string
            // resources as they stand when the column binds. All four labels come from the
            // SystemCore table.
            get { return GuiClientControl.StringResources.GetText(WorkflowType.SystemCore, ControlElementType.TextColumnRunStatus); }
        }

        /// <summary>
        /// Column header label for the run creation date
        /// </summary>
        public static string CreatedDateLabel
        {
            get { return GuiClientControl.StringResources.GetText(WorkflowType.SystemCore, ControlElementType.TextColumnRunCreatedDate); }
        }

        /// <summary>
        /// Column header label for the sample count
        /// </summary>
        public static string SampleCountLabel
        {
            get { return GuiClientControl.StringResources.GetText(WorkflowType.SystemCore, ControlElementType.TextColumnRunSampleCount); }
        }

        /// <summary>
        /// Column header label for the run owner
        /// </summary>
        public static string OwnerLabel
        {
            // The owner header takes its text from the script owner element, not from a
            // run-specific element.
            get { return GuiClientControl.StringResources.GetText(WorkflowType.SystemCore, ControlElementType.TextColumnScriptOwner); }
        }

    }
}
