/*
 * One boolean XML attribute, ShowDataResultsButton, for the progress screen; a missing attribute
 * leaves it false.
 */
using System.Xml.Serialization;

namespace TalviTo.Gen3.Core
{
    public class ProgressScreen
    {
        bool m_ShowDataResultsButton;

        public ProgressScreen()
        {
        }

        # region Attributes

        [XmlAttribute(AttributeName = "ShowDataResultsButton", DataType = "boolean")]
        public bool ShowDataResultsButton
        {
            get { return m_ShowDataResultsButton; }
            set { m_ShowDataResultsButton = value; }
        }

        #endregion Attributes
    }
}
