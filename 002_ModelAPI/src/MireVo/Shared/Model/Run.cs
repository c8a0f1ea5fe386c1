/*
 * Run record with its instrument, stage text, timestamps and notification settings, and a
 * StatusGroup derived from the stage.
 */
using System;

namespace MireVo.Shared.Model
{
  public class Run : ModelBase
  {
    public Int32 RunID { get; set; }
    public Int32 InstrumentID { get; set; }
    public String Name { get; set; }
    public String CurrentStage { get; set; }
    public DateTime? RunCreated { get; set; }
    public DateTime? RunUpdated { get; set; }
    public String InitiatedByUser { get; set; }
    public NotificationSettings Notifications { get; set; }

    public String StatusGroup 
    {
        get
        {
            // These stage names differ from the ones InstrumentStatus matches. For example,
            // "ScanAbort" maps to CompleteWithError, while any unlisted or null stage, or a case
            // variant such as "runcomplete", falls to default and yields InProgress.
            switch (CurrentStage)
            {
                case "AnalysisError":
                case "PostHybError":
                case "ReportError":
                case "ScanError":
                case "ReportCompleteWithError":
                case "PostHybAbort":
                case "ScanAbort":
                    return StatusGroups.CompleteWithError.ToString();
                case "RunComplete":
                    return StatusGroups.Complete.ToString();
                case "RunRegistered":
                    return StatusGroups.Pending.ToString();
                default:
                    return StatusGroups.InProgress.ToString();
            }
        }
    }
  }
  
}
