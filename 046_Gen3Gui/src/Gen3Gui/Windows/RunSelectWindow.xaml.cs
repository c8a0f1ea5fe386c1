/*
 * Shows a list of runs and sends the chosen runs on to the next step, depending on the workflow
 * type given to the constructor. For ProcessRun, the single selected run is loaded from the
 * database and the process-run screen opens. For Gen3Download and Gen3DeleteRuns (after a
 * confirmation), the selected runs are handed to a WorkerWindow. The view model holds the filter
 * values, the selection mode and the visibility flag. Each time the window becomes visible, its
 * panels and texts are reset from the current download type. Every exit path ends in Dispose,
 * which hides the window.
 */
using System;
using System.Collections;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Collections.Generic;
using System.Threading.Tasks;
using TalviTo.Gen3.Core;
using TalviTo.Gen3.Services;
using TalviTo.Gen3.Services.SampleTrackingMgr;
using Consumable = TalviTo.Gen3.Database.Consumable;
using ConsumableType = TalviTo.Gen3.Database.ConsumableType;
using Run = TalviTo.Gen3.Database.Run;
using StatusClassType = TalviTo.Gen3.Database.StatusClassType;
using ConsumableClassType = TalviTo.Gen3.Database.ConsumableClassType;

namespace Gen3Gui.Windows
{
    /// <summary>
    /// Interaction logic for RunSelectWindow.xaml
    /// </summary>
    public partial class RunSelectWindow : TalviToWindow
    {
        string m_Error;
        /// <summary>
        /// SelectAllButton_Click decides what to do by comparing the button's current Content with
        /// m_textSelectAll, so the button label itself carries the select/unselect state.
        /// </summary>
        string m_textSelectAll, m_textSelectNone;

        WorkflowType m_WorkflowType;
        ScreenType m_ScreenType;
        RunSelectViewModel m_ViewModel;
        /// <summary>
        /// The same list instance is cleared and refilled before each WorkerWindow.Setup call.
        /// </summary>
        List<RunItem> RunsSelected;

        /// <summary>
        /// The workflow type is fixed for the lifetime of the window and decides which layout and
        /// which NextButton branch are used.
        /// </summary>
        public RunSelectWindow(WorkflowType wt)
        {
            InitializeComponent();
            m_WorkflowType = wt;
            m_ScreenType = ScreenType.RunSelect;
            m_textSelectAll = GuiClientControl.StringResources.GetText(WorkflowType.Global, ControlElementType.ButtonSelectAll);
            m_textSelectNone = GuiClientControl.StringResources.GetText(WorkflowType.Global, ControlElementType.buttonSelectUnselectAll);
            CreateViewModel();
        }

        /// <summary>
        /// The view model becomes the DataContext so XAML bindings see it; the defaults (this week,
        /// logs) apply until a filter or DownloadType is changed.
        /// </summary>
        void CreateViewModel()
        {
            m_ViewModel = new RunSelectViewModel();
            m_ViewModel.Owner = this;
            this.DataContext = m_ViewModel;
            m_ViewModel.WorkflowType = m_WorkflowType;
            m_ViewModel.DateType = DateType.ThisWeek;
            m_ViewModel.DownloadType = DownloadDataWindow.DownloadLoadType.Logs;
            RunsSelected = new List<RunItem>();
        }
        /// <summary>
        /// Only calls AnimateWindow.HideScreen; callers invoke it after they have switched to the
        /// next screen.
        /// </summary>
        public void Dispose()
        {
            AnimateWindow.HideScreen(this);
        }
        /// <summary>
        /// The download type name is passed as a text argument: unchanged for the header,
        /// lowercased for the subtitle and the no-data text. The title is kept when lookup returns
        /// empty, but the other texts are assigned even if empty.
        /// </summary>
        private void InitializeScreenText(DownloadDataWindow.DownloadLoadType dlt)
        {
            string temp = "";
            ScreenType st = m_ScreenType;

            temp = GuiClientControl.StringResources.GetWorkflowText(m_WorkflowType, st, TextType.Header1, dlt.ToString());
            if (!String.IsNullOrEmpty(temp))
                TitleTextBlock.Text = temp;

            temp = GuiClientControl.StringResources.GetWorkflowText(m_WorkflowType, st, TextType.Text3, dlt.ToString().ToLower());
            SubTitleTextBlock.Text = temp;

            temp = GuiClientControl.StringResources.GetWorkflowText(m_WorkflowType, st, TextType.Text5, dlt.ToString().ToLower());
            NoDataTextBlock.Text = temp;

            // The Next and Cancel texts are shared by the buttons of both the download panel and
            // the process-run panel.
            ButtonType bt = ButtonType.Next;
            temp = GuiClientControl.StringResources.GetWorkflowText(m_WorkflowType, st, bt);
            NextButton.Content = temp;
            NextButtonProcessRun.Content = temp;

            bt = ButtonType.QuickStart;
            temp = GuiClientControl.StringResources.GetWorkflowText(m_WorkflowType, st, bt);
            QuickStartButton.Content = temp;

            bt = ButtonType.Cancel;
            temp = GuiClientControl.StringResources.GetWorkflowText(m_WorkflowType, st, bt);
            CancelButton.Content = temp;
            CancelButtonProcessRun.Content = temp;


            WorkflowType wt = WorkflowType.Global;
            ControlElementType cet = ControlElementType.textBlockDateType;
            DateFilterTextBlock.Text = GuiClientControl.StringResources.GetText(wt, cet);
            cet = ControlElementType.textBlockRunType;
            RunTypeFilterTextBlock.Text = GuiClientControl.StringResources.GetText(wt, cet);
            cet = ControlElementType.textBlockRunCountLabel;
            RunCountLabelTextBlock.Text = GuiClientControl.StringResources.GetText(wt, cet);
            cet = ControlElementType.ButtonSelectAll;
            SelectAllButton.Content = GuiClientControl.StringResources.GetText(wt, cet);
        }
        /// <summary>
        /// First restores the download layout, then switches to the process-run panel for
        /// ProcessRun, where the Next branch uses only the single SelectedItem and select-all is
        /// hidden.
        /// </summary>
        private void InitializeControls(DownloadDataWindow.DownloadLoadType dlt)
        {
            QuickStartButton.Visibility = Visibility.Hidden;
            StackPanelProcessRun.Visibility = Visibility.Hidden;
            StackPanelDownloadData.Visibility = Visibility.Visible;
            SelectAllButton.Visibility = Visibility.Visible;

            // download run data
            if (m_WorkflowType != WorkflowType.ProcessRun)
                return;

            QuickStartButton.Visibility = Visibility.Visible;
            StackPanelProcessRun.Visibility = Visibility.Visible;
            StackPanelDownloadData.Visibility = Visibility.Hidden;
            SelectAllButton.Visibility = Visibility.Hidden ;
        }
        public DownloadDataWindow.DownloadLoadType DownloadType
        {
            get { return m_ViewModel.DownloadType; }
            set { m_ViewModel.DownloadType = value; }
        }
        /// <summary>
        /// Hiding only updates the view model flag. Showing reinitialises controls and texts, so a
        /// DownloadType set while the window was hidden takes effect.
        /// </summary>
        private void Window_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            bool isVisible = (bool)e.NewValue;
            m_ViewModel.WindowIsVisible = isVisible ? Visibility.Visible : Visibility.Hidden;
            if (!isVisible)
                return;

            InitializeControls(m_ViewModel.DownloadType);
            InitializeScreenText(m_ViewModel.DownloadType);
        }
        private void NextButton_Click(object sender, RoutedEventArgs e)
        {
            // This database-error caption is used by the ProcessRun branch; the delete branch
            // replaces it with its own caption.
            string caption = GuiClientControl.StringResources.GetText(WorkflowType.Global, ControlElementType.captionDatabaseError);

            if (m_WorkflowType == WorkflowType.ProcessRun)
            {
                // Only the primary selected item is used, and nothing happens when no run is
                // selected.
                RunItem ri = (RunItem)RunList.SelectedItem;
                if (ri == null) return;

                // The run is fetched by name. A null result shows DBProvider.Error and keeps this
                // screen open.
                clientGuiControl.DatabaseRun = clientGuiControl.DBProvider.GetRunByFilter(FilterType.RunName, ri.Name);
                if (clientGuiControl.DatabaseRun == null)
                {
                    m_Error = clientGuiControl.DBProvider.Error;
                    MainWindow.ShowMessage(this, caption, m_Error);
                    return;
                }
	            // A run still in Initialized status is given a consumable built from the current
	            // card barcode, typed as an initial cartridge.
	            if (clientGuiControl.DatabaseRun.Status == StatusClassType.Initialized)
	            {
		            ConsumableType cType = new ConsumableType();
		            cType.DisposableType = ConsumableClassType.CartridgeInitial;
		            clientGuiControl.DatabaseRun.CardInfo = new Consumable(clientGuiControl.CardBarcode, cType);
	            }
                // Owner is cast to MainWindow. PreviousScreenType is recorded before switching to
                // the process-run screen.
                MainWindow sw = (MainWindow)Owner;
                sw.PreviousScreenType = m_ScreenType;
                sw.ShowScreen(WorkflowType.ProcessRun, ScreenType.ProcessRunScreen);
                Dispose();
            }
            else if (m_WorkflowType == WorkflowType.Gen3Download)
            {
                // When downloading to USB, the download is abandoned if CheckForRemovableDrive
                // returns false.
                if (GuiClientControl.DownloadData.DownloadToUSB)
                {
                    bool ok;
                    ok = GuiClientControl.CheckForRemovableDrive(this);
                    if (!ok)
                        return;
                }

                IList il = RunList.SelectedItems;
                RunsSelected.Clear();
                foreach (RunItem ri in il)
                {
                    RunsSelected.Add(ri);
                }
                // The worker is given this window's owner, not this window, and this window is
                // hidden right after.
                WorkerWindow worker = new WorkerWindow();
                worker.Setup(RunsSelected, DownloadType, WorkerWindow.WorkerType.Download);
                worker.Owner = Owner;
                AnimateWindow.ShowScreen(worker);
                Dispose();
            }
            else if (m_WorkflowType == WorkflowType.Gen3DeleteRuns)
            {
                caption = GuiClientControl.StringResources.GetText(WorkflowType.Global, ControlElementType.captionDeleteRun);
                string infoMsg = GuiClientControl.StringResources.GetText(WorkflowType.Gen3Message, MessageID.MsgConfirmRunDelete.ToString());
                string yes = GuiClientControl.StringResources.GetText(WorkflowType.Global, ControlElementType.ButtonYes);
                string no = GuiClientControl.StringResources.GetText(WorkflowType.Global, ControlElementType.ButtonNo);
                bool? result = MainWindow.ShowConfirm(this, caption, infoMsg, yes, no);
	            // Only an explicit No returns here. A null result is not equal to false, so it
	            // continues to the deletion.
	            if (result == false)
                {
		            return;
	            }
                IList il = RunList.SelectedItems;
                RunsSelected.Clear();
                foreach (RunItem ri in il)
                {
                    RunsSelected.Add(ri);
                }
                WorkerWindow worker = new WorkerWindow();
                worker.Setup(RunsSelected, DownloadType, WorkerWindow.WorkerType.DeleteRuns);
                worker.Owner = Owner;
                AnimateWindow.ShowScreen(worker);
                Dispose();
            }
        }

        /// <summary>
        /// ProcessRun goes back to the QuickStart open-drawer screen, and Gen3Download re-shows the
        /// owner. Any other workflow, such as delete, only hides this window.
        /// </summary>
        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            if (m_WorkflowType == WorkflowType.ProcessRun)
            {
                MainWindow sw = (MainWindow)Owner;
                sw.ShowScreen(WorkflowType.QuickStart, ScreenType.OpenDrawer);
            }
            else if (m_WorkflowType == WorkflowType.Gen3Download)
            {
                AnimateWindow.ShowScreen(Owner);
            }
            Dispose();
        }

        /// <summary>
        /// Skips run selection and goes straight to the StartRun screen of the ProcessRun workflow.
        /// </summary>
        private void QuickStartButton_Click(object sender, RoutedEventArgs e)
        {
            MainWindow sw = (MainWindow)Owner;
            sw.ShowScreen(WorkflowType.ProcessRun, ScreenType.StartRun);
            Dispose();
        }

        /// <summary>
        /// The label shows select-all while any item is unselected or the list is empty. Example:
        /// with 3 runs, 3 selected gives m_textSelectNone, and 2 selected gives m_textSelectAll.
        /// </summary>
        private void RunList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            RunItem ri = (RunItem)RunList.SelectedItem;
            m_ViewModel.IsSelected = ri == null ? false : true;
            if (RunList.SelectedItems.Count < RunList.Items.Count || RunList.Items.Count == 0)
            {
                SelectAllButton.Content = m_textSelectAll;
            }
            else
            {
                SelectAllButton.Content = m_textSelectNone;
            }

        }

        /// <summary>
        /// The combo item's string is parsed into a DateType. The label is reset to select-all
        /// because the filtered list may change.
        /// </summary>
        private void DateFilterComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            object o = DateFilterComboBox.SelectedItem;
            if (o == null) return;
            m_ViewModel.DateType = DateTimeExtensions.GetDateType(o.ToString());
            SelectAllButton.Content = m_textSelectAll;
        }
        private void RunTypeFilterComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            object o = RunTypeFilterComboBox.SelectedItem;
            if (o == null) return;
            m_ViewModel.RunType = RunTypeExtensions.GetRunType(o.ToString());
            SelectAllButton.Content = m_textSelectAll;
        }

        /// <summary>
        /// The button label decides the direction: select-all text selects every run, and any other
        /// text unselects them.
        /// </summary>
        private void SelectAllButton_Click(object sender, RoutedEventArgs e)
        {
            bool select = true;
            if (SelectAllButton.Content.ToString() == m_textSelectAll)
            {
                select = true;
            }
            else
            {
                select = false;
            }

            // SelectAllRuns runs on a thread-pool task and only posts the actual ListBox calls
            // back to the list's dispatcher.
            Task.Factory.StartNew(() => SelectAllRuns(select));
        }

        /// <summary>
        /// In single selection mode, clicking an already selected item deselects it. Marking the
        /// event handled keeps the ListBox from selecting it again.
        /// </summary>
        private void RunList_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (m_ViewModel.ListSelectionMode == SelectionMode.Single)
            {
                bool result = UnselectListBoxItem((DependencyObject)e.OriginalSource);
                if (result)
                    e.Handled = true;
            }
        }
        /// <summary>
        /// Walks up the visual tree from the clicked element to the enclosing ListBoxItem. Returns
        /// true only if such an item exists and was selected, which is then cleared.
        /// </summary>
        bool UnselectListBoxItem(DependencyObject dep)
        {
            ListBoxItem item = null;
            while (dep != null && (dep is ListBoxItem == false))
            {
                dep = VisualTreeHelper.GetParent(dep);
            }
            if (dep == null)
            {
                return false;
            }
            item = (ListBoxItem)dep;
            if (item.IsSelected)
            {
                item.IsSelected = !item.IsSelected;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Does nothing in single selection mode. SelectAll and UnselectAll are queued at
        /// ApplicationIdle priority, so they run after pending higher-priority dispatcher work.
        /// </summary>
        void SelectAllRuns(bool select)
        {
            if (m_ViewModel.ListSelectionMode == SelectionMode.Single)
                return;
            if (select)
            {
                RunList.Dispatcher.BeginInvoke((Action)(() => { RunList.SelectAll(); })
                                            , System.Windows.Threading.DispatcherPriority.ApplicationIdle);
            }
            else
            {
                RunList.Dispatcher.BeginInvoke((Action)(() => { RunList.UnselectAll(); })
                                            , System.Windows.Threading.DispatcherPriority.ApplicationIdle);
            }
        }

    }
}
