/*
 * The WPF application object. On startup it installs a keyboard hook with a fixed set of key
 * filters and then initializes the AppController singleton. If initialization throws, a fatal
 * message is shown and the app shuts down. Unhandled exceptions from any thread and from the UI
 * dispatcher go to AppController.OnException. If that handler itself throws, they fall back to
 * FatalErrorMessage. On exit the hook is disposed.
 */
using System;
using System.Windows;
using TalviTo.Gen3.Services.SampleTrackingMgr;
using TalviTo.x5.Core;

namespace Gen3Gui
{
	/// <summary>
	/// Interaction logic for App.xaml
	/// </summary>
	public partial class App
	{
        public AppController theAppController;

        /// <summary>
        /// Five Keys values handed to the KeyboardHook. Three of them are bitwise OR combinations
        /// of flags rather than single keys.
        /// </summary>
        private System.Windows.Forms.Keys[] KeyFilters = new System.Windows.Forms.Keys[5] {
            System.Windows.Forms.Keys.LWin,
            System.Windows.Forms.Keys.RWin,
            System.Windows.Forms.Keys.LButton | System.Windows.Forms.Keys.RButton | System.Windows.Forms.Keys.Back | System.Windows.Forms.Keys.ShiftKey | System.Windows.Forms.Keys.Control,
            System.Windows.Forms.Keys.LButton | System.Windows.Forms.Keys.Back | System.Windows.Forms.Keys.Alt,
            System.Windows.Forms.Keys.F4 | System.Windows.Forms.Keys.Alt
        };

        public static KeyboardHook kh;

		public App()
		{
            // With explicit shutdown, closing windows does not end the process. Only a Shutdown
            // call does, as in Initialize's catch block.
            ShutdownMode = ShutdownMode.OnExplicitShutdown;
			InitializeComponent();
		}

        public void Initialize()
        {
            try
            {
                SetupExceptionHandler();
                theAppController = AppController.Instance;
                theAppController.Initialize();
            }
            catch (Exception ex)
            {
                AppController.FatalErrorMessage(ex);
                // Shutdown is required here because the explicit shutdown mode would otherwise
                // leave the process running after the failure.
                Shutdown();
            }
        }

        /// <summary>
        /// Catch-all handler for any exception thrown anywhere in the app
        /// </summary>
        private static void SetupExceptionHandler()
        {
			AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;
		}

        private static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            try
            {
                // ExceptionObject is typed as object. If it is not an Exception, this cast throws,
                // and the catch below reports the cast failure instead.
                Exception ex = (Exception)e.ExceptionObject;
                AppController.OnException(ex, true);
            }
            catch (Exception ex)
            {
                AppController.FatalErrorMessage(ex);
            }
        }

        private void Application_DispatcherUnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
        {
            try
            {
                Exception ex = e.Exception;
                AppController.OnException(ex, true);
            }
            catch (Exception ex)
            {
                AppController.FatalErrorMessage(ex);
            }
            // Marking the exception handled keeps the dispatcher running. This is set even when
            // both reporting paths have run.
            e.Handled = true;
        }

        void Application_Startup(object sender, StartupEventArgs e)
        {
            // The hook is created before Initialize, so its filters are already active while the
            // controller starts.
            kh = new KeyboardHook(KeyFilters);

            Initialize();
        }

        void Application_Exit(object sender, ExitEventArgs e)
        {
            kh.Dispose();
        }
	}
}
