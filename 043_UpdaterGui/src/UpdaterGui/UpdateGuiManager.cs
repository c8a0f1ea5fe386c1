/*
 * Holds the static helpers the updater screens share. These are the found patch list, a free-space
 * test on C:, handing control back to the instrument shell, and rebooting the instrument with an
 * optional flip of the stored startup mode.
 */
using System.Collections.Generic;
using TalviTo.Updater.Core;
using TalviTo.Updater.Core.Types;
using System.IO;
using System.Diagnostics;
using TalviTo.Net;
using TalviTo.IO;
using ConfigNDA = TalviTo.IO.ConfigNDA;
using Constants = TalviTo.Net.Constants;

namespace UpdaterGui
{
    class UpdateGuiManager
    {
        public static List<IUpdaterItem> Patches { get; set; }
        /// <summary>
        /// Looks only at C:\. It returns true when more than 1024³ bytes (1,073,741,824) are free,
        /// and false when C: is absent or not ready.
        /// </summary>
        public static bool HasDriveSpace()
        {
            var drives = DriveInfo.GetDrives();
            foreach (var d in drives)
            {
                if (d.IsReady && d.Name == "C:\\")
                {
                    return d.TotalFreeSpace > (1024 * 1024 * 1024);
                }
            }
            return false;
        }

        /// <summary>
        /// Starts the instrument shell and waits until its message loop is idle, plus two more
        /// seconds. It then calls Shutdown, which the application needs because its ShutdownMode is
        /// OnExplicitShutdown.
        /// </summary>
        public static void ReturnToInstrumentGUI()
        {
            string customShellPath = @"c:\TalviTo\Gen3\CustomShell\bin";
            string customShellExe = "Gen3CustomShell.exe";


            ProcessStartInfo customShellInfo = new ProcessStartInfo();
            customShellInfo.WorkingDirectory = customShellPath;
            customShellInfo.FileName = customShellExe;
            Process customShellProcess = Process.Start(customShellInfo);
            customShellProcess.WaitForInputIdle();
            System.Threading.Thread.Sleep(2000);

            System.Windows.Application.Current.Shutdown();
        }

        public static void RebootInstrument(bool resumeUpdate)
        {
            // Flips the mode between UpdateInProgress and Normal. Any other mode is left as is,
            // but the file is written either way. Window_Loaded reads this mode on the next start.
            if (resumeUpdate)
            {
                var configFile = NanoScannerConfigFile.NewInstance;
                if (configFile.ScannerConfig.State.StartupMode == ConfigNDA.StateKey.HardwareStartupMode.UpdateInProgress)
                {
                    configFile.ScannerConfig.State.StartupMode = ConfigNDA.StateKey.HardwareStartupMode.Normal;
                }
                else if (configFile.ScannerConfig.State.StartupMode == ConfigNDA.StateKey.HardwareStartupMode.Normal)
                {
                    configFile.ScannerConfig.State.StartupMode = ConfigNDA.StateKey.HardwareStartupMode.UpdateInProgress;
                }
                configFile.WriteConfigFile();
            }

            // The using block disposes the service manager after the reboot request.
            using (NanoServiceMgr servMgr = new NanoServiceMgr())
            {
                servMgr.Shutdown(Constants.NanoShutdownType.REBOOT);
            }
        }
    }
}
