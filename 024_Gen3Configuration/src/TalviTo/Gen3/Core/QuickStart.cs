/*
 * Describes one quick-start entry for XML serialization, storing naming prefixes, sample count,
 * user, protocol and notification choices as attributes. Three further properties are marked
 * XmlIgnore, so they are neither read nor written and hold values only while the program runs.
 */
using System.Xml;
using System.Xml.XPath;
using System.Xml.Serialization;

namespace TalviTo.Gen3.Core
{
    public class QuickStartItem
    {
        #region constructor
        public QuickStartItem()
        {
        }
        #endregion constructor
        #region properties
        [XmlAttribute(AttributeName = "RunPrefix", DataType = "string")]
        public string RunPrefix { get; set; }

        [XmlAttribute(AttributeName = "SamplePrefix", DataType = "string")]
        public string SamplePrefix { get; set; }

        [XmlAttribute(AttributeName = "SampleSuffix", DataType = "string")]
        public string SampleSuffix { get; set; }

        /// <summary>
        /// Parsed as xs:int, so a missing attribute gives 0 and a non-numeric value makes
        /// deserialization throw.
        /// </summary>
        [XmlAttribute(AttributeName = "SampleCount", DataType = "int")]
        public int SampleCount { get; set; }

        /// <summary>
        /// xs:boolean accepts "true", "false", "1" and "0"; other spellings such as "True" fail to
        /// deserialize.
        /// </summary>
        [XmlAttribute(AttributeName = "SampleIncrement", DataType = "boolean")]
        public bool SampleIncrement { get; set; }

        [XmlAttribute(AttributeName = "User", DataType = "string")]
        public string User { get; set; }

        [XmlAttribute(AttributeName = "PostHybProtocol", DataType = "string")]
        public string PostHybProtocol { get; set; }

        [XmlAttribute(AttributeName = "Fov", DataType = "int")]
        public int Fov { get; set; }

        [XmlAttribute(AttributeName = "CardBarcode", DataType = "string")]
        public string CardBarcode { get; set; }

        /// <summary>
        /// AutoBarcode is a string, not a boolean, so its text is kept exactly as written.
        /// </summary>
        [XmlAttribute(AttributeName = "AutoBarcode", DataType = "string")]
        public string AutoBarcode { get; set; }

        [XmlAttribute(AttributeName = "Comments", DataType = "string")]
        public string Comments { get; set; }

        [XmlAttribute(AttributeName = "NotificationProgress", DataType = "boolean")]
        public bool NotificationProgress { get; set; }

        [XmlAttribute(AttributeName = "NotificationReport", DataType = "boolean")]
        public bool NotificationReport { get; set; }
        // not in xml file
        [XmlIgnore()]
        public string RunName { get; set; }

        [XmlIgnore()]
        public string Codeset { get; set; }

        [XmlIgnore()]
        public string Protocol { get; set; }
       #endregion properties
    }

}
