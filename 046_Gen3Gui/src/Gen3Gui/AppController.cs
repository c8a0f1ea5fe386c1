/*
 * Handles startup and failure reporting for the GUI. Initialize gets the shared GuiClientControl,
 * initializes it and shows an error dialog if that fails or throws. OnException handles unexpected
 * exceptions: it writes a framed block to the control's log, shows a fixed message, and on request
 * starts a new process of the application before shutting the current one down. The control
 * reference is stored in a static field only by Initialize, so logging does nothing until
 * Initialize has reached that assignment.
 */
namespace Gen3Gui
{
    using System;
    using System.Windows;

    using Gen3Gui.Windows;
    using TalviTo.Gen3.Core;

    public class AppController
    {
        private static AppController instance = null;
        private static GuiClientControl AppGuiControl = null;

        public static string Title = "TalviTo Application Error";
        public static string Error;

        private AppController()
        {
        }

        /// <summary>
        /// The static constructor runs once, before the type is first used, so Instance never
        /// returns null.
        /// </summary>
        static AppController()
        {
            if (instance == null)
            {
                instance = new AppController();
            }
        }
        public static AppController Instance 
        { 
            get
            {
                return instance;
            } 
        }

        public bool Initialize()
        {
            // Both failure paths clear this flag before returning, so the finally block shows the
            // dialog exactly once on failure and not at all on success.
            bool passing = true;
            try
            {
                AppGuiControl = GuiClientControl.Instance;
                if (AppGuiControl.Initialize() == false)
                {
                    Error = AppGuiControl.Error;
                    return passing = false;
                }
                AppGuiControl.Log.LogMessage(MessageType.DEBUG, "Application is initialized", "");

                return true;
            }
            catch (Exception exc)
            {
                Error = exc.ToString();
                return passing = false;
            }
            finally 
            {
                // A finally block runs after the return value is fixed, so this one check covers
                // the failed-initialize path and the exception path alike.
                if (passing == false)
                {
                    ShowException(Title, Error);
                }
            }
        }

        public static void ShowException(string title, string exception)
        {
            // Only the OK button is shown; ShowDialog blocks the caller until the user closes the
            // window.
            InfoWindow infoWin = new InfoWindow(null, title);
            infoWin.VisibleOK = true;
            infoWin.VisibleBack = false;
            infoWin.VisibleCancel = false;
            infoWin.TextOK = "OK";
            infoWin.ReportError("Exception", exception); 
            infoWin.ShowDialog();
        }

        public static void DisplayException(Exception ex)
        {
            string errorMsg = "";

            errorMsg = "An application error has occurred. ";
            errorMsg += "Please contact your TalviTo service representative and ";
            errorMsg += "inform them the error has been recorded in the application event log.";
            errorMsg += "<BR><BR>";
            errorMsg += "The application will restart.";

            try
            {
                ShowException(Title, errorMsg); 
            }
            catch(Exception exc)
            {
                errorMsg += Environment.NewLine + Environment.NewLine;
                errorMsg += exc.ToString();

                MessageBox.Show(errorMsg, Title, MessageBoxButton.OK, MessageBoxImage.Stop);
            }
        }

        public static void FatalErrorMessage(Exception ex)
        {
            string title = "TalviTo Application Restart";
            string errorMsg = "";

            try
            {
                errorMsg = "Fatal System Error. Could not write the error to the event log. Reason: " + ex.Message;
                MessageBox.Show(errorMsg, title, MessageBoxButton.OK, MessageBoxImage.Stop);
            }
            catch (Exception) { }
        }

        public static void LogException(Exception ex)
        {
            // Returns silently if Initialize never stored the control or the control has no log.
            if ((AppGuiControl == null) || (AppGuiControl.Log == null)) return;
            System.Reflection.AssemblyName assembly = System.Reflection.Assembly.GetEntryAssembly().GetName();
            string assemblyName = assembly.Name;
            string assemblyVersion = assembly.Version.ToString();

            string logMessage = "";
            // Blank lines and BEGIN/END markers bracket each entry so it stands apart from other
            // log lines.
            AppGuiControl.Log.LogMessage("", true);
            AppGuiControl.Log.LogMessage("<BEGIN Unhandled Exception>", true);

            logMessage = string.Format("Application: {0}", assemblyName);
            AppGuiControl.Log.LogMessage(logMessage, true);

            logMessage = string.Format("Version: {0}", assemblyVersion);
            AppGuiControl.Log.LogMessage(logMessage, true);

            // When ex is null, only the header, application and version lines are written.
            if (ex != null)
            {
                logMessage = string.Format("Error: {0}", ex.Message);
                AppGuiControl.Log.LogMessage(logMessage, true);

                logMessage = string.Format("StackTrace: {0}", ex.StackTrace);
                AppGuiControl.Log.LogMessage(logMessage, true);
            }

            AppGuiControl.Log.LogMessage("<END Unhandled Exception>", true);
            AppGuiControl.Log.LogMessage("", true);
        }

        public static void OnException(Exception ex, bool restart)
        {
            try
            {
                // A logging failure is swallowed here so the dialog and the restart still happen.
                LogException(ex);
            }
            catch (Exception) { }

            DisplayException(ex);

            if (restart == true)
            {
                if ((AppGuiControl != null) && (AppGuiControl.Log != null)) AppGuiControl.Log.LogMessage("<APPLICATION AND SERVICES WILL RESTART>", true);
                // The new process is started before Shutdown is called, so both instances briefly
                // run at once.
                System.Diagnostics.Process.Start(Application.ResourceAssembly.Location);
                Application.Current.Shutdown();
            }
        }
    }
}
