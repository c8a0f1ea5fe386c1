/*
 * Builds the heater behind IThermal from the class name configured under "Heater", passing the
 * static Simulate flag, which callers need to set before calling ConfigFactory.
 */
using TalviTo.DeviceInterfaces;
using System;

namespace TalviTo.DeviceFactory
{
    public class ThermalFactory
    {
        public static bool Simulate
        {
            private get; 
            set; 
        }
        public static string ClassType
        {
            private get; 
            set; 
        }
        public static IThermal ConfigFactory()
        {
            //using the configuration manager to obtain class/type of device
            string ClassType = FactoryConfiguration.ReadClassCfg("Heater").ClassName;
            // ToUpper lets "lathrop" match here, but the later names are compared exactly as
            // written, and every other branch returns null.
            if (ClassType.ToUpper() == "LATHROP")
            {
                return new TalviTo.MicroFluidicsLib.Heater(ThermalFactory.Simulate); //assumes no errors in app.config
            }
            else if (ClassType == "OMEGA") {
                return null;
            }
            else if (ClassType == "WATLOW") {
                return null;
            }
            else if (ClassType == "WATLOWDIRECT") {
                return null;
            }
            return null;
        }
    }//end class
}//end namespace
