using TalviTo.Gen3.Core;
using TalviTo.Gen3.Services.SampleTrackingMgr;
using Run = TalviTo.Gen3.Database.Run;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Data;
using Sample = TalviTo.Gen3.Database.Sample;
using SampleHistory = TalviTo.Gen3.Database.SampleHistory;
using SystemInformation = TalviTo.Gen3.Database.SystemInformation;
using StatusClassType = TalviTo.Gen3.Database.StatusClassType;

namespace Gen3Gui
{
    /// <summary>
    /// Class for the data model underlying the run complete window.
    /// </summary>
    public class RunCompleteViewModel : ObservableObject
    {
        /// <summary>
        /// The reference to the client GUI control to get to the run data.
        /// </summary>
        protected GuiClientControl clientGuiControl;
        /// <summary>
        /// The object that holds the generic items observed by the list box.
        /// </summary>
        private GenericDataModel m_DataModel;
        /// <summary>
        /// The token source to be used for threading.
        /// </summary>
        CancellationTokenSource m_tokenSource;
        /// <summary>
        /// The window that owns this model.
        /// </summary>
        private Gen3Gui.Windows.RunCompleteWindow m_Owner;
        /// <summary>
        /// The object that holds the collection observed by the message label.
        /// </summary>
        public SystemAlertItem m_SystemAlertItem;
        /// <summary>
        /// Private lock object for the observable collection.
        /// </summary>
        private readonly object m_ItemsLock = new object();
        /// <summary>
        /// The private visibility member variable for the window itself.
        /// </summary>
        private Visibility m_windowIsVisible = Visibility.Hidden;
        /// <summary>
        /// Constructor for the class.
        /// </summary>
        public RunCompleteViewModel()
        {
            // For the CollectionView
            clientGuiControl = GuiClientControl.Instance;
            m_DataModel = new GenericDataModel();

            // EnableCollectionSynchronization is called on the UI thread. Registering m_ItemsLock
            // lets background tasks change Data, provided they hold that lock.
            Application.Current.Dispatcher.Invoke(() =>
            {

                BindingOperations.EnableCollectionSynchronization(m_DataModel.Data, m_ItemsLock);

            });
        }

        /// <summary>
        /// Sets up the binding between the window controls.
        /// </summary>
        public void SetBinding()
        {
            // Owner must be set before this call. SetSystemAlert and ClearSystemAlert need this
            // call first, because it creates m_SystemAlertItem.
            this.m_SystemAlertItem = SystemAlertItem.CreateNewSystemAlertItem();
            this.m_Owner.SystemAlertButton.DataContext = this.m_SystemAlertItem;
        }

        /// <summary>
        /// Get the window that owns this instance of RunCompleteViewModel.
        /// </summary>
        public Gen3Gui.Windows.RunCompleteWindow Owner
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
                // The refresh starts before the field changes, and only on a real change. The
                // notification is raised even when the value is unchanged.
                if (m_windowIsVisible != value)
                {
                    WindowVisibilityChanged(value);
                }
                m_windowIsVisible = value;
                NotifyPropertyChanged("WindowIsVisible");
            }
        }
        /// <summary>
        /// Getter for the collection of generic items.  Used for the item source for the message list box.
        /// </summary>
        public ObservableCollection<DataItem> Data
        {
            get { return m_DataModel.Data; }
        }
        /// <summary>
        /// Method that starts the task to update the list box.
        /// This occurs when the window is about to be made visible.
        /// </summary>
        private void WindowVisibilityChanged(System.Windows.Visibility NewVisibility)
        {
            if (NewVisibility == System.Windows.Visibility.Visible)
            {
                // Each show gets a fresh token source. Population runs off the UI thread, so the
                // setter returns at once.
                m_tokenSource = new CancellationTokenSource();
                Task.Factory.StartNew(() =>
                {
                    PopulateModels();
                });
            }
        }
        /// <summary>
        /// Method that performs the database query for run information
        /// and then updates the list box.
        /// </summary>
        private void PopulateModels()
        {
            try
            {
                // Must run before UpdateModel reads DatabaseRun.
                clientGuiControl.SyncRunInfo();

                // update the data model to display
                lock (m_ItemsLock)
                {
                    // Cleared under the registered lock so bound views never see a partial change.
                    m_DataModel.Data.Clear();
                }

                // Spawn up a thread to handle the work of gathering the data
                var token = m_tokenSource.Token;
                var tasks = new List<Task>()
                {

                   Task.Factory.StartNew(() =>
                   {
                       UpdateModel(token, clientGuiControl.DatabaseRun);
                   })   
                };
                // Blocks this worker until UpdateModel finishes. A cancelled token throws
                // OperationCanceledException, which the catch below logs.
                Task.WaitAll(tasks.ToArray<Task>(), token);
            }
            catch (Exception e)
            {
                // Hope this doesn't happen...
                clientGuiControl.Log.LogMessage(MessageType.Error, e.ToString());
            }

        }

        /// <summary>
        /// Method that updates the data information for the
        /// given run.
        /// </summary>
        /// <param name="token">The cancellation token for the update task</param>
        /// <param name="wcfRun">The run to get information from.</param>
        private void UpdateModel(CancellationToken token, Run wcfRun)
        {
            WorkflowType wtype = WorkflowType.RunComplete;
            string title;

            // Invoke blocks this worker until the message call returns on the UI thread.
            if (wcfRun == null)
            {
                string err = string.Format("Failed to get run information.");
                title = GuiClientControl.StringResources.GetText(wtype, ControlElementType.ExecutionErrorCaption);

                Application.Current.Dispatcher.Invoke(() =>
                {
                    Gen3Gui.Windows.MainWindow.ShowMessage(this.Owner, title, err);
                });
                clientGuiControl.Log.LogMessage(MessageType.Warning, err);
                return;
            }

            // also get the system info
            SystemInformation sysinfo = clientGuiControl.DBProvider.GetSystemInformation();
            if (sysinfo == null)
            {
                string err = string.Format("Failed to get system information.\n\n{0}", clientGuiControl.DBProvider.Error);
                title = GuiClientControl.StringResources.GetText(wtype, ControlElementType.ExecutionErrorCaption);

                Application.Current.Dispatcher.Invoke(() =>
                {
                    Gen3Gui.Windows.MainWindow.ShowMessage(this.Owner, title, err);
                });
                return;
            }

            try
            {
                // Occasionally all the information is not available when all the samples were used for append
                string userName = wcfRun.InitiatedByUser;
                DateTime createDate = wcfRun.CreatedDate;
                DateTime updateDate = wcfRun.UpdatedDate;
                string scanName = "";
                // With no samples, the scan name stays empty and the user and created date come
                // from the run itself.
                if (wcfRun.SampleList != null && wcfRun.SampleList.Length > 0)
                {
                    Sample first = wcfRun.SampleList[0];
                    scanName = first.ScanInfo.Name;
                    SampleHistory[] shs = clientGuiControl.DBProvider.GetSampleHistory(first, (TalviTo.Gen3.Services.SampleTrackingMgr.StatusClassType)StatusClassType.Acquisition);
                    // The first acquisition history entry replaces the run's user name and created
                    // date.
                    if (shs != null && shs.Length > 0)
                    {
                        userName = shs[0].UserName;
                        createDate = shs[0].CreatedDate;
                    }
                }

                // All items are added under the registered lock so the list builds as one unit for
                // the UI.
                lock (m_ItemsLock)
                {
                    DataItem runItem = null;
                    ControlElementType idx = ControlElementType.RunCompleteRunName;
                    runItem = DataItem.CreateNewDataItem();
                    runItem.Name = GuiClientControl.StringResources.GetText(wtype, idx);
                    runItem.Value = wcfRun.Name;
                    m_DataModel.Data.Add(runItem);

                    idx = ControlElementType.RunCompleteRunState;
                    runItem = DataItem.CreateNewDataItem();
                    runItem.Name = GuiClientControl.StringResources.GetText(wtype, idx);
                    runItem.Value = wcfRun.StatusInfo.Description;
                    runItem.ForegroundColor = DataItem.MapRunStatusToColor(wcfRun.StatusInfo.Type);
                    m_DataModel.Data.Add(runItem);

                    idx = ControlElementType.RunCompleteRunProtocol;
                    // A missing PostHybInfo or ProtocolScript throws here. The catch below then
                    // shows an error, and items already added stay in the list.
                    string protocolName = Path.GetFileNameWithoutExtension(wcfRun.PostHybInfo.ProtocolScript.Name);
                    runItem = DataItem.CreateNewDataItem();
                    runItem.Name = GuiClientControl.StringResources.GetText(wtype, idx);
                    runItem.Value = protocolName;
                    m_DataModel.Data.Add(runItem);

                    idx = ControlElementType.RunCompleteRunScanName;
                    runItem = DataItem.CreateNewDataItem();
                    runItem.Name = GuiClientControl.StringResources.GetText(wtype, idx);
                    runItem.Value = scanName;
                    m_DataModel.Data.Add(runItem);

                    string instrument = Environment.MachineName;
                    idx = ControlElementType.RunCompleteRunComputerName;
                    runItem = DataItem.CreateNewDataItem();
                    runItem.Name = GuiClientControl.StringResources.GetText(wtype, idx);
                    // Falls back to this computer's name when the run has no instrument name.
                    if (wcfRun.InstrumentInfo != null && !string.IsNullOrEmpty(wcfRun.InstrumentInfo.Name))
                    {
                        instrument = wcfRun.InstrumentInfo.Name;
                    }
                    runItem.Value = instrument;
                    m_DataModel.Data.Add(runItem);

                    idx = ControlElementType.RunCompleteRunCreated;
                    runItem = DataItem.CreateNewDataItem();
                    runItem.Name = GuiClientControl.StringResources.GetText(wtype, idx);
                    // Month without a leading zero, two-digit day, three spaces, then 12-hour time
                    // with AM/PM.
                    runItem.Value = createDate.ToString("M/dd/yyyy   hh:mm:ss tt");
                    m_DataModel.Data.Add(runItem);

                    idx = ControlElementType.RunCompleteRunUpdated;
                    runItem = DataItem.CreateNewDataItem();
                    runItem.Name = GuiClientControl.StringResources.GetText(wtype, idx);
                    runItem.Value = updateDate.ToString("M/dd/yyyy   hh:mm:ss tt");
                    m_DataModel.Data.Add(runItem);

                    if (m_DataModel.Data.Count == 9)
                    {
                        m_DataModel.Data.RemoveAt(8);
                        m_DataModel.Data.RemoveAt(7);
                    }

                    // Session info and call sign are shown only when the system has no user information.
                    if (sysinfo.UserInfo == null)
                    {
                        idx = ControlElementType.RunCompleteSessionInfo;
                        runItem = DataItem.CreateNewDataItem();
                        runItem.Name = GuiClientControl.StringResources.GetText(wtype, idx);
                        runItem.Value = wcfRun.UserInfo.Name;
                        m_DataModel.Data.Add(runItem);

                        idx = ControlElementType.RunCompleteCallSign;
                        runItem = DataItem.CreateNewDataItem();
                        runItem.Name = GuiClientControl.StringResources.GetText(wtype, idx);
                        runItem.Value = userName;
                        m_DataModel.Data.Add(runItem);

                    }
                }
            }
            catch (Exception e)
            {
                string err = string.Format("Failed to get run information.\n\n{0}", e.ToString());
                title = GuiClientControl.StringResources.GetText(wtype, ControlElementType.ExecutionErrorCaption);
                Application.Current.Dispatcher.Invoke(() =>
                {
                    Gen3Gui.Windows.MainWindow.ShowMessage(this.Owner, title, err);
                });
                clientGuiControl.Log.LogMessage(MessageType.Error, err);
                return;
            }
        }
        /// <summary>
        /// Method that sets the member variables for the system alert.
        /// </summary>
        /// <param name="edt">The event data to get the message from.</param>
        public void SetSystemAlert(TalviTo.Gen3.Services.WorkflowMgr.EventDataType edt)
        {
            bool hasAlert = false;
            // Only Warning and Error raise the alert flag. Other results still replace the alert
            // data and message.
            if (edt.EventResult == TalviTo.Gen3.Services.WorkflowMgr.ResultType.Warning ||
                edt.EventResult == TalviTo.Gen3.Services.WorkflowMgr.ResultType.Error)
            {
                hasAlert = true;
            }
            m_SystemAlertItem.SysAlertData = edt;
            m_SystemAlertItem.Alert = hasAlert;
            m_SystemAlertItem.Title = GuiClientControl.StringResources.GetText(WorkflowType.RunComplete, ControlElementType.ExecutionErrorCaption);
            m_SystemAlertItem.Content = edt.EventMessage;
        }
        /// <summary>
        /// Method that clears the member variables for the system alert.
        /// </summary>
        public void ClearSystemAlert()
        {
            m_SystemAlertItem.Reset();
        }
    }
}
