using TalviTo.Net;
using System.Net;
using System.Net.NetworkInformation;

// This static class provides network adapter and network interface infromation, like IP address, MAC address, hostname, etc.
// It is used for display on various runtime guis, SDP installation guis, etc. 
namespace Gen3Gui
{
    public static class NetworkInformation
    {
        // Gets the computer name
        public static string ComputerName { get; set; }

        // Gets the IP address of the first active network connection.
        public static string IPAddress { get; set; }

        // Gets the MAC address as a string of the first active network connection.
        public static string MacAddress { get; set; }

        public static void GetNetworkInfo()
        {
            // These placeholders remain if no interface is alive.
            IPAddress = "_ _ _ . _ _ _ . _ _ _. _ _ _";
            MacAddress = "## - ## - ## - ## - ## - ##";
            using (NanoNetworkInfo nni = new NanoNetworkInfo()) 
            { 
                nni.GetNetworkInfo();
                // ComputerName is set even when no interface is alive.
                ComputerName = nni.HostName;
                // Just get the first active internet connection
                foreach (NanoNetworkInterface nif in nni.NetInterfaceList)
                {
                    // Only the first alive interface in list order supplies both IP and MAC, so
                    // the two values always describe the same adapter.
                    if (nif.Alive)
                    {
                        IPAddress = nif.IPAddress;
                        MacAddress = nif.MACAddress;
                        break;
                    }
                }
            }
        }
    }
}
