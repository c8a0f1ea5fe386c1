using System;
using System.Management;
using TalviTo.Net.Constants;

namespace TalviTo.Net
{
    /// <summary>
    /// Shuts the instrument's computer down (halt, reboot or power off) through WMI.
    /// </summary>
    public class NanoServiceMgr : IDisposable
    {
        private const int FORCE = 4;

        private string m_Error;

        public string Error
        {
            get { return m_Error; }
        }

        /// <summary>
        /// Forced shutdown of the given type; false (and Error) when Windows refuses it.
        /// </summary>
        public bool Shutdown(NanoShutdownType nShutdownType)
        {
            try
            {
                var scope = new ManagementScope(@"\\.\root\cimv2");
                scope.Options.EnablePrivileges = true;
                using (var searcher = new ManagementObjectSearcher(scope, new ObjectQuery("SELECT * FROM Win32_OperatingSystem")))
                {
                    foreach (ManagementObject os in searcher.Get())
                    {
                        object ret = os.InvokeMethod("Win32Shutdown", new object[] { (int)nShutdownType | FORCE, 0 });
                        if (Convert.ToInt32(ret) != 0)
                        {
                            m_Error = string.Format("Win32Shutdown({0}) returned {1}.", nShutdownType, ret);
                            return false;
                        }
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                m_Error = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// True when the Windows service of that name is installed and running (false where there is none).
        /// </summary>
        public bool IsServiceRunning(string serviceName)
        {
            try
            {
                using (var sc = new System.ServiceProcess.ServiceController(serviceName))
                {
                    return sc.Status == System.ServiceProcess.ServiceControllerStatus.Running;
                }
            }
            catch (Exception ex)
            {
                m_Error = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// Stops the service and waits for it to stop; false (and Error) when it does not.
        /// </summary>
        public bool ServiceStop(string serviceName)
        {
            try
            {
                using (var sc = new System.ServiceProcess.ServiceController(serviceName))
                {
                    sc.Stop();
                    sc.WaitForStatus(System.ServiceProcess.ServiceControllerStatus.Stopped, TimeSpan.FromSeconds(30));
                    return true;
                }
            }
            catch (Exception ex)
            {
                m_Error = ex.Message;
                return false;
            }
        }

        public void Dispose()
        {
        }
    }
}
