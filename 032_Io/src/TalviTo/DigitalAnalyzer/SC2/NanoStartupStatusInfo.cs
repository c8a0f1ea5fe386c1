/*
 * Holds the type, title and message of one startup status event. The default constructor uses the
 * Initialization type with null texts, the three-argument constructor sets all three fields
 * directly, and Clone copies all three through a private copy constructor.
 */
using System;
using TalviTo.DigitalAnalyzer.SC2.Constants;

namespace TalviTo.DigitalAnalyzer.SC2
{
    /// <summary>
    /// Container class for all data associated with a NanoStartupStatus event.
    /// </summary>
    public class NanoStartupStatusInfo : ICloneable
    {
        private NanoStartupStatusType m_EventType;
        private string m_Title;
        private string m_Message;
        
        #region CONSTRUCTORS
        
        public NanoStartupStatusInfo()
        {
            InitializeDefaults();
        }
        
        /// <summary>
        /// Sets every field from the arguments without applying the defaults.
        /// </summary>
        public NanoStartupStatusInfo(NanoStartupStatusType nType, string title, string message)
        {
            m_EventType = nType;
            m_Title = title;
            m_Message = message;
        }
        
        /// <summary>
        /// Copy constructor.
        /// </summary>
        /// <param name="info"></param>
        private NanoStartupStatusInfo(NanoStartupStatusInfo info)
        {
            m_EventType = info.m_EventType;
            m_Title = info.m_Title;
            m_Message = info.m_Message;
        }
        
        public Object Clone()
        {
            // Returns object as ICloneable requires; the copy shares the same string references.
            return (new NanoStartupStatusInfo(this));
        }

        #endregion

        #region PROPERTIES

        public NanoStartupStatusType EventType { get { return m_EventType; } set { m_EventType = value; } }
        public string Title { get { return m_Title; } set { m_Title = value; } }
        public string Message { get { return m_Message; } set { m_Message = value; } }

        #endregion

        #region METHODS

        private void InitializeDefaults()
        {
            // Initialization is the event type used when no type is given.
            m_EventType = NanoStartupStatusType.Initialization;
            m_Title = null;
            m_Message = null;
        }

        #endregion
    }
}
