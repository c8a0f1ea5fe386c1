using TalviTo.DeviceInterfaces;
using System;

/*****************************************************************
 * Sets up factory pattern to return a BinaryValve device.       *
 * ConfigFactory() returns IBinaryValve device based on config.  *
 * Simulate is also a class property set from app.config.        *
 * **************************************************************/
namespace TalviTo.DeviceFactory
{
    public class BinaryValveFactory
    {
        /// <summary>
        /// The getter is private, so only this class reads it. Set it before calling ConfigFactory,
        /// because the device gets the value when it is constructed.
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
        public static IBinaryValve ConfigFactory()
        {
            //using the configuration manager to obtain class/type of device
            string ClassType = FactoryConfiguration.ReadClassCfg("BinaryValve").ClassName;
            // ToUpper makes the match case-insensitive. A null ClassName throws here, and any
            // other name returns null.
            if (ClassType.ToUpper() == "LATHROP")
            {
                return new TalviTo.MicroFluidicsLib.BinaryValve(BinaryValveFactory.Simulate); //assumes no errors in app.config
            }
            return null;
        }
    }//end class
}
