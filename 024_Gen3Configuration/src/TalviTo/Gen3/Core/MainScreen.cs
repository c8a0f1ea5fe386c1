/*
 * Holds one XML attribute, ShowRestartButton, for the main screen; it reads false when the
 * attribute is missing.
 */
using System.Xml.Serialization;

namespace TalviTo.Gen3.Core
{
    public  class MainScreen
    {
        bool m_ShowRestartButton;

        public MainScreen()
        {
        }

        # region Attributes
        [XmlAttribute(AttributeName = "ShowRestartButton", DataType = "boolean")]
        public bool ShowRestartButton 
        {
            get { return m_ShowRestartButton;  }
            set { m_ShowRestartButton = value;  } 
        }
        #endregion Attributes
    }
}
