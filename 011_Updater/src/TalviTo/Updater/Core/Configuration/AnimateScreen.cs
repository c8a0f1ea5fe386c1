using System.Xml.Serialization;

namespace TalviTo.Updater.Core.Configuration
{
    /// <summary>
    /// Class that represents the configurations about the animated displays.
    /// </summary>
    public class AnimateScreen
    {
        /// <summary>
        /// Fields are filled only from XML attributes. A missing attribute leaves its default
        /// (false, 0 or null), so animation stays off unless IsEnabled is present and true.
        /// </summary>
        private bool m_IsEnabled;
        private double m_Duration;
        private double m_AccelerationRatio;
        private string m_TargetProperty;
        private int m_Direction;

        /// <summary>
        /// Initializes a new instance of the <see cref="AnimateScreen" /> class.
        /// </summary>
        public AnimateScreen()
        {
        }

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="AnimateScreen" /> is enabled.
        /// </summary>
        /// <value><c>true</c> if enabled; otherwise, <c>false</c>.</value>
        [XmlAttribute(AttributeName = "IsEnabled", DataType = "boolean")]
        public bool IsEnabled
        {
            get { return m_IsEnabled; }
            set { m_IsEnabled = value; }
        }

        /// <summary>
        /// Gets or sets the duration.
        /// </summary>
        /// <value>The duration.</value>
        [XmlAttribute(AttributeName = "Duration", DataType = "double")]
        public double Duration
        {
            // No unit or range is applied here; the value is passed on as read.
            get { return m_Duration; }
            set { m_Duration = value; }
        }

        /// <summary>
        /// Gets or sets the acceleration ratio.
        /// </summary>
        /// <value>The acceleration ratio.</value>
        [XmlAttribute(AttributeName = "AccelerationRatio", DataType = "double")]
        public double AccelerationRatio
        {
            // Any double in the file is accepted; nothing limits it here.
            get { return m_AccelerationRatio; }
            set { m_AccelerationRatio = value; }
        }

        /// <summary>
        /// Gets or sets the target property.
        /// </summary>
        /// <value>The target property.</value>
        [XmlAttribute(AttributeName = "TargetProperty", DataType = "string")]
        public string TargetProperty
        {
            // Null when the attribute is absent from the file.
            get { return m_TargetProperty; }
            set { m_TargetProperty = value; }
        }

        /// <summary>
        /// Gets or sets the direction.
        /// </summary>
        /// <value>The direction.</value>
        [XmlAttribute(AttributeName = "Direction", DataType = "int")]
        public int Direction
        {
            // Stored as a plain int; no set of allowed values is enforced here.
            get { return m_Direction; }
            set { m_Direction = value; }
        }
    }
}
