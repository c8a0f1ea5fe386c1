/*
 * Acts as the startup screen that stands between boot and the main application. On load it reads
 * the settings, text resources and scanner configuration, then counts down from two minutes while
 * polling one Windows service once per second. As soon as the service reports Running it launches
 * either the updater or the main GUI, depending on the configured startup mode. Any failure stores
 * a message in m_Error and switches the window to an alert panel whose button shows that message.
 * All key presses are swallowed except two chords: one asks for credentials and starts Explorer,
 * the other resets the build-process state and restarts the countdown. Holding the service-tool
 * button for four seconds also leads to the Explorer route.
 */
using System;
using System.Windows;
using System.ComponentModel;
using System.Windows.Input;
using TalviTo.Gen3.Core;
using TalviTo.IO;
using System.Diagnostics;
using System.IO;
using System.Windows.Controls;
using System.Security;
using System.Security.AccessControl;
using System.ServiceProcess;
using System.Windows.Interop;
using TalviTo.IO.ConfigNDA;
using KeyboardHook = TalviTo.x5.Core.KeyboardHook;
using CredentialsWindow = Gen3Gui.Windows.CredentialsWindow;
using HardwareBuildProcess = TalviTo.IO.ConfigNDA.StateKey.HardwareBuildProcess;
using HardwareStartupMode = TalviTo.IO.ConfigNDA.StateKey.HardwareStartupMode;
using System.Windows.Threading;
using System.Security.Principal;

namespace Gen3CustomShell
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        #region Public static fields

        /// <summary>
        /// Backing store for the lazily created Log property; it stays null until the first log
        /// call.
        /// </summary>
        public static Logger GuiLogger = null;

        /// <summary>
        /// Contains Text resources.
        /// </summary>
        public static Gen3Strings StringResources;

        #endregion

        #region Private static fields

        /// <summary>
        /// Holds the scanner configuration read in Initialize. While it is null, StartTimer refuses
        /// to start the countdown and shows the alert with m_Error instead.
        /// </summary>
        static private NanoScannerConfig m_scannerConfig = null;

        /// <summary>
        /// Stores the last error message.
        /// </summary>
        static private string m_Error;

        #endregion

        #region Private member fields

        /// <summary>
        /// One-second countdown timer. Each tick polls the service and decrements m_AppReadyLaunch.
        /// </summary>
        private DispatcherTimer m_DispatchTimer;
        /// <summary>
        /// Time left before the wait for the service is given up. It is kept across a paused stop
        /// so that StartTimer(true) can resume from where it stopped.
        /// </summary>
        private TimeSpan m_AppReadyLaunch;

        /// <summary>
        /// Set when a mouse press started the four-second service-tool hold. While it is set, touch
        /// presses and releases are ignored.
        /// </summary>
        private bool m_isServiceToolPressedMouse;
        /// <summary>
        /// Set when a touch press started the hold. While it is set, mouse presses and releases are
        /// ignored.
        /// </summary>
        private bool m_isServiceToolPressedTouch;

        /// <summary>
        /// One-shot timer for the service-tool hold. It is created on first use by StartTimerAlert.
        /// </summary>
        private DispatcherTimer m_timer;

        /// <summary>
        /// Modifier combinations required with m_EnableKey and m_DisableKey. They are translated to
        /// ModifierKeys by GetModifierKeys.
        /// </summary>
        private KeyboardHook.KeyState m_EnableEscapeSequence;
        private KeyboardHook.KeyState m_DisableEscapeSequence;
        private Key m_EnableKey;
        private Key m_DisableKey;

        #endregion

        #region Private member constants

        /// <summary>
        /// Window message handled by WndProc to push the window back to the bottom whenever it
        /// gains focus.
        /// </summary>
        private const int WM_SETFOCUS = 0x0007;

        /// <summary>
        /// Guards DispatchTimer_Tick. The timer raises its ticks on the dispatcher thread.
        /// </summary>
        private object appReadyLock = "appReadyLock";
        public static class Settings
        {
            /// <summary>
            /// Countdown length in milliseconds: 120000 ms is 2 minutes, which gives 120 one-second
            /// ticks.
            /// </summary>
            public const int AppLaunchTime = 120000;
            public const string ShellAppName = "CustomShellApp";
            public const string AppFilePath = @"C:\TalviTo\Gen3\LifeSciences\bin\Gen3Gui.exe";
            public const string LogFolder = @"C:\TalviTo\Gen3\LogData";
            public const string ResourcesFolder = @"C:\TalviTo\Gen3\Resources";
            public const string ServiceName = @"Gen3ServiceHost";
            public const string UpdateAppName = @"C:\TalviTo\Gen3\Updater\UpdaterGui.exe";
            public const int DisableKey = 95; // F6
            public const int EnableKey = 97; // F8
            public const int DisableEscSequence = 1;
            public const int EnableEscSequence = 0;
            /// <summary>
            /// Read by SetWallpaper. Nothing in this class assigns it.
            /// </summary>
            public static bool SetWallpaper;
            /// <summary>
            /// Read by Initialize to decide whether to hide the mouse cursor over this window.
            /// </summary>
            public static bool ShowCursor;

        }

        #endregion

        #region Constructors

        public MainWindow()
        {
            InitializeComponent();
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Performs all one-time setup and returns false with m_Error filled in on failure.
        /// Window_Loaded then shows the alert instead of starting the countdown.
        /// </summary>
        private bool Initialize()
        {

            // Any exception not caught further down, including a logger that fails to initialize
            // inside Log, lands in the outer catch with its full text as m_Error.
            try
            {
                //Hook window messages to keep the window at the bottom when it gets the focus.
                SetFocusHook(true);

                // This first access to Log creates the logger, so a bad log folder aborts
                // Initialize here.
                Log.LogMessage(MessageType.Event, "Configuration settings read.");

                if (!Settings.ShowCursor)
                    this.Cursor = System.Windows.Input.Cursors.None;

                // Must be assigned before InitializeScreenText, which returns early while it is
                // null.
                StringResources = new Gen3Strings(Settings.ResourcesFolder);
                m_EnableEscapeSequence = (KeyboardHook.KeyState)Settings.EnableEscSequence;
                m_DisableEscapeSequence = (KeyboardHook.KeyState)Settings.DisableEscSequence;
                m_EnableKey = Key.F8;
                m_DisableKey = Key.F6;

                // Uses m_EnableKey, so it has to run after the keys are assigned above.
                InitializeScreenText();
                // Creates m_DispatchTimer, which StartTimer reads. It must therefore run before
                // Window_Loaded calls StartTimer.
                InitializeTimers();

                // The false result, returned when the named event does not exist, is ignored, and
                // startup continues.
                SetShellReady();

                // A wallpaper failure is logged and sets m_Error, but it does not stop
                // initialization.
                SetWallpaper();

                // Failing to read the configuration is the only step in here that returns false
                // while leaving a readable message rather than a stack trace.
                try
                {
                    NanoScannerConfigFile configFile = NanoScannerConfigFile.NewInstance;

                    m_scannerConfig = configFile.ScannerConfig;
                }
                catch (Exception ex)
                {
                    m_Error = "An exception occurred attempting to read the system configuration file.";
                    Log.LogMessage(MessageType.Error, ex.ToString());
                    return false;
                }

                return true;
            }
            catch (Exception ex)
            {
                m_Error = ex.ToString();
                return false;
            }
        }

        private void InitializeScreenText()
        {
            // The four TextBlocks are looked up by name inside SystemAlertButton's applied
            // template, so they only exist after the template has been applied.
            if (StringResources == null)
                return;

            TextBlock tb = null;

            tb = (TextBlock)SystemAlertButton.Template.FindName("CriticalSystemTitleTextBlock", SystemAlertButton);
            tb.Text = StringResources.GetText(WorkflowType.Gen3ControlElements, ControlElementType.TitleCriticalSystemError);

            tb = (TextBlock)SystemAlertButton.Template.FindName("PleaseContactTextBlock", SystemAlertButton);
            tb.Text = StringResources.GetText(WorkflowType.Gen3ControlElements, ControlElementType.LabelPleaseContact);

            tb = (TextBlock)SystemAlertButton.Template.FindName("TapToContinueTextBlock", SystemAlertButton);
            tb.Text = StringResources.GetText(WorkflowType.Gen3ControlElements, ControlElementType.LabelTapToContinue);

            tb = (TextBlock)SystemAlertButton.Template.FindName("F8InteruptTextBlock", SystemAlertButton);
            // The boot-interrupt text is formatted with the enable key's name; with Key.F8 the
            // argument is "F8".
            tb.Text = StringResources.GetText(WorkflowType.Gen3ControlElements, ControlElementType.LabelInteruptBoot, new[] { m_EnableKey.ToString() });

            // The same interrupt text is also shown outside the alert, in a TextBlock that is part
            // of the window itself.
            tb = InteruptTextBlock;
            tb.Text = StringResources.GetText(WorkflowType.Gen3ControlElements, ControlElementType.LabelInteruptBoot, new[] { m_EnableKey.ToString() });
        }

        /// <summary>
        /// Paints the window with a BitmapImage from application resources and hides MainGrid, so
        /// only the image remains visible. FindResource throws when the key is missing.
        /// </summary>
        private void SetBackground(string resName)
        {
            // Set the new background image.
            var imageResource = (System.Windows.Media.Imaging.BitmapImage)Application.Current.FindResource(resName);
            var imageBrush = new System.Windows.Media.ImageBrush();
            imageBrush.ImageSource = imageResource;
            this.Background = imageBrush;
            MainGrid.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Passing true moves the window to the bottom and installs WndProc on its HwndSource.
        /// Passing false removes the hook again. The window handle must already exist, which is why
        /// this runs from Window_Loaded and Window_Closing.
        /// </summary>
        private void SetFocusHook(bool setHook)
        {
            if (setHook)
            {
                //Keep the window at the bottom of the z-order.
                IntPtr hwnd = new WindowInteropHelper(this).Handle;
                NativeMethods.SetWindowPos(hwnd, NativeMethods.HWND_BOTTOM, 0, 0, 0, 0, 0x0013);

                // The hook keeps the window at the bottom after later focus changes, not just this
                // once.
                IntPtr hWnd = new WindowInteropHelper(this).Handle;
                HwndSource hWndSource = HwndSource.FromHwnd(hWnd);
                hWndSource.AddHook(new HwndSourceHook(WndProc));
            }
            else
            {
                IntPtr hWnd = new WindowInteropHelper(this).Handle;
                HwndSource hWndSource = HwndSource.FromHwnd(hWnd);
                // A new delegate for the same method on the same instance compares equal to the
                // one added, so this removes the earlier hook.
                hWndSource.RemoveHook(new HwndSourceHook(WndProc));
            }
        }

        /// <summary>
        /// Lazily creates and initializes the shared logger on first access. When initialization
        /// fails it throws with the logger's error text, and callers' catch blocks turn that into
        /// m_Error.
        /// </summary>
        public static Logger Log
        {
            get
            {
                if (GuiLogger == null)
                {
                    GuiLogger = new Logger();
                    if (!GuiLogger.Initialize(Settings.LogFolder, Settings.ShellAppName))
                    {
                        throw new Exception(GuiLogger.Error);
                    }
                }

                return GuiLogger;
            }
        }

        /// <summary>
        /// Formats the minutes and seconds components of a TimeSpan. For example, 90 s gives "1
        /// Minute, 30 Seconds", 60 s gives "1 Minute, 0 Seconds", and 45 s gives "45 Seconds".
        /// Hours are not shown, which is enough for the two-minute countdown.
        /// </summary>
        public static string GetTotalElapsedTime3(TimeSpan elapsedTime)
        {
            string s = "";
            string minutes = string.Empty;
            if (elapsedTime.Minutes == 0)
                minutes = string.Empty;
            else if (elapsedTime.Minutes == 1)
                minutes = string.Format("{0} Minute, ", elapsedTime.Minutes);
            else
                minutes = string.Format("{0} Minutes, ", elapsedTime.Minutes);

            // Only exactly 1 uses the singular form; 0 gives "0 Seconds".
            string seconds = elapsedTime.Seconds == 1 ? string.Format("{0} Second", elapsedTime.Seconds) : string.Format("{0} Seconds", elapsedTime.Seconds);

            s = string.Format("{0}{1}", minutes, seconds);

            return s;
        }
        
        /// <summary>
        /// Signals the named event "ShellDesktopSwitchEvent" if another process has created it. It
        /// returns false when the event cannot be opened, and the handle is closed right after
        /// signalling.
        /// </summary>
        public static bool SetShellReady()
        {
            IntPtr hEvent = NativeMethods.OpenEvent(NativeMethods.EVENT_MODIFY_STATE, false, "ShellDesktopSwitchEvent");
            if (hEvent == IntPtr.Zero)
                return false;

            NativeMethods.SetEvent(hEvent);
            NativeMethods.CloseHandle(hEvent);

            return true;
        }

        /// <summary>
        /// Applies the "Gen3Wallpaper" resource as a stretched desktop wallpaper, but only when
        /// Settings.SetWallpaper is true. It returns false only when that attempt throws.
        /// </summary>
        public static bool SetWallpaper()
        {
            if (Settings.SetWallpaper)
            {
                try 
                { 
                    string resName = "Gen3Wallpaper";
                    var imageResource = (System.Windows.Media.Imaging.BitmapImage)Application.Current.FindResource(resName);
                    Wallpaper.Set(imageResource, Wallpaper.Style.Stretched, Wallpaper.BitmapType.Png, resName);
                }
                catch (Exception ex)
                {
                    m_Error = "An exception occurred attempting to set the desktop wallpaper.";
                    Log.LogMessage(MessageType.Error, ex.ToString());
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Logs the service status as "name=status" and returns it. Any exception, for example when
        /// the service cannot be found, is logged and reported as Stopped, so callers simply treat
        /// the service as not running.
        /// </summary>
        private ServiceControllerStatus LogServiceState(string srv)
        {
            string msg;
            try
            {
                using (ServiceController sc = new ServiceController(srv))
                {
                    msg = string.Format("{0}={1}", srv, sc.Status);
                    Log.LogMessage(MessageType.Event, msg);

                    return sc.Status;
                }
            }
            catch (Exception ex)
            {
                Log.LogMessage(MessageType.Error, ex.ToString());
                return ServiceControllerStatus.Stopped;
            }
        }
        
        /// <summary>
        /// Only the single service named in Settings.ServiceName is checked.
        /// </summary>
        private bool AreServicesRunning()
        {
            if (LogServiceState(Settings.ServiceName) == ServiceControllerStatus.Running)
            {
                return true;
            }

            return false;
        }
        
        /// <summary>
        /// Runs once per second. It decrements the remaining time, refreshes the on-screen
        /// countdown and checks the service. The service is checked on every tick, including the
        /// last, so a service that comes up during the final second still launches the application.
        /// </summary>
        void DispatchTimer_Tick(object sender, EventArgs e)
        {
            lock (appReadyLock)
            {
                m_AppReadyLaunch = m_AppReadyLaunch.Subtract(TimeSpan.FromSeconds(1));
                TimerTextBlock.Text = GetTotalElapsedTime3(m_AppReadyLaunch);

                bool isRunning = AreServicesRunning();
                // Stops when the service is running or the time is used up. For example, starting
                // at 120 s, the 120th tick reaches 0 s, and if the service is still not running
                // the alert is shown.
                if (isRunning || m_AppReadyLaunch.TotalSeconds <= 0)
                {
                    StopTimer();

                    if (isRunning)
                    {
                        // m_scannerConfig is non-null here because StartTimer never starts the
                        // timer without it.
                        if (m_scannerConfig.State.StartupMode == HardwareStartupMode.UpdateInProgress)
                            LaunchUpdater();
                        else
                            LaunchGUI();
                    }
                    else
                    {
                        m_Error = string.Format("Service {0} not in running state.", Settings.ServiceName);
                        EnableAlert(true, m_Error);
                    }
                }
            }
        }

        /// <summary>
        /// Starts the service countdown after checking its preconditions in order: configuration
        /// loaded, build process Complete, timer not already running, and time remaining. When
        /// isPaused is true, the earlier remaining time is kept instead of resetting it to two
        /// minutes.
        /// </summary>
        private void StartTimer(bool isPaused)
        {
            string msg = string.Format("Starting timer to check services state. IsPaused={0}", isPaused);
            Log.LogMessage(MessageType.Event, msg);

            if (m_scannerConfig == null)
            {
                EnableAlert(true, m_Error);
                return;
            }

            // Any build-process state other than Complete shows the alert, with the state name
            // inserted into the message text.
            if (m_scannerConfig.State.BuildProcess != HardwareBuildProcess.Complete)
            {
                string[] strs = { m_scannerConfig.State.BuildProcess.ToString() };
                m_Error = StringResources.GetText(WorkflowType.Gen3Message, MessageID.UnexpectedBuildProcessState.ToString(), strs);

                EnableAlert(true, m_Error);
                return;
            }

            if (m_DispatchTimer.IsEnabled)
            {
                msg = string.Format("Don't start timer. Already started.");
                Log.LogMessage(MessageType.Event, msg);
                return;
            }

            if (!isPaused)
                m_AppReadyLaunch = TimeSpan.FromMilliseconds(Settings.AppLaunchTime);
            // Only reachable with isPaused after an earlier countdown ran out. In that case the
            // countdown is not restarted and the alert remains.
            if (m_AppReadyLaunch.TotalSeconds <= 0)
            {
                msg = string.Format("Don't start timer. We have exceeded our limit.");
                Log.LogMessage(MessageType.Event, msg);
                return;
            }

            // Hides the alert panel and shows the waiting header with the starting time.
            EnableAlert(false, "");
            MessageTextBlock.Text = StringResources.GetText(WorkflowType.Gen3Message, MessageID.WaitAppStart.ToString());
            TimerTextBlock.Text = MainWindow.GetTotalElapsedTime3(m_AppReadyLaunch);

            m_DispatchTimer.Start();
        }

        private void StopTimer()
        {
            Log.LogMessage(MessageType.Event, "Stopping timer.");

            // Checks for null, so it is safe to call even when Initialize failed before creating
            // the timer.
            if ((m_DispatchTimer != null) && (m_DispatchTimer.IsEnabled))
                m_DispatchTimer.Stop();
        }

        private void InitializeTimers()
        {
            m_DispatchTimer = new DispatcherTimer();
            m_DispatchTimer.Tick += new EventHandler(DispatchTimer_Tick);
            // The one-second interval matches the one second subtracted on each tick.
            m_DispatchTimer.Interval = new TimeSpan(0, 0, 0, 1, 0);
        }
        
        /// <summary>
        /// Starts the updater from its own folder, waits until it is idle for input and then shuts
        /// this application down. A missing file or any launch error shows the alert instead.
        /// </summary>
        private void LaunchUpdater()
        {
            string fileName = Settings.UpdateAppName;

            string msg = string.Format("Launching Updater {0}", fileName);
            Log.LogMessage(MessageType.Event, msg);

            try
            {
                if (!File.Exists(fileName))
                {
                    m_Error = string.Format("Updater application {0} doesn't exist.", fileName);

                    EnableAlert(true, m_Error);
                    return;
                }

                var uAppInfo = new ProcessStartInfo();
                uAppInfo.FileName = fileName;
                uAppInfo.WorkingDirectory = Path.GetDirectoryName(fileName);
                var proc = Process.Start(uAppInfo);
                // WaitForInputIdle throws when the started process has no message loop. The catch
                // below turns that into the alert.
                proc.WaitForInputIdle();

                // Shutdown the Custom Shell.
                Application.Current.Shutdown();
            }
            catch (Exception ex)
            {
                m_Error = ex.ToString();
                EnableAlert(true, m_Error);
            }
        }

        // Lanuch GUI App.
        private void LaunchGUI()
        {
            string fileName = Settings.AppFilePath;

            string msg = string.Format("Launching GUI {0}", fileName);
            Log.LogMessage(MessageType.Event, msg);

            try
            {
                if (!File.Exists(fileName))
                {
                    m_Error = string.Format("GUI application {0} doesn't exist.", fileName);

                    EnableAlert(true, m_Error);
                    return;
                }

                SetBackground(@"Gen3Wallpaper");

                ProcessStartInfo appInfo = new ProcessStartInfo();
                appInfo.FileName = fileName;
                appInfo.WorkingDirectory = Path.GetDirectoryName(fileName);
                Process proc = Process.Start(appInfo);
                proc.WaitForInputIdle();
            }
            catch (Exception ex)
            {
                m_Error = ex.ToString();
                EnableAlert(true, m_Error);
            }
        }
        
        /// <summary>
        /// Pauses the countdown and asks for credentials. If Explorer is not started, it resumes
        /// the countdown from the remaining time rather than restarting it.
        /// </summary>
        private void ProcessRebootInterupt()
        {
            Log.LogMessage(MessageType.Event, "Boot interupt.");

            StopTimer();

            if (!LaunchExplorer())
                StartTimer(true);
        }

        /// <summary>
        /// After a Yes answer, marks the build process Complete in the configuration, saves it and
        /// restarts a full countdown. A write failure is logged and sets m_Error, but no alert is
        /// shown, and the in-memory state has already been changed.
        /// </summary>
        private void OverwriteBuildProcessState()
        {
            string header = StringResources.GetText(WorkflowType.Gen3ControlElements, ControlElementType.TitleConfirm);
            string title = StringResources.GetText(WorkflowType.Gen3Message, MessageID.ResetBuildProcessState.ToString(), null);
            string cancel = StringResources.GetText(WorkflowType.Gen3ControlElements, ControlElementType.ButtonNo);
            string ok = StringResources.GetText(WorkflowType.Gen3ControlElements, ControlElementType.ButtonYes);

            bool? result = ShowConfirm(this, header, title, ok, cancel);
            // Only an explicit false cancels; a null dialog result continues as if Yes had been
            // chosen.
            if (result == false)
                return;

            Log.LogMessage(MessageType.Event, title);

            try
            {
                m_scannerConfig.State.BuildProcess = HardwareBuildProcess.Complete;
                NanoScannerConfigFile.Write(m_scannerConfig);
            }
            catch (Exception ex)
            {
                m_Error = "An exception occurred attempting to write the system configuration file.";
                Log.LogMessage(MessageType.Error, ex.ToString());
                return;
            }

            StartTimer(false);
        }

        /// <summary>
        /// Shows a modal message window with only an OK button. The OK text comes from
        /// StringResources, so that must already be loaded.
        /// </summary>
        public static void ShowMessage(System.Windows.Window parent, string title, string msg)
        {
            MessageWindow w = new MessageWindow(parent, title, msg, true);
            w.VisibleOK = true;
            w.VisibleCancel = false;
            w.TextOK = MainWindow.StringResources.GetText(WorkflowType.Gen3ControlElements, ControlElementType.ButtonOK);
            w.ShowDialog();
        }

        /// <summary>
        /// Shows a modal window with OK and Cancel buttons and returns its dialog result unchanged.
        /// </summary>
        public static bool? ShowConfirm(System.Windows.Window parent, string title, string msg, string okText, string cancelText)
        {
            MessageWindow w = new MessageWindow(parent, title, msg, true);
            w.VisibleOK = true;
            w.VisibleCancel = true;
            w.TextOK = okText;
            w.TextCancel = cancelText;
            bool? result = w.ShowDialog();

            return result;
        }

        #endregion

        #region Win32

        /// <summary>
        /// Hook installed by SetFocusHook. It returns zero without setting handled, so WPF still
        /// processes every message normally.
        /// </summary>
        private IntPtr WndProc(
            IntPtr hWnd,
            int msg,
            IntPtr wParam,
            IntPtr lParam,
            ref bool handled)
        {
            switch (msg)
            {
                case WM_SETFOCUS:
                    {
                        //Keep the window at the bottom of the z-order.
                        hWnd = new WindowInteropHelper(this).Handle;
                        NativeMethods.SetWindowPos(hWnd, NativeMethods.HWND_BOTTOM, 0, 0, 0, 0, 0x0013);
                        break;
                    }
            }
            return IntPtr.Zero;
        }

        #endregion Win32

        #region Windows events

        /// <summary>
        /// Runs once the window handle exists. It either starts the countdown or shows the alert
        /// with the reason Initialize reported.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            if (Initialize())
            {
                StartTimer(false);
            }
            else
            {
                EnableAlert(true, m_Error);
            }
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // Removes the message hook before the window handle goes away.
            SetFocusHook(false);
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            // Closing this window ends the whole application.
            Application.Current.Shutdown();
        }

        /// <summary>
        /// Switches between the normal header and the alert panel. Only enabling logs the message,
        /// as a warning.
        /// </summary>
        private void EnableAlert(bool enable, string error)
        {
            if (enable)
            {
                Log.LogMessage(MessageType.Warning, error);

                HeaderGrid.Visibility = System.Windows.Visibility.Hidden;
                SystemAlertGrid.Visibility = System.Windows.Visibility.Visible;
            }
            else
            {
                HeaderGrid.Visibility = System.Windows.Visibility.Visible;
                SystemAlertGrid.Visibility = System.Windows.Visibility.Hidden;
            }
        }

        /// <summary>
        /// Asks for credentials and, on success, starts Explorer and shuts down this application.
        /// It returns true only in that case. Without loaded strings the dialog is built with its
        /// default texts.
        /// </summary>
        private bool LaunchExplorer()
        {
            CredentialsWindow cw = null;
            if (StringResources != null)
            {
                string caption = StringResources.GetWorkflowText(WorkflowType.Gen3Administration, ScreenType.Credentials, TextType.Title);
                string message = StringResources.GetText(WorkflowType.Gen3Message, MessageID.EnterAdvanceUserPass.ToString());
                cw = new CredentialsWindow(this, caption, message);
            }
            else
            {
                cw = new CredentialsWindow(this);
            }

            // The dialog is given this required user name.
            cw.RequiredUserName = "TALVITO";
            if (cw.ShowDialog().Value)
            {
                ProcessStartInfo appInfo = new ProcessStartInfo();
                appInfo.FileName = "explorer.exe";
                Process proc = Process.Start(appInfo);
                proc.WaitForInputIdle();

                // Shutdown the Custom Shell.
                Application.Current.Shutdown();

                return true;
            }

            return false;
        }
        
        /// <summary>
        /// Shows a generic error text followed by a blank line and the last stored m_Error.
        /// </summary>
        private void SystemAlertButton_Click(object sender, RoutedEventArgs e)
        {
            string title = StringResources.GetText(WorkflowType.Gen3ControlElements, ControlElementType.TitleError);
            string errTxt = StringResources.GetText(WorkflowType.Gen3Error, ErrorID.GuiCodeError.ToString());
            errTxt += Environment.NewLine + Environment.NewLine + m_Error;

            ShowMessage(this, title, errTxt);
        }

        /// <summary>
        /// Starts the one-shot hold timer unless it is already running. Repeated presses therefore
        /// do not extend or restart the wait.
        /// </summary>
        private void StartTimerAlert(TimeSpan timeToWait)
        {
            if (m_timer == null)
            {
                m_timer = new DispatcherTimer(DispatcherPriority.Normal);
                m_timer.Tick += new EventHandler(m_timer_Tick);
            }
            if (!m_timer.IsEnabled)
            {
                m_timer.Interval = timeToWait;
                m_timer.Start();
            }
        }

        private void StopTimerAlert()
        {
            if ((m_timer != null) && (m_timer.IsEnabled))
                m_timer.Stop();
        }

        /// <summary>
        /// Fires once the hold has lasted the full interval. Stopping the timer first makes it a
        /// one-shot.
        /// </summary>
        void m_timer_Tick(object sender, EventArgs e)
        {
            m_timer.Stop();

            //Prevent it from launching twice.
            SystemAlertButton.ReleaseAllTouchCaptures();

            LaunchExplorer();
        }

        /// <summary>
        /// A touch press starts the four-second hold unless a mouse press already owns it.
        /// </summary>
        private void ServiceToolButton_PreviewTouchDown(object sender, TouchEventArgs e)
        {
            if (!m_isServiceToolPressedMouse)
            {
                m_isServiceToolPressedTouch = true;
                StartTimerAlert(new TimeSpan(0, 0, 4));
            }
        }

        /// <summary>
        /// Cancels the hold only when touch started it, so releasing the other input does not
        /// cancel it.
        /// </summary>
        private void ServiceToolButton_PreviewTouchUp(object sender, TouchEventArgs e)
        {
            if (!m_isServiceToolPressedMouse && m_isServiceToolPressedTouch)
            {
                m_isServiceToolPressedTouch = false;
                StopTimerAlert();
            }
        }

        /// <summary>
        /// The mouse counterpart of the touch handler. It is ignored while a touch hold is active.
        /// </summary>
        private void ServiceToolButton_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (!m_isServiceToolPressedTouch)
            {
                m_isServiceToolPressedMouse = true;
                StartTimerAlert(new TimeSpan(0, 0, 4));
            }
        }

        private void ServiceToolButton_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            if (!m_isServiceToolPressedTouch && m_isServiceToolPressedMouse)
            {
                m_isServiceToolPressedMouse = false;
                StopTimerAlert();
            }
        }

        /// <summary>
        /// Maps the configured key state to the modifier mask that must be held. Any state not
        /// listed maps to None, and a None mask matches whatever modifiers are pressed.
        /// </summary>
        private ModifierKeys GetModifierKeys(KeyboardHook.KeyState ks)
        {
            ModifierKeys modKeys = ModifierKeys.Alt | ModifierKeys.Control | ModifierKeys.Shift;
            if (ks == KeyboardHook.KeyState.CONTROL_SHIFT_ALT)
                modKeys = ModifierKeys.Alt | ModifierKeys.Control | ModifierKeys.Shift;
            else if (ks == KeyboardHook.KeyState.CONTROL_SHIFT)
                modKeys = ModifierKeys.Control | ModifierKeys.Shift;
            else if (ks == KeyboardHook.KeyState.ALT)
                modKeys = ModifierKeys.Alt;
            else
                modKeys = ModifierKeys.None;

            return modKeys;
        }

        /// <summary>
        /// Checks both key chords on every key press and then marks the event handled in the
        /// finally block. Every key press is therefore swallowed before any control sees it, even
        /// when a handler throws.
        /// </summary>
        private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                // While Alt is held, WPF reports Key.System and puts the real key in SystemKey.
                // For example, Alt+F8 arrives as System with SystemKey F8.
                Key key = e.Key == Key.System ? e.SystemKey : e.Key;
                ModifierKeys enableModKeys = GetModifierKeys(m_EnableEscapeSequence);
                ModifierKeys disableModKeys = GetModifierKeys(m_DisableEscapeSequence);
                // The mask test only requires the listed modifiers to be down, so holding extra
                // modifiers still matches.
                if (((Keyboard.Modifiers & enableModKeys) == enableModKeys) && (m_EnableKey == key))
                {
                    ProcessRebootInterupt();
                }
                if (((Keyboard.Modifiers & disableModKeys) == disableModKeys) && (m_DisableKey == key))
                {
                    OverwriteBuildProcessState();
                }

            }
            finally
            {
                e.Handled = true;
            }
        }

        #endregion
    }
}
