/*
 * Keeps the application running until Shutdown is called explicitly. It also holds a keyboard
 * hook, built from a fixed list of key filters, from startup until exit.
 */
using System.Windows;
using System.Windows.Forms;


namespace UpdaterGui
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : System.Windows.Application
    {

        public App()
        {
            // Closing windows never ends the process. UpdateGuiManager.ReturnToInstrumentGUI calls
            // Shutdown itself.
            this.ShutdownMode = System.Windows.ShutdownMode.OnExplicitShutdown;
            KeyFilters = new Keys[5];
            KeyFilters[0] = Keys.LWin;
            KeyFilters[1] = Keys.RWin;
            KeyFilters[2] = Keys.LButton | Keys.RButton | Keys.Back | Keys.ShiftKey | Keys.Control;
            KeyFilters[3] = Keys.LButton | Keys.Back | Keys.Alt;
            KeyFilters[4] = Keys.F4 | Keys.Alt;
            InitializeComponent();
        }

        private Keys[] KeyFilters;
        /// <summary>
        /// Static, so it lives for the whole process. It is created in Application_Startup from
        /// KeyFilters and disposed in Application_Exit.
        /// </summary>
        public static TalviTo.x5.Core.KeyboardHook kh;

        private void Application_Startup(object sender, StartupEventArgs e)
        {
            kh = new TalviTo.x5.Core.KeyboardHook(KeyFilters);
        }

        private void Application_Exit(object sender, ExitEventArgs e)
        {
            kh.Dispose();
        }

    }
}
