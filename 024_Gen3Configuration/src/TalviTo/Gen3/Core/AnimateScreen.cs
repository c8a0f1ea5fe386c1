/*
 * Holds animation settings that XmlSerializer maps to XML attributes: an enable flag, a duration,
 * an acceleration ratio, a target property name and an integer direction. Each property just
 * stores its value in a private field with no range check, so any limits must be enforced by the
 * code that uses these values.
 */
using System.Xml.Serialization;

namespace TalviTo.Gen3.Core
{
    public  class AnimateScreen
    {
        bool m_IsEnabled;
        double m_Duration;
        double m_AccelerationRatio;
        string m_TargetProperty;
        int m_Direction;

        /// <summary>
        /// XmlSerializer requires this public parameterless constructor; fields start at false,
        /// zero and null until the XML fills them.
        /// </summary>
        public AnimateScreen()
        {
        }

        #region Attributes
        [XmlAttribute(AttributeName = "IsEnabled", DataType = "boolean")]
        public bool IsEnabled { get { return m_IsEnabled;  } set { m_IsEnabled = value;  }  }

        [XmlAttribute(AttributeName = "Duration", DataType = "double")]
        public double Duration { get { return m_Duration;  } set { m_Duration = value;  }  }

        [XmlAttribute(AttributeName = "AccelerationRatio", DataType = "double")]
        public double AccelerationRatio { get { return m_AccelerationRatio;  } set { m_AccelerationRatio = value;  }  }

        [XmlAttribute(AttributeName = "TargetProperty", DataType = "string")]
        public string TargetProperty { get { return m_TargetProperty;  } set { m_TargetProperty = value;  }  }

        [XmlAttribute(AttributeName = "Direction", DataType = "int")]
        public int Direction { get { return m_Direction;  } set { m_Direction = value;  }  }
        #endregion Attributes
    }
}
