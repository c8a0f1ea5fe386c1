/*
 * Defines four status groups and an instrument status record whose StatusGroup property derives
 * one of them from the CurrentStage text. Every field can hold null, so an unset stage,
 * percentage, count or timestamp stays null rather than taking a default.
 */
using System;

namespace MireVo.Shared.Model
{
    /// <summary>
    /// StatusGroup properties return these names through ToString, so renaming a member changes the
    /// returned text.
    /// </summary>
    public enum StatusGroups
    {
        Pending,
        InProgress,
        Complete,
        CompleteWithError
    }

    public class InstrumentStatus : ModelBase
    {
        public String CurrentStage { get; set; }
        public int? PercentComplete { get; set; }
        public String RunName { get; set; }
        public String Status { get; set; }
        public String Comments { get; set; }
        public String InitiatedByUser { get; set; }
        public DateTime? RunCreated { get; set; }
        public DateTime? RunStarted { get; set; }
        public DateTime? RunUpdated { get; set; }
        public DateTime? LastCommunication { get; set; }
        public DateTime? EstimatedCompletion { get; set; }
        public TimeSpan? EstimatedRemaining { get; set; }
        public int? ReagentRuns { get; set; }
        public int? WasteRuns { get; set; }
        public DateTime? ReagentExpiration { get; set; }

        public String StatusGroup
        {
            get
            {
                // Matching is exact and case-sensitive, so "complete" or a null stage matches no
                // case, falls to default and yields "InProgress".
                switch (CurrentStage)
                {
                    case "Run complete":
                    case "Complete":
                        return StatusGroups.Complete.ToString();
                    case "Created":
                        return StatusGroups.Pending.ToString();
                    case "Error":
                    case "Aborted":
                    case "Scan aborted":
                        return StatusGroups.CompleteWithError.ToString();
                    default:
                        return StatusGroups.InProgress.ToString();
                }
            }
        }
    }
}
