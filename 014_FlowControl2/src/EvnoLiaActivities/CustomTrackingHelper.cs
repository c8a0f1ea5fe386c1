/*
 * Pulls typed values out of the Data dictionary of custom tracking records, using one fixed key
 * per getter, so the tracking handlers do not repeat the key strings and casts.
 */
using System.Activities;
using System.Activities.Tracking;

namespace EvnoLiaActivities
{
    /// <summary>
    /// Every getter except GetHighlight indexes Data directly. A missing key throws
    /// KeyNotFoundException, and a value of another type throws InvalidCastException.
    /// </summary>
    internal class CustomTrackingHelper
    {
        // Helper methods for accessing custom tracking record information
        public static WorkflowApplication GetChildWorkflow(CustomTrackingRecord customRec) { return (WorkflowApplication)customRec.Data["ChildWorkflow"]; }
        public static string GetDescription(CustomTrackingRecord customRec) { return (string)customRec.Data["Description"]; }
        public static FailTestExtension GetFailTestExtension(CustomTrackingRecord customRec) { return (FailTestExtension)customRec.Data["FailTestExtension"]; }
        /// <summary>
        /// Highlight is optional: when the record carries no such key, the result is false.
        /// </summary>
        public static bool GetHighlight(CustomTrackingRecord customRec) { object highlight; return customRec.Data.TryGetValue("Highlight", out highlight) ? (bool)highlight : false; }
        public static int GetLane(CustomTrackingRecord customRec) { return (int)customRec.Data["Lane"]; }
        public static string GetMessage(CustomTrackingRecord customRec) { return (string)customRec.Data["Message"]; }
        public static string GetStatus(CustomTrackingRecord customRec) { return (string)customRec.Data["Status"]; }
        public static int GetStepCompletion(CustomTrackingRecord customRec) { return (int)customRec.Data["StepCompletion"]; }
        public static int GetStepProportion(CustomTrackingRecord customRec) { return (int)customRec.Data["StepProportion"]; }
    }
}
