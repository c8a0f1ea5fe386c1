using System.Windows;
using static Gen3Gui.GuiClientControl;
using TalviTo.Gen3.Core;

namespace Gen3Gui
{
    /// <summary>
    /// Helper class for Gen3List data model
    /// </summary>
    public class SampleItem
    {
        /// <summary>
        /// A number 1-N where N is the nubmer of lanes for the cartridge
        /// </summary>
        public string Lane { get; set; }

        /// <summary>
        /// The name of the sample
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// The registration file associated with this sample
        /// </summary>
        public string RLF { get; set; }

        /// <summary>
        /// The owner of this sample
        /// </summary>
        public string Owner { get; set; }

        /// <summary>
        /// The comments for this sample
        /// </summary>
        public string Comments { get; set; }

        /// <summary>
        /// Scian mode of the sample
        /// </summary>
         public string ScanMode { get; set; }

        /// <summary>
        /// Collapsed if no comments are provided, visible otherwise.
        /// </summary>
        public Visibility CommentsVisibility
        {
            // Null or empty comments collapse the row; comments made only of whitespace still show
            // it.
            get { return !string.IsNullOrEmpty(Comments) ? Visibility.Visible : Visibility.Collapsed; }
        }

   
        /// <summary>
        /// Column header label for the lane
        /// </summary>
        public static string LaneLabel
        {
            // The labels are static so column headers can bind without a SampleItem instance. Each
            // read asks StringResources again, and nothing is cached here.
            get { return GuiClientControl.StringResources.GetText(WorkflowType.SystemCore, ControlElementType.TextColumnSampleLane); }
        }

        /// <summary>
        /// Column header label for the sample name
        /// </summary>
        public static string SampleLabel
        {
            get { return GuiClientControl.StringResources.GetText(WorkflowType.SystemCore, ControlElementType.TextColumnSampleName); }
        }

        /// <summary>
        /// Column header label for the RLF
        /// </summary>
        public static string RlfLabel
        {
            // The RLF, owner and scan mode headers use the script column text keys rather than
            // sample keys.
            get { return GuiClientControl.StringResources.GetText(WorkflowType.SystemCore, ControlElementType.TextColumnScriptRLF); }
        }

        /// <summary>
        /// Column header label for the sample owner
        /// </summary>
        public static string OwnerLabel
        {
            get { return GuiClientControl.StringResources.GetText(WorkflowType.SystemCore, ControlElementType.TextColumnScriptOwner); }
        }

        /// <summary>
        /// Column header label for the scan mode
        /// </summary>
        public static string ScanModeLabel
        {
            get { return GuiClientControl.StringResources.GetText(WorkflowType.SystemCore, ControlElementType.TextColumnScriptScanMode); }
        }

        /// <summary>
        /// Column header label for the comments
        /// </summary>
        public static string CommentsLabel
        {
            // The comments header reuses the run summary comment text.
            get { return GuiClientControl.StringResources.GetText(WorkflowType.SystemCore, ControlElementType.TextColumnRunSummaryComment); }
        }

    }
}
