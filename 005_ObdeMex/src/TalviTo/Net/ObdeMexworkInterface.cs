using System.Management;
using System.Net;
using System.Net.NetworkInformation;

namespace TalviTo.Net
{
    /// <summary>
    /// Holds the settings of a network interface card (NIC).
    /// </summary>
    public class NanoNetworkInterface
    {
        /// <summary>
        /// A plain holder for NIC settings. Nothing here queries the adapter; every value comes
        /// from whoever fills the properties.
        /// </summary>
        private string m_IPAddress;
        private string m_SubnetMask;  
        private string m_MACAddress;  
        private bool m_DnsEnabled;
        private bool m_DynamicDnsEnabled;
        private bool m_DhcpServerEnabled;        
        private bool m_Alive;

        private string m_Name;
        private string m_Description;

        private string [] m_IPAddresses;
        private string[] m_SubnetMasks;
        private string [] m_DefaultGateways;
        private string [] m_DNSServers;
        private bool m_DHCPEnabled;
        private string m_DHCPServer;
        private string m_WINSPrimaryServer;

        /// <summary>
        /// Constructor
        /// </summary>
        public NanoNetworkInterface()
        {
            // Strings start empty and arrays start null, so callers must null-check the array
            // properties. NicName and Description are not set here and start null.
            m_DnsEnabled = false;
            m_DynamicDnsEnabled = false;
            m_DhcpServerEnabled = false;
            m_IPAddress = "";
            m_SubnetMask = "";
            m_MACAddress = "";
            m_Alive = false;

            m_IPAddresses = null;
            m_SubnetMasks = null;
            m_DefaultGateways = null;
            m_DNSServers = null;
            m_DHCPEnabled = false;
            m_DHCPServer = "";
            m_WINSPrimaryServer = "";
        }       

        /// <summary>
        /// Close
        /// </summary>
        public void Close()
        {           
        }

        /// <summary>
        /// Name of the NIC
        /// </summary>
        public string NicName
        {
            get
            {
                return m_Name;
            }
            set
            {
                m_Name = value;
            }
        }

        /// <summary>
        /// NIC Description
        /// </summary>
        public string Description
        {
            get
            {
                return m_Description;
            }
            set
            {
                m_Description = value;
            }
        }

      

        /// <summary>
        /// IPAddress of the NIC
        /// </summary>
        public string IPAddress
        {
            get
            {
                return m_IPAddress;
            }
            set
            {
                m_IPAddress = value;
            }
        }


        /// <summary>
        /// Subnetmask
        /// </summary>
        public string SubnetMask
        {
            get
            {
                return m_SubnetMask;
            }
            set
            {
                m_SubnetMask = value;
            }
        }


        /// <summary>
        /// MAC Address
        /// </summary>
        public string MACAddress
        {
            get
            {
                return m_MACAddress;
            }
            set
            {
                m_MACAddress = value;
            }
        }

        /// <summary>
        ///DHCP enabled
        /// </summary>
        public bool DHCPEnabled
        {
            get
            {
                return m_DHCPEnabled;
            }
            set
            {
                m_DHCPEnabled = value;
            }
        }
        /// <summary>
        /// DNS enabled is true
        /// </summary>
        public bool DnsEnabled
        {
            get
            {
                return m_DnsEnabled;
            }
            set
            {
                m_DnsEnabled = value;
            }
        }
        public bool DynamicDnsEnabled
        {
            get
            {
                return m_DynamicDnsEnabled;
            }
            set
            {
                m_DynamicDnsEnabled = value;
            }
        }
        public bool DhcpServerEnabled
        {
            get
            {
                return m_DhcpServerEnabled;
            }
            set
            {
                m_DhcpServerEnabled = value;
            }
        }
        public bool Alive
        {
            get
            {
                return m_Alive;
            }
            set
            {
                // A stored flag only; nothing in this class updates it.
                m_Alive = value;
            }
        }

        /// <summary>
        ///The IP Addresses of the NIC
        /// </summary>
         public string[] IPAddresses
        {
            get
            {
                return m_IPAddresses;
            }
            set
            {
                // The array is stored and returned by reference without a copy, so later changes
                // to the caller's array show through here and the other way round.
                m_IPAddresses = value;
            }
        }


        /// <summary>
        ///The Subnetmasks for the IP Addresses of the NIC
        /// </summary>
        public string[] SubnetMasks
        {
            get
            {
                return m_SubnetMasks;
            }
            set
            {
                // Nothing keeps SubnetMasks the same length as IPAddresses. Code that pairs them
                // by index must check both lengths.
                m_SubnetMasks = value;
            }
        }

        /// <summary>
        /// Default gateways
        /// </summary>
        public string[] DefaultGateways
        {
            get
            {
                return m_DefaultGateways;
            }
            set
            {
                m_DefaultGateways = value;
            }
        }

        /// <summary>
        ///Name of the DNS Servers of the NIC
        /// </summary>
        public string [] DNSServers
        {
            get
            {
                return m_DNSServers;
            }
            set
            {
                m_DNSServers = value;
            }
        }

        /// <summary>
        ///DHCP server of the NIC
        /// </summary>
        public string DHCPServer
        {
            get
            {
                return m_DHCPServer;
            }
            set
            {
                m_DHCPServer = value;
            }
        }

        public string WINSPrimaryServer
        {
            get
            {
                return m_WINSPrimaryServer;
            }
            set
            {
                m_WINSPrimaryServer = value;
            }
        }        
    }

}
