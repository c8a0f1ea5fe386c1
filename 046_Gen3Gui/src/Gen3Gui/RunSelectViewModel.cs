using TalviTo.Gen3.Core;
using TalviTo.Gen3.Services.SampleTrackingMgr;
using Run = TalviTo.Gen3.Database.Run;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using RunQueryFilter = TalviTo.Gen3.Database.RunQueryFilter;
using RunQueryResults = TalviTo.Gen3.Database.RunQueryResults;
using DownloadLoadType = Gen3Gui.Windows.DownloadDataWindow.DownloadLoadType;
using Application = System.Windows.Application;
using RunStatusFilters = TalviTo.Gen3.Database.RunStatusFilters;
using RunType = TalviTo.Gen3.Database.RunType;
using RunSortFields = TalviTo.Gen3.Database.RunSortFields;

namespace Gen3Gui
{
    /// <summary>
    /// Class for the data model underlying the run select window.
    /// </summary>
    public class RunSelectViewModel : ObservableObject
    {
        /// <summary>
        /// The reference to the client GUI control to get to the run data
        /// and send load commands.
        /// </summary>
        protected GuiClientControl clientGuiControl;
        /// <summary>
        /// The private download type member variable
        /// </summary>
        private DownloadLoadType m_DownloadType;
        /// <summary>
        /// The private workflow type member variable
        /// </summary>
        private WorkflowType m_WorkflowType;
        /// <summary>
        /// The object that holds the collection observed by the runs list.
        /// </summary>
        private RunDataModel m_DataModel;
        /// <summary>
        /// The list of runs are placed in here.
        /// </summary>
        private IEnumerable<Run> m_RunsList;
        /// <summary>
        /// The private run type member variable
        /// </summary>
        private RunType m_RunType = RunType.PostHyb;
        /// <summary>
        /// The private date type member variable
        /// </summary>
        private DateType m_DateType = DateType.ThisWeek;
        /// <summary>
        /// The total number of runs retrieved from the database.
        /// </summary>
        int m_RunCount;
        /// <summary>
        /// The private visibility member variable for the existing run button.
        /// </summary>
        private Visibility m_ExistingRunVisible = Visibility.Hidden;
        /// <summary>
        /// The private visibility member variable for the no run message.
        /// </summary>
        private Visibility m_NoDataVisible = Visibility.Hidden;
        /// <summary>
        /// The private visibility member variable for the run list.
        /// </summary>
        private Visibility m_RunListVisible = Visibility.Hidden;
        /// <summary>
        /// The private visibility member variable for the window itself.
        /// </summary>
        private Visibility m_windowIsVisible = Visibility.Hidden;
        /// <summary>
        /// The private visibility member variable for the progress animation.
        /// </summary>
        private Visibility m_ProgressAnimationVisible = Visibility.Hidden;
        /// <summary>
        /// The private visibility member variable for the run type filter.
        /// </summary>
        private Visibility m_RunTypeFilterIsVisible = Visibility.Hidden;
        /// <summary>
        /// A flag to indicate if the GUI is ready to accept more commands.
        /// Typically it is not ready if the current query
        /// has returned and the run selection process has not be updated.
        /// </summary>
        bool m_IsReady;
        /// <summary>
        /// A flag to indicate if the system database has viable
        /// runs in it for the current query.
        /// Typically it does not have runs if a cold system is
        /// just starting up.
        /// </summary>
        bool m_HasData;
        /// <summary>
        /// A flag to indicate if the user has selected a run.
        /// Typically this is used to enable the next soft button
        /// or load command buttons.
        /// </summary>
        bool m_IsSelected;
        /// <summary>
        /// The collection of the date filters for the database.
        /// </summary>
        private ObservableCollection<string> m_DateFilters;
        /// <summary>
        /// The collection of the run type filters for the database.
        /// </summary>
        private ObservableCollection<string> m_RunTypeFilters;
        /// <summary>
        /// The token source to use for threading.
        /// </summary>
        CancellationTokenSource m_tokenSource;
        /// <summary>
        /// The window that owns this model.
        /// </summary>
        private System.Windows.Window m_Owner;
        /// <summary>
        /// The private list selection mode: either multiple or single.
        /// </summary>
        private SelectionMode m_ListSelectionMode;

        /// <summary>
        /// Private lock object for the observable collection.
        /// </summary>
        private readonly object m_ItemsLock = new object();

        /// <summary>
        /// Constructor for the class.
        /// </summary>
        public RunSelectViewModel()
        {
            // For the CollectionView
            clientGuiControl = GuiClientControl.Instance;
            // Must exist before the dispatcher call below registers its collection.
            m_DataModel = new RunDataModel();

            // For Date Filter combobox
            BindDateFilter();

            // For Run Type Filter combobox
            BindRunTypeFilter();

            // EnableCollectionSynchronization has to run on the UI thread, so the call is
            // marshalled there. Afterwards background tasks may change Runs as long as they hold
            // m_ItemsLock.
            System.Windows.Application.Current.Dispatcher.Invoke(() =>
            {

                BindingOperations.EnableCollectionSynchronization(m_DataModel.Runs, m_ItemsLock);

            });

        }

        /// <summary>
        /// Method that binds the list of datetypes.
        /// </summary>
        private void BindDateFilter()
        {
            string filter = null;
            m_DateFilters = new ObservableCollection<string>();

            // Enum.GetValues returns values ordered by their numeric value, so the combobox lists
            // them in that order with None left out.
            foreach (DateType type in Enum.GetValues(typeof(DateType)))
            {
                if (type == DateType.None)
                {
                    continue;
                }

                // We need to handle some special cases in addition to the basic regex replacement
                filter =
                   Regex.Replace(type.ToString(), "([a-z])([A-Z])", "$1 $2", RegexOptions.None);

                // The regex puts a space between a lowercase and an uppercase letter, so ThisWeek
                // becomes "This Week". Runs of capitals are not split.
                m_DateFilters.Add(filter);
            }
        }

        /// <summary>
        /// Method that binds the list of run types.
        /// </summary>
        private void BindRunTypeFilter()
        {
            string filter = null;
            m_RunTypeFilters = new ObservableCollection<string>();

            foreach (RunType type in Enum.GetValues(typeof(RunType)))
            {
                if (type == RunType.None)
                {
                    continue;
                }
                if (type == RunType.UserUploaded)
                {
                    // Shown as "User Runs" instead of the regex result "User Uploaded".
                    filter = "User Runs";
                }
                else
                {
                    // We need to handle some special cases in addition to the basic regex replacement
                    filter =
                       Regex.Replace(type.ToString(), "([a-z])([A-Z])", "$1 $2", RegexOptions.None);
                }

                m_RunTypeFilters.Add(filter);
            }
        }
        /// <summary>
        /// Get the window that owns this instance of RunSelectViewModel.
        /// </summary>
        public System.Windows.Window Owner
        {
            get { return m_Owner; }
            set { m_Owner = value; }
        }
        /// <summary>
        /// Get/set the window visibility member variable.
        /// </summary>
        public Visibility WindowIsVisible
        {
            get { return m_windowIsVisible; }
            set
            {
                // A change to Visible starts a new query; any other value clears the list under
                // the lock. Both happen before the field is stored.
                if (m_windowIsVisible != value)
                {
                    WindowVisibilityChanged(value);
                }
                m_windowIsVisible = value;
                NotifyPropertyChanged("WindowIsVisible");
            }
        }
        /// <summary>
        /// Get/set the run type filter visibility member variable.
        /// </summary>
        public Visibility RunTypeFilterIsVisible
        {
            get { return m_RunTypeFilterIsVisible; }
            set
            {
                m_RunTypeFilterIsVisible = value;
                NotifyPropertyChanged("RunTypeFilterIsVisible");
            }
        }
        /// <summary>
        /// Get/set the progress animation visibility member variable.
        /// </summary>
        public Visibility ProgressAnimationVisible
        {
            get { return m_ProgressAnimationVisible; }
            set
            {
                m_ProgressAnimationVisible = value;
                NotifyPropertyChanged("ProgressAnimationVisible");
            }
        }
        /// <summary>
        /// Get/set the existing run visibility member variable.
        /// </summary>
        public Visibility ExistingRunVisible
        {
            get { return m_ExistingRunVisible; }
            set
            {
                m_ExistingRunVisible = value;
                NotifyPropertyChanged("ExistingRunVisible");
            }
        }
        /// <summary>
        /// Get/set the run list visibility member variable.
        /// </summary>
        public Visibility RunListVisible
        {
            get { return m_RunListVisible; }
            set
            {
                m_RunListVisible = value;
                NotifyPropertyChanged("RunListVisible");
            }
        }
        /// <summary>
        /// Get/set the no data visibility member variable.
        /// </summary>
        public Visibility NoDataVisible
        {
            get { return m_NoDataVisible; }
            set
            {
                m_NoDataVisible = value;
                NotifyPropertyChanged("NoDataVisible");
            }
        }
        /// <summary>
        /// Get/set the date type member variable.
        /// </summary>
        public DateType DateType
        {
            get
            {
                return m_DateType;
            }
            set
            {
                // Only a real change starts a new query, which cancels the one in flight.
                if (m_DateType != value)
                {
                    m_DateType = value;
                    UpdateModel();
                    NotifyPropertyChanged("DateType");
                }
            }
        }
        /// <summary>
        /// Get/set the run type member variable.
        /// </summary>
        public RunType RunType
        {
            get { return m_RunType; }
            set
            {
                if (m_RunType != value)
                {
                    m_RunType = value;
                    UpdateModel();
                    NotifyPropertyChanged("RunType");
                }
            }
        }
        /// <summary>
        /// Get/set the workflow type member variable.
        /// </summary>
        public WorkflowType WorkflowType
        {
            get { return m_WorkflowType; }
            set
            {
                // HybNorm and Gen3Download allow picking several runs; every other workflow allows
                // one. Nothing is notified or requeried here, so set this before the window
                // becomes visible.
                if (value == WorkflowType.HybNorm || value == WorkflowType.Gen3Download)
                {
                    ListSelectionMode = SelectionMode.Multiple;
                }
                else
                {
                    ListSelectionMode = SelectionMode.Single;
                }
                m_WorkflowType = value;
            }
        }
        /// <summary>
        /// Get/set the download type member variable.
        /// </summary>
        public DownloadLoadType DownloadType
        {
            get { return m_DownloadType; }
            // Read by PopulateModel and RunsQueryLogic. As with WorkflowType, setting it does not
            // start a new query.
            set { m_DownloadType = value; }
        }
        /// <summary>
        /// Get/set the run count member variable.
        /// </summary>
        public int RunCount
        {
            get { return m_RunCount; }
            set
            {
                m_RunCount = value;
                NotifyPropertyChanged("RunCount");
            }
        }
        /// <summary>
        /// Get/set the is ready member variable.
        /// </summary>
        public bool IsReady
        {
            get { return m_IsReady; }
            set
            {
                m_IsReady = value;
                // The EnableQuickStart setter ignores the value and only raises the notification;
                // the getter derives the result from IsSelected and IsReady.
                EnableQuickStart = !m_IsSelected;
                NotifyPropertyChanged("IsReady");
            }
        }
        /// <summary>
        /// Get/set the has data member variable.
        /// </summary>
        public bool HasData
        {
            get { return m_HasData; }
            set
            {
                m_HasData = value;
                NotifyPropertyChanged("HasData");
            }
        }
        /// <summary>
        /// Get/set the is selected member variable.
        /// </summary>
        public bool IsSelected
        {
            get { return m_IsSelected; }
            set
            {
                m_IsSelected = value;
                EnableQuickStart = !m_IsSelected;
                NotifyPropertyChanged("IsSelected");
            }
        }
        /// <summary>
        /// Get/set the enable quick start member variable.
        /// </summary>
        public bool EnableQuickStart
        {
            // True only when the query has finished and nothing is selected.
            get { return !m_IsSelected && m_IsReady; }
            set
            {
                // Assigning any value just refreshes bindings; the value itself is discarded.
                NotifyPropertyChanged("EnableQuickStart");
            }
        }

        /// <summary>
        /// Get/set the list box selection mode.
        /// </summary>
        public SelectionMode ListSelectionMode
        {
            get { return m_ListSelectionMode; }
            set
            {
                m_ListSelectionMode = value;
                NotifyPropertyChanged("ListSelectionMode");
            }
        }

        /// <summary>
        /// Getter for the collection of runs.  Used for the item source for the run list box.
        /// </summary>
        public ObservableCollection<RunItem> Data
        {
            get { return m_DataModel.Runs; }
        }
        /// <summary>
        /// Getter for the collection of the date filters for the list box.
        /// </summary>
        public ObservableCollection<string> DateFilters
        {
            get { return m_DateFilters; }
        }
        /// <summary>
        /// Getter for the collection of the run type filters for the list box.
        /// </summary>
        public ObservableCollection<string> RunTypeFilters
        {
            get { return m_RunTypeFilters; }
        }

        /// <summary>
        /// Method that starts the task to update the list box.
        /// </summary>
        private void UpdateModel()
        {
            // Cancels the previous query so it stops at its next token check; the new task gets
            // its own token.
            if (m_tokenSource != null)
            {
                m_tokenSource.Cancel();
            }
            m_tokenSource = new CancellationTokenSource();
            var token = m_tokenSource.Token;
            // Runs on a worker thread, so the property setters in PopulateModel raise
            // PropertyChanged off the UI thread.
            Task.Factory.StartNew(() =>
            {
                PopulateModel(token);
            });
        }
        /// <summary>
        /// Method that starts the task to update the list box.
        /// This occurs when the window is about to be made visible
        /// or is being closed.
        /// </summary>
        private void WindowVisibilityChanged(System.Windows.Visibility NewVisibility)
        {
            if (NewVisibility == System.Windows.Visibility.Visible)
            {
                UpdateModel();
            }
            else
            {
                // Hiding the window empties the list. The lock is the one registered for
                // collection synchronization.
                lock (m_ItemsLock)
                {
                    m_DataModel.Runs.Clear();
                }
            }
        }
        /// <summary>
        /// Method that performs the database query for run information
        /// and then updates the list box.
        /// </summary>
        private void PopulateModel(CancellationToken token)
        {
            try
            {
                // update the controls
                RunTypeFilterIsVisible = Visibility.Hidden;
                // Control state is reset on every query: the spinner is shown, the list and
                // no-data message are hidden, and selection and count are cleared.
                ExistingRunVisible = Visibility.Hidden;
                if (WorkflowType == WorkflowType.HybNorm ||
                    (WorkflowType == WorkflowType.Gen3Download && DownloadType == DownloadLoadType.Logs))
                {
                    RunTypeFilterIsVisible = Visibility.Visible;
                }
                if (WorkflowType == WorkflowType.Scan)
                {
                    ExistingRunVisible = Visibility.Visible;

                }
                ProgressAnimationVisible = Visibility.Visible;
                RunListVisible = Visibility.Hidden;
                NoDataVisible = Visibility.Hidden;
                IsReady = false;
                HasData = false;
                IsSelected = false;
                RunCount = 0;

                // Add artificial delay so the user does not see whole delay building list
                // So he doesn't clear filter and think filter failed
                lock (m_ItemsLock)
                {
                    m_DataModel.Runs.Clear();
                }
                Thread.Sleep(350);
                // A query superseded during the pause stops here, before touching the database.
                token.ThrowIfCancellationRequested();

                // update the runs list
                RunsQueryLogic();

                // The list fill runs as its own task. WaitAll throws OperationCanceledException
                // when the token is cancelled, while the fill task itself stops only at its check
                // before each add.
                token.ThrowIfCancellationRequested();
                var tasks = new List<Task>()
                    {
                        Task.Factory.StartNew(() =>
                        {
                            // update the data model to display
                            UpdateModel(token);
                        })   
                    };
                Task.WaitAll(tasks.ToArray<Task>(), token);
            }
            catch (OperationCanceledException)
            {
            }
            finally
            {
                // Also runs after cancellation, so the visible state reflects whatever m_RunsList
                // holds at this moment. The no-data message is the default and is hidden only when
                // at least one run came back.
                NoDataVisible = Visibility.Visible;
                IsReady = true;

                if (m_RunsList != null)
                {
                    // Count() walks the sequence returned by the query.
                    RunCount = m_RunsList.Count();

                    if (RunCount > 0)
                    {
                        HasData = true;
                        NoDataVisible = Visibility.Hidden;
                        // The pause grows with the count: 500 runs give 1000 ms, and the default
                        // cap of 1000 runs gives 2 seconds. It blocks only this worker thread.
                        RunListVisible = Visibility.Visible;

                        //Add delay so user can see some animation of ListBox loading
                        System.Threading.Thread.Sleep(RunCount * 2);
                    }
                }
                ProgressAnimationVisible = Visibility.Hidden;
            }
        }
        /// <summary>
        /// Loop through all the runs that were returned to
        /// fill in the data model.
        /// </summary>
        /// <param name="token">The cancellation token for the update task</param>
        private void UpdateModel(CancellationToken token)
        {
            // Null before the first query and after a failed one.
            if (m_RunsList == null)
            {
                return;
            }

            foreach (Run run in m_RunsList)
            {
                // Sample count and date are stored as display strings. The date is the last update
                // time as yyyy-MM-dd, and the status falls back to the enum name when StatusInfo
                // is null.
                string count = run.SampleCount.ToString();
                string date = run.UpdatedDate.ToString("yyyy-MM-dd");
                string user = run.UserInfo.Name;
                string status = run.Status.ToString();
                if (run.StatusInfo != null)
                {
                    status = run.StatusInfo.Description;
                }

                // The lock is taken per run so the UI can read between adds. Cancellation is
                // checked under the lock, so a superseded fill adds nothing once a newer query has
                // begun.
                lock (m_ItemsLock)
                {
                    if (token.IsCancellationRequested)
                    {
                        return;
                    }
                    m_DataModel.Runs.Add(new RunItem
                    {
                        Name = run.Name,
                        Date = date,
                        SampleCount = count,
                        Owner = user,
                        Status = status
                    });
                }
            }
        }
        /// <summary>
        /// Method that performs the logic for getting the
        /// runs out of the database for the given filter.
        /// </summary>
        /// <returns>True if the query returned results.</returns>
        public bool RunsQueryLogic()
        {
            RunQueryFilter query = new RunQueryFilter();

            // get the per page maximum.
            int maxRuns = GuiClientControl.SysConfig.InstrumentGuiInfo.MaxRunsToDisplay;

            // Zero is treated as unset and replaced by 1000. Only the first page is fetched, so at
            // most this many runs are listed.
            if (maxRuns == 0)
            {
                maxRuns = 1000;
            }

            query.RecordsPerPage = maxRuns;

            query.CurrentPageNumber = 1;// default is the first page in the results
            query.SortType = RunSortFields.UpdatedDate;
            // Most recently updated runs come first.
            query.SortDescending = true;

            // filter by run type
            query.RunTypeFilter = m_RunType;
            // Results downloads always query PostHyb runs, whatever run type filter the user
            // picked.
            if (DownloadType == DownloadLoadType.Results)
            {
                // force this case, if we are for Download and its the Results download type.
                query.RunTypeFilter = RunType.PostHyb;
            }

            // Select by Date
            DateTime dateFrom = new DateTime();
            DateTime dateTo = new DateTime();
            // The date range is derived from the selected DateType and written back through the
            // ref arguments.
            DateTimeExtensions.FilterByDateType(ref dateFrom, ref dateTo, m_DateType);
            query.DateFromFilter = dateFrom;
            query.DateToFilter = dateTo;


            // Setup a Query Filter section below
            // Because we want finer control over the filter.

            if (m_WorkflowType == WorkflowType.Scan)
            {
                // Simulated scanning always lists completed runs. Otherwise only completed runs
                // are listed, or any run not abandoned when rescanning is allowed.
                if (GuiClientControl.SysConfig.SimulateInfo.SimulateScan)
                {
                    query.StatusFilter = RunStatusFilters.Complete;
                }
                else
                {
                    // this section is for Scan.  Show runs that need scanned.
                    bool rescan = GuiClientControl.SysConfig.WorkflowServiceInfo.ScanProcessInfo.AllowRescan;
                    if (!rescan)
                    {
                        query.StatusFilter = RunStatusFilters.Complete;
                    }
                    else
                    {
                        query.StatusFilter = RunStatusFilters.NotAbandoned;
                    }
                }
            }
            else if (m_WorkflowType == WorkflowType.QualityControl)
            {
                query.StatusFilter = RunStatusFilters.NotAbandoned;
            }
            else if (m_WorkflowType == WorkflowType.ProcessRun)
            {
                query.StatusFilter = RunStatusFilters.Created;
            }
            else if (m_DownloadType == DownloadLoadType.Results)
            {
                // The download type is only considered when the workflow is not Scan,
                // QualityControl or ProcessRun.
                query.StatusFilter = RunStatusFilters.Scans;
            }
            else
            {
                // Every remaining case lists runs that have ended.
                query.StatusFilter = RunStatusFilters.RunsEnded;
            }

            // Get the data from the database into our result object
            RunQueryResults results = clientGuiControl.DBProvider.GetRuns(query);

            // handle some error logic
            if (results == null) // did we get data back
            {
                // A null result clears both the stored runs and the list, so PopulateModel ends in
                // the no-data state.
                m_RunsList = null;
                lock (m_ItemsLock)
                {
                    m_DataModel.Runs.Clear();
                }
                // PopulateModel ignores this return value.
                return false;
            }

            // store the results sets into our member variables
            m_RunsList = results.Runs;

            // report success
            return true;
        }
    }
}
