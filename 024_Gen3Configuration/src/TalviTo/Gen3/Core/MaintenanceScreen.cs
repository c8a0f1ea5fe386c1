/*
 * Two boolean XML attributes control whether the maintenance screen's barcode-read and RLF-upload
 * buttons are shown; each is false when its attribute is absent from the XML.
 */
using System.Xml.Serialization;

namespace TalviTo.Gen3.Core
{
    public  class MaintenanceScreen
    {
        bool m_ShowReadBarcodeButton;
        bool m_ShowUploadRLFButton;
        public MaintenanceScreen()
        {
        }
        # region Attributes

        [XmlAttribute(AttributeName = "ShowReadBarcodeButton", DataType = "boolean")]
        public bool ShowReadBarcodeButton 
        {
            get { return m_ShowReadBarcodeButton; }
            set { m_ShowReadBarcodeButton = value; }
        }

        [XmlAttribute(AttributeName = "ShowUploadRLFButton", DataType = "boolean")]
        public bool ShowUploadRLFButton
        {
            get { return m_ShowUploadRLFButton; }
            set { m_ShowUploadRLFButton = value; }
        }
        #endregion Attributes
    }
}
