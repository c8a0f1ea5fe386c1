using TalviTo.DeviceInterfaces;
using System;

namespace TalviTo.DeviceFactory
{
    public class AirPumpFactory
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
        /// <summary>
        /// Creates a new device on every call. Returns null unless the configured name is LATHROP
        /// in any letter case, so callers must check for null.
        /// </summary>
        public static IAirPump ConfigFactory()
        {
            //using the configuration manager to obtain class/type of device
            string ClassType = FactoryConfiguration.ReadClassCfg("AirPump").ClassName;
            if (ClassType.ToUpper() == "LATHROP")
            {
                return new TalviTo.MicroFluidicsLib.AirPump(AirPumpFactory.Simulate); //assumes no errors in app.config
            }
            return null;
        }
    }//end class
}//end namespace
