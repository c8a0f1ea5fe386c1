using System;
using System.IO;
using System.Threading;

namespace TalviTo.Utilities
{
	/// <summary>
	/// Waits until a file that another process is still writing can be opened
	/// exclusively: tries every WaitPeriod ms, for at most WaitMax ms.
	/// </summary>
	public class NanoFileWaiter
	{
		private string m_Error;

		public int WaitMax { get; set; }
		public int WaitPeriod { get; set; }
		public string Error { get { return m_Error; } }

		public bool WaitUntilLockable(string filepath)
		{
			m_Error = null;
			// The deadline is only checked after a failed open, so the file is always tried at
			// least once, even when WaitMax is 0.
			DateTime end = DateTime.Now.AddMilliseconds(WaitMax);
			while (true)
			{
				try
				{
					// FileShare.None only succeeds when no other handle is open on the file.
					using (new FileStream(filepath, FileMode.Open, FileAccess.ReadWrite, FileShare.None))
						return true;
				}
				catch (FileNotFoundException ex)
				{
					m_Error = ex.Message;
					return false;
				}
				catch (IOException ex)
				{
					if (DateTime.Now >= end)
					{
						m_Error = string.Format("File {0} still locked after {1} ms: {2}", filepath, WaitMax, ex.Message);
						return false;
					}
				}
				// A WaitPeriod of 0 or below becomes 1 ms. Sleep(0) would spin, and a negative
				// value throws or, for -1, blocks forever.
				Thread.Sleep(Math.Max(1, WaitPeriod));
			}
		}
	}
}
