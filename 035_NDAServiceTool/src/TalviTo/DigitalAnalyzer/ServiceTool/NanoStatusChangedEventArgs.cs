/*
 * Carries a NanoStatusInfo as the payload of a status-changed event, and the object can be swapped
 * through the StatusInfo property.
 */
using System;

using TalviTo.DigitalAnalyzer.SC2;

namespace TalviTo.DigitalAnalyzer.ServiceTool
{
    public class NanoStatusChangedEventArgs : EventArgs
    {
        private NanoStatusInfo m_StatusInfo;

        /// <summary>
        /// A fresh NanoStatusInfo is made here so that StatusInfo has a value even when no status
        /// is passed in.
        /// </summary>
        public NanoStatusChangedEventArgs()
        {
            m_StatusInfo = new NanoStatusInfo();
        }

        public NanoStatusChangedEventArgs( NanoStatusInfo sInfo )
        {
            m_StatusInfo = sInfo;
        }

        public NanoStatusInfo StatusInfo
        {
            get
            {
                return m_StatusInfo;
            }
            set
            {
                m_StatusInfo = value;
            }
        }
    }
}
