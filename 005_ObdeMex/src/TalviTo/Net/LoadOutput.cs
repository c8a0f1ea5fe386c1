/*
 * Gathers local network adapter details, keeps a daily CSV event log, changes adapter IP settings
 * through WMI, and wraps ICMP ping. NanoNetworkInfo's constructor resolves the log path into
 * m_LogFile, which every later WriteEvent(string) call appends to. GetNetworkInfo fills an
 * interface list and a formatted top speed from System.Net.NetworkInformation.
 * GetNetworkAdapterInfo, EnableDHCP and SetStaticIP query Win32_NetworkAdapterConfiguration
 * instead. Most failures are caught and reported through a false or null result plus the shared
 * Error text. PingHost runs one NanoPing per call and copies its error text back on failure.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Net.NetworkInformation;
using System.IO;
using System.Security.Cryptography;
using System.DirectoryServices;
using System.Management;
using System.Collections;

namespace TalviTo.Net
{
    /// <summary>
    /// Holds the last error text, the log path and the results of GetNetworkInfo; callers read
    /// those through properties after calling a query method.
    /// </summary>
    public class NanoNetworkInfo : IDisposable
    {
        /// <summary>
        /// Initial IPAddress of each interface built in GetNetworkInfo; it stays when no unicast
        /// address of 15 characters or fewer is found.
        /// </summary>
        private static String sm_IPAddress = "_ _ _ . _ _ _ . _ _ _";

        /// <summary>
        /// Set by Dispose(bool); nothing else in the class reads it.
        /// </summary>
        private bool disposed = false;
        /// <summary>
        /// Last failure message; only the constructor clears it, so after a later success it still
        /// holds the previous failure.
        /// </summary>
        private string m_Error;
        /// <summary>
        /// Log path from SetupLogFile, fixed at construction; it is null when the log directory
        /// could not be prepared.
        /// </summary>
        private string m_LogFile;
        private string m_HostName;
        /// <summary>
        /// Refilled by GetNetworkInfo with NanoNetworkInterface items: interfaces that are up come
        /// first, then the rest.
        /// </summary>
        private ArrayList m_NetInterfaceList;
        /// <summary>
        /// Highest adapter speed seen by the last successful GetNetworkInfo, as text from
        /// FormatSpeed; it stays empty until then.
        /// </summary>
        private string m_MaxNetSpeed;

        public NanoNetworkInfo()
        {
            m_Error = "";
            m_HostName = "";
            m_MaxNetSpeed = "";
            m_NetInterfaceList = new ArrayList();
            // Creating the log here sets m_LogFile, so WriteEvent(string) has a path to append to;
            // a failure only sets m_Error and does not stop construction.
            CreateLog();
        }

        /// <summary>
        /// Only marks the object as disposed; the class keeps no open handles, because log files
        /// are opened and closed on each write.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!this.disposed)
            {
                this.disposed = true;
            }
        }

        /// <summary>
        /// Close connection explicite if need be
        /// </summary> 
        public void Close()
        {
            // Close and Dispose both end here, so calling either one, or both, has the same
            // effect.
            Dispose(true);
            // The class declares no finalizer; this call only matches the standard dispose
            // pattern.
            System.GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Release resources (public overload)
        /// </summary> 
        public void Dispose()
        {
            // Lets a using block release the object through the same path as Close.
            Close();
        }

        /// <summary>
        /// Callers read this after a false or null result to learn why the call failed.
        /// </summary>
        public string Error
        {
            get { return m_Error; }
        }

        public string HostName
        {
            get { return m_HostName; }
        }

        public string MaxNetSpeed
        {
            get { return m_MaxNetSpeed; }
        }

        /// <summary>
        /// Asks the OS on every read; nothing is cached.
        /// </summary>
        public bool IsNetworkAvailable
        {
            get { return NetworkInterface.GetIsNetworkAvailable(); }
        }

        /// <summary>
        /// Returns the internal list itself, so a later GetNetworkInfo call changes what an earlier
        /// caller holds.
        /// </summary>
        public ArrayList NetInterfaceList
        {
            get { return m_NetInterfaceList; }
        }

        /// <summary>
        /// Format hardware mac address raw input(ABCDEF123456) to (AB-CD-EF-12-34-56)
        /// </summary>
        private static string FormatMACAddress(string input)
        {
            // Copies two characters at a time and adds a dash between pairs but not after the last
            // one. Example: "ABCDEF123456" gives "AB-CD-EF-12-34-56"; an odd length such as "ABC"
            // gives "AB-C".
            string macAddr = "";
            for (int i = 0; i < input.Length; i += 2)
            {
                macAddr = macAddr + input[i];
                if (i < input.Length - 1)
                {
                    macAddr = macAddr + input[i + 1];
                    if (i != input.Length - 2)
                    {
                        macAddr = macAddr + "-";
                    }
                }
            }
            return macAddr;
        }

        /// <summary>
        /// Scales a raw count into units, kilo, mega or giga by whole powers of 1000. Example:
        /// 100000000 gives Log10 = 8, 8/3 truncates to 2, so pow = 6, prefix 'M', value 100, and
        /// the result is "100.0Mbps". A value of 500 keeps prefix ' ' and gives "500.0 bps". Zero
        /// is handled first because Log10(0) is not finite.
        /// </summary>
        private static string FormatSpeed(Double val, string unit)
        {
            if (val == 0) return String.Format("0K{0}", unit);
            char[] pre = { ' ', 'K', 'M', 'G' };
            int pow = (int)(Math.Log10(val) / 3) * 3;
            char preUnit = pre[pow / 3];
            Double newVal = val / Math.Pow(10, pow);
            return String.Format("{0:0.0}{1}{2}", newVal, preUnit, unit);
        }


        /// <summary>
        /// Invokes ping to check a specified host is alive
        /// </summary>
        /// <param name="hostName">Target ip address or resolvable hostname</param>
        /// <param name="timeout">Timeout in millisecconds</param>
        /// <returns>Wheher or not ping was successful</returns>
        public bool PingHost(string hostName, int timeout)
        {
            // The using block disposes the ping object before the method returns; its Error text
            // is copied out first because it is unreachable afterwards.
            using (NanoPing np = new NanoPing())
            {
                if (!np.Send(hostName, timeout))
                {
                    m_Error = np.Error;
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Returns false and sets m_Error if anything throws. In that case the list may be partly
        /// refilled and m_MaxNetSpeed keeps its previous value. Only Ethernet-family adapters that
        /// report a non-empty physical address are recorded.
        /// </summary>
        public bool GetNetworkInfo()
        {
            try
            {
                m_HostName = System.Net.Dns.GetHostName();
                // Clearing first keeps repeated calls from adding duplicate entries.
                m_NetInterfaceList.Clear();

                long lSpeed;
                // Starts at zero, so with no matching adapter FormatSpeed returns "0Kbps".
                long lMaxSpeed = 0;

                NetworkInterface[] Interfaces = NetworkInterface.GetAllNetworkInterfaces();
                WriteEvent("Querying Network Interfaces: " + Interfaces.Length.ToString());

                foreach (NetworkInterface adapter in Interfaces)
                {

                    WriteEvent("Query Single Network Interface: " + adapter.NetworkInterfaceType + " - " + adapter.Name);
                    if (adapter.NetworkInterfaceType == NetworkInterfaceType.Ethernet ||
                        adapter.NetworkInterfaceType == NetworkInterfaceType.Ethernet3Megabit ||
                        adapter.NetworkInterfaceType == NetworkInterfaceType.FastEthernetT ||
                        adapter.NetworkInterfaceType == NetworkInterfaceType.FastEthernetFx ||
                        adapter.NetworkInterfaceType == NetworkInterfaceType.GigabitEthernet)
                    {
                        IPInterfaceProperties adapterProperties = adapter.GetIPProperties();
                        if (adapterProperties != null)
                        {
                            // Adapters with no hardware address are skipped entirely.
                            string address = adapter.GetPhysicalAddress().ToString();
                            if (!String.IsNullOrEmpty(address))
                            {
                                NanoNetworkInterface myInterface = new NanoNetworkInterface();

                                myInterface.IPAddress = sm_IPAddress;
                                myInterface.MACAddress = FormatMACAddress(address);
                                myInterface.NicName = adapter.Name;
                                myInterface.Description = adapter.Description;
                                myInterface.Alive = (adapter.OperationalStatus == OperationalStatus.Up);

                                // IPv4 interface specific...
                                myInterface.DHCPEnabled = false;
                                // DHCP stays false unless IPv4 properties exist to report it.
                                if (adapterProperties.GetIPv4Properties() != null)
                                {
                                    myInterface.DHCPEnabled = adapterProperties.GetIPv4Properties().IsDhcpEnabled;
                                }

                                myInterface.DnsEnabled = adapterProperties.IsDnsEnabled;
                                myInterface.DynamicDnsEnabled = adapterProperties.IsDynamicDnsEnabled;

                                // DhcpServerEnabled is set only when at least one DHCP server
                                // address is listed; otherwise it is not assigned here.
                                if (adapterProperties.DhcpServerAddresses != null && adapterProperties.DhcpServerAddresses.Count > 0)
                                {
                                    myInterface.DhcpServerEnabled = true;
                                }

                                // Takes the first unicast address whose text is 15 characters or
                                // fewer, the longest a dotted IPv4 address can be, then stops. If
                                // that address's mask text is longer than 15 characters,
                                // SubnetMask is left unset.
                                foreach (UnicastIPAddressInformation uniIP in adapterProperties.UnicastAddresses)
                                {
                                    String IPAddress = uniIP.Address.ToString();
                                    if (IPAddress.Length <= 15)
                                    {
                                        myInterface.IPAddress = IPAddress;

                                        String SubnetMask = uniIP.IPv4Mask.ToString();
                                        if (SubnetMask.Length > 15)
                                            break;
                                        myInterface.SubnetMask = SubnetMask;

                                        break;
                                    }
                                }

                                List<string> DefaultGateways = new List<string>();
                                // Gateways use the same 15-character length filter as the address
                                // loop; all entries that pass are kept, in the order the OS lists
                                // them.
                                foreach (GatewayIPAddressInformation gwIP in adapterProperties.GatewayAddresses)
                                {
                                    String DefaultGw = gwIP.Address.ToString();
                                    if (DefaultGw.Length <= 15)
                                    {
                                        DefaultGateways.Add(DefaultGw);
                                    }
                                }
                                myInterface.DefaultGateways = DefaultGateways.ToArray();

                                List<string> DNSServerAddresses = new List<string>();
                                foreach (IPAddress DNSIP in adapterProperties.DnsAddresses)
                                {
                                    // Only IPv4 servers, or IPv6 addresses that carry a mapped
                                    // IPv4 address, are kept; MapToIPv4 then gives them dotted
                                    // form.
                                    if (DNSIP.AddressFamily != AddressFamily.InterNetwork && !DNSIP.IsIPv4MappedToIPv6)
                                        continue;
                                    String DNSServerIP = DNSIP.MapToIPv4().ToString();
                                    if (DNSServerIP.Length <= 15)
                                    {
                                        DNSServerAddresses.Add(DNSServerIP);
                                    }
                                }
                                myInterface.DNSServers = DNSServerAddresses.ToArray();

                                lSpeed = adapter.Speed;
                                // The maximum covers every recorded adapter, including adapters
                                // that are down.
                                if (lSpeed > lMaxSpeed) lMaxSpeed = lSpeed;

                                // Inserting at index 0 puts up adapters first, in reverse order of
                                // discovery. Example: up A, up B, down C gives [B, A, C].
                                if (adapter.OperationalStatus == OperationalStatus.Up)
                                {
                                    m_NetInterfaceList.Insert(0, myInterface);
                                }
                                else
                                {
                                    m_NetInterfaceList.Add(myInterface);
                                }
                            }
                        }
                    }
                }

                m_MaxNetSpeed = FormatSpeed(lMaxSpeed, "bps");
            }
            catch (System.Exception e)
            {
                m_Error = String.Format("Exception getting network information: {0}", e.Message);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Create log file
        /// </summary>
        private bool CreateLog()
        {
            // Appends one line on every construction. A new file gets the header text "Event,
            // Comment" after the timestamp; an existing file gets a timestamp with an empty
            // message. A null path from SetupLogFile makes the StreamWriter constructor throw, and
            // the catch then overwrites m_Error.
            TextWriter tw = null;
            bool bFileExists = true;
            String msg = "";

            try
            {
                // Create logfile
                m_LogFile = SetupLogFile();

                // Checked before the writer opens the file, because opening in append mode creates
                // it, and the header decision must see the earlier state.
                bFileExists = File.Exists(m_LogFile);

                using (System.IO.StreamWriter streamWriter = new System.IO.StreamWriter(m_LogFile, true))
                {
                    tw = streamWriter;

                    // If file does not exist, then create header
                    if (!bFileExists)
                    {
                        msg = "Event, Comment";
                    }

                    // Write event to file
                    WriteEvent(tw, msg);

                    tw.Close();
                }
            }
            catch (System.Exception e)
            {
                m_Error = e.Message;
                return false;
            }

            return true;
        }

        // ************************************************************************
        //
        //  Function: WriteEvent
        //
        //  Description:
        //      Write an event to a log file.
        //
        // ************************************************************************

        public bool WriteEvent(TextWriter tw, string msg)
        {
            string buff;

            try
            {
                // Each line is "timestamp, message", with the timestamp formatted as yyyyMMdd
                // HH:mm:ss. Locking on the writer serialises callers that share it, and flushing
                // after each line puts it on disk at once.
                lock (tw)
                {
                    buff = String.Format("{0}, {1}", DateTime.Now.ToString("yyyyMMdd HH:mm:ss"), msg);
                    tw.WriteLine(buff);
                    tw.Flush();
                }
            }
            catch (Exception)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Opens the file in append mode for this one line and closes it again. Every error is
        /// swallowed, so logging never makes the calling operation fail.
        /// </summary>
        public void WriteEvent(string msg)
        {
            try
            {
                using (System.IO.StreamWriter streamWriter = new System.IO.StreamWriter(m_LogFile, true))
                {
                    WriteEvent(streamWriter, msg);

                    streamWriter.Close();
                }
            }
            catch (Exception)
            {
            }
        }


        /// <summary>
        /// Write network setup file to log file
        /// </summary>
        private bool WriteToLog()
        {
            string txt = "";
            string funcName = "WriteToLog";
            int n = 0;

            try
            {
                // Writes one line per listed interface with its alive flag, MAC and first IP. On
                // failure it records the error and logs it through the single-line overload, which
                // opens the file again.
                using (System.IO.StreamWriter streamWriter = new System.IO.StreamWriter(m_LogFile, true))
                {
                    foreach (NanoNetworkInterface netInterface in m_NetInterfaceList)
                    {
                        n = 0;
                        txt = String.Format("Alive: {0}, MAC: {1} IP[{2}]: {3}", netInterface.Alive, netInterface.MACAddress, n, netInterface.IPAddress);
                        WriteEvent(streamWriter, txt);
                    }

                    // Close application log
                    streamWriter.Close();
                }
            }
            catch (Exception ex)
            {
                m_Error = String.Format("{0}: Exception: {1}", funcName, ex.Message);
                WriteEvent(m_Error);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Setup standard local log file and directory if needed
        /// </summary>
        private string SetupLogFile()
        {
            string logName = null;
            DateTime now = DateTime.Now;
            // Despite its name, year holds the full date, so each day gets its own file inside a
            // folder for its month.
            String year = now.ToString("yyyy-MM-dd");
            String month = now.ToString("yyyy-MM");
            String day = now.ToString("dd");
            String time = now.ToString("HHmmss");

            try
            {
                string appName = "NanoNet";
                string appLogDir = String.Format(@"C:\TalviTo\Gen3\LogData\{0}\{1}", appName, month);

                // Create app log directory if needed
                if (!Directory.Exists(appLogDir))
                {
                    // CreateDirectory also creates any missing parent folders of the path.
                    Directory.CreateDirectory(appLogDir);
                }

                // The .csv name matches the comma-separated "timestamp, message" lines that
                // WriteEvent writes.
                logName = String.Format(@"{0}\{1}_EventLog.csv", appLogDir, year);
            }
            catch (Exception e)
            {
                m_Error = String.Format("Failed to setup logging - {0}", e.Message);

                return null;
            }

            return logName;
        }

        /// <summary>
        /// A null result or a ReturnValue other than 0 or 1 counts as failure. In WMI's
        /// adapter-configuration methods, 1 means success with a reboot required.
        /// </summary>
        private static bool Succeeded(ManagementBaseObject outParams)
        {
            if (outParams == null) return false;
            uint ret = Convert.ToUInt32(outParams["ReturnValue"]);
            return (ret == 0 || ret == 1);
        }

        /// <summary>
        /// Updates every IP-enabled adapter that matches nicName, not just the first. It returns
        /// true only if at least one matched and both WMI calls succeeded for all of them. With no
        /// match, m_Error reports that there are no enabled adapters.
        /// </summary>
        public bool EnableDHCP(string nicName)
        {
            bool fUpdated = false;
            bool fFailed = false;

            WriteEvent("Enabling DHCP for: " + nicName);

            // Query enabled network adapters
            string query = "SELECT * FROM Win32_NetworkAdapterConfiguration WHERE IPEnabled = 'TRUE'";
            System.Management.ManagementObjectSearcher mos = new System.Management.ManagementObjectSearcher(query);
            System.Management.ManagementObjectCollection moc = mos.Get();

            foreach (System.Management.ManagementObject mo in moc)
            {
                WriteEvent("Checking management object: " + mo["Caption"].ToString());

                // The query already limits results to IP-enabled adapters; this cast reads the
                // same property from the returned object.
                bool ipEnabled = (bool)mo["IPEnabled"];
                if (ipEnabled)
                {
                    // Check rules set for network charts, strip appended text
                    string networkName = nicName;
                    // Cuts the name at the character before "#". Example: "Intel Ethernet #2" has
                    // '#' at index 15, so Substring(0, 14) gives "Intel Ethernet".
                    int n = networkName.IndexOf("#");
                    if (n > -1)
                    {
                        networkName = networkName.Substring(0, n - 1);
                    }

                    WriteEvent("Checking network: " + networkName);

                    // If adapter is found
                    int index = mo["Caption"].ToString().IndexOf(networkName);
                    // Matches in either direction: the caption contains the trimmed name, or the
                    // trimmed name contains the caption.
                    if (index > -1 || networkName.IndexOf(mo["Caption"].ToString()) > -1)
                    {
                        // Set network adapter config to DHCP
                        WriteEvent("Setting DHCP for adaptor: " + mo["Caption"].ToString());
                        // These parameters are filled before the calls, so the DNS list passed
                        // below is null rather than any fixed servers.
                        ManagementBaseObject mbo = mo.GetMethodParameters("SetDNSServerSearchOrder");

                        // Need to pass NULL for parameter so cast to object
                        // http://support.microsoft.com/default.aspx?scid=KB;EN-US;q241662
                        mbo["DNSServerSearchOrder"] = (object)null;

                        // EnableDHCP runs before the DNS search order is cleared, and both run
                        // even if the first one fails.
                        bool fDhcp = Succeeded(mo.InvokeMethod("EnableDHCP", null, null));
                        bool fDns = Succeeded(mo.InvokeMethod("SetDNSServerSearchOrder", mbo, null));
                        fUpdated = true;
                        if (!(fDhcp && fDns))
                        {
                            fFailed = true;
                        }
                    }
                }
            }

            // Failure text depends on which flag is set; a matched adapter with a failed call
            // reports the DHCP failure instead.
            if (fUpdated == false)
            {
                m_Error = "There are no enabled network adapters.";
            }
            else if (fFailed)
            {
                m_Error = "Failed to enable DHCP.";
            }

            return fUpdated && !fFailed;
        }

        /// <summary>
        /// Configures only the first matching IP-enabled adapter, with one address, one mask and
        /// one gateway. It returns false at the first failing WMI call and leaves any settings that
        /// were already applied.
        /// </summary>
        public bool SetStaticIP(string nicName, string IPAddress, string SubnetMask, string Gateway, string DnsSearchOrder)
        {
            bool fUpdated = false;

            WriteEvent("Setting Static IP");

            // Query enabled network adapters
            string query = "SELECT * FROM Win32_NetworkAdapterConfiguration WHERE IPEnabled = 'TRUE'";
            System.Management.ManagementObjectSearcher mos = new System.Management.ManagementObjectSearcher(query);
            System.Management.ManagementObjectCollection moc = mos.Get();

            // Fails early when WMI returns no IP-enabled adapters, before any logging about
            // individual adapters.
            if (moc == null || moc.Count == 0)
            {
                m_Error = "There are no enabled network adapters.";
                return false;
            }

            foreach (System.Management.ManagementObject mo in moc)
            {
                WriteEvent("Querying management object: " + mo["Caption"]);

                bool ipEnabled = (bool)mo["IPEnabled"];
                if (ipEnabled)
                {
                    // Check rules set for network charts, strip appended text
                    string networkName = nicName;
                    // Uses the same name trimming as EnableDHCP, so both methods match the same
                    // adapter for a given nicName.
                    int n = networkName.IndexOf("#");
                    if (n > -1)
                    {
                        networkName = networkName.Substring(0, n - 1);
                    }

                    WriteEvent("Checking network: " + networkName);

                    // If adapter is found
                    int index = mo["Caption"].ToString().IndexOf(networkName);
                    if (index > -1 || networkName.IndexOf(mo["Caption"].ToString()) > -1)
                    {
                        // Locate and configure specified network adapter
                        WriteEvent("Setting Static IP for adaptor: " + mo["Caption"].ToString());
                        fUpdated = true;

                        // Each WMI method takes its own parameter object, so all three are fetched
                        // from this adapter before the calls.
                        ManagementBaseObject mbo = mo.GetMethodParameters("EnableStatic");
                        ManagementBaseObject mboSetGateway = mo.GetMethodParameters("SetGateways");
                        ManagementBaseObject mbo_SetDNS = mo.GetMethodParameters("SetDNSServerSearchOrder");

                        mboSetGateway["DefaultIPGateway"] = new string[] { Gateway };
                        // One metric entry is given per gateway entry; with a single gateway that
                        // is one value of 1.
                        mboSetGateway["GatewayCostMetric"] = new int[] { 1 };

                        mbo["IPAddress"] = new string[] { IPAddress };
                        mbo["SubnetMask"] = new string[] { SubnetMask };

                        // DNS search order array is comma separated string
                        mbo_SetDNS["DNSServerSearchOrder"] = DnsSearchOrder.Split(new char[] { ',' });

                        // Order is address and mask, then gateway, then DNS. A failure in any one
                        // still lets the later calls run before the combined check. The DNS list
                        // is the input split on commas, with spaces kept as they are.
                        bool fStatic = Succeeded(mo.InvokeMethod("EnableStatic", mbo, null));
                        bool fGateway = Succeeded(mo.InvokeMethod("SetGateways", mboSetGateway, null));
                        bool fDns = Succeeded(mo.InvokeMethod("SetDNSServerSearchOrder", mbo_SetDNS, null));
                        if (!(fStatic && fGateway && fDns))
                        {
                            m_Error = "Failed to set static IP configuration.";
                            return false;
                        }

                        // Stops after the first match, so other adapters with similar captions
                        // stay unchanged.
                        break;
                    }
                }
            }

            if (fUpdated == false)
            {
                m_Error = "There are no enabled network adapters.";
            }

            return fUpdated;
        }

        /// <summary>
        /// Reads configuration from WMI rather than NetworkInterface and keeps only adapters that
        /// report an address, a subnet, a default gateway and DNS servers. Returns null with
        /// m_Error set when WMI lists no enabled adapters or none pass these checks.
        /// </summary>
        public NanoNetworkInterface[] GetNetworkAdapterInfo()
        {
            // Query enabled network adapters
            string query = "SELECT * FROM Win32_NetworkAdapterConfiguration WHERE IPEnabled = 'TRUE'";
            System.Management.ManagementObjectSearcher mos = new System.Management.ManagementObjectSearcher(query);
            System.Management.ManagementObjectCollection moc = mos.Get();

            if (moc == null || moc.Count == 0)
            {
                m_Error = "There are no enabled network adapters.";
                return null;
            }

            string[] s = null;
            NanoNetworkInterface netInfo = null;
            ArrayList netList = new ArrayList();

            // Add each valid net interface to list
            foreach (System.Management.ManagementObject mo in moc)
            {
                // Each nested check reuses s only to test for null; an adapter without a default
                // gateway, for example, is left out.
                s = (string[])mo["IPAddress"];
                if (s != null)
                {
                    s = (string[])mo["IPSubnet"];
                    if (s != null)
                    {
                        s = (string[])mo["DefaultIPGateway"];
                        if (s != null)
                        {
                            s = (string[])mo["DNSServerSearchOrder"];
                            if (s != null)
                            {
                                netInfo = new NanoNetworkInterface();

                                // Get info and add to list
                                netInfo.DHCPEnabled = (bool)mo["DHCPEnabled"];
                                netInfo.NicName = mo["Caption"].ToString();
                                netInfo.Description = mo["Description"].ToString();
                                netInfo.MACAddress = mo["MACAddress"].ToString();
                                netInfo.IPAddresses = (string[])mo["IPAddress"];
                                netInfo.SubnetMasks = (string[])mo["IPSubnet"];
                                netInfo.DefaultGateways = (string[])mo["DefaultIPGateway"];
                                netInfo.DNSServers = (string[])mo["DNSServerSearchOrder"];
                                netInfo.DHCPServer = Convert.ToString(mo["DHCPServer"]);
                                netInfo.WINSPrimaryServer = Convert.ToString(mo["WINSPrimaryServer"]);

                                netList.Add(netInfo);
                            }
                        }
                    }
                }
            }

            // This empty case is kept apart from the earlier one so Error can tell "none enabled"
            // from "none complete".
            if (netList.Count == 0)
            {
                m_Error = "There are no valid network adapters.";
                return null;
            }

            NanoNetworkInterface[] netArray = null;
            try
            {
                // ToArray with a type builds a typed NanoNetworkInterface array from the untyped
                // list.
                netArray = (NanoNetworkInterface[])netList.ToArray(typeof(NanoNetworkInterface));
            }
            catch (Exception e)
            {
                m_Error = String.Format("Exception quering network adapter information: {0}", e.Message);
                return null;
            }

            return netArray;
        }


    }

    /// <summary>
    /// Wraps one Ping instance and keeps the last error text and round-trip time between Send
    /// calls.
    /// </summary>
    public class NanoPing : IDisposable
    {
        private bool m_Disposed;
        private string m_Error;
        /// <summary>
        /// Set to null on dispose; Send checks for this and reports failure instead of throwing.
        /// </summary>
        private Ping m_Ping;
        /// <summary>
        /// Round-trip time of the last Send: the measured time on success, the timeout on timeout,
        /// and 0 otherwise.
        /// </summary>
        private long m_TimeLastMS;

        public NanoPing()
        {
            m_Error = "";
            m_Ping = new Ping();
        }

        /// <summary>
        /// The Ping is released only on an explicit dispose, and only once, because m_Disposed
        /// guards repeat calls.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!m_Disposed)
            {
                if (disposing && m_Ping != null)
                {
                    m_Ping.Dispose();
                    m_Ping = null;
                }

                m_Disposed = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            System.GC.SuppressFinalize(this);
        }

        public string Error
        {
            get { return m_Error; }
        }

        /// <summary>
        /// Valid only after Send; reset at the start of each call.
        /// </summary>
        public long GetLastTimeMS()
        {
            return m_TimeLastMS;
        }

        /// <summary>
        /// All exceptions are caught and turned into the error text, so the result is only a
        /// success flag. m_Error changes only on failure, so it keeps old text after a later
        /// success.
        /// </summary>
        public bool Send(string hostName, int timeoutMS)
        {
            bool fSuccess = false;
            String error = null;

            // Reset first, so any failure that is not a timeout leaves the time at 0.
            m_TimeLastMS = 0;

            try
            {
                if (m_Ping != null)
                {
                    PingReply reply = m_Ping.Send(hostName, timeoutMS);
                    if (reply.Status == IPStatus.Success)
                    {
                        fSuccess = true;
                        // RoundtripTime is in milliseconds, the unit GetLastTimeMS reports.
                        m_TimeLastMS = reply.RoundtripTime;
                    }
                    else if (reply.Status == IPStatus.TimedOut)
                    {
                        error = "Reply not received in the specified time";
                        // On timeout the configured limit is stored as the elapsed time instead of
                        // 0.
                        m_TimeLastMS = timeoutMS;
                    }
                    else if (reply.Status == (IPStatus)11050)
                    {
                        // This status value gets its own message with the number, since it is not
                        // one of the named cases tested above.
                        error = "GeneralFailure (11050)";
                    }
                    else
                    {
                        error = reply.Status.ToString();
                    }
                }
                else
                {
                    error = "Object has been disposed";
                }
            }
            catch (Exception e)
            {
                error = e.Message;
            }

            // Every failure path funnels into one message with a common prefix, whatever the
            // cause.
            if (!fSuccess)
            {
                m_Error = String.Format("Failed to ping host - {0}", error);
            }

            return fSuccess;
        }

    }
}
