/*
 * Carries one processed cartridge's outcome to handlers. A new instance has no tag, is not
 * cancelled and has no error until the setters change them.
 */
using System;

using TalviTo.IO;


namespace TalviTo.nCounter.Pipeline
{
	public class NanoCartridgeProcessedEventArgs
	{
		private NanoCartridgeTag m_Tag;
		private bool m_Cancelled;
		private Exception m_Error;

		public NanoCartridgeProcessedEventArgs()
		{
			m_Tag = null;
			m_Cancelled = false;
			m_Error = null;
		}

		public NanoCartridgeTag Tag
		{
			get { return m_Tag; }
			set { m_Tag = value; }
		}

		public bool Cancelled
		{
			get { return m_Cancelled; }
			set { m_Cancelled = value; }
		}

		public Exception Error
		{
            get { return m_Error; }
            set { m_Error = value; }
        }
    }
}
