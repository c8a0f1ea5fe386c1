/*
 * Runs a XAML workflow in a WorkflowApplication and keeps a stack of running applications, so
 * child workflows can be launched, resumed and aborted in nesting order. LaunchWorkflow sets up
 * the run log, the tracking service and the standard extensions, and reports the end of the run
 * through WorkflowCompletedDelegate. LaunchChildWorkflow pushes a child and, when it ends, resumes
 * the parent's ChildWorkflow bookmark. The top of WorkflowStack is the innermost running
 * application, which ResumeWorkflow, IsFailTestPaused and AbortWorkflow act on. TrackQueue runs
 * queued tasks one after another.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Activities;
using System.Activities.Statements;
using System.Activities.Tracking;
using System.Threading.Tasks;
using System.Activities.XamlIntegration;

namespace EvnoLiaActivities
{
    public class WorkflowManager
    {
        public const string LOG_FOLDER = @"C:\TalviTo\Gen3\LogData\WorkflowFoundation";

        private const string METHOD_NAME = "WorkflowManager";
        private const string CHILD_WORKFLOW_ERROR = "Child Workflow Error";

        /// <summary>
        /// These are flags for callers. The handlers and control methods below update them, but
        /// none of them checks the flags before acting.
        /// </summary>
        public bool IsRunning = false;
        public bool IsPaused = false;
        public Stack<WorkflowApplication> WorkflowStack;
        public TalviTo.Gen3.Core.Logger ServiceLogger;

        public delegate void WorkflowCompleted( ActivityInstanceState e, FailTestExtension FailTest);
        public WorkflowCompleted WorkflowCompletedDelegate;

        public delegate void ProgressMessage(string Description, double StepCompletion, double StepProportion );
        public ProgressMessage ProgressMessageDelegate;

        public delegate void WorkflowFaulted(DateTime EventTime, string Message, string CodeSource, string ActivitySource, string StackTrace);
        public WorkflowFaulted WorkflowFaultedDelegate;

        public delegate void HardwareStatus(string Message);
        public HardwareStatus HardwareStatusDelegate;

        public delegate void PauseMessage(string Message);
        public PauseMessage PauseMessageDelegate;

        public delegate void ActivityMessage(string Message, bool Highlight);
        public ActivityMessage ActivityMessageDelegate;

        public delegate void FailTestPause(FailTestExtension FailTest);
        public FailTestPause FailTestPauseDelegate;

        public delegate void FailLane(int Lane);
        public FailLane FailLaneDelegate;

        public TrackQueue Messages = new TrackQueue();
        /// <summary>
        /// Lines gathered during a run and written out by DumpLogToFile; LaunchWorkflow starts each
        /// run with an empty list.
        /// </summary>
        internal List<string> LogText = new List<string>();

        public void LaunchWorkflow(string FullPath, NanoTrackingService tracker, List<object> ExtensionObjects)
        {
            LogText = new List<string>();
            InitLogger(ServiceLogger, "CustomRun");

            WorkflowStack = new Stack<WorkflowApplication>();
            // Gives the tracker a reference back to this manager.
            tracker.FlowManager = this;
            Activity workflow = ActivityXamlServices.Load(FullPath);

            WorkflowApplication app = new WorkflowApplication(workflow);
            // Extensions are added in this order: the tracker, then the caller's non-null objects,
            // then new FailTest, TestReport, Monitor (given the service logger) and WorkflowID
            // extensions. All are added before Run.
            app.Extensions.Add(tracker);

            foreach (object x in ExtensionObjects)
            {
                if (x != null)
                {
                    app.Extensions.Add(x);
                }
            }

            FailTestExtension FailTestObj = new FailTestExtension();
            app.Extensions.Add(FailTestObj);

            TestReportExtension TestReportObj = new TestReportExtension();
            app.Extensions.Add(TestReportObj);

            MonitorExtension MonitorObj = new MonitorExtension();
            MonitorObj.SetLoggers(ServiceLogger);
            app.Extensions.Add(MonitorObj);

            WorkflowIDExtension WorkflowID = new WorkflowIDExtension();
            app.Extensions.Add(WorkflowID);

            app.Completed = delegate(WorkflowApplicationCompletedEventArgs e)
            {
                MonitorExtension monitor = e.GetInstanceExtensions<MonitorExtension>().FirstOrDefault();
                if (monitor != null)
                {
                    monitor.EndMonitor();
                }

                IsRunning = false;
                if (WorkflowCompletedDelegate != null)
                {
                    FailTestExtension fte = e.GetInstanceExtensions<FailTestExtension>().FirstOrDefault();
                    WorkflowCompletedDelegate(e.CompletionState, fte);
                }
            };

            app.Aborted = delegate(WorkflowApplicationAbortedEventArgs e)
            {
                MonitorExtension monitor = e.GetInstanceExtensions<MonitorExtension>().FirstOrDefault();
                if (monitor != null)
                {
                    monitor.EndMonitor();
                }

                IsRunning = false;
                if (WorkflowCompletedDelegate != null)
                {
                    FailTestExtension fte = e.GetInstanceExtensions<FailTestExtension>().FirstOrDefault();
                    // An abort whose reason message contains the child-workflow error text is
                    // reported as Faulted; every other abort is reported as Canceled.
                    if (e.Reason.Message.IndexOf(CHILD_WORKFLOW_ERROR) > -1)
                    {
                        WorkflowCompletedDelegate(ActivityInstanceState.Faulted, fte);
                    }
                    else
                    {
                        WorkflowCompletedDelegate(ActivityInstanceState.Canceled, fte);
                    }
                }
            };
            // The root is pushed before Run, so it sits at the bottom of the stack beneath any
            // children it launches.
            WorkflowStack.Push(app);
            app.Run();
            IsRunning = true;
            IsPaused = false;
        }

        private void InitLogger(TalviTo.Gen3.Core.Logger logger, string Name)
        {
            // A new run log is created when there is no logger, or when the current one already
            // writes into LOG_FOLDER, so each launch gets a fresh log there. A caller-set logger
            // that writes elsewhere is kept.
            if ((ServiceLogger == null) || (ServiceLogger.FilePath.IndexOf(LOG_FOLDER) > -1))
            {
                ServiceLogger = new TalviTo.Gen3.Core.Logger();
                System.IO.Directory.CreateDirectory(LOG_FOLDER);
                ServiceLogger.InitializeRunLog(LOG_FOLDER, Name);
            }
        }

        public void AbortWorkflow()
        {
            // Pops and aborts every application from the innermost child down to the root, leaving
            // the stack empty. With a root and one child, the child is aborted first.
            if (this.WorkflowStack.Count() > 0)
            {
                WorkflowApplication sub_app = this.WorkflowStack.Pop();
                while (sub_app != null)
                {
                    sub_app.Abort();
                    if (WorkflowStack.Count() > 0)
                    {
                        sub_app = WorkflowStack.Pop();
                    }
                    else
                    {
                        sub_app = null;
                    }
                }
            }
            IsRunning = false;
            IsPaused = false;
        }

        public void ResumeWorkflow(string BookmarkName)
        {
            // Resumes the named bookmark on the innermost application with a null value. Peek
            // throws InvalidOperationException if the stack is empty.
            WorkflowApplication sub_app = this.WorkflowStack.Peek();
            sub_app.ResumeBookmark(BookmarkName, null);
            IsPaused = false;
            IsRunning = true;
        }

        public bool IsFailTestPaused()
        {
            WorkflowApplication sub_app = this.WorkflowStack.Peek();
            return (sub_app.GetBookmarks().FirstOrDefault(inner => inner.BookmarkName == "FailTest") != null);
        }

        public void LaunchChildWorkflow(WorkflowApplication app)
        {
            WorkflowStack.Push(app);

            // When the child ends, it is popped, and the new top, its parent, is resumed at the
            // ChildWorkflow bookmark. The resume value is the child's termination exception if it
            // faulted, otherwise null. The parent must be waiting on that bookmark.
            app.Completed = delegate(WorkflowApplicationCompletedEventArgs e)
            {
                WorkflowStack.Pop();
                Exception thrownException = null;
                if (e.CompletionState == ActivityInstanceState.Faulted)
                {
                    thrownException = e.TerminationException;
                }

                WorkflowApplication sub_app = this.WorkflowStack.Peek();
                sub_app.ResumeBookmark("ChildWorkflow", thrownException);
            };
            app.Run();
        }

        internal void DumpLogToFile()
        {
            foreach (string LogEntry in LogText)
            {
                ServiceLogger.LogMessage(LogEntry, true);
            }
        }
    }

    /// <summary>
    /// Starts queued tasks one at a time in arrival order. Tasks must not have been started yet,
    /// because ExecuteNext calls Start on them.
    /// </summary>
    public class TrackQueue
    {
        private System.Collections.Concurrent.ConcurrentQueue<Task> m_Tasks;
        private int m_Count;
        /// <summary>
        /// Counts every task ever queued and is never reduced when tasks finish.
        /// </summary>
        public int Total;

        public TrackQueue()
        {
            m_Tasks = new System.Collections.Concurrent.ConcurrentQueue<Task>();
            m_Count = 0;
        }

        public virtual void Queue(Task t)
        {
            m_Tasks.Enqueue(t);
            // The task is enqueued before the count is raised, so whenever the count shows pending
            // work, TryDequeue finds a task. Only the call that moves the count from 0 to 1 starts
            // execution. For example, queueing A gives count 1 and A starts; queueing B gives
            // count 2 and B waits; when A ends the count drops to 1 and B starts; when B ends it
            // reaches 0 and the chain stops.
            if (System.Threading.Interlocked.Increment(ref m_Count) == 1)
            {
                ExecuteNext();
            }

            Total += 1;
        }

        private void ExecuteNext()
        {
            Task task;
            if (!m_Tasks.TryDequeue(out task))
            {
                throw new Exception("Problem in TaskQueue, no elements to dequeue while ExecuteNext got called somehow.");
            }

            // The continuation runs whether the task succeeded, faulted or was canceled, so one
            // failing task does not stall the tasks behind it.
            task.ContinueWith(delegate(Task t)
            {
                if (System.Threading.Interlocked.Decrement(ref m_Count) != 0)
                {
                    ExecuteNext();
                }
            });

            task.Start();
        }
    }
}
