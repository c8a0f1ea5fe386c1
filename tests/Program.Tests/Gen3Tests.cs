using System;
using System.Collections.Generic;
using TalviTo.Gen3.FC;
using TalviTo.Gen3.Instrument;
using Xunit;
using StatusClassType = TalviTo.Gen3.Services.SampleTrackingMgr.StatusClassType;
using MessageType = TalviTo.Gen3.Core.MessageType;

namespace Program.Tests
{
    public class Gen3Tests
    {
        [Fact]
        public void ScanProgressSplitsTheRunIntoItsPhases()
        {
            // post-hyb 1 h, scan 1 h, system reset 20 min of a 2 h 20 min protocol
            var time = new RunProcessTime(3600, 3600, 1200, 8400);
            Assert.Equal(43, time.TotalPostHybPercent);
            Assert.Equal(43, time.TotalScanPercent);
            Assert.Equal(14, time.TotalSystemResetPercent);

            // scan half done, nothing left of it: the reset time is what remains
            time.UpdateForScan(0, 50);
            Assert.Equal(65, time.PercentComplete);
            Assert.Equal(100, time.CurrentPostHybPercent);
            Assert.Equal(51, time.CurrentScanPercent);
            Assert.Equal("0:20:00", time.ToTimeLeft());

            // with no reset left, a scan with nothing remaining that reports 0 % counts as done
            time = new RunProcessTime(3600, 3600, 0, 7200);
            // Without this rule, a finished scan with no reset after it would never reach 100.
            time.UpdateForScan(0, 0);
            Assert.Equal(100, time.PercentComplete);
            Assert.Equal(100, time.CurrentScanPercent);
        }

        [Fact]
        public void RunStatusRulesDecideWhatTheWorkflowServiceMayStartNext()
        {
            Assert.True(Helpers.ReadyForPostHyb(StatusClassType.RunRegistered));
            Assert.False(Helpers.ReadyForPostHyb(StatusClassType.PostHybComplete));
            Assert.True(Helpers.ReadyForScan(StatusClassType.PostHybComplete));
            // A scan may follow a failed post-hyb as well as a completed one.
            Assert.True(Helpers.ReadyForScan(StatusClassType.PostHybError));
            Assert.False(Helpers.ReadyForScan(StatusClassType.RunRegistered));
            Assert.True(Helpers.IsRunComplete(StatusClassType.ScanComplete));
            Assert.False(Helpers.IsRunComplete(StatusClassType.ScanProcessing));
        }

        [Fact]
        public void QueuedRunEventsAreForwardedInBatchesAndNoneIsLost()
        {
            using (var status = new RunProcessingStatus(1000, 1, RunProcessingStatus.EventReturnMethod.Dequeue))
            {
                var forwarded = new List<string>();
                // The handler is set before events are queued, so none are forwarded to nothing.
                status.protocolProcessingProgress = events => { foreach (var e in events) forwarded.Add(e.EventMessage); };
                for (int i = 1; i <= 5; i++) status.QueueEvent(new EventDataType { RunName = "run", EventMessage = "e" + i });

                // With these settings each report tick forwards two queued events in order. Five
                // events take three ticks, and the last tick forwards one.
                status.OnReportProcessTimeEvent(null, null);
                Assert.Equal(new[] { "e1", "e2" }, forwarded);
                status.OnReportProcessTimeEvent(null, null);
                status.OnReportProcessTimeEvent(null, null);
                Assert.Equal(new[] { "e1", "e2", "e3", "e4", "e5" }, forwarded);
            }
        }

        // What the workflow service forwards to its client when a fluidics workflow faults or fails to start (Critical),
        // is busy or fails a test (Warning), or is cancelled: an error reaches the client, so it stops waiting.
        [Fact]
        public void FailedFluidicsWorkflowReachesTheClientAsAnError()
        {
            EventDataType edt = Helpers.SetCallbackData(new FluidicsState("run", "run faulted and did not complete.", MessageType.Critical, null), ProcessType.ServiceProtocol);
            Assert.Equal(ResultType.Error, edt.EventResult);
            // A Warning becomes an Error result, not a message, so a waiting client stops.
            Assert.Equal(ResultType.Error, Helpers.MapMessageTypeToResultType(MessageType.Warning));
            Assert.Equal(ResultType.Cancel, Helpers.MapMessageTypeToResultType(MessageType.Cancelled));
            Assert.Equal(ResultType.Message, Helpers.MapMessageTypeToResultType(MessageType.Event));
        }
    }
}
