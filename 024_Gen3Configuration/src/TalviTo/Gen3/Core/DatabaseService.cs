/*
 * Wraps a single WcfService child element for XML serialization; the property stays null until it
 * is set or loaded, and a null value is left out when writing.
 */
using System.Xml;
using System.Xml.Serialization;

namespace TalviTo.Gen3.Core
{
    public class DatabaseService
    {
        #region fields

        WcfService m_WcfService;

        #endregion fields

        #region constructor
        public DatabaseService()
        {
        }
        #endregion constructor

        #region properties

        [System.Xml.Serialization.XmlElementAttribute(ElementName = "WcfService", IsNullable = false)]
        public WcfService WcfService { 
            get { return m_WcfService; } 
            set { m_WcfService = value; } 
        }

        #endregion properties
    }
}
