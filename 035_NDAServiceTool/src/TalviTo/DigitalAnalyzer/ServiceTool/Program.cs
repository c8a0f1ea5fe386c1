/*
 * Starts the service tool only when the launcher allows it, then loads log4net settings from the
 * application config and runs the main form. Exceptions from the UI thread and from the AppDomain
 * both go to one handler. That handler appends the details to a log file, shows a closing message,
 * sets the flag read through IsExiting and asks the application to exit. A second routine can
 * write the same details to the Windows event log.
 */
using System;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using System.Diagnostics;
using System.Reflection;
using log4net;
using log4net.Config;
using TalviTo.IO;
namespace TalviTo.DigitalAnalyzer.ServiceTool
{
	public class Program
	{
        #region Members

        /// <summary>
        /// Set only by OnException, just before Application.Exit, so IsExiting tells a crash
        /// shutdown apart from a normal one.
        /// </summary>
        private static bool m_IsExiting = false;
		#endregion
		#region Properties
		public static bool IsExiting
		{
			get { return m_IsExiting; }
		}
		#endregion
        #region Methods
		[STAThread]
        public static void Main()
        {
            // RunApp returns false when the scanner process or another copy of this program is
            // running, and Main then returns without configuring anything.
            if (ProgramLauncher.RunApp())
            {
                XmlConfigurator.Configure();
                Application.SetCompatibleTextRenderingDefault(false);
                Application.ThreadException += new ThreadExceptionEventHandler(OnThreadException);
                // Must run before any form is created; CatchException sends UI thread exceptions
                // to the ThreadException handler above instead of ending the process.
                Application.SetUnhandledExceptionMode(UnhandledExceptionMode.CatchException);
                // Covers exceptions from other threads, which ThreadException does not receive.
                AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(OnUnhandledException);
                MainForm form = new MainForm();
                Application.Run(form);
            }
        }

		/// <summary>
		/// Appends one block of name, version, time, message and stack trace to ErrorHistory.log,
		/// so repeated crashes accumulate in the file. Any failure is swallowed, so this method
		/// never throws back into the crash handler.
		/// </summary>
		private static void LogException(Exception exception)
		{
			String dirPath = "C:\\TalviTo\\nCounter\\ServiceTool";
			StreamWriter writer = null;
			try
			{
				AssemblyName name = Assembly.GetEntryAssembly().GetName();
				string application = name.Name;
				string version = name.Version.ToString();

				NanoFileHelper.AssertFolderExists(dirPath);

				writer = new StreamWriter(dirPath + "\\ErrorHistory.log", /*append*/true);
				writer.WriteLine(String.Format("Application: {0}", application));
				writer.WriteLine(String.Format("Version: {0}", version));
				writer.WriteLine(String.Format("TimeStamp: {0}", DateTime.Now));
				writer.WriteLine(String.Format("Message: {0}", exception.Message));
				writer.WriteLine(String.Format("StackTrace:"));
				writer.WriteLine(String.Format("{0}", exception.StackTrace));
				writer.WriteLine();
			}
			catch (Exception)
			{
			}
			// Closing sits after the try, so a writer that was opened is closed even if a later
			// WriteLine failed.
			if (writer != null)
			{
				writer.Close();
			}
		}
		/// <summary>
		/// Returns true once the entry is written, and false if any step throws, such as
		/// registering the source.
		/// </summary>
		private static bool LogExceptionToEventLog(Exception exception)
		{
			try
			{
				AssemblyName name = Assembly.GetEntryAssembly().GetName();
				string application = name.Name;
				string version = name.Version.ToString();
				// A source has to be registered to a log before EventLog can write entries under
				// that name.
				if (!EventLog.SourceExists(application))
				{
					EventLog.CreateEventSource(application, "Application");
				}
				string message = null;
				message = String.Format("Application: {0}\n", application);
				message += String.Format("Version: {0}\n", version);
				message += String.Format("TimeStamp: {0}\n", DateTime.Now);
				message += String.Format("Message: {0}\n", exception.Message);
				message += String.Format("StackTrace:\n{0}", exception.StackTrace);
				EventLog log = new EventLog();
				log.Source = application;
				log.WriteEntry(message, EventLogEntryType.Error);
				return true;
			}
			catch (Exception) //ReSharper disable EmptyGeneralCatchClause
			{ //ReSharper restore EmptyGeneralCatchClause
				// ignored
			}
			return false;
		}

		/// <summary>
		/// The exception is null when the thrown object is not an Exception; nothing is logged
		/// then, but the message and exit still happen.
		/// </summary>
		private static void OnException(Exception exception)
		{
			if (exception != null)
			{
				LogException(exception);
			}
			const string caption = "NDA Service Tool";
			const string msg = "An unhandled exception has caused your program to close.";
			MessageBox.Show(msg, caption, MessageBoxButtons.OK, MessageBoxIcon.Information);
			m_IsExiting = true;
			Application.Exit();
		}
        private static void OnThreadException(object sender, ThreadExceptionEventArgs e)
        {
            if (e != null)
            {
                OnException(e.Exception);
            }
        }

        private static void OnUnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            if (e != null)
            {
                OnException(e.ExceptionObject as Exception);
            }
        }

        #endregion
    }
}
