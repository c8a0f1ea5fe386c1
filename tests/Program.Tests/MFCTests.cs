using System.ComponentModel;
using System.Threading;
using EvnoLiaActivities;
using TalviTo.Gen3.Core;
using TalviTo.Gen3.FC;
using Xunit;

namespace Program.Tests
{
    // FluidicsTask.ReportCompletionState takes System.Activities' ActivityInstanceState, which Mono lacks: it is followed, not run.
    public class MFCTests
    {
        [Fact]
        public void FluidicsTaskRunsOneAtATimeAndReportsAPauseWithTheFailTestMessage()
        {
            SynchronizationContext.SetSynchronizationContext(null);   // as on a service thread: callbacks go to the thread pool
            var task = new FluidicsTask { Logger = new Logger() };
            Assert.True(task.Prepare());
            // A second Prepare before completion is refused and leaves the busy text in Error.
            Assert.False(task.Prepare());
            Assert.Equal("Fluidics task is busy.", task.Error);

            var paused = new ManualResetEvent(false);
            FluidicsState state = null;
            // The callback runs on a pool thread, so the test waits on the event before reading
            // state; the 30 s timeout keeps a hang from blocking the run.
            task.m_OnProgressCallback = e => { state = (FluidicsState)((ProgressChangedEventArgs)e).UserState; paused.Set(); };
            task.ReportPauseState("run1", "PostHyb", new FailTestExtension { TestFailed = true, Message = "Insert a card." });
            Assert.True(paused.WaitOne(30000));
            Assert.Equal(MessageType.Pause, state.Type);
            Assert.Equal("Insert a card.", state.Message);

            var completed = new ManualResetEvent(false);
            task.m_OnCompletedCallback = e => completed.Set();
            // Completion, not the pause, frees the task: Prepare succeeds again only after
            // ReportCompletion.
            task.ReportCompletion(new AsyncCompletedEventArgs(null, false, null));
            Assert.True(completed.WaitOne(30000));
            Assert.False(task.IsTaskActive());   // the next task may start
            Assert.True(task.Prepare());
        }
    }
}
