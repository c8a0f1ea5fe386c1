using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Reflection;
using System.Windows.Forms;

namespace TalviTo.DigitalAnalyzer.ServiceTool
{
	/// <summary>
	/// Single-instance gate run at startup. RunApp returns false when this tool should not start:
	/// either the scanner process is running, or another copy of this executable is running.
	/// </summary>
	public static class ProgramLauncher
	{
		#region Delegates and Structures

		// Status SW_PARAMETERS 
		private const int SW_HIDE = 0;
		private const int SW_SHOWNORMAL = 1;
		private const int SW_SHOWMINIMIZED = 2;
		private const int SW_SHOWMAXIMIZED = 3;
		private const int SW_SHOWNOACTIVATE = 4;
		private const int SW_RESTORE = 9;

		#endregion Fields...

		#region Methods...
		[DllImport("User32.dll")]
		private static extern bool ShowWindowAsync(IntPtr hWnd, int cmdShow);
		[DllImport("User32.dll")]
		private static extern bool SetForegroundWindow(IntPtr hWnd);
		[DllImport("User32.dll")]
		private static extern bool IsIconic(IntPtr hWnd);
		/// <summary>
		/// Returns another process that has this process's name and runs this same executable file.
		/// Returns null if there is none. The paths are compared as exact strings after '/' becomes
		/// '\\'.
		/// </summary>
		private static Process GetRunningInstance()
		{
			Process current = Process.GetCurrentProcess();
			Process[] processes = Process.GetProcessesByName(current.ProcessName);

			//Loop through the running processes in with the same name 
			foreach (Process process in processes)
			{
				//Ignore the current process
				if (process.Id != current.Id)
				{
					//Make sure that the process is running from the exe file.
					if (Assembly.GetExecutingAssembly().
						 Location.Replace("/", "\\") == process.MainModule.FileName)
					{
						//Return the other process instance.
						return process;
					}
				}
			}

			//No other instance was found, return null.
			return null;
		}
		private static void HandleRunningInstance(Process instance)
		{
			// ShowWindowAsync does not wait for the other process. The foreground request follows
			// right after.
			ShowWindowAsync(instance.MainWindowHandle, SW_SHOWMAXIMIZED);
			SetForegroundWindow(instance.MainWindowHandle);
		}
        private static bool IsProcessOpen(string name)
        {
            //here we're going to get a list of all running processes on
            //the computer
            foreach (var clsProcess in Process.GetProcesses())
            {
                // Exact, case-sensitive match. ProcessName carries no ".exe".
                if (clsProcess.ProcessName == name) //make sure your comparing the correct strings, in other scenarios we need to use .Contains() because of the exe extension but for now, since we are comparing the two strings and not using ANY extensions, we can use =.
                {
                    return true;
                }
            }
            return false;
        }
		public static bool RunApp()
		{
            // The scanner check comes first, so while it runs only the message shows and no other
            // instance of this tool is brought forward.
            if (IsProcessOpen("nCounterScanner"))
            {
                ShowMessage();
                return false;
            }
            // Another copy of this tool is maximized and brought forward instead of starting a
            // second one.
            Process instance = GetRunningInstance();
            if (instance != null)
            {
                HandleRunningInstance(instance);
                return false;
            }
			return true;
		}
        /// <summary>
        /// Informs the user with text built from the assembly's company and description attributes.
        /// </summary>
        private static void ShowMessage()
        {
            Assembly asm = Assembly.GetExecutingAssembly();
            object[] descAttributes = asm.GetCustomAttributes(typeof(AssemblyDescriptionAttribute), false);
            object[] prodAttributes = asm.GetCustomAttributes(typeof(AssemblyProductAttribute), false);
            object[] comAttributes = asm.GetCustomAttributes(typeof(AssemblyCompanyAttribute), false);
            AssemblyDescriptionAttribute description = null;
            AssemblyCompanyAttribute company = null;
            if (descAttributes.Length != 0)
            {
                description = descAttributes[0] as AssemblyDescriptionAttribute;
            }
            if (comAttributes.Length != 0)
            {
                company = comAttributes[0] as AssemblyCompanyAttribute;
            }
            string msg = String.Format("A {0} software application is already running.", company.Company);
            string caption = String.Format("{0}", description.Description);
            MessageBox.Show (msg, caption, MessageBoxButtons.OK, MessageBoxIcon.Information);
        }
		#endregion Methods...
	}
}
