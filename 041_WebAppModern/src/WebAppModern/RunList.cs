using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using TalviTo.Gen3.Services;
using TalviTo.Gen3.Services.SampleTrackingMgr;
using TalviTo.Gen3.Services.WorkflowMgr;
using TalviTo.Gen3.Database;
using Run = TalviTo.Gen3.Database.Run;
using RunType = TalviTo.Gen3.Database.RunType;
using RunStatusFilters = TalviTo.Gen3.Database.RunStatusFilters;
using RunSortFields = TalviTo.Gen3.Database.RunSortFields;
using ParentStatusEnum = TalviTo.Gen3.Database.ParentStatusEnum;
using FileType = TalviTo.Gen3.Services.SampleTrackingMgr.FileType;
using DateFilterType = TalviTo.Gen3.Services.SampleTrackingMgr.DateFilterType;

namespace WebAppModern
{
    /// <summary>
    /// Contains Static helper functions for accessing the different parts of the instrument service telemetry for Run process.
    /// </summary>
    public class RunList
    {
        /// <summary>
        /// The constant value from the run type for post hyb runs.
        /// </summary>
        public const int POST_HYB_RUN = 1;

        /// <summary>
        /// The constant value from the run type for the service module. Indicating our currently unrecognized runs.
        /// </summary>
        public const int SERVICE_RUN = 2;

        /// <summary>
        /// A constant value indicating the run type is for system logs.
        /// </summary>
        public const int SYSTEM_LOGS = 3;

        /// <summary>
        /// Checks if the system is currently busy.
        /// </summary>
        /// <returns>True if a run is in progress, otherwise false.</returns>
        public static bool IsSystemBusy()
        {
            bool returnValue = false;
            RunProcessTime timeData = GetRunStatus();
            returnValue = timeData != null;
            return returnValue;
        }

        /// <summary>
        /// Gets the most recently completed run.
        /// </summary>
        /// <returns>The most recently completed run.</returns>
        public static Run LastCompletedRun()
        {
            RunQueryFilter Filter = new RunQueryFilter();
            Filter.RunTypeFilter = RunType.PostHyb;
            Filter.SortType = RunSortFields.UpdatedDate;
            Filter.SortDescending = true;

            // Only Successfully Completed Runs
            Filter.StatusFilter = RunStatusFilters.Complete;

            // Get the most recent.
            Filter.CurrentPageNumber = 1;
            Filter.RecordsPerPage = 1;

            // Get the results.
            RunQueryResults returnValue = ServiceLocator.Instance.Database.GetRuns(Filter);
            RunList.HandleDBError(true);

            // Check
            if (returnValue != null && returnValue.Runs != null && returnValue.TotalRecords > 0)
            {
                return returnValue.Runs[0];
            }

            // Return null by default
            return null;
        }

        /// <summary>
        /// Gets the list of Post Hyb Runs currently in progress.
        /// </summary>
        /// <returns>The post hyb runs in progress.</returns>
        public static List<Run> RunListInProgress()
        {
            RunQueryFilter Filter = new RunQueryFilter();
            Filter.RunTypeFilter = RunType.PostHyb;
            Filter.SortDescending = true;
            Filter.SortType = RunSortFields.UpdatedDate;

            // Only runs in process...
            Filter.StatusFilter = RunStatusFilters.Processing;

            // Get the results.
            RunQueryResults returnValue = ServiceLocator.Instance.Database.GetRuns(Filter);
            RunList.HandleDBError(true);

            if (returnValue != null && returnValue.Runs != null && returnValue.TotalRecords > 0)
            {
                return returnValue.Runs.ToList();
            }

            // Return an empty list by default
            return new List<Run>();
        }

        /// <summary>
        /// Gets the list of post hyb runs in the queue.
        /// </summary>
        /// <returns>The post hyb runs in the queue.</returns>
        public static RunQueryResults RunListInQueue(string Text, DateTime From, DateTime To, int CurrentPageNumber, int RecordsPerPage, string SortField, bool SortDescending = true)
        {
            RunQueryFilter Filter = GetBasicFilter(From, To, POST_HYB_RUN, CurrentPageNumber, RecordsPerPage, SortField, SortDescending);
            Filter.StatusFilter = RunStatusFilters.Created;
            Filter.RunTextFilter = Text;

            // Get The Results
            RunQueryResults returnValue = ServiceLocator.Instance.Database.GetRuns(Filter);
            RunList.HandleDBError(true);

            // Return the results.
            return returnValue;
        }

        /// <summary>
        /// Gets the information to send back to data download page.
        /// </summary>
        /// <param name="Text">The search text</param>
        /// <param name="From">The Date From</param>
        /// <param name="To">The Date To</param>
        /// <param name="RunTypeID">The run type ID to determine which list to get. </param>
        /// <param name="StatusFilter">The status filter.</param>
        /// <param name="CurrentPageNumber">The current page number</param>
        /// <param name="RecordsPerPage">The records per page.</param>
        /// <param name="SortField">The sort field.</param>
        /// <param name="SortDescending">if set to <c>true</c> [sort descending].</param>
        /// <returns>A set of results to be used on the Data Download page.</returns>
        public static RunQueryResults RunListDataDownload(string Text, DateTime From, DateTime To, int RunTypeID, RunStatusFilters StatusFilter, int CurrentPageNumber, int RecordsPerPage, string SortField, bool SortDescending = true)
        {
            RunQueryFilter Filter = GetBasicFilter(From, To, RunTypeID, CurrentPageNumber, RecordsPerPage, SortField, SortDescending);

            // Check if we should set the status filter.
            if (StatusFilter == RunStatusFilters.All)
            {
                // Non-Completed Don't have RCC files!!!
                Filter.StatusFilter = RunStatusFilters.Complete;
            }
            else
            {
                // Use the requested filter.
                Filter.StatusFilter = StatusFilter;
            }

            Filter.RunTextFilter = Text;

            // Get The Results
            RunQueryResults returnValue = ServiceLocator.Instance.Database.GetRuns(Filter);
            RunList.HandleDBError(true);

            // Return the results.
            return returnValue;
        }

        /// <summary>
        /// Gets the run list for admin downloads.
        /// </summary>
        /// <param name="From">From.</param>
        /// <param name="To">To.</param>
        /// <param name="RunTypeID">The run type identifier.</param>
        /// <param name="CurrentPageNumber">The current page number.</param>
        /// <param name="RecordsPerPage">The records per page.</param>
        /// <param name="SortField">The sort field.</param>
        /// <param name="SortDescending">if set to <c>true</c> [sort descending].</param>
        /// <returns>A set of results to be used on the Admin Download page.</returns>
        public static RunQueryResults RunListAdminDownload(DateTime From, DateTime To, int RunTypeID, int CurrentPageNumber, int RecordsPerPage, string SortField, bool SortDescending = true)
        {
            RunQueryFilter Filter = GetBasicFilter(From, To, RunTypeID, CurrentPageNumber, RecordsPerPage, SortField, SortDescending);

            // Non-Completed Don't have RCC files!!!
            Filter.StatusFilter = RunStatusFilters.Complete;

            // Get The Results
            RunQueryResults returnValue = ServiceLocator.Instance.Database.GetRuns(Filter);
            RunList.HandleDBError(true);

            // Return the results.
            return returnValue;
        }

        /// <summary>
        /// Gets the basic filter.
        /// </summary>
        /// <param name="From">From.</param>
        /// <param name="To">To.</param>
        /// <param name="RunTypeID">The run type identifier.</param>
        /// <param name="CurrentPageNumber">The current page number.</param>
        /// <param name="RecordsPerPage">The records per page.</param>
        /// <param name="SortField">The sort field.</param>
        /// <param name="SortDescending">if set to <c>true</c> [sort descending].</param>
        /// <returns>Returns the run query filter which represents data acces on a Runs Page</returns>
        private static RunQueryFilter GetBasicFilter(DateTime From, DateTime To, int RunTypeID, int CurrentPageNumber, int RecordsPerPage, string SortField, bool SortDescending = true)
        {
            return new RunQueryFilter()
            {
                DateFromFilter = From,
                DateToFilter = To,
                RunTypeFilter = (RunType)RunTypeID,
                SortDescending = SortDescending,
                SortType = FieldStrToEnum(SortField),
                CurrentPageNumber = CurrentPageNumber + 1,
                RecordsPerPage = RecordsPerPage,
            };
        }

        /// <summary>
        /// Converts a string into an enum. Strings should match the title on the GridView.
        /// </summary>
        /// <param name="Name">Name.</param>
        /// <returns>The Appropriate sort enum.</returns>
        private static RunSortFields FieldStrToEnum(string Name)
        {
            RunSortFields returnVal = RunSortFields.UpdatedDate;

            switch (Name)
            {
                case "Name":
                    // Sort by ID...
                    returnVal = RunSortFields.Name;
                    break;
                case "SampleCount":
                    // Sort by Sample Count
                    returnVal = RunSortFields.SampleCount;
                    break;
                case "ParentStatus":
                    // Sort by Status
                    returnVal = RunSortFields.Status;
                    break;
                case "Comments":
                    // Comments
                    returnVal = RunSortFields.Comments;
                    break;
            }

            return returnVal;
        }

        /// <summary>
        /// Checks if a codeset has runs.
        /// </summary>
        /// <param name="CodeSetID">The code set identifier.</param>
        /// <returns>True if the codeset has runs, otherwise false.</returns>
        public static bool CodesetHasRuns(int CodeSetID)
        {
            bool returnVal = false;

            // Get the query filter.
            RunQueryFilter filter = new RunQueryFilter();
            filter.RunTypeFilter = RunType.PostHyb;

            // Check by status
            filter.StatusFilter = RunStatusFilters.All;

            // By Code set ID
            filter.CodeSetIDFilter = CodeSetID;

            // Get Results.
            RunQueryResults results = ServiceLocator.Instance.Database.GetRuns(filter);
            RunList.HandleDBError(true);

            // Set the result value.
            returnVal = results != null && results.Runs != null && results.Runs.Count() > 0;

            return returnVal;
        }

        /// <summary>
        /// Loads the current version of the run from the database.
        /// </summary>
        /// <param name="run">The run.</param>
        /// <returns>The run as the database now holds it.</returns>
        public static Run RefreshSelectedRun(Run run)
        {
            string name = run.Name;
            Run reloadedRun = ServiceLocator.Instance.Database.GetRunByFilter(FilterType.RunName, name);
            return reloadedRun;
        }

        /// <summary>
        /// Creates the new run.
        /// </summary>
        /// <returns>A newly created post hyb run with 12 empty samples.</returns>
        public static Run CreateNewRun()
        {
            // Create run.
            Run newRun = new Run();

            // Allocate the samples.
            newRun.SampleList = new Sample[12];

            // Create empty samples
            for (int i = 0; i < 12; i++)
            {
                Sample numSample = SampleList.CreateEmptySample(i + 1);
                newRun.SampleList[i] = numSample;
            }

            // Get instrument.
            Instrument[] foundInstruments = ServiceLocator.Instance.Database.GetInstruments();
            RunList.HandleDBError();
            newRun.InstrumentInfo = foundInstruments[0];

            // Return.
            return newRun;
        }

        /// <summary>
        /// Takes the run and populates the missing lanes with empty samples.
        /// </summary>
        /// <param name="run">The run.</param>
        public static void PreFillSelectedRun(Run run)
        {
            // An empty sample set that will represent our updated list.
            List<Sample> samples = new List<Sample>();

            // Check that all of the samples have been allocated.
            if (run.SampleList == null)
            {
                run.SampleList = new Sample[0];
            }

            // Counter for array position.
            int orignalRunSampleCounter = 0;
            for (int i = 0; i < 12; i++)
            {
                // This is past the end, fill with blanks.
                if (orignalRunSampleCounter > run.SampleList.Count() - 1)
                {
                    // Create a new empty sample.
                    Sample s = SampleList.CreateEmptySample(i + 1);

                    // Assign the sample.
                    samples.Add(s);
                }
                else if (run.SampleList[orignalRunSampleCounter].LaneID == i + 1)
                {
                    // We have a sample, assign it to the list.
                    samples.Add(run.SampleList[orignalRunSampleCounter]);

                    // Increment our counter
                    orignalRunSampleCounter++;
                }
                else
                {
                    // Create a new empty sample.
                    Sample s = SampleList.CreateEmptySample(i + 1);

                    // Assign the sample.
                    samples.Add(s);
                }
            }

            // reassign the array.
            run.SampleList = samples.ToArray();
        }

        /// <summary>
        /// Updates the comments on a selected run.
        /// </summary>
        /// <param name="run">The run to update.</param>
        /// <param name="newComment">The new comment to apply to the selected run.</param>
        public static void UpdateRunComment(Run run, string newComment)
        {
            if (run.ID > 0)
            {
                ServiceLocator.Instance.Database.RunUpdateComment(run, newComment);
            }
        }

        /// <summary>
        /// Saves the selected run.
        /// </summary>
        /// <param name="run">The run.</param>
        public static void SaveSelectedRun(Run run)
        {
            // Check for the new run.
            if (run.ID <= 0)
            {
                ServiceLocator.Instance.Database.RunCreate(run);
            }
            else
            {
                // Update.
                ServiceLocator.Instance.Database.RunUpdate(run);
            }

            // Check for error...
            RunList.HandleDBError();
        }

        /// <summary>
        /// Deletes the run from the database.
        /// </summary>
        /// <param name="RunName">Name of the run.</param>
        public static void DeleteRun(string RunName)
        {
            // Issue Delete.
            ServiceLocator.Instance.Database.DeleteObjectByFilter(FilterType.RunName, RunName);

            // Check for errors.
            RunList.HandleDBError();
        }

        /// <summary>
        /// Load the run from the database by its name.
        /// </summary>
        /// <param name="Name">The name.</param>
        /// <returns>The run struct</returns>
        public static Run LoadRun(string Name)
        {
            Run returnVal = ServiceLocator.Instance.Database.GetRunByFilter(FilterType.RunName, Name);
            RunList.HandleDBError();
            return returnVal;
        }

        /// <summary>
        /// Loads the run or blank.
        /// </summary>
        /// <param name="Name">The name.</param>
        /// <returns>The run from the database or a new run if not found.</returns>
        public static Run LoadRunOrBlank(string Name)
        {
            // Defaulting to blank
            Run returnVal = new Run();

            // Attempt to lookup...
            returnVal = ServiceLocator.Instance.Database.GetRunByFilter(FilterType.RunName, Name);

            // Clearing the DB Error, since we want to always want to return something.
            ServiceLocator.Instance.Database.ResetError();

            return returnVal;
        }

        /// <summary>
        /// Determines whether [is selected run ready] [the specified run].
        /// </summary>
        /// <param name="run">The run.</param>
        /// <returns>True if the run is ready, otherwise false.</returns>
        public static bool SelectedRunIsReady(Run run)
        {
            bool returnstatus = true;

            // Check for new...
            if (run.ID > 0)
            {
                // Load latest version state.
                Run currentVersion = LoadRun(run.Name);
                
                // Check the state if its not ready
                if (currentVersion.ParentStatus != ParentStatusEnum.CREATED)
                {
                    // Not ready...
                    returnstatus = false;
                }
            }

            return returnstatus;
        }

        /// <summary>
        /// Handles the database error.
        /// </summary>
        /// <param name="HandleNoDataError">if set to <c>true</c> [handle no data error].</param>
        /// <exception cref="System.Exception">If error found in the database</exception>
        public static void HandleDBError(bool HandleNoDataError = false)
        {
            // Check for Error
            if (!string.IsNullOrEmpty(ServiceLocator.Instance.Database.Error))
            {
                // Capture Error
                string lastError = ServiceLocator.Instance.Database.Error;

                // Clear Error
                ServiceLocator.Instance.Database.ResetError();

                // If we are not handling the no data error... OR we are handling and its not the no data case.
                if(!HandleNoDataError || lastError.IndexOf("No runs") == -1)
                {
                    // Check for others we dont want to display.
                    if (lastError.IndexOf("No files") == -1 
                         && lastError.IndexOf("No documents") == -1
                         && lastError.IndexOf("Unknown user") == -1)
                    {
                        throw new Exception(lastError);
                    }
                }
            }
        }

        /// <summary>
        /// Gets the run status.
        /// </summary>
        /// <returns>A run process time with run status data inside.</returns>
        public static RunProcessTime GetRunStatus()
        {
            return ServiceLocator.Instance.Workflow.GetCurrentProcessingTime(); 
        }

        /// <summary>
        /// Determines whether [is rCC files available] [the specified run name].
        /// </summary>
        /// <param name="RunName">Name of the run.</param>
        /// <returns>True the run has RCC Files, otherwise false.</returns>
        public static bool RunHasRCCFiles(string RunName)
        {
            bool success = false;

            // An RCC file set
            SampleFile[] records = ServiceLocator.Instance.Database.GetFilesByFilter(FilterType.RunName, RunName, FileType.RCC, DateFilterType.CREATED);
            success = !(records == null);
            return success;     
        }

        /// <summary>
        /// Checks if there are RLF files available for a given run...
        /// </summary>
        /// <param name="run">The run.</param>
        /// <returns>True if there are RLF files available, otherwise false.</returns>
        public static bool SelectedRunHasRLFFiles(Run run)
        {
            bool returnVal = false;

            // Check for RLF file names.
            if(run.SampleList != null && run.SampleList.Count() > 0)
            {
                // Check for valuable name...
                returnVal = run.SampleList.Any(innerSample => innerSample.CodeSetInfo != null &&
                                           String.IsNullOrEmpty(innerSample.CodeSetInfo.Name) == false);
            }

            return returnVal;
        }

        /// <summary>
        /// Checks if the gen3 system already has log files.
        /// </summary>
        /// <param name="run">The run.</param>
        /// <returns>True if the run has log files, otherwise false.</returns>
        public static bool SelectedRunHasLogFiles(Run run)
        {
            bool returnVal = false;

            // Check the service module for log files.
            returnVal = ServiceLocator.Instance.LogFilesExist(run);
            return returnVal;
        }
    }
}
