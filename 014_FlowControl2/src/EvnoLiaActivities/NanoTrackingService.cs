/*
 * Receives records from the workflow runtime and routes them by type. Fault records and custom
 * records with a known Name each go to one handler, and anything else is ignored. Most handlers
 * wrap their work in an unstarted Task queued on FlowManager.Messages, leaving execution to
 * whoever drains that queue. Child workflow launches and lane failures run at once on the calling
 * thread. Handlers report their own exceptions through HandleTrackingError. FlowManager must be
 * set before records arrive, since every handler dereferences it. TrackNow lets WorkflowManager
 * push a record through the same routing.
 */
using System;
using System.Activities.Tracking;
using System.Diagnostics;
using System.Threading.Tasks;
using TalviTo.FlowDocumentManager;
using System.Windows.Threading;
using System.Windows;

namespace EvnoLiaActivities
{
    /// <summary>Retreives and logs tracking events from the workflow engine.</summary>
    public class NanoTrackingService : TrackingParticipant
    {
        private const string METHOD_NAME = "ActivityTracker"; // used for logging only
        /// <summary>
        /// HH already gives a 24-hour hour, so tt only appends the AM/PM designator after it.
        /// </summary>
        private const string TIME_FORMAT = "yyyyMMdd HH:mm:ss.fff tt";

        // UI Dispatcher
        public Dispatcher UIThread;

        /// <summary>
        /// Must be assigned before tracking starts. Handlers read its delegates, logger, pause
        /// flags, log buffer and message queue.
        /// </summary>
        internal WorkflowManager FlowManager;

        private static string GetLogTimeStamp(TrackingRecord record)
        {
            // EventTime is converted to local time before formatting, so log lines show the
            // machine's local clock.
            DateTime utcEventTime = record.EventTime;        // utc 
            DateTime localEventTime = utcEventTime.ToLocalTime();
            return localEventTime.ToString(TIME_FORMAT);
        }

        private void HandleTrackingError(Exception ex)
        {
            // Errors are reported only while the workflow is running. Once a pause handler clears
            // IsRunning, later tracking errors are dropped.
            if (FlowManager != null && FlowManager.IsRunning)
            {
                if (UIThread != null)
                {
                    // Invoke is synchronous, so the reporting thread waits until the message box
                    // is closed. Without a dispatcher the error goes to ServiceLogger instead, and
                    // it is dropped if that logger is null too.
                    UIThread.Invoke(
                        delegate()
                        {
                            MessageBox.Show("Unexpected Tracking Error occurred: " + ex.Message + "\n\n" + ex.Source, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                        }
                    );
                }
                else
                {
                    if (FlowManager.ServiceLogger != null)
                    {
                        FlowManager.ServiceLogger.LogMessage("Unexpected Tracking Error occurred: " + ex.ToString(), true);
                    }
                }
            }
        }

        /// <summary>
        /// The timeout is not used. TrackCore routes the record before Track returns, though queued
        /// handlers finish later.
        /// </summary>
        protected override void Track(TrackingRecord record, TimeSpan timeout)
        {
            TrackCore(record);
        }

        protected void TrackCore(TrackingRecord record)
        {
            // LOGS FAULTS
            if (record is FaultPropagationRecord)
            {
                TrackFault(record as FaultPropagationRecord);
            }

            // LOGS STATUS MESSAGES
            else if (record is CustomTrackingRecord)
            {
                var cRec = record as CustomTrackingRecord;

                // Names are compared exactly and case-sensitively, and an unlisted name is
                // ignored.
                if (cRec.Name == "StatusMsg")
                {
                    TrackStatusMsg(cRec);
                }
                else if (cRec.Name == "PauseMsg")
                {
                    TrackPauseMsg(cRec);
                }
                else if (cRec.Name == "ChildWorkflow")
                {
                    TrackChildWorkflow(cRec);
                }
                else if (cRec.Name == "ActivityStatus")
                {
                    TrackActivityStatus(cRec);
                }
                else if (cRec.Name == "WorkflowProgress")
                {
                    TrackWorkflowProgress(cRec);
                }
                else if (cRec.Name == "FailTest")
                {
                    TrackFailTest(cRec);
                }
                else if (cRec.Name == "FailLane")
                {
                    TrackFailLane(cRec);
                }
                else if (cRec.Name == "Image")
                {
                    TrackImage(cRec);
                }
            }
        }

        // This is an exposed method that is called directly by the WorkflowManager to handle critical tracking events one at a time.
        // No threading is involved. This works while the CFW Infinite Loop is spinning in the background.
        internal void TrackNow(TrackingRecord record)
        {
            TrackCore(record);
        }

        //***************
        // TrackingRecord handlers
        private void TrackFault(FaultPropagationRecord faultRec)
        {
            // Queue the task to be executed on the UI thread
            FlowManager.Messages.Queue(new Task(() =>
            {
                // The Task is only constructed here, not started. This body runs when the owner of
                // the Messages queue executes it.
                try
                {
                    if (FlowManager.ServiceLogger != null)
                    {
                        FlowManager.ServiceLogger.LogMessage(EvnoLiaDocument.LOG_SEPARATOR, true);
                        FlowManager.ServiceLogger.LogMessage(faultRec.Fault.ToString(), true);
                    }

                    // Call ResultsViewModel WorkflowFaulted
                    if (FlowManager.WorkflowFaultedDelegate != null)
                    {
                        // Passes the event time, the exception message and source, the name of the
                        // activity that raised the fault, and the stack trace.
                        FlowManager.WorkflowFaultedDelegate(faultRec.EventTime, faultRec.Fault.Message, faultRec.Fault.Source, faultRec.FaultSource.Name, faultRec.Fault.StackTrace);
                    }

                    // With DumpLogOnError set, the fault text is appended to the buffered LogText
                    // before DumpLogToFile writes the buffer out.
                    if (WorkflowConfiguration.Read(GeneralSectionBoolean.DumpLogOnError))
                    {
                        FlowManager.LogText.Add(faultRec.Fault.ToString());
                        FlowManager.ServiceLogger.LogMessage("** BEGIN RUN LOG **", true);
                        FlowManager.DumpLogToFile();
                    }
                }
                catch (Exception ex)
                {
                    HandleTrackingError(ex);
                }
            }
            ));
        }

        private void TrackStatusMsg(CustomTrackingRecord customRec)
        {
            // Queue the task to be executed on the UI thread
            FlowManager.Messages.Queue(new Task(() =>
            {
                try
                {
                    string msg = GetLogTimeStamp(customRec) + " " + CustomTrackingHelper.GetStatus(customRec);

                    // With StatusLog on, the message goes to the file (if LogToFile is set) and to
                    // the status window, but not to LogText. Only when StatusLog is off is it
                    // buffered for an error dump.
                    if (WorkflowConfiguration.Read(GeneralSectionBoolean.StatusLog))
                    {
                        // attempt to log the log message
                        if (FlowManager.ServiceLogger != null && WorkflowConfiguration.Read(GeneralSectionBoolean.LogToFile))
                            FlowManager.ServiceLogger.LogMessage(msg, false);

                        // Display in the Analyze Status Window
                        if (FlowManager.HardwareStatusDelegate != null)
                            FlowManager.HardwareStatusDelegate(msg);
                    }
                    else if (WorkflowConfiguration.Read(GeneralSectionBoolean.DumpLogOnError))
                    {
                        FlowManager.LogText.Add(msg);
                    }
                }
                catch (Exception ex)
                {
                    HandleTrackingError(ex);
                }
            }));
        }

        private void TrackPauseMsg(CustomTrackingRecord customRec)
        {
            // Queue the task to be executed on the UI thread
            FlowManager.Messages.Queue(new Task(() =>
            {
                try
                {
                    // Pause the Workflow
                    FlowManager.IsPaused = true;
                    // IsRunning is cleared before the delegate runs, so from this point on
                    // HandleTrackingError stops reporting.
                    FlowManager.IsRunning = false;

                    string msg = CustomTrackingHelper.GetMessage(customRec);

                    if (FlowManager.PauseMessageDelegate != null)
                        FlowManager.PauseMessageDelegate(msg);
                }
                catch (Exception ex)
                {
                    HandleTrackingError(ex);
                }
            }));
        }

        private void TrackChildWorkflow(CustomTrackingRecord customRec)
        {
            // Launch the child Workflow from within this method as it spawns a separate UI thread to display a progress bar
            // and would have the same syncronization issue if executed later via the Queue. 
            try
            {
                FlowManager.LaunchChildWorkflow(CustomTrackingHelper.GetChildWorkflow(customRec));
            }
            catch (Exception ex)
            {
                HandleTrackingError(ex);
            }
        }

        private void TrackActivityStatus(CustomTrackingRecord customRec)
        {
            // Queue the task to be executed on the UI thread
            FlowManager.Messages.Queue(new Task(() =>
            {
                try
                {
                    string msg = CustomTrackingHelper.GetMessage(customRec);
                    bool highlight = CustomTrackingHelper.GetHighlight(customRec);

                    // Unlike status messages, activity messages are logged whenever a logger
                    // exists, regardless of StatusLog or LogToFile.
                    string logMsg = GetLogTimeStamp(customRec) + " " + msg;

                    // log the log message
                    if (FlowManager.ServiceLogger != null)
                        FlowManager.ServiceLogger.LogMessage(logMsg, false);

                    if (WorkflowConfiguration.Read(GeneralSectionBoolean.DumpLogOnError))
                        FlowManager.LogText.Add(logMsg);

                    // Display in the Analyze Status Window
                    if (FlowManager.ActivityMessageDelegate != null)
                        FlowManager.ActivityMessageDelegate(msg, highlight);
                }
                catch (Exception ex)
                {
                    HandleTrackingError(ex);
                }
            }));
        }

        private void TrackWorkflowProgress(CustomTrackingRecord customRec)
        {
            // Queue the task to be executed on the UI thread
            FlowManager.Messages.Queue(new Task(
                delegate()
                {
                    try
                    {
                        // Progress reporting is skipped entirely when no dispatcher is set.
                        if (FlowManager.ProgressMessageDelegate != null && UIThread != null)
                        {
                            // A second hop onto the dispatcher at ContextIdle priority, which
                            // ranks below input and rendering, runs the delegate with the step
                            // integers converted to double.
                            UIThread.Invoke(
                                () =>
                                    FlowManager.ProgressMessageDelegate(
                                        CustomTrackingHelper.GetDescription(customRec), // Description
                                        Convert.ToDouble(CustomTrackingHelper.GetStepCompletion(customRec)),  // StepCompletion
                                        Convert.ToDouble(CustomTrackingHelper.GetStepProportion(customRec))   // StepProportion
                                    ),
                                DispatcherPriority.ContextIdle
                            );
                        }
                    }
                    catch (Exception ex)
                    {
                        HandleTrackingError(ex);
                    }
                }
            ));
        }

        private void TrackFailTest(CustomTrackingRecord customRec)
        {
            // Queue the task to be executed on the UI thread
            FlowManager.Messages.Queue(new Task(
                () =>
                {
                    try
                    {
                        FailTestExtension failTestExtension = CustomTrackingHelper.GetFailTestExtension(customRec);

                        // Pause
                        FlowManager.IsPaused = true;
                        // Applies the same pause state change as a pause message, before the UI is
                        // notified.
                        FlowManager.IsRunning = false;

                        // Notify the UI
                        if (FlowManager.FailTestPauseDelegate != null)
                            FlowManager.FailTestPauseDelegate(failTestExtension);
                    }
                    catch (Exception ex)
                    {
                        HandleTrackingError(ex);
                    }
                }
            ));
        }

        private void TrackFailLane(CustomTrackingRecord customRec)
        {
            // Runs directly on the calling thread without a try block, so a missing Lane key or an
            // exception from the delegate propagates out of TrackCore.
            if (FlowManager.FailLaneDelegate != null)
                FlowManager.FailLaneDelegate(CustomTrackingHelper.GetLane(customRec));
        }

        private void TrackImage(CustomTrackingRecord customRec)
        {
        }
    }
}
