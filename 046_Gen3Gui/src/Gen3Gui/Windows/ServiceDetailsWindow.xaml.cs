/*
 * Shows one service workflow item in a window and lets the user start, resume or abort it, open or
 * close the instrument drawer, edit its parameters in a popup and copy its logs to a removable
 * drive. The item constructor binds the item as DataContext and subscribes to the item's error
 * event and to the workflow client's drawer-complete events. Drawer completions are marshalled
 * through the Dispatcher before they update IsDrawerOpen. That property in turn sets the item's
 * IsReady and DrawerEnabled flags, and IsReady decides whether Back leaves or asks to stop a run.
 * Leaving goes through CloseWindow so the item is reset and the drawer handlers are detached
 * before Close.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Threading;
using WpfKb.Controls;
using TalviTo.Gen3.Core;
using TalviTo.Gen3.Services.WorkflowMgr;
using Gen3Gui.ViewModels;
using System.Threading.Tasks;
using System.Collections.Generic;
using Gen3Gui.Resources;

namespace Gen3Gui.Windows
{
    /// <summary>
    /// Interaction logic for ServiceDetailsWindow.xaml
    /// </summary>
    public partial class ServiceDetailsWindow : TalviToWindow
    {
        /// <summary>
        /// The item being shown; set only by the item constructor, and every handler below
        /// dereferences it.
        /// </summary>
        private ServiceWorkflowItem m_WorkflowItem;
        /// <summary>
        /// Gray overlay shown behind the parameters popup; created on first open, removed and
        /// cleared again by ParamBackButton_Click.
        /// </summary>
        private Adorner m_GrayAdorn;
        /// <summary>
        /// True from the moment a run starts until the user touches the output scroller, so manual
        /// scrolling is not overridden.
        /// </summary>
        private bool m_AutoScroll;
        /// <summary>
        /// Backing field for IsDrawerOpen; OpenDrawerButton_Click reads it to choose between the
        /// open and close commands.
        /// </summary>
        private bool m_DrawerOpen;

        public ServiceDetailsWindow()
        {
            InitializeComponent();
            InitializeScreenText();
        }

        /// <summary>
        /// Chains to this() so the XAML controls and their texts exist before the buttons and the
        /// drawer state are touched below.
        /// </summary>
        public ServiceDetailsWindow(ServiceWorkflowItem WorkflowItem)
            : this()
        {
            m_WorkflowItem = WorkflowItem;
            this.DataContext = m_WorkflowItem;
            m_WorkflowItem.WorkflowError += m_WorkflowItem_WorkflowError;
            // Detaching on Closed stops a closed window from showing the item's errors and from
            // being kept reachable through this handler.
            this.Closed += (s, args) => m_WorkflowItem.WorkflowError -= m_WorkflowItem_WorkflowError;
            ParametersButton.DataContext = ButtonImageItem.CreateNewItem(ButtonImageItem.IconType.Parameters);
            // The current drawer state is read once at construction; any state other than Opened
            // is treated as closed.
            TalviTo.Gen3.Services.WorkflowMgr.StateType DrawerState = clientGuiControl.WFProvider.IsDrawerOpen();
            IsDrawerOpen = ( DrawerState == TalviTo.Gen3.Services.WorkflowMgr.StateType.Opened );
            // These two subscriptions are removed only in CloseWindow, not on Closed.
            clientGuiControl.WFProvider.WorkflowClient.OpenDrawerCompleteReceived += WorkflowClient_OpenDrawerCompleteReceived;
            clientGuiControl.WFProvider.WorkflowClient.CloseDrawerCompleteReceived += WorkflowClient_CloseDrawerCompleteReceived;
            // Parameters and the run-time estimate load on the thread pool so the window can
            // appear at once; the two tasks have no ordering between them.
            Task.Factory.StartNew(() => { m_WorkflowItem.ReadParameters(); } );
            Task.Factory.StartNew(() => { m_WorkflowItem.EstimateRunTime(); } );
        }

        /// <summary>
        /// The event data is copied into a local before BeginInvoke so the queued lambda captures
        /// it. On Success the drawer counts as closed; any other result keeps it treated as open.
        /// The update runs at ApplicationIdle priority on the UI thread.
        /// </summary>
        private void WorkflowClient_CloseDrawerCompleteReceived(object sender, WorkflowMgrClient.CloseDrawerCompleteReceivedEventArgs e)
        {
           EventDataType eventData = e.eventData;
           this.Dispatcher.BeginInvoke(new Action(
               () =>
               {
                    this.ProgressAnimation.Visibility = Visibility.Hidden;
                    if (eventData.EventResult == ResultType.Success)
                    {
                        IsDrawerOpen = false;
                    }
                    else
                    {
                        IsDrawerOpen = true;
                    }
                    // A cancelled close while the jam limit flag is set ends the whole window
                    // rather than leaving the user on it.
                    if (eventData.UserAction == UserActionType.CommandCanceled && GuiClientControl.IsCloseDrawerJamLimit)
                    {
                        CloseWindow();
                    }
               } ), DispatcherPriority.ApplicationIdle);
        }

        /// <summary>
        /// Mirror of the close handler: Success marks the drawer open and any other result marks it
        /// closed. A system error in the event data closes the window.
        /// </summary>
        private void WorkflowClient_OpenDrawerCompleteReceived(object sender, WorkflowMgrClient.OpenDrawerCompleteReceivedEventArgs e)
        {
            EventDataType edt = e.eventData; 
            this.Dispatcher.BeginInvoke(new Action(
                () =>
                {
                    this.ProgressAnimation.Visibility = Visibility.Hidden;
                    if (edt.EventResult == ResultType.Success)
                    {
                        IsDrawerOpen = true;
                    }
                    else
                    {
                        IsDrawerOpen = false;
                    }
                    
                    if (MainWindow.IsSystemError(edt))
                    {
                        CloseWindow();
                    }
                } ), DispatcherPriority.ApplicationIdle);
        }

        /// <summary>
        /// Called from the parameterless constructor, so it runs before any item is bound. The
        /// drawer button label set here is replaced by the fixed text in the IsDrawerOpen setter
        /// once the item constructor runs.
        /// </summary>
        private void InitializeScreenText()
        {
            WorkflowType wf = WorkflowType.ServiceMgr;
            ScreenType scr = ScreenType.ServiceDetails;
            
            string title = GuiClientControl.StringResources.GetWorkflowText(wf, scr, TextType.Header);

            TitleTextBlock.Text = title;

            title = GuiClientControl.StringResources.GetText( WorkflowType.CommonScreens, ControlElementType.ButtonBack);
            ParamBackButton.Content = title;
            title = GuiClientControl.StringResources.GetText( WorkflowType.CommonScreens, ControlElementType.Parameters);
            ParametersButton.Content = title;

            title = GuiClientControl.StringResources.GetWorkflowText(WorkflowType.InstrumentMgr, ScreenType.InstrumentWindow, ButtonType.OpenDrawer);
            OpenDrawerButton.Content = title;

            title = GuiClientControl.StringResources.GetText( WorkflowType.CommonScreens, ControlElementType.Logs);
            DownloadLogsButton.Content = title;

            title = GuiClientControl.StringResources.GetText(WorkflowType.ServiceWF, MessageID.AdjustParameters.ToString());
            ParamInstructions.Text = title;

            wf = WorkflowType.CommonScreens;
            ControlElementType uid = ControlElementType.WorkflowState;
            title = GuiClientControl.StringResources.GetText(wf, uid);
            WorkflowStateTextBlock.Text = title;
            uid = ControlElementType.NumberOfRuns;
            title = GuiClientControl.StringResources.GetText(wf, uid);
            NumberOfRunsTextBlock.Text = title;
        }
      

        public bool IsDrawerOpen
        {
            get
            {
                return m_DrawerOpen;
            }

            // An open drawer makes the item not ready, which sends Back to the stop prompt, and
            // DrawerEnabled is restored because the click handler turned it off while the command
            // was pending. Example: a successful open gives m_DrawerOpen true, IsReady false and
            // the label "Close Drawer".
            set
            {
                m_DrawerOpen = value;
                m_WorkflowItem.IsReady = !value;
                m_WorkflowItem.DrawerEnabled = true;
                if (m_DrawerOpen)
                {
                    OpenDrawerButton.Content = "Close Drawer";
                }
                else
                {
                    OpenDrawerButton.Content = "Open Drawer";
                }
            }
        }

        /// <summary>
        /// Returns true when nothing is running or when the user confirms and the workflow is
        /// aborted. Returns false only when the user declines.
        /// </summary>
        private bool PromptToStop()
        {
            bool canClose = true;
            if (m_WorkflowItem.IsRunning)
            {
                string message = GuiClientControl.StringResources.GetText(WorkflowType.ServiceWF, MessageID.ConfirmServiceAbort.ToString());
                string header = GuiClientControl.StringResources.GetText( WorkflowType.ServiceWF, MessageID.RunCanceled.ToString());
                string confirmText = GuiClientControl.StringResources.GetText(WorkflowType.CommonScreens, ControlElementType.ConfirmYes);
                string denyText = GuiClientControl.StringResources.GetText(WorkflowType.CommonScreens, ControlElementType.ConfirmNo);
            
                if (MainWindow.ShowConfirm(this, message, header, confirmText, denyText, InfoWindow.ButtonResultType.Next).Value)
                {
                    //we are stopping!!
                    m_WorkflowItem.AbortWorkflow();
                }
                else
                {
                    canClose = false;
                }
            }

            return canClose;
        }

        /// <summary>
        /// Resets the item, drops the output document and detaches the drawer handlers, all before
        /// Close.
        /// </summary>
        private void CloseWindow()
        {
            m_WorkflowItem.Reset();
            FlowOutput.Document = null;
            clientGuiControl.WFProvider.WorkflowClient.OpenDrawerCompleteReceived -= WorkflowClient_OpenDrawerCompleteReceived;
            clientGuiControl.WFProvider.WorkflowClient.CloseDrawerCompleteReceived -= WorkflowClient_CloseDrawerCompleteReceived;
            Close();
        }

        /// <summary>
        /// One button covers three steps. With no log names yet, it either starts a run or resumes
        /// a paused one, and starting also turns auto-scroll back on. Once the item lists any log
        /// name, it returns to the welcome window and closes this one.
        /// </summary>
        private void NextButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            if (m_WorkflowItem.LogNames.Count == 0)
            {
                if (!m_WorkflowItem.IsPaused)
                {
                    m_WorkflowItem.BeginRun(this.Dispatcher);
                    m_AutoScroll = true;
                }
                else
                {
                    m_WorkflowItem.ResumeWorkflow();
                }
            }
            else
            {
                MainWindow mw = (MainWindow)FindParentWindow("WelcomeWindow");
                AnimateWindow.ShowScreen( mw);
                CloseWindow();
            }
        }

        /// <summary>
        /// With no removable drive found, it only shows a message. Otherwise it records the drive
        /// in DriveUSB and hands one RunItem per log name to a WorkerWindow set up for log
        /// download.
        /// </summary>
        private void DownloadLogsButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            string usb = GuiClientControl.FindRemovableDrive();
            if (string.IsNullOrEmpty(usb))
            {
                string noUsb = GuiClientControl.StringResources.GetText( WorkflowType.CommonScreens, ControlElementType.NoUSBPresent);
                this.ProgressAnimation.Visibility = Visibility.Hidden;
                MainWindow.ShowMessage(Owner, noUsb, GuiClientControl.StringResources.GetText( WorkflowType.Gen3Error, ErrorID.RetrieveUSBError.ToString()));
            }
            else
            {
                GuiClientControl.DriveUSB = usb;
                List<RunItem> items = new List<RunItem>();
                foreach (string n in m_WorkflowItem.LogNames)
                {
                    items.Add(new RunItem() { Name = n});
                }
                WorkerWindow wdwDownloadWindow = new WorkerWindow();
                wdwDownloadWindow.Owner = this;
                wdwDownloadWindow.Setup(items, DownloadDataWindow.DownloadLoadType.Logs, WorkerWindow.WorkerType.Download);
                AnimateWindow.ShowScreen(wdwDownloadWindow);
            }
        }
        
        /// <summary>
        /// The window is left only while the item is ready. Otherwise the stop prompt is shown and
        /// the window stays open even if the run is aborted.
        /// </summary>
        private void BackButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            if (m_WorkflowItem.IsReady)
            {
                AnimateWindow.ShowScreen(Owner);
                CloseWindow();
            }
            else
            {
                PromptToStop();
            }
        }

        /// <summary>
        /// Reuses the held adorner if one exists, adds it to the top-level grid's adorner layer,
        /// then opens the popup and focuses the list.
        /// </summary>
        private void ParametersButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            Grid top = UiHelpers.FindTopLevelWindowGrid(this);
            if (m_GrayAdorn == null)
            {
                m_GrayAdorn = new GrayedOutAdorner(top);
            }
            AdornerLayer.GetAdornerLayer(top).Add(m_GrayAdorn);
            Popup.IsOpen = true;
            ParamList.Focus();
        }

        /// <summary>
        /// Clearing the field after removal means the next open builds a fresh adorner.
        /// </summary>
        private void ParamBackButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            Popup.IsOpen = false;
            if (m_GrayAdorn != null)
            {
                Grid top = UiHelpers.FindTopLevelWindowGrid(this);
                AdornerLayer.GetAdornerLayer(top).Remove(m_GrayAdorn);
                m_GrayAdorn = null;
            }
        }

        /// <summary>
        /// Shows progress and disables the item and drawer before acting. With SimulateDrawer set,
        /// a worker thread waits 1 second and then calls the matching completion handler on the UI
        /// thread with a Success event, so the same handlers run as for a real command.
        /// </summary>
        private void OpenDrawerButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            bool simulateDrawer = GuiClientControl.SysConfig.InstrumentGuiInfo.DrawerInfo.SimulateDrawer;
            EventDataType edt = new EventDataType() { EventResult = ResultType.Success };
            object[] args = { edt };             
            this.ProgressAnimation.Visibility = Visibility.Visible;
            
            // The direction comes from the last confirmed state, not from the button label.
            if (m_DrawerOpen) // close Drawer
            {
                OpenDrawerButton.Content = "Closing";
                m_WorkflowItem.IsReady = false;
                m_WorkflowItem.DrawerEnabled = false;
                if (simulateDrawer)
                {
                    var task = Task.Factory.StartNew(() =>
                    {
                        System.Threading.Thread.Sleep(1000);
                        App.Current.Dispatcher.Invoke(new Action(() => WorkflowClient_CloseDrawerCompleteReceived(null, new WorkflowMgrClient.CloseDrawerCompleteReceivedEventArgs(args, null, false, null))));
                    }
                 );
                }
                else
                {
                    clientGuiControl.WFProvider.CloseDrawer(false);
                 }
            }
            else // open Drawer
            {
                OpenDrawerButton.Content = "Opening";
                m_WorkflowItem.IsReady = false;
                m_WorkflowItem.DrawerEnabled = false;
                if (simulateDrawer)
                {
                    var task = Task.Factory.StartNew(() =>
                    {
                        System.Threading.Thread.Sleep(1000);
                        App.Current.Dispatcher.Invoke(new Action(() => WorkflowClient_OpenDrawerCompleteReceived(null, new WorkflowMgrClient.OpenDrawerCompleteReceivedEventArgs (args, null, false, null))));
                    }
                     );
                }
                else
                {
                    clientGuiControl.WFProvider.OpenDrawer();
                }
            }
        }

        /// <summary>
        /// While a run is active and auto-scroll is on, every scroll change, including growth of
        /// the output, snaps the view back to the bottom.
        /// </summary>
        private void FlowScroll_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            if (m_WorkflowItem.IsRunning && m_AutoScroll)
            {
                FlowScroll.ScrollToBottom();
            }
        }

        /// <summary>
        /// Any touch on the output turns auto-scroll off until the next run is started.
        /// </summary>
        private void FlowScroll_TouchDown(object sender, System.Windows.Input.TouchEventArgs e)
        {
            m_AutoScroll = false;
        }

        /// <summary>
        /// Shows the item's error in a message box owned by this window, together with the item's
        /// current State.
        /// </summary>
        private void m_WorkflowItem_WorkflowError(string ErrorMessage)
        {
            MainWindow.ShowMessage(this,m_WorkflowItem.State, ErrorMessage);
        }

        /// <summary>
        /// Enter on the on-screen keyboard moves the parameter list's current item to the next one.
        /// </summary>
        private void TouchKeyboard_EnterKeyPressed()
        {
            this.ParamList.Items.MoveCurrentToNext();
        }

    }
}
