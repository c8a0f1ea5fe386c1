/*
 * Drawer behavior settings read from XML attributes: a simulation flag, two auto-close timings and
 * a retry count for jams on close.
 */
using System.Xml.Serialization;

namespace TalviTo.Gen3.Core
{
    public  class Drawer
    {
        bool m_SimulateDrawer;
        int m_AutoCloseWarningTime;
        int m_AutoCloseTime;
        int m_JamOnCloseRetryBeforeFail;
        public Drawer()
        {
        }

        # region Attributes

        [XmlAttribute(AttributeName = "SimulateDrawer", DataType = "boolean")]
        public bool SimulateDrawer 
        {
            get { return m_SimulateDrawer;  }
            set { m_SimulateDrawer = value;  }
        }
        /// <summary>
        /// This class fixes no unit, and nothing checks that the warning time is shorter than
        /// AutoCloseTime.
        /// </summary>
        [XmlAttribute(AttributeName = "AutoCloseWarningTime", DataType = "int")]
        public int AutoCloseWarningTime 
        { 
            get { return m_AutoCloseWarningTime; } 
            set { m_AutoCloseWarningTime = value; } 
        }
        [XmlAttribute(AttributeName = "AutoCloseTime", DataType = "int")]
        public int AutoCloseTime 
        { 
            get{ return m_AutoCloseTime; } 
            set{ m_AutoCloseTime = value; } 
        }
        /// <summary>
        /// Stored as given; zero or negative values are accepted here.
        /// </summary>
        [XmlAttribute(AttributeName = "JamOnCloseRetryBeforeFail", DataType = "int")]
        public int JamOnCloseRetryBeforeFail 
        {
            get { return m_JamOnCloseRetryBeforeFail; }
            set { m_JamOnCloseRetryBeforeFail = value; }
        }
        #endregion Attributes
    }
}
