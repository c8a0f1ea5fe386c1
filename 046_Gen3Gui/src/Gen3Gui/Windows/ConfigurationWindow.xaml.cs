/*
 * Runs the configuration menu, whose buttons open system information, log download, the service
 * tool, or a software update, and whose Cancel returns to the owner window. The child windows are
 * built in the Loaded handler with this window as their Owner. Each later navigation first calls
 * Reset to stop the long-press timer and clear the press flags, then shows the target window and
 * hides this one. The service tool button acts on timing: a short click enters the service screen
 * as the logged-in user, while holding it for four seconds starts a DispatcherTimer that opens a
 * credentials prompt instead. Mouse and touch flags make sure only the input kind that started a
 * press can end it.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;

using static Gen3Gui.GuiClientControl;

using Gen3Gui.Windows;
using Gen3Gui.ViewModels;

using TalviTo.Gen3.Core;
using TalviTo.Gen3.Services.SampleTrackingMgr;
using System.Diagnostics;
using System.Threading;
using UserAccount = TalviTo.Gen3.Database.UserAccount;

namespace Gen3Gui.Windows
{
    public partial class ConfigurationWindow : TalviToWindow
    {
        public string Drive;

        /// <summary>
        /// These child windows stay null until the Loaded handler runs, so navigation must happen
        /// after Loaded, and Dispose checks each one for null.
        /// </summary>
        private SystemInformationWindow m_SystemInfoScreen = null;
        private ServiceWindow m_ServiceScreen = null;
        private ServiceModeWindow m_ServiceModeWindow = null;
        private RunSelectWindow m_SelectRunScreen = null;
        /// <summary>
        /// Records which input kind began the current service tool press; while one flag is set,
        /// the handlers for the other kind ignore their events.
        /// </summary>
        private bool m_isServiceToolPressedMouse = false;
        private bool m_isServiceToolPressedTouch = false;
        /// <summary>
        /// Set by the timer tick so that the Click raised when the held button is released does not
        /// launch the tool a second time.
        /// </summary>
        private bool m_isLongPress = false;
        /// <summary>
        /// Created lazily by StartTimer and discarded by Reset, so a fresh timer is built after
        /// each navigation.
        /// </summary>
        private DispatcherTimer m_timer;


        public ConfigurationWindow(): base()
        {
            InitializeComponent();
            InitializeScreenText();
        }

        #region Initializations

        private void InitializeScreenText()
        {
            // Every lookup uses the same workflow and screen; only the text or button type changes
            // from one lookup to the next.
            WorkflowType wt = WorkflowType.Configuration;
            ScreenType st = ScreenType.Configuration;
            TextType et = TextType.ControlText;
            var text = StringResources.GetWorkflowText(wt, st, et);
            TitleTextBlock.Text = text;

            ButtonType bt = ButtonType.SysInfo;
            text = StringResources.GetWorkflowText(wt, st, bt);
            SysInfoButton.Content = text;

            bt = ButtonType.DownloadLogs;
            text = StringResources.GetWorkflowText(wt, st, bt);
            DownloadLogsButton.Content = text;

            bt = ButtonType.ServiceTool;
            text = StringResources.GetWorkflowText(wt, st, bt);
            ServiceToolButton.Content = text;

            bt = ButtonType.SWUpdate;
            text = StringResources.GetWorkflowText(wt, st, bt);
            SWUpdateButton.Content = text;

            bt = ButtonType.Cancel;
            text = StringResources.GetWorkflowText(wt, st, bt);
            CancelButton.Content = text;
        }

        private void InitializeChildScreens()
        {
            // Each child is owned by this window, so in WPF it stays above this window and closes
            // along with it.
            m_SystemInfoScreen = new SystemInformationWindow();
            m_SystemInfoScreen.Owner = this;

            m_ServiceScreen = new ServiceWindow();
            m_ServiceScreen.Owner = this;

            m_ServiceModeWindow = new ServiceModeWindow();
            m_ServiceModeWindow.Owner = this;

            // A single selection window is reused for downloads; ShowNextScreen sets its
            // DownloadType each time before showing it.
            m_SelectRunScreen = new RunSelectWindow(WorkflowType.Gen3Download);
            m_SelectRunScreen.Owner = this;
        }

        private void InitializeControls()
        {
            SysInfoButton.DataContext = (ButtonImageItem.CreateNewItem(ButtonImageItem.IconType.SystemInfo));
            DownloadLogsButton.DataContext = (ButtonImageItem.CreateNewItem(ButtonImageItem.IconType.DownloadLogs));
            ServiceToolButton.DataContext = (ButtonImageItem.CreateNewItem(ButtonImageItem.IconType.ServiceTool));
            SWUpdateButton.DataContext = (ButtonImageItem.CreateNewItem(ButtonImageItem.IconType.SoftwareUpdate));
        }

        /// <summary>
        /// Public cleanup routine.
        /// </summary>
        public void Dispose()
        {
            
            // Children that were never created because Loaded did not run are skipped. The run
            // selection window is closed rather than disposed, and this window closes last.
            if (m_SystemInfoScreen != null)
            {
                m_SystemInfoScreen.Dispose();
            }
            if (m_ServiceScreen != null)
            {
                m_ServiceScreen.Dispose();
            }
            if (m_ServiceModeWindow != null)
            {
                m_ServiceModeWindow.Dispose();
            }
            if (m_SelectRunScreen != null)
            {
                m_SelectRunScreen.Close();
            }
            Close();
        }
        #endregion

        #region Navigation

        private void ShowParentScreen(WorkflowType wt, ScreenType st)
        {
            // Owner must be a MainWindow for this cast to succeed; Reset runs first so no pending
            // timer fires on the hidden window.
            Reset();
            MainWindow wnd = (MainWindow)Owner;
            wnd.ShowScreen(wt, st);
            AnimateWindow.HideScreen(this);
        }

        private void ShowNextScreen(ScreenType st)
        {
            // A ScreenType other than these four shows nothing, yet ShowScreen still hides this
            // window afterwards.
            switch (st)
            {
                case ScreenType.SystemInformation:
                    AnimateWindow.ShowScreen(m_SystemInfoScreen);
                    break;
                case ScreenType.Service:
                    AnimateWindow.ShowScreen(m_ServiceScreen);
                    break;
                case ScreenType.ServiceMode:
                    AnimateWindow.ShowScreen(m_ServiceModeWindow);
                    break;
                case ScreenType.DownloadLogs:
                    // Setting the type before the window is shown makes the shared selection
                    // window handle logs instead of run data.
                    m_SelectRunScreen.DownloadType = DownloadDataWindow.DownloadLoadType.Logs;
                    AnimateWindow.ShowScreen(m_SelectRunScreen);
                    break;
            }
        }

        public void ShowScreen(ScreenType st)
        {
            // The order is reset, show the target, then hide this window, so one window is always
            // on screen during the switch.
            this.Reset();
            ShowNextScreen(st);
            AnimateWindow.HideScreen(this);
        }
        #endregion

        /// <summary>
        /// Start the service app either by logging in with user credentials OR service credentials
        /// </summary>
        private void LaunchServiceTool(bool CredentialsRequired)
        {
            //get current user info
            UserAccount userAccount = clientGuiControl.DBProvider.GetSystemInformation().UserInfo;

            // The credentials path runs when a long press forces it or when no user is logged in.
            // On OK, the account matching the entered name goes to the service mode window; on
            // cancel, this window stays as it is.
            if (CredentialsRequired || userAccount == null)
            {
                // user not logged in show service credentials window

                string okText = StringResources.GetWorkflowText(WorkflowType.Configuration, ScreenType.CredentialsAuthentication, TextType.ControlText);

                string infoText = StringResources.GetText(WorkflowType.NULL, MessageID.MID_INFO_PASSWORD_RQD.ToString());

                CredentialsWindow loginwnd = new CredentialsWindow(this, okText, infoText);
                loginwnd.RequiredUserName = "TALVITO";
                if ((bool)loginwnd.ShowDialog())
                {
                    // find a user in the DB with the matching user name
                    m_ServiceModeWindow.User = clientGuiControl.DBProvider.GetUserAccount(loginwnd.UserName);
                    //show service mode screen
                    this.ShowScreen(ScreenType.ServiceMode);
                }
            }
            else
            {
                // otherwise, shortcut right into service mode using the current user account
                m_ServiceScreen.User = userAccount;
                // A short click by a logged-in user goes to the Service screen, which is a
                // different window from the ServiceMode screen used after credentials.
                this.ShowScreen(ScreenType.Service);
            }
        }

        private void StartTimer(TimeSpan timeToWait)
        {
            // The Tick handler is attached only when the timer is created, so it is never
            // subscribed twice on the same timer.
            if (m_timer == null)
            {
                m_timer = new DispatcherTimer(DispatcherPriority.Normal);
                m_timer.Tick += m_timer_Tick;
            }

            // A second press while the countdown runs does not restart it; m_isLongPress is
            // cleared only when a new countdown begins.
            if (!m_timer.IsEnabled)
            {
                m_isLongPress = false;
                m_timer.Interval = timeToWait;
                m_timer.Start();
            }
        }

        private void StopTimer()
        {
            // Stopping leaves m_isLongPress untouched, so a short press ends with the flag still
            // false and its Click proceeds normally.
            if (m_timer != null && m_timer.IsEnabled)
            {
                m_timer.Stop();
            }
        }

        private void Reset()
        {
            // The timer is stopped before the field is dropped, so the discarded instance cannot
            // tick later.
            if (m_timer != null)
            {
                if (m_timer.IsEnabled)
                {
                    m_timer.Stop();
                }
                m_timer = null;
            }

            m_isServiceToolPressedMouse = false;
            m_isServiceToolPressedTouch = false;
            m_isLongPress = false;
        }

        /// <summary>
        /// Callback from Windows Loaded event
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private new void ConfigurationMgrWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // Children are created here rather than in the constructor, and this window animates
            // in only after its button images are bound.
            InitializeChildScreens();
            InitializeControls();
            AnimateWindow.ShowScreen(this);
        }

        /// <summary>
        /// Callback from System Info button click event
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SysInfoButton_Click(object sender, RoutedEventArgs e)
        {
            ShowScreen(ScreenType.SystemInformation);
        }

        /// <summary>
        /// Callback from Cancel button click event.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            Reset();
            // Cancel returns straight to the owner through the animation helper, without asking
            // the main window for a particular screen.
            AnimateWindow.ShowScreen(Owner); 
            AnimateWindow.HideScreen(this);
        }

        /// <summary>
        /// Callback from Service Tool button click event.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ServiceToolButton_Click(object sender, RoutedEventArgs e)
        {
            // After a long press, releasing the button still raises Click; this consumes that
            // single Click and clears the flag. For example, a four-second hold opens the
            // credentials prompt, and the release that follows does nothing.
            if (m_isLongPress)
            {
                e.Handled = true;
                m_isLongPress = false;
                return;
            }

            LaunchServiceTool(false);
        }

        /// <summary>
        /// Callback from Software Update button click event.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SWUpdateButton_Click(object sender, RoutedEventArgs e)
        {
            // The shell process is stopped before the updater path is checked; if the updater
            // executable is missing, the method returns and this application keeps running.
            clientGuiControl.Log.LogMessage(MessageType.Protocol, string.Format("Killing shell process"));
            Helpers.KillShellProcess();
            var processpath = @"c:\talvito\Gen3\Updater\UpdaterGui.exe";
            if(!System.IO.File.Exists(processpath))
                return;       
            ProcessStartInfo info = new ProcessStartInfo();
            info.WorkingDirectory = @"c:\talvito\Gen3\Updater";
            info.FileName = "UpdaterGui.exe";
            // The updater is started from its own folder, and this code waits until it is idle for
            // input plus a further 500 ms before shutting this application down.
            Process p = Process.Start(info);
            p.WaitForInputIdle(); // or how ever long it takes for the updater to open
            Thread.Sleep(500);   //make sure updater is it's own top level window
            Application.Current.Shutdown(); //close app main
        }

        /// <summary>
        /// Callback from the timer tick when long-pressessing Service Button
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void m_timer_Tick(object sender, EventArgs e)
        {
            // A DispatcherTimer repeats until it is stopped, so stopping it first turns the
            // countdown into a single shot. Touch captures are released so the button does not
            // keep holding the finger while the credentials dialog opens.
            if (m_timer != null)
            {
                m_timer.Stop();
                m_isLongPress = true;

                ServiceToolButton.ReleaseAllTouchCaptures();

                LaunchServiceTool(true);
            }
        }

        /// <summary>
        /// Callback from Preview Touch down  in ServiceTool button
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ServiceToolButton_PreviewTouchDown(object sender, TouchEventArgs e)
        {
            // The touch flag is set before any mouse events that WPF promotes from the same touch
            // arrive, so those promoted events are ignored by the mouse handlers.
            if (!m_isServiceToolPressedMouse)
            {
                m_isServiceToolPressedTouch = true;
                // A four-second hold is the long-press threshold; releasing sooner stops the
                // timer, and the click takes the normal path.
                StartTimer(new TimeSpan(0, 0, 4));
            }
        }

        /// <summary>
        /// Callback from Preview Touch up in Service Tool button
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ServiceToolButton_PreviewTouchUp(object sender, TouchEventArgs e)
        {
            // Only a press that began as touch can be ended by touch, which leaves a mouse-started
            // countdown running.
            if (!m_isServiceToolPressedMouse && m_isServiceToolPressedTouch)
            {
                m_isServiceToolPressedTouch = false;
                StopTimer();
            }
        }

        /// <summary>
        /// Callback from Preview mousedown in Service Tool button
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ServiceToolButton_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // This mirrors the touch-down handler; a press already marked as touch blocks mouse
            // handling.
            if (!m_isServiceToolPressedTouch)
            {
                m_isServiceToolPressedMouse=true;
                StartTimer(new TimeSpan(0, 0, 4));
            }
        }

        /// <summary>
        /// Callback from Preview mouseup in Service Button
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ServiceToolButton_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            // Only a press that began with the mouse can be ended by a mouse-up; the timer stops
            // and the flag is cleared.
            if (!m_isServiceToolPressedTouch && m_isServiceToolPressedMouse)
            {
                m_isServiceToolPressedMouse = false;
                StopTimer();
            }
        }

        /// <summary>
        /// Callback from log download button click 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void DownloadLogsButton_Click(object sender, RoutedEventArgs e)
        {
            ShowScreen(ScreenType.DownloadLogs);
        }


    }
}
