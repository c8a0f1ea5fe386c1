/*
 * Constructs the main window and handles its own UI events. It sets up the timers, keyboard-hook
 * settings and view model, runs GUI initialization and the hardware-ready check once loaded, and
 * shuts the application down when closed. Buttons hand off to screen logic in the partial class
 * and hide this window when another screen takes over.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Controls;
using System.Timers;
using System.Windows.Threading;
using System.Security.Principal;
using TalviTo.Gen3.Core;
using TalviTo.Gen3.Services;
using TalviTo.Gen3.Services.SampleTrackingMgr;
using TalviTo.Gen3.Services.WorkflowMgr;
using Gen3Gui.HelperClasses;
using Gen3Gui.Controls;
using TalviTo.x5.Core;
using TalviTo.Net;

namespace Gen3Gui.Windows
{
    public partial class MainWindow : TalviToWindow
    {
        #region Constructor Methods
        /// <summary>
        /// InitializeComponent must run first so named elements exist; the timers are created
        /// before the view model.
        /// </summary>
        public MainWindow()
        {
            InitializeComponent();

            //Initiate timers
            InitializeTimers();

            // timer 2 read preferences key
            m_EnableEscapeSequence = (TalviTo.x5.Core.KeyboardHook.KeyState)GuiClientControl.SysConfig.KeyboardHookInfo.EnableEscSequence;
            // Escape sequences and keys are config integers cast to the hook's key-state enum and
            // to WPF Key.
            m_DisableEscapeSequence = (TalviTo.x5.Core.KeyboardHook.KeyState)GuiClientControl.SysConfig.KeyboardHookInfo.DisableEscSequence;
            m_EnableKey = (Key)GuiClientControl.SysConfig.KeyboardHookInfo.EnableKey;
            m_DisableKey = (Key)GuiClientControl.SysConfig.KeyboardHookInfo.DisableKey;

            // Runs last, so the view model exists before any Loaded or visibility handler uses it.
            CreateViewModel();
        }
        #endregion Constructor Methods

        #region Event Handlers
        private void WelcomeWindow_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            bool value = (bool)e.NewValue;
            // Keeps the view model's visibility in step with the window's own.
            m_ViewModel.WindowIsVisible = (value == true) ? Visibility.Visible : Visibility.Hidden;
        }

        private void WelcomeWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // Initialization comes first so that the event handlers are attached before the
            // readiness check can start hardware startup.
            InitializeGuiControl();
            IsSystemReady();
        }

        private void WelcomeWindow_Closed(object sender, EventArgs e)
        {
            //end the Application
            Application.Current.Shutdown();
        }

        private void InitRunButton_Click(object sender, RoutedEventArgs e)
        {
            InitiateRunLogic();
        }

        private void DownloadButton_Click(object sender, RoutedEventArgs e)
        {
            ShowScreen(WorkflowType.Gen3Download, ScreenType.DownloadData);
            AnimateWindow.HideScreen(this);
        }

        private void AdministrationButton_Click(object sender, RoutedEventArgs e)
        {
            ShowScreen(WorkflowType.Gen3Administration, ScreenType.AdministrationMenu);
            AnimateWindow.HideScreen(this);
        }

        /// <summary>
        /// Chooses open or close under the main workflow from the current drawer state; an unknown
        /// state shows the client's error instead and stays on this window.
        /// </summary>
        private void OpenDrawerButton_Click(object sender, RoutedEventArgs e)
        {
            // temporary function to test new gui with old open drawer workflow
            string methodName = "OpenDrawer";
            string report = "";
            string err = "";

            StateType drawerState = clientGuiControl.IsDrawerOpen;
            if (drawerState == StateType.UnKnown)
            {   //Check for error
                err = clientGuiControl.Error;
                string errTitle = GuiClientControl.StringResources.GetText(WorkflowType.Deposition, ControlElementType.ErrorTitle);
                ShowMessage(this, errTitle, err);
                return;
            }

            ScreenType st_next = ScreenType.OpenDrawer;
            if (drawerState == StateType.Yes)
            {
                st_next = ScreenType.CloseDrawer;
            }
            report = string.Format("IsDrawOpen={0}", st_next);
            clientGuiControl.Log.LogMessage(MessageType.Text, report, methodName);

            ShowScreen(WorkflowType.Gen3Main, st_next);
            AnimateWindow.HideScreen(this);
        }

        private void RestartButton_Click(object sender, RoutedEventArgs e)
        {
            string report = string.Format("Restarting services.");
            clientGuiControl.Log.LogMessage(MessageType.Text, report);

            string svcName = GuiClientControl.SysConfig.CustomShellInfo.ServiceName;
            // Calls StartStopService for the configured service with its error written to m_Error,
            // then reruns the readiness check, which starts the hardware again if needed.
            GuiClientControl.StartStopService(false, svcName, false, ref m_Error);

            IsSystemReady();
        }

        private void ExplorerButton_Click(object sender, RoutedEventArgs e)
        {
            LaunchExplorer(true);
        }

        /// <summary>
        /// Hides the main window only if the bottle screen actually opened.
        /// </summary>
        public void ShowMonitorBottleScreen()
        {
            bool result = true;
            result = ShowScreen(WorkflowType.Gen3Main, ScreenType.MonitorBottleLevels);
            if (result)
            {
                AnimateWindow.HideScreen(this);
            }
        }

        private void ReagentsProgressButton_Click(object sender, RoutedEventArgs e)
        {
            ShowMonitorBottleScreen();
        }

        private void WasteProgressButton_Click(object sender, RoutedEventArgs e)
        {
            ShowMonitorBottleScreen();
        }

        /// <summary>
        /// Maps the configured key state to WPF modifiers: EscAltShiftControl gives
        /// Alt+Control+Shift, EscShiftControl gives Control+Shift, Esc gives Alt, and anything else
        /// gives none.
        /// </summary>
        private ModifierKeys GetModifierKeys(TalviTo.x5.Core.KeyboardHook.KeyState ks)
        {
            ModifierKeys mk = ModifierKeys.Alt | ModifierKeys.Control | ModifierKeys.Shift;

            if (ks == TalviTo.x5.Core.KeyboardHook.KeyState.EscAltShiftControl)
            {
                mk = ModifierKeys.Alt | ModifierKeys.Control | ModifierKeys.Shift;
            }
            else if (ks == TalviTo.x5.Core.KeyboardHook.KeyState.EscShiftControl)
            {
                mk = ModifierKeys.Control | ModifierKeys.Shift;
            }
            else if (ks == TalviTo.x5.Core.KeyboardHook.KeyState.Esc)
            {
                mk = ModifierKeys.Alt;
            }
            else
            {
                mk = ModifierKeys.None;
            }

            return mk;
        }

        /// <summary>
        /// Every key press is marked handled, so no key reaches the window's controls. The enable
        /// combination opens the explorer shell only while the system is not ready. Example: with
        /// Control+Shift configured, pressing Control+Shift+Alt plus the key still matches, because
        /// only the required bits are tested.
        /// </summary>
        private void WelcomeWindow_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                // With Alt held WPF reports Key.System, so the real key is taken from SystemKey.
                Key k = (e.Key == Key.System) ? e.SystemKey : e.Key;
                // https://msdn.microsoft.com/en-us/library/system.windows.input.modifierkeys%28v=vs.110%29.aspx?f=255&MSPPError=-2147217396
                ModifierKeys mkEnableSequence = GetModifierKeys(m_EnableEscapeSequence);
                ModifierKeys mkDisableSequence = GetModifierKeys(m_DisableEscapeSequence);

                if ((Keyboard.Modifiers & mkEnableSequence) == mkEnableSequence && m_EnableKey == k && !m_ViewModel.IsSystemReady)
                {
                    ProcessRebootInterupt();
                }
            }
            finally
            {
                e.Handled = true;
            }
        }

        private void HelpButton_Click(object sender, RoutedEventArgs e)
        {
            ScreenType st = ScreenType.MainMenu;
            string err = "";
            // Looks up the help video for the main menu; when none is found, only the error is
            // logged.
            VideoItem vi = Helpers.GetVideoByScreenType(st, ref err);
            if (vi == null)
            {
                clientGuiControl.Log.LogMessage(MessageType.Error, err);
            }
            else
            {
                // The video window is made visible without ShowDialog, so the main window stays
                // usable.
                VideoWindow w = new VideoWindow(this, vi.Name);
                w.Visibility = Visibility.Visible;
            }
        }
        #endregion Event Handlers
    }
}
