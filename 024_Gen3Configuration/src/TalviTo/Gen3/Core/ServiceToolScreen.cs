using System.Xml.Serialization;

namespace TalviTo.Gen3.Core
{
    /// <summary>
    /// One flag from the AllowUnsignedScripts attribute, and a missing attribute leaves it false.
    /// </summary>
    public  class ServiceToolScreen
    {
        bool m_AllowUnsignedScripts;

        public ServiceToolScreen()
        {
        }

        # region Attributes

        [XmlAttribute(AttributeName = "AllowUnsignedScripts", DataType = "boolean")]
        public bool AllowUnsignedScripts 
        {
            get { return m_AllowUnsignedScripts;  }
            set { m_AllowUnsignedScripts = value;  }
        }

        #endregion Attributes
    }
}
