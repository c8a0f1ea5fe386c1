using System;
using System.IO;
using System.Diagnostics;
using System.Threading;

namespace TalviTo.nCounter.Pipeline
{
	/// <summary>
	/// A worker class to purge image data files in a background thread.
	/// </summary>
	public class NanoScanDataPurger
	{
		#region Members
		private NanoPipelineConfig	m_Config;
		private NanoTimeLog			m_SystemLog;		//scanner system log
		private string				m_Error;
		#endregion

		#region Constructor
		/// <summary>
		/// The default constructor for a NanoScanDataPurger
		/// </summary>
		/// <param name="config">Reference pipeline configuration data</param>
		/// <param name="systemLog">The system log for reporting</param>
		public NanoScanDataPurger(NanoPipelineConfig config, NanoTimeLog systemLog)
		{
			m_Config = config;
			m_SystemLog = systemLog;
		}
		#endregion

		#region Properties
		/// <summary>
		/// Gets the last error that occurred
		/// </summary>
		public string Error
		{
			get {return m_Error;}
		}
		#endregion

		#region Methods--public
		/// <summary>
		/// Called to queue the work for asynchronous purging.
		/// </summary>
		/// <returns></returns>
		public bool PurgeAsync()
		{
			try
			{
				// Checked here rather than in the constructor. Bad references are reported through
				// Error and a false return, not an exception.
				if (m_Config == null || m_SystemLog == null)
				{
					m_Error = "Invalid constructor references";
					return false;
				}

				// True only means the work was queued. Deletion results go to the system log.
				// DoWork receives a null state and takes its file list from the scan folder.
				if (!ThreadPool.QueueUserWorkItem(new WaitCallback(DoWork)))
				{
					m_Error = "Failed to queue purge work";
					return false;
				}
				return true;
			}

			catch(Exception ex)
			{
				m_Error = ex.Message;
				return false;
			}
		}
		#endregion

		#region Methods--private
		/// <summary>
		/// Does the work of deleing the specified image files; the worker thread entry point.
		/// </summary>
		/// <param name="fileInfoArr">The array of image files to delete</param>
		private void DoWork(object fileInfoArr)
		{
			Stopwatch stopwatch = new Stopwatch();
			string[] filepaths = null;
			int numFailures = 0;

			stopwatch.Start();	
			try
			{
				string filespec = "*." + m_Config.Settings.RawImageFileExt;
				// Top level only, pattern "*.ext" for extension ext. With a three-character
				// extension, Directory.GetFiles also matches longer extensions that start with it.
				filepaths = Directory.GetFiles(m_Config.Folders.Scan, 
					filespec, SearchOption.TopDirectoryOnly);
			}

			catch(Exception ex)
			{
				m_SystemLog.Append(string.Format("Failed to query residual scan data files: {0}", ex.Message));
				return;
			}

			// No matching files means nothing is logged at all.
			if (filepaths == null || filepaths.Length == 0)
			{
				return;
			}

			foreach (string filepath in filepaths)
			{
				try
				{
					File.Delete(filepath);
				}

				catch
				{
					// A failed delete is counted rather than rethrown, so the remaining files are
					// still attempted.
					numFailures++;
				}
			}

			stopwatch.Stop();

			if (numFailures == 0)
			{
				m_SystemLog.Append(string.Format("Deleted {0} residual files", filepaths.Length));
			}
			else
			{
				m_SystemLog.Append(string.Format("Failed to delete {0}/{1} files", numFailures, filepaths.Length));
			}

			// filepaths holds at least one entry here, because empty results returned earlier.
			m_SystemLog.Append(string.Format("First residual file was {0}", Path.GetFileName(filepaths[0])));
			m_SystemLog.Append(string.Format("Elapsed deletion time of {0} ms", stopwatch.ElapsedMilliseconds));
		}
		#endregion
	}
}
