/*
 * Holds one status report about a fluidics run and is passed as the user state of progress and
 * completion events. It carries the run name, message text, message type, a highlight flag and the
 * fail-test result, each as a plain get/set property with no checks.
 */
using System;
using TalviTo.Gen3.Core;
using EvnoLiaActivities;

namespace TalviTo.Gen3.FC
{
    public class FluidicsState
    {
        public FluidicsState()
        {
        }

        /// <summary>
        /// Used for run-scoped reports; Highlight is always set to false here.
        /// </summary>
        public FluidicsState(string run, string msg, MessageType type, FailTestExtension FailTest)
        {
            m_Run = run;
            m_Message = msg;
            m_Type = type;
            m_Highlight = false;
            m_FailTest = FailTest;
        }

        /// <summary>
        /// Used for activity messages that have no run name, so Run stays null.
        /// </summary>
        public FluidicsState(string msg, bool highlight, MessageType type, FailTestExtension FailTest)
        {
            m_Message = msg;
            m_Type = type;
            m_Highlight = highlight;
            m_FailTest = FailTest;
        }

        public string Run
        {
            get { return m_Run; }
            set { m_Run = value; }
        }
        private string m_Run;

        public string Message
        {
            get { return m_Message; }
            set { m_Message = value; }
        }
        private string m_Message;

        public MessageType Type
        {
            get { return m_Type; }
            set { m_Type = value; }
        }
        private MessageType m_Type;

        public bool Highlight
        {
            get { return m_Highlight; }
            set { m_Highlight = value; }
        }
        private bool m_Highlight;

        public FailTestExtension FailTest
        {
            get { return m_FailTest; }
            set { m_FailTest = value; }
        }
        private FailTestExtension m_FailTest;
    }
}
