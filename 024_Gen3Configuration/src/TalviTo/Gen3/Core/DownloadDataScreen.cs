/*
 * Serializable download settings stored as three XML attributes: whether to write to USB, whether
 * to make a secure archive, and how many months to include.
 */
using System.Xml.Serialization;


namespace TalviTo.Gen3.Core
{
    public  class DownloadData
    {
        #region fields 

        bool m_DownloadToUSB;
        bool m_SecureArchive;
        int m_MonthsToInclude;
        
        #endregion fields

        #region constructor 
        public DownloadData()
        {
        }
        #endregion constructor 

        #region properties 
        # region Attributes

        [XmlAttribute(AttributeName = "DownloadToUSB", DataType = "boolean")]
        public bool DownloadToUSB
        {
            get { return m_DownloadToUSB; }
            set { m_DownloadToUSB = value; }
        }

        [XmlAttribute(AttributeName = "SecureArchive", DataType = "boolean")]
        public bool SecureArchive
        {
            get { return m_SecureArchive; }
            set { m_SecureArchive = value; }
        }

        /// <summary>
        /// Stored as given, so zero or negative counts are not rejected here; xs:int parsing
        /// rejects fractional values.
        /// </summary>
        [XmlAttribute(AttributeName = "MonthsToInclude", DataType = "int")]
        public int MonthsToInclude
        {
            get { return m_MonthsToInclude; }
            set { m_MonthsToInclude = value; }
        }
        #endregion Attributes
        #endregion properties 
    }
}
