/*
 * Exports a registry key to a .reg file by running regedit with its /e switch. The key is BaseKey,
 * which defaults to HKEY_LOCAL_MACHINE, joined to a subkey the caller gives. Failure is reported
 * as a false return plus the Error text, never as a thrown exception.
 */
using System;
using System.Diagnostics;
using Microsoft.Win32;

namespace TalviTo.IO
{
    public class NanoRegHelper
    {
        private string m_Error;
        private string m_BaseKey;
        private int m_TimeoutMS = 10000;

        // Methods

        public NanoRegHelper()
        {
            m_BaseKey = "HKEY_LOCAL_MACHINE";
            m_TimeoutMS = 10000;
        }

        // Properties
        public string Error
        {
            get            {       return m_Error;           }
        }

        public string BaseKey
        {
            get { return m_BaseKey; }
            set { m_BaseKey = value; }
        }

        public bool BackupRegistry(string sRegKeyNoBase, string sBackupFile)
        {
            var sWholeKey = $"{m_BaseKey}\\{sRegKeyNoBase}";
            try
            {
                // Double quotes are stripped from both the file path and the key so each stays a
                // single quoted argument. A null backup file becomes an empty quoted argument.
                var sCmdLineParam = $" /e \"{(sBackupFile ?? "").Replace("\"", "")}\" \"{sWholeKey.Replace("\"", "")}\"";
                var processInfo = new ProcessStartInfo();
                processInfo.CreateNoWindow = false;
                processInfo.ErrorDialog = false;
                processInfo.FileName = "regedit.exe";
                processInfo.Arguments = sCmdLineParam;
                processInfo.UseShellExecute = false;
                Process process = Process.Start(processInfo);
                // The wait is capped at m_TimeoutMS, 10 seconds by default. The && means ExitCode
                // is read only after a completed wait, because reading it on a still-running
                // process would throw.
                bool bDone = process.WaitForExit(m_TimeoutMS) && process.ExitCode == 0;
                process.Close();
                // Error is written only on failure, so a success leaves any earlier message in
                // place.
                if (!bDone)
                    m_Error = "Failed to backup the registry: export did not complete.";
                return bDone;
            }
            catch (Exception ex)
            {
                m_Error = string.Format("Failed to backup the registry: {0}.", ex.Message);
                return false;
            }
        }
        
    }
}
