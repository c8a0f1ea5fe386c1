using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;

namespace TalviTo.Utility
{
    public class DllAppConfigFile
    {
        private SortedList<string, string> m_Properties = null;
        private Boolean m_Loaded = false;
        private String m_Error;
        private String m_PropertiesNamespace;

        public DllAppConfigFile()
        {
            m_Properties = new SortedList<string, string>();
            m_PropertiesNamespace = null;
            m_Loaded = false;
        }
        public void SetCustomNamespace(String propertiesNamespace)
        {
            m_PropertiesNamespace = propertiesNamespace;
        }
        private void OpenAndStoreConfiguration(String codebase)
        {
            // The exe always uses its configuration file, we piggyback on that, and read the associated settings
            // Since the dll does not have settings, we need to check the codebase to find out the dll location
            // Since the exe config points us to the location of the dll, we are able to figure out our specific settings file
            // in the end, the namespace will the dll's namespace, plus '.Properties.Settings'
            String ConfigurationPath = System.Configuration.ConfigurationManager.AppSettings["ConfigurationPath"];
            if (string.IsNullOrEmpty(ConfigurationPath))
            {
                throw new SystemException("ConfigurationPath setting is missing from the exe app.config");
            }
            Uri uri = new Uri(codebase);
            String exeName = uri.LocalPath;
            // Because we are using a mapped configuration, we need to use the file used with the exe (ie <filename>.exe.config)
            String configFileName = exeName + ".config";
            String fullConfigFileName = Path.Combine(ConfigurationPath, Path.GetFileName(configFileName));

            if (!File.Exists(fullConfigFileName))
            {
                throw new SystemException("Configuration file missing: " + fullConfigFileName);
            }

            ExeConfigurationFileMap fileMap = new ExeConfigurationFileMap();
            fileMap.ExeConfigFilename = fullConfigFileName;
            System.Configuration.Configuration config = ConfigurationManager.OpenMappedExeConfiguration(fileMap, ConfigurationUserLevel.None);

            String dllName = Path.GetFileNameWithoutExtension(exeName);

            String groupName = "applicationSettings";
            String settingsName = dllName + ".Properties.Settings";

            if (!String.IsNullOrEmpty(m_PropertiesNamespace))
            {
                settingsName = m_PropertiesNamespace;
            }

            ConfigurationSectionGroup rmsGroup = config.GetSectionGroup(groupName);
            ClientSettingsSection mySettings = (ClientSettingsSection)rmsGroup.Sections[settingsName];

            foreach (ConfigurationElement info in mySettings.Settings)
            {
                if (info.ElementInformation.Type == typeof(SettingElement))
                {
                    object valueAsObject = info.ElementInformation.Properties["value"].Value;
                    object nameAsObject = info.ElementInformation.Properties["name"].Value;
                    SettingValueElement controlValue = valueAsObject as SettingValueElement;
                    if (controlValue != null)
                    {
                        m_Properties.Add(nameAsObject.ToString(), controlValue.ValueXml.InnerText);
                    }

                }
            }
        }
        private string GetProperty(String propertyName)
        {
            String propertyValue = null;
            m_Properties.TryGetValue(propertyName, out propertyValue);
            return propertyValue;
        }
        public bool Update(ApplicationSettingsBase settings, String codebase)
        {
            //Properties is a sorted list of property name and value from the exe configuration file, get it only once
            if (!m_Loaded)
            {
                try
                {
                    OpenAndStoreConfiguration(codebase);
                    m_Loaded = true;
                }
                catch (Exception ex)
                {
                    m_Error = ex.Message;
                    return false;
                }
            }
            //iterate over all parameters defined in the dll settings found.
            //Note: The setting Values is used to replace the dll setting values
            //      it is possible to remove the dll settings structure (and *.config), if the actual dll values are
            //      never used (rather than the Values variable).
            //      That being said, it is a good practice to keep the defaults in the dll, as they may be useful.
            foreach (SettingsProperty property in settings.Properties)
            {
                string newValue = GetProperty(property.Name);
                if (newValue != null)
                {
                    property.DefaultValue = newValue;
                }
            }
            //reset settings file to match the new values.
            settings.Reset();

            return true;
        }
    }

}
