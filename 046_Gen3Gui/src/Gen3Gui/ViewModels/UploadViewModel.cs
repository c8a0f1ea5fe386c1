/*
 * Provides the shared screen logic for picking files from a removable drive and uploading them;
 * subclasses supply the per-folder file check, the combo-box contents and the rule for enabling
 * Next. Making the window visible creates a new cancellation source and starts PopulateModels on a
 * worker thread, which clears both lists and runs the file scan and the combo-box fill in
 * parallel. The file scan finds the drive, searches the start folder and then the rest of the
 * drive, and records success or an error text in m_UploadDataItem. Back (Dispose) and Next
 * (Continue) both cancel that token.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using Gen3Gui.Windows;
using TalviTo.Gen3.Core;
using TalviTo.Gen3.Services.SampleTrackingMgr;

namespace Gen3Gui.ViewModels
{
    public abstract class UploadViewModel : ObservableObject, IUploadViewModel
    {
        /// <summary>
        /// Lock for m_DataModel.Items; every add or clear from a worker thread must take it,
        /// because it is the lock registered with the binding system in the constructor.
        /// </summary>
        protected readonly object m_ItemsLock = new object();
        protected readonly object m_AssaysOrTypesLock = new object();
        /// <summary>
        /// Created anew each time the window becomes visible; Back and Next cancel it to stop any
        /// scan still running.
        /// </summary>
        private CancellationTokenSource m_tokenSource;
        private Visibility m_windowIsVisible = Visibility.Hidden;
        private Window m_Owner;
        private Visibility m_ProgressBarVisible = Visibility.Collapsed;
        private Visibility m_AssayComboVisible;
        private Visibility m_ProgressAnimationVisible = Visibility.Hidden;
        private SelectionMode m_ListSelectionMode;

        protected DelegateCommand m_BackCommand;
        protected DelegateCommand m_NextCommand;
        protected UploadableItemDataModel m_DataModel;
        /// <summary>
        /// Filled by the subclass's Continue from the items checked at that moment.
        /// </summary>
        protected List<UploadableItem> m_ItemsSelected;
        protected string m_SelectedAssayOrType;
        /// <summary>
        /// Carries the scan result from the worker tasks to PopulateModels: the Result flag, an
        /// Error text shown when the flag is false, and the drive path searched.
        /// </summary>
        protected UploadDataItem m_UploadDataItem;
        protected GuiClientControl clientGuiControl;
        protected ObservableCollection<string> m_AssaysOrTypes;
        /// <summary>
        /// Folder name below the drive root that is searched before the rest of the drive.
        /// </summary>
        protected string m_StartSearchFolder;
        protected int m_ProgressBarValue;
        /// <summary>
        /// Set by subclasses when any candidate file is seen, even one that is not listed, to
        /// choose between the two error IDs below.
        /// </summary>
        protected bool m_FilesFound = false;
        protected ErrorID m_NoUploadableItemsFound;
        protected ErrorID m_NoNewUploadableItemsFound;

        // Concrete ViewModel who inherit from UploadViewModel should override these properties.
        public abstract string TitleText { get; }
        public abstract string InstructionText { get; }
        public abstract string NextButtonText { get; }
        public abstract string BackButtonText { get; }
        public abstract string AssayOrTypeText { get; }

        // Concrete ViewModels must override the UploadableItem selection process.
        protected abstract void AddFilesInDirectory(String DirectoryPath, CancellationToken ct);

        // Concrete ViewModel who like a Combo box filled with assays or script package types may override, but with minimal logic.
        protected abstract void AssaysOrTypesSelectLogic(CancellationToken ct);

        // Concrete ViewModel's will have specific logic to enable NextCommand.
        protected abstract void UpdateNextCommandAllowExecute();

        public UploadViewModel()
        {
            // Both commands start disabled; Back is enabled once a scan starts, Next by the
            // subclass's selection rule.
            m_BackCommand = new DelegateCommand(Dispose, false, Application.Current.Dispatcher);
            m_NextCommand = new DelegateCommand(Continue, false, Application.Current.Dispatcher);
            clientGuiControl = GuiClientControl.Instance;
            m_DataModel = new UploadableItemDataModel();
            m_ItemsSelected = new List<UploadableItem>();
            m_UploadDataItem = new UploadDataItem();
            m_AssaysOrTypes = new ObservableCollection<string>();

            // Allows multiple writes to m_DataModel.Items and m_AssaysOrTypes collections from multiple threads.
            // Without this, exceptions will happen.
            Application.Current.Dispatcher.Invoke(() =>
            {
                // Registering each collection with its lock on the UI thread lets WPF bindings
                // read it while worker tasks add or clear items under the same lock.
                BindingOperations.EnableCollectionSynchronization(m_DataModel.Items, m_ItemsLock);
            });
            Application.Current.Dispatcher.Invoke(() =>
            {
                BindingOperations.EnableCollectionSynchronization(m_AssaysOrTypes, m_AssaysOrTypesLock);
            });

            ProgressBarVisible = Visibility.Collapsed;
        }

        public Window Owner
        {
            get { return m_Owner; }
            set { m_Owner = value; }
        }

        public Visibility WindowIsVisible
        {
            get { return m_windowIsVisible; }
            set
            {
                // The visibility handler runs only on a real change, so setting the same value
                // again does not start a second scan.
                if (m_windowIsVisible != value)
                {
                    WindowVisibilityChanged(value);
                }
                m_windowIsVisible = value;
                NotifyPropertyChanged("WindowIsVisible");
            }
        }

        public Visibility AssayComboVisible
        {
            get { return m_AssayComboVisible; }
            set
            {
                m_AssayComboVisible = value;
                NotifyPropertyChanged("AssayComboVisible");
                // ListRowHeight depends on this value, so its binding is told to refresh too.
                NotifyPropertyChanged("ListRowHeight");
            }
        }

        public Visibility ProgressBarVisible
        {
            get { return m_ProgressBarVisible; }
            set { m_ProgressBarVisible = value; NotifyPropertyChanged("ProgressBarVisible"); NotifyPropertyChanged("ListRowHeight"); }
        }

        //this will keep the jumping back and forth of the screen and push the listview up and down
        public int ListRowHeight
        {
            get
            {
                // The combo box takes precedence: with combo box and progress bar both visible the
                // height is 300.
                if (AssayComboVisible == Visibility.Visible)
                    return 300;
                else if (ProgressBarVisible == Visibility.Visible)
                    return 290;
                else
                    return 340;
            }
        }

        public Visibility ProgressAnimationVisible
        {
            get { return m_ProgressAnimationVisible; }
            set { m_ProgressAnimationVisible = value; NotifyPropertyChanged("ProgressAnimationVisible"); }
        }

        public int ProgressBarValue
        {
            get { return m_ProgressBarValue; }
            set { m_ProgressBarValue = value; NotifyPropertyChanged("ProgressBarValue"); }
        }

        public SelectionMode ListSelectionMode
        {
            get { return m_ListSelectionMode; }
            set { m_ListSelectionMode = value; NotifyPropertyChanged("ListSelectionMode"); }
        }

        public ObservableCollection<UploadableItem> UploadableItems
        {
            get { return m_DataModel.Items; }
        }

        public ObservableCollection<string> AssaysOrTypes
        {
            get { return m_AssaysOrTypes; }
        }

        public string SelectedAssayOrType
        {
            get
            {
                return m_SelectedAssayOrType;
            }

            set
            {
                m_SelectedAssayOrType = value;
                NotifyPropertyChanged("SelectedAssayOrType");

                // Changing the assay or type can enable or disable Next.
                UpdateNextCommandAllowExecute();
            }
        }

        public ICommand BackCommand { get { return m_BackCommand; } }
        public ICommand NextCommand { get { return m_NextCommand; } }

        protected void Dispose()
        {
            // Stops any work using the token before returning to the previous screen; the parent
            // window is shown before this one is hidden, on the UI thread.
            m_tokenSource.Cancel();
            if (m_Owner != null)
            {
                Application.Current.Dispatcher.Invoke(() =>
                    {
                        AnimateWindow.ShowScreen(Owner.Owner);
                        AnimateWindow.HideScreen(Owner);
                    });
            }
        }

        protected virtual void Continue()
        {
            // Stops the background scan so the item list stops changing before the subclass reads
            // the selection.
            m_tokenSource.Cancel();
        }

        private void WindowVisibilityChanged(Visibility NewVisibility)
        {
            if (NewVisibility == Visibility.Visible)
            {
                // A fresh source is needed because a cancelled one stays cancelled, for example
                // after the user has pressed Back and reopened the screen.
                m_tokenSource = new CancellationTokenSource();

                // m_SelectedAssayOrType must be assigned a value before the parallel worker threads
                // start to run.
                Task.Factory.StartNew(() =>
                {
                    // Runs off the UI thread so the screen stays responsive while the drive is
                    // searched.
                    PopulateModels();
                });
            }
            else
            {
                // Disable buttons when the window becomes hidden.
                m_BackCommand.AllowExecute =
                    m_NextCommand.AllowExecute = false;
            }
        }

        private void PopulateModels()
        {
            try
            {
                // Reset before each scan so the error chosen later reflects only this scan's
                // files.
                m_FilesFound = false;
                lock (m_ItemsLock)
                {
                    m_DataModel.Items.Clear();
                }
                lock (m_AssaysOrTypesLock)
                {
                    m_AssaysOrTypes.Clear();
                }

                // Back is enabled while scanning so the user can cancel a slow search.
                m_BackCommand.AllowExecute = true;

                ProgressAnimationVisible = Visibility.Visible;

                // Share Cancellation token source among the tasks
                CancellationToken token = m_tokenSource.Token;

                // Both tasks share the token; if it is cancelled, WaitAll throws
                // OperationCanceledException, which is swallowed below, so the error check is
                // skipped and the screen closes through whichever command cancelled it.
                Task.WaitAll((new List<Task>
                {
                    Task.Factory.StartNew(() => ItemSelectLogic(token)),
                    Task.Factory.StartNew(() => AssaysOrTypesSelectLogic(token))
                }).ToArray(), token);

                // A failed item scan (no drive, no listed files, or an exception) shows the error
                // as a warning and then closes the screen the way Back does.
                if (!m_UploadDataItem.Result)
                {
                    string title = GuiClientControl.StringResources.GetText(WorkflowType.Generic, ControlElementType.Warning);
                    Application.Current.Dispatcher.Invoke(() =>
                        MainWindow.ShowMessage(Owner, title, m_UploadDataItem.Error));
                    Dispose();
                }
            }
            catch (OperationCanceledException)
            {
            }
            finally
            {
                // The busy animation is hidden on success, failure and cancellation alike.
                ProgressAnimationVisible = Visibility.Hidden;
            }
        }

        private void ItemSelectLogic(CancellationToken ct)
        {
            string[] args = null;

            try
            {
                if (ct.IsCancellationRequested)
                {
                    ct.ThrowIfCancellationRequested();
                }

                // Assumed successful until one of the checks below fails.
                m_UploadDataItem.Result = true;

                string drive = GuiClientControl.FindRemovableDrive();
                if (string.IsNullOrEmpty(drive))
                {
                    m_UploadDataItem.Error = GuiClientControl.StringResources.GetText(WorkflowType.Gen3Error, ErrorID.NoUSBDrive.ToString());
                    m_UploadDataItem.Result = false;
                    return;
                }

                // The drive found is stored on GuiClientControl as well as used here.
                GuiClientControl.DriveUSB = drive;

                // For example, drive "E:" with start folder "RLF" gives "E:\RLF".
                m_UploadDataItem.DrivePath = string.Format("{0}\\{1}", drive, m_StartSearchFolder);
                if (Directory.Exists(m_UploadDataItem.DrivePath))
                {
                    SearchDirectories(m_UploadDataItem.DrivePath, string.Empty, ct);
                }

                // The second pass covers the whole drive but skips the start folder already
                // searched, so its files are not listed twice.
                SearchDirectories(drive, m_UploadDataItem.DrivePath, ct);

                // An empty list is an error either way; m_FilesFound picks between "nothing found"
                // and "nothing new".
                if (m_DataModel.Items.Count == 0)
                {
                    if (!m_FilesFound)
                    {
                        m_UploadDataItem.Error = GuiClientControl.StringResources.GetText(WorkflowType.Gen3Error, m_NoUploadableItemsFound.ToString(), args);
                    }
                    else
                    {
                        m_UploadDataItem.Error = GuiClientControl.StringResources.GetText(WorkflowType.Gen3Error, m_NoNewUploadableItemsFound.ToString(), args);
                    }
                    m_UploadDataItem.Result = false;
                }
            }
            catch (Exception ex)
            {
                // Any exception, including a cancellation thrown by the checks in this method or
                // in the searches, becomes the error text and a failed result instead of faulting
                // the task.
                m_UploadDataItem.Error = ex.Message;
                m_UploadDataItem.Result = false;
            }
        }

        private void SearchDirectories(string TopLevelDirectory, string SkipDirectory, CancellationToken ct)
        {
            // A folder that cannot be accessed silently ends the search of that folder and its
            // remaining subfolders; folders higher up continue.
            try
            {
                if (ct.IsCancellationRequested)
                {
                    ct.ThrowIfCancellationRequested();
                }

                // An empty SkipDirectory disables skipping; otherwise full paths are compared, and
                // a matching folder is skipped together with all of its subfolders.
                if (SkipDirectory == String.Empty || Path.GetFullPath(TopLevelDirectory) != Path.GetFullPath(SkipDirectory))
                {
                    AddFilesInDirectory(TopLevelDirectory, ct);

                    // Depth-first: the files of a folder are handled before its subfolders are
                    // visited.
                    var SubDirectories = Directory.EnumerateDirectories(TopLevelDirectory, "*", SearchOption.TopDirectoryOnly);
                    foreach (string currentSubDir in SubDirectories)
                    {
                        SearchDirectories(currentSubDir, SkipDirectory, ct);
                    }
                }
            }
            catch (UnauthorizedAccessException)
            {

            }
        }

        /// <summary>
        /// Subclasses subscribe this to each listed item, so checking or unchecking an item
        /// re-evaluates Next.
        /// </summary>
        protected void UploadableItem_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "IsSelected")
            {
                UpdateNextCommandAllowExecute();
            }
        }
    }
}
