using System;
using System.Linq;
using System.Management;
using System.ServiceProcess;
using TalviTo.Net.Constants;

namespace TalviTo.Net
{
    /// <summary>
    /// Shuts the instrument's computer down (halt, reboot or power off) through WMI; starts and stops Windows services.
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

        public bool IsServiceInstalled(string name)
        {
            return ServiceController.GetServices().Any(s => string.Equals(s.ServiceName, name, StringComparison.OrdinalIgnoreCase));
        }

        // false (and Error) where the service is not there or cannot be asked
        public bool IsServiceRunning(string name)
        {
            try
            {
                using (var sc = new ServiceController(name))
                {
                    return sc.Status == ServiceControllerStatus.Running;
                }
            }
            catch (Exception ex)
            {
                m_Error = ex.Message;
                return false;
            }
        }

        public bool ServiceStart(string name)
        {
            return ChangeService(name, true);
        }

        public bool ServiceStop(string name)
        {
            return ChangeService(name, false);
        }

        private bool ChangeService(string name, bool start)
        {
            try
            {
                using (var sc = new ServiceController(name))
                {
                    if (start)
                    {
                        sc.Start();
                    }
                    else
                    {
                        sc.Stop();
                    }
                    sc.WaitForStatus(start ? ServiceControllerStatus.Running : ServiceControllerStatus.Stopped, TimeSpan.FromSeconds(30));
                }
                return true;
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
