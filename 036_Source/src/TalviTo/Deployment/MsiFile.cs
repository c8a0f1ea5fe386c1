using System;
using System.Xml.Serialization;

namespace TalviTo.Deployment
{
    public enum MSIType
    {
        Install,
        Upgrade,
        Uninstall,
        Configuration,
        Ignore
    }

    //=========================================================================
    // One MSI chained by ChainerRun, as listed in ChainerMsiConfiguration.xml
    //-------------------------------------------------------------------------
    public class MsiFile
    {
        [XmlAttribute] public string DisplayName { get; set; }
        [XmlAttribute] public string FilePath { get; set; }
        [XmlAttribute] public string CommandLine { get; set; }
        /// <summary>
        /// Written as the member name, e.g. InstallType="Uninstall"; other text makes
        /// deserialization fail. An absent attribute leaves Install, the zero value.
        /// </summary>
        [XmlAttribute] public MSIType InstallType { get; set; }
        /// <summary>
        /// Absent booleans read as false. Present ones need xsd:boolean text such as "true" or "1".
        /// </summary>
        [XmlAttribute] public bool SupportUpgrade { get; set; }
        [XmlAttribute] public bool SupportUninstall { get; set; }
        [XmlAttribute] public bool Configure { get; set; }
        [XmlAttribute] public string ServerConfigFile { get; set; }
        [XmlAttribute] public string ServerPwdHash { get; set; }

        public override string ToString()
        {
            return String.Format("{0} ({1}): {2}", DisplayName, FilePath, InstallType);
        }
    }
}
