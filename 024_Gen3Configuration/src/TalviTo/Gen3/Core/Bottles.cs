/*
 * Describes one bottle's monitoring settings as a flat set of XML attributes: sensor and script
 * flags, float volumes, integer day counts, a monitor interval and two string names. Every
 * property is a plain pass-through to a private field. Nothing here relates VolumeLeft to
 * VolumeLimit or DaysElapsed to DaysLimit, so any comparison or alerting belongs to the code that
 * reads these values.
 */
using System.Xml.Serialization;

namespace TalviTo.Gen3.Core
{
    public  class Bottle
    {
        bool m_IncludeScript;
        bool m_IncludePresenceSensor;
        bool m_EnableSensorOverride;
        float m_VolumeLeft;
        float m_VolumeLimit;
        float m_VolumeAlert;
        int   m_VolumeAlertFactor;
        int m_DaysElapsed;
        int m_DaysLimit;
        int m_DaysBeforeExpireAlert;
        int m_MonitorInterval;

        string m_MovieName;
        string m_PressureScript;

        /// <summary>
        /// Needed by XmlSerializer; a missing attribute leaves its field at the default false, 0 or
        /// null.
        /// </summary>
        public Bottle()
        {
        }

        #region Xml Attributes
        [XmlAttribute(AttributeName = "IncludeScript", DataType = "boolean")]
        public bool IncludeScript 
        { 
            get{ return m_IncludeScript; } 
            set{ m_IncludeScript = value; } 
        }
        [XmlAttribute(AttributeName = "IncludePresenceSensor", DataType = "boolean")]
        public bool IncludePresenceSensor
        { 
            get{ return m_IncludePresenceSensor; } 
            set{ m_IncludePresenceSensor = value; } 
        }
        [XmlAttribute(AttributeName = "EnableSensorOverride", DataType = "boolean")]
        public bool EnableSensorOverride
        { 
            get{ return m_EnableSensorOverride; } 
            set{ m_EnableSensorOverride = value; } 
        }
        /// <summary>
        /// Float attributes are parsed and written through XmlConvert, so they always use a period
        /// as the decimal separator whatever the machine culture; a value like "1,5" makes
        /// deserialization throw.
        /// </summary>
        [XmlAttribute(AttributeName = "VolumeLeft", DataType = "float")]
        public float VolumeLeft 
        { 
            get { return m_VolumeLeft; } 
            set { m_VolumeLeft = value; }
        }
        [XmlAttribute(AttributeName = "VolumeLimit", DataType = "float")]
        public float VolumeLimit 
        { 
            get{ return m_VolumeLimit; } 
            set{ m_VolumeLimit = value; } 
        }
        [XmlAttribute(AttributeName = "VolumeAlert", DataType = "float")]
        public float VolumeAlert 
        { 
            get{ return m_VolumeAlert; } 
            set{ m_VolumeAlert = value; } 

        }
        /// <summary>
        /// This is an int, unlike VolumeAlert, which is a float; a fractional value in the XML such
        /// as "1.5" makes deserialization throw.
        /// </summary>
        [XmlAttribute(AttributeName = "VolumeAlertFactor", DataType = "int")]
        public int VolumeAlertFactor 
        { 
            get { return m_VolumeAlertFactor; } 
            set { m_VolumeAlertFactor = value; }
        }
        /// <summary>
        /// This class never advances DaysElapsed; it changes only when a caller sets it or the XML
        /// is reloaded.
        /// </summary>
        [XmlAttribute(AttributeName = "DaysElapsed", DataType = "int")]
        public int DaysElapsed 
        { 
            get { return m_DaysElapsed; } 
            set { m_DaysElapsed = value; }
        }
        [XmlAttribute(AttributeName = "DaysLimit", DataType = "int")]
        public int DaysLimit 
        { 
            get { return m_DaysLimit; } 
            set { m_DaysLimit = value; }
        }
        [XmlAttribute(AttributeName = "DaysBeforeExpireAlert", DataType = "int")]
        public int DaysBeforeExpireAlert 
        { 
            get { return m_DaysBeforeExpireAlert; } 
            set { m_DaysBeforeExpireAlert = value; }
        }
        [XmlAttribute(AttributeName = "MonitorInterval", DataType = "int")]
        public int MonitorInterval
        { 
            get { return m_MonitorInterval; } 
            set { m_MonitorInterval = value;  } 
        }
        /// <summary>
        /// A null string is written as no attribute at all, and an absent attribute reads back as
        /// null, not as an empty string.
        /// </summary>
        [XmlAttribute(AttributeName = "MovieName", DataType = "string")]
        public string MovieName 
        { 
            get{ return m_MovieName; } 
            set{ m_MovieName = value;  } 
        }
        [XmlAttribute(AttributeName = "PressureScript", DataType = "string")]
        public string PressureScript 
        { 
            get{ return m_PressureScript; } 
            set{ m_PressureScript = value;  } 
        }
        #endregion Xml Attributes
    }
}
