using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Runtime.Serialization;
using TalviTo.Gen3.Services.WorkflowMgr;
using TalviTo.Gen3.Services.SampleTrackingMgr;
using TalviTo.Gen3.Database;
using Run = TalviTo.Gen3.Database.Run;
using StatusClassType = TalviTo.Gen3.Database.StatusClassType;

namespace WebAppModern
{
    /// <summary>
    /// This class contains a serializable object that represents a bag of data for polling a run status into a client browser.
    /// </summary>
    [DataContract]
    public class RunStatus
    {
        /// <summary>
        /// idle constant shown for status.
        /// </summary>
        public const string IDLE = "INSTRUMENT IDLE";

        /// <summary>
        /// The minimum information label, indicating nothing is displayed
        /// </summary>
        public const string NA = "N/A";

        /// <summary>
        /// The size of a maximum lane's progress bar.
        /// </summary>
        private const string MAX_WIDTH = "285px";

        /// <summary>
        /// The size of a maximum lane's progress bar.
        /// </summary>
        private const int MAX_WIDTH_NUM = 285;

        /// <summary>
        /// The alternate row size of progress bar.
        /// </summary>
        private const string MAX_WIDTH_ALTERNATE = "263px";

        /// <summary>
        /// The alternate row size of progress bar.
        /// </summary>
        private const int MAX_WIDTH_ALTERNATE_NUM = 263;

        /// <summary>
        /// the field in the current process indicating post hyb onging.
        /// </summary>
        private const string POST_HYB = "POST HYBRIDIZATION";

        /// <summary>
        /// the field in the current process indicating scan baking.
        /// </summary>
        private const string SCAN = "SCAN";

        /// <summary>
        /// the field in the current process indicating system reset.
        /// </summary>
        private const string SYSTEM_RESET = "CLEANING";

        /// <summary>
        /// The url nav link
        /// </summary>
        private const string NAV_URL = "RunProfile.aspx?run={0}";

        /// <summary>
        /// Gets or sets the state of the javscript running on the client. 
        /// </summary>
        /// <value>The state of the javascript.</value>
        public string CurrentStage
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the percent complete.
        /// </summary>
        /// <value>The percent complete.</value>
        public int Percent
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the post hyb percent.
        /// </summary>
        /// <value>The post hyb percent.</value>
        public int PostHybPercent
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the max post hyb percent.
        /// </summary>
        /// <value>The max post hyb percent.</value>
        public int MaxPostHybPercent
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the scan percent.
        /// </summary>
        /// <value>The scan percent.</value>
        public int ScanPercent
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the system reset percent.
        /// </summary>
        /// <value>The system reset percent.</value>
        public int SystemResetPercent
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the percent label.
        /// </summary>
        /// <value>The percent label.</value>
        public string PercentLabel
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the estimated run completed label as a string '[Date Time]'.
        /// </summary>
        /// <value>The estimated run completed label.</value>
        public string EstimatedCompletionLabel
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the estimated run completed as a non-display value as a nullable date time object.
        /// </summary>
        /// <value>The estimated run completed.</value>
        public DateTime? EstimatedCompletion
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the estimated run time label as a string 'XX Hour(s), XX Minute(s)'
        /// </summary>
        /// <value>The estimated run time label.</value>
        public string EstimatedTimeLabel
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the estimated run time as a non-display button as a timeSpan.
        /// </summary>
        /// <value>The estimated run time.</value>
        public TimeSpan EstimatedTime
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the name of the run.
        /// </summary>
        /// <value>The name of the run.</value>
        public string RunName
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the status.
        /// </summary>
        /// <value>The status.</value>
        public string Status
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the nav link.
        /// </summary>
        /// <value>The nav link.</value>
        public string NavLink
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the run updated.
        /// </summary>
        /// <value>The run updated.</value>
        public DateTime? RunUpdated
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the hide in progress class.
        /// </summary>
        /// <value>The hide in progress class.</value>
        public string HideInProgressClass
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the hide last run class.
        /// </summary>
        /// <value>The hide last run class.</value>
        public string HideLastRunClass
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the hide post hyb percent.
        /// </summary>
        /// <value>The hide post hyb percent.</value>
        public string HidePostHybPercent
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the hide scan percent.
        /// </summary>
        /// <value>The hide scan percent.</value>
        public string HideScanPercent
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the process percent label.
        /// </summary>
        /// <value>The process percent label.</value>
        public string ProcessPercentLabel
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the sample progress style.
        /// </summary>
        /// <value>The sample progress style.</value>
        public string[] SampleProgressStyle
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the sample widths.
        /// </summary>
        /// <value>The sample widths.</value>
        public string[] SampleWidths
        {
            get;
            set;
        }

        /// <summary>
        /// Calculates the interval.
        /// </summary>
        /// <param name="Start">The start.</param>
        /// <param name="ETC">The etc.</param>
        /// <returns>The amount of milliseconds based on the time between start and end.</returns>
        public static int CalculateInterval(DateTime? Start, DateTime? ETC)
        {
            // Default and minimum poll period is 15,000 ms.
            int returnValue = 15000;
            
            // Check if we can calculate...
            if(Start.HasValue && ETC.HasValue)
            {
                // Both have a value
                // Lets figure out the appropriate time...
                TimeSpan value = Convert.ToDateTime(ETC) - Convert.ToDateTime(Start);

                // Poll about 100 times over the remaining span. The range check keeps
                // Convert.ToInt32 from overflowing. For example, 3 h gives 10,800,000 / 100 =
                // 108,000 ms. Spans under 25 min, or negative spans, keep the default.
                if (value.TotalMilliseconds / 100 < Int32.MaxValue && 
                   value.TotalMilliseconds / 100 > Int32.MinValue &&
                   value.TotalMilliseconds / 100 > 15000)
                {
                    // Check that we are within parameters for an Integer and Greater than the default.
                    returnValue = Convert.ToInt32(Math.Round(value.TotalMilliseconds / 100.0, 0));
                }

            }

            // Double check for error and reset.
            if (returnValue < 15000)
            {
                // Guarantees the 15 s floor on every path.
                returnValue = 15000;
            }

            return returnValue;
        }

        /// <summary>
        /// Fully initializes the default state of a RunStatus object to remove data.
        /// </summary>
        /// <returns>A runStatus object with a blank runStatus object.</returns>
        public static RunStatus GetRunStatus()
        {
            // Starts in the idle state. Everything below only overrides these defaults.
            RunStatus returnVal = new RunStatus()
            {
                CurrentStage = NA,
                RunName = NA,
                EstimatedCompletionLabel = NA,
                EstimatedTimeLabel = NA,
                PercentLabel = "",
                Status = IDLE,
                NavLink = "javascript:;",
                RunUpdated = null,
                HideInProgressClass = "IdleHide",
                HideLastRunClass = "IdleHide",
                HidePostHybPercent = "IdleHide",
                HideScanPercent = "IdleHide",
            };

            // First see if we get any run progress
            RunProcessTime times = RunList.GetRunStatus();

            // Check that we have data...
            if (times != null)
            {
                // Populate information...
                returnVal.Percent = times.PercentComplete;
                // Shown as e.g. "42% complete".
                returnVal.PercentLabel = times.PercentComplete + "% complete";
                returnVal.EstimatedCompletionLabel = times.EstimatedTimeComplete.ToShortDateString() + " " + times.EstimatedTimeComplete.ToShortTimeString();
                // Uses the Hours and Minutes components of the span, not totals. 26 h 5 min left
                // is shown as "2 Hour(s), 5 Minute(s)", and a past completion time gives negative
                // numbers.
                returnVal.EstimatedTimeLabel = (times.EstimatedTimeComplete - DateTime.Now).Hours + " Hour(s), " +
                                      (times.EstimatedTimeComplete  - DateTime.Now).Minutes + " Minute(s)";
                returnVal.PostHybPercent = times.CurrentPostHybPercent;
                returnVal.MaxPostHybPercent = times.TotalPostHybPercent;
                returnVal.ScanPercent = times.CurrentScanPercent;
                returnVal.SystemResetPercent = times.CurrentSystemResetPercent;
            }

            // Now see what the last 'in progress' run is...
            if (times != null)
            {
                // Get the current progress date.
                List<Run> currentInProgress =  RunList.RunListInProgress();

                // Check if we got any results.
                if (currentInProgress.Count > 0)
                {
                    // This will be the only run in progress.
                    Run currentRun = currentInProgress.First();

                    // Load the current attributes.
                    Run currentRunWithSamples = RunList.LoadRun(currentRun.Name);

                    // Only the first run in progress is shown.
                    returnVal.RunName = currentRun.Name;
                    returnVal.NavLink = String.Format(NAV_URL, currentRun.URLEncodedName);
                    returnVal.CurrentStage = currentRun.CurrentProcess.Trim();
                    returnVal.Status = currentRun.ParentStatusStr + "... ";
                    returnVal.RunUpdated = currentRun.UpdatedDate;
                    returnVal.HideInProgressClass = "IdleShow";

                    // Check the current process and populate the right status variable.
                    if (returnVal.CurrentStage.Trim().ToUpper() == POST_HYB)
                    {
                        // The stage is compared trimmed and upper-cased, so case and padding do
                        // not matter. The "... " suffix is added only after the match.
                        returnVal.HidePostHybPercent = "IdleShow";
                        returnVal.CurrentStage = returnVal.CurrentStage + "... ";
                        returnVal.ProcessPercentLabel = returnVal.PostHybPercent + "% Complete";
                    }
                    else if (returnVal.CurrentStage.Trim().ToUpper() == SCAN)
                    {
                        returnVal.HideScanPercent = "IdleShow";
                        returnVal.CurrentStage = returnVal.CurrentStage + "... ";
                        returnVal.ProcessPercentLabel = returnVal.ScanPercent + "% Complete";
                    }
                    else if (returnVal.CurrentStage.Trim().ToUpper() == SYSTEM_RESET)
                    {
                        // Cleaning reuses the scan percent element but shows the system reset
                        // percentage.
                        returnVal.HideScanPercent = "IdleShow";
                        returnVal.CurrentStage = returnVal.CurrentStage + "... ";
                        returnVal.ProcessPercentLabel = returnVal.SystemResetPercent + "% Complete";
                    }

                    // Set the samples.
                    setSamples(currentRunWithSamples, returnVal);
                }
                else
                {
                    // Clear percent complete...
                    returnVal.PercentLabel = "";
                    // Progress data exists but no run is in progress, so the last completed run is
                    // shown instead.
                    setStatusByCompleted(returnVal);
                }
            }
            else
            {
                // Run was not currently in progress..
                setStatusByCompleted(returnVal);
            }

            // Return value.
            return returnVal;
        }

        /// <summary>
        /// Sets the status by completed state.
        /// </summary>
        /// <param name="status">The status.</param>
        private static void setStatusByCompleted(RunStatus status)
        {
            // Initialize...
            Run run = RunList.LastCompletedRun();

            // Check for null
            if (run != null)
            {
                // Load the attributes...
                Run runWithSamples = RunList.LoadRun(run.Name);

                // Populate values
                status.RunName = run.Name;
                // The lanes get null here, so every lane shows idle with zero width even when a
                // completed run exists.
                status.NavLink = String.Format(NAV_URL, run.URLEncodedName);
                status.CurrentStage = run.CurrentProcess;
                status.RunUpdated = run.UpdatedDate;
                status.HideLastRunClass = "IdleShow";

                // Set the samples.
                setSamples(null, status);
            }
            else
            {
                // Set the samples.
                setSamples(null, status);
            }
        }

        /// <summary>
        /// Sets the sample information apporipatly.
        /// </summary>
        /// <param name="run">The run.</param>
        /// <param name="status">The status.</param>
        private static void setSamples(Run run, RunStatus status)
        {
            // Allocate the queue.
            status.SampleWidths = new string[12];
            // Always 12 lanes. Index i is LaneID i + 1.
            status.SampleProgressStyle = new string[12];

            // Calculate first.
            for (int i = 0; i < 12; i++)
            {
                string defaultWidth = "0px";
                int maxWidth = 0;

                // Calculate the default.
                if (IsLaneAlternateRow(i) == false)
                {
                    // Lanes 1 to 6 use the full 285px bar, and lanes 7 to 12 use 263px.
                    defaultWidth = MAX_WIDTH;
                    maxWidth = MAX_WIDTH_NUM;
                }
                else
                {
                    defaultWidth = MAX_WIDTH_ALTERNATE;
                    maxWidth = MAX_WIDTH_ALTERNATE_NUM;
                }

                // Check for status still running...
                if (run != null && run.SampleList != null && run.SampleList.FirstOrDefault(inner => inner.LaneID == (i + 1)) != null)
                {
                    // Grab the sample.
                    Sample currentSample = run.SampleList.FirstOrDefault(inner => inner.LaneID == (i + 1));
                    // A lane counts as running only when the run has a sample with that LaneID.
                    status.SampleProgressStyle[i] = "StatusLaneProgress";

                    // This is post hyb, we use the post hyb percent.
                    if (run.CurrentProcess.Trim().ToUpper() == POST_HYB)
                    {
                        // Width scales with the post-hyb percent, rounded away from zero. For
                        // example, 285px at 50% gives 142.5, shown as 143px.
                        status.SampleWidths[i] = Math.Round(Convert.ToDouble(maxWidth * (Convert.ToDouble(status.PostHybPercent) / 100.0)), 0, MidpointRounding.AwayFromZero) + "px";
                    }
                    else
                    {
                        // This is either scan or system reset, or some running image process...
                        // Check sample status...
                        if(currentSample.CurrentStatus == StatusClassType.ScanPending ||
                           currentSample.CurrentStatus == StatusClassType.PostHybPending ||
                           currentSample.CurrentStatus == StatusClassType.ScanProcessing)
                        {
                            // Set back to blank
                            status.SampleWidths[i] = defaultWidth;
                        }
                        else
                        {
                            // Set back to max percent
                            status.SampleWidths[i] = Math.Round(Convert.ToDouble(maxWidth * (Convert.ToDouble(status.MaxPostHybPercent) / 100.0)), 0, MidpointRounding.AwayFromZero) + "px";
                        }
                    }
                }
                else
                {
                    // Lane doesn't exist in the run list. Assigned invalid...
                    if (run == null)
                    {
                        // With no run, every lane is idle and empty. With a run that has no sample
                        // in this lane, the lane is blank at full width.
                        status.SampleProgressStyle[i] = "StatusLaneIdle";
                        status.SampleWidths[i] = "0px";
                    }
                    else
                    {
                        status.SampleProgressStyle[i] = "StatusLaneBlank";
                        status.SampleWidths[i] = defaultWidth;
                    }
                }
            }
        }

        /// <summary>
        /// Determines whether [is lane alternate row] [the specified lane number].
        /// </summary>
        /// <param name="LaneNum">The lane number.</param>
        /// <returns>True if the row is alternate, otherwise false.</returns>
        private static bool IsLaneAlternateRow(int LaneNum)
        {
            bool returnVal = false;

            // LaneNum is zero-based, so indices 6 to 11 (lanes 7 to 12) are the alternate row.
            returnVal = LaneNum + 1 > 6;

            return returnVal;
        }
    }
}
