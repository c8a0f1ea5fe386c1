/*
 * Serializable settings for a data screen, holding one boolean attribute, ShowDownloadLogsButton,
 * which is false when the XML omits it.
 */
using System.Xml.Serialization;


namespace TalviTo.Gen3.Core
{
    public  class DataScreen
    {
        # region fields 

        bool m_ShowDownloadLogsButton;
        
        # endregion fields

        #region constructor 
        /// <summary>
        /// Parameterless constructor required by XmlSerializer.
        /// </summary>
        public DataScreen()
        {
        }
        #endregion constructor 

        #region properties 
        # region Attributes

        [XmlAttribute(AttributeName = "ShowDownloadLogsButton", DataType = "boolean")]
        public bool ShowDownloadLogsButton 
        {
            get { return m_ShowDownloadLogsButton;  }
            set { m_ShowDownloadLogsButton = value;  }
        }
        #endregion Attributes
        #endregion properties 
    }
}
