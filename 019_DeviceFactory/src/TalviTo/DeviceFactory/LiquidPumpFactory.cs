using TalviTo.DeviceInterfaces;
using System;

/*****************************************************************
 * Sets up factory pattern to return a LiquidPump device.        *
 * ConfigFactory() returns ILiquidPump device based on config.   *
 * Simulate is also a class property set from app.config.        *
 * **************************************************************/
namespace TalviTo.DeviceFactory
{
    public class LiquidPumpFactory
    {
        /// <summary>
        /// Set before calling ConfigFactory. The bool is passed by value at construction, so later
        /// changes do not reach a device already created.
        /// </summary>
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
        public static ILiquidPump ConfigFactory()
        {
            //using the configuration manager to obtain class/type of device
            string ClassType = FactoryConfiguration.ReadClassCfg("LiquidPump").ClassName;
            // The match is case-insensitive, so "Lathrop" also selects this device. Any other name
            // returns null.
            if (ClassType.ToUpper() == "LATHROP")
            {
                return new TalviTo.MicroFluidicsLib.LiquidPump(LiquidPumpFactory.Simulate); //assumes no errors in app.config
            }
            return null;
        }
    }//end class
}//end namespace
