using System;
using System.IO;

using TalviTo.IO;

namespace TalviTo.nCounter.Pipeline
{
	/// <summary>
	/// A timestamped append log. Start, Append and Dispose all serialize on m_LockObj.
	/// </summary>
	public class NanoTimeLog : IDisposable
	{
		#region Members
		protected NanoLogFile	m_File;
		/// <summary>
		/// With auto-close, the file is reopened and closed on every Append, so it is not held open
		/// between writes.
		/// </summary>
		protected bool			m_AutoClose = true;
		private Object			m_LockObj = new Object();
		#endregion
		#region Constructor
		/// <summary>
		/// The default constructor for NanoTimeLog
		/// </summary>
		public NanoTimeLog()
		{
			m_File = null;
			MarkRollover = false;
		}

		/// <summary>
		/// A constructor for NanoTimeLog accepting the filepath
		/// </summary>
		/// <param name="filepath"></param>
		public NanoTimeLog(string filepath)
		{
			MarkRollover = false;
			Start(filepath);
		}
		#endregion
		#region Properties
		/// <summary>
		/// Gets or sets whether to mark the rollover to new log; this has the effect
		/// of marking rollover in this log and instantiating the new log file
		/// </summary>
		public bool MarkRollover { get; set; }
		#endregion			
		#region Methods--public
		/// <summary>
		/// Appends the given message to the log file.
		/// </summary>
		/// <param name="message"></param>
		public void Append(string message)
		{
			lock(m_LockObj)	//multithreaded--possibility...
			{
				// Before Start has given a path, messages are dropped.
				if (m_File != null)
				{
					m_File.Open(FileMode.Append);
					// Each line begins with 24-hour local time, e.g. "14:05:09, message". The date
					// only appears through the file path.
					m_File.Append(
						String.Format("{0}, {1}", DateTime.Now.ToString("HH:mm:ss"), message));
					if (m_AutoClose)
					{
						m_File.Close();
					}				
				}
			}
		}

		/// <summary>
		/// Called to dispose of this object.
		/// </summary>
		public void Dispose()
		{
			lock(m_LockObj)	//multithreaded...
			{
				if (m_File != null)
				{
					m_File.Dispose();
				}
			}
		}
		#endregion
		#region Methods--protected
		/// <summary>
		/// Asserts that the envoking log file exists
		/// </summary>
		/// <returns>True if it exists</returns>
		protected bool Exists()
		{
			try
			{
				if (m_File != null)
				{
					return File.Exists(m_File.FilePath);
				}
			}
			catch
			{}
			return false;
		}

		/// <summary>
		/// Marks the overhead that rollover to the new file
		/// </summary>
		/// <param name="filepathNew">The new filepath to use...</param>
		private void MarkRolloverTo(string filepathNew)
		{
			// Runs under Start's lock. The Append below takes the same lock again, which works
			// because a thread can re-enter a monitor it already holds.
			string filepath = m_File.FilePath;
			if (!filepathNew.Equals(filepath, StringComparison.InvariantCultureIgnoreCase))
			{   //critical--these need to be different otherwise old file is locked...
				// The marker goes only into an old file that already exists, so starting on a
				// fresh path creates no stray file.
				if (Exists())
				{
					Append("Starting new log file.");
				}
			}
		}

		/// <summary>
		/// Starts this log for the specified file path; which will override any extant log file path
		/// </summary>
		/// <param name="filepath">The file path to log to</param>
		public void Start(string filepath)
		{
			lock(m_LockObj)	//multithreaded
			{
				if (m_File != null)
				{
					if (MarkRollover)
					{
						MarkRolloverTo(filepath);
					}
					// The old file is disposed after the marker is written and before the new file
					// is created.
					m_File.Dispose();
				}
				m_File = new NanoLogFile(filepath);
			}
		}
		#endregion
	}
}
