using TalviTo.DeviceInterfaces;
using System;

/*****************************************************************
 * Sets up factory pattern to return a SingleAxisMotor device.   *
 * ConfigFactory() returns SingleAxisMotor device based on       *
 * config.  Simulate is also a class property set from app.config*
 * **************************************************************/

namespace TalviTo.DeviceFactory
{
    public class SingleAxisMotorFactory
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
        /// Callers must handle a null return. A null ClassName makes ToUpper throw a
        /// NullReferenceException.
        /// </summary>
        public static ISingleAxisMotor ConfigFactory()
        {
            //using the configuration manager to obtain class/type of device
            string ClassType = FactoryConfiguration.ReadClassCfg("SingleAxisMotor").ClassName;
            // The other factories look for LATHROP, but this one looks for COPLEYMOTOR, so a
            // config naming LATHROP yields null here.
            if (ClassType.ToUpper() == "COPLEYMOTOR")
            {
                return new TalviTo.MicroFluidicsLib.SingleAxisMotor(SingleAxisMotorFactory.Simulate); //assumes no errors in app.config
            }
            return null;
        }
    }//end class
}
