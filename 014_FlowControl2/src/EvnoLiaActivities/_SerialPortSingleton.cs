/*
 * Keeps one SerialPort per communication configuration Id in a process-wide dictionary and reads
 * those configurations from the ComConfiguration section. OpenPort creates, opens and caches a
 * port on first use and returns the cached one afterwards. ClosePort and CloseAllPorts close and
 * remove entries. Lookups rely on the default pair having Key 0 to mean absent, which holds
 * because ReadComPortCfg rejects Id 0, so 0 is never stored.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.IO.Ports;

namespace EvnoLiaActivities
{
    /// <summary>
    /// Very basic implementation of singleton pattern used to hold all serial ports
    /// </summary>
    public sealed class SerialPortSingleton
    {
        private static readonly SerialPortSingleton instance = new SerialPortSingleton();
        /// <summary>
        /// Activities index this directly, and the indexer throws for an Id that was never opened.
        /// </summary>
        public Dictionary<int, SerialPort> Ports = new Dictionary<int,SerialPort>();

        private SerialPortSingleton()
        {     
        }

        public static SerialPortSingleton Instance
        {
            get
            {
                return instance;
            }
        }

        public bool PortIsOpen(int CfgId)
        {
            bool Result = false;
            DeviceComElement ComCfg = this.ReadComPortCfg(CfgId);

            if (ComCfg != null)
            {
                KeyValuePair<int, SerialPort> Port = Enumerable.FirstOrDefault(Instance.Ports, inner => inner.Key == CfgId);

                if (Port.Key != 0)
                {
                    Result = Port.Value.IsOpen;
                }
            }
            return Result;
        }
        public SerialPort OpenPort(int CfgId)
        {
            SerialPort Result = null;
            DeviceComElement ComCfg = this.ReadComPortCfg(CfgId);

            if (ComCfg != null)
            {
                KeyValuePair<int, SerialPort> Port = Enumerable.FirstOrDefault(Ports, inner => inner.Key == CfgId);
                
                // A cached port is returned as it is, without checking IsOpen.
                if (Port.Key != 0)
                {
                    Result = Port.Value;
                }
                else
                {
                    SerialPort NewPort = new SerialPort();

                    NewPort.PortName = ComCfg.ComPort;

                    // "e" gives Even parity and "o" gives Odd; any other value, including null,
                    // gives None.
                    if (ComCfg.ComParity == "e")
                    {
                        NewPort.Parity = Parity.Even;
                    }
                    else if (ComCfg.ComParity == "o")
                    {
                        NewPort.Parity = Parity.Odd;
                    }
                    else
                    {
                        NewPort.Parity = Parity.None;
                    }

                    // An empty ComSpeed or a zero ComDataBit keeps the SerialPort default, while a
                    // non-numeric ComSpeed throws from Convert.ToInt32.
                    if (!string.IsNullOrEmpty(ComCfg.ComSpeed))
                    {
                        NewPort.BaudRate = Convert.ToInt32(ComCfg.ComSpeed);
                    }

                    if (ComCfg.ComStopBit != 0)
                    {
                        NewPort.StopBits = StopBits.One;
                    }

                    if (ComCfg.ComDataBit != 0)
                    {
                        NewPort.DataBits = ComCfg.ComDataBit;
                    }

                    // Open comes before Add, so a port that fails to open is not cached and the
                    // next call tries again.
                    NewPort.Open();

                    Ports.Add(CfgId, NewPort);

                    Result = NewPort;
                }
            }
            return Result;
        }

        internal DeviceComElement ReadComPortCfg(int cfgNum)
        {
            DeviceComElement CfgSection = null;

            // Id 0 returns null without reading the configuration; otherwise the first deviceCom
            // entry with a matching Id wins.
            if (cfgNum != 0)
            {
                ActivityConfiguration Config = ActivityConfiguration.GetSection("ComConfiguration");

                foreach (DeviceComElement item in Config.deviceCom)
                {
                    if (cfgNum == item.Id)
                    {
                        CfgSection = item;
                        break;
                    }
                }
            }
            return CfgSection;
        }
        public void ClosePort(int CfgId)
        {
            KeyValuePair<int, SerialPort> Port = Enumerable.FirstOrDefault(Ports, inner => inner.Key == CfgId);

            // An Id with no cached entry is ignored.
            if (Port.Key != 0)
            {
                Port.Value.Close();
                Ports.Remove(CfgId);    
            }
        }
        public void CloseAllPorts()
        {
            ActivityConfiguration Config = ActivityConfiguration.GetSection("ComConfiguration");
            
            foreach (DeviceComElement item in Config.deviceCom)
            {
                this.ClosePort(item.Id);
            }
        }

        /// <summary>
        /// Returns null for an Id with no cached port, which shows as empty text in the trace
        /// messages formatted with it.
        /// </summary>
        public string ComPortName(int CfgId)
        { 
            string Result = null;

            KeyValuePair<int, SerialPort> Port = Enumerable.FirstOrDefault(Instance.Ports, inner => inner.Key == CfgId);

            if (Port.Key != 0)
            {
                Result = Port.Value.PortName;
            }

            return Result;
        }
    }
}
