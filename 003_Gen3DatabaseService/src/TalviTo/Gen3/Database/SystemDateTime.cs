using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using Microsoft.Win32;

namespace TalviTo.Gen3.Database
{
    // Reads and sets the instrument PC's clock and time zone (Windows: SetLocalTime, tzutil, the TimeZoneInformation key)
    public class SystemDateTime
    {
        /// <summary>
        /// Holds the last failure message; a later success does not clear it.
        /// </summary>
        public string errorMessage;

        [StructLayout(LayoutKind.Sequential)]
        struct SYSTEMTIME
        {
            public ushort Year, Month, DayOfWeek, Day, Hour, Minute, Second, Milliseconds;
        }

        [DllImport("kernel32.dll", SetLastError = true)]
        static extern bool SetLocalTime(ref SYSTEMTIME time);

        public bool IsDaylightSavingTimeDisabled()
        {
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Control\TimeZoneInformation"))
            {
                object value = key == null ? null : key.GetValue("DynamicDaylightTimeDisabled");
                // A missing key or value counts as daylight saving enabled; only the value 1 means
                // disabled.
                return value != null && Convert.ToInt32(value) == 1;
            }
        }

        /// <summary>
        /// The DateTime's Kind is ignored; its fields are taken as local wall-clock time. The
        /// process needs the system-time privilege, otherwise SetLocalTime fails and the Win32
        /// error is recorded.
        /// </summary>
        public bool SetCurrentSystemTime(DateTime localTime)
        {
            SYSTEMTIME st = new SYSTEMTIME
            {
                Year = (ushort)localTime.Year, Month = (ushort)localTime.Month, DayOfWeek = (ushort)localTime.DayOfWeek,
                Day = (ushort)localTime.Day, Hour = (ushort)localTime.Hour, Minute = (ushort)localTime.Minute,
                Second = (ushort)localTime.Second, Milliseconds = (ushort)localTime.Millisecond
            };
            try
            {
                if (!SetLocalTime(ref st))
                {
                    errorMessage = string.Format("Unable to set the system time - error {0}", Marshal.GetLastWin32Error());
                    return false;
                }
                return true;
            }
            catch (Exception ex)
            {
                errorMessage = string.Format("Unable to set the system time - {0}", ex.Message);
                return false;
            }
        }

        public bool SetCurrentSystemTimeZone(string timeZoneId, bool disableDaylightSavingTimeAdjustment)
        {
            // tzutil's "_dstoff" suffix selects the zone without daylight saving adjustment, e.g.
            // "W. Europe Standard Time_dstoff".
            string zone = disableDaylightSavingTimeAdjustment ? timeZoneId + "_dstoff" : timeZoneId;
            try
            {
                using (Process p = Process.Start(new ProcessStartInfo("tzutil", string.Format("/s \"{0}\"", zone))
                    { UseShellExecute = false, CreateNoWindow = true }))
                {
                    // Waits with no timeout for tzutil to finish.
                    p.WaitForExit();
                    if (p.ExitCode != 0)
                    {
                        errorMessage = string.Format("Unable to set the time zone '{0}' - tzutil exit code {1}", zone, p.ExitCode);
                        return false;
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                errorMessage = string.Format("Unable to set the time zone '{0}' - {1}", zone, ex.Message);
                return false;
            }
        }
    }
}
