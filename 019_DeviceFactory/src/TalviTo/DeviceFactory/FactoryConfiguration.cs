/*
 * Reads device-to-class mappings from a custom configuration section stored in a separate file.
 * GetSection takes a folder from the ConfigurationPath app setting, opens ClassFactory.config in
 * that folder as a mapped machine configuration and casts the named section. ReadClassCfg walks
 * that section's classConfiguration collection and returns the entry whose device name matches.
 * Nothing is cached, so every ReadClassCfg call opens and parses the file again.
 */
using TalviTo.DeviceInterfaces;
using System;
using System.Configuration;
using System.IO;


namespace TalviTo.DeviceFactory
{
    public class ClassConfiguration : ConfigurationElement
    {
        [ConfigurationProperty("device", IsKey = true, IsRequired = true)]
        public string Device
        {
            get { return (string)this["device"]; }
        }

        [ConfigurationProperty("className", IsKey = false, IsRequired = true)]
        public string ClassName
        {
            get { return (string)this["className"]; }
        }
    }//end class

    [ConfigurationCollection(typeof(ClassConfiguration), AddItemName = "classConfiguration")]
    public class ClassConfigurationList : ConfigurationElementCollection
    {
        protected override ConfigurationElement CreateNewElement()
        {
            return new ClassConfiguration();
        }

        protected override Object GetElementKey(ConfigurationElement element)
        {
            // Elements are keyed by their device attribute.
            return ((ClassConfiguration)element).Device;
        }
    }

    public class FactoryConfiguration : ConfigurationSection
    {
        [ConfigurationProperty("classConfiguration", IsDefaultCollection = false)]
        public ClassConfigurationList classConfiguration
        {
            get { return (ClassConfigurationList)this["classConfiguration"]; }
            set { this["classConfiguration"] = value; }
        }

        //method to read a class configuration
        public static ClassConfiguration ReadClassCfg(string DeviceType)
        {
            ClassConfiguration myConfig = null;
            // The section name is fixed here, so the mapped file must declare a section called
            // FactoryConfiguration of this type.
            foreach (ClassConfiguration cc in FactoryConfiguration.GetSection("FactoryConfiguration").classConfiguration)
            {
                // The match is ordinal and case-sensitive; if no entry matches, myConfig stays
                // null and null is returned.
                if (cc.Device == DeviceType)
                {
                    myConfig = cc;
                    break;
                }
            }
            return myConfig;
        }//end method

        public static FactoryConfiguration GetSection(string Section)
        {
            //the configuration path must be set in the exe app.config else new exception thrown
            string strConfigurationPath = ConfigurationManager.AppSettings["ConfigurationPath"];
            // A null or empty setting throws before any file is opened.
            if (string.IsNullOrEmpty(strConfigurationPath))
            {
                throw new Exception("ConfigurationPath setting is missing from exe app.config.");
            }
            ConfigurationFileMap filemap = new ConfigurationFileMap();
            // Only the folder comes from the setting; the file name is always ClassFactory.config.
            filemap.MachineConfigFilename = Path.Combine(strConfigurationPath, "ClassFactory.config");

            //obtain mapped config
            Configuration cfg = ConfigurationManager.OpenMappedMachineConfiguration(filemap);

            //get class configurations - machine config
            return (FactoryConfiguration)cfg.GetSection(Section);
        }//end method
    }//end class
}//end namespace
