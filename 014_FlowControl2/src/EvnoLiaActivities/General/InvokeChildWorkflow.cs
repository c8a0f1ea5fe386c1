/*
 * Builds a child workflow from a XAML file and hands it to the tracking participants instead of
 * running it, while the parent waits on a bookmark. The file is looked up in the directory of the
 * FileInfo extension or, failing that, beside this assembly. The child receives whichever of the
 * parent's extensions are present. Resuming the "ChildWorkflow" bookmark ends the wait, and an
 * Exception passed as the resume value is rethrown in the parent.
 */
using System;
using System.IO;
using System.Activities;
using System.ComponentModel;
using System.Activities.Tracking;
using System.Activities.XamlIntegration;
using System.Reflection;
using TalviTo.SystemLib;

namespace EvnoLiaActivities.General
{
    [Designer(typeof(PelriNo.InvokeChildWorkflowDesigner))]
    public sealed class InvokeChildWorkflow : NativeActivity
    {
        public string WorkflowName { get; set; }
        public InArgument<WorkflowParameters> Parameters { get; set; }
        public string Comments { get; set; }

        protected override bool CanInduceIdle
        {
            get { return true; }
        }

        private void OnResumeBookmark(NativeActivityContext context, Bookmark bookmark, object obj)
        {
            // Any other resume value, including null, completes the activity normally.
            if (obj is Exception)
                throw obj as Exception;
        }

        protected override void Execute(NativeActivityContext context)
        {
            // Created before the child is built, so the activity idles once Execute returns;
            // CanInduceIdle must be true for this.
            context.CreateBookmark("ChildWorkflow", OnResumeBookmark);

            string directory = null;
            if (context.GetExtension<FileInfo>() != null)
                directory = context.GetExtension<FileInfo>().Directory.FullName;
            if (String.IsNullOrEmpty(directory))
            {
                // get the local directory, it is the same as ours
                directory = System.IO.Path.GetDirectoryName(new Uri(Assembly.GetExecutingAssembly().CodeBase).LocalPath);
            }

            // WorkflowName is relative to the chosen directory, and a missing or invalid file
            // makes Load throw.
            Activity workflow = ActivityXamlServices.Load(Path.Combine(directory, WorkflowName));
            WorkflowApplication wfApp = new WorkflowApplication(workflow);
            wfApp.Extensions.Add(context.GetExtension<TrackingParticipant>());
            if (context.GetExtension<FileInfo>() != null)
                wfApp.Extensions.Add(context.GetExtension<FileInfo>());

            // An explicit Parameters argument wins over the parent's WorkflowParameters extension:
            // when both are set, only the argument object reaches the child.
            if (Parameters.Get(context) != null)
                wfApp.Extensions.Add(Parameters.Get(context));
            else if (context.GetExtension<WorkflowParameters>() != null)
                wfApp.Extensions.Add(context.GetExtension<WorkflowParameters>());

            if (context.GetExtension<MonitorExtension>() != null)
                wfApp.Extensions.Add(context.GetExtension<MonitorExtension>());

            if (context.GetExtension<FailTestExtension>() != null)
                wfApp.Extensions.Add(context.GetExtension<FailTestExtension>());

            if (context.GetExtension<SystemLibrary>() != null)
                wfApp.Extensions.Add(context.GetExtension<SystemLibrary>());

            if (context.GetExtension<TestReportExtension>() != null)
                wfApp.Extensions.Add(context.GetExtension<TestReportExtension>());

            // The WorkflowApplication itself travels in this record; the second record only
            // reports the full path as a status message.
            var record = new CustomTrackingRecord("ChildWorkflow")
            {
                Data =
                {
                    { "ChildWorkflow", wfApp }
                }
            };
            context.Track(record);
            var recm = new CustomTrackingRecord("StatusMsg")
            {
                Data =
                {
                    { "Status", "Invoked Child Workflow: " + Path.Combine(directory, WorkflowName) }
                }
            };
            context.Track(recm);
        }
    }
}
