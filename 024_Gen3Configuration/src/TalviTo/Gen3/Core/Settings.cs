/*
 * Wraps Windows service control in static helpers that report errors through a ref string instead
 * of throwing. Startup mode is read and changed through the WMI Win32_Service class, while running
 * state and start/stop go through ServiceController. StartStopService ties them together: starting
 * sets the mode to automatic first, and stopping disables the service afterwards.
 */
using System;
using System.Management;
using System.ServiceProcess;

namespace TalviTo.Gen3.Core
{
    public class Helpers
    {

        public enum ServiceStartupType : int
        {
            Auto,
            Manual,
            Disabled
        }

        /// <summary>
        /// Selects the service by name inside single quotes in the WMI path; StartMode comes back
        /// as a string such as "Auto", "Manual" or "Disabled". Any failure, including an unknown
        /// service, returns null with the message in err.
        /// </summary>
        public static string GetServiceStartupType(string srvc, ref string err)
        {
            try
            {
                string wpth = string.Format("Win32_Service.Name='{0}'", srvc);
                ManagementPath path = new ManagementPath(wpth);
                ManagementObject man = new ManagementObject(path);
                return man["StartMode"].ToString();
            }
            catch (Exception e)
            {
                err = e.Message;
                return null;
            }
        }
        /// <summary>
        /// Calls GetServiceStartupType first only to confirm that the service exists. It then
        /// invokes ChangeStartMode with the enum's name, so ServiceStartMode.Automatic passes
        /// "Automatic". A nonzero return is the WMI error code, which is reported in err.
        /// </summary>
        public static bool ChangeServiceStartupType(string srvc, ServiceStartMode st, ref string err)
        {
            string method = "ChangeServiceStartupType";
            if (string.IsNullOrEmpty(srvc))
            {
                err = string.Format("{0}, Invalid service name", method);
                return false;
            }
            try
            {
                // Confirm the service
                string sstStr = GetServiceStartupType(srvc, ref err);
                if (string.IsNullOrEmpty(sstStr))
                {
                    // error message is in 'err', GetServiceStartupType failed, service not found
                    return false;
                }

                // Get the Win32_Service instance of the service
                string wpth = string.Format("Win32_Service.Name='{0}'", srvc);
                ManagementPath path = new ManagementPath(wpth);
                ManagementObject man = new ManagementObject(path);

                object[] parms = new object[1];
                parms[0] = st.ToString();
                object ret = man.InvokeMethod("ChangeStartMode", parms);
                uint rc = Convert.ToUInt32(ret);
                if (rc != 0)
                {
                    err = string.Format("{0}, ChangeStartMode returned {1}", method, rc);
                    return false;
                }
                return true;
            }
            catch (Exception e)
            {
                err = e.Message;
                return false;
            }
        }
        /// <summary>
        /// Returns false both when the service is not running and when it cannot be queried. err is
        /// written only on failure, so callers must clear it first to tell the two cases apart.
        /// </summary>
        public static bool IsServiceRunning(string srvc, ref string err)
        {
            try
            {
                ServiceController ctl = new ServiceController(srvc);
                if (ctl.Status == ServiceControllerStatus.Running)
                {
                    return true;
                }
                return false;
            }
            catch (Exception e)
            {
                err = e.Message;
                return false;
            }
        }
        /// <summary>
        /// Does nothing and returns true when IsServiceRunning already matches the request.
        /// WaitForStatus throws once the timeout passes, which lands in the catch and gives false.
        /// </summary>
        public static bool StartStopService(bool bStart, string srvc, int timeoutMilliseconds, ref string err)
        {
            try
            {
                ServiceController ctl = new ServiceController(srvc);
                ServiceControllerStatus desiredStatus;

                TimeSpan timeout = TimeSpan.FromMilliseconds(timeoutMilliseconds);
                if (bStart)
                {
                    if (!IsServiceRunning(srvc, ref err))
                    {
                        // Its result is not checked, so a failed mode change leaves a message in
                        // err while the start still proceeds.
                        ChangeServiceStartupType(srvc, ServiceStartMode.Automatic, ref err);

                        desiredStatus = ServiceControllerStatus.Running;
                        ctl.Start();
                        ctl.WaitForStatus(desiredStatus, timeout);
                    }
                }
                else
                {
                    if (IsServiceRunning(srvc, ref err))
                    {
                        desiredStatus = ServiceControllerStatus.Stopped;
                        ctl.Stop();
                        ctl.WaitForStatus(desiredStatus, timeout);

                        // Do not leave start mode at automatic
                        ChangeServiceStartupType(srvc, ServiceStartMode.Disabled, ref err);
                    }
                }
                return true;
            }
            catch (Exception e)
            {
                err = e.Message;
                return false;
            }
        }
    }
}
